/*
 * Two upload states of a bidding file, stored as 0 and 1.
 */
namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// 投标文件上传状态（CBiddingNode.Status，投标查询中的tjzt）
    /// </summary>
    enum EFileStatus
    {
        未上传 = 0,
        已上传 = 1
    }
}
