/*
 * Builds the full request URLs for the application's server calls by joining a base root address
 * with fixed relative path constants. The main root, and two separate roots, are read from gPublic
 * when the object is constructed. The main root can hold several comma-separated addresses. One of
 * them is chosen at random, and every URI property reads whichever one is current. When a request
 * fails with a socket error that names one of two hard-coded endpoints, RequestUseNextPathRoot
 * passes the failing endpoint to UseNextPathRoot. That method moves the shared index to the next
 * root, so later property reads return URLs on the new host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Security.Policy;
using System.Text.Json;
using System.Text.Json.Nodes;
using CloudBiddingFileTool.Class;

namespace CloudBiddingFileTool.Class
{
    internal class CUriServerConfig
    {
        /// <summary>
        /// Holds a single root string taken as-is. Unlike the main root, it is never split or
        /// rotated, so URIs built on it do not take part in failover.
        /// </summary>
        string PATH_ROOT_TYC;
        string PATH_ROOT_JGH_FP;

        public CUriServerConfig() {
            // The list must exist before the PATH_ROOT setter on the next line runs, because that
            // setter clears and fills this list.
            _path_root_list = new List<string>();
            PATH_ROOT = gPublic.gHttpServerUri;
            PATH_ROOT_TYC = gPublic.gHttpServerTYCUri;
            PATH_ROOT_JGH_FP = gPublic.gHttpServerJGHFPUri;
        }

        /// <summary>
        /// Current position in _path_root_list. The setter sets it at random, UseNextPathRoot
        /// advances it, and the getter resets it to 0 when it is out of range.
        /// </summary>
        private int _path_root_index;
        private readonly List<string> _path_root_list;

        /// <summary>
        /// Returns the currently selected root, so the value can differ from call to call after a
        /// failover.
        /// </summary>
        public string RootURI { get { return PATH_ROOT; } }
        /// <summary>
        /// Each URI property is computed on every read rather than cached, so a root switch takes
        /// effect on the next read. For example, root R plus "/ver_self" gives "R/ver_self".
        /// </summary>
        public string AppVersionURI { get { return PATH_ROOT + PATH_APP_VERSION; } }
        public string AppWebDistZipURI { get { return PATH_ROOT + PATH_APP_WEB_DIST_ZIP; } }
        public string AppUpgradeURI { get { return PATH_ROOT + PATH_APP_UPGRADE; } }

        public string ProjectVersionURI { get { return PATH_ROOT + PATH_PRO_VERSION; } }
        public string AgentsURI { get { return PATH_ROOT + PATH_AGENTS; } }
        public string BIAOBPCURI { get { return PATH_ROOT + PATH_BIAOBPC; } }
        public string BIAOBWJURI { get { return PATH_ROOT + PATH_BIAOBWJ; } }
        public string BIAOBWJTBURI { get { return PATH_ROOT + PATH_BIAOBWJTB; } }
        public string LXRURI { get { return PATH_ROOT + PATH_LXR; } }
        public string LXRADDURI { get { return PATH_ROOT + PATH_LXR_ADD; } }
        public string LXRDelURI { get { return PATH_ROOT + PATH_LXR_DEL; } }
        public string LXRDefURI { get { return PATH_ROOT + PATH_LXR_DEF; } }

        public string ZDLXRURI { get { return PATH_ROOT + PATH_ZDLXR; } }

        public string ZBZTURI { get { return PATH_ROOT + PATH_ZBZT; } }
        public string TJZTURI { get { return PATH_ROOT + PATH_TJZT; } }
        public string BIAOBWJSCURI { get { return PATH_ROOT + PATH_BIAOBWJSC; } }
        public string NDPCCURI { get { return PATH_ROOT +  PATH_NDPC; } }
        public string LCXXURI { get { return PATH_ROOT + PATH_LCXX; } }
        public string LCXXTBQK { get { return PATH_ROOT + PATH_TBQK; } }
        public string UploadURI { get { return PATH_ROOT + PATH_UPLOAD; } }
        public string UploadCheckURI { get { return PATH_ROOT + PATH_UPLOAD_Check; } }
        public string UploadCheckFileURI { get { return PATH_ROOT + PATH_UPLOAD_Check_File; } }
        public string UploadTestURI { get { return PATH_ROOT + PATH_UPLOAD_Test; } }
        public string UploadWJXXURI { get { return PATH_ROOT + PATH_UPLOAD_WJXX; } }
        public string UploadUndoURI { get { return PATH_ROOT + PATH_UPLOAD_UNDO; } }
        public string UploadUndoAllURI { get { return PATH_ROOT + PATH_UPLOAD_UNDO_ALL; } }
        public string UploadTBTJURI { get { return PATH_ROOT + PATH_UPLOAD_TBTJ; } }
        public string TouBCGURI { get { return PATH_ROOT + PATH_TouBChG; } }
        public string GongSTBURI { get { return PATH_ROOT + PATH_GongSTB; } }
        public string TouBZLURI { get { return PATH_ROOT + PATH_TouBZL; } }
        public string JiaMTJURI { get { return PATH_ROOT + PATH_JiaMTJ; } }
        public string XiangMLCFLURI { get { return PATH_ROOT + PATH_XiangMLCFL; } }
        public string TYKPXXURI { get { return PATH_ROOT + PATH_TianYKPXX; } }
        public string TYKPXXSaveURI { get { return PATH_ROOT + PATH_TianYKPXX_Save; } }
        public string TYCCheckURI { get { return PATH_ROOT + PATH_TYC_Check; } }
        public string TYCSaveURI { get { return PATH_ROOT + PATH_TYC_Save; } }
        /// <summary>
        /// These two use the separate root captured in the constructor, so they keep pointing at
        /// the same host regardless of failover on the main root.
        /// </summary>
        public string TYCURI { get { return PATH_ROOT_TYC + PATH_TYC; } }
        public string TYCGetIPURI { get { return PATH_ROOT_TYC + PATH_TYC_GetIP; } }

        public string ShangChQK_DaoCh_URI { get { return PATH_ROOT + PATH_ShangChQK_DaoCh; } }
        public string TouBQKTJ_DaoCh_URI1 { get { return PATH_ROOT + PATH_TouBQKTJ_DaoCh1; } }
        public string TouBQKTJ_DaoCh_URI2 { get { return PATH_ROOT + PATH_TouBQKTJ_DaoCh2; } }
        public string TouBQKTJ_DaoCh_URI3 { get { return PATH_ROOT + PATH_TouBQKTJ_DaoCh3; } }
        public string TouBQKTJ_DaoCh_URI4 { get { return PATH_ROOT + PATH_TouBQKTJ_DaoCh4; } }
        public string TouBQKTJ_DaoCh_URI5 { get { return PATH_ROOT + PATH_TouBQKTJ_DaoCh5; } }
        public string TouBQKTJ_DaoCh_URI6 { get { return PATH_ROOT + PATH_TouBQKTJ_DaoCh6; } }
        public string TouBQKTJ_DaoCh_URI7 { get { return PATH_ROOT + PATH_TouBQKTJ_DaoCh7; } }
        public string TouBQKTJ_DaoCh_URI8 { get { return PATH_ROOT + PATH_TouBQKTJ_DaoCh8; } }
        public string TouBQKTJ_Delete_Tree { get { return PATH_ROOT + PATH_Delete_Tree; } }

        //政采便(解构化)
        public string JGHFPCheckURI { get { return PATH_ROOT_JGH_FP + PATH_JGH_FP_Check; } }
        /// <summary>
        /// Saving goes through the rotating main root, while the check URI above uses its own fixed
        /// root.
        /// </summary>
        public string JGHFPSaveURI { get { return PATH_ROOT + PATH_JGH_FP_Save; } }
        public string JGHHeTFaPSaveURI { get { return PATH_ROOT + PATH_JGH_HeTFaP_Save; } }

        public string XinTiaoURI { get { return PATH_ROOT + PATH_Xintiao; } }
        public string XianChShURI { get { return PATH_ROOT + PATH_XianChSh; } }
        public string errMsgAddURI { get { return PATH_ROOT + PATH_errMsgAdd; } }

        /// <summary>
        /// 其他程序粘贴来的请求方法(CHttp.cs)所用的地址；本程序的服务器没有这些接口，未配置
        /// </summary>
        public string FieldTouBChRequest { get; set; }
        /// <summary>
        /// These settable addresses have no default and stay null until some caller assigns them.
        /// Nothing in this class builds them from a root.
        /// </summary>
        public string FieldGetAgentUrl { get; set; }
        public string FieldGetProjectTurnUrlCoverTianY { get; set; }
        public string FieldGetProjectTurnUrl { get; set; }
        public string FieldGetProjectTurnTypeUrl { get; set; }
        public string FieldGetProjectTurnTypeTianY { get; set; }
        public string FieldGetProjectTurnType { get; set; }
        public string FieldGetGetProjectPartsSync { get; set; }
        public string FieldGetStandardFilelistContent { get; set; }
        public string FileTBTJGetFileList { get; set; }
        public string FieldRequestBiddingCheckTy { get; set; }
        public string FieldRequestBiddingCheck { get; set; }
        public string FileTBTJCheckFile { get; set; }
        public string FieldRequestBiddingCheckFileInfoTy { get; set; }
        public string FieldRequestBiddingCheckFileInfo { get; set; }
        public string JGH_CheckProjectTBLX { get; set; }
        public string FieldRequestBidders { get; set; }
        public string FieldRequestBiddersSave { get; set; }
        public string FieldRequestBidderSaveDelete { get; set; }
        public string TBTJ_SaveTouBWJ { get; set; }
        public string FieldSaveTouBWJUrl { get; set; }

        #region 备用node
        /// <summary>
        /// 当前地址连接失败时，转入下一个地址继续使用(此过程用户无感)
        /// </summary>
        /// <param name="ex">exception</param>
        /// <returns></returns>
        public bool RequestUseNextPathRoot(Exception ex)
        {
            // Only the exception object's own type is tested, so a SocketException wrapped inside
            // another exception does not match, and the method returns false.
            if(ex is System.Net.Sockets.SocketException)
            {
                string message = ex.Message;
                // Any other socket error, such as one naming a different endpoint, is left alone,
                // and the method returns false.
                if(message.Contains("203.0.113.12:3344") || message.Contains("203.0.113.175:12345"))
                {
                    // Takes the text after the last space as the endpoint. For a message ending
                    // "... host:port" this yields "host:port". If there is no space, or the space
                    // is the last character, the result is empty.
                    int lastIndexOfBlank = message.LastIndexOf(' ');
                    string endPoint = lastIndexOfBlank != -1 && lastIndexOfBlank + 1 < message.Length ? message.Substring(lastIndexOfBlank + 1) : string.Empty;

                    // Returns true whether or not the index actually moved, for example when the
                    // list is empty or the current root does not contain the endpoint.
                    UseNextPathRoot(endPoint);

                    return true;
                }
            }

            return false;
        }
        public void UseNextPathRoot(string endPointAddr)
        {
            // Locking on the list serializes concurrent failover reports, so two threads cannot
            // interleave the read-modify-write of the index.
            lock (_path_root_list)
            {
                // With no configured roots there is nothing to rotate to, and the modulo below
                // would divide by zero.
                if (_path_root_list.Count == 0)
                    return;

                // The index only advances when the failing endpoint belongs to the current root.
                // If another thread has already moved on, a late report about the old host does
                // not skip past the new one. With 3 roots at index 2, (2+1)%3 wraps to 0.
                if(PATH_ROOT.Contains(endPointAddr))
                    _path_root_index = (_path_root_index + 1)% _path_root_list.Count;
            }
        }
        

        /// <summary>
        /// 网址，末尾不包含/ 
        /// 可配置多个地址，以,间隔，请求教程来进行动态切换，可保持多地址高可用
        /// </summary>
        private string PATH_ROOT
        {
            get
            {
                // With no roots, every URI property degrades to just its relative path.
                if (_path_root_list.Count == 0)
                    return string.Empty;

                // Guards against an index left stale, for example one left past the end after the
                // list shrank.
                if (_path_root_index < 0 || _path_root_index >= _path_root_list.Count)
                    _path_root_index = 0;

                return _path_root_list[_path_root_index];
            }
            set
            {
                // Assigning always discards the previous roots first. A null or whitespace value
                // therefore leaves the list empty and the index untouched.
                _path_root_list.Clear();
                if(!string.IsNullOrWhiteSpace(value))
                {
                    // Empty pieces are dropped and whitespace-only ones are skipped below, and the
                    // rest are trimmed. For example, "A, B,,C" yields A, B and C.
                    string[] uriList = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach(string uri in uriList)
                    {
                        if (!string.IsNullOrWhiteSpace(uri))
                            _path_root_list.Add(uri.Trim());
                    }

                    if (_path_root_list.Count > 0)
                    {
                        Random random = new Random();
                        // Random.Next(n) returns a value from 0 to n-1, so separate instances may
                        // start on different roots of the same list.
                        _path_root_index = random.Next(_path_root_list.Count);
                    }
                    else
                        _path_root_index = 0;
                }

            }
        }
        #endregion

        /// <summary>
        /// Each path begins with "/" and is appended directly to a root that has no trailing slash.
        /// </summary>
        private static readonly string PATH_APP_VERSION = "/ver_self";
        private static readonly string PATH_APP_WEB_DIST_ZIP = "/web/dist/zip";
        private static readonly string PATH_APP_UPGRADE = "/api/upgrade";

        private static readonly string PATH_PRO_VERSION = "/version";
        private static readonly string PATH_AGENTS = "/agents";
        private static readonly string PATH_BIAOBPC = "/project/notice1";//标准片段新接口【弃用】
        private static readonly string PATH_BIAOBWJ = "/GetFileLists";//标准文件
        private static readonly string PATH_BIAOBWJTB = "/tbFile";//标准文件同步
        private static readonly string PATH_LXR = "/project/contact1";
        private static readonly string PATH_LXR_ADD = "/project/contact_add";
        private static readonly string PATH_LXR_DEL = "/project/contact_del";
        private static readonly string PATH_LXR_DEF = "/project/contact_default";

        private static readonly string PATH_ZDLXR = "/agents/choice";
        private static readonly string PATH_ZBZT = "/project/notice_info";
        private static readonly string PATH_TJZT = "/projects";
        private static readonly string PATH_BIAOBWJSC = "/project/notice_file";
        private static readonly string PATH_NDPC = "/notice/result1";//拟定片段
        private static readonly string PATH_LCXX = "/project/projectform/team";
        private static readonly string PATH_TBQK = "/project/progress";
        private static readonly string PATH_TouBChG = "/UpdateFile";//标书变更
        /// <summary>
        /// Same value as PATH_TBQK, so LCXXTBQK and GongSTBURI resolve to the same URL.
        /// </summary>
        private static readonly string PATH_GongSTB = "/project/progress";
        private static readonly string PATH_TouBZL = "/process";//流程svc
        private static readonly string PATH_JiaMTJ = "/notice/qrcode";//流程svc
        private static readonly string PATH_UPLOAD = "/tender";
        /// <summary>
        /// 基础系统
        /// </summary>
        private static readonly string PATH_UPLOAD_Check = "/cbt_api/tender/check_file";
        /// <summary>
        /// 自由投标书
        /// </summary>
        private static readonly string PATH_UPLOAD_Check_File = "/cbt_api/tender/check_file2";
        private static readonly string PATH_UPLOAD_Test = "/tender/upload_test";
        private static readonly string PATH_UPLOAD_WJXX = "/tender/file_info";
        private static readonly string PATH_UPLOAD_UNDO = "/tender/undo/all";//撤销所有上传文件
        private static readonly string PATH_UPLOAD_UNDO_ALL = "/tender/undo/file";//撤销最后一次上传文件[发生时间最后一个文件]
        private static readonly string PATH_UPLOAD_TBTJ = "/project/upload_stat";//投标文件上传统计
        private static readonly string PATH_XiangMLCFL = "/project_industry";//项目产品分类
        private static readonly string PATH_TianYKPXX = "/project_score/points";
        /// <summary>
        /// Identical to PATH_TianYKPXX, so the read and save URIs are the same address.
        /// </summary>
        private static readonly string PATH_TianYKPXX_Save = "/project_score/points";
        private static readonly string PATH_TYC_Check = "/tocCoins";
        private static readonly string PATH_TYC_Save = "/saveCoinRecord";
        private static readonly string PATH_TYC = "/uploadResult";//链接网站
        private static readonly string PATH_TYC_GetIP = "/getIpInfo";//获取ip
        private static readonly string PATH_ShangChQK_DaoCh = "/toc_bd_upload_and_download_list";

        private static readonly string PATH_TouBQKTJ_DaoCh1 = "/GongSTB";//投标情况统计导出[树状]
        /// <summary>
        /// Same value as PATH_ShangChQK_DaoCh, so ShangChQK_DaoCh_URI and TouBQKTJ_DaoCh_URI2 give
        /// the same URL.
        /// </summary>
        private static readonly string PATH_TouBQKTJ_DaoCh2 = "/toc_bd_upload_and_download_list";//投标情况统计导出[列表]
        private static readonly string PATH_TouBQKTJ_DaoCh3 = "/tender/xml/file_xml";//投标情况统计文件xml
        private static readonly string PATH_TouBQKTJ_DaoCh4 = "/tender/zip/file_xml";//投标情况统计文件xml压缩
        private static readonly string PATH_TouBQKTJ_DaoCh5 = "/tender/auto_save_project_state";//自动保存操作状态
        private static readonly string PATH_TouBQKTJ_DaoCh6 = "/tender/xml/final_file_xml";//投标情况统计文件xml[规范性响应终版]
        private static readonly string PATH_TouBQKTJ_DaoCh7 = "/tender/versionFile/get_file_xml";//文件xml[获取]
        private static readonly string PATH_TouBQKTJ_DaoCh8 = "/tender/versionFile/get_zip_xml";//文件xml[获取]


        private static readonly string PATH_Delete_Tree = "/tender/read_bd_upload_and_download_tree5";//标段操作状态

        /// <summary>
        /// Used only with the check root field, not with the rotating main root.
        /// </summary>
        private static readonly string PATH_JGH_FP_Check = "/priceResult/getRetailPriceByJson";
        private static readonly string PATH_JGH_FP_Save = "/UploadPriceFile";
        private static readonly string PATH_JGH_HeTFaP_Save = "/UploadContractFile";//合同附件上传

        private static readonly string PATH_Xintiao = "/heart/checkRoute";
        private static readonly string PATH_XianChSh = "/getWordExportNew";

        private static readonly string PATH_errMsgAdd = "/logInfoUnCertain/toMainNewInfo";

    }
}
