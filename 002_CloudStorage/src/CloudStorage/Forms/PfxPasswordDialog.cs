using System.Drawing;
using System.Windows.Forms;
namespace CloudStorage {
    /// <summary>Asks for the password of a PFX file: t() the password, M() whether it is shown.</summary>
    internal class PfxPasswordDialog : Form {
        private readonly TextBox PasswordBox = new TextBox();
        private readonly CheckBox ShowPasswordBox = new CheckBox();

        /// <summary>
        /// Layout is fixed in pixels. The dialog opens centered over its owner and cannot be
        /// resized, maximized or shown in the taskbar.
        /// </summary>
        internal PfxPasswordDialog() {
            Label label = new Label { Text = "Password:", Location = new Point(12, 15), AutoSize = true };
            PasswordBox.Location = new Point(80, 12);
            PasswordBox.Size = new Size(220, 20);
            PasswordBox.UseSystemPasswordChar = true;
            ShowPasswordBox.Text = "Show password";
            ShowPasswordBox.Location = new Point(80, 38);
            ShowPasswordBox.AutoSize = true;
            // The text starts masked; ticking the box shows it and unticking masks it again.
            ShowPasswordBox.CheckedChanged += (sender, e) => PasswordBox.UseSystemPasswordChar = !ShowPasswordBox.Checked;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(144, 66) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(225, 66) };
            Controls.AddRange(new Control[] { label, PasswordBox, ShowPasswordBox, ok, cancel });
            // Enter closes the dialog as OK and Escape as Cancel, through the buttons'
            // DialogResult.
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(312, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "PFX Password";
        }
        /// <summary>
        /// The text is returned even after Cancel, so callers check DialogResult before using it.
        /// </summary>
        internal string t() { return PasswordBox.Text; }
        internal bool M() { return ShowPasswordBox.Checked; }
    }
}
