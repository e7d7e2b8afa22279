using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>The names the ComponentCore engines write request bodies with (their field ebf).</summary>
    public partial class JsonReader
    {
        /// <summary>Begins an object.</summary>
        public Task pY() => BeginObjectAsync();
        /// <summary>Ends an object.</summary>
        public Task pD() => EndObjectAsync();
        /// <summary>Writes a member name (its value follows).</summary>
        public Task r(string name) => WriteNameAsync(name);
        /// <summary>Writes a member; type 2 is a string, others are written as given.</summary>
        public Task J(string name, string value, int type) => WriteValueAsync(name, value, type);
        /// <summary>The text written so far.</summary>
        public string J() => GetText();
    }
}
