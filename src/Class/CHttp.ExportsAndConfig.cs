/*
 * Handlers that each turn a CRequest into a CTaskData: they check that MessageData has the
 * expected runtime type, call an endpoint taken from _URIServerConfig through PostAsync, GetAsync
 * or DownloadFileAsync, and report Status 1 with a payload or Status 0 with a message. JSON
 * replies count as successful only when their code field is 200; otherwise the server's msg
 * becomes the error text. The two download handlers return the local save path instead of response
 * content. Besides _URIServerConfig, the only shared state read is _httpRequestFlag.CompanyID.
 */
using CloudBiddingFileTool.Class.HttpEntitys;
using Microsoft.Web.WebView2.Core;
using NPOI.SS.Formula.PTG;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Toolkit.Uwp.Notifications;
using NPOI.SS.Util;


namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {
        #region 淘标国下载中间厂
        public async Task<CTaskData> TouBQKTJMsgDataHandle(CRequest request
            , CancellationToken cancellationToken)
        {
            // The pattern only matches a Tuple of exactly these two types; any other MessageData
            // skips the request and falls through to the error result at the end of the method.
            if (request.MessageData is Tuple<TouBQKTJMsgData, string> tuple)
            {
                TouBQKTJMsgData data = tuple.Item1;
                String savePath = tuple.Item2;
                // Example: PcCode ["A","B"] and GysName "X" give "_(A,B)_X". This string is
                // appended straight to the chosen URI with no separator.
                String fileName = $"_({String.Join(",", data.FormData.PcCode)})_{data.FormData.GysName}";
                String uri = string.Empty;
                // TypeName "0" through "7" select URI1 through URI8 in order. Any other value
                // returns Status 0 before any network call is made.
                switch (data.TypeName)
                {
                    case "0":
                        uri = _URIServerConfig.TouBQKTJ_DaoCh_URI1;
                        break;
                    case "1":
                        uri = _URIServerConfig.TouBQKTJ_DaoCh_URI2;
                        break;
                    case "2":
                        uri = _URIServerConfig.TouBQKTJ_DaoCh_URI3;
                        break;
                    case "3":
                        uri = _URIServerConfig.TouBQKTJ_DaoCh_URI4;
                        break;
                    case "4":
                        uri = _URIServerConfig.TouBQKTJ_DaoCh_URI5;
                        break;
                    case "5":
                        // Only type "5" adds a suffix. It is "_1" when BtnType equals this literal
                        // and "_2" for any other value, so "_(A,B)_X" becomes "_(A,B)_X_1" or
                        // "_(A,B)_X_2".
                        if (data.FormData.BtnType == "投标")
                        {
                            fileName += "_1";
                        }
                        else
                        {
                            fileName += "_2";
                        }
                        uri = _URIServerConfig.TouBQKTJ_DaoCh_URI6;
                        break;
                    case "6":
                        uri = _URIServerConfig.TouBQKTJ_DaoCh_URI7;
                        break;
                    case "7":
                        uri = _URIServerConfig.TouBQKTJ_DaoCh_URI8;
                        break;
                    default:
                        return new CTaskData
                        {
                            Request = request,
                            Status = 0,
                            Data = $"请求参数有误,数据类型【{data.TypeName}】不存在",
                        };
                }
                // A failed download is passed back unchanged so the caller sees the error from
                // DownloadFileAsync; on success the caller gets the save path, not the response data.
                var response = await DownloadFileAsync(request, uri + fileName, savePath, true, null, cancellationToken);
                if (response.Status == 0)
                {
                    return response;
                }
                return new CTaskData
                {
                    Request = request,
                    Status = 1,
                    Data = savePath,
                };
            }
            return new CTaskData
            {
                Request = request,
                Status = 0,
                Data = "请求参数有误",
            };
        }
        #endregion

        /// <summary>
        /// Nothing is read from MessageData, and the post is sent with a null body.
        /// </summary>
        public async Task<CTaskData> TYKPXXMsgDataHandle(CRequest request)
        {
            var responseMsg = await PostAsync(request, _URIServerConfig.TYKPXXURI, null);
            // On code 200 the deserialized data object is passed through unchanged; otherwise msg
            // is the error text.
            var msData = JsonSerializer.Deserialize<TYKPXXMsg>(responseMsg);
            if (msData.code != 200)
            {
                return new CTaskData() { Request = request, Status = 0, Data = msData.msg };
            }
            return new CTaskData() { Request = request, Status = 1, Data = msData.data };
        }

        public async Task<CTaskData> TYKMsgDataSaveHandle(CRequest request)
        {
            if (request.MessageData is not TYKPXX tykpxx)
            {
                return new CTaskData
                {
                    Request = request,
                    Status = 0,
                    Data = "请求参数有误"
                };
            }
            // Any gysId the caller set is overwritten with the current CompanyID before posting.
            // The caller's object itself is changed.
            tykpxx.gysId = _httpRequestFlag.CompanyID;
            var responseMsg = await PostAsync(request, _URIServerConfig.TYKPXXSaveURI, tykpxx);
            var msData = JsonSerializer.Deserialize<TYKPXXMsg>(responseMsg);
            if (msData.code != 200)
            {
                return new CTaskData() { Request = request, Status = 0, Data = msData.msg };
            }
            return new CTaskData() { Request = request, Status = 1, Data = msData.data };
        }

        public async Task<CTaskData> HttpTYCGetIPMsgHandle(CRequest request)
        {
            // This is the only handler here that uses GET. The reply is read as a string-valued
            // message.
            var responseMsg = await GetAsync(request, _URIServerConfig.TYCGetIPURI);
            var StrObj = JsonSerializer.Deserialize<MsgDataString>(responseMsg);
            if (StrObj.code != 200)
            {
                return new CTaskData { Request = request, Status = 0, Data = StrObj.msg };
            }
            return new CTaskData { Request = request, Status = 1, Data = StrObj.data };
        }

        public async Task<CTaskData> ShangChQK_DaoCh_Download(CRequest request
            , CancellationToken cancellationToken)
        {
            if (request.MessageData is Tuple<string, string> tuple)
            {
                String fileName = tuple.Item1;
                String savePath = tuple.Item2;
                // Base URI and file name are joined with "/", for example base + "/" + "a.xlsx".
                // This differs from the export handler above, which concatenates without a
                // separator.
                String HttpUrl = $"{_URIServerConfig.ShangChQK_DaoCh_URI}{"/"}{fileName}";
                // As in the export handler, a failed download result is returned as-is, and
                // success yields savePath.
                var response = await DownloadFileAsync(request, HttpUrl, savePath, true, null, cancellationToken);
                if (response.Status == 0)
                {
                    return response;
                }
                return new CTaskData
                {
                    Request = request,
                    Status = 1,
                    Data = savePath,
                };
            }
            return new CTaskData
            {
                Request = request,
                Status = 0,
                Data = "请求参数有误",
            };
        }
        #region 淘标国主引擎调用代码
        /// <summary>
        /// The string is posted to the TouBQKTJ_Delete_Tree endpoint, and the reply is parsed with
        /// the same TYKPXXMsg shape as the card handlers.
        /// </summary>
        public async Task<CTaskData> TouBqKTJSaveTreeMsgDataHandle(CRequest request)
        {
            if (request.MessageData is not string fileId)
            {
                return new CTaskData
                {
                    Request = request,
                    Status = 0,
                    Data = "请求参数有误"
                };
            }

            // The raw fileId string is the request body; no wrapper object is built.
            var responseMsg = await PostAsync(request, _URIServerConfig.TouBQKTJ_Delete_Tree, fileId);
            var msData = JsonSerializer.Deserialize<TYKPXXMsg>(responseMsg);
            if (msData.code != 200)
            {
                return new CTaskData() { Request = request, Status = 0, Data = msData.msg };
            }
            return new CTaskData() { Request = request, Status = 1, Data = msData.data };
        }
        #endregion

        #region 商采清单拉取器
        /// <summary>
        /// 请求商采列表列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<CTaskData> BiaobLCFLGetList(CRequest request)
        {
            if (request.MessageData is not List<string> mpfllist)
            {
                return new CTaskData
                {
                    Request = request,
                    Status = 0,
                    Data = "请求参数有误"
                };
            }
            // Results are keyed by the input string, so the caller looks up each category's list
            // by the value it sent.
            var output = new Dictionary<string, List<BiaobLCFL>>();
            foreach (var Item in mpfllist)
            {
                // Duplicate entries in the input list are skipped, so each distinct value is
                // requested once.
                if (output.ContainsKey(Item)) { continue; }
                // Requests run one after another, each awaited before the next starts. Total time
                // therefore grows with the number of distinct items.
                var responseMsg = await PostAsync(request, _URIServerConfig.XiangMLCFLURI, new BiaobLCFLMsgDataString<string>(Item));
                var msData = JsonSerializer.Deserialize<BiaobLCFLMsg>(responseMsg);
                // The first non-200 reply aborts the whole call with that message, and results
                // already gathered are discarded.
                if (msData.code != 200)
                {
                    return new CTaskData() { Request = request, Status = 0, Data = msData.msg };
                }
                else
                    output[Item] = msData.data;
            }
            // An empty input list sends no requests and returns Status 1 with an empty dictionary.
            return new CTaskData() { Request = request, Status = 1, Data = output };
        }
        #endregion
    }
}
