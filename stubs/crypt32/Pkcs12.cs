// Part of the crypt32 stand-in (see Crypt32.cs): the certificates of a PFX (PKCS #12) file, read with
// BouncyCastle's ASN.1 and PBE classes, so that PFXImportCertStore holds every certificate of the
// file and not only the ones with a private key that Mono's import returns; and, for a PFX that
// Mono's import cannot read, the certificates with their keys from BouncyCastle's PKCS #12 store.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
namespace Crypt32Stub
{
	internal static partial class Crypt32
	{
		/// <summary>The encoded certificates of the PFX's certificate bags (none when it cannot be read).</summary>
		static List<byte[]> Pkcs12Certificates(byte[] pfx, string password) {
			var result = new List<byte[]>();
			try {
				Pfx pdu = Pfx.GetInstance(Asn1Object.FromByteArray(pfx));
				AuthenticatedSafe safe = AuthenticatedSafe.GetInstance(Asn1Object.FromByteArray(Asn1OctetString.GetInstance(pdu.AuthSafe.Content).GetOctets()));
				foreach (ContentInfo info in safe.GetContentInfo()) {
					byte[] bags;
					if (info.ContentType.Equals(PkcsObjectIdentifiers.Data)) {
						bags = Asn1OctetString.GetInstance(info.Content).GetOctets();
					} else if (info.ContentType.Equals(PkcsObjectIdentifiers.EncryptedData)) {
						EncryptedData data = EncryptedData.GetInstance(info.Content);
						AlgorithmIdentifier algorithm = data.EncryptionAlgorithm;
						var cipher = (Org.BouncyCastle.Crypto.IBufferedCipher) PbeUtilities.CreateEngine(algorithm);
						cipher.Init(false, PbeUtilities.GenerateCipherParameters(algorithm, (password ?? "").ToCharArray(), false));
						bags = cipher.DoFinal(data.Content.GetOctets());
					} else {
						continue;
					}
					foreach (Asn1Encodable item in Asn1Sequence.GetInstance(Asn1Object.FromByteArray(bags))) {
						SafeBag bag = SafeBag.GetInstance(item);
						if (!bag.BagID.Equals(PkcsObjectIdentifiers.CertBag))
							continue;
						CertBag cert = CertBag.GetInstance(bag.BagValue);
						if (cert.CertID.Equals(PkcsObjectIdentifiers.X509Certificate))
							result.Add(Asn1OctetString.GetInstance(cert.CertValue).GetOctets());
					}
				}
			} catch (Exception e) when (e is ArgumentException || e is InvalidCastException || e is System.IO.IOException || e is GeneralSecurityException || e is Org.BouncyCastle.Crypto.CryptoException) {
			}
			return result;
		}

		/// <summary>
		/// Adds the certificates of the PFX's key entries, with their RSA keys, read with BouncyCastle's
		/// PKCS #12 store; gives 0, ERROR_INVALID_PASSWORD, or CRYPT_E_BAD_ENCODE for a file it cannot read.
		/// </summary>
		static int Pkcs12KeyCertificates(byte[] pfx, string password, X509Certificate2Collection certs) {
			Pkcs12Store store = new Pkcs12StoreBuilder().Build();
			try {
				store.Load(new System.IO.MemoryStream(pfx), (password ?? "").ToCharArray());
			} catch (System.IO.IOException e) when (e.Message.Contains("MAC invalid")) {
				return ERROR_INVALID_PASSWORD;
			} catch (Exception e) when (e is ArgumentException || e is InvalidCastException || e is System.IO.IOException || e is GeneralSecurityException || e is Org.BouncyCastle.Crypto.CryptoException) {
				return CRYPT_E_BAD_ENCODE;
			}
			foreach (string alias in store.Aliases) {
				if (!store.IsKeyEntry(alias))
					continue;
				var x = new X509Certificate2(store.GetCertificate(alias).Certificate.GetEncoded());
				if (store.GetKey(alias).Key is RsaPrivateCrtKeyParameters rsa) {
					var key = new RSACryptoServiceProvider();
					key.ImportParameters(DotNetUtilities.ToRSAParameters(rsa));
					x = x.CopyWithPrivateKey(key);
				}
				certs.Add(x);
			}
			return 0;
		}
	}
}
