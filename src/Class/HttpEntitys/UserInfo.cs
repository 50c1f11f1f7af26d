using System.Windows.Forms;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    /// <summary>
    /// Public, unlike the other response types. Its lowercase property names match the JSON keys,
    /// so keep their spelling when editing. Every field is a string and is null when the server
    /// omits it.
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// 用户id
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 公司名称
        /// </summary>
        public string name { get; set; }


        /// <summary>
        /// 法人代表姓名
        /// </summary>
        public string person { get; set; }

        /// <summary>
        /// 法人联系电话
        /// </summary>
        public string contact { get; set; }

        /// <summary>
        /// 负责人手机
        /// </summary>
        public string iphone { get; set; }

        /// <summary>
        ///u盾id
        /// </summary>
        public string ukId { get; set; }

        /// <summary>
        ///招标文件提供者id
        /// </summary>
        public string zhaobgsId { get; set; }

        /// <summary>
        ///邮箱
        /// </summary>
        public string email { get; set; }

        /// <summary>
        ///地址
        /// </summary>
        public string addr { get; set; }
    }
}
