/*
 * Encrypts and decrypts strings with DES through the DESCrypt singleton as an ICrypt. Both
 * directions build an 8-byte key from password and an 8-byte IV from password2 in the same way, so
 * text encrypted with one pair decrypts only with that same pair. Encrypt writes the string
 * through a StreamWriter into a CryptoStream and returns Base64. Decrypt reverses this and turns
 * any failure into one SystemException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Scripting;

namespace BraroNia.Services.Accounts.Utils
{
    public class DESCrypt : Singleton<DESCrypt>, ICrypt
    {
        /// <summary>
        /// DES 加密
        /// </summary>
        /// <param name="cleartext"></param>
        /// <param name="password"></param>
        /// <param name="password2">可以是最简单的md5加密 </param>
        /// <returns></returns>
        public string Encrypt(string cleartext, string password, string password2 = "")
        {
            // Only the first 8 characters count, and a shorter password leaves the rest of the
            // array as NUL characters: "abc" becomes a, b, c followed by five zero bytes.
            // Encoding.ASCII turns non-ASCII characters into '?', so different passwords can
            // produce the same key.
            var secretKey = new char[8];
            if (password.Length > 8)
            {
                password = password.Remove(8); //去除8位以后的字符
            }
            password.CopyTo(0, secretKey, 0, password.Length);

            var iv = new char[8];
            if (password2.Length > 8)
            {
                password2 = password2.Remove(8); //去除8位以后的字符
            }
            password2.CopyTo(0, iv, 0, password2.Length);

            // This check comes after the key setup, so a null password still throws even when
            // cleartext is null.
            if (cleartext == null)
            {
                return string.Empty;
            }
            // The provider's defaults apply: CBC mode with PKCS7 padding.
            SymmetricAlgorithm algorithm = new DESCryptoServiceProvider();
            algorithm.Key = Encoding.ASCII.GetBytes(secretKey);
            algorithm.IV = Encoding.ASCII.GetBytes(iv);
            var memoryStream = new MemoryStream();
            var cryptoStream = new CryptoStream(memoryStream, algorithm.CreateEncryptor(), CryptoStreamMode.Write);
            var writer = new StreamWriter(cryptoStream);
            writer.Write(cleartext);
            // Disposing the writer flushes it and closes the CryptoStream, which writes the final
            // padded block. The MemoryStream must be read after this step, and ToArray still works
            // once it has been closed.
            writer.Dispose();
            cryptoStream.Dispose();
            var buffer = memoryStream.ToArray();
            memoryStream.Dispose();
            algorithm.Clear();
            return Convert.ToBase64String(buffer);
        }

        public string Decrypt(string ciphertext, string password, string password2 = "")
        {
            string plaintext = string.Empty;
            try
            {
                var secretKey = new char[8];
                if (password.Length > 8)
                {
                    password = password.Remove(8); //去除8位以后的字符
                }
                password.CopyTo(0, secretKey, 0, password.Length);

                var iv = new char[8];
                if (password2.Length > 8)
                {
                    password2 = password2.Remove(8); //去除8位以后的字符
                }
                password2.CopyTo(0, iv, 0, password2.Length);

                // Returns an empty string for null ciphertext, but only after key setup; a null
                // password has already failed above and ended up in the catch.
                if (ciphertext == null)
                {
                    return plaintext;
                }
                SymmetricAlgorithm algorithm = new DESCryptoServiceProvider();
                algorithm.Key = Encoding.ASCII.GetBytes(secretKey);
                algorithm.IV = Encoding.ASCII.GetBytes(iv);
                // Invalid Base64, a wrong key or IV, and bad padding all throw inside this try.
                var memoryStream = new MemoryStream(Convert.FromBase64String(ciphertext));
                var cryptoStream = new CryptoStream(memoryStream, algorithm.CreateDecryptor(), CryptoStreamMode.Read);
                var reader = new StreamReader(cryptoStream);
                plaintext = reader.ReadToEnd();
                reader.Dispose();
                cryptoStream.Dispose();
                memoryStream.Dispose();
                algorithm.Clear();
            }
            catch (Exception err)
            {
                LogHelper.Instance.LogError("Decrypt err " + err);
                // The original exception is only logged; the rethrown SystemException does not
                // carry it as an inner exception.
                throw new SystemException("密钥错误,数据包解密失败.");
            }

            return plaintext;
        }
    }
}
