using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace AccessUtils
{
    /// <summary>
    /// Decifra os valores que a aplicação web guarda cifrados (TripleDES com a chave SecurityKey da configuração, em base64).
    /// </summary>
    public static class CryptorEngine
    {
        #region Methods

        public static string Decrypt(string cipherString)
        {
            byte[] cipher = Convert.FromBase64String(cipherString);
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
            {
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["SecurityKey"] ?? ""));
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;
                byte[] plain = tdes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }

        #endregion
    }
}
