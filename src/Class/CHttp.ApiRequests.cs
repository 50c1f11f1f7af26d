/*
 * Sends HTTP requests to the tool's API and wraps each outcome in a CTaskData, and defines the
 * request shapes those calls use. Every method creates its own HttpClient, runs on the thread pool
 * through Task.Run, and disposes the client in finally. The GET-style calls first pass a global
 * gate on CPublicData.gmk and raise HInvokeServer. They raise HInvokeSucceeded only after a
 * successful status, then publish the pair to ItemDS. POST and PUT skip the gate and the status
 * check, the *String variants also read the response body into Data, and cancellation becomes a
 * CTaskData with null Data rather than an exception in every method.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using static CloudBiddingFileTool.Class.CLog;

namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {
        /// <summary>
        /// 执行 API 请求
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <returns>任务数据，包含响应和可选的错误信息</returns>
        /// <exception cref="ArgumentException">当参数无效时抛出</exception>
        /// <exception cref="HttpRequestException">当网络异常时抛出</exception>
        /// <exception cref="Exception">当系统异常时抛出</exception>
        public async Task<CTaskData> HttpGet(CApiRequest request)
        {
            // Task.Run moves the whole request, including the setup and logging, onto a
            // thread-pool thread; awaiting it here passes any exception the lambda throws on to
            // the caller, such as the ArgumentException from the gate below.
            return await Task.Run(async () =>
            {
                // 确保 CancellationToken 存在（用于取消操作）
                if (request.CancellationTokenSource == null)
                    request.CancellationTokenSource = new CancellationTokenSource();
                
                // If the caller supplies a source, cancelling it aborts the GET or DELETE and ends
                // in one of the cancellation handlers below.
                var cancellationToken = request.CancellationTokenSource.Token;
                
                (long, long) HttpStatusV = (0, 0); HInvokeServer++;
                // HInvokeServer was raised just above, before any check, so a request that the
                // gate or the URL test rejects still adds to the total; HttpStatusV stays (0, 0)
                // unless the GET succeeds.
                CLog.AddLog("Get请求API；令牌：***");
                CLog.AddLog("=====请求 API 开始=====");
                // A new client for each call; the finally block disposes it on every exit path,
                // including thrown exceptions.
                var httpClient = new System.Net.Http.HttpClient();
                // The two catch handlers below turn cancellation into a normal result; any other
                // exception leaves this try, runs finally, and faults the returned task.
                try
                {
                    // 这是全局判断，重要。
                    if ((CPublicData.gmk == null || !CPublicData.gmk.gol) && request.Url != APIDefine.Api_DataSwitchOn)
                    {
                        // The gate is closed when gmk is null or gol is false; while it is closed,
                        // only a Url equal to APIDefine.Api_DataSwitchOn gets through. This throw
                        // sits outside the inner try, so it reaches the caller as an
                        // ArgumentException with this text and is not rewrapped.
                        throw new ArgumentException("数据处于非接收状态，\r\n可在数据面板或工具栏的设置选项中，设置设备接收数据");
                    }

                    // 判断请求
                    if (request.Url == null || request.Url == "")
                    {
                        // A null Url and an empty Url both end here, before any network call is
                        // made.
                        throw new ArgumentException("请求的 API 值错误");
                    }
                    else if (request.Url != "" && request.Url != null && request.HttpType == 1)
                    {
                        // An HttpType of 1 sends DELETE instead of GET. The status is not checked
                        // and the body is not read, so the result carries only Source and Type,
                        // and Type becomes "1".
                        var res = await httpClient.DeleteAsync(request.Host + request.Url, cancellationToken);
                        CLog.AddLog("请求成功，收到响应，已序列化");
                        CLog.AddLog("=====请求 API 结束=====");
                        return new CTaskData
                        {
                            Source = request.Host + request.Url,
                            Message = "",
                            Type = request.HttpType?.ToString() ?? "3"
                        };
                    }
                    else
                    {
                        // Only the GET call sits inside this inner try, so only its failures are
                        // rewrapped; the gate and URL errors above never pass through it.
                        try
                        {
                            // Host and Url are joined as plain strings: Host "A/" and Url "b" give
                            // "A/b", and a null Host adds nothing, which leaves Url on its own.
                            var res = await httpClient.GetAsync(request.Host + request.Url, cancellationToken);
                            // An error status such as 404 or 500 is a request error, not a success.
                            res.EnsureSuccessStatusCode();
                            CLog.AddLog("请求成功，收到响应，已序列化");
                            CLog.AddLog("=====请求 API 结束=====");

                            // The success count rises only after EnsureSuccessStatusCode has
                            // passed, so a 404 goes to the catch below without being counted.
                            HInvokeSucceeded++;
                            // 统计请求执行成功的请求

                            HttpStatusV = (HInvokeServer, HInvokeSucceeded);
                            // 统计请求次数及执行成功次数

                            return new CTaskData
                            {
                                Source = request.Host + request.Url,
                                Message = "",
                                Type = request.HttpType?.ToString() ?? "3",
                                ItemDS = HttpStatusV
                            };
                        }
                        catch (Exception ex)
                        {
                            // A cancellation or timeout goes on to the handlers below, which return null Data.
                            if (ex is OperationCanceledException) throw;
                            // Every failure other than cancellation is logged at Error level with
                            // its original message before it is replaced. No branch below attaches
                            // the original as InnerException, so that message survives only in
                            // this log line and in the text of the last branch.
                            CLog.WriteLog($"在请求 API 时发生异常，已记录当前异常信息；异常信息：{ex.Message}", LogLevel.Error);
                            // Network errors and the status errors from EnsureSuccessStatusCode
                            // both arrive as HttpRequestException; a 500, for example, is logged
                            // and then rethrown with the fixed server message.
                            if (ex is HttpRequestException)
                            {
                                CLog.WriteLog("此异常属于 请求异常");
                                throw new HttpRequestException("当前服务器可能存在问题，或者服务器不存在。典型症状有：请求的类别不存在，或者当前类别没有数据。");
                            }
                            else if (ex is FormatException)
                            {
                                CLog.WriteLog("此异常属于 类型转换异常");
                                throw new FormatException("在对返回数据执行类型转换时发生异常，这有可能是字段数据类型的逻辑问题。");
                            }
                            else if (ex is System.AggregateException || ex is InvalidOperationException)
                            {
                                // Unlike the other branches, this one writes no category line to
                                // the log. It also takes InvalidOperationException, which
                                // HttpClient raises, for example, for a relative request address
                                // when no BaseAddress is set.
                                throw new Exception("当前编写的并发操作 表现形式上是响应输入输出方面存在访问问题，比如：访问失败或者被拒绝访问。在理论上存在对象线程问题！");
                            }
                            else
                            {
                                CLog.WriteLog("此异常属于 其他异常");
                                // Any other exception type ends as a plain Exception whose text
                                // includes the original message.
                                throw new Exception("此异常属于其他异常详情：" + ex.Message);
                            }
                        }
                    }
                }
                catch (TaskCanceledException ex)
                {
                    // TaskCanceledException derives from OperationCanceledException, so this
                    // handler has to stay above the next one. HttpClient reports both a timeout
                    // and a cancelled token as TaskCanceledException, which lands here.
                    CLog.WriteLog($"请求操作任务被取消（常规状态）：{request.Url}，请求操作任务被取消：{ex.Message}", LogLevel.Warning);
                    return new CTaskData
                    {
                        Data = null,
                        Source = request.Host + request.Url,
                        Type = request.HttpType?.ToString() ?? "3"
                    };
                }
                catch (OperationCanceledException ex)
                {
                    // Catches any other OperationCanceledException from the try. Like the handler
                    // above, it returns normally, so the caller sees a null Data rather than a
                    // faulted task.
                    CLog.WriteLog($"请求被取消（常规状态）：{request.Url}，请求操作已被取消：{ex.Message}", LogLevel.Warning);
                    return new CTaskData
                    {
                        Data = null,
                        Source = request.Host + request.Url,
                        Type = request.HttpType?.ToString() ?? "3"
                    };
                }
                finally
                {
                    // This runs on every exit, so a rejected, failed or cancelled request
                    // publishes (0, 0) to ItemDS. A success publishes the running pair: for
                    // example, (5, 4) after five calls with four successes.
                    ItemDS = HttpStatusV;
                    // 将请求的状态绑定到全局，通过主窗口的计时任务实现统计可视化
                    httpClient.Dispose();
                }
            });
        }

        /// <summary>
        /// 执行 API 请求
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <returns>任务数据，包含响应和可选的错误信息</returns>
        /// <exception cref="ArgumentException">当参数无效时抛出</exception>
        /// <exception cref="HttpRequestException">当网络异常时抛出</exception>
        /// <exception cref="Exception">当系统异常时抛出</exception>
        public async Task<CTaskData> HttpGetString(CApiRequest request)
        {
            // Follows the same flow as HttpGet, but both the DELETE path and the GET path read the
            // response body as a string into Data.
            return await Task.Run(async () =>
            {
                // 确保 CancellationToken 存在（用于取消操作）
                if (request.CancellationTokenSource == null)
                    request.CancellationTokenSource = new CancellationTokenSource();

                var cancellationToken = request.CancellationTokenSource.Token;

                (long, long) HttpStatusV = (0, 0); HInvokeServer++;
                CLog.AddLog("Get请求API；令牌：***");
                CLog.AddLog("=====请求 API 开始=====");
                var httpClient = new System.Net.Http.HttpClient();
                try
                {
                    // 这是全局判断，重要。
                    if ((CPublicData.gmk == null || !CPublicData.gmk.gol) && request.Url != APIDefine.Api_DataSwitchOn)
                    {
                        throw new ArgumentException("数据处于非接收状态，\r\n可在数据面板或工具栏的设置选项中，设置设备接收数据");
                    }

                    // 判断请求
                    if (request.Url == null || request.Url == "")
                    {
                        throw new ArgumentException("请求的 API 值错误");
                    }
                    else if (request.Url != "" && request.Url != null && request.HttpType == 1)
                    {
                        var res = await httpClient.DeleteAsync(request.Host + request.Url, cancellationToken);
                        // GetAsync and DeleteAsync buffer the content by default, so
                        // ReadAsStringAsync reads from memory here and is given no token. The body
                        // is read whatever status the DELETE returned.
                        var reb = await res.Content.ReadAsStringAsync();
                        CLog.AddLog("请求成功，收到响应，已序列化");
                        CLog.AddLog("=====请求 API 结束=====");
                        return new CTaskData
                        {
                            Data = reb,
                            Source = request.Host + request.Url,
                            Message = "",
                            Type = request.HttpType?.ToString() ?? "3"
                        };
                    }
                    else
                    {
                        try
                        {
                            var res = await httpClient.GetAsync(request.Host + request.Url, cancellationToken);
                            // An error status such as 404 or 500 is a request error, not a success.
                            res.EnsureSuccessStatusCode();
                            // The read comes after EnsureSuccessStatusCode, so this path fills
                            // Data only for 2xx responses. An empty body gives an empty string,
                            // not null, so a null Data from this method marks cancellation.
                            var reb = await res.Content.ReadAsStringAsync();
                            CLog.AddLog("请求成功，收到响应，已序列化");
                            CLog.AddLog("=====请求 API 结束=====");

                            HInvokeSucceeded++;
                            // 统计请求执行成功的请求

                            HttpStatusV = (HInvokeServer, HInvokeSucceeded);
                            // 统计请求次数及执行成功次数

                            return new CTaskData
                            {
                                Data = reb,
                                Source = request.Host + request.Url,
                                Message = "",
                                Type = request.HttpType?.ToString() ?? "3",
                                ItemDS = HttpStatusV
                            };
                        }
                        catch (Exception ex)
                        {
                            // A cancellation or timeout goes on to the handlers below, which return null Data.
                            if (ex is OperationCanceledException) throw;
                            CLog.WriteLog($"在请求 API 时发生异常，已记录当前异常信息；异常信息：{ex.Message}", LogLevel.Error);
                            if (ex is HttpRequestException)
                            {
                                CLog.WriteLog("此异常属于 请求异常");
                                throw new HttpRequestException("当前服务器可能存在问题，或者服务器不存在。典型症状有：请求的类别不存在，或者当前类别没有数据。");
                            }
                            else if (ex is FormatException)
                            {
                                CLog.WriteLog("此异常属于 类型转换异常");
                                throw new FormatException("在对返回数据执行类型转换时发生异常，这有可能是字段数据类型的逻辑问题。");
                            }
                            else if (ex is System.AggregateException || ex is InvalidOperationException)
                            {
                                throw new Exception("当前编写的并发操作 表现形式上是响应输入输出方面存在访问问题，比如：访问失败或者被拒绝访问。在理论上存在对象线程问题！");
                            }
                            else
                            {
                                CLog.WriteLog("此异常属于 其他异常");
                                throw new Exception("此异常属于其他异常详情：" + ex.Message);
                            }
                        }
                    }
                }
                catch (TaskCanceledException ex)
                {
                    // Message is not set here, while the success paths set it to an empty string.
                    CLog.WriteLog($"请求操作任务被取消（常规状态）：{request.Url}，请求操作任务被取消：{ex.Message}", LogLevel.Warning);
                    return new CTaskData
                    {
                        Data = null,
                        Source = request.Host + request.Url,
                        Type = request.HttpType?.ToString() ?? "3"
                    };
                }
                catch (OperationCanceledException ex)
                {
                    CLog.WriteLog($"请求被取消（常规状态）：{request.Url}，请求操作已被取消：{ex.Message}", LogLevel.Warning);
                    return new CTaskData
                    {
                        Data = null,
                        Source = request.Host + request.Url,
                        Type = request.HttpType?.ToString() ?? "3"
                    };
                }
                finally
                {
                    ItemDS = HttpStatusV;
                    // 将请求的状态绑定到全局，通过主窗口的计时任务实现统计可视化
                    httpClient.Dispose();
                }
            });
        }

        /// <summary>
        /// Sends request.Data as a JSON body, or sends a DELETE when HttpType is 1. It skips the
        /// reception gate used by the GET methods and does not raise HInvokeServer.
        /// </summary>
        public async Task<CTaskData> HttpPost(CApiRequest request)
        {
            #region Post 请求


            return await Task.Run(async () =>
            {
                // 确保 CancellationToken 存在（用于取消操作）
                if (request.CancellationTokenSource == null)
                    request.CancellationTokenSource = new CancellationTokenSource();
                
                var cancellationToken = request.CancellationTokenSource.Token;

                CLog.AddLog("POST 请求API；令牌：***");
                CLog.AddLog("=====请求 API 开始=====");
                var httpClient = new HttpClient();
                try
                {
                    // This method has no URL check, so a null or empty Url skips the DELETE branch
                    // and is posted to Host alone.
                    if (request.Url != "" && request.Url != null && request.HttpType == 1)
                    {
                        // 处于删除请求
                        var res = await httpClient.DeleteAsync(request.Host + request.Url, cancellationToken);
                        CLog.AddLog("请求成功，收到响应，已序列化");
                        CLog.AddLog("=====请求 API 结束=====");

                        HInvokeSucceeded++;
                        // 统计请求执行成功的请求

                        (long, long) HttpStatusV = (HInvokeServer, HInvokeSucceeded);
                        // 统计请求次数及执行成功次数
                        return new CTaskData
                        {
                            Source = request.Host + request.Url,
                            Message = "",
                            Type = request.HttpType?.ToString() ?? "3",
                            ItemDS = HttpStatusV
                        };
                    }
                    else
                    {
                        // PostAsJsonAsync serializes the ItemDSObj with the System.Text.Json web
                        // defaults. Its property names already start in lower case, so they go out
                        // unchanged: cityName stays cityName.
                        var res = await httpClient.PostAsJsonAsync(request.Host + request.Url, request.Data, cancellationToken);
                        CLog.AddLog("请求成功，收到响应，已序列化");
                        CLog.AddLog("=====请求 API 结束=====");

                        HInvokeSucceeded++;
                        // 统计请求执行成功的请求

                        (long, long) HttpStatusV = (HInvokeServer, HInvokeSucceeded);
                        // 统计请求次数及执行成功次数
                        return new CTaskData
                        {
                            Source = request.Host + request.Url,
                            Message = "",
                            Type = request.HttpType?.ToString() ?? "3",
                            ItemDS = HttpStatusV
                        };
                    }
                }
                catch (TaskCanceledException ex)
                {
                    // Only cancellation is caught here. A network failure's HttpRequestException,
                    // or any other exception, reaches the caller as it was thrown, without the
                    // rewrapping the GET methods do.
                    CLog.WriteLog($"请求操作任务被取消（常规状态）：{request.Url}，请求操作任务被取消：{ex.Message}", LogLevel.Warning);
                    return new CTaskData
                    {
                        Data = null,
                        Source = request.Host + request.Url,
                        Type = request.HttpType?.ToString() ?? "3"
                    };
                }
                catch (OperationCanceledException ex)
                {
                    CLog.WriteLog($"请求被取消（常规状态）：{request.Url}，请求操作已被取消：{ex.Message}", LogLevel.Warning);
                    return new CTaskData
                    {
                        Data = null,
                        Source = request.Host + request.Url,
                        Type = request.HttpType?.ToString() ?? "3"
                    };
                }
                finally
                {
                    // Unlike the GET methods, this finally block does not write ItemDS; the
                    // counters reach callers only through the returned CTaskData.
                    httpClient.Dispose();
                }
            });
            #endregion
        }

        /// <summary>
        /// Works like HttpPost, but both the DELETE path and the POST path return the response body
        /// as Data.
        /// </summary>
        public async Task<CTaskData> HttpPostString(CApiRequest request)
        {
            #region Post 请求


            return await Task.Run(async () =>
            {
                // 确保 CancellationToken 存在（用于取消操作）
                if (request.CancellationTokenSource == null)
                    request.CancellationTokenSource = new CancellationTokenSource();

                var cancellationToken = request.CancellationTokenSource.Token;

                CLog.AddLog("POST 请求API；令牌：***");
                CLog.AddLog("=====请求 API 开始=====");
                var httpClient = new HttpClient();
                try
                {
                    if (request.Url != "" && request.Url != null && request.HttpType == 1)
                    {
                        // 处于删除请求
                        var res = await httpClient.DeleteAsync(request.Host + request.Url, cancellationToken);
                        var reb = await res.Content.ReadAsStringAsync();
                        CLog.AddLog("请求成功，收到响应，已序列化");
                        CLog.AddLog("=====请求 API 结束=====");

                        HInvokeSucceeded++;
                        // 统计请求执行成功的请求

                        (long, long) HttpStatusV = (HInvokeServer, HInvokeSucceeded);
                        // 统计请求次数及执行成功次数
                        return new CTaskData
                        {
                            Data = reb,
                            Source = request.Host + request.Url,
                            Message = "",
                            Type = request.HttpType?.ToString() ?? "3",
                            ItemDS = HttpStatusV
                        };
                    }
                    else
                    {
                        var res = await httpClient.PostAsJsonAsync(request.Host + request.Url, request.Data, cancellationToken);
                        // The body is read without a status check, so Data holds whatever text the
                        // server replied with.
                        var reb = await res.Content.ReadAsStringAsync();
                        CLog.AddLog("请求成功，收到响应，已序列化");
                        CLog.AddLog("=====请求 API 结束=====");

                        HInvokeSucceeded++;
                        // 统计请求执行成功的请求

                        (long, long) HttpStatusV = (HInvokeServer, HInvokeSucceeded);
                        // 统计请求次数及执行成功次数
                        return new CTaskData
                        {
                            Data = reb,
                            Source = request.Host + request.Url,
                            Message = "",
                            Type = request.HttpType?.ToString() ?? "3",
                            ItemDS = HttpStatusV
                        };
                    }
                }
                catch (TaskCanceledException ex)
                {
                    CLog.WriteLog($"请求操作任务被取消（常规状态）：{request.Url}，请求操作任务被取消：{ex.Message}", LogLevel.Warning);
                    return new CTaskData
                    {
                        Data = null,
                        Source = request.Host + request.Url,
                        Type = request.HttpType?.ToString() ?? "3"
                    };
                }
                catch (OperationCanceledException ex)
                {
                    CLog.WriteLog($"请求被取消（常规状态）：{request.Url}，请求操作已被取消：{ex.Message}", LogLevel.Warning);
                    return new CTaskData
                    {
                        Data = null,
                        Source = request.Host + request.Url,
                        Type = request.HttpType?.ToString() ?? "3"
                    };
                }
                finally
                {
                    httpClient.Dispose();
                }
            });
            #endregion
        }

        /// <summary>
        /// Sends request.Data as JSON with PUT. Here HttpType only fills the Type field and never
        /// selects DELETE.
        /// </summary>
        public async Task<CTaskData> HttpPut(CApiRequest request)
        {
            #region Put 请求
            return await Task.Run(async () =>
            {
                // 确保 CancellationToken 存在（用于取消操作）
                if (request.CancellationTokenSource == null)
                    request.CancellationTokenSource = new CancellationTokenSource();
                
                var cancellationToken = request.CancellationTokenSource.Token;

                // Only the start marker is logged; a finished PUT writes no end line, so the log
                // shows a start without an end for these calls.
                CLog.AddLog("=====请求 API 开始=====");
                var httpClient = new HttpClient();
                try
                {
                    // The response is neither checked nor read; reaching the next line counts as a
                    // success.
                    var res = await httpClient.PutAsJsonAsync(request.Host + request.Url, request.Data, cancellationToken);

                    HInvokeSucceeded++;
                    // 统计请求执行成功的请求

                    (long, long) HttpStatusV = (HInvokeServer, HInvokeSucceeded);
                    // 统计请求次数及执行成功次数

                    return new CTaskData
                    {
                        Source = request.Host + request.Url,
                        Message = "",
                        Type = request.HttpType?.ToString() ?? "3",
                        ItemDS = HttpStatusV
                    };
                }
                catch (TaskCanceledException ex)
                {
                    CLog.WriteLog($"请求操作任务被取消（常规状态）：{request.Url}，请求操作任务被取消：{ex.Message}", LogLevel.Warning);
                    return new CTaskData
                    {
                        Data = null,
                        Source = request.Host + request.Url,
                        Type = request.HttpType?.ToString() ?? "3"
                    };
                }
                catch (OperationCanceledException ex)
                {
                    CLog.WriteLog($"请求被取消（常规状态）：{request.Url}，请求操作已被取消：{ex.Message}", LogLevel.Warning);
                    return new CTaskData
                    {
                        Data = null,
                        Source = request.Host + request.Url,
                        Type = request.HttpType?.ToString() ?? "3"
                    };
                }
                finally
                {
                    httpClient.Dispose();
                }
            });
            #endregion
        }
    }

    /// <summary>
    /// 数据提交时使用的对象。
    /// </summary>
    public class ItemDSObj
    {
        /// <summary>
        /// Every field is a string, so callers must format values such as bidOpenTime as text
        /// before sending; a null field is written to the JSON body as null.
        /// </summary>
        public string wb { get; set; }

        public string cityName { get; set; }

        public string areaName { get; set; }

        public string projectName { get; set; }

        public string pcBidid { get; set; }

        public string bidingNo { get; set; }

        public string address { get; set; }

        public string bidOpenTime { get; set; }

        public string bidarr { get; set; }
    }

    /// <summary>
    /// Http状态数据
    /// </summary>
    public struct HttpStatus
    {
        /// <summary>
        /// The first item is the request total and the second the success count, in the same order
        /// as the (HInvokeServer, HInvokeSucceeded) pair the request methods build.
        /// </summary>
        public (long, long) ItemDS { get; set; }
    }

    /// <summary>
    /// 提供接查询的参数声明集
    /// </summary>
    public struct CApiRequest
    {
        /// <summary>
        /// 令牌
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 请求链接，可以是完整链接，亦可以是相对链接
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// 节点 URL 定义；定义 API 位置
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 代理 Url，在注册码注册 API 中，该处是输入的注册码
        /// </summary>
        public string proxyUrl { get; set; }

        /// <summary>
        /// HTTP 请求类型。
        /// </summary>
        public int? HttpType { get; set; }

        /// <summary>
        /// 数据提交
        /// </summary>
        public ItemDSObj Data { get; set; }

        /// <summary>
        /// 用于取消请求的令牌源
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; set; }
    }
}
