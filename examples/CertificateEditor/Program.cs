// A property grid over an S3 component: the "..." button of its SSLCert property opens the
// certificate selector dialog (through the property's [Editor] attribute), and OK puts the chosen
// certificate into the property.
using System;
using System.Drawing;
using System.Windows.Forms;
using nsoftware.async.CloudStorage;

namespace CertificateEditorExample {
    static class Program {
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Form form = new Form { Text = "Certificate editor example", ClientSize = new Size(420, 300) };
            form.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = new S3() });
            Application.Run(form);
        }
    }
}
