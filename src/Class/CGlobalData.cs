namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// 全局数据
    /// </summary>
    internal static class CGlobalData
    {
        /// <summary>
        /// 调试版本标记（版本号中含有此标记时不检查更新），与Program、frmMain中的标记相同
        /// </summary>
        public static readonly string Key_Debug = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(6516);
    }
}
