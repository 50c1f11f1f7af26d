using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CloudBiddingFileTool.Class.Database;
using CloudBiddingFileTool.Class.DataTableClass;
using CloudBiddingFileTool.Class.HttpEntitys;
using CloudBiddingFileTool.Class.NPOIEx;
using CloudBiddingFileTool.Forms;
using My.General;
using Newtonsoft.Json.Linq;
using SqlSugar;
using CMsgData = CloudBiddingFileTool.Class.HttpEntitys.MsgData;

namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {
        CLog _log;
        CHttpRequestFlag _httpRequestFlag;

        /// <summary>
        /// 构建文件上传内容 1.14.2
        /// </summary>
        /// <param name="uploadFileParam">上传参数</param>
        /// <param name="chunkMd5"></param>
        /// <param name="chunk_number"></param>
        /// <param name="total_chunks"></param>
        /// <param name="CHUNK_SIZE"></param>
        /// <param name="curre_size_chunk"></param>
        /// <param name="total_size"></param>
        /// <param name="check_flag_md5">检查文件是否已上传</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private MultipartFormDataContent MakeUploadFormData(CUploadFileParam uploadFileParam, string chunkMd5, Int32 chunk_number, Int32 total_chunks, Int32 CHUNK_SIZE, long curre_size_chunk, long total_size, string check_flag_md5)
        {
            // Builds the form for one chunk of the upload. Every chunk gets a fresh
            // analyResultUID, while the file-level IDs and both MD5 values are repeated unchanged
            // on each chunk. docGW is always sent empty. Each field is passed straight to
            // StringContent, so a null file parameter fails while the form is being built.
            return new MultipartFormDataContent {
                    { new StringContent(Guid.NewGuid().ToString("N")), "analyResultUID" },//非国密文件分析结果
                    { new StringContent(chunkMd5), "chunkMd5" },
                    { new StringContent(chunk_number.ToString()), "chunkID" },
                    { new StringContent(total_chunks.ToString()), "chunks" },
                    { new StringContent(CHUNK_SIZE.ToString()), "chunkSize" },
                    { new StringContent(curre_size_chunk.ToString()), "currentSizeChunk" },
                    { new StringContent(uploadFileParam.filenameID), "ggfileid" },//文件id
                    { new StringContent(uploadFileParam.filename), "ggfilename" },//文件名
                    { new StringContent(uploadFileParam.fileMD5), "ggmd5" },//非国密MD5
                    { new StringContent(uploadFileParam.fileGmSSLMD5), "gmgfMd5" },//国密MD5
                    { new StringContent(total_size.ToString()), "gmSize" },//文件大小
                    { new StringContent(uploadFileParam.saveFileID), "saveFileId" },//保存原始文件的ID
                    { new StringContent(uploadFileParam.saveFileContentID), "saveFileContentId" },//保存到业务表的ID
                    { new StringContent(uploadFileParam.wenJXQID), "wenJXQID" },//封装前文件解析结果表SYS_FILE_FX_RESULT中的ID
                    { new StringContent(""), "docGW" },//公文ID和标题
                    { new StringContent(uploadFileParam.tblxrId), "tblxrId"},//登录人
                    { new StringContent(uploadFileParam.gysId), "gysID"},//供应商ID
                    { new StringContent(check_flag_md5), "checkFlagMD5"}
            };
        }

        #region 请求1.15.9
        /// <summary>
        /// 撤回文件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestFileUndoAsync(CRequest request)
        {
            try
            {
                SetRequestFlag();
                string jsonString = await RequestHttpPostCommonDataAsync(request.Uri + "/FileUndo", RequestFormat.Json);
                DateTime time = request.StartTime;
                DebugHelper.WriteLog(jsonString, "PostFileUndo");
                FileUndoReturn fileUndoRetun = Newtonsoft.Json.JsonConvert.DeserializeObject<FileUndoReturn>(jsonString);
                List<FaPXX> faPxxlist = new List<FaPXX>();
                // Each returned saveFileId can match several local records, and all of them are
                // marked as withdrawn in memory before anything is written.
                foreach (var file in fileUndoRetun.data)
                {
                    var fileFaPxxlist = FaPXXService.GetList(request.SectionGd.GUID, file.saveFileId);

                    foreach (var faPxx in fileFaPxxlist)
                    {
                        faPxx.CHEXIAOFLAG = 1;
                        faPxx.CHEXIAOFLAGNAME = "已撤回";
                    }
                    faPxxlist.AddRange(fileFaPxxlist);
                }
                int count = faPxxlist.Count;

                // The progress total is count + 1, so the bar stops one step short until the
                // section state below has been saved. For example, with 3 records it reports 1/4,
                // 2/4, 3/4, and then 4/4 after UpdateState.
                for (int i = 0; i < count; i++)
                {
                    // An update that touches zero rows throws here, so the catch below logs it and
                    // the caller gets an empty message. Records updated before the failure stay
                    // marked as withdrawn.
                    bool resUpadateErr = Db.GetInstance().Updateable(faPxxlist[i]).UpdateColumns(it => new { it.CHEXIAOFLAG, it.CHEXIAOFLAGNAME }).ExecuteCommand() == 0;
                    if (resUpadateErr)
                        ExceptionEx.ThrowException("更新状态失败{0}{1}", i, faPxxlist[i]);
                    request.ProgressFormat(null, i + 1, count + 1);
                }
                SectionGdService.UpdateState(request.SectionGd);
                request.ProgressFormat(null, count + 1, count + 1);
                CMsgData msgData = fileUndoRetun;
                return new CTaskData(fileUndoRetun.data.Select(it => it.saveFileId).ToList(), msgData);
            }
            catch (Exception ex)
            {
                _log.WriteLog(ELogType.Error, ex.Message, ex);
                return new CTaskData() { msgData = new CMsgData() };
            }
        }

        /// <summary>
        /// 取消全部文件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestFileUndoAllAsync(CRequest request)
        {
            try
            {
                SetRequestFlag();
                string jsonString = await RequestHttpPostCommonDataAsync(request.Uri + "/FileUndoAll", RequestFormat.Json);
                DateTime time = request.StartTime;
                DebugHelper.WriteLog(jsonString, "PostFileUndo");
                FileUndoReturn fileUndoRetun = Newtonsoft.Json.JsonConvert.DeserializeObject<FileUndoReturn>(jsonString);
                List<FaPXX> faPxxlist = new List<FaPXX>();
                // An empty data array leaves the count at 0, and progress is reported as 0/0.
                foreach (var file in fileUndoRetun.data)
                {
                    // The list is replaced on each pass rather than added to, so after the loop
                    // only the records for the last returned file are counted.
                    faPxxlist = FaPXXService.GetList(request.SectionGd.GUID, file.saveFileId);
                }
                int count = faPxxlist.Count;
                request.ProgressFormat(null, count, count);
                SectionGdService.UpdateState(request.SectionGd);

                CMsgData msgData = fileUndoRetun;
                return new CTaskData(fileUndoRetun.data.Select(it => it.saveFileId).ToList(), msgData);
            }
            catch (Exception ex)
            {
                _log.WriteLog(ELogType.Error, ex.Message, ex);
                return new CTaskData() { msgData = new CMsgData() };
            }
        }

        /// <summary>
        /// 加密文件生成替身文件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestFileTBTJAsync(CRequest request)
        {
            Trace.WriteLine("RequestFileTBTJAsync");
            try
            {
                List<FileInfo> fileInfoList = null;
                SectionGdService.UpdateState(request.SectionGd);
                if (request.HeTTabIndex == 1)
                {
                    // The contract tab always reads the Excel URL list with mode 3. Other tabs
                    // pass their own tab index as the mode.
                    fileInfoList = CommonUtil.SafeGetFileInfos(request.excelUrlList, 3, VersionXmlService.XmlDoc, request.Uri, request.SectionGd);
                }
                else
                {
                    fileInfoList = CommonUtil.SafeGetFileInfos(request.FileInfos, request.HeTTabIndex, VersionXmlService.XmlDoc, request.Uri, request.SectionGd);
                }
                int count = fileInfoList.Count;
                fileInfoList = CommonUtil.SafeCheckSealFiles(fileInfoList, request.userID, VersionXmlService.XmlDoc, request.Uri, request.SectionGd, out List<string> paths_txa);
                // The progress total is count * 2 + the number of seal text files: one pass to
                // check and one pass to create. For example, 4 files with 2 seal text files gives
                // 6/10 at this point and 10/10 after creation.
                request.ProgressFormat(null, count + paths_txa.Count, count * 2 + paths_txa.Count);
                fileInfoList = CommonUtil.SafeFileCreateTBTJ(request.HeTTabIndex, fileInfoList, paths_txa, request);
                request.ProgressFormat(null, count * 2 + paths_txa.Count, count * 2 + paths_txa.Count);
                request.IsHandled = true;
                CTaskData taskData = new CTaskData();
                taskData.Data = fileInfoList;
                return taskData;

            }
            catch (Exception error)
            {
                _log.WriteLog(ELogType.Error, error.Message, error);
                return new CTaskData() { msgData = new CMsgData() };
            }
        }

        /// <summary>
        /// 投标插数
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestTouBChGAsync(CRequest request)
        {
            string jsonString = await RequestHttpPostJsonAsync(request.Uri + "/TouBChg");
            DateTime time = request.StartTime;
            DebugHelper.WriteLog(jsonString, "PostTouBChg" + time.ToString("yyMMddHHmmss"));
            TouBChgReturn touBChgRetun = Newtonsoft.Json.JsonConvert.DeserializeObject<TouBChgReturn>(jsonString);
            request.ProgressFormat(null, 1, 1);
            CMsgData msgData = touBChgRetun;
            // Returns the bid ID followed by the QK ID, in that order. A null data object throws
            // here.
            return new CTaskData(new List<string>() { touBChgRetun.data.tblxrsTouBId, touBChgRetun.data.tblxrsQKID }, msgData);
        }

        /// <summary>
        /// 投标清空活动
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestTouBZLAsync(CRequest request)
        {
            string jsonString = await RequestHttpPostJsonAsync(request.Uri + "/TouBZL");
            DateTime time = request.StartTime;
            DebugHelper.WriteLog(jsonString, "PostTouBZL" + time.ToString("yyMMddHHmmss"));
            TouBZLReturn touBZLRetun = Newtonsoft.Json.JsonConvert.DeserializeObject<TouBZLReturn>(jsonString);
            request.ProgressFormat(null, 1, 1);
            CMsgData msgData = touBZLRetun;
            // A missing data array yields an empty list instead of throwing.
            var blStringList = touBZLRetun.data?.Select(it => it.BL).ToList() ?? new List<string>();
            return new CTaskData(blStringList, msgData);
        }

        /// <summary>
        /// 企快活动
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestTouBQKAsync(CRequest request)
        {
            var jsonString = await RequestHttpPostJsonAsync(request.Uri + "/TouBQKGD");
            DateTime time = request.StartTime;
            var fileName = "PostTouBQK" + time.ToString("yyMMddHHmmss");
            DebugHelper.WriteLog(jsonString, fileName);
            var touBQKRetun = jsonString.DeserializeFromString<TouBQKReturn>();
            request.ProgressFormat(null, 1, 1);
            var msgData = touBQKRetun.ToCastTo<CMsgData>();
            var result = new CTaskData(null, msgData);
            return result;
        }

        /// <summary>
        /// 加密投标
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestJiaMTJAsync(CRequest request)
        {
            await Task.Run(() =>
            {
                Trace.WriteLine("RequestJiaMTJAsync");
                return RequestJiaMTJ(request);
            });
            // The result of RequestJiaMTJ is dropped, and callers always get null.
            return null;
        }


        /// <summary>
        /// 获取上传状态
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestUploadStatusAsync(CRequest request)
        {
            string jsonString = await RequestHttpPostCommonDataAsync(request.Uri + "/UploadStatus", RequestFormat.Json);
            DateTime time = request.StartTime;
            DebugHelper.WriteLog(jsonString, "PostUploadStatus");
            UploadStatusReturn uploadStatusRetun = Newtonsoft.Json.JsonConvert.DeserializeObject<UploadStatusReturn>(jsonString);
            int count = uploadStatusRetun.data.Count;
            int errorNumber = 0;
            for (int i = 0; i < count; i++)
            {
                var filworkitemId = request.Helper.GetvalueFor(uploadStatusRetun.data[i].saveFileId);
                var filinfo = request.Helper.GetworkitemInfoFor(filworkitemId);
                if (filinfo == null)
                {
                    // A saveFileId with no local work item stops the whole status pass. CSV lines
                    // already written for earlier entries stay in the log.
                    ExceptionEx.ThrowException($"标书上传失败,找不到对应的标书文件名称,ID:{filworkitemId}");
                }
                string outputString = string.Format("{0},{1},{2},{3}", filinfo.gdid, uploadStatusRetun.data[i].resCode, uploadStatusRetun.data[i].resMsg, time.ToString("yyMMddHHmmss"));
                File.AppendAllText(request.file_upload + "-标书上传日志.csv", outputString + "\r\n");
                request.ProgressFormat(null, i + 1, count + 1);
                // Code 500002 marks the file as failed and adds to the error count. The loop still
                // finishes, so every status line is written to the CSV before the exception below
                // is thrown.
                if (uploadStatusRetun.data[i].resCode == "500002")
                {
                    errorNumber++;
                    if (FaPXXService.SetError(request.SectionGd.GUID, filworkitemId, filinfo.gdid, filinfo.FileName))
                    {
                        outputString = string.Format("插入SYS_CLOUDDOCUMENTERROR成功：[{0}-{1}]", filworkitemId, filinfo.FileName);
                        File.AppendAllText(request.file_upload + "-标书上传日志.csv", outputString + "\r\n");
                    }

                }
                else if (uploadStatusRetun.data[i].resCode == "500004")
                {
                    // For code 500004, the package is moved to the next state only when every file
                    // in it has reached C1.
                    var isAll = FaPXXService.IsALLState_C1(request.SectionGd.GUID, filworkitemId);
                    if (isAll)
                    {
                        Tbl_PackageService.UpdateState_C2(filinfo.Tbl_PackageGUID);
                    }
                }
            }
            if (errorNumber > 0)
            {
                throw new Exception("上传图片错误");
            }
            request.ProgressFormat(null, count + 1, count + 1);
            SectionGdService.UpdateState(request.SectionGd);
            CMsgData msgData = uploadStatusRetun;
            return new CTaskData(uploadStatusRetun.data.Select(it => it.saveFileId).ToList(), msgData);
        }

        /// <summary>
        /// 获取票缎图片信息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestTianYKPXXAsync(CRequest request)
        {
            // The retry window is counted from NowTime, not from the moment of this call. Once
            // NowTime + RetryMinute has passed, the request is refused before anything is sent.
            if (request.NowTime.AddMinutes(request.RetryMinute) < DateTime.Now)
                throw new Exception("请求时间已超时，请重新点击【请求】按钮。");

            string jsonString;
            try
            {
                jsonString = await RequestHttpPostCommonDataAsync(request.Uri + "/TianYKPXX", RequestFormat.Json);
            }
            catch
            {
                // One retry only, after a blocking 5 second sleep on the current thread. The
                // window is checked again before retrying, and a second failure propagates to the
                // caller.
                Thread.Sleep(5000);
                if (request.NowTime.AddMinutes(request.RetryMinute) < DateTime.Now)
                    throw new Exception("请求时间已超时，请重新点击【请求】按钮。");
                jsonString = await RequestHttpPostCommonDataAsync(request.Uri + "/TianYKPXX", RequestFormat.Json);
            }

            DateTime time = request.StartTime;
            DebugHelper.WriteLog(jsonString, "PostTianYKPXX");
            TianYKPXXReturn tianYKPXXRetun = Newtonsoft.Json.JsonConvert.DeserializeObject<TianYKPXXReturn>(jsonString);
            CMsgData msgData = tianYKPXXRetun;

            int count = tianYKPXXRetun.data.Count;
            var Tbl_WORKITEMList = SectionGdService.Get_Tbl_WORKITEM(request.SectionGd.GUID);
            var Tbl_PackageList = Tbl_PackageService.GetList(request.SectionGd.GUID);
            for (int i = 0; i < count; i++)
            {
                var packageUID = tianYKPXXRetun.data[i].packageUID;
                var Tbl_Package = Tbl_PackageList.Find(it => it.UID == packageUID);
                if (Tbl_Package == null)
                {
                    // A package UID from the server that is missing from the local cache aborts
                    // the whole pass, and the message asks the user to refresh the cache.
                    ExceptionEx.ThrowException($"请求错误信息出错！填空标包中不存在标包UID，标包UID为“{packageUID}”。\r\n请更新缓存内容。");
                }

                var bianHao = tianYKPXXRetun.data[i].bianHao;
                ETblPackageType packageType;
                if (request.FrmMain.isKfcg)
                    packageType = ETblPackageType.开标辅助;
                else
                    packageType = ETblPackageType.填空;

                // The package can override the type chosen from isKfcg. Only 填空 and 开标辅助 are
                // handled, and any other type throws.
                packageType = Tbl_Package.CreateType(packageType);

                switch (packageType)
                {
                    case ETblPackageType.填空:
                        {
                            var Tbl_WORKITEMs = Tbl_WORKITEMList.FindAll(it => it.Tbl_PackageGUID == Tbl_Package.GUID);
                            var packageUid = tianYKPXXRetun.data[i].packageUID;
                            new FaPCheck(request, Tbl_WORKITEMs, Tbl_Package, packageUid).FaPXlsxCheck(tianYKPXXRetun.data[i].wenJianDZ, bianHao);
                            request.ProgressFormat(null, i + 1, count + 1);
                            break;
                        }
                    case ETblPackageType.开标辅助:
                        {
                            CJGFZParam cJGFZParam = request.FrmMain.CreateJGFZParam(bianHao, tianYKPXXRetun.data[i].packageUID, Tbl_Package);
                            var cJGFZ = cJGFZParam.cJGFZ;
                            // This call is not awaited, so the loop moves on and progress is
                            // reported before the chapter Excel work has finished.
                            this.RequestChapterExcelAsync(request, ETblPackageType.开标辅助, cJGFZ, cJGFZParam.biaoHaoList, cJGFZParam.bh_name, cJGFZParam.downUrl);
                            request.ProgressFormat(null, i + 1, count + 1);
                            break;
                        }
                    default:
                        ExceptionEx.ThrowException($"{this.GetType().Name}.{nameof(RequestTianYKPXXAsync)}");
                        break;
                }

            }

            return new CTaskData(tianYKPXXRetun.data.Select(it => it.fileWorkItemMd5ID).ToList(), msgData);

        }

        /// <summary>
        /// 保存票缎图片信息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestTianYKPXXSaveAsync(CRequest request)
        {
            if (request.NowTime.AddMinutes(request.RetryMinute) < DateTime.Now)
                throw new Exception("请求时间已超时，请重新点击【请求】按钮。");

            string jsonString;
            try
            {
                jsonString = await RequestHttpPostJsonAsync(request.Uri + "/TianYKPXXSave");
            }
            catch
            {
                Thread.Sleep(5000);
                if (request.NowTime.AddMinutes(request.RetryMinute) < DateTime.Now)
                    throw new Exception("请求时间已超时，请重新点击【请求】按钮。");

                jsonString = await RequestHttpPostJsonAsync(request.Uri + "/TianYKPXXSave");
            }
            DateTime time = request.StartTime;
            DebugHelper.WriteLog(jsonString, "PostTianYKPXXSave");
            TianYKPXXSaveReturn tianYKPXXSaveReturn = Newtonsoft.Json.JsonConvert.DeserializeObject<TianYKPXXSaveReturn>(jsonString);
            int count = tianYKPXXSaveReturn.data.Count;
            using (Db db = new Db())
            {
                List<Tbl_WORKITEM> Tbl_WORKITEMList = SectionGdService.Get_Tbl_WORKITEM(request.SectionGd.GUID);
                for (int i = 0; i < count; i++)
                {
                    var bh = tianYKPXXSaveReturn.data[i].bianHao;
                    // The number is normalised first. Entries whose number comes out empty are
                    // skipped, with no insert and no ZKTB flag, but they still advance the
                    // progress.
                    bh = FaPXXService.ToRepairBH(bh);

                    var workitemName = request.Helper.GetworkitemNameFor(tianYKPXXSaveReturn.data[i].fileWorkItemMd5ID);
                    DebugHelper.WriteLog(workitemName + ":" + bh);
                    request.ProgressFormat(null, i + 1, count + 1);

                    if (!string.IsNullOrEmpty(bh))
                    {

                        // Each row gets a new GUID ID, so a repeated save inserts duplicate rows
                        // for the same section and work item.
                        int id = db.Insertable(new ZB_DBDATA
                        {
                            ID = Guid.NewGuid().ToString(),
                            GUID = request.SectionGd.GUID,
                            DBNAME = workitemName,
                            DBSWNO = bh,
                            DESCRIPTION = tianYKPXXSaveReturn.data[i].biaoHao,
                            SPARE1 = tianYKPXXSaveReturn.data[i].mingChen,
                            SPARE2 = tianYKPXXSaveReturn.data[i].fileMd5ID
                        }).ExecuteCommand();

                        Tbl_WORKITEMService.SetZKTB(request.SectionGd.GUID, workitemName);
                    }
                }
                SectionGdService.UpdateState(request.SectionGd);
                return new CTaskData(null, tianYKPXXSaveReturn);
            }
        }

        /// <summary>
        /// 获取IP地址
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestGetIPAsync(CRequest request)
        {
            string jsonString = await RequestHttpPostCommonDataAsync(request.Uri + "/GetIP", RequestFormat.Json);
            DateTime time = request.StartTime;
            // The response is logged under the UploadStatus log name.
            DebugHelper.WriteLog(jsonString, "PostUploadStatus");
            GetIpReturn getIpButurn = Newtonsoft.Json.JsonConvert.DeserializeObject<GetIpReturn>(jsonString);
            request.ProgressFormat(null, 1, 1);
            return new CTaskData(null, getIpButurn);
        }

        /// <summary>
        /// 获取电话投标企快辅助 - 衍射专用接口!!!!!
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestShangChQK_DaoCh_Async(CRequest request)
        {
            string jsonString = await RequestHttpPostJsonAsync(request.Uri + "/ShangChDianChQKFZ");
            DateTime time = request.StartTime;
            DebugHelper.WriteLog(jsonString, "PostShangChDianChQKFZ" + time.ToString("yyMMddHHmmss"));
            ShangChDianChQKFZReturn ShangChDianChQKFZRetun = Newtonsoft.Json.JsonConvert.DeserializeObject<ShangChDianChQKFZReturn>(jsonString);
            request.ProgressFormat(null, 1, 1);
            CMsgData msgData = ShangChDianChQKFZRetun;
            return new CTaskData(null, msgData);
        }

        /// <summary>
        /// 获取投标企快 - 衍射专用接口!!!!!
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestTouBQKTJ_DaoCh_Async(CRequest request)
        {
            string jsonString = await RequestHttpPostJsonAsync(request.Uri + "/TouBQKTJGD");
            DateTime time = request.StartTime;
            DebugHelper.WriteLog(jsonString, "/TouBQKTJGD" + time.ToString("yyMMddHHmmss"));
            TouBQKTJ_DaoChReturn TouBQKTJReturn = Newtonsoft.Json.JsonConvert.DeserializeObject<TouBQKTJ_DaoChReturn>(jsonString);
            request.ProgressFormat(null, 1, 1);
            CMsgData msgData = TouBQKTJReturn;
            return new CTaskData(null, msgData);
        }

        /// <summary>
        /// 文件删除
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestFileDeleteRequestAsync(CRequest request)
        {
            string jsonString = await RequestHttpPostCommonDataAsync(request.Uri + "/FileDeleteRequest", RequestFormat.Json);
            DateTime time = request.StartTime;
            DebugHelper.WriteLog(jsonString, "PostFileDeleteRequest");
            FileDeleteReturn fileDeleteReturn = Newtonsoft.Json.JsonConvert.DeserializeObject<FileDeleteReturn>(jsonString);
            request.ProgressFormat(null, 1, 1);
            var msgData = fileDeleteReturn.ToCastTo<CMsgData>();
            return new CTaskData(fileDeleteReturn.data.Select(it => it.saveFileId).ToList(), msgData);
        }

        /// <summary>
        /// 检查电子章
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestFPCheckAsync(CRequest request)
        {
            string jsonString;
            try
            {
                // If reading the stored JSON fails, the user sees a message box and no check is
                // run.
                jsonString = FaPXXService.GetFaPXW(request.SectionGd.GUID);
            }
            catch (Exception ex)
            {
                ex.Message.MsgBox();
                return new CTaskData { msgData = new CMsgData() };
            }

            dynamic jjjj = JObject.Parse(jsonString);
            var dataArray = jjjj.data as dynamic;
            await FaPCheck(request, dataArray, true);
            return new CTaskData { msgData = new CMsgData() };
        }

        /// <summary>
        /// 检查电子章(指定列表)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestFPCheckListAsync(CRequest request)
        {
            using (FrmLoading frmLoading = new FrmLoading(request.FrmMain, "正在开启，请稍后..."))
            {
                frmLoading.StartMarquee();
                frmLoading.ShowIt();
                await Task.Factory.StartNew(() =>
                {
                    Trace.WriteLine("RequestFPCheckListAsync");

                    List<HeTFaPXX> dataArray = new List<HeTFaPXX>();
                    foreach (var path in request.paths_txa)
                    {
                        var txtString = File.ReadAllText(path);
                        // Each text file holds the body of a JSON object without its braces. It is
                        // wrapped into {"data":[{...}]} so it can be parsed, and only savePath is
                        // read from it.
                        var jsonString = $"{{\"data\":[{{{txtString}}}]}}";
                        dynamic jjjj = JObject.Parse(jsonString);
                        var dataList = jjjj.data as dynamic;
                        var dataItem = dataList[0] as dynamic;
                        var xmlPath = dataItem.savePath as string;
                        var faPxxs = request.FrmMain.inquirerCHttp.FaPTableAdapter.GetDataByPath(xmlPath);
                        // Files whose path has no row in the table are skipped silently, so the
                        // list passed to the check can be shorter than the list of text files.
                        if (faPxxs.Select().Any())
                        {
                            var faPxx = faPxxs[0];
                            var heT = new HeTFaPXX(faPxx.ID, faPxx.GONGGAO, faPxx.MINGCHENG);
                            dataArray.Add(heT);
                        }
                    }
                    // Blocks the worker thread until the seal check has finished, so the loading
                    // form is disposed only after its last update.
                    FaPCheck(request, dataArray, false, frmLoading).Wait();
                });
            }
            return new CTaskData { msgData = new CMsgData() };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task FaPCheck(CRequest request, List<HeTFaPXX> faPxxlist, bool bl, FrmLoading frmLoading = null)
        {
            Trace.WriteLine("FaPCheck");

            int count = 0;
            int total = faPxxlist.Count;
            Stopwatch stopwatchAll = new Stopwatch();
            Stopwatch stopwatchPerOne = new Stopwatch();
            stopwatchAll.Start();
            foreach (var item in faPxxlist)
            {
                stopwatchPerOne.Reset();
                stopwatchPerOne.Start();

                // Seals are matched to an item by exact, case-sensitive file name against
                // mingchen.
                var datas = request.fafaDS.FaFaDZZhang.Where(it => string.Equals(it.FILENAME, item.mingchen));

                Action errAction = () =>
                {
                    item.state = "验证结果：未知错误";
                    item.result = "未知错误";
                };

                var sealList = new List<SealData>();
                foreach (var sealFile in datas)
                {
                    var sealData = new SealData(sealFile.FILEPATH, sealFile.gesturePic, sealFile.Stamp_Character);
                    sealList.Add(sealData);
                }
                // When the API reports failure, the item gets the unknown-error state, and no
                // success or failure record is written for it.
                SealData.QRCheckApi(sealList, out List<SealState> list, out bool isSuccess);
                if (isSuccess)
                {
                    var jieguo = new CheckResult
                    {
                        fafaTime_verificationTime = list.Select(it => it.VerificationTime).ToHeTString(),
                        gesturePic_matchStatus = list.Select(it => it.GesturePicMatchStatus).ToHeTString(),
                        isTimeUp = list.Select(it => it.IsTimeUp).OfType<string>().SBool(),
                        reliability = list.Select(it => it.Reliability).OfType<string>().SBool(),
                        teshuStampCharacter = list.Select(it => it.TeshuStampCharacter).ToHeTString(),
                        validation = list.Select(it => it.Validation).OfType<string>().SBool(),
                        result = list.Select(it => it.Result ?? "").ToHeTString(),
                        state = list.Select(it => it.State ?? "").ToHeTString(),
                    };

                    var isAllSuccess = true;
                    foreach (var result in list)
                    {
                        Trace.WriteLine($"Timeup {result.IsTimeUp}");
                        Trace.WriteLine($"verification {jieguo.GetType().GetField("fafaTime_verificationTime").GetValue(jieguo)}");
                        Trace.WriteLine($"reliability {result.Reliability}\r\nState {result.State}");
                        Trace.WriteLine(result.Result);
                        // Checks run in this order: expired, then reliability other than "TRUE",
                        // then result other than "验证通过". The first one that fails ends the loop.
                        // The comparisons are exact and case-sensitive, and a null result counts
                        // as a failure.
                        if (result.IsTimeUp == "TRUE")
                        {
                            isAllSuccess = false;
                            break;
                        }
                        if (!string.Equals(result.Reliability, "TRUE"))
                        {
                            isAllSuccess = false;
                            break;
                        }
                        if (!string.Equals(result.Result, "验证通过"))
                        {
                            isAllSuccess = false;
                            break;
                        }
                    }

                    if (isAllSuccess)
                    {
                        // An item with no ID is only filled in memory and is not written back
                        // through UpdateVerify. SetSuccess_D1 and SetFail below are still called
                        // with the null ID.
                        if (faPxxlist[count].ID == null)
                        {
                            faPxxlist[count].VALIDATION = CConvert.ObjectToString(jieguo.validation);
                            faPxxlist[count].ISTIMEUP = CConvert.ObjectToString(jieguo.isTimeUp);
                            faPxxlist[count].FAFATIME = CConvert.ObjectToString(jieguo.fafaTime_verificationTime);
                            faPxxlist[count].RELIABILITY = CConvert.ObjectToString(jieguo.reliability);
                            faPxxlist[count].TESHUSTAMPCHARACTER = CConvert.ObjectToString(jieguo.teshuStampCharacter);
                            faPxxlist[count].GESTUREPARTMATCHSTATE = CConvert.ObjectToString(jieguo.gesturePic_matchStatus);
                            faPxxlist[count].RESULT = CConvert.ObjectToString(jieguo.result);
                        }
                        else
                        {
                            // For stored items the display state and result are cleared. The empty
                            // check further down then always sets them to "未知错误", on a pass and on
                            // a fail.
                            faPxxlist[count].state = null;
                            faPxxlist[count].result = null;

                            faPxxlist[count].VALIDATION = CConvert.ObjectToString(jieguo.validation);
                            faPxxlist[count].ISTIMEUP = CConvert.ObjectToString(jieguo.isTimeUp);
                            faPxxlist[count].FAFATIME = CConvert.ObjectToString(jieguo.fafaTime_verificationTime);
                            faPxxlist[count].RELIABILITY = CConvert.ObjectToString(jieguo.reliability);
                            faPxxlist[count].TESHUSTAMPCHARACTER = CConvert.ObjectToString(jieguo.teshuStampCharacter);
                            faPxxlist[count].GESTUREPARTMATCHSTATE = CConvert.ObjectToString(jieguo.gesturePic_matchStatus);
                            faPxxlist[count].RESULT = CConvert.ObjectToString(jieguo.result);

                            FaPXXService.UpdateVerify(faPxxlist[count], jieguo);
                        }
                        FaPXXService.SetSuccess_D1(request.SectionGd.GUID, faPxxlist[count].ID);//防伪验证通过
                    }
                    else
                    {
                        if (faPxxlist[count].ID == null)
                        {
                            faPxxlist[count].state = JsonToString(jieguo.state, "state");
                            faPxxlist[count].result = JsonToString(jieguo.result, "result");


                            faPxxlist[count].VALIDATION = CConvert.ObjectToString(jieguo.validation);
                            faPxxlist[count].ISTIMEUP = CConvert.ObjectToString(jieguo.isTimeUp);
                            faPxxlist[count].FAFATIME = CConvert.ObjectToString(jieguo.fafaTime_verificationTime);
                            faPxxlist[count].RELIABILITY = CConvert.ObjectToString(jieguo.reliability);
                            faPxxlist[count].TESHUSTAMPCHARACTER = CConvert.ObjectToString(jieguo.teshuStampCharacter);
                            faPxxlist[count].GESTUREPARTMATCHSTATE = CConvert.ObjectToString(jieguo.gesturePic_matchStatus);
                            faPxxlist[count].RESULT = CConvert.ObjectToString(jieguo.result);
                        }
                        else
                        {
                            faPxxlist[count].state = null;
                            faPxxlist[count].result = null;

                            faPxxlist[count].VALIDATION = CConvert.ObjectToString(jieguo.validation);
                            faPxxlist[count].ISTIMEUP = CConvert.ObjectToString(jieguo.isTimeUp);
                            faPxxlist[count].FAFATIME = CConvert.ObjectToString(jieguo.fafaTime_verificationTime);
                            faPxxlist[count].RELIABILITY = CConvert.ObjectToString(jieguo.reliability);
                            faPxxlist[count].TESHUSTAMPCHARACTER = CConvert.ObjectToString(jieguo.teshuStampCharacter);
                            faPxxlist[count].GESTUREPARTMATCHSTATE = CConvert.ObjectToString(jieguo.gesturePic_matchStatus);
                            faPxxlist[count].RESULT = CConvert.ObjectToString(jieguo.result);

                            FaPXXService.UpdateVerify(faPxxlist[count], jieguo);
                        }
                        FaPXXService.SetFail(request.SectionGd.GUID, faPxxlist[count].ID);//防伪验证失败
                    }
                }
                else
                {
                    errAction();
                }
                // When no state or result text was set by any branch, the item falls back to the
                // unknown-error text, so the list never shows an empty result.
                bool isEmpty = true;
                if (!string.IsNullOrEmpty(faPxxlist[count].state))
                {
                    isEmpty = false;

                }
                if (!string.IsNullOrEmpty(faPxxlist[count].result))
                {
                    isEmpty = false;

                }
                if (isEmpty)
                {
                    errAction();

                }

                count++;

                request.ProgressFormat(null, count, total);

                if (frmLoading != null)
                {
                    frmLoading.TXT = $"{count}/{total}";
                    frmLoading.RefreshIt();
                }
            }

            if (frmLoading != null)
            {
                frmLoading.CloseIt();
            }
            stopwatchAll.Stop();
            // The elapsed milliseconds are added to DateTime's zero value only so they can be
            // formatted as HH:mm:ss. A run of 24 hours or longer would wrap around.
            var dt = new DateTime().AddMilliseconds(stopwatchAll.ElapsedMilliseconds);
            var timeString = dt.ToString("HH:mm:ss.fffffff");
            Trace.WriteLine($"检查电子章总耗时 {timeString}");
            request.FrmMain.tsMainStatus.Text = "解析结束";
        }

        /// <summary>
        /// 生成章节文件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestFileOpenTempAsync(CRequest request)
        {
            try
            {
                List<FileInfo> fileInfoList = new List<FileInfo>();
                request.ProgressFormat(null, 0, 1);
                fileInfoList = CommonUtil.SafeGetFileInfos(request.excelUrlList, 3, VersionXmlService.XmlDoc, request.Uri, request.SectionGd);
                string sendJson = CommonUtil.SafeGetJsonString(fileInfoList);
                // The JSON is built before the tab check, but the contract tab ignores it and
                // rebuilds the file list inside ImportTempHeT.
                var json = SafeMakeNewFileXTemp_JsonString(sendJson);
                if (request.HeTTabIndex == 1)
                {
                    return await ImportTempHeT(request, EMessageType.OpenTemp, null, null, null);
                }
                else
                {
                    return new CTaskData(fileInfoList, json);
                }
            }
            catch (Exception error)
            {
                _log.WriteLog(ELogType.Error, error.Message, error);
                return new CTaskData() { Data = null, msgData = new CMsgData() { resCode = "-1", resMsg = "生成章节文件" } };
            }


        }

        /// <summary>
        /// 合同倒入
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> ImportTempHeT(CRequest request, EMessageType messageType, CJGHTYChapter chapter, string fileName, FrmLoading frmLoading)
        {
            // OpenTemp builds its JSON locally. CreateDBTBack fetches it with Type=9 and reads the
            // _1 settings file instead of _ALL.
            int type = 0;
            string setName = "SYS_CONTRACT_XTEMP_SET_ALL";
            switch (messageType)
            {
                case EMessageType.OpenTemp:
                    type = 3;
                    break;
                case EMessageType.CreateDBTBack:
                    type = 9;
                    setName = "SYS_CONTRACT_XTEMP_SET_1";

                    break;
                default:
                    ExceptionEx.ThrowException($"{this.GetType().Name}.{nameof(ImportTempHeT)}");
                    break;
            }
            // When no loading form is passed in, one is created here and never closed in this
            // method.
            if (frmLoading == null)
            {
                frmLoading = new FrmLoading(request.FrmMain);
                frmLoading.StartMarquee();
                frmLoading.ShowIt();
            }

            string jsonString = "";
            switch (messageType)
            {
                case EMessageType.OpenTemp:
                    {
                        List<FileInfo> fileInfoList = new List<FileInfo>();
                        request.IncreaseCount(2);
                        request.SetProgress();
                        fileInfoList = CommonUtil.SafeGetFileInfos(request.excelUrlList, 3, VersionXmlService.XmlDoc, request.Uri, request.SectionGd);
                        string sendJson = CommonUtil.SafeGetJsonString(fileInfoList);
                        jsonString = SafeMakeNewFileXTemp_JsonString(sendJson);
                        break;

                    }
                case EMessageType.CreateDBTBack:
                    jsonString = await RequestHttpPostCommonDataAsync(request.Uri + $"/CreateDBTBack?Type={type}", RequestFormat.Json);
                    break;
                default:
                    ExceptionEx.ThrowException($"{this.GetType().Name}.{nameof(ImportTempHeT)}");
                    break;
            }
            if (!request.IsDispose)
            {
                request.CurrentCount++;
                request.SetProgress();
            }
            DateTime time = request.StartTime;
            DebugHelper.WriteLog(jsonString, "Post " + messageType.ToString() + time.ToString("yyMMddHHmmss"));
            CreateDBTBackReturn createDBTBackRetun;

            createDBTBackRetun = Newtonsoft.Json.JsonConvert.DeserializeObject<CreateDBTBackReturn>(jsonString);
            CMsgData msgData = createDBTBackRetun;
            // Cancelling or disposing throws an exception with no message. The caller has to treat
            // a blank message as a cancel.
            if (request.IsDispose || request.FrmMain.isCanceled)
            {
                throw new Exception();
            }

            // A failed response is only acted on when no file name was given. Depending on the
            // remote flags, the network-halt flag and the chapter setting, it throws, returns
            // null, or asks the user whether to continue.
            if (!createDBTBackRetun.success && string.IsNullOrEmpty(fileName))
            {
                if (request.RemoteHelper.GetOne(request.UpLoaderBase.TheRemoteUrlBase).GetEnumFor(GDuJKSQ.UpFile_Chapter_NoCheck))
                {
                    throw new Exception(createDBTBackRetun.message);
                }
                if (request.FrmMain.isNetHalt)
                    return null;
                if (IsNotWarningIf61())
                {
                    throw new Exception(createDBTBackRetun.message);
                }
                else if (request.FrmMain.CJGMessageBoxForm1.useChapter != CJGMessageBoxForm1.UseChapterTrue)
                {
                    var result = request.FrmMain.CJGMessageBoxForm1.ShowForm("合同", $"{createDBTBackRetun.message}\r\n是否继续生成文件。", true, true, false);
                    if (result != EDialogResult.OK)
                    {
                        request.FrmMain.CJGMessageBoxForm1.Show();
                        throw new Exception("取消继续生成文件");
                    }
                }
            }
            string xmlString = null;
            // The loop repeats until it breaks or the request is disposed. Each pass reads the
            // current dialog decision, saves it, and rebuilds the XML. Because the XML is appended
            // to the settings file, every pass adds another copy to that file.
            while (!request.IsDispose)
            {
                var decision = request.FrmMain.CJGMessageBoxForm1.decision;
                HeTService.SaveHeTDecision(decision);

                var isConfirm = VersionService.IsConfirm;//确认上传
                switch (messageType)
                {
                    case EMessageType.OpenTemp:
                        xmlString = HeTService.GetMakeNewXml_XTemp_0(out request.NowTime, request.AddressUrl, decision);
                        break;
                    case EMessageType.CreateDBTBack:
                        xmlString = HeTService.GetMakeNewXml_XTemp_1(out request.NowTime, request.AddressUrl, decision);
                        break;
                    default:
                        ExceptionEx.ThrowException($"{this.GetType().Name}.{nameof(ImportTempHeT)}");
                        break;
                }

                var input = CGlobal.DownUrlFolder + setName + ".xml";

                // Outside the standard document type, the XML is first mapped through the
                // SYS_CONTRACT_XTEMP_SET grid before it is written.
                if (request.FrmMain.vs != EDocumentSS.标准)
                {
                    var xComumTempForGrid = HeTService.GetXComumTempForGrid(xmlString);
                    using (var setData = CommonUtil.CreateCMySetData("SYS_CONTRACT_XTEMP_SET"))
                    {
                        setData.GetData(xComumTempForGrid);
                        xmlString = setData.GetXMLString();
                        File.AppendAllText(input, xmlString);
                    }
                }
                else
                {
                    File.AppendAllText(input, xmlString);
                }
                bool isSuccess = true;
                // Close aborts the import. For OpenTemp, any decision other than OK skips the
                // download but keeps looping. For CreateDBTBack, any decision other than OK throws
                // with the server message.
                if (decision == EDialogDecision.Close)
                {
                    throw new Exception("用户主动取消");
                }
                else if (decision == EDialogDecision.OK)
                {
                    isSuccess = true;
                }
                else
                {
                    isSuccess = false;
                }

                switch (messageType)
                {
                    case EMessageType.OpenTemp:
                        if (isSuccess)
                        {
                            Download(xmlString, setName, request);
                        }

                        break;

                    case EMessageType.CreateDBTBack:
                        if (!isSuccess)
                        {
                            throw new Exception(createDBTBackRetun.message);
                        }
                        break;

                    default:
                        ExceptionEx.ThrowException($"{this.GetType().Name}.{nameof(ImportTempHeT)}");
                        break;
                }
                if (request.IsCanceled)
                {
                    throw new Exception();
                }

                // When confirmation is on, the XML is posted with a TimeFlag taken from NowTime.
                // NowTime was just set by the XML builder through the out parameter.
                if (isConfirm)
                {
                    CHttpRequestContext pr = new CHttpRequestContext();
                    pr.AddUrlArg("TimeFlag", CConvert.DateTimeToTimeStampString(request.NowTime));
                    string post_uri = $"{request.Uri}/{CGlobal.ImportTempWeb}";
                    string jsonString2;
                    if (request.ContentJson == CGlobal.AAA)
                    {
                        jsonString2 = await RequestHttpPostAsync(post_uri, "xml");
                    }
                    else
                    {
                        jsonString2 = await RequestHttpPostAsync(post_uri, "xml", "parameterValue", request.IsOkJson);
                    }
                    CrudWebReturn crudWebReturn = Newtonsoft.Json.JsonConvert.DeserializeObject<CrudWebReturn>(jsonString2);
                

                    CMsgData msgData2 = crudWebReturn;
                }

                if (request.IsDispose || request.FrmMain.isCanceled)
                {
                    throw new Exception();
                }

                // Once the loading form has been disposed, the loop stops after a single pass.
                if (frmLoading == null || frmLoading.cEventHandle.IsDisposed)
                {
                    break;
                }
                else
                {
                    if (request.FrmMain.isNetHalt || request.RemoteHelper.GetOne(request.UpLoaderBase.TheRemoteUrlBase).GetEnumFor(GDuJKSQ.UpFile_TestDBTXML))
                        return null;
                    if (IsNotWarningIf10())
                    {
                        break;
                    }
                    else if (messageType == EMessageType.CreateDBTBack && request.FrmMain.CJGMessageBoxForm1.useChapter != CJGMessageBoxForm1.UseChapterTrue)
                    {
                        var result = request.FrmMain.CJGMessageBoxForm1.ShowForm("合同", $"{createDBTBackRetun.message}\r\n请检查文件是否满足评标软件导入要求。", true, false, false);
                        if (result == EDialogResult.OK)
                        {
                            request.FrmMain.CJGMessageBoxForm1.Show();
                            break;
                        }
                        else
                        {
                            throw new Exception("用户取消操作");
                        }
                    }
                    else if (request.FrmMain.CJGMessageBoxForm1.useChapter != CJGMessageBoxForm1.UseChapterTrue)
                    {
                        var result = request.FrmMain.CJGMessageBoxForm1.ShowForm("合同", $"{createDBTBackRetun.message}\r\n请检查文件是否满足评标软件导入要求。", true, true, false);
                        if (result == EDialogResult.OK)
                        {
                            request.FrmMain.CJGMessageBoxForm1.Show();
                            break;
                        }
                    }
                }
            }

            return new CTaskData() { Data = null, msgData = msgData };
        }

        /// <summary>
        /// 加密投标 票塔修
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestJiaMTJPDAsync(CRequest request)
        {
            await Task.Factory.StartNew(() =>
            {
                Trace.WriteLine("RequestJiaMTJPDAsync");

                RequestJiaMTJPD(request);
            });
            return null;
        }

        /// <summary>
        /// 心跳
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CTaskData> RequestXintiaoAsync(CRequest request)
        {
            string jsonString = await RequestHttpPostJsonAsync(request.Uri + "/xintiao");
            DateTime time = request.StartTime;
            DebugHelper.WriteLog(jsonString, "Postxintiao" + time.ToString("yyMMddHHmmss"));
            SetSoftWareXinTiaoReturn setSoftWareXinTiao = Newtonsoft.Json.JsonConvert.DeserializeObject<SetSoftWareXinTiaoReturn>(jsonString);
            request.ProgressFormat(null, 1, 1);
            var msgData = setSoftWareXinTiao.ToCastTo<CMsgData>();
            return new CTaskData(null, msgData);
        }

        /// <summary>
        /// 更新现场审核信息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CMsgData> UpdXianChSh(CRequest request, int xcnum)
        {
            Db db = new Db();
            string serverString = db.Queryable<ZB_FILEFX_STATISTIC>().
                Where(it => it.GDSECTIONIND == request.SectionGd.GUID && it.QUESTIONINFO.Contains("未找到投标单位信息")).Select(it => it.QUESTIONINFO).ToList().FirstOrDefault();

            string pattern = @"ID\:""([^""]+)""";
            // When no statistic row matches, serverString is null and Regex.Match throws. A match
            // replaces the table with a single entry for the current version number.
            string regexString = Regex.Match(serverString, pattern).Groups[1].ToString();
            if (!string.IsNullOrEmpty(regexString))
            {
                request.XCDataSetTable = new List<XCDataSetInfo>();
                request.XCDataSetTable.Add(new XCDataSetInfo()
                {
                    bh = request.BanBenHao,
                    mc = request.SectionGd.GONGGAO,
                    pass = "1",
                    nssj = "",
                    cssj = "",
                    ysm = "",
                    zj = MainType.shenBaoZJ,
                    dlqr = new List<User_Confirm>()
                });

            }

            foreach (var item in request.XCDataSetTable)
            {
                if (item.nssj == "")
                {
                    // Reads the 19 characters after "上传时间:", which is a yyyy-MM-dd HH:mm:ss
                    // timestamp. The +6 is the length of that label including the colon. Text that
                    // is too short throws.
                    item.nssj = serverString.Substring(serverString.IndexOf("上传时间:") + 6, 19);
                }
            }

            var msgData = new CMsgData();
            var xcUser = new CurrentUser();
            string jsonString = await RequestHttpPostCommonDataAsync(request.Uri + "/Xcsh", RequestFormat.Json);
            // Only entries with the current version number are kept. An empty list throws at [0].
            request.XCDataSetTable = request.XCDataSetTable.Where(it => it.bh == request.BanBenHao).ToList();
            XCDataSetInfo data = request.XCDataSetTable[0];
            string escapeString = Regex.Unescape(jsonString);
            ReJiaoXCShReturn xianChShRetun = Newtonsoft.Json.JsonConvert.DeserializeObject<ReJiaoXCShReturn>(escapeString);
            // Success is decided by a raw substring check on the unescaped JSON, not by the parsed
            // object. A space after the colon would count as a failure.
            if (escapeString.Contains("success\":true"))
            {
                data.cssj = xianChShRetun.data.shSJ;
                data.ysm = xianChShRetun.data.zjYsm;
                foreach (var dlUser in request.XCDataSetTable[0].dlqr)
                {
                    User_Confirm user_Confirm = new User_Confirm();
                    user_Confirm.gdid = request.SectionGd.GUID;
                    user_Confirm.gdName = request.SectionGd.GONGGAO;
                    user_Confirm.bh = xcnum;
                    user_Confirm.account = dlUser.account;//账号
                    user_Confirm.name = dlUser.name;//姓名
                    user_Confirm.qrtime = dlUser.qrtime;//确认时间
                    user_Confirm.iszj = dlUser.iszj;//是否是专家
                    user_Confirm.zjlx = dlUser.zjlx;//专家类型
                    user_Confirm.zjzc = dlUser.zjzc;//专家职称
                    user_Confirm.zjzw = dlUser.zjzw;//专家职务     
                    user_Confirm.zjdw = dlUser.zjdw;//专家单位     
                    Db.GetInstance().Insertable(user_Confirm).ExecuteCommand();
                }
            }
            else
            {
                // Confirming users are stored on both paths. Only the failure path stops progress
                // and returns the error code.
                data.cssj = Msg.time;
                data.ysm = "";
                foreach (var dlUser in data.dlqr)
                {
                    User_Confirm user_Confirm = new User_Confirm();
                    user_Confirm.gdid = request.SectionGd.GUID;
                    user_Confirm.gdName = request.SectionGd.GONGGAO;
                    user_Confirm.bh = xcnum;
                    user_Confirm.account = dlUser.account;//账号
                    user_Confirm.name = dlUser.name;
                    user_Confirm.qrtime = dlUser.qrtime;//确认时间
                    user_Confirm.iszj = dlUser.iszj;//是否是专家
                    user_Confirm.zjlx = dlUser.zjlx;//专家类型
                    user_Confirm.zjzc = dlUser.zjzc;//专家职称
                    user_Confirm.zjzw = dlUser.zjzw;//专家职务     
                    user_Confirm.zjdw = dlUser.zjdw;//专家单位     
                    Db.GetInstance().Insertable(user_Confirm).ExecuteCommand();
                }

                string tips = "文件可能被截取,请重新下载后再检查本地dll文件！";
                request.ProgressStop("ProgressStopA", tips);
                msgData.resMsg = tips;
                msgData.resCode = Msg.resCodeXC_SG;
                msgData.success = false;
                msgData.message = tips;
            }
            return msgData;
        }

        /// <summary>
        /// 放弃标书
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<CTaskData> RequestTaskErrMsgAddAsync(CRequest request)
        {
            string jsonString = await RequestHttpPostCommonDataAsync(request.Uri + "/TaskErrMsgAdd", RequestFormat.Json);
            TaskErrMsgAddReturn taskErrMsgAddRetun = Newtonsoft.Json.JsonConvert.DeserializeObject<TaskErrMsgAddReturn>(jsonString);
            request.ProgressFormat(null, 1, 1);
            return new CTaskData(null, taskErrMsgAddRetun);
        }
        #endregion

        /// <summary>
        /// 验证行/列
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ValidateRowsColumns(DataTable dt, IList<string> columns, ref string err_msg)
        {
            List<string> columnNames = dt.Columns.OfType<DataColumn>().Select(c => c.ColumnName).ToList();
            // A required column counts as present when any table column name ends with it, so a
            // prefixed header such as "1.金额" matches "金额". On the first missing column set the
            // method stops, and the row scan below never runs.
            var err_columns = columns.Where(a => !columnNames.Any(b => b.EndsWith(a))).ToList();
            if (err_columns.Count > 0)
            {
                err_msg = "表格列不是投标供应商费用信息内规定的格式，请更新文件或新增列" + string.Join(" ", err_columns);
                return;
            }

            // Rows are walked from the last to the first so that RemoveAt does not shift the rows
            // still to be visited. Each required cell is trimmed and written back, so callers see
            // the trimmed values even when the row is kept.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                //过滤空行
                bool is_blank = true;
                // A row is blank only when every required column is empty after trimming. Columns
                // that are not listed are ignored.
                foreach (var column in columns)
                {
                    var val = Convert.ToString(dt.Rows[i][column]).Trim();
                    dt.Rows[i][column] = val;
                    if (!string.IsNullOrEmpty(val))
                    {
                        is_blank = false;
                    }
                }
                if (is_blank)
                    dt.Rows.RemoveAt(i);
            }
            // When every row was blank, or the sheet had no rows, the table ends up empty, and
            // this is reported as a separate message from the column error.
            if (dt.Rows.Count == 0)
            {
                err_msg = "excel未识别出数据";
                return;
            }
        }

        /// <summary>
        /// 记录本机IP与MAC
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteComputerIDLog(object sender, EventArgs e)
        {
            // Several addresses are joined with spaces, and CheckValue replaces any control or
            // non-ASCII characters.
            _httpRequestFlag.IP_Local = string.Join(" ", CPublic.GetComputerIP4Address());
            _httpRequestFlag.MAC = string.Join(" ", CPublic.GetComputerMacAddress());

            _log.WriteLog(ELogType.ComputerID, _httpRequestFlag.ToString());
        }


        /// <summary>
        /// 请求头标志
        /// </summary>
        class CHttpRequestFlag
        {
            private string _ipGlobal;
            private string _companyID;
            private string _companyName;
            private bool _tycFlag;
            /// <summary>
            /// 内网IP
            /// </summary>
            public string IP_Local
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _ip; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _ip = CheckValue(value); }
            }

            /// <summary>
            /// 外网IP
            /// </summary>
            public string IP_Global
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _ipGlobal; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _ipGlobal = value; }
            }

            public string IP
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    if (IP_Global != "")
                    {
                        if (_ip != "")
                        {
                            return IP_Global + " " + _ip;
                        }
                        else
                        {
                            return IP_Global;
                        }
                    }
                    else
                    {
                        return _ip;
                    }
                }
            }

            /// <summary>
            /// MAC地址
            /// </summary>
            public string MAC
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _mac; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _mac = CheckValue(value); }
            }

            /// <summary>
            /// CPUID
            /// </summary>
            public string CPUID
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _cpuid; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _cpuid = CheckValue(value); }
            }

            /// <summary>
            /// 磁盘ID
            /// </summary>
            public string DiskID
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _diskID; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _diskID = CheckValue(value); }
            }

            /// <summary>
            /// 公司ID
            /// </summary>
            public string CompanyID
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _companyID; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _companyID = value; }
            }

            /// <summary>
            /// 公司名称
            /// </summary>
            public string CompanyName
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _companyName; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _companyName = value; }
            }

            public bool TYCFlag
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _tycFlag; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _tycFlag = value; }
            }
            private string _ip;
            private string _mac;
            private string _cpuid;
            private string _diskID;


            /// <summary>
            /// 输出
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ToString()
            {
                return string.Format("IP={0};MAC={1};CPUID={2};DiskID={3}", IP, MAC, CPUID, DiskID);
            }

            /// <summary>
            /// 验证取值
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private string CheckValue(string value)
            {
                // Every character below 32 or at 127 and above is replaced with '-', so tabs,
                // newlines and any non-ASCII text in a machine value cannot break the single-line
                // "IP=...;MAC=..." record. For example, "AB\tCD" becomes "AB-CD". A null value
                // throws here on value.Length.
                List<char> cs = new List<char>();
                for (int i = 0; i < value.Length; i++)
                {
                    char c = value[i];
                    if ((c < 32) || (c >= 127))
                    {
                        cs.Add(c);
                    }
                }
                if (cs.Count > 0)
                {
                    for (int i = 0; i < cs.Count; i++)
                    {
                        value = value.Replace(cs[i], '-');
                    }
                }
                return value;
            }

            /// <summary>
            /// Flags are built once for each CHttp instance. IP and MAC are filled in later by
            /// WriteComputerIDLog.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public CHttpRequestFlag()
            {
                // All strings start as string.Empty rather than null, because IP compares against
                // "" and ToString formats these values directly.
                _ipGlobal = string.Empty;
                _companyID = string.Empty;
                _companyName = string.Empty;
                _ip = string.Empty;
                _mac = string.Empty;
                _cpuid = string.Empty;
                _diskID = string.Empty;
            }
        }

        /// <summary>
        /// 上传文件参数
        /// </summary>
        partial class CUploadFileParam
        {

            private string _requestUri;
            private string _requestCheckUri;
            private string _saveFileID;
            private string _saveFileContentID;
            private string _wenJXQID;
            private string xq;
            private string xr;
            private string xs;
            private string xt;

            private string xu;
            private string xv;
            private string xw;
            private DateTime xx;

            private Func<Stopwatch, int, long, long, bool> xy;
            private CancellationToken xz;
            /// <summary>
            /// 请求Url
            /// </summary>
            public string requestUri
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _requestUri; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _requestUri = value; }
            }

            /// <summary>
            /// 请求Url
            /// </summary>
            public string requestCheckUri
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _requestCheckUri; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _requestCheckUri = value; }
            }

            // 保存图片id
            public string saveFileID
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _saveFileID; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _saveFileID = value; }
            }

            // 保存线下原始pdf文件信息
            public string saveFileContentID
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _saveFileContentID; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _saveFileContentID = value; }
            }

            //动态文档服务接口返回文档唯一识别码
            public string wenJXQID
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _wenJXQID; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _wenJXQID = value; }
            }

        }
    }
}
