/*
 * Encrypts UTF-8 text with an RSA public key using BouncyCastle's PKCS#1 v1.5 padding and returns
 * the result as Base64. SetPublicKey must run first, because EncryptByPublicKey uses the key it
 * stores.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;

namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// RSA加密（PKCS#1 v1.5，公钥为Base64编码的X.509 SubjectPublicKeyInfo）
    /// </summary>
    internal class CRSA
    {
        private AsymmetricKeyParameter _publicKey;

        /// <summary>
        /// 设置公钥（本程序只用公钥加密，不使用私钥）
        /// </summary>
        /// <param name="publicKey">Base64 DER SubjectPublicKeyInfo</param>
        /// <param name="privateKey">私钥，未使用</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPublicKey(string publicKey, string privateKey)
        {
            // Blank or whitespace input clears the key, and a string that is not valid Base64
            // makes FromBase64String throw.
            _publicKey = string.IsNullOrWhiteSpace(publicKey) ? null : PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey));
        }

        /// <summary>
        /// 公钥加密，UTF-8文本，返回Base64
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string EncryptByPublicKey(string data)
        {
            var engine = new Pkcs1Encoding(new RsaEngine());
            engine.Init(true, _publicKey);
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            // Only one block is encrypted: a 2048-bit key accepts at most 256 − 11 = 245 bytes of
            // UTF-8, and longer input makes ProcessBlock throw.
            return Convert.ToBase64String(engine.ProcessBlock(bytes, 0, bytes.Length));
        }
    }
}
