/*
 * Wraps a set of server calls: each public method takes a CRequest, checks that its MessageData
 * has the expected shape, posts to one endpoint from _URIServerConfig through PostAsync,
 * deserializes the JSON reply, and returns a CTaskData. All of them use the same convention:
 * Status 0 carries an error string in Data, and Status 1 carries the result. Several methods stamp
 * the company identity from _httpRequestFlag into the payload, so that flag must be filled before
 * they are called. The two undo methods always report Status 1 once their input is valid, and put
 * any server error inside a tuple instead.
 */
using CloudBiddingFileTool.Class.HttpEntitys;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;

namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {
        #region 发送与处理函数
        /// <summary>
        /// Expects entries of the form "id,file" and sends one undo request per entry, in order.
        /// Returns a tuple of the first server error (null if there is none) and the entries that
        /// succeeded before that error.
        /// </summary>
        public async Task<CTaskData> CancelUploadUndo(CRequest request)
        {
            // A MessageData of the wrong type gives Status 0 with a parameter-error text, and no
            // request is sent.
            if (request.MessageData is List<string> reSeDetailIDs == false)
            {
                return new CTaskData() { Request = request, Status = 0, Data = "任务指令参数错误！！！", };
            }
            List<string> reSeDetailIDList = new List<string>();
            string fail = null;
            int commaIndex = 0;
            foreach (var reSeDetailID in reSeDetailIDs)
            {
                // The string is split at the first comma only, so the file part may itself contain
                // commas. For example, "7,a,b" gives id "7" and file "a,b". Entries with no comma
                // are skipped silently and never appear in the result list.
                commaIndex = reSeDetailID.IndexOf(',');
                string id;
                if (commaIndex != -1)
                {
                    id = reSeDetailID.Substring(0, commaIndex);
                    string file = reSeDetailID.Substring(commaIndex + 1);
                    Msg msg = JsonSerializer.Deserialize<Msg>(await PostAsync(request, _URIServerConfig.UploadUndoURI, new
                    {
                        id,
                        file,
                    }));
                    if (msg.code != 200)
                    {
                        fail = msg.msg;
                        // Stops at the first failure. For ["1,x", "2,y", "3,z"] where "2,y" fails,
                        // only "1,x" is returned, and "3,z" is never sent.
                        break;
                    }
                    reSeDetailIDList.Add(reSeDetailID);
                }
            }
            return new CTaskData()
            {
                Request = request,
                Status = 1,
                Data = new Tuple<string, List<string>>(fail, reSeDetailIDList),
            };
        }

        /// <summary>
        /// Does the same job as CancelUploadUndo but in one request. Only the id parts are sent,
        /// and the file parts are dropped.
        /// </summary>
        public async Task<CTaskData> CancelAllUploadUndo(CRequest request)
        {
            if (request.MessageData is List<string> reSeDetailIDs == false)
            {
                return new CTaskData() { Request = request, Status = 0, Data = "任务指令参数错误！！！", };
            }
            List<string> idList = new List<string>();
            List<string> reSeDetailIDList = new List<string>();
            int commaIndex = 0;
            foreach (var reSeDetailID in reSeDetailIDs)
            {
                commaIndex = reSeDetailID.IndexOf(',');
                if (commaIndex != -1)
                {
                    idList.Add(reSeDetailID.Substring(0, commaIndex));
                    // This list records every well-formed entry, whatever the server reply is. The
                    // caller must check the error string before treating these entries as undone.
                    reSeDetailIDList.Add(reSeDetailID);
                }
            }
            string fail = null;
            if (idList.Count > 0)
            {
                Msg msg = JsonSerializer.Deserialize<Msg>(await PostAsync(request, _URIServerConfig.UploadUndoAllURI, new
                {
                    ids = string.Join(",", idList),
                }));
                if (msg.code != 200)
                {
                    fail = msg.msg;
                }
            }
            else
            {
                // If no entry has a comma, no request is made, and a fixed "nothing to undo" text
                // is returned as the error with Status 1.
                fail = "没有需要撤回的文件！";
            }
            return new CTaskData()
            {
                Request = request,
                Status = 1,
                Data = new Tuple<string, List<string>>(fail, reSeDetailIDList),
            };
        }

        /// <summary>
        /// Posts a single id and passes the reply's data through unchanged on success. A non-200
        /// code turns the server message into a Status 0 result.
        /// </summary>
        public async Task<CTaskData> UploadTBTJ(CRequest request)
        {
            if (request.MessageData is string reSeDetailID == false)
            {
                return new CTaskData() { Request = request, Status = 0, Data = "任务指令参数错误！！！", };
            }
            TBTJMsg msg = JsonSerializer.Deserialize<TBTJMsg>(await PostAsync(request, _URIServerConfig.UploadTBTJURI, new
            {
                id = reSeDetailID,
            }));
            if (msg.code != 200)
            {
                return new CTaskData() { Request = request, Status = 0, Data = msg.msg, };
            }
            return new CTaskData() { Request = request, Status = 1, Data = msg.data, };
        }

        /// <summary>
        /// MessageData must be a (id, file) tuple. The file name is returned next to the list so
        /// that the caller can tell which file the rows belong to.
        /// </summary>
        public async Task<CTaskData> GetTouBCGList(CRequest request)
        {
            if (request.MessageData is Tuple<string, string> idFile == false)
            {
                return new CTaskData() { Request = request, Status = 0, Data = "任务指令参数错误！！！", };
            }
            string id = idFile.Item1;
            string file = idFile.Item2;
            string gysId = _httpRequestFlag.CompanyID;
            SCCGMsg msg = JsonSerializer.Deserialize<SCCGMsg>(await PostAsync(request, _URIServerConfig.TouBCGURI, new
            {
                gysId,
                id,
                file,
                sessionID = ""
            }));
            if (msg.code != 200)
            {
                return new CTaskData() { Request = request, Status = 0, Data = msg.msg, };
            }
            List<CTouBCG> touBCGList = new List<CTouBCG>();
            // Each reply item is copied field by field into a CTouBCG, so the result does not
            // share objects with the deserialized message.
            foreach (var touItem in msg.data)
            {
                touBCGList.Add(new CTouBCG()
                {
                    id = touItem.id,
                    chunkId = touItem.chunkId,
                    xmcode = touItem.xmcode,
                    xmmingch = touItem.xmmingch,
                    fenbname = touItem.fenbname,
                    baohao = touItem.baohao,
                    filetype = touItem.filetype,
                    filesize = touItem.filesize,
                    lunc = touItem.lunc,
                    uploadtime = touItem.uploadtime,
                    bbwjxxID = touItem.bbwjxxID,
                    tjzt = touItem.tjzt
                });
            }
            return new CTaskData() { Request = request, Status = 1, Data = new Tuple<string, List<CTouBCG>>(file, touBCGList), };
        }

        public async Task<CTaskData> GetTBZL(CRequest request)
        {
            if (request.MessageData is CTouBZLChXTJ touBZL == false)
            {
                return new CTaskData() { Request = request, Status = 0, Data = "任务指令参数错误！！！", };
            }
            // Sets createStaff on the caller's own query object before posting. The CRequest's
            // MessageData is therefore changed by this call.
            touBZL.createStaff = _httpRequestFlag.CompanyID;
            TBZLMsg msg = JsonSerializer.Deserialize<TBZLMsg>(await PostAsync(request, _URIServerConfig.TouBZLURI, touBZL));
            if (msg.code != 200)
            {
                return new CTaskData() { Request = request, Status = 0, Data = msg.msg, };
            }
            return new CTaskData() { Request = request, Status = 1, Data = msg.data, };
        }

        public async Task<CTaskData> GetLCXXTBQK(CRequest request)
        {
            if (request.MessageData is CTouBQKChXTJ touBQK == false)
            {
                return new CTaskData() { Request = request, Status = 0, Data = "任务指令参数错误！！！", };
            }
            // As in GetTBZL, gysId is written into the caller's query object in place.
            touBQK.gysId = _httpRequestFlag.CompanyID;
            TBQKMsg msg = JsonSerializer.Deserialize<TBQKMsg>(await PostAsync(request, _URIServerConfig.LCXXTBQK, touBQK));
            if (msg.code != 200)
            {
                return new CTaskData() { Request = request, Status = 0, Data = msg.msg, };
            }
            return new CTaskData() { Request = request, Status = 1, Data = msg.data, };
        }

        /// <summary>
        /// Sends the company id and name along with the project ids. On success it returns a
        /// display string built from the reply.
        /// </summary>
        public async Task<CTaskData> GetProjectJuMT(CRequest request)
        {
            if (request.MessageData is List<string> xmIDs == false)
            {
                return new CTaskData() { Request = request, Status = 0, Data = "任务指令参数错误！！！", };
            }
            JMTJMsg msg = JsonSerializer
                .Deserialize<JMTJMsg>(await PostAsync(request, _URIServerConfig.JiaMTJURI,
                    new
                    {
                        gysId = _httpRequestFlag.CompanyID,
                        gysName = _httpRequestFlag.CompanyName,
                        xmIDs
                    }));
            if (msg.code != 200)
            {
                return new CTaskData() { Request = request, Status = 0, Data = msg.msg, };
            }
            // If the reply has no rows, the result is still Status 1, but the message is an empty
            // string.
            string message = string.Empty;
            if (msg.data != null && msg.data.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                // The result is an HTML fragment with an opening div tag that is never closed, so
                // it only works when shown in an HTML host such as WebView2.
                sb.Append("* 温馨提示3：当前所选的项目已经解密该公司建设项目投标文件制作工具制作的投标（响应）文件。");
                sb.Append("<div class='blockquote'>项目包件解密情况如下：");
                // Numbering starts at 1 because of the pre-increment. Each row is written as
                // "number、", then the two bold-labelled names, then a line break.
                int num = 0;
                foreach (var item in msg.data)
                {
                    sb.Append(++num);
                    sb.Append("、");
                    sb.Append("<strong>分标名称：</strong>");
                    sb.Append(item.fenbiaoName);
                    sb.Append("、<strong>分包名称：</strong>");
                    sb.Append(item.fenbaoName);
                    sb.Append("；<br>");
                }
                message = sb.ToString();
            }
            return new CTaskData
            {
                Request = request,
                Status = 1,
                Data = message,
            };
        }
        #endregion
    }
}
