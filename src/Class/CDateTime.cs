namespace CloudBiddingFileTool.Model
{
    /// <summary>
    /// 日期时间格式
    /// </summary>
    internal static class CDateTime
    {
        /// <summary>
        /// 年月日 时分秒
        /// </summary>
        public const string FORMAT_YMD_HMS = "yyyy-MM-dd HH:mm:ss";
    }
}
