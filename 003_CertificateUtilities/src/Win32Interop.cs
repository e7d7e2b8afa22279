using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using Crypt32Stub;
namespace nsoftware.Sys.Internal.Public
{
	// Win32 structures CryptoHelpers reads and fills, laid out as in wincrypt.h, schannel.h,
	// bcrypt.h/ncrypt.h and sspi.h (sequential, natural alignment).

	/// <summary>CRYPT_INTEGER_BLOB / CRYPT_DATA_BLOB / CERT_NAME_BLOB.</summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct CRYPT_BLOB
	{
		/// <summary>
		/// Field order and widths must match the native struct. On 64-bit, 4 bytes of padding
		/// follow cbData, so the struct is 16 bytes (8 on 32-bit).
		/// </summary>
		internal int cbData;
		internal IntPtr pbData;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct CRYPT_BIT_BLOB
	{
		internal int cbData;
		internal byte* pbData;
		/// <summary>
		/// Unused low bits in the last byte. The bits in use are cbData * 8 - cUnusedBits, e.g. 2
		/// bytes with 3 unused hold 13 bits.
		/// </summary>
		internal int cUnusedBits;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct CRYPT_ALGORITHM_IDENTIFIER
	{
		internal IntPtr pszObjId;
		internal CRYPT_BLOB Parameters;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct CERT_PUBLIC_KEY_INFO
	{
		internal CRYPT_ALGORITHM_IDENTIFIER Algorithm;
		internal CRYPT_BIT_BLOB PublicKey;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct CERT_EXTENSION
	{
		internal IntPtr pszObjId;
		/// <summary>
		/// BOOL rather than bool: a C# bool field would be 1 byte here and no longer match the
		/// native 4-byte flag.
		/// </summary>
		internal BOOL fCritical;
		internal CRYPT_BLOB Value;
	}

	/// <summary>Win32 BOOL as it sits inside structures (4 bytes, so that the layout stays blittable).</summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct BOOL
	{
		internal int Value;

		/// <summary>
		/// Any nonzero value is true, not only 1.
		/// </summary>
		public static implicit operator bool(BOOL b) => b.Value != 0;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct CERT_INFO
	{
		/// <summary>
		/// Read in place through CERT_CONTEXT.pCertInfo, so order and widths must stay as in
		/// wincrypt.h; a change shifts every later field.
		/// </summary>
		internal uint dwVersion;
		internal CRYPT_BLOB SerialNumber;
		internal CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
		internal CRYPT_BLOB Issuer;
		internal FILETIME NotBefore;
		internal FILETIME NotAfter;
		internal CRYPT_BLOB Subject;
		internal CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
		internal CRYPT_BIT_BLOB IssuerUniqueId;
		internal CRYPT_BIT_BLOB SubjectUniqueId;
		internal uint cExtension;
		internal CERT_EXTENSION* rgExtension;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct CERT_CONTEXT
	{
		internal int dwCertEncodingType;
		internal byte* pbCertEncoded;
		internal uint cbCertEncoded;
		internal CERT_INFO* pCertInfo;
		/// <summary>
		/// crypt32 owns this structure; it is read here through the pointers crypt32 returns and
		/// released with CertFreeCertificateContext.
		/// </summary>
		internal IntPtr hCertStore;
	}

	/// <summary>CRYPT_KEY_PROV_INFO: Y container name, K provider name, W provider type, co flags.</summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct KeyProviderInfo
	{
		/// <summary>
		/// When filled by CertGetCertificateContextProperty, Y and K point into the same buffer
		/// after the struct, so that buffer must stay alive while they are read.
		/// </summary>
		internal char* Y;
		internal char* K;
		internal uint W;
		internal uint co;
		internal uint cProvParam;
		internal IntPtr rgProvParam;
		internal uint dwKeySpec;
	}

	/// <summary>SCH_CREDENTIALS (SCH_CREDENTIALS_VERSION 5).</summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct SchannelCredential
	{
		internal uint S;                 // dwVersion
		internal uint v;                 // dwCredFormat
		internal uint w;                 // cCreds
		internal CERT_CONTEXT** Q;       // paCred
		internal void* ct;               // hRootStore
		internal uint h;                 // cMappers
		internal void* X;                // aphMappers
		internal uint o;                 // dwSessionLifespan
		internal uint cu;                // dwFlags
		internal uint k;                 // cTlsParameters
		internal CredentialFlags* W;     // pTlsParameters
	}

	/// <summary>TLS_PARAMETERS.</summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct CredentialFlags
	{
		internal uint cAlpnIds;
		internal void* Q;                // rgstrAlpnIds
		internal uint v;                 // grbitDisabledProtocols
		internal uint w;                 // cDisabledCrypto
		internal IntPtr cs;              // pDisabledCrypto
		internal uint h;                 // dwFlags
	}

	/// <summary>SCHANNEL_CRED (SCHANNEL_CRED_VERSION 4).</summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct CredentialSpec
	{
		internal uint Y;                 // dwVersion
		internal uint K;                 // cCreds
		internal CERT_CONTEXT** W;       // paCred
		internal void* S;                // hRootStore
		internal uint N;                 // cMappers
		internal void* e;                // aphMappers
		internal uint c;                 // cSupportedAlgs
		internal uint* Q;                // palgSupportedAlgs
		internal int cq;                 // grbitEnabledProtocols
		internal int L;                  // dwMinimumCipherStrength
		internal uint x;                 // dwMaximumCipherStrength
		internal uint s;                 // dwSessionLifespan
		internal uint cr;                // dwFlags
		internal int B;                  // dwCredFormat
	}

	/// <summary>CredHandle; a class so that it can be null and is passed by reference.</summary>
	[StructLayout(LayoutKind.Sequential)]
	internal sealed class SecHandle
	{
		/// <summary>
		/// IntPtr keeps each half pointer-sized, as the native ULONG_PTR is: 16 bytes in all in a
		/// 64-bit process, 8 in a 32-bit one.
		/// </summary>
		internal IntPtr dwLower;
		internal IntPtr dwUpper;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct BCryptBuffer
	{
		internal uint cbBuffer;
		internal uint BufferType;
		internal IntPtr pvBuffer;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct NCryptBufferDesc
	{
		internal uint ulVersion;
		internal uint cBuffers;
		internal BCryptBuffer* pBuffers;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct NCryptKeyName
	{
		[MarshalAs(UnmanagedType.LPWStr)] internal string pszName;
		[MarshalAs(UnmanagedType.LPWStr)] internal string pszAlgid;
		internal int dwLegacyKeySpec;
		internal int dwFlags;
	}

	/// <summary>A failed system call; the message carries the system's text for the error.</summary>
	internal class NSSystemException : Exception
	{
		internal NSSystemException(string message) : base(message) { }
	}

	/// <summary>
	/// crypt32 certificate and store functions. Off Windows there is no crypt32, so each call is
	/// handed on to the managed replacement in stubs/crypt32.
	/// </summary>
	internal static unsafe class vr
	{
		/// <summary>
		/// Checked once at type load. Every wrapper below branches on it, so off Windows no
		/// crypt32.dll entry point is ever called.
		/// </summary>
		internal static readonly bool OnWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

		/// <summary>
		/// Called with psz null and csz 0, it returns the needed size in characters, terminating
		/// null included. Off Windows the encoding type is not passed on.
		/// </summary>
		internal static int G(int dwCertEncodingType, ref CRYPT_BLOB pName, uint dwStrType, char* psz, int csz) =>
			OnWindows ? CertNameToStrW(dwCertEncodingType, ref pName, dwStrType, psz, csz) : Crypt32.CertNameToStr(ref pName, dwStrType, psz, csz);

		internal static bool i(IntPtr hCertStore, CERT_CONTEXT* pCertContext, int dwAddDisposition, CERT_CONTEXT** ppStoreContext) =>
			OnWindows ? CertAddCertificateContextToStore(hCertStore, pCertContext, dwAddDisposition, ppStoreContext) : Crypt32.CertAddCertificateContextToStore(hCertStore, pCertContext, dwAddDisposition, ppStoreContext);

		internal static bool x(IntPtr hCertStore, int dwCertEncodingType, byte* pbCertEncoded, int cbCertEncoded, int dwAddDisposition, ref CERT_CONTEXT* ppCertContext) =>
			OnWindows ? CertAddEncodedCertificateToStore(hCertStore, dwCertEncodingType, pbCertEncoded, cbCertEncoded, dwAddDisposition, ref ppCertContext) : Crypt32.CertAddEncodedCertificateToStore(hCertStore, pbCertEncoded, cbCertEncoded, dwAddDisposition, ref ppCertContext);

		/// <summary>
		/// Off Windows only the string and output buffer go through, so dwStrType, pvReserved and
		/// ppszError have no effect there. A zero pbEncoded asks for the size in pcbEncoded.
		/// </summary>
		internal static bool W(int dwCertEncodingType, string pszX500, int dwStrType, IntPtr pvReserved, IntPtr pbEncoded, ref int pcbEncoded, IntPtr ppszError) =>
			OnWindows ? CertStrToNameW(dwCertEncodingType, pszX500, dwStrType, pvReserved, pbEncoded, ref pcbEncoded, ppszError) : Crypt32.CertStrToName(pszX500, pbEncoded, ref pcbEncoded);

		/// <summary>
		/// Pass the previous result as pPrevCertContext to continue a search. crypt32 frees that
		/// context on each call, so it must not be freed again. Off Windows the encoding type and
		/// find flags are not passed on.
		/// </summary>
		internal static CERT_CONTEXT* u(IntPtr hCertStore, int dwCertEncodingType, int dwFindFlags, int dwFindType, IntPtr pvFindPara, CERT_CONTEXT* pPrevCertContext) =>
			OnWindows ? CertFindCertificateInStore(hCertStore, dwCertEncodingType, dwFindFlags, dwFindType, pvFindPara, pPrevCertContext) : Crypt32.CertFindCertificateInStore(hCertStore, dwFindType, pvFindPara, pPrevCertContext);

		/// <summary>
		/// With pvData zero, the needed size is returned in pcbData; call again with a buffer of
		/// that size.
		/// </summary>
		internal static bool r(CERT_CONTEXT* pCertContext, int dwPropId, IntPtr pvData, ref int pcbData) =>
			OnWindows ? CertGetCertificateContextProperty(pCertContext, dwPropId, pvData, ref pcbData) : Crypt32.CertGetCertificateContextProperty(pCertContext, dwPropId, pvData, ref pcbData);

		/// <summary>
		/// The buffer behind pvData must be pcbData bytes as returned by the size query, not
		/// sizeof(KeyProviderInfo), because the strings follow the struct.
		/// </summary>
		internal static bool o(CERT_CONTEXT* pCertContext, int dwPropId, KeyProviderInfo* pvData, ref int pcbData) =>
			r(pCertContext, dwPropId, (IntPtr) pvData, ref pcbData);

		/// <summary>
		/// The context is freed by this call even when it fails, so it must not be used or freed
		/// afterwards.
		/// </summary>
		internal static bool O(CERT_CONTEXT* pCertContext) =>
			OnWindows ? CertDeleteCertificateFromStore(pCertContext) : Crypt32.CertDeleteCertificateFromStore(pCertContext);

		internal static IntPtr s(CRYPT_BLOB* pPFX, string szPassword, uint dwFlags) =>
			OnWindows ? PFXImportCertStore(pPFX, szPassword, dwFlags) : Crypt32.PFXImportCertStore(pPFX, szPassword, dwFlags);

		[DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int CertNameToStrW(int dwCertEncodingType, ref CRYPT_BLOB pName, uint dwStrType, char* psz, int csz);

		[DllImport("crypt32.dll", SetLastError = true)]
		private static extern bool CertAddCertificateContextToStore(IntPtr hCertStore, CERT_CONTEXT* pCertContext, int dwAddDisposition, CERT_CONTEXT** ppStoreContext);

		[DllImport("crypt32.dll", SetLastError = true)]
		private static extern bool CertAddEncodedCertificateToStore(IntPtr hCertStore, int dwCertEncodingType, byte* pbCertEncoded, int cbCertEncoded, int dwAddDisposition, ref CERT_CONTEXT* ppCertContext);

		[DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool CertStrToNameW(int dwCertEncodingType, string pszX500, int dwStrType, IntPtr pvReserved, IntPtr pbEncoded, ref int pcbEncoded, IntPtr ppszError);

		[DllImport("crypt32.dll", SetLastError = true)]
		private static extern CERT_CONTEXT* CertFindCertificateInStore(IntPtr hCertStore, int dwCertEncodingType, int dwFindFlags, int dwFindType, IntPtr pvFindPara, CERT_CONTEXT* pPrevCertContext);

		[DllImport("crypt32.dll", SetLastError = true)]
		private static extern bool CertGetCertificateContextProperty(CERT_CONTEXT* pCertContext, int dwPropId, IntPtr pvData, ref int pcbData);

		[DllImport("crypt32.dll", SetLastError = true)]
		private static extern bool CertDeleteCertificateFromStore(CERT_CONTEXT* pCertContext);

		[DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr PFXImportCertStore(CRYPT_BLOB* pPFX, string szPassword, uint dwFlags);
	}

	/// <summary>Win32 error helpers: m = GetLastError, u = FormatMessage, B = text of the last error.</summary>
	internal static class rt
	{
		/// <summary>
		/// Read straight after the failing call; the crypt32 and advapi32 imports set SetLastError
		/// for this. The ncrypt functions return their status instead.
		/// </summary>
		internal static int m() => vr.OnWindows ? Marshal.GetLastWin32Error() : Crypt32.LastError;

		internal static string u(int code) => vr.OnWindows ? new Win32Exception(code).Message : Crypt32.FormatMessage(code);

		internal static string B() => u(m());
	}

	/// <summary>Memory and time helpers: m = FILETIME to DateTime (UTC), y = memcpy.</summary>
	internal static unsafe class rj
	{
		/// <summary>
		/// The halves are ints, so the low one is widened through uint to keep its sign out of the
		/// high half. A low half of -1 stays 0xFFFFFFFF. A negative total makes FromFileTimeUtc
		/// throw ArgumentOutOfRangeException.
		/// </summary>
		internal static DateTime m(FILETIME ft) => DateTime.FromFileTimeUtc((long) ft.dwHighDateTime << 32 | (uint) ft.dwLowDateTime);

		/// <summary>
		/// Arguments in memcpy order (destination first), while MemoryCopy takes the source first.
		/// len is also given as the destination size, so dst must hold len bytes.
		/// </summary>
		internal static void y(byte* dst, byte* src, int len) => Buffer.MemoryCopy(src, dst, len, len);
	}

	/// <summary>crypt32, advapi32 and ncrypt (CNG key storage) entry points called by name.</summary>
	internal static unsafe partial class WinSSL
	{
		internal delegate bool CryptAcquireContextFn(ref IntPtr phProv, string szContainer, string szProvider, uint dwProvType, uint dwFlags);
		internal delegate uint NCryptSetPropertyFn(nint hObject, string pszProperty, byte[] pbInput, int cbInput, uint dwFlags);
		internal delegate uint NCryptExportKeyFn(nint hKey, IntPtr hExportKey, string pszBlobType, IntPtr pParameterList, byte[] pbOutput, int cbOutput, out int pcbResult, int dwFlags);

		/// <summary>
		/// Bound once at type load. The NCrypt delegates have no off-Windows branch and always call
		/// ncrypt.dll.
		/// </summary>
		internal static readonly CryptAcquireContextFn CryptAcquireContext = vr.OnWindows ? CryptAcquireContextW : Crypt32.CryptAcquireContext;
		internal static readonly NCryptSetPropertyFn NCryptSetProperty = NCryptSetPropertyW;
		internal static readonly NCryptExportKeyFn NCryptExportKey = NCryptExportKeyW;

		internal static bool CertGetCertificateContextProperty(IntPtr pCertContext, int dwPropId, IntPtr pvData, ref int pcbData) =>
			vr.r((CERT_CONTEXT*) pCertContext, dwPropId, pvData, ref pcbData);

		internal static IntPtr CertCreateCertificateContext(int dwCertEncodingType, byte[] pbCertEncoded, int cbCertEncoded) =>
			vr.OnWindows ? CertCreateCertificateContextW(dwCertEncodingType, pbCertEncoded, cbCertEncoded) : Crypt32.CertCreateCertificateContext(pbCertEncoded, cbCertEncoded);

		internal static bool CertFreeCertificateContext(IntPtr pCertContext) =>
			vr.OnWindows ? CertFreeCertificateContextW(pCertContext) : Crypt32.CertFreeCertificateContext(pCertContext);

		/// <summary>
		/// The blob goes by reference because crypt32 takes a pointer to it. Off Windows only the
		/// provider and blob are passed on.
		/// </summary>
		internal static IntPtr CertOpenStore(int lpszStoreProvider, int dwEncodingType, IntPtr hCryptProv, int dwFlags, CRYPT_BLOB pvPara) =>
			vr.OnWindows ? CertOpenStoreW((IntPtr) lpszStoreProvider, dwEncodingType, hCryptProv, dwFlags, ref pvPara) : Crypt32.CertOpenStore(lpszStoreProvider, pvPara);

		internal static uint NCryptOpenStorageProvider(ref nint phProvider, string pszProviderName) => NCryptOpenStorageProviderW(ref phProvider, pszProviderName, 0);

		/// <summary>
		/// pszScope is always null. ppEnumState starts at 0 and must be carried from call to call.
		/// </summary>
		internal static uint NCryptEnumKeys(nint hProvider, ref nint ppKeyName, ref nint ppEnumState, int dwFlags) =>
			NCryptEnumKeysW(hProvider, null, ref ppKeyName, ref ppEnumState, dwFlags);

		[DllImport("crypt32.dll", EntryPoint = "CertCreateCertificateContext", SetLastError = true)]
		private static extern IntPtr CertCreateCertificateContextW(int dwCertEncodingType, byte[] pbCertEncoded, int cbCertEncoded);

		[DllImport("crypt32.dll", EntryPoint = "CertFreeCertificateContext", SetLastError = true)]
		private static extern bool CertFreeCertificateContextW(IntPtr pCertContext);

		[DllImport("crypt32.dll", EntryPoint = "CertOpenStore", SetLastError = true)]
		private static extern IntPtr CertOpenStoreW(IntPtr lpszStoreProvider, int dwEncodingType, IntPtr hCryptProv, int dwFlags, ref CRYPT_BLOB pvPara);

		[DllImport("advapi32.dll", EntryPoint = "CryptAcquireContextW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool CryptAcquireContextW(ref IntPtr phProv, string szContainer, string szProvider, uint dwProvType, uint dwFlags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptSetProperty", CharSet = CharSet.Unicode)]
		private static extern uint NCryptSetPropertyW(nint hObject, string pszProperty, byte[] pbInput, int cbInput, uint dwFlags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptExportKey", CharSet = CharSet.Unicode)]
		private static extern uint NCryptExportKeyW(nint hKey, IntPtr hExportKey, string pszBlobType, IntPtr pParameterList, byte[] pbOutput, int cbOutput, out int pcbResult, int dwFlags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
		private static extern uint NCryptOpenStorageProviderW(ref nint phProvider, string pszProviderName, int dwFlags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptEnumKeys", CharSet = CharSet.Unicode)]
		private static extern uint NCryptEnumKeysW(nint hProvider, string pszScope, ref nint ppKeyName, ref nint ppEnumState, int dwFlags);

		[DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
		internal static extern uint NCryptImportKey(nint hProvider, nint hImportKey, string pszBlobType, NCryptBufferDesc* pParameterList, ref nint phKey, byte[] pbData, int cbData, int dwFlags);

		[DllImport("ncrypt.dll")]
		internal static extern uint NCryptFinalizeKey(nint hKey, int dwFlags);

		[DllImport("ncrypt.dll")]
		internal static extern uint NCryptFreeObject(nint hObject);

		[DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
		internal static extern uint NCryptOpenKey(nint hProvider, ref nint phKey, string pszKeyName, int dwLegacyKeySpec, int dwFlags);

		[DllImport("ncrypt.dll")]
		internal static extern uint NCryptDeleteKey(nint hKey, int dwFlags);

		[DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
		internal static extern uint NCryptGetProperty(nint hObject, string pszProperty, byte[] pbOutput, int cbOutput, ref int pcbResult, int dwFlags);
	}

	/// <summary>secur32 (SSPI) credential functions.</summary>
	internal static unsafe class SecurityBase
	{
		/// <summary>
		/// [In, Out] makes the handle the call writes copy back into phCredential; a class argument
		/// is otherwise marshalled in only.
		/// </summary>
		[DllImport("secur32.dll", EntryPoint = "AcquireCredentialsHandleW", CharSet = CharSet.Unicode)]
		internal static extern int AcquireCredentialsHandle(string pszPrincipal, string pszPackage, int fCredentialUse, void* pvLogonId, void* pAuthData, nuint pGetKeyFn, nuint pvGetKeyArgument, [In, Out] SecHandle phCredential, void* ptsExpiry);

		[DllImport("secur32.dll")]
		internal static extern int FreeCredentialsHandle([In] SecHandle phCredential);
	}
}
