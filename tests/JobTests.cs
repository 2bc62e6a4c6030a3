// One test for each job of the add-in, driven as Outlook drives it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using ralvario;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test drives the add-in through Host, selecting items and clicking its bar's buttons,
    /// and then checks the mails, the bucket and the cache.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Attachments are read by saving to a temporary file first.
        /// </summary>
        static byte[] bytes(Attachment a)
        {
            string path = Path.GetTempFileName();
            a.SaveAsFile(path);
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// The folder a detached file is expected under: today's date as yyyy_MM_dd, then the fixed
        /// sender name from Host.deliver, then the subject, joined by underscores.
        /// </summary>
        internal static string subdir(string subject)
        {
            return DateTime.Now.ToString("yyyy_MM_dd") + "_Ann_" + subject;
        }

        internal static bool detached(MailItem mail)
        {
            // The add-in marks a detached mail with the user property RalvaRioCloud; tests poll
            // for it and for its removal after ReAttach.
            return mail.UserProperties.Find("RalvaRioCloud") != null;
        }

        /// <summary>
        /// Builds its own application and explorer rather than using Host, to watch OnConnection
        /// itself: it must read the minSize written straight to the registry beforehand, add a
        /// command bar and register the Options page.
        /// </summary>
        [Fact]
        public void StartLoadsSettingsWrapsExplorersAndAddsOptionsPage()
        {
            Host.setup();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(LicenseMan.registry2)) key.SetValue("minSize", 77);
            var app = new Microsoft.Office.Interop.Outlook.Application();
            Explorer explorer = app.Explorers.Add(null);
            Array custom = new object[0];
            Connect addin = new Connect();
            addin.OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);

            Assert.Equal(77, Config.minSize);
            // Clearing the selection brings the bar, as the next test shows.
            explorer.ClearSelection();
            Assert.NotNull(explorer.CommandBars["RalvaRioCommandBar"]);
            Assert.IsType<Options>(app.OpenOptions()[1]);
            addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            // After disconnection the add-in's Options page is no longer offered.
            Assert.Equal(0, app.OpenOptions().Count);
            explorer.Close();
        }

        /// <summary>
        /// Asserts three things: no bar before the first selection; the five buttons in tag order;
        /// a second explorer's bar copying the first one's place.
        /// </summary>
        [Fact]
        public void CommandBarComesOnFirstSelectionKeepsItsPlaceAndGoesOnClose()
        {
            using (Host host = new Host())
            {
                Assert.Null(host.Explorer.CommandBars["RalvaRioCommandBar"]);
                host.select();
                CommandBar bar = host.Explorer.CommandBars["RalvaRioCommandBar"];
                Assert.Equal(new[] { "Detach", "ReAttach", "Cache", "DeleteMail", "ViewLog" },
                    Enumerable.Range(1, bar.Controls.Count).Select(i => bar.Controls[i].Tag));
                // Moves the first bar; the second explorer's bar must come back with the same Top,
                // Left, RowIndex and Position and be visible.
                bar.Top = 40;
                bar.Left = 12;
                bar.RowIndex = 2;
                bar.Position = MsoBarPosition.msoBarBottom;

                Explorer second = host.App.Explorers.Add(null);
                second.Activate();
                second.ClearSelection();
                CommandBar bar2 = second.CommandBars["RalvaRioCommandBar"];
                Assert.Equal(new object[] { 40, 12, 2, MsoBarPosition.msoBarBottom, true },
                    new object[] { bar2.Top, bar2.Left, bar2.RowIndex, bar2.Position, bar2.Visible });
                second.Close();
                // Closing an explorer removes its bar.
                Assert.Equal(0, second.CommandBars.Count);
            }
        }

        /// <summary>
        /// Only two objects are stored: the 20000- and 30000-byte files leave the mails, while the
        /// 100-byte small.txt stays in mail two.
        /// </summary>
        [Fact]
        public void DetachOfSeveralMailsPutsTheirFilesInTheBucket()
        {
            using (Host host = new Host())
            {
                MailItem one = host.deliver("one", Host.file("a.bin", 20000));
                MailItem two = host.deliver("two", Host.file("b.bin", 30000), Host.file("small.txt", 100));
                host.select(one, two);
                host.click("Detach");

                Assert.Equal(File.ReadAllBytes(Host.file("a.bin", 20000)), Host.get(subdir("one") + "/a.bin"));
                Assert.Equal(File.ReadAllBytes(Host.file("b.bin", 30000)), Host.get(subdir("two") + "/b.bin"));
                Assert.Equal(2, Host.keys().Length);
                Assert.Equal(0, one.Attachments.Count);
                Assert.Equal("small.txt", two.Attachments[1].FileName);
                // The body shows the file name, its size in KB and a signed link built by UrlGet
                // with the key under subdir.
                Assert.Contains("b.bin (30 KB): https://ralvario-tests.s3.amazonaws.com:443/" + subdir("two").Replace(" ", "%20") + "/b.bin?AWSAccessKeyId=S3RVER&", two.Body);

                // The first link in the body, up to the end of its line.
                string link = two.Body.Substring(two.Body.IndexOf("https://")).Split('\r', '\n')[0];
                // The link's host is rewritten to the local endpoint in path style, so the signed
                // link is fetched from there; its bytes must match the original file.
                using (WebClient web = new WebClient())
                    Assert.Equal(File.ReadAllBytes(Host.file("b.bin", 30000)), web.DownloadData(link.Replace(
                        "https://ralvario-tests.s3.amazonaws.com:443/", Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3") + "/ralvario-tests/")));
            }
        }

        [Fact]
        public void ReAttachBringsTheFileBackAndEmptiesTheBucket()
        {
            using (Host host = new Host())
            {
                MailItem mail = host.deliver("re", Host.file("r.bin", 25000));
                host.select(mail);
                host.click("Detach");
                // Detach is waited for before ReAttach is clicked, so the second click finds a
                // detached mail.
                Assert.True(Host.waitFor(() => detached(mail)));
                host.click("ReAttach");

                // Both conditions are awaited together: the mark must be gone and the bucket
                // emptied.
                Assert.True(Host.waitFor(() => !detached(mail) && Host.keys().Length == 0));
                Assert.Equal(File.ReadAllBytes(Host.file("r.bin", 25000)), bytes(mail.Attachments[1]));
                // The body is back to the text deliver gave it, so the link line has been removed.
                Assert.Equal("Hello", mail.Body);
            }
        }

        [Fact]
        public void CacheDownloadsIntoTheLocalCacheFolder()
        {
            using (Host host = new Host())
            {
                MailItem mail = host.deliver("cached", Host.file("c.bin", 22000));
                string target = Path.Combine(Host.Cache, subdir("cached"), "c.bin");
                // Deleted first, so a file left by an earlier run cannot make the test pass.
                if (File.Exists(target)) File.Delete(target);
                host.select(mail);
                host.click("Detach");
                Assert.True(Host.waitFor(() => detached(mail)));
                host.click("Cache");

                // Waits for the full 22000 bytes before comparing, since the file may exist while
                // it is still being written.
                Assert.True(Host.waitFor(() => File.Exists(target) && new FileInfo(target).Length == 22000));
                Assert.Equal(File.ReadAllBytes(Host.file("c.bin", 22000)), File.ReadAllBytes(target));
            }
        }

        [Fact]
        public void DeleteMailAfterConfirmationRemovesMailAndCloudCopies()
        {
            using (Host host = new Host())
            {
                MailItem mail = host.deliver("gone", Host.file("d.bin", 21000));
                host.select(mail);
                host.click("Detach");
                Assert.True(Host.waitFor(() => detached(mail)));

                // The click and the wait run inside answer, so the confirmation box is closed with
                // OK while the deletion goes on.
                var texts = Host.answer(DialogResult.OK, () =>
                {
                    host.click("DeleteMail");
                    Assert.True(Host.waitFor(() => host.Inbox.Count == 0 && Host.keys().Length == 0));
                });
                // Exactly one window is expected: the confirmation.
                Assert.StartsWith("This will permanently delete", texts.Single());
            }
        }

        [Fact]
        public void ErrorsOfASeveralMailRunGoToTheLogShownAndCleared()
        {
            using (Host host = new Host())
            {
                // The string is selected next to a real mail, so the several-mail run logs an
                // error for it instead of stopping.
                host.select(host.deliver("fine", Host.file("e.bin", 20000)), "not a mail");
                host.click("Detach");
                CommandBarButton log = (CommandBarButton)host.Explorer.CommandBars.FindControl(null, null, "ViewLog", null);
                // The log button's face changes from 215 to 230 once the report has been shown and
                // closed, and a second report then reads "No errors logged.".
                Assert.Equal(215, log.FaceId);

                log.Execute();
                Form report = System.Windows.Forms.Application.OpenForms.Cast<Form>().Single(f => f is ErrReport);
                Assert.Contains("The selected item is not a mail.", Host.control(report, "logTextbox").Text);
                report.Close();
                Assert.Equal(230, log.FaceId);
                log.Execute();
                report = System.Windows.Forms.Application.OpenForms.Cast<Form>().Single(f => f is ErrReport);
                Assert.Equal("No errors logged.", Host.control(report, "logTextbox").Text);
                report.Close();
            }
        }

        [Fact]
        public void NewMailIsDetachedOnArrivalWithAutoDetach()
        {
            // With autodetach set to 1, saving the new mail is enough: no click is made, and the
            // attachment is already gone when deliver returns.
            using (Host host = new Host("autodetach", 1))
            {
                MailItem mail = host.deliver("auto", Host.file("f.bin", 20000));
                Assert.Equal(0, mail.Attachments.Count);
                Assert.Equal(File.ReadAllBytes(Host.file("f.bin", 20000)), Host.get(subdir("auto") + "/f.bin"));
            }
        }

        [Fact]
        public void EmbeddedImagesGoUpPlainAndComeBackInline()
        {
            // Compress and encrypt are on, yet the image named by cid:p.png must be stored as is,
            // under its plain name, while its src becomes a link.
            using (Host host = new Host("detachembedded", 1, "compress", 1, "encrypt", 1, "encryptkey", "pw"))
            {
                MailItem mail = (MailItem)host.Inbox.Add(OlItemType.olMailItem);
                mail.Subject = "pic";
                mail.SenderName = "Ann";
                mail.HTMLBody = "<html><body><img src=\"cid:p.png\"></body></html>";
                mail.Attachments.Add(Host.file("p.png", 20000));
                mail.Attachments.Add(Host.file("doc.bin", 20000));
                mail.Save();
                host.select(mail);
                host.click("Detach");
                Assert.True(Host.waitFor(() => detached(mail)));

                Assert.Equal(0, mail.Attachments.Count);
                Assert.StartsWith("<html><body><img src=\"https://ralvario-tests.s3.amazonaws.com:443/", mail.HTMLBody);
                // The other attachment gets a paragraph with its name, size and link, added at the
                // end of the body.
                Assert.Contains("\"><p>doc.bin (20 KB): <a href=\"https://ralvario-tests.s3.amazonaws.com:443/", mail.HTMLBody);
                Assert.EndsWith("</a></p></body></html>", mail.HTMLBody);
                Assert.Equal(File.ReadAllBytes(Host.file("p.png", 20000)), Host.get(subdir("pic") + "/p.png"));

                host.click("ReAttach");
                Assert.True(Host.waitFor(() => !detached(mail)));
                // ReAttach restores the HTML exactly, with the image as the first attachment and
                // doc.bin as the second.
                Assert.Equal("<html><body><img src=\"cid:p.png\"></body></html>", mail.HTMLBody);
                Assert.Equal(File.ReadAllBytes(Host.file("p.png", 20000)), bytes(mail.Attachments[1]));
                Assert.Equal("doc.bin", mail.Attachments[2].FileName);
            }
        }

        [Fact]
        public void EncryptedCompressedObjectsAreZipsThatReAttachOpens()
        {
            using (Host host = new Host("compress", 1, "encrypt", 1, "randomkey", 1))
            {
                byte[] data = new byte[40000];
                // Host.file is used only for the path and folder; the 40000 zero bytes written
                // next replace its content.
                string path = Host.file("z.txt", 10);
                File.WriteAllBytes(path, data);
                MailItem mail = host.deliver("zip", path);
                host.select(mail);
                host.click("Detach");
                Assert.True(Host.waitFor(() => detached(mail)));

                byte[] stored = Host.get(subdir("zip") + "/z.txt.zip");
                // A stored object that starts with "PK" is a zip; zero bytes compress, so it stays
                // under 10000 bytes.
                Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(stored, 0, 2));
                Assert.True(stored.Length < 10000);
                // A wrong password must make Archive.unzip throw BadPasswordException.
                Assert.Throws<Ionic.Zip.BadPasswordException>(() => Archive.unzip(writeTemp(stored), Path.GetTempFileName(), "wrong"));

                host.click("ReAttach");
                // ReAttach is judged done once the mail again holds one attachment, which must
                // give back the zero bytes.
                Assert.True(Host.waitFor(() => mail.Attachments.Count == 1));
                Assert.Equal(data, bytes(mail.Attachments[1]));
            }
        }

        static string writeTemp(byte[] data)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Changes several controls, applies them, then checks the page, its site, Config and a
        /// freshly loaded page.
        /// </summary>
        [Fact]
        public void OptionsPageSavesWhatConfigAndTheNextPageLoad()
        {
            Host.setup();
            Site site = new Site();
            Options page = Host.page(site);
            Host.set(page, "autoDetachCheckbox", true);
            Host.set(page, "euCheckbox", true);
            Host.set(page, "encryptCheckbox", true);
            Host.set(page, "encryptKeyTextbox", "secret");
            Host.set(page, "sizeTextbox", "64");
            Host.set(page, "subDirPathTextbox", "%S");
            Assert.True(page.Dirty);
            // Host.page has just run Config.init through write, so this is set after that and
            // before Apply.
            Config.enterprisefeature = true;
            page.Apply();

            Assert.False(page.Dirty);
            Assert.True(site.changes > 0);
            Assert.True(Config.autodetach && Config.eu && Config.encrypt);
            Assert.Equal(new object[] { "S3RVER", "S3RVER", "secret", 64, "%S", Config.SERVICE.S3 },
                new object[] { Config.awsAccessKeyId, Config.awsSecretAccessKey, Config.encryptkey, Config.minSize, Config.subDirPath, Config.enable });
            // A new page must load the saved values and start clean.
            Options next = Host.page();
            Assert.Equal("64", Host.control(next, "sizeTextbox").Text);
            Assert.Equal("S3RVER", Host.control(next, "awsaccessLabel").Text);
            Assert.False(next.Dirty);
        }

        [Fact]
        public void LicenceLetsWorkGoOnAndRegisterReportsTheUnreachableServer()
        {
            // The licence check must let work go on for the value 50 passed here.
            Assert.True(LicenseMan.checkLicenseAtRuntime(50));
            Options page = Host.page();
            // The Registration form gets a serial, a press of its register button and then closes;
            // every other window, such as the error box, is closed with OK.
            var texts = Host.answer(f =>
            {
                if (f is Registration)
                {
                    Host.set(f, "serialTextbox", "ABCD-1234");
                    Host.press(f, "registerButton");
                    f.Close();
                }
                else f.DialogResult = DialogResult.OK;
            }, () => Host.call(page, "RegisterBtn_Click", null, EventArgs.Empty));

            // The first text is the Registration form's and the second is the message box that the
            // press opened.
            Assert.StartsWith("Failed to register. Please check your network connection.", texts[1]);
            Assert.False(LicenseMan.registered);
        }
    }
}
