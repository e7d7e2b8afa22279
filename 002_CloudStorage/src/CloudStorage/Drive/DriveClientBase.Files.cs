using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// Upload sources and client-side encryption of the engines: the upload stream, temporary
    /// files, the content hash, and AES encryption of an upload into a temporary file when an
    /// encryption password is set (salt, then the AES-256-CBC ciphertext; key and IV from
    /// PBKDF2-SHA1 of the password and salt, 10000 rounds).
    /// </summary>
    internal abstract partial class DriveClientBase
    {
        /// <summary>The stream an upload reads from (null: the local file or the data).</summary>
        internal Stream ife;

        /// <summary>Uploads are encrypted (an encryption password is set).</summary>
        internal bool wQ() => ((ComponentSettings)this).S().Length > 0;

        /// <summary>A new temporary file's path.</summary>
        internal void FB(TextBuffer path) => path.E(Path.GetTempFileName());
        /// <summary>Length of a file.</summary>
        internal long Fr(string path) => new System.IO.FileInfo(path).Length;
        /// <summary>Deletes a file (a missing one is no error).</summary>
        internal void FI(string path) { if (!string.IsNullOrEmpty(path) && File.Exists(path)) File.Delete(path); }

        /// <summary>Writes the upload (the stream, the local file or the data), encrypted, to path.</summary>
        internal async Task M(string path, bool encrypt, ByteBuffer2 data, Stream source)
        {
            byte[] plain;
            if (source != null)
            {
                using (MemoryStream m = new MemoryStream()) { await source.CopyToAsync(m); plain = m.ToArray(); }
            }
            else plain = UploadContent(data);
            File.WriteAllBytes(path, encrypt ? Crypt(plain, true) : plain);
        }

        /// <summary>AES-256-CBC with the encryption password; encrypting puts a random salt in front.</summary>
        internal byte[] Crypt(byte[] input, bool encrypt)
        {
            byte[] salt = new byte[16];
            if (encrypt) using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            else Buffer.BlockCopy(input, 0, salt, 0, Math.Min(16, input.Length));
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(((ComponentSettings)this).S(), salt, 10000))
            using (Aes aes = Aes.Create())
            {
                aes.Key = kdf.GetBytes(32);
                aes.IV = kdf.GetBytes(16);
                if (encrypt)
                {
                    using (ICryptoTransform t = aes.CreateEncryptor())
                    {
                        byte[] c = t.TransformFinalBlock(input, 0, input.Length);
                        return salt.Concat(c);
                    }
                }
                if (input.Length < 16) throw new ApiException(211, "The data is not encrypted.");
                try
                {
                    using (ICryptoTransform t = aes.CreateDecryptor()) return t.TransformFinalBlock(input, 16, input.Length - 16);
                }
                catch (CryptographicException e) { throw new ApiException(e, 211, "Cannot decrypt the data: the password is wrong or the data is not encrypted."); }
            }
        }

        /// <summary>
        /// Hash (md5, sha1, sha256) of a file when one is named, else of data, else of the upload
        /// content; into result as lowercase hex (upper: uppercase, base64: Base64).
        /// </summary>
        internal void y(string algorithm, string file, ByteBuffer2 data, ByteBuffer2 content, bool upper, bool base64, TextBuffer result)
        {
            byte[] input = !string.IsNullOrEmpty(file) && File.Exists(file) ? File.ReadAllBytes(file) : data != null ? data.v() : UploadContent(content);
            HashAlgorithm h = algorithm.Equals("sha1", StringComparison.OrdinalIgnoreCase) ? SHA1.Create()
                : algorithm.Equals("sha256", StringComparison.OrdinalIgnoreCase) ? (HashAlgorithm)SHA256.Create() : MD5.Create();
            byte[] digest;
            using (h) digest = h.ComputeHash(input);
            if (base64) { result.E(Convert.ToBase64String(digest)); return; }
            StringBuilder sb = new StringBuilder();
            foreach (byte b in digest) sb.Append(b.ToString(upper ? "X2" : "x2"));
            result.E(sb.ToString());
        }
    }
}
