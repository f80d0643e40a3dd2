using System;
using System.Security.Cryptography;
using System.Text;

namespace DAL
{
    /// <summary>
    /// The users' password cipher: MD_ETMS_USERS.USER_PASS holds psEncrypt of the password.
    /// AES with a fixed key and IV, so the same text always gives the same Base64 cipher text
    /// and psDecrypt gives the text back.
    /// </summary>
    public class Security
    {
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("MobileAPITms.Security.Key"));
        private static readonly byte[] IV = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("MobileAPITms.Security.IV"));

        public string psEncrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Key, IV))
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
            }
        }

        public string psDecrypt(string cipherText)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, IV))
            {
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
            }
        }
    }
}
