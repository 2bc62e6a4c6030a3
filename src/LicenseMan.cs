/*
 * Manages the add-in's license state in static fields and the current user's registry.
 * checkLicenseAtStartup reads the mail user's name and address through a COM helper, enables all
 * features and reads whether the evaluation notice was sent, and it must run first because every
 * submission carries that name and address. checkLicenseAtRuntime, called before each bulk action,
 * keeps sending the notice until the server accepts it and disables features on a failure reply.
 * register sends a serial or a revoke request through callserver, which encrypts the request and
 * decrypts the reply, and writes the resulting license text through updateLicense to two registry
 * locations.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Forms;
using Amazon.Runtime;
using System.Net;
using Affirma.ThreeSharp;
using Affirma.ThreeSharp.Model;
using Affirma.ThreeSharp.Query;
using ThreeSharpHelper;


namespace ralvario
{
    public class LicenseMan
    {
        private const string KEY1 = "Features";
        private const string KEY2 = "Registration";
        private static string k1 = "Software";
        private static string k2 = "RalvaRio";
        private static string k3 = "Microsoft";
        private static string k4 = "Addin";
        private static string k5 = "Office";
        private static string k6 = "Outlook";

        /// <summary>
        /// registry1 resolves to Software\Microsoft\Office\Outlook and registry2 to
        /// Software\RalvaRio\Addin; registry2 also holds the query marker, the serial and the
        /// explorer's command-bar placement.
        /// </summary>
        private static string registry1 = k1 + "\\" + k3 + "\\" + k5 + "\\" + k6;
        public static string registry2 = k1 + "\\" + k2 + "\\" + k4;

        private const string FILE = "Microsoft Office\\installation___log.txt";
        private const string PASSWORDBASE = "ENCRYPTION_PASSWORD_PLACEHOLDER";        
        private const string PASSWORD = PASSWORDBASE + "123";
        private const int THRESHOLD = 300;

        public static bool registered = false;
        public static string version = "2.3.0s";

        private static DateTime evalStartTime;
        private static int count = 0;
        private static bool evalsent = false; //eval query has been successfully sent
        /// <summary>
        /// Filled by checkLicenseAtStartup; before that, submissions carry empty name and address
        /// fields, since concatenating null adds nothing.
        /// </summary>
        private static string username = null;
        private static string useremail = null;

        /// <summary>
        /// Writes the same license text twice, encrypted with two different passwords, as Features
        /// under registry1 and Registration under registry2.
        /// </summary>
        private static void updateLicense(string info)
        {

            RegistryKey key;
            key = Registry.CurrentUser.CreateSubKey(registry1);
            Trace.Assert(key != null);

            string encval = EncDec.Encrypt(info, PASSWORDBASE + "1st");
            key.SetValue(KEY1, encval);
            key.Close();

            key = Registry.CurrentUser.CreateSubKey(registry2);
            Trace.Assert(key != null);
            encval = EncDec.Encrypt(info, PASSWORDBASE + "2nd");
            key.SetValue(KEY2, encval);
            key.Close();
        }

        public static void checkLicenseAtStartup()
        {
            string encval = null;
            
            Type classType = Type.GetTypeFromProgID("OCHelper.OCSafeCurrentUser");
            // Without the COM helper it returns before reading the user or enabling any feature.
            if (classType == null)
            {
                MessageBox.Show("RalvaRio Attachment Manager cannot find OCHelper.dll. The installation may not have been successful. Please either reinstall, or run 'regsvr32 OCHelper.dll'");
                return;
            }
            // Reads the current mail user's display name and SMTP address, then calls Cleanup on
            // the helper.
            Redemption.SafeCurrentUser classInstance = (Redemption.SafeCurrentUser)Activator.CreateInstance(classType);
            username = classInstance.Name;
            useremail = classInstance.SMTPAddress;
            classInstance.Cleanup();

            // Features are switched on here without reading any stored license; a failure reply or
            // a revoke turns them off later.
            Config.standardfeature = true;
            Config.enterprisefeature = true;
            registered = true;

            RegistryKey result = null;
            try
            {
                result = Registry.CurrentUser.OpenSubKey(registry2);
                // If can't find Registration registry, this is a new install.
                if (result == null)
                {
                    result = Registry.CurrentUser.CreateSubKey(registry2);
                    Trace.Assert(result != null);
                    // Stores an encrypted notyet marker while evalsent stays false, so the next
                    // runtime check contacts the server; DateTime.Today has zero minute and
                    // second, so the text is always notyet00.
                    encval = EncDec.Encrypt("notyet" + System.DateTime.Today.Minute.ToString() + System.DateTime.Today.Second.ToString(), PASSWORD);

                    result.SetValue("query", encval);
               }  
                else //else part of if (result == null)
                {
                    string query = (string)result.GetValue("query");

                    if (query != null)
                    {
                        // A value that decrypts to null or starts with neither prefix leaves
                        // evalsent unchanged.
                        string val = EncDec.Decrypt(query, PASSWORD);

                        if ((val != null) && (val.StartsWith("notyet")))
                        {
                            //eval query not sent yet
                            evalsent = false;
                        }
                        else if ((val != null) && (val.StartsWith("done")))
                        {
                            evalsent = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Fail to read evalsent, " + ex.Message);
            }
            finally
            {
                result.Close();
            }         
        }

        /// <summary>
        /// Creates or opens registry2 on every call. While evalsent is false it sends an eval
        /// notice: a success reply stores a done marker and stops further notices, now and after
        /// restart; a failure reply writes a fixed license string, clears both feature flags and
        /// returns false; any other reply or a network error still returns true.
        /// </summary>
        public static bool checkLicenseAtRuntime(int numMessage)
        {
            RegistryKey result = Registry.CurrentUser.CreateSubKey(registry2);            
            Trace.Assert(result != null);
            string query = null;

            if (!evalsent)
            {
                // Fields are colon-joined with a trailing colon, e.g. eval:2.3.0s:name:address:.
                string submission = "eval:" + LicenseMan.version + ":" + username + ":" + useremail + ":";
                String evalret = null;
                try
                {
                    evalret = callserver(submission);
                }
                catch
                {
                    // Any network or decoding exception becomes null, which matches neither prefix
                    // and lets the action go ahead.
                    evalret = null;
                }
                                
                if ((evalret != null) && (evalret.StartsWith("success")))
                {
                    // Today's minute and second are zero, so the stored text is done00, which
                    // startup recognises by its done prefix.
                    query = EncDec.Encrypt("done" + System.DateTime.Today.Minute.ToString() + System.DateTime.Today.Second.ToString(), PASSWORD);
                    result.SetValue("query", query);
                    evalsent = true;
                }
                else if ((evalret != null) && (evalret.StartsWith("failure"))) //server responds eval has expired
                {
                    updateLicense("1999,9,9");
                    Config.standardfeature = false;
                    Config.enterprisefeature = false;                    
                    Config.init();
                    return false;
                }

           }

            return true;
         }

        /// <summary>
        /// Sends the encrypted submission as a query parameter of an empty-body POST and returns
        /// the decrypted reply body. Any exception is rethrown as a plain Exception carrying only
        /// its message, after finally closes the reader, stream and response in that order.
        /// </summary>
        private static string callserver(string submission)
        {
            WebRequest req = HttpWebRequest.Create("http://www.vendor.example/reg_user.php?submit=" + EncDec.Encrypt(submission, PASSWORD));
            req.Method = "POST";
            req.ContentLength = 0;
            HttpWebResponse resp = null;
            string serverResponse = null;
            Stream respStream = null;
            StreamReader sr = null;

            try
            {
                resp = (HttpWebResponse)req.GetResponse();
                respStream = resp.GetResponseStream();
                sr = new StreamReader(respStream);
                String encString = sr.ReadToEnd();
                serverResponse = EncDec.Decrypt(encString, PASSWORD);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                if (sr != null)
                    sr.Close();
                if (respStream != null)
                    respStream.Close();                
                if (resp != null)
                    resp.Close();
            }

            return serverResponse;
        }

 
        
        /// <summary>
        /// An empty serial is refused, a fixed all-digit serial asks to revoke the stored one, and
        /// any other serial is sent to the server. For registration the reply must carry a date
        /// within two days of today and start with standard or enterprise. Returns true after a
        /// revoke or a registration, and also when only the final registry update throws.
        /// </summary>
        public static bool register(string serial)
        {
            string submission = null;
            string serverResponse = null;

            //check whether the serial property is empty

            if (string.IsNullOrEmpty(serial))
            {
                MessageBox.Show("Please input your serial number before registering.");
                return false;
            }

            //revoke an existing serial
            if (serial.Equals("01234567890123456789"))
            {
                DialogResult dr = MessageBox.Show("Are you sure you want to revoke your current license?",
                    "RalvaRio AttachmentManager", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
                if (dr == System.Windows.Forms.DialogResult.OK)
                {
                    // OpenSubKey opens read-only, which is enough to read the stored serial; a
                    // missing key leaves oldKey null and fails below.
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(registry2);
                    string oldKey = null;
                    if (key != null)
                    {
                        try
                        {
                            oldKey = (string)key.GetValue("serial");
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Failed to revoke. No serial number. Err: " + ex.Message);
                            return false;
                        }
                    }

                    if (oldKey == null)
                    {
                        MessageBox.Show("Failed to revoke. No serial number.");
                        return false;
                    }

                    submission = "revoke:" + oldKey + ":" + username + ":" + useremail + ":";
                    try
                    {
                        serverResponse = callserver(submission);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Failed to revoke. Please check your network connection. Err: " + ex.Message);
                        return false;
                    }

                    // Only a reply starting with success completes the revoke; a null reply shows
                    // the message with nothing appended.
                    if ((serverResponse == null) || (!serverResponse.StartsWith("success")))
                    {
                        MessageBox.Show("Failed to revoke. Server err: " + serverResponse);
                        return false;
                    }

                    // Revoke writes the same fixed license string as a failed evaluation and
                    // clears both feature flags and registered before Config.init.
                    updateLicense("1999,9,9");
                    Config.standardfeature = false;
                    Config.enterprisefeature = false;
                    registered = false;
                    Config.init();
                    MessageBox.Show("Your license " + oldKey + " has been successfully revoked. You can now register the same serial number for a different user/machine.");
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // Registration submissions start with the version instead of a verb, e.g.
            // 2.3.0s:SERIAL:name:address:.
            submission = LicenseMan.version + ":" + serial + ":" + username + ":" + useremail + ":";
            try
            {
                serverResponse = callserver(submission);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to register. Please check your network connection. Err: " + ex.Message);
                return false;
            }
            String[] serverResParts = null;
            //This is the date(yyyy,mm,dd) on which the serial in question was first
            //registered.  AT the time of registration, the two should not be too far away.
            //About 4 days should be okay.
            String[] serverResDateParts = null;
            DateTime corpDate; //the registered date from the server
            DateTime todayDate;//my local date
            TimeSpan registeredTimeSpan;//difference in days between my date and corp date
            String myDateString = null;
            RegistryKey result = null;
            try
            {
                // A reply such as type:Y,M,D splits into the type and a date; a missing part, a
                // non-number or an impossible date throws and is reported as invalid.
                serverResParts = serverResponse.Split(new char[] { ':' });
                serverResDateParts = serverResParts[1].Split(new char[] { ',' });
                corpDate = new DateTime(Int32.Parse(serverResDateParts[0]), Int32.Parse(serverResDateParts[1]), Int32.Parse(serverResDateParts[2]));
                todayDate = System.DateTime.Today;
                registeredTimeSpan = todayDate - corpDate;
                // TimeSpan.Days truncates toward zero, so whole-day differences from -2 through 2
                // pass; a server date three days back gives 3 and is rejected.
                if (registeredTimeSpan.Days < -2 || registeredTimeSpan.Days > 2)
                {
                    MessageBox.Show("Received invalid response from server.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Received invalid response from server. " + serverResponse + ". Err: " + ex.Message);
                return false;
            }

            // Stores today's local date, not the server's, without zero padding, so March becomes
            // 3.
            myDateString = DateTime.Today.Year.ToString() + "," + DateTime.Today.Month.ToString() + "," + DateTime.Today.Day.ToString();
            try
            {
                // The type is matched at the start of the whole reply; anything else shows the
                // text before the first colon as the server's error.
                if (serverResponse.StartsWith("standard"))
                {
                    updateLicense("Standard," + myDateString);
                    Config.standardfeature = true;
                    Config.enterprisefeature = false;
                }
                else if (serverResponse.StartsWith("enterprise"))
                {
                    updateLicense("Enterprise," + myDateString);
                    Config.standardfeature = true;
                    Config.enterprisefeature = true;
                }
                else
                {
                    MessageBox.Show("Failed to register. Server error message: " + serverResParts[0]);
                    return false;
                }
                registered = true;

                result = Registry.CurrentUser.CreateSubKey(registry2);
                Trace.Assert(result != null);
                // The serial is kept under registry2 so a later revoke can send it back.
                result.SetValue("serial", serial);
                Config.init();
                MessageBox.Show("Thank you for purchasing and registering RalvaRio AttachmentManager. Your registration is successful. All purchased features are enabled.");
            }
            catch (Exception e)
            {
                // A failure here is only traced, and the method still returns true with the flags
                // possibly already updated.
                Trace.TraceError("Fail to update registry, " + e.Message);
            }
            return true;
        }       
    }
}
