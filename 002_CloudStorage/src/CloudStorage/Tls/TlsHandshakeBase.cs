using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace CloudStorage {
	/// <summary>
	/// The managed TLS engine's handshake core shared by its message senders (ServerHandshake): the
	/// connection's pending and active security contexts, handshake message framing (RFC 5246 7.4:
	/// type, 24-bit length, body), the transcript, and record framing (RFC 5246 6.2: type, version,
	/// 16-bit length, at most 2^14 bytes per record) through the current write record layer.
	/// </summary>
	internal abstract class TlsHandshakeBase {
		internal HandshakeContext pendingContext;
		internal HandshakeContext activeContext;
		/// <summary>The stream records are written to (the connection).</summary>
		internal Stream recordStream;
		internal RecordLayer writeRecordLayer;
		internal RecordLayer pendingRecordLayer;
		/// <summary>When set, ChangeCipherSpec only prepares the new write layer (pendingRecordLayer).</summary>
		internal bool deferWriteSwitch;
		internal CertificateHandle localCertificate;
		internal string extraCertificatesPath;
		internal SigningInfo localSigningInfo;
		/// <summary>0: none; 3: a CertificateRequest was sent.</summary>
		internal int clientAuthState;
		/// <summary>TLS 1.3 SignatureScheme codes (RFC 8446 4.2.3) the CertificateRequest offers.</summary>
		internal int[] signatureAlgorithms;
		/// <summary>Preferred Diffie-Hellman group size in bits (0: the suite's key size).</summary>
		internal int dhGroup;
		internal byte[] serverVerifyData;
		internal byte[] clientVerifyData;
		internal Action<string> logger;

		internal abstract bool IsServer();

		internal void Log(string message) {
			if (logger != null) logger(message);
		}

		/// <summary>An error that does not stop the handshake: it is logged with its code.</summary>
		internal void ReportError(int code, string message) {
			Log("Error " + code + ": " + message);
		}

		/// <summary>A handshake message: its type and a 24-bit length filled in when it is sent.</summary>
		internal FrameStream CreateHandshakeMessage(int type) {
			FrameStream message = new FrameStream();
			message.WriteByte(type);
			message.WriteUInt24(0);
			return message;
		}

		/// <summary>Fills in the message length, adds the message to the transcript and sends it as handshake records (type 22).</summary>
		internal Task SendHandshakeMessageAsync(FrameStream message) {
			byte[] bytes = message.y();
			int length = bytes.Length - 4;
			bytes[1] = (byte)(length >> 16);
			bytes[2] = (byte)(length >> 8);
			bytes[3] = (byte)length;
			if (pendingContext.KeyMaterial != null) pendingContext.KeyMaterial.AddHandshakeMessage(bytes);
			return SendRecordAsync(22, pendingContext.Version, new FrameStream(bytes));
		}

		/// <summary>Sends the payload as records of the given content type, split at 2^14 bytes.</summary>
		internal async Task SendRecordAsync(int type, short version, FrameStream payload) {
			if (writeRecordLayer == null) SetWriteRecordLayer(new RecordLayer(null, null));
			byte[] bytes = payload.y();
			int offset = 0;
			do {
				int count = Math.Min(16384, bytes.Length - offset);
				await writeRecordLayer.WriteRecordAsync(type, version, activeContext != null ? activeContext.WriteSequence : null, bytes, offset, count).ConfigureAwait(false);
				offset += count;
			} while (offset < bytes.Length);
		}

		internal void SetWriteRecordLayer(RecordLayer layer) {
			layer.Attach(recordStream);
			writeRecordLayer = layer;
		}

		/// <summary>Encodes "hash-signature" pairs ("sha256-rsa,sha1-dsa") as TLS 1.2 SignatureAndHashAlgorithm bytes (RFC 5246 7.4.1.4.1).</summary>
		internal static byte[] EncodeSignatureAlgorithms(string list) {
			string[] names = list.Split(',');
			byte[] encoded = new byte[names.Length * 2];
			for (int i = 0; i < names.Length; i++) {
				string[] pair = names[i].Trim().ToLowerInvariant().Split('-');
				encoded[2 * i] = (byte)Array.IndexOf(new[] { "none", "md5", "sha1", "sha224", "sha256", "sha384", "sha512" }, pair[0]);
				encoded[2 * i + 1] = (byte)Array.IndexOf(new[] { "anonymous", "rsa", "dsa", "ecdsa" }, pair[1]);
			}
			return encoded;
		}

		/// <summary>
		/// Signs the key exchange parameters with the server key (RFC 5246 7.4.3: over client random,
		/// server random and the parameters). "MD5SHA1" is the TLS 1.0/1.1 RSA signature: PKCS #1
		/// type 1 over MD5 and SHA-1 with no DigestInfo; other names are PKCS #1, DSA or ECDSA with that hash.
		/// </summary>
		internal byte[] SignParameters(byte[] parameters, string hashAlgorithm) {
			byte[] data = new byte[pendingContext.ClientRandom.Length + pendingContext.ServerRandom.Length + parameters.Length];
			Buffer.BlockCopy(pendingContext.ClientRandom, 0, data, 0, pendingContext.ClientRandom.Length);
			Buffer.BlockCopy(pendingContext.ServerRandom, 0, data, pendingContext.ClientRandom.Length, pendingContext.ServerRandom.Length);
			Buffer.BlockCopy(parameters, 0, data, data.Length - parameters.Length, parameters.Length);
			ISigner signer;
			// TLS 1.2 has no MD5SHA1 signature: its RSA pair "sha1-rsa" is PKCS #1 with SHA-1.
			if (hashAlgorithm == "MD5SHA1" && pendingContext.IsTls12()) hashAlgorithm = "SHA1";
			if (hashAlgorithm == "MD5SHA1") {
				signer = new GenericSigner(new Pkcs1Encoding(new RsaBlindedEngine()), new CombinedHash());
			} else {
				IDigest digest = CryptoUtils.CreateDigest(hashAlgorithm);
				if (pendingContext.ServerKey is RsaKeyParameters) signer = new RsaDigestSigner(digest);
				else if (pendingContext.ServerKey is DsaKeyParameters) signer = new DsaDigestSigner(new DsaSigner(), digest);
				else signer = new DsaDigestSigner(new ECDsaSigner(), digest);
			}
			signer.Init(true, pendingContext.ServerKey);
			signer.BlockUpdate(data, 0, data.Length);
			return signer.GenerateSignature();
		}

		internal SigningInfo CreateSigningInfo(Org.BouncyCastle.Crypto.AsymmetricKeyParameter key, string hashAlgorithm, bool isCertificateKey) {
			return new SigningInfo(key, hashAlgorithm, isCertificateKey);
		}

		/// <summary>Finished verify data (RFC 5246 7.4.9): PRF(master secret, "server finished" or "client finished", hash)[0..11]; local picks this side's label.</summary>
		internal byte[] ComputeVerifyData(CryptoUtils keyMaterial, byte[] handshakeHash, bool local) {
			return keyMaterial.Prf(IsServer() == local ? "server finished" : "client finished", handshakeHash, 12);
		}

		/// <summary>MD5 followed by SHA-1 of the same data (36 bytes), signed raw by TLS 1.0/1.1 RSA.</summary>
		private sealed class CombinedHash : IDigest {
			private readonly MD5Digest md5 = new MD5Digest();
			private readonly Sha1Digest sha1 = new Sha1Digest();
			public string AlgorithmName => "MD5SHA1";
			public int GetDigestSize() => 36;
			public int GetByteLength() => 64;
			public void Update(byte input) { md5.Update(input); sha1.Update(input); }
			public void BlockUpdate(byte[] input, int inOff, int inLen) { md5.BlockUpdate(input, inOff, inLen); sha1.BlockUpdate(input, inOff, inLen); }
			public int DoFinal(byte[] output, int outOff) { md5.DoFinal(output, outOff); sha1.DoFinal(output, outOff + 16); return 36; }
			public void Reset() { md5.Reset(); sha1.Reset(); }
		}
	}
}
