using System;
using System.IO;
using Ionic.Zip;
using Ionic.Zlib;

namespace ralvario
{
    /// The zip objects stored in the cloud: compressed and/or AES-encrypted with a password

    public class Archive
    {
        public static void zip(string input, string zipfile, bool compress, bool encrypt, string password)
        {
            using (ZipFile zip = new ZipFile())
            {
                zip.CompressionLevel = compress ? CompressionLevel.Default : CompressionLevel.None;
                if (encrypt)
                {
                    zip.Password = password;
                    zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                }
                zip.AddFile(input, "");
                zip.Save(zipfile);
            }
        }

        public static void unzip(string zipfile, string outputfile, string password)
        {
            using (ZipFile zip = ZipFile.Read(zipfile))
            using (FileStream output = File.Create(outputfile))
            {
                foreach (ZipEntry entry in zip)
                {
                    entry.ExtractWithPassword(output, password);
                    break;
                }
            }
        }
    }
}
