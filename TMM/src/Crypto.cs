/*
 * Encrypts and decrypts strings with AES in CBC mode, using a key derived from an embedded Base64
 * constant and a fixed IV, and carries the ciphertext as Base64 text. Encrypt pads the UTF-8 bytes
 * to a multiple of 32 before PKCS7 adds its own padding, and Decrypt removes both layers, so the
 * two methods only work as a pair.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace TMM
{
    class Crypto
    {
        static String secret = "<base64-secret>";
        private static byte[] GetSecretKey()
        {
            SHA256 hash = SHA256.Create();
            byte[] sk = Convert.FromBase64String(secret);
            int sklen = sk.Length / 3;
            byte[] nsk = new byte[sklen];
            for (int i = 0; i < sklen; ++i)
            {
                // Each of the first third of the decoded bytes is shifted by the difference of a
                // pair taken from the end, moving backwards: for 12 bytes, nsk[0] = sk[0] + sk[11]
                // - sk[10] and nsk[1] = sk[1] + sk[9] - sk[8], with the byte cast wrapping on
                // overflow.
                nsk[i] = (byte)(sk[i] + sk[sklen * 3 - i * 2 - 1] - sk[sklen * 3 - i * 2 - 2]);
            }
            // SHA-256 turns the derived bytes into 32 bytes, so the AES key is 256-bit whatever
            // the secret's length.
            return hash.ComputeHash(nsk);
        }

        private static byte[] GetReproducableRandom()
        {
            String temp = "nl6LnURlDOI3M+vzJ+uyBA==";
            return Convert.FromBase64String(temp);
        }

        internal static string Encrypt(string input)
        {
            Aes aes = Aes.Create("AES");
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            ICryptoTransform e = aes.CreateEncryptor(GetSecretKey(), GetReproducableRandom());
            byte[] inBytes = System.Text.Encoding.UTF8.GetBytes(input);
            if (inBytes.Length % 32 != 0)
            {
                // For a 10-byte input, padding is 22 and each of the last 22 bytes becomes 22; an
                // input whose length is already a multiple of 32 gets no extra bytes.
                int padding = 32 - (inBytes.Length % 32);
                Array.Resize<byte>(ref inBytes, inBytes.Length + padding);

                for (int i = 0; i < padding; ++i)
                {
                    inBytes[inBytes.Length - i - 1] = (byte)padding;
                }
            }
            return Convert.ToBase64String(e.TransformFinalBlock(inBytes, 0, inBytes.Length));
        }

        public static string Decrypt(string input)
        {
            Aes aes = Aes.Create("AES");
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            ICryptoTransform d = aes.CreateDecryptor(GetSecretKey(), GetReproducableRandom());
            byte[] inBytes = Convert.FromBase64String(input);
            byte[] decipherBytes = d.TransformFinalBlock(inBytes, 0, inBytes.Length);
            var paddingByte = decipherBytes[(decipherBytes.Length - 1)];
            if (paddingByte < 32 && decipherBytes.Reverse().Take((int)paddingByte).All(x => x == paddingByte))
            {
                Array.Resize<byte>(ref decipherBytes, decipherBytes.Length - paddingByte);
            }
            return System.Text.Encoding.UTF8.GetString(decipherBytes);
        }
    }
}
