using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Utilities;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
namespace CloudStorage {
    /// <summary>
    /// Reads the key files of the selector form's tabs: PEM keys and certificates (encrypted private
    /// keys with the password), OpenSSH/RFC 4716 public keys and PuTTY (.ppk v2/v3) private keys.
    /// Keys come out as PEM text: the private key as PKCS #8, the public key as SubjectPublicKeyInfo
    /// (or an OpenSSH key line for SSH and PuTTY keys).
    /// </summary>
    internal static class KeyFileReader {
        /// <summary>
        /// Hands the password to PemReader for encrypted blocks; a null password is read as an
        /// empty one.
        /// </summary>
        private sealed class PasswordFinder : IPasswordFinder {
            private readonly string password;
            internal PasswordFinder(string password) { this.password = password ?? ""; }
            public char[] GetPassword() { return password.ToCharArray(); }
        }

        /// <summary>
        /// DER in PEM armor: base64 in 64-character lines, each ending in CRLF, with no line break
        /// after the END line. E.g. 100 DER bytes give 136 base64 characters, written as lines of
        /// 64, 64 and 8.
        /// </summary>
        internal static string Pem(string label, byte[] der) {
            StringBuilder text = new StringBuilder("-----BEGIN " + label + "-----\r\n");
            string base64 = Convert.ToBase64String(der);
            for (int index = 0; index < base64.Length; index += 64) text.Append(base64.Substring(index, Math.Min(64, base64.Length - index))).Append("\r\n");
            return text.Append("-----END " + label + "-----").ToString();
        }

        /// <summary>The bytes of the first PEM block with that label, or null.</summary>
        internal static byte[] PemBlock(string text, string label) {
            // Singleline lets '.' cross the line breaks inside the block, and the lazy '.*?' stops
            // at the first END line, so only the first block is taken.
            Match match = Regex.Match(text, "-----BEGIN " + label + "-----(.*?)-----END " + label + "-----", RegexOptions.Singleline);
            // FromBase64String accepts the line breaks inside the block; bad base64 throws
            // FormatException.
            return match.Success ? Convert.FromBase64String(match.Groups[1].Value.Trim()) : null;
        }

        /// <summary>Keys and the first certificate of PEM text; a wrong password throws.</summary>
        internal static void ReadPem(string text, string password, out string privateKey, out string publicKey, out byte[] certificate) {
            Org.BouncyCastle.Crypto.AsymmetricKeyParameter privateParameters = null, publicParameters = null;
            certificate = null;
            try {
                PemReader reader = new PemReader(new StringReader(text), new PasswordFinder(password));
                object item;
                // A later key of the same kind replaces an earlier one. Only the first certificate
                // is kept, and its public key is used only if no public key was read before it.
                while ((item = reader.ReadObject()) != null) {
                    if (item is AsymmetricCipherKeyPair pair) {
                        privateParameters = pair.Private;
                        publicParameters = pair.Public;
                    } else if (item is Org.BouncyCastle.Crypto.AsymmetricKeyParameter key) {
                        if (key.IsPrivate) privateParameters = key; else publicParameters = key;
                    } else if (item is X509Certificate x509 && certificate == null) {
                        certificate = x509.GetEncoded();
                        if (publicParameters == null) publicParameters = x509.GetPublicKey();
                    }
                }
            } catch (Exception e) when (!(e is ApiException)) {
                throw new ApiException(e, 0, "Cannot read the PEM key (wrong password or bad key data): " + e.Message);
            }
            if (privateParameters == null && publicParameters == null) throw new ApiException(0, "No key or certificate found in the PEM data.");
            // With only a private key the public key is derived from it; for a type PublicOf does
            // not handle it stays null and publicKey is "".
            if (publicParameters == null) publicParameters = PublicOf(privateParameters);
            privateKey = privateParameters == null ? "" : Pkcs8(privateParameters);
            publicKey = publicParameters == null ? "" : Pem("PUBLIC KEY", SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(publicParameters).GetEncoded());
        }

        /// <summary>The private key as PEM PKCS #8, version 1 form (without the public key, as most readers take it).</summary>
        private static string Pkcs8(Org.BouncyCastle.Crypto.AsymmetricKeyParameter key) {
            PrivateKeyInfo info = PrivateKeyInfoFactory.CreatePrivateKeyInfo(key);
            // Rebuilt from the algorithm and the parsed key alone, so any attributes or embedded
            // public key in info are left out.
            return Pem("PRIVATE KEY", new PrivateKeyInfo(info.PrivateKeyAlgorithm, info.ParsePrivateKey()).GetEncoded());
        }

        /// <summary>
        /// Derives the public key from a private one: RSA from modulus and public exponent, EC as
        /// G·D, DSA as G^X mod P, Edwards keys by their own method. Any other type gives null.
        /// </summary>
        private static Org.BouncyCastle.Crypto.AsymmetricKeyParameter PublicOf(Org.BouncyCastle.Crypto.AsymmetricKeyParameter key) {
            switch (key) {
                case RsaPrivateCrtKeyParameters rsa: return new RsaKeyParameters(false, rsa.Modulus, rsa.PublicExponent);
                case ECPrivateKeyParameters ec:
                    var q = ec.Parameters.G.Multiply(ec.D).Normalize();
                    // A named curve keeps its OID, so the encoded key names the curve rather than
                    // spelling out its parameters.
                    return ec.PublicKeyParamSet != null ? new ECPublicKeyParameters(ec.AlgorithmName, q, ec.PublicKeyParamSet) : new ECPublicKeyParameters(ec.AlgorithmName, q, ec.Parameters);
                case Ed25519PrivateKeyParameters ed: return ed.GeneratePublicKey();
                case Ed448PrivateKeyParameters ed448: return ed448.GeneratePublicKey();
                case DsaPrivateKeyParameters dsa: return new DsaPublicKeyParameters(dsa.Parameters.G.ModPow(dsa.X, dsa.Parameters.P), dsa.Parameters);
                default: return null;
            }
        }

        /// <summary>An OpenSSH ("type base64 [comment]") or RFC 4716 public key, as an OpenSSH key line.</summary>
        internal static string ReadSshPublicKey(string text) {
            text = (text ?? "").Trim();
            string type, base64, comment = "";
            // RFC 4716 form: lines holding a colon are headers, and all other lines up to the END
            // marker are base64 body.
            if (text.StartsWith("---- BEGIN SSH2 PUBLIC KEY ----")) {
                StringBuilder body = new StringBuilder();
                string[] lines = text.Replace("\r", "").Split('\n');
                for (int index = 1; index < lines.Length && !lines[index].StartsWith("---- END SSH2 PUBLIC KEY ----"); index++) {
                    string line = lines[index];
                    if (line.Contains(":")) {
                        // a header, continued while its lines end with a backslash
                        string header = line;
                        while (header.EndsWith("\\") && index + 1 < lines.Length) header = header.Substring(0, header.Length - 1) + lines[++index];
                        int colon = header.IndexOf(':');
                        // Only the Comment header is kept, without its surrounding quotes; other
                        // headers are dropped.
                        if (header.Substring(0, colon).Trim().Equals("Comment", StringComparison.OrdinalIgnoreCase)) comment = header.Substring(colon + 1).Trim().Trim('"');
                    } else {
                        body.Append(line.Trim());
                    }
                }
                base64 = body.ToString();
                // This form carries no type word, so the type is read from the first string of the
                // blob.
                type = ReadString(Convert.FromBase64String(base64), 0, out _);
            } else {
                string[] fields = text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Leading fields such as options are skipped: the first field with a known type
                // prefix is the type, and the next one is the base64.
                int start = Array.FindIndex(fields, f => f.StartsWith("ssh-") || f.StartsWith("ecdsa-") || f.StartsWith("sk-"));
                if (start < 0 || start + 1 >= fields.Length) throw new ApiException(0, "No SSH public key found in the data.");
                type = fields[start];
                base64 = fields[start + 1];
                // Everything after the base64 becomes the comment, joined again with single
                // spaces.
                comment = string.Join(" ", fields, start + 2, fields.Length - start - 2);
            }
            byte[] blob;
            try {
                blob = Convert.FromBase64String(base64);
                // The type word must equal the type inside the blob, and ParsePublicKey then
                // checks the rest of the key data. For RFC 4716 input the first check always
                // holds.
                if (ReadString(blob, 0, out _) != type) throw new FormatException("the key type does not match its data");
                OpenSshPublicKeyUtilities.ParsePublicKey(blob);
            } catch (Exception e) when (!(e is ApiException)) {
                throw new ApiException(e, 0, "Invalid SSH public key: " + e.Message);
            }
            // The base64 is returned as it was given, not re-encoded.
            return type + " " + base64 + (comment.Length > 0 ? " " + comment : "");
        }

        /// <summary>
        /// SSH wire string: a 4-byte big-endian length, then that many bytes. A length with the top
        /// bit set reads as negative and is rejected, as is one that runs past the end. E.g. 00 00
        /// 00 07 followed by 7 bytes gives next = offset + 11.
        /// </summary>
        private static byte[] ReadBlob(byte[] data, int offset, out int next) {
            if (offset + 4 > data.Length) throw new FormatException("truncated key data");
            int length = data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
            if (length < 0 || offset + 4 + length > data.Length) throw new FormatException("truncated key data");
            byte[] value = new byte[length];
            Buffer.BlockCopy(data, offset + 4, value, 0, length);
            next = offset + 4 + length;
            return value;
        }
        private static string ReadString(byte[] data, int offset, out int next) { return Encoding.ASCII.GetString(ReadBlob(data, offset, out next)); }
        /// <summary>
        /// mpint bytes are big-endian two's complement, which this BigInteger constructor reads as
        /// signed. A leading zero byte keeps a value with the high bit set positive.
        /// </summary>
        private static BigInteger ReadMpint(byte[] data, ref int offset) { return new BigInteger(ReadBlob(data, offset, out offset)); }

        /// <summary>
        /// The inverse of ReadBlob: prefixes the 4-byte big-endian length that the MAC input needs.
        /// </summary>
        private static byte[] StringBytes(byte[] value) {
            byte[] result = new byte[value.Length + 4];
            result[0] = (byte)(value.Length >> 24); result[1] = (byte)(value.Length >> 16); result[2] = (byte)(value.Length >> 8); result[3] = (byte)value.Length;
            Buffer.BlockCopy(value, 0, result, 4, value.Length);
            return result;
        }

        /// <summary>A PuTTY private key file (versions 2 and 3, unencrypted or aes256-cbc); a wrong password throws.</summary>
        internal static void ReadPpk(string text, string password, out string privateKey, out string publicKey) {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Lines are "Name: value". A Public-Lines or Private-Lines header is followed by that
            // many base64 lines, which are consumed here and skipped by the loop.
            string[] lines = text.Replace("\r", "").Split('\n');
            byte[] publicBlob = null, privateBlob = null;
            int version = 0;
            for (int index = 0; index < lines.Length; index++) {
                int colon = lines[index].IndexOf(": ");
                if (colon < 0) continue;
                string name = lines[index].Substring(0, colon), value = lines[index].Substring(colon + 2).Trim();
                // The first line "PuTTY-User-Key-File-N: algorithm" gives version N (20 is the
                // length of the prefix) and is stored as Algorithm.
                if (name.StartsWith("PuTTY-User-Key-File-")) {
                    version = int.Parse(name.Substring(20));
                    name = "Algorithm";
                }
                if (name == "Public-Lines" || name == "Private-Lines") {
                    int count = int.Parse(value);
                    string body = string.Join("", lines, index + 1, count);
                    index += count;
                    if (name == "Public-Lines") publicBlob = Convert.FromBase64String(body); else privateBlob = Convert.FromBase64String(body);
                } else {
                    headers[name] = value;
                }
            }
            if ((version != 2 && version != 3) || publicBlob == null || privateBlob == null || !headers.ContainsKey("Private-MAC"))
                throw new ApiException(0, "Not a PuTTY private key file.");
            // The Encryption header is required here; if it is missing, the indexer throws
            // KeyNotFoundException.
            string algorithm = headers["Algorithm"], encryption = headers["Encryption"];
            string comment = headers.TryGetValue("Comment", out string c) ? c : "";
            // An unencrypted file uses an empty passphrase whatever password is passed; a null
            // password counts as empty.
            byte[] passphrase = Encoding.UTF8.GetBytes(encryption == "none" ? "" : password ?? "");
            byte[] cipherKey = null, iv = new byte[16], macKey;
            // Version 2: the MAC key is SHA-1 of the fixed string plus the passphrase. The AES key
            // is SHA-1 of counter 0 then counter 1 with the passphrase, taking 20 + 12 = 32 bytes.
            // The IV stays zero-filled.
            if (version == 2) {
                using (SHA1 sha1 = SHA1.Create()) {
                    macKey = sha1.ComputeHash(Concat(Encoding.ASCII.GetBytes("putty-private-key-file-mac-key"), passphrase));
                    if (encryption != "none") {
                        cipherKey = new byte[32];
                        Buffer.BlockCopy(sha1.ComputeHash(Concat(new byte[] { 0, 0, 0, 0 }, passphrase)), 0, cipherKey, 0, 20);
                        Buffer.BlockCopy(sha1.ComputeHash(Concat(new byte[] { 0, 0, 0, 1 }, passphrase)), 0, cipherKey, 20, 12);
                    }
                }
            } else if (encryption == "none") {
                // Version 3 without encryption uses an empty HMAC key.
                macKey = new byte[0];
            } else {
                string kdf = headers["Key-Derivation"];
                // Any Key-Derivation value other than Argon2d or Argon2i is taken as Argon2id.
                int type = kdf == "Argon2d" ? Argon2Parameters.Argon2d : kdf == "Argon2i" ? Argon2Parameters.Argon2i : Argon2Parameters.Argon2id;
                var parameters = new Argon2Parameters.Builder(type).WithVersion(Argon2Parameters.Version13)
                    .WithMemoryAsKB(int.Parse(headers["Argon2-Memory"])).WithIterations(int.Parse(headers["Argon2-Passes"]))
                    .WithParallelism(int.Parse(headers["Argon2-Parallelism"])).WithSalt(Hex(headers["Argon2-Salt"])).Build();
                var generator = new Argon2BytesGenerator();
                generator.Init(parameters);
                // The 80 derived bytes split into a 32-byte AES key, a 16-byte IV and a 32-byte
                // MAC key, at offsets 0, 32 and 48.
                byte[] derived = new byte[80];
                generator.GenerateBytes(passphrase, derived);
                cipherKey = new byte[32]; macKey = new byte[32];
                Buffer.BlockCopy(derived, 0, cipherKey, 0, 32);
                Buffer.BlockCopy(derived, 32, iv, 0, 16);
                Buffer.BlockCopy(derived, 48, macKey, 0, 32);
            }
            if (encryption != "none") {
                // Checked only after key derivation; any cipher name other than aes256-cbc is
                // refused here.
                if (encryption != "aes256-cbc") throw new ApiException(0, "Unsupported PuTTY key encryption: " + encryption);
                using (Aes aes = Aes.Create()) {
                    aes.Mode = CipherMode.CBC;
                    // With no padding mode, a blob whose length is not a multiple of 16 makes
                    // decryption throw. Trailing pad bytes stay in the blob past the fields the
                    // key readers take.
                    aes.Padding = PaddingMode.None;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor(cipherKey, iv)) privateBlob = decryptor.TransformFinalBlock(privateBlob, 0, privateBlob.Length);
                }
            }
            // The MAC covers algorithm, encryption, comment, public blob and decrypted private
            // blob, each length-prefixed. A wrong password yields a garbage private blob, and this
            // mismatch is what reveals it.
            byte[] macData = Concat(StringBytes(Encoding.ASCII.GetBytes(algorithm)), StringBytes(Encoding.ASCII.GetBytes(encryption)), StringBytes(Encoding.UTF8.GetBytes(comment)), StringBytes(publicBlob), StringBytes(privateBlob));
            byte[] mac;
            // Version 2 uses HMAC-SHA1 and version 3 HMAC-SHA256. The header holds the MAC as hex,
            // compared without regard to case.
            using (HMAC hmac = version == 2 ? (HMAC)new HMACSHA1(macKey) : new HMACSHA256(macKey)) mac = hmac.ComputeHash(macData);
            if (!string.Equals(BitConverter.ToString(mac).Replace("-", ""), headers["Private-MAC"], StringComparison.OrdinalIgnoreCase))
                throw new ApiException(0, encryption == "none" ? "The PuTTY key file is corrupt (MAC mismatch)." : "Wrong password for the PuTTY key file (MAC mismatch).");
            privateKey = Pkcs8(PpkPrivateKey(algorithm, publicBlob, privateBlob));
            publicKey = algorithm + " " + Convert.ToBase64String(publicBlob) + (comment.Length > 0 ? " " + comment : "");
        }

        private static Org.BouncyCastle.Crypto.AsymmetricKeyParameter PpkPrivateKey(string algorithm, byte[] publicBlob, byte[] privateBlob) {
            int pub = 0, priv = 0;
            // The public blob starts with the algorithm name, skipped here; the key fields follow
            // in SSH wire order.
            ReadBlob(publicBlob, pub, out pub);
            if (algorithm == "ssh-rsa") {
                BigInteger e = ReadMpint(publicBlob, ref pub), n = ReadMpint(publicBlob, ref pub);
                BigInteger d = ReadMpint(privateBlob, ref priv), p = ReadMpint(privateBlob, ref priv), q = ReadMpint(privateBlob, ref priv), iqmp = ReadMpint(privateBlob, ref priv);
                // PPK stores only d, p, q and iqmp, so the CRT exponents are computed as d mod
                // (p-1) and d mod (q-1). E.g. d = 7, p = 5, q = 11 gives 3 and 7.
                return new RsaPrivateCrtKeyParameters(n, e, d, p, q, d.Mod(p.Subtract(BigInteger.One)), d.Mod(q.Subtract(BigInteger.One)), iqmp);
            }
            if (algorithm == "ssh-dss") {
                BigInteger p = ReadMpint(publicBlob, ref pub), q = ReadMpint(publicBlob, ref pub), g = ReadMpint(publicBlob, ref pub);
                return new DsaPrivateKeyParameters(ReadMpint(privateBlob, ref priv), new Org.BouncyCastle.Crypto.Parameters.DsaParameters(p, q, g));
            }
            // The first string of the private blob holds the key; the constructor reads its first
            // 32 bytes.
            if (algorithm == "ssh-ed25519") return new Ed25519PrivateKeyParameters(ReadBlob(privateBlob, 0, out _), 0);
            if (algorithm.StartsWith("ecdsa-sha2-nistp")) {
                // Any nistp name not ending in 256 or 384 is taken as P-521.
                DerObjectIdentifier curve = algorithm.EndsWith("256") ? SecObjectIdentifiers.SecP256r1 : algorithm.EndsWith("384") ? SecObjectIdentifiers.SecP384r1 : SecObjectIdentifiers.SecP521r1;
                return new ECPrivateKeyParameters("EC", ReadMpint(privateBlob, ref priv), curve);
            }
            throw new ApiException(0, "Unsupported PuTTY key algorithm: " + algorithm);
        }

        private static byte[] Concat(params byte[][] parts) {
            var result = new MemoryStream();
            foreach (byte[] part in parts) result.Write(part, 0, part.Length);
            return result.ToArray();
        }

        /// <summary>
        /// Two hex digits per byte, and an odd trailing digit is dropped. E.g. "0a1f" gives 0x0A,
        /// 0x1F.
        /// </summary>
        private static byte[] Hex(string hex) {
            byte[] result = new byte[hex.Length / 2];
            for (int index = 0; index < result.Length; index++) result[index] = Convert.ToByte(hex.Substring(index * 2, 2), 16);
            return result;
        }
    }
}
