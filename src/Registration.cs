/*
 * Dialog that passes the typed serial number to LicenseMan.register. Register closes it with OK
 * only when that call returns true; Cancel or Esc closes it with Cancel.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ralvario
{
    public class Registration : Form
    {
        public Registration()
        {
            this.InitializeComponent();
        }

        private void registerButton_Click(object sender, EventArgs e)
        {
            // On false the form stays open with the number still in the box. Setting DialogResult
            // is what closes a modal form.
            if (LicenseMan.register(this.serialTextbox.Text))
            {
                this.DialogResult = DialogResult.OK;
            }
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
            this.serialLabel = new System.Windows.Forms.Label();
            this.serialTextbox = new System.Windows.Forms.TextBox();
            this.registerButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // serialLabel
            // 
            this.serialLabel.AutoSize = true;
            this.serialLabel.Location = new System.Drawing.Point(12, 15);
            this.serialLabel.Size = new System.Drawing.Size(76, 13);
            this.serialLabel.Text = "Serial number:";
            // 
            // serialTextbox
            // 
            this.serialTextbox.Location = new System.Drawing.Point(100, 12);
            this.serialTextbox.Size = new System.Drawing.Size(214, 20);
            // 
            // registerButton
            // 
            this.registerButton.Location = new System.Drawing.Point(158, 44);
            this.registerButton.Size = new System.Drawing.Size(75, 23);
            this.registerButton.Text = "Register";
            this.registerButton.Click += new System.EventHandler(this.registerButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(239, 44);
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.Text = "Cancel";
            // 
            // Registration
            // 
            this.AcceptButton = this.registerButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(326, 79);
            this.Controls.Add(this.serialLabel);
            this.Controls.Add(this.serialTextbox);
            this.Controls.Add(this.registerButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Register RalvaRio AttachmentManager";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private IContainer components = null;
        private Label serialLabel;
        private TextBox serialTextbox;
        private Button registerButton;
        private Button cancelButton;
    }
}
