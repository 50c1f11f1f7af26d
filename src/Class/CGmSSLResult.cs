/*
 * Encrypts or decrypts whole files with SM4 and reports sizes and MD5 digests for the input and
 * output. The key and IV come as one 32-byte array: the first 16 bytes are the key and the last 16
 * are the IV. EncryptAsync and DecryptAsync run on a Task.Run worker. They stream the source
 * through a BouncyCastle buffered cipher in 8 KB chunks, hashing source and output bytes as they
 * go, and fill a CGmSSLResult. The static Encrypt and Decrypt helpers do the same with in-memory
 * byte arrays in one call.
 */
using System;

namespace CloudBiddingFileTool.Class
{
    // 封装国密 SSL 结果
    internal class CGmSSLResult
    {
        private string mError;
        private UInt64 mSrcLen;
        private string mSrcMD5;
        private UInt64 mDstLen;
        private string mDstMD5;

        /// <summary>
        /// 错误信息
        /// </summary>
        public string Error { get => mError; set => mError = value; }
        /// <summary>
        /// 原始大小
        /// </summary>
        public UInt64 SrcLen { get => mSrcLen; set => mSrcLen = value; }
        /// <summary>
        /// 原始 MD5
        /// </summary>
        public string SrcMD5 { get => mSrcMD5; set => mSrcMD5 = value; }
        /// <summary>
        /// 目标大小
        /// </summary>
        public UInt64 DstLen { get => mDstLen; set => mDstLen = value; }
        /// <summary>
        /// 目标 MD5
        /// </summary>
        public string DstMD5 { get => mDstMD5; set => mDstMD5 = value; }

        /// <summary>
        /// All three strings start empty rather than null, so a caller can test Error.Length == 0
        /// for success without a null check; both lengths start at zero.
        /// </summary>
        public CGmSSLResult()
        {
            mError = string.Empty;
            mSrcMD5 = string.Empty;
            mDstMD5 = string.Empty;
        }
    }


    /// <summary>
    /// The cipher algorithm and mode names are not written here. Every method reads them from
    /// My.VI.Cst_CIPHER_NAME and My.VI.Cst_CIPHER_MODENAME, so changing those constants changes all
    /// four methods at once.
    /// </summary>
    internal class CGmSSLAsync
    {

        /// <summary>
        /// 普通 SM4 加密函数
        /// </summary>
        public static byte[] Encrypt(byte[] input, byte[] key, byte[] iv)
        {
            // The key and IV must each be exactly 16 bytes, and the input must be non-empty; any
            // other input skips the cipher entirely.
            if (input != null && input.Length != 0 && key != null && key.Length == 16 && iv != null && iv.Length == 16)
            {
                try
                {
                    // The key and IV are bound into one parameter object, which Init takes in a
                    // single call.
                    Org.BouncyCastle.Crypto.Parameters.ParametersWithIV keyParameter = new Org.BouncyCastle.Crypto.Parameters.ParametersWithIV(Org.BouncyCastle.Security.ParameterUtilities.CreateKeyParameter(My.VI.Cst_CIPHER_NAME, key), iv);
                    Org.BouncyCastle.Crypto.IBufferedCipher sm4 = Org.BouncyCastle.Security.CipherUtilities.GetCipher(My.VI.Cst_CIPHER_MODENAME);
                    sm4.Init(true, keyParameter);
                    // DoFinal on the whole array processes the input and flushes the cipher in one
                    // step, so no separate ProcessBytes call is needed.
                    return sm4.DoFinal(input);
                }
                catch
                {

                }
            }
            // Rejected input and any exception inside the cipher both end here, so an empty result
            // cannot be told apart from a failure.
            return My.General.CEmptyArray<byte>.EmptyArray;
        }

        /// <summary>
        /// 普通 SM4解密函数
        /// </summary>
        public static byte[] Decrypt(byte[] input, byte[] key, byte[] iv)
        {
            if (input != null && input.Length != 0 && key != null && key.Length == 16 && iv != null && iv.Length == 16)
            {
                try
                {
                    Org.BouncyCastle.Crypto.Parameters.ParametersWithIV keyParameter = new Org.BouncyCastle.Crypto.Parameters.ParametersWithIV(Org.BouncyCastle.Security.ParameterUtilities.CreateKeyParameter(My.VI.Cst_CIPHER_NAME, key), iv);
                    Org.BouncyCastle.Crypto.IBufferedCipher sm4 = Org.BouncyCastle.Security.CipherUtilities.GetCipher(My.VI.Cst_CIPHER_MODENAME);
                    sm4.Init(false, keyParameter);
                    // Init(false, ...) on the same constants selects decryption, so output from
                    // Encrypt with the same key and IV is the input this expects.
                    return sm4.DoFinal(input);
                }
                catch
                {

                }
            }
            return My.General.CEmptyArray<byte>.EmptyArray;
        }

        /// <summary>
        /// 加密函数
        /// </summary>
        public static async System.Threading.Tasks.Task<CGmSSLResult> EncryptAsync(string src_file,
           string dst_file,
           byte[] key_iv_32 /* SM4( key = 16 长度, iv = 16长度 ) */,
           Func<System.Diagnostics.Stopwatch, int, long, long, bool> progressChanged,
           System.Diagnostics.Stopwatch stopwatch = null)
        {
            // These locals sit outside the lambda and are captured by it, so the worker writes to
            // them and the tail of the lambda reads them back into the result.
            string error = string.Empty;
            bool proceed = true;
            const int cBufSize = 1024 * 8;
            // The cipher can hold back bytes from one call and release them with the next, so one
            // call's output may be larger than its input; the extra 128 bytes give room for that.
            const int cOutBufSize = cBufSize + 128;
            byte[] inBuf = new byte[cBufSize];
            byte[] outBuf = new byte[cOutBufSize]; // 原始可能要比处理的数据大
            long srclen = 0;
            long dstlen = 0;
            long srclen_cur = 0;
            int outLength = 0;
            // Task.Run puts the blocking file I/O on a thread-pool thread. progressChanged is
            // therefore invoked on that worker thread, not on the caller's thread.
            return await System.Threading.Tasks.Task.Run(() =>
            {
                var result = new CGmSSLResult();
                // Each failed check returns at once with only Error set, leaving lengths at 0 and
                // both MD5 strings empty.
                if (!System.IO.File.Exists(src_file))
                {
                    result.Error = "源文件 (src) 不存在";
                    return result;
                }

                if (string.IsNullOrWhiteSpace(dst_file))
                {
                    result.Error = "目标文件 (dst) 必须提供";
                    return result;
                }

                // A null array or any length other than 32 is rejected before the cipher or any
                // file is touched.
                if (key_iv_32 == null || key_iv_32.Length != (16 + 16))
                {
                    result.Error = "加密/解密 SM4: KEY 和 IV 必须提供";
                    return result;
                }

                string fsmd5 = string.Empty;
                string fdmd5 = string.Empty;
                // key / iv
                byte[] key = new byte[16];
                byte[] iv = new byte[16];
                // Bytes 0–15 become the key and bytes 16–31 the IV.
                Array.Copy(key_iv_32, 0, key, 0, 16);
                Array.Copy(key_iv_32, 16, iv, 0, 16);
                try
                {
                    Org.BouncyCastle.Crypto.Parameters.ParametersWithIV keyParameter = new Org.BouncyCastle.Crypto.Parameters.ParametersWithIV(Org.BouncyCastle.Security.ParameterUtilities.CreateKeyParameter(My.VI.Cst_CIPHER_NAME, key), iv);
                    Org.BouncyCastle.Crypto.IBufferedCipher sm4 = Org.BouncyCastle.Security.CipherUtilities.GetCipher(My.VI.Cst_CIPHER_MODENAME);
                    sm4.Init(true, keyParameter); // NOTE: 加密

                    using (var hs_md5 = System.Security.Cryptography.MD5.Create())
                    {
                        using (var hd_md5 = System.Security.Cryptography.MD5.Create())
                        {
                            using (System.IO.FileStream fsr = new System.IO.FileStream(src_file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                            {
                                // FileMode.Create empties an existing destination. Any failure or
                                // cancellation after this point leaves a partly written file
                                // behind. FileShare.None keeps other openers out while writing.
                                using (System.IO.FileStream fsw = new System.IO.FileStream(dst_file, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                                {
                                    srclen = fsr.Length;
                                    int rlen = inBuf.Length;
                                    // The loop runs only while the previous read filled the whole
                                    // buffer. The first short read is treated as the last chunk,
                                    // and a false return from the progress callback also stops it.
                                    while (proceed && rlen == inBuf.Length)
                                    {
                                        rlen = fsr.Read(inBuf, 0, inBuf.Length);
                                        // A read of 0 bytes ends the loop before hashing and
                                        // before progress is reported. For an empty source file,
                                        // progressChanged is therefore never called.
                                        if (rlen == 0)
                                            break;
                                        // The source digest is fed with exactly the bytes read, in
                                        // order, so it covers the whole input file.
                                        hs_md5.TransformBlock(inBuf, 0, rlen, null, 0);
                                        // ProcessBytes may return 0 when it has only buffered a
                                        // partial block, so the write and the output hashing are
                                        // done only when it returned something.
                                        outLength = sm4.ProcessBytes(inBuf, 0, rlen, outBuf, 0);
                                        if (outLength != 0)
                                        {
                                            hd_md5.TransformBlock(outBuf, 0, outLength, null, 0);
                                            fsw.Write(outBuf, 0, outLength);
                                            dstlen += outLength;
                                        }

                                        srclen_cur += rlen;

                                        if (progressChanged != null)
                                        {
                                            // Percent is computed from bytes consumed so far. For
                                            // a 20000-byte file, the reads give 8192*100/20000 =
                                            // 40, then 16384*100/20000 = 81, then 20000*100/20000
                                            // = 100.
                                            int prog = srclen == 0 ? 100 : (int)((srclen_cur * 100) / srclen);
                                            // The callback gets the caller's stopwatch unchanged
                                            // (it may be null), the percent, the bytes done and
                                            // the total. Returning false cancels the operation.
                                            proceed = progressChanged(stopwatch, prog, srclen_cur, srclen);
                                        }
                                    }
                                    // After a cancellation this block is skipped: DoFinal is never
                                    // called and both MD5 strings stay empty.
                                    if (proceed)
                                    {
                                        // A zero-length final transform completes the MD5
                                        // computation; Hash is only readable after this call.
                                        hs_md5.TransformFinalBlock(inBuf, 0, 0);
                                        byte[] srcHash = hs_md5.Hash;
                                        fsmd5 = My.Protocol.CCalc.ByteToAsciiString(srcHash, 0, srcHash.Length);

                                        // DoFinal releases whatever the cipher still holds from
                                        // the last chunk. Those bytes must be written and hashed
                                        // before the output digest is finished.
                                        outLength = sm4.DoFinal(outBuf, 0);
                                        if (outLength != 0)
                                        {
                                            hd_md5.TransformBlock(outBuf, 0, outLength, null, 0);
                                            fsw.Write(outBuf, 0, outLength);
                                            dstlen += outLength;
                                        }
                                        // The output digest is closed only after the DoFinal bytes
                                        // have been added, so it matches the complete destination
                                        // file.
                                        hd_md5.TransformFinalBlock(outBuf, 0, 0);
                                        byte[] dstHash = hd_md5.Hash;
                                        fdmd5 = My.Protocol.CCalc.ByteToAsciiString(dstHash, 0, dstHash.Length);
                                    }
                                }
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the cipher, the streams or the hashing becomes the
                    // message text. Lengths gathered so far are still returned, and the MD5
                    // strings stay empty unless they were already set.
                    error = ex.Message;
                }

                if (error.Length == 0)
                {
                    // An exception message takes precedence; the cancellation text is used only
                    // when no exception occurred.
                    if (!proceed)
                        error = "取消加密";
                }

                result.Error = error;
                // SrcLen comes from the file length taken before reading, not from the bytes
                // actually consumed. DstLen counts every byte written, including the DoFinal
                // output.
                result.SrcLen = (UInt64)srclen;
                result.DstLen = (UInt64)dstlen;
                result.SrcMD5 = fsmd5;
                result.DstMD5 = fdmd5;
                return result;
            });
        }

        /// <summary>
        /// 解密函数
        /// </summary>
        public static async System.Threading.Tasks.Task<CGmSSLResult> DecryptAsync(string src_file,
           string dst_file,
           byte[] key_iv_32 /* SM4( key = 16 长度, iv = 16长度 ) */,
           Func<System.Diagnostics.Stopwatch, int, long, long, bool> progressChanged,
           System.Diagnostics.Stopwatch stopwatch = null)
        {
            string error = string.Empty;
            bool proceed = true;
            const int cBufSize = 1024 * 8;
            const int cOutBufSize = cBufSize + 128;
            byte[] inBuf = new byte[cBufSize];
            byte[] outBuf = new byte[cOutBufSize]; /* 原始可能要比处理的数据大 */
            long srclen = 0;
            long dstlen = 0;
            long srclen_cur = 0;
            int outLength = 0;
            return await System.Threading.Tasks.Task.Run(() =>
            {
                var result = new CGmSSLResult();
                if (!System.IO.File.Exists(src_file))
                {
                    result.Error = "源文件 (src) 不存在";
                    return result;
                }

                if (string.IsNullOrWhiteSpace(dst_file))
                {
                    result.Error = "目标文件 (dst) 必须提供";
                    return result;
                }

                if (key_iv_32 == null || key_iv_32.Length != (16 + 16))
                {
                    result.Error = "加密/解密 SM4: KEY 和 IV 必须提供";
                    return result;
                }

                string fsmd5 = string.Empty;
                string fdmd5 = string.Empty;
                // key / iv
                byte[] key = new byte[16];
                byte[] iv = new byte[16];
                Array.Copy(key_iv_32, 0, key, 0, 16);
                Array.Copy(key_iv_32, 16, iv, 0, 16);
                try
                {
                    Org.BouncyCastle.Crypto.Parameters.ParametersWithIV keyParameter = new Org.BouncyCastle.Crypto.Parameters.ParametersWithIV(Org.BouncyCastle.Security.ParameterUtilities.CreateKeyParameter(My.VI.Cst_CIPHER_NAME, key), iv);
                    Org.BouncyCastle.Crypto.IBufferedCipher sm4 = Org.BouncyCastle.Security.CipherUtilities.GetCipher(My.VI.Cst_CIPHER_MODENAME);
                    // The same constants as EncryptAsync but with Init(false, ...). A file
                    // produced by EncryptAsync with the same 32-byte array is the expected input
                    // here.
                    sm4.Init(false, keyParameter); /* NOTE: 解密 */

                    using (var hs_md5 = System.Security.Cryptography.MD5.Create())
                    {
                        using (var hd_md5 = System.Security.Cryptography.MD5.Create())
                        {
                            using (System.IO.FileStream fsr = new System.IO.FileStream(src_file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                            {
                                // Unlike EncryptAsync, the destination is opened with
                                // FileShare.Read, so other readers may open it while it is being
                                // written.
                                using (System.IO.FileStream fsw = new System.IO.FileStream(dst_file, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read))
                                {
                                    srclen = fsr.Length;
                                    int rlen = inBuf.Length;
                                    while (proceed && rlen == inBuf.Length)
                                    {
                                        rlen = fsr.Read(inBuf, 0, inBuf.Length);
                                        if (rlen == 0)
                                            break;
                                        hs_md5.TransformBlock(inBuf, 0, rlen, null, 0);
                                        // ProcessBytes may return fewer bytes than it received, so
                                        // the output buffer keeps the same 128-byte headroom as on
                                        // the encrypting side.
                                        outLength = sm4.ProcessBytes(inBuf, 0, rlen, outBuf, 0);
                                        if (outLength != 0)
                                        {
                                            hd_md5.TransformBlock(outBuf, 0, outLength, null, 0);
                                            fsw.Write(outBuf, 0, outLength);
                                            dstlen += outLength;
                                        }

                                        srclen_cur += rlen;

                                        if (progressChanged != null)
                                        {
                                            int prog = srclen == 0 ? 100 : (int)((srclen_cur * 100) / srclen);
                                            proceed = progressChanged(stopwatch, prog, srclen_cur, srclen);
                                        }
                                    }

                                    if (proceed)
                                    {
                                        hs_md5.TransformFinalBlock(inBuf, 0, 0);
                                        byte[] srcHash = hs_md5.Hash;
                                        fsmd5 = My.Protocol.CCalc.ByteToAsciiString(srcHash, 0, srcHash.Length);

                                        // DoFinal is where the cipher checks its last block, so an
                                        // exception here arrives after every earlier chunk has
                                        // been written.
                                        outLength = sm4.DoFinal(outBuf, 0);
                                        if (outLength != 0)
                                        {
                                            hd_md5.TransformBlock(outBuf, 0, outLength, null, 0);
                                            fsw.Write(outBuf, 0, outLength);
                                            dstlen += outLength;
                                        }
                                        hd_md5.TransformFinalBlock(outBuf, 0, 0);
                                        byte[] dstHash = hd_md5.Hash;
                                        fdmd5 = My.Protocol.CCalc.ByteToAsciiString(dstHash, 0, dstHash.Length);
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }

                if (error.Length == 0)
                {
                    // The same message text is used here as in EncryptAsync, so callers see the
                    // identical string on cancellation from either method.
                    if (!proceed)
                        error = "取消加密";
                }

                result.Error = error;
                // SrcLen is the encrypted file's size. DstLen counts the bytes written and can
                // differ from SrcLen by whatever the cipher removes in DoFinal.
                result.SrcLen = (UInt64)srclen;
                result.DstLen = (UInt64)dstlen;
                result.SrcMD5 = fsmd5;
                result.DstMD5 = fdmd5;
                return result;
            });
        }



    }


}
