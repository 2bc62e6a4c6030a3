// The rules, branches and error paths the jobs rest on.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Amazon.S3.Model;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using ralvario;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test sets up its own state through Host, either a using-scoped Host built from
    /// alternating setting names and values or a bare Host.setup, and uses Host.answer to reply to
    /// any dialogs and collect the texts they showed.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void EncDecRoundTripsAndGivesNullForAWrongPassword()
        {
            // The non-ASCII character checks that text survives the round trip intact, and the
            // next assert checks that the plain secret does not appear in the output.
            string encrypted = EncDec.Encrypt("AKIA ü secret", "pw");
            Assert.DoesNotContain("secret", encrypted);
            Assert.Equal("AKIA ü secret", EncDec.Decrypt(encrypted, "pw"));
            // A wrong password gives null instead of an exception, and so does input that is not
            // base64, so callers only need to check for null.
            Assert.Null(EncDec.Decrypt(encrypted, "other"));
            Assert.Null(EncDec.Decrypt("not base64!", "pw"));
        }

        [Fact]
        public void SubFolderPatternIsFilledFromTheMailAndFitForAFolder()
        {
            // With subject "a/b", sender "Ann" and received date 2020-03-04, the pattern
            // %S-%A-%Y%M%D becomes "a_b-Ann-20200304". The slash becomes an underscore so the
            // subject cannot create an extra folder level.
            using (Host host = new Host("autodetach", 1, "subDirPath", "%S-%A-%Y%M%D"))
            {
                MailItem mail = (MailItem)host.Inbox.Add(OlItemType.olMailItem);
                mail.Subject = "a/b";
                mail.SenderName = "Ann";
                mail.ReceivedTime = new DateTime(2020, 3, 4);
                // At 20000 bytes the attachment is large enough to be detached under the default
                // size limit.
                mail.Attachments.Add(Host.file("j.bin", 20000));
                mail.Save();
                Assert.Equal(new[] { "a_b-Ann-20200304/j.bin" }, Host.keys());
            }
        }

        [Fact]
        public void OnlyAttachmentsBiggerThanMinSizeGoAndAMailWithNoneStaysAsItIs()
        {
            // minSize is in KB, so the limit here is 2048 bytes. A file of exactly 2048 bytes
            // stays in the mail and only one that is strictly larger is detached.
            using (Host host = new Host("autodetach", 1, "minSize", 2))
            {
                MailItem mail = host.deliver("sizes", Host.file("2048.bin", 2048), Host.file("2049.bin", 2049));
                // Outlook collections start at index 1, so this is the only attachment left, the
                // one that was not detached.
                Assert.Equal("2048.bin", mail.Attachments[1].FileName);
                Assert.Equal(1, mail.Attachments.Count);
                Assert.Equal(new[] { JobTests.subdir("sizes") + "/2049.bin" }, Host.keys());

                // When nothing is big enough to detach, the body keeps its original text and the
                // RalvaRioCloud user property is never added.
                MailItem small = host.deliver("small", Host.file("s.bin", 100));
                Assert.Equal("Hello", small.Body);
                Assert.Null(small.UserProperties.Find("RalvaRioCloud"));
            }
        }

        /// <summary>
        /// Uploads a prepared file straight to the test bucket under an exact key, so download is
        /// tested on objects the add-in did not write itself.
        /// </summary>
        static void put(string key, string path)
        {
            Host.s3.PutObject(new PutObjectRequest { BucketName = Host.Bucket, Key = key, FilePath = path, UseChunkEncoding = false });
        }

        [Fact]
        public void DownloadOpensEachStoredFormByItsKeySuffix()
        {
            Host.setup();
            string plain = Host.file("plain.bin", 5000);
            byte[] data = File.ReadAllBytes(plain);
            string gz = Path.GetTempFileName();
            using (FileStream output = File.Create(gz))
            using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
                gzip.Write(data, 0, data.Length);
            // Each stored object gets the suffix its form implies: .gz for COMPRESS, .zip for
            // COMPRESSPARTIAL and ARCHIVE, and none for NONE.
            put("k/a.gz", gz);
            string zip = Path.GetTempFileName();
            Archive.zip(plain, zip, true, false, null);
            put("k/b.zip", zip);
            // This reuses the same temp path and overwrites the first zip, which is fine because
            // b.zip has already been uploaded.
            Archive.zip(plain, zip, false, true, "pw");
            put("k/c.zip", zip);
            put("k/d", plain);

            string target = Path.GetTempFileName();
            // download is given the key without its suffix and picks the suffix from the feature
            // flag. For example, "k/a" with COMPRESS reads "k/a.gz".
            foreach (var stored in new[] { Tuple.Create("k/a", CloudFeatures.COMPRESS, ""), Tuple.Create("k/b", CloudFeatures.COMPRESSPARTIAL, ""),
                Tuple.Create("k/c", CloudFeatures.ARCHIVE, "pw"), Tuple.Create("k/d", CloudFeatures.NONE, "") })
            {
                // GetTempFileName has already created the file, so it is deleted before each
                // download to prove the download writes it fresh.
                File.Delete(target);
                Assert.True(S3.download(target, Host.Bucket, stored.Item1, (int)stored.Item2, stored.Item3));
                Assert.Equal(data, File.ReadAllBytes(target));
            }
            // A wrong archive password raises the zip library's exception instead of making
            // download return false.
            Assert.Throws<Ionic.Zip.BadPasswordException>(() => S3.download(target, Host.Bucket, "k/c", (int)CloudFeatures.ARCHIVE, "wrong"));
        }

        [Fact]
        public void CredentialCheckAnswersAnUnknownKeyAndOffersToCreateAMissingBucket()
        {
            string message;
            // An access key the server does not know returns false with a fixed message, and no
            // dialog is shown.
            Assert.False(S3.credentialCheck("NOBODY", "x", Host.Bucket, "t", S3.S3Location.US, out message));
            Assert.Equal("Invalid AWS Access Key ID", message);

            // The first 8 hex digits of a fresh Guid make a bucket name that cannot already exist,
            // so the "missing bucket" path runs on every test run.
            string bucket = "eu-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Cancelling the create prompt leaves credentialCheck returning false, with a message
            // asking for a different bucket.
            var texts = Host.answer(DialogResult.Cancel, () => Assert.False(S3.credentialCheck("S3RVER", "S3RVER", bucket, "t", S3.S3Location.EU, out message)));
            Assert.Equal("Bucket " + bucket + " does not exist. Do you want to create it?", texts.Single());
            Assert.Equal("Bucket " + bucket + " not created. Please select a different bucket", message);
            Host.answer(DialogResult.OK, () => Assert.True(S3.credentialCheck("S3RVER", "S3RVER", bucket, "t", S3.S3Location.EU, out message)));
            // After OK the bucket has been created and is empty.
            Assert.Empty(Host.s3.ListObjects(bucket).S3Objects);
        }

        [Fact]
        public void DownloadImageRefusesLinksOfAnotherKeyOrLeavingTheFolder()
        {
            Host.setup();
            string filename, bucket, key;
            string folder = Path.Combine(Config.localbuffer, "images");
            // The link is refused because its AWSAccessKeyId is not the configured key.
            Assert.False(S3.downloadImage("https://b.s3.amazonaws.com:443/d/p.png?AWSAccessKeyId=OTHER&Expires=1&Signature=x", folder, out filename, out bucket, out key));
            // Here the key matches, but the path leaves the images folder through "..". The result
            // is false even though filename has already been filled in.
            Assert.False(S3.downloadImage("https://b.s3.amazonaws.com:443/d/../../p.png?AWSAccessKeyId=S3RVER&Expires=1&Signature=x", folder, out filename, out bucket, out key));
            Assert.Equal("../../p.png", filename);
            // A host that is not an S3 endpoint is refused even when the key matches.
            Assert.False(S3.downloadImage("https://example.com/p.png?AWSAccessKeyId=S3RVER&Expires=1", folder, out filename, out bucket, out key));
        }

        [Fact]
        public void RegisterAsksForASerialAndRevokeNeedsOneAndTheServer()
        {
            // The second argument tells it not to throw if the key is absent, so the test starts
            // with no stored serial.
            Registry.CurrentUser.DeleteSubKeyTree(LicenseMan.registry2, false);
            var texts = Host.answer(DialogResult.OK, () =>
            {
                Assert.False(LicenseMan.register(""));
                // A 20-character argument goes down the revoke path, which first asks for
                // confirmation and then fails because no serial is stored.
                Assert.False(LicenseMan.register("01234567890123456789"));
                // Once a serial is stored, revoke gets as far as the server and fails there, which
                // gives the fifth message.
                Host.write("serial", "S-1");
                Assert.False(LicenseMan.register("01234567890123456789"));
            });
            Assert.Equal(new[] { "Please input your serial number before registering.", "Are you sure you want to revoke your current license?",
                "Failed to revoke. No serial number.", "Are you sure you want to revoke your current license?" }, texts.Take(4));
            Assert.StartsWith("Failed to revoke. Please check your network connection.", texts[4]);
        }

        [Fact]
        public void OptionsSaveRefusesEachInvalidSettingAndWritesNothing()
        {
            Host.setup();
            // Autodetach starts off, so the check after each failed Apply shows that no setting
            // was written.
            Host.write("autodetach", 0);
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            foreach (var c in new[] {
                Tuple.Create("localcacheTextbox", "", "Local cache directory cannot be empty."),
                Tuple.Create("localcacheTextbox", missing, "Directory " + missing + " does not exist. Do you want to create it?"),
                Tuple.Create("subDirPathTextbox", "", "Subdirectory path cannot be empty"),
                Tuple.Create("sizeTextbox", "ten", "Size has to be an integer multiple of KB"),
                Tuple.Create("awsaccessLabel", "NOBODY", "Invalid AWS Access Key ID") })
            {
                // A new page for each case means every case has only one invalid field.
                Options page = Host.page();
                Host.set(page, "autoDetachCheckbox", true);
                Host.set(page, c.Item1, c.Item2);
                // Cancel answers the only dialog, which in the directory case declines to create
                // the folder. Apply then throws a plain System.Exception.
                var texts = Host.answer(DialogResult.Cancel, () => Assert.Throws<System.Exception>(() => page.Apply()));
                Assert.Equal(c.Item3, texts.Single());
                Assert.True(page.Dirty);
                Assert.False(Config.autodetach);
            }
            // Because creation was declined, the missing directory was never made.
            Assert.False(Directory.Exists(missing));
        }

        [Fact]
        public void ActivationRefusedLeavesThePageAsItWas()
        {
            Options page = Host.page();
            // OK confirms re-activation; the activation itself then fails and leaves the page
            // unchanged.
            var texts = Host.answer(DialogResult.OK, () => Host.call(page, "activateButton_Click", null, EventArgs.Empty));
            Assert.Equal("You have already activated. Are you sure you want to activate again?", texts[0]);
            Assert.StartsWith("Activation failed.", texts[1]);
            Assert.False(page.Dirty);
        }

        [Fact]
        public void EditCopiesTheSubFolderPatternBackOnlyOnOk()
        {
            Options page = Host.page();
            string before = Host.control(page, "subDirPathTextbox").Text;
            // Closing the Subpath form without pressing OK throws away the edited pattern.
            Host.answer(f => { ((Subpath)f).textbox.Text = "%A"; f.Close(); }, () => Host.call(page, "subDirPathButton_Click", null, EventArgs.Empty));
            Assert.Equal(before, Host.control(page, "subDirPathTextbox").Text);
            Host.answer(f => { ((Subpath)f).textbox.Text = "%A"; Host.press(f, "okButton"); }, () => Host.call(page, "subDirPathButton_Click", null, EventArgs.Empty));
            Assert.Equal("%A", Host.control(page, "subDirPathTextbox").Text);
        }

        [Fact]
        public void EnterpriseOptionsAreOffWithoutTheEnterpriseLicence()
        {
            using (Host host = new Host("compress", 1, "encrypt", 1, "encryptkey", "pw"))
            {
                // Config.init is called again with the enterprise flag off, so the compress and
                // encrypt settings are ignored. The finally block turns the flag back on for the
                // other tests.
                Config.enterprisefeature = false;
                try
                {
                    Config.init();
                    MailItem mail = host.deliver("plain", Host.file("p.bin", 20000));
                    host.select(mail);
                    host.click("Detach");
                    Assert.True(Host.waitFor(() => JobTests.detached(mail)));
                }
                finally { Config.enterprisefeature = true; }
                // The key has no .gz or .zip suffix, which shows the file was uploaded as plain
                // data.
                Assert.Equal(new[] { JobTests.subdir("plain") + "/p.bin" }, Host.keys());
            }
        }

        [Fact]
        public void DetachOfOneMailShowsWhyItFailed()
        {
            using (Host host = new Host("enable", 0))
            {
                host.select(host.deliver("one", Host.file("h.bin", 20000)));
                // Detach finishes later, so the test waits until at least one dialog has been
                // shown before it reads the texts.
                var texts = Host.answer(DialogResult.OK, () => { host.click("Detach"); Host.waitFor(() => Host.shown.Count > 0); });
                Assert.Equal("Amazon S3 is not set up. Please set it up in Tools > Options > Attachment Manager.", texts.Single());
            }
        }

        [Fact]
        public void FailedAutoDetachGoesToTheExplorersLog()
        {
            using (Host host = new Host("autodetach", 1, "enable", 0))
            {
                host.select();
                MailItem mail = host.deliver("kept", Host.file("g.bin", 20000));
                Assert.Equal(1, mail.Attachments.Count);
                // The explorer's ViewLog button is checked for its face id, because this failure
                // is reported through the log and not through a dialog.
                Assert.Equal(215, ((CommandBarButton)host.Explorer.CommandBars.FindControl(null, null, "ViewLog", null)).FaceId);
            }
        }

        [Fact]
        public void DeleteMailCancelledKeepsMailAndCloudCopies()
        {
            using (Host host = new Host("autodetach", 1))
            {
                host.select(host.deliver("kept", Host.file("i.bin", 20000)));
                // Cancelling the delete prompt keeps both the mail and its single cloud object.
                Host.answer(DialogResult.Cancel, () => host.click("DeleteMail"));
                Assert.Equal(1, host.Inbox.Count);
                Assert.Single(Host.keys());
            }
        }
    }
}
