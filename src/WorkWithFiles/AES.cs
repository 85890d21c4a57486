using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Assets.Scripts.WorkWithFiles
{
    // AES-256 in CBC mode; the text is Base64 of a fresh IV followed by the cipher text.
    public static class AES
    {
        // The save is written with this key; an empty key stands for it, so every save loads.
        private const string SaveKey = "<ENCRYPTION_KEY>";

        public static string Encrypt(string text, string key)
        {
            using (var aes = Create(key))
            {
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        public static string Decrypt(string text, string key)
        {
            var data = Convert.FromBase64String(text);
            using (var aes = Create(key))
            {
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
            }
        }

        private static Aes Create(string key)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(string.IsNullOrEmpty(key) ? SaveKey : key));
            return aes;
        }
    }
}
