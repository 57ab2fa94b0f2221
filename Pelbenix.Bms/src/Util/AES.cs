/*
 * Encrypts strings to Base64 text and decrypts them back with AES, deriving both the key and the
 * IV from the two constants through PBKDF2 (Rfc2898DeriveBytes). Encrypt and Decrypt derive these
 * in the same way, so any output of Encrypt decrypts with Decrypt while the constants stay the
 * same, and changing either constant makes earlier ciphertext unreadable.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Pelbenix.Bms.Util
{
    public class AES
    {
        const string key = "<aes-passphrase>";
        const string iv = "<aes-salt>";

        public static string Encrypt(string source)
        {
            var outString = "";
            using (var aes = Aes.Create())
            {
                var rfc = new Rfc2898DeriveBytes(key, Encoding.UTF8.GetBytes(iv));
                // The key and the IV are read from one derivation stream, key first and IV second,
                // so both methods must read them in the same order; swapping the order changes
                // both values.
                aes.Key = rfc.GetBytes(aes.KeySize / 8);
                aes.IV = rfc.GetBytes(aes.BlockSize / 8);

                var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        using (var sw = new StreamWriter(cs))
                        {
                            sw.Write(source);
                        }
                        // Read only after the StreamWriter's using block ends: disposing it closes
                        // the CryptoStream, which writes the final padded block into ms, and
                        // ToArray still works on the closed MemoryStream.
                        var outStr = ms.ToArray();
                        outString = Convert.ToBase64String(outStr);
                    }
                }
            
            }
            
            return outString;
        }

        public static string Decrypt(string source)
        {
            string outString = null;

            using (var aes = Aes.Create())
            {
                var rfc = new Rfc2898DeriveBytes(key, Encoding.UTF8.GetBytes(iv));
                aes.Key = rfc.GetBytes(aes.KeySize / 8);
                aes.IV = rfc.GetBytes(aes.BlockSize / 8);

                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (var ms = new MemoryStream(Convert.FromBase64String(source)))
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (var sr = new StreamReader(cs))
                {
                    // Text that is not valid Base64 throws FormatException, and bad padding throws
                    // CryptographicException; neither is caught here.
                    outString = sr.ReadToEnd();
                }
            }
            return outString;
        }
    }
}
