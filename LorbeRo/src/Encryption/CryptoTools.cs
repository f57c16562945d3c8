using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LorbeRo.Encryption
{
    public static class CryptoTools
    {
        /// <summary>
        /// The name is a CryptoConfig name such as "3DES"; a new key and IV are generated.
        /// </summary>
        public static SymmetricAlgorithm CreateSymmetricCryptoProvider(string name)
        {
            return SymmetricAlgorithm.Create(name);
        }

        public static Stream GetEncryptedStream(Stream input, SymmetricAlgorithm algorithm)
        {
            return Transform(input, algorithm.CreateEncryptor());
        }

        public static Stream GetDecryptedStream(Stream input, SymmetricAlgorithm algorithm)
        {
            return Transform(input, algorithm.CreateDecryptor());
        }

        /// <summary>
        /// Returns a MemoryStream at position 0, so callers can read its Length.
        /// </summary>
        private static Stream Transform(Stream input, ICryptoTransform transform)
        {
            using (transform)
            using (var output = new MemoryStream())
            using (var crypto = new CryptoStream(output, transform, CryptoStreamMode.Write))
            {
                input.CopyTo(crypto);
                crypto.FlushFinalBlock();
                return new MemoryStream(output.ToArray());
            }
        }
    }

    /// <summary>
    /// Encrypts short texts, such as the shared key sent in a header, with a key derived from a
    /// password; the result is Base64.
    /// </summary>
    public static class EncryptDecryptTool
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("LorbeRo.Encryption");

        public static string Encrypt(string text, string password)
        {
            using (var algorithm = Create(password))
            using (var encryptor = algorithm.CreateEncryptor())
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string Decrypt(string text, string password)
        {
            using (var algorithm = Create(password))
            using (var decryptor = algorithm.CreateDecryptor())
            {
                var bytes = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        private static SymmetricAlgorithm Create(string password)
        {
            var algorithm = Aes.Create();
            using (var derived = new Rfc2898DeriveBytes(password, Salt, 1000))
            {
                algorithm.Key = derived.GetBytes(32);
                algorithm.IV = derived.GetBytes(16);
            }
            return algorithm;
        }
    }
}
