/*
 * Fetches project, tender-part, part-status and file-requirement data from the bidding server for
 * this partial HTTP client. Each method first checks that request.MessageData has the type it
 * expects, posts to an address from _URIServerConfig through PostAsync, and deserializes the JSON
 * reply. A reply code other than 200 yields a CTaskData with Status 0 and the server message.
 * Otherwise it yields Status 1 with the mapped data. RequestProjectPartStatusAsync can chain into
 * PostProjectVersionAsync, reusing the same request object.
 */
using CloudBiddingFileTool.Class.HttpEntitys;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using CloudBiddingFileTool.Properties;
namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// http通讯
    /// </summary>
    internal partial class CHttp: IDisposable
    {
        /// <summary>
        /// Posts the keyword and returns the server's data list unchanged on success; a MessageData
        /// that is not a string fails at once with a fixed failure message and no network call.
        /// </summary>
        public async Task<CTaskData> RequestProjectsAsync(CRequest request)
        {
            if (!(request.MessageData is string keyWord)) 
                return new CTaskData() {Request=request,Status=0,Data = "请求失败"};
            string res = await PostAsync(request, _URIServerConfig.XiangMLCFLURI,
                new{keyWord = keyWord});
            BiaobLCFLMsg msg = JsonSerializer.Deserialize<BiaobLCFLMsg>(res);
            if (msg.code != 200) return new CTaskData()
            {
                Request = request,
                Status = 0,
                Data = msg.msg
            };
            return new CTaskData()
            {
                Request = request,
                Status = 1,
                Data = msg.data
            };
        }
        
        /// <summary>
        /// Expects a tuple of the current project page and the bidding nodes already known locally;
        /// returns the server's total count together with one page of parts.
        /// </summary>
        public async Task<CTaskData> RequestProjectPartsAsync(CRequest request)
        {
            if (!(request.MessageData is Tuple<CProjectPage, List<CBiddingNode>> messageData))
                return new CTaskData() { Request = request, Status = 0, Data = "请求失败" };
            CProjectPage proPage = messageData.Item1;
            List<CBiddingNode> biddingNodes = messageData.Item2;
            // The company id comes from _httpRequestFlag, while the round id, name filters and
            // paging come from the page object, so the server filters and pages the results
            // itself.
            string res = await PostAsync(request, _URIServerConfig.BIAOBWJURI, 
                new { lid = proPage.Project.LunCID, companyId = _httpRequestFlag.CompanyID,
                    FBiaoName=proPage.SearchParam.FBiaoName, FBaoName = proPage.SearchParam.FBaoName,
                    pageNo=proPage.SearchParam.PageNum,pageSize = proPage.SearchParam.PageSize });
            BiaobWJMsg msg = JsonSerializer.Deserialize<BiaobWJMsg>(res);
            if (msg.code != 200) return new CTaskData()
            {
                Request = request,
                Status = 0,
                Data = msg.msg
            };
            // Row numbers continue across pages: PageNum 3 with PageSize 20 gives 40, so the first
            // row on that page is numbered "41".
            int itemNo = (proPage.SearchParam.PageNum - 1) * proPage.SearchParam.PageSize;
            // Clamps the start to 0 when PageNum is 0 or lower, so numbering then begins at "1".
            if (itemNo < 0)itemNo = 0;
            List<CProjectPart> proParts = new List<CProjectPart>();
            foreach (var biaobWJ in msg.data)
            {
                proParts.Add(new CProjectPart()
                {
                    ID = biaobWJ.id,
                    XuH = $"{++itemNo}",
                    BeiZh = biaobWJ.beizhu,
                    BiaoID = biaobWJ.ssfbiaoid,
                    BiaoMCh = biaobWJ.ssfbiaomc,
                    BaoID = biaobWJ.ssfbaoid,
                    BaoMCh = biaobWJ.ssfbaomc,
                    BaoH = biaobWJ.ssfbaobh,
                    WenJLXID = biaobWJ.sswjlx,
                    WenJLX = biaobWJ.name,
                    BanB = biaobWJ.version,
                    BiaoLX = biaobWJ.classify,
                    FaBShJ = biaobWJ.zbStartDate,
                    JieBShJ = biaobWJ.zbEndDate,
                    ProjectID = biaobWJ.sspc,
                    ProjectName = proPage.Project.XiangMMCh,
                    LunCID = biaobWJ.sslc,
                    tongBZhT = biddingNodes.Any(d=>d.ID == biaobWJ.ssfbaoid) 
                        ? "1" 
                        : "0",
                    Bzwd = proPage.Project.Bzwd
                });
            }
            // Item1 is msg.total from the server, not proParts.Count, so callers can size the
            // pager from it.
            return new CTaskData() { Request = request, Status = 1, Data = new Tuple<int, List<CProjectPart>>(msg.total,proParts) };
        }
        /// <summary>
        /// Expects a tuple of parts and a flag; refreshes those parts by id and, if the flag is
        /// set, also gathers the version of each round they belong to.
        /// </summary>
        public async Task<CTaskData> RequestProjectPartStatusAsync(CRequest request)
        {
            if (!(request.MessageData is Tuple<List<CProjectPart>, bool> messageData))
                return new CTaskData() { Request = request, Status = 0, Data = "请求失败" };
            List<CProjectPart> proParts = messageData.Item1;
            List<string> ids = proParts.Select(d=>d.ID).ToList();
            bool getVersion = messageData.Item2;
            string res = await PostAsync(request, _URIServerConfig.BIAOBWJTBURI, 
                new { ids = ids });
            Console.WriteLine(res);
            BiaobWJTreeMsg msg = JsonSerializer.Deserialize<BiaobWJTreeMsg>(res);
            if (msg.code != 200) return new CTaskData()
            {
                Request = request,
                Status = 0,
                Data = msg.msg
            };
            List<CProjectPart> proFiles = new List<CProjectPart>();
            Dictionary<string, int> proVersionDict = new Dictionary<string, int>();

            foreach (BiaobWJTree wj in msg.data)
            {
                proFiles.Add(new CProjectPart()
                {
                    ID = wj.id,
                    BeiZh = wj.beizhu,
                    BiaoID = wj.ssfbiaoid,
                    BiaoID_Selected = wj.ssfbiaoidNew,
                    BiaoMCh = wj.ssfbiaomc,
                    BiaoMCh_Selected = wj.ssfbiaomcNew,
                    BaoID = wj.ssfbaoid,
                    BaoID_Selected = wj.ssfbaoidNew,
                    BaoMCh = wj.ssfbaomc.TrimEnd(';').Replace(';', ','),
                    BaoMCh_Selected = wj.ssfbaomcNew,
                    BaoH = wj.ssfbaobh,
                    WenJLXID = wj.sswjlx,
                    WenJLX = wj.name,
                    BanB = wj.version,
                    BiaoLX = wj.classify,
                    FaBShJ = wj.zbStartDate,
                    JieBShJ = wj.zbEndDate,
                    ProjectID = wj.sspc,
                    ProjectName = wj.pcName,
                    LunCID = wj.sslc,
                    CaiGLX = wj.cglx,
                    IsBaoMB = wj.hasBmb==null||wj.hasBmb!="0",
                    isInvoice = wj.isInvoice!=null &&wj.isInvoice=="1",
                    baoJiaEndTime = wj.baoJiaEndTime,
                    Bzwd = proParts[0].Bzwd
                });
                // Collects each distinct round id once; 0 is its version until the server supplies
                // one.
                proVersionDict[wj.sslc] = 0;
            }
            if (getVersion && proVersionDict.Count != 0)
            {
                // Overwrites the caller's MessageData with the round ids, because
                // PostProjectVersionAsync reads its input from there; the CTaskData returned below
                // then carries this list rather than the original tuple.
                request.MessageData = proVersionDict.Keys.ToList();
                CTaskData versionResponse = await PostProjectVersionAsync(request);
                // If the version call fails or returns another data type, every round keeps
                // version 0 and the method still reports success.
                if (versionResponse.Status == 1 )
                {
                    if (versionResponse.Data is List<ProjectVersion> data)
                    {
                        foreach (ProjectVersion proVer in data)
                            proVersionDict[proVer.lcId] = proVer.version;
                    }
                }
            }
            return new CTaskData() { Request = request, Status = 1, Data = new Tuple<List<CProjectPart>, Dictionary<string, int>>(proFiles, proVersionDict) };
        }

        /// <summary>
        /// Expects a list of tender ids and sends one request per id, in order, building a map from
        /// each id to its required file entries.
        /// </summary>
        public async Task<CTaskData> RequestTableResourceAsync(CRequest request)
        {
            if (!(request.MessageData is List<string> messageData))
                return new CTaskData() { Request = request, Status = 0, Data = "请求失败" };
            Dictionary<string, List<CFileContent>> tenderId2Contents = new();
            foreach(var tenderId in messageData)
            {
                string res = await PostAsync(request, _URIServerConfig.BIAOBWJSCURI, new {id=tenderId });
                BiaobWjxxMsg msg = JsonSerializer.Deserialize<BiaobWjxxMsg>(res);
                // The first failing id stops the loop, and results already gathered for earlier
                // ids are discarded.
                if (msg.code != 200)
                    return new CTaskData()
                    {
                        Request = request,
                        Status = 0,
                        Data = msg.msg
                    };

                List<CFileContent> contents = new();
                foreach (BiaobWjxx wjxx in msg.data)
                {
                    contents.Add(new CFileContent()
                    {
                        ID = wjxx.id,
                        Name = wjxx.name, 
                        MultiFile = wjxx.sfdwj,
                        FileFilter= wjxx.wjhz,
                        ShiFBT= wjxx.sfbt,
                        ZhaoBiaoWJID = wjxx.zhaobiaowjId,
                        ZhaoBiaoWJLXID = wjxx.sswjlx,
                        WenJXQID = wjxx.wjxqId
                    });
                }
                // A repeated id is still requested again, and its latest result replaces the
                // earlier one in the map.
                tenderId2Contents[tenderId] = contents;
            }
            return new CTaskData()
            {
                Request = request,
                Status = 1,
                Data = tenderId2Contents
            };
        }
    }
}
