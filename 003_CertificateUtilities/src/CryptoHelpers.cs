/*
 * Static helpers that read data out of native certificate contexts, look certificates up in
 * stores, open stores over byte blobs, acquire security-package credentials and manage CNG keys,
 * all through raw pointers and handles. The field readers cast an IntPtr to CERT_CONTEXT or
 * CERT_EXTENSION and return strings, byte copies or counts, mostly returning empty values when a
 * pointer is zero. The finders walk a store by passing the previous context back into vr.u until a
 * match is found or the walk returns zero, and throw NSSystemException when nothing matches.
 * Distinguished names are matched both as given and after NormalizeDistinguishedName, through
 * DistinguishedNameContains. The key methods open a provider and a key, act on them, and free both
 * handles in finally blocks.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;
namespace CertificateUtilities
{
		internal sealed partial class CryptoHelpers
	{
			/// <summary>
			/// Returns an empty string when the context or its certificate info is missing;
			/// otherwise the signature algorithm's object identifier is read as a null-terminated
			/// 8-bit string and passed through MapOidToAlgorithmName, so unknown identifiers come
			/// back as the dotted string itself.
			/// </summary>
			internal static unsafe String GetSignatureAlgorithm(IntPtr intPtr) {
			CERT_CONTEXT* structPtr1 = (CERT_CONTEXT*) (void*) intPtr;
			return (IntPtr) structPtr1 == IntPtr.Zero || (IntPtr) (*structPtr1).pCertInfo == IntPtr.Zero ? string.Empty : CryptoHelpers.MapOidToAlgorithmName(new string((sbyte*) (*(*structPtr1).pCertInfo).SignatureAlgorithm.pszObjId));
		}

			internal static unsafe String GetCertificateVersion(IntPtr intPtr) {
			CERT_CONTEXT* structPtr1 = (CERT_CONTEXT*) (void*) intPtr;
			if (!((IntPtr) structPtr1 != IntPtr.Zero) || !((IntPtr) (*structPtr1).pCertInfo != IntPtr.Zero))
				return string.Empty;
			// dwVersion counts from zero, so 0, 1 and 2 become "V1", "V2" and "V3"; any other
			// value falls to the default branch and is returned as its decimal text, so 3 yields
			// "3".
			switch ((int) (*(*structPtr1).pCertInfo).dwVersion)
			{
				case 0:
					return "V1";
				case 1:
					return "V2";
				case 2:
					return "V3";
				default:
					return (*(*structPtr1).pCertInfo).dwVersion.ToString();
			}
		}

			/// <summary>
			/// Same guard and mapping as GetSignatureAlgorithm, but reads the algorithm identifier
			/// of the subject public key info instead of the signature algorithm.
			/// </summary>
			internal static unsafe String GetPublicKeyAlgorithm(IntPtr intPtr) {
			CERT_CONTEXT* structPtr1 = (CERT_CONTEXT*) (void*) intPtr;
			return (IntPtr) structPtr1 == IntPtr.Zero || (IntPtr) (*structPtr1).pCertInfo == IntPtr.Zero ? string.Empty : CryptoHelpers.MapOidToAlgorithmName(new string((sbyte*) (*(*structPtr1).pCertInfo).SubjectPublicKeyInfo.Algorithm.pszObjId));
		}

			/// <summary>
			/// Formats the subject name through vr.G into a 1001-char stack-pinned buffer; a zero
			/// return leaves the result as the empty string, and a non-zero return reads the buffer
			/// up to its first null char. Unlike the guarded readers, the context pointer is not
			/// checked here.
			/// </summary>
			internal static unsafe String GetSubjectName(IntPtr intPtr) {
			CERT_CONTEXT* structPtr1 = (CERT_CONTEXT*) (void*) intPtr;
			string str = "";
			char[] chArray = new char[1001];
			fixed (char* chPtr = chArray) {
				if (0 != vr.G((*structPtr1).dwCertEncodingType, ref (*(*structPtr1).pCertInfo).Subject, 536870915U, chPtr, chArray.Length))
					str = new string(chPtr);
			}
			return str;
		}

			/// <summary>
			/// Copies the raw encoded subject blob: the array is sized by cbData and filled from
			/// pbData, so an empty blob gives a zero-length array.
			/// </summary>
			internal static unsafe byte[] GetSubjectBytes(IntPtr intPtr) {
			CERT_CONTEXT* structPtr1 = (CERT_CONTEXT*) (void*) intPtr;
			CRYPT_BLOB subject = (*(*structPtr1).pCertInfo).Subject;
			byte[] destination = new byte[subject.cbData];
			Marshal.Copy(subject.pbData, destination, 0, destination.Length);
			return destination;
		}

			/// <summary>
			/// Issuer counterpart of GetSubjectName: same 1001-char buffer, same flags passed to
			/// vr.G, and the empty string when that call returns zero.
			/// </summary>
			internal static unsafe String GetIssuerName(IntPtr intPtr) {
			CERT_CONTEXT* structPtr1 = (CERT_CONTEXT*) (void*) intPtr;
			string str = "";
			char[] chArray = new char[1001];
			fixed (char* chPtr = chArray) {
				if (0 != vr.G((*structPtr1).dwCertEncodingType, ref (*(*structPtr1).pCertInfo).Issuer, 536870915U, chPtr, chArray.Length))
					str = new string(chPtr);
			}
			return str;
		}

			/// <summary>
			/// Issuer counterpart of GetSubjectBytes, returning a copy of the encoded issuer blob
			/// sized by its cbData.
			/// </summary>
			internal static unsafe byte[] GetIssuerBytes(IntPtr intPtr) {
			CERT_CONTEXT* structPtr1 = (CERT_CONTEXT*) (void*) intPtr;
			CRYPT_BLOB issuer = (*(*structPtr1).pCertInfo).Issuer;
			byte[] destination = new byte[issuer.cbData];
			Marshal.Copy(issuer.pbData, destination, 0, destination.Length);
			return destination;
		}

			/// <summary>
			/// Returns an empty string for a missing context; otherwise the NotBefore value from
			/// rj.m is shifted to local time and formatted with the invariant culture, so the month
			/// abbreviation does not depend on the thread's culture.
			/// </summary>
			internal static unsafe String GetValidFrom(IntPtr intPtr) {
			CERT_CONTEXT* structPtr1 = (CERT_CONTEXT*) (void*) intPtr;
			if (!((IntPtr) structPtr1 != IntPtr.Zero) || !((IntPtr) (*structPtr1).pCertInfo != IntPtr.Zero))
				return string.Empty;
			DateTime dateTime = rj.m((*(*structPtr1).pCertInfo).NotBefore);
			dateTime = dateTime.ToLocalTime();
			return dateTime.ToString("dd-MMM-yyyy HH:mm:ss", (IFormatProvider) CultureInfo.InvariantCulture);
		}

			/// <summary>
			/// Same path as GetValidFrom, applied to NotAfter.
			/// </summary>
			internal static unsafe String GetValidTo(IntPtr intPtr) {
			CERT_CONTEXT* structPtr1 = (CERT_CONTEXT*) (void*) intPtr;
			if (!((IntPtr) structPtr1 != IntPtr.Zero) || !((IntPtr) (*structPtr1).pCertInfo != IntPtr.Zero))
				return string.Empty;
			DateTime dateTime = rj.m((*(*structPtr1).pCertInfo).NotAfter);
			dateTime = dateTime.ToLocalTime();
			return dateTime.ToString("dd-MMM-yyyy HH:mm:ss", (IFormatProvider) CultureInfo.InvariantCulture);
		}

			/// <summary>
			/// Passes the store handle, the context and num to vr.i; on a false return it throws,
			/// and the message text is built by rt.u from the value rt.m returns.
			/// </summary>
			internal static unsafe void AddCertificateToStore(IntPtr intPtr1, IntPtr intPtr2, int num) {
			CERT_CONTEXT* structPtr1 = (CERT_CONTEXT*) (void*) intPtr2;
			if (!vr.i(intPtr1, structPtr1, num, null))
				throw new NSSystemException("Can't add certificate to store: " + rt.u(rt.m()));
		}

			/// <summary>
			/// The incoming value of intPtr2 is handed to vr.x by reference as certCtx, and the
			/// certificate bytes stay pinned only for that call.
			/// </summary>
			internal static unsafe void ImportCertificate(IntPtr intPtr1, byte[] certificate, int num, ref IntPtr intPtr2)
	{
			CERT_CONTEXT* certCtx = (CERT_CONTEXT*) (void*) intPtr2;
			fixed (byte* pbData = certificate) {
		if (!vr.x(intPtr1, 65537, pbData, certificate.Length, num, ref certCtx))
			throw new NSSystemException("Can't add certificate to store.");
	}
			// Reached only when vr.x succeeded; whatever context pointer it left in certCtx is
			// written back to the caller's intPtr2.
			intPtr2 = (IntPtr) (void*) certCtx;
	}

		/// <summary>
		/// Tokenizer used by NormalizeDistinguishedName. It trims the remaining text, removes one
		/// token from its front and returns it, or returns null when nothing is left or a quoted
		/// value is never closed.
		/// </summary>
		private static String NextToken(ref string str)
	{
			string str1 = (string) null;
		str = str.Trim();
			int length;
			if (str.Length == 0)
			return (string) null;
		// '=' (61) and ',' (44) are returned as one-char tokens, so the caller can check the
		// separators between names and values.
		if ((int) str[0] == 61 || (int) str[0] == 44)
		{
			str1 = str.Substring(0, 1);
			str = str.Substring(1);
			return str1;
		}
			// A value starting with '"' (34) runs to the matching closing quote and keeps both
			// quotes; a backslash (92) skips the char after it, so an escaped quote does not end
			// the value.
			if ((int) str[0] == 34)
		{
				for (length = 1; length < str.Length; ++length) {
				if ((int) str[length] == 92) {
					++length;
				} else {
					if ((int) str[length] == 34) {
						str1 = str.Substring(0, length + 1);
						str = str.Substring(length + 1);
						return str1;
					}
				}
			}
			// No closing quote was found; null is returned and the remaining string is left as it
			// was after trimming.
			return (string) null;
		}
			// An unquoted token runs up to the next unescaped ',' or '=' and is not trimmed at its
			// end, so "CN =x" yields the token "CN " with its trailing space.
			for (length = 0; length < str.Length; ++length) {
			if ((int) str[length] == 92) {
				++length;
			} else {
				if ((int) str[length] == 44 || (int) str[length] == 61) {
					str1 = str.Substring(0, length);
					str = str.Substring(length);
					return str1;
				}
			}
		}
			// With no delimiter left, the rest of the string becomes the last token and the input
			// is emptied, which lets the caller's loop end.
			str1 = str;
		str = "";
		return str1;
	}

		/// <summary>
		/// Builds a canonical form of a distinguished name so that differently written names
		/// compare equal: keys are upper-cased and aliased, hex-encoded values are decoded, pairs
		/// are sorted and joined with ','. For example "cn=Bob, O=X" becomes "CN=Bob,O=X". Any
		/// input that does not parse as name=value pairs, or that throws while parsing, is returned
		/// unchanged.
		/// </summary>
		internal static String NormalizeDistinguishedName(string s)
	{
			string str1 = "";
		try {
			ArrayList arrayList1 = new ArrayList();
				ArrayList arrayList2 = new ArrayList();
				string str2 = s;
			string str3;
			// Each pass expects name, '=', value, then either ',' or the end of input; a missing
			// '=' or any other separator returns the input as it was given.
			while (str2.Length > 0)
			{
					string index = CryptoHelpers.NextToken(ref str2);
				if (CryptoHelpers.NextToken(ref str2) != "=")
					return s;
				str3 = CryptoHelpers.NextToken(ref str2);
				arrayList1.Add((object) index.ToUpper());
				arrayList2.Add((object) str3);
				str3 = CryptoHelpers.NextToken(ref str2);
				// Only a null separator together with an emptied input means the last pair has
				// been read.
				if (str3 == null && str2.Length == 0)
					break;
				if (str3 != ",")
					return s;
			}
				// Maps key aliases onto one spelling: S to ST, EMAIL and EMAILADDRESS to E, TITLE
				// to T.
				for (int index1 = 0; index1 < arrayList1.Count; ++index1) {
				string str4 = (string) arrayList1[index1];
				if (str4.Equals("S"))
						arrayList1[index1] = (object) "ST";
				if (str4.Equals("EMAIL"))
						arrayList1[index1] = (object) "E";
				if (str4.Equals("EMAILADDRESS"))
						arrayList1[index1] = (object) "E";
				if (str4.Equals("TITLE"))
						arrayList1[index1] = (object) "T";
				// "OID." is stripped first, so "OID.0.9.2342.19200300.100.1.1" also reaches the
				// UID check below.
				if (str4.StartsWith("OID.", StringComparison.Ordinal)) {
					str4 = str4.Substring(4);
					arrayList1[index1] = (object) str4;
				}
				if (str4.StartsWith("0.9.2342.19200300.100.1.1", StringComparison.Ordinal)) {
					str4 = "UID";
					arrayList1[index1] = (object) str4;
				}
				str3 = (string) arrayList2[index1];
				// A value starting with '#' is read as hex: the first byte is a tag, the second a
				// length that sizes the array, and the remaining hex pairs are the data. Data
				// longer than the length byte overflows the array, and that exception sends the
				// method to its catch, which returns the original string.
				if (str3.StartsWith("#", StringComparison.Ordinal))
				{
					byte num1 = Convert.ToByte(str3.Substring(1, 2), 16);
						byte num2 = Convert.ToByte(str3.Substring(3, 2), 16);
						byte[] numArray = new byte[(int) num2];
						int index4 = 0;
						for (int startIndex = 5; startIndex < str3.Length; startIndex += 2) {
						byte num3 = Convert.ToByte(str3.Substring(startIndex, 2), 16);
						numArray[index4] = num3;
						++index4;
					}
					// Tag 12 is decoded as UTF-8, tag 30 as big-endian UTF-16, and any other tag
					// with Encoding.Default.
					if ((int) num1 == 12) {
						str3 = Encoding.UTF8.GetString(numArray);
					} else {
						if ((int) num1 == 30) {
						str3 = Encoding.BigEndianUnicode.GetString(numArray);
					} else
						str3 = Encoding.Default.GetString(numArray);
				}
						arrayList2[index1] = (object) str3;
			}
		}
			// Bubble sort of the pairs: ordinal order on the key, then on the value for equal
			// keys, so repeated keys such as two OU entries end up in a fixed order whatever order
			// they were given in.
			for (int index1 = 0; index1 < arrayList1.Count; ++index1) {
			for (int index2 = arrayList1.Count - 1; index2 > index1; --index2) {
					string a = (string) arrayList1[index2 - 1];
					string b = (string) arrayList1[index2];
					string str4 = (string) arrayList2[index2 - 1];
					string str5 = (string) arrayList2[index2];
				if (string.CompareOrdinal(a, b) > 0 || string.CompareOrdinal(a, b) == 0 && string.CompareOrdinal(str4, str5) > 0) {
						arrayList1[index2 - 1] = (object) b;
						arrayList2[index2 - 1] = (object) str5;
						arrayList1[index2] = (object) a;
						arrayList2[index2] = (object) str4;
				}
			}
		}
			// Pairs are joined with a bare ',' and no space, so the result compares equal only to
			// another normalized name.
			for (int index = 0; index < arrayList1.Count; ++index)
		{
			if (str1.Length > 0)
					str1 += ",";
			str1 = str1 + (string) arrayList1[index] + "=" + (string) arrayList2[index];
		}
		} catch {
			// Any failure, such as a null token from an unclosed quote or bad hex, falls back to
			// the unnormalized input.
			str1 = s;
		}
		return str1;
	}

		/// <summary>
		/// Finds a certificate in a store through a chain of fallbacks, each tried only if the
		/// earlier ones found nothing: a vr.u lookup with a blob filled by vr.W from subName, then
		/// a walk comparing formatted subject names, then a second vr.u lookup on the name string,
		/// or for "*" the first certificate (optionally the first where property 6 has data).
		/// Encoded bytes, when given and not already matched, override the name result with the
		/// store certificate whose encoding is byte-identical. It throws when every step comes up
		/// empty.
		/// </summary>
		internal static unsafe IntPtr FindCertificate(IntPtr intPtr1, string subName, byte[] encoded, bool lookupName)
	{
			CERT_CONTEXT* certCtx = (CERT_CONTEXT*) null;
		CRYPT_BLOB hashBlob;
			// cbData starts at 2000 as the capacity passed to vr.W, and the char array behind
			// pbData holds at least that many bytes.
			hashBlob.cbData = 2000;
		char[] chArray = new char[2001];
			chArray[0] = char.MinValue;
		fixed (char* chPtr = chArray) {
			hashBlob.pbData = (IntPtr) (void*) chPtr;
			vr.W(65537, subName, 2, IntPtr.Zero, hashBlob.pbData, ref hashBlob.cbData, IntPtr.Zero);
			certCtx = vr.u(intPtr1, 65537, 0, 131079, (IntPtr) (void*) &hashBlob, null);
		}
		// Walks the whole store. Each subject is formatted into a 1001-char buffer and tested with
		// DistinguishedNameContains, first raw and then with both sides normalized. The walk ends
		// on a match, or when vr.u returns zero, which leaves certCtx null for the next step.
		if ((IntPtr) certCtx == IntPtr.Zero) {
			for (CERT_CONTEXT* pPrevCertContext = certCtx; (IntPtr) (certCtx = vr.u(intPtr1, 65537, 0, 0, IntPtr.Zero, pPrevCertContext)) != IntPtr.Zero; pPrevCertContext = certCtx) {
				char[] nameChars = new char[1001];
				nameChars[0] = char.MinValue;
				fixed (char* namePtr = nameChars)
				{
						string name = vr.G((*certCtx).dwCertEncodingType, ref (*(*certCtx).pCertInfo).Subject, 536870915U, namePtr, nameChars.Length) != 0 ? new string(namePtr) : "";
						if (CryptoHelpers.DistinguishedNameContains(subName, name) || CryptoHelpers.DistinguishedNameContains(CryptoHelpers.NormalizeDistinguishedName(subName), CryptoHelpers.NormalizeDistinguishedName(name)))
						break;
				}
			}
		}
		// Non-wildcard names get one more vr.u lookup, passing a pointer to the null-terminated
		// UTF-16 name; an empty subName skips both branches.
		if ((IntPtr) certCtx == IntPtr.Zero) {
				IntPtr num = IntPtr.Zero;
			if (subName.Length > 0 && !subName.Equals("*")) {
				fixed (char* chPtr = (subName + "\0").ToCharArray())
				{
						num = (IntPtr) (void*) chPtr;
						if ((IntPtr) certCtx == IntPtr.Zero)
						certCtx = vr.u(intPtr1, 65537, 0, 524295, num, null);
				}
			} else {
				if (subName.Equals("*")) {
						if ((IntPtr) certCtx == IntPtr.Zero) {
							for (CERT_CONTEXT* pPrevCertContext = certCtx; (IntPtr) (certCtx = vr.u(intPtr1, 65537, 0, 0, num, pPrevCertContext)) != IntPtr.Zero; pPrevCertContext = certCtx) {
							// With lookupName set, the walk keeps going until
							// CertGetCertificateContextProperty reports a non-zero size for
							// property 6; without it, the first certificate in the store ends the
							// walk.
							if (lookupName) {
									int num1 = 0;
								WinSSL.CertGetCertificateContextProperty((IntPtr) (void*) certCtx, 6, IntPtr.Zero, ref num1);
								if (num1 > 0)
									break;
							} else
								break;
						}
					}
				}
			}
		}
		// If the certificate found by name already has exactly the given encoding, encoded is
		// cleared so that the byte search below is skipped.
		if ((IntPtr) certCtx != IntPtr.Zero && encoded != null && encoded.Length > 0 && (long) (*certCtx).cbCertEncoded == (long) encoded.Length)
		{
				bool flag = true;
				int index;
				for (index = 0; flag && (long) index < (long) (*certCtx).cbCertEncoded; ++index)
				flag = (int) (*certCtx).pbCertEncoded[index] == (int) encoded[index];
			if (flag)
				encoded = (byte[]) null;
		}
		// A temporary context is created from the encoded bytes only to read its length and
		// encoding, and it is freed after the walk. Lengths are compared first and then bytes,
		// stopping at the first difference.
		if (encoded != null && encoded.Length > 0) {
				CERT_CONTEXT* certCtx1 = (CERT_CONTEXT*) (void*) WinSSL.CertCreateCertificateContext(65537, encoded, encoded.Length);
				CERT_CONTEXT* pPrevCertContext = (CERT_CONTEXT*) null;
			while ((IntPtr) (pPrevCertContext = vr.u(intPtr1, 65537, 0, 0, IntPtr.Zero, pPrevCertContext)) != IntPtr.Zero)
			{
				if ((long) (*certCtx1).cbCertEncoded == (long) (*pPrevCertContext).cbCertEncoded) {
						bool flag = true;
					int index;
					for (index = 0; flag && (long) index < (long) (*certCtx1).cbCertEncoded; ++index)
						flag = (int) (*certCtx1).pbCertEncoded[index] == (int) (*pPrevCertContext).pbCertEncoded[index];
					if (flag)
					{
						// On a byte match the name-based result is freed before certCtx is
						// replaced, so only the matched store certificate is returned.
						if ((IntPtr) certCtx != IntPtr.Zero)
							WinSSL.CertFreeCertificateContext((IntPtr) (void*) certCtx);
						certCtx = pPrevCertContext;
						break;
					}
				}
			}
			if ((IntPtr) certCtx1 != IntPtr.Zero)
				WinSSL.CertFreeCertificateContext((IntPtr) (void*) certCtx1);
		}
		// Last resort for "*" with no encoded bytes: the first certificate vr.u returns from the
		// store.
		if ((IntPtr) certCtx == IntPtr.Zero && subName.Equals("*") && (encoded == null || encoded.Length == 0))
			certCtx = vr.u(intPtr1, 65537, 0, 0, IntPtr.Zero, null);
		if ((IntPtr) certCtx == IntPtr.Zero)
			throw new NSSystemException("Cannot find specified certificate.");
		return (IntPtr) (void*) certCtx;
	}

		/// <summary>
		/// Walks the store until a certificate's formatted issuer and hex serial both equal the
		/// given strings exactly, by ordinal comparison; it throws if the walk ends without a
		/// match.
		/// </summary>
		internal static unsafe IntPtr FindCertificateBySerial(IntPtr intPtr1, string issuerName, string serialString)
	{
			CERT_CONTEXT* pCertContext = (CERT_CONTEXT*) null;
		for (CERT_CONTEXT* pPrevCertContext = pCertContext; (IntPtr) (pCertContext = vr.u(intPtr1, 65537, 0, 0, IntPtr.Zero, pPrevCertContext)) != IntPtr.Zero; pPrevCertContext = pCertContext) {
			string str = "";
			char[] chArray1 = new char[1001];
			fixed (char* chPtr = chArray1) {
				if (0 != vr.G((*pCertContext).dwCertEncodingType, ref (*(*pCertContext).pCertInfo).Issuer, 536870915U, chPtr, chArray1.Length))
					str = new string(chPtr);
			}
			string str1 = "";
			// The serial blob is read from its last byte to its first, each byte as two upper-case
			// hex digits, so bytes {0x01, 0xAB} give "AB01"; serialString has to be in that order
			// and case.
			byte* numPtr = (byte*) (void*) (*(*pCertContext).pCertInfo).SerialNumber.pbData;
			int cbData = (*(*pCertContext).pCertInfo).SerialNumber.cbData;
			while (cbData > 0)
				str1 += ((int) numPtr[--cbData]).ToString("X2");
			if (str.Equals(issuerName) && str1.Equals(serialString))
				break;
		}
		if ((IntPtr) pCertContext == IntPtr.Zero)
			throw new NSSystemException("Cannot find specified certificate.");
		return (IntPtr) (void*) pCertContext;
	}

		/// <summary>
		/// Chooses the search by thumbprint length: 16 or 20 bytes go to a single vr.u lookup with
		/// a flag picked by length, 32 bytes are matched by hashing each certificate, and any other
		/// length throws.
		/// </summary>
		internal static unsafe IntPtr FindCertificateByThumbprint(IntPtr certStoreHandle, byte[] thumbprint)
	{
			CERT_CONTEXT* pPrevCertContext1 = (CERT_CONTEXT*) null;
		if (thumbprint.Length == 16 || thumbprint.Length == 20)
		{
				uint dwFlags = thumbprint.Length == 20 ? 65536U : 262144U;
				CRYPT_BLOB hashBlob;
			fixed (byte* pbData = thumbprint)
			{
				hashBlob.cbData = thumbprint.Length;
				hashBlob.pbData = (IntPtr) (void*) pbData;
				pPrevCertContext1 = vr.u(certStoreHandle, 65537, 0, (int) dwFlags, (IntPtr) (void*) &hashBlob, null);
			}
		}
		else if (thumbprint.Length == 32) {
				// For 32 bytes every certificate's encoding from GetCertificateBytes is hashed
				// with SHA-256 and compared byte by byte. The inner loop stops at the first
				// difference, so index reaches 32 only on a full match, which ends the walk with
				// that context.
				CERT_CONTEXT* pPrevCertContext2 = pPrevCertContext1;
				SHA256 shA256 = SHA256.Create();
			while ((IntPtr) (pPrevCertContext1 = vr.u(certStoreHandle, 65537, 0, 0, IntPtr.Zero, pPrevCertContext2)) != IntPtr.Zero)
			{
					byte[] hash = shA256.ComputeHash(CryptoHelpers.GetCertificateBytes((IntPtr) (void*) pPrevCertContext1));
					int index;
				for (index = 0; index < thumbprint.Length; ++index) {
					if ((int) thumbprint[index] != (int) hash[index])
						break;
				}
				if (index == thumbprint.Length)
					break;
				pPrevCertContext2 = pPrevCertContext1;
			}
		} else
			throw new NSSystemException("Unsupported thumbprint hash algorithm.");
		if ((IntPtr) pPrevCertContext1 == IntPtr.Zero)
			throw new NSSystemException("Cannot find specified certificate.");
		return (IntPtr) (void*) pPrevCertContext1;
	}

		/// <summary>
		/// Allocates an array of the public key's cbData length and passes it pinned to rj.y along
		/// with pbData and that length.
		/// </summary>
		internal static unsafe byte[] GetPublicKeyBytes(
		CERT_PUBLIC_KEY_INFO keyInfo)
	{
			byte[] destination = new byte[keyInfo.PublicKey.cbData];
		fixed (byte* numPtr = destination)
			rj.y(numPtr, keyInfo.PublicKey.pbData, destination.Length);
		return destination;
	}

		/// <summary>
		/// Same pattern as GetPublicKeyBytes, applied to the algorithm parameters blob; zero-length
		/// parameters give an empty array.
		/// </summary>
		internal static unsafe byte[] GetAlgorithmParameters(
		CERT_PUBLIC_KEY_INFO keyInfo)
	{
			byte[] destination = new byte[keyInfo.Algorithm.Parameters.cbData];
		fixed (byte* numPtr = destination)
			rj.y(numPtr, (byte*) (void*) keyInfo.Algorithm.Parameters.pbData, destination.Length);
		return destination;
	}

		/// <summary>
		/// Returns 0 when the context or its certificate info is missing, otherwise the cExtension
		/// count from the certificate info.
		/// </summary>
		internal static unsafe int GetExtensionCount(IntPtr intPtr) {
			CERT_CONTEXT* structPtr1 = (CERT_CONTEXT*) (void*) intPtr;
			return !((IntPtr) structPtr1 != IntPtr.Zero) || !((IntPtr) (*structPtr1).pCertInfo != IntPtr.Zero) ? 0 : (int) (*(*structPtr1).pCertInfo).cExtension;
		}

			/// <summary>
			/// Reads the extension's object identifier as a null-terminated 8-bit string; the
			/// pointer is not checked for zero.
			/// </summary>
			internal static unsafe String GetExtensionObjectId(IntPtr intPtr) {
			CERT_EXTENSION* structPtr1 = (CERT_EXTENSION*) (void*) intPtr;
			return new string((sbyte*) (*structPtr1).pszObjId);
		}

			/// <summary>
			/// Copies the extension's encoded value into a new array sized by its cbData, through
			/// rj.y.
			/// </summary>
			internal static unsafe byte[] GetExtensionValue(IntPtr intPtr) {
			CERT_EXTENSION* structPtr1 = (CERT_EXTENSION*) (void*) intPtr;
			CRYPT_BLOB crypt_blob = (*structPtr1).Value;
			byte[] destination = new byte[crypt_blob.cbData];
			fixed (byte* numPtr = destination)
				rj.y(numPtr, (byte*) (void*) crypt_blob.pbData, crypt_blob.cbData);
			return destination;
		}

			internal static unsafe bool IsExtensionCritical(IntPtr intPtr) {
			CERT_EXTENSION* structPtr1 = (CERT_EXTENSION*) (void*) intPtr;
			return (*structPtr1).fCritical;
	}

			/// <summary>
			/// Asks vr.r for property 2 into a 1000-byte buffer and returns "" when that call
			/// returns false. On success the buffer is read as KeyProviderInfo and its Y field
			/// gives the returned string.
			/// </summary>
			internal static unsafe String GetKeyContainerName(IntPtr intPtr) {
			string str = "";
			int pcbKeyProvInfo = 1000;
			byte[] b = new byte[pcbKeyProvInfo];
			fixed (byte* numPtr = b) {
				if (!vr.r((CERT_CONTEXT*) (void*) intPtr, 2, (IntPtr) (void*) numPtr, ref pcbKeyProvInfo))
					return "";
				KeyProviderInfo* structPtr1 = (KeyProviderInfo*) numPtr;
				str = new string((*structPtr1).Y);
			}
			return str;
		}

				/// <summary>
				/// Repeats a vr.u call with a null previous context on the store handle, reads
				/// property 2 into a 512-byte stack buffer with vr.o, and passes the names, type
				/// and flags in that buffer to CryptAcquireContext with 16 OR'ed into the flags.
				/// Each context is then handed to vr.O, and the loop ends only when vr.u returns
				/// zero.
				/// </summary>
				internal static unsafe void AcquireKeyContainers(IntPtr intPtr) {
			byte* keyProvBuf = stackalloc byte[512];
			KeyProviderInfo* keyProvInfo = (KeyProviderInfo*) keyProvBuf;
			CERT_CONTEXT* structPtr1 = (CERT_CONTEXT*) null;
			int dwFlags = 65537;
			while ((IntPtr) (structPtr1 = vr.u(intPtr, dwFlags, 0, 0, IntPtr.Zero, null)) != IntPtr.Zero) {
				int pdwKeySpec = 512;
				IntPtr phProv = IntPtr.Zero;
				if (vr.o(structPtr1, 2, keyProvInfo, ref pdwKeySpec))
					WinSSL.CryptAcquireContext.Invoke(ref phProv, new string((*keyProvInfo).Y), new string((*keyProvInfo).K), (*keyProvInfo).W, (*keyProvInfo).co | 16U);
				vr.O(structPtr1);
			}
		}

			/// <summary>
			/// Asks vr.r for property 11 into a 1000-byte buffer; a false return gives "", and a
			/// non-zero reported size reads the buffer as a null-terminated UTF-16 string.
			/// </summary>
			internal static unsafe String GetFriendlyName(IntPtr intPtr) {
			CERT_CONTEXT* structPtr = (CERT_CONTEXT*) (void*) intPtr;
			string empty = string.Empty;
			int pcbData = 1000;
			byte[] b = new byte[pcbData];
			fixed (byte* numPtr = b) {
				if (!vr.r(structPtr, 11, (IntPtr) (void*) numPtr, ref pcbData))
					return "";
				if (pcbData > 0)
					empty = new string((char*) numPtr);
			}
			return empty;
	}

			/// <summary>
			/// Opens a store through CertOpenStore over the given bytes, which stay pinned only
			/// while that call runs, and throws with the text from rt.B() if the returned handle is
			/// zero.
			/// </summary>
			internal static unsafe IntPtr OpenPkcs7Store(byte[] certs) {
			IntPtr zero = IntPtr.Zero;
		fixed (byte* pbData = certs)
		{
				CRYPT_BLOB cryptData;
			cryptData.cbData = certs.Length;
			cryptData.pbData = (IntPtr) (void*) pbData;
				zero = WinSSL.CertOpenStore(5, 65537, IntPtr.Zero, 0, cryptData);
		}
		if (zero == IntPtr.Zero)
		{
			string str = "Cannot open P7B certificate store: " + rt.B();
			throw new NSSystemException(str);
		}
		return zero;
	}

			/// <summary>
			/// Pins the array, wraps it in a CRYPT_BLOB and defers to OpenStoreFromBlobWithFlags,
			/// which throws if no store could be opened.
			/// </summary>
			internal static unsafe IntPtr OpenStoreFromBytes(
			byte[] blob,
			string encoding,
			bool searchAllExceptions)
	{
			IntPtr certCtx = IntPtr.Zero;
		fixed (byte* pbData = blob)
		{
				CRYPT_BLOB cryptData;
			cryptData.cbData = blob.Length;
			cryptData.pbData = (IntPtr) (void*) pbData;
			certCtx = CryptoHelpers.OpenStoreFromBlobWithFlags(cryptData, encoding, searchAllExceptions);
		}
		return certCtx;
	}

		/// <summary>
		/// Same as OpenStoreFromBlobWithFlags with searchAllExceptions set to true, so no extra
		/// flag is OR'ed in.
		/// </summary>
		internal static IntPtr OpenStoreFromBlob(
		CRYPT_BLOB cryptData,
		string encoding)
	{
		return CryptoHelpers.OpenStoreFromBlobWithFlags(cryptData, encoding, true);
	}

		/// <summary>
		/// Tries two flag values, 1 and 33, in order and stops at the first non-zero handle; when
		/// searchAllExceptions is false, 32768 is OR'ed into both, giving 32769 and 32801.
		/// </summary>
		internal static unsafe IntPtr OpenStoreFromBlobWithFlags(
		CRYPT_BLOB cryptData,
		string encoding,
		bool searchAllExceptions)
	{
			uint num = (uint) (searchAllExceptions ? 0 : 32768);
			uint[] numArray = new uint[2]
		{
			1U | num,
			33U | num
		};
			IntPtr certCtx = IntPtr.Zero;
		for (int index = 0; certCtx == IntPtr.Zero && index < numArray.Length; ++index)
		{
			certCtx = vr.s(&cryptData, encoding, numArray[index]);
			// An empty but non-null encoding gets a second try with null for the same flag before
			// the next flag is tried; null or non-empty encodings get one try per flag.
			if (encoding != null && encoding.Length == 0 && certCtx == IntPtr.Zero)
				certCtx = vr.s(&cryptData, (string) null, numArray[index]);
		}
		if (certCtx == IntPtr.Zero)
		{
			string str = "Cannot open certificate store: " + rt.B();
			throw new NSSystemException(str);
		}
		return certCtx;
	}

		/// <summary>
		/// Same retry scheme as OpenStoreFromBlobWithFlags, but the caller's type bits are OR'ed
		/// into 1 and 33, and the throw happens while the blob is still pinned.
		/// </summary>
		internal static unsafe IntPtr OpenStoreWithFlags(
		byte[] blob,
		string encoding,
		uint type)
	{
			IntPtr zero = IntPtr.Zero;
		fixed (byte* pbData = blob)
		{
				CRYPT_BLOB cryptData;
			cryptData.cbData = blob.Length;
			cryptData.pbData = (IntPtr) (void*) pbData;
				uint[] numArray = new uint[2]
			{
				1U | type,
				33U | type
			};
			for (int index = 0; zero == IntPtr.Zero && index < numArray.Length; ++index)
			{
				zero = vr.s(&cryptData, encoding, numArray[index]);
				if (encoding != null && encoding.Length == 0 && zero == IntPtr.Zero)
					zero = vr.s(&cryptData, (string) null, numArray[index]);
			}
			if (zero == IntPtr.Zero)
			{
				string str = "Cannot open certificate store: " + rt.B();
				throw new NSSystemException(str);
			}
		}
		return zero;
	}

		/// <summary>
		/// Builds a credential structure and calls AcquireCredentialsHandle, returning a new
		/// SecHandle. An incoming handle is freed first, and on a non-zero status the new handle is
		/// freed and NSSystemException is thrown with the text from rt.u. The option bits choose
		/// between two structure layouts; only the second takes an enabled cipher list.
		/// </summary>
		internal static unsafe SecHandle AcquireCredentials(
		int option,
		bool isClient,
		bool bothDirections,
		bool secureOnly,
		int type,
		string enabledCiphers,
		string packageName,
		IntPtr clientCertCtx,
		SecHandle handle)
	{
				SchannelCredential schannelCred = default(SchannelCredential);
				CredentialSpec credentialSpec = default(CredentialSpec);
				CredentialFlags credentialFlags;
			ulong ts;
		int errorCode = 0;
			uint num1;
			GCHandle algsHandle = default(GCHandle);
		if (handle != null)
		{
			SecurityBase.FreeCredentialsHandle(handle);
			handle = (SecHandle) null;
		}
		handle = new SecHandle();
			// Credential use is 2 for a client; a server gets 3 when bothDirections is set and 1
			// otherwise.
			int fCredentialUse = 2;
		if (!isClient)
		{
			if (bothDirections)
			{
				fCredentialUse = 3;
			}
			else
			{
				fCredentialUse = 1;
			}
		}
		// num1 is 64 when secureOnly is set and 16 otherwise, and a client also gets 8, so a
		// client that is not secureOnly passes 24.
		if (secureOnly)
		{
			num1 = 64U;
		}
		else
		{
			num1 = 16U;
		}
		if (fCredentialUse == 2)
		{
			num1 |= 8U;
		}
			CERT_CONTEXT* ppPrevCertContext;
		// Both bits of 12288 must be set in option to use the schannelCred layout. Its
		// credentialFlags.v is 16380 with the option bits cleared, so option 12288 gives 4092.
		if ((option & 12288) == 12288)
		{
				uint num2 = 16380;
			schannelCred.v = 0U;
			schannelCred.w = 0U;
			schannelCred.Q = null;
			schannelCred.ct = null;
			schannelCred.h = 0U;
			schannelCred.X = null;
			schannelCred.o = 0U;
			schannelCred.cu = 0U;
			schannelCred.k = 0U;
			schannelCred.W = null;
			schannelCred.S = 5U;
			schannelCred.cu = num1;
			// The structure stores the address of the local ppPrevCertContext, which stays valid
			// because AcquireCredentialsHandle is called within this same method; a zero
			// clientCertCtx leaves the certificate count at zero.
			if (clientCertCtx != IntPtr.Zero)
			{
				ppPrevCertContext = (CERT_CONTEXT*) (void*) clientCertCtx;
				CERT_CONTEXT** pCertCtx = &ppPrevCertContext;
				if (*(IntPtr*) pCertCtx != IntPtr.Zero)
				{
					schannelCred.w = 1U;
					schannelCred.Q = pCertCtx;
				}
			}
			schannelCred.k = 1U;
			schannelCred.W = &credentialFlags;
			credentialFlags.Q = null;
			credentialFlags.v = num2 & ~(uint) option;
			credentialFlags.w = 0U;
			credentialFlags.cs = IntPtr.Zero;
			credentialFlags.h = num1;
			errorCode = SecurityBase.AcquireCredentialsHandle(null, packageName, fCredentialUse, null, (void*) &schannelCred, 0U, 0U, handle, (void*) &ts);
		}
		else
		{
			// Every field is set explicitly before the call, so none is left at an unintended
			// value.
			credentialSpec.S = null;
			credentialSpec.K = 0U;
			credentialSpec.N = 0U;
			credentialSpec.c = 0U;
			credentialSpec.B = 0;
			credentialSpec.s = 0U;
			credentialSpec.e = null;
			credentialSpec.W = null;
			credentialSpec.Q = null;
			credentialSpec.x = 0U;
			credentialSpec.Y = 4U;
			credentialSpec.cq = option;
			credentialSpec.cr = num1;
			credentialSpec.L = type;
			if (clientCertCtx != IntPtr.Zero)
			{
				ppPrevCertContext = (CERT_CONTEXT*) (void*) clientCertCtx;
				CERT_CONTEXT** pCertCtx = &ppPrevCertContext;
				if (*(IntPtr*) pCertCtx != IntPtr.Zero)
				{
					credentialSpec.K = 1U;
					credentialSpec.W = pCertCtx;
				}
			}
			// An empty list or "*" leaves the cipher fields at zero. Otherwise the list is split
			// on ';': if "CALG_" appears anywhere, every entry is looked up by name, otherwise
			// every entry is parsed as hex with an optional "0x", so "0x6610;660E" gives 0x6610
			// and 0x660E.
			if (enabledCiphers.Length > 0 && !enabledCiphers.Equals("*")) {
					string[] strArray = enabledCiphers.Split(new char[1] {
					';'
				});
					ArrayList arrayList = new ArrayList();
				bool flag = enabledCiphers.ToUpper().IndexOf("CALG_", StringComparison.Ordinal) >= 0;
				foreach (string str in strArray)
				{
					if (!flag)
					{
						// A malformed hex entry throws FormatException before any credential is
						// acquired.
						arrayList.Add((object) uint.Parse(str.StartsWith("0x", StringComparison.Ordinal) ? str.Substring(2) : str, NumberStyles.HexNumber));
					}
					else
					{
							// Names that TryParseAlgorithmId does not know are dropped, so the
							// count passed on can be smaller than the number of entries.
							string upper = str.Trim().ToUpper();
							uint type1 = 0;
						if (CryptoHelpers.TryParseAlgorithmId(upper, ref type1))
							arrayList.Add((object) type1);
					}
				}
				uint[] array = (uint[]) arrayList.ToArray(typeof (uint));
				credentialSpec.c = (uint) array.Length;
				// The array is pinned so the native call can read it through the pointer; the
				// finally block below releases the pin whether or not the call throws.
				algsHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
				credentialSpec.Q = (uint*) (void*) algsHandle.AddrOfPinnedObject();
			}
			try
			{
				errorCode = SecurityBase.AcquireCredentialsHandle(null, packageName, fCredentialUse, null, (void*) &credentialSpec, 0U, 0U, handle, (void*) &ts);
			}
			finally
			{
				if (algsHandle.IsAllocated)
					algsHandle.Free();
			}
		}
		// The incoming handle was already released above, so a failure here leaves the caller with
		// no valid handle.
		if (errorCode != 0)
		{
			if (handle != null)
			{
				SecurityBase.FreeCredentialsHandle(handle);
				handle = (SecHandle) null;
			}
			string str = "Could not acquire security credentials: " + rt.u(errorCode);
			throw new NSSystemException(str);
		}
		return handle;
	}

		/// <summary>
		/// Maps a dotted object identifier to a symbolic name by exact ordinal comparison, checked
		/// from top to bottom with the first match returned. For example "1.2.840.113549.1.1.11"
		/// gives "RSA_SHA256RSA". An identifier not in the list is returned unchanged, and a null
		/// argument throws.
		/// </summary>
		internal static String MapOidToAlgorithmName(string n)
	{
			bool flag = !n.Equals("1.2.840.113549");
		if (!flag)
			return "RSA";
		flag = !n.Equals("1.2.840.113549.1");
		if (!flag)
			return "PKCS";
		flag = !n.Equals("1.2.840.113549.2");
		if (!flag)
			return "RSA_HASH";
		flag = !n.Equals("1.2.840.113549.3");
		if (!flag)
			return "RSA_ENCRYPT";
		flag = !n.Equals("1.2.840.113549.1.1");
		if (!flag)
			return "PKCS_1";
		flag = !n.Equals("1.2.840.113549.1.2");
		if (!flag)
			return "PKCS_2";
		flag = !n.Equals("1.2.840.113549.1.3");
		if (!flag)
			return "PKCS_3";
		flag = !n.Equals("1.2.840.113549.1.4");
		if (!flag)
			return "PKCS_4";
		flag = !n.Equals("1.2.840.113549.1.5");
		if (!flag)
			return "PKCS_5";
		flag = !n.Equals("1.2.840.113549.1.6");
		if (!flag)
			return "PKCS_6";
		flag = !n.Equals("1.2.840.113549.1.7");
		if (!flag)
			return "PKCS_7";
		flag = !n.Equals("1.2.840.113549.1.8");
		if (!flag)
			return "PKCS_8";
		flag = !n.Equals("1.2.840.113549.1.9");
		if (!flag)
			return "PKCS_9";
		flag = !n.Equals("1.2.840.113549.1.10");
		if (!flag)
			return "PKCS_10";
		flag = !n.Equals("1.2.840.113549.1.12");
		if (!flag)
			return "PKCS_12";
		flag = !n.Equals("1.2.840.113549.1.1.2");
		if (!flag)
			return "RSA_MD2";
		flag = !n.Equals("1.2.840.113549.1.1.3");
		if (!flag)
			return "RSA_MD4";
		flag = !n.Equals("1.2.840.113549.1.1.4");
		if (!flag)
			return "RSA_MD5";
		flag = !n.Equals("1.2.840.113549.1.1.1");
		if (!flag)
			return "RSA_RSA";
		flag = !n.Equals("1.2.840.113549.1.1.2");
		if (!flag)
			return "RSA_MD2RSA";
		flag = !n.Equals("1.2.840.113549.1.1.3");
		if (!flag)
			return "RSA_MD4RSA";
		flag = !n.Equals("1.2.840.113549.1.1.4");
		if (!flag)
			return "RSA_MD5RSA";
		flag = !n.Equals("1.2.840.113549.1.1.5");
		if (!flag)
			return "RSA_SHA1RSA";
		flag = !n.Equals("1.2.840.113549.1.1.6");
		if (!flag)
			return "RSA_SETOAEP_RSA";
		flag = !n.Equals("1.2.840.113549.1.1.11");
		if (!flag)
			return "RSA_SHA256RSA";
		flag = !n.Equals("1.2.840.113549.1.1.12");
		if (!flag)
			return "RSA_SHA384RSA";
		flag = !n.Equals("1.2.840.113549.1.1.13");
		if (!flag)
			return "RSA_SHA512RSA";
		flag = !n.Equals("1.2.840.113549.1.1.14");
		if (!flag)
			return "RSA_SHA224RSA";
		flag = !n.Equals("1.2.840.113549.1.3.1");
		if (!flag)
			return "RSA_DH";
		flag = !n.Equals("1.2.840.113549.1.7.1");
		if (!flag)
			return "RSA_data";
		flag = !n.Equals("1.2.840.113549.1.7.2");
		if (!flag)
			return "RSA_signedData";
		flag = !n.Equals("1.2.840.113549.1.7.3");
		if (!flag)
			return "RSA_envelopedData";
		flag = !n.Equals("1.2.840.113549.1.7.4");
		if (!flag)
			return "RSA_signEnvData";
		flag = !n.Equals("1.2.840.113549.1.7.5");
		if (!flag)
			return "RSA_digestedData";
		flag = !n.Equals("1.2.840.113549.1.7.5");
		if (!flag)
			return "RSA_hashedData";
		flag = !n.Equals("1.2.840.113549.1.7.6");
		if (!flag)
			return "RSA_encryptedData";
		flag = !n.Equals("1.2.840.113549.1.9.1");
		if (!flag)
			return "RSA_emailAddr";
		flag = !n.Equals("1.2.840.113549.1.9.2");
		if (!flag)
			return "RSA_unstructName";
		flag = !n.Equals("1.2.840.113549.1.9.3");
		if (!flag)
			return "RSA_contentType";
		flag = !n.Equals("1.2.840.113549.1.9.4");
		if (!flag)
			return "RSA_messageDigest";
		flag = !n.Equals("1.2.840.113549.1.9.5");
		if (!flag)
			return "RSA_signingTime";
		flag = !n.Equals("1.2.840.113549.1.9.6");
		if (!flag)
			return "RSA_counterSign";
		flag = !n.Equals("1.2.840.113549.1.9.7");
		if (!flag)
			return "RSA_challengePwd";
		flag = !n.Equals("1.2.840.113549.1.9.8");
		if (!flag)
			return "RSA_unstructAddr";
		flag = !n.Equals("1.2.840.113549.1.9.9");
		if (!flag)
			return "RSA_extCertAttrs";
		flag = !n.Equals("1.2.840.113549.1.9.15");
		if (!flag)
			return "RSA_SMIMECapabilities";
		flag = !n.Equals("1.2.840.113549.1.9.15.1");
		if (!flag)
			return "RSA_preferSignedData";
		flag = !n.Equals("1.2.840.113549.3.2");
		if (!flag)
			return "RSA_RC2CBC";
		flag = !n.Equals("1.2.840.113549.3.4");
		if (!flag)
			return "RSA_RC4";
		flag = !n.Equals("1.2.840.113549.3.7");
		if (!flag)
			return "RSA_DES_EDE3_CBC";
		flag = !n.Equals("1.2.840.113549.3.9");
		if (!flag)
			return "RSA_RC5_CBCPad";
		flag = !n.Equals("1.2.840.10046");
		if (!flag)
			return "ANSI_x942";
		flag = !n.Equals("1.2.840.10046.2.1");
		if (!flag)
			return "ANSI_x942_DH";
		flag = !n.Equals("1.2.840.10040");
		if (!flag)
			return "X957";
		flag = !n.Equals("1.2.840.10040.4.1");
		if (!flag)
			return "X957_DSA";
		flag = !n.Equals("1.2.840.10040.4.3");
		if (!flag)
			return "DATA_STRUCTURE";
		flag = !n.Equals("2.5");
		if (!flag)
			return "DS";
		flag = !n.Equals("2.5.8");
		if (!flag)
			return "DSALG";
		flag = !n.Equals("2.5.8.1");
		if (!flag)
			return "DSALG_CRPT";
		flag = !n.Equals("2.5.8.2");
		if (!flag)
			return "DSALG_HASH";
		flag = !n.Equals("2.5.8.3");
		if (!flag)
			return "DSALG_SIGN";
		flag = !n.Equals("2.5.8.1.1");
		if (!flag)
			return "DSALG_RSA";
		flag = !n.Equals("1.3.14");
		if (!flag)
			return "OIW";
		flag = !n.Equals("1.3.14.3.2");
		if (!flag)
			return "OIWSEC";
		flag = !n.Equals("1.3.14.3.2.2");
		if (!flag)
			return "OIWSEC_md4RSA";
		flag = !n.Equals("1.3.14.3.2.3");
		if (!flag)
			return "OIWSEC_md5RSA";
		flag = !n.Equals("1.3.14.3.2.4");
		if (!flag)
			return "OIWSEC_md4RSA2";
		flag = !n.Equals("1.3.14.3.2.6");
		if (!flag)
			return "OIWSEC_desECB";
		flag = !n.Equals("1.3.14.3.2.7");
		if (!flag)
			return "OIWSEC_desCBC";
		flag = !n.Equals("1.3.14.3.2.8");
		if (!flag)
			return "OIWSEC_desOFB";
		flag = !n.Equals("1.3.14.3.2.9");
		if (!flag)
			return "OIWSEC_desCFB";
		flag = !n.Equals("1.3.14.3.2.10");
		if (!flag)
			return "OIWSEC_desMAC";
		flag = !n.Equals("1.3.14.3.2.11");
		if (!flag)
			return "OIWSEC_rsaSign";
		flag = !n.Equals("1.3.14.3.2.12");
		if (!flag)
			return "OIWSEC_dsa";
		flag = !n.Equals("1.3.14.3.2.13");
		if (!flag)
			return "OIWSEC_shaDSA";
		flag = !n.Equals("1.3.14.3.2.14");
		if (!flag)
			return "OIWSEC_mdc2RSA";
		flag = !n.Equals("1.3.14.3.2.15");
		if (!flag)
			return "OIWSEC_shaRSA";
		flag = !n.Equals("1.3.14.3.2.16");
		if (!flag)
			return "OIWSEC_dhCommMod";
		flag = !n.Equals("1.3.14.3.2.17");
		if (!flag)
			return "OIWSEC_desEDE";
		flag = !n.Equals("1.3.14.3.2.18");
		if (!flag)
			return "OIWSEC_sha";
		flag = !n.Equals("1.3.14.3.2.19");
		if (!flag)
			return "OIWSEC_mdc2";
		flag = !n.Equals("1.3.14.3.2.20");
		if (!flag)
			return "OIWSEC_dsaComm";
		flag = !n.Equals("1.3.14.3.2.21");
		if (!flag)
			return "OIWSEC_dsaCommSHA";
		flag = !n.Equals("1.3.14.3.2.22");
		if (!flag)
			return "OIWSEC_rsaXchg";
		flag = !n.Equals("1.3.14.3.2.23");
		if (!flag)
			return "OIWSEC_keyHashSeal";
		flag = !n.Equals("1.3.14.3.2.24");
		if (!flag)
			return "OIWSEC_md2RSASign";
		flag = !n.Equals("1.3.14.3.2.25");
		if (!flag)
			return "OIWSEC_md5RSASign";
		flag = !n.Equals("1.3.14.3.2.26");
		if (!flag)
			return "OIWSEC_sha1";
		flag = !n.Equals("1.3.14.3.2.27");
		if (!flag)
			return "OIWSEC_dsaSHA1";
		flag = !n.Equals("1.3.14.3.2.28");
		if (!flag)
			return "OIWSEC_dsaCommSHA1";
		flag = !n.Equals("1.3.14.3.2.29");
		if (!flag)
			return "OIWSEC_sha1RSASign";
		flag = !n.Equals("1.3.14.7.2");
		if (!flag)
			return "OIWDIR";
		flag = !n.Equals("1.3.14.7.2.1");
		if (!flag)
			return "OIWDIR_CRPT";
		flag = !n.Equals("1.3.14.7.2.2");
		if (!flag)
			return "OIWDIR_HASH";
		flag = !n.Equals("1.3.14.7.2.3");
		if (!flag)
			return "OIWDIR_SIGN";
		flag = !n.Equals("1.3.14.7.2.2.1");
		if (!flag)
			return "OIWDIR_md2";
		flag = !n.Equals("1.3.14.7.2.3.1");
		if (!flag)
			return "OIWDIR_md2RSA";
		flag = !n.Equals("2.16.840.1.101.2.1");
		if (!flag)
			return "INFOSEC";
		flag = !n.Equals("2.16.840.1.101.2.1.1.1");
		if (!flag)
			return "INFOSEC_sdnsSignature";
		flag = !n.Equals("2.16.840.1.101.2.1.1.2");
		if (!flag)
			return "INFOSEC_mosaicSignature";
		flag = !n.Equals("2.16.840.1.101.2.1.1.3");
		if (!flag)
			return "INFOSEC_sdnsConfidentiality";
		flag = !n.Equals("2.16.840.1.101.2.1.1.4");
		if (!flag)
			return "INFOSEC_mosaicConfidentiality";
		flag = !n.Equals("2.16.840.1.101.2.1.1.5");
		if (!flag)
			return "INFOSEC_sdnsIntegrity";
		flag = !n.Equals("2.16.840.1.101.2.1.1.6");
		if (!flag)
			return "INFOSEC_mosaicIntegrity";
		flag = !n.Equals("2.16.840.1.101.2.1.1.7");
		if (!flag)
			return "INFOSEC_sdnsTokenProtection";
		flag = !n.Equals("2.16.840.1.101.2.1.1.8");
		if (!flag)
			return "INFOSEC_mosaicTokenProtection";
		flag = !n.Equals("2.16.840.1.101.2.1.1.9");
		if (!flag)
			return "INFOSEC_sdnsKeyManagement";
		flag = !n.Equals("2.16.840.1.101.2.1.1.10");
		if (!flag)
			return "INFOSEC_mosaicKeyManagement";
		flag = !n.Equals("2.16.840.1.101.2.1.1.11");
		if (!flag)
			return "INFOSEC_sdnsKMandSig";
		flag = !n.Equals("2.16.840.1.101.2.1.1.12");
		if (!flag)
			return "INFOSEC_mosaicKMandSig";
		flag = !n.Equals("2.16.840.1.101.2.1.1.13");
		if (!flag)
			return "INFOSEC_SuiteASignature";
		flag = !n.Equals("2.16.840.1.101.2.1.1.14");
		if (!flag)
			return "INFOSEC_SuiteAConfidentiality";
		flag = !n.Equals("2.16.840.1.101.2.1.1.15");
		if (!flag)
			return "INFOSEC_SuiteAIntegrity";
		flag = !n.Equals("2.16.840.1.101.2.1.1.16");
		if (!flag)
			return "INFOSEC_SuiteATokenProtection";
		flag = !n.Equals("2.16.840.1.101.2.1.1.17");
		if (!flag)
			return "INFOSEC_SuiteAKeyManagement";
		flag = !n.Equals("2.16.840.1.101.2.1.1.18");
		if (!flag)
			return "INFOSEC_SuiteAKMandSig";
		flag = !n.Equals("2.16.840.1.101.2.1.1.19");
		if (!flag)
			return "INFOSEC_mosaicUpdatedSig";
		flag = !n.Equals("2.16.840.1.101.2.1.1.20");
		if (!flag)
			return "INFOSEC_mosaicKMandUpdSig";
		flag = !n.Equals("2.16.840.1.101.2.1.1.21");
		if (!flag)
			return "INFOSEC_mosaicUpdatedInteg";
		flag = !n.Equals("1.2.840.10045.2.1");
		if (!flag)
			return "IdEcPublicKey";
		// Last mapping before the fallback: any unmatched identifier, including the empty string,
		// is returned as given.
		flag = !n.Equals("1.3.101.112");
		return !flag ? "EdDSA" : n;
	}

		/// <summary>
		/// True when subName appears in inName as an ordinal substring, or when subName's
		/// components in reverse order do. For "CN=a,O=b" the second test searches for "O=b, CN=a".
		/// </summary>
		internal static bool DistinguishedNameContains(string subName, string inName)
	{
		if (inName.IndexOf(subName, StringComparison.Ordinal) >= 0)
		{
			return true;
		}
		else
		{
				// Builds the reversed form char by char: num is the insert position within the
				// current component. An unquoted comma resets num and puts ", " at the front, so
				// the next component is written ahead of the ones already built.
				StringBuilder stringBuilder = new StringBuilder();
				int num = 0;
				bool flag = false;
			for (int index = 0; index < subName.Length; ++index)
			{
					char ch = subName[index];
				// Spaces at the start of a component are skipped, so "CN=a, O=b" and "CN=a,O=b"
				// reverse to the same text.
				if (num == 0 && (int) ch == 32)
					continue;
				if (!flag && (int) ch == 44)
					{
					num = 0;
					stringBuilder.Insert(0, ", ");
					}
				else
				{
					// Commas inside double quotes are copied as ordinary chars, so a quoted value
					// containing a comma stays one component.
					if ((int) ch == 34)
						flag = !flag;
					stringBuilder.Insert(num++, ch);
				}
			}
			return inName.IndexOf(stringBuilder.ToString(), StringComparison.Ordinal) >= 0;
		}
	}

		/// <summary>
		/// Trims and upper-cases the name, then on a known name sets algid and returns true, so "
		/// calg_aes_256 " gives 26128. Unknown names return false and leave algid as it was.
		/// </summary>
		internal static bool TryParseAlgorithmId(string type, ref uint algid) {
			string upper = type.Trim().ToUpper();
	if (upper.Equals("CALG_3DES")) {
		algid = 26115U;
		return true;
	}
	if (upper.Equals("CALG_3DES_112")) {
		algid = 26121U;
		return true;
	}
	if (upper.Equals("CALG_AES")) {
		algid = 26129U;
		return true;
	}
	if (upper.Equals("CALG_AES_128")) {
		algid = 26126U;
		return true;
	}
	if (upper.Equals("CALG_AES_192")) {
		algid = 26127U;
		return true;
	}
	if (upper.Equals("CALG_AES_256")) {
		algid = 26128U;
		return true;
	}
	if (upper.Equals("CALG_AGREEDKEY_ANY")) {
		algid = 43523U;
		return true;
	}
	if (upper.Equals("CALG_CYLINK_MEK")) {
		algid = 26124U;
		return true;
	}
	if (upper.Equals("CALG_DES")) {
		algid = 26113U;
		return true;
	}
	if (upper.Equals("CALG_DESX")) {
		algid = 26116U;
		return true;
	}
	if (upper.Equals("CALG_DH_EPHEM")) {
		algid = 43522U;
		return true;
	}
	if (upper.Equals("CALG_DH_SF")) {
		algid = 43521U;
		return true;
	}
	if (upper.Equals("CALG_DSS_SIGN")) {
		algid = 8704U;
		return true;
	}
	if (upper.Equals("CALG_ECDH")) {
		algid = 43525U;
		return true;
	}
	if (upper.Equals("CALG_ECDH_EPHEM")) {
		algid = 44550U;
		return true;
	}
	if (upper.Equals("CALG_ECDSA")) {
		algid = 8707U;
		return true;
	}
	if (upper.Equals("CALG_ECMQV")) {
		algid = 40961U;
		return true;
	}
	if (upper.Equals("CALG_HASH_REPLACE_OWF")) {
		algid = 32779U;
		return true;
	}
	if (upper.Equals("CALG_HUGHES_MD5")) {
		algid = 40963U;
		return true;
	}
	if (upper.Equals("CALG_HMAC")) {
		algid = 32777U;
		return true;
	}
	if (upper.Equals("CALG_KEA_KEYX")) {
		algid = 43524U;
		return true;
	}
	if (upper.Equals("CALG_MAC")) {
		algid = 32773U;
		return true;
	}
	if (upper.Equals("CALG_MD2")) {
		algid = 32769U;
		return true;
	}
	if (upper.Equals("CALG_MD4")) {
		algid = 32770U;
		return true;
	}
	if (upper.Equals("CALG_MD5")) {
		algid = 32771U;
		return true;
	}
	if (upper.Equals("CALG_NO_SIGN")) {
		algid = 8192U;
		return true;
	}
	if (upper.Equals("CALG_OID_INFO_CNG_ONLY")) {
		algid = uint.MaxValue;
		return true;
	}
	if (upper.Equals("CALG_OID_INFO_PARAMETERS")) {
		algid = uint.MaxValue - 1U;
		return true;
	}
	if (upper.Equals("CALG_PCT1_MASTER")) {
		algid = 19460U;
		return true;
	}
	if (upper.Equals("CALG_RC2")) {
		algid = 26114U;
		return true;
	}
	if (upper.Equals("CALG_RC4")) {
		algid = 26625U;
		return true;
	}
	if (upper.Equals("CALG_RC5")) {
		algid = 26125U;
		return true;
	}
	if (upper.Equals("CALG_RSA_KEYX")) {
		algid = 41984U;
		return true;
	}
	if (upper.Equals("CALG_RSA_SIGN")) {
		algid = 9216U;
		return true;
	}
	if (upper.Equals("CALG_SCHANNEL_ENC_KEY")) {
		algid = 19463U;
		return true;
	}
	if (upper.Equals("CALG_SCHANNEL_MAC_KEY")) {
		algid = 19459U;
		return true;
	}
	if (upper.Equals("CALG_SCHANNEL_MASTER_HASH")) {
		algid = 19458U;
		return true;
	}
	if (upper.Equals("CALG_SEAL")) {
		algid = 26626U;
		return true;
	}
	if (upper.Equals("CALG_SHA")) {
		algid = 32772U;
		return true;
	}
	// CALG_SHA and CALG_SHA1 map to the same value, 32772.
	if (upper.Equals("CALG_SHA1")) {
		algid = 32772U;
		return true;
	}
	if (upper.Equals("CALG_SHA_256")) {
		algid = 32780U;
		return true;
	}
	if (upper.Equals("CALG_SHA_384")) {
		algid = 32781U;
		return true;
	}
	if (upper.Equals("CALG_SHA_512")) {
		algid = 32782U;
		return true;
	}
	if (upper.Equals("CALG_SKIPJACK")) {
		algid = 26122U;
		return true;
	}
	if (upper.Equals("CALG_SSL2_MASTER")) {
		algid = 19461U;
		return true;
	}
	if (upper.Equals("CALG_SSL3_MASTER")) {
		algid = 19457U;
		return true;
	}
	if (upper.Equals("CALG_SSL3_SHAMD5")) {
		algid = 32776U;
		return true;
	}
	if (upper.Equals("CALG_TEK")) {
		algid = 26123U;
		return true;
	}
	if (upper.Equals("CALG_TLS1_MASTER")) {
		algid = 19462U;
		return true;
	}
	if (upper.Equals("CALG_TLS1PRF")) {
		algid = 32778U;
		return true;
	}
	return false;
	}

		/// <summary>
		/// Imports a key blob into a named CNG storage provider under key_name, then sets export
		/// policy, key usage and an optional migration password, and finalizes it. A null or empty
		/// key_name, a zero buf_len or a null key_buffer makes the method return without doing
		/// anything. Each failing step throws NSSystemException with the status text from rt.u, and
		/// the finally block frees the key and provider handles.
		/// </summary>
		internal static unsafe void ImportKeyIntoProvider(
		string key_name,
		byte[] key_buffer,
		int buf_len,
		uint key_size,
		int key_usage,
		string prov,
		string algid,
		string password) {
				nint num1, ppProvider;
				uint num2;
				NCryptBufferDesc ncryptBufferDesc1;
			if (key_name != null && key_name.Length != 0 && buf_len != 0 && key_buffer != null)
		{
			num1 = IntPtr.Zero;
			ppProvider = IntPtr.Zero;
			num2 = 0U;
			// The export policy written below is 0 when prov is exactly the one provider name in
			// the literal and 3 for every other provider.
			if (!prov.Equals("Microsoft Platform Crypto Provider"))
				num2 = 3U;
			// 1024 is OR'ed into key_size, which is then passed as the flags argument of
			// NCryptImportKey.
			key_size |= 1024U;
			try {
				fixed (char* chPtr = (key_name + "\0").ToCharArray()) {
					BCryptBuffer[] bcryptBufferArray = new BCryptBuffer[1];
				uint constant;
				string str;
					byte[] numArray;
					// A single buffer of type 45 carries the key name as null-terminated UTF-16;
					// cbBuffer counts two bytes per char plus the terminator, so "MyKey" gives 12.
					bcryptBufferArray[0].BufferType = 45U;
					bcryptBufferArray[0].pvBuffer = (IntPtr) (void*) chPtr;
					bcryptBufferArray[0].cbBuffer = (uint) (key_name.Length * 2 + 2);
					fixed (BCryptBuffer* pBytes = bcryptBufferArray) {
						ncryptBufferDesc1 = default(NCryptBufferDesc);
						ncryptBufferDesc1.ulVersion = 0U;
						ncryptBufferDesc1.pBuffers = pBytes;
						ncryptBufferDesc1.cBuffers = 1U;
						constant = WinSSL.NCryptOpenStorageProvider(ref num1, prov);
						if (constant != 0U)
						{
								string message = "Could not open storage provider: " + rt.u((int) constant);
							throw new NSSystemException(message);
						}
						constant = WinSSL.NCryptImportKey(num1, IntPtr.Zero, algid, &ncryptBufferDesc1, ref ppProvider, key_buffer, buf_len, (int) key_size);
						if (constant != 0U) {
							str = "Could not import key: " + rt.u((int) constant);
							throw new NSSystemException(str);
						}
								// Properties are written as 4-byte values from BitConverter, in
								// the machine's byte order.
								constant = WinSSL.NCryptSetProperty.Invoke(ppProvider, "Export Policy", BitConverter.GetBytes(num2), 4, 2147483648U);
						if (constant != 0U)
						{
							str = "Could not set export policy property : " + rt.u((int) constant);
							throw new NSSystemException(str);
						}
						constant = WinSSL.NCryptSetProperty.Invoke(ppProvider, "Key Usage", BitConverter.GetBytes(key_usage), 4, 2147483648U);
						if (constant != 0U)
						{
							str = "Could not set key usage property : " + rt.u((int) constant);
							throw new NSSystemException(str);
						}
						// An empty password skips the property; otherwise the password is written
						// as UTF-16 including its null terminator.
						if (password.Length > 0) {
								numArray = Encoding.Unicode.GetBytes(password + "\0");
								constant = WinSSL.NCryptSetProperty.Invoke(ppProvider, "PCP_MIGRATIONPASSWORD", numArray, numArray.Length, 2147483648U);
							if (constant != 0U)
							{
								str = "Could not open key with the TPM migration password: " + rt.u((int) constant);
								throw new NSSystemException(str);
							}
						}
						// Finalizing comes after every property is set, so all of them are in
						// place before the key is finalized.
						constant = WinSSL.NCryptFinalizeKey(ppProvider, 0);
						if (constant != 0U)
						{
							str = "Could not finalize the key : " + rt.u((int) constant);
							throw new NSSystemException(str);
						}
					}
				}
			} finally {
				// Each handle is freed only if it was obtained, so a failure at any step releases
				// exactly what was opened.
				if (ppProvider != IntPtr.Zero) WinSSL.NCryptFreeObject(ppProvider);
				if (num1 != IntPtr.Zero) WinSSL.NCryptFreeObject(num1);
			}
		}
	}

		/// <summary>
		/// Opens key n in provider t, optionally sets the migration password s, and exports the key
		/// as blob type y. The result is copied out of a fixed 12000-byte buffer using the length
		/// NCryptExportKey reports. Both handles are freed in the finally block, the key before the
		/// provider, on success and on failure.
		/// </summary>
		internal static byte[] ExportKey(string n, string t, string y, string s)
	{
			nint ppProvider = IntPtr.Zero;
			nint ppKey = IntPtr.Zero;
			byte[] numArray1 = null;
		try
		{
				uint num1 = WinSSL.NCryptOpenStorageProvider(ref ppProvider, t);
			if (num1 != 0U)
			{
					string name = "Could not open storage provider: " + rt.u((int) num1);
				throw new NSSystemException(name);
			}
			num1 = WinSSL.NCryptOpenKey(ppProvider, ref ppKey, n, 0, 0);
			if (num1 != 0U)
			{
					string str = "Could not open key: " + rt.u((int) num1);
				throw new NSSystemException(str);
			}
			if (s.Length > 0) {
					byte[] bytes = Encoding.Unicode.GetBytes(s + "\0");
					num1 = WinSSL.NCryptSetProperty.Invoke(ppKey, "PCP_MIGRATIONPASSWORD", bytes, bytes.Length, 2147483648U);
				if (num1 != 0U)
				{
						string str = "Could not open key with the TPM migration password: " + rt.u((int) num1);
					throw new NSSystemException(str);
				}
			}
				byte[] DestinationArray = new byte[12000];
				int length;
			num1 = WinSSL.NCryptExportKey.Invoke(ppKey, IntPtr.Zero, y, IntPtr.Zero, DestinationArray, DestinationArray.Length, out length, 0);
			if (num1 != 0U)
			{
					string name = "Could not export key: " + rt.u((int) num1);
				throw new NSSystemException(name);
			}
			// Only the reported length is copied, so the returned array carries no unused buffer
			// space.
			numArray1 = new byte[length];
			Array.Copy((Array) DestinationArray, 0, (Array) numArray1, 0, length);
			return numArray1;
		}
		finally
		{
			if (ppKey != IntPtr.Zero)
				WinSSL.NCryptFreeObject(ppKey);
			if (ppProvider != IntPtr.Zero)
				WinSSL.NCryptFreeObject(ppProvider);
		}
	}

		/// <summary>
		/// Opens key n in provider y with flags t and deletes it, throwing with the status text if
		/// opening or deleting fails.
		/// </summary>
		internal static void DeleteKey(string n, uint t, string y)
	{
			nint ppProvider = IntPtr.Zero;
			nint ppKey = IntPtr.Zero;
		try
		{
				uint num = WinSSL.NCryptOpenStorageProvider(ref ppProvider, y);
			if (num != 0U)
			{
					string name = "Could not open storage provider: " + rt.u((int) num);
				throw new NSSystemException(name);
			}
			num = WinSSL.NCryptOpenKey(ppProvider, ref ppKey, n, 0, (int) t);
			if (num != 0U)
			{
					string name = "Could not open key: " + rt.u((int) num);
				throw new NSSystemException(name);
			}
			num = WinSSL.NCryptDeleteKey(ppKey, 0);
			if (num == 0U)
			{
				// After a successful delete the key handle is zeroed so the finally block does not
				// call NCryptFreeObject on it; only the provider handle is freed.
				ppKey = IntPtr.Zero;
				return;
			}
				string name1 = "Could not delete key: " + rt.u((int) num);
			throw new NSSystemException(name1);
		}
		finally
		{
			if (ppKey != IntPtr.Zero)
				WinSSL.NCryptFreeObject(ppKey);
			if (ppProvider != IntPtr.Zero)
				WinSSL.NCryptFreeObject(ppProvider);
		}
	}

		/// <summary>
		/// Returns the opened provider handle to the caller, who can release it with
		/// FreeProviderHandle, and throws with the status text if opening fails.
		/// </summary>
		internal static IntPtr OpenStorageProvider(string n)
	{
		IntPtr ppProvider = IntPtr.Zero;
			uint num = WinSSL.NCryptOpenStorageProvider(ref ppProvider, n);
		if (num != 0U)
		{
				string name = "Could not open storage provider: " + rt.u((int) num);
			throw new NSSystemException(name);
		}
		return ppProvider;
	}

		/// <summary>
		/// Advances a key enumeration by one step. enumState carries the position between calls,
		/// and name, algid, length and usage are filled in only when the key can be opened and both
		/// properties read. If any of those steps fails, the method still returns true with the
		/// outputs unchanged, so a caller looping until false skips that key.
		/// </summary>
		internal static bool EnumerateKeyName(
		IntPtr hProvider,
		ref IntPtr enumState,
		uint flags,
		ref string name,
		ref string algid,
		ref int length,
		ref int usage)
	{
		IntPtr ppKeyNameList = IntPtr.Zero;
			uint num1 = WinSSL.NCryptEnumKeys(hProvider, ref ppKeyNameList, ref enumState, (int) flags);
		if (ppKeyNameList != IntPtr.Zero)
		{
				NCryptKeyName ncryptKeyName = (NCryptKeyName) Marshal.PtrToStructure(ppKeyNameList, typeof (NCryptKeyName));
				IntPtr ppProvider = IntPtr.Zero;
			byte[] pbOutput1 = new byte[4];
			byte[] pbOutput2 = new byte[4];
				int pcbResult = 0;
			// The handle held in ppProvider here is the opened key, not a provider; it is freed on
			// every path.
			if (WinSSL.NCryptOpenKey(hProvider, ref ppProvider, ncryptKeyName.pszName, 0, 0) != 0U) {
				if (ppProvider != IntPtr.Zero) WinSSL.NCryptFreeObject(ppProvider);
				return true;
			}
			if (WinSSL.NCryptGetProperty(ppProvider, "Length", pbOutput1, 4, ref pcbResult, 0) != 0U) {
				if (ppProvider != IntPtr.Zero) WinSSL.NCryptFreeObject(ppProvider);
				return true;
			}
			if (WinSSL.NCryptGetProperty(ppProvider, "Key Usage", pbOutput2, 4, ref pcbResult, 0) != 0U) {
				if (ppProvider != IntPtr.Zero) WinSSL.NCryptFreeObject(ppProvider);
				return true;
			}
			WinSSL.NCryptFreeObject(ppProvider);
			name = ncryptKeyName.pszName;
			algid = ncryptKeyName.pszAlgid;
			// Both properties are assembled from four little-endian bytes, so {0x00, 0x08, 0x00,
			// 0x00} gives 2048.
			length = (int) pbOutput1[0] | (int) pbOutput1[1] << 8 | (int) pbOutput1[2] << 16 | (int) pbOutput1[3] << 24;
			usage = (int) pbOutput2[0] | (int) pbOutput2[1] << 8 | (int) pbOutput2[2] << 16 | (int) pbOutput2[3] << 24;
		}
			// A non-zero status from NCryptEnumKeys ends the enumeration with false.
			return num1 == 0U;
	}

		internal static void FreeProviderHandle(nint n)
	{
			WinSSL.NCryptFreeObject(n);
	}

		/// <summary>
		/// True only when both the provider and the key open without error; any failure gives false
		/// rather than an exception, and both handles are freed in the finally block.
		/// </summary>
		internal static bool KeyExists(string containerName, string provName)
	{
			nint ppProvider = IntPtr.Zero;
			nint ppKey = IntPtr.Zero;
		try
		{
				bool flag = WinSSL.NCryptOpenStorageProvider(ref ppProvider, provName) == 0U;
			if (!flag)
				return false;
			flag = WinSSL.NCryptOpenKey(ppProvider, ref ppKey, containerName, 0, 0) == 0U;
			if (!flag)
				return false;
			return true;
		}
		finally
		{
				bool flag = !(ppKey != IntPtr.Zero);
			if (!flag)
				WinSSL.NCryptFreeObject(ppKey);
			flag = !(ppProvider != IntPtr.Zero);
			if (!flag)
				WinSSL.NCryptFreeObject(ppProvider);
		}
	}
}
}
