using System.Security.Cryptography;
using System.Text;

namespace fenvivik_common.Helpers
{
    public static class CryptoHelper
    {
        /// <summary>
        /// Lower-case hex MD5 of the bytes.
        /// </summary>
        public static string GetMd5String(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder(32);
                foreach (byte b in md5.ComputeHash(data))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// MD5 of the text's UTF-8 bytes.
        /// </summary>
        public static string GetMd5String(string text) => GetMd5String(Encoding.UTF8.GetBytes(text));
    }
}
