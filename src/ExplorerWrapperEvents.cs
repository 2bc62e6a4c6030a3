/*
 * Hooks an explorer window's events to this wrapper's handlers and unhooks them, builds and
 * removes the wrapper's toolbar of five buttons, and deletes the selected mails on a worker
 * thread. ConnectEvents and DisconnectEvents mirror each other handler for handler, so a change to
 * one must also go into the other. destroyMenu unhooks the button fields that createMenu fills.
 * workerDeleteMail_DoWork reports each failure in a message box or through AddNewErrMsg.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Office.Core;
using System.ComponentModel;

namespace ralvario
{
    partial class ExplorerWrapper
    {
        private void ConnectEvents()
        {
            // Explorer also has Activate and Close methods, so the events are reached through the
            // ExplorerEvents_10_Event interface, which holds only events.
            ExplorerEvents_10_Event events = Explorer;
            events.Activate += new ExplorerEvents_10_ActivateEventHandler(ExplorerWrapper_Activate);
            events.BeforeFolderSwitch += new ExplorerEvents_10_BeforeFolderSwitchEventHandler(ExplorerWrapper_BeforeFolderSwitch);
            events.BeforeItemCopy += new ExplorerEvents_10_BeforeItemCopyEventHandler(ExplorerWrapper_BeforeItemCopy);
            events.BeforeItemCut += new ExplorerEvents_10_BeforeItemCutEventHandler(ExplorerWrapper_BeforeItemCut);
            events.BeforeItemPaste += new ExplorerEvents_10_BeforeItemPasteEventHandler(ExplorerWrapper_BeforeItemPaste);
            events.BeforeMaximize += new ExplorerEvents_10_BeforeMaximizeEventHandler(ExplorerWrapper_BeforeMaximize);
            events.BeforeMinimize += new ExplorerEvents_10_BeforeMinimizeEventHandler(ExplorerWrapper_BeforeMinimize);
            events.BeforeMove += new ExplorerEvents_10_BeforeMoveEventHandler(ExplorerWrapper_BeforeMove);
            events.BeforeSize += new ExplorerEvents_10_BeforeSizeEventHandler(ExplorerWrapper_BeforeSize);
            events.BeforeViewSwitch += new ExplorerEvents_10_BeforeViewSwitchEventHandler(ExplorerWrapper_BeforeViewSwitch);
            events.Close += new ExplorerEvents_10_CloseEventHandler(ExplorerWrapper_Close);
            events.Deactivate += new ExplorerEvents_10_DeactivateEventHandler(ExplorerWrapper_Deactivate);
            events.FolderSwitch += new ExplorerEvents_10_FolderSwitchEventHandler(ExplorerWrapper_FolderSwitch);
            events.SelectionChange += new ExplorerEvents_10_SelectionChangeEventHandler(ExplorerWrapper_SelectionChange);
            events.ViewSwitch += new ExplorerEvents_10_ViewSwitchEventHandler(ExplorerWrapper_ViewSwitch);
            Connect.NewErrMsg += new NewErrMsgDelegate(AddNewErrMsg);
        }

        private void DisconnectEvents()
        {
            ExplorerEvents_10_Event events = Explorer;
            // A new delegate over the same object and method equals the one that was added, so -=
            // removes it.
            events.Activate -= new ExplorerEvents_10_ActivateEventHandler(ExplorerWrapper_Activate);
            events.BeforeFolderSwitch -= new ExplorerEvents_10_BeforeFolderSwitchEventHandler(ExplorerWrapper_BeforeFolderSwitch);
            events.BeforeItemCopy -= new ExplorerEvents_10_BeforeItemCopyEventHandler(ExplorerWrapper_BeforeItemCopy);
            events.BeforeItemCut -= new ExplorerEvents_10_BeforeItemCutEventHandler(ExplorerWrapper_BeforeItemCut);
            events.BeforeItemPaste -= new ExplorerEvents_10_BeforeItemPasteEventHandler(ExplorerWrapper_BeforeItemPaste);
            events.BeforeMaximize -= new ExplorerEvents_10_BeforeMaximizeEventHandler(ExplorerWrapper_BeforeMaximize);
            events.BeforeMinimize -= new ExplorerEvents_10_BeforeMinimizeEventHandler(ExplorerWrapper_BeforeMinimize);
            events.BeforeMove -= new ExplorerEvents_10_BeforeMoveEventHandler(ExplorerWrapper_BeforeMove);
            events.BeforeSize -= new ExplorerEvents_10_BeforeSizeEventHandler(ExplorerWrapper_BeforeSize);
            events.BeforeViewSwitch -= new ExplorerEvents_10_BeforeViewSwitchEventHandler(ExplorerWrapper_BeforeViewSwitch);
            events.Close -= new ExplorerEvents_10_CloseEventHandler(ExplorerWrapper_Close);
            events.Deactivate -= new ExplorerEvents_10_DeactivateEventHandler(ExplorerWrapper_Deactivate);
            events.FolderSwitch -= new ExplorerEvents_10_FolderSwitchEventHandler(ExplorerWrapper_FolderSwitch);
            events.SelectionChange -= new ExplorerEvents_10_SelectionChangeEventHandler(ExplorerWrapper_SelectionChange);
            events.ViewSwitch -= new ExplorerEvents_10_ViewSwitchEventHandler(ExplorerWrapper_ViewSwitch);
            Connect.NewErrMsg -= new NewErrMsgDelegate(AddNewErrMsg);
        }

        private void createMenu()
        {
            // restore the command bar's position stored by ExplorerWrapper_Deactivate
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(LicenseMan.registry2);

            // Temporary true lets Office drop the bar when it closes. A new bar is hidden until
            // Visible is set, and both branches below set it.
            _commandBar = Explorer.CommandBars.Add(COMMANDBAR_NAME, MsoBarPosition.msoBarTop, MISSING, true);
            if (key != null)
            {
                // Position is restored first, then RowIndex, Top and Left, which place the bar
                // within that position. A missing value falls back to its default, which for those
                // three is the bar's current value. The casts expect the values to be stored as
                // DWORDs.
                _commandBar.Position = (MsoBarPosition)(Int32)key.GetValue("CommandBarPosition", (Int32)MsoBarPosition.msoBarTop);
                _commandBar.RowIndex = (Int32)key.GetValue("CommandBarRowIndex", _commandBar.RowIndex);
                _commandBar.Top = (Int32)key.GetValue("CommandBarTop", _commandBar.Top);
                _commandBar.Left = (Int32)key.GetValue("CommandBarLeft", _commandBar.Left);
                // A stored 0 hides the bar; when the value is missing, the default 1 shows it.
                _commandBar.Visible = (Int32)key.GetValue("CommandBarVisible", 1) > 0;
                key.Close();
            }
            else
            {
                _commandBar.Visible = true;
            }

            // The four bulk buttons share bulkprocess_click and differ in caption, tag and icon.
            // The fields let destroyMenu unhook each button's handler.
            _buttonDetach = addButton("Detach", "Detach", 2151, bulkprocess_click);
            _buttonReattach = addButton("ReAttach", "ReAttach", 2152, bulkprocess_click);
            _buttonCache = addButton("Cache", "Cache", 2153, bulkprocess_click);
            _buttonDeleteMail = addButton("Delete", "DeleteMail", 478, bulkprocess_click);
            _buttonViewLog = addButton("Log", "ViewLog", 230, viewlog_click);
        }

        private CommandBarButton addButton(string caption, string tag, int faceId, _CommandBarButtonEvents_ClickEventHandler click)
        {
            // Add returns a CommandBarControl, which is cast to reach FaceId, Style and Click.
            // Temporary is true here, as it is for the bar.
            CommandBarButton button = (CommandBarButton)_commandBar.Controls.Add(MsoControlType.msoControlButton, MISSING, MISSING, MISSING, true);
            button.Caption = caption;
            button.Tag = tag;
            button.FaceId = faceId;
            button.Style = MsoButtonStyle.msoButtonIconAndCaption;
            button.Click += click;
            return button;
        }

        private void destroyMenu()
        {
            // The early return lets destroyMenu run before createMenu or a second time, because
            // the null set at the end makes a second call do nothing.
            if (_commandBar == null)
            {
                return;
            }
            _buttonDetach.Click -= bulkprocess_click;
            _buttonReattach.Click -= bulkprocess_click;
            _buttonCache.Click -= bulkprocess_click;
            _buttonDeleteMail.Click -= bulkprocess_click;
            _buttonViewLog.Click -= viewlog_click;
            _commandBar.Delete();
            _commandBar = null;
        }

        private void workerDeleteMail_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker's thread. The worker needs WorkerReportsProgress set, or
            // ReportProgress throws InvalidOperationException.
            BackgroundWorker worker = sender as BackgroundWorker;
            // Outlook collections are 1-based, so i runs from 1 to Count inclusive.
            for (int i = 1; i <= Explorer.Selection.Count; i++)
            {
                try
                {
                    object item = Explorer.Selection[i];
                    // Each item has its own try, so a failure is logged and the loop moves on to
                    // the next item.
                    Attach.deleteFromCloud(item);
                    ((MailItem)item).Delete();
                    // Cancellation is checked only after an item's deletes have run, so no item is
                    // left half handled.
                    if (worker.CancellationPending)
                    {
                        break;
                    }
                    // Integer percentage of items done: with 4 selected, item 3 reports 3 * 100 /
                    // 4 = 75; with 3 selected, item 1 reports 33.
                    worker.ReportProgress(i * 100 / Explorer.Selection.Count);
                }
                catch (System.Exception ex)
                {
                    Trace.TraceError("Fail to delete. Error msg: " + ex.Message);
                    // A lone item gets a message box at once. With several items, each message
                    // goes to AddNewErrMsg, so a bulk run does not raise one box per failure.
                    if (Explorer.Selection.Count == 1)
                    {
                        MessageBox.Show("Fail to delete. Error msg: " + ex.Message);
                    }
                    else
                    {
                        this.AddNewErrMsg("Fail to delete. Error msg: " + ex.Message);
                    }
                }
            }
        }
    }
}
