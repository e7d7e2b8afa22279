/*
 * Implements a modal dialog for picking a key or certificate from one of several sources: the
 * system and user certificate stores, PFX, PEM and PPK files, public key and SSH public key data,
 * a generic key file, or a PKCS#11 security key. Each tab keeps its chosen KeyEntry in its
 * TabPage.Tag, and UpdateSelection copies the selected tab's Tag into selectedEntry and enables OK
 * and Clear from it. The IBackendEvents.k handlers are the only code that fills the storeNames and
 * certificates scratch lists, so each listing clears its list, calls the CryptoBackend and then
 * reads what those handlers collected. SetSelectedEntry reopens an earlier choice on the matching
 * tab, and a 500 ms timer keeps the security key slot list current.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Collections.Generic;

namespace CloudStorage {
  /// <summary>
  /// Every tab's Tag holds the KeyEntry chosen on that tab, or null; loaders and click handlers
  /// write it, and UpdateSelection reads only the selected tab's Tag, so switching tabs switches
  /// the dialog's result.
  /// </summary>
  internal class CertificateSelectorForm : System.Windows.Forms.Form, IBackendEvents, IBackendDataEvents
  {
    protected System.Windows.Forms.CheckBox PfxShowPassword;
    protected System.Windows.Forms.CheckBox PpkShowPassword;
    protected System.Windows.Forms.CheckBox PemShowPassword;
    protected System.Windows.Forms.CheckBox KeyFileShowPassword;
    protected System.Windows.Forms.Label KeyFileDescriptionLabel;
    /// <summary>
    /// Created and started in the constructor rather than in InitializeComponent; each tick runs
    /// OnRefreshTick.
    /// </summary>
    protected System.Windows.Forms.Timer RefreshTimer;
    protected System.Windows.Forms.Button CancelBtn;
    protected System.Windows.Forms.Button OkBtn;
    protected System.Windows.Forms.Button ClearBtn;
    protected System.Windows.Forms.TabControl StoreTabs;
    protected System.Windows.Forms.TabPage SystemStoreTab;
    protected System.Windows.Forms.TabPage UserStoreTab;
    protected System.Windows.Forms.TabPage PfxFileTab;
    protected System.Windows.Forms.TabPage PemTab;
    protected System.Windows.Forms.TabPage PpkTab;
    protected System.Windows.Forms.TabPage PublicKeyTab;
    protected System.Windows.Forms.TabPage SshPublicKeyTab;
    protected System.Windows.Forms.TabPage KeyFileTab;
    protected System.Windows.Forms.GroupBox SystemStoreGroup;
    protected System.Windows.Forms.GroupBox SystemCertificatesGroup;
    protected System.Windows.Forms.ComboBox SystemStoreCombo;
    protected System.Windows.Forms.ListView SystemCertList;
    protected System.Windows.Forms.ColumnHeader SystemIssuedToHeader;
    protected System.Windows.Forms.ColumnHeader SystemIssuedByHeader;
    protected System.Windows.Forms.ColumnHeader SystemExpirationHeader;
    protected System.Windows.Forms.ColumnHeader SystemThumbprintHeader;
    protected System.Windows.Forms.GroupBox UserCertificatesGroup;
    protected System.Windows.Forms.ListView UserCertList;
    protected System.Windows.Forms.ColumnHeader UserIssuedToHeader;
    protected System.Windows.Forms.ColumnHeader UserIssuedByHeader;
    protected System.Windows.Forms.ColumnHeader UserExpirationHeader;
    protected System.Windows.Forms.ColumnHeader UserThumbprintHeader;
    protected System.Windows.Forms.GroupBox UserStoreGroup;
    protected System.Windows.Forms.ComboBox UserStoreCombo;
    protected System.Windows.Forms.GroupBox UserAccountGroup;
    protected System.Windows.Forms.GroupBox PfxCertificatesGroup;
    protected System.Windows.Forms.ListView PfxCertList;
    protected System.Windows.Forms.ColumnHeader PfxIssuedToHeader;
    protected System.Windows.Forms.ColumnHeader PfxIssuedByHeader;
    protected System.Windows.Forms.ColumnHeader PfxExpirationHeader;
    protected System.Windows.Forms.ColumnHeader PfxThumbprintHeader;
    protected System.Windows.Forms.GroupBox PfxFileGroup;
    protected System.Windows.Forms.Button PfxBrowseButton;
    protected System.Windows.Forms.Button PfxOpenButton;
    protected System.Windows.Forms.GroupBox PemKeyGroup;
    protected System.Windows.Forms.TextBox PemKeyTextBox;
    protected System.Windows.Forms.GroupBox PpkKeyGroup;
    protected System.Windows.Forms.TextBox PpkKeyTextBox;
    protected System.Windows.Forms.TextBox PfxFileTextBox;
    protected System.Windows.Forms.GroupBox PublicKeyDataGroup;
    protected System.Windows.Forms.TextBox PublicKeyTextBox;
    protected System.Windows.Forms.GroupBox PublicKeyFileGroup;
    protected System.Windows.Forms.Button PublicKeyOpenButton;
    protected System.Windows.Forms.Button PublicKeyBrowseButton;
    protected System.Windows.Forms.TextBox PublicKeyFileTextBox;
    protected System.Windows.Forms.OpenFileDialog OpenDialog;
    protected System.Windows.Forms.Label CurrentUserLabel;
    protected System.Windows.Forms.Button ChangeUserButton;
    protected System.Windows.Forms.Label PfxPasswordLabel;
    protected System.Windows.Forms.TextBox PfxPasswordTextBox;
    protected System.Windows.Forms.Label PfxFileLabel;
    protected System.Windows.Forms.GroupBox PemFileGroup;
    protected System.Windows.Forms.Label PemPasswordLabel;
    protected System.Windows.Forms.TextBox PemPasswordTextBox;
    protected System.Windows.Forms.Label PemFileLabel;
    protected System.Windows.Forms.Button PemOpenButton;
    protected System.Windows.Forms.TextBox PemFileTextBox;
    protected System.Windows.Forms.Button PemBrowseButton;
    protected System.Windows.Forms.GroupBox PpkFileGroup;
    protected System.Windows.Forms.Label PpkPasswordLabel;
    protected System.Windows.Forms.TextBox PpkPasswordTextBox;
    protected System.Windows.Forms.Label PpkFileLabel;
    protected System.Windows.Forms.Button PpkOpenButton;
    protected System.Windows.Forms.TextBox PpkFileTextBox;
    protected System.Windows.Forms.Button PpkBrowseButton;
    protected System.Windows.Forms.GroupBox SshKeyDataGroup;
    protected System.Windows.Forms.TextBox SshKeyTextBox;
    protected System.Windows.Forms.GroupBox SshKeyFileGroup;
    protected System.Windows.Forms.Button SshOpenButton;
    protected System.Windows.Forms.Button SshBrowseButton;
    protected System.Windows.Forms.TextBox SshFileTextBox;
    protected System.Windows.Forms.GroupBox KeyFileGroup;
    protected System.Windows.Forms.Label KeyFilePasswordLabel;
    protected System.Windows.Forms.TextBox KeyFilePasswordTextBox;
    protected System.Windows.Forms.Label KeyFileLabel;
    protected System.Windows.Forms.Button KeyFileOpenButton;
    protected System.Windows.Forms.TextBox KeyFileTextBox;
    protected System.Windows.Forms.Button KeyFileBrowseButton;
    protected System.Windows.Forms.GroupBox KeyDataGroup;
    protected System.Windows.Forms.Label KeyFormatLabel;
    protected System.Windows.Forms.TextBox KeyFormatTextBox;
    protected System.Windows.Forms.TextBox KeyDataTextBox;
    protected System.Windows.Forms.TabPage SecurityKeyTab;
    protected System.Windows.Forms.GroupBox SecurityKeyGroup;
    protected System.Windows.Forms.GroupBox SecurityKeyCertsGroup;
    protected System.Windows.Forms.Label PkcsLibraryLabel;
    protected System.Windows.Forms.TextBox PkcsLibraryTextBox;
    protected System.Windows.Forms.Button PkcsBrowseButton;
    protected System.Windows.Forms.Label SecurityKeyLabel;
    protected System.Windows.Forms.ComboBox SecurityKeyCombo;
    protected System.Windows.Forms.Label PinLabel;
    protected System.Windows.Forms.TextBox PinTextBox;
    protected System.Windows.Forms.Button PkcsOpenButton;
    protected System.Windows.Forms.ListView SecurityKeyCertList;
    protected System.Windows.Forms.ColumnHeader SecurityKeyIssuedToHeader;
    protected System.Windows.Forms.ColumnHeader SecurityKeyIssuedByHeader;
    protected System.Windows.Forms.ColumnHeader SecurityKeyExpirationHeader;
    protected System.Windows.Forms.ColumnHeader SecurityKeyThumbprintHeader;
    /// <summary>
    /// Returned by GetResources, which OnChangeUserClick hands to the UserPicker.
    /// </summary>
    private System.Resources.ResourceManager resourceManager;

    /// <summary>
    /// Expects exactly dd-MMM-yyyy HH:mm:ss with an English month abbreviation and renders it as
    /// the current culture's short date; any other shape throws FormatException, which
    /// ListCertificates absorbs by dropping that row and OnPkcsOpenClick reports in its message
    /// box.
    /// </summary>
    private static string FormatDate(string date) {
      return DateTime.ParseExact(date, "dd-MMM-yyyy HH:mm:ss", invariantCulture).ToShortDateString();
    }

    /// <summary>
    /// Same as CertificateSelectorForm(false, false): certificates without a private key are listed
    /// and the Key File tab is removed.
    /// </summary>
    public CertificateSelectorForm() : this(false, false) {}

    /// <summary>
    /// Mirror of the selected tab's Tag, written only by UpdateSelection; OnOkClick checks it and
    /// GetSelectedEntry returns it.
    /// </summary>
    private KeyEntry selectedEntry      = null;
    private CryptoBackend backend       = null;
    private UserSession session         = null;
    /// <summary>
    /// Scratch list filled only by IBackendEvents.k(byte[], ...); ListCertificates and
    /// OnPkcsOpenClick clear it before asking the backend for certificates.
    /// </summary>
    private ArrayList certificates      = new ArrayList();
    /// <summary>
    /// Scratch list filled only by IBackendEvents.k(string); ListStores clears it before and after
    /// each enumeration.
    /// </summary>
    private ArrayList storeNames        = new ArrayList();
    /// <summary>
    /// When non-null, passed to the UserPicker before it is shown.
    /// </summary>
    private Dictionary<string, string> users = null;

    /// <summary>
    /// Set from the constructor; it hides certificates reported without a private key, removes both
    /// public key tabs and picks the PEM browse filter.
    /// </summary>
    private bool privateOnly  = false;
    /// <summary>
    /// When set, ListCertificates stops after one row, and only for the PFX list.
    /// </summary>
    private bool firstOnly    = false;
    /// <summary>
    /// When set, the Issued To and Issued By columns show names reordered by
    /// ReverseDistinguishedName.
    /// </summary>
    private bool reverseNames = false;

    /// <summary>
    /// The order matters: privateOnly must be set before anything reads it, and the backend must
    /// exist before OnTabChanged runs, because selecting the User Store tab lists stores through
    /// it.
    /// </summary>
    public CertificateSelectorForm(bool privateKeysOnly, bool showKeyFileTab) {
      privateOnly = privateKeysOnly;
      InitializeComponent();
      backend = new CryptoBackend(this, (IBackendDataEvents)this);
      backend.ow(this);
      session  = new UserSession();

      // Removing a page only drops it from TabPages; the field still refers to it, so comparisons
      // with it simply never match the selected tab.
      if (!showKeyFileTab) StoreTabs.TabPages.Remove(KeyFileTab);

      // In private-key mode both public key tabs are removed and the form's Name and title change
      // to match.
      if (privateOnly == true) {
        this.Name = "PrivateKeySelectorForm";
        this.Text = "Select a Private Key";
        StoreTabs.TabPages.Remove(PublicKeyTab);
        StoreTabs.TabPages.Remove(SshPublicKeyTab);
      }

      StoreTabs.SelectedTab = UserStoreTab;
      // Setting SelectedTab raises SelectedIndexChanged only when the index changes; this direct
      // call makes sure the user store is listed and OK and Clear are set even when it does not.
      OnTabChanged(null, null);

      RefreshTimer = new System.Windows.Forms.Timer();
      // Every 500 ms OnRefreshTick rechecks the PKCS#11 slots.
      RefreshTimer.Interval = 500;
      RefreshTimer.Tick += new System.EventHandler(OnRefreshTick);
      RefreshTimer.Start();
    }

    private void OnRefreshTick(object sender, System.EventArgs e) {
      // Polls only while the Security Key tab is selected and a library path has been typed; on
      // other tabs a tick does nothing.
      if (StoreTabs.SelectedTab == SecurityKeyTab && PkcsLibraryTextBox.Enabled == true && PkcsLibraryTextBox.Text.Length > 0) {
        try {
          ArrayList slots = ListSlots();

          // update the box if the number of slots changed, or if the name of any slot changed
          bool update = (SecurityKeyCombo.Items.Count != slots.Count);
          // With equal counts, each slot's formatted text is compared with the combo item at the
          // same index. With no slots the combo still holds its one placeholder item, so the
          // counts differ (1 versus 0) and FillSlots runs on every tick.
          if (!update) {
            int i = 0;
            foreach (string[] entry in slots) {
              string name = FormatSlot(entry);
              if ((string)SecurityKeyCombo.Items[i] != name) {
                update = true;
                break;
              }
              ++i;
            }
          }

          if (update == true) {
            FillSlots(slots);
          }
        }
        catch (Exception) {
          // Any failure while listing slots empties the combo; UpdateSlotControls then puts back
          // the placeholder and disables the PIN box and Open button.
          SecurityKeyCombo.Items.Clear();
          UpdateSlotControls();
        }
      }
    }

    /// <summary>
    /// Designer-style construction that creates, sizes and anchors every control and wires the
    /// handlers below. OK carries DialogResult.OK, so clicking it closes the dialog unless
    /// OnOkClick resets DialogResult to None; OK and Clear start disabled, and the security key
    /// combo starts with a single disabled placeholder item.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CertificateSelectorForm));
      this.CancelBtn = new System.Windows.Forms.Button();
      this.OkBtn = new System.Windows.Forms.Button();
      this.ClearBtn = new System.Windows.Forms.Button();
      this.OpenDialog = new System.Windows.Forms.OpenFileDialog();
      this.StoreTabs = new System.Windows.Forms.TabControl();
      this.SystemStoreTab = new System.Windows.Forms.TabPage();
      this.SystemCertificatesGroup = new System.Windows.Forms.GroupBox();
      this.SystemCertList = new System.Windows.Forms.ListView();
      this.SystemIssuedToHeader = new System.Windows.Forms.ColumnHeader();
      this.SystemIssuedByHeader = new System.Windows.Forms.ColumnHeader();
      this.SystemExpirationHeader = new System.Windows.Forms.ColumnHeader();
      this.SystemThumbprintHeader = new System.Windows.Forms.ColumnHeader();
      this.SystemStoreGroup = new System.Windows.Forms.GroupBox();
      this.SystemStoreCombo = new System.Windows.Forms.ComboBox();
      this.UserStoreTab = new System.Windows.Forms.TabPage();
      this.UserAccountGroup = new System.Windows.Forms.GroupBox();
      this.CurrentUserLabel = new System.Windows.Forms.Label();
      this.ChangeUserButton = new System.Windows.Forms.Button();
      this.UserCertificatesGroup = new System.Windows.Forms.GroupBox();
      this.UserCertList = new System.Windows.Forms.ListView();
      this.UserIssuedToHeader = new System.Windows.Forms.ColumnHeader();
      this.UserIssuedByHeader = new System.Windows.Forms.ColumnHeader();
      this.UserExpirationHeader = new System.Windows.Forms.ColumnHeader();
      this.UserThumbprintHeader = new System.Windows.Forms.ColumnHeader();
      this.UserStoreGroup = new System.Windows.Forms.GroupBox();
      this.UserStoreCombo = new System.Windows.Forms.ComboBox();
      this.PfxFileTab = new System.Windows.Forms.TabPage();
      this.PfxCertificatesGroup = new System.Windows.Forms.GroupBox();
      this.PfxCertList = new System.Windows.Forms.ListView();
      this.PfxIssuedToHeader = new System.Windows.Forms.ColumnHeader();
      this.PfxIssuedByHeader = new System.Windows.Forms.ColumnHeader();
      this.PfxExpirationHeader = new System.Windows.Forms.ColumnHeader();
      this.PfxThumbprintHeader = new System.Windows.Forms.ColumnHeader();
      this.PfxFileGroup = new System.Windows.Forms.GroupBox();
      this.PfxOpenButton = new System.Windows.Forms.Button();
      this.PfxShowPassword = new System.Windows.Forms.CheckBox();
      this.PfxPasswordLabel = new System.Windows.Forms.Label();
      this.PfxFileTextBox = new System.Windows.Forms.TextBox();
      this.PfxPasswordTextBox = new System.Windows.Forms.TextBox();
      this.PfxBrowseButton = new System.Windows.Forms.Button();
      this.PfxFileLabel = new System.Windows.Forms.Label();
      this.PemTab = new System.Windows.Forms.TabPage();
      this.PemFileGroup = new System.Windows.Forms.GroupBox();
      this.PemShowPassword = new System.Windows.Forms.CheckBox();
      this.PemPasswordLabel = new System.Windows.Forms.Label();
      this.PemPasswordTextBox = new System.Windows.Forms.TextBox();
      this.PemFileLabel = new System.Windows.Forms.Label();
      this.PemOpenButton = new System.Windows.Forms.Button();
      this.PemFileTextBox = new System.Windows.Forms.TextBox();
      this.PemBrowseButton = new System.Windows.Forms.Button();
      this.PemKeyGroup = new System.Windows.Forms.GroupBox();
      this.PemKeyTextBox = new System.Windows.Forms.TextBox();
      this.PpkTab = new System.Windows.Forms.TabPage();
      this.PpkFileGroup = new System.Windows.Forms.GroupBox();
      this.PpkShowPassword = new System.Windows.Forms.CheckBox();
      this.PpkPasswordLabel = new System.Windows.Forms.Label();
      this.PpkPasswordTextBox = new System.Windows.Forms.TextBox();
      this.PpkFileLabel = new System.Windows.Forms.Label();
      this.PpkOpenButton = new System.Windows.Forms.Button();
      this.PpkFileTextBox = new System.Windows.Forms.TextBox();
      this.PpkBrowseButton = new System.Windows.Forms.Button();
      this.PpkKeyGroup = new System.Windows.Forms.GroupBox();
      this.PpkKeyTextBox = new System.Windows.Forms.TextBox();
      this.PublicKeyTab = new System.Windows.Forms.TabPage();
      this.PublicKeyDataGroup = new System.Windows.Forms.GroupBox();
      this.PublicKeyTextBox = new System.Windows.Forms.TextBox();
      this.PublicKeyFileGroup = new System.Windows.Forms.GroupBox();
      this.PublicKeyOpenButton = new System.Windows.Forms.Button();
      this.PublicKeyFileTextBox = new System.Windows.Forms.TextBox();
      this.PublicKeyBrowseButton = new System.Windows.Forms.Button();
      this.SshPublicKeyTab = new System.Windows.Forms.TabPage();
      this.SshKeyFileGroup = new System.Windows.Forms.GroupBox();
      this.SshOpenButton = new System.Windows.Forms.Button();
      this.SshFileTextBox = new System.Windows.Forms.TextBox();
      this.SshBrowseButton = new System.Windows.Forms.Button();
      this.SshKeyDataGroup = new System.Windows.Forms.GroupBox();
      this.SshKeyTextBox = new System.Windows.Forms.TextBox();
      this.KeyFileTab = new System.Windows.Forms.TabPage();
      this.KeyFileGroup = new System.Windows.Forms.GroupBox();
      this.KeyFileShowPassword = new System.Windows.Forms.CheckBox();
      this.KeyFilePasswordLabel = new System.Windows.Forms.Label();
      this.KeyFilePasswordTextBox = new System.Windows.Forms.TextBox();
      this.KeyFileLabel = new System.Windows.Forms.Label();
      this.KeyFileOpenButton = new System.Windows.Forms.Button();
      this.KeyFileTextBox = new System.Windows.Forms.TextBox();
      this.KeyFileBrowseButton = new System.Windows.Forms.Button();
      this.KeyDataGroup = new System.Windows.Forms.GroupBox();
      this.KeyFormatLabel = new System.Windows.Forms.Label();
      this.KeyFormatTextBox = new System.Windows.Forms.TextBox();
      this.KeyDataTextBox = new System.Windows.Forms.TextBox();
      this.KeyFileDescriptionLabel = new System.Windows.Forms.Label();
      this.SecurityKeyTab = new System.Windows.Forms.TabPage();
      this.SecurityKeyGroup = new System.Windows.Forms.GroupBox();
      this.SecurityKeyCertsGroup = new System.Windows.Forms.GroupBox();
      this.PkcsLibraryLabel = new System.Windows.Forms.Label();
      this.PkcsLibraryTextBox = new System.Windows.Forms.TextBox();
      this.PkcsBrowseButton = new System.Windows.Forms.Button();
      this.SecurityKeyLabel = new System.Windows.Forms.Label();
      this.SecurityKeyCombo = new System.Windows.Forms.ComboBox();
      this.PinLabel = new System.Windows.Forms.Label();
      this.PinTextBox = new System.Windows.Forms.TextBox();
      this.PkcsOpenButton = new System.Windows.Forms.Button();
      this.SecurityKeyCertList = new System.Windows.Forms.ListView();
      this.SecurityKeyIssuedToHeader = new System.Windows.Forms.ColumnHeader();
      this.SecurityKeyIssuedByHeader = new System.Windows.Forms.ColumnHeader();
      this.SecurityKeyExpirationHeader = new System.Windows.Forms.ColumnHeader();
      this.SecurityKeyThumbprintHeader = new System.Windows.Forms.ColumnHeader();
      this.StoreTabs.SuspendLayout();
      this.SystemStoreTab.SuspendLayout();
      this.SystemCertificatesGroup.SuspendLayout();
      this.SystemStoreGroup.SuspendLayout();
      this.UserStoreTab.SuspendLayout();
      this.UserAccountGroup.SuspendLayout();
      this.UserCertificatesGroup.SuspendLayout();
      this.UserStoreGroup.SuspendLayout();
      this.PfxFileTab.SuspendLayout();
      this.PfxCertificatesGroup.SuspendLayout();
      this.PfxFileGroup.SuspendLayout();
      this.PemTab.SuspendLayout();
      this.PemFileGroup.SuspendLayout();
      this.PemKeyGroup.SuspendLayout();
      this.PpkTab.SuspendLayout();
      this.PpkFileGroup.SuspendLayout();
      this.PpkKeyGroup.SuspendLayout();
      this.PublicKeyTab.SuspendLayout();
      this.PublicKeyDataGroup.SuspendLayout();
      this.PublicKeyFileGroup.SuspendLayout();
      this.SshPublicKeyTab.SuspendLayout();
      this.SshKeyFileGroup.SuspendLayout();
      this.SshKeyDataGroup.SuspendLayout();
      this.KeyFileTab.SuspendLayout();
      this.KeyFileGroup.SuspendLayout();
      this.KeyDataGroup.SuspendLayout();
      this.SecurityKeyTab.SuspendLayout();
      this.SecurityKeyGroup.SuspendLayout();
      this.SecurityKeyCertsGroup.SuspendLayout();
      this.SuspendLayout();
      // 
      // CancelBtn
      // 
      this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.CancelBtn.Location = new System.Drawing.Point(525, 334);
      this.CancelBtn.Name = "CancelBtn";
      this.CancelBtn.Size = new System.Drawing.Size(75, 23);
      this.CancelBtn.TabIndex = 6;
      this.CancelBtn.Text = "&Cancel";
      // 
      // OkBtn
      // 
      this.OkBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.OkBtn.Enabled = false;
      this.OkBtn.Location = new System.Drawing.Point(444, 334);
      this.OkBtn.Name = "OkBtn";
      this.OkBtn.Size = new System.Drawing.Size(75, 23);
      this.OkBtn.TabIndex = 5;
      this.OkBtn.Text = "&OK";
      this.OkBtn.Click += new System.EventHandler(this.OnOkClick);
      // 
      // ClearBtn
      // 
      this.ClearBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.ClearBtn.Enabled = false;
      this.ClearBtn.Location = new System.Drawing.Point(12, 334);
      this.ClearBtn.Name = "ClearBtn";
      this.ClearBtn.Size = new System.Drawing.Size(75, 23);
      this.ClearBtn.TabIndex = 6;
      this.ClearBtn.Text = "Clea&r";
      this.ClearBtn.Click += new System.EventHandler(this.OnClearClick);
      // 
      // StoreTabs
      // 
      this.StoreTabs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.StoreTabs.Controls.Add(this.SystemStoreTab);
      this.StoreTabs.Controls.Add(this.UserStoreTab);
      this.StoreTabs.Controls.Add(this.PfxFileTab);
      this.StoreTabs.Controls.Add(this.PemTab);
      this.StoreTabs.Controls.Add(this.PpkTab);
      this.StoreTabs.Controls.Add(this.PublicKeyTab);
      this.StoreTabs.Controls.Add(this.SshPublicKeyTab);
      this.StoreTabs.Controls.Add(this.KeyFileTab);
      this.StoreTabs.Controls.Add(this.SecurityKeyTab);
      this.StoreTabs.Location = new System.Drawing.Point(12, 12);
      this.StoreTabs.Name = "StoreTabs";
      this.StoreTabs.SelectedIndex = 0;
      this.StoreTabs.Size = new System.Drawing.Size(588, 316);
      this.StoreTabs.TabIndex = 7;
      this.StoreTabs.SelectedIndexChanged += new System.EventHandler(this.OnTabChanged);
      // 
      // SystemStoreTab
      // 
      this.SystemStoreTab.Controls.Add(this.SystemCertificatesGroup);
      this.SystemStoreTab.Controls.Add(this.SystemStoreGroup);
      this.SystemStoreTab.Location = new System.Drawing.Point(4, 22);
      this.SystemStoreTab.Name = "SystemStoreTab";
      this.SystemStoreTab.Size = new System.Drawing.Size(580, 290);
      this.SystemStoreTab.TabIndex = 0;
      this.SystemStoreTab.Text = "System Store";
      // 
      // SystemCertificatesGroup
      // 
      this.SystemCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.SystemCertificatesGroup.Controls.Add(this.SystemCertList);
      this.SystemCertificatesGroup.Location = new System.Drawing.Point(3, 55);
      this.SystemCertificatesGroup.Name = "SystemCertificatesGroup";
      this.SystemCertificatesGroup.Size = new System.Drawing.Size(574, 232);
      this.SystemCertificatesGroup.TabIndex = 1;
      this.SystemCertificatesGroup.TabStop = false;
      this.SystemCertificatesGroup.Text = "Certificates";
      // 
      // SystemCertList
      // 
      this.SystemCertList.AllowColumnReorder = true;
      this.SystemCertList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.SystemCertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.SystemIssuedToHeader,
            this.SystemIssuedByHeader,
            this.SystemExpirationHeader,
            this.SystemThumbprintHeader});
      this.SystemCertList.FullRowSelect = true;
      this.SystemCertList.HideSelection = false;
      this.SystemCertList.Location = new System.Drawing.Point(6, 19);
      this.SystemCertList.MultiSelect = false;
      this.SystemCertList.Name = "SystemCertList";
      this.SystemCertList.Size = new System.Drawing.Size(562, 207);
      this.SystemCertList.TabIndex = 0;
      this.SystemCertList.UseCompatibleStateImageBehavior = false;
      this.SystemCertList.View = System.Windows.Forms.View.Details;
      this.SystemCertList.Click += new System.EventHandler(this.OnCertificateClick);
      // 
      // SystemIssuedToHeader
      // 
      this.SystemIssuedToHeader.Text = "Issued To";
      this.SystemIssuedToHeader.Width = 178;
      // 
      // SystemIssuedByHeader
      // 
      this.SystemIssuedByHeader.Text = "Issued By";
      this.SystemIssuedByHeader.Width = 178;
      // 
      // SystemExpirationHeader
      // 
      this.SystemExpirationHeader.Text = "Expiration Date";
      this.SystemExpirationHeader.Width = 85;
      // 
      // SystemThumbprintHeader
      // 
      this.SystemThumbprintHeader.Text = "Thumbprint";
      this.SystemThumbprintHeader.Width = 120;
      // 
      // SystemStoreGroup
      // 
      this.SystemStoreGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.SystemStoreGroup.Controls.Add(this.SystemStoreCombo);
      this.SystemStoreGroup.Location = new System.Drawing.Point(3, 3);
      this.SystemStoreGroup.Name = "SystemStoreGroup";
      this.SystemStoreGroup.Size = new System.Drawing.Size(574, 46);
      this.SystemStoreGroup.TabIndex = 0;
      this.SystemStoreGroup.TabStop = false;
      this.SystemStoreGroup.Text = "Store";
      // 
      // SystemStoreCombo
      // 
      this.SystemStoreCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.SystemStoreCombo.Location = new System.Drawing.Point(6, 19);
      this.SystemStoreCombo.Name = "SystemStoreCombo";
      this.SystemStoreCombo.Size = new System.Drawing.Size(562, 21);
      this.SystemStoreCombo.TabIndex = 0;
      this.SystemStoreCombo.SelectedIndexChanged += new System.EventHandler(this.OnSystemStoreChanged);
      // 
      // UserStoreTab
      // 
      this.UserStoreTab.Controls.Add(this.UserAccountGroup);
      this.UserStoreTab.Controls.Add(this.UserCertificatesGroup);
      this.UserStoreTab.Controls.Add(this.UserStoreGroup);
      this.UserStoreTab.Location = new System.Drawing.Point(4, 22);
      this.UserStoreTab.Name = "UserStoreTab";
      this.UserStoreTab.Size = new System.Drawing.Size(580, 290);
      this.UserStoreTab.TabIndex = 1;
      this.UserStoreTab.Text = "User Store";
      // 
      // UserAccountGroup
      // 
      this.UserAccountGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.UserAccountGroup.Controls.Add(this.CurrentUserLabel);
      this.UserAccountGroup.Controls.Add(this.ChangeUserButton);
      this.UserAccountGroup.Location = new System.Drawing.Point(329, 3);
      this.UserAccountGroup.Name = "UserAccountGroup";
      this.UserAccountGroup.Size = new System.Drawing.Size(248, 46);
      this.UserAccountGroup.TabIndex = 1;
      this.UserAccountGroup.TabStop = false;
      this.UserAccountGroup.Text = "User Account";
      // 
      // CurrentUserLabel
      // 
      this.CurrentUserLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.CurrentUserLabel.Location = new System.Drawing.Point(6, 22);
      this.CurrentUserLabel.Name = "CurrentUserLabel";
      this.CurrentUserLabel.Size = new System.Drawing.Size(155, 18);
      this.CurrentUserLabel.TabIndex = 0;
      this.CurrentUserLabel.Text = "Current User";
      // 
      // ChangeUserButton
      // 
      this.ChangeUserButton.Location = new System.Drawing.Point(167, 17);
      this.ChangeUserButton.Name = "ChangeUserButton";
      this.ChangeUserButton.Size = new System.Drawing.Size(75, 23);
      this.ChangeUserButton.TabIndex = 1;
      this.ChangeUserButton.Text = "Change...";
      this.ChangeUserButton.Click += new System.EventHandler(this.OnChangeUserClick);
      // 
      // UserCertificatesGroup
      // 
      this.UserCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.UserCertificatesGroup.Controls.Add(this.UserCertList);
      this.UserCertificatesGroup.Location = new System.Drawing.Point(3, 55);
      this.UserCertificatesGroup.Name = "UserCertificatesGroup";
      this.UserCertificatesGroup.Size = new System.Drawing.Size(574, 232);
      this.UserCertificatesGroup.TabIndex = 2;
      this.UserCertificatesGroup.TabStop = false;
      this.UserCertificatesGroup.Text = "Certificates";
      // 
      // UserCertList
      // 
      this.UserCertList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.UserCertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.UserIssuedToHeader,
            this.UserIssuedByHeader,
            this.UserExpirationHeader,
            this.UserThumbprintHeader});
      this.UserCertList.FullRowSelect = true;
      this.UserCertList.HideSelection = false;
      this.UserCertList.Location = new System.Drawing.Point(6, 19);
      this.UserCertList.MultiSelect = false;
      this.UserCertList.Name = "UserCertList";
      this.UserCertList.Size = new System.Drawing.Size(562, 207);
      this.UserCertList.TabIndex = 0;
      this.UserCertList.UseCompatibleStateImageBehavior = false;
      this.UserCertList.View = System.Windows.Forms.View.Details;
      this.UserCertList.Click += new System.EventHandler(this.OnCertificateClick);
      // 
      // UserIssuedToHeader
      // 
      this.UserIssuedToHeader.Text = "Issued To";
      this.UserIssuedToHeader.Width = 178;
      // 
      // UserIssuedByHeader
      // 
      this.UserIssuedByHeader.Text = "Issued By";
      this.UserIssuedByHeader.Width = 178;
      // 
      // UserExpirationHeader
      // 
      this.UserExpirationHeader.Text = "Expiration Date";
      this.UserExpirationHeader.Width = 85;
      // 
      // UserThumbprintHeader
      // 
      this.UserThumbprintHeader.Text = "Thumbprint";
      this.UserThumbprintHeader.Width = 120;
      // 
      // UserStoreGroup
      // 
      this.UserStoreGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.UserStoreGroup.Controls.Add(this.UserStoreCombo);
      this.UserStoreGroup.Location = new System.Drawing.Point(3, 3);
      this.UserStoreGroup.Name = "UserStoreGroup";
      this.UserStoreGroup.Size = new System.Drawing.Size(320, 46);
      this.UserStoreGroup.TabIndex = 0;
      this.UserStoreGroup.TabStop = false;
      this.UserStoreGroup.Text = "Store";
      // 
      // UserStoreCombo
      // 
      this.UserStoreCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.UserStoreCombo.Location = new System.Drawing.Point(6, 19);
      this.UserStoreCombo.Name = "UserStoreCombo";
      this.UserStoreCombo.Size = new System.Drawing.Size(308, 21);
      this.UserStoreCombo.TabIndex = 0;
      this.UserStoreCombo.SelectedIndexChanged += new System.EventHandler(this.OnUserStoreChanged);
      // 
      // PfxFileTab
      // 
      this.PfxFileTab.Controls.Add(this.PfxCertificatesGroup);
      this.PfxFileTab.Controls.Add(this.PfxFileGroup);
      this.PfxFileTab.Location = new System.Drawing.Point(4, 22);
      this.PfxFileTab.Name = "PfxFileTab";
      this.PfxFileTab.Size = new System.Drawing.Size(580, 290);
      this.PfxFileTab.TabIndex = 2;
      this.PfxFileTab.Text = "PFX File";
      // 
      // PfxCertificatesGroup
      // 
      this.PfxCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PfxCertificatesGroup.Controls.Add(this.PfxCertList);
      this.PfxCertificatesGroup.Location = new System.Drawing.Point(3, 83);
      this.PfxCertificatesGroup.Name = "PfxCertificatesGroup";
      this.PfxCertificatesGroup.Size = new System.Drawing.Size(574, 204);
      this.PfxCertificatesGroup.TabIndex = 1;
      this.PfxCertificatesGroup.TabStop = false;
      this.PfxCertificatesGroup.Text = "Certificates";
      // 
      // PfxCertList
      // 
      this.PfxCertList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PfxCertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.PfxIssuedToHeader,
            this.PfxIssuedByHeader,
            this.PfxExpirationHeader,
            this.PfxThumbprintHeader});
      this.PfxCertList.FullRowSelect = true;
      this.PfxCertList.HideSelection = false;
      this.PfxCertList.Location = new System.Drawing.Point(6, 19);
      this.PfxCertList.MultiSelect = false;
      this.PfxCertList.Name = "PfxCertList";
      this.PfxCertList.Size = new System.Drawing.Size(562, 179);
      this.PfxCertList.TabIndex = 0;
      this.PfxCertList.UseCompatibleStateImageBehavior = false;
      this.PfxCertList.View = System.Windows.Forms.View.Details;
      this.PfxCertList.Click += new System.EventHandler(this.OnCertificateClick);
      // 
      // PfxIssuedToHeader
      // 
      this.PfxIssuedToHeader.Text = "Issued To";
      this.PfxIssuedToHeader.Width = 178;
      // 
      // PfxIssuedByHeader
      // 
      this.PfxIssuedByHeader.Text = "Issued By";
      this.PfxIssuedByHeader.Width = 178;
      // 
      // PfxExpirationHeader
      // 
      this.PfxExpirationHeader.Text = "Expiration Date";
      this.PfxExpirationHeader.Width = 85;
      // 
      // PfxThumbprintHeader
      // 
      this.PfxThumbprintHeader.Text = "Thumbprint";
      this.PfxThumbprintHeader.Width = 120;
      // 
      // PfxFileGroup
      // 
      this.PfxFileGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PfxFileGroup.Controls.Add(this.PfxOpenButton);
      this.PfxFileGroup.Controls.Add(this.PfxShowPassword);
      this.PfxFileGroup.Controls.Add(this.PfxPasswordLabel);
      this.PfxFileGroup.Controls.Add(this.PfxFileTextBox);
      this.PfxFileGroup.Controls.Add(this.PfxPasswordTextBox);
      this.PfxFileGroup.Controls.Add(this.PfxBrowseButton);
      this.PfxFileGroup.Controls.Add(this.PfxFileLabel);
      this.PfxFileGroup.Location = new System.Drawing.Point(3, 3);
      this.PfxFileGroup.Name = "PfxFileGroup";
      this.PfxFileGroup.Size = new System.Drawing.Size(574, 74);
      this.PfxFileGroup.TabIndex = 0;
      this.PfxFileGroup.TabStop = false;
      this.PfxFileGroup.Text = "PFX File";
      // 
      // PfxOpenButton
      // 
      this.PfxOpenButton.Location = new System.Drawing.Point(493, 45);
      this.PfxOpenButton.Name = "PfxOpenButton";
      this.PfxOpenButton.Size = new System.Drawing.Size(75, 23);
      this.PfxOpenButton.TabIndex = 6;
      this.PfxOpenButton.Text = "Op&en";
      this.PfxOpenButton.UseVisualStyleBackColor = true;
      this.PfxOpenButton.Click += new System.EventHandler(this.OnOpenClick);
      // 
      // PfxShowPassword
      // 
      this.PfxShowPassword.AutoSize = true;
      this.PfxShowPassword.Location = new System.Drawing.Point(385, 49);
      this.PfxShowPassword.Name = "PfxShowPassword";
      this.PfxShowPassword.Size = new System.Drawing.Size(102, 17);
      this.PfxShowPassword.TabIndex = 5;
      this.PfxShowPassword.Text = "S&how Password";
      this.PfxShowPassword.UseVisualStyleBackColor = true;
      this.PfxShowPassword.CheckedChanged += new System.EventHandler(OnShowPasswordChanged);
      // 
      // PfxPasswordLabel
      // 
      this.PfxPasswordLabel.Location = new System.Drawing.Point(6, 50);
      this.PfxPasswordLabel.Name = "PfxPasswordLabel";
      this.PfxPasswordLabel.Size = new System.Drawing.Size(120, 13);
      this.PfxPasswordLabel.TabIndex = 3;
      this.PfxPasswordLabel.Text = "&Password (Optional):";
      // 
      // PfxFileTextBox
      // 
      this.PfxFileTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PfxFileTextBox.Location = new System.Drawing.Point(132, 18);
      this.PfxFileTextBox.Name = "PfxFileTextBox";
      this.PfxFileTextBox.Size = new System.Drawing.Size(355, 20);
      this.PfxFileTextBox.TabIndex = 1;
      this.PfxFileTextBox.TextChanged += new System.EventHandler(this.OnPfxFileChanged);
      // 
      // PfxPasswordTextBox
      // 
      this.PfxPasswordTextBox.Location = new System.Drawing.Point(132, 47);
      this.PfxPasswordTextBox.Name = "PfxPasswordTextBox";
      this.PfxPasswordTextBox.Size = new System.Drawing.Size(200, 20);
      this.PfxPasswordTextBox.TabIndex = 4;
      this.PfxPasswordTextBox.UseSystemPasswordChar = true;
      // 
      // PfxBrowseButton
      // 
      this.PfxBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.PfxBrowseButton.Location = new System.Drawing.Point(493, 16);
      this.PfxBrowseButton.Name = "PfxBrowseButton";
      this.PfxBrowseButton.Size = new System.Drawing.Size(75, 23);
      this.PfxBrowseButton.TabIndex = 2;
      this.PfxBrowseButton.Text = "&Browse...";
      this.PfxBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
      // 
      // PfxFileLabel
      // 
      this.PfxFileLabel.Location = new System.Drawing.Point(6, 21);
      this.PfxFileLabel.Name = "PfxFileLabel";
      this.PfxFileLabel.Size = new System.Drawing.Size(120, 13);
      this.PfxFileLabel.TabIndex = 0;
      this.PfxFileLabel.Text = "PFX &File Location:";
      // 
      // PemTab
      // 
      this.PemTab.Controls.Add(this.PemFileGroup);
      this.PemTab.Controls.Add(this.PemKeyGroup);
      this.PemTab.Location = new System.Drawing.Point(4, 22);
      this.PemTab.Name = "PemTab";
      this.PemTab.Size = new System.Drawing.Size(580, 290);
      this.PemTab.TabIndex = 3;
      this.PemTab.Text = "PEM";
      // 
      // PemFileGroup
      // 
      this.PemFileGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PemFileGroup.Controls.Add(this.PemShowPassword);
      this.PemFileGroup.Controls.Add(this.PemPasswordLabel);
      this.PemFileGroup.Controls.Add(this.PemPasswordTextBox);
      this.PemFileGroup.Controls.Add(this.PemFileLabel);
      this.PemFileGroup.Controls.Add(this.PemOpenButton);
      this.PemFileGroup.Controls.Add(this.PemFileTextBox);
      this.PemFileGroup.Controls.Add(this.PemBrowseButton);
      this.PemFileGroup.Location = new System.Drawing.Point(3, 3);
      this.PemFileGroup.Name = "PemFileGroup";
      this.PemFileGroup.Size = new System.Drawing.Size(574, 74);
      this.PemFileGroup.TabIndex = 0;
      this.PemFileGroup.TabStop = false;
      this.PemFileGroup.Text = "PEM File";
      // 
      // PemShowPassword
      // 
      this.PemShowPassword.AutoSize = true;
      this.PemShowPassword.Location = new System.Drawing.Point(385, 49);
      this.PemShowPassword.Name = "PemShowPassword";
      this.PemShowPassword.Size = new System.Drawing.Size(102, 17);
      this.PemShowPassword.TabIndex = 5;
      this.PemShowPassword.Text = "S&how Password";
      this.PemShowPassword.UseVisualStyleBackColor = true;
      this.PemShowPassword.CheckedChanged += new System.EventHandler(OnShowPasswordChanged);
      // 
      // PemPasswordLabel
      // 
      this.PemPasswordLabel.Location = new System.Drawing.Point(6, 50);
      this.PemPasswordLabel.Name = "PemPasswordLabel";
      this.PemPasswordLabel.Size = new System.Drawing.Size(120, 13);
      this.PemPasswordLabel.TabIndex = 3;
      this.PemPasswordLabel.Text = "&Password (Optional):";
      // 
      // PemPasswordTextBox
      // 
      this.PemPasswordTextBox.Location = new System.Drawing.Point(132, 47);
      this.PemPasswordTextBox.Name = "PemPasswordTextBox";
      this.PemPasswordTextBox.Size = new System.Drawing.Size(200, 20);
      this.PemPasswordTextBox.TabIndex = 4;
      this.PemPasswordTextBox.UseSystemPasswordChar = true;
      // 
      // PemFileLabel
      // 
      this.PemFileLabel.Location = new System.Drawing.Point(6, 21);
      this.PemFileLabel.Name = "PemFileLabel";
      this.PemFileLabel.Size = new System.Drawing.Size(120, 13);
      this.PemFileLabel.TabIndex = 0;
      this.PemFileLabel.Text = "PEM &File Location:";
      // 
      // PemOpenButton
      // 
      this.PemOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.PemOpenButton.Location = new System.Drawing.Point(493, 45);
      this.PemOpenButton.Name = "PemOpenButton";
      this.PemOpenButton.Size = new System.Drawing.Size(75, 23);
      this.PemOpenButton.TabIndex = 6;
      this.PemOpenButton.Text = "Op&en";
      this.PemOpenButton.Click += new System.EventHandler(this.OnOpenClick);
      // 
      // PemFileTextBox
      // 
      this.PemFileTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PemFileTextBox.Location = new System.Drawing.Point(132, 18);
      this.PemFileTextBox.Name = "PemFileTextBox";
      this.PemFileTextBox.Size = new System.Drawing.Size(355, 20);
      this.PemFileTextBox.TabIndex = 1;
      this.PemFileTextBox.TextChanged += new System.EventHandler(this.OnPemFileChanged);
      // 
      // PemBrowseButton
      // 
      this.PemBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.PemBrowseButton.Location = new System.Drawing.Point(493, 16);
      this.PemBrowseButton.Name = "PemBrowseButton";
      this.PemBrowseButton.Size = new System.Drawing.Size(75, 23);
      this.PemBrowseButton.TabIndex = 2;
      this.PemBrowseButton.Text = "&Browse...";
      this.PemBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
      // 
      // PemKeyGroup
      // 
      this.PemKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PemKeyGroup.Controls.Add(this.PemKeyTextBox);
      this.PemKeyGroup.Location = new System.Drawing.Point(3, 83);
      this.PemKeyGroup.Name = "PemKeyGroup";
      this.PemKeyGroup.Size = new System.Drawing.Size(574, 204);
      this.PemKeyGroup.TabIndex = 1;
      this.PemKeyGroup.TabStop = false;
      this.PemKeyGroup.Text = "PEM-Encoded Key";
      // 
      // PemKeyTextBox
      // 
      this.PemKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PemKeyTextBox.Font = new System.Drawing.Font("Courier New", 8.25F);
      this.PemKeyTextBox.Location = new System.Drawing.Point(6, 19);
      this.PemKeyTextBox.Multiline = true;
      this.PemKeyTextBox.Name = "PemKeyTextBox";
      this.PemKeyTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.PemKeyTextBox.Size = new System.Drawing.Size(562, 179);
      this.PemKeyTextBox.TabIndex = 0;
      // 
      // PpkTab
      // 
      this.PpkTab.Controls.Add(this.PpkFileGroup);
      this.PpkTab.Controls.Add(this.PpkKeyGroup);
      this.PpkTab.Location = new System.Drawing.Point(4, 22);
      this.PpkTab.Name = "PpkTab";
      this.PpkTab.Size = new System.Drawing.Size(580, 290);
      this.PpkTab.TabIndex = 3;
      this.PpkTab.Text = "PPK";
      // 
      // PpkFileGroup
      // 
      this.PpkFileGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PpkFileGroup.Controls.Add(this.PpkShowPassword);
      this.PpkFileGroup.Controls.Add(this.PpkPasswordLabel);
      this.PpkFileGroup.Controls.Add(this.PpkPasswordTextBox);
      this.PpkFileGroup.Controls.Add(this.PpkFileLabel);
      this.PpkFileGroup.Controls.Add(this.PpkOpenButton);
      this.PpkFileGroup.Controls.Add(this.PpkFileTextBox);
      this.PpkFileGroup.Controls.Add(this.PpkBrowseButton);
      this.PpkFileGroup.Location = new System.Drawing.Point(3, 3);
      this.PpkFileGroup.Name = "PpkFileGroup";
      this.PpkFileGroup.Size = new System.Drawing.Size(574, 74);
      this.PpkFileGroup.TabIndex = 0;
      this.PpkFileGroup.TabStop = false;
      this.PpkFileGroup.Text = "PPK File";
      // 
      // PpkShowPassword
      // 
      this.PpkShowPassword.AutoSize = true;
      this.PpkShowPassword.Location = new System.Drawing.Point(385, 49);
      this.PpkShowPassword.Name = "PpkShowPassword";
      this.PpkShowPassword.Size = new System.Drawing.Size(102, 17);
      this.PpkShowPassword.TabIndex = 5;
      this.PpkShowPassword.Text = "S&how Password";
      this.PpkShowPassword.UseVisualStyleBackColor = true;
      this.PpkShowPassword.CheckedChanged += new System.EventHandler(OnShowPasswordChanged);
      // 
      // PpkPasswordLabel
      // 
      this.PpkPasswordLabel.Location = new System.Drawing.Point(6, 50);
      this.PpkPasswordLabel.Name = "PpkPasswordLabel";
      this.PpkPasswordLabel.Size = new System.Drawing.Size(120, 13);
      this.PpkPasswordLabel.TabIndex = 3;
      this.PpkPasswordLabel.Text = "&Password (Optional):";
      // 
      // PpkPasswordTextBox
      // 
      this.PpkPasswordTextBox.Location = new System.Drawing.Point(132, 47);
      this.PpkPasswordTextBox.Name = "PpkPasswordTextBox";
      this.PpkPasswordTextBox.Size = new System.Drawing.Size(200, 20);
      this.PpkPasswordTextBox.TabIndex = 4;
      this.PpkPasswordTextBox.UseSystemPasswordChar = true;
      // 
      // PpkFileLabel
      // 
      this.PpkFileLabel.Location = new System.Drawing.Point(6, 21);
      this.PpkFileLabel.Name = "PpkFileLabel";
      this.PpkFileLabel.Size = new System.Drawing.Size(120, 13);
      this.PpkFileLabel.TabIndex = 0;
      this.PpkFileLabel.Text = "PPK &File Location:";
      // 
      // PpkOpenButton
      // 
      this.PpkOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.PpkOpenButton.Location = new System.Drawing.Point(493, 45);
      this.PpkOpenButton.Name = "PpkOpenButton";
      this.PpkOpenButton.Size = new System.Drawing.Size(75, 23);
      this.PpkOpenButton.TabIndex = 6;
      this.PpkOpenButton.Text = "Op&en";
      this.PpkOpenButton.Click += new System.EventHandler(this.OnOpenClick);
      // 
      // PpkFileTextBox
      // 
      this.PpkFileTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PpkFileTextBox.Location = new System.Drawing.Point(132, 18);
      this.PpkFileTextBox.Name = "PpkFileTextBox";
      this.PpkFileTextBox.Size = new System.Drawing.Size(355, 20);
      this.PpkFileTextBox.TabIndex = 1;
      this.PpkFileTextBox.TextChanged += new System.EventHandler(this.OnPpkFileChanged);
      // 
      // PpkBrowseButton
      // 
      this.PpkBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.PpkBrowseButton.Location = new System.Drawing.Point(493, 16);
      this.PpkBrowseButton.Name = "PpkBrowseButton";
      this.PpkBrowseButton.Size = new System.Drawing.Size(75, 23);
      this.PpkBrowseButton.TabIndex = 2;
      this.PpkBrowseButton.Text = "&Browse...";
      this.PpkBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
      // 
      // PpkKeyGroup
      // 
      this.PpkKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PpkKeyGroup.Controls.Add(this.PpkKeyTextBox);
      this.PpkKeyGroup.Location = new System.Drawing.Point(3, 83);
      this.PpkKeyGroup.Name = "PpkKeyGroup";
      this.PpkKeyGroup.Size = new System.Drawing.Size(574, 204);
      this.PpkKeyGroup.TabIndex = 1;
      this.PpkKeyGroup.TabStop = false;
      this.PpkKeyGroup.Text = "PEM-Encoded Key";
      // 
      // PpkKeyTextBox
      // 
      this.PpkKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PpkKeyTextBox.Font = new System.Drawing.Font("Courier New", 8.25F);
      this.PpkKeyTextBox.Location = new System.Drawing.Point(6, 19);
      this.PpkKeyTextBox.Multiline = true;
      this.PpkKeyTextBox.Name = "PpkKeyTextBox";
      this.PpkKeyTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.PpkKeyTextBox.Size = new System.Drawing.Size(562, 179);
      this.PpkKeyTextBox.TabIndex = 0;
      // 
      // PublicKeyTab
      // 
      this.PublicKeyTab.Controls.Add(this.PublicKeyDataGroup);
      this.PublicKeyTab.Controls.Add(this.PublicKeyFileGroup);
      this.PublicKeyTab.Location = new System.Drawing.Point(4, 22);
      this.PublicKeyTab.Name = "PublicKeyTab";
      this.PublicKeyTab.Size = new System.Drawing.Size(580, 290);
      this.PublicKeyTab.TabIndex = 4;
      this.PublicKeyTab.Text = "Public Key / Certificate";
      // 
      // PublicKeyDataGroup
      // 
      this.PublicKeyDataGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PublicKeyDataGroup.Controls.Add(this.PublicKeyTextBox);
      this.PublicKeyDataGroup.Location = new System.Drawing.Point(3, 55);
      this.PublicKeyDataGroup.Name = "PublicKeyDataGroup";
      this.PublicKeyDataGroup.Size = new System.Drawing.Size(574, 232);
      this.PublicKeyDataGroup.TabIndex = 1;
      this.PublicKeyDataGroup.TabStop = false;
      this.PublicKeyDataGroup.Text = "Public Key Data";
      // 
      // PublicKeyTextBox
      // 
      this.PublicKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PublicKeyTextBox.Font = new System.Drawing.Font("Courier New", 8.25F);
      this.PublicKeyTextBox.Location = new System.Drawing.Point(6, 19);
      this.PublicKeyTextBox.Multiline = true;
      this.PublicKeyTextBox.Name = "PublicKeyTextBox";
      this.PublicKeyTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.PublicKeyTextBox.Size = new System.Drawing.Size(562, 207);
      this.PublicKeyTextBox.TabIndex = 0;
      this.PublicKeyTextBox.ModifiedChanged += new System.EventHandler(this.OnPublicKeyModified);
      // 
      // PublicKeyFileGroup
      // 
      this.PublicKeyFileGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PublicKeyFileGroup.Controls.Add(this.PublicKeyOpenButton);
      this.PublicKeyFileGroup.Controls.Add(this.PublicKeyFileTextBox);
      this.PublicKeyFileGroup.Controls.Add(this.PublicKeyBrowseButton);
      this.PublicKeyFileGroup.Location = new System.Drawing.Point(3, 3);
      this.PublicKeyFileGroup.Name = "PublicKeyFileGroup";
      this.PublicKeyFileGroup.Size = new System.Drawing.Size(574, 46);
      this.PublicKeyFileGroup.TabIndex = 0;
      this.PublicKeyFileGroup.TabStop = false;
      this.PublicKeyFileGroup.Text = "Public Key";
      // 
      // PublicKeyOpenButton
      // 
      this.PublicKeyOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.PublicKeyOpenButton.Location = new System.Drawing.Point(493, 17);
      this.PublicKeyOpenButton.Name = "PublicKeyOpenButton";
      this.PublicKeyOpenButton.Size = new System.Drawing.Size(75, 23);
      this.PublicKeyOpenButton.TabIndex = 2;
      this.PublicKeyOpenButton.Text = "Op&en";
      this.PublicKeyOpenButton.Click += new System.EventHandler(this.OnOpenClick);
      // 
      // PublicKeyFileTextBox
      // 
      this.PublicKeyFileTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.PublicKeyFileTextBox.Location = new System.Drawing.Point(6, 19);
      this.PublicKeyFileTextBox.Name = "PublicKeyFileTextBox";
      this.PublicKeyFileTextBox.Size = new System.Drawing.Size(400, 20);
      this.PublicKeyFileTextBox.TabIndex = 0;
      // 
      // PublicKeyBrowseButton
      // 
      this.PublicKeyBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.PublicKeyBrowseButton.Location = new System.Drawing.Point(412, 17);
      this.PublicKeyBrowseButton.Name = "PublicKeyBrowseButton";
      this.PublicKeyBrowseButton.Size = new System.Drawing.Size(75, 23);
      this.PublicKeyBrowseButton.TabIndex = 1;
      this.PublicKeyBrowseButton.Text = "&Browse...";
      this.PublicKeyBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
      // 
      // SshPublicKeyTab
      // 
      this.SshPublicKeyTab.Controls.Add(this.SshKeyFileGroup);
      this.SshPublicKeyTab.Controls.Add(this.SshKeyDataGroup);
      this.SshPublicKeyTab.Location = new System.Drawing.Point(4, 22);
      this.SshPublicKeyTab.Name = "SshPublicKeyTab";
      this.SshPublicKeyTab.Size = new System.Drawing.Size(580, 290);
      this.SshPublicKeyTab.TabIndex = 5;
      this.SshPublicKeyTab.Text = "SSH Public Key";
      // 
      // SshKeyFileGroup
      // 
      this.SshKeyFileGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.SshKeyFileGroup.Controls.Add(this.SshOpenButton);
      this.SshKeyFileGroup.Controls.Add(this.SshFileTextBox);
      this.SshKeyFileGroup.Controls.Add(this.SshBrowseButton);
      this.SshKeyFileGroup.Location = new System.Drawing.Point(3, 3);
      this.SshKeyFileGroup.Name = "SshKeyFileGroup";
      this.SshKeyFileGroup.Size = new System.Drawing.Size(574, 46);
      this.SshKeyFileGroup.TabIndex = 0;
      this.SshKeyFileGroup.TabStop = false;
      this.SshKeyFileGroup.Text = "SSH Public Key";
      // 
      // SshOpenButton
      // 
      this.SshOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.SshOpenButton.Location = new System.Drawing.Point(493, 17);
      this.SshOpenButton.Name = "SshOpenButton";
      this.SshOpenButton.Size = new System.Drawing.Size(75, 23);
      this.SshOpenButton.TabIndex = 2;
      this.SshOpenButton.Text = "Op&en";
      this.SshOpenButton.Click += new System.EventHandler(this.OnOpenClick);
      // 
      // SshFileTextBox
      // 
      this.SshFileTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.SshFileTextBox.Location = new System.Drawing.Point(6, 19);
      this.SshFileTextBox.Name = "SshFileTextBox";
      this.SshFileTextBox.Size = new System.Drawing.Size(400, 20);
      this.SshFileTextBox.TabIndex = 0;
      // 
      // SshBrowseButton
      // 
      this.SshBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.SshBrowseButton.Location = new System.Drawing.Point(412, 17);
      this.SshBrowseButton.Name = "SshBrowseButton";
      this.SshBrowseButton.Size = new System.Drawing.Size(75, 23);
      this.SshBrowseButton.TabIndex = 1;
      this.SshBrowseButton.Text = "&Browse...";
      this.SshBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
      // 
      // SshKeyDataGroup
      // 
      this.SshKeyDataGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.SshKeyDataGroup.Controls.Add(this.SshKeyTextBox);
      this.SshKeyDataGroup.Location = new System.Drawing.Point(3, 55);
      this.SshKeyDataGroup.Name = "SshKeyDataGroup";
      this.SshKeyDataGroup.Size = new System.Drawing.Size(574, 232);
      this.SshKeyDataGroup.TabIndex = 1;
      this.SshKeyDataGroup.TabStop = false;
      this.SshKeyDataGroup.Text = "SSH Public Key Data";
      // 
      // SshKeyTextBox
      // 
      this.SshKeyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.SshKeyTextBox.Font = new System.Drawing.Font("Courier New", 8.25F);
      this.SshKeyTextBox.Location = new System.Drawing.Point(6, 19);
      this.SshKeyTextBox.Multiline = true;
      this.SshKeyTextBox.Name = "SshKeyTextBox";
      this.SshKeyTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.SshKeyTextBox.Size = new System.Drawing.Size(562, 207);
      this.SshKeyTextBox.TabIndex = 0;
      this.SshKeyTextBox.ModifiedChanged += new System.EventHandler(this.OnSshKeyModified);
      // 
      // KeyFileTab
      // 
      this.KeyFileTab.Controls.Add(this.KeyFileGroup);
      this.KeyFileTab.Controls.Add(this.KeyDataGroup);
      this.KeyFileTab.Location = new System.Drawing.Point(4, 22);
      this.KeyFileTab.Name = "KeyFileTab";
      this.KeyFileTab.Size = new System.Drawing.Size(580, 290);
      this.KeyFileTab.TabIndex = 6;
      this.KeyFileTab.Text = "Key File";
      // 
      // KeyFileGroup
      // 
      this.KeyFileGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.KeyFileGroup.Controls.Add(this.KeyFileShowPassword);
      this.KeyFileGroup.Controls.Add(this.KeyFileDescriptionLabel);
      this.KeyFileGroup.Controls.Add(this.KeyFilePasswordLabel);
      this.KeyFileGroup.Controls.Add(this.KeyFilePasswordTextBox);
      this.KeyFileGroup.Controls.Add(this.KeyFileLabel);
      this.KeyFileGroup.Controls.Add(this.KeyFileOpenButton);
      this.KeyFileGroup.Controls.Add(this.KeyFileTextBox);
      this.KeyFileGroup.Controls.Add(this.KeyFileBrowseButton);
      this.KeyFileGroup.Location = new System.Drawing.Point(3, 3);
      this.KeyFileGroup.Name = "KeyFileGroup";
      this.KeyFileGroup.Size = new System.Drawing.Size(574, 105);
      this.KeyFileGroup.TabIndex = 0;
      this.KeyFileGroup.TabStop = false;
      this.KeyFileGroup.Text = "Key File";
      // 
      // KeyFileShowPassword
      // 
      this.KeyFileShowPassword.AutoSize = true;
      this.KeyFileShowPassword.Location = new System.Drawing.Point(385, 79);
      this.KeyFileShowPassword.Name = "KeyFileShowPassword";
      this.KeyFileShowPassword.Size = new System.Drawing.Size(102, 17);
      this.KeyFileShowPassword.TabIndex = 3;
      this.KeyFileShowPassword.Text = "S&how Password";
      this.KeyFileShowPassword.UseVisualStyleBackColor = true;
      this.KeyFileShowPassword.CheckedChanged += new System.EventHandler(OnShowPasswordChanged);
      // 
      // KeyFileDescriptionLabel
      // 
      this.KeyFileDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.KeyFileDescriptionLabel.ForeColor = System.Drawing.SystemColors.ControlText;
      this.KeyFileDescriptionLabel.Location = new System.Drawing.Point(6, 16);
      this.KeyFileDescriptionLabel.Name = "KeyFileDescriptionLabel";
      this.KeyFileDescriptionLabel.Size = new System.Drawing.Size(562, 26);
      this.KeyFileDescriptionLabel.TabIndex = 6;
      this.KeyFileDescriptionLabel.Text = "Use the Browse button below to select a private key file. Key files of all standa" +
          "rd formats are supported including: PFX, PPK, OpenSSH, PEM, etc. After selecti" +
          "ng a file enter the password (if any) and press Open to load the key.";
      // 
      // KeyFilePasswordLabel
      // 
      this.KeyFilePasswordLabel.Location = new System.Drawing.Point(6, 80);
      this.KeyFilePasswordLabel.Name = "KeyFilePasswordLabel";
      this.KeyFilePasswordLabel.Size = new System.Drawing.Size(120, 13);
      this.KeyFilePasswordLabel.TabIndex = 3;
      this.KeyFilePasswordLabel.Text = "&Password (Optional):";
      // 
      // KeyFilePasswordTextBox
      // 
      this.KeyFilePasswordTextBox.Location = new System.Drawing.Point(132, 77);
      this.KeyFilePasswordTextBox.Name = "KeyFilePasswordTextBox";
      this.KeyFilePasswordTextBox.Size = new System.Drawing.Size(200, 20);
      this.KeyFilePasswordTextBox.TabIndex = 2;
      this.KeyFilePasswordTextBox.UseSystemPasswordChar = true;
      // 
      // KeyFileLabel
      // 
      this.KeyFileLabel.Location = new System.Drawing.Point(6, 51);
      this.KeyFileLabel.Name = "KeyFileLabel";
      this.KeyFileLabel.Size = new System.Drawing.Size(120, 13);
      this.KeyFileLabel.TabIndex = 0;
      this.KeyFileLabel.Text = "&File Location:";
      // 
      // KeyFileOpenButton
      // 
      this.KeyFileOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.KeyFileOpenButton.Location = new System.Drawing.Point(493, 75);
      this.KeyFileOpenButton.Name = "KeyFileOpenButton";
      this.KeyFileOpenButton.Size = new System.Drawing.Size(75, 23);
      this.KeyFileOpenButton.TabIndex = 4;
      this.KeyFileOpenButton.Text = "Op&en";
      this.KeyFileOpenButton.Click += new System.EventHandler(this.OnOpenClick);
      // 
      // KeyFileTextBox
      // 
      this.KeyFileTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.KeyFileTextBox.Location = new System.Drawing.Point(132, 48);
      this.KeyFileTextBox.Name = "KeyFileTextBox";
      this.KeyFileTextBox.Size = new System.Drawing.Size(355, 20);
      this.KeyFileTextBox.TabIndex = 0;
      this.KeyFileTextBox.TextChanged += new System.EventHandler(this.OnKeyFileChanged);
      // 
      // KeyFileBrowseButton
      // 
      this.KeyFileBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.KeyFileBrowseButton.Location = new System.Drawing.Point(493, 46);
      this.KeyFileBrowseButton.Name = "KeyFileBrowseButton";
      this.KeyFileBrowseButton.Size = new System.Drawing.Size(75, 23);
      this.KeyFileBrowseButton.TabIndex = 1;
      this.KeyFileBrowseButton.Text = "&Browse...";
      this.KeyFileBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
      // 
      // KeyDataGroup
      // 
      this.KeyDataGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.KeyDataGroup.Controls.Add(this.KeyFormatLabel);
      this.KeyDataGroup.Controls.Add(this.KeyFormatTextBox);
      this.KeyDataGroup.Controls.Add(this.KeyDataTextBox);
      this.KeyDataGroup.Location = new System.Drawing.Point(3, 114);
      this.KeyDataGroup.Name = "KeyDataGroup";
      this.KeyDataGroup.Size = new System.Drawing.Size(574, 173);
      this.KeyDataGroup.TabIndex = 1;
      this.KeyDataGroup.TabStop = false;
      this.KeyDataGroup.Text = "Key Data";
      // 
      // KeyFormatLabel
      // 
      this.KeyFormatLabel.Location = new System.Drawing.Point(6, 16);
      this.KeyFormatLabel.Name = "KeyFormatLabel";
      this.KeyFormatLabel.Size = new System.Drawing.Size(120, 13);
      this.KeyFormatLabel.TabIndex = 1;
      this.KeyFormatLabel.Text = "Key Format :";
      // 
      // KeyFormatTextBox
      // 
      this.KeyFormatTextBox.Location = new System.Drawing.Point(132, 13);
      this.KeyFormatTextBox.Name = "KeyFormatTextBox";
      this.KeyFormatTextBox.ReadOnly = true;
      this.KeyFormatTextBox.Size = new System.Drawing.Size(200, 20);
      this.KeyFormatTextBox.TabIndex = 2;
      // 
      // KeyDataTextBox
      // 
      this.KeyDataTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.KeyDataTextBox.Font = new System.Drawing.Font("Courier New", 8.25F);
      this.KeyDataTextBox.Location = new System.Drawing.Point(6, 39);
      this.KeyDataTextBox.Multiline = true;
      this.KeyDataTextBox.Name = "KeyDataTextBox";
      this.KeyDataTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.KeyDataTextBox.Size = new System.Drawing.Size(562, 128);
      this.KeyDataTextBox.TabIndex = 4;
      // 
      // SecurityKeyTab
      // 
      this.SecurityKeyTab.Controls.Add(this.SecurityKeyGroup);
      this.SecurityKeyTab.Controls.Add(this.SecurityKeyCertsGroup);
      this.SecurityKeyTab.Location = new System.Drawing.Point(4, 22);
      this.SecurityKeyTab.Name = "SecurityKeyTab";
      this.SecurityKeyTab.Size = new System.Drawing.Size(580, 290);
      this.SecurityKeyTab.TabIndex = 6;
      this.SecurityKeyTab.Text = "Security Key";
      // 
      // SecurityKeyGroup
      // 
      this.SecurityKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.SecurityKeyGroup.Controls.Add(this.PkcsLibraryLabel);
      this.SecurityKeyGroup.Controls.Add(this.PkcsLibraryTextBox);
      this.SecurityKeyGroup.Controls.Add(this.PkcsBrowseButton);
      this.SecurityKeyGroup.Controls.Add(this.SecurityKeyLabel);
      this.SecurityKeyGroup.Controls.Add(this.SecurityKeyCombo);
      this.SecurityKeyGroup.Controls.Add(this.PinLabel);
      this.SecurityKeyGroup.Controls.Add(this.PinTextBox);
      this.SecurityKeyGroup.Controls.Add(this.PkcsOpenButton);
      this.SecurityKeyGroup.Location = new System.Drawing.Point(3, 3);
      this.SecurityKeyGroup.Name = "SecurityKeyGroup";
      this.SecurityKeyGroup.Size = new System.Drawing.Size(574, 105);
      this.SecurityKeyGroup.TabIndex = 0;
      this.SecurityKeyGroup.TabStop = false;
      this.SecurityKeyGroup.Text = "Security Key";
      // 
      // PkcsLibraryLabel
      // 
      this.PkcsLibraryLabel.Location = new System.Drawing.Point(6, 21);
      this.PkcsLibraryLabel.Name = "PkcsLibraryLabel";
      this.PkcsLibraryLabel.Size = new System.Drawing.Size(130, 13);
      this.PkcsLibraryLabel.TabIndex = 0;
      this.PkcsLibraryLabel.Text = "PKCS#11 &Library:";
      // 
      // PkcsLibraryTextBox
      // 
      this.PkcsLibraryTextBox.Location = new System.Drawing.Point(140, 18);
      this.PkcsLibraryTextBox.Name = "PkcsLibraryTextBox";
      this.PkcsLibraryTextBox.Size = new System.Drawing.Size(347, 20);
      this.PkcsLibraryTextBox.TabIndex = 1;
      this.PkcsLibraryTextBox.TextChanged += new System.EventHandler(this.OnPkcs11PathChanged);
      // 
      // PkcsBrowseButton
      // 
      this.PkcsBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.PkcsBrowseButton.Location = new System.Drawing.Point(493, 16);
      this.PkcsBrowseButton.Name = "PkcsBrowseButton";
      this.PkcsBrowseButton.Size = new System.Drawing.Size(75, 23);
      this.PkcsBrowseButton.TabIndex = 2;
      this.PkcsBrowseButton.Text = "&Browse...";
      this.PkcsBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
      // 
      // SecurityKeyLabel
      // 
      this.SecurityKeyLabel.Location = new System.Drawing.Point(6, 51);
      this.SecurityKeyLabel.Name = "SecurityKeyLabel";
      this.SecurityKeyLabel.Size = new System.Drawing.Size(130, 13);
      this.SecurityKeyLabel.TabIndex = 0;
      this.SecurityKeyLabel.Text = "Security Key (PKCS #11)";
      // 
      // SecurityKeyCombo
      // 
      this.SecurityKeyCombo.Location = new System.Drawing.Point(140, 48);
      this.SecurityKeyCombo.Name = "SecurityKeyCombo";
      this.SecurityKeyCombo.Size = new System.Drawing.Size(347, 20);
      this.SecurityKeyCombo.TabIndex = 1;
      this.SecurityKeyCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.SecurityKeyCombo.Items.Add("(No security key found)");
      this.SecurityKeyCombo.SelectedIndex = 0;
      this.SecurityKeyCombo.Enabled = false;
      // 
      // PinLabel
      // 
      this.PinLabel.Location = new System.Drawing.Point(6, 81);
      this.PinLabel.Name = "PinLabel";
      this.PinLabel.Size = new System.Drawing.Size(130, 13);
      this.PinLabel.TabIndex = 0;
      this.PinLabel.Text = "&PIN:";
      // 
      // PinTextBox
      // 
      this.PinTextBox.Location = new System.Drawing.Point(140, 78);
      this.PinTextBox.Name = "PinTextBox";
      this.PinTextBox.Size = new System.Drawing.Size(347, 20);
      this.PinTextBox.UseSystemPasswordChar = true;
      this.PinTextBox.TabIndex = 1;
      this.PinTextBox.Enabled = false;
      // 
      // PkcsOpenButton
      // 
      this.PkcsOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.PkcsOpenButton.Location = new System.Drawing.Point(493, 76);
      this.PkcsOpenButton.Name = "bBrowsePKCS11Lib";
      this.PkcsOpenButton.Size = new System.Drawing.Size(75, 23);
      this.PkcsOpenButton.TabIndex = 2;
      this.PkcsOpenButton.Text = "&Open";
      this.PkcsOpenButton.Enabled = false;
      this.PkcsOpenButton.Click += new System.EventHandler(this.OnPkcsOpenClick);
      // 
      // SecurityKeyCertsGroup
      // 
      this.SecurityKeyCertsGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.SecurityKeyCertsGroup.Controls.Add(this.SecurityKeyCertList);
      this.SecurityKeyCertsGroup.Location = new System.Drawing.Point(3, 110);
      this.SecurityKeyCertsGroup.Name = "gbSecurityKeyData";
      this.SecurityKeyCertsGroup.Size = new System.Drawing.Size(574, 184);
      this.SecurityKeyCertsGroup.TabIndex = 1;
      this.SecurityKeyCertsGroup.TabStop = false;
      this.SecurityKeyCertsGroup.Text = "Certificates";
      // 
      // SecurityKeyCertList
      // 
      this.SecurityKeyCertList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                              | System.Windows.Forms.AnchorStyles.Left) 
                                                              | System.Windows.Forms.AnchorStyles.Right)));
      this.SecurityKeyCertList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.SecurityKeyIssuedToHeader,
            this.SecurityKeyIssuedByHeader,
            this.SecurityKeyExpirationHeader,
            this.SecurityKeyThumbprintHeader});
      this.SecurityKeyCertList.FullRowSelect = true;
      this.SecurityKeyCertList.HideSelection = false;
      this.SecurityKeyCertList.Location = new System.Drawing.Point(6, 19);
      this.SecurityKeyCertList.MultiSelect = false;
      this.SecurityKeyCertList.Name = "SecurityKeyCertList";
      this.SecurityKeyCertList.Size = new System.Drawing.Size(562, 156);
      this.SecurityKeyCertList.TabIndex = 0;
      this.SecurityKeyCertList.UseCompatibleStateImageBehavior = false;
      this.SecurityKeyCertList.View = System.Windows.Forms.View.Details;
      this.SecurityKeyCertList.Click += new System.EventHandler(this.OnCertificateClick);
      // 
      // SecurityKeyIssuedToHeader
      // 
      this.SecurityKeyIssuedToHeader.Text = "Issued To";
      this.SecurityKeyIssuedToHeader.Width = 178;
      // 
      // SecurityKeyIssuedByHeader
      // 
      this.SecurityKeyIssuedByHeader.Text = "Issued By";
      this.SecurityKeyIssuedByHeader.Width = 178;
      // 
      // SecurityKeyExpirationHeader
      // 
      this.SecurityKeyExpirationHeader.Text = "Expiration Date";
      this.SecurityKeyExpirationHeader.Width = 85;
      // 
      // SecurityKeyThumbprintHeader
      // 
      this.SecurityKeyThumbprintHeader.Text = "Thumbprint";
      this.SecurityKeyThumbprintHeader.Width = 120;
      // 
      // CertificateSelectorForm
      // 
      this.AcceptButton = this.OkBtn;
      this.CancelButton = this.CancelBtn;
      this.ClientSize = new System.Drawing.Size(612, 369);
      this.Controls.Add(this.StoreTabs);
      this.Controls.Add(this.OkBtn);
      this.Controls.Add(this.ClearBtn);
      this.Controls.Add(this.CancelBtn);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Name = "CertificateSelectorForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Select a Public Key or Certificate";
      this.StoreTabs.ResumeLayout(false);
      this.SystemStoreTab.ResumeLayout(false);
      this.SystemCertificatesGroup.ResumeLayout(false);
      this.SystemStoreGroup.ResumeLayout(false);
      this.UserStoreTab.ResumeLayout(false);
      this.UserAccountGroup.ResumeLayout(false);
      this.UserCertificatesGroup.ResumeLayout(false);
      this.UserStoreGroup.ResumeLayout(false);
      this.PfxFileTab.ResumeLayout(false);
      this.PfxCertificatesGroup.ResumeLayout(false);
      this.PfxFileGroup.ResumeLayout(false);
      this.PfxFileGroup.PerformLayout();
      this.PemTab.ResumeLayout(false);
      this.PemFileGroup.ResumeLayout(false);
      this.PemFileGroup.PerformLayout();
      this.PemKeyGroup.ResumeLayout(false);
      this.PemKeyGroup.PerformLayout();
      this.PpkTab.ResumeLayout(false);
      this.PpkFileGroup.ResumeLayout(false);
      this.PpkFileGroup.PerformLayout();
      this.PpkKeyGroup.ResumeLayout(false);
      this.PpkKeyGroup.PerformLayout();
      this.PublicKeyTab.ResumeLayout(false);
      this.PublicKeyDataGroup.ResumeLayout(false);
      this.PublicKeyDataGroup.PerformLayout();
      this.PublicKeyFileGroup.ResumeLayout(false);
      this.PublicKeyFileGroup.PerformLayout();
      this.SshPublicKeyTab.ResumeLayout(false);
      this.SshKeyFileGroup.ResumeLayout(false);
      this.SshKeyFileGroup.PerformLayout();
      this.SshKeyDataGroup.ResumeLayout(false);
      this.SshKeyDataGroup.PerformLayout();
      this.KeyFileTab.ResumeLayout(false);
      this.KeyFileGroup.ResumeLayout(false);
      this.KeyFileGroup.PerformLayout();
      this.KeyDataGroup.ResumeLayout(false);
      this.KeyDataGroup.PerformLayout();
      this.SecurityKeyTab.ResumeLayout(false);
      this.SecurityKeyGroup.ResumeLayout(false);
      this.SecurityKeyGroup.PerformLayout();
      this.SecurityKeyCertsGroup.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    private void OnClearClick(object sender, System.EventArgs e)
    {
      // Clearing row selections does not raise Click, so the tabs' Tags are cleared separately
      // below.
      SystemCertList.SelectedItems.Clear();
      UserCertList.SelectedItems.Clear();
      PfxCertList.SelectedItems.Clear();
      // When a path box held text, emptying it raises its TextChanged handler, which also resets
      // that tab's password and key data and nulls its Tag.
      this.PfxFileTextBox.Text = string.Empty;
      PemFileTextBox.Text      = string.Empty;
      PpkFileTextBox.Text      = string.Empty;
      KeyFileTextBox.Text      = string.Empty;

      // Every remaining tab's Tag is nulled, store and security key tabs included, so
      // UpdateSelection finds nothing selected.
      for (int i = 0; i < StoreTabs.TabCount; i++) StoreTabs.TabPages[i].Tag = null;
      UpdateSelection();
    }

    private void OnOkClick(object sender, System.EventArgs e)
    {
      // For file-based tabs with nothing loaded yet, OK first runs that tab's Open action. If the
      // load fails, the dialog stays open.
      if (selectedEntry == null) {
        if (StoreTabs.SelectedTab == PfxFileTab) {
          OnOpenClick(PfxOpenButton, null);
        }
        else if (StoreTabs.SelectedTab == PemTab) {
          OnOpenClick(PemOpenButton, null);
        }
        else if (StoreTabs.SelectedTab == PpkTab) {
          OnOpenClick(PpkOpenButton, null);
        }
        else if (StoreTabs.SelectedTab == this.PublicKeyTab) {
          OnOpenClick(PublicKeyOpenButton, null);
        }
        else if (StoreTabs.SelectedTab == this.SshPublicKeyTab) {
          OnOpenClick(SshOpenButton, null);
        }
        else if (StoreTabs.SelectedTab == this.KeyFileTab) {
          OnOpenClick(KeyFileOpenButton, null);
        }
        else if (StoreTabs.SelectedTab == this.SecurityKeyTab) { // pin might be required but not specified
          // The user has to open the key and click a certificate row, which sets the tab's Tag;
          // until then the dialog stays open.
          this.DialogResult = DialogResult.None;
          return;
        }

        // The loaders end in UpdateSelection, so selectedEntry is non-null here only if the Open
        // action stored an entry in the tab's Tag; store tabs with no clicked row also end here.
        if (selectedEntry == null) {
          this.DialogResult = DialogResult.None;
          return;
        }
      }

      this.DialogResult = DialogResult.OK;
    }

    private void OnTabChanged(object sender, System.EventArgs e) {
      // Skipped in design mode so no store listing runs there.
      if (DesignMode) return;

      if (StoreTabs.SelectedTab == this.SystemStoreTab) {
        // Store tabs are re-listed on every visit: ListStores selects the first store, whose combo
        // handler lists its certificates, and SelectCertificate then reselects the entry this tab
        // remembered in its Tag. Other tabs keep their controls and only refresh OK and Clear.
        ListStores(1, SystemStoreCombo);
        SelectCertificate(this.SystemCertList, SystemStoreTab.Tag as KeyEntry);
      }
      else if (StoreTabs.SelectedTab == UserStoreTab) {
        LoadUserStore();
        SelectCertificate(this.UserCertList, UserStoreTab.Tag as KeyEntry);
      }
      else if (StoreTabs.SelectedTab == PfxFileTab) {
        SelectCertificate(this.PfxCertList, PfxFileTab.Tag as KeyEntry);
      }
      UpdateSelection();
    }
    /// <summary>
    /// Handlers with empty bodies accept the backend's other callbacks and ignore them; only the
    /// two k handlers collect data.
    /// </summary>
    void IBackendEvents.w(byte[] data, string text, string value, string info, int code, int count) {}

    /// <summary>
    /// Adds one CertificateListItem per callback, skipping certificates without a private key in
    /// private-only mode.
    /// </summary>
    void IBackendEvents.k(byte[] encoded, string subject, string issuer, string serial, bool hasPrivateKey) {
      if (!privateOnly || hasPrivateKey) {
        // When backend.T() is 20, the value OnPkcsOpenClick passes to backend.g, the encoded bytes
        // take the place of backend.D() as the second argument.
        if (backend.T() == 20) {
          certificates.Add(new CertificateListItem(backend.T(), encoded, backend.U(), encoded));
        }
        else {
          certificates.Add(new CertificateListItem(backend.T(), backend.D(), backend.U(), encoded));
        }
      }
    }

    void IBackendEvents.s(string text, int code, string value, int count) {}

    void IBackendEvents.FireError(int code, string description) {}

    /// <summary>
    /// Collects one store name per callback for ListStores to read.
    /// </summary>
    void IBackendEvents.k(string storeName) {
	    storeNames.Add(storeName);
    }

    void IBackendEvents.o(int code, string text, string value) {}

    ///
    /// Property Get Methods
    ///

    protected KeyEntry GetSelectedEntry() {
      return selectedEntry;
    }

    ///
    /// Property Set Methods
    ///

    protected void SetSelectedEntry(KeyEntry entry) {
      // Reopens a saved entry in two passes: the first switch selects the tab matching entry.q(),
      // OnTabChanged refreshes that tab's lists, and the second switch loads or reselects the
      // entry there. A null entry shows the System Store tab with nothing selected; q() values not
      // listed leave the tab as it is and load nothing.
      try {
        if (entry != null) {
          switch (entry.q()) {
            case 0:
              StoreTabs.SelectedTab = UserStoreTab;
              break;
            case 1:
              StoreTabs.SelectedTab = SystemStoreTab;
              break;
            case 2:
              StoreTabs.SelectedTab = PfxFileTab;
              break;
            case 6:
              StoreTabs.SelectedTab = PemTab;
              break;
            case 14:
              StoreTabs.SelectedTab = PpkTab;
              break;
            case 8:
            case 9:
              StoreTabs.SelectedTab = PublicKeyTab;
              break;
            case 10:
            case 13:
              StoreTabs.SelectedTab = SshPublicKeyTab;
              break;
            case 20:
              StoreTabs.SelectedTab = SecurityKeyTab;
              break;
            default:
              break;
          }
        } else {
          StoreTabs.SelectedTab = SystemStoreTab;
        }
      
        // Must come between the two switches: for store entries it lists the store's certificates,
        // which SelectCertificate needs in order to find the entry.
        OnTabChanged(null,null);

        if (entry != null) {
          switch (entry.q()) {
            case 0:
              this.SelectCertificate(this.UserCertList, entry);
              break;
            case 1:
              this.SelectCertificate(this.SystemCertList, entry);
              break;
            case 2:
              this.LoadPfx(entry);
              break;
            case 6:
              this.LoadPem(entry);
              break;
            case 14: // SS_CF_PPK_FILE
              this.LoadPpk(entry);
              break;
            case 8:
            case 9:
              LoadPublicKey(entry);
              break;
            case 10:
            case 13:
              this.LoadSshKey(entry);
              break;
            case 20:
              this.LoadSecurityKey(entry);
              break;
            default:
              break;
          }
        }
      }
      catch (Exception ex) {
        // Any exception from the loaders is shown in a message box and not rethrown to the caller.
        MessageBox.Show(this, ex.Message, "Error Reloading Certificate", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private void LoadUserStore() {
      string domain = Environment.UserDomainName;
      string username = Environment.UserName;

      if (domain.Length > 0) {
        CurrentUserLabel.Text = domain + "\\" + username;
      }
      else {
        CurrentUserLabel.Text = username;
      }

      // Location 0 routes ListStores to ListUserStores, the same value OnUserStoreChanged uses.
      this.ListStores(0, UserStoreCombo);
    }

    private void ListStores(int location, ComboBox combo) {
      // Enumerate the stores at the location, add an item to the combo box
      // for each and select the first one
      storeNames.Clear();
      combo.Items.Clear();

      // backend.g receives the location before enumeration; the switch then calls the matching
      // list method, 0 for user and 1 for system, and any other value lists nothing.
      backend.g(location);

      switch (location) {
        case 0:
          ListUserStores();
          break;
        case 1:
          ListSystemStores();
          break;
      }

      // storeNames now holds what IBackendEvents.k(string) collected during the call above.
      foreach(string store in storeNames) {
        combo.Items.Add(store);
      }

      if  (combo.Items.Count > 0) {
        // The combo was just cleared, so its index was -1; setting 0 raises SelectedIndexChanged,
        // which opens that store and fills its certificate list.
        combo.SelectedIndex = 0;
      }

      // Cleared again so the names do not linger until the next enumeration.
      storeNames.Clear();
    }

    /// <summary>
    /// Passes the location, the password and the store name run through Base64Utility.Fv to the
    /// backend in that order; OnPkcsOpenClick makes a similar sequence with location 20.
    /// </summary>
    private void OpenStore(int location, string storeName, string password) {
      backend.g(location);

      backend.J(password);
      backend.H(Base64Utility.Fv(storeName));
    }

    private void OnUserStoreChanged(object sender, System.EventArgs e) {
      // Store tabs always open their stores with an empty password.
      OpenStore(0, (string)((ComboBox) sender).SelectedItem, "");
      ListCertificates(UserCertList);
    }
    
    private void OnSystemStoreChanged(object sender, System.EventArgs e) {
      OpenStore(1, (string)((ComboBox) sender).SelectedItem, "");
      ListCertificates(SystemCertList);
    }

    /// <summary>
    /// Rebuilds the list from scratch: rows are cleared, the backend is asked for certificates, and
    /// each collected CertificateListItem becomes a row whose sub-items fill the Issued To, Issued
    /// By, Expiration Date and Thumbprint columns, with the item itself in the row's Tag for
    /// OnCertificateClick and SelectCertificate.
    /// </summary>
    private void ListCertificates(System.Windows.Forms.ListView list) {
      list.Items.Clear();
      list.Focus();
      certificates.Clear();
      ListStoreCertificates();
  
      foreach(CertificateListItem cert in certificates) {
        if (firstOnly && list == PfxCertList && list.Items.Count > 0) break;

        ListViewItem li = new ListViewItem();
        try {
          if (reverseNames) {
            li.Text = ReverseDistinguishedName(cert.y());
            li.SubItems.Add(ReverseDistinguishedName(cert.p()));
          }
          else {
            li.Text = cert.y();
            li.SubItems.Add(cert.p());
          }

          // A date that does not parse throws here and the empty catch skips that row, so the list
          // can be shorter than the certificates received.
          li.SubItems.Add(FormatDate(cert.J()));
          li.SubItems.Add(cert.g());
          li.Tag = cert;
          list.Items.Add(li);
        }
        catch (Exception) {}
      }
      // Emptied afterwards so the collected items are not held past this listing.
      certificates.Clear();
    }

    private string ReverseDistinguishedName(string name) {
      // this only splits on unescaped commas outside of string sections, it won't work if there is extra spacing or semicolons mixed in

      string result = "";
      System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();

      // Each pass cuts the text at the first top-level comma and trims leading spaces from the
      // rest; e.g. CN=A, O=B, C=US yields parts CN=A, O=B and C=US, which are joined in reverse as
      // C=US, O=B, CN=A.
      while (name.Length > 0)
      {
        bool string_escape = false;
        bool splitonpos = false;

        for (int i = 0; i < name.Length; i++)
        {
          char ch = name[i];
          // A backslash skips the next character, so an escaped comma as in CN=A\, B stays inside
          // its part.
          if (ch == '\\') { ++i; continue; }

          // in a string section
          if (string_escape) {
            // Inside double quotes commas are ignored until the closing quote, so O="X, Y" remains
            // one part.
            if (ch == '"') { string_escape = false; continue; }
          }

          // not in a string section
          else {
            if (ch == '"') { string_escape = true; continue; }
            if (ch == ',') {
              splitonpos = true;
              parts.Add(name.Substring(0, i));
              name = name.Substring(i + 1).TrimStart();
              break;
            }
          }
        }

        // No top-level comma is left, so the remainder becomes the last part and the outer loop
        // ends.
        if (!splitonpos) { parts.Add(name); name = ""; }
      }

      for (int i = parts.Count - 1; i >= 0; --i)
      {
        if (result.Length > 0) result += ", ";
        result += parts[i];
      }

      return result;
    }

    private void OnCertificateClick(object sender, System.EventArgs e) {
      System.Windows.Forms.ListView lv = sender as System.Windows.Forms.ListView;
      System.Windows.Forms.TabPage tp = null;
      if (lv == SystemCertList) tp = this.SystemStoreTab;
      if (lv == UserCertList) tp = UserStoreTab;
      if (lv == PfxCertList) tp = PfxFileTab;
      if (lv == SecurityKeyCertList) tp = SecurityKeyTab;
      // The tab's Tag is cleared first, so a click on empty space or a failed load leaves the tab
      // with no selection.
      tp.Tag = null;

      try {
        if (lv != null && lv.SelectedItems.Count > 0)
        {
          if (lv.SelectedItems[0].Tag is CertificateListItem)
          {
            KeyEntry cert = ((CertificateListItem)lv.SelectedItems[0].Tag).W();
            // The entry is handed to backend.D before it is stored, so an exception there leaves
            // the Tag null.
            backend.D(cert);
            tp.Tag = cert;
          }
        }
      }
      catch (Exception ex) {
        MessageBox.Show(this, ex.Message, "Error Loading Certificate", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }

      UpdateSelection();
    }

    /// <summary>
    /// Only the system, user and PFX lists map to a tab here. The tab's Tag is first set to the
    /// given entry, then replaced by the list's own entry when a row has the same ok() and oI()
    /// values; without a match the passed entry stays in the Tag while no row is selected.
    /// </summary>
    private void SelectCertificate(System.Windows.Forms.ListView list, KeyEntry entry) {
      list.SelectedItems.Clear();
      list.Focus();

      System.Windows.Forms.TabPage tp = null;
      if (list == SystemCertList) tp = this.SystemStoreTab;
      if (list == UserCertList) tp = UserStoreTab;
      if (list == PfxCertList) tp = PfxFileTab;
      tp.Tag = entry;

      if (entry == null)
      {
        list.SelectedIndices.Clear();
        UpdateSelection();
      }
      else
      {
        foreach(ListViewItem item in list.Items) {
          
          // Every row's Tag must be a CertificateListItem, as ListCertificates builds them; the
          // first match wins.
          KeyEntry cert = ((CertificateListItem)item.Tag).W();

          if (cert.ok() == entry.ok() && cert.oI() == entry.oI()) {
            item.Selected = true;
            item.Focused = true;
            tp.Tag = cert;
            break;
          }
        }
        UpdateSelection();
      }
    }

    /// <summary>
    /// Routes by sender; the PEM browse button has no explicit branch and falls to the last two
    /// cases, where privateOnly chooses between a private-key filter and one listing public and
    /// private key files.
    /// </summary>
    private void OnBrowseClick(object sender, System.EventArgs e) {
      if (sender == this.PfxBrowseButton) {
        if (BrowseFile(this.PfxFileTextBox, "PFX Files (*.pfx;*.p12)|*.pfx;*.p12")) {
          // A chosen PFX file is opened at once with PfxBrowseButton as sender, which makes
          // OnOpenClick prompt for a password.
          OnOpenClick(this.PfxBrowseButton, e);
        }
      }
      else if (sender == this.PublicKeyBrowseButton) BrowseFile(PublicKeyFileTextBox, "Certificate Files (*.cer;*.der)|*.cer;*.der");
      else if (sender == SshBrowseButton) BrowseFile(SshFileTextBox, "SSH Public Key Files (*)|*");
      else if (sender == PpkBrowseButton) BrowseFile(PpkFileTextBox, "PuTTY Private Key Files (*.ppk)|*.ppk");
      else if (sender == PkcsBrowseButton) BrowseFile(PkcsLibraryTextBox, "PKCS#11 Library (*.dll)|*.dll");
      else if (sender == KeyFileBrowseButton) ShowOpenDialog(KeyFileTextBox, "All Files (*.*)|*.*|PFX Files (*.pfx;*.p12)|*.pfx;*.p12|PuTTY Private Key Files (*.ppk)|*.ppk|Private Key Files (*.pem;*.priv)|*.pem;*.priv", false);
      else if (privateOnly) BrowseFile(PemFileTextBox, "Private Key Files (*.pem;*.priv)|*.pem;*.priv");
      else BrowseFile(PemFileTextBox, "Public Key Files (*.pem;*.pub)|*.pem;*.pub|Private Key Files (*.priv)|*.priv");
    }

    private bool BrowseFile(System.Windows.Forms.TextBox target, string filter) {
      return ShowOpenDialog(target, filter, true);
    }

    /// <summary>
    /// Writes the chosen path into target and returns true; cancelling leaves target untouched and
    /// returns false. Writing the path raises that box's TextChanged handler where one is wired.
    /// </summary>
    private bool ShowOpenDialog(System.Windows.Forms.TextBox target, string filter, bool add_all) {
      // With add_all an All Files entry is appended, e.g. the PPK filter ends in |All Files
      // (*.*)|*.*.
      if (add_all) OpenDialog.Filter = filter + "|All Files (*.*)|*.*";
      if (OpenDialog.ShowDialog() == DialogResult.OK) {
        target.Text = OpenDialog.FileName;
        return true;
      }
      return false;
    }

    /// <summary>
    /// The path is set first because its TextChanged handler clears the password, the PFX list and
    /// the Tag; the password is written after that and survives.
    /// </summary>
    private void LoadPfx(KeyEntry entry) {
      PfxFileTextBox.Text = Base64Utility.Fn(entry.c());
      PfxPasswordTextBox.Text = entry.I();
      // Opening the file as a store at location 2 lists its certificates, and SelectCertificate
      // then marks the row matching the entry and stores it in the Tag.
      OpenStore(2, PfxFileTextBox.Text, PfxPasswordTextBox.Text);
      ListCertificates(PfxCertList);
      this.SelectCertificate(PfxCertList, entry);

      UpdateSelection();
    }

    /// <summary>
    /// Same ordering as LoadPfx: setting the path resets the password, key text and Tag through
    /// OnPemFileChanged, and the following lines refill them.
    /// </summary>
    private void LoadPem(KeyEntry entry) {
      PemFileTextBox.Text = Base64Utility.Fn(entry.c());
      PemPasswordTextBox.Text = entry.I();
      PemKeyTextBox.Text = entry.og();
    
      // The text from Base64Utility.Fn of entry.T() is appended on its own line only when
      // non-empty.
      string s = Base64Utility.Fn(entry.T());
      if (s.Length > 0) PemKeyTextBox.Text += "\r\n" + s;
      
      PemTab.Tag = entry;
      UpdateSelection();
    }
    /// <summary>
    /// Mirrors LoadPem for the PPK controls; OnPpkFileChanged resets them when the path is set, so
    /// the path must come first.
    /// </summary>
    private void LoadPpk(KeyEntry entry) {
      PpkFileTextBox.Text = Base64Utility.Fn(entry.c());
      PpkPasswordTextBox.Text = entry.I();
      PpkKeyTextBox.Text = entry.og();
  
      string s = Base64Utility.Fn(entry.T());
      if (s.Length > 0) PpkKeyTextBox.Text += "\r\n" + s;

      PpkTab.Tag = entry;
      UpdateSelection();
    }

    private void OnPublicKeyModified(object sender, System.EventArgs e) {
      // ModifiedChanged fires on both flips; only the flip to true from a user edit is acted on,
      // and LoadPublicKey's reset to false raises the event again, which this check ignores.
      if (PublicKeyTextBox.Modified)
      {
        try {
          string key = PublicKeyTextBox.Text;
          // Emptying the box clears the tab's selection; other text is parsed into a KeyEntry, and
          // a parse failure is shown without changing the Tag.
          if (key.Length == 0) LoadPublicKey(null);
          else LoadPublicKey(new KeyEntry(Base64Utility.Fv(key)));
        }
        catch (Exception ex) {
          MessageBox.Show(this, ex.Message, "Error Parsing Public Key Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
    }
    private void LoadPublicKey(KeyEntry entry) {
      if (entry != null)
      {
        // With q() equal to 8 the file box gets c() and the text box T(); every other entry shows
        // c() in the text box with an empty file box.
        if (entry.q() == 8)
        {
          PublicKeyFileTextBox.Text = Base64Utility.Fn(entry.c());
          PublicKeyTextBox.Text = Base64Utility.Fn(entry.T());
        }
        else
        {
          PublicKeyFileTextBox.Text = "";
          PublicKeyTextBox.Text = Base64Utility.Fn(entry.c());
        }
      }
      else
      {
        PublicKeyFileTextBox.Text = "";
        PublicKeyTextBox.Text = "";
      }

      // Reset so the next user edit sets Modified to true again and raises ModifiedChanged.
      PublicKeyTextBox.Modified = false;
      this.PublicKeyTab.Tag = entry;
      UpdateSelection();
    }

    private void OnSshKeyModified(object sender, System.EventArgs e) {
      // Same pattern as OnPublicKeyModified; pasted text becomes a KeyEntry built with 10, a file
      // opened through OnOpenClick uses 13, and SetSelectedEntry sends both values to this tab.
      if (SshKeyTextBox.Modified)
      {
        try {
          string key = SshKeyTextBox.Text;
          if (key.Length == 0) LoadSshKey(null);
          else LoadSshKey(new KeyEntry(10, Base64Utility.Fv(key), "", "*"));
        }
        catch (Exception ex) {
          MessageBox.Show(this, ex.Message, "Error Parsing SSH Public Key Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
    }

    private void LoadSshKey(KeyEntry entry) {
      if (entry != null)
      {
        SshKeyTextBox.Text = Base64Utility.Fn(entry.T());
      }
      else
      {
        SshKeyTextBox.Text = "";
      }

      // Reset for the same reason as in LoadPublicKey.
      SshKeyTextBox.Modified = false;
      SshPublicKeyTab.Tag = entry;
      UpdateSelection();
    }

    /// <summary>
    /// Fills the Key File tab; the path must be set first, since OnKeyFileChanged clears the
    /// password, format and data boxes.
    /// </summary>
    private void LoadKeyFile(KeyEntry entry) {
      int type  = entry.q();

      KeyFileTextBox.Text = Base64Utility.Fn(entry.c());
      KeyFilePasswordTextBox.Text = entry.I();

      // For q() equal to 2 the data box shows a summary built from hz(), ok() and hF() with a hint
      // to use the PFX tab; otherwise it shows og() followed by T() on a new line when non-empty.
      if (type == 2)
      {
        KeyDataTextBox.Text = string.Format("Certificate Details: \r\n  Subject: {0}\r\n  Issuer: {1}\r\n  Exp Date: {2}\r\n\r\nNote: If your PFX file contains multiple certificates use the PFX tab to select the desired certificate.", entry.hz(), entry.ok(), entry.hF());
      }
      else
      {
        KeyDataTextBox.Text = entry.og();
        string s = Base64Utility.Fn(entry.T());
        if (s.Length > 0) KeyDataTextBox.Text += "\r\n" + s;
      }

      // Only 2, 6 and 14 get a format name; any other value leaves the format box unchanged.
      if (type == 2) KeyFormatTextBox.Text = "PFX";
      else if (type == 6) KeyFormatTextBox.Text = "PEM";
      else if (type == 14) KeyFormatTextBox.Text = "PPK";

      KeyFileTab.Tag = entry;
      UpdateSelection();
    }

    /// <summary>
    /// Restores a PKCS#11 selection: the backend splits the stored parameters, the library path is
    /// filled, slots are re-enumerated, the slot with the matching id is chosen, the token is
    /// opened and the row with the matching thumbprint is clicked. Any step that fails throws into
    /// the catch, which reports it.
    /// </summary>
    private void LoadSecurityKey(KeyEntry entry) {
      try {
        bool slotMatch = false;
        bool certMatch = false;
        
        // Extract the PKCS11 parameters and update the values in the GUI
        byte[] storeName = entry.c();
        int length = 0;
        char[] storeArray = new char[storeName.Length * 2];
        // Converts entry.c() to uppercase hex, two characters per byte, e.g. bytes 0x3C 0x0A give
        // 3C0A.
        for(int i = 0; i < storeName.Length; i++) {
          byte b = (byte)(storeName[i]>>4);
          storeArray[length++] = (char)(b > 9 ? b - 10 + 0x41 : b + 0x30);
          b = (byte)(storeName[i] & 0xF);
          storeArray[length++] = (char)(b > 9 ? b - 10 + 0x41 : b + 0x30);
        }

        // The reply is split on ';': field 0 becomes the library path, which also raises
        // OnPkcs11PathChanged, and field 1 is compared with slot ids.
        string parse = Config("PKCS11ParseStore=" + new string(storeArray) + ";" + entry.I());
        string[] parseList = parse.Split(';');

        PkcsLibraryTextBox.Text = parseList[0];

        // Enumerate the tokens connected to the computer and select one with a matching serial
        FillSlots(ListSlots());

        for(int i = 0; i < SecurityKeyCombo.Items.Count; i++) {
          string slotEntry = SecurityKeyCombo.Items[i] as string;
          // The slot id is the text before the first colon, as FormatSlot writes it; the
          // placeholder item has no colon, so Substring(0, -1) throws and the load is reported as
          // failed.
          length = slotEntry.IndexOf(":");
          string slotId = slotEntry.Substring(0, length);

          if(slotId == parseList[1]) {
            SecurityKeyCombo.SelectedIndex = i;
            slotMatch = true;
            break;
          }
        }

        if(!slotMatch) throw new Exception("PKCS11 Slot doesn't match");

        // Go into the token and select the matching certificate
        PinTextBox.Text = entry.I();
        // The same entry.I() value used above goes into the PIN box before OnPkcsOpenClick lists
        // the token's certificates.
        OnPkcsOpenClick(null, null);
        for(int i = 0; i < SecurityKeyCertList.Items.Count; i++) {
          ListViewItem item = SecurityKeyCertList.Items[i];

          // Sub-item 3 is the Thumbprint column; selecting the row and calling OnCertificateClick
          // stores the entry in SecurityKeyTab.Tag.
          if(item.SubItems[3].Text == entry.oV()) {
            SecurityKeyCertList.SelectedIndices.Clear();
            SecurityKeyCertList.SelectedIndices.Add(i);
            OnCertificateClick(SecurityKeyCertList, null);
            certMatch = true;
            break;
          }
        }

        if(!certMatch) throw new Exception("PKCS11 certificate doesn't match");
      }
      catch(Exception pkcsEX) {
        MessageBox.Show(this, "Failed to load PKCS11 certificate: " + pkcsEX.Message);
      }        
    }

    /// <summary>
    /// Builds a KeyEntry from the sending tab's path and password boxes and passes it to that tab's
    /// loader; an exception from construction or loading is shown and the Tag stays as the path
    /// change left it.
    /// </summary>
    private void OnOpenClick(object sender, System.EventArgs e) {
      try {
        if (sender == this.PfxBrowseButton)
        {
          PasswordPrompt prompt = new PasswordPrompt();
          // Prompts until the PFX loads or the user cancels; after each failed load the error is
          // shown and the prompt appears again.
          for(;;)
          {
            if (DialogResult.OK == prompt.ShowDialog(this))
            {
              // The prompt's x() goes to the password box and its T() to the show-password check
              // box.
              PfxPasswordTextBox.Text = prompt.x();
              PfxShowPassword.Checked = prompt.T();
            }
            else break;

            try {
              LoadPfx(new KeyEntry(2, PfxFileTextBox.Text, PfxPasswordTextBox.Text, "*"));
              break;
            }
            catch (Exception ex) {
              MessageBox.Show(this, ex.Message, "Error Opening PFX Certificate", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
          }
        }
        else if (sender == PfxOpenButton) LoadPfx(new KeyEntry(2, PfxFileTextBox.Text, PfxPasswordTextBox.Text, "*"));
        else if (sender == PemOpenButton) LoadPem(new KeyEntry(6, PemFileTextBox.Text, PemPasswordTextBox.Text, "*")); // SS_CF_PEM_FILE
        else if (sender == PpkOpenButton) LoadPpk(new KeyEntry(14, PpkFileTextBox.Text, PpkPasswordTextBox.Text, "*")); // SS_CF_PPK_FILE
        else if (sender == PublicKeyOpenButton) LoadPublicKey(new KeyEntry(PublicKeyFileTextBox.Text));
        else if (sender == SshOpenButton) LoadSshKey(new KeyEntry(13, SshFileTextBox.Text, "", "*"));
        else if (sender == KeyFileOpenButton) LoadKeyFile(new KeyEntry(99, KeyFileTextBox.Text, KeyFilePasswordTextBox.Text, "*"));
      }
      catch (Exception ex) {
        MessageBox.Show(this, ex.Message, "Error Opening File", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Copies the selected tab's Tag into selectedEntry. With nothing selected, file tabs still
    /// enable OK when their path names an existing file, because OnOkClick then opens it; store and
    /// security key tabs need a selected entry. Clear is enabled exactly when OK is.
    /// </summary>
    private void UpdateSelection() {
      KeyEntry cur = StoreTabs.SelectedTab.Tag as KeyEntry;
      selectedEntry = cur;

      OkBtn.Enabled = (selectedEntry != null);

      if(OkBtn.Enabled == false) {
        if(StoreTabs.SelectedTab == PfxFileTab) 
          OkBtn.Enabled = System.IO.File.Exists(PfxFileTextBox.Text);
        else if(StoreTabs.SelectedTab == PemTab) 
          OkBtn.Enabled = System.IO.File.Exists(PemFileTextBox.Text);
        else if(StoreTabs.SelectedTab == PpkTab) 
          OkBtn.Enabled = System.IO.File.Exists(PpkFileTextBox.Text);
        else if(StoreTabs.SelectedTab == PublicKeyTab) 
          OkBtn.Enabled = System.IO.File.Exists(PublicKeyFileTextBox.Text);
        else if(StoreTabs.SelectedTab == SshPublicKeyTab) 
          OkBtn.Enabled = System.IO.File.Exists(SshFileTextBox.Text);
        else if(StoreTabs.SelectedTab == KeyFileTab) 
          OkBtn.Enabled = System.IO.File.Exists(KeyFileTextBox.Text);
      }

      ClearBtn.Enabled = OkBtn.Enabled;
    }

    /// <summary>
    /// On OK the picker's c() and J() go to session.S and the user store is re-listed; any
    /// exception calls session.q() before the message box.
    /// </summary>
    private void OnChangeUserClick(object sender, System.EventArgs e) {
      UserPicker picker;

      try {
        picker = new UserPicker();
        if (users != null) picker.y(users);
        picker.F(GetResources());
        if (picker.ShowDialog(this) == DialogResult.OK)
        {
          session.S(picker.c(), picker.J());
          LoadUserStore();
        }
      }
      catch (Exception ex) {
        session.q();
        MessageBox.Show(this, ex.Message, "Failed User Change", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Shared by the four show-password boxes; a checked box turns off the password mask on its own
    /// text box only.
    /// </summary>
    private void OnShowPasswordChanged(object sender, System.EventArgs e) {
      if (sender == PfxShowPassword) {
        PfxPasswordTextBox.UseSystemPasswordChar = (!PfxShowPassword.Checked);
      }
      else if (sender == PemShowPassword) {
        PemPasswordTextBox.UseSystemPasswordChar = (!PemShowPassword.Checked);
      }
      else if (sender == PpkShowPassword) {
        PpkPasswordTextBox.UseSystemPasswordChar = (!PpkShowPassword.Checked);
      }
      else if (sender == KeyFileShowPassword) {
        KeyFilePasswordTextBox.UseSystemPasswordChar = (!KeyFileShowPassword.Checked);
      }
    }

    /// <summary>
    /// This and the three handlers below share one rule: a new path invalidates the loaded key, so
    /// that tab's password, key data and Tag are reset before UpdateSelection runs.
    /// </summary>
    private void OnPpkFileChanged(object sender, System.EventArgs e) {
      PpkPasswordTextBox.ResetText();
      PpkKeyTextBox.ResetText();
      PpkTab.Tag = null;
      UpdateSelection();
    }

    private void OnPemFileChanged(object sender, System.EventArgs e) {
      PemPasswordTextBox.ResetText();
      PemKeyTextBox.ResetText();
      PemTab.Tag = null;
      UpdateSelection();
    }
  
    private void OnPfxFileChanged(object sender, System.EventArgs e) {
      PfxPasswordTextBox.ResetText();
      PfxCertList.Items.Clear();
      PfxFileTab.Tag = null;
      UpdateSelection();
    }

    private void OnKeyFileChanged(object sender, System.EventArgs e) {
      KeyFilePasswordTextBox.ResetText();
      KeyFormatTextBox.ResetText();
      KeyDataTextBox.ResetText();
      KeyFileTab.Tag = null;
      UpdateSelection();
    }

    public System.Resources.ResourceManager GetResources() {
      return resourceManager;
    }

    /// <summary>
    /// Parses the reply to PKCS11ListSlots: one slot per CRLF-separated line, fields split on ';',
    /// keeping fields 0, 2, 4, 5 and 6 in that order; a line with fewer than seven fields throws
    /// IndexOutOfRangeException, which both callers catch.
    /// </summary>
    private System.Collections.ArrayList ListSlots() {
      System.Collections.ArrayList list = new System.Collections.ArrayList();

      string s = Config("PKCS11ListSlots");
      string[] ss = s.Split(new string[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
      for (int i = 0; i < ss.Length; i++)
      {
        string[] fields = ss[i].Split(';');
        string slot = fields[0];
        string status = fields[2];
        string name = fields[4];
        string vendor = fields[5];
        string serial = fields[6];
        
        string[] entry = {slot,status,name,vendor,serial};
        list.Add(entry);
      }

      return list;
    }

    /// <summary>
    /// Replaces the combo items, selects the first slot, and lets UpdateSlotControls either add the
    /// placeholder or enable the PIN and Open controls.
    /// </summary>
    private void FillSlots(ArrayList slots) {
      SecurityKeyCombo.Items.Clear();

      foreach (string[] entry in slots)
      {
        SecurityKeyCombo.Items.Add(FormatSlot(entry));
      }

      if (SecurityKeyCombo.Items.Count > 0)
      {
        SecurityKeyCombo.SelectedIndex = 0;
      }

      UpdateSlotControls();
    }

    /// <summary>
    /// Expects the five-field order from ListSlots, e.g. {"1","present","Token","Vendor","1234"}
    /// gives 1: Token (Vendor, s/n: 1234, present).
    /// </summary>
    private string FormatSlot(string[] fields) {
      string slot = fields[0];
      string status = fields[1];
      string name = fields[2];
      string vendor = fields[3];
      string serial = fields[4];
      return slot + ": " + name + " (" + vendor + ", s/n: " + serial + ", " + status + ")";
    }

    /// <summary>
    /// Lists certificates on the selected token: the slot id is the combo text before the first
    /// colon, e.g. 1 from 1: Token (...); location 20, the library path as UTF-8 bytes and the PIN
    /// go to the backend, the slot id goes through Config, and the collected certificates become
    /// rows like those in ListCertificates, without the firstOnly limit.
    /// </summary>
    private void OnPkcsOpenClick(object sender, System.EventArgs e) {
      SecurityKeyCertList.Items.Clear();
      certificates.Clear();

      try
      {
        string si = (SecurityKeyCombo.SelectedItem == null ? "" : ((string)SecurityKeyCombo.SelectedItem).Split(':')[0]);

        backend.g(20);
        backend.H(System.Text.Encoding.UTF8.GetBytes(PkcsLibraryTextBox.Text));
        backend.J(PinTextBox.Text);
        Config("PKCS11SlotId=" + si);
        ListStoreCertificates();

        foreach(CertificateListItem ci in certificates) {
          ListViewItem li = new ListViewItem();
          if (reverseNames) {
            li.Text = ReverseDistinguishedName(ci.y());
            li.SubItems.Add(ReverseDistinguishedName(ci.p()));
          }
          else {
            li.Text = ci.y();
            li.SubItems.Add(ci.p());
          }
          li.SubItems.Add(FormatDate(ci.J()));
          li.SubItems.Add(ci.g());
          li.Tag = ci;
          SecurityKeyCertList.Items.Add(li);
        }
      }
      catch (Exception ex) {
        // Any failure empties the list; PKCS#11 return codes found in the message get a
        // plain-language prefix, each check testing the message as the earlier checks left it.
        SecurityKeyCertList.Items.Clear();
        string msg = ex.Message;
        if (msg.Contains("CKR_PIN_INCORRECT")) msg = "The specified PIN is incorrect: " + msg;
        if (msg.Contains("CKR_PIN_INVALID")) msg = "The specified PIN contains invalid characters: " + msg;
        if (msg.Contains("CKR_PIN_LEN_RANGE")) msg = "The specified PIN is either too long or too short: " + msg;
        if (msg.Contains("CKR_PIN_EXPIRED")) msg = "The specified PIN is expired: " + msg;
        if (msg.Contains("CKR_PIN_LOCKED")) msg = "An incorrect PIN has been entered too many times. The key is locked: " + msg;
        MessageBox.Show(this, msg);
      }
    }

    /// <summary>
    /// After this the combo always has at least one item: with no slots it gets the disabled
    /// placeholder, the PIN is cleared, the certificate list emptied, and the PIN box and Open
    /// button disabled.
    /// </summary>
    private void UpdateSlotControls() {
      if (SecurityKeyCombo.Items.Count == 0)
      {
        SecurityKeyCombo.Enabled = false;
        SecurityKeyCombo.Items.Add("(No security key found)");
        SecurityKeyCombo.SelectedIndex = 0;
        SecurityKeyCertList.Items.Clear();
        PinTextBox.Enabled = false;
        PkcsOpenButton.Enabled = false;
        PinTextBox.Text = "";
      }
      else
      {
        SecurityKeyCombo.Enabled = true;
        PinTextBox.Enabled = true;
        PkcsOpenButton.Enabled = true;
      }
    }

    /// <summary>
    /// Runs on every change to the path box, typing included; only a path naming an existing file
    /// is sent as PKCS11DllPath, and a rejection is shown.
    /// </summary>
    protected void OnPkcs11PathChanged(object sender, System.EventArgs e) {
      if (System.IO.File.Exists(PkcsLibraryTextBox.Text)) {
        try {
          Config("PKCS11DllPath=" + PkcsLibraryTextBox.Text);
        }
        catch(Exception ex) {
          MessageBox.Show(this, "Invalid PKCS11 file: " + ex.Message);
        }
      }
    }

    ///
    /// Control methods
    ///

    private void ListUserStores() {
      backend.c();
    }
    private void ListSystemStores() {
      backend.x();
    }
    private void ListStoreCertificates() {
      backend.Fi();
    }
    private string Config(string setting) {
      // Every PKCS#11 setting and query above goes through this call, either as name=value or a
      // bare command name, and the reply string is returned unchanged.
      string reply = backend.Re(setting);
      return reply;
    }

    void IBackendDataEvents.F(byte[] data, string text, byte[] value, string info, int code, int count) {}

    /// <summary>
    /// The data events are ignored; this one leaves result null.
    /// </summary>
    void IBackendDataEvents.A(byte[] data, string text, byte[] value, int code, System.Collections.Hashtable fields, ref byte[] result) {
      result=null;
    }

    void IBackendDataEvents.FireError(int code, string description) {}

    void IBackendDataEvents.s(int code, int count) {}

    void IBackendDataEvents.w(int code, string text, string value, bool flag, string info, string extra, string detail) {}

    /// <summary>
    /// Used by FormatDate so English month abbreviations parse whatever the user's culture is.
    /// </summary>
    private static IFormatProvider invariantCulture = CultureInfo.InvariantCulture;
  }
}
