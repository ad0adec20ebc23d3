using System;
using System.Security.Cryptography;
using System.Text;

namespace Utils.Criptografia
{
    /// <summary>
    /// Criptografia TripleDES: chave = MD5 da chave informada, modo ECB, texto em UTF-8 e resultado em Base64.
    /// </summary>
    public static class TDES
    {
        public static string Encrypt(string texto, string chave)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            using (var tdes = new TripleDESCryptoServiceProvider())
            {
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(chave));
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                var bytes = Encoding.UTF8.GetBytes(texto);
                using (var encryptor = tdes.CreateEncryptor())
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
