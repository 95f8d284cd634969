using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TORREBEX.WPF.UpdateManager
{
    /// <summary>
    /// Encodes the version files that the main application reads back.
    /// </summary>
    internal static class DESCryptoService
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("TrbxUpdM");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("UcfVer01");

        /// <summary>
        /// The UTF-8 text DES-encrypted with the class's key and IV, as Base64.
        /// </summary>
        internal static string Encode(string text)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(Key, IV), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
