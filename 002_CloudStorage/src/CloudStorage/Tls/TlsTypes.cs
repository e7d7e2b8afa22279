using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace CloudStorage {
	/// <summary>The security parameters of one side of a TLS connection as the handshake builds them.</summary>
	internal sealed class HandshakeContext {
		/// <summary>Protocol version on the wire: 0x0301 TLS 1.0 ... 0x0303 TLS 1.2 (TLS 1.3 records also say 0x0303).</summary>
		internal short Version;
		internal CipherSuite Suite;
		internal bool IsClient;
		internal bool CertificateRequested;
		/// <summary>TLS 1.3 certificate_request_context (RFC 8446 4.3.2).</summary>
		internal byte[] CertificateRequestContext;
		internal byte[] ClientRandom;
		internal byte[] ServerRandom;
		/// <summary>The private key the server signs its key exchange with.</summary>
		internal Org.BouncyCastle.Crypto.AsymmetricKeyParameter ServerKey;
		/// <summary>TLS 1.2 RSA signature hash preference: 0 SHA-1, 1 SHA-256, 2 SHA-384.</summary>
		internal int HashPreference;
		/// <summary>The named curve (RFC 8422 5.1.1) for ECDHE.</summary>
		internal int NamedCurve;
		internal RSAParameters EphemeralRsaKey;
		internal DiffieHellmanParams DhParameters;
		internal KeyExchangeParams EcdhParameters;
		/// <summary>The transcript and master secret.</summary>
		internal CryptoUtils KeyMaterial;
		internal SymmetricAlgorithm WriteCipher;
		internal HMAC WriteMac;
		internal RecordSequence WriteSequence = new RecordSequence();

		internal bool IsTls12() { return Version == 0x0303; }

		/// <summary>An RSA key exchange needs an ephemeral key when the server key is longer than the suite allows (export suites).</summary>
		internal bool RequiresEphemeralRsa() {
			int limit = Suite.KeyExchange.GetKeySize();
			return limit > 0 && ServerKey is RsaKeyParameters && ((RsaKeyParameters)ServerKey).Modulus.BitLength > limit;
		}

		internal void SetEphemeralRsaKey(RSAParameters key) { EphemeralRsaKey = key; }
	}

	internal sealed class CipherSuite {
		internal KeyExchangeInfo KeyExchange;
	}

	/// <summary>
	/// A suite's key exchange: 2 RSA, 5 DHE_DSS, 6 DHE_RSA, 7 DH_anon, 8 DHE_DSS_EXPORT, 9 DHE_RSA_EXPORT,
	/// 10 DH_anon_EXPORT, 11 ECDHE_RSA, 12 ECDHE_ECDSA, 15 ECDH_anon; key size in bits (0: no limit).
	/// </summary>
	internal sealed class KeyExchangeInfo {
		private readonly int algorithm;
		private readonly int keySize;
		internal KeyExchangeInfo(int algorithm, int keySize) { this.algorithm = algorithm; this.keySize = keySize; }
		internal int GetAlgorithm() { return algorithm; }
		internal int GetKeySize() { return keySize; }
		internal bool IsAnonymous() { return algorithm == 7 || algorithm == 10 || algorithm == 15; }
		internal bool IsRsa() { return algorithm == 2 || algorithm == 6 || algorithm == 9 || algorithm == 11; }
	}

	/// <summary>A record sequence number (RFC 5246 6.1), 0 after each key change.</summary>
	internal sealed class RecordSequence {
		private long value;
		internal void Reset() { value = 0; }
		internal long Next() { return value++; }
	}

	/// <summary>Which key signs and with which hash.</summary>
	internal sealed class SigningInfo {
		internal readonly object Key;
		internal readonly string HashAlgorithm;
		internal readonly bool IsCertificateKey;
		internal SigningInfo(object key, string hashAlgorithm, bool isCertificateKey) { Key = key; HashAlgorithm = hashAlgorithm; IsCertificateKey = isCertificateKey; }
	}

	/// <summary>
	/// The write side of the record protocol: with no cipher, plain records; else GenericBlockCipher
	/// (RFC 5246 6.2.3.2): HMAC over sequence, header and fragment, then padding, encrypted in CBC with
	/// an explicit IV from TLS 1.1 on (TLS 1.0 chains the IV from the last record).
	/// </summary>
	internal sealed class RecordLayer {
		private readonly SymmetricAlgorithm cipher;
		private readonly HMAC mac;
		private Stream stream;

		internal RecordLayer(SymmetricAlgorithm cipher, HMAC mac) { this.cipher = cipher; this.mac = mac; }

		internal void Attach(Stream stream) { this.stream = stream; }

		internal Task WriteRecordAsync(int type, short version, RecordSequence sequence, byte[] data, int offset, int count) {
			byte[] fragment = ByteSegmentFactory.c(data, offset, count);
			if (cipher != null) fragment = Protect(type, version, sequence.Next(), fragment);
			byte[] record = new byte[5 + fragment.Length];
			record[0] = (byte)type;
			record[1] = (byte)(version >> 8);
			record[2] = (byte)version;
			record[3] = (byte)(fragment.Length >> 8);
			record[4] = (byte)fragment.Length;
			Buffer.BlockCopy(fragment, 0, record, 5, fragment.Length);
			return stream.WriteAsync(record, 0, record.Length);
		}

		private byte[] Protect(int type, short version, long sequence, byte[] fragment) {
			byte[] header = new byte[13];
			for (int i = 0; i < 8; i++) header[i] = (byte)(sequence >> (56 - 8 * i));
			header[8] = (byte)type;
			header[9] = (byte)(version >> 8);
			header[10] = (byte)version;
			header[11] = (byte)(fragment.Length >> 8);
			header[12] = (byte)fragment.Length;
			mac.Initialize();
			mac.TransformBlock(header, 0, 13, null, 0);
			mac.TransformFinalBlock(fragment, 0, fragment.Length);
			int block = cipher.BlockSize / 8;
			bool explicitIv = version >= 0x0302;
			int plainLength = fragment.Length + mac.HashSize / 8 + 1;
			int padding = (block - plainLength % block) % block;
			byte[] plain = new byte[(explicitIv ? block : 0) + plainLength + padding];
			int at = 0;
			if (explicitIv) {
				byte[] iv = new byte[block];
				using (RandomNumberGenerator random = RandomNumberGenerator.Create()) random.GetBytes(iv);
				Buffer.BlockCopy(iv, 0, plain, 0, block);
				at = block;
			}
			Buffer.BlockCopy(fragment, 0, plain, at, fragment.Length);
			Buffer.BlockCopy(mac.Hash, 0, plain, at + fragment.Length, mac.HashSize / 8);
			for (int i = at + fragment.Length + mac.HashSize / 8; i < plain.Length; i++) plain[i] = (byte)padding;
			cipher.Mode = CipherMode.CBC;
			cipher.Padding = PaddingMode.None;
			// The explicit IV block is encrypted too; whatever IV the cipher holds, the first block only hides it.
			byte[] encrypted;
			using (ICryptoTransform encryptor = cipher.CreateEncryptor()) encrypted = encryptor.TransformFinalBlock(plain, 0, plain.Length);
			if (!explicitIv) cipher.IV = ByteSegmentFactory.c(encrypted, encrypted.Length - block, block);
			return encrypted;
		}
	}

	/// <summary>The handshake transcript and master secret, with the TLS PRF (RFC 5246 5; RFC 2246 5 for "MD5SHA1").</summary>
	internal sealed class CryptoUtils {
		private readonly string prfHash;
		private MemoryStream transcript = new MemoryStream();
		internal byte[] MasterSecret;

		/// <summary>"MD5SHA1" before TLS 1.2, else the suite's PRF hash ("SHA256", "SHA384").</summary>
		internal CryptoUtils(string prfHash) { this.prfHash = prfHash; }

		internal void AddHandshakeMessage(byte[] message) { transcript.Write(message, 0, message.Length); }

		/// <summary>The hash of the handshake messages so far; keepRunning false starts a new transcript.</summary>
		internal byte[] GetHandshakeHash(bool keepRunning) {
			byte[] all = transcript.ToArray();
			if (!keepRunning) transcript = new MemoryStream();
			if (prfHash != "MD5SHA1") return Digest(CreateDigest(prfHash), all);
			byte[] md5 = Digest(new MD5Digest(), all), sha1 = Digest(new Sha1Digest(), all);
			byte[] both = new byte[36];
			Buffer.BlockCopy(md5, 0, both, 0, 16);
			Buffer.BlockCopy(sha1, 0, both, 16, 20);
			return both;
		}

		internal byte[] Prf(string label, byte[] seed, int length) {
			byte[] labelSeed = Encoding.ASCII.GetBytes(label);
			Array.Resize(ref labelSeed, labelSeed.Length + seed.Length);
			Buffer.BlockCopy(seed, 0, labelSeed, label.Length, seed.Length);
			if (prfHash != "MD5SHA1") return PHash(CreateDigest(prfHash), MasterSecret, labelSeed, length);
			int half = (MasterSecret.Length + 1) / 2;
			byte[] md5 = PHash(new MD5Digest(), ByteSegmentFactory.c(MasterSecret, 0, half), labelSeed, length);
			byte[] sha1 = PHash(new Sha1Digest(), ByteSegmentFactory.c(MasterSecret, MasterSecret.Length - half, half), labelSeed, length);
			for (int i = 0; i < length; i++) md5[i] ^= sha1[i];
			return md5;
		}

		private static byte[] PHash(IDigest digest, byte[] secret, byte[] seed, int length) {
			HMac hmac = new HMac(digest);
			hmac.Init(new KeyParameter(secret));
			byte[] output = new byte[length], a = seed, block = new byte[hmac.GetMacSize()];
			for (int done = 0; done < length; done += block.Length) {
				a = Mac(hmac, a, null);
				block = Mac(hmac, a, seed);
				Buffer.BlockCopy(block, 0, output, done, Math.Min(block.Length, length - done));
			}
			return output;
		}

		private static byte[] Mac(HMac hmac, byte[] first, byte[] second) {
			hmac.BlockUpdate(first, 0, first.Length);
			if (second != null) hmac.BlockUpdate(second, 0, second.Length);
			byte[] result = new byte[hmac.GetMacSize()];
			hmac.DoFinal(result, 0);
			return result;
		}

		private static byte[] Digest(IDigest digest, byte[] data) {
			digest.BlockUpdate(data, 0, data.Length);
			byte[] result = new byte[digest.GetDigestSize()];
			digest.DoFinal(result, 0);
			return result;
		}

		internal static IDigest CreateDigest(string name) {
			return DigestUtilities.GetDigest(name.ToUpperInvariant().Replace("SHA", "SHA-"));
		}

		/// <summary>A big-endian integer without the sign byte two's complement may put in front.</summary>
		internal static byte[] ToUnsigned(byte[] value) {
			int start = 0;
			while (start < value.Length - 1 && value[start] == 0) start++;
			return ByteSegmentFactory.c(value, start, value.Length - start);
		}

		/// <summary>A fresh 1024-bit RSA key for the ephemeral RSA key exchange.</summary>
		internal static RSAParameters GenerateRsaKey() {
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024)) {
				rsa.PersistKeyInCsp = false;
				return rsa.ExportParameters(true);
			}
		}
	}

	/// <summary>An ephemeral Diffie-Hellman key on a well-known group (RFC 3526 MODP, or RFC 7919 FFDHE).</summary>
	internal sealed class DiffieHellmanParams {
		private DHParameters group;
		private AsymmetricCipherKeyPair keyPair;

		internal static DiffieHellmanParams Create() { return new DiffieHellmanParams(); }

		/// <summary>The group has groupBits bits (0: keySize; at least 2048, at most 4096).</summary>
		internal void Initialize(int keySize, int groupBits, bool ffdhe) {
			int bits = groupBits > 0 ? groupBits : keySize;
			group = bits > 3072 ? (ffdhe ? DHStandardGroups.rfc7919_ffdhe4096 : DHStandardGroups.rfc3526_4096)
				: bits > 2048 ? (ffdhe ? DHStandardGroups.rfc7919_ffdhe3072 : DHStandardGroups.rfc3526_3072)
				: (ffdhe ? DHStandardGroups.rfc7919_ffdhe2048 : DHStandardGroups.rfc3526_2048);
			DHBasicKeyPairGenerator generator = new DHBasicKeyPairGenerator();
			generator.Init(new DHKeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), group));
			keyPair = generator.GenerateKeyPair();
		}

		internal byte[] GetPrime() { return group.P.ToByteArray(); }
		internal byte[] GetGenerator() { return group.G.ToByteArrayUnsigned(); }
		internal byte[] GetPublicValue() { return ((DHPublicKeyParameters)keyPair.Public).Y.ToByteArray(); }
	}

	/// <summary>An ephemeral ECDH key on a named curve (RFC 8422 5.1.1: 23 secp256r1, 24 secp384r1, 25 secp521r1, 29 x25519).</summary>
	internal sealed class KeyExchangeParams {
		private readonly AsymmetricCipherKeyPair keyPair;

		internal KeyExchangeParams(int namedCurve) {
			if (namedCurve == 29) {
				X25519KeyPairGenerator x25519 = new X25519KeyPairGenerator();
				x25519.Init(new X25519KeyGenerationParameters(new SecureRandom()));
				keyPair = x25519.GenerateKeyPair();
				return;
			}
			string name = namedCurve == 24 ? "secp384r1" : namedCurve == 25 ? "secp521r1" : namedCurve == 23 ? "secp256r1" : null;
			if (name == null) throw new ApiException(280, "Unsupported named curve: " + namedCurve);
			X9ECParameters curve = Org.BouncyCastle.Asn1.Sec.SecNamedCurves.GetByName(name);
			ECKeyPairGenerator generator = new ECKeyPairGenerator();
			generator.Init(new ECKeyGenerationParameters(new ECDomainParameters(curve), new SecureRandom()));
			keyPair = generator.GenerateKeyPair();
		}

		/// <summary>The public key as sent: an uncompressed point (X9.62), or the 32 bytes of X25519.</summary>
		internal byte[] GetPublicKey() {
			if (keyPair.Public is X25519PublicKeyParameters) return ((X25519PublicKeyParameters)keyPair.Public).GetEncoded();
			return ((ECPublicKeyParameters)keyPair.Public).Q.GetEncoded(false);
		}
	}

	/// <summary>TLS 1.3 Certificate message body (RFC 8446 4.4.2), or with withContext false the TLS 1.2 one (RFC 5246 7.4.2).</summary>
	internal sealed class CertificateMessageBuilder {
		private readonly bool withContext;
		internal byte[] RequestContext = ComponentCore.EmptyBytes;
		internal readonly List<byte[]> Certificates = new List<byte[]>();

		internal CertificateMessageBuilder(bool withContext) { this.withContext = withContext; }

		internal byte[] ToArray() {
			FrameStream list = new FrameStream();
			foreach (byte[] certificate in Certificates) {
				list.WriteUInt24(certificate.Length);
				list.Write(certificate);
				if (withContext) list.WriteUInt16(0);
			}
			FrameStream body = new FrameStream();
			if (withContext) {
				body.WriteByte(RequestContext.Length);
				body.Write(RequestContext);
			}
			body.WriteUInt24(list.c());
			body.Write(list.y());
			return body.y();
		}
	}

	/// <summary>A TLS extension (RFC 8446 4.2): type and data.</summary>
	internal sealed class ExtensionEntry {
		internal int Type;
		internal byte[] Data = ComponentCore.EmptyBytes;

		/// <summary>signature_algorithms (13): a 2-byte-length list of 2-byte SignatureScheme codes.</summary>
		internal void SetSignatureAlgorithms(int[] schemes) {
			FrameStream data = new FrameStream();
			data.WriteUInt16(schemes.Length * 2);
			foreach (int scheme in schemes) data.WriteUInt16(scheme);
			Type = 13;
			Data = data.y();
		}
	}

	/// <summary>The TLS 1.3 CertificateRequest body (RFC 8446 4.3.2): request context and extensions.</summary>
	internal sealed class RequestExtensions {
		internal byte[] Context = ComponentCore.EmptyBytes;
		internal readonly List<ExtensionEntry> Extensions = new List<ExtensionEntry>();

		internal byte[] Serialize() {
			FrameStream extensions = new FrameStream();
			foreach (ExtensionEntry extension in Extensions) {
				extensions.WriteUInt16(extension.Type);
				extensions.WriteUInt16(extension.Data.Length);
				extensions.Write(extension.Data);
			}
			FrameStream body = new FrameStream();
			body.WriteByte(Context.Length);
			body.Write(Context);
			body.WriteUInt16(extensions.c());
			body.Write(extensions.y());
			return body.y();
		}
	}

	/// <summary>A certificate read from a file.</summary>
	internal sealed class CertificateHolder {
		private readonly byte[] encoded;
		internal CertificateHolder(byte[] encoded) { this.encoded = encoded; }
		internal byte[] GetEncoded() { return encoded; }
	}

	/// <summary>Reads the certificates of a file: every PEM CERTIFICATE block, or one DER certificate.</summary>
	internal sealed class CertificateLoader {
		private readonly NameValueList certificates = new NameValueList();

		internal void Load(string path) {
			byte[] data = File.ReadAllBytes(path);
			string text = ByteSegmentFactory.Latin1.GetString(data);
			const string begin = "-----BEGIN CERTIFICATE-----", end = "-----END CERTIFICATE-----";
			if (!text.Contains(begin)) {
				certificates.Add(new CertificateHolder(data));
				return;
			}
			for (int at = text.IndexOf(begin); at >= 0; at = text.IndexOf(begin, at)) {
				int stop = text.IndexOf(end, at);
				if (stop < 0) break;
				certificates.Add(new CertificateHolder(Convert.FromBase64String(text.Substring(at + begin.Length, stop - at - begin.Length))));
				at = stop;
			}
		}

		internal NameValueList GetCertificates() { return certificates; }
	}

	/// <summary>The system's trusted CA certificates (PEM bundles) and chain completion against them.</summary>
	internal static class TrustStore {
		/// <summary>Reads the bundles of a ';'-separated list that exist; firstOnly stops at the first one found.</summary>
		internal static List<CertificateHandle> LoadTrustedCertificates(string paths, bool firstOnly) {
			List<CertificateHandle> result = new List<CertificateHandle>();
			foreach (string path in paths.Split(';')) {
				if (!File.Exists(path)) continue;
				CertificateLoader loader = new CertificateLoader();
				loader.Load(path);
				foreach (CertificateHolder holder in loader.GetCertificates()) {
					try {
						result.Add(new CertificateHandle(holder.GetEncoded()));
					} catch (Exception) {
						// A certificate that can't be read is no trust anchor.
					}
				}
				if (firstOnly) break;
			}
			return result;
		}

		/// <summary>Adds issuers from the candidates until the chain ends in a self-signed certificate; false when it can't.</summary>
		internal static bool CompleteChain(List<CertificateHandle> chain, List<CertificateHandle> candidates) {
			while (chain.Count > 0 && !chain[chain.Count - 1].IsSelfSigned()) {
				CertificateHandle issuer = chain[chain.Count - 1].FindIssuer(candidates);
				if (issuer == null || chain.Contains(issuer)) return false;
				chain.Add(issuer);
			}
			return chain.Count > 0;
		}
	}
}
