// A property grid over an object whose SSLCert property carries the same [Editor] attribute as the
// S3 component's: the "..." button of SSLCert opens the certificate selector dialog, and OK puts
// the chosen certificate into the property. (Switch SelectedObject to an S3 component once S3 is
// in the build.)
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using nsoftware.async.CloudStorage;

namespace CertificateEditorExample {
    public class Connection {
        [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
        [Category("SSL")]
        [Description("The certificate to be used during SSL negotiation.")]
        public Certificate SSLCert { get; set; }
    }

    static class Program {
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Form form = new Form { Text = "Certificate editor example", ClientSize = new Size(420, 300) };
            form.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = new Connection() });
            Application.Run(form);
        }
    }
}
