/*
 * Part of the HTTP helper class that downloads files and posts JSON requests. GetFileAsync and
 * DownloadFileAsync each start a GET and then block the calling thread in a polling loop. The loop
 * watches byte counts reported by a ProgressMessageHandler and cancels a transfer whose count
 * stops moving. After that, each method saves the body to disk, possibly under a name taken from
 * Content-Disposition. GetFileAsync keeps its cancellation source, progress callback and timeout
 * in instance fields shared across calls, while DownloadFileAsync uses the cancellation source
 * carried by the request. httpUTV2DeviceSearch and httpPostAsync build a URI from the request's
 * message data, send it through PostAsync and unwrap a code/msg/data JSON envelope into a
 * CTaskData result.
 */
using CloudBiddingFileTool.Class.HttpEntitys;
using My.General;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Handlers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace CloudBiddingFileTool.Class
{ 
    internal partial class CHttp : IDisposable
    {
        #region GET下载文件
        /// <summary>
        /// 下载取消源
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// 下载进度回调
        /// </summary>
        private Action<HttpProgressEventArgs> httpReceiveProgress;
        /// <summary>
        /// 下载超时（秒）
        /// </summary>
        private int timeout = 300;

        /// <summary>
        /// HTTP/GET下载文件
        /// </summary>
        /// <param name="path">保存文件目录（目录应该预留至少保存 40个字符的文件名空间，以避免目录名过长异常。）</param>
        /// <param name="requestUri">http请求链接</param>
        /// <returns>保存的文件名</returns>
        public async Task<string> GetFileAsync(string path, string requestUri)
        {
            // Written by the progress event and read by the polling loop below, so the loop can
            // see the body's byte count grow while GetAsync buffers it.
            long total_bytesTransferred = 0;//总下载字节数
            // The directory must exist before any request is sent; a trailing separator is then
            // added so file names can be appended by plain concatenation.
            if (!Directory.Exists(path)) throw new Exception("下载目录不存在");
            path = path.Trim();
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString())) path += Path.DirectorySeparatorChar;
            if (string.IsNullOrWhiteSpace(requestUri)) throw new Exception("下载的链接不能为空");

            //取消源为空或已取消则创建新的 否则沿用已有的取消源
            if (cancellationTokenSource == null || cancellationTokenSource.IsCancellationRequested) cancellationTokenSource = new CancellationTokenSource();//自己的,可以控制超时
            // The source lives in a field, so a stall cancel leaves it cancelled and the next call
            // creates a fresh one, while a live source is reused across calls.
            var cancelToken = cancellationTokenSource.Token;
            // The progress wrapper reports received body bytes; it is disposed in the finally
            // block below.
            var handler = new ProgressMessageHandler(new HttpClientHandler());

            try
            {
                // The byte count is stored before the user callback runs, and the callback sits in
                // its own try so an exception from it cannot disturb the transfer.
                handler.HttpReceiveProgress += (_, e) => {
                    // 获取已接收的数据量
                    total_bytesTransferred = e.BytesTransferred; // ProgressEventArgs可以获取到
                    try
                    {
                        httpReceiveProgress?.Invoke(e);
                    }
                    catch { }
                };

                // Values below 3 seconds are raised to 3 and written back into the field, so later
                // calls keep the raised value.
                if (timeout < 3) timeout = 3;
                using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(timeout) };

                // GetAsync with only a token completes after the whole body is buffered, so the
                // loop below watches the body arriving and the later stream read comes from that
                // buffer.
                using var task = client.GetAsync(requestUri, cancelToken);
                int check = 0;
                long oldVal = 0;
                int checkCount = 0;

                //检查任务状态 约每1.4秒检查一次进度 连续27次都没有变化则取消任务
                while (!task.IsCompleted)
                {
                    // The loop blocks the thread instead of awaiting: 36 ms per pass, and the
                    // counter wraps every 38 passes, so progress is checked about every 1.37 s (36
                    // × 38 = 1368 ms).
                    Thread.Sleep(36);
                    check = (check + 1) % 38;
                    if (check != 0 || handler == null) continue;

                    // Any change in the byte count resets the stall counter; 27 unchanged checks
                    // in a row, about 37 s (27 × 1.368 s), trigger cancellation. Before the first
                    // byte the count stays at zero, so a server that takes that long to start
                    // sending is cancelled too.
                    if (oldVal != total_bytesTransferred)
                    {
                        oldVal = total_bytesTransferred;
                        checkCount = 0;
                    }
                    else if (++checkCount > 26)
                    {
                        checkCount = 0;
                        // Cancelling the shared source ends the pending GetAsync as cancelled, and
                        // the loop exits once the task completes.
                        cancellationTokenSource.Cancel(); // with cancellation token
                    }
                }

                // 检查任务是否出现异常
                if (task.IsFaulted || task.IsCanceled)
                {
                    // A faulted task rethrows its AggregateException; a cancelled one, including a
                    // stall cancel, has no Exception and surfaces as TaskCanceledException.
                    if (task.Exception != null) throw task.Exception;//! 这里捕获可恢复的异常
                    else throw new TaskCanceledException();
                }

                // Result does not block because the loop only exits once the task has completed.
                HttpResponseMessage response = task.Result;//获取返回值

                //! 判断返回类型
                if (response.Content.Headers.ContentType?.MediaType.Equals("application/octet-stream",StringComparison.CurrentCultureIgnoreCase) != true) throw new Exception("数据不符合文件下载请求");

                //取回的文件名
                string filename_ret = null;

                // Only the first non-null Content-Disposition value is parsed; its parameters are
                // split on ';' and the first starting with 'filename=' wins, so 'filename*=' forms
                // are not matched.
                var content_disposition = response.Content.Headers.Where(a => a.Key == "Content-Disposition").Select(a => a.Value).FirstOrDefault();
                if (content_disposition != null)
                {
                    var filevals = content_disposition.Where(a => a != null).FirstOrDefault()?.Split(';');
                    if (filevals != null)
                    {
                        for (int i = 0; i < filevals.Length; i++)
                        {
                            filevals[i] = filevals[i].Trim();
                            if (filevals[i].StartsWith("filename="))
                            {
                                // The value loses its quotes, is percent-decoded, then split on
                                // both slash kinds keeping the last segment, so "a%2Fb.pdf" yields
                                // b.pdf and only that segment is appended to the download folder.
                                var filetmp = Uri.UnescapeDataString(filevals[i].Substring(9).Trim('"')).Split(['/', '\\'], StringSplitOptions.RemoveEmptyEntries);
                                if (filetmp == null || filetmp.Length == 0) break;
                                var filetmpName = filetmp[filetmp.Length-1];
                                // A last segment of '.' or '..' leaves filename_ret null, so the
                                // temporary file's path is returned instead.
                                if (filetmpName == "." || filetmpName == "..") break;
                                filename_ret = path + filetmpName;
                                break;
                            }
                        }
                    }
                }


                //准备写入的文件名
                var filename = CPublic.GetTempFileName(path, "读取http资源文件中", ".tmp", true);

                // The body is written to a temporary file in the download folder first and only
                // renamed to the server's name after copying finishes.
                using var stream = await response.Content.ReadAsStreamAsync();
                using var fileIO = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                // The shared token still applies to the copy, which uses an 81,920-byte buffer.
                await stream.CopyToAsync(fileIO,81_920, cancelToken);
                // The handle is closed before the rename below, since the stream was opened
                // without delete sharing.
                fileIO.Close();
                //返回值赋值为本地文件名，若“返回的header”含有filename文件名，则使用该文件名
                if (filename_ret == null)
                {
                    // Without a usable header name the caller gets the temporary file's path
                    // itself.
                    filename_ret = filename;
                }
                else  //当下载目录存在相同的文件时，将在文件名加上 (流水号)。LINE (2).exe
                {
                    // On a clash a counter is inserted before the extension and raised until free:
                    // with report.pdf and report (1).pdf present, the result is report (2).pdf.
                    if (File.Exists(filename_ret))
                    {
                        var tfilename = Path.GetFileNameWithoutExtension(filename_ret);
                        var tfileextension = Path.GetExtension(filename_ret);
                        int i = 0;
                        do
                        {
                            filename_ret = string.Format("{0}{1} ({2}){3}", path, tfilename, ++i, tfileextension);
                        } while (File.Exists(filename_ret));
                    }
                    File.Move(filename, filename_ret);
                }

                return filename_ret;
            }
            finally
            {
                // The handler is disposed even when validation or the transfer throws.
                handler?.Dispose();
            }
        }
        #endregion

        #region UTV2 调用设备搜索
        /// <summary>
        /// UTV2的HTTP搜索设备
        /// </summary>
        /// <param name="request">请求介质</param>
        /// <returns></returns>
        public async Task<CTaskData> httpUTV2DeviceSearch(CRequest request)
        {
            // Payloads that are not CTouMChSh get an error result instead of an exception; null
            // Root and AddrParams become empty strings so the checks and formatting below can use
            // them.
            if (!(request.MessageData is CTouMChSh messageData)) return new CTaskData { Request = request, Status = CTaskData.STATUS_ERROR, Data = "缺少有效的数据" };
            if(messageData.Root == null) messageData.Root = string.Empty;
            if (messageData.AddrParams == null) messageData.AddrParams = string.Empty;
            string TempRoot = string.Empty;
            // Root picks the base three ways: empty uses the server config's RootURI, text without
            // '://' is read as a configuration key, and anything else is used as an absolute base.
            if (messageData.Root.Length == 0) TempRoot = _URIServerConfig.RootURI;
            else if (messageData.Root.IndexOf("://") == -1) //配置文件读取
            {
                TempRoot = gPublic.gConfig.GetValue(messageData.Root);//取配置文件配置
            }
            else
            {
                TempRoot = messageData.Root;
            }

            // The three parts are joined with no separator added, so any '/' or '?' must already
            // be inside Root, Addr or AddrParams.
            var requestUri = string.Format("{0}{1}{2}", TempRoot, messageData.Addr, messageData.AddrParams);

            // PostAsync sends messageData.Data to the built URI and returns the response text,
            // which is echoed to the console before parsing.
            var ret = await PostAsync(request,requestUri, messageData.Data);
            Console.WriteLine(ret);
            //json二次解析
            var tmpJsonData = JsonSerializer.Deserialize<MsgData>(ret);
            // A code other than 200 becomes an error result carrying the envelope's msg.
            if (tmpJsonData.code != 200)
            {
                return new CTaskData { Request = request, Status = CTaskData.STATUS_ERROR, Data = tmpJsonData.msg };
            }
            
            // On success the request's own message data is changed in place: its Data is replaced
            // by the envelope's data, and that same object is returned.
            messageData.Data = tmpJsonData.data;   

            return new CTaskData { Request = request, Status = CTaskData.STATUS_COMPLETED, Data = messageData };
        }
        #endregion

        #region POST操作
        /// <summary>
        /// HTTP POST 操作
        /// </summary>
        /// <param name="request">请求介质</param>
        /// <returns></returns>
        public async Task<CTaskData> httpPostAsync(CRequest request)
        {
            // Same flow as the device search above, except that a configuration key is read with
            // an empty-string default.
            string TempRoot = string.Empty;
            if (!(request.MessageData is CTouMChSh messageData)) return new CTaskData { Request = request, Status = CTaskData.STATUS_ERROR, Data = "缺少有效的数据" };

            //数据有效性检查
            if (messageData.Root == null) messageData.Root = string.Empty;
            if (messageData.AddrParams == null) messageData.AddrParams = string.Empty;

            if (messageData.Root.Length == 0) TempRoot = _URIServerConfig.RootURI;
            else if (messageData.Root.IndexOf("://") == -1) //配置文件读取
            {
                TempRoot = gPublic.gConfig.GetValue(messageData.Root,"");//取配置文件配置
            }
            else
            {
                TempRoot = messageData.Root;
            }
            var requestUri = string.Format("{0}{1}{2}", TempRoot, messageData.Addr, messageData.AddrParams);

            var ret = await PostAsync(request,requestUri, messageData.Data);
            Console.WriteLine(ret);
            //json二次解析
            var tmpJsonData = JsonSerializer.Deserialize<MsgData>(ret);
            if (tmpJsonData.code != 200)
            {
                return new CTaskData { Request = request, Status = CTaskData.STATUS_ERROR, Data = tmpJsonData.msg };
            }

            // Mutates the request's message data, so callers holding the request see the unwrapped
            // data.
            messageData.Data = tmpJsonData.data;

            return new CTaskData { Request = request, Status = CTaskData.STATUS_COMPLETED, Data = messageData };
        }
        #endregion

        #region 文件下载

        /// <summary>
        /// 文件下载操作
        /// </summary>
        /// <param name="request">请求内容，其取消源用于超时取消</param>
        /// <param name="requestUri">下载的url</param>
        /// <param name="filename">保存的文件名</param>
        /// <param name="isChangedExt">是否按返回的文件名修正扩展名</param>
        /// <param name="handler">http消息处理器，可留空</param>
        /// <param name="cancellationToken">处理取消请求</param>
        public async Task<CTaskData> DownloadFileAsync(CRequest request, string requestUri, string filename, bool isChangedExt = false, HttpMessageHandler handler = null, CancellationToken cancellationToken = default)
        {
            // Progress tracking, and with it stall detection, is set up only when the request
            // carries a cancellation source; otherwise the loop below just waits for completion.
            ProgressMessageHandler? progressHandler = null;
            bool needDisposeHandler = false;
            long total_bytesTransferred = 0;//总下载字节数
            EventHandler<HttpProgressEventArgs> progressCallback = (sender, e) => {
                // 获取已接收的数据量
                total_bytesTransferred = e.BytesTransferred; // ProgressEventArgs可以获取到
            };
            // A caller's handler that is not a ProgressMessageHandler is used as is but gives no
            // progress, so no stall cancel happens; a caller's ProgressMessageHandler is
            // subscribed and unsubscribed but not disposed.
            if (request != null && request.CancellationTokenSource!=null)
            {
                // 处理传输进度 没有进度则注册新的
                if (handler == null)
                {
                    // 创建了ProgressMessageHandler则需要手动释放资源
                    progressHandler = new ProgressMessageHandler(new HttpClientHandler());
                    handler = progressHandler;
                    // Only a handler created here is disposed after the wait loop.
                    needDisposeHandler = true;
                }
                else if(handler is ProgressMessageHandler)
                {
                    progressHandler = handler as ProgressMessageHandler;
                }

                if (progressHandler != null)
                {
                    progressHandler.HttpReceiveProgress += progressCallback;
                }
            }

            
            // MakeHttpClient also yields a uuid, which is needed later to decode an error body.
            using var httpclient = MakeHttpClient(handler, out string uuid, true);

            // 取消时可分为两种情况：主动取消和超时取消
            using var task = httpclient.GetAsync(requestUri, cancellationToken);

            // isTimeout separates a stall cancel, reported as an error result, from a caller
            // cancel or fault, which is rethrown.
            bool isTimeout = false;
            int check = 0;
            long oldVal = 0;
            int checkCount = 0;

            //检查任务状态 约每1.4秒检查一次进度 连续27次都没有变化则取消任务
            while (!task.IsCompleted)
            {
                // Same timing as GetFileAsync: a check about every 1.37 s, and cancellation after
                // 27 unchanged checks, roughly 37 s without new bytes.
                Thread.Sleep(36);
                check = (check + 1) % 38;
                if (!(check == 0 && progressHandler != null)) continue;

                if (oldVal != total_bytesTransferred)
                {
                    oldVal = total_bytesTransferred;
                    checkCount = 0;
                }
                else if (++checkCount > 26)
                {
                    checkCount = 0;
                    isTimeout = true;
                    // Cancelling the request's source also signals any other code holding that
                    // request's token.
                    request.CancellationTokenSource.Cancel();
                    // The client's pending GET is cancelled as well, since it may run on another token.
                    httpclient.CancelPendingRequests();
                }
            }

            // 注销进度回调
            if (progressHandler != null)
            {
                // The callback is removed before the response is read, so a caller-owned handler
                // stops updating this method's counter.
                progressHandler.HttpReceiveProgress -= progressCallback;
                if (needDisposeHandler) progressHandler.Dispose();
            }


            // 检查任务是否出现异常
            if (task.IsFaulted || task.IsCanceled)
            {
                // Unlike GetFileAsync, a stall returns an error result rather than throwing.
                if (isTimeout) return new CTaskData { Request = request, Status = CTaskData.STATUS_ERROR, Data = "下载超时，已取消" };
                if (task.Exception != null) throw task.Exception;//! 这里捕获可恢复的异常
                else throw new TaskCanceledException();
            }

            // Result is already available because the loop exits only on completion.
            HttpResponseMessage response = task.Result;//获取返回值

            //! 判断返回类型
            // An error status is the server's message too, whatever its content type.
            if (!response.IsSuccessStatusCode || response.Content.Headers.ContentType?.MediaType.Equals("text/html", StringComparison.CurrentCultureIgnoreCase) == true)
            {
                //json二次解析
                var ret = await response.Content.ReadAsStringAsync();
                // The body is passed through DecodeHttpResultJson with this client's uuid before
                // being read as a Msg, whose msg becomes the error text.
                ret = DecodeHttpResultJson(request, ret, uuid);
                var tmpJsonData = JsonSerializer.Deserialize<Msg>(ret);

                return new CTaskData { Request = request, Status = CTaskData.STATUS_ERROR, Data = tmpJsonData.msg };
            }

            #region 处理数据扩展 
            // Extension correction runs only when requested, and it changes only the extension,
            // never the rest of the target name.
            if (isChangedExt)
            {
                //根据返回内容获取后缀 
                var content_disposition = response.Content.Headers.Where(a => a.Key == "Content-Disposition").Select(a => a.Value).FirstOrDefault();
                if (content_disposition != null)
                {
                    var filevals = content_disposition.Where(a => a != null).FirstOrDefault()?.Split(';');
                    if (filevals != null)
                    {
                        for (int i = 0; i < filevals.Length; i++)
                        {
                            // Each parameter is trimmed and a closing quote removed, so the
                            // extension taken below carries no trailing quote.
                            filevals[i] = filevals[i].Trim().TrimEnd('"');
                            if (filevals[i].StartsWith("filename="))//返回的数据流包含文件格式
                            {
                                //获取请求的文件扩展名
                                var fileExtpos = filevals[i].LastIndexOf('.');
                                // The received extension is everything from the last '.' of the
                                // parameter; no dot or a trailing dot leaves the name unchanged,
                                // and the target must itself have an extension to replace.
                                if (fileExtpos == -1 || fileExtpos + 1 >= filevals[i].Length) break;

                                var fileExt = Path.GetExtension(filename);
                                if (string.IsNullOrEmpty(fileExt)) break;

                                //取出返回的文件扩展名
                                var receivedExt = filevals[i].Substring(fileExtpos);
                                // An extension containing a slash is ignored, as is one equal to
                                // the current extension ignoring case.
                                if (receivedExt.IndexOfAny(['/', '\\']) >= 0) break;

                                // Example: target out\to.doc with filename="to.docx" gives
                                // receivedExt .docx, so the new target becomes out\to.docx.
                                if (fileExt.Equals(receivedExt, StringComparison.CurrentCultureIgnoreCase)) break;


                                //根据不相等的值值再次修改获取到的文件名 :toxxxx.doc >> toxxxx.docx
                                //将自动改正的文件改正
                                var correctedFileName = filename.Substring(0, (filename.Length - fileExt.Length)) + receivedExt;

                                //重名检查
                                if (File.Exists(correctedFileName)) break;

                                //文件已存在则先改名，改名成功后使用新文件名
                                if (File.Exists(filename))
                                {
                                    try
                                    {
                                        // An existing file at the old name is renamed first; if
                                        // the corrected name is already taken or the rename fails,
                                        // the original name is kept.
                                        File.Move(filename, correctedFileName);
                                        filename = correctedFileName;
                                    }
                                    catch
                                    {
                                        //改名失败则保留原文件名
                                        break;
                                    }
                                }
                                else //不修改文件名，可以此后缀文件名为准。
                                {
                                    // When nothing exists at the old name yet, only the target
                                    // changes and the body is written straight to the corrected
                                    // name.
                                    filename = correctedFileName;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            #endregion

            // The body is already buffered by GetAsync, so this copy reads from memory, governed
            // by cancellationToken rather than the request's source.
            using var stream = await response.Content.ReadAsStreamAsync();
            // Create truncates, so a longer file already at this name keeps none of its
            // trailing bytes beyond the new content.
            using var fileIO = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            await stream.CopyToAsync(fileIO, 81_920, cancellationToken);


            // On success Data holds the path actually written, which may differ from the filename
            // passed in.
            return new CTaskData { Request = request, Status = CTaskData.STATUS_COMPLETED, Data = filename };
        }
        #endregion
    }
}
