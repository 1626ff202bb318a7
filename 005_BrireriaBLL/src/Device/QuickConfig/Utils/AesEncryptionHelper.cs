/*
 * Encrypts and decrypts the quick-config export text with AES in CBC mode and PKCS7 padding,
 * producing Base64 text. The key is the SHA-256 digest of a constant string, so every call derives
 * the same key and text from Encrypt can be read by Decrypt on any installation. Encrypt puts a
 * new random IV in front of the ciphertext, and Decrypt reads the first 16 bytes back as that IV.
 * The JSON-file methods pass straight through to these two.
 */
using System.Security.Cryptography;
using System.Text;

namespace Brireria.Bll.Device.QuickConfig.Utils
{
    /// <summary>
    /// AES加密解密工具类
    /// </summary>
    public static class AesEncryptionHelper
    {
        /// <summary>
        /// 加密密钥原文
        /// </summary>
        private const string KeyString = "YOUR_ENCRYPTION_KEY";

        /// <summary>
        /// 获取加密密钥（通过SHA256将KeyString转换为32字节密钥）
        /// </summary>
        /// <returns>32字节密钥</returns>
        private static byte[] GetKey()
        {
            // SHA-256 always yields 32 bytes, which Aes accepts as a 256-bit key.
            using (SHA256 sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(Encoding.UTF8.GetBytes(KeyString));
            }
        }

        /// <summary>
        /// 使用AES加密字符串
        /// </summary>
        /// <param name="plainText">明文</param>
        /// <returns>Base64编码的加密文本</returns>
        public static string Encrypt(string plainText)
        {
            // Null or empty input returns an empty string with no IV, and Decrypt maps empty back
            // to empty, so the round trip still holds.
            if (string.IsNullOrEmpty(plainText))
            {
                return string.Empty;
            }

            byte[] key = GetKey();
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                // A fresh IV on each call means the same plaintext encrypts to different output
                // every time. Decrypt relies on the IV stored in the output, not on any shared
                // value.
                aes.GenerateIV();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        // 先写入IV
                        msEncrypt.Write(aes.IV, 0, aes.IV.Length);

                        // 再写入加密数据
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            // StreamWriter defaults to UTF-8 here. Closing it flushes the
                            // CryptoStream, which writes the final padded block.
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {
                                swEncrypt.Write(plainText);
                            }
                        }

                        // This runs only after the CryptoStream block has closed, so the last
                        // block is included. MemoryStream.ToArray still works on a closed stream.
                        // The layout is a 16-byte IV plus padded ciphertext: a 5-byte plaintext
                        // pads to 16, giving 32 bytes and 44 Base64 characters.
                        return Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// 使用AES解密字符串
        /// </summary>
        /// <param name="cipherText">Base64编码的密文</param>
        /// <returns>明文</returns>
        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            try
            {
                byte[] key = GetKey();
                byte[] encryptedBytes = Convert.FromBase64String(cipherText);

                // Input shorter than one IV cannot be split, so it fails early. The catch below
                // wraps this error like any other.
                if (encryptedBytes.Length < 16)
                {
                    throw new ArgumentException("密文长度不足");
                }

                // 提取IV（前16字节）
                byte[] iv = new byte[16];
                Array.Copy(encryptedBytes, 0, iv, 0, 16);

                // 提取加密数据（剩余字节）
                byte[] encryptedData = new byte[encryptedBytes.Length - 16];
                // Everything after the IV is ciphertext. Its length must be a multiple of 16 for
                // CBC with PKCS7 to decrypt.
                Array.Copy(encryptedBytes, 16, encryptedData, 0, encryptedData.Length);

                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;

                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        using (MemoryStream msDecrypt = new MemoryStream(encryptedData))
                        {
                            using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                            {
                                using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                                {
                                    // StreamReader reads the bytes back as UTF-8, matching the
                                    // writer used in Encrypt.
                                    return srDecrypt.ReadToEnd();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as a plain Exception with the original kept as the
                // inner exception. This covers bad Base64, a short input, and padding that does
                // not check out under the derived key.
                throw new Exception($"解密失败: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// 加密JSON文件内容
        /// </summary>
        /// <param name="jsonContent">JSON文件内容</param>
        /// <returns>加密后的文本</returns>
        public static string EncryptJsonFile(string jsonContent)
        {
            // Adds nothing to Encrypt, so the empty-input rule and the output format are the same.
            return Encrypt(jsonContent);
        }

        /// <summary>
        /// 解密JSON文件内容
        /// </summary>
        /// <param name="encryptedContent">加密的文件内容</param>
        /// <returns>解密后的JSON内容</returns>
        public static string DecryptJsonFile(string encryptedContent)
        {
            return Decrypt(encryptedContent);
        }
    }
}
