/*
 * Modal help dialog that lists the add-in's settings, one per line, in a read-only scrolling text
 * box closed by a single OK button.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ralvario
{
    public class Help : Form
    {
        /// <summary>
        /// One entry per setting. The entries are joined with CRLF, because a multiline TextBox
        /// breaks lines only on \r\n.
        /// </summary>
        private static readonly string[] HELP = {
            "Sign-up link: sign up on the web and get an activation code.",
            "Activation code / Activate: activate the product with that code.",
            "Access / Secret: Amazon S3 keys received on activation.",
            "AWS S3 bucket: bucket that stores the detached attachments.",
            "EU: the bucket is in the EU region (otherwise US).",
            "Auto detach on new emails: detach attachments as new mail arrives.",
            "Detach embedded images: also detach inline images (never encrypted or compressed).",
            "Local cache / Browse: local folder for attachments.",
            "Sub dir. path / Edit: subfolder pattern: %Y year, %M month, %D day, %A sender, %S subject.",
            "Detach only if bigger than N KB: smaller attachments stay in the mail.",
            "Encrypt (Enterprise): encrypt attachments before upload.",
            "Encryption password: used when Encrypt is on and Random password is off.",
            "Random password on each attachment: a new password for every attachment.",
            "Compress (Enterprise): compress attachments before upload.",
            "About: version. Register: enter a serial number. Help: this text.",
        };

        public Help()
        {
            this.InitializeComponent();
            this.helpTextbox.Text = String.Join("\r\n", HELP);
            // Puts the caret at the start with nothing selected, so the text is not shown
            // highlighted.
            this.helpTextbox.Select(0, 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// okButton is both AcceptButton and CancelButton, so Enter and Esc both close the dialog
        /// with OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.helpTextbox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // helpTextbox
            // 
            this.helpTextbox.Location = new System.Drawing.Point(12, 12);
            this.helpTextbox.Multiline = true;
            this.helpTextbox.ReadOnly = true;
            this.helpTextbox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.helpTextbox.Size = new System.Drawing.Size(460, 280);
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(397, 301);
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.Text = "OK";
            // 
            // Help
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(484, 334);
            this.Controls.Add(this.helpTextbox);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "RalvaRio AttachmentManager Help";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private IContainer components = null;
        private TextBox helpTextbox;
        private Button okButton;
    }
}
