using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
namespace CloudStorage {
    /// <summary>
    /// Asks for the user whose certificate store to show and the password: k() the user
    /// ("domain\user" or "user"), o() the password. r() offers known users, g() takes the
    /// texts of the labels from resources (by control name) when it gets any.
    /// </summary>
    internal class ChangeUserDialog : Form {
        private readonly Label UserLabel = new Label { Name = "UserLabel", Text = "User name:", Location = new Point(12, 15), AutoSize = true };
        private readonly Label PasswordLabel = new Label { Name = "PasswordLabel", Text = "Password:", Location = new Point(12, 41), AutoSize = true };
        private readonly ComboBox UserBox = new ComboBox { Location = new Point(90, 12), Size = new Size(210, 20) };
        private readonly TextBox PasswordBox = new TextBox { Location = new Point(90, 38), Size = new Size(210, 20), UseSystemPasswordChar = true };

        internal ChangeUserDialog() {
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(144, 70) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(225, 70) };
            Controls.AddRange(new Control[] { UserLabel, UserBox, PasswordLabel, PasswordBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(312, 104);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Change User";
        }
        internal void r(Dictionary<string, string> users) {
            UserBox.Items.Clear();
            foreach (string user in users.Keys) UserBox.Items.Add(user);
        }
        internal void g(ResourceManager resources) {
            if (resources == null) return;
            foreach (Control control in Controls) {
                string text = resources.GetString(control.Name);
                if (text != null) control.Text = text;
            }
        }
        internal string k() { return UserBox.Text; }
        internal string o() { return PasswordBox.Text; }
    }
}
