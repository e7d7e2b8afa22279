using System.IO;

namespace CloudStorage
{
    internal partial class ComponentSettings
    {
        private LocalFileName localFileName;
        /// <summary>The local file's name, as the downloads that change its extension use it.</summary>
        internal LocalFileName K => localFileName ?? (localFileName = new LocalFileName(this));
    }

    /// <summary>The local file name of an engine: its length, the name, and a new extension.</summary>
    internal sealed class LocalFileName
    {
        private readonly ComponentSettings settings;
        internal LocalFileName(ComponentSettings settings) { this.settings = settings; }
        public int E() => settings.localFile.Length;
        public string g() => settings.localFile;
        /// <summary>Gives the name the extension (with or without its dot).</summary>
        public void F(string extension)
            => settings.localFile = Path.ChangeExtension(settings.localFile, (extension ?? "").TrimStart('.'));
    }
}
