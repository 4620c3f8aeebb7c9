/*
 * Scrambles strings reversibly with XOR: each UTF-8 byte is XORed with a position-based value and
 * a repeating password character. ISO-8859-1 then maps each byte to exactly one character and
 * back.
 */
using System.Text;

namespace BraroNia.Services.Accounts.Utils
{
    public class XORCrypt : Singleton<XORCrypt>, ICrypt
    {
        public string Encrypt(string clearText, string password, string password2 = "")
        {
            var bytes = Encoding.UTF8.GetBytes(clearText);
            for (uint i = 0; i < bytes.Length; i++)
            {
                // % and * bind tighter than ^, so the mask is ((i % 5) * (i % 15)) % 92; at i = 7
                // that is 2 * 7 = 14. The cast keeps only the low 8 bits, so a password character
                // above 255 contributes only its low byte. Applying the same step twice restores
                // the byte, which Decrypt relies on.
                bytes[i] = (byte)(bytes[i] ^ i % 5 * (i % 15) % 92 ^ password[(int)i % password.Length]);
            }

            return Encoding.GetEncoding("ISO-8859-1").GetString(bytes);
        }

        public string Decrypt(string cypherText, string password, string password2 = "")
        {
            var bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(cypherText);
            for (uint i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)(bytes[i] ^ i % 5 * (i % 15) % 92 ^ password[(int)i % password.Length]);
            }

            return Encoding.UTF8.GetString(bytes);
        }
    }
}
