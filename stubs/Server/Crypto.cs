// 服务端替身：请求标头的解密（RSA 私钥解 Kpowc 得 uuid；再按 Class/CAES.cs 的方案用 uuid 解 AES 标头）。
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;

namespace CloudBiddingServer
{
    /// <summary>
    /// 标头解密：Kpowc = RSA(PKCS#1 v1.5, 公钥在程序资源里)，其余标头 = AES-CBC(key = uuid 前 16 位，IV = 后 16 位)
    /// </summary>
    internal sealed class HeaderCrypto
    {
        private readonly AsymmetricKeyParameter _privateKey;

        private HeaderCrypto(AsymmetricKeyParameter key) { _privateKey = key; }

        /// <summary>
        /// 读 keys/rsa_private.txt（Base64 的 PKCS#8 DER）；没有私钥时返回 null，所有需要身份的请求都被拒绝
        /// </summary>
        public static HeaderCrypto Load()
        {
            string keys = ServerHost.FindShipped("keys");
            string file = keys == null ? null : Path.Combine(keys, "rsa_private.txt");
            if (file == null || !File.Exists(file))
            {
                ServerHost.Log("keys/rsa_private.txt not found: requests with identity headers will be refused");
                return null;
            }
            return new HeaderCrypto(PrivateKeyFactory.CreateKey(Convert.FromBase64String(File.ReadAllText(file).Trim())));
        }

        public string DecryptKpowc(string base64)
        {
            var engine = new Pkcs1Encoding(new RsaEngine());
            engine.Init(false, _privateKey);
            byte[] data = Convert.FromBase64String(base64);
            int block = engine.GetInputBlockSize();
            using (var ms = new MemoryStream())
            {
                for (int i = 0; i < data.Length; i += block)
                {
                    byte[] plain = engine.ProcessBlock(data, i, Math.Min(block, data.Length - i));
                    ms.Write(plain, 0, plain.Length);
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Class/CAES.cs 的 DEncry：密钥超过 16 位时前 16 位为密钥、后 16 位为 IV，两者都按 16 字节补 0 或截取
        /// </summary>
        public static string AesDecrypt(string text, string key)
        {
            string iv = key;
            if (key.Length > 16)
            {
                iv = key.Substring(key.Length - 16);
                key = key.Substring(0, 16);
            }
            using (var aes = new RijndaelManaged())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.KeySize = 128;
                aes.BlockSize = 128;
                byte[] keyBytes = new byte[16];
                byte[] bs = Encoding.UTF8.GetBytes(key);
                Array.Copy(bs, keyBytes, Math.Min(bs.Length, 16));
                aes.Key = keyBytes;
                byte[] ivBytes = new byte[16];
                bs = Encoding.UTF8.GetBytes(iv);
                Array.Copy(bs, ivBytes, Math.Min(bs.Length, 16));
                aes.IV = ivBytes;
                byte[] val = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(val, 0, val.Length));
            }
        }
    }
}
