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
        /// <summary>Length of a file.</summary>
        internal long Fr(string path) => new System.IO.FileInfo(path).Length;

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
