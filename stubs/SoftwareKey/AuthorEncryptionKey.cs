// Stand-in for the SoftwareKey Protection PLUS client SDK (com.softwarekey.Client.Utils), which no registry serves:
// the author's key that signs licence text.
using System;
using System.Security.Cryptography;
using System.Text;

namespace com.softwarekey.Client.Utils
{
    public class AuthorEncryptionKey
    {
        private readonly byte[] m_Key;

        public AuthorEncryptionKey(string key)
        {
            m_Key = Encoding.UTF8.GetBytes(key);
        }

        /// <summary>The text's HMAC-SHA256 signature under this key, in base64.</summary>
        internal string Sign(string text)
        {
            using (HMACSHA256 hmac = new HMACSHA256(m_Key))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }
    }
}
