using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;

namespace CloudStorage
{
    /// <summary>
    /// Looks up the installed licence key of a product for the components' licence providers.
    /// No licence store exists where this library runs, so no key is found and none is made:
    /// callers then go on exactly as their code does without a key.
    /// </summary>
    public static class LicenseKeyLookup
    {
        /// <summary>The runtime key that asked for FIPS mode (ConfigAsync "UseFIPSCompliantAPI=...").</summary>
        internal static string fipsRuntimeKey;

        /// <summary>The installed key of the product, or null; state tells why (0: none installed).</summary>
        public static string B(int productId, Type type, ref int state)
        {
            state = 0;
            return null;
        }

        /// <summary>A description of the licence the component runs under.</summary>
        public static string GetLicenseInfo(int productId, Type type, string runtimeKey, string extra)
        {
            int state = 0;
            string installed = B(productId, type, ref state);
            var sb = new StringBuilder();
            sb.Append("Product: ").Append(type?.Name ?? "").Append(" (").Append(productId).Append(")\r\n");
            if (!string.IsNullOrEmpty(runtimeKey)) sb.Append("License source: RuntimeLicense property\r\n");
            else if (installed != null) sb.Append("License source: installed key\r\n");
            else sb.Append("No license key found.\r\n");
            sb.Append("Node ID: ").Append(NodeInfo.GetNodeId());
            return sb.ToString();
        }

        public static void SetFipsMode(string runtimeKey) => fipsRuntimeKey = runtimeKey;
    }

    /// <summary>This machine's node id, as licence keys are bound to it.</summary>
    public static class NodeInfo
    {
        public static string GetNodeId()
        {
            using (var sha = SHA1.Create())
            {
                byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
                return BitConverter.ToString(h, 0, 4).Replace("-", "");
            }
        }
    }
}

namespace nsoftware.async.CloudStorage
{
    /// <summary>The licence a provider hands back: the key bytes it was given (NUL-terminated text), or none.</summary>
    public class LicenseBlob : License
    {
        private readonly string key;

        public LicenseBlob(byte[] keyBytes)
        {
            if (keyBytes == null) return;
            string text = Encoding.Default.GetString(keyBytes);
            int nul = text.IndexOf('\0');
            key = nul >= 0 ? text.Substring(0, nul) : text;
        }

        public override string LicenseKey => key;
        public override void Dispose() { }
    }
}
