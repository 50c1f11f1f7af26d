namespace CloudBiddingFileTool.Class.HttpEntitys
{
    /// <summary>
    /// 文件下载审查响应
    /// </summary>
    internal class WJXXShCh
    {
        /// <summary>
        /// 审核编码
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string msg { get; set; }
    }
}
