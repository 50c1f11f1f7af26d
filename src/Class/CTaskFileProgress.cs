namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// 文件传输进度（CHttp.FileUpload 的进度回调填写）
    /// </summary>
    internal class CTaskFileProgress
    {
        /// <summary>
        /// 是否处于上传阶段（否则为加密阶段）
        /// </summary>
        public bool IsUploading { get; set; }
        /// <summary>
        /// 进度消息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 当前文件进度百分比
        /// </summary>
        public int Percent { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 速度（字节/秒）
        /// </summary>
        public long Speed { get; set; }
    }
}
