using System;
using System.Runtime.CompilerServices;

namespace My.Cryptography
{
    /// <summary>
    /// TEA 加密（64 位分组，128 位密钥，32 轮，大端字序）
    /// </summary>
    public static class CTEA
    {
        private const uint Delta = 0x9E3779B9;

        /// <summary>
        /// 加密全部数据：按 PKCS#7 方式补齐到 8 字节的整数倍（总是补 1～8 个字节），再逐个分组加密
        /// </summary>
        /// <param name="data">明文</param>
        /// <param name="key">16 字节密钥</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] EncryptAll(byte[] data, byte[] key)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (key == null || key.Length != 16)
                throw new ArgumentException("TEA key must be 16 bytes", nameof(key));
            uint[] k = new uint[4];
            for (int i = 0; i < 4; i++)
                k[i] = ReadUInt32(key, i * 4);

            // Always adds 1 to 8 bytes, each holding the pad count: 13 bytes get 3 (total 16), 16
            // bytes get a whole extra block of 8 (total 24), and empty data becomes one block of
            // 8.
            int pad = 8 - data.Length % 8;
            byte[] result = new byte[data.Length + pad];
            Array.Copy(data, result, data.Length);
            for (int i = data.Length; i < result.Length; i++)
                result[i] = (byte)pad;

            for (int offset = 0; offset < result.Length; offset += 8)
            {
                uint v0 = ReadUInt32(result, offset);
                uint v1 = ReadUInt32(result, offset + 4);
                uint sum = 0;
                for (int round = 0; round < 32; round++)
                {
                    // Each round adds Delta to sum before mixing, and v1's update uses the v0 just
                    // changed, so the two lines cannot be swapped.
                    sum += Delta;
                    v0 += ((v1 << 4) + k[0]) ^ (v1 + sum) ^ ((v1 >> 5) + k[1]);
                    v1 += ((v0 << 4) + k[2]) ^ (v0 + sum) ^ ((v0 >> 5) + k[3]);
                }
                WriteUInt32(result, offset, v0);
                WriteUInt32(result, offset + 4, v1);
            }
            return result;
        }

        private static uint ReadUInt32(byte[] buf, int offset)
        {
            // Big-endian: bytes 01 02 03 04 read as 0x01020304.
            return (uint)(buf[offset] << 24 | buf[offset + 1] << 16 | buf[offset + 2] << 8 | buf[offset + 3]);
        }

        private static void WriteUInt32(byte[] buf, int offset, uint value)
        {
            buf[offset] = (byte)(value >> 24);
            buf[offset + 1] = (byte)(value >> 16);
            buf[offset + 2] = (byte)(value >> 8);
            buf[offset + 3] = (byte)value;
        }
    }
}
