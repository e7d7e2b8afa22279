/*
 * Supplies component-model licenses for OAuth instances. At runtime a saved license key, if one
 * exists, becomes the returned blob and is also copied onto the instance. Otherwise a key from
 * LicenseKeyLookup is stored in the context, and an empty blob is returned.
 */
namespace nsoftware.@async.CloudStorage {
  using System;
  using System.ComponentModel;
  using global::CloudStorage;

  internal sealed class OAuthExtraValues : LicenseProvider {
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
      LicenseBlob l = null;
      if (context == null)
        return null;

      if (context.UsageMode == LicenseUsageMode.Runtime) {
        string rkey = null;
        try {
          rkey = context.GetSavedLicenseKey(type, null);
        } catch (Exception) {}
        if (rkey != null) {
          l = new LicenseBlob(System.Text.Encoding.Default.GetBytes(rkey+"\0"));
          // The cast requires the instance to be an OAuth; an instance of any other type throws
          // here.
          OAuth control = (OAuth)instance;
          control.RuntimeLicense = rkey;
        }

        if (l != null)
          return l;

      } // context.UsageMode == Runtime
      // This lookup is reached in design mode, or at runtime when no key was saved.
      if (l == null) {
        string _key = null;
        int kv = 0;
        try {
          _key = LicenseKeyLookup.B(75, type, ref kv);
        } catch (Exception) {}
        if (_key != null)
          context.SetSavedLicenseKey(type, _key);
      }
      return new LicenseBlob(null);
    }

  }

}
