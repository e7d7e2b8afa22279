// Stand-in for Windows crypt32.dll where it does not exist (Mono on Linux): the crypt32 functions
// CryptoHelpers calls, handed on to from the vr/WinSSL/rt wrappers in
// 003_CertificateUtilities/src/Win32Interop.cs when not on Windows. Certificate contexts are real
// CERT_CONTEXT/CERT_INFO structures in unmanaged memory, built from the framework's
// X509Certificate2; stores are in-memory lists filled from PFX (PFXImportCertStore, through
// X509Certificate2Collection.Import, else BouncyCastle's PKCS #12 store) and PKCS #7 blobs
// (CertOpenStore); names are formatted and encoded by a small DER Name codec
// (CertNameToStr/CertStrToName). Private keys stay with the
// imported X509Certificate2; CERT_KEY_PROV_INFO names a key container made up at import, which
// CryptAcquireContext(CRYPT_DELETEKEYSET) removes again.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using nsoftware.Sys.Internal.Public;
namespace Crypt32Stub
{
	internal static unsafe partial class Crypt32
	{
		const int ERROR_INVALID_PASSWORD = 86, ERROR_MORE_DATA = 234;
		const int E_INVALIDARG = unchecked((int) 0x80070057), NTE_BAD_FLAGS = unchecked((int) 0x80090009), NTE_BAD_KEYSET = unchecked((int) 0x80090016);
		const int CRYPT_E_BAD_ENCODE = unchecked((int) 0x80092002), CRYPT_E_NOT_FOUND = unchecked((int) 0x80092004), CRYPT_E_EXISTS = unchecked((int) 0x80092005);
		const int CRYPT_E_INVALID_X500_STRING = unchecked((int) 0x80092023), CRYPT_E_ASN1_BADTAG = unchecked((int) 0x8009310B);
		const int ENCODING = 65537; // X509_ASN_ENCODING | PKCS_7_ASN_ENCODING

		[ThreadStatic] internal static int LastError;

		sealed class Store { internal readonly List<Cert> Certs = new List<Cert>(); internal IntPtr Handle; }

		/// <summary>One context: its unmanaged blocks, the certificate, and the properties crypt32 keeps.</summary>
		sealed class Cert
		{
			internal readonly List<IntPtr> Blocks = new List<IntPtr>();
			internal CERT_CONTEXT* Context;
			internal byte[] Der;
			internal Store Store;
			internal X509Certificate2 X509;
			internal string FriendlyName = "";
			internal KeyProviderInfo* KeyInfo; // null: no private key

			internal IntPtr Alloc(int size) {
				IntPtr p = Marshal.AllocHGlobal(Math.Max(size, 1));
				Blocks.Add(p);
				for (int i = 0; i < size; i++)
					((byte*) p)[i] = 0;
				return p;
			}

			internal IntPtr Copy(byte[] data, int extraZeros = 0) {
				IntPtr p = Alloc(data.Length + extraZeros);
				Marshal.Copy(data, 0, p, data.Length);
				return p;
			}

			internal CRYPT_BLOB Blob(byte[] data) => new CRYPT_BLOB { cbData = data.Length, pbData = Copy(data) };
		}

		static readonly object sync = new object();
		static readonly Dictionary<IntPtr, Store> stores = new Dictionary<IntPtr, Store>();
		static readonly Dictionary<IntPtr, Cert> contexts = new Dictionary<IntPtr, Cert>();
		static long lastStore = 0x5100;

		static Store NewStore() {
			var st = new Store { Handle = new IntPtr(++lastStore) };
			stores[st.Handle] = st;
			return st;
		}

		static T Fail<T>(int error, T result) {
			LastError = error;
			return result;
		}

		/// <summary>Builds a CERT_CONTEXT with its CERT_INFO from an encoded certificate.</summary>
		static Cert Build(byte[] der, Store store, X509Certificate2 x509 = null) {
			var x = x509 ?? new X509Certificate2(der);
			var c = new Cert { Der = der, Store = store, X509 = x, FriendlyName = x.FriendlyName ?? "" };
			c.Context = (CERT_CONTEXT*) c.Alloc(sizeof(CERT_CONTEXT));
			CERT_INFO* info = (CERT_INFO*) c.Alloc(sizeof(CERT_INFO));
			c.Context->dwCertEncodingType = ENCODING;
			c.Context->pbCertEncoded = (byte*) c.Copy(der);
			c.Context->cbCertEncoded = (uint) der.Length;
			c.Context->pCertInfo = info;
			c.Context->hCertStore = store?.Handle ?? IntPtr.Zero;
			info->dwVersion = (uint) (x.Version - 1);
			info->SerialNumber = c.Blob(x.GetSerialNumber());
			info->SignatureAlgorithm.pszObjId = c.Copy(Encoding.ASCII.GetBytes(x.SignatureAlgorithm.Value), 1);
			info->Issuer = c.Blob(x.IssuerName.RawData);
			info->Subject = c.Blob(x.SubjectName.RawData);
			info->NotBefore = FileTime(x.NotBefore);
			info->NotAfter = FileTime(x.NotAfter);
			info->SubjectPublicKeyInfo.Algorithm.pszObjId = c.Copy(Encoding.ASCII.GetBytes(x.PublicKey.Oid.Value), 1);
			info->SubjectPublicKeyInfo.Algorithm.Parameters = c.Blob(x.PublicKey.EncodedParameters.RawData);
			byte[] key = x.PublicKey.EncodedKeyValue.RawData;
			info->SubjectPublicKeyInfo.PublicKey.cbData = key.Length;
			info->SubjectPublicKeyInfo.PublicKey.pbData = (byte*) c.Copy(key);
			info->cExtension = (uint) x.Extensions.Count;
			info->rgExtension = (CERT_EXTENSION*) c.Alloc(sizeof(CERT_EXTENSION) * x.Extensions.Count);
			for (int i = 0; i < x.Extensions.Count; i++) {
				info->rgExtension[i].pszObjId = c.Copy(Encoding.ASCII.GetBytes(x.Extensions[i].Oid.Value), 1);
				info->rgExtension[i].fCritical.Value = x.Extensions[i].Critical ? 1 : 0;
				info->rgExtension[i].Value = c.Blob(x.Extensions[i].RawData);
			}
			contexts[(IntPtr) c.Context] = c;
			return c;
		}

		static System.Runtime.InteropServices.ComTypes.FILETIME FileTime(DateTime local) {
			long ft = local.ToUniversalTime().ToFileTimeUtc();
			return new System.Runtime.InteropServices.ComTypes.FILETIME { dwLowDateTime = (int) ft, dwHighDateTime = (int) (ft >> 32) };
		}

		static void Free(Cert c) {
			contexts.Remove((IntPtr) c.Context);
			foreach (IntPtr p in c.Blocks)
				Marshal.FreeHGlobal(p);
			c.Blocks.Clear();
		}

		/// <summary>Gives the copy a key container of its own when the certificate has a private key.</summary>
		static void SetKey(Cert c, uint machineFlag) {
			if (!c.X509.HasPrivateKey)
				return;
			bool rsa = c.X509.PublicKey.Oid.Value == "1.2.840.113549.1.1.1";
			string container = Guid.NewGuid().ToString();
			string provider = rsa ? "Microsoft Enhanced Cryptographic Provider v1.0" : "Microsoft Software Key Storage Provider";
			c.KeyInfo = (KeyProviderInfo*) c.Alloc(sizeof(KeyProviderInfo));
			c.KeyInfo->Y = (char*) c.Copy(Encoding.Unicode.GetBytes(container), 2);
			c.KeyInfo->K = (char*) c.Copy(Encoding.Unicode.GetBytes(provider), 2);
			c.KeyInfo->W = rsa ? 1U : 0U;                   // PROV_RSA_FULL, or a CNG provider
			c.KeyInfo->co = machineFlag;                    // CRYPT_MACHINE_KEYSET or 0
			c.KeyInfo->dwKeySpec = rsa ? 1U : 0xFFFFFFFFU;  // AT_KEYEXCHANGE, or CERT_NCRYPT_KEY_SPEC
		}

		/// <summary>Adds a certificate to a store as the add disposition says; result is the store's context.</summary>
		static bool Add(Store st, byte[] der, Cert from, int disposition, out Cert result) {
			result = null;
			if (disposition < 1 || disposition > 7)
				return Fail(E_INVALIDARG, false);
			Cert existing = st.Certs.FirstOrDefault(c => c.Der.SequenceEqual(der));
			if (existing != null) {
				// 1 NEW and 6/7 ADD_NEWER (the same bytes are never newer) fail, 2 USE_EXISTING keeps it,
				// 3/5 REPLACE_EXISTING(_INHERIT_PROPERTIES) replace it, 4 ALWAYS adds a second copy.
				if (disposition == 1 || disposition >= 6) {
					result = existing;
					return Fail(CRYPT_E_EXISTS, false);
				}
				if (disposition == 2) {
					result = existing;
					return true;
				}
			}
			Cert c = Build(der, st, from?.X509);
			if (from != null) {
				c.FriendlyName = from.FriendlyName;
				if (from.KeyInfo != null) {
					c.KeyInfo = (KeyProviderInfo*) c.Alloc(sizeof(KeyProviderInfo));
					*c.KeyInfo = *from.KeyInfo; // same container; the strings get copies of their own
					c.KeyInfo->Y = (char*) c.Copy(Encoding.Unicode.GetBytes(new string(from.KeyInfo->Y)), 2);
					c.KeyInfo->K = (char*) c.Copy(Encoding.Unicode.GetBytes(new string(from.KeyInfo->K)), 2);
				}
			}
			if (existing != null && (disposition == 3 || disposition == 5)) {
				if (disposition == 5 && c.FriendlyName.Length == 0)
					c.FriendlyName = existing.FriendlyName;
				st.Certs[st.Certs.IndexOf(existing)] = c;
				Free(existing);
			} else
				st.Certs.Add(c);
			result = c;
			return true;
		}

		internal static bool CertAddCertificateContextToStore(IntPtr hCertStore, CERT_CONTEXT* pCertContext, int dwAddDisposition, CERT_CONTEXT** ppStoreContext) {
			lock (sync) {
				if (!stores.TryGetValue(hCertStore, out Store st) || !contexts.TryGetValue((IntPtr) pCertContext, out Cert from))
					return Fail(E_INVALIDARG, false);
				bool ok = Add(st, from.Der, from, dwAddDisposition, out Cert c);
				if (ppStoreContext != null)
					*ppStoreContext = ok ? c.Context : null;
				return ok;
			}
		}

		internal static bool CertAddEncodedCertificateToStore(IntPtr hCertStore, byte* pbCertEncoded, int cbCertEncoded, int dwAddDisposition, ref CERT_CONTEXT* ppCertContext) {
			lock (sync) {
				if (!stores.TryGetValue(hCertStore, out Store st))
					return Fail(E_INVALIDARG, false);
				byte[] der = new byte[cbCertEncoded];
				Marshal.Copy((IntPtr) pbCertEncoded, der, 0, cbCertEncoded);
				Cert c;
				try {
					if (!Add(st, der, null, dwAddDisposition, out c))
						return false;
				} catch (CryptographicException) {
					return Fail(CRYPT_E_ASN1_BADTAG, false);
				}
				ppCertContext = c.Context;
				return true;
			}
		}

		internal static IntPtr CertCreateCertificateContext(byte[] pbCertEncoded, int cbCertEncoded) {
			lock (sync) {
				try {
					return (IntPtr) Build(pbCertEncoded.Take(cbCertEncoded).ToArray(), null).Context;
				} catch (CryptographicException) {
					return Fail(CRYPT_E_ASN1_BADTAG, IntPtr.Zero);
				}
			}
		}

		/// <summary>A context of its own is freed; contexts of a store live as long as the store.</summary>
		internal static bool CertFreeCertificateContext(IntPtr pCertContext) {
			lock (sync) {
				if (contexts.TryGetValue(pCertContext, out Cert c) && c.Store == null)
					Free(c);
				return true;
			}
		}

		internal static bool CertDeleteCertificateFromStore(CERT_CONTEXT* pCertContext) {
			lock (sync) {
				if (!contexts.TryGetValue((IntPtr) pCertContext, out Cert c))
					return Fail(E_INVALIDARG, false);
				c.Store?.Certs.Remove(c);
				Free(c);
				return true;
			}
		}

		internal static CERT_CONTEXT* CertFindCertificateInStore(IntPtr hCertStore, int dwFindType, IntPtr pvFindPara, CERT_CONTEXT* pPrevCertContext) {
			lock (sync) {
				if (!stores.TryGetValue(hCertStore, out Store st))
					return (CERT_CONTEXT*) Fail(E_INVALIDARG, IntPtr.Zero);
				int start = 0;
				if (pPrevCertContext != null)
					start = st.Certs.FindIndex(c => c.Context == pPrevCertContext) + 1;
				for (int i = start; i < st.Certs.Count; i++) {
					Cert c = st.Certs[i];
					bool match;
					switch (dwFindType) {
						case 0: // CERT_FIND_ANY
							match = true;
							break;
						case 0x20007: // CERT_FIND_SUBJECT_NAME: the encoded name, byte for byte
							match = c.X509.SubjectName.RawData.SequenceEqual(BlobBytes((CRYPT_BLOB*) pvFindPara));
							break;
						case 0x80007: // CERT_FIND_SUBJECT_STR_W: case-insensitive substring of the simple name string
							match = NameCodec.Format(c.X509.SubjectName.RawData, 1).IndexOf(new string((char*) pvFindPara), StringComparison.OrdinalIgnoreCase) >= 0;
							break;
						case 0x10000: // CERT_FIND_SHA1_HASH
							match = SHA1.Create().ComputeHash(c.Der).SequenceEqual(BlobBytes((CRYPT_BLOB*) pvFindPara));
							break;
						case 0x40000: // CERT_FIND_MD5_HASH
							match = MD5.Create().ComputeHash(c.Der).SequenceEqual(BlobBytes((CRYPT_BLOB*) pvFindPara));
							break;
						default:
							return (CERT_CONTEXT*) Fail(E_INVALIDARG, IntPtr.Zero);
					}
					if (match)
						return c.Context;
				}
				return (CERT_CONTEXT*) Fail(CRYPT_E_NOT_FOUND, IntPtr.Zero);
			}
		}

		static byte[] BlobBytes(CRYPT_BLOB* blob) {
			byte[] b = new byte[blob->cbData];
			Marshal.Copy(blob->pbData, b, 0, b.Length);
			return b;
		}

		/// <summary>Properties kept here: 2 CERT_KEY_PROV_INFO, 6 CERT_KEY_SPEC, 11 CERT_FRIENDLY_NAME.</summary>
		internal static bool CertGetCertificateContextProperty(CERT_CONTEXT* pCertContext, int dwPropId, IntPtr pvData, ref int pcbData) {
			lock (sync) {
				if (!contexts.TryGetValue((IntPtr) pCertContext, out Cert c))
					return Fail(E_INVALIDARG, false);
				byte[] value;
				if (dwPropId == 2 && c.KeyInfo != null) {
					// The structure only: its strings stay in the context's memory, where its pointers lead.
					value = new byte[sizeof(KeyProviderInfo)];
					Marshal.Copy((IntPtr) c.KeyInfo, value, 0, value.Length);
				} else if (dwPropId == 6 && c.KeyInfo != null)
					value = BitConverter.GetBytes(c.KeyInfo->dwKeySpec);
				else if (dwPropId == 11 && c.FriendlyName.Length > 0)
					value = Encoding.Unicode.GetBytes(c.FriendlyName + "\0");
				else
					return Fail(CRYPT_E_NOT_FOUND, false);
				if (pvData == IntPtr.Zero) {
					pcbData = value.Length;
					return true;
				}
				if (pcbData < value.Length) {
					pcbData = value.Length;
					return Fail(ERROR_MORE_DATA, false);
				}
				Marshal.Copy(value, 0, pvData, value.Length);
				pcbData = value.Length;
				return true;
			}
		}

		/// <summary>Opens a PFX as a store. Flags: 1 CRYPT_EXPORTABLE, 0x20 CRYPT_MACHINE_KEYSET.</summary>
		internal static IntPtr PFXImportCertStore(CRYPT_BLOB* pPFX, string szPassword, uint dwFlags) {
			byte[] pfx = BlobBytes(pPFX);
			try {
				// PFX = SEQUENCE { INTEGER 3, ContentInfo, MacData OPTIONAL }
				int pos = 0;
				Der.Tlv pdu = Der.Read(pfx, ref pos, 0x30);
				int inner = pdu.Start;
				Der.Tlv version = Der.Read(pfx, ref inner, 0x02);
				if (version.Len != 1 || pfx[version.Start] != 3)
					return Fail(CRYPT_E_BAD_ENCODE, IntPtr.Zero);
			} catch (FormatException) {
				return Fail(CRYPT_E_BAD_ENCODE, IntPtr.Zero);
			}
			var certs = new X509Certificate2Collection();
			try {
				certs.Import(pfx, szPassword, (dwFlags & 1) != 0 ? X509KeyStorageFlags.Exportable : X509KeyStorageFlags.DefaultKeySet);
			} catch (CryptographicException) {
				// Mono reads only the older PFX encryptions; BouncyCastle also reads PBES2 (OpenSSL 3's AES-256).
				int error = Pkcs12KeyCertificates(pfx, szPassword, certs);
				if (error != 0)
					return Fail(error, IntPtr.Zero);
			}
			// Mono's import gives only the certificates that have a key; the PFX's other certificates are added.
			foreach (byte[] der in Pkcs12Certificates(pfx, szPassword))
				if (!certs.Cast<X509Certificate2>().Any(x => x.RawData.SequenceEqual(der)))
					certs.Add(new X509Certificate2(der));
			lock (sync) {
				Store st = NewStore();
				foreach (X509Certificate2 x in certs) {
					Cert c = Build(x.RawData, st, x);
					SetKey(c, dwFlags & 0x20);
					st.Certs.Add(c);
				}
				return st.Handle;
			}
		}

		/// <summary>CERT_STORE_PROV_PKCS7 (5): the certificates of a PKCS #7 SignedData blob.</summary>
		internal static IntPtr CertOpenStore(int lpszStoreProvider, CRYPT_BLOB pvPara) {
			if (lpszStoreProvider != 5)
				return Fail(E_INVALIDARG, IntPtr.Zero);
			byte[] p7 = BlobBytes(&pvPara);
			var ders = new List<byte[]>();
			try {
				// ContentInfo { signedData OID, [0] { SignedData { version, digestAlgorithms, contentInfo, [0] certificates ... } } }
				int pos = 0;
				Der.Tlv ci = Der.Read(p7, ref pos, 0x30);
				pos = ci.Start;
				Der.Tlv oid = Der.Read(p7, ref pos, 0x06);
				if (Der.Oid(p7, oid) != "1.2.840.113549.1.7.2")
					return Fail(CRYPT_E_BAD_ENCODE, IntPtr.Zero);
				Der.Tlv explicit0 = Der.Read(p7, ref pos, 0xA0);
				pos = explicit0.Start;
				Der.Tlv sd = Der.Read(p7, ref pos, 0x30);
				pos = sd.Start;
				Der.Read(p7, ref pos, 0x02);
				Der.Read(p7, ref pos, 0x31);
				Der.Read(p7, ref pos, 0x30);
				if (pos < sd.End && p7[pos] == 0xA0) {
					Der.Tlv set = Der.Read(p7, ref pos, 0xA0);
					for (int p = set.Start; p < set.End;) {
						int begin = p;
						Der.Read(p7, ref p, -1);
						ders.Add(p7.Skip(begin).Take(p - begin).ToArray());
					}
				}
			} catch (FormatException) {
				return Fail(CRYPT_E_ASN1_BADTAG, IntPtr.Zero);
			}
			lock (sync) {
				Store st = NewStore();
				try {
					foreach (byte[] der in ders)
						st.Certs.Add(Build(der, st));
				} catch (CryptographicException) {
					return Fail(CRYPT_E_ASN1_BADTAG, IntPtr.Zero);
				}
				return st.Handle;
			}
		}

		/// <summary>
		/// Only CRYPT_DELETEKEYSET (0x10) is kept here: it removes the named key container, so the
		/// certificates that used it no longer report a private key.
		/// </summary>
		internal static bool CryptAcquireContext(ref IntPtr phProv, string szContainer, string szProvider, uint dwProvType, uint dwFlags) {
			if ((dwFlags & 0x10) == 0)
				return Fail(NTE_BAD_FLAGS, false);
			lock (sync) {
				phProv = IntPtr.Zero;
				bool found = false;
				foreach (Cert c in contexts.Values) {
					if (c.KeyInfo != null && new string(c.KeyInfo->Y) == szContainer) {
						c.KeyInfo = null;
						found = true;
					}
				}
				return found || Fail(NTE_BAD_KEYSET, false);
			}
		}

		/// <summary>Returns the characters written including the null, or the size needed when psz is null.</summary>
		internal static int CertNameToStr(ref CRYPT_BLOB pName, uint dwStrType, char* psz, int csz) {
			string s;
			fixed (CRYPT_BLOB* name = &pName) {
				try {
					s = NameCodec.Format(BlobBytes(name), dwStrType);
				} catch (FormatException) {
					if (psz != null && csz > 0)
						*psz = '\0';
					return Fail(CRYPT_E_ASN1_BADTAG, 0);
				}
			}
			if (psz == null || csz == 0)
				return s.Length + 1;
			int n = Math.Min(s.Length, csz - 1);
			for (int i = 0; i < n; i++)
				psz[i] = s[i];
			psz[n] = '\0';
			return n + 1;
		}

		internal static bool CertStrToName(string pszX500, IntPtr pbEncoded, ref int pcbEncoded) {
			byte[] der;
			try {
				der = NameCodec.Encode(pszX500);
			} catch (FormatException) {
				pcbEncoded = 0;
				return Fail(CRYPT_E_INVALID_X500_STRING, false);
			}
			if (pbEncoded != IntPtr.Zero) {
				if (pcbEncoded < der.Length) {
					pcbEncoded = der.Length;
					return Fail(ERROR_MORE_DATA, false);
				}
				Marshal.Copy(der, 0, pbEncoded, der.Length);
			}
			pcbEncoded = der.Length;
			return true;
		}

		/// <summary>The system text of the codes set here; others as the runtime words them.</summary>
		internal static string FormatMessage(int code) {
			switch (code) {
				case ERROR_INVALID_PASSWORD: return "The specified network password is not correct.";
				case ERROR_MORE_DATA: return "More data is available.";
				case E_INVALIDARG: return "The parameter is incorrect.";
				case NTE_BAD_FLAGS: return "Invalid flags specified.";
				case NTE_BAD_KEYSET: return "Keyset does not exist";
				case CRYPT_E_BAD_ENCODE: return "An error occurred during encode or decode operation.";
				case CRYPT_E_NOT_FOUND: return "Cannot find object or property.";
				case CRYPT_E_EXISTS: return "The object or property already exists.";
				case CRYPT_E_INVALID_X500_STRING: return "The string contains an invalid X500 name attribute key, oid, value or delimiter.";
				case CRYPT_E_ASN1_BADTAG: return "ASN1 bad tag value met.";
				default: return new Win32Exception(code).Message;
			}
		}
	}
}
