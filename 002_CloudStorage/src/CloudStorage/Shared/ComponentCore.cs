using System;
using System.Threading;

namespace CloudStorage
{
    /// <summary>
    /// Root of the engines (and of XmlTextParser): the owner and context it was made with,
    /// the charset its events decode text with, the caller's cancellation token and the sync root.
    /// The HTTP transport layer (TransportBase/HttpProxyTunnel) goes between it and
    /// ComponentSettings.
    /// </summary>
    public partial class ComponentCore
    {
        internal readonly object owner;
        internal readonly object context;
        internal string charset = "UTF-8";
        internal CancellationToken cancellationToken = CancellationToken.None;
        internal object syncRoot;

        /// <summary>No bytes: the raw-data (no line ending) setting and empty payloads.</summary>
        public static readonly byte[] bbs = new byte[0];
        public static byte[] EmptyBytes => bbs;
        /// <summary>CRLF, the line ending of HTTP headers and chunks.</summary>
        public static readonly byte[] H = { 13, 10 };

        public ComponentCore(object owner, object context)
        {
            this.owner = owner;
            this.context = context;
        }

        /// <summary>True on Windows, where the native APIs the code can use exist.</summary>
        public static bool s() => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>The charset event text is decoded with.</summary>
        public string k() => charset;
        public void k(string value) => charset = value;

        /// <summary>The token the next operation observes.</summary>
        public void U(CancellationToken token) => cancellationToken = token;
        public void SetCancellationToken(CancellationToken token) => cancellationToken = token;

        /// <summary>The object callers lock to synchronize access (this engine unless one was set).</summary>
        public object p() => syncRoot ?? this;

        /// <summary>Length of a text (0 for null).</summary>
        public int W(string value) => value?.Length ?? 0;
        public int GetLength(string value) => value?.Length ?? 0;

        /// <summary>Compares two texts without regard to case; 0 when equal (null counts as empty).</summary>
        public int s(string a, string b) => string.Compare(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The transfer settings every engine shares: local file, resume offset, overwrite, client-side
    /// encryption, and the path splitting the engines use.
    /// </summary>
    internal partial class ComponentSettings : Http2Connection
    {
        internal string localFile = "";
        internal bool overwrite;
        internal int encryptionAlgorithm;
        internal string encryptionPassword = "";

        public ComponentSettings(object owner, object context) : base(owner, context) { }

        /// <summary>Byte offset a transfer starts (or resumes) at; m and offset are the same value.</summary>
        public long StartByte { get; set; }
        public long m { get => StartByte; set => StartByte = value; }
        public long offset { get => StartByte; set => StartByte = value; }

        /// <summary>Whether an interrupted upload is resumed from StartByte; R is the same flag.</summary>
        public bool ResumeEnabled { get; set; }
        public bool R { get => ResumeEnabled; set => ResumeEnabled = value; }

        /// <summary>Whether further pages of a listing are added to the results gathered so far.</summary>
        public bool b { get; set; }

        public string x() => localFile;
        public string r() => localFile;
        public void r(string value) => localFile = value ?? "";

        public bool T() => overwrite;
        public void q(bool value) => overwrite = value;

        public int p() => encryptionAlgorithm;
        public void F(int value) => encryptionAlgorithm = value;

        public string S() => encryptionPassword;
        public void I(string value) => encryptionPassword = value ?? "";

        /// <summary>
        /// Splits a path in two. With rootAndFolder set, at the first '/' after any leading ones, a
        /// trailing '/' of the folder dropped ("bkt/a/b/" gives "bkt" and "a/b"); otherwise at the last
        /// '/', into the container and the name ("/docs/a/f" gives "/docs/a" and "f").
        /// </summary>
        public static void J(string path, TextBuffer first, TextBuffer rest, bool rootAndFolder)
        {
            string p = path ?? "";
            if (!rootAndFolder)
            {
                int last = p.LastIndexOf('/');
                first.E(last < 0 ? "" : p.Substring(0, last));
                rest.E(p.Substring(last + 1));
                return;
            }
            p = p.TrimStart('/');
            int slash = p.IndexOf('/');
            first.E(slash < 0 ? p : p.Substring(0, slash));
            rest.E(slash < 0 ? "" : p.Substring(slash + 1).TrimEnd('/'));
        }
        public static void SplitPath(string path, TextBuffer first, TextBuffer rest, bool rootAndFolder) => J(path, first, rest, rootAndFolder);
    }
}
