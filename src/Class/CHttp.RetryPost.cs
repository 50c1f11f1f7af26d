/*
 * Sends encrypted JSON POST requests to the server and retries failed attempts up to MaxAsyncTry
 * times. Each attempt builds a new client through MakeHttpClient, which also returns the key used
 * to encrypt the payload with CAES. The payload is then wrapped as {"data": ...}. PostAsync
 * decodes a text reply with that key and can move later attempts to the next root URI. The other
 * two methods run on the thread pool, honor the request's cancellation token, and store the reply
 * on the request (Hid or BackData) before GetSuccessData builds the result.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.Json.Serialization;
using My.General;
using My;
using System.IO.Compression;
using Microsoft;
using System.Diagnostics.PerformanceData;
using System.Diagnostics.Tracing;
using CloudBiddingFileTool.Class;


#nullable enable

namespace CloudBiddingFileTool.Class
{
    partial class CHttp : IDisposable
    {
        #region   实例方法

        /// <summary>
        /// An attempt that faults is retried until the last one, which rethrows. A cancelled task
        /// throws at once, and an empty reply is retried while attempts remain.
        /// </summary>
        async Task<string?> PostAsync(
            string requestUri,
            object? data,
            CRequest request)
        {
            string key = string.Empty;
            string result = string.Empty;
            for (int i = 1; i <= MaxAsyncTry; i++)
            {
                // The key is overwritten on every attempt, so the decode after the loop uses the
                // key of the client whose reply was read last.
                using var http = MakeHttpClient(null, out key);

                // String data is encrypted as is, while a null object is sent as an empty JSON
                // object.
                var req = CAES.Encry(data is string ? data.ToString() : JsonSerializer.Serialize(data ?? new { }, CMessage.JSO), key);
                using var httpResponse = http.PostAsync(requestUri, new StringContent(JsonSerializer.Serialize(new { data = req }, CMessage.JSO), Encoding.UTF8, CPublic.AppJsonType));

                // The wait blocks this thread in 36 ms steps instead of awaiting, and no
                // cancellation token is passed to this request.
                while (!httpResponse.IsCompleted)
                    Thread.Sleep(36);

                if (httpResponse.IsFaulted)
                {
                    // On the final attempt the task's exception is rethrown instead of being
                    // logged and retried.
                    if (i == MaxAsyncTry)
                        throw httpResponse.Exception!;

                    bool NeedReplace = false;
                    string error = string.Empty;
                    // The walk goes down the whole inner-exception chain. If any level asks for
                    // the next root, the URI is switched, and the messages of every level are
                    // joined for the log.
                    for (Exception? ex = httpResponse.Exception; ex is not null; ex = ex.InnerException)
                    {
                        if (_URIServerConfig.RequestUseNextPathRoot(ex))
                            NeedReplace = true;
                        error += ex.Message;
                    }

                    var pos = requestUri.SeekChar('/', 3);
                    // When pos is -1 the sub-path is empty, so the retry is logged without a path
                    // and the URI is not rebuilt.
                    var subURI = pos == -1 ? string.Empty : requestUri.Substring(pos + 1);
                    _log.WriteLog(ELogType.Retry, $"尝试请求数据出错第{i}次：{subURI}，{error}");

                    // The sub-path is kept and appended to the root URI now current in
                    // _URIServerConfig.
                    if (NeedReplace && subURI.Length > 0)
                        requestUri = _URIServerConfig.RootURI + subURI;

                    Thread.Sleep(800);

                    continue;
                }

                if (httpResponse.IsCanceled)
                {
                    throw new Exception("异步请求被用户中断了。");
                }

                result = await httpResponse.Result.Content.ReadAsStringAsync();
                SetServerDateTime(httpResponse.Result);

                // An empty body on the last attempt is not retried and goes on to
                // DecodeHttpResultJson as an empty string.
                if (string.IsNullOrEmpty(result) && i < MaxAsyncTry)
                {
                    var pos = requestUri.SeekChar('/', 3);
                    var subURI = pos == -1 ? string.Empty : requestUri.Substring(pos + 1);
                    _log.WriteLog(ELogType.Retry, $"尝试请求数据无结果第{i}次：{subURI}");
                    Thread.Sleep(800);

                    continue;
                }

                break;
            }


            return DecodeHttpResultJson(request, result, key);
        }

        public async Task<CTaskData?> WriteBiddingDragOriginal(CRequest request)
            => await Task.Run(async () =>
            {
                // A token source is created when missing, so the post and the read can be
                // cancelled through the request.
                if (request.CancellationTokenSource is null)
                    request.CancellationTokenSource = new();
                var cancellationToken = request.CancellationTokenSource.Token;
                string key = string.Empty;
                for (int i = 1; i <= MaxAsyncTry; i++)
                {
                    using var http = MakeHttpClient(cancellationToken, out key);

#pragma warning disable CS0168 // 声明了变量，但从不使用该变量
                    try
                    {
                        // Hid is cleared before each attempt, so an attempt that fails before
                        // parsing leaves it empty.
                        request.Hid = string.Empty;
                        var dataJson = CAES.Encry(request.SendData is string ? request.SendData.ToString() : JsonSerializer.Serialize(request.SendData, CMessage.JSO), key);
                        string reqJso = string.Format("{{\"data\":\"{0}\"}}", dataJson);
                        using var content = new StringContent(reqJso, Encoding.UTF8, CPublic.AppJsonType);
                        using var httpResponse = await http.PostAsync(request.RequestURI, content, cancellationToken);

#pragma warning disable IDE0063 // 使用简单的 "using" 语句
                        using (var Responsestream = await httpResponse.Content.ReadAsStreamAsync())
#pragma warning restore IDE0063 // 使用简单的 "using" 语句
                        {
                            // JsonElement.GetProperty matches names case-sensitively. The gzip
                            // branch reads "Hid" and the plain branch reads "hid", so each expects
                            // its own casing from the server.
                            if (request.RequestMethord is ERequestMethord.POST_GZipUpload)
                            {
                                if (Responsestream is not null)
                                {
                                    using (var gzipStream = new GZipStream(Responsestream, CompressionMode.Decompress))
                                    {
                                        using var reader = new StreamReader(gzipStream);
                                        var reqjsons = await reader.ReadToEndAsync();
                                        dynamic? obj = JsonSerializer.Deserialize<dynamic>(reqjsons);
                                        request.Hid = GetSuccessJObjEntity(obj, DATA)?.GetProperty("Hid").ToString() ?? string.Empty;
                                    }
                                }
                            }
                            else
                            {
                                using (var reader = new StreamReader(Responsestream))
                                {
                                    var ret = await reader.ReadToEndAsync();
                                    dynamic? obj = JsonSerializer.Deserialize<dynamic>(ret);
                                    request.Hid = GetSuccessJObjEntity(obj, DATA)?.GetProperty("hid").ToString() ?? string.Empty;
                                }
                            }
                        }
                        // The loop stops only after a reply has been parsed. Any exception above
                        // is dropped and the next attempt starts.
                        break;
                    }
                    catch (Exception ex)
                    {
                    }
#pragma warning restore CS0168 // 声明了变量，但从不使用该变量
                }
                // GetSuccessData runs whether or not an attempt succeeded, so after all attempts
                // fail it sees an empty Hid.
                return GetSuccessData(request);
            });

        /// <summary>
        /// Posts the download request and stores a copy of the response body on the request as BackData.
        /// </summary>
        public async Task<CTaskData?> OutSideBiddingtenderInformationDownload(CRequest request)
            => await Task.Run(async () =>
            {
                if (request.CancellationTokenSource is null)
                    request.CancellationTokenSource = new();
                var cancellationToken = request.CancellationTokenSource.Token;
                string key = string.Empty;
                for (int i = 1; i <= MaxAsyncTry; i++)
                {
                    using var http = MakeHttpClient(cancellationToken, out key);

#pragma warning disable CS0168 // 声明了变量，但从不使用该变量
                    try
                    {
                        var dataJson = CAES.Encry(request.SendData is string ? request.SendData.ToString() : JsonSerializer.Serialize(request.SendData, CMessage.JSO), key);
                        string reqJso = string.Format("{{\"data\":\"{0}\"}}", dataJson);
                        using var content = new StringContent(reqJso, Encoding.UTF8, CPublic.AppJsonType);
                        using var httpResponse = await http.PostAsync(request.RequestURI, content, cancellationToken);
                        using Stream stream = await httpResponse.Content.ReadAsStreamAsync();

                        // The stream is disposed when this block ends, so whoever reads BackData
                        // later reads a copy of the body in memory.
                        request.BackData = new MemoryStream();
                        // The body is copied in 81920-byte blocks, and the copy stops if the token
                        // is cancelled.
                        await stream.CopyToAsync(request.BackData, 81920, cancellationToken);
                        // The stream is rewound so that readers of BackData start at the first
                        // byte.
                        request.BackData.Position = 0;

                        break;
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and the loop retries, and a new attempt replaces
                        // BackData with a fresh stream.
                        _log.WriteLog(ex);
                    }
#pragma warning restore CS0168 // 声明了变量，但从不使用该变量
                }

                // This is reached after success or after every attempt has failed, and in the
                // latter case BackData holds whatever the last attempt left.
                return GetSuccessData(request);
            });

    

        #endregion 实例方法
    }
}
