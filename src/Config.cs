using System;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;

namespace ralvario
{
    /// The settings Options saves under LicenseMan.registry2, and the licence flags LicenseMan sets

    public static class Config
    {
        public enum SERVICE { NO, S3 };

        /// <summary>
        /// The same key Options uses to encrypt the access and secret keys.
        /// </summary>
        private const string PASSWORD = "<encryption-password>";

        public static SERVICE enable = SERVICE.NO;
        public static bool autodetach = false;
        public static bool detachembedded = false;
        public static string localcache = null;
        public static string subDirPath = "%Y_%M_%D_%A_%S";
        public static int minSize = 10;
        public static bool encrypt = false;
        public static bool compress = false;
        public static bool randomkey = false;
        public static string encryptkey = null;
        public static string awsAccessKeyId = null;
        public static string awsSecretAccessKey = null;
        public static string bucket = null;
        public static bool eu = false;
        public static string usertoken = null;
        public static string localbuffer = Path.Combine(Path.GetTempPath(), "RalvaRio");

        public static bool standardfeature = false;
        public static bool enterprisefeature = false;

        /// <summary>
        /// reload the settings from the registry, then S3
        /// </summary>
        public static void init()
        {
            Directory.CreateDirectory(localbuffer);

            RegistryKey key = Registry.CurrentUser.OpenSubKey(LicenseMan.registry2);
            if (key != null)
            {
                try
                {
                    enable = (SERVICE)(Int32)key.GetValue("enable", (Int32)SERVICE.NO);
                    autodetach = (Int32)key.GetValue("autodetach", 0) > 0;
                    detachembedded = (Int32)key.GetValue("detachembedded", 0) > 0;
                    localcache = (String)key.GetValue("localcache", null);
                    subDirPath = (String)key.GetValue("subDirPath", "%Y_%M_%D_%A_%S");
                    minSize = (Int32)key.GetValue("minSize", 10);
                    encrypt = enterprisefeature && (Int32)key.GetValue("encrypt", 0) > 0;
                    compress = enterprisefeature && (Int32)key.GetValue("compress", 0) > 0;
                    randomkey = (Int32)key.GetValue("randomkey", 0) > 0;
                    encryptkey = (String)key.GetValue("encryptkey", null);
                    awsAccessKeyId = decrypt((String)key.GetValue("AWSAccessKey", null));
                    awsSecretAccessKey = decrypt((String)key.GetValue("AWSSecretKey", null));
                    bucket = (String)key.GetValue("bucket", null);
                    eu = (Int32)key.GetValue("eu", 0) > 0;
                    usertoken = (String)key.GetValue("usertoken", null);
                }
                catch (Exception x)
                {
                    Trace.TraceError("Fail to read the settings. Err: " + x.Message);
                }
                finally
                {
                    key.Close();
                }
            }

            S3.init();
        }

        private static string decrypt(string encrypted)
        {
            return encrypted == null ? null : EncDec.Decrypt(encrypted, PASSWORD);
        }
    }
}
