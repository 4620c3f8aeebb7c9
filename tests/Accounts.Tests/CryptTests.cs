/*
 * Round-trips text through the DES, RSA and XOR helpers and pins down how DES treats its key and
 * IV: characters past the eighth are ignored, a wrong IV gives different text without an error, a
 * wrong key throws, and null input gives an empty string.
 */
using System;
using System.Security.Cryptography;
using BraroNia.Services.Accounts.Utils;
using Xunit;

namespace Accounts.Tests
{
    public class CryptTests
    {
        [Fact]
        public void EachCryptGivesTheTextBack()
        {
            const string text = "player=42;name=Ann";
            var des = DESCrypt.Instance.Encrypt(text, "key12345", "iv654321");
            Assert.NotEqual(text, des);
            Assert.Equal(text, DESCrypt.Instance.Decrypt(des, "key12345", "iv654321"));

            // A fresh 1024-bit key pair: the public-only XML encrypts and the XML with private
            // parameters decrypts.
            using (var rsa = RSA.Create(1024))
            {
                var cipher = RSACrypt.Instance.Encrypt(text, rsa.ToXmlString(false));
                Assert.Equal(text, RSACrypt.Instance.Decrypt(cipher, rsa.ToXmlString(true)));
            }

            // Non-ASCII characters check that the XOR round trip keeps multi-byte text intact.
            const string wide = "玩家=Ann, héllo";
            var xor = XORCrypt.Instance.Encrypt(wide, "secret");
            Assert.NotEqual(wide, xor);
            Assert.Equal(wide, XORCrypt.Instance.Decrypt(xor, "secret"));
        }

        [Fact]
        public void DesUsesEightCharactersOfEachPasswordAndRefusesTheWrongKey()
        {
            var des = DESCrypt.Instance;
            var cipher = des.Encrypt("hello world", "abcdefgh-ignored", "12345678-ignored");
            Assert.Equal(cipher, des.Encrypt("hello world", "abcdefgh", "12345678"));
            Assert.Equal("hello world", des.Decrypt(cipher, "abcdefgh", "12345678"));
            Assert.NotEqual("hello world", des.Decrypt(cipher, "abcdefgh", "87654321"));

            // A wrong key fails with a SystemException carrying this fixed message rather than
            // returning garbled text.
            var e = Assert.Throws<SystemException>(() => des.Decrypt(cipher, "wrongkey", "12345678"));
            Assert.Equal("密钥错误,数据包解密失败.", e.Message);

            Assert.Equal(string.Empty, des.Encrypt(null, "abcdefgh"));
            Assert.Equal(string.Empty, des.Decrypt(null, "abcdefgh"));
        }
    }
}
