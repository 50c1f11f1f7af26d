/*
 * Converts between byte arrays and hexadecimal text. Bytes become two lowercase digits each,
 * optionally made uppercase. Parsing takes two digits per byte and gives an empty array for any
 * input it cannot convert in full.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace My.Protocol
{
    /// <summary>
    /// 字节与十六进制字符串的转换
    /// </summary>
    public static class CCalc
    {
        /// <summary>
        /// 字节数组的一段转为十六进制字符串（小写，如 "0a1b"）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ByteToAsciiString(byte[] data, int offset, int length)
        {
            // Each byte takes exactly two characters.
            var sb = new StringBuilder(length * 2);
            // offset + length must lie within data, or indexing throws; length 0 gives "".
            for (int i = offset; i < offset + length; i++)
            {
                // "x2" keeps leading zeros, so byte 10 becomes "0a", not "a".
                sb.Append(data[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 字节数组转为十六进制字符串
        /// </summary>
        /// <param name="upper">true 大写，false 小写</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ByteToAsciiString(byte[] data, bool upper)
        {
            string text = ByteToAsciiString(data, 0, data.Length);
            // Upper-casing the whole string changes only the letters a–f.
            return upper ? text.ToUpperInvariant() : text;
        }

        /// <summary>
        /// 十六进制字符串转为字节数组（两个字符一个字节；长度为奇数或含非十六进制字符时为空数组）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] AsciiToByte(string hex)
        {
            // Null, empty or odd-length input gives an empty array, not an exception.
            if (string.IsNullOrEmpty(hex) || hex.Length % 2 != 0)
                return new byte[0];
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                // Uri.FromHex accepts both cases, so "1B" and "1b" parse the same.
                int hi = Uri.IsHexDigit(hex[i * 2]) ? Uri.FromHex(hex[i * 2]) : -1;
                int lo = Uri.IsHexDigit(hex[i * 2 + 1]) ? Uri.FromHex(hex[i * 2 + 1]) : -1;
                // One bad character empties the whole result: "0g" gives an empty array.
                if (hi < 0 || lo < 0)
                    return new byte[0];
                // "1B" gives hi 1 and lo 11, so the byte is (1 << 4) | 11 = 27.
                data[i] = (byte)((hi << 4) | lo);
            }
            return data;
        }
    }
}
