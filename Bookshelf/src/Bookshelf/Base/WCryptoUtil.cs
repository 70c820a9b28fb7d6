namespace Bookshelf.Base
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>Hashes (upper-case hex of the UTF-8 text) and AES encryption of short texts.</summary>
    public static class WCryptoUtil
    {
        public static string GetSha1Hash(string inText)
        {
            using (var sha = SHA1.Create())
            {
                return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(inText ?? string.Empty)));
            }
        }

        public static string GetSha256Hash(string inText)
        {
            using (var sha = SHA256.Create())
            {
                return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(inText ?? string.Empty)));
            }
        }

        /// <summary>Base64 of a random IV followed by the AES-256-CBC cipher text; the key is the SHA-256 of inKey.</summary>
        public static string EncryptAES(string inText, string inKey)
        {
            using (Aes aes = CreateAes(inKey))
            {
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(inText ?? string.Empty);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>The text EncryptAES encrypted with the same key, or "" when it cannot be decrypted.</summary>
        public static string DecryptAES(string inCipher, string inKey)
        {
            try
            {
                byte[] data = Convert.FromBase64String(inCipher ?? string.Empty);
                using (Aes aes = CreateAes(inKey))
                {
                    var iv = new byte[aes.BlockSize / 8];
                    if (data.Length <= iv.Length)
                    {
                        return string.Empty;
                    }
                    Array.Copy(data, iv, iv.Length);
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return string.Empty;
            }
        }

        private static Aes CreateAes(string inKey)
        {
            Aes aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(inKey ?? string.Empty));
            }
            return aes;
        }

        private static string Hex(byte[] inBytes)
        {
            return BitConverter.ToString(inBytes).Replace("-", string.Empty);
        }
    }
}
