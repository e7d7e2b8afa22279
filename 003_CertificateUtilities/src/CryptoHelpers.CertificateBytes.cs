using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;
namespace CertificateUtilities
{
		internal sealed partial class CryptoHelpers
	{
			/// <summary>The encoded certificate of a context. Like GetSubjectBytes, no null check.</summary>
			internal static unsafe byte[] GetCertificateBytes(IntPtr intPtr) {
			CERT_CONTEXT* structPtr1 = (CERT_CONTEXT*) (void*) intPtr;
			byte[] destination = new byte[(*structPtr1).cbCertEncoded];
			Marshal.Copy((IntPtr) (*structPtr1).pbCertEncoded, destination, 0, destination.Length);
			return destination;
		}
	}
}
