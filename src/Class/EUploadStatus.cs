/*
 * Lists file upload states, numbered 0 to 3 in declaration order.
 */
namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// 文件上传状态
    /// </summary>
    enum EUploadStatus
    {
        UploadAwaiting = 0,
        UploadGmssl,
        Uploading,
        UploadFailed
    }
}
