/*
 * A modal dialog for choosing a certificate or key from one of several sources: the system and
 * user certificate stores, PFX, PEM and PPK files, a public key or certificate file, SSH public
 * key data, a generic key file, and PKCS#11 security keys. Each tab keeps its current choice as a
 * CertificateHandle in its Tag, and UpdateButtons copies the visible tab's Tag into currentKey,
 * which drives the OK and Clear buttons. For listings the form configures storeService, calls a
 * listing method, and reads the shared entries or storeNames lists that its IStoreEvents callbacks
 * filled during that call. PKCS#11 settings travel as text commands through SendConfig, and a 500
 * ms timer rescans the token slots while the Security Key tab is shown. Callers preload a choice
 * with SetCurrentKey and read the result with GetCurrentKey.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace CloudStorage {
    /// <summary>
    /// The form implements both event interfaces and passes itself to StoreService, so the store
    /// callbacks land in this class; every IKeyEvents member and most IStoreEvents members do
    /// nothing here.
    /// </summary>
    internal class KeySelectorForm : Form, IStoreEvents, IKeyEvents {
        protected System.Windows.Forms.CheckBox PfxShowPasswordBox;
        protected System.Windows.Forms.CheckBox PpkShowPasswordBox;
        protected System.Windows.Forms.CheckBox PemShowPasswordBox;
        protected System.Windows.Forms.CheckBox KeyFileShowPasswordBox;
        protected System.Windows.Forms.Label KeyFileHintLabel;
        /// <summary>
        /// Created in the constructor rather than in InitializeComponent, and disposed by the
        /// FormClosed handler the constructor adds.
        /// </summary>
        protected System.Windows.Forms.Timer RefreshTimer;
        protected System.Windows.Forms.Button ButtonCancel;
        protected System.Windows.Forms.Button OkButton;
        protected System.Windows.Forms.Button ClearButton;
        protected System.Windows.Forms.TabControl MainTabs;
        protected System.Windows.Forms.TabPage StoreTab;
        protected System.Windows.Forms.TabPage UserTab;
        protected System.Windows.Forms.TabPage PfxTab;
        protected System.Windows.Forms.TabPage PemTab;
        protected System.Windows.Forms.TabPage PpkTab;
        protected System.Windows.Forms.TabPage PublicKeyTab;
        protected System.Windows.Forms.TabPage SshTab;
        protected System.Windows.Forms.TabPage KeyFileTab;
        protected System.Windows.Forms.GroupBox SystemStoreGroup;
        protected System.Windows.Forms.GroupBox SystemCertsGroup;
        protected System.Windows.Forms.ComboBox SystemStoreCombo;
        protected System.Windows.Forms.ListView SystemCertList;
        protected System.Windows.Forms.ColumnHeader SystemIssuedToHeader;
        protected System.Windows.Forms.ColumnHeader SystemIssuedByHeader;
        protected System.Windows.Forms.ColumnHeader SystemExpiryHeader;
        protected System.Windows.Forms.ColumnHeader SystemThumbprintHeader;
        protected System.Windows.Forms.GroupBox UserCertsGroup;
        protected System.Windows.Forms.ListView UserCertList;
        protected System.Windows.Forms.ColumnHeader UserIssuedToHeader;
        protected System.Windows.Forms.ColumnHeader UserIssuedByHeader;
        protected System.Windows.Forms.ColumnHeader UserExpiryHeader;
        protected System.Windows.Forms.ColumnHeader UserThumbprintHeader;
        protected System.Windows.Forms.GroupBox UserStoreGroup;
        protected System.Windows.Forms.ComboBox UserStoreCombo;
        protected System.Windows.Forms.GroupBox UserAccountGroup;
        protected System.Windows.Forms.GroupBox PfxCertsGroup;
        protected System.Windows.Forms.ListView PfxCertList;
        protected System.Windows.Forms.ColumnHeader PfxIssuedToHeader;
        protected System.Windows.Forms.ColumnHeader PfxIssuedByHeader;
        protected System.Windows.Forms.ColumnHeader PfxExpiryHeader;
        protected System.Windows.Forms.ColumnHeader PfxThumbprintHeader;
        protected System.Windows.Forms.GroupBox PfxFileGroup;
        protected System.Windows.Forms.Button PfxBrowseButton;
        protected System.Windows.Forms.Button PfxOpenButton;
        protected System.Windows.Forms.GroupBox PemKeyGroup;
        protected System.Windows.Forms.TextBox PemKeyText;
        protected System.Windows.Forms.GroupBox PpkPemKeyGroup;
        protected System.Windows.Forms.TextBox PpkPemKeyText;
        protected System.Windows.Forms.TextBox PfxPathBox;
        protected System.Windows.Forms.GroupBox PublicKeyDataGroup;
        protected System.Windows.Forms.TextBox PublicKeyDataText;
        protected System.Windows.Forms.GroupBox PublicKeyGroup;
        protected System.Windows.Forms.Button PublicKeyOpenButton;
        protected System.Windows.Forms.Button PublicKeyBrowseButton;
        protected System.Windows.Forms.TextBox PublicKeyPathBox;
        /// <summary>
        /// One dialog shared by every Browse button; ShowFileDialog sets its Filter before most
        /// uses.
        /// </summary>
        protected System.Windows.Forms.OpenFileDialog KeyFileDialog;
        protected System.Windows.Forms.Label CurrentUserLabel;
        protected System.Windows.Forms.Button ChangeUserButton;
        protected System.Windows.Forms.Label PfxPasswordLabel;
        protected System.Windows.Forms.TextBox PfxPasswordBox;
        protected System.Windows.Forms.Label PfxFileLabel;
        protected System.Windows.Forms.GroupBox PemFileGroup;
        protected System.Windows.Forms.Label PemPasswordLabel;
        protected System.Windows.Forms.TextBox PemPasswordBox;
        protected System.Windows.Forms.Label PemFileLabel;
        protected System.Windows.Forms.Button PemOpenButton;
        protected System.Windows.Forms.TextBox PemPathBox;
        protected System.Windows.Forms.Button PemBrowseButton;
        protected System.Windows.Forms.GroupBox PpkFileGroup;
        protected System.Windows.Forms.Label PpkPasswordLabel;
        protected System.Windows.Forms.TextBox PpkPasswordBox;
        protected System.Windows.Forms.Label PpkFileLabel;
        protected System.Windows.Forms.Button PpkOpenButton;
        protected System.Windows.Forms.TextBox PpkPathBox;
        protected System.Windows.Forms.Button PpkBrowseButton;
        protected System.Windows.Forms.GroupBox SshKeyDataGroup;
        protected System.Windows.Forms.TextBox SshKeyDataText;
        protected System.Windows.Forms.GroupBox SshPublicKeyGroup;
        protected System.Windows.Forms.Button SshOpenButton;
        protected System.Windows.Forms.Button SshBrowseButton;
        protected System.Windows.Forms.TextBox SshPathBox;
        protected System.Windows.Forms.GroupBox KeyFileGroup;
        protected System.Windows.Forms.Label KeyFilePasswordLabel;
        protected System.Windows.Forms.TextBox KeyFilePasswordBox;
        protected System.Windows.Forms.Label KeyFileLabel;
        protected System.Windows.Forms.Button KeyFileOpenButton;
        protected System.Windows.Forms.TextBox KeyFilePathBox;
        protected System.Windows.Forms.Button KeyFileBrowseButton;
        protected System.Windows.Forms.GroupBox KeyDataGroup;
        protected System.Windows.Forms.Label KeyFormatLabel;
        protected System.Windows.Forms.TextBox KeyFormatBox;
        protected System.Windows.Forms.TextBox KeyDataText;
        protected System.Windows.Forms.TabPage SecurityKeyTab;
        protected System.Windows.Forms.GroupBox Pkcs11Group;
        protected System.Windows.Forms.GroupBox Pkcs11CertsGroup;
        protected System.Windows.Forms.Label Pkcs11LibraryLabel;
        protected System.Windows.Forms.TextBox Pkcs11LibraryBox;
        protected System.Windows.Forms.Button Pkcs11BrowseButton;
        protected System.Windows.Forms.Label Pkcs11SecurityKeyLabel;
        protected System.Windows.Forms.ComboBox SecurityKeyCombo;
        protected System.Windows.Forms.Label PinLabel;
        protected System.Windows.Forms.TextBox PinBox;
        protected System.Windows.Forms.Button Pkcs11OpenButton;
        protected System.Windows.Forms.ListView Pkcs11CertList;
        protected System.Windows.Forms.ColumnHeader Pkcs11IssuedToHeader;
        protected System.Windows.Forms.ColumnHeader Pkcs11IssuedByHeader;
        protected System.Windows.Forms.ColumnHeader Pkcs11ExpiryHeader;
        protected System.Windows.Forms.ColumnHeader Pkcs11ThumbprintHeader;
        private System.Resources.ResourceManager resourceManager;
        /// <summary>
        /// Parses the fixed layout "dd-MMM-yyyy HH:mm:ss" with the invariant culture, so month
        /// abbreviations must be English, and returns the current culture's short date. Any other
        /// layout throws FormatException: ListCertificates then drops only that row, but in
        /// OnPkcs11OpenClick the exception reaches the outer catch and empties the whole list.
        /// </summary>
        private static string FormatDate(string date) {
            return System.DateTime.ParseExact(date, "dd-MMM-yyyy HH:mm:ss", InvariantFormat).ToShortDateString();
        }
        /// <summary>
        /// Public-key mode with the Key File tab hidden.
        /// </summary>
        public KeySelectorForm() : this(false, false) {
        }
        /// <summary>
        /// Mirrors the visible tab's Tag as of the last UpdateButtons call; when it is null,
        /// OnOkClick first tries to open the file named on the current tab.
        /// </summary>
        private CertificateHandle currentKey = null;
        private StoreService storeService = null;
        private Settings settings = null;
        /// <summary>
        /// Filled by IStoreEvents.b while LoadCertificates runs, and cleared before and after each
        /// listing so that rows from one store never show up in another list.
        /// </summary>
        private System.Collections.ArrayList entries = new System.Collections.ArrayList();
        /// <summary>
        /// Filled by IStoreEvents.J during PopulateStoresAsync and cleared on both sides of that
        /// call.
        /// </summary>
        private System.Collections.ArrayList storeNames = new System.Collections.ArrayList();
        /// <summary>
        /// Passed to ChangeUserDialog.r only when it is non-null.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> userOptions = null;
        private bool privateKeyOnly = false;
        /// <summary>
        /// When true, ListCertificates stops the PFX list after its first row.
        /// </summary>
        private bool singlePfxCertificate = false;
        /// <summary>
        /// When true, list rows show subject and issuer with their name components in reverse
        /// order.
        /// </summary>
        private bool reverseNames = false;
        /// <summary>
        /// privateKey removes the Public Key and SSH tabs and makes IStoreEvents.b skip
        /// certificates without a private key; showKeyFileTab keeps the Key File tab.
        /// InitializeComponent must run first so that the tabs exist before they are removed, and
        /// storeService must exist before OnSelectedTabChanged lists the user stores.
        /// </summary>
        public KeySelectorForm(bool privateKey, bool showKeyFileTab) {
            privateKeyOnly = privateKey;
            InitializeComponent();
            this.storeService = new StoreService(this, this);
            this.storeService.rw(this);
            settings = new Settings();
            // All tabs are added in InitializeComponent, so unwanted ones are taken out here.
            if (!showKeyFileTab) MainTabs.TabPages.Remove(this.KeyFileTab);
            if (privateKeyOnly) {
                this.Name = "PrivateKeySelectorForm";
                this.Text = "Select a Private Key";
                MainTabs.TabPages.Remove(this.PublicKeyTab);
                MainTabs.TabPages.Remove(this.SshTab);
            }
            // The handler is also called directly, so the User Store tab is filled whether or not
            // this assignment raised SelectedIndexChanged; it may therefore run twice.
            MainTabs.SelectedTab = UserTab;
            OnSelectedTabChanged(null, null);
            // Drives the slot rescans in OnRefreshTimerTick.
            RefreshTimer = new System.Windows.Forms.Timer();
            RefreshTimer.Interval = 500;
            RefreshTimer.Tick += new System.EventHandler(OnRefreshTimerTick);
            RefreshTimer.Start();
            // The timer would otherwise keep ticking against a closed form.
            this.FormClosed += (sender, e) => RefreshTimer.Dispose();
        }
        /// <summary>
        /// Rescans PKCS#11 slots on each tick, but only while the Security Key tab is visible and
        /// the library box is enabled and non-empty. The combo is rebuilt only when the slot list
        /// differs from it, because FillSecurityKeys resets the selection to the first entry. The
        /// comparison checks the count first and then each formatted slot text in order.
        /// </summary>
        private void OnRefreshTimerTick(object sender, System.EventArgs e) {
            if (MainTabs.SelectedTab == this.SecurityKeyTab && Pkcs11LibraryBox.Enabled && Pkcs11LibraryBox.Text.Length > 0) {
                try {
                    var slots = ListSlots();
                    // The placeholder entry counts as an item. For example, with no slots the
                    // combo holds 1 placeholder against 0 slots, so each tick rebuilds the combo,
                    // and UpdateSecurityKeyState puts the placeholder back.
                    bool changed = !(SecurityKeyCombo.Items.Count == slots.Count);
                    if (!changed) {
                        int index = 0;
                        foreach (string[] slot in slots) {
                            string text = FormatSlot(slot);
                            // Item texts are built by the same FormatSlot, so unchanged slots
                            // compare equal string for string.
                            if ((string)SecurityKeyCombo.Items[index] != text) {
                                changed = true;
                                break;
                            }
                            index++;
                        }
                    }
                    if (changed) {
                        FillSecurityKeys(slots);
                    }
                } catch (System.Exception) {
                    SecurityKeyCombo.Items.Clear();
                    UpdateSecurityKeyState();
                }
            }
        }
        /// <summary>
        /// Builds every control with layout suspended, sets positions, sizes and captions, and
        /// wires the event handlers. OnOpenClick, OnBrowseClick, OnShowPasswordChanged and
        /// OnCertificateListClick are each shared by several controls and tell them apart by
        /// sender. The public key and SSH data boxes use ModifiedChanged rather than TextChanged.
        /// OK, Clear, the PIN box and the PKCS#11 Open button start disabled, and the security key
        /// combo starts with a single placeholder entry.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KeySelectorForm));
            this.ButtonCancel = new System.Windows.Forms.Button();
            OkButton = new System.Windows.Forms.Button();
            this.ClearButton = new System.Windows.Forms.Button();
            KeyFileDialog = new System.Windows.Forms.OpenFileDialog();
            MainTabs = new System.Windows.Forms.TabControl();
            StoreTab = new System.Windows.Forms.TabPage();
            this.SystemCertsGroup = new System.Windows.Forms.GroupBox();
            SystemCertList = new System.Windows.Forms.ListView();
            this.SystemIssuedToHeader = new System.Windows.Forms.ColumnHeader();
            SystemIssuedByHeader = new System.Windows.Forms.ColumnHeader();
            this.SystemExpiryHeader = new System.Windows.Forms.ColumnHeader();
            SystemThumbprintHeader = new System.Windows.Forms.ColumnHeader();
            SystemStoreGroup = new System.Windows.Forms.GroupBox();
            this.SystemStoreCombo = new System.Windows.Forms.ComboBox();
            UserTab = new System.Windows.Forms.TabPage();
            this.UserAccountGroup = new System.Windows.Forms.GroupBox();
            CurrentUserLabel = new System.Windows.Forms.Label();
            ChangeUserButton = new System.Windows.Forms.Button();
            this.UserCertsGroup = new System.Windows.Forms.GroupBox();
            UserCertList = new System.Windows.Forms.ListView();
            this.UserIssuedToHeader = new System.Windows.Forms.ColumnHeader();
            UserIssuedByHeader = new System.Windows.Forms.ColumnHeader();
            UserExpiryHeader = new System.Windows.Forms.ColumnHeader();
            UserThumbprintHeader = new System.Windows.Forms.ColumnHeader();
            this.UserStoreGroup = new System.Windows.Forms.GroupBox();
            UserStoreCombo = new System.Windows.Forms.ComboBox();
            PfxTab = new System.Windows.Forms.TabPage();
            PfxCertsGroup = new System.Windows.Forms.GroupBox();
            PfxCertList = new System.Windows.Forms.ListView();
            PfxIssuedToHeader = new System.Windows.Forms.ColumnHeader();
            PfxIssuedByHeader = new System.Windows.Forms.ColumnHeader();
            PfxExpiryHeader = new System.Windows.Forms.ColumnHeader();
            this.PfxThumbprintHeader = new System.Windows.Forms.ColumnHeader();
            this.PfxFileGroup = new System.Windows.Forms.GroupBox();
            PfxOpenButton = new System.Windows.Forms.Button();
            PfxShowPasswordBox = new System.Windows.Forms.CheckBox();
            PfxPasswordLabel = new System.Windows.Forms.Label();
            PfxPathBox = new System.Windows.Forms.TextBox();
            PfxPasswordBox = new System.Windows.Forms.TextBox();
            PfxBrowseButton = new System.Windows.Forms.Button();
            PfxFileLabel = new System.Windows.Forms.Label();
            PemTab = new System.Windows.Forms.TabPage();
            PemFileGroup = new System.Windows.Forms.GroupBox();
            PemShowPasswordBox = new System.Windows.Forms.CheckBox();
            PemPasswordLabel = new System.Windows.Forms.Label();
            PemPasswordBox = new System.Windows.Forms.TextBox();
            PemFileLabel = new System.Windows.Forms.Label();
            PemOpenButton = new System.Windows.Forms.Button();
            PemPathBox = new System.Windows.Forms.TextBox();
            PemBrowseButton = new System.Windows.Forms.Button();
            PemKeyGroup = new System.Windows.Forms.GroupBox();
            PemKeyText = new System.Windows.Forms.TextBox();
            PpkTab = new System.Windows.Forms.TabPage();
            this.PpkFileGroup = new System.Windows.Forms.GroupBox();
            PpkShowPasswordBox = new System.Windows.Forms.CheckBox();
            this.PpkPasswordLabel = new System.Windows.Forms.Label();
            PpkPasswordBox = new System.Windows.Forms.TextBox();
            this.PpkFileLabel = new System.Windows.Forms.Label();
            this.PpkOpenButton = new System.Windows.Forms.Button();
            PpkPathBox = new System.Windows.Forms.TextBox();
            this.PpkBrowseButton = new System.Windows.Forms.Button();
            PpkPemKeyGroup = new System.Windows.Forms.GroupBox();
            PpkPemKeyText = new System.Windows.Forms.TextBox();
            this.PublicKeyTab = new System.Windows.Forms.TabPage();
            PublicKeyDataGroup = new System.Windows.Forms.GroupBox();
            PublicKeyDataText = new System.Windows.Forms.TextBox();
            PublicKeyGroup = new System.Windows.Forms.GroupBox();
            PublicKeyOpenButton = new System.Windows.Forms.Button();
            PublicKeyPathBox = new System.Windows.Forms.TextBox();
            PublicKeyBrowseButton = new System.Windows.Forms.Button();
            this.SshTab = new System.Windows.Forms.TabPage();
            SshPublicKeyGroup = new System.Windows.Forms.GroupBox();
            this.SshOpenButton = new System.Windows.Forms.Button();
            this.SshPathBox = new System.Windows.Forms.TextBox();
            SshBrowseButton = new System.Windows.Forms.Button();
            SshKeyDataGroup = new System.Windows.Forms.GroupBox();
            this.SshKeyDataText = new System.Windows.Forms.TextBox();
            this.KeyFileTab = new System.Windows.Forms.TabPage();
            KeyFileGroup = new System.Windows.Forms.GroupBox();
            KeyFileShowPasswordBox = new System.Windows.Forms.CheckBox();
            KeyFilePasswordLabel = new System.Windows.Forms.Label();
            KeyFilePasswordBox = new System.Windows.Forms.TextBox();
            this.KeyFileLabel = new System.Windows.Forms.Label();
            KeyFileOpenButton = new System.Windows.Forms.Button();
            this.KeyFilePathBox = new System.Windows.Forms.TextBox();
            KeyFileBrowseButton = new System.Windows.Forms.Button();
            KeyDataGroup = new System.Windows.Forms.GroupBox();
            KeyFormatLabel = new System.Windows.Forms.Label();
            KeyFormatBox = new System.Windows.Forms.TextBox();
            KeyDataText = new System.Windows.Forms.TextBox();
            KeyFileHintLabel = new System.Windows.Forms.Label();
            this.SecurityKeyTab = new System.Windows.Forms.TabPage();
            this.Pkcs11Group = new System.Windows.Forms.GroupBox();
            this.Pkcs11CertsGroup = new System.Windows.Forms.GroupBox();
            this.Pkcs11LibraryLabel = new System.Windows.Forms.Label();
            Pkcs11LibraryBox = new System.Windows.Forms.TextBox();
            this.Pkcs11BrowseButton = new System.Windows.Forms.Button();
            this.Pkcs11SecurityKeyLabel = new System.Windows.Forms.Label();
            SecurityKeyCombo = new System.Windows.Forms.ComboBox();
            this.PinLabel = new System.Windows.Forms.Label();
            PinBox = new System.Windows.Forms.TextBox();
            this.Pkcs11OpenButton = new System.Windows.Forms.Button();
            Pkcs11CertList = new System.Windows.Forms.ListView();
            this.Pkcs11IssuedToHeader = new System.Windows.Forms.ColumnHeader();
            Pkcs11IssuedByHeader = new System.Windows.Forms.ColumnHeader();
            this.Pkcs11ExpiryHeader = new System.Windows.Forms.ColumnHeader();
            Pkcs11ThumbprintHeader = new System.Windows.Forms.ColumnHeader();
            MainTabs.SuspendLayout();
            StoreTab.SuspendLayout();
            this.SystemCertsGroup.SuspendLayout();
            SystemStoreGroup.SuspendLayout();
            UserTab.SuspendLayout();
            this.UserAccountGroup.SuspendLayout();
            this.UserCertsGroup.SuspendLayout();
            this.UserStoreGroup.SuspendLayout();
            PfxTab.SuspendLayout();
            PfxCertsGroup.SuspendLayout();
            this.PfxFileGroup.SuspendLayout();
            PemTab.SuspendLayout();
            PemFileGroup.SuspendLayout();
            PemKeyGroup.SuspendLayout();
            PpkTab.SuspendLayout();
            this.PpkFileGroup.SuspendLayout();
            PpkPemKeyGroup.SuspendLayout();
            this.PublicKeyTab.SuspendLayout();
            PublicKeyDataGroup.SuspendLayout();
            PublicKeyGroup.SuspendLayout();
            this.SshTab.SuspendLayout();
            SshPublicKeyGroup.SuspendLayout();
            SshKeyDataGroup.SuspendLayout();
            this.KeyFileTab.SuspendLayout();
            KeyFileGroup.SuspendLayout();
            KeyDataGroup.SuspendLayout();
            this.SecurityKeyTab.SuspendLayout();
            this.Pkcs11Group.SuspendLayout();
            this.Pkcs11CertsGroup.SuspendLayout();
            this.SuspendLayout();
            this.ButtonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new System.Drawing.Point(525, 334);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(75, 23);
            this.ButtonCancel.TabIndex = 6;
            this.ButtonCancel.Text = "&Cancel";
            OkButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            OkButton.Enabled = false;
            OkButton.Location = new System.Drawing.Point(444, 334);
            OkButton.Name = "OkButton";
            OkButton.Size = new System.Drawing.Size(75, 23);
            OkButton.TabIndex = 5;
            OkButton.Text = "&OK";
            OkButton.Click += new System.EventHandler(OnOkClick);
            this.ClearButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.ClearButton.Enabled = false;
            this.ClearButton.Location = new System.Drawing.Point(12, 334);
            this.ClearButton.Name = "ClearButton";
            this.ClearButton.Size = new System.Drawing.Size(75, 23);
            this.ClearButton.TabIndex = 6;
            this.ClearButton.Text = "Clea&r";
            this.ClearButton.Click += new System.EventHandler(OnClearClick);
            MainTabs.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            MainTabs.Controls.Add(this.StoreTab);
            MainTabs.Controls.Add(this.UserTab);
            MainTabs.Controls.Add(this.PfxTab);
            MainTabs.Controls.Add(this.PemTab);
            MainTabs.Controls.Add(this.PpkTab);
            MainTabs.Controls.Add(this.PublicKeyTab);
            MainTabs.Controls.Add(this.SshTab);
            MainTabs.Controls.Add(this.KeyFileTab);
            MainTabs.Controls.Add(this.SecurityKeyTab);
            MainTabs.Location = new System.Drawing.Point(12, 12);
            MainTabs.Name = "MainTabs";
            MainTabs.SelectedIndex = 0;
            MainTabs.Size = new System.Drawing.Size(588, 316);
            MainTabs.TabIndex = 7;
            MainTabs.SelectedIndexChanged += new System.EventHandler(OnSelectedTabChanged);
            StoreTab.Controls.Add(this.SystemCertsGroup);
            StoreTab.Controls.Add(SystemStoreGroup);
            StoreTab.Location = new System.Drawing.Point(4, 22);
            StoreTab.Name = "StoreTab";
            StoreTab.Size = new System.Drawing.Size(580, 290);
            StoreTab.TabIndex = 0;
            StoreTab.Text = "System Store";
            this.SystemCertsGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.SystemCertsGroup.Controls.Add(SystemCertList);
            this.SystemCertsGroup.Location = new System.Drawing.Point(3, 55);
            this.SystemCertsGroup.Name = "SystemCertsGroup";
            this.SystemCertsGroup.Size = new System.Drawing.Size(574, 232);
            this.SystemCertsGroup.TabIndex = 1;
            this.SystemCertsGroup.TabStop = false;
            this.SystemCertsGroup.Text = "Certificates";
            SystemCertList.AllowColumnReorder = true;
            SystemCertList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            SystemCertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.SystemIssuedToHeader, SystemIssuedByHeader, this.SystemExpiryHeader, SystemThumbprintHeader });
            SystemCertList.FullRowSelect = true;
            SystemCertList.HideSelection = false;
            SystemCertList.Location = new System.Drawing.Point(6, 19);
            SystemCertList.MultiSelect = false;
            SystemCertList.Name = "SystemCertList";
            SystemCertList.Size = new System.Drawing.Size(562, 207);
            SystemCertList.TabIndex = 0;
            SystemCertList.UseCompatibleStateImageBehavior = false;
            SystemCertList.View = System.Windows.Forms.View.Details;
            SystemCertList.Click += new System.EventHandler(OnCertificateListClick);
            this.SystemIssuedToHeader.Text = "Issued To";
            this.SystemIssuedToHeader.Width = 178;
            SystemIssuedByHeader.Text = "Issued By";
            SystemIssuedByHeader.Width = 178;
            this.SystemExpiryHeader.Text = "Expiration Date";
            this.SystemExpiryHeader.Width = 85;
            SystemThumbprintHeader.Text = "Thumbprint";
            SystemThumbprintHeader.Width = 120;
            SystemStoreGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            SystemStoreGroup.Controls.Add(this.SystemStoreCombo);
            SystemStoreGroup.Location = new System.Drawing.Point(3, 3);
            SystemStoreGroup.Name = "SystemStoreGroup";
            SystemStoreGroup.Size = new System.Drawing.Size(574, 46);
            SystemStoreGroup.TabIndex = 0;
            SystemStoreGroup.TabStop = false;
            SystemStoreGroup.Text = "Store";
            this.SystemStoreCombo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.SystemStoreCombo.Location = new System.Drawing.Point(6, 19);
            this.SystemStoreCombo.Name = "SystemStoreCombo";
            this.SystemStoreCombo.Size = new System.Drawing.Size(562, 21);
            this.SystemStoreCombo.TabIndex = 0;
            this.SystemStoreCombo.SelectedIndexChanged += new System.EventHandler(OnSystemStoreChanged);
            UserTab.Controls.Add(this.UserAccountGroup);
            UserTab.Controls.Add(this.UserCertsGroup);
            UserTab.Controls.Add(this.UserStoreGroup);
            UserTab.Location = new System.Drawing.Point(4, 22);
            UserTab.Name = "UserTab";
            UserTab.Size = new System.Drawing.Size(580, 290);
            UserTab.TabIndex = 1;
            UserTab.Text = "User Store";
            this.UserAccountGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.UserAccountGroup.Controls.Add(CurrentUserLabel);
            this.UserAccountGroup.Controls.Add(ChangeUserButton);
            this.UserAccountGroup.Location = new System.Drawing.Point(329, 3);
            this.UserAccountGroup.Name = "UserAccountGroup";
            this.UserAccountGroup.Size = new System.Drawing.Size(248, 46);
            this.UserAccountGroup.TabIndex = 1;
            this.UserAccountGroup.TabStop = false;
            this.UserAccountGroup.Text = "User Account";
            CurrentUserLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            CurrentUserLabel.Location = new System.Drawing.Point(6, 22);
            CurrentUserLabel.Name = "CurrentUserLabel";
            CurrentUserLabel.Size = new System.Drawing.Size(155, 18);
            CurrentUserLabel.TabIndex = 0;
            CurrentUserLabel.Text = "Current User";
            ChangeUserButton.Location = new System.Drawing.Point(167, 17);
            ChangeUserButton.Name = "ChangeUserButton";
            ChangeUserButton.Size = new System.Drawing.Size(75, 23);
            ChangeUserButton.TabIndex = 1;
            ChangeUserButton.Text = "Change...";
            ChangeUserButton.Click += new System.EventHandler(OnChangeUserClick);
            this.UserCertsGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.UserCertsGroup.Controls.Add(UserCertList);
            this.UserCertsGroup.Location = new System.Drawing.Point(3, 55);
            this.UserCertsGroup.Name = "UserCertsGroup";
            this.UserCertsGroup.Size = new System.Drawing.Size(574, 232);
            this.UserCertsGroup.TabIndex = 2;
            this.UserCertsGroup.TabStop = false;
            this.UserCertsGroup.Text = "Certificates";
            UserCertList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            UserCertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.UserIssuedToHeader, UserIssuedByHeader, UserExpiryHeader, UserThumbprintHeader });
            UserCertList.FullRowSelect = true;
            UserCertList.HideSelection = false;
            UserCertList.Location = new System.Drawing.Point(6, 19);
            UserCertList.MultiSelect = false;
            UserCertList.Name = "UserCertList";
            UserCertList.Size = new System.Drawing.Size(562, 207);
            UserCertList.TabIndex = 0;
            UserCertList.UseCompatibleStateImageBehavior = false;
            UserCertList.View = System.Windows.Forms.View.Details;
            UserCertList.Click += new System.EventHandler(OnCertificateListClick);
            this.UserIssuedToHeader.Text = "Issued To";
            this.UserIssuedToHeader.Width = 178;
            UserIssuedByHeader.Text = "Issued By";
            UserIssuedByHeader.Width = 178;
            UserExpiryHeader.Text = "Expiration Date";
            UserExpiryHeader.Width = 85;
            UserThumbprintHeader.Text = "Thumbprint";
            UserThumbprintHeader.Width = 120;
            this.UserStoreGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.UserStoreGroup.Controls.Add(UserStoreCombo);
            this.UserStoreGroup.Location = new System.Drawing.Point(3, 3);
            this.UserStoreGroup.Name = "UserStoreGroup";
            this.UserStoreGroup.Size = new System.Drawing.Size(320, 46);
            this.UserStoreGroup.TabIndex = 0;
            this.UserStoreGroup.TabStop = false;
            this.UserStoreGroup.Text = "Store";
            UserStoreCombo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            UserStoreCombo.Location = new System.Drawing.Point(6, 19);
            UserStoreCombo.Name = "UserStoreCombo";
            UserStoreCombo.Size = new System.Drawing.Size(308, 21);
            UserStoreCombo.TabIndex = 0;
            UserStoreCombo.SelectedIndexChanged += new System.EventHandler(this.OnUserStoreChanged);
            PfxTab.Controls.Add(PfxCertsGroup);
            PfxTab.Controls.Add(this.PfxFileGroup);
            PfxTab.Location = new System.Drawing.Point(4, 22);
            PfxTab.Name = "PfxTab";
            PfxTab.Size = new System.Drawing.Size(580, 290);
            PfxTab.TabIndex = 2;
            PfxTab.Text = "PFX File";
            PfxCertsGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PfxCertsGroup.Controls.Add(PfxCertList);
            PfxCertsGroup.Location = new System.Drawing.Point(3, 83);
            PfxCertsGroup.Name = "PfxCertsGroup";
            PfxCertsGroup.Size = new System.Drawing.Size(574, 204);
            PfxCertsGroup.TabIndex = 1;
            PfxCertsGroup.TabStop = false;
            PfxCertsGroup.Text = "Certificates";
            PfxCertList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PfxCertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { PfxIssuedToHeader, PfxIssuedByHeader, PfxExpiryHeader, this.PfxThumbprintHeader });
            PfxCertList.FullRowSelect = true;
            PfxCertList.HideSelection = false;
            PfxCertList.Location = new System.Drawing.Point(6, 19);
            PfxCertList.MultiSelect = false;
            PfxCertList.Name = "PfxCertList";
            PfxCertList.Size = new System.Drawing.Size(562, 179);
            PfxCertList.TabIndex = 0;
            PfxCertList.UseCompatibleStateImageBehavior = false;
            PfxCertList.View = System.Windows.Forms.View.Details;
            PfxCertList.Click += new System.EventHandler(OnCertificateListClick);
            PfxIssuedToHeader.Text = "Issued To";
            PfxIssuedToHeader.Width = 178;
            PfxIssuedByHeader.Text = "Issued By";
            PfxIssuedByHeader.Width = 178;
            PfxExpiryHeader.Text = "Expiration Date";
            PfxExpiryHeader.Width = 85;
            this.PfxThumbprintHeader.Text = "Thumbprint";
            this.PfxThumbprintHeader.Width = 120;
            this.PfxFileGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.PfxFileGroup.Controls.Add(PfxOpenButton);
            this.PfxFileGroup.Controls.Add(PfxShowPasswordBox);
            this.PfxFileGroup.Controls.Add(PfxPasswordLabel);
            this.PfxFileGroup.Controls.Add(PfxPathBox);
            this.PfxFileGroup.Controls.Add(PfxPasswordBox);
            this.PfxFileGroup.Controls.Add(PfxBrowseButton);
            this.PfxFileGroup.Controls.Add(PfxFileLabel);
            this.PfxFileGroup.Location = new System.Drawing.Point(3, 3);
            this.PfxFileGroup.Name = "PfxFileGroup";
            this.PfxFileGroup.Size = new System.Drawing.Size(574, 74);
            this.PfxFileGroup.TabIndex = 0;
            this.PfxFileGroup.TabStop = false;
            this.PfxFileGroup.Text = "PFX File";
            PfxOpenButton.Location = new System.Drawing.Point(493, 45);
            PfxOpenButton.Name = "PfxOpenButton";
            PfxOpenButton.Size = new System.Drawing.Size(75, 23);
            PfxOpenButton.TabIndex = 6;
            PfxOpenButton.Text = "Op&en";
            PfxOpenButton.UseVisualStyleBackColor = true;
            PfxOpenButton.Click += new System.EventHandler(OnOpenClick);
            PfxShowPasswordBox.AutoSize = true;
            PfxShowPasswordBox.Location = new System.Drawing.Point(385, 49);
            PfxShowPasswordBox.Name = "PfxShowPasswordBox";
            PfxShowPasswordBox.Size = new System.Drawing.Size(102, 17);
            PfxShowPasswordBox.TabIndex = 5;
            PfxShowPasswordBox.Text = "S&how Password";
            PfxShowPasswordBox.UseVisualStyleBackColor = true;
            PfxShowPasswordBox.CheckedChanged += new System.EventHandler(OnShowPasswordChanged);
            PfxPasswordLabel.Location = new System.Drawing.Point(6, 50);
            PfxPasswordLabel.Name = "PfxPasswordLabel";
            PfxPasswordLabel.Size = new System.Drawing.Size(120, 13);
            PfxPasswordLabel.TabIndex = 3;
            PfxPasswordLabel.Text = "&Password (Optional):";
            PfxPathBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PfxPathBox.Location = new System.Drawing.Point(132, 18);
            PfxPathBox.Name = "PfxPathBox";
            PfxPathBox.Size = new System.Drawing.Size(355, 20);
            PfxPathBox.TabIndex = 1;
            PfxPathBox.TextChanged += new System.EventHandler(OnPfxPathChanged);
            PfxPasswordBox.Location = new System.Drawing.Point(132, 47);
            PfxPasswordBox.Name = "PfxPasswordBox";
            PfxPasswordBox.Size = new System.Drawing.Size(200, 20);
            PfxPasswordBox.TabIndex = 4;
            PfxPasswordBox.UseSystemPasswordChar = true;
            PfxBrowseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            PfxBrowseButton.Location = new System.Drawing.Point(493, 16);
            PfxBrowseButton.Name = "PfxBrowseButton";
            PfxBrowseButton.Size = new System.Drawing.Size(75, 23);
            PfxBrowseButton.TabIndex = 2;
            PfxBrowseButton.Text = "&Browse...";
            PfxBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
            PfxFileLabel.Location = new System.Drawing.Point(6, 21);
            PfxFileLabel.Name = "PfxFileLabel";
            PfxFileLabel.Size = new System.Drawing.Size(120, 13);
            PfxFileLabel.TabIndex = 0;
            PfxFileLabel.Text = "PFX &File Location:";
            PemTab.Controls.Add(PemFileGroup);
            PemTab.Controls.Add(PemKeyGroup);
            PemTab.Location = new System.Drawing.Point(4, 22);
            PemTab.Name = "PemTab";
            PemTab.Size = new System.Drawing.Size(580, 290);
            PemTab.TabIndex = 3;
            PemTab.Text = "PEM";
            PemFileGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PemFileGroup.Controls.Add(PemShowPasswordBox);
            PemFileGroup.Controls.Add(PemPasswordLabel);
            PemFileGroup.Controls.Add(PemPasswordBox);
            PemFileGroup.Controls.Add(PemFileLabel);
            PemFileGroup.Controls.Add(PemOpenButton);
            PemFileGroup.Controls.Add(PemPathBox);
            PemFileGroup.Controls.Add(PemBrowseButton);
            PemFileGroup.Location = new System.Drawing.Point(3, 3);
            PemFileGroup.Name = "PemFileGroup";
            PemFileGroup.Size = new System.Drawing.Size(574, 74);
            PemFileGroup.TabIndex = 0;
            PemFileGroup.TabStop = false;
            PemFileGroup.Text = "PEM File";
            PemShowPasswordBox.AutoSize = true;
            PemShowPasswordBox.Location = new System.Drawing.Point(385, 49);
            PemShowPasswordBox.Name = "PemShowPasswordBox";
            PemShowPasswordBox.Size = new System.Drawing.Size(102, 17);
            PemShowPasswordBox.TabIndex = 5;
            PemShowPasswordBox.Text = "S&how Password";
            PemShowPasswordBox.UseVisualStyleBackColor = true;
            PemShowPasswordBox.CheckedChanged += new System.EventHandler(OnShowPasswordChanged);
            PemPasswordLabel.Location = new System.Drawing.Point(6, 50);
            PemPasswordLabel.Name = "PemPasswordLabel";
            PemPasswordLabel.Size = new System.Drawing.Size(120, 13);
            PemPasswordLabel.TabIndex = 3;
            PemPasswordLabel.Text = "&Password (Optional):";
            PemPasswordBox.Location = new System.Drawing.Point(132, 47);
            PemPasswordBox.Name = "PemPasswordBox";
            PemPasswordBox.Size = new System.Drawing.Size(200, 20);
            PemPasswordBox.TabIndex = 4;
            PemPasswordBox.UseSystemPasswordChar = true;
            PemFileLabel.Location = new System.Drawing.Point(6, 21);
            PemFileLabel.Name = "PemFileLabel";
            PemFileLabel.Size = new System.Drawing.Size(120, 13);
            PemFileLabel.TabIndex = 0;
            PemFileLabel.Text = "PEM &File Location:";
            PemOpenButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            PemOpenButton.Location = new System.Drawing.Point(493, 45);
            PemOpenButton.Name = "PemOpenButton";
            PemOpenButton.Size = new System.Drawing.Size(75, 23);
            PemOpenButton.TabIndex = 6;
            PemOpenButton.Text = "Op&en";
            PemOpenButton.Click += new System.EventHandler(OnOpenClick);
            PemPathBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PemPathBox.Location = new System.Drawing.Point(132, 18);
            PemPathBox.Name = "PemPathBox";
            PemPathBox.Size = new System.Drawing.Size(355, 20);
            PemPathBox.TabIndex = 1;
            PemPathBox.TextChanged += new System.EventHandler(OnPemPathChanged);
            PemBrowseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            PemBrowseButton.Location = new System.Drawing.Point(493, 16);
            PemBrowseButton.Name = "PemBrowseButton";
            PemBrowseButton.Size = new System.Drawing.Size(75, 23);
            PemBrowseButton.TabIndex = 2;
            PemBrowseButton.Text = "&Browse...";
            PemBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
            PemKeyGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PemKeyGroup.Controls.Add(PemKeyText);
            PemKeyGroup.Location = new System.Drawing.Point(3, 83);
            PemKeyGroup.Name = "PemKeyGroup";
            PemKeyGroup.Size = new System.Drawing.Size(574, 204);
            PemKeyGroup.TabIndex = 1;
            PemKeyGroup.TabStop = false;
            PemKeyGroup.Text = "PEM-Encoded Key";
            PemKeyText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PemKeyText.Font = new System.Drawing.Font("Courier New", 8.25F);
            PemKeyText.Location = new System.Drawing.Point(6, 19);
            PemKeyText.Multiline = true;
            PemKeyText.Name = "PemKeyText";
            PemKeyText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            PemKeyText.Size = new System.Drawing.Size(562, 179);
            PemKeyText.TabIndex = 0;
            PpkTab.Controls.Add(this.PpkFileGroup);
            PpkTab.Controls.Add(PpkPemKeyGroup);
            PpkTab.Location = new System.Drawing.Point(4, 22);
            PpkTab.Name = "PpkTab";
            PpkTab.Size = new System.Drawing.Size(580, 290);
            PpkTab.TabIndex = 3;
            PpkTab.Text = "PPK";
            this.PpkFileGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.PpkFileGroup.Controls.Add(PpkShowPasswordBox);
            this.PpkFileGroup.Controls.Add(this.PpkPasswordLabel);
            this.PpkFileGroup.Controls.Add(PpkPasswordBox);
            this.PpkFileGroup.Controls.Add(this.PpkFileLabel);
            this.PpkFileGroup.Controls.Add(this.PpkOpenButton);
            this.PpkFileGroup.Controls.Add(PpkPathBox);
            this.PpkFileGroup.Controls.Add(this.PpkBrowseButton);
            this.PpkFileGroup.Location = new System.Drawing.Point(3, 3);
            this.PpkFileGroup.Name = "PpkFileGroup";
            this.PpkFileGroup.Size = new System.Drawing.Size(574, 74);
            this.PpkFileGroup.TabIndex = 0;
            this.PpkFileGroup.TabStop = false;
            this.PpkFileGroup.Text = "PPK File";
            PpkShowPasswordBox.AutoSize = true;
            PpkShowPasswordBox.Location = new System.Drawing.Point(385, 49);
            PpkShowPasswordBox.Name = "PpkShowPasswordBox";
            PpkShowPasswordBox.Size = new System.Drawing.Size(102, 17);
            PpkShowPasswordBox.TabIndex = 5;
            PpkShowPasswordBox.Text = "S&how Password";
            PpkShowPasswordBox.UseVisualStyleBackColor = true;
            PpkShowPasswordBox.CheckedChanged += new System.EventHandler(OnShowPasswordChanged);
            this.PpkPasswordLabel.Location = new System.Drawing.Point(6, 50);
            this.PpkPasswordLabel.Name = "PpkPasswordLabel";
            this.PpkPasswordLabel.Size = new System.Drawing.Size(120, 13);
            this.PpkPasswordLabel.TabIndex = 3;
            this.PpkPasswordLabel.Text = "&Password (Optional):";
            PpkPasswordBox.Location = new System.Drawing.Point(132, 47);
            PpkPasswordBox.Name = "PpkPasswordBox";
            PpkPasswordBox.Size = new System.Drawing.Size(200, 20);
            PpkPasswordBox.TabIndex = 4;
            PpkPasswordBox.UseSystemPasswordChar = true;
            this.PpkFileLabel.Location = new System.Drawing.Point(6, 21);
            this.PpkFileLabel.Name = "PpkFileLabel";
            this.PpkFileLabel.Size = new System.Drawing.Size(120, 13);
            this.PpkFileLabel.TabIndex = 0;
            this.PpkFileLabel.Text = "PPK &File Location:";
            this.PpkOpenButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.PpkOpenButton.Location = new System.Drawing.Point(493, 45);
            this.PpkOpenButton.Name = "PpkOpenButton";
            this.PpkOpenButton.Size = new System.Drawing.Size(75, 23);
            this.PpkOpenButton.TabIndex = 6;
            this.PpkOpenButton.Text = "Op&en";
            this.PpkOpenButton.Click += new System.EventHandler(OnOpenClick);
            PpkPathBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PpkPathBox.Location = new System.Drawing.Point(132, 18);
            PpkPathBox.Name = "PpkPathBox";
            PpkPathBox.Size = new System.Drawing.Size(355, 20);
            PpkPathBox.TabIndex = 1;
            PpkPathBox.TextChanged += new System.EventHandler(OnPpkPathChanged);
            this.PpkBrowseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.PpkBrowseButton.Location = new System.Drawing.Point(493, 16);
            this.PpkBrowseButton.Name = "PpkBrowseButton";
            this.PpkBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.PpkBrowseButton.TabIndex = 2;
            this.PpkBrowseButton.Text = "&Browse...";
            this.PpkBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
            PpkPemKeyGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PpkPemKeyGroup.Controls.Add(PpkPemKeyText);
            PpkPemKeyGroup.Location = new System.Drawing.Point(3, 83);
            PpkPemKeyGroup.Name = "PpkPemKeyGroup";
            PpkPemKeyGroup.Size = new System.Drawing.Size(574, 204);
            PpkPemKeyGroup.TabIndex = 1;
            PpkPemKeyGroup.TabStop = false;
            PpkPemKeyGroup.Text = "PEM-Encoded Key";
            PpkPemKeyText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PpkPemKeyText.Font = new System.Drawing.Font("Courier New", 8.25F);
            PpkPemKeyText.Location = new System.Drawing.Point(6, 19);
            PpkPemKeyText.Multiline = true;
            PpkPemKeyText.Name = "PpkPemKeyText";
            PpkPemKeyText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            PpkPemKeyText.Size = new System.Drawing.Size(562, 179);
            PpkPemKeyText.TabIndex = 0;
            this.PublicKeyTab.Controls.Add(PublicKeyDataGroup);
            this.PublicKeyTab.Controls.Add(PublicKeyGroup);
            this.PublicKeyTab.Location = new System.Drawing.Point(4, 22);
            this.PublicKeyTab.Name = "PublicKeyTab";
            this.PublicKeyTab.Size = new System.Drawing.Size(580, 290);
            this.PublicKeyTab.TabIndex = 4;
            this.PublicKeyTab.Text = "Public Key / Certificate";
            PublicKeyDataGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PublicKeyDataGroup.Controls.Add(PublicKeyDataText);
            PublicKeyDataGroup.Location = new System.Drawing.Point(3, 55);
            PublicKeyDataGroup.Name = "PublicKeyDataGroup";
            PublicKeyDataGroup.Size = new System.Drawing.Size(574, 232);
            PublicKeyDataGroup.TabIndex = 1;
            PublicKeyDataGroup.TabStop = false;
            PublicKeyDataGroup.Text = "Public Key Data";
            PublicKeyDataText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PublicKeyDataText.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            PublicKeyDataText.Location = new System.Drawing.Point(6, 19);
            PublicKeyDataText.Multiline = true;
            PublicKeyDataText.Name = "PublicKeyDataText";
            PublicKeyDataText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            PublicKeyDataText.Size = new System.Drawing.Size(562, 207);
            PublicKeyDataText.TabIndex = 0;
            PublicKeyDataText.ModifiedChanged += new System.EventHandler(this.OnPublicKeyDataChanged);
            PublicKeyGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PublicKeyGroup.Controls.Add(PublicKeyOpenButton);
            PublicKeyGroup.Controls.Add(PublicKeyPathBox);
            PublicKeyGroup.Controls.Add(PublicKeyBrowseButton);
            PublicKeyGroup.Location = new System.Drawing.Point(3, 3);
            PublicKeyGroup.Name = "PublicKeyGroup";
            PublicKeyGroup.Size = new System.Drawing.Size(574, 46);
            PublicKeyGroup.TabIndex = 0;
            PublicKeyGroup.TabStop = false;
            PublicKeyGroup.Text = "Public Key";
            PublicKeyOpenButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            PublicKeyOpenButton.Location = new System.Drawing.Point(493, 17);
            PublicKeyOpenButton.Name = "PublicKeyOpenButton";
            PublicKeyOpenButton.Size = new System.Drawing.Size(75, 23);
            PublicKeyOpenButton.TabIndex = 2;
            PublicKeyOpenButton.Text = "Op&en";
            PublicKeyOpenButton.Click += new System.EventHandler(OnOpenClick);
            PublicKeyPathBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PublicKeyPathBox.Location = new System.Drawing.Point(6, 19);
            PublicKeyPathBox.Name = "PublicKeyPathBox";
            PublicKeyPathBox.Size = new System.Drawing.Size(400, 20);
            PublicKeyPathBox.TabIndex = 0;
            PublicKeyBrowseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            PublicKeyBrowseButton.Location = new System.Drawing.Point(412, 17);
            PublicKeyBrowseButton.Name = "PublicKeyBrowseButton";
            PublicKeyBrowseButton.Size = new System.Drawing.Size(75, 23);
            PublicKeyBrowseButton.TabIndex = 1;
            PublicKeyBrowseButton.Text = "&Browse...";
            PublicKeyBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
            this.SshTab.Controls.Add(SshPublicKeyGroup);
            this.SshTab.Controls.Add(SshKeyDataGroup);
            this.SshTab.Location = new System.Drawing.Point(4, 22);
            this.SshTab.Name = "SshTab";
            this.SshTab.Size = new System.Drawing.Size(580, 290);
            this.SshTab.TabIndex = 5;
            this.SshTab.Text = "SSH Public Key";
            SshPublicKeyGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            SshPublicKeyGroup.Controls.Add(this.SshOpenButton);
            SshPublicKeyGroup.Controls.Add(this.SshPathBox);
            SshPublicKeyGroup.Controls.Add(SshBrowseButton);
            SshPublicKeyGroup.Location = new System.Drawing.Point(3, 3);
            SshPublicKeyGroup.Name = "SshPublicKeyGroup";
            SshPublicKeyGroup.Size = new System.Drawing.Size(574, 46);
            SshPublicKeyGroup.TabIndex = 0;
            SshPublicKeyGroup.TabStop = false;
            SshPublicKeyGroup.Text = "SSH Public Key";
            this.SshOpenButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.SshOpenButton.Location = new System.Drawing.Point(493, 17);
            this.SshOpenButton.Name = "SshOpenButton";
            this.SshOpenButton.Size = new System.Drawing.Size(75, 23);
            this.SshOpenButton.TabIndex = 2;
            this.SshOpenButton.Text = "Op&en";
            this.SshOpenButton.Click += new System.EventHandler(OnOpenClick);
            this.SshPathBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.SshPathBox.Location = new System.Drawing.Point(6, 19);
            this.SshPathBox.Name = "SshPathBox";
            this.SshPathBox.Size = new System.Drawing.Size(400, 20);
            this.SshPathBox.TabIndex = 0;
            SshBrowseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            SshBrowseButton.Location = new System.Drawing.Point(412, 17);
            SshBrowseButton.Name = "SshBrowseButton";
            SshBrowseButton.Size = new System.Drawing.Size(75, 23);
            SshBrowseButton.TabIndex = 1;
            SshBrowseButton.Text = "&Browse...";
            SshBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
            SshKeyDataGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            SshKeyDataGroup.Controls.Add(this.SshKeyDataText);
            SshKeyDataGroup.Location = new System.Drawing.Point(3, 55);
            SshKeyDataGroup.Name = "SshKeyDataGroup";
            SshKeyDataGroup.Size = new System.Drawing.Size(574, 232);
            SshKeyDataGroup.TabIndex = 1;
            SshKeyDataGroup.TabStop = false;
            SshKeyDataGroup.Text = "SSH Public Key Data";
            this.SshKeyDataText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.SshKeyDataText.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SshKeyDataText.Location = new System.Drawing.Point(6, 19);
            this.SshKeyDataText.Multiline = true;
            this.SshKeyDataText.Name = "SshKeyDataText";
            this.SshKeyDataText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.SshKeyDataText.Size = new System.Drawing.Size(562, 207);
            this.SshKeyDataText.TabIndex = 0;
            this.SshKeyDataText.ModifiedChanged += new System.EventHandler(OnSshKeyDataChanged);
            this.KeyFileTab.Controls.Add(KeyFileGroup);
            this.KeyFileTab.Controls.Add(KeyDataGroup);
            this.KeyFileTab.Location = new System.Drawing.Point(4, 22);
            this.KeyFileTab.Name = "KeyFileTab";
            this.KeyFileTab.Size = new System.Drawing.Size(580, 290);
            this.KeyFileTab.TabIndex = 6;
            this.KeyFileTab.Text = "Key File";
            KeyFileGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            KeyFileGroup.Controls.Add(KeyFileShowPasswordBox);
            KeyFileGroup.Controls.Add(KeyFileHintLabel);
            KeyFileGroup.Controls.Add(KeyFilePasswordLabel);
            KeyFileGroup.Controls.Add(KeyFilePasswordBox);
            KeyFileGroup.Controls.Add(this.KeyFileLabel);
            KeyFileGroup.Controls.Add(KeyFileOpenButton);
            KeyFileGroup.Controls.Add(this.KeyFilePathBox);
            KeyFileGroup.Controls.Add(KeyFileBrowseButton);
            KeyFileGroup.Location = new System.Drawing.Point(3, 3);
            KeyFileGroup.Name = "KeyFileGroup";
            KeyFileGroup.Size = new System.Drawing.Size(574, 105);
            KeyFileGroup.TabIndex = 0;
            KeyFileGroup.TabStop = false;
            KeyFileGroup.Text = "Key File";
            KeyFileShowPasswordBox.AutoSize = true;
            KeyFileShowPasswordBox.Location = new System.Drawing.Point(385, 79);
            KeyFileShowPasswordBox.Name = "KeyFileShowPasswordBox";
            KeyFileShowPasswordBox.Size = new System.Drawing.Size(102, 17);
            KeyFileShowPasswordBox.TabIndex = 3;
            KeyFileShowPasswordBox.Text = "S&how Password";
            KeyFileShowPasswordBox.UseVisualStyleBackColor = true;
            KeyFileShowPasswordBox.CheckedChanged += new System.EventHandler(OnShowPasswordChanged);
            KeyFileHintLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            KeyFileHintLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            KeyFileHintLabel.Location = new System.Drawing.Point(6, 16);
            KeyFileHintLabel.Name = "KeyFileHintLabel";
            KeyFileHintLabel.Size = new System.Drawing.Size(562, 26);
            KeyFileHintLabel.TabIndex = 6;
            KeyFileHintLabel.Text = "Use the Browse button below to select a private key file. Key files of all standard formats are supported including: PFX, PPK, OpenSSH, PEM, etc. After selecting a file enter the password (if any) and press Open to load the key.";
            KeyFilePasswordLabel.Location = new System.Drawing.Point(6, 80);
            KeyFilePasswordLabel.Name = "KeyFilePasswordLabel";
            KeyFilePasswordLabel.Size = new System.Drawing.Size(120, 13);
            KeyFilePasswordLabel.TabIndex = 3;
            KeyFilePasswordLabel.Text = "&Password (Optional):";
            KeyFilePasswordBox.Location = new System.Drawing.Point(132, 77);
            KeyFilePasswordBox.Name = "KeyFilePasswordBox";
            KeyFilePasswordBox.Size = new System.Drawing.Size(200, 20);
            KeyFilePasswordBox.TabIndex = 2;
            KeyFilePasswordBox.UseSystemPasswordChar = true;
            this.KeyFileLabel.Location = new System.Drawing.Point(6, 51);
            this.KeyFileLabel.Name = "KeyFileLabel";
            this.KeyFileLabel.Size = new System.Drawing.Size(120, 13);
            this.KeyFileLabel.TabIndex = 0;
            this.KeyFileLabel.Text = "&File Location:";
            KeyFileOpenButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            KeyFileOpenButton.Location = new System.Drawing.Point(493, 75);
            KeyFileOpenButton.Name = "KeyFileOpenButton";
            KeyFileOpenButton.Size = new System.Drawing.Size(75, 23);
            KeyFileOpenButton.TabIndex = 4;
            KeyFileOpenButton.Text = "Op&en";
            KeyFileOpenButton.Click += new System.EventHandler(OnOpenClick);
            this.KeyFilePathBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.KeyFilePathBox.Location = new System.Drawing.Point(132, 48);
            this.KeyFilePathBox.Name = "KeyFilePathBox";
            this.KeyFilePathBox.Size = new System.Drawing.Size(355, 20);
            this.KeyFilePathBox.TabIndex = 0;
            this.KeyFilePathBox.TextChanged += new System.EventHandler(OnKeyFilePathChanged);
            KeyFileBrowseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            KeyFileBrowseButton.Location = new System.Drawing.Point(493, 46);
            KeyFileBrowseButton.Name = "KeyFileBrowseButton";
            KeyFileBrowseButton.Size = new System.Drawing.Size(75, 23);
            KeyFileBrowseButton.TabIndex = 1;
            KeyFileBrowseButton.Text = "&Browse...";
            KeyFileBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
            KeyDataGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            KeyDataGroup.Controls.Add(KeyFormatLabel);
            KeyDataGroup.Controls.Add(KeyFormatBox);
            KeyDataGroup.Controls.Add(KeyDataText);
            KeyDataGroup.Location = new System.Drawing.Point(3, 114);
            KeyDataGroup.Name = "KeyDataGroup";
            KeyDataGroup.Size = new System.Drawing.Size(574, 173);
            KeyDataGroup.TabIndex = 1;
            KeyDataGroup.TabStop = false;
            KeyDataGroup.Text = "Key Data";
            KeyFormatLabel.Location = new System.Drawing.Point(6, 16);
            KeyFormatLabel.Name = "KeyFormatLabel";
            KeyFormatLabel.Size = new System.Drawing.Size(120, 13);
            KeyFormatLabel.TabIndex = 1;
            KeyFormatLabel.Text = "Key Format :";
            KeyFormatBox.Location = new System.Drawing.Point(132, 13);
            KeyFormatBox.Name = "KeyFormatBox";
            KeyFormatBox.ReadOnly = true;
            KeyFormatBox.Size = new System.Drawing.Size(200, 20);
            KeyFormatBox.TabIndex = 2;
            KeyDataText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            KeyDataText.Font = new System.Drawing.Font("Courier New", 8.25F);
            KeyDataText.Location = new System.Drawing.Point(6, 39);
            KeyDataText.Multiline = true;
            KeyDataText.Name = "KeyDataText";
            KeyDataText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            KeyDataText.Size = new System.Drawing.Size(562, 128);
            KeyDataText.TabIndex = 4;
            this.SecurityKeyTab.Controls.Add(this.Pkcs11Group);
            this.SecurityKeyTab.Controls.Add(this.Pkcs11CertsGroup);
            this.SecurityKeyTab.Location = new System.Drawing.Point(4, 22);
            this.SecurityKeyTab.Name = "SecurityKeyTab";
            this.SecurityKeyTab.Size = new System.Drawing.Size(580, 290);
            this.SecurityKeyTab.TabIndex = 6;
            this.SecurityKeyTab.Text = "Security Key";
            this.Pkcs11Group.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.Pkcs11Group.Controls.Add(this.Pkcs11LibraryLabel);
            this.Pkcs11Group.Controls.Add(Pkcs11LibraryBox);
            this.Pkcs11Group.Controls.Add(this.Pkcs11BrowseButton);
            this.Pkcs11Group.Controls.Add(this.Pkcs11SecurityKeyLabel);
            this.Pkcs11Group.Controls.Add(SecurityKeyCombo);
            this.Pkcs11Group.Controls.Add(this.PinLabel);
            this.Pkcs11Group.Controls.Add(PinBox);
            this.Pkcs11Group.Controls.Add(this.Pkcs11OpenButton);
            this.Pkcs11Group.Location = new System.Drawing.Point(3, 3);
            this.Pkcs11Group.Name = "Pkcs11Group";
            this.Pkcs11Group.Size = new System.Drawing.Size(574, 105);
            this.Pkcs11Group.TabIndex = 0;
            this.Pkcs11Group.TabStop = false;
            this.Pkcs11Group.Text = "Security Key";
            this.Pkcs11LibraryLabel.Location = new System.Drawing.Point(6, 21);
            this.Pkcs11LibraryLabel.Name = "Pkcs11LibraryLabel";
            this.Pkcs11LibraryLabel.Size = new System.Drawing.Size(130, 13);
            this.Pkcs11LibraryLabel.TabIndex = 0;
            this.Pkcs11LibraryLabel.Text = "PKCS#11 &Library:";
            Pkcs11LibraryBox.Location = new System.Drawing.Point(140, 18);
            Pkcs11LibraryBox.Name = "Pkcs11LibraryBox";
            Pkcs11LibraryBox.Size = new System.Drawing.Size(347, 20);
            Pkcs11LibraryBox.TabIndex = 1;
            Pkcs11LibraryBox.TextChanged += new System.EventHandler(OnPkcs11PathChanged);
            this.Pkcs11BrowseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.Pkcs11BrowseButton.Location = new System.Drawing.Point(493, 16);
            this.Pkcs11BrowseButton.Name = "Pkcs11BrowseButton";
            this.Pkcs11BrowseButton.Size = new System.Drawing.Size(75, 23);
            this.Pkcs11BrowseButton.TabIndex = 2;
            this.Pkcs11BrowseButton.Text = "&Browse...";
            this.Pkcs11BrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
            this.Pkcs11SecurityKeyLabel.Location = new System.Drawing.Point(6, 51);
            this.Pkcs11SecurityKeyLabel.Name = "Pkcs11SecurityKeyLabel";
            this.Pkcs11SecurityKeyLabel.Size = new System.Drawing.Size(130, 13);
            this.Pkcs11SecurityKeyLabel.TabIndex = 0;
            this.Pkcs11SecurityKeyLabel.Text = "Security Key (PKCS #11)";
            SecurityKeyCombo.Location = new System.Drawing.Point(140, 48);
            SecurityKeyCombo.Name = "SecurityKeyCombo";
            SecurityKeyCombo.Size = new System.Drawing.Size(347, 20);
            SecurityKeyCombo.TabIndex = 1;
            SecurityKeyCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            SecurityKeyCombo.Items.Add("(No security key found)");
            SecurityKeyCombo.SelectedIndex = 0;
            SecurityKeyCombo.Enabled = false;
            this.PinLabel.Location = new System.Drawing.Point(6, 81);
            this.PinLabel.Name = "PinLabel";
            this.PinLabel.Size = new System.Drawing.Size(130, 13);
            this.PinLabel.TabIndex = 0;
            this.PinLabel.Text = "&PIN:";
            PinBox.Location = new System.Drawing.Point(140, 78);
            PinBox.Name = "PinBox";
            PinBox.Size = new System.Drawing.Size(347, 20);
            PinBox.UseSystemPasswordChar = true;
            PinBox.TabIndex = 1;
            PinBox.Enabled = false;
            this.Pkcs11OpenButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.Pkcs11OpenButton.Location = new System.Drawing.Point(493, 76);
            this.Pkcs11OpenButton.Name = "bBrowsePKCS11Lib";
            this.Pkcs11OpenButton.Size = new System.Drawing.Size(75, 23);
            this.Pkcs11OpenButton.TabIndex = 2;
            this.Pkcs11OpenButton.Text = "&Open";
            this.Pkcs11OpenButton.Enabled = false;
            this.Pkcs11OpenButton.Click += new System.EventHandler(OnPkcs11OpenClick);
            this.Pkcs11CertsGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.Pkcs11CertsGroup.Controls.Add(Pkcs11CertList);
            this.Pkcs11CertsGroup.Location = new System.Drawing.Point(3, 110);
            this.Pkcs11CertsGroup.Name = "gbSecurityKeyData";
            this.Pkcs11CertsGroup.Size = new System.Drawing.Size(574, 184);
            this.Pkcs11CertsGroup.TabIndex = 1;
            this.Pkcs11CertsGroup.TabStop = false;
            this.Pkcs11CertsGroup.Text = "Certificates";
            Pkcs11CertList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            Pkcs11CertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.Pkcs11IssuedToHeader, Pkcs11IssuedByHeader, this.Pkcs11ExpiryHeader, Pkcs11ThumbprintHeader });
            Pkcs11CertList.FullRowSelect = true;
            Pkcs11CertList.HideSelection = false;
            Pkcs11CertList.Location = new System.Drawing.Point(6, 19);
            Pkcs11CertList.MultiSelect = false;
            Pkcs11CertList.Name = "Pkcs11CertList";
            Pkcs11CertList.Size = new System.Drawing.Size(562, 156);
            Pkcs11CertList.TabIndex = 0;
            Pkcs11CertList.UseCompatibleStateImageBehavior = false;
            Pkcs11CertList.View = System.Windows.Forms.View.Details;
            Pkcs11CertList.Click += new System.EventHandler(OnCertificateListClick);
            this.Pkcs11IssuedToHeader.Text = "Issued To";
            this.Pkcs11IssuedToHeader.Width = 178;
            Pkcs11IssuedByHeader.Text = "Issued By";
            Pkcs11IssuedByHeader.Width = 178;
            this.Pkcs11ExpiryHeader.Text = "Expiration Date";
            this.Pkcs11ExpiryHeader.Width = 85;
            Pkcs11ThumbprintHeader.Text = "Thumbprint";
            Pkcs11ThumbprintHeader.Width = 120;
            AcceptButton = OkButton;
            CancelButton = this.ButtonCancel;
            ClientSize = new System.Drawing.Size(612, 369);
            this.Controls.Add(MainTabs);
            this.Controls.Add(OkButton);
            this.Controls.Add(this.ClearButton);
            this.Controls.Add(this.ButtonCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "KeySelectorForm";
            StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select a Public Key or Certificate";
            MainTabs.ResumeLayout(false);
            StoreTab.ResumeLayout(false);
            this.SystemCertsGroup.ResumeLayout(false);
            SystemStoreGroup.ResumeLayout(false);
            UserTab.ResumeLayout(false);
            this.UserAccountGroup.ResumeLayout(false);
            this.UserCertsGroup.ResumeLayout(false);
            this.UserStoreGroup.ResumeLayout(false);
            PfxTab.ResumeLayout(false);
            PfxCertsGroup.ResumeLayout(false);
            this.PfxFileGroup.ResumeLayout(false);
            this.PfxFileGroup.PerformLayout();
            PemTab.ResumeLayout(false);
            PemFileGroup.ResumeLayout(false);
            PemFileGroup.PerformLayout();
            PemKeyGroup.ResumeLayout(false);
            PemKeyGroup.PerformLayout();
            PpkTab.ResumeLayout(false);
            this.PpkFileGroup.ResumeLayout(false);
            this.PpkFileGroup.PerformLayout();
            PpkPemKeyGroup.ResumeLayout(false);
            PpkPemKeyGroup.PerformLayout();
            this.PublicKeyTab.ResumeLayout(false);
            PublicKeyDataGroup.ResumeLayout(false);
            PublicKeyDataGroup.PerformLayout();
            PublicKeyGroup.ResumeLayout(false);
            PublicKeyGroup.PerformLayout();
            this.SshTab.ResumeLayout(false);
            SshPublicKeyGroup.ResumeLayout(false);
            SshPublicKeyGroup.PerformLayout();
            SshKeyDataGroup.ResumeLayout(false);
            SshKeyDataGroup.PerformLayout();
            this.KeyFileTab.ResumeLayout(false);
            KeyFileGroup.ResumeLayout(false);
            KeyFileGroup.PerformLayout();
            KeyDataGroup.ResumeLayout(false);
            KeyDataGroup.PerformLayout();
            this.SecurityKeyTab.ResumeLayout(false);
            this.Pkcs11Group.ResumeLayout(false);
            this.Pkcs11Group.PerformLayout();
            this.Pkcs11CertsGroup.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Empties the selections in the store and PFX lists and the path boxes of the file tabs.
        /// Each path change raises that box's TextChanged handler, which also clears the matching
        /// password and key text.
        /// </summary>
        private void OnClearClick(object sender, System.EventArgs e) {
            SystemCertList.SelectedItems.Clear();
            UserCertList.SelectedItems.Clear();
            PfxCertList.SelectedItems.Clear();
            System.Windows.Forms.TextBox pfxPath = PfxPathBox;
            System.Windows.Forms.TextBox pemPath = PemPathBox;
            PpkPathBox.Text = this.KeyFilePathBox.Text = "";
            pemPath.Text = pfxPath.Text = "";
            // Every tab's Tag is cleared, the Security Key tab's included, so UpdateButtons finds
            // no key afterwards.
            for (int index = 0; index < MainTabs.TabCount; index++) MainTabs.TabPages[index].Tag = null;
            UpdateButtons();
        }
        /// <summary>
        /// OK already carries DialogResult.OK and would close the dialog. When no key is loaded
        /// yet, the handler first runs the Open action of the visible file tab, and sets
        /// DialogResult to None to keep the dialog open if that still produces no key.
        /// </summary>
        private void OnOkClick(object sender, System.EventArgs e) {
            if (currentKey == null) {
                if (MainTabs.SelectedTab == PfxTab) {
                    OnOpenClick(PfxOpenButton, null);
                } else if (MainTabs.SelectedTab == PemTab) {
                    OnOpenClick(PemOpenButton, null);
                } else if (MainTabs.SelectedTab == PpkTab) {
                    OnOpenClick(this.PpkOpenButton, null);
                } else if (MainTabs.SelectedTab == this.PublicKeyTab) {
                    OnOpenClick(PublicKeyOpenButton, null);
                } else if (MainTabs.SelectedTab == this.SshTab) {
                    OnOpenClick(this.SshOpenButton, null);
                } else if (MainTabs.SelectedTab == this.KeyFileTab) {
                    OnOpenClick(KeyFileOpenButton, null);
                } else if (MainTabs.SelectedTab == this.SecurityKeyTab) {
                    this.DialogResult = System.Windows.Forms.DialogResult.None;
                    return;
                }
                // OnOpenClick shows its own errors and leaves the Tag unset, so currentKey is
                // still null here after a failed open; store tabs with no selected row also end up
                // here.
                if (currentKey == null) {
                    this.DialogResult = System.Windows.Forms.DialogResult.None;
                    return;
                }
            }
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }
        /// <summary>
        /// async void event handler. It refills a store tab's combo each time that tab is shown and
        /// reselects the key remembered in the tab's Tag; the PFX list is only reselected, not
        /// reloaded.
        /// </summary>
        private async void OnSelectedTabChanged(object sender, System.EventArgs e) {
            if (DesignMode) {
                return;
            }
            if (MainTabs.SelectedTab == StoreTab) {
                // Filling the combo moves SelectedIndex from -1 to 0, which raises
                // OnSystemStoreChanged and lists the first store, so the rows exist when
                // SelectCertificate searches them.
                await PopulateStoresAsync(1, SystemStoreCombo);
                SelectCertificate(SystemCertList, StoreTab.Tag as CertificateHandle);
            }
            else if (MainTabs.SelectedTab == UserTab) {
                await LoadUserNameAsync();
                SelectCertificate(UserCertList, UserTab.Tag as CertificateHandle);
            }
            else if (MainTabs.SelectedTab == PfxTab) {
                SelectCertificate(PfxCertList, PfxTab.Tag as CertificateHandle);
            }
            UpdateButtons();
        }
        void IStoreEvents.t(byte[] data, string subject, string issuer, string serial, int first, int second) {
        }
        /// <summary>
        /// Called once for each certificate the service reports during LoadCertificates. When
        /// privateKeyOnly is set, certificates without a private key are skipped. When D() returns
        /// 20, the value OnPkcs11OpenClick passes to g(), the certificate bytes take the place of
        /// U() as the second constructor argument.
        /// </summary>
        void IStoreEvents.b(byte[] certificate, string subject, string issuer, string thumbprint, bool hasPrivateKey) {
            if (!privateKeyOnly || hasPrivateKey) {
                if (this.storeService.D() == 20) {
                    entries.Add(new CertificateEntry(this.storeService.D(), certificate, this.storeService.n(), certificate));
                } else {
                    entries.Add(new CertificateEntry(this.storeService.D(), this.storeService.U(), this.storeService.n(), certificate));
                }
            }
        }
        /// <summary>
        /// These callbacks do nothing in this form.
        /// </summary>
        void IStoreEvents.K(string text, int first, string value, int second) {
        }
        void IStoreEvents.FireError(int code, string description) {
        }
        /// <summary>
        /// Collects store names for PopulateStoresAsync, which copies them into the combo.
        /// </summary>
        void IStoreEvents.J(string storeName) {
            storeNames.Add(storeName);
        }
        void IStoreEvents.V(int level, string message, string type) {
        }
        /// <summary>
        /// Returns the key from the last UpdateButtons call; it is null when the visible tab holds
        /// no key.
        /// </summary>
        protected CertificateHandle GetCurrentKey() {
            return currentKey;
        }
        /// <summary>
        /// Shows the tab that matches key.n(), lets OnSelectedTabChanged fill it, and then loads
        /// the key into it. A null key shows the System Store tab. A value with no case, such as
        /// the 99 used for the Key File tab, leaves the current tab in place and loads nothing.
        /// Exceptions are shown in a message box, not rethrown.
        /// </summary>
        protected void SetCurrentKey(CertificateHandle key) {
            try {
                if (key != null) {
                    switch (key.n()) {
                        case 0: MainTabs.SelectedTab = UserTab; break;
                        case 1: MainTabs.SelectedTab = StoreTab; break;
                        case 2: MainTabs.SelectedTab = PfxTab; break;
                        case 6: MainTabs.SelectedTab = PemTab; break;
                        case 14: MainTabs.SelectedTab = PpkTab; break;
                        case 8: case 9: MainTabs.SelectedTab = this.PublicKeyTab; break;
                        case 10: case 13: MainTabs.SelectedTab = this.SshTab; break;
                        case 20: MainTabs.SelectedTab = this.SecurityKeyTab; break;
                    }
                } else {
                    MainTabs.SelectedTab = StoreTab;
                }
                // The awaited store methods finish synchronously, so the lists are filled before
                // this call returns and before the second switch looks for the key in them.
                OnSelectedTabChanged(null, null);
                if (key != null) {
                    switch (key.n()) {
                        case 0: this.SelectCertificate(UserCertList, key); break;
                        case 1: this.SelectCertificate(SystemCertList, key); break;
                        case 2: this.LoadPfxKey(key); break;
                        case 6: LoadPemKey(key); break;
                        case 14: LoadPpkKey(key); break;
                        case 8: case 9: this.LoadPublicKey(key); break;
                        case 10: case 13: this.LoadSshKey(key); break;
                        case 20: this.LoadSecurityKey(key); break;
                    }
                }
            } catch (System.Exception ex) {
                System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Reloading Certificate", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }
        private async System.Threading.Tasks.Task LoadUserNameAsync() {
            string domain = System.Environment.UserDomainName;
            string user = System.Environment.UserName;
            if (domain.Length > 0) {
                CurrentUserLabel.Text = domain + "\\" + user;
            } else {
                CurrentUserLabel.Text = user;
            }
            await PopulateStoresAsync(0, UserStoreCombo);
        }
        /// <summary>
        /// Declared async but contains no await, so it runs to the end synchronously on the UI
        /// thread and blocks on the service call. Only types 0 and 1 list anything; any other value
        /// leaves the combo empty.
        /// </summary>
        private async System.Threading.Tasks.Task PopulateStoresAsync(int storeType, System.Windows.Forms.ComboBox combo) {
            storeNames.Clear();
            combo.Items.Clear();
            this.storeService.g(storeType);
            switch (storeType) {
                case 0: ListUserStores(); break;
                case 1: ListSystemStores(); break;
            }
            foreach (string storeName in storeNames) {
                combo.Items.Add(storeName);
            }
            // With no store names, SelectedIndex stays at -1, no store change event fires, and the
            // certificate list keeps its previous rows.
            if (combo.Items.Count > 0) {
                combo.SelectedIndex = 0;
            }
            storeNames.Clear();
        }
        /// <summary>
        /// Shared setup before LoadCertificates on the store and PFX lists: type, then password,
        /// then the store name converted by ByteSegmentFactory.FS.
        /// </summary>
        private void ConfigureStore(int storeType, string store, string password) {
            this.storeService.g(storeType);
            this.storeService.n(password);
            this.storeService.v(ByteSegmentFactory.FS(store));
        }
        /// <summary>
        /// Runs both when PopulateStoresAsync selects the first entry and when the user picks a
        /// store; stores are opened with an empty password.
        /// </summary>
        private void OnUserStoreChanged(object sender, System.EventArgs e) {
            this.ConfigureStore(0, (string)((System.Windows.Forms.ComboBox)sender).SelectedItem, "");
            ListCertificates(UserCertList);
        }
        private void OnSystemStoreChanged(object sender, System.EventArgs e) {
            this.ConfigureStore(1, (string)((System.Windows.Forms.ComboBox)sender).SelectedItem, "");
            ListCertificates(SystemCertList);
        }
        /// <summary>
        /// Clears the list and entries, runs LoadCertificates to fill entries through the b
        /// callback, then adds one row per entry with columns Issued To, Issued By, Expiration Date
        /// and Thumbprint (from B()). Each entry goes in the row's Tag, where the click and select
        /// handlers read it back.
        /// </summary>
        private void ListCertificates(System.Windows.Forms.ListView list) {
            list.Items.Clear();
            list.Focus();
            entries.Clear();
            LoadCertificates();
            foreach (CertificateEntry entry in entries) {
                // Example: with singlePfxCertificate set and three entries, the PFX list gets the
                // first row and stops; other lists still get all three.
                if (singlePfxCertificate && list == PfxCertList && list.Items.Count > 0) {
                    break;
                }
                System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem();
                // A row whose fields throw, such as an expiry date FormatDate cannot parse, is
                // skipped and the remaining entries are still listed.
                try {
                    if (reverseNames) {
                        item.Text = this.ReverseDistinguishedName(entry.t());
                        item.SubItems.Add(this.ReverseDistinguishedName(entry.E()));
                    } else {
                        item.Text = entry.t();
                        item.SubItems.Add(entry.E());
                    }
                    item.SubItems.Add(FormatDate(entry.a()));
                    item.SubItems.Add(entry.B());
                    item.Tag = entry;
                    list.Items.Add(item);
                } catch (System.Exception) {
                }
            }
            // Leaves entries empty for the next callback run.
            entries.Clear();
        }
        /// <summary>
        /// Splits a distinguished name at its top-level commas and joins the parts in reverse order
        /// with ", ". Example: "CN=Test, O=Org, C=US" gives the parts [CN=Test, O=Org, C=US] and
        /// the result "C=US, O=Org, CN=Test". An empty name returns "".
        /// </summary>
        private string ReverseDistinguishedName(string name) {
            string result = "";
            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            while (name.Length > 0) {
                bool quoted = false;
                bool split = false;
                for (int index = 0; index < name.Length; index++) {
                    char current = name[index];
                    if (current == '\\') {
                        // Skips the character after a backslash, so an escaped comma never splits.
                        index++;
                    } else if (quoted) {
                        // Inside double quotes only the closing quote matters; for example
                        // 'CN=Test, O="A, B"' gives 'O="A, B", CN=Test'.
                        if (current == '"') {
                            quoted = false;
                        }
                    } else if (current == '"') {
                        quoted = true;
                    } else if (current == ',') {
                        split = true;
                        parts.Add(name.Substring(0, index));
                        // The part keeps everything before the comma, while TrimStart drops the
                        // space after it so the next part starts clean.
                        name = name.Substring(index + 1).TrimStart();
                        break;
                    }
                }
                // With no unquoted comma left, the rest of the name is the last part and the outer
                // loop ends.
                if (!split) {
                    parts.Add(name);
                    name = "";
                }
            }
            for (int index = parts.Count - 1; index >= 0; index--) {
                if (result.Length > 0) result += ", ";
                result += parts[index];
            }
            return result;
        }
        /// <summary>
        /// Handles clicks on all four certificate lists; the sender decides which tab's Tag
        /// receives the choice. The Tag is cleared first, so a click on empty space or a failed
        /// load leaves that tab without a key.
        /// </summary>
        private void OnCertificateListClick(object sender, System.EventArgs e) {
            System.Windows.Forms.ListView list = sender as System.Windows.Forms.ListView;
            System.Windows.Forms.TabPage tab = null;
            if (list == SystemCertList) tab = StoreTab;
            if (list == UserCertList) tab = UserTab;
            if (list == PfxCertList) tab = PfxTab;
            if (list == Pkcs11CertList) tab = this.SecurityKeyTab;
            tab.Tag = null;
            try {
                if (list != null && list.SelectedItems.Count > 0) {
                    if (list.SelectedItems[0].Tag is CertificateEntry) {
                        // The entry's handle goes to storeService.E before it is stored, so if
                        // that call throws the Tag stays null and the error is shown.
                        CertificateHandle key = ((CertificateEntry)list.SelectedItems[0].Tag).F();
                        this.storeService.E(key);
                        tab.Tag = key;
                    }
                }
            } catch (System.Exception ex) {
                System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Loading Certificate", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
            UpdateButtons();
        }
        /// <summary>
        /// Reselects a remembered key by comparing en() and VG() on each row's handle; the first
        /// match is highlighted and its own handle replaces the Tag. With no match the Tag keeps
        /// the passed key, so OK stays enabled although no row is highlighted. Callers pass only
        /// the system, user or PFX list.
        /// </summary>
        private void SelectCertificate(System.Windows.Forms.ListView list, CertificateHandle key) {
            list.SelectedItems.Clear();
            list.Focus();
            System.Windows.Forms.TabPage tab = null;
            if (list == SystemCertList) tab = StoreTab;
            if (list == UserCertList) tab = UserTab;
            if (list == PfxCertList) tab = PfxTab;
            tab.Tag = key;
            if (key == null) {
                list.SelectedIndices.Clear();
                UpdateButtons();
            } else {
                foreach (System.Windows.Forms.ListViewItem item in list.Items) {
                    CertificateHandle candidate = ((CertificateEntry)item.Tag).F();
                    if (candidate.en() == key.en() && candidate.VG() == key.VG()) {
                        item.Selected = true;
                        item.Focused = true;
                        tab.Tag = candidate;
                        break;
                    }
                }
                UpdateButtons();
            }
        }
        /// <summary>
        /// Maps each Browse button to a file filter and a path box. Only a PFX browse goes on to
        /// open the file, and it does so through the password loop in OnOpenClick. Any other sender
        /// falls through to the PEM branches, whose filter depends on privateKeyOnly.
        /// </summary>
        private void OnBrowseClick(object sender, System.EventArgs e) {
            if (sender == PfxBrowseButton) {
                if (this.BrowseForFile(PfxPathBox, "PFX Files (*.pfx;*.p12)|*.pfx;*.p12")) {
                    OnOpenClick(PfxBrowseButton, e);
                }
            } else if (sender == PublicKeyBrowseButton) {
                this.BrowseForFile(PublicKeyPathBox, "Certificate Files (*.cer;*.der)|*.cer;*.der");
            } else if (sender == SshBrowseButton) {
                this.BrowseForFile(this.SshPathBox, "SSH Public Key Files (*)|*");
            } else if (sender == this.PpkBrowseButton) {
                this.BrowseForFile(PpkPathBox, "PuTTY Private Key Files (*.ppk)|*.ppk");
            } else if (sender == this.Pkcs11BrowseButton) {
                this.BrowseForFile(Pkcs11LibraryBox, "PKCS#11 Library (*.dll)|*.dll");
            } else if (sender == KeyFileBrowseButton) {
                ShowFileDialog(this.KeyFilePathBox, "All Files (*.*)|*.*|PFX Files (*.pfx;*.p12)|*.pfx;*.p12|PuTTY Private Key Files (*.ppk)|*.ppk|Private Key Files (*.pem;*.priv)|*.pem;*.priv", false);
            } else if (privateKeyOnly) {
                this.BrowseForFile(PemPathBox, "Private Key Files (*.pem;*.priv)|*.pem;*.priv");
            } else {
                this.BrowseForFile(PemPathBox, "Public Key Files (*.pem;*.pub)|*.pem;*.pub|Private Key Files (*.priv)|*.priv");
            }
        }
        /// <summary>
        /// Always adds an All Files choice after the given filter.
        /// </summary>
        private bool BrowseForFile(System.Windows.Forms.TextBox target, string filter) {
            return ShowFileDialog(target, filter, true);
        }
        /// <summary>
        /// Writes the path and returns true only when the user confirms. Writing target.Text raises
        /// that box's TextChanged handler, which drops the tab's loaded key.
        /// </summary>
        private bool ShowFileDialog(System.Windows.Forms.TextBox target, string filter, bool appendAllFiles) {
            if (appendAllFiles) KeyFileDialog.Filter = filter + "|All Files (*.*)|*.*";
            if (KeyFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                target.Text = KeyFileDialog.FileName;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes path and password, lists the file's certificates, and selects the row matching
        /// key. The path is written first: if it changes, OnPfxPathChanged clears the password box
        /// and the list, so the password must be set after it.
        /// </summary>
        private void LoadPfxKey(CertificateHandle key) {
            PfxPathBox.Text = ByteSegmentFactory.FU(key.A());
            PfxPasswordBox.Text = key.M();
            this.ConfigureStore(2, PfxPathBox.Text, PfxPasswordBox.Text);
            ListCertificates(PfxCertList);
            this.SelectCertificate(PfxCertList, key);
            UpdateButtons();
        }
        /// <summary>
        /// The path goes first for the same reason as in LoadPfxKey, since OnPemPathChanged clears
        /// the password and key text. The text box shows eZ(), followed on a new line by ee()
        /// decoded through FU when that is non-empty.
        /// </summary>
        private void LoadPemKey(CertificateHandle key) {
            PemPathBox.Text = ByteSegmentFactory.FU(key.A());
            PemPasswordBox.Text = key.M();
            PemKeyText.Text = key.eZ();
            string publicKey = ByteSegmentFactory.FU(key.ee());
            if (publicKey.Length > 0) {
                System.Windows.Forms.TextBox box = PemKeyText;
                box.Text = box.Text + "\r\n" + publicKey;
            }
            // No list is involved here; the Tag alone holds the key.
            PemTab.Tag = key;
            UpdateButtons();
        }
        /// <summary>
        /// Same steps as LoadPemKey, applied to the PPK tab's controls.
        /// </summary>
        private void LoadPpkKey(CertificateHandle key) {
            PpkPathBox.Text = ByteSegmentFactory.FU(key.A());
            PpkPasswordBox.Text = key.M();
            PpkPemKeyText.Text = key.eZ();
            string publicKey = ByteSegmentFactory.FU(key.ee());
            if (publicKey.Length > 0) {
                System.Windows.Forms.TextBox box = PpkPemKeyText;
                box.Text = box.Text + "\r\n" + publicKey;
            }
            PpkTab.Tag = key;
            UpdateButtons();
        }
        /// <summary>
        /// ModifiedChanged fires when Modified flips. Checking Modified means only user edits are
        /// parsed, because LoadPublicKey sets Modified back to false and that second event stops
        /// here. Clearing the text removes the tab's key.
        /// </summary>
        private void OnPublicKeyDataChanged(object sender, System.EventArgs e) {
            if (PublicKeyDataText.Modified) {
                try {
                    string text = PublicKeyDataText.Text;
                    if (text.Length == 0) {
                        this.LoadPublicKey(null);
                    } else {
                        this.LoadPublicKey(new CertificateHandle(ByteSegmentFactory.FS(text)));
                    }
                } catch (System.Exception ex) {
                    System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Parsing Public Key Data", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
            }
        }
        /// <summary>
        /// When n() is 8, the path box gets FU(A()) and the data box FU(ee()). For any other value,
        /// the path box is cleared and the data box shows FU(A()). A null key empties both boxes.
        /// </summary>
        private void LoadPublicKey(CertificateHandle key) {
            if (key != null) {
                if (key.n() == 8) {
                    PublicKeyPathBox.Text = ByteSegmentFactory.FU(key.A());
                    PublicKeyDataText.Text = ByteSegmentFactory.FU(key.ee());
                } else {
                    PublicKeyPathBox.Text = "";
                    PublicKeyDataText.Text = ByteSegmentFactory.FU(key.A());
                }
            } else {
                PublicKeyPathBox.Text = "";
                PublicKeyDataText.Text = "";
            }
            // Reset after the program writes the text, so OnPublicKeyDataChanged treats the next
            // keystroke as a fresh edit.
            PublicKeyDataText.Modified = false;
            this.PublicKeyTab.Tag = key;
            UpdateButtons();
        }
        /// <summary>
        /// Same pattern as OnPublicKeyDataChanged. Pasted data is built with code 10, while Open
        /// uses 13; SetCurrentKey sends both values to the SSH tab.
        /// </summary>
        private void OnSshKeyDataChanged(object sender, System.EventArgs e) {
            if (this.SshKeyDataText.Modified) {
                try {
                    string text = this.SshKeyDataText.Text;
                    if (text.Length == 0) {
                        this.LoadSshKey(null);
                    } else {
                        this.LoadSshKey(new CertificateHandle(10, ByteSegmentFactory.FS(text), "", "*"));
                    }
                } catch (System.Exception ex) {
                    System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Parsing SSH Public Key Data", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
            }
        }
        /// <summary>
        /// Only the data box is written; SshPathBox keeps whatever was typed there.
        /// </summary>
        private void LoadSshKey(CertificateHandle key) {
            if (key != null) {
                this.SshKeyDataText.Text = ByteSegmentFactory.FU(key.ee());
            } else {
                this.SshKeyDataText.Text = "";
            }
            this.SshKeyDataText.Modified = false;
            this.SshTab.Tag = key;
            UpdateButtons();
        }
        /// <summary>
        /// The branch follows the n() of the returned handle, not the 99 it was built with. For 2,
        /// the box shows a summary built from eM(), en() and eK(); otherwise it shows eZ() plus any
        /// ee() text. The format box reads PFX, PEM or PPK for 2, 6 or 14; other values leave it as
        /// OnKeyFilePathChanged cleared it.
        /// </summary>
        private void LoadKeyFile(CertificateHandle key) {
            int keyType = key.n();
            this.KeyFilePathBox.Text = ByteSegmentFactory.FU(key.A());
            KeyFilePasswordBox.Text = key.M();
            if (keyType == 2) {
                KeyDataText.Text = "Certificate Details: \r\n  Subject: " + key.eM() + "\r\n  Issuer: " + key.en() + "\r\n  Exp Date: " + key.eK() + "\r\n\r\nNote: If your PFX file contains multiple certificates use the PFX tab to select the desired certificate.";
            } else {
                KeyDataText.Text = key.eZ();
                string publicKey = ByteSegmentFactory.FU(key.ee());
                if (publicKey.Length > 0) {
                    System.Windows.Forms.TextBox box = KeyDataText;
                    box.Text = box.Text + "\r\n" + publicKey;
                }
            }
            if (keyType == 2) {
                KeyFormatBox.Text = "PFX";
            } else if (keyType == 6) {
                KeyFormatBox.Text = "PEM";
            } else if (keyType == 14) {
                KeyFormatBox.Text = "PPK";
            }
            this.KeyFileTab.Tag = key;
            UpdateButtons();
        }
        /// <summary>
        /// Rebuilds a PKCS#11 choice from a saved handle. A() is hex-encoded and sent with M() in a
        /// PKCS11ParseStore command; in the ';'-separated reply, field 0 is the library path and
        /// field 1 the slot id. The slots are rescanned, the matching slot and the certificate
        /// whose Thumbprint column equals VB() are selected, and any mismatch ends in one message
        /// box.
        /// </summary>
        private void LoadSecurityKey(CertificateHandle key) {
            try {
                bool slotFound = false;
                bool certificateFound = false;
                byte[] store = key.A();
                var hex = new System.Text.StringBuilder(store.Length * 2);
                for (int index = 0; index < store.Length; index++) {
                    // High nibble first, in uppercase: byte 0x3A gives 3 + 0x30 = '3', then 10 -
                    // 10 + 0x41 = 'A', so the result is "3A".
                    byte nibble = (byte)(store[index] >> 4);
                    hex.Append((char)((nibble > 9) ? nibble - 10 + 0x41 : nibble + 0x30));
                    nibble = (byte)(store[index] & 0xF);
                    hex.Append((char)((nibble > 9) ? nibble - 10 + 0x41 : nibble + 0x30));
                }
                string parsed = SendConfig("PKCS11ParseStore=" + hex.ToString() + ";" + key.M());
                string[] parts = parsed.Split(';');
                // Setting this text raises OnPkcs11PathChanged, which sends PKCS11DllPath when the
                // file exists; that happens before ListSlots runs below.
                Pkcs11LibraryBox.Text = parts[0];
                FillSecurityKeys(ListSlots());
                for (int slot = 0; slot < SecurityKeyCombo.Items.Count; slot++) {
                    string item = SecurityKeyCombo.Items[slot] as string;
                    // Combo entries come from FormatSlot, so the text before the first ':' is the
                    // slot id.
                    int separator = item.IndexOf(":");
                    string slotId = item.Substring(0, separator);
                    if (slotId == parts[1]) {
                        SecurityKeyCombo.SelectedIndex = slot;
                        slotFound = true;
                        break;
                    }
                }
                if (!slotFound) throw new System.Exception("PKCS11 Slot doesn't match");
                PinBox.Text = key.M();
                // OnPkcs11OpenClick reports its own errors and does not throw; an empty list then
                // surfaces as the certificate mismatch below.
                OnPkcs11OpenClick(null, null);
                for (int index = 0; index < Pkcs11CertList.Items.Count; index++) {
                    System.Windows.Forms.ListViewItem item = Pkcs11CertList.Items[index];
                    if (item.SubItems[3].Text == key.VB()) {
                        Pkcs11CertList.SelectedIndices.Clear();
                        Pkcs11CertList.SelectedIndices.Add(index);
                        // Selecting the row in code raises no Click, so the handler is called
                        // directly to set the tab's Tag.
                        OnCertificateListClick(Pkcs11CertList, System.EventArgs.Empty);
                        certificateFound = true;
                        break;
                    }
                }
                if (!certificateFound) throw new System.Exception("PKCS11 certificate doesn't match");
            } catch (System.Exception ex) {
                System.Windows.Forms.MessageBox.Show(this, "Failed to load PKCS11 certificate: " + ex.Message);
            }
        }
        /// <summary>
        /// Builds a CertificateHandle from the sender's tab fields, using that tab's code and "*",
        /// and passes it to the tab's load method. Any exception, from the constructor or the
        /// loader, is shown in a message box instead of being thrown.
        /// </summary>
        private void OnOpenClick(object sender, System.EventArgs e) {
            try {
                if (sender == PfxBrowseButton) {
                    // Asks for the password after a PFX browse and tries again after each failed
                    // open; cancelling the dialog leaves the file unopened. The dialog's t() fills
                    // the password box and M() sets the show-password checkbox.
                    PfxPasswordDialog dialog = new PfxPasswordDialog();
                    while (true) {
                        if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog(this)) {
                            PfxPasswordBox.Text = dialog.t();
                            PfxShowPasswordBox.Checked = dialog.M();
                        } else {
                            return;
                        }
                        try {
                            this.LoadPfxKey(new CertificateHandle(2, PfxPathBox.Text, PfxPasswordBox.Text, "*"));
                            break;
                        } catch (System.Exception ex) {
                            System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Opening PFX Certificate", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        }
                    }
                } else if (sender == PfxOpenButton) {
                    this.LoadPfxKey(new CertificateHandle(2, PfxPathBox.Text, PfxPasswordBox.Text, "*"));
                } else if (sender == PemOpenButton) {
                    LoadPemKey(new CertificateHandle(6, PemPathBox.Text, PemPasswordBox.Text, "*"));
                } else if (sender == this.PpkOpenButton) {
                    LoadPpkKey(new CertificateHandle(14, PpkPathBox.Text, PpkPasswordBox.Text, "*"));
                } else if (sender == PublicKeyOpenButton) {
                    this.LoadPublicKey(new CertificateHandle(PublicKeyPathBox.Text));
                } else if (sender == this.SshOpenButton) {
                    this.LoadSshKey(new CertificateHandle(13, this.SshPathBox.Text, "", "*"));
                } else if (sender == KeyFileOpenButton) {
                    // Code 99 is used for any file type; LoadKeyFile decides from the returned
                    // handle.
                    LoadKeyFile(new CertificateHandle(99, this.KeyFilePathBox.Text, KeyFilePasswordBox.Text, "*"));
                }
            } catch (System.Exception ex) {
                System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error Opening File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }
        /// <summary>
        /// Copies the visible tab's Tag into currentKey and enables OK when it is set. With no key,
        /// a file tab still enables OK if its path names an existing file. For example, a PEM path
        /// to an existing file with a null Tag enables OK, and OnOkClick then opens it. Store and
        /// Security Key tabs need a selected row. Clear follows OK.
        /// </summary>
        private void UpdateButtons() {
            CertificateHandle key = MainTabs.SelectedTab.Tag as CertificateHandle;
            currentKey = key;
            OkButton.Enabled = (currentKey != null);
            if (!OkButton.Enabled) {
                if (MainTabs.SelectedTab == PfxTab) {
                    OkButton.Enabled = System.IO.File.Exists(PfxPathBox.Text);
                } else if (MainTabs.SelectedTab == PemTab) {
                    OkButton.Enabled = System.IO.File.Exists(PemPathBox.Text);
                } else if (MainTabs.SelectedTab == PpkTab) {
                    OkButton.Enabled = System.IO.File.Exists(PpkPathBox.Text);
                } else if (MainTabs.SelectedTab == this.PublicKeyTab) {
                    OkButton.Enabled = System.IO.File.Exists(PublicKeyPathBox.Text);
                } else if (MainTabs.SelectedTab == this.SshTab) {
                    OkButton.Enabled = System.IO.File.Exists(this.SshPathBox.Text);
                } else if (MainTabs.SelectedTab == this.KeyFileTab) {
                    OkButton.Enabled = System.IO.File.Exists(this.KeyFilePathBox.Text);
                }
            }
            this.ClearButton.Enabled = OkButton.Enabled;
        }
        /// <summary>
        /// Passes userOptions (when set) and the resource manager to ChangeUserDialog; on OK,
        /// settings.h gets the dialog's k() and o() and the user stores are listed again. Any
        /// exception calls settings.S() before the error is shown.
        /// </summary>
        private async void OnChangeUserClick(object sender, System.EventArgs e) {
            try {
                ChangeUserDialog dialog = new ChangeUserDialog();
                if (this.userOptions != null) dialog.r(this.userOptions);
                dialog.g(this.GetResources());
                if (dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK) {
                    this.settings.h(dialog.k(), dialog.o());
                    await LoadUserNameAsync();
                }
            } catch (System.Exception ex) {
                this.settings.S();
                System.Windows.Forms.MessageBox.Show(this, ex.Message, "Failed User Change", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }
        /// <summary>
        /// A checked box shows the matching password in plain text.
        /// </summary>
        private void OnShowPasswordChanged(object sender, System.EventArgs e) {
            if (sender == PfxShowPasswordBox) {
                PfxPasswordBox.UseSystemPasswordChar = !PfxShowPasswordBox.Checked;
            } else if (sender == PemShowPasswordBox) {
                PemPasswordBox.UseSystemPasswordChar = !PemShowPasswordBox.Checked;
            } else if (sender == PpkShowPasswordBox) {
                PpkPasswordBox.UseSystemPasswordChar = !PpkShowPasswordBox.Checked;
            } else if (sender == KeyFileShowPasswordBox) {
                KeyFilePasswordBox.UseSystemPasswordChar = !KeyFileShowPasswordBox.Checked;
            }
        }
        /// <summary>
        /// Any edit to the path drops the loaded key with its password and text, so a key loaded
        /// from another file can no longer be confirmed.
        /// </summary>
        private void OnPpkPathChanged(object sender, System.EventArgs e) {
            PpkPasswordBox.ResetText();
            PpkPemKeyText.ResetText();
            this.PpkTab.Tag = null;
            UpdateButtons();
        }
        private void OnPemPathChanged(object sender, System.EventArgs e) {
            PemPasswordBox.ResetText();
            PemKeyText.ResetText();
            this.PemTab.Tag = null;
            UpdateButtons();
        }
        /// <summary>
        /// Also empties the certificate list, since it showed the previous file's contents.
        /// </summary>
        private void OnPfxPathChanged(object sender, System.EventArgs e) {
            PfxPasswordBox.ResetText();
            PfxCertList.Items.Clear();
            this.PfxTab.Tag = null;
            UpdateButtons();
        }
        private void OnKeyFilePathChanged(object sender, System.EventArgs e) {
            KeyFilePasswordBox.ResetText();
            KeyFormatBox.ResetText();
            KeyDataText.ResetText();
            this.KeyFileTab.Tag = null;
            UpdateButtons();
        }
        public System.Resources.ResourceManager GetResources() {
            return resourceManager;
        }
        /// <summary>
        /// Sends PKCS11ListSlots and makes one slot per CRLF-separated line, keeping fields 0, 2,
        /// 4, 5 and 6 as id, description, label, model and serial. Example: "3;a;b;c;d;e;f" becomes
        /// {"3","b","d","e","f"}. A line with fewer than seven fields throws
        /// IndexOutOfRangeException, which the timer handler catches.
        /// </summary>
        private System.Collections.ArrayList ListSlots() {
            System.Collections.ArrayList slots = new System.Collections.ArrayList();
            string response = SendConfig("PKCS11ListSlots");
            string[] lines = response.Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int index = 0; index < lines.Length; index++) {
                string[] fields = lines[index].Split(';');
                string slotId = fields[0];
                string description = fields[2];
                string label = fields[4];
                string model = fields[5];
                string serial = fields[6];
                slots.Add(new string[] { slotId, description, label, model, serial });
            }
            return slots;
        }
        /// <summary>
        /// Selects the first slot, which is why the timer rebuilds the combo only on a real change;
        /// UpdateSecurityKeyState then sets the enabled state of the combo and related controls.
        /// </summary>
        private void FillSecurityKeys(System.Collections.ArrayList slots) {
            SecurityKeyCombo.Items.Clear();
            foreach (string[] slot in slots) {
                SecurityKeyCombo.Items.Add(FormatSlot(slot));
            }
            if (SecurityKeyCombo.Items.Count > 0) {
                SecurityKeyCombo.SelectedIndex = 0;
            }
            UpdateSecurityKeyState();
        }
        /// <summary>
        /// Example: {"3","desc","lbl","mdl","123"} gives "3: lbl (mdl, s/n: 123, desc)". The id
        /// must stay first, because OnPkcs11OpenClick and LoadSecurityKey read the text before the
        /// first ':'.
        /// </summary>
        private string FormatSlot(string[] slot) {
            string slotId = slot[0];
            string description = slot[1];
            string label = slot[2];
            string model = slot[3];
            string serial = slot[4];
            return slotId + ": " + label + " (" + model + ", s/n: " + serial + ", " + description + ")";
        }
        /// <summary>
        /// Lists the certificates on the selected slot. storeService is set up with 20, the library
        /// path as UTF-8 bytes and the PIN, PKCS11SlotId is sent, and then LoadCertificates fills
        /// entries. Unlike ListCertificates, a row that fails to format sends the whole listing
        /// into the catch, which empties the list.
        /// </summary>
        private void OnPkcs11OpenClick(object sender, System.EventArgs e) {
            Pkcs11CertList.Items.Clear();
            entries.Clear();
            try {
                // A null selection sends an empty slot id.
                string slotId = SecurityKeyCombo.SelectedItem == null ? "" : ((string)SecurityKeyCombo.SelectedItem).Split(':')[0];
                this.storeService.g(20);
                this.storeService.v(System.Text.Encoding.UTF8.GetBytes(Pkcs11LibraryBox.Text));
                this.storeService.n(PinBox.Text);
                SendConfig("PKCS11SlotId=" + slotId);
                LoadCertificates();
                foreach (CertificateEntry entry in entries) {
                    System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem();
                    if (reverseNames) {
                        item.Text = this.ReverseDistinguishedName(entry.t());
                        item.SubItems.Add(this.ReverseDistinguishedName(entry.E()));
                    } else {
                        item.Text = entry.t();
                        item.SubItems.Add(entry.E());
                    }
                    item.SubItems.Add(FormatDate(entry.a()));
                    item.SubItems.Add(entry.B());
                    item.Tag = entry;
                    Pkcs11CertList.Items.Add(item);
                }
            } catch (System.Exception ex) {
                Pkcs11CertList.Items.Clear();
                string message = ex.Message;
                // Known PKCS#11 return codes in the message get a readable prefix; when several
                // match, each prefix wraps the text built so far.
                if (message.Contains("CKR_PIN_INCORRECT")) message = "The specified PIN is incorrect: " + message;
                if (message.Contains("CKR_PIN_INVALID")) message = "The specified PIN contains invalid characters: " + message;
                if (message.Contains("CKR_PIN_LEN_RANGE")) message = "The specified PIN is either too long or too short: " + message;
                if (message.Contains("CKR_PIN_EXPIRED")) message = "The specified PIN is expired: " + message;
                if (message.Contains("CKR_PIN_LOCKED")) message = "An incorrect PIN has been entered too many times. The key is locked: " + message;
                System.Windows.Forms.MessageBox.Show(this, message);
            }
        }
        /// <summary>
        /// An empty combo gets the disabled placeholder back, and the PIN is cleared, the PIN box
        /// and Open button disabled, and the certificate list emptied. The combo then holds 1 item,
        /// which the timer compares with the real slot count.
        /// </summary>
        private void UpdateSecurityKeyState() {
            if (SecurityKeyCombo.Items.Count == 0) {
                SecurityKeyCombo.Enabled = false;
                SecurityKeyCombo.Items.Add("(No security key found)");
                SecurityKeyCombo.SelectedIndex = 0;
                Pkcs11CertList.Items.Clear();
                PinBox.Enabled = false;
                this.Pkcs11OpenButton.Enabled = false;
                PinBox.Text = "";
            } else {
                SecurityKeyCombo.Enabled = true;
                PinBox.Enabled = true;
                this.Pkcs11OpenButton.Enabled = true;
            }
        }
        /// <summary>
        /// Runs on every keystroke but sends PKCS11DllPath only once the text names an existing
        /// file; a rejected library is reported in a message box.
        /// </summary>
        protected void OnPkcs11PathChanged(object sender, System.EventArgs e) {
            if (System.IO.File.Exists(Pkcs11LibraryBox.Text)) {
                try {
                    SendConfig("PKCS11DllPath=" + Pkcs11LibraryBox.Text);
                } catch (System.Exception ex) {
                    System.Windows.Forms.MessageBox.Show(this, "Invalid PKCS11 file: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Waits synchronously; storeNames is read by the caller right after this returns.
        /// GetResult rethrows the task's own exception rather than an AggregateException.
        /// </summary>
        private void ListUserStores() {
            this.storeService.Fk().ConfigureAwait(false).GetAwaiter().GetResult();
        }
        private void ListSystemStores() {
            this.storeService.FO().ConfigureAwait(false).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Blocks until the listing task ends; the callers then read entries, which the b callback
        /// has filled.
        /// </summary>
        private void LoadCertificates() {
            this.storeService.FT().ConfigureAwait(false).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Returns the service's reply text; LoadSecurityKey and ListSlots parse it, and other
        /// callers ignore it.
        /// </summary>
        private string SendConfig(string setting) {
            string result = this.storeService.P(setting).ConfigureAwait(false).GetAwaiter().GetResult();
            return result;
        }
        void IKeyEvents.f(byte[] data, string name, byte[] value, string text, int first, int second) {
        }
        /// <summary>
        /// Always hands back a null result.
        /// </summary>
        void IKeyEvents.r(byte[] data, string name, byte[] value, int kind, System.Collections.Hashtable properties, ref byte[] result) {
            result = null;
        }
        void IKeyEvents.FireError(int code, string description) {
        }
        void IKeyEvents.w(int first, int second) {
        }
        void IKeyEvents.f(int kind, string first, string second, bool flag, string third, string fourth, string fifth) {
        }
        /// <summary>
        /// Makes FormatDate's parsing independent of the user's culture.
        /// </summary>
        private static System.IFormatProvider InvariantFormat = System.Globalization.CultureInfo.InvariantCulture;
    }
}
