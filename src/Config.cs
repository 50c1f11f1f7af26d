namespace CloudBiddingFileTool
{
    /// <summary>
    /// 全局配置
    /// </summary>
    internal static class Config
    {
        /// <summary>
        /// 主窗口实例
        /// </summary>
        public static frmMain frmMainInstance;
    }
}
