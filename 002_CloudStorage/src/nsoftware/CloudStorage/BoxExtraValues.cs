/*
 * Hands out licenses through the .NET license-provider mechanism. At runtime, a key saved in the
 * context is wrapped as a null-terminated byte license, and the key text is also copied to the Box
 * instance. Otherwise a key is read and saved into the context, and a license built from null is
 * returned.
 */
namespace nsoftware.CloudStorage {
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Security.Permissions;
    using System.Text;
    using global::CloudStorage;
}
namespace nsoftware.CloudStorage {
internal sealed class BoxExtraValues : System.ComponentModel.LicenseProvider
{
    public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, System.Type type, object instance, bool allowExceptions)
    {
        global::CloudStorage.BinaryLicense license = null;
        // Without a context no key can be read or saved, so no license results.
        if (context == null) return null;

        if (context.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) 
        {
            string text = null;
            try {
                text = context.GetSavedLicenseKey(type, (System.Reflection.Assembly)(null));
            }
            catch (System.Exception) {
            }
            if (text != null) {
                license = (new global::CloudStorage.BinaryLicense(System.Text.Encoding.Default.GetBytes(text + '\0')));
                // The instance must be a Box here, or the cast throws.
                Box box = (Box)instance;
                box.RuntimeLicense = text;
            }
            if (license != null) return license;
        }

        if (license == null) {
            string text2 = null;
            int num = 0;
            try {
                text2 = global::CloudStorage.LicenseKeyReader.ReadKey(26, type, ref num);
            }
            catch (System.Exception) {
            }
            if (text2 != null) context.SetSavedLicenseKey(type, text2);
        }
        return new global::CloudStorage.BinaryLicense(null);
    } // GetLicense
}
} // namespace nsoftware.CloudStorage
