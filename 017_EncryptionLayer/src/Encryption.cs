using System;
using System.Security.Cryptography;
using System.Text;

namespace EncryptionLayer
{
    /// <summary>
    /// Encrypts the texts the database keeps secret (user PINs) with AES; AES_Decrypt(AES_Encrypt(x)) == x.
    /// </summary>
    public class Encryption
    {
        static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("AccessControl.EncryptionLayer"));
        static readonly byte[] IV = MD5.HashData(Key);

        public string AES_Encrypt(string PlainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(PlainText ?? ""), IV));
            }
        }

        /// <summary>
        /// Gives the plain text of an AES_Encrypt result; "" for an empty or unreadable one.
        /// </summary>
        public string AES_Decrypt(string CipherText)
        {
            try
            {
                if (string.IsNullOrEmpty(CipherText))
                {
                    return "";
                }
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Key;
                    return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(CipherText), IV));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
