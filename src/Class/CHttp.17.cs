using System;
using System.Threading;
using System.Threading.Tasks;

namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {
        /// <summary>
        /// Each method runs its request on a thread-pool task and always completes with a CTaskData
        /// rather than throwing; an unknown method gives the error message instead of a request.
        /// </summary>
        private async Task<CTaskData> RequestAsync(CRequest request)
        {
            CTaskData result = await Task.Run(async delegate
            {
                CTaskData cTaskData = new CTaskData();
                try
                {
                    // Method matching ignores case; a null method gives null and falls through to
                    // the error message.
                    string method = request._Method?.ToString()?.ToLower();
                    if (method == "get")
                    {
                        return HttpTool.Get(request.URL);
                    }
                    if (method == "post")
                    {
                        return HttpTool.HttpPost(request.URL, request.Data);
                    }
                    cTaskData.Message = "错误的方法";
                    return cTaskData;
                }
                catch (Exception ex)
                {
                    // Unlike most methods here, this one copies the exception text into Message.
                    cTaskData.Message = ex.Message;
                    return cTaskData;
                }
            });
            return result;
        }

        public async Task<CTaskData> DownloadWithProgressAsync(CRequest request)
        {
            CRequest cRequest = request;
            // A token source is created when the caller supplied none, so the token captured below
            // and the one passed to the transfer are the same.
            if (cRequest.CancellationTokenSource == null)
            {
                cRequest.CancellationTokenSource = new CancellationTokenSource();
            }
            CancellationToken cancellationToken = request.CancellationTokenSource.Token;
            CTaskData result = await Task.Run(async delegate
            {
                CTaskData cTaskData = new CTaskData();
                try
                {
                    cTaskData.Message = null;
                    string text = request.Url.Trim();
                    // Contains rather than StartsWith is used here, so a scheme string anywhere in
                    // the text, such as in a query, also leaves the prefix off.
                    if (!text.Contains("https://") && !text.Contains("http://") && !text.Contains("proxy://"))
                    {
                        text = "http://" + text;
                    }
                    // The normalized address goes to ToIP and the request is sent to it; Url
                    // itself is left as given.
                    request.ToIP = text;
                    string method = request._Method?.ToString()?.ToLower();
                    if (method == "get")
                    {
                        cTaskData = HttpTool.Get(request.ToIP, null, request.Headers, request.UA, request.Cookies, async delegate(CTaskData info)
                        {
                            // Returning false from this callback is the only signal given to the
                            // transfer to stop once cancellation is requested.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return false;
                            }
                            if (info != null && info.PersentProgress > 0.0)
                            {
                                double persentProgress = info.PersentProgress;
                                info.TaskIndex = ((request.ReceiveData != null) ? request.ReceiveData.TaskIndex : 0);
                                // More than one thread marks the update for syncing by small
                                // windows.
                                info.SyncBySmallWindows = request.ThreadsCount > 1;
                                info.TotalBytes = request.FileTotalBytes;
                                // With one thread the reported file length becomes the total for
                                // the request, and FileTotalBytes is overwritten on every
                                // callback; with several threads the total preset on the request
                                // is kept.
                                if (request.ThreadsCount <= 1)
                                {
                                    request.FileTotalBytes = info.FileLength;
                                    info.TotalBytes = info.FileLength;
                                }
                                if (info.TotalBytes > 0)
                                {
                                    // Progress is received bytes over total, e.g. 512 of 2048
                                    // bytes gives 0.25.
                                    double num = (double)info.ReceivedBytes / (double)info.TotalBytes;
                                    // persentProgress was read after the outer check required it
                                    // to be above zero, so this branch is not reached through that
                                    // path.
                                    if (persentProgress == 0.0)
                                    {
                                        info.PersentProgress = num;
                                        info.Speed = 0.0;
                                    }
                                    else
                                    {
                                        // When the transfer layer already reported a fraction, the
                                        // byte ratio is divided by it and capped at 1.0, so a
                                        // ratio of 0.3 against a reported 0.6 gives 0.5.
                                        num = ((!(num > 0.0)) ? 0.0 : (num / persentProgress));
                                        info.PersentProgress = ((!(num > 1.0)) ? num : 1.0);
                                    }
                                }
                                else
                                {
                                    // An unknown or zero total resets progress to zero, which
                                    // keeps a division by zero out of the ratio above.
                                    info.PersentProgress = 0.0;
                                }
                            }
                            if (OnTaskProgressChanged != null)
                            {
                                await OnTaskProgressChanged(info);
                            }
                            return true;
                        }, request.toFile, taskProgressChanged, 0, 0, request.CancellationTokenSource, request.ReceiveData);
                    }
                    else if (method == "post")
                    {
                        cTaskData = HttpTool.HttpPost(request.ToIP, request.Data, request.UA, request.Cookies, async delegate(CTaskData info)
                        {
                            // For POST, a cancellation seen after progress has started still
                            // returns true, so the callback does not stop the transfer.
                            if (info.PersentProgress > 0.0 && cancellationToken.IsCancellationRequested)
                            {
                                return true;
                            }
                            if (info != null && info.PersentProgress > 0.0)
                            {
                                // POST reports no partial progress; any positive report is shown
                                // as complete.
                                info.PersentProgress = 1.0;
                                if (OnTaskProgressChanged != null)
                                {
                                    await OnTaskProgressChanged(info);
                                }
                            }
                            return true;
                        }, request.ReceiveData);
                    }
                    else
                    {
                        cTaskData.Message = "错误的方法";
                    }
                    return cTaskData;
                }
                catch (Exception)
                {
                    return cTaskData;
                }
            });
            return result;
        }

        public async Task<CTaskData> RequestWithUserAgentAsync(CRequest request)
        {
            CTaskData result = await Task.Run(async delegate
            {
                CTaskData cTaskData = new CTaskData();
                try
                {
                    string method = request._Method?.ToString()?.ToLower();
                    if (method == "get")
                    {
                        return HttpTool.Get(request.URL, null, request.Headers, request._UserAgent);
                    }
                    if (method == "post")
                    {
                        return HttpTool.HttpPost(request.URL, request.Data, request._UserAgent);
                    }
                    cTaskData.Message = "错误的方法";
                    return cTaskData;
                }
                catch (Exception)
                {
                    return cTaskData;
                }
            });
            return result;
        }

        public async Task<CTaskData> GetFileAsync(CRequest request)
        {
            CTaskData result = await Task.Run(async delegate
            {
                CTaskData cTaskData = new CTaskData();
                try
                {
                    cTaskData.Message = null;
                    string method = request._Method?.ToString()?.ToLower();
                    if (method == "get")
                    {
                        cTaskData = HttpTool.Get(request.URL, null, request.Headers, request.UA, request.Cookies, null, request.toFile, taskProgressChanged, 0, 0, null, request.ReceiveData);
                        // ToELSBGetFile is applied to the GET result only; the POST branch returns
                        // without it.
                        cTaskData.ToELSBGetFile(request);
                        return cTaskData;
                    }
                    if (method == "post")
                    {
                        return HttpTool.HttpPost(request.URL, request.Data, request.UA);
                    }
                    cTaskData.Message = "错误的方法";
                    return cTaskData;
                }
                catch (Exception)
                {
                    return cTaskData;
                }
            });
            return result;
        }

        public async Task<CTaskData> FetchFileAsync(CRequest request)
        {
            CTaskData result = await Task.Run(async delegate
            {
                CTaskData cTaskData = new CTaskData();
                try
                {
                    cTaskData.Message = null;
                    string text = request.Url.Trim();
                    // Unlike the progress download, only a leading scheme counts here, and the
                    // normalized address is written back to Url.
                    if (!text.StartsWith("https://") && !text.StartsWith("http://") && !text.StartsWith("proxy://"))
                    {
                        text = "http://" + text;
                    }
                    request.Url = text;
                    string method = request._Method?.ToString()?.ToLower();
                    if (method == "get")
                    {
                        // The GET passes no user agent, even though the POST branch below sends
                        // request.UA.
                        cTaskData = HttpTool.Get(text, null, request.Headers, null, request.Cookies, null, request.toFile, taskProgressChanged);
                    }
                    else if (method == "post")
                    {
                        cTaskData = HttpTool.HttpPost(text, request.Data, request.UA, request.Cookies, null, delegate(CTaskData info)
                        {
                            if (info != null && info.PersentProgress > 0.0)
                            {
                                info.PersentProgress = 1.0;
                            }
                            return true;
                        });
                    }
                    else
                    {
                        cTaskData.Message = "错误的方法";
                    }
                    // ToELSBGetFile runs for every method, including after an unknown-method
                    // message.
                    cTaskData.ToELSBGetFile(request);
                    return cTaskData;
                }
                catch (Exception)
                {
                    return cTaskData;
                }
            });
            return result;
        }

        public async Task<CTaskData> RequestByIPAsync(CRequest request)
        {
            CTaskData result = await Task.Run(async delegate
            {
                CTaskData cTaskData = new CTaskData();
                try
                {
                    // GetUrlByIP builds the address; the request is not given cookies and the GET
                    // carries the request's token source for cancellation.
                    string urlByIP = request.GetUrlByIP();
                    string method = request._Method?.ToString()?.ToLower();
                    if (method == "get")
                    {
                        return HttpTool.Get(urlByIP, null, request.Headers, request._UserAgent, null, null, request.toFile, taskProgressChanged, 0, 0, request.CancellationTokenSource);
                    }
                    if (method == "post")
                    {
                        // POST results go through the request's own CallBack_OnData.
                        return HttpTool.HttpPost(urlByIP, request.Data, request._UserAgent, null, null, request.CallBack_OnData, request.ReceiveData);
                    }
                    cTaskData.Message = "错误的方法";
                    return cTaskData;
                }
                catch (Exception)
                {
                    return cTaskData;
                }
            });
            return result;
        }

        public async Task<CTaskData> RequestByEntryAsync(CRequest request)
        {
            CTaskData result = await Task.Run(async delegate
            {
                CTaskData cTaskData = new CTaskData();
                try
                {
                    // GetUrlByEntry supplies the address; the POST sends only the body, without
                    // user agent or cookies.
                    string urlByEntry = request.GetUrlByEntry();
                    string method = request._Method?.ToString()?.ToLower();
                    if (method == "get")
                    {
                        return HttpTool.Get(urlByEntry, null, request.Headers, request.UA, request.Cookies);
                    }
                    if (method == "post")
                    {
                        return HttpTool.HttpPost(urlByEntry, request.Data);
                    }
                    cTaskData.Message = "错误的方法";
                    return cTaskData;
                }
                catch (Exception ex)
                {
                    cTaskData.Message = ex.Message;
                    return cTaskData;
                }
            });
            return result;
        }
    }
}
