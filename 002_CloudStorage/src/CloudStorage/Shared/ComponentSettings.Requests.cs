using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>
    /// The request side every engine on ComponentSettings shares (DriveClientBase's engines and
    /// CloudGlacierCore): the query parameters (ifg) and header list (iff) of the next request, the
    /// upload and download sources, temporary files and client-side encryption, the requests
    /// themselves through the transport (D GET, p PUT, F DELETE, y HEAD, SendVerbAsync), and the
    /// reply (FZ headers, xw status line, xY header lines).
    /// </summary>
    internal partial class ComponentSettings
    {
        /// <summary>Query parameters of the next request (NameValuePair).</summary>
        internal NameValueList ifg = new NameValueList();
        /// <summary>Headers of the next request (NameValuePair), as signed and sent.</summary>
        internal NameValueList iff = new NameValueList();
        /// <summary>Scratch text the engines build header names and joined values in.</summary>
        internal TextBuffer ifl = new TextBuffer();
        /// <summary>The stream an upload reads from (null: the local file or the data).</summary>
        internal ConnectionSettings ife;
        /// <summary>The stream a download writes to (null: the local file or the data).</summary>
        internal Stream ifd;
        /// <summary>A temporary file a download was written to (empty: none).</summary>
        internal TextBuffer X = new TextBuffer();
        internal long uploadLength = -1;
        internal bool toFile, resumeFile;
        internal int redirectMode;

        /// <summary>Adds a query parameter.</summary>
        internal void oQ(string name, string value) => ifg.Add(new NameValuePair(name, value ?? ""));
        /// <summary>Adds a query parameter when the value is not empty.</summary>
        internal void oD(string name, string value) { if (!string.IsNullOrEmpty(value)) oQ(name, value); }
        internal void ol(string name, int value) => oQ(name, value.ToString(CultureInfo.InvariantCulture));
        /// <summary>Adds a header to the list of the next request.</summary>
        internal void oo(string name, string value) => iff.Add(new NameValuePair(name, value ?? ""));

        /// <summary>Joins the list's items with separator into target.</summary>
        internal void W(JsonWriter list, string separator, TextBuffer target) => target.E(string.Join(separator, list));
        /// <summary>Splits text at separator into list (empty parts left out).</summary>
        internal void q(string text, string separator, JsonWriter list)
        {
            list.O();
            foreach (string part in (text ?? "").Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries)) list.ed(part);
        }

        /// <summary>Redirects: 0 not followed, otherwise followed.</summary>
        internal void JG(int mode) => redirectMode = mode;
        /// <summary>A download from StartByte goes on at the end of the local file.</summary>
        internal void Fq(bool value) => resumeFile = value;
        internal void wi() => toFile = resumeFile = false;

        /// <summary>Uploads are encrypted (an encryption password is set).</summary>
        internal bool wQ() => S().Length > 0;
        /// <summary>A new temporary file's path.</summary>
        internal void FB(TextBuffer path) => path.E(Path.GetTempFileName());
        /// <summary>Deletes a file (a missing one is no error).</summary>
        internal void FI(string path) { if (!string.IsNullOrEmpty(path) && File.Exists(path)) File.Delete(path); }
        /// <summary>The length the next upload declares.</summary>
        internal void FN(long length) => uploadLength = length;

        /// <summary>The upload content: the local file when set, else the data.</summary>
        internal byte[] UploadContent(ByteBuffer2 data)
        {
            string file = x();
            return file.Length == 0 ? data.v() : File.ReadAllBytes(file);
        }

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

        // ---- the request through the transport ----

        /// <summary>Drops the body and the declared length of the last upload.</summary>
        internal void wx()
        {
            ((TransportBase)this).s = new byte[0];
            uploadLength = -1;
        }

        internal new Task D(string url) => SendVerbAsync("GET", url);
        internal Task p(string url) => SendVerbAsync("PUT", url);
        internal Task F(string url) => SendVerbAsync("DELETE", url);
        internal Task y(string url) => SendVerbAsync("HEAD", url);

        /// <summary>
        /// Sends a request with the header lines set with Jb, the body set with Jc and the Authorization
        /// set with jQ; redirects are followed when JG asked for it. The reply stays (FZ, xF); one
        /// outside 2xx is thrown as error 151 after it was read.
        /// </summary>
        internal async Task SendVerbAsync(string method, string url)
        {
            await SendHttpAsync(method, url, mz(), "", ((TransportBase)this).s, redirectMode != 0);
            if (statusCode < 200 || statusCode > 299)
                throw new ApiException(151, "HTTP protocol error. " + statusCode.ToString(CultureInfo.InvariantCulture) + " " + statusReason);
        }

        /// <summary>The value of a header of the last reply ("" without one).</summary>
        internal string FZ(string name)
        {
            foreach (HeaderEntry h in fmo) if (h.r(name)) return h.U();
            return "";
        }
        /// <summary>The status line of the last reply.</summary>
        internal string xw() => fla;
        /// <summary>The header lines of the last reply.</summary>
        internal string xY()
        {
            StringBuilder lines = new StringBuilder();
            foreach (HeaderEntry h in fmo) lines.Append(h.J()).Append(": ").Append(h.U()).Append("\r\n");
            return lines.ToString();
        }
        /// <summary>The request sent is recorded (fmd its head, fme a copy of its body).</summary>
        internal bool mv() => fme != null;

        /// <summary>Puts the body of the last reply into data.</summary>
        internal void FS(ByteBuffer2 data) => data.S(xF());
        /// <summary>Writes the body of the last reply to the local file.</summary>
        internal void wU() => File.WriteAllBytes(x(), xF());

        // ---- what an engine takes over ----

        /// <summary>Reset: the transfer settings and the request being built go back to their defaults.</summary>
        public virtual Task ja()
        {
            localFile = encryptionPassword = "";
            overwrite = ResumeEnabled = b = false;
            encryptionAlgorithm = 0;
            StartByte = 0;
            ifg.Clear();
            iff.Clear();
            ife = null;
            ifd = null;
            X.T();
            jQ("");
            return Task.FromResult(0);
        }

        /// <summary>Reads text as the reply (an engine with its own reader takes this over; the base reads none).</summary>
        protected internal virtual Task jN(TextBuffer text) => Task.FromResult(0);
        /// <summary>Reply hooks an engine may take over (a header or piece of data, and a reply text); the base keeps nothing of them.</summary>
        protected internal virtual Task s(string name, int code, byte[] data, int length, bool final) => Task.FromResult(0);
        protected internal virtual Task jl(TextBuffer text) => Task.FromResult(0);
    }
}
