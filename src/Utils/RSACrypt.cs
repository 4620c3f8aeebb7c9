/*
 * RSA-encrypts UTF-8 strings with keys given as XML, returning and accepting Base64 text;
 * password2 is ignored.
 */
using System.Security.Cryptography;
using System.Text;

namespace BraroNia.Services.Accounts.Utils
{
    public class RSACrypt : Singleton<RSACrypt>, ICrypt
    {
        public string Encrypt(string content, string xmlPublicKey, string password2 = "")
        {
            using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
            {
                rsaProvider.FromXmlString(xmlPublicKey);
                // false selects PKCS#1 v1.5 padding, which limits the UTF-8 input to the key size
                // in bytes minus 11. For a 1024-bit key that is 117 bytes, and longer content
                // throws a CryptographicException.
                return System.Convert.ToBase64String(rsaProvider.Encrypt(Encoding.UTF8.GetBytes(content), false));
            }
        }

        public string Decrypt(string content, string xmlPrivateKey, string password2 = "")
        {
            using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
            {
                rsaProvider.FromXmlString(xmlPrivateKey);
                byte[] bytes = rsaProvider.Decrypt(System.Convert.FromBase64String(content), false);
                return Encoding.UTF8.GetString(bytes);
            }
        }
    }
}
