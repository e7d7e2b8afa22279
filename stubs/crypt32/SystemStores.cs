// Part of the crypt32 stand-in (see Crypt32.cs): the system certificate stores (CertOpenStore with
// CERT_STORE_PROV_SYSTEM_W, CertEnumSystemStore, CertCloseStore) over the framework's X509Store.
// Mono keeps a system store as a directory of certificate files: CurrentUser under
// ~/.config/.mono/certs/<name>, LocalMachine under /usr/share/.mono/certs/<name>; "Trust" is its
// ROOT and "CA" its CA. A store is read when opened (read-only; one not on disk yet is empty).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;
namespace Crypt32Stub
{
	internal static unsafe partial class Crypt32
	{
		const uint CERT_SYSTEM_STORE_CURRENT_USER = 0x10000, CERT_SYSTEM_STORE_LOCAL_MACHINE = 0x20000;

		/// <summary>The Windows store names, in the order Windows lists them, and their Mono directories.</summary>
		static readonly string[][] systemStoreNames = {
			new[] { "MY", "My" }, new[] { "Root", "Trust" }, new[] { "CA", "CA" }, new[] { "TrustedPeople", "TrustedPeople" },
			new[] { "TrustedPublisher", "TrustedPublisher" }, new[] { "AuthRoot", "AuthRoot" }, new[] { "Disallowed", "Disallowed" },
			new[] { "AddressBook", "AddressBook" },
		};

		static string StoreDirectory(uint flags) =>
			Path.Combine(Environment.GetFolderPath((flags & CERT_SYSTEM_STORE_LOCAL_MACHINE) != 0 ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.ApplicationData), ".mono", "certs");

		/// <summary>The standard stores, then any other store directory found for that location.</summary>
		internal static bool CertEnumSystemStore(uint dwFlags, IntPtr pvSystemStoreLocationPara, IntPtr pvArg, WinSSL.CertEnumSystemStoreCallback pfnEnum) {
			if ((dwFlags & (CERT_SYSTEM_STORE_CURRENT_USER | CERT_SYSTEM_STORE_LOCAL_MACHINE)) == 0)
				return Fail(E_INVALIDARG, false);
			var names = systemStoreNames.Select(n => n[0]).ToList();
			string dir = StoreDirectory(dwFlags);
			if (Directory.Exists(dir))
				foreach (string d in Directory.GetDirectories(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
					if (!systemStoreNames.Any(n => n[1].Equals(d, StringComparison.OrdinalIgnoreCase)))
						names.Add(d);
			foreach (string name in names)
				if (!pfnEnum(name, dwFlags, IntPtr.Zero, IntPtr.Zero, pvArg))
					break;
			return true;
		}

		/// <summary>CERT_STORE_PROV_SYSTEM_W (10): a copy of the named system store of the location in dwFlags.</summary>
		internal static IntPtr CertOpenStore(int lpszStoreProvider, int dwFlags, string pvPara) {
			if (lpszStoreProvider != 10 || pvPara == null || (dwFlags & (CERT_SYSTEM_STORE_CURRENT_USER | CERT_SYSTEM_STORE_LOCAL_MACHINE)) == 0)
				return Fail(E_INVALIDARG, IntPtr.Zero);
			string[] known = systemStoreNames.FirstOrDefault(n => n[0].Equals(pvPara, StringComparison.OrdinalIgnoreCase));
			var location = (dwFlags & CERT_SYSTEM_STORE_LOCAL_MACHINE) != 0 ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;
			var certs = new X509Certificate2Collection();
			var x509 = new X509Store(known != null ? known[1] : pvPara, location);
			try {
				x509.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
				certs.AddRange(x509.Certificates); // a copy: Close empties the store's own collection
			} catch (CryptographicException) {
				// not on disk yet: the store is empty
			} finally {
				x509.Close();
			}
			lock (sync) {
				Store st = NewStore();
				foreach (X509Certificate2 x in certs) {
					Cert c = Build(x.RawData, st, x);
					SetKey(c, (uint) (location == StoreLocation.LocalMachine ? 0x20 : 0));
					st.Certs.Add(c);
				}
				return st.Handle;
			}
		}

		/// <summary>Frees the store and the contexts it holds.</summary>
		internal static bool CertCloseStore(IntPtr hCertStore) {
			lock (sync) {
				if (!stores.TryGetValue(hCertStore, out Store st))
					return Fail(E_INVALIDARG, false);
				stores.Remove(hCertStore);
				foreach (Cert c in st.Certs)
					Free(c);
				st.Certs.Clear();
				return true;
			}
		}
	}
}
