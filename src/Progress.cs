/*
 * Dialog that shows a BackgroundWorker's progress: the caller writes to the public label and
 * progressBar and closes the form, while Cancel only asks the worker to stop. With ControlBox off
 * there is no close box, so Cancel is the user's only control.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ralvario
{
    public class Progress : Form
    {
        private BackgroundWorker worker;

        public Progress(BackgroundWorker worker)
        {
            this.worker = worker;
            this.InitializeComponent();
            // Mono drops the caption height from a ControlBox-less form when shown; restore it.
            this.Load += delegate { this.ClientSize = new System.Drawing.Size(364, 96); };
        }

        // Only asks the worker to stop; the caller closes this window when it completes.
        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.cancelButton.Enabled = false;
            this.label.Text = "Cancelling...";
            // CancelAsync throws InvalidOperationException unless the worker has
            // WorkerSupportsCancellation set.
            this.worker.CancelAsync();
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
            this.label = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.Location = new System.Drawing.Point(12, 9);
            this.label.Size = new System.Drawing.Size(340, 20);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 34);
            this.progressBar.Size = new System.Drawing.Size(340, 20);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(277, 63);
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // Progress
            // 
            this.ClientSize = new System.Drawing.Size(364, 96);
            this.ControlBox = false;
            this.Controls.Add(this.label);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RalvaRio AttachmentManager";
            this.ResumeLayout(false);

        }

        private IContainer components = null;
        public ProgressBar progressBar;
        public Label label;
        private Button cancelButton;
    }
}
