// The tests' helpers: the host that starts the add-in, the settings that begin behind the licence
// and the activation, the bucket in s3rver, and the answers to the dialogs a path opens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Amazon.S3;
using Amazon.S3.Model;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using ralvario;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Counts the OnStatusChange calls the Options page makes on its site, so a test can check that
    /// the page reported a change; Host.page puts it where Outlook's own site would be.
    /// </summary>
    public class Site : PropertyPageSite
    {
        public int changes;
        public void OnStatusChange() { changes++; }
    }

    /// <summary>
    /// One test's Outlook session with the add-in connected; Dispose disconnects it, so tests hold
    /// it in a using block. Tests run one at a time (the assembly attribute above) because they
    /// share the registry key, the bucket and the static Config.
    /// </summary>
    public class Host : IDisposable
    {
        /// <summary>
        /// setup saves this name through the Options page, so the add-in and the s3 client below
        /// use the same bucket; JobTests expects it in the host part of every link.
        /// </summary>
        public const string Bucket = "ralvario-tests";
        public static readonly string Cache = Path.Combine(Path.GetTempPath(), "ralvario-cache");
        /// <summary>
        /// A direct AWSSDK client to the endpoint in AWS_ENDPOINT_URL_S3, path-style, that lets
        /// tests list, read and delete objects without going through the add-in.
        /// </summary>
        public static AmazonS3Client s3 = new AmazonS3Client("S3RVER", "S3RVER", new AmazonS3Config
            { ServiceURL = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3"), ForcePathStyle = true });

        public Microsoft.Office.Interop.Outlook.Application App = new Microsoft.Office.Interop.Outlook.Application();
        public Explorer Explorer;
        public Connect Addin = new Connect();
        public Microsoft.Office.Interop.Outlook.Items Inbox;

        /// <summary>Starts the add-in as Outlook does, with S3 set up and these settings (name, value, ...).</summary>
        public Host(params object[] settings)
        {
            // The second argument false makes a missing key no error; each test starts from an
            // empty key, then gets the S3 settings back from setup and its own values from write.
            Registry.CurrentUser.DeleteSubKeyTree(LicenseMan.registry2, false);
            setup();
            // Empties the bucket so that a test counting keys sees only its own objects.
            foreach (string key in keys()) s3.DeleteObject(Bucket, key);
            // Runs after setup, so the test's values are written last and are read by the
            // Config.init that write itself calls.
            write(settings);
            // Set after the constructor's last Config.init call, so this value is the one in force
            // when OnConnection runs below.
            Config.enterprisefeature = true;
            Inbox = App.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).Items;
            // Outlook has an explorer open at startup, so one is made and activated before
            // OnConnection; the add-in's bar appears only at its first selection.
            Explorer = App.Explorers.Add(null);
            Explorer.Activate();
            // OnConnection takes this custom array by ref; an empty one is passed.
            Array custom = new object[0];
            Addin.OnConnection(App, ext_ConnectMode.ext_cm_Startup, null, ref custom);
        }

        /// <summary>The S3 settings, saved through the Options page.</summary>
        public static void setup()
        {
            Options page = Host.page();
            set(page, "awsaccessLabel", "S3RVER");
            set(page, "awssecretLabel", "S3RVER");
            set(page, "bucketTextbox", Bucket);
            set(page, "localcacheTextbox", Cache);
            // Apply may open message boxes; answer closes each with OK so the save does not block
            // the test.
            answer(DialogResult.OK, page.Apply);
        }

        /// <summary>
        /// Takes pairs, name then value, e.g. ("autodetach", 1); an odd count throws on the last
        /// name when settings[i + 1] is read. An int is stored as a DWORD and a string as a string
        /// value.
        /// </summary>
        public static void write(params object[] settings)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(LicenseMan.registry2))
                for (int i = 0; i < settings.Length; i += 2) key.SetValue((string)settings[i], settings[i + 1]);
            // Rereads the key, so the static Config holds the values just written.
            Config.init();
        }

        /// <summary>The Options page, loaded with a site of the test's where Outlook's would be.</summary>
        public static Options page(Site site = null)
        {
            // Each call writes this value and reruns Config.init before the page is made, so every
            // page is loaded with a user token in the key.
            write("usertoken", "test-token");
            Options page = new Options();
            // The page keeps its site in a private field; setting it by reflection routes the
            // page's status changes to the given Site, or to a new one that nobody reads.
            typeof(Options).GetField("_PropertyPageSite", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, site ?? new Site());
            call(page, "LoadOptions");
            return page;
        }

        /// <summary>
        /// Finds only non-public instance methods by name: a public or overloaded name fails, and
        /// an exception inside the method comes out wrapped in a TargetInvocationException.
        /// </summary>
        public static object call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        public static Control control(object o, string name)
        {
            return (Control)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);
        }

        /// <summary>
        /// A CheckBox takes a bool; any other control takes a string for its Text; a value of the
        /// wrong type throws InvalidCastException.
        /// </summary>
        public static void set(object o, string name, object value)
        {
            Control c = control(o, name);
            if (c is CheckBox) ((CheckBox)c).Checked = (bool)value;
            else c.Text = (string)value;
        }

        /// <summary>Runs the action and answers each message box it opens; gives their texts.</summary>
        public static List<string> answer(DialogResult result, Action action)
        {
            // For a modal form, setting DialogResult is what closes it.
            return answer(f => f.DialogResult = result, action);
        }

        /// <summary>The texts of the windows answered so far by the running answer.</summary>
        public static List<string> shown;

        /// <summary>Runs the action and hands each window it opens to respond; gives their texts.</summary>
        public static List<string> answer(Action<Form> respond, Action action)
        {
            // shown refers to this same list, so a caller can read the texts while the action is
            // still running.
            List<string> texts = shown = new List<string>();
            // Windows open before the action are marked as seen, so only the ones the action opens
            // are answered.
            HashSet<Form> seen = new HashSet<Form>(System.Windows.Forms.Application.OpenForms.Cast<Form>());
            bool done = false;
            // The action runs on this thread and blocks inside ShowDialog, so a second thread
            // looks for new windows every 50 ms.
            Thread watcher = new Thread(() =>
            {
                while (!done)
                {
                    foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
                    {
                        // seen.Add returns false for a form already handled, so each window is
                        // answered once.
                        if (!f.Visible || !seen.Add(f)) continue;
                        // A form that has a msgbox_text field gives that text; any other form
                        // gives its caption.
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        // Locked because shown exposes the same list to other threads.
                        lock (texts) texts.Add(text != null ? (string)text.GetValue(f) : f.Text);
                        // A form must be changed on the thread that owns it, so respond is queued
                        // there rather than run on the watcher.
                        f.BeginInvoke((Action)(() => respond(f)));
                    }
                    Thread.Sleep(50);
                }
            });
            watcher.Start();
            try { action(); }
            finally { done = true; watcher.Join(); }
            return texts;
        }

        public static void press(Form form, string button)
        {
            ((Button)control(form, button)).PerformClick();
        }

        public static bool waitFor(Func<bool> condition)
        {
            // Tries up to 300 times, 100 ms apart (about 30 s); the last check below also counts a
            // condition that becomes true during the final sleep.
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        /// <summary>
        /// Saved in the Inbox with a fixed sender name and body; JobTests.subdir and the body check
        /// after ReAttach rely on both.
        /// </summary>
        public MailItem deliver(string subject, params string[] files)
        {
            MailItem mail = (MailItem)Inbox.Add(OlItemType.olMailItem);
            mail.Subject = subject;
            mail.SenderName = "Ann";
            mail.Body = "Hello";
            foreach (string f in files) mail.Attachments.Add(f);
            mail.Save();
            return mail;
        }

        /// <summary>
        /// Clears first, so only the given items stay selected; with no items it just clears, which
        /// still counts as a change of selection.
        /// </summary>
        public void select(params object[] items)
        {
            Explorer.ClearSelection();
            foreach (object item in items) Explorer.AddToSelection(item);
        }

        public void click(string tag)
        {
            // Finds the button by its tag on any of the explorer's bars and runs it as a user's
            // click would.
            Explorer.CommandBars.FindControl(null, null, tag, null).Execute();
        }

        public static string file(string name, int size)
        {
            // Called again with the same name and size, it rewrites the same bytes, because Random
            // is seeded with the size; tests use this to get the expected content.
            string path = Path.Combine(Path.GetTempPath(), "ralvario-in", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            byte[] data = new byte[size];
            new Random(size).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        public static string[] keys()
        {
            // A single ListObjects call, so only the first page of keys is returned.
            return s3.ListObjects(Bucket).S3Objects.Select(o => o.Key).ToArray();
        }

        public static byte[] get(string key)
        {
            using (GetObjectResponse r = s3.GetObject(Bucket, key))
            using (MemoryStream m = new MemoryStream())
            {
                r.ResponseStream.CopyTo(m);
                return m.ToArray();
            }
        }

        public void Dispose()
        {
            // Closes the explorer only if some explorer is still open, since a test may already
            // have closed its windows.
            if (App.Explorers.Count > 0) Explorer.Close();
            Array custom = new object[0];
            Addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }
    }
}
