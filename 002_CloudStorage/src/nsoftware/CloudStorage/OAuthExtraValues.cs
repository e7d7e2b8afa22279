/*
 * Gives the component framework a license. At runtime it reads the key saved in the license
 * context, copies it onto the OAuth instance and returns a BinaryLicense built from it. If no key
 * was saved, or the context is not at runtime, it asks LicenseKeyReader for a key and saves any
 * non-null result into the context. That path returns a BinaryLicense built from null.
 */
using System;
using System.ComponentModel;
using CloudStorage;

namespace nsoftware.CloudStorage {
  internal sealed class OAuthExtraValues : LicenseProvider {
	  public override License GetLicense(LicenseContext context, Type type, object instance, 
											 bool allowExceptions) {
		BinaryLicense licFileLic = null;
        // A null context gets no license at all.
        if (context == null) {
            return null;
        }

        if (context.UsageMode == LicenseUsageMode.Runtime) {
            string sLic = null;
            try {
			    // A failure reading the saved key is swallowed, which leaves sLic null so the
			    // lookup below runs.
			    sLic = context.GetSavedLicenseKey(type, null);
            } catch (Exception) {}
            if (sLic != null) {
                // A trailing NUL is added before the key is encoded with the default code page.
                licFileLic = new BinaryLicense(System.Text.Encoding.Default.GetBytes(sLic + "\0"));
                // The cast throws InvalidCastException unless instance is an OAuth.
                OAuth tmp = (OAuth)instance;
                tmp.RuntimeLicense = sLic;
            }
            if (licFileLic != null) return licFileLic;
        }
        if (licFileLic == null) {
            string sExceptionMsg = null;
            int keyState = 0;
            try {
                sExceptionMsg = LicenseKeyReader.T(75, type, ref keyState);
            } catch (Exception) {}
            if (sExceptionMsg != null) context.SetSavedLicenseKey(type, sExceptionMsg);
        }
        return new BinaryLicense(null);
    }
  } //class OAuthExtraValues
} //namespace
