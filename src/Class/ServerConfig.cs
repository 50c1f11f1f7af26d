namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// Filled by CConfig from JSON. Names absent from the JSON stay null.
    /// </summary>
    public class ServerConfig
    {
        /// <summary>
        /// 服务器业务服务域名
        /// </summary>
        public string ServerUri { get; set; }

        /// <summary>
        /// 服务器天眼查域名
        /// </summary>
        public string ServerTYCUri { get; set; }

        /// <summary>
        /// 服务器开票域名
        /// </summary>
        public string ServerFPUri { get; set; }
    }
}
