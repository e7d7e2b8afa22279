using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using CloudStorage;
namespace nsoftware.async.CloudStorage {
    /// <summary>
    /// Edits a Certificate property (SSLCert, SSLAcceptServerCert) in a property grid: the
    /// certificate selector dialog opens on the current certificate, and OK puts the chosen one
    /// into the property.
    /// </summary>
    public class CertificateUITypeEditor : UITypeEditor {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
            IWindowsFormsEditorService service = provider == null ? null : provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (service == null) return value;
            using (SelectorForm form = new SelectorForm()) {
                Certificate certificate = value as Certificate;
                if (certificate != null) form.Select(certificate.Unwrap());
                if (service.ShowDialog(form) != DialogResult.OK) return value;
                CertificateHandle key = form.Selected();
                return key == null ? null : new Certificate(key);
            }
        }

        /// <summary>The selector form, with its selection reachable from the editor.</summary>
        private sealed class SelectorForm : KeySelectorForm {
            internal void Select(CertificateHandle key) { SetCurrentKey(key); }
            internal CertificateHandle Selected() { return GetCurrentKey(); }
        }
    }
}
