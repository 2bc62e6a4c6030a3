/*
 * Wraps one Outlook explorer window. The constructor hooks its events. Selection changes build the
 * command bar on first use and keep one wrapped item for a single selected mail. Closing releases
 * that item, the menu and the event hooks, then calls OnClosed. bulkprocess_click takes a button's
 * tag, checks the license, attaches one background job and runs it over the whole selection, with
 * a modal progress window when more than one item is selected. During several-item runs, failures
 * are collected into errlog on the explorer's thread, and the log button shows them and changes
 * its face while entries wait.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Office.Core;
using System.ComponentModel;
using System.Threading;

namespace ralvario
{
    partial class ExplorerWrapper : WrapperClass
    {
        private const string COMMANDBAR_NAME = "RalvaRioCommandBar";
        /// <summary>
        /// The wrapped item for the last single selection; it is removed from Items when replaced,
        /// released or when the explorer closes.
        /// </summary>
        private ItemWrapper _prevItem = null;
        private CommandBar _commandBar = null;
        private CommandBarButton _buttonDetach = null;
        private CommandBarButton _buttonReattach = null;
        private CommandBarButton _buttonCache = null;
        private CommandBarButton _buttonDeleteMail = null;
        private CommandBarButton _buttonViewLog = null;
        /// <summary>
        /// Accumulated error entries, one line each with a short time prefix; null means empty.
        /// </summary>
        private string errlog;
        /// <summary>
        /// The progress window of the current several-item run, or null for a single-item run so
        /// the progress handlers do nothing.
        /// </summary>
        private Progress progress = null;
        // the explorer's own thread, which alone changes errlog and the log button
        private readonly SynchronizationContext uiContext = new WindowsFormsSynchronizationContext();

        /// <summary>
        /// Explorer is set before ConnectEvents so any handler hooked there can already read it.
        /// </summary>
        public ExplorerWrapper(Explorer explorer)
        {
            Trace.TraceInformation(Id + " explorer is open");
            Explorer = explorer;
            ConnectEvents();
            _prevItem = null;
        }

        public Explorer Explorer
        {
            get;
            private set;
        }

        /// <summary>
        /// Send blocks the calling worker until the delegate has run on the context captured at
        /// construction, so entries are appended in call order and errlog and the button are
        /// touched from one thread only.
        /// </summary>
        private void AddNewErrMsg(string message)
        {
            // the workers of a several-mail run hand each entry to the explorer's thread
            uiContext.Send(delegate
            {
                // Once the log passes ten million characters it is discarded and restarted with
                // this entry instead of growing further.
                if (errlog != null && errlog.Length > 10000000) { //more than 10M
                    errlog = null;
                }
                // Appending to null yields just the new entry, so an empty or just-cleared log
                // needs no special case.
                errlog += System.DateTime.Now.ToShortTimeString() + ": " + message + '\n';

                // Changes the log button's face id; viewlog_click restores the other one after
                // showing the log.
                _buttonViewLog.FaceId = 215;
            }, null);
        }

        /// <summary>
        /// Shows the collected log in an ErrReport window, then clears errlog and restores the
        /// button face whether or not showing succeeded.
        /// </summary>
        void viewlog_click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                ErrReport err = new ErrReport(errlog);
                err.Show();
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Fail to display error log. Clearing the log. Err: " + e.Message);
            }
            errlog = null;
            _buttonViewLog.FaceId = 230;
        }

        /// <summary>
        /// With no progress window, as in single-item runs, the reported percentage is simply
        /// dropped.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Pass the progress to the progress bar.
            if (progress != null)
                progress.progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Closing the dialog ends progress.ShowDialog in bulkprocess_click, which is what lets
        /// that click handler return in a several-item run.
        /// </summary>
        private void worker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Close the progress window when the background thread is done.
            if (progress != null)
                progress.Close();
        }

        /// <summary>
        /// Runs on the worker thread, converting each selected item with Attach.convertToCloud in
        /// selection order.
        /// </summary>
        private void workerDetach_DoWork(object sender, DoWorkEventArgs e)
        {            
            BackgroundWorker worker = sender as BackgroundWorker;
            string errMsg = null;
            // Selection is 1-based and Count is re-read on each pass, so the loop covers items 1
            // through Count.
            for (int i = 1; i <= Explorer.Selection.Count; i++)
            {
                try
                {
                    object item = Explorer.Selection[i];
                    if (!Attach.convertToCloud(item, out errMsg))
                    {
                        // A single selection reports straight to the user in a message box;
                        // several selections collect messages in the log so a long run shows no
                        // box per item.
                        if (Explorer.Selection.Count == 1)
                        {
                            MessageBox.Show(errMsg);
                        }
                        else
                        {
                            this.AddNewErrMsg(errMsg);
                        }
                    }
                    // Cancellation is checked only after an item finishes, so the current item is
                    // always completed, and its progress is not reported once cancelled.
                    if (worker.CancellationPending)
                    {
                        break;
                    }
                    // Percentage done after item i; e.g. i=2 of 3 gives 200/3 = 66 with integer
                    // division, and the last item always gives exactly 100.
                    worker.ReportProgress(i * 100 / Explorer.Selection.Count);
                }
                catch (System.Exception ex)
                {
                    // A throw for one item is traced and reported, and the loop goes on to the
                    // next item, skipping that item's cancellation check and progress report.
                    Trace.TraceError("Fail to detach. Error msg: " + ex.Message);
                    if (Explorer.Selection.Count == 1)
                    {
                        MessageBox.Show("Caught exception during detach. Err: " + ex.Message);
                    }
                    else
                    {
                        this.AddNewErrMsg("Caught exception during detach. Err: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Same loop and error routing as the detach job, but each item goes through
        /// Attach.convertFromCloud with true.
        /// </summary>
        private void workerReattach_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            string errMsg = null;
            for (int i = 1; i <= Explorer.Selection.Count; i++)
            {
                try
                {
                    object item = Explorer.Selection[i];
                    if (!Attach.convertFromCloud(item, true, out errMsg))
                    {
                        if (Explorer.Selection.Count == 1)
                        {
                            MessageBox.Show(errMsg);
                        }
                        else
                        {
                            this.AddNewErrMsg(errMsg);
                        }
                    }

                    if (worker.CancellationPending)
                    {
                        break;
                    }
                    worker.ReportProgress(i * 100 / Explorer.Selection.Count);
                }
                catch (System.Exception ex)
                {
                    Trace.TraceError("Fail to reattach. Error msg: " + ex.Message);
                    if (Explorer.Selection.Count == 1)
                    {
                        MessageBox.Show("Fail to reattach. Error msg: " + ex.Message);
                    }
                    else
                    {
                        this.AddNewErrMsg("Fail to reattach. Error msg: " + ex.Message);
                    }
                }

            }
        }

        /// <summary>
        /// Caches each selected item through Attach.cacheFromCloud; that call returns no status, so
        /// only exceptions reach the user or the log.
        /// </summary>
        private void workerCache_DoWork(object sender, DoWorkEventArgs e)
        {

            BackgroundWorker worker = sender as BackgroundWorker;
            for (int i = 1; i <= Explorer.Selection.Count; i++)
            {
                try
                {
                    object item = Explorer.Selection[i];
                    Attach.cacheFromCloud(item);
                    if (worker.CancellationPending)
                    {
                        break;
                    }
                    worker.ReportProgress(i * 100 / Explorer.Selection.Count);
                }
                catch (System.Exception ex)
                {
                    Trace.TraceError("Fail to cache. Error msg: " + ex.Message);
                    if (Explorer.Selection.Count == 1)
                    {
                        MessageBox.Show("Fail to cache. Error msg:" + ex.Message);
                    }
                    else
                    {
                        this.AddNewErrMsg("Fail to cache. Error msg:" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The button's Tag prefix chooses the job, the license check gates it, and the selection
        /// count decides between a modal progress run and a silent background run.
        /// </summary>
        void bulkprocess_click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            Trace.TraceInformation(Ctrl.Tag + " clicked");
            int numMail = 0;
            // Only detach and delete runs pass the item count to the license check; reattach and
            // cache pass zero.
            if (Ctrl.Tag.StartsWith("Detach") || Ctrl.Tag.StartsWith("DeleteMail"))
            {
                numMail = Explorer.Selection.Count;
            }

            // A false result stops here before any worker is created; the check itself may already
            // have turned features off.
            if (!LicenseMan.checkLicenseAtRuntime(numMail))
            {
                MessageBox.Show("Your evaluation period has ended or you have exceeded the item limit. Please purchase a valid license at http://www.vendor.example.");
                return;
            }

            // A fresh worker is built per click, so handlers never accumulate across clicks.
            BackgroundWorker worker = new BackgroundWorker();
            // Tags are matched by prefix in this order; a tag matching none leaves DoWork without
            // a handler, so the run does nothing and just completes.
            if (Ctrl.Tag.StartsWith("Detach"))
            {
                worker.DoWork += new DoWorkEventHandler(workerDetach_DoWork);
            }
            else if (Ctrl.Tag.StartsWith("ReAttach"))
            {
                worker.DoWork += new DoWorkEventHandler(workerReattach_DoWork);
            }
            else if (Ctrl.Tag.StartsWith("Cache"))
            {
                worker.DoWork += new DoWorkEventHandler(workerCache_DoWork);
            }
            else if (Ctrl.Tag.StartsWith("DeleteMail"))
            {
                // Delete alone asks for confirmation, and anything but OK returns before the
                // worker starts.
                DialogResult dr = MessageBox.Show("This will permanently delete the selected items and their attachments in the Cloud. Are you sure?",
                    "RalvaRio AttachmentManager", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
                if (dr != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                worker.DoWork += new DoWorkEventHandler(workerDeleteMail_DoWork);
            }
           
            // Both flags must be set before RunWorkerAsync; without them ReportProgress and
            // CancelAsync throw.
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            worker.ProgressChanged += new ProgressChangedEventHandler(
                    worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                    worker_Completed);

            // With two or more items a Progress window is built around the worker and shown
            // modally; with one, the job runs with no window.
            if (Explorer.Selection.Count > 1)
            {
                progress = new Progress(worker);
                if (Ctrl.Tag.StartsWith("Detach"))
                {
                    progress.label.Text = "Detaching attachments to the Cloud...";
                }
                else if (Ctrl.Tag.StartsWith("ReAttach"))
                {
                    progress.label.Text = "ReAttaching attachments from the Cloud...";
                }
                else if (Ctrl.Tag.StartsWith("Cache"))
                {
                    progress.label.Text = "Caching attachments from the Cloud...";
                }
                else if (Ctrl.Tag.StartsWith("DeleteMail"))
                {
                    progress.label.Text = "Permanently deleting items and their attachments in the Cloud";
                }
                progress.progressBar.Maximum = 100;
                // The worker starts before ShowDialog because ShowDialog blocks this handler until
                // worker_Completed closes the window.
                worker.RunWorkerAsync();
                progress.ShowDialog();
            }
            else
            {
                // Clearing progress keeps a previous run's window from receiving this run's
                // progress or close calls.
                progress = null;
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Saves the command bar's placement under registry2 in the current user's registry each
        /// time the explorer is deactivated.
        /// </summary>
        private void ExplorerWrapper_Deactivate()
        {
            if (_commandBar != null)
            {
                // store the command bar's position in system registry
                Microsoft.Win32.RegistryKey key;
                key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(LicenseMan.registry2);
                Trace.Assert(key != null);
                key.SetValue("CommandBarTop", _commandBar.Top, Microsoft.Win32.RegistryValueKind.DWord);
                key.SetValue("CommandBarLeft", _commandBar.Left, Microsoft.Win32.RegistryValueKind.DWord);
                // Visible is a bool; SetValue with the DWord kind stores it as 1 or 0.
                key.SetValue("CommandBarVisible", _commandBar.Visible, Microsoft.Win32.RegistryValueKind.DWord);
                key.SetValue("CommandBarPosition", _commandBar.Position, Microsoft.Win32.RegistryValueKind.DWord);
                key.SetValue("CommandBarRowIndex", _commandBar.RowIndex, Microsoft.Win32.RegistryValueKind.DWord);
                key.Close();
            }
        }

        /// <summary>
        /// Tears down in order: drop the wrapped item, remove the menu, unhook events, drop the
        /// explorer reference, force a collection, then call OnClosed.
        /// </summary>
        private void ExplorerWrapper_Close()
        {
            Trace.TraceInformation(Id + " explorer is closed");
            if (_prevItem != null && _prevItem._item != null)
            {
                Items.removeItem(_prevItem);
            }

            destroyMenu();

            DisconnectEvents();

            Explorer = null;
            // Forcing a collection and waiting for finalizers lets runtime wrappers over Outlook
            // objects release them before the closed notification goes out.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            // Explorers listens on Closed to drop this wrapper from its dictionary by Id.
            OnClosed();
        }
        /// <summary>
        /// Builds the command bar lazily on the first selection change; then, only for exactly one
        /// selected item, wraps it through Items and removes the previously wrapped one, while zero
        /// or several selections keep the old item.
        /// </summary>
        private void ExplorerWrapper_SelectionChange()
        {
            ItemWrapper newitem = null;
            if (_commandBar == null)
            {
                createMenu();
            }
            if (Explorer.Selection.Count == 1)
            {
                // The new item is added before the old one is removed, and _prevItem is replaced
                // only after that removal.
                newitem = Items.addItem(Explorer.Selection[1]);

                if (_prevItem != null && _prevItem._item != null)
                {
                    Items.removeItem(_prevItem);
                }
                _prevItem = newitem;
            }
        }

        /// <summary>
        /// Removes the current wrapped item without checking its _item, unlike Close and
        /// SelectionChange, and forgets it so later calls do nothing.
        /// </summary>
        public void releaseItem()
        {
            if (_prevItem != null)
            {
                Items.removeItem(_prevItem);
                _prevItem = null;
            }
        }

        /// <summary>
        /// Missing.Value is how an omitted optional argument is passed to COM calls.
        /// </summary>
        static object MISSING = System.Reflection.Missing.Value;

        /// <summary>
        /// The handlers from here on leave their events and any Cancel flag untouched.
        /// </summary>
        private void ExplorerWrapper_ViewSwitch()
        {
            
        }

        private void ExplorerWrapper_BeforeViewSwitch(object NewView, ref bool Cancel)
        {
            
        }

        private void ExplorerWrapper_FolderSwitch()
        {
            
        }

        private void ExplorerWrapper_BeforeFolderSwitch(object NewFolder, ref bool Cancel)
        {
            
        }

        private void ExplorerWrapper_Activate()
        {
            
        }

        private void ExplorerWrapper_BeforeSize(ref bool Cancel)
        {
            
        }

        private void ExplorerWrapper_BeforeMove(ref bool Cancel)
        {
            
        }

        private void ExplorerWrapper_BeforeMinimize(ref bool Cancel)
        {
            
        }

        private void ExplorerWrapper_BeforeMaximize(ref bool Cancel)
        {
            
        }

        private void ExplorerWrapper_BeforeItemPaste(ref object ClipboardContent, MAPIFolder Target, ref bool Cancel)
        {
            
        }

        private void ExplorerWrapper_BeforeItemCut(ref bool Cancel)
        {
            
        }

        private void ExplorerWrapper_BeforeItemCopy(ref bool Cancel)
        {
            
        }

    }
}
