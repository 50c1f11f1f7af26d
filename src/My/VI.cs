namespace My
{
    /// <summary>
    /// 国密 SM4 的算法名与工作模式（BouncyCastle 名称）；CBC 模式，PKCS#7 补齐（加密后长度为下一个 16 的整数倍）
    /// </summary>
    public static class VI
    {
        /// <summary>密钥算法名</summary>
        public const string Cst_CIPHER_NAME = "SM4";

        /// <summary>算法/模式/补齐</summary>
        public const string Cst_CIPHER_MODENAME = "SM4/CBC/PKCS7Padding";
    }
}
