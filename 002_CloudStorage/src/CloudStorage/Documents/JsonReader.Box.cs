using System.Threading.Tasks;

namespace CloudStorage
{
    /// <summary>The JSON writer's array members BoxApiClient calls (an upload session's parts).</summary>
    public partial class JsonReader
    {
        /// <summary>Starts an array (after a name, as its value).</summary>
        public Task pV()
        {
            Separate();
            output.Append('[');
            levels.Push(0);
            return Task.CompletedTask;
        }

        /// <summary>Writes JSON text as it is (the array's elements).</summary>
        public Task E(string json)
        {
            Separate();
            output.Append(json ?? "");
            return Task.CompletedTask;
        }

        /// <summary>Ends an array.</summary>
        public Task pb()
        {
            output.Append(']');
            if (levels.Count > 0) levels.Pop();
            return Task.CompletedTask;
        }
    }
}
