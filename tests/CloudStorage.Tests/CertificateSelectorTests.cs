using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using CloudStorage;
using nsoftware.async.CloudStorage;
using Xunit;

namespace CloudStorage.Tests
{
    /// <summary>
    /// The certificate selector dialog as the property editor opens it, driven through its own
    /// controls and handlers. Needs a display (run.sh runs xunit under xvfb-run) and openssl,
    /// ssh-keygen for the test keys; the user store is ~/.config/.mono/certs (run.sh points
    /// XDG_CONFIG_HOME at a temporary directory).
    /// </summary>
    public class CertificateSelectorTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cs-selector-" + Guid.NewGuid().ToString("N"));

        public CertificateSelectorTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        private string FilePath(string name) => Path.Combine(dir, name);

        private void Tool(string file, string args)
        {
            var start = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true, WorkingDirectory = dir };
            using (var p = Process.Start(start))
            {
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, file + " " + args + ": " + err);
            }
        }

        /// <summary>A self-signed certificate and its key: name.pem (key), name.crt (certificate).</summary>
        private void MakeCertificate(string name, string subject) =>
            Tool("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout {name}.pem -out {name}.crt -days 30 -subj \"{subject}\"");

        /// <summary>Runs the action on a thread of its own (the forms' thread), rethrowing what it throws.</summary>
        private static void OnUiThread(Action action)
        {
            Exception failure = null;
            var thread = new Thread(() => { try { action(); } catch (Exception e) { failure = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(60000), "the dialog did not close");
            if (failure != null) throw new Exception("on the UI thread: " + failure.Message, failure);
        }

        /// <summary>The host side of the editor: ShowDialog runs the dialog modally and drives it from inside its loop.</summary>
        private sealed class Host : IServiceProvider, IWindowsFormsEditorService
        {
            private readonly Action<Form> drive;
            internal Host(Action<Form> drive) { this.drive = drive; }
            public object GetService(Type serviceType) => serviceType == typeof(IWindowsFormsEditorService) ? this : null;
            public void CloseDropDown() { }
            public void DropDownControl(Control control) { }
            public DialogResult ShowDialog(Form form)
            {
                Exception failure = null;
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    try { drive(form); } catch (Exception ex) { failure = ex; }
                    if (form.DialogResult == DialogResult.None) form.DialogResult = DialogResult.Cancel;
                };
                timer.Start();
                DialogResult result = form.ShowDialog();
                timer.Dispose();
                if (failure != null) throw new Exception("while driving the dialog: " + failure.Message, failure);
                return result;
            }
        }

        private static object Edit(object value, Action<Form> drive) =>
            new CertificateUITypeEditor().EditValue(null, new Host(drive), value);

        /// <summary>Edits S3's SSLCert in place as a property grid does: through its descriptor and the editor its [Editor] attribute names.</summary>
        private static void EditSslCert(S3 s3, Action<Form> drive)
        {
            PropertyDescriptor property = TypeDescriptor.GetProperties(s3)["SSLCert"];
            var editor = (UITypeEditor) property.GetEditor(typeof(UITypeEditor));
            property.SetValue(s3, editor.EditValue(null, new Host(drive), property.GetValue(s3)));
        }

        private static T Control<T>(Form form, string name) =>
            (T) typeof(KeySelectorForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        private static void Select(Form form, string tab) =>
            Control<TabControl>(form, "MainTabs").SelectedTab = Control<TabPage>(form, tab);

        /// <summary>Selects the row whose first column contains the text, as a mouse click does.</summary>
        private static void ClickRow(ListView list, string text)
        {
            ListViewItem row = list.Items.Cast<ListViewItem>().First(i => i.Text.Contains(text));
            list.SelectedItems.Clear();
            row.Selected = true;
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Runs the action and answers the message boxes it shows, and the PFX password prompts with
        /// the passwords given; gives "caption: text" of each message.
        /// </summary>
        private static List<string> MessagesOf(Action action, params string[] passwords)
        {
            var messages = new List<string>();
            var answers = new Queue<string>(passwords);
            var watch = new System.Windows.Forms.Timer { Interval = 50 };
            watch.Tick += (s, e) =>
            {
                foreach (PfxPasswordDialog prompt in Application.OpenForms.OfType<PfxPasswordDialog>().Where(f => f.Visible).ToList())
                {
                    ((TextBox) typeof(PfxPasswordDialog).GetField("PasswordBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(prompt)).Text = answers.Dequeue();
                    prompt.DialogResult = DialogResult.OK;
                }
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
                {
                    messages.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    box.DialogResult = DialogResult.OK;
                }
            };
            watch.Start();
            try { action(); } finally { watch.Dispose(); }
            return messages;
        }

        [Fact]
        public void UserStore_ChosenCertificateGoesIntoTheProperty_AndIsSelectedAgainOnReopen()
        {
            MakeCertificate("user", "/O=Selector Tests/CN=Selector User Store");
            var cert = new X509Certificate2(FilePath("user.crt"));
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            try
            {
                OnUiThread(() =>
                {
                    var value = Edit(null, form =>
                    {
                        // the dialog opens on the user store with its first store (MY) listed
                        Assert.Same(Control<TabPage>(form, "UserTab"), Control<TabControl>(form, "MainTabs").SelectedTab);
                        Assert.Equal("MY", Control<ComboBox>(form, "UserStoreCombo").SelectedItem);
                        ClickRow(Control<ListView>(form, "UserCertList"), "CN=Selector User Store");
                        Control<Button>(form, "OkButton").PerformClick();
                    }) as Certificate;
                    Assert.NotNull(value);
                    CertificateHandle key = value.Unwrap();
                    Assert.Equal(0, key.n());
                    Assert.Equal("MY", ByteSegmentFactory.FU(key.A()));
                    Assert.Equal("O=Selector Tests, CN=Selector User Store", key.eM());
                    Assert.Equal(cert.SerialNumber, key.VG());
                    Assert.Equal(cert.Thumbprint, key.VB());

                    // reopened on the property's certificate: the same row is selected; Cancel keeps the value
                    var again = Edit(value, form =>
                    {
                        ListView list = Control<ListView>(form, "UserCertList");
                        Assert.Single(list.SelectedItems);
                        Assert.Contains("CN=Selector User Store", list.SelectedItems[0].Text);
                        Assert.True(Control<Button>(form, "OkButton").Enabled);
                        Control<Button>(form, "ButtonCancel").PerformClick();
                    });
                    Assert.Same(value, again);
                });
            }
            finally
            {
                store.Remove(cert);
                store.Close();
            }
        }

        [Fact]
        public void AesPfxFile_RefusesAWrongPassword_ListsItsCertificatesWithItsOwn_AndTheClickedOneIsChosen()
        {
            MakeCertificate("leaf", "/C=US/O=Selector Tests/CN=Pfx Leaf");
            MakeCertificate("extra", "/O=Selector Tests/CN=Pfx Extra");
            Tool("openssl", "pkcs12 -export -in leaf.crt -inkey leaf.pem -certfile extra.crt -out both.pfx -passout pass:pfx-pw");   // PBES2, AES-256
            string pfx = FilePath("both.pfx");
            OnUiThread(() =>
            {
                var s3 = new S3();
                EditSslCert(s3, form =>
                {
                    Select(form, "PfxTab");
                    Control<TextBox>(form, "PfxPathBox").Text = pfx;
                    Control<TextBox>(form, "PfxPasswordBox").Text = "wrong";
                    Assert.Equal(new[] { "Error Opening File: Cannot open certificate store: The specified network password is not correct." },
                        MessagesOf(() => Control<Button>(form, "PfxOpenButton").PerformClick()));
                    Control<TextBox>(form, "PfxPasswordBox").Text = "pfx-pw";
                    Assert.Empty(MessagesOf(() => Control<Button>(form, "PfxOpenButton").PerformClick()));
                    ListView list = Control<ListView>(form, "PfxCertList");
                    Assert.Equal(2, list.Items.Count);
                    ClickRow(list, "CN=Pfx Extra");
                    Control<Button>(form, "OkButton").PerformClick();
                });
                CertificateHandle key = s3.SSLCert.Unwrap();
                Assert.Equal(2, key.n());
                Assert.Equal(pfx, ByteSegmentFactory.FU(key.A()));
                Assert.Equal("pfx-pw", key.M());
                Assert.Equal("O=Selector Tests, CN=Pfx Extra", key.eM());
                Assert.Equal(new X509Certificate2(FilePath("extra.crt")).SerialNumber, key.VG());
            });
        }

        [Fact]
        public void PemPublicKeyAndSshTabs_ShowTheKeysOfTheirFiles()
        {
            MakeCertificate("pem", "/CN=Pem Key");
            Tool("openssl", "pkcs8 -topk8 -in pem.pem -out encrypted.pem -passout pass:pem-pw");
            Tool("openssl", "pkey -in pem.pem -pubout -out public.pem");
            Tool("openssl", "x509 -in pem.crt -outform DER -out pem.cer");
            File.Copy(FilePath("pem.pem"), FilePath("ssh_key"));
            Tool("sh", "-c \"chmod 600 ssh_key && ssh-keygen -y -f ssh_key > ssh_key.pub\"");
            string publicPem = File.ReadAllText(FilePath("public.pem")).Trim().Replace("\r", "").Replace("\n", "");
            OnUiThread(() =>
            {
                var pemValue = Edit(null, form =>
                {
                    Select(form, "PemTab");
                    Control<TextBox>(form, "PemPathBox").Text = FilePath("encrypted.pem");
                    Control<TextBox>(form, "PemPasswordBox").Text = "pem-pw";
                    Control<Button>(form, "PemOpenButton").PerformClick();
                    string shown = Control<TextBox>(form, "PemKeyText").Text;
                    Assert.StartsWith("-----BEGIN PRIVATE KEY-----", shown);
                    // the public key is worked out from the decrypted private key
                    Assert.EndsWith(publicPem, shown.Replace("\r", "").Replace("\n", ""));
                    Control<Button>(form, "OkButton").PerformClick();
                }) as Certificate;
                Assert.Equal(6, pemValue.Unwrap().n());

                var cerValue = Edit(null, form =>
                {
                    Select(form, "PublicKeyTab");
                    Control<TextBox>(form, "PublicKeyPathBox").Text = FilePath("pem.cer");
                    Control<Button>(form, "PublicKeyOpenButton").PerformClick();
                    Assert.StartsWith("-----BEGIN CERTIFICATE-----", Control<TextBox>(form, "PublicKeyDataText").Text);
                    Control<Button>(form, "OkButton").PerformClick();
                }) as Certificate;
                Assert.Equal(8, cerValue.Unwrap().n());
                Assert.Equal("CN=Pem Key", cerValue.Unwrap().eM());

                Edit(null, form =>
                {
                    Select(form, "SshTab");
                    Control<TextBox>(form, "SshPathBox").Text = FilePath("ssh_key.pub");
                    Control<Button>(form, "SshOpenButton").PerformClick();
                    Assert.Equal(File.ReadAllText(FilePath("ssh_key.pub")).Trim(), Control<TextBox>(form, "SshKeyDataText").Text);
                });
            });
        }

        // ed25519 keys made with puttygen (password "ppk-pw"): format 3 (Argon2id) and format 2
        private const string Ppk3 = "PuTTY-User-Key-File-3: ssh-ed25519\nEncryption: aes256-cbc\nComment: ppk3\nPublic-Lines: 2\nAAAAC3NzaC1lZDI1NTE5AAAAICXw5X7HvKci3I7TDra1t2eW7S3Lss0dxkKLjWfD\n0lGq\nKey-Derivation: Argon2id\nArgon2-Memory: 8192\nArgon2-Passes: 13\nArgon2-Parallelism: 1\nArgon2-Salt: a810630987beaf3a5105e651621b0055\nPrivate-Lines: 1\nvGE9iE5ywJl44EjqB81PnDpnCM3OimvrLGtKIukUKIBNHhZr02Euw8EILB15K/A8\nPrivate-MAC: a23c678a5a26f425940dae8b74e2dd1c7fb1374287cc368147c3b2adab619306\n";
        private const string Ppk2 = "PuTTY-User-Key-File-2: ssh-ed25519\nEncryption: aes256-cbc\nComment: ppk2\nPublic-Lines: 2\nAAAAC3NzaC1lZDI1NTE5AAAAINcTmtaaysDiqG2s3lsNh3MpusUzzS30HgugKldZ\n9I36\nPrivate-Lines: 1\nRSbhPTCa7d6jMAUKwOKMxELXjgCAHy5vBKujnMxIPnu1CbmEPltBJkN/8GO46hPF\nPrivate-MAC: ee4e7fd3d300e86ac29acd3f3c24ec72be0dfd55\n";

        [Fact]
        public void PpkTab_DecryptsPuttyKeys_OfBothFormats()
        {
            File.WriteAllText(FilePath("k3.ppk"), Ppk3);
            File.WriteAllText(FilePath("k2.ppk"), Ppk2);
            OnUiThread(() => Edit(null, form =>
            {
                Select(form, "PpkTab");
                foreach (string name in new[] { "k3", "k2" })
                {
                    Control<TextBox>(form, "PpkPathBox").Text = FilePath(name + ".ppk");
                    Control<TextBox>(form, "PpkPasswordBox").Text = "ppk-pw";
                    Control<Button>(form, "PpkOpenButton").PerformClick();
                    string[] shown = Control<TextBox>(form, "PpkPemKeyText").Text.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string publicLine = shown.Last();
                    Assert.Equal("ssh-ed25519", publicLine.Split(' ')[0]);
                    Assert.Equal(name == "k3" ? "ppk3" : "ppk2", publicLine.Split(' ')[2]);
                    // the private key (PKCS #8) gives the same public key as the file holds
                    File.WriteAllText(FilePath(name + ".pem"), string.Join("\n", shown.Take(shown.Length - 1)) + "\n");
                    Tool("openssl", $"pkey -in {name}.pem -pubout -outform DER -out {name}.pub.der");
                    byte[] blob = Convert.FromBase64String(publicLine.Split(' ')[1]);
                    Assert.Equal(blob.Skip(blob.Length - 32), File.ReadAllBytes(FilePath(name + ".pub.der")).Skip(12));
                }
                Control<TextBox>(form, "PpkPathBox").Text = FilePath("k3.ppk");
                Control<TextBox>(form, "PpkPasswordBox").Text = "wrong";
                Assert.Equal(new[] { "Error Opening File: Wrong password for the PuTTY key file (MAC mismatch)." },
                    MessagesOf(() => Control<Button>(form, "PpkOpenButton").PerformClick()));
            }));
        }

        [Fact]
        public void WrongPasswordsAndTheSecurityKeyTab_ShowTheDialogsErrors()
        {
            MakeCertificate("bad", "/CN=Bad Password");
            Tool("openssl", "pkcs12 -export -legacy -in bad.crt -inkey bad.pem -out bad.pfx -passout pass:right");
            Tool("openssl", "pkcs8 -topk8 -in bad.pem -out bad-enc.pem -passout pass:right");
            File.WriteAllText(FilePath("module.so"), "not a PKCS #11 module");
            OnUiThread(() =>
            {
                object value = Edit(null, form =>
                {
                    Select(form, "PfxTab");
                    Control<TextBox>(form, "PfxPathBox").Text = FilePath("bad.pfx");
                    Control<TextBox>(form, "PfxPasswordBox").Text = "wrong";
                    var pfx = MessagesOf(() => Control<Button>(form, "PfxOpenButton").PerformClick());
                    Assert.Equal(new[] { "Error Opening File: Cannot open certificate store: The specified network password is not correct." }, pfx);
                    Assert.Empty(Control<ListView>(form, "PfxCertList").Items);
                    // after Browse, the password prompt comes back after a wrong password until the file opens
                    var browse = MessagesOf(() => typeof(KeySelectorForm).GetMethod("OnOpenClick", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(form, new object[] { Control<Button>(form, "PfxBrowseButton"), EventArgs.Empty }), "wrong", "right");
                    Assert.Equal(new[] { "Error Opening PFX Certificate: Cannot open certificate store: The specified network password is not correct." }, browse);
                    Assert.Single(Control<ListView>(form, "PfxCertList").Items);
                    Assert.Equal("right", Control<TextBox>(form, "PfxPasswordBox").Text);

                    Select(form, "PemTab");
                    Control<TextBox>(form, "PemPathBox").Text = FilePath("bad-enc.pem");
                    Control<TextBox>(form, "PemPasswordBox").Text = "wrong";
                    var pem = MessagesOf(() => Control<Button>(form, "PemOpenButton").PerformClick());
                    Assert.Single(pem);
                    Assert.StartsWith("Error Opening File: Cannot read the PEM key", pem[0]);
                    Assert.Equal("", Control<TextBox>(form, "PemKeyText").Text);

                    Select(form, "SecurityKeyTab");
                    var pkcs11 = MessagesOf(() => Control<TextBox>(form, "Pkcs11LibraryBox").Text = FilePath("module.so"));
                    Assert.Equal(new[] { ": Invalid PKCS11 file: PKCS #11 security keys are not supported." }, pkcs11);
                    Control<Button>(form, "ButtonCancel").PerformClick();
                });
                Assert.Null(value);
            });
        }

        [Fact]
        public void ClosedDialog_RefreshTimerNoLongerTicks()
        {
            OnUiThread(() =>
            {
                var form = new KeySelectorForm();
                form.Show();
                Select(form, "SecurityKeyTab");
                Control<TextBox>(form, "Pkcs11LibraryBox").Text = FilePath("missing.so");
                form.Close();
                form.Dispose();
                Exception failure = null;
                ThreadExceptionEventHandler handler = (s, e) => failure = e.Exception;
                Application.ThreadException += handler;
                try
                {
                    var until = DateTime.UtcNow.AddMilliseconds(1200);
                    while (DateTime.UtcNow < until) { Application.DoEvents(); Thread.Sleep(20); }
                }
                finally { Application.ThreadException -= handler; }
                Assert.Null(failure);
                Assert.False(Control<System.Windows.Forms.Timer>(form, "RefreshTimer").Enabled);
            });
        }
    }
}
