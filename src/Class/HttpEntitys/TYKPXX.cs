using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    /// <summary>
    /// 统一开票信息
    /// </summary>
    internal class TYKPXX
    {
        /// <summary>
        /// ID
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public string gysId { get; set; }
        /// <summary>
        /// 单位名称
        /// </summary>
        public string dwName { get; set; }
        /// <summary>
        /// 纳税人识别号
        /// </summary>
        public string nshrshbh { get; set; }
        /// <summary>
        /// 公司地址
        /// </summary>
        public string gsdzh { get; set; }
        /// <summary>
        /// 公司电话
        /// </summary>
        public string gsdh { get; set; }

        /// <summary>
        /// 开户银行
        /// </summary>
        public string khyh { get; set; }
        /// <summary>
        /// 开户账户
        /// </summary>
        public string khzhh { get; set; }
        /// <summary>
        /// 联行号
        /// </summary>
        public string lhh { get; set; }
        /// <summary>
        /// Property names are used as the JSON keys as written, so renaming any property stops it
        /// from binding to the server's field.
        /// </summary>
        public string nshr { get; set; }
        /// <summary>
        /// 投标单位全称
        /// </summary>
        public string tbdwqch { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string lxr { get; set; }

        /// <summary>
        /// 联系电话
        /// </summary>
        public string lxdh { get; set; }
    
        /// <summary>
        /// 邮寄地址
        /// </summary>
        public string yjdzh { get; set; }
    }

    /// <summary>
    /// 统一开票信息Msg
    /// </summary>
    internal class TYKPXXMsg : Msg
    {
        /// <summary>
        /// Holds the invoicing record itself. It stays null when the response carries no data
        /// object, so check it before use.
        /// </summary>
        public TYKPXX data { get; set; }
    }
}
