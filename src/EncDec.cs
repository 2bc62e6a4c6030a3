using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace ralvario
{
    /// Encrypts a text into a printable string with a key derived from a password, and back

    public class EncDec
    {
        private static readonly byte[] salt = Encoding.ASCII.GetBytes("RalvaRio");

        public static string Encrypt(string text, string password)
        {
            using (Aes aes = Aes.Create())
            {
                byte[] macKey = deriveKeys(aes, password);
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                byte[] body = aes.IV.Concat(cipher).ToArray();
                using (HMACSHA256 hmac = new HMACSHA256(macKey))
                {
                    return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray());
                }
            }
        }

        /// <summary>
        /// null where the text is not one that Encrypt made with this password
        /// </summary>
        public static string Decrypt(string text, string password)
        {
            try
            {
                byte[] data = Convert.FromBase64String(text);
                using (Aes aes = Aes.Create())
                {
                    byte[] macKey = deriveKeys(aes, password);
                    byte[] body = data.Take(data.Length - 32).ToArray();
                    using (HMACSHA256 hmac = new HMACSHA256(macKey))
                    {
                        if (body.Length < 32 || !hmac.ComputeHash(body).SequenceEqual(data.Skip(body.Length)))
                        {
                            return null;
                        }
                    }
                    aes.IV = body.Take(16).ToArray();
                    byte[] plain = aes.CreateDecryptor().TransformFinalBlock(body, 16, body.Length - 16);
                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static byte[] deriveKeys(Aes aes, string password)
        {
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(password, salt, 1000))
            {
                aes.Key = kdf.GetBytes(32);
                return kdf.GetBytes(32);
            }
        }
    }
}
