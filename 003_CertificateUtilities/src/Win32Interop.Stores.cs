using System;
using System.Runtime.InteropServices;
using Crypt32Stub;
namespace nsoftware.Sys.Internal.Public
{
	/// <summary>crypt32 system-store functions the certificate selector's store service calls.</summary>
	internal static unsafe partial class WinSSL
	{
		/// <summary>
		/// Returning false from the callback stops the enumeration.
		/// </summary>
		internal delegate bool CertEnumSystemStoreCallback([MarshalAs(UnmanagedType.LPWStr)] string pvSystemStore, uint dwFlags, IntPtr pStoreInfo, IntPtr pvReserved, IntPtr pvArg);

		internal static bool CertEnumSystemStore(uint dwFlags, IntPtr pvSystemStoreLocationPara, IntPtr pvArg, CertEnumSystemStoreCallback pfnEnum) =>
			vr.OnWindows ? CertEnumSystemStoreW(dwFlags, pvSystemStoreLocationPara, pvArg, pfnEnum) : Crypt32.CertEnumSystemStore(dwFlags, pvSystemStoreLocationPara, pvArg, pfnEnum);

		/// <summary>
		/// The provider is a predefined number passed where crypt32 expects a string pointer, hence
		/// the IntPtr cast. Off Windows the encoding type and hCryptProv are not passed on.
		/// </summary>
		internal static IntPtr CertOpenStore(int lpszStoreProvider, int dwEncodingType, IntPtr hCryptProv, int dwFlags, string pvPara) =>
			vr.OnWindows ? CertOpenStoreSystemW((IntPtr) lpszStoreProvider, dwEncodingType, hCryptProv, dwFlags, pvPara) : Crypt32.CertOpenStore(lpszStoreProvider, dwFlags, pvPara);

		/// <summary>
		/// Off Windows dwFlags is not passed on.
		/// </summary>
		internal static bool CertCloseStore(IntPtr hCertStore, int dwFlags) =>
			vr.OnWindows ? CertCloseStoreW(hCertStore, dwFlags) : Crypt32.CertCloseStore(hCertStore);

		[DllImport("crypt32.dll", EntryPoint = "CertEnumSystemStore", SetLastError = true)]
		private static extern bool CertEnumSystemStoreW(uint dwFlags, IntPtr pvSystemStoreLocationPara, IntPtr pvArg, CertEnumSystemStoreCallback pfnEnum);

		[DllImport("crypt32.dll", EntryPoint = "CertOpenStore", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr CertOpenStoreSystemW(IntPtr lpszStoreProvider, int dwEncodingType, IntPtr hCryptProv, int dwFlags, string pvPara);

		[DllImport("crypt32.dll", EntryPoint = "CertCloseStore", SetLastError = true)]
		private static extern bool CertCloseStoreW(IntPtr hCertStore, int dwFlags);
	}
}
