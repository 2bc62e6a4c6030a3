/*
 * Dialog for editing the subfolder pattern. The caller passes in the current pattern, then reads
 * status and the public textbox after the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ralvario
{
    public class Subpath : Form
    {
        public bool status = false;

        public Subpath(string pattern)
        {
            this.InitializeComponent();
            this.textbox.Text = pattern;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // status turns true only through OK. Cancel, Esc or the close box leave it false,
            // whatever is in the textbox.
            this.status = true;
            this.DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.helpLabel = new System.Windows.Forms.Label();
            this.textbox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // helpLabel
            // 
            this.helpLabel.Location = new System.Drawing.Point(12, 9);
            this.helpLabel.Size = new System.Drawing.Size(300, 56);
            this.helpLabel.Text = "Subdirectory pattern. %Y year, %M month, %D day (mail received), %A sender, %S subject.\r\nExample: %Y_%M_%D_%A_%S";
            // 
            // textbox
            // 
            this.textbox.Location = new System.Drawing.Point(12, 70);
            this.textbox.Size = new System.Drawing.Size(300, 20);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(156, 100);
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(237, 100);
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.Text = "Cancel";
            // 
            // Subpath
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(324, 135);
            this.Controls.Add(this.helpLabel);
            this.Controls.Add(this.textbox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Sub dir. path";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private IContainer components = null;
        private Label helpLabel;
        public TextBox textbox;
        private Button okButton;
        private Button cancelButton;
    }
}
