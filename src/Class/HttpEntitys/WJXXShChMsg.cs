/*
 * Wraps a file-download review result as a Msg response's payload.
 */
namespace CloudBiddingFileTool.Class.HttpEntitys
{
    /// <summary>
    /// 文件下载审查响应Message
    /// </summary>
    internal class WJXXShChMsg : Msg
    {
        public WJXXShCh data { get; set; }
    }
}
