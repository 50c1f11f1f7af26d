using static CloudBiddingFileTool.Class.HttpEntitys.AppVersionMsg;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    /// <summary>
    /// Server reply describing the latest application release. Property names must match the JSON
    /// keys, and version is an int, so a non-numeric value fails deserialization. isCoerce arrives
    /// as a string rather than a bool, so comparisons must use the server's exact text.
    /// </summary>
    internal class AppVersion
    {
        /// <summary>
        /// 创建人
        /// </summary>
        public string createBy { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string createTime { get; set; }

        /// <summary>
        /// 更新人
        /// </summary>
        public string updateBy { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public string updateTime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// id
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public int version { get; set; }

        /// <summary>
        /// 版本描述
        /// </summary>
        public string versionDesc { get; set; }

        /// <summary>
        /// 更新内容
        /// </summary>
        public string updates { get; set; }

        /// <summary>
        /// 版本类型
        /// </summary>
        public string versionType { get; set; }

        /// <summary>
        /// 是否强制更新
        /// </summary>
        public string isCoerce { get; set; }

        /// <summary>
        /// 附件
        /// </summary>
        public string attachment { get; set; }

        /// <summary>
        /// Kept as a string and used as the server provides it.
        /// </summary>
        public string path { get; set; }

        /// <summary>
        /// 前端版本(原：强制更新版本号，这里复用兼容)
        /// </summary>
        public int webVersion { get; set; }

        /// <summary>
        /// 前端Zip包MD5码(原：强制更新版本描述，这里复用)
        /// </summary>
        public string webDistZipMD5 { get; set; }
    }
}
