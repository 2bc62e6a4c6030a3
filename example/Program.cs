// The host's part: a small program that plays Outlook for the add-in. It creates the stand-in
// Application with an inbox, starts the add-in through OnConnection, opens an explorer, and then
// reads typed commands from standard input, one a line, pumping Windows Forms' messages while it
// waits, as Outlook's UI thread does.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace example
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Microsoft.Office.Interop.Outlook.Application app = new Microsoft.Office.Interop.Outlook.Application();
            MAPIFolder inbox = app.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            Array custom = new object[0];
            ralvario.Connect addin = new ralvario.Connect();
            addin.OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            Explorer explorer = app.Explorers.Add(inbox, OlFolderDisplayMode.olFolderDisplayNormal);
            explorer.Activate();

            Console.WriteLine("commands: mail SUBJECT FILE... | html SUBJECT IMAGE... | select N... | click TAG | show | options | quit");
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string typed;
                while ((typed = Console.ReadLine()) != null) lines.Add(typed);
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();
            string line;
            while ((line = nextLine(lines)) != null)
            {
                string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    switch (words[0])
                    {
                        case "mail":
                        case "html":
                            MailItem mail = (MailItem)inbox.Items.Add(OlItemType.olMailItem);
                            mail.Subject = words[1];
                            mail.SenderName = Environment.UserName;
                            mail.Body = "Mail " + words[1];
                            string images = "";
                            for (int i = 2; i < words.Length; i++)
                            {
                                mail.Attachments.Add(Path.GetFullPath(words[i]));
                                images += "<img src=\"cid:" + Path.GetFileName(words[i]) + "\">";
                            }
                            if (words[0] == "html") mail.HTMLBody = "<html><body><p>" + mail.Body + "</p>" + images + "</body></html>";
                            mail.Save();
                            break;
                        case "select":
                            explorer.ClearSelection();
                            for (int i = 1; i < words.Length; i++) explorer.AddToSelection(inbox.Items[Int32.Parse(words[i])]);
                            break;
                        case "click":
                            CommandBarControl button = explorer.CommandBars.FindControl(null, null, words[1], null);
                            if (button == null) Console.WriteLine("no button " + words[1]);
                            else button.Execute();
                            break;
                        case "show":
                            for (int i = 1; i <= inbox.Items.Count; i++)
                            {
                                MailItem m = (MailItem)inbox.Items[i];
                                Console.WriteLine(i + ". " + m.Subject);
                                for (int j = 1; j <= m.Attachments.Count; j++)
                                    Console.WriteLine("   attachment " + m.Attachments[j].FileName + " (" + m.Attachments[j].Size + " bytes)");
                                Console.WriteLine("   " + (String.IsNullOrEmpty(m.HTMLBody) ? m.Body : m.HTMLBody));
                            }
                            break;
                        case "options":
                            showOptions(app.OpenOptions());
                            break;
                        case "quit":
                            explorer.Close();
                            addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
                            return;
                        default:
                            Console.WriteLine("unknown command " + words[0]);
                            break;
                    }
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            }
        }

        /// <summary>The next typed line, or null at the end of input; messages are pumped while it waits.</summary>
        static string nextLine(BlockingCollection<string> lines)
        {
            string line;
            while (!lines.TryTake(out line, 20))
            {
                if (lines.IsCompleted) return null;
                System.Windows.Forms.Application.DoEvents();
            }
            return line;
        }

        /// <summary>Tools > Options: the pages the add-ins added, with OK applying them.</summary>
        static void showOptions(PropertyPages pages)
        {
            for (int i = 1; i <= pages.Count; i++)
            {
                Control page = (Control)pages[i];
                Form dialog = new Form();
                dialog.Text = "Options";
                dialog.ClientSize = new System.Drawing.Size(page.Width, page.Height + 40);
                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.Location = new System.Drawing.Point(page.Width - 90, page.Height + 8);
                dialog.Controls.Add(page);
                dialog.Controls.Add(ok);
                dialog.AcceptButton = ok;
                if (dialog.ShowDialog() == DialogResult.OK) ((PropertyPage)page).Apply();
            }
        }
    }
}
