/*
 * Sends the tool's requests to its Web API and turns the answers back into text, task results or
 * downloaded files. RequestAsync routes each CRequest by its MessageType to a handler. Most
 * handlers build a URL from a configured prefix plus request fields and the company ID, then call
 * GetAsync or PostAsync. Each of those builds a fresh client with MakeHttpClient, which adds
 * encrypted identity headers keyed by a new uuid. DecodeHttpResultJson then decrypts and logs the
 * reply with that same uuid, and each reply's Date header recalibrates the shared server clock
 * that stamps later requests.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Handlers;
using System.Net.Http;
using Microsoft.Web.WebView2.WinForms;
using My.General;
using System.IO.Compression;

using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Text;
using System.Net.NetworkInformation;
using System.Diagnostics;
using static System.Net.WebRequestMethods;
using System.Text.Json;
using Microsoft.Web.WebView2.Core;
using StringContent = System.Net.Http.StringContent;
using System.Net.Http.Headers;
using System.Net;
using System.Text.RegularExpressions;
namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// WebApi交互类
    /// </summary>
    internal partial class CHttp : IDisposable
    {
        //服务器URl设置
        private CUriServerConfig _URIServerConfig;
        public CUriServerConfig UriServerConfig { get { return this._URIServerConfig; } }
        //日志
        private CLog _log;

        /// <summary>
        /// These three read from _httpRequestFlag, so they are empty or default until the
        /// constructor fills the IP and SetCompanyInfo fills the company fields.
        /// </summary>
        public string GongYShName { get { return _httpRequestFlag.CompanyName; } }
        public string GongYShID { get { return _httpRequestFlag.CompanyID; } }
        public string GongYShIP { get { return _httpRequestFlag.IP_Local; } }
        /// <summary>
        /// Blank or null input is stored as an empty string and other input is trimmed, so "  x  "
        /// is stored as "x".
        /// </summary>
        public string GongYShIPGlobal { get { return _httpRequestFlag.IP_Global; } set { _httpRequestFlag.IP_Global = string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim(); } }
        //服务标识用标记对象
        CHttpRequestFlag _httpRequestFlag;
        //解码类
        CRSA _rsa;

        //超时设置
        private int _Timeout = 300;
        /// <summary>
        /// Both timeouts are in seconds and are read only when MakeHttpClient builds a client, so a
        /// change affects later requests and not ones already sent.
        /// </summary>
        public int HttpTimeout { get { return _Timeout; } set { _Timeout = value; } }
        /// <summary>
        /// File downloads get a longer limit (900 s) than ordinary calls (300 s); GetFileAsync asks
        /// for this one by passing isFileStream true.
        /// </summary>
        private int _FileTimeout = 900;
        public int HttpFileTimeout {  get { return _FileTimeout; } set { _FileTimeout = value; } }

        //服务器时间
        private DateTime _serverDateTime;
        /// <summary>
        /// This stopwatch measures time since the last server-time calibration, and it is also the
        /// lock that keeps _serverDateTime and its elapsed count consistent.
        /// </summary>
        private Stopwatch _serverDateTimeWatch;

        //文件锁
        private readonly object  _lock_file_obj_move = new object();
        private readonly object _lock_file_obj_copy = new object();
        /// <summary>
        /// Gathers this machine's local IPv4 addresses, CPU IDs, MAC addresses and disk IDs, each
        /// list joined with ';', and keeps them for the request headers. The public key is loaded
        /// once here, and every client later uses it to encrypt its uuid.
        /// </summary>
        public CHttp(CUriServerConfig uriServerConfig, CLog log, string publicKey)
        {
            _URIServerConfig = uriServerConfig;
            _log = log;
            _httpRequestFlag = new CHttpRequestFlag()
            {
                IP_Local = String.Join(";", CPublic.GetComputerIP4Address()),
                CPUID = String.Join(";", CPublic.GetComputerCPUID()),
                MAC = String.Join(";", CPublic.GetComputerMacAddress()),
                DiskID = String.Join(";", CPublic.GetComputerDiskID())
            };
            _rsa = new CRSA();
            _rsa.SetPublicKey(publicKey, string.Empty);
            // This starts from the local clock until the first answer of the server rebases it
            // (SetServerDateTime).
            _serverDateTime =  DateTime.Now;
            _serverDateTimeWatch = Stopwatch.StartNew();
            // The machine identity is written to the log once here, under the ComputerID log type.
            _log.WriteLog(ELogType.ComputerID, _httpRequestFlag.ToString());
            // This subscribes to a static event, so the process-wide NetworkChange holds a
            // reference to this instance until Dispose unsubscribes it.
            NetworkChange.NetworkAddressChanged += WriteComputerIDLog;

        }

        #region IDisposable

        private bool disposedValue;

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // 不要更改此代码。请将清理代码放入“Dispose(bool disposing)”方法中
            Dispose(disposing: true);
            // Nothing here needs finalizing, so the finalizer is suppressed after the one real
            // cleanup step.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not checked, so both paths do the same thing: unsubscribe from the
        /// network event.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeat Dispose calls do nothing, so the event handler is removed
            // at most once.
            if (!disposedValue)
            {
                NetworkChange.NetworkAddressChanged -= WriteComputerIDLog;
                disposedValue = true;
            }
        }


        #endregion



        /// <summary>
        /// 文件下载
        /// </summary>
        /// <param name="path">本地保存文件夹，文件按服务器给的文件名保存在其中</param>
        /// <param name="requestUri">远程文件路径</param>
        /// <param name="cancellationTokenSource">任务线程停止</param>
        /// <param name="httpReceiveProgress">下载进度条</param>
        /// <returns></returns>
        public static async Task<string> DownloadFile(string path, string requestUri, CancellationTokenSource cancellationTokenSource, Action<HttpProgressEventArgs> httpReceiveProgress, int timeout = 900)
        {
            // Static and independent of instance state: no identity headers or server-clock
            // update, only a plain client with progress reporting. Any failure, cancellation
            // included, shows a message box and returns null instead of throwing.
            try
            {
                // Cancellation is checked before each costly step: before setup, before sending,
                // after the headers arrive and before writing the file.
                cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    clientHandler.ClientCertificateOptions = ClientCertificateOption.Manual;
                    //进度条句柄
                    using (ProgressMessageHandler progressMessageHandler = new ProgressMessageHandler(clientHandler))
                    {
                        // The handler forwards each progress event to the callback; a null
                        // callback means progress is simply dropped.
                        progressMessageHandler.HttpReceiveProgress += (sender, e) => httpReceiveProgress?.Invoke(e);
                        using (HttpClient client = new HttpClient(progressMessageHandler))
                        {
                            client.Timeout = TimeSpan.FromSeconds(timeout);
                            cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                            // ResponseHeadersRead returns once the headers arrive, so the file
                            // name can be chosen before the body is read.
                            using (HttpResponseMessage responseMessage = await client.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, cancellationTokenSource == null ? CancellationToken.None : cancellationTokenSource.Token))
                            {
                                cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                                responseMessage.EnsureSuccessStatusCode();
                                ContentDispositionHeaderValue contentDisposition = responseMessage.Content.Headers.ContentDisposition;
                                // The plain filename parameter is used first, with its quotes
                                // trimmed; otherwise the encoded filename* value is used. For
                                // example, filename="a.zip" gives a.zip.
                                string resultFile = string.IsNullOrEmpty(contentDisposition?.FileName) ? contentDisposition?.FileNameStar : contentDisposition.FileName.Trim('"');
                                if (string.IsNullOrEmpty(resultFile))
                                {
                                    // Used only when Content-Disposition gives no name.
                                    resultFile = responseMessage.Content.Headers.ContentLocation.OriginalString;
                                }
                                // Only the last path segment is kept, so a name with directory
                                // parts still lands directly in the chosen folder.
                                path = Path.Combine(path, Path.GetFileName(resultFile));
                                // FileMode.Create overwrites any existing file of the same name.
                                using (FileStream fs = new FileStream(path, System.IO.FileMode.Create))
                                {
                                    cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                                    responseMessage.Content.CopyToAsync(fs).Wait();
                                    // The full local path of the saved file is the result.
                                    return path;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// 返回当前服务器时间
        /// </summary>
        /// <returns></returns>
        public DateTime GetServerDateTime()
        {
            // Server time is the last calibrated value plus the time since then. If calibration
            // set 12:00:00 and 1500 ms have passed, this returns 12:00:01.5. Before any response
            // it is the local clock at construction plus elapsed time.
            lock(_serverDateTimeWatch)
                return _serverDateTime.AddMilliseconds(_serverDateTimeWatch.ElapsedMilliseconds);
        }
        /// <summary>
        /// Sets the company whose ID is added to most request URLs and whose ID and name are sent
        /// in the gys header. Call it before making company-scoped requests.
        /// </summary>
        public void SetCompanyInfo(string companyID, string companyName)
        {
            _httpRequestFlag.CompanyID = companyID;
            _httpRequestFlag.CompanyName = companyName;
        }
        /// <summary>
        /// A dispatcher with no logic of its own: each request type maps to one handler, and some
        /// types share a handler. The progress callback is passed only to FileUpload.
        /// </summary>
        public Task<CTaskData> RequestAsync(CRequest request, Action<CTaskData> taskProgressChanged)
        {
            switch (request.MessageType)
            {
                //投票查询
                case EMessageType.TouMChShRequest:
                    return httpPostAsync(request);
                //程序更新请求
                case EMessageType.AppVersionRequest:
                    return GetAppVersionAsync(request);
                //程序更新包请求
                case EMessageType.AppWebDistZipRequest:
                    return GetAppAsync(request, request.CancellationTokenSource.Token);
                //请求代理列表
                case EMessageType.AgentListRequest:
                    return GetAgentsAsync(request);
                //请求采购项目列表
                case EMessageType.ProjectsRequest:
                // Both project list types share one handler.
                case EMessageType.BiddingProjectRequest:
                    return GetBiaobPCMsgAsync(request);
                //请求开标轮次
                case EMessageType.BiddingProjectTurnRequest:
                    return GetBiaobLCMsgAsync(request);
                //请求开标轮次分类
                case EMessageType.BiddingProjectTurnTypeRequest:
                    return RequestProjectsAsync(request);
                //请求采购项目分包
                case EMessageType.ProjectPartsRequest:
                    return RequestProjectPartsAsync(request);
                //请求采购项目分包同步(投标截止时间响应单位同步)
                case EMessageType.ProjectPartsSyncRequest:
                    return RequestProjectPartStatusAsync(request);
                //请求项目文件列表
                case EMessageType.ProjectFileContentRequest:
                    return RequestTableResourceAsync(request);
                //请求投标资料列表
                case EMessageType.BiddingCheckRequest:
                    return PostBackValidateRequest(request);
                //请求投标资料列表
                case EMessageType.BiddingCheckFileInfoRequest:
                    return RequestSyncProjectFile(request);
                //请求投标人
                case EMessageType.BiddersRequest:
                    return GetBiddersAsync(request);
                //保存投标单位信息
                case EMessageType.BiddersSaveRequest:
                    return AddBidderAsync(request);
                //保存投标单位信息(默认标识)
                case EMessageType.BidderDefaultRequest:
                    return SetDefaultBidderAsync(request);
                //保存投标单位信息(删除标识)
                case EMessageType.BidderDeleteRequest:
                    return DeleteBidderAsync(request);
                //保存投标文件
                case EMessageType.FileSaveRequest:
                    // FileCacheSave is synchronous, so Task.Run moves it off the caller's thread
                    // to fit the Task-returning contract.
                    return Task.Run(() => FileCacheSave(request));
                //全部文件
                case EMessageType.FileUploadRequest:
                    return FileUpload(request, request.CancellationTokenSource.Token, taskProgressChanged);
                //文件撤销全部
                case EMessageType.FileUndoRequest:
                    return CancelAllUploadUndo(request);
                //文件提交投标
                case EMessageType.FileTBTJRequest:
                    return UploadTBTJ(request);
                //上传进度
                case EMessageType.TouBChGRequest:
                    return GetTouBCGList(request);
                //投标资料
                case EMessageType.TouBZLRequest:
                    return GetTBZL(request);
                //投标情况
                case EMessageType.TouBQKRequest:
                    return GetLCXXTBQK(request);
                //加密提交
                case EMessageType.JiaMTJRequest:
                    return GetProjectJuMT(request);
                //天翼拷贝程序配置
                case EMessageType.TianYKPXXRequest:
                    return TYKPXXMsgDataHandle(request);
                //天翼拷贝程序配置(保存)
                case EMessageType.TianYKPXXSaveRequest:
                    return TYKMsgDataSaveHandle(request);
                //获取IP
                case EMessageType.GetIPRequest:
                    return HttpTYCGetIPMsgHandle(request);
                //上传进度(DaoCh)
                case EMessageType.ShangChQK_DaoCh_Request:
                    return ShangChQK_DaoCh_Download(request, request.CancellationTokenSource.Token);
                //文件提交投标(DaoCh)
                case EMessageType.TouBQKTJ_DaoCh_Request:
                    return TouBQKTJMsgDataHandle(request, request.CancellationTokenSource.Token);
                //删除文件
                case EMessageType.FileDeleteRequest:
                    return PostErrorMessageAsync(request);
                //指纹验证
                case EMessageType.JGH_FP_Check:
                    return SubmitIdentifyFile(request);
                //指纹验证列表
                case EMessageType.JGH_FP_CheckList:
                    return SubmitIdentifyFilesBatch(request);
                //打开正式投标文件投标至临时文件(天翼)
                case EMessageType.JGH_FileOpenTempHeTExtendRequest:
                    return SubmitImportTempHeT(request);
                //心跳
                case EMessageType.XinTiao:
                    return SendXinTiao(request);
                //加密提交最大次数
                case EMessageType.JiaMTJTaskMaxCountRequest:
                    return RequestTaskMaxCount(request);
                // An unlisted message type returns null rather than a task, so a caller must check
                // for null before awaiting.
                default:
                    return null;
            }
        }
        /// <summary>
        /// Each call builds a new client with a new 32-character uuid ("N" format). Every identity
        /// header value is encrypted by CAES.Encry with that uuid. The uuid itself travels only in
        /// the Kpowc header, encrypted with the RSA public key. The caller must keep the uuid to
        /// decode the reply.
        /// </summary>
        private HttpClient MakeHttpClient(HttpMessageHandler handler, out string uuid, bool isFileStream)
        {
            HttpClient httpClient = handler == null ? new HttpClient() : new HttpClient(handler);
            uuid = Guid.NewGuid().ToString("N");
            //超时时间
            httpClient.Timeout = TimeSpan.FromSeconds(isFileStream ? HttpFileTimeout : HttpTimeout);
            // The timeout is chosen by isFileStream: HttpFileTimeout for file transfers,
            // HttpTimeout otherwise.
            Console.WriteLine(httpClient.Timeout);
            httpClient.DefaultRequestHeaders.Add("ipAddress", CAES.Encry(_httpRequestFlag.IP, uuid));
            httpClient.DefaultRequestHeaders.Add("cpuid", CAES.Encry(_httpRequestFlag.CPUID, uuid));
            httpClient.DefaultRequestHeaders.Add("macAddress", CAES.Encry(_httpRequestFlag.MAC, uuid));
            httpClient.DefaultRequestHeaders.Add("diskAddress", CAES.Encry(_httpRequestFlag.DiskID, uuid));
            httpClient.DefaultRequestHeaders.Add("appVersion", CAES.Encry(gPublic.gAppVersion, uuid));
            // The call time comes from the calibrated server clock rather than the local clock, so
            // the timestamp follows the server's time base.
            DateTime now = GetServerDateTime();

            // Formatted to whole seconds in 24-hour form, for example 2 pm becomes "14:00:00".
            httpClient.DefaultRequestHeaders.Add("callTime", CAES.Encry(now.ToString("yyyy-MM-dd HH:mm:ss"), uuid));
            // The company ID and name go as a small JSON object serialized with the shared
            // CMessage.JSO options; both come from SetCompanyInfo.
            httpClient.DefaultRequestHeaders.Add("gys", CAES.Encry(System.Text.Json.JsonSerializer.Serialize(
                new
                {
                    id = _httpRequestFlag.CompanyID,
                    name = _httpRequestFlag.CompanyName
                }
                , CMessage.JSO), uuid));
            httpClient.DefaultRequestHeaders.Add("Kpowc", _rsa.EncryptByPublicKey(uuid));
            return httpClient;
        }
        /// <summary>
        /// Accepts a reply that is plain JSON or encrypted text. The reply is treated as JSON when
        /// its first non-whitespace character is '{'; anything else is decrypted with the uuid of
        /// the client that sent the request.
        /// </summary>
        private string DecodeHttpResultJson( CRequest? request, string jmstring, string uuid)
        {
            // An empty reply is rejected here, before any logging.
            if (string.IsNullOrEmpty(jmstring))
            {
                throw new Exception("非法响应:解密后无结果");
            }
            string? mstring = null;
            // Only the first non-whitespace character decides. "  {"a":1}" is kept as is, while
            // "[1]" or text starting with a letter goes to decryption.
            for (int i = 0; i < jmstring.Length; i++)
            {
                if (!char.IsWhiteSpace(jmstring[i]))
                {
                    if (jmstring[i] == '{')
                    {
                        mstring = jmstring;
                    }
                    break;
                }
            }
            Exception? e = null;
            // A decryption failure is held back rather than thrown at once, so the raw reply can
            // still be logged before the exception is raised.
            if (mstring == null)
            {
                try
                {
                    mstring = CAES.DEncry(jmstring, uuid);
                }
                catch (Exception tex)
                {
                    e = tex;
                }
            }

            // The decrypted text is logged, or the raw text if decryption failed. The message-type
            // name is the log tag unless there is no request or its type is None.
            _log.WriteLog(ELogType.ServerMessage, mstring ?? jmstring, request == null || request.MessageType == EMessageType.None ? null : request.MessageType.ToString());
            if (e != null)
            {
                // The original decryption error is kept as the inner exception.
                throw new Exception("非法响应:解密异常", e);
            }
            // A "callBack[...]" wrapper is rewritten to "{...}". Only the wrapper's last ']' is
            // replaced, so a payload that contains ']' itself (a JSON array) keeps it.
            if (mstring != null && mstring.StartsWith("callBack["))
            {
                // For example callBack["a":1] becomes {"a":1}.
                mstring = Regex.Replace(mstring, @"^callBack\[(.*)\]", "{$1}", RegexOptions.Singleline);
            }
            return mstring;

        }


        /// <summary>
        /// 请求(Post)
        /// </summary>
        /// <returns>返回结果</returns>
        private async Task<string> PostAsync(CRequest request, string requestUri, object? data = null)
        {
            // Each call has its own client and uuid, and the using block disposes the client after
            // the reply has been read and decoded.
            using (var client = MakeHttpClient(null, out string uuid, false))
            {
                // There are three content shapes: a null payload sends an empty string body, a
                // MultipartFormDataContent is sent unchanged, and any other object is serialized
                // as UTF-8 JSON using its runtime type.
                HttpContent hc = data == null ? new StringContent(string.Empty) : data is MultipartFormDataContent ? (HttpContent)data : new StringContent(JsonSerializer.Serialize(data, data.GetType(), CMessage.JSO), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(requestUri, hc);
                // The clock is calibrated before the status check, so even an error reply updates
                // server time.
                SetServerDateTime(response);
                response.EnsureSuccessStatusCode();
                string jmstring = await response.Content.ReadAsStringAsync();
                // Decoding exceptions, like HTTP errors, reach the caller. Handlers built on this
                // method do not catch them.
                return DecodeHttpResultJson(request, jmstring, uuid);
            }
        }
        /// <summary>
        /// 请求(Get)
        /// </summary>
        /// <returns>返回结果</returns>
        private async Task<string> GetAsync(CRequest request, string requestUri)
        {
            // Same flow as PostAsync without a body: calibrate the clock, check the status, then
            // decode with this client's uuid.
            using (var client = MakeHttpClient(null, out string uuid, false))
            {
                HttpResponseMessage response = await client.GetAsync(requestUri);
                SetServerDateTime(response);
                response.EnsureSuccessStatusCode();
                string jmstring = await response.Content.ReadAsStringAsync();
                return DecodeHttpResultJson(request, jmstring, uuid);
            }
        }
        /// <summary>
        /// 以应答头的时间校准服务器时钟（UTC 加 8 小时为服务器所在地时间）
        /// </summary>
        private void SetServerDateTime(HttpResponseMessage response)
        {
            // Replies without a Date header leave the clock as it was.
            if (response.Headers.Date is not null)
            {
                lock (_serverDateTimeWatch)
                {
                    // The header's clock value is shifted by eight hours, so "04:00:00 GMT"
                    // becomes 12:00:00. Restarting the stopwatch in the same lock keeps
                    // GetServerDateTime from pairing the new base with the old elapsed time.
                    _serverDateTime = response.Headers.Date.Value.DateTime.AddHours(8);
                    _serverDateTimeWatch.Restart();
                }
            }
        }

        /// <summary>
        /// Unlike the other handlers, failures are returned rather than thrown: any exception,
        /// cancellation and timeout included, comes back as a CTaskData built from the request and
        /// the exception. A custom handler, such as one that reports progress, can be passed
        /// through to the client.
        /// </summary>
        private async Task<CTaskData> GetFileAsync(CRequest request,string folder, string requestUri, CancellationToken cancellationToken, HttpMessageHandler? handler = null, bool isChangedExt = true)
        {
            using (var client = MakeHttpClient(handler, out string uuid, true))
            {
                try
                {

                    // 明确地将响应放在using语句中
                    using (HttpResponseMessage responseMessage = await client.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                    {
                        // The inner catch covers errors after the headers arrive, and the outer
                        // catch covers failures in sending or waiting for the headers.
                        try
                        {
                            responseMessage.EnsureSuccessStatusCode();
                            // 获取文件名
                            var fileName = responseMessage.Content.Headers.ContentDisposition?.FileName?.Trim('\"');
                            if (fileName != null)
                            {
                                // Only the last path segment of the header name is kept, so the
                                // file always goes directly into folder.
                                fileName = Path.GetFileName(fileName);
                            }
                            // A name that is blank or only dots, such as "..", falls back to the
                            // last segment of the request URI, so ".../files/a.zip" gives "a.zip".
                            if (string.IsNullOrWhiteSpace(fileName) || fileName.Trim('.').Length == 0)
                            {
                                fileName = Path.GetFileName(requestUri);
                            }
                            // With isChangedExt true, the name's extension is added once more:
                            // "a.zip" is saved as folder\a.zip.zip. With false, the path is
                            // folder\a.zip.
                            var path = Path.Combine(folder, fileName);
                            // 获取输出文件的路径
                            if (isChangedExt)
                                path += Path.GetExtension(fileName);

                            CTaskData td = new CTaskData(request);
                            ToLogListAdd(td, $"downloader:{requestUri},saveto:{path}");

                            // Only the target path is recorded; nothing is written to disk here.
                            td.File = path;
                            // 获取响应流
                            using (var stream = await responseMessage.Content.ReadAsStreamAsync())
                            {
                                // The stream is disposed when this using block exits, which
                                // happens before the caller receives td. The response and client
                                // are disposed on return as well, so the caller gets a stream that
                                // holds a copy of the body in memory.
                                td.Stream = new MemoryStream();
                                // The copy honors the cancellation token, and a cancelled copy
                                // ends in the inner catch.
                                await stream.CopyToAsync(td.Stream, 81920, cancellationToken);
                                // The stream is rewound so the caller reads from the start.
                                td.Stream.Position = 0;
                                // This is null when the server sends no Content-Length.
                                td.Length = responseMessage.Content.Headers.ContentLength;
                                return td;
                            }

                        }
                        catch (Exception ex)
                        {

                            return new CTaskData(request, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    return new CTaskData(request, ex);
                }
            }
        }
        /// <summary>
        /// 投票查询
        /// </summary>
        /// <returns></returns>
        private async Task<CTaskData> RequestTouMChShAsync(CRequest request)
        {
            // The reply is fetched, and so is status-checked, decoded and logged, but the returned
            // CTaskData carries only the request, not the reply text.
            var data = await GetAsync(request, _URIServerConfig.FieldTouBChRequest + _httpRequestFlag.CompanyID);

            return new CTaskData(request);
        }
        /// <summary>
        /// 请求代理商列表
        /// </summary>
        /// <returns></returns>
        private async Task<CTaskData> RequestAgentsAsync(CRequest request)
        {
            // The raw decoded reply text is returned for the caller to parse.
            string data = await GetAsync(request, _URIServerConfig.FieldGetAgentUrl + _httpRequestFlag.CompanyID);
            return new CTaskData(request, data);
        }

        /// <summary>
        /// 请求轮次
        /// </summary>
        /// <returns></returns>
        private async Task<CTaskData> RequestProjectTurnAsync(CRequest request)
        {
            // When CheckTy() is true, the TianY URL is used and ServiceProviderCode is added as a
            // fourth path segment. Otherwise the URL ends at the company ID.
            string data;
            //天一
            if (CheckTy())
            {
                data = await GetAsync(request, _URIServerConfig.FieldGetProjectTurnUrlCoverTianY + request.ProjectID + "/" + request.ClassificationCode + "/" + _httpRequestFlag.CompanyID + "/" + request.ServiceProviderCode);
            }
            else
            {
                data = await GetAsync(request, _URIServerConfig.FieldGetProjectTurnUrl + request.ProjectID + "/" + request.ClassificationCode + "/" + _httpRequestFlag.CompanyID);
            }
            return new CTaskData(request, data);
        }
        /// <summary>
        /// 请求轮次类型
        /// </summary>
        /// <returns></returns>
        private async Task<CTaskData> RequestProjectTurnTypeAsync(CRequest request)
        {
            string data;
            // Only BiddingProjectTurnTypeRequest uses the plain turn-type URL; every other message
            // type goes through the CheckTy() choice below.
            switch (request.MessageType)
            {
                //获取项目轮次(类型)
                case EMessageType.BiddingProjectTurnTypeRequest:
                    data = await GetAsync(request, _URIServerConfig.FieldGetProjectTurnTypeUrl + _httpRequestFlag.CompanyID);
                    break;
                //获取项目轮次(类型)
                default:
                    //天一
                    if (CheckTy())
                    {
                        data = await GetAsync(request, _URIServerConfig.FieldGetProjectTurnTypeTianY + _httpRequestFlag.CompanyID);
                    }
                    else
                    {
                        data = await GetAsync(request, _URIServerConfig.FieldGetProjectTurnType + _httpRequestFlag.CompanyID);
                    }
                    
                    break;
            }
            return new CTaskData(request, data);
        }

        /// <summary>
        /// 请求项目分包截至时间同步
        /// </summary>
        /// <returns></returns>
        private async Task<CTaskData> RequestProjectPartsSyncAsync(CRequest request)
        {
            // Project ID and company ID are added as two path segments after the configured
            // prefix.
            string data = await GetAsync(request, _URIServerConfig.FieldGetGetProjectPartsSync + request.ProjectID + "/" + _httpRequestFlag.CompanyID);
            return new CTaskData(request, data);
        }
        /// <summary>
        /// 请求项目文件列表
        /// </summary>
        /// <returns></returns>
        private async Task<CTaskData> RequestProjectFileContentAsync(CRequest request)
        {
            // Only the standard file GUID is added, with no company ID.
            string data = await GetAsync(request, _URIServerConfig.FieldGetStandardFilelistContent + request.StandardFileGuidID);
            return new CTaskData(request, data);
        }
        /// <summary>
        /// 投标资料
        /// </summary>
        /// <returns></returns>
        private async Task<CTaskData> RequestBiddingCheckAsync(CRequest request)
        {
            string data;
            // JGH_TBTJ_GetTBTJList uses the project and company only. All other types also add
            // PackageID, with CheckTy() choosing between the two URL prefixes.
            switch (request.MessageType)
            {
                //获取投标资料列表(天翼)
                case EMessageType.JGH_TBTJ_GetTBTJList:
                    data = await GetAsync(request, _URIServerConfig.FileTBTJGetFileList + request.ProjectID + "/" +_httpRequestFlag.CompanyID);
                    break;
                //获取投标资料列表
                default:
                    //天一
                    if (CheckTy())
                    {
                        data = await GetAsync(request, _URIServerConfig.FieldRequestBiddingCheckTy + request.ProjectID + "/" + request.PackageID + "/" + _httpRequestFlag.CompanyID);
                    }
                    else
                    {
                        data = await GetAsync(request, _URIServerConfig.FieldRequestBiddingCheck + request.ProjectID + "/" + request.PackageID + "/" + _httpRequestFlag.CompanyID);
                    }


                    break;
            }

            return new CTaskData(request, data);
        }
        /// <summary>
        /// 投标资料
        /// </summary>
        /// <returns></returns>
        private async Task<CTaskData> RequestBiddingCheckFileInfoAsync(CRequest request)
        {
            string data;
            // JGH_TBTJ_Check keys on PackageID, while the default path keys on BiddingCheckGuidID
            // in the same position, so the request must carry whichever ID its message type uses.
            switch (request.MessageType)
            {
                //检查投标文件是否容易验证合格(天翼)
                case EMessageType.JGH_TBTJ_Check:
                    data = await GetAsync(request, _URIServerConfig.FileTBTJCheckFile + request.ProjectID + "/" + request.PackageID + "/" + _httpRequestFlag.CompanyID);
                    break;
                //检查投标文件是否容易验证合格
                default:
                    //天一
                    if (CheckTy())
                    {
                        data = await GetAsync(request, _URIServerConfig.FieldRequestBiddingCheckFileInfoTy + request.ProjectID + "/" + request.BiddingCheckGuidID + "/" + _httpRequestFlag.CompanyID);
                    }
                    else
                    {
                        data = await GetAsync(request, _URIServerConfig.FieldRequestBiddingCheckFileInfo + request.ProjectID + "/" + request.BiddingCheckGuidID + "/" + _httpRequestFlag.CompanyID);
                    }
                    break;
            }
            return new CTaskData(request, data);
        }
        /// <summary>
        /// 获取标书编制树
        /// </summary>
        /// <param name="biddingNodes"></param>
        /// <param name="file_id_dic"></param>
        private void GetBiddingFileID(List<CBiddingNode> biddingNodes, Dictionary<string, CBiddingNode> file_id_dic)
        {
            // Walks the tree depth first and records only leaf nodes, meaning those with null or
            // empty Children. Each leaf is keyed by ID1, or by ID when ID1 is null, and a later
            // leaf with the same key replaces an earlier one.
            foreach (CBiddingNode biddingNode in biddingNodes)
            {
                if (biddingNode.Children == null || biddingNode.Children.Count == 0)
                {
                    file_id_dic[biddingNode.ID1 == null ? biddingNode.ID : biddingNode.ID1] = biddingNode;
                }
                else
                {
                    // The same dictionary is passed down, so leaves at every depth end up in one
                    // flat map. For example, a root with children A (a leaf) and B (with leaf C)
                    // gives A and C.
                    this.GetBiddingFileID(biddingNode.Children, file_id_dic);
                }
            }
        }

        /// <summary>
        /// 请求投标人
        /// </summary>
        /// <returns></returns>
        private async Task<CTaskData> RequestBiddersAsync(CRequest request)
        {
            string data = null;
            // JiaMPXXRequest goes to the JGH_CheckProjectTBLX check URL; all other types go to the
            // bidder list URL. Both use the same project/package/company path.
            switch (request.MessageType)
            {
                //执行校验
                case EMessageType.JiaMPXXRequest:
                    data = await GetAsync(request, _URIServerConfig.JGH_CheckProjectTBLX + request.ProjectID + "/" + request.PackageID + "/" + _httpRequestFlag.CompanyID);
                    break;
                //执行校验
                default:
                    data = await GetAsync(request, _URIServerConfig.FieldRequestBidders + request.ProjectID + "/" + request.PackageID + "/" + _httpRequestFlag.CompanyID);
                    break;
            }
            return new CTaskData(request, data);
        }

        /// <summary>
        /// The request is a GET to the fixed configured URL, with no request fields added to it.
        /// </summary>
        private async Task<CTaskData> RequestBiddersSaveAsync(CRequest request)
        {
            string data = await GetAsync(request, _URIServerConfig.FieldRequestBiddersSave);
            return new CTaskData(request, data);
        }
        /// <summary>
        /// 投标单位信息(删除标识)
        /// </summary>
        /// <returns></returns>
        private async Task<CTaskData> RequestBidderDeleteSaveAsync(CRequest request)
        {
            // Like the save request, this calls a fixed URL with nothing from the request added.
            string data = await GetAsync(request, _URIServerConfig.FieldRequestBidderSaveDelete);
            return new CTaskData(request, data);
        }
        /// <summary>
        /// 保存投标文件
        /// </summary>
        /// <returns></returns>
        private async Task<CTaskData> RequestFileSaveAsync(CRequest request)
        {
            string data;
            // JGH_TBTJ_SaveTouBWJ adds only ProjectID, while the default also adds PackageID as a
            // second segment.
            switch (request.MessageType)
            {
                //投标文件保存(天翼拷贝)
                case EMessageType.JGH_TBTJ_SaveTouBWJ:
                    data = await GetAsync(request, _URIServerConfig.TBTJ_SaveTouBWJ + request.ProjectID);
                    break;
                //投标文件保存
                default:
                    data = await GetAsync(request, _URIServerConfig.FieldSaveTouBWJUrl + request.ProjectID + "/" + request.PackageID);
                    break;
            }
            return new CTaskData(request, data);
        }
    }
}
