using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ralvario
{
    public class ErrReport : Form
    {
        public ErrReport(string log)
        {
            this.InitializeComponent();
            if (String.IsNullOrEmpty(log))
            {
                this.logTextbox.Text = "No errors logged.";
            }
            else
            {
                // The log ends lines with '\n' only; a TextBox needs "\r\n".
                this.logTextbox.Text = log.Replace("\r\n", "\n").Replace("\n", "\r\n");
            }
            this.logTextbox.Select(0, 0);
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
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
            this.logTextbox = new System.Windows.Forms.TextBox();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // logTextbox
            // 
            this.logTextbox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.logTextbox.Location = new System.Drawing.Point(12, 12);
            this.logTextbox.Multiline = true;
            this.logTextbox.ReadOnly = true;
            this.logTextbox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.logTextbox.Size = new System.Drawing.Size(460, 300);
            this.logTextbox.WordWrap = false;
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.Location = new System.Drawing.Point(397, 321);
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.Text = "Close";
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // ErrReport
            // 
            this.AcceptButton = this.closeButton;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(484, 354);
            this.Controls.Add(this.logTextbox);
            this.Controls.Add(this.closeButton);
            this.Text = "RalvaRio AttachmentManager - Error log";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private IContainer components = null;
        private TextBox logTextbox;
        private Button closeButton;
    }
}
