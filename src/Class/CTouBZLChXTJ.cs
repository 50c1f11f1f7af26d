using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// js向c# 的请求 参数
    /// </summary>
    internal class CTouBZLChXTJ
    {
        /// <summary>
        /// 业务 1=澄清 2=答疑
        /// </summary>
        [JsonPropertyName("type")]
        public string LeiXing { get; set; }
        /// <summary>
        /// 年份
        /// </summary>
        public string year { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string pcItemName { get; set; }
        /// <summary>
        /// 主题
        /// </summary>
        public string trun { get; set; }
        /// <summary>
        /// 申请人
        /// </summary>
        public string createStaff { get; set; }

        public CTouBZLChXTJ()
        {
            // Initialised to empty so a request that omits a field reads as an empty string, not
            // null, when deserialized.
            this.LeiXing = string.Empty;
            this.year = string.Empty;
            this.pcItemName = string.Empty;
            this.trun = string.Empty;
            this.createStaff = string.Empty;
        }
    }

    /// <summary>
    /// 投标人澄清JSON数据
    /// </summary>
    internal class CTouBQKChXTJ
    {
        /// <summary>
        /// 澄清ID
        /// </summary>
        public string turnId { get; set; }
        /// <summary>
        /// 分标ID
        /// </summary>
        public string fenBiaoId { get; set; }
        /// <summary>
        /// 被澄清方
        /// </summary>
        public string organization { get; set; }
        /// <summary>
        /// 供应商ID
        /// </summary>
        public string gysId { get; set; }

        /// <summary>
        /// Leaves every field null; a property the page omits stays null after deserialization.
        /// </summary>
        public CTouBQKChXTJ()
        {
        }

    }

    /// <summary>
    /// Each property holds the file entries of one bid category, bound by its own name because no
    /// JSON attributes are set.
    /// </summary>
    internal class CFileUploadSizeHtml
    {
        public List<string> sw { get; set; }

        /// <summary>
        /// 技术文件
        /// </summary>
        public List<string> jsh { get; set; }
        /// <summary>
        /// 资质文件_Js
        /// </summary>

        public List<string> zbfz_Js { get; set; }
        /// <summary>
        /// 资质文件_说明
        /// </summary>
        public List<string> zbfz_Sw { get; set; }
        /// <summary>
        /// 报价汇总
        /// </summary>
        public List<string> bzhj { get; set; }
        /// <summary>
        /// 报价文件
        /// </summary>
        public List<string> bj { get; set; }

        /// <summary>
        /// 报价文件
        /// </summary>
        public List<string> bjwj { get; set; }

        /// <summary>
        /// 附表文件
        /// </summary>
        public List<string> fbwj { get; set; }

        /// <summary>
        /// 发票信息汇总文件
        /// </summary>
        public List<string> fpxxhz { get; set; }

        /// <summary>
        /// 预选书及修标文件
        /// </summary>
        public List<string> yxshxb { get; set; }

        /// <summary>
        /// 预定文件
        /// </summary>
        public List<string> ydwj { get; set; }

        public List<string> kbwj { get; set; }

        /// <summary>
        /// 市核权文件
        /// </summary>
        public List<string> shqwj { get; set; }
        /// <summary>
        /// Lists keep their default null, so a category missing from the page's JSON has no list at
        /// all rather than an empty one.
        /// </summary>
        public CFileUploadSizeHtml()
        {

        }
    }

    /// <summary>
    /// The bidder travels under "bidder" and the selected node IDs under "ids", as named by the
    /// JSON attributes.
    /// </summary>
    internal class CFileUpload
    {
        [JsonPropertyName("bidder")]
        public CBidder Bidder { get; set; }
        [JsonPropertyName("ids")]
        public List<string> NodeIDs { get; set; }
    }
    /// <summary>
    /// Bundles everything one upload run needs: the files, the output paths, the key bytes, the
    /// bidder and the bid time.
    /// </summary>
    internal class CFileUploadTaskParam
    {
        /// <summary>
        /// SaveFiles holds the batch and SaveFile a single entry; nothing here ties the two
        /// together.
        /// </summary>
        public List<CSaveFile> SaveFiles { get; set; }

        public CSaveFile SaveFile { get; set; }
        /// <summary>
        /// 加密文件保存路径
        /// </summary>
        public string FilesSavePath { get; set; }
        /// <summary>
        /// 加密文件保存路径
        /// </summary>
        public string FilesGMPath { get; set; }
        /// <summary>
        /// 密盾MMKey
        /// </summary>
        public byte[] MYMM { set; get; }
        /// <summary>
        /// 供应商ID
        /// </summary>
        public string BidderID { get; set; }

        /// <summary>
        /// 参与投标时间
        /// </summary>
        public DateTime JBTime { get; set; }

        /// <summary>
        /// 合同价+平台服务费信息
        /// </summary>
        public HeTFaPInformation HeTFaPxxs { get; set; }
        public CFileUploadTaskParam()
        {

        }
    }
}
