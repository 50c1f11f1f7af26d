/*
 * Wraps several server endpoints for app version lookup, app package download, project versions,
 * agents and bid credit and procurement queries. Each method reads its input from
 * request.MessageData and posts through PostAsync or DownloadFileAsync using addresses from
 * _URIServerConfig. It deserializes the JSON reply and wraps the outcome in a CTaskData. Status 0
 * carries an error message in Data and Status 1 carries the payload, so callers branch on Status
 * rather than on exceptions for expected failures.
 */
using CloudBiddingFileTool.Class.HttpEntitys;
using My.General;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http.Formatting;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using static CloudBiddingFileTool.Class.HttpJsonClassObj;

namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {
        #region Version
        /// <summary>
        /// Posts the fixed app key to the version endpoint and returns the deserialized data on
        /// success or the server's msg text on failure.
        /// </summary>
        public async Task<CTaskData> GetAppVersionAsync(CRequest request)
        {
            CTaskData result;
            try
            {
                var resultData = await PostAsync(request, _URIServerConfig.AppVersionURI, new ContentAppVersionParams<string>("<app-key>"));
                var resultObj = JsonSerializer.Deserialize<AppVersionMsg>(resultData);
                // A reply code of 200 is the server's success marker; any other code becomes
                // Status 0 with the server's own message.
                if (resultObj.code != 200)
                {
                    result = new CTaskData
                    {
                        Request = request,
                        Status = 0,
                        Data = resultObj.msg
                    };
                }
                else
                {
                    result = new CTaskData
                    {
                        Request = request,
                        Status = 1,
                        Data = resultObj.data
                    };
                }
            }
            catch (System.Exception ex)
            {
                // Unexpected errors such as network or JSON failures are rethrown unchanged, so
                // callers see them as exceptions and not as Status 0 results.
                throw;
            }
            finally
            {
            }
            return result;
        }

        /// <summary>
        /// Downloads an app package to a temporary zip and checks it against the expected MD5 when
        /// one is given. It then renames the file through CWebPage.RenameUpgradeFilename and
        /// returns the new path on success.
        /// </summary>
        public async Task<CTaskData> GetAppAsync(CRequest request, CancellationToken cancellationToken)
        {
            CTaskData result;
            try
            {
                // MessageData must be a Tuple of id, expected MD5 and a download address; any
                // other shape returns Status 0 without a network call.
                if (!(request.MessageData is System.Tuple<int, string, string> appInfo))
                {
                    result = new CTaskData { Request = request, Status = 0, Data = "传入参数格式不正确" };
                    return result;
                }
                var id = appInfo.Item1;
                // A null or blank MD5 becomes empty. The request address then ends in a trailing
                // slash, for example ".../7/".
                var md5 = String.IsNullOrWhiteSpace(appInfo.Item2) ? String.Empty : appInfo.Item2.Trim();
                var downURI = appInfo.Item3;
                // The temporary zip path is derived from the download address by
                // CPublic.GetTempFileName. The delete calls below remove this file on each failure
                // path.
                var SavePath = CPublic.GetTempFileName(downURI, "v", ".zip",true);
                var appURI = $"{_URIServerConfig.AppWebDistZipURI}/{id}/{md5}";
                var downloadResult = await DownloadFileAsync(request, appURI, SavePath, true, null, cancellationToken);
                // A failed download returns the download's own result, after deleting whatever was
                // written to SavePath.
                if (downloadResult.Status == 0)
                {
                    File.Delete(SavePath);
                    result = downloadResult;
                    return result;
                }
                var MD5 = CPublic.HashFileMD5String(SavePath);
                // Only a 32-character expected hash is compared, ignoring case, so an empty or
                // malformed expected value skips verification. For example, "ABC…" (32 characters)
                // matching a computed "abc…" passes.
                if (md5.Length == 32 && !MD5.Equals(md5, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    File.Delete(SavePath);
                    result = new CTaskData
                    {
                        Request = request,
                        Status = 0,
                        Data = $"文件校验不匹配！{md5}!={MD5}"
                    };
                    return result;
                }
                string NewFile;
                try
                {
                    // The computed MD5, not the expected one, is passed to the rename, so the name
                    // reflects the file's actual content.
                    NewFile = CWebPage.RenameUpgradeFilename(SavePath, id, MD5);
                }
                catch (System.Exception ex)
                {
                    File.Delete(SavePath);
                    result = new CTaskData
                    {
                        Request = request,
                        Status = 0,
                        Data = $"原始文件重命名出错！错误：{ex.Message}！"
                    };
                    return result;
                }
                // On success, Data holds the renamed file path, and the temporary name no longer
                // exists.
                result = new CTaskData
                {
                    Request = request,
                    Status = 1,
                    Data = NewFile
                };
            }

            catch (System.Exception ex)
            {
                throw;
            }
            finally
            {
            }
            return result;
        }
        #endregion

        #region Project

        /// <summary>
        /// Asks the server for version information on a set of projects identified by a list of
        /// ids.
        /// </summary>
        public async Task<CTaskData> PostProjectVersionAsync(CRequest request)
        {
            CTaskData result;
            try
            {
                // MessageData must be a List of strings; anything else returns Status 0 with a
                // format message.
                if (!(request.MessageData is System.Collections.Generic.List<string> projectIds))
                {
                    result = new CTaskData { Request = request, Status = 0, Data = "传入参数格式不正确" };
                    return result;
                }
                // The ids are sent as one comma-separated string, for example ["12","15"] becomes
                // "12,15" and an empty list becomes "".
                var resultData = await PostAsync(request, _URIServerConfig.ProjectVersionURI, new ContentProjectVersionParams<string>(string.Join(",", projectIds)));
                var resultObj = JsonSerializer.Deserialize<ProjectVersionMsg>(resultData);
                if (resultObj.code != 200)
                {
                    result = new CTaskData
                    {
                        Request = request,
                        Status = 0,
                        Data = resultObj.msg
                    };
                    return result;
                }
                result = new CTaskData
                {
                    Request = request,
                    Status = 1,
                    Data = resultObj.data
                };
            }
            catch (System.Exception ex)
            {
                throw;
            }
            finally
            {
            }
            return result;
        }

        /// <summary>
        /// Fetches the agent list and converts each returned item into a CAgent holding only its id
        /// and name.
        /// </summary>
        public async Task<CTaskData> GetAgentsAsync(CRequest request)
        {
            CTaskData result;
            try
            {
                var resultData = await PostAsync(request, _URIServerConfig.AgentsURI);
                var resultObj = JsonSerializer.Deserialize<AgentMsg>(resultData);
                if (resultObj.code != 200)
                {
                    result = new CTaskData
                    {
                        Request = request,
                        Status = 0,
                        Data = resultObj.msg
                    };
                    return result;
                }
                var agents = new System.Collections.Generic.List<CAgent>();
                // The order of the server's list is kept in the returned List of CAgent.
                foreach (var item in resultObj.data)
                {
                    agents.Add(new CAgent { ID = item.id, Name = item.name });
                }
                result = new CTaskData
                {
                    Request = request,
                    Status = 1,
                    Data = agents
                };
            }

            catch (System.Exception ex)
            {
                throw;
            }
            finally
            {
            }
            return result;
        }

        /// <summary>
        /// 根据企业名称获取信用接口查到的投标单位信用信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public async Task<CTaskData> GetBiaobPCMsgAsync(CRequest request)
        {
            // Queries bid credit records for a company. When the first query fails with the
            // specific "company not found" message, it runs a registration and retry sequence
            // before building the project list.
            CTaskData result;
            try
            {
                // MessageData must be a Tuple of the company name and an agency name, where the
                // agency name is used only to fill ZhaoBDLJG below.
                if (!(request.MessageData is System.Tuple<string, string> order))
                {
                    result = new CTaskData { Request = request, Status = 0, Data = "传入参数格式不正确" };
                    return result;
                }
                var CompanyName = order.Item1;
                var ZhaoBDLJGName = order.Item2;
                var URI = _URIServerConfig.BIAOBPCURI;
                // The first credit query passes 0 as the second parameter. Retries below pass 0 or
                // 1 depending on how the TYC lookup went.
                var resultData = await PostAsync(request, URI, new ContentBiaobPCParams<string, int>(CompanyName, 0));
                System.Console.WriteLine(resultData);
                var resultObj = JsonSerializer.Deserialize<BiaobPCMsg>(resultData);
                bool DoQueryPC = false;
                // Only this exact failure message triggers the fallback. Any other non-200 reply
                // goes to the else branch and returns Status 0 directly.
                if (resultObj.code != 200 && resultObj.msg== "投标信用查询失败，请检查填报的单位名称是否存在。") { DoQueryPC = true; }

                if (DoQueryPC) 
                {
                    try
                    {
                        // The TYC check and lookup post the company name held in _httpRequestFlag,
                        // not the Item1 value used for the credit query.
                        resultData = await PostAsync(request, _URIServerConfig.TYCCheckURI, new ContentTYCParams<string>(_httpRequestFlag.CompanyName));
                        var tycCheckObj = JsonSerializer.Deserialize<TianYChMsg>(resultData);
                        // A non-200 check means the company is not yet registered. The TYC lookup
                        // is then tried, and on success its data is saved to the server before the
                        // credit query is retried with 0.
                        if (tycCheckObj.code != 200)
                        {
                            var tycData = await PostAsync(request, _URIServerConfig.TYCURI, new ContentTYCParams<string>(_httpRequestFlag.CompanyName));
                            var tycObj = JsonSerializer.Deserialize<TianYChMsg>(tycData);
                            if (tycObj.code == 200)
                            {
                                //重新获取了其他公司则保存到服务器
                                var tycSaveData = await PostAsync(request, _URIServerConfig.TYCSaveURI, tycObj.data);
                                var tycSaveObj = JsonSerializer.Deserialize<Msg>(tycSaveData);
                                if (tycSaveObj.code == 200)
                                {
                                    //重新投标信用查询新公司
                                    resultData = await PostAsync(request, _URIServerConfig.BIAOBPCURI, new ContentBiaobPCParams<string, int>(CompanyName, 0));
                                }
                                else
                                {
                                    // If saving the looked-up company fails, the credit query is
                                    // retried with 1, the same value used when TYC has no record
                                    // of the company.
                                    resultData = await PostAsync(request, _URIServerConfig.BIAOBPCURI, new ContentBiaobPCParams<string, int>(CompanyName, 1));
                                }
                            }
                            else
                            {
                                //天眼查未收录公司
                                resultData = await PostAsync(request, _URIServerConfig.BIAOBPCURI, new ContentBiaobPCParams<string, int>(CompanyName, 1));
                            }
                        }
                        else
                        {
                            //平台已登记该公司，重新投标信用查询
                            resultData = await PostAsync(request, _URIServerConfig.BIAOBPCURI, new ContentBiaobPCParams<string, int>(CompanyName, 0));
                        }
                        // The retried reply replaces resultObj, so the project list below is built
                        // from the retry and not from the first failed query.
                        resultObj = JsonSerializer.Deserialize<BiaobPCMsg>(resultData);
                        if (resultObj.code != 200)
                        {
                            result = new CTaskData { Request = request, Status = 0, Data = resultObj.msg };
                            return result;
                        }
                    }
                    catch
                    {
                        //天眼查API网络错误
                        result = new CTaskData { Request = request, Status = 0, Data = resultObj.msg };
                        // Any exception in the fallback sequence returns Status 0 with the first
                        // query's failure message. These exceptions are not rethrown like the
                        // others.
                        return result;
                    }
                }
                else if (resultObj.code != 200)
                {
                    result = new CTaskData { Request = request, Status = 0, Data = resultObj.msg };
                    return result;
                }
                // The counter gives each project a one-based sequence number as text, so three
                // records get "1", "2" and "3".
                int i = 0;
                var pDatas = new System.Collections.Generic.List<CProject>();
                foreach (var pData in resultObj.data)
                {
                    // ZhaoBDLJG is filled only when the record's organization equals the queried
                    // company name, and is empty otherwise. IsBaoMB is false only when hasBmb is
                    // exactly "是", so null, "否" or any other value gives true.
                    pDatas.Add(new CProject
                    {
                        ID = pData.id,
                        XuH = $"{++i}",
                        XiangMBH = pData.pcItemCode,
                        XiangMMCh = pData.pcItemName,
                        LunCID = pData.lunciId,
                        LunC = pData.turnNum,
                        ShengF = pData.shengName,
                        ZhaoBDLJG = pData.organization == CompanyName ? ZhaoBDLJGName : string.Empty,
                        JieBShJ = pData.zbEndDate,
                        CaiGLX = pData.cglx,
                        IsBaoMB = pData.hasBmb == null || pData.hasBmb != "是",
                        baoJiaEndTime = pData.baoJiaEndTime,
                        IsInvoice = pData.isInvoice,
                        Bzwd = pData.bzwd,
                    });
                }
                result = new CTaskData
                {
                    Request = request,
                    Status = 1,
                    Data = pDatas
                };
            }
            catch (System.Exception ex)
            {
                throw;
            }
            finally
            {
            }
            return result;
        }

        /// <summary>
        /// 根据采购人或新项目编号获取采购信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public async Task<CTaskData> GetBiaobLCMsgAsync(CRequest request)
        {
            // Fetches procurement information for a purchaser name or project number and returns
            // the server's data unchanged.
            CTaskData result;
            try
            {
                // MessageData must be a string; any other type returns Status 0 before any request
                // is sent.
                if (!(request.MessageData is string caigrmc))
                {
                    result = new CTaskData { Request = request, Status = 0, Data = "传入参数格式不正确" };
                    return result;
                }
                // The text is posted as given, with no trimming or empty check, so an empty string
                // is still sent to the server.
                var resultData = await PostAsync(request, _URIServerConfig.LCXXURI, new ContentBiaobLCxParams<string>(caigrmc)); ;
                var resultObj = JsonSerializer.Deserialize<BiaobLCMsg>(resultData);
                if (resultObj.code != 200)
                {
                    result = new CTaskData { Request = request, Status = 0, Data = resultObj.msg };
                    return result;
                }
                result = new CTaskData
                {
                    Request = request,
                    Status = 1,
                    Data = resultObj.data
                };
            }
            catch (System.Exception ex)
            {
                throw;
            }
            finally
            {
            }
            return result;
        }
        #endregion
    }
}
