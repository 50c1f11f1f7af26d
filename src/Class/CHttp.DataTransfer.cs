/*
 * Encrypts and uploads the files of one bid package, driven by the CFileUploadTaskParam carried in
 * the request. First it posts the file list, giving each file a new GUID. It then checks that
 * every source file exists, adding up raw and padded sizes for progress. Each file is encrypted
 * with GmSSL under a name equal to its encrypted MD5, reusing a verified earlier result where one
 * exists, and each encrypted file is then uploaded. A shared closure feeds progress to a
 * FileProgressReporter across both phases. Any failure calls RequestXianChShAsync with -1 and
 * returns Status 0; full success returns Status 1 with the package name.
 */
using Microsoft.Web.WebView2.WinForms;
using My.General;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using CloudBiddingFileTool.Class.HttpEntitys;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {
        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="request">请求数据</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <param name="taskProgressChanged">进度汇报</param>
        /// <returns>上传结果</returns>
        public async Task<CTaskData> FileUpload(CRequest request, CancellationToken cancellationToken, Action<CTaskData> taskProgressChanged = null)
        {
            // The task parameter must be read here, before any progress report, because the
            // progress closure later replaces request.MessageData with a CTaskFileProgress object.
            var task_param = request.MessageData as CFileUploadTaskParam;

            #region Progress

            // total_size sums raw source lengths, and total_size_gmssl sums the expected encrypted
            // lengths; both are filled before the encryption loop starts.
            long total_size = 0, curre_size = 0;
            long total_size_gmssl = 0, curre_size_gmssl = 0;

            long last_time = 0, last_len = 0;
            string progress_filename = string.Empty, progress_message = string.Empty;
            bool progress_isUpload = false;
            // 汇报总进度（CProgressFile）给任务队列
            var reporter = new FileProgressReporter { request = request, taskProgressChanged = taskProgressChanged, cancellationToken = cancellationToken };
            // The closure captures progress_isUpload, progress_message and progress_filename by
            // reference, so each report carries whatever values the loops assigned just before
            // calling it. Its arguments are the stopwatch, the percent, the bytes read and the
            // bytes sent. It returns the reporter's result.
            Func<Stopwatch, int, long, long, bool> progressChanged = (stopwatch, read_progress, read_size, send_len) =>
            {

                CTaskFileProgress progress = new CTaskFileProgress();

                progress.IsUploading = progress_isUpload;
                progress.Message = progress_message;
                progress.Percent = read_progress;
                progress.FileName = progress_filename;
                //速度
                if (last_time == 0 || stopwatch.ElapsedMilliseconds - last_time > 1000)
                {
                    // The first report after a reset has no baseline to measure from, so it
                    // records speed 0 and only stores the time and length.
                    if (last_time == 0)
                    {
                        progress.Speed = 0;
                    }
                    else
                    {
                        // Speed is bytes per second since the last sample; for example, 3,000,000
                        // sent at 2500 ms after 1,000,000 at 1000 ms gives 2,000,000 / 1.5 =
                        // 1,333,333. Between samples less than a second apart, Speed is not
                        // assigned.
                        progress.Speed = (long)((send_len - last_len) / ((stopwatch.ElapsedMilliseconds - last_time) / 1000.0));
                    }
                    last_time = stopwatch.ElapsedMilliseconds;
                    last_len = send_len;
                }
                // From here on request.MessageData holds the latest progress object rather than
                // the task parameter.
                request.MessageData = progress;//设置进度消息
                reporter.progress_isUpload = progress_isUpload;
                reporter.progress_message = progress_message;
                reporter.progress_filename = progress_filename;
                return reporter.ReportProgress(stopwatch, read_progress, read_size, send_len);
            };

            #endregion

            if (task_param == null)
            {
                return new CTaskData()
                {
                    Request = request,
                    Status = 0,
                    Data = "数据不存在"
                };
            }

            //上传文件更改状态
            MsgData msg_data = await RequestXianChShAsync(request, 1);

            #region 生成xml并上传
            var GMPath = task_param.FilesGMPath;

            if (!Directory.Exists(GMPath))
            {
                Directory.CreateDirectory(GMPath);
            }
            // Only the part of the save-file ID before the first comma is used; "abc,def" gives
            // "abc", and an ID with no comma is used whole.
            int index_comma = task_param.SaveFile.ID.IndexOf(',');
            var BBWJXXID = index_comma == -1 ? task_param.SaveFile.ID : task_param.SaveFile.ID.Substring(0, index_comma);

            Console.WriteLine(task_param.SaveFile.BaoID_Selected);
            Cbbwjsc bbwjsc = new Cbbwjsc()
            {
                gysId = _httpRequestFlag.CompanyID,
                tblxrId = task_param.BidderID,
                bbwjxxID = BBWJXXID,
                fenbaoId = task_param.SaveFile.BaoID_Selected,
                bbwjscxx = new List<Cbbwjscxx>(),
                appVer = gPublic.gAppVersion
            };

            foreach (CSaveFileContent contents in task_param.SaveFile.FilesContent)
            {
                var bbwjscxx = new Cbbwjscxx()
                {
                    bbwjscxxID = contents.ID,
                    wjxqID = contents.XQID,
                    wjxx = new List<Cwjxx>()
                };

                foreach (var file in contents.FilesMD5)
                {
                    // A fresh GUID is written back onto each file entry on every run; the same
                    // FileNameID is later sent as filenameID in the upload, tying each upload to
                    // the metadata posted below.
                    file.FileNameID = Guid.NewGuid().ToString("D");
                    bbwjscxx.wjxx.Add(new Cwjxx()
                    {
                        id = file.FileNameID,
                        ysmd5 = file.MD5,
                        jmmd5 = file.MD5_GmSSL,
                        name = Path.GetFileName(file.FileName)
                    });
                }
                bbwjsc.bbwjscxx.Add(bbwjscxx);
            }


            // The server must answer with code 200 before any encryption starts; otherwise the
            // status is reset and its message is returned.
            var wjxxReply = await PostAsync(request, _URIServerConfig.UploadWJXXURI, bbwjsc);

            var wjxxMsg = JsonSerializer.Deserialize<WJXXShChMsg>(wjxxReply);
            if (wjxxMsg.code != 200)
            {
                await RequestXianChShAsync(request, -1);
                return new CTaskData()
                {
                    Request = request,
                    Status = 0,
                    Data = wjxxMsg.msg
                };
            }
            #endregion


            #region 加密文件

            int CurCount = 0;
            int FileCount = 0;

            foreach (CSaveFileContent FilesContent in task_param.SaveFile.FilesContent)
            {
                FileCount += FilesContent.FilesMD5.Count;

                foreach (var md5 in FilesContent.FilesMD5)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    //生成路径
                    var fileName = task_param.FilesSavePath + md5.MD5;

                    if (File.Exists(fileName))
                    {
                        //文件长度
                        long len = new FileInfo(fileName).Length;
                        total_size += len;
                        //整体长度
                        if (len != 0)
                        {
                            long len_mod16 = len % 16;
                            if (len_mod16 == 0)
                            {
                                len += 16;
                            }
                            else
                            {
                                len += (16 - len_mod16);
                            }
                        }
                        total_size_gmssl += len;
                        continue;
                    }
                    // The first missing source file aborts the whole task before anything is
                    // encrypted.
                    await RequestXianChShAsync(request, -1);
                    return new CTaskData()
                    {
                        Request = request,
                        Status = 0,
                        Data = $"{task_param.SaveFile.Name}标包中的文件{FilesContent.Name}文件不存在，无法上传文件！"
                    };
                }
            }


            progress_isUpload = false;//上传文件时不需要
            reporter.total_size = total_size;
            reporter.total_size_gmssl = total_size_gmssl;
            // Holds encrypted MD5s already hashed and matched during this run, so entries that
            // share an encrypted file are not hashed again.
            HashSet<string> verifiedGmSSLMD5s = new HashSet<string>();
            //国密加密文件
            Stopwatch stopwatch = Stopwatch.StartNew();
            foreach (CSaveFileContent FilesContent in task_param.SaveFile.FilesContent)
            {
                foreach (CSaveFileMd5 md5 in FilesContent.FilesMD5)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // With no encrypted MD5 recorded, other save files are searched under a lock
                    // on the shared list for an entry with the same source MD5 that already has
                    // one. The breaks at each level stop the search at the first match.
                    if (md5.MD5_GmSSL.Length == 0)
                    {
                        lock (task_param.SaveFiles)
                        {
                            foreach (CSaveFile SaveFile in task_param.SaveFiles)
                            {
                                foreach (CSaveFileContent FilesContent2 in SaveFile.FilesContent)
                                {
                                    foreach (CSaveFileMd5 md52 in FilesContent2.FilesMD5)
                                        if (md52.MD5 == md5.MD5 && md52.MD5_GmSSL.Length > 0)
                                        {
                                            md5.MD5_GmSSL = md52.MD5_GmSSL;
                                            break;
                                        }
                                    if (md5.MD5_GmSSL.Length > 0)
                                        break;
                                }
                                if (md5.MD5_GmSSL.Length > 0)
                                    break;
                            }
                        }
                    }
                    // A recorded encrypted MD5 is trusted only if the file under that name exists
                    // and hashes to it, compared case-insensitively. A mismatching file is
                    // deleted, and a missing or mismatching file clears the MD5 so the file is
                    // encrypted again below.
                    if (md5.MD5_GmSSL.Length > 0 && !verifiedGmSSLMD5s.Contains(md5.MD5_GmSSL))
                    {
                        bool re_create_gmssl = true;
                        string filename = GMPath + md5.MD5_GmSSL;
                        if (File.Exists(filename))
                        {
                            if (CPublic.HashFileMD5String(filename).Equals(md5.MD5_GmSSL, StringComparison.CurrentCultureIgnoreCase))
                                re_create_gmssl = false;
                            else
                                File.Delete(filename);
                        }
                        if (re_create_gmssl)
                            md5.MD5_GmSSL = string.Empty;
                        else
                            verifiedGmSSLMD5s.Add(md5.MD5_GmSSL);

                    }
                    progress_filename = Path.GetFileName(md5.FileName);
                    // CurCount is pre-incremented, so the first file shows as 1 / FileCount.
                    progress_message = $"国密加密文件（{++CurCount} / {FileCount}）：标包文件{task_param.SaveFile.Name}中的文件内容队列{FilesContent.Name}文件{progress_filename}";
                    //源文件路径
                    string tmp_filename = task_param.FilesSavePath + md5.MD5;
                    if (md5.MD5_GmSSL.Length == 0)
                    {
                        // Encryption writes to a temporary file in GMPath first; the file only
                        // gets its final MD5 name after both checks below pass.
                        string gmssl_filename = CPublic.GetTempFileName(GMPath, "GMSSL", ".tmp", true);
                        //1. 加密生成新文件
                        var encrypt_result = await CGmSSLAsync.EncryptAsync(tmp_filename, gmssl_filename, task_param.MYMM, progressChanged, stopwatch);
                        if (encrypt_result.Error.Length > 0)
                        {
                            await RequestXianChShAsync(request, -1);
                            File.Delete(gmssl_filename);
                            return new CTaskData()
                            {
                                Request = request,
                                Status = 0,
                                Data = $"{progress_message}---{encrypt_result.Error}"
                            };
                        }
                        // The encryptor reports the MD5 of what it actually read; a mismatch with
                        // the recorded source MD5 aborts, and the temporary file is deleted.
                        if (encrypt_result.SrcMD5 != md5.MD5)
                        {
                            await RequestXianChShAsync(request, -1);
                            File.Delete(gmssl_filename);
                            return new CTaskData()
                            {
                                Request = request,
                                Status = 0,
                                Data = $"{progress_message}---源文件MD5：{md5.MD5}，和加密函数返回源文件MD5：{encrypt_result.SrcMD5}不一致"
                            };
                        }

                        // The exists-then-move is done under _lock_file_obj_move, so it is not
                        // interleaved with other code holding that lock. If a file with the
                        // encrypted MD5 already exists, the new copy is discarded and the existing
                        // one is kept, since both share that MD5.
                        lock (_lock_file_obj_move)
                        {
                            //2. 按国密MD5命名文件
                            string GMMD5FileName = GMPath + encrypt_result.DstMD5;
                            if (File.Exists(GMMD5FileName))
                                File.Delete(gmssl_filename);
                            else
                                File.Move(gmssl_filename, GMMD5FileName);
                            md5.MD5_GmSSL = encrypt_result.DstMD5;
                        }
                        verifiedGmSSLMD5s.Add(md5.MD5_GmSSL);
                        //3.记录日志
                        _log.WriteLog(ELogType.Progress, $"{progress_message}---文件加密完成！", null);
                        gmssl_filename = null;
                        encrypt_result = null;
                    }
                    else
                    {
                        // A reused encrypted file is reported as 100% with the source length as
                        // both read and sent, so the overall totals still advance.
                        long len = new FileInfo(tmp_filename).Length;
                        progressChanged(stopwatch, 100, len, len);
                        _log.WriteLog(ELogType.Progress, $"{progress_message}---文件已存在，无需重新加密！", null);
                    }
                }
            }

            stopwatch.Stop();
            #endregion

            #region 上传加密文件
            // In the upload phase the speed baselines in both the closure and the reporter are
            // reset, so upload speed is not measured against encryption timings.
            progress_isUpload = true;
            CurCount = 0;
            last_time = last_len = 0;
            reporter.last_time = reporter.last_len = 0;

            stopwatch = Stopwatch.StartNew();
            foreach (CSaveFileContent FilesContent in task_param.SaveFile.FilesContent)
            {
                foreach (CSaveFileMd5 md5 in FilesContent.FilesMD5)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    progress_filename = Path.GetFileName(md5.FileName);
                    //开始
                    progress_message = $"国密加密文件（{++CurCount} / {FileCount}）：标包文件{task_param.SaveFile.Name}中的文件内容队列{FilesContent.Name}文件{progress_filename}";
                    request.FileUploadProgressMessage = progress_message;
                    _log.WriteLog(ELogType.Progress, $"{progress_message}---文件md5:{md5.FileNameID}", null);

                    // filenameGmSSL points at the file named by its encrypted MD5, which was
                    // either created or verified in the encryption loop.
                    var upload_param = new CUploadFileParam()
                    {
                        requestUri = _URIServerConfig.UploadURI,
                        requestCheckUri = _URIServerConfig.UploadCheckURI,
                        saveFileID = BBWJXXID,
                        saveFileContentID = FilesContent.ID,
                        wenJXQID = FilesContent.XQID,
                        filenameID = md5.FileNameID,
                        filename = progress_filename,
                        filenameGmSSL = string.Concat(GMPath, md5.MD5_GmSSL),
                        fileMD5 = md5.MD5,
                        fileGmSSLMD5 = md5.MD5_GmSSL,
                        gysId = _httpRequestFlag.CompanyID,
                        tblxrId = task_param.BidderID,
                        JBTime = task_param.JBTime,
                        progressChanged = progressChanged,
                        cancellationToken = cancellationToken
                    };

                    // An empty string means the file uploaded; any other text is the error, which
                    // is appended to the progress message.
                    var msg_result = await UploadFileNew(request, upload_param, stopwatch);

                    if (msg_result.Length > 0)
                    {
                        await RequestXianChShAsync(request, -1);
                        return new CTaskData()
                        {
                            Request = request,
                            Status = 0,
                            Data = $"{progress_message}，{msg_result}"
                        };
                    }
                    _log.WriteLog(ELogType.Progress, $"{progress_message}---文件上传完成，文件ID:{md5.FileNameID}", null);
                    msg_result = null;
                }
            }

            stopwatch.Stop();
            #endregion

            #region 更新投研存

            // The flag is set before the requests. It is cleared again only when nothing was
            // saved, which happens on an exception or a non-200 reply, so a later upload tries
            // again. Problems here never fail the upload itself.
            if (!_httpRequestFlag.TYCFlag)
            {
                _httpRequestFlag.TYCFlag = true;

                bool is_tyc_save = true;
                try
                {
                    var checksave_tyc = await PostAsync(request, _URIServerConfig.TYCCheckURI, new TYCRequestParam<string>(_httpRequestFlag.CompanyName));
                    // A reply other than 200 from the check endpoint means the data still has to
                    // be fetched and saved; a 200 reply means nothing is needed.
                    if (JsonSerializer.Deserialize<TianYChMsg>(checksave_tyc).code != 200)//需要保存文件
                    {
                        var tyc = await PostAsync(request, _URIServerConfig.TYCURI, new TYCRequestParam<string>(_httpRequestFlag.CompanyName));
                        TianYChMsg tyc_data = JsonSerializer.Deserialize<TianYChMsg>(tyc);
                        if (tyc_data.code == 200)
                        {
                            var tyc_msg = await PostAsync(request, _URIServerConfig.TYCSaveURI, tyc_data.data);
                            if (JsonSerializer.Deserialize<Msg>(tyc_msg).code == 200)
                            {
                                is_tyc_save = false;
                            }
                        }
                    }
                    else
                    {
                        is_tyc_save = false;
                    }
                }
                catch { }
                if (is_tyc_save)
                {
                    _httpRequestFlag.TYCFlag = false;
                }
            }
            #endregion

            #region 合同附件
            // A failed attachment save returns failure and sets the status to -1, as do
            // the earlier failures.
            if (task_param.HeTFaPxxs != null)
            {
                var heTFaPReply = await PostAsync(request, _URIServerConfig.JGHHeTFaPSaveURI, task_param.HeTFaPxxs);
                var heTFaPMsg = JsonSerializer.Deserialize<Msg>(heTFaPReply);
                if (heTFaPMsg.code != 200)
                {
                    _log.WriteLog(ELogType.Error, $"合同附件保存失败，{heTFaPMsg.msg}", null);
                    await RequestXianChShAsync(request, -1);
                    return new CTaskData()
                    {
                        Request = request,
                        Status = 0,
                        Data = $"{progress_message}，{heTFaPMsg.msg}"
                    };
                }
                else
                {
                    // On success the full attachment list is logged in serialized form.
                    _log.WriteLog(ELogType.Log, $"合同附件保存结果， {heTFaPMsg.code}，{heTFaPMsg.msg}，{JsonSerializer.Serialize(task_param.HeTFaPxxs, CMessage.JSO)}", null);
                }
            }
            #endregion

            //上传完成
            msg_data = await RequestXianChShAsync(request, -1);

            // Data carries the package name on success, whereas on failure it carries the error
            // text.
            return new CTaskData()
            {
                Request = request,
                Status = 1,
                Data = task_param.SaveFile.Name
            };
        }
    }
}
