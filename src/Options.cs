/*
 * Implements an Outlook options property page that loads the add-in's settings from a per-user
 * registry key, lets the user edit them, and writes them back when Outlook calls Apply. On Load
 * the page fetches its Outlook site through reflection, then LoadOptions fills the controls and
 * enables or disables the settings controls depending on whether a stored user token exists.
 * Control events route through OnDirty, which records the dirty flag and notifies the site. Apply
 * runs SaveOptions, which validates the inputs, checks the S3 credentials remotely, and only then
 * writes the values and calls Config.init. Activation fetches a token and key pair and marks the
 * page dirty so that the next Apply stores them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

using System.Reflection;

using Microsoft.Win32;


namespace ralvario
{
    /// <summary>
    /// COM visibility lets Outlook reach this control through the PropertyPage interface it
    /// implements.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class Options : UserControl, Microsoft.Office.Interop.Outlook.PropertyPage
    {
        /// <summary>
        /// Passphrase given to EncDec for the stored access and secret keys; SaveOptions and
        /// LoadOptions must use the same value or saved keys will no longer decrypt.
        /// </summary>
        private const string PASSWORD = "<encryption-password>";

        /// <summary>
        /// Null means the product is not activated. It is set by activation or read from the
        /// registry, and it decides whether setEnabled enables the settings controls.
        /// </summary>
        private string usertoken;

        /// <summary>
        /// Site that receives status changes from OnDirty; it is null until OptionPage_Load runs,
        /// so OnDirty cannot be called before then.
        /// </summary>
        private PropertyPageSite _PropertyPageSite;

        /// <summary>
        /// True after any edit since the last load or successful save; Apply saves only while it is
        /// set.
        /// </summary>
        private bool _Dirty;

        public Options()
        {
            this.InitializeComponent();
            this.Load += new EventHandler(OptionPage_Load);
        }

        private void OptionPage_Load(object sender, System.EventArgs e)
        {
            // The site must be fetched before LoadOptions, because LoadOptions ends by calling
            // OnDirty, which calls into the site.
            _PropertyPageSite = GetPropertyPageSite();
            LoadOptions();
        }

        private void browseLocalDir_Click(object sender, System.EventArgs e)
        {
            // The browser starts at the current path when one is typed; an empty box keeps the
            // dialog's default start.
            if (!String.IsNullOrEmpty(this.localcacheTextbox.Text))
            {
                this.folderBrowserDialog2.SelectedPath = this.localcacheTextbox.Text;
            }

            DialogResult result = folderBrowserDialog2.ShowDialog();
            // Cancel leaves the box unchanged, while an accepted path fires TextChanged, which
            // marks the page dirty through Changed.
            if (result == DialogResult.OK)
            {
                this.localcacheTextbox.Text = this.folderBrowserDialog2.SelectedPath;
            }

        }

        /// <summary>
        /// Validates the form and persists it, returning false after showing a message when any
        /// check fails. Nothing reaches the registry unless every check passes, including the
        /// remote credential check.
        /// </summary>
        private bool SaveOptions()
        {
            RegistryKey keyForSettings = null;
            string dirPath = null;
            // do basic sanity check for the input fields
            dirPath = this.localcacheTextbox.Text.Replace('\\', '/');

            if (String.IsNullOrEmpty(dirPath))
            {
                MessageBox.Show("Local cache directory cannot be empty.");
                return false;
            }
            else
            {
                // The emptiness check runs before stripping; e.g. C:\cache\ was turned into
                // C:/cache/ above and is saved as C:/cache.
                while (dirPath.EndsWith("/"))
                {
                    // remove the ending slash(es)
                    dirPath = dirPath.Substring(0, dirPath.Length - 1);
                }
            }

            // The existence check uses the forward-slash path, which Windows accepts; the messages
            // show the text as the user typed it.
            if (!System.IO.Directory.Exists(dirPath))
            {

                DialogResult result = MessageBox.Show("Directory " + this.localcacheTextbox.Text +
                    " does not exist. Do you want to create it?",
                    "RalvaRio AttachmentManager", MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                // Declining to create the directory cancels the save, so Apply throws.
                if (result == DialogResult.OK)
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(dirPath);
                    }
                    catch (System.Exception ex)
                    {
                        // Any creation error aborts the save, and the exception text is shown to
                        // the user.
                        MessageBox.Show("Fail to create directory " + this.localcacheTextbox.Text +
                            ". Error msg: " + ex.Message +
                            ". Please check the directory path.");
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // Only emptiness is checked; the pattern is stored exactly as typed.
            if (String.IsNullOrEmpty(this.subDirPathTextbox.Text))
            {
                MessageBox.Show("Subdirectory path cannot be empty");
                return false;
            }

            int size;
            // Text that is not a 32-bit integer, such as 10.5 or an empty box, stops the save;
            // negative numbers pass this check.
            if (Int32.TryParse(this.sizeTextbox.Text, out size) == false)
            {
                MessageBox.Show("Size has to be an integer multiple of KB");
                return false;
            }

            // US is the default region; the EU box changes both the credential check and the
            // stored eu flag.
            S3.S3Location location = S3.S3Location.US;
            if (this.euCheckbox.Checked) { location = S3.S3Location.EU; }

            String outmsg = null;
            // The bucket name is lowercased here and again when stored, so the saved name matches
            // the name that was validated. When the check fails, its message is shown and nothing
            // is written.
            if (!S3.credentialCheck(this.awsaccessLabel.Text,
                this.awssecretLabel.Text, this.bucketTextbox.Text.ToLower(),
                this.usertoken,
                location, out outmsg))
            {
                MessageBox.Show(outmsg);

                return false;
            }



            // CreateSubKey opens the key or creates it if missing, so the first save works on a
            // profile with no key; LoadOptions uses OpenSubKey instead.
            keyForSettings = Registry.CurrentUser.CreateSubKey(LicenseMan.registry2);
            Trace.Assert(keyForSettings != null);

            // Booleans are stored as DWORDs; LoadOptions reads them back as Int32 and treats any
            // value above zero as checked.
            keyForSettings.SetValue("autodetach", autoDetachCheckbox.Checked, RegistryValueKind.DWord);
            keyForSettings.SetValue("detachembedded", detachEmbeddedCheckbox.Checked, RegistryValueKind.DWord);
            keyForSettings.SetValue("localcache", dirPath, RegistryValueKind.String);
            keyForSettings.SetValue("subDirPath", this.subDirPathTextbox.Text, RegistryValueKind.String);
            keyForSettings.SetValue("minSize", size, RegistryValueKind.DWord);
            // Enterprise values are written only when the feature flag is on; otherwise any values
            // already in the registry are left as they were.
            if (Config.enterprisefeature)
            {
                keyForSettings.SetValue("encrypt", encryptCheckbox.Checked, RegistryValueKind.DWord);
                keyForSettings.SetValue("compress", compressCheckbox.Checked, RegistryValueKind.DWord);
                keyForSettings.SetValue("randomkey", randomkeyCheckbox.Checked, RegistryValueKind.DWord);
                keyForSettings.SetValue("encryptkey", encryptKeyTextbox.Text, RegistryValueKind.String);
            }
            // Every successful save records S3 as the enabled service.
            keyForSettings.SetValue("enable", Config.SERVICE.S3, RegistryValueKind.DWord);

            // encrypt and save the access token information
            String AWSAccessKeyEncrypted = EncDec.Encrypt(this.awsaccessLabel.Text, PASSWORD);
            // The keys are stored encrypted, and LoadOptions decrypts them with the same
            // passphrase.
            keyForSettings.SetValue("AWSAccessKey", AWSAccessKeyEncrypted, RegistryValueKind.String);
            String AWSSecretKeyEncrypted = EncDec.Encrypt(this.awssecretLabel.Text, PASSWORD);
            keyForSettings.SetValue("AWSSecretKey", AWSSecretKeyEncrypted, RegistryValueKind.String);
            keyForSettings.SetValue("bucket", this.bucketTextbox.Text.ToLower(), RegistryValueKind.String);
            keyForSettings.SetValue("eu", this.euCheckbox.Checked, RegistryValueKind.DWord);
            keyForSettings.SetValue("usertoken", this.usertoken, RegistryValueKind.String);

            keyForSettings.Close();

            // Called after the key is written and closed, so the new settings are in place first.
            Config.init();

            return true;
        }

        /// <summary>
        /// Shared handler for the encrypt and random-key boxes. Random key is usable only while
        /// encrypting, and the password only while encrypting without a random key. Example:
        /// encrypt on with random on disables the password; encrypt off disables both, whatever
        /// random's state.
        /// </summary>
        private void cloud_SelectionChanged(Object sender, System.EventArgs e)
        {
            // This enables the whole group even after setEnabled(false). In LoadOptions the
            // checkbox assignments fire this handler before setEnabled runs, so on load setEnabled
            // decides the final state.
            enterpriseGroup.Enabled = true;

            if (encryptCheckbox.Checked)
            {
                this.randomkeyCheckbox.Enabled = true;
                if (this.randomkeyCheckbox.Checked)
                {
                    this.encryptkeyLabel.Enabled = false;
                    this.encryptKeyTextbox.Enabled = false;
                }
                else
                {
                    this.encryptkeyLabel.Enabled = true;
                    this.encryptKeyTextbox.Enabled = true;
                }
            }
            else
            {
                this.randomkeyCheckbox.Enabled = false;
                this.encryptKeyTextbox.Enabled = false;
                this.encryptkeyLabel.Enabled = false;
            }

            OnDirty(true);
        }

        #region "PropertyPage Implementation"

        /// <summary>
        /// Called by the host; a clean page is not saved. A failed save leaves the page dirty and
        /// throws to the caller.
        /// </summary>
        public void Apply()
        {
            if (_Dirty)
            {
                if (SaveOptions())
                {
                    OnDirty(false);
                }
                else
                {
                    throw new System.Exception("Attachment Manager setting not saved");
                }
            }
        }

        public bool Dirty
        {
            get { return _Dirty; }
        }

        public void GetPageInfo(ref string HelpFile, ref int HelpContext)
        {
            // If you have a help file for this option page, use this procedure to set the page's help
        }

        /// <summary>
        /// -518 is the standard COM caption dispatch id, which is how the host looks up this text.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-518)]
        public string Caption
        {
            // The text to show in the options dialog in Outlook 2000 or in the lefthand pane of Outlook XP
            get { return "Attachment Manager"; }
        }

        #endregion

        #region "Private Functions"

        /// <summary>
        /// This method is a simple hack to get to the actual PropertyPageSite object
        /// Outlook passes to the OptionsPage.  We need this because the only access to the PropertyPageSite
        /// is through the UnsafeNativeMethods.IOleObject.GetClientSite method which returns a generic
        /// Object reference.  The object reference is actually the PropertyPageSite instance but because the
        /// PropertyPageSite interface is marked ComVisible(false) our only option in terms of early binding
        /// is to use this hack.
        /// </summary>
        /// <returns></returns>
        private PropertyPageSite GetPropertyPageSite()
        {
            string assemblyName;
            Type type;
            Type t;
            object objOleObject;
            //Find the assemblyname for System.Windows.Forms for early binding
            type = typeof(System.Object);
            // Example: a CodeBase ending in .../mscorlib.dll becomes the same folder's
            // System.Windows.Forms.dll, the file URI prefix is dropped, and the full assembly name
            // is read from that file.
            assemblyName = type.Assembly.CodeBase.Replace("mscorlib.dll", "System.Windows.Forms.dll");
            assemblyName = assemblyName.Replace("file:///", "");
            assemblyName = AssemblyName.GetAssemblyName(assemblyName).FullName;
            //Load UnsafeNativeMethods type and IOleObject type (needs to be Late Bound because of its restricted access)
            type = System.Type.GetType(Assembly.CreateQualifiedName(assemblyName, "System.Windows.Forms.UnsafeNativeMethods"));
            // IOleObject is nested in an internal type, so it can only be reached by reflection.
            t = type.GetNestedType("IOleObject");
            //Get GetClientSite MethodInfo
            MethodInfo method = t.GetMethod("GetClientSite");
            //Invoke GetClientSite to obtain a reference to our PropertyPageSite
            objOleObject = method.Invoke(this, null);
            //Return Strongly Typed PropertyPageSite; throws InvalidCastException if the client site is not a PropertyPageSite.
            return (Microsoft.Office.Interop.Outlook.PropertyPageSite)objOleObject;
        }

        /// <summary>
        /// Private method that simply marks the property page as being dirty and tells the PropertyPageSite (our client site)
        /// that our control is Dirty.  
        /// </summary>
        /// <param name="isDirty">Specifies whether or not the control should be considered "dirty" and need saving.</param>
        private void OnDirty(bool isDirty)
        {
            _Dirty = isDirty;
            // The site is notified on every call, including false, so it can refresh after a load
            // or save as well as after an edit.
            _PropertyPageSite.OnStatusChange();
        }

        /// <summary>
        /// Reads each setting with a fallback for missing values, fills the controls, and enables
        /// them according to token presence. It clears the dirty flag last because the control
        /// assignments fire change handlers that mark the page dirty.
        /// </summary>
        private void LoadOptions()
        {
            // OpenSubKey returns null when the key is absent, which the assertion reports through
            // Trace.
            RegistryKey keyForSettings = Registry.CurrentUser.OpenSubKey(LicenseMan.registry2);
            Trace.Assert(keyForSettings != null);

            Config.SERVICE serv = (Config.SERVICE)keyForSettings.GetValue("enable", Config.SERVICE.NO);

            // The Int32 cast matches the DWORD kind that SaveOptions writes.
            if ((Int32)keyForSettings.GetValue("autodetach", 0) > 0)
            {
                autoDetachCheckbox.Checked = true;
            }
            else
            {
                autoDetachCheckbox.Checked = false;
            }

            if ((Int32)keyForSettings.GetValue("detachembedded", 0) > 0)
            {
                detachEmbeddedCheckbox.Checked = true;
            }
            else
            {
                detachEmbeddedCheckbox.Checked = false;
            }

            String localCachePath = (String)keyForSettings.GetValue("localcache", null);
            if (localCachePath != null)
            {
                // Paths are stored with forward slashes and shown with backslashes, so C:/cache
                // appears as C:\cache.
                this.localcacheTextbox.Text = localCachePath.Replace('/', '\\');
            }

            // The default pattern is used only when no value has been saved.
            this.subDirPathTextbox.Text = (String)keyForSettings.GetValue("subDirPath", "%Y_%M_%D_%A_%S");

            // A missing value falls back to 10, shown in the box, which is labeled KB.
            int size = (Int32)keyForSettings.GetValue("minSize", 10);
            this.sizeTextbox.Text = size.ToString();

            // Assigning encryptCheckbox and randomkeyCheckbox fires cloud_SelectionChanged, which
            // also sets the password field's enabled state.
            if ((Int32)keyForSettings.GetValue("encrypt", 0) > 0)
            {
                encryptCheckbox.Checked = true;
            }
            else
            {
                encryptCheckbox.Checked = false;
            }

            if ((Int32)keyForSettings.GetValue("compress", 0) > 0)
            {
                compressCheckbox.Checked = true;
            }
            else
            {
                compressCheckbox.Checked = false;
            }

            if ((Int32)keyForSettings.GetValue("randomkey", 0) > 0)
            {
                randomkeyCheckbox.Checked = true;
            }
            else
            {
                randomkeyCheckbox.Checked = false;
            }

            String pw = (String)keyForSettings.GetValue("encryptkey", null);
            if (pw != null)
            {
                this.encryptKeyTextbox.Text = pw;
            }

            String AWSAccessKeyEncrypted = (String)keyForSettings.GetValue("AWSAccessKey", null);
            if (AWSAccessKeyEncrypted != null)
            {
                // A null result from Decrypt leaves the label as it was.
                String AWSAccessKey = EncDec.Decrypt(AWSAccessKeyEncrypted, PASSWORD);
                if (AWSAccessKey != null)
                {
                    this.awsaccessLabel.Text = AWSAccessKey;
                }
            }

            String AWSSecretKeyEncrypted = (String)keyForSettings.GetValue("AWSSecretKey", null);
            if (AWSSecretKeyEncrypted != null)
            {
                String AWSSecretKey = EncDec.Decrypt(AWSSecretKeyEncrypted, PASSWORD);
                if (AWSSecretKey != null)
                {
                    this.awssecretLabel.Text = AWSSecretKey;
                }
            }

            String bucket = (String)keyForSettings.GetValue("bucket", null);
            if (bucket != null)
            {
                this.bucketTextbox.Text = bucket;
            }

            if ((Int32)keyForSettings.GetValue("eu", 0) > 0)
            {
                this.euCheckbox.Checked = true;
            }
            else
            {
                this.euCheckbox.Checked = false;
            }

            // A missing value leaves usertoken null, which disables the settings below.
            this.usertoken = (String)keyForSettings.GetValue("usertoken", null);

            keyForSettings.Close();

            if (this.usertoken == null)
            {
                setEnabled(false);
            }
            else
            {
                setEnabled(true);
            }

            // Clears the dirty state raised by the assignments above, so a freshly loaded page
            // does not report unsaved changes.
            OnDirty(false);
        }

        /// <summary>
        /// The activation fields and the About, Help and Register buttons are not affected.
        /// </summary>
        private void setEnabled(bool enabled)
        {
            // Disabling a group box also disables its child controls, so these two lines cover the
            // S3 and enterprise fields.
            this.s3configGroup.Enabled = enabled;

            this.enterpriseGroup.Enabled = enabled;

            this.autoDetachCheckbox.Enabled = enabled;
            this.detachEmbeddedCheckbox.Enabled = enabled;
            this.localcacheTextbox.Enabled = enabled;
            this.browseLocalCacheButton.Enabled = enabled;
            this.localcacheLabel.Enabled = enabled;
            this.subDirPathLabel.Enabled = enabled;
            this.subDirPathButton.Enabled = enabled;
            this.subDirPathTextbox.Enabled = enabled;
            this.sizeLabel.Enabled = enabled;
            this.sizeLabel1.Enabled = enabled;
            this.sizeTextbox.Enabled = enabled;
        }

        /// <summary>
        /// General event handler for all other controls.  Simply marks the page as being dirty.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Changed(object sender, System.EventArgs e)
        {
            OnDirty(true);
        }

        #endregion

        private void RegisterBtn_Click(object sender, EventArgs e)
        {
            // The dialog is modal and is disposed after it closes; errors opening it are logged to
            // Trace rather than shown.
            try
            {
                Registration reg = new Registration();
                reg.ShowDialog();
                reg.Dispose();
            }
            catch (System.Exception ex)
            {
                Trace.TraceError("Error loading the Registration dialog. Err: " + ex.Message);
            }
        }

        private void AboutBtn_Click(object sender, EventArgs e)
        {
            try
            {
                About abt = new About();
                abt.ShowDialog();
                abt.Dispose();
            }
            catch (System.Exception ex)
            {
                Trace.TraceError("Error loading the About dialog. Err: " + ex.Message);
            }
        }

        private void HelpBtn_Click(object sender, EventArgs e)
        {
            try
            {
                Help hlp = new Help();
                hlp.ShowDialog();
                hlp.Dispose();
            }
            catch (System.Exception ex)
            {
                Trace.TraceError("Error loading the Help dialog. Err: " + ex.Message);
            }
        }

  

        private void subDirPathButton_Click(object sender, EventArgs e)
        {
            // The editor starts from the current pattern. The box is updated only when its status
            // reports acceptance, and the resulting TextChanged marks the page dirty.
            Subpath subpath=new Subpath(this.subDirPathTextbox.Text);
            subpath.ShowDialog();

            if (subpath.status)
            {
                this.subDirPathTextbox.Text = subpath.textbox.Text;
            }
            subpath.Dispose();
        }

        /// <summary>
        /// Exchanges the activation code for a user token and key pair, shows them, and enables the
        /// settings. Nothing is persisted here; the values reach the registry only through a later
        /// Apply.
        /// </summary>
        private void activateButton_Click(object sender, EventArgs e)
        {
            Amazon.LS.AmazonLSConfig amazonLSConfig = new Amazon.LS.AmazonLSConfig();

            // Re-activation asks for confirmation first, and cancelling keeps the current token
            // and keys.
            if (this.usertoken != null)
            {
                DialogResult result = MessageBox.Show("You have already activated. Are you sure you want to activate again?",
                    "RalvaRio AttachmentManager", MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                if (result != DialogResult.OK)
                {
                    return;
                }
            }

            try
            {
                Amazon.LS.AmazonLS service = new Amazon.LS.Http.AmazonLSQuery("dummy",
                    "dummy", amazonLSConfig);

                Amazon.LS.Model.ActivateDesktopProduct activateRequest =
                    new Amazon.LS.Model.ActivateDesktopProduct();

                activateRequest.ActivationKey = this.activationTextbox.Text;
                activateRequest.ProductToken = "{ProductToken}<product-token>";

                Amazon.LS.Model.ActivateDesktopProductResponse activateResponse =
                    service.ActivateDesktopProduct(activateRequest);

                // These assignments run only after a response returns; any exception leaves the
                // previous token and key labels unchanged.
                this.usertoken = activateResponse.ActivateDesktopProductResult.UserToken;
                this.awsaccessLabel.Text = activateResponse.ActivateDesktopProductResult.AWSAccessKeyId;
                this.awssecretLabel.Text = activateResponse.ActivateDesktopProductResult.SecretAccessKey;
                MessageBox.Show("Activation succeeded!");
                setEnabled(true);
                // Needed because the key labels have no change handler, so without it Apply would
                // skip saving the new token and keys.
                OnDirty(true);
            }
            catch (Amazon.LS.AmazonLSException le)
            {
                // Errors from the licensing service get their own message; all other exceptions
                // fall through to the general handler below.
                MessageBox.Show("Activation failed. Err msg: " + le.Message);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Caught exception during activation. Err msg: " + ex.Message);
            }
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the sign-up page through the shell's default handler.
            System.Diagnostics.Process.Start("http://www.vendor.example/products/attachment-manager.htm");
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases components when it was created, then lets the base class dispose the child
            // controls.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.s3configGroup = new System.Windows.Forms.GroupBox();
            this.awssecretLabel = new System.Windows.Forms.Label();
            this.awsaccessLabel = new System.Windows.Forms.Label();
            this.euCheckbox = new System.Windows.Forms.CheckBox();
            this.bucketTextbox = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.enterpriseGroup = new System.Windows.Forms.GroupBox();
            this.encryptCheckbox = new System.Windows.Forms.CheckBox();
            this.encryptKeyTextbox = new System.Windows.Forms.TextBox();
            this.encryptkeyLabel = new System.Windows.Forms.Label();
            this.randomkeyCheckbox = new System.Windows.Forms.CheckBox();
            this.compressCheckbox = new System.Windows.Forms.CheckBox();
            this.autoDetachCheckbox = new System.Windows.Forms.CheckBox();
            this.localcacheLabel = new System.Windows.Forms.Label();
            this.localcacheTextbox = new System.Windows.Forms.TextBox();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.browseLocalCacheButton = new System.Windows.Forms.Button();
            this.detachEmbeddedCheckbox = new System.Windows.Forms.CheckBox();
            this.folderBrowserDialog2 = new System.Windows.Forms.FolderBrowserDialog();
            this.AboutBtn = new System.Windows.Forms.Button();
            this.HelpBtn = new System.Windows.Forms.Button();
            this.RegisterBtn = new System.Windows.Forms.Button();
            this.subDirPathTextbox = new System.Windows.Forms.TextBox();
            this.subDirPathLabel = new System.Windows.Forms.Label();
            this.sizeTextbox = new System.Windows.Forms.TextBox();
            this.sizeLabel = new System.Windows.Forms.Label();
            this.sizeLabel1 = new System.Windows.Forms.Label();
            this.subDirPathButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.activationTextbox = new System.Windows.Forms.TextBox();
            this.activateButton = new System.Windows.Forms.Button();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.s3configGroup.SuspendLayout();
            this.enterpriseGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // s3configGroup
            // 
            this.s3configGroup.Controls.Add(this.awssecretLabel);
            this.s3configGroup.Controls.Add(this.awsaccessLabel);
            this.s3configGroup.Controls.Add(this.euCheckbox);
            this.s3configGroup.Controls.Add(this.bucketTextbox);
            this.s3configGroup.Controls.Add(this.label6);
            this.s3configGroup.Controls.Add(this.label2);
            this.s3configGroup.Controls.Add(this.label1);
            this.s3configGroup.Location = new System.Drawing.Point(11, 58);
            this.s3configGroup.Name = "s3configGroup";
            this.s3configGroup.Size = new System.Drawing.Size(298, 87);
            this.s3configGroup.TabIndex = 3;
            this.s3configGroup.TabStop = false;
            this.s3configGroup.Text = "Amazon S3 Configuration";
            // 
            // awssecretLabel
            // 
            this.awssecretLabel.AutoSize = true;
            this.awssecretLabel.Location = new System.Drawing.Point(50, 40);
            this.awssecretLabel.Name = "awssecretLabel";
            this.awssecretLabel.Size = new System.Drawing.Size(0, 13);
            this.awssecretLabel.TabIndex = 20;
            // 
            // awsaccessLabel
            // 
            this.awsaccessLabel.AutoSize = true;
            this.awsaccessLabel.Location = new System.Drawing.Point(49, 20);
            this.awsaccessLabel.Name = "awsaccessLabel";
            this.awsaccessLabel.Size = new System.Drawing.Size(0, 13);
            this.awsaccessLabel.TabIndex = 19;
            // 
            // euCheckbox
            // 
            this.euCheckbox.AutoSize = true;
            this.euCheckbox.Location = new System.Drawing.Point(247, 62);
            this.euCheckbox.Name = "euCheckbox";
            this.euCheckbox.Size = new System.Drawing.Size(41, 17);
            this.euCheckbox.TabIndex = 17;
            this.euCheckbox.Text = "EU";
            this.euCheckbox.UseVisualStyleBackColor = true;
            this.euCheckbox.CheckedChanged += new System.EventHandler(this.Changed);
            // 
            // bucketTextbox
            // 
            this.bucketTextbox.Location = new System.Drawing.Point(126, 60);
            this.bucketTextbox.Name = "bucketTextbox";
            this.bucketTextbox.Size = new System.Drawing.Size(115, 20);
            this.bucketTextbox.TabIndex = 13;
            this.bucketTextbox.TextChanged += new System.EventHandler(this.Changed);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(2, 63);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(84, 13);
            this.label6.TabIndex = 12;
            this.label6.Text = "AWS S3 bucket";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(2, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(44, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Secret: ";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(2, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Access:";
            // 
            // enterpriseGroup
            // 
            this.enterpriseGroup.Controls.Add(this.encryptCheckbox);
            this.enterpriseGroup.Controls.Add(this.encryptKeyTextbox);
            this.enterpriseGroup.Controls.Add(this.encryptkeyLabel);
            this.enterpriseGroup.Controls.Add(this.randomkeyCheckbox);
            this.enterpriseGroup.Controls.Add(this.compressCheckbox);
            this.enterpriseGroup.Location = new System.Drawing.Point(11, 252);
            this.enterpriseGroup.Name = "enterpriseGroup";
            this.enterpriseGroup.Size = new System.Drawing.Size(297, 102);
            this.enterpriseGroup.TabIndex = 16;
            this.enterpriseGroup.TabStop = false;
            this.enterpriseGroup.Text = "Enterprise edition features";
            // 
            // encryptCheckbox
            // 
            this.encryptCheckbox.AutoSize = true;
            this.encryptCheckbox.Location = new System.Drawing.Point(12, 17);
            this.encryptCheckbox.Name = "encryptCheckbox";
            this.encryptCheckbox.Size = new System.Drawing.Size(62, 17);
            this.encryptCheckbox.TabIndex = 5;
            this.encryptCheckbox.Text = "Encrypt";
            this.encryptCheckbox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.encryptCheckbox.UseVisualStyleBackColor = true;
            this.encryptCheckbox.CheckedChanged += new System.EventHandler(this.cloud_SelectionChanged);
            // 
            // encryptKeyTextbox
            // 
            this.encryptKeyTextbox.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.encryptKeyTextbox.Location = new System.Drawing.Point(139, 36);
            this.encryptKeyTextbox.MaxLength = 20;
            this.encryptKeyTextbox.Name = "encryptKeyTextbox";
            this.encryptKeyTextbox.Size = new System.Drawing.Size(145, 22);
            this.encryptKeyTextbox.TabIndex = 8;
            this.encryptKeyTextbox.TextChanged += new System.EventHandler(this.Changed);
            // 
            // encryptkeyLabel
            // 
            this.encryptkeyLabel.AutoSize = true;
            this.encryptkeyLabel.Location = new System.Drawing.Point(28, 39);
            this.encryptkeyLabel.Name = "encryptkeyLabel";
            this.encryptkeyLabel.Size = new System.Drawing.Size(105, 13);
            this.encryptkeyLabel.TabIndex = 7;
            this.encryptkeyLabel.Text = "Encryption password";
            // 
            // randomkeyCheckbox
            // 
            this.randomkeyCheckbox.AutoSize = true;
            this.randomkeyCheckbox.Location = new System.Drawing.Point(31, 60);
            this.randomkeyCheckbox.Name = "randomkeyCheckbox";
            this.randomkeyCheckbox.Size = new System.Drawing.Size(212, 17);
            this.randomkeyCheckbox.TabIndex = 9;
            this.randomkeyCheckbox.Text = "Random password on each attachment";
            this.randomkeyCheckbox.UseVisualStyleBackColor = true;
            this.randomkeyCheckbox.CheckedChanged += new System.EventHandler(this.cloud_SelectionChanged);
            // 
            // compressCheckbox
            // 
            this.compressCheckbox.AutoSize = true;
            this.compressCheckbox.Location = new System.Drawing.Point(12, 81);
            this.compressCheckbox.Name = "compressCheckbox";
            this.compressCheckbox.Size = new System.Drawing.Size(72, 17);
            this.compressCheckbox.TabIndex = 6;
            this.compressCheckbox.Text = "Compress";
            this.compressCheckbox.UseVisualStyleBackColor = true;
            this.compressCheckbox.CheckedChanged += new System.EventHandler(this.Changed);
            // 
            // autoDetachCheckbox
            // 
            this.autoDetachCheckbox.AutoSize = true;
            this.autoDetachCheckbox.Location = new System.Drawing.Point(12, 145);
            this.autoDetachCheckbox.Name = "autoDetachCheckbox";
            this.autoDetachCheckbox.Size = new System.Drawing.Size(154, 17);
            this.autoDetachCheckbox.TabIndex = 4;
            this.autoDetachCheckbox.Text = "Auto detach on new emails";
            this.autoDetachCheckbox.UseVisualStyleBackColor = true;
            this.autoDetachCheckbox.CheckedChanged += new System.EventHandler(this.Changed);
            // 
            // localcacheLabel
            // 
            this.localcacheLabel.AutoSize = true;
            this.localcacheLabel.Location = new System.Drawing.Point(9, 186);
            this.localcacheLabel.Name = "localcacheLabel";
            this.localcacheLabel.Size = new System.Drawing.Size(66, 13);
            this.localcacheLabel.TabIndex = 4;
            this.localcacheLabel.Text = "Local cache";
            // 
            // localcacheTextbox
            // 
            this.localcacheTextbox.Location = new System.Drawing.Point(94, 182);
            this.localcacheTextbox.Name = "localcacheTextbox";
            this.localcacheTextbox.Size = new System.Drawing.Size(133, 20);
            this.localcacheTextbox.TabIndex = 5;
            this.localcacheTextbox.TextChanged += new System.EventHandler(this.Changed);
            // 
            // folderBrowserDialog1
            // 
            this.folderBrowserDialog1.Description = "Select the path to store the attachments permanently on the Network Drive";
            this.folderBrowserDialog1.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // browseLocalCacheButton
            // 
            this.browseLocalCacheButton.Location = new System.Drawing.Point(233, 180);
            this.browseLocalCacheButton.Name = "browseLocalCacheButton";
            this.browseLocalCacheButton.Size = new System.Drawing.Size(75, 23);
            this.browseLocalCacheButton.TabIndex = 6;
            this.browseLocalCacheButton.Text = "Browse...";
            this.browseLocalCacheButton.UseVisualStyleBackColor = true;
            this.browseLocalCacheButton.Click += new System.EventHandler(this.browseLocalDir_Click);
            // 
            // detachEmbeddedCheckbox
            // 
            this.detachEmbeddedCheckbox.AutoSize = true;
            this.detachEmbeddedCheckbox.Location = new System.Drawing.Point(12, 162);
            this.detachEmbeddedCheckbox.Name = "detachEmbeddedCheckbox";
            this.detachEmbeddedCheckbox.Size = new System.Drawing.Size(287, 17);
            this.detachEmbeddedCheckbox.TabIndex = 20;
            this.detachEmbeddedCheckbox.Text = "Detach embedded images (no encryption/compression)";
            this.detachEmbeddedCheckbox.UseVisualStyleBackColor = true;
            this.detachEmbeddedCheckbox.CheckedChanged += new System.EventHandler(this.Changed);
            // 
            // folderBrowserDialog2
            // 
            this.folderBrowserDialog2.Description = "Select the path for locally caching the attachments";
            this.folderBrowserDialog2.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // AboutBtn
            // 
            this.AboutBtn.Location = new System.Drawing.Point(334, 119);
            this.AboutBtn.Name = "AboutBtn";
            this.AboutBtn.Size = new System.Drawing.Size(75, 23);
            this.AboutBtn.TabIndex = 21;
            this.AboutBtn.Text = "About";
            this.AboutBtn.UseVisualStyleBackColor = true;
            this.AboutBtn.Click += new System.EventHandler(this.AboutBtn_Click);
            // 
            // HelpBtn
            // 
            this.HelpBtn.Location = new System.Drawing.Point(334, 186);
            this.HelpBtn.Name = "HelpBtn";
            this.HelpBtn.Size = new System.Drawing.Size(75, 23);
            this.HelpBtn.TabIndex = 22;
            this.HelpBtn.Text = "Help";
            this.HelpBtn.UseVisualStyleBackColor = true;
            this.HelpBtn.Click += new System.EventHandler(this.HelpBtn_Click);
            // 
            // RegisterBtn
            // 
            this.RegisterBtn.Location = new System.Drawing.Point(334, 152);
            this.RegisterBtn.Name = "RegisterBtn";
            this.RegisterBtn.Size = new System.Drawing.Size(75, 23);
            this.RegisterBtn.TabIndex = 23;
            this.RegisterBtn.Text = "Register";
            this.RegisterBtn.UseVisualStyleBackColor = true;
            this.RegisterBtn.Click += new System.EventHandler(this.RegisterBtn_Click);
            // 
            // subDirPathTextbox
            // 
            this.subDirPathTextbox.Location = new System.Drawing.Point(94, 206);
            this.subDirPathTextbox.Name = "subDirPathTextbox";
            this.subDirPathTextbox.Size = new System.Drawing.Size(133, 20);
            this.subDirPathTextbox.TabIndex = 29;
            this.subDirPathTextbox.TextChanged += new System.EventHandler(this.Changed);
            // 
            // subDirPathLabel
            // 
            this.subDirPathLabel.Location = new System.Drawing.Point(8, 209);
            this.subDirPathLabel.Name = "subDirPathLabel";
            this.subDirPathLabel.Size = new System.Drawing.Size(80, 13);
            this.subDirPathLabel.TabIndex = 28;
            this.subDirPathLabel.Text = "Sub dir. path";
            // 
            // sizeTextbox
            // 
            this.sizeTextbox.Location = new System.Drawing.Point(150, 229);
            this.sizeTextbox.Name = "sizeTextbox";
            this.sizeTextbox.Size = new System.Drawing.Size(77, 20);
            this.sizeTextbox.TabIndex = 31;
            this.sizeTextbox.TextChanged += new System.EventHandler(this.Changed);
            // 
            // sizeLabel
            // 
            this.sizeLabel.Location = new System.Drawing.Point(9, 232);
            this.sizeLabel.Name = "sizeLabel";
            this.sizeLabel.Size = new System.Drawing.Size(150, 13);
            this.sizeLabel.TabIndex = 30;
            this.sizeLabel.Text = "Detach only if bigger than";
            // 
            // sizeLabel1
            // 
            this.sizeLabel1.AutoSize = true;
            this.sizeLabel1.Location = new System.Drawing.Point(228, 232);
            this.sizeLabel1.Name = "sizeLabel1";
            this.sizeLabel1.Size = new System.Drawing.Size(21, 13);
            this.sizeLabel1.TabIndex = 32;
            this.sizeLabel1.Text = "KB";
            // 
            // subDirPathButton
            // 
            this.subDirPathButton.Location = new System.Drawing.Point(233, 205);
            this.subDirPathButton.Name = "subDirPathButton";
            this.subDirPathButton.Size = new System.Drawing.Size(75, 23);
            this.subDirPathButton.TabIndex = 33;
            this.subDirPathButton.Text = "Edit...";
            this.subDirPathButton.UseVisualStyleBackColor = true;
            this.subDirPathButton.Click += new System.EventHandler(this.subDirPathButton_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 34);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(84, 13);
            this.label3.TabIndex = 34;
            this.label3.Text = "Activation code:";
            // 
            // activationTextbox
            // 
            this.activationTextbox.Location = new System.Drawing.Point(96, 31);
            this.activationTextbox.Name = "activationTextbox";
            this.activationTextbox.Size = new System.Drawing.Size(150, 20);
            this.activationTextbox.TabIndex = 18;
            // 
            // activateButton
            // 
            this.activateButton.Location = new System.Drawing.Point(252, 29);
            this.activateButton.Name = "activateButton";
            this.activateButton.Size = new System.Drawing.Size(57, 23);
            this.activateButton.TabIndex = 35;
            this.activateButton.Text = "Activate";
            this.activateButton.UseVisualStyleBackColor = true;
            this.activateButton.Click += new System.EventHandler(this.activateButton_Click);
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(11, 8);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(239, 13);
            this.linkLabel1.TabIndex = 36;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Sign up, get activation code and input below       ";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // Options
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.activateButton);
            this.Controls.Add(this.activationTextbox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.subDirPathButton);
            this.Controls.Add(this.sizeLabel1);
            this.Controls.Add(this.sizeTextbox);
            this.Controls.Add(this.sizeLabel);
            this.Controls.Add(this.subDirPathTextbox);
            this.Controls.Add(this.subDirPathLabel);
            this.Controls.Add(this.s3configGroup);
            this.Controls.Add(this.HelpBtn);
            this.Controls.Add(this.RegisterBtn);
            this.Controls.Add(this.AboutBtn);
            this.Controls.Add(this.detachEmbeddedCheckbox);
            this.Controls.Add(this.autoDetachCheckbox);
            this.Controls.Add(this.enterpriseGroup);
            this.Controls.Add(this.browseLocalCacheButton);
            this.Controls.Add(this.localcacheTextbox);
            this.Controls.Add(this.localcacheLabel);
            this.Name = "Options";
            this.Size = new System.Drawing.Size(421, 398);
            this.s3configGroup.ResumeLayout(false);
            this.s3configGroup.PerformLayout();
            this.enterpriseGroup.ResumeLayout(false);
            this.enterpriseGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private IContainer components;
        private GroupBox s3configGroup;
        private Label label1;
        private Label label2;
        private CheckBox autoDetachCheckbox;
        private CheckBox encryptCheckbox;
        private Label encryptkeyLabel;
        private CheckBox compressCheckbox;
        private CheckBox randomkeyCheckbox;
        private TextBox encryptKeyTextbox;
        private Label localcacheLabel;
        private TextBox localcacheTextbox;
        private FolderBrowserDialog folderBrowserDialog1;
        private Button browseLocalCacheButton;
        private Label label6;
        private TextBox bucketTextbox;
        private GroupBox enterpriseGroup;
        private CheckBox euCheckbox;
        private CheckBox detachEmbeddedCheckbox;
        private FolderBrowserDialog folderBrowserDialog2;
        private Button AboutBtn;
        private Button HelpBtn;
        private Button RegisterBtn;
        private TextBox subDirPathTextbox;
        private Label subDirPathLabel;
        private TextBox sizeTextbox;
        private Label sizeLabel;
        private Label sizeLabel1;
        private Button subDirPathButton;
        private Label label3;
        private TextBox activationTextbox;
        private Button activateButton;
        /// <summary>
        /// Labels, not text boxes, hold the access and secret keys; they are filled only by
        /// LoadOptions and activation and are read by SaveOptions.
        /// </summary>
        private Label awsaccessLabel;
        private Label awssecretLabel;
        private LinkLabel linkLabel1;

    }
}
