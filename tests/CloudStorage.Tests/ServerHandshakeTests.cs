using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CloudStorage;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.OpenSsl;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>
    /// The managed TLS server's message senders (ServerHandshake) through their entry points: the
    /// records they write, read back against RFC 5246 / 8446 / 8422 layouts. Certificates and keys
    /// come from openssl at test time.
    /// </summary>
    public class ServerHandshakeTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cs-tls-" + Guid.NewGuid().ToString("N"));
        private readonly MemoryStream wire = new MemoryStream();
        private readonly List<string> log = new List<string>();

        public ServerHandshakeTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        private void Openssl(string arguments)
        {
            var p = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true });
            string error = p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, "openssl " + arguments + ": " + error);
        }

        /// <summary>name.key and name.crt, signed by issuer (self-signed when null).</summary>
        private byte[] Certificate(string name, string issuer)
        {
            string ca = "-addext basicConstraints=critical,CA:TRUE";
            if (issuer == null) Openssl($"req -x509 -newkey rsa:2048 -nodes -keyout {name}.key -out {name}.crt -days 2 -subj /CN=Tls{name} {ca}");
            else
            {
                Openssl($"req -new -newkey rsa:2048 -nodes -keyout {name}.key -out {name}.csr -subj /CN=Tls{name}");
                Openssl($"x509 -req -in {name}.csr -CA {issuer}.crt -CAkey {issuer}.key -CAcreateserial -out {name}.crt -days 2");
            }
            Openssl($"x509 -in {name}.crt -outform DER -out {name}.der");
            return File.ReadAllBytes(Path.Combine(dir, name + ".der"));
        }

        private ServerHandshake Server(short version, int keyExchange = 6) => new ServerHandshake
        {
            recordStream = wire,
            logger = log.Add,
            pendingContext = new HandshakeContext
            {
                Version = version,
                Suite = new CipherSuite { KeyExchange = new KeyExchangeInfo(keyExchange, 2048) },
                ClientRandom = Enumerable.Repeat((byte)0xC1, 32).ToArray(),
                ServerRandom = Enumerable.Repeat((byte)0x5E, 32).ToArray(),
            },
        };

        /// <summary>The records written so far: (content type, version, fragment).</summary>
        private List<(int type, int version, byte[] data)> Records()
        {
            byte[] all = wire.ToArray();
            var records = new List<(int, int, byte[])>();
            for (int at = 0; at < all.Length;)
            {
                int length = all[at + 3] << 8 | all[at + 4];
                records.Add((all[at], all[at + 1] << 8 | all[at + 2], all.Skip(at + 5).Take(length).ToArray()));
                at += 5 + length;
            }
            return records;
        }

        /// <summary>The one handshake message sent: its type and body, after checking its 24-bit length.</summary>
        private (int type, byte[] body) Message()
        {
            byte[] m = Records().Where(r => r.type == 22).SelectMany(r => r.data).ToArray();
            Assert.Equal(m.Length - 4, Int(m, 1, 3));
            return (m[0], m.Skip(4).ToArray());
        }

        private static int Int(byte[] b, int at, int size)
        {
            int v = 0;
            for (int i = 0; i < size; i++) v = v << 8 | b[at + i];
            return v;
        }

        [Fact]
        public async Task ServerHelloDone_IsAnEmptyHandshakeMessageInOneRecord()
        {
            await Server(0x0303).SendServerHelloDoneAsync();
            Assert.Equal(new byte[] { 22, 3, 3, 0, 4, 14, 0, 0, 0 }, wire.ToArray());
            Assert.Contains("ServerHelloDone message sent", log);
        }

        [Fact]
        public async Task Certificate_SendsTheChainWithoutItsRoot_InTls12AndTls13Layouts()
        {
            byte[] root = Certificate("root", null), mid = Certificate("mid", "root"), leaf = Certificate("leaf", "mid");
            File.WriteAllText(Path.Combine(dir, "extra.pem"), File.ReadAllText(Path.Combine(dir, "mid.crt")) + File.ReadAllText(Path.Combine(dir, "root.crt")));
            ServerHandshake server = Server(0x0303);
            server.localCertificate = new CertificateHandle(leaf);
            server.extraCertificatesPath = Path.Combine(dir, "extra.pem");
            await server.SendCertificateAsync(false);
            // RFC 5246 7.4.2: certificate_list<0..2^24-1> of ASN.1Cert<1..2^24-1>; leaf first, the self-signed root left out.
            var (type, body) = Message();
            Assert.Equal(11, type);
            Assert.Equal(body.Length - 3, Int(body, 0, 3));
            Assert.Equal(leaf.Length, Int(body, 3, 3));
            Assert.Equal(leaf, body.Skip(6).Take(leaf.Length).ToArray());
            Assert.Equal(mid.Length, Int(body, 6 + leaf.Length, 3));
            Assert.Equal(mid, body.Skip(9 + leaf.Length).ToArray());
            Assert.Contains("Certificate sent to peer", log);

            // RFC 8446 4.4.2: request context, then entries of cert_data<1..2^24-1> and extensions<0..2^16-1>.
            wire.SetLength(0);
            server.pendingContext.CertificateRequestContext = new byte[] { 7, 8 };
            await server.SendCertificateAsync(true);
            (type, body) = Message();
            Assert.Equal(new byte[] { 11, 2, 7, 8 }, new[] { (byte)type }.Concat(body.Take(3)).ToArray());
            Assert.Equal(body.Length - 6, Int(body, 3, 3));
            Assert.Equal(leaf.Length, Int(body, 6, 3));
            Assert.Equal(leaf, body.Skip(9).Take(leaf.Length).ToArray());
            Assert.Equal(0, Int(body, 9 + leaf.Length, 2));
            Assert.Equal(mid, body.Skip(14 + leaf.Length).Take(mid.Length).ToArray());
            Assert.Equal(0, Int(body, 14 + leaf.Length + mid.Length, 2));
        }

        [Fact]
        public async Task Certificate_WithAnIncompleteChain_ReportsItAndSendsTheCertificateAlone()
        {
            Certificate("root", null);
            byte[] leaf = Certificate("leaf", "root");
            ServerHandshake server = Server(0x0303);
            server.localCertificate = new CertificateHandle(leaf);
            await server.SendCertificateAsync(false);
            Assert.Contains("Error 279: Could not get certificate chain for our certificate", log);
            var (_, body) = Message();
            Assert.Equal(leaf.Length + 3, Int(body, 0, 3));
            Assert.Equal(leaf, body.Skip(6).ToArray());

            // With no certificate, an empty list.
            wire.SetLength(0);
            server.localCertificate = null;
            await server.SendCertificateAsync(false);
            Assert.Equal(new byte[] { 11, 0, 0, 3, 0, 0, 0 }, Records()[0].data);
        }

        [Fact]
        public async Task CertificateRequest_Tls12ListsTypesAlgorithmsAndCaNamesWithin16K_Tls13SendsContextAndExtension()
        {
            ServerHandshake server = Server(0x0303);
            await server.SendCertificateRequestAsync(false);
            var (type, body) = Message();
            Assert.Equal(13, type);
            // certificate_types 1 (rsa_sign), 2 (dss_sign); supported_signature_algorithms sha256-rsa (4,1), sha1-dsa (2,2).
            Assert.Equal(new byte[] { 2, 1, 2, 0, 4, 4, 1, 2, 2 }, body.Take(9).ToArray());
            Assert.Equal(body.Length - 11, Int(body, 9, 2));
            // RFC 5246 7.4.4: certificate_authorities, each the DER subject of a CA of the system bundle, in its order, within 16K.
            string bundle = new[] { "/etc/ssl/ca-bundle.pem", "/etc/pki/tls/certs/ca-bundle.crt", "/etc/ssl/certs/ca-certificates.crt", "/etc/pki/tls/cacert.pem" }.FirstOrDefault(File.Exists);
            var subjects = bundle == null ? new List<byte[]>() : Regex.Matches(File.ReadAllText(bundle), "-----BEGIN CERTIFICATE-----(.*?)-----END", RegexOptions.Singleline).Cast<Match>()
                .Select(m => new X509Certificate2(Convert.FromBase64String(m.Groups[1].Value)).SubjectName.RawData).ToList();
            int names = 0;
            for (int at = 11; at < body.Length; names++)
            {
                Assert.Equal(subjects[names], body.Skip(at + 2).Take(Int(body, at, 2)).ToArray());
                at += 2 + Int(body, at, 2);
            }
            Assert.True(4 + body.Length <= 16384);
            Assert.Equal(names < subjects.Count, log.Contains("CA certificates list exceeds 16K. The list will be truncated."));
            Assert.Equal(3, server.clientAuthState);

            wire.SetLength(0);
            server.pendingContext.CertificateRequestContext = null;
            server.signatureAlgorithms = new[] { 0x0804, 0x0403 };
            await server.SendCertificateRequestAsync(true);
            // RFC 8446 4.3.2: empty context, extensions<2..2^16-1>: signature_algorithms (13) with rsa_pss_rsae_sha256, ecdsa_secp256r1_sha256.
            Assert.Equal(new byte[] { 22, 3, 3, 0, 17, 13, 0, 0, 13, 0, 0, 10, 0, 13, 0, 6, 0, 4, 8, 4, 4, 3 }, wire.ToArray());
        }

        private static ICipherParameters PublicKey(string pemFile)
        {
            using (var reader = new StreamReader(pemFile)) return ((AsymmetricCipherKeyPair)new PemReader(reader).ReadObject()).Public;
        }

        private static bool Verifies(ISigner verifier, ICipherParameters key, byte[] signed, byte[] signature)
        {
            verifier.Init(false, key);
            verifier.BlockUpdate(signed, 0, signed.Length);
            return verifier.VerifySignature(signature);
        }

        [Fact]
        public async Task ServerKeyExchange_DheAndEcdheParametersAreSignedOverTheRandoms_AnonymousUnsigned_RsaSendsNothing()
        {
            Openssl("genrsa -traditional -out server.key 2048");
            string keyFile = Path.Combine(dir, "server.key");
            Org.BouncyCastle.Crypto.AsymmetricKeyParameter serverKey;
            using (var reader = new StreamReader(keyFile)) serverKey = ((AsymmetricCipherKeyPair)new PemReader(reader).ReadObject()).Private;
            byte[] randoms = Enumerable.Repeat((byte)0xC1, 32).Concat(Enumerable.Repeat((byte)0x5E, 32)).ToArray();

            // DHE_RSA, TLS 1.2, SHA-256 preferred (RFC 5246 7.4.3): dh_p, dh_g, dh_Ys, then (sha256, rsa) and the signature.
            ServerHandshake server = Server(0x0303, 6);
            server.pendingContext.ServerKey = serverKey;
            server.pendingContext.HashPreference = 1;
            await server.SendServerKeyExchangeAsync();
            var (type, body) = Message();
            Assert.Equal(12, type);
            int p = Int(body, 0, 2), g = Int(body, 2 + p, 2), ys = Int(body, 4 + p + g, 2), end = 6 + p + g + ys;
            Assert.Equal(256, p);
            Assert.Equal(new byte[] { 0, 1, 2 }, body.Skip(2 + p).Take(3).ToArray());
            Assert.Equal(new byte[] { 4, 1 }, body.Skip(end).Take(2).ToArray());
            Assert.Equal(body.Length - end - 4, Int(body, end + 2, 2));
            Assert.True(Verifies(new RsaDigestSigner(new Sha256Digest()), PublicKey(keyFile), randoms.Concat(body.Take(end)).ToArray(), body.Skip(end + 4).ToArray()));
            Assert.NotNull(server.pendingContext.DhParameters);

            // ECDHE_RSA on secp256r1, TLS 1.2, SHA-1 (RFC 8422 5.4): curve_type 3, curve 23, a 65-byte uncompressed point.
            wire.SetLength(0);
            server = Server(0x0303, 11);
            server.pendingContext.ServerKey = serverKey;
            server.pendingContext.NamedCurve = 23;
            await server.SendServerKeyExchangeAsync();
            (_, body) = Message();
            Assert.Equal(new byte[] { 3, 0, 23, 65, 4 }, body.Take(5).ToArray());
            Assert.Equal(new byte[] { 2, 1 }, body.Skip(69).Take(2).ToArray());
            Assert.True(Verifies(new RsaDigestSigner(new Sha1Digest()), PublicKey(keyFile), randoms.Concat(body.Take(69)).ToArray(), body.Skip(73).ToArray()));

            // ECDHE_RSA, TLS 1.0: no algorithm pair, an MD5+SHA-1 signature with no DigestInfo.
            wire.SetLength(0);
            server = Server(0x0301, 11);
            server.pendingContext.ServerKey = serverKey;
            server.pendingContext.NamedCurve = 29;
            await server.SendServerKeyExchangeAsync();
            (_, body) = Message();
            Assert.Equal(new byte[] { 3, 0, 29, 32 }, body.Take(4).ToArray());
            Assert.Equal(256, Int(body, 36, 2));
            var rsa = (RsaKeyParameters)PublicKey(keyFile);
            byte[] signed = randoms.Concat(body.Take(36)).ToArray();
            byte[] digest = MD5.Create().ComputeHash(signed).Concat(SHA1.Create().ComputeHash(signed)).ToArray();
            var engine = new Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding(new Org.BouncyCastle.Crypto.Engines.RsaEngine());
            engine.Init(false, rsa);
            Assert.Equal(digest, engine.ProcessBlock(body, 38, 256));

            // DH_anon: parameters only.
            wire.SetLength(0);
            server = Server(0x0303, 7);
            await server.SendServerKeyExchangeAsync();
            (_, body) = Message();
            p = Int(body, 0, 2); g = Int(body, 2 + p, 2); ys = Int(body, 4 + p + g, 2);
            Assert.Equal(body.Length, 6 + p + g + ys);

            // Plain RSA with a key the suite allows: no ServerKeyExchange; with a longer one (export), an
            // ephemeral RSA key (RFC 2246 7.4.3: rsa_modulus, rsa_exponent), kept for the key exchange, and its signature.
            wire.SetLength(0);
            server = Server(0x0301, 2);
            server.pendingContext.ServerKey = serverKey;
            await server.SendServerKeyExchangeAsync();
            Assert.Equal(0, wire.Length);
            server.pendingContext.Suite.KeyExchange = new KeyExchangeInfo(2, 512);
            await server.SendServerKeyExchangeAsync();
            (_, body) = Message();
            int n = Int(body, 0, 2), e = Int(body, 2 + n, 2);
            Assert.Equal(server.pendingContext.EphemeralRsaKey.Modulus.SkipWhile(b => b == 0), body.Skip(2).Take(n));
            Assert.Equal(server.pendingContext.EphemeralRsaKey.Exponent, body.Skip(4 + n).Take(e).ToArray());
            signed = randoms.Concat(body.Take(4 + n + e)).ToArray();
            digest = MD5.Create().ComputeHash(signed).Concat(SHA1.Create().ComputeHash(signed)).ToArray();
            Assert.Equal(256, Int(body, 4 + n + e, 2));
            Assert.Equal(digest, engine.ProcessBlock(body, 6 + n + e, 256));
        }

        private static byte[] Prf(byte[] secret, string label, byte[] seed, int length)
        {
            byte[] labelSeed = Encoding.ASCII.GetBytes(label).Concat(seed).ToArray(), a = labelSeed, output = new byte[0];
            using (var hmac = new HMACSHA256(secret))
                while (output.Length < length)
                {
                    a = hmac.ComputeHash(a);
                    output = output.Concat(hmac.ComputeHash(a.Concat(labelSeed).ToArray())).ToArray();
                }
            return output.Take(length).ToArray();
        }

        [Fact]
        public async Task ChangeCipherSpec_SwitchesWriting_FinishedAndAlertGoOutProtectedWithSequenceNumbers()
        {
            ServerHandshake server = Server(0x0303);
            byte[] master = Enumerable.Range(0, 48).Select(i => (byte)i).ToArray(), key = new byte[16], macKey = new byte[32];
            new Random(5).NextBytes(key);
            new Random(6).NextBytes(macKey);
            var keys = new CryptoUtils("SHA256") { MasterSecret = master };
            server.pendingContext.KeyMaterial = keys;
            server.pendingContext.WriteCipher = new AesManaged { Key = key };
            server.pendingContext.WriteMac = new HMACSHA256(macKey);
            await server.SendServerHelloDoneAsync();   // the transcript so far: 0e 00 00 00
            await server.SendChangeCipherSpecAsync();
            await server.SendFinishedAsync(keys);
            await server.SendAlertAsync(1, 0);
            var records = Records();
            Assert.Equal((20, 0x0303), (records[1].type, records[1].version));
            Assert.Equal(new byte[] { 1 }, records[1].data);
            Assert.Same(server.pendingContext, server.activeContext);

            byte[] Open(int index, long sequence)
            {
                var (type, version, data) = records[index];
                var aes = new AesManaged { Key = key, IV = data.Take(16).ToArray(), Mode = CipherMode.CBC, Padding = PaddingMode.None };
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16);
                int fragment = plain.Length - plain[plain.Length - 1] - 1 - 32;
                Assert.All(plain.Skip(fragment + 32), b => Assert.Equal(plain[plain.Length - 1], b));
                byte[] header = BitConverter.GetBytes(sequence).Reverse().Concat(new byte[] { (byte)type, 3, 3, 0, (byte)fragment }).ToArray();
                Assert.Equal(new HMACSHA256(macKey).ComputeHash(header.Concat(plain.Take(fragment)).ToArray()), plain.Skip(fragment).Take(32).ToArray());
                return plain.Take(fragment).ToArray();
            }
            // RFC 5246 7.4.9: verify_data = PRF(master_secret, "server finished", SHA-256(handshake messages))[0..11].
            byte[] verify = Prf(master, "server finished", SHA256.Create().ComputeHash(new byte[] { 14, 0, 0, 0 }), 12);
            Assert.Equal(new byte[] { 20, 0, 0, 12 }.Concat(verify).ToArray(), Open(2, 0));
            Assert.Equal(verify, server.serverVerifyData);
            Assert.Equal(new byte[] { 1, 0 }, Open(3, 1));
        }
    }
}
