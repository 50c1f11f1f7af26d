/*
 * Sends client error reports to the server and checks a list of invoices against a remote
 * verification endpoint. Error reports get a bracketed client-identity prefix before they are
 * posted. Each invoice is checked in one of three ways: from a result cached under an MD5 of its
 * check fields, from a passing result saved in the local database, or through a remote check
 * followed by a remote save. All of these rely on the class's shared PostAsync, _URIServerConfig
 * and _log members, and a loading form can be updated along the way. The file also drops DataTable
 * columns by name prefix, and it wraps the Excel import and the file download so they run on the
 * thread pool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CloudBiddingFileTool.Class.HttpEntitys;
using CloudBiddingFileTool.Forms;

namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {
        /// <summary>
        /// 向服务器发送错误信息
        /// </summary>
        public async Task<CTaskData> PostErrorMessageAsync(CRequest request)
        {
            // MessageData must be a string; null or any other type returns Status 0 with an error
            // text and sends nothing.
            string json = request.MessageData as string;
            if (json == null)
            {
                return new CTaskData
                {
                    Request = request,
                    Status = 0,
                    Data = "请求数据不符合要求! 请检查传入数据类型!"
                };
            }

            string requestUri = _URIServerConfig.errMsgAddURI;
            // Builds a prefix such as "[name][id][globalIP][ip][version]" plus a newline, which
            // goes in front of the JSON so the server-side record carries the sender's identity.
            string clientInfo = string.Concat(new string[] { "[", this.GongYShName, "][", this.GongYShID, "][", this.GongYShIPGlobal, "][", this.GongYShIP, "][", gPublic.gAppVersion, "]\n" });
            // 使用HttpClient发送POST请求
            string response = await PostAsync(request, requestUri, new { guidtoken = Guid.NewGuid().ToString("N"), clientIP = _httpRequestFlag.IP, json = clientInfo + json, time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), OriginUrl = "module", clientname = this.GongYShName });
            Console.WriteLine(response);
            // 反序列化接收的数据
            BiaobWJTreeMsg apiResponse = System.Text.Json.JsonSerializer.Deserialize<BiaobWJTreeMsg>(response);
            //处理返回状态
            if (apiResponse.code != 200)
            {
                // A non-200 code is only logged; the returned task data still has Status 1 and
                // empty Data.
                _log.WriteLog(ELogType.Error, apiResponse.msg, $"云标施工辅助-更新发票内容失败 {request.MessageType}");
            }
            return new CTaskData
            {
                Request = request,
                Status = 1,
                Data = ""
            };
        }


        #region 使用扫描底层接口进行

        /// <summary>
        /// 处理发票信息 
        /// </summary>
        public async Task HandleFaPXXAsync(CRequest request, FrmLoading frmLoading, System.Collections.Generic.List<HeTFaPXX> faPxxlist)
        {
            // The form is optional, and its setters go through Invoke because form controls must
            // be changed on the thread that owns them.
            if (frmLoading != null)
            {
                frmLoading.Invoke(new Action(delegate
                {
                    frmLoading.LblText = @"正在做发票校验";
                    frmLoading.BelProgressbarStyle = EProgressbarStyle.Blocks;
                    frmLoading.PrgBarMin = 0;
                    frmLoading.PrgBarMax = 100;
                    frmLoading.PrgBarValue = 0;
                }));
            }
            int num = 0;
            foreach (var faPxx in faPxxlist)
            {
                // The amount is normalized before the check object is built, so the MD5 key and
                // the request both use the same formatted value.
                faPxx.FaPJE = Commons.FormatInvoiceAmount(faPxx.FaPJE);
                if (faPxx.FapInfo == null)
                    faPxx.FapInfo = new FapInfos();
                var faPCSh = new FaPCSh();
                faPCSh.fphm = faPxx.FaPHM;
                faPCSh.fpdm = faPxx.FaPDM;
                faPCSh.kprq = faPxx.KaiPRQ;
                faPCSh.jym = faPxx.XiaoYM;
                faPCSh.je = faPxx.FaPJE;
                // This MD5 is the cache key and is also stored in ChouXID, so a later run can tell
                // whether a saved result still matches the current field values.
                string fPCheckMD5 = Commons.MakeFaPCShMD5(faPCSh);
                // 缓存中已有本发票的查验结果，不再重复查验
                if (Commons.GetFPCheckResult(fPCheckMD5) is FaPZhT fPCheckCache)
                {
                    faPxx.ChouXID = fPCheckMD5;
                    faPxx.Type = fPCheckCache.Type;
                    faPxx.Title = fPCheckCache.Title;
                    faPxx.FapInfo.FapInfo = fPCheckCache.FapInfo;
                    // A cached failure has null FapInfo, so it gives state "0"; a cached pass
                    // gives "1".
                    faPxx.FapState = fPCheckCache.FapInfo == null ? "0" : "1";
                    faPxx.FapExtendParamJson = JsonSerializer.Serialize(fPCheckCache, CMessage.JSO);
                    continue;
                }
                // A saved database result is reused only if the invoice was checked before with
                // identical fields; if the stored FapInfo is empty, the code falls through to a
                // new remote check.
                if (!String.IsNullOrEmpty(faPxx.Type) && faPxx.Type == "fapinfo" && fPCheckMD5 == faPxx.ChouXID)
                {
                    var faPInfos = DbHelper.DB.Queryable<FapInfos>().Where(a => a.ID == faPxx.ID).ToList();
                    faPxx.FapInfo.FapInfo = faPInfos.FirstOrDefault().FapInfo;
                    if (faPxx.FapInfo.FapInfo != null && faPxx.FapInfo.FapInfo.ToString() != "")
                    {
                        // 已保存的通过结果：批量查验会把这两列写回登记表，不能留空
                        faPxx.FapState = "1";
                        faPxx.FapExtendParamJson = JsonSerializer.Serialize(new FaPZhT { Type = faPxx.Type, Title = faPxx.Title, FapInfo = faPxx.FapInfo.FapInfo }, CMessage.JSO);
                        continue;
                    }
                }
                if (frmLoading != null)
                {
                    // num counts only invoices that reach the remote check, but the divisor is the
                    // whole list. For example, the 3rd remote check in a list of 8 gives 300/8 =
                    // 37 by integer division.
                    int bfb = 100 * (++num) / faPxxlist.Count;
                    frmLoading.Invoke(new Action(delegate
                    {
                        frmLoading.LblText = @"正在做发票校验：" + num + @"/" + faPxxlist.Count + @" " + bfb + @"%";
                        frmLoading.PrgBarValue = bfb;
                    }));
                }
                // ChouXID is set before the request, so a failed check is also tied to these field
                // values.
                faPxx.ChouXID = fPCheckMD5;
                var urlresult = await PostAsync(request, _URIServerConfig.JGHFPCheckURI, faPCSh);
                var msg = JsonSerializer.Deserialize<FaPXXMsg>(urlresult);
                FaPZhT fapinfo = new FaPZhT();
                if (msg.code != 200)
                {
                    string sendjson = JsonSerializer.Serialize(faPCSh);
                    string content = "响应内容：" + urlresult + "\n请求内容：" + sendjson;
                    _log.WriteLog(ELogType.HetFap, "获取发票信息：" + content, null);
                    // IsError is set when the invoice cannot be matched or found; such results are
                    // not cached, so the same fields are queried again next time.
                    var result = msg.msg ?? string.Empty;
                    bool IsError = false;
                    if (result.Contains("请求素材不匹配") || result.Contains("未查询到该发票"))
                    {
                        IsError = true;
                    }
                    // A message that contains any of these substrings is shown to the user as a
                    // generic temporary-outage text instead of the server's own wording.
                    if (!new HashSet<string>
                    {
                        "已报销或已经开具红票",
                        "增值税发票查验次数已达上限",
                        "增值税发票查验次数已超过限制",
                        "增值税发票过期次数超过限制",
                        "发票已锁定",
                        "抱歉，您的查验次数已达上限",
                        "系统加载中,请稍后点击查验按钮进行查验",
                        "增值税发票查验平台系统升级中,请稍后再点击查验按钮进行查验",
                        "该发票理论查验成功次数已超过限制",
                        "消耗额度染成额失败",
                        "发票状态：失控发票",
                        "发票校验码不正确、关键要素不匹配、非通行发票",
                        "增值税发票不存在",
                        "该发票的开票日期超出限制范围(5年)",
                        "请提供所有必填项",
                        "查验验证码已失效",
                        "发票代码格式错误"
                    }.Any(item => result.Contains(item)))
                    {
                        result = "正在升级改造，预计5分钟内恢复正常，请勿长时间等待并再次点查询 ";
                    }
                    else if (result.Contains("发票代码格式错误"))
                    {
                        result = "发票代码格式错误，发票代码不正确或长度不符合要求";
                    }
                    // A failure stores a null FapInfo, which later sets FapState to "0".
                    fapinfo.Type = "fapinfo";
                    fapinfo.Title = result;
                    fapinfo.FapInfo = null;
                    faPxx.Type = fapinfo.Type;
                    faPxx.Title = fapinfo.Title;
                    faPxx.FapInfo.FapInfo = fapinfo.FapInfo;
                    if (!IsError)
                    {
                        Commons.SetFPCheckResult(fPCheckMD5, fapinfo);
                    }
                }
                else
                {
                    fapinfo.Type = "fapinfo";
                    fapinfo.Title = msg.msg;
                    // A success stores the serialized response data as FapInfo, which makes
                    // FapState "1".
                    fapinfo.FapInfo = JsonSerializer.Serialize(msg.data, CMessage.JSO);
                    faPxx.Type = fapinfo.Type;
                    faPxx.Title = fapinfo.Title;
                    faPxx.FapInfo.FapInfo = fapinfo.FapInfo;
                    Commons.SetFPCheckResult(fPCheckMD5, fapinfo);
                }
                // 查验状态（1 通过，0 未通过）与结果，批量查验只把这两列写回登记表
                faPxx.FapState = fapinfo.FapInfo == null ? "0" : "1";
                faPxx.FapExtendParamJson = JsonSerializer.Serialize(fapinfo, CMessage.JSO);
                ///保存发票信息到服务器
                urlresult = await PostAsync(request, _URIServerConfig.JGHFPSaveURI, new { msg.data });
                // A 1.8-second pause follows each remote check; invoices served from the cache or
                // the database skip it.
                Thread.Sleep(1800);
            }
        }



        #endregion 
        #region 文件处理

        /// <summary>
        /// 删除 忽略前缀
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="prefix"></param>
        private void DeleteColumnsIgnoringPrefix(DataTable dt, string prefix)
        {
            // The names are copied into a list first, and the matches into an array, because
            // removing columns while enumerating dt.Columns would change the collection during
            // iteration.
            var dtColumns = dt.Columns.Cast<DataColumn>()
                .Select(col => col.ColumnName)
                .ToList();

            // The prefix match is case-sensitive, so a column whose name differs only in case is
            // kept.
            var columnsToDelete = dtColumns
                .Where(col => col.StartsWith(prefix))
                .ToArray();

            foreach (var col in columnsToDelete)
            {
                dt.Columns.Remove(col);
            }
        }
        #endregion

        /// <summary>
        /// 解析文件数据中的excel数据，数据保存到表中
        /// </summary>
        public async Task<CTaskData> AnalyseFileExcel(CRequest request, FrmLoading frmLoading,string fileName)
        {
            // ImportFaPData runs on a thread-pool thread; progress reaches the UI through the
            // frmLoading it is given.
            return await Task.Run(() => ImportFaPData(request, fileName, frmLoading));
        }

        #region http链接请求
        private async Task<CTaskData> GetFileDataAsync(CRequest request, HttpMessageHandler handler, string requestUri, bool isChangedExt, string filename, CancellationToken cancellationToken)
        {
            // DownloadFileAsync takes filename before isChangedExt, the reverse of this wrapper's
            // parameters, so keep that order when changing either signature.
            return await Task.Run(() => DownloadFileAsync(request, requestUri, filename, isChangedExt, handler, cancellationToken));
        }
        #endregion
    }

}
