using global::CloudStorage;

namespace nsoftware.async.CloudStorage
{
    // The public wrappers of the engine's settings objects: built over the engine's object, Unwrap
    // gives it back.

    public class Firewall
    {
        readonly FirewallSettings settings;
        internal Firewall(FirewallSettings settings) { this.settings = settings; }
        internal FirewallSettings Unwrap() => settings;
    }

    public class Proxy
    {
        readonly NativeProxySettings settings;
        internal Proxy(NativeProxySettings settings) { this.settings = settings; }
        internal NativeProxySettings Unwrap() => settings;
    }

    public class OAuthSettings
    {
        readonly OAuthData data;
        internal OAuthSettings(OAuthData data) { this.data = data; }
        internal OAuthData Unwrap() => data;
    }
}
