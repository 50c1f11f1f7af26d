namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// 监听事件定义
    /// </summary>
    enum EMessageType
    {
        /// <summary>
        /// Only None is pinned to 0. Every later member takes the previous value plus one, so its
        /// number depends on its position in this list.
        /// </summary>
        None = 0,
        /// <summary>
        /// 读取"数据服务连接状态"请求
        /// </summary>
        TouMChShRequest,        
        /// <summary>
        /// 读取"APP当前版本"请求
        /// </summary>
        AppVersionRequest,  
        /// <summary>
        /// 读取"APP标题"请求
        /// </summary>
        AppTitleRequest,    
        /// <summary>
        /// 读取"APP功能帮助"请求
        /// </summary>
        AppHelpRequest,
        /// <summary>
        /// 投标文件制作说明请求
        /// </summary>
        FaPHelpRequest,
        /// <summary>
        /// 读取"APP升级"请求
        /// </summary>
        AppWebDistZipRequest,
        /// <summary>
        /// 登录检测请求
        /// </summary>
        LoginRequest,   
        /// <summary>
        /// 上传状态查询请求
        /// </summary>
        UploadStatusRequest,    
        /// <summary>
        /// 文件选择请求
        /// </summary>
        FileSelectRequest,
        /// <summary>
        /// USB Key插拔事件
        /// </summary>
        UKeyChanged,
        /// <summary>
        /// USB Key证书列表请求
        /// </summary>
        UKeyRequest,
        /// <summary>
        /// USB Key Pin请求
        /// </summary>
        UKeyPinRequest,
        /// <summary>
        /// 读取代理用户列表
        /// </summary>
        AgentListRequest,
        /// <summary>
        /// 选择代理机构
        /// </summary>
        AgentSelect,
        /// <summary>
        /// 读取代理用户登录
        /// </summary>
        AgentLoginRequest,
        /// <summary>
        /// 登录读取费用信息
        /// </summary>
        ProjectsRequest,
        /// <summary>
        /// 登录读取授权段信息
        /// </summary>
        ProjectPartsRequest,
        /// <summary>
        /// 登录读取投标人信息
        /// </summary>
        ProjectPartsSyncRequest,
        /// <summary>
        /// 工程文件获取请求
        /// </summary>
        ProjectFileContentRequest,
        /// <summary>
        /// 投标人单位编辑请求
        /// </summary>
        BiddersRequest,
        /// <summary>
        /// 投标人单位保存请求
        /// </summary>
        BiddersSaveRequest,
        /// <summary>
        /// 投标人单位删除请求
        /// </summary>
        BidderDeleteRequest,
        /// <summary>
        /// 投标人单位设置默认值请求
        /// </summary>
        BidderDefaultRequest,
        /// <summary>
        /// 解析投标工程请求
        /// </summary>
        BiddingProjectRequest,
        /// <summary>
        /// 解析投标工程之轮次请求
        /// </summary>
        BiddingProjectTurnRequest,
        /// <summary>
        /// 解析投标工程之轮次端签请求
        /// </summary>
        BiddingProjectTurnTypeRequest,
        /// <summary>
        /// 投标开始请求
        /// </summary>
        BiddingRequest,
        /// <summary>
        /// 检查工程文件请求
        /// </summary>
        BiddingCheckRequest,
        /// <summary>
        /// 工程文件信息检查请求
        /// </summary>
        BiddingCheckFileInfoRequest,
        /// <summary>
        /// 文件删除请求
        /// </summary>
        FileDeleteRequest,
        /// <summary>
        /// 文件保存请求
        /// </summary>
        FileSaveRequest,
        /// <summary>
        /// 文件制作请求
        /// </summary>
        FileBuildRequest,
        /// <summary>
        /// 文件查看大小请求
        /// </summary>
        FileSizeRequest,
        /// <summary>
        /// 文件上传请求
        /// </summary>
        FileUploadRequest,
        /// <summary>
        /// 文件上传结束请求
        /// </summary>
        FileUploadOverRequest,  
        /// <summary>
        /// 文件上传进度请求
        /// </summary>
        FileUploadProgressRequest,
        /// <summary>
        /// 文件上传停止请求
        /// </summary>
        FileUploadStopRequest,
        /// <summary>
        /// 文件上传重传请求
        /// </summary>
        FileUploadRetryRequest,
        /// <summary>
        /// 文件撤销请求
        /// </summary>
        FileUndoRequest,
        /// <summary>
        /// 投标统计请求
        /// </summary>
        FileTBTJRequest,
        /// <summary>
        /// 投标工程挂起请求
        /// </summary>
        TouBChGRequest,
        /// <summary>
        /// 投标状态请求
        /// </summary>
        TouBZLRequest,
        /// <summary>
        /// 投标报名参加北京请求
        /// </summary>
        TouBQKRequest,
        /// <summary>
        /// 加密统计请求
        /// </summary>
        JiaMTJRequest,
        /// <summary>
        /// 加密统计验证请求
        /// </summary>
        JiaMTJValidateRequest,
        /// <summary>
        /// These members have no summary, but they still take part in the sequential numbering.
        /// Moving one of them changes the code of every member after it.
        /// </summary>
        TianYKPXXRequest,
        TianYKPXXSaveRequest,
        GetIPRequest,
        /// <summary>
        /// 报名回单递交请求
        /// </summary>
        ShangChQK_DaoCh_Request,
        /// <summary>
        /// 投标情况统计录入请求
        /// </summary>
        TouBQKTJ_DaoCh_Request,
        /// <summary>
        /// 监管后台天一破乱码签文件章读取请求
        /// </summary>
        JGH_TY_FileChapterRequest,
        /// <summary>
        /// This member pairs with the request above it, and its number follows directly from it.
        /// </summary>
        JGH_TY_FileSaveChapterRequest,
        /// <summary>
        /// 监管后台文件校验保存请求
        /// </summary>
        JGH_FileSaveExtendRequest,
        /// <summary>
        /// The members from here to the end carry no summary. Their numbers still follow on from
        /// the member above.
        /// </summary>
        JGH_FileOpenTempHeTExtendRequest,
        JGH_FP_Check,
        JGH_FP_CheckList,
        JGH_FP_SaveCheckList,
        JGH_FP_DeleteCheckList,
        XinTiao,
        /// <summary>
        /// This is the last member, so a new member can be appended after it without renumbering
        /// any existing code.
        /// </summary>
        JiaMTJTaskMaxCountRequest,
        //以下只出现在其他程序粘贴来的请求方法(CHttp.cs)中，本程序不发送
        JGH_TBTJ_GetTBTJList,
        JGH_TBTJ_Check,
        JiaMPXXRequest,
        JGH_TBTJ_SaveTouBWJ,
    }
}
