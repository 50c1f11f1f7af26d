/*
 * Encrypts and decrypts strings with AES-128 in CBC mode with PKCS7 padding, producing and
 * accepting Base64 text. Both public entry points split the caller's key string into a key part
 * and an IV part the same way, then pass them to a private routine that turns each part into
 * exactly 16 bytes. Decryption only recovers the text when given the same key string used to
 * encrypt it.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CloudBiddingFileTool.Class
{
    class CAES
    {
        /// <summary>
        /// AES加密（秘钥不可超过32位）
        /// </summary>
        /// <param name="text"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Encry(string text, string key)
        {
            // 要不足16位，不足补0
            string iv = key;
            // Length counts UTF-16 characters, not bytes. A 20-character key ABCDEFGHIJKLMNOPQRST
            // gives key ABCDEFGHIJKLMNOP and IV EFGHIJKLMNOPQRST, so the two overlap. With 16
            // characters or fewer, the same string is both key and IV. A null key throws here.
            if (key.Length > 16) // 要不足16位，不足补0
            {
                iv = key.Substring(key.Length - 16); // 偏移量，取后16位
                key = key.Substring(0, 16); // 秘钥，密码取前16位
            }
            return EncodeAES(text, key, iv);
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="text"></param>
        /// <param name="key">秘钥</param>
        /// <returns></returns>
        public static string DEncry(string text, string key)
        {
            // Must derive key and IV exactly as Encry does, or decryption cannot succeed.
            string iv = key;
            if (key.Length > 16) // 要不足16位，不足补0
            {
                iv = key.Substring(key.Length - 16); // 偏移量，取后16位
                key = key.Substring(0, 16); // 秘钥，密码取前16位
            }
            return DecodeAES(text, key, iv);
        }

        private static string EncodeAES(string text, string key, string iv)
        {
            using (var aes = new RijndaelManaged())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.KeySize = 128;
                aes.BlockSize = 128;
                // Key bytes go into a zero-filled 16-byte buffer. The key "abc" gives 3 bytes
                // followed by 13 zeros. Six Chinese characters give 18 UTF-8 bytes, of which only
                // the first 16 are kept.
                var bs = Encoding.UTF8.GetBytes(key);
                byte[] bytes = new byte[16];
                int length = bs.Length;
                if (length > bytes.Length)
                    length = bytes.Length;
                Array.Copy(bs, bytes, length);
                aes.Key = bytes;// 秘钥
                bs = Encoding.UTF8.GetBytes(iv);
                bytes = new byte[16];
                Array.Copy(bs, bytes, Math.Min(bs.Length, bytes.Length));
                aes.IV = bytes;// 偏移量，与秘钥一样不足16字节补0、超出取前16字节
                var aesEncrypt = aes.CreateEncryptor();
                var val = Encoding.UTF8.GetBytes(text);
                // PKCS7 always adds padding, so 5 bytes of text become one 16-byte block and 16
                // bytes become two blocks.
                return Convert.ToBase64String(aesEncrypt.TransformFinalBlock(val, 0, val.Length));
            }
        }

        private static string DecodeAES(string text, string key, string iv)
        {
            using (var aes = new RijndaelManaged())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.KeySize = 128;
                aes.BlockSize = 128;
                // Invalid Base64 throws FormatException here. A wrong key or IV usually fails the
                // padding check in TransformFinalBlock with a CryptographicException.
                var val = Convert.FromBase64String(text);
                var bs = Encoding.UTF8.GetBytes(key);
                byte[] bytes = new byte[16];
                int length = bs.Length;
                if (length > bytes.Length)
                    length = bytes.Length;
                Array.Copy(bs, bytes, length);
                aes.Key = bytes;// 秘钥
                bs = Encoding.UTF8.GetBytes(iv);
                bytes = new byte[16];
                Array.Copy(bs, bytes, Math.Min(bs.Length, bytes.Length));
                aes.IV = bytes;// 偏移量，与秘钥一样不足16字节补0、超出取前16字节
                var resultArray = aes.CreateDecryptor().TransformFinalBlock(val, 0, val.Length);
                return Encoding.UTF8.GetString(resultArray);
            }
        }
    }
}
