using CloudBiddingFileTool.Class;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// 标段
    /// </summary>
    internal class CProject
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonPropertyName("id")]
        public string ID { get; set; }
        /// <summary>
        /// 序号，如1,2
        /// </summary>
        [JsonPropertyName("xuh")]
        public string XuH { get; set; }
        /// <summary>
        /// 项目编号，如F1441017000370B012
        /// </summary>
        [JsonPropertyName("xmbianh")]
        public string XiangMBH { get; set; }
        /// <summary>
        /// 项目名称缩写
        /// </summary>
        [JsonPropertyName("xmmingch")]
        public string XiangMMCh { get; set; }
        /// <summary>
        /// 标段轮次ID
        /// </summary>
        [JsonPropertyName("turnId")]
        public string LunCID { get; set; }
        /// <summary>
        /// 轮次，如初投，响应
        /// </summary>
        [JsonPropertyName("lunc")]
        public string LunC { get; set; }
        /// <summary>
        /// 省份，如重庆市
        /// </summary>
        [JsonPropertyName("shengf")]
        public string ShengF { get; set; }
        /// <summary>
        /// 招标代理机构
        /// </summary>
        [JsonPropertyName("zhaobgs")]
        public string ZhaoBDLJG { get; set; }
        /// <summary>
        /// 数据的更新时间（更新 报名截止/开标时间为null）
        /// </summary>
        [JsonPropertyName("jiebsj")]
        public string JieBShJ
        {
            get => _jbtime; set
            {
                _jbtime = value;
                // Blank or whitespace input keeps the raw text for the getter but sets the parsed
                // time to DateTime.MinValue, which GetJBTime then reports as "no time".
                if (string.IsNullOrWhiteSpace(value))
                {
                    _jbsj = DateTime.MinValue;
                    return;
                }

                try
                {
                    // ParseExact needs the text to match CDateTime.FORMAT_YMD_HMS exactly; a
                    // null provider means the current culture is used for the format symbols.
                    _jbsj = DateTime.ParseExact(value,
                                              Model.CDateTime.FORMAT_YMD_HMS,
                                              null);
                }
                catch
                {
                    // Any text that fails to parse is kept as given for serialization, while the
                    // parsed value falls back to MinValue, so reading this property gives back the
                    // original string, not a normalized one.
                    _jbsj = DateTime.MinValue;
                }
            }
        }
        /// <summary>
        /// 采购类型，如主要设备采购|
        /// </summary>
        [JsonPropertyName("cglx")]
        public string CaiGLX { get; set; }
        /// <summary>
        /// 列表状态（true报名中 false）
        /// </summary>
        [JsonPropertyName("hasBmb")]
        public bool IsBaoMB { get; set; }
        /// <summary>
        /// 是否开发票
        /// </summary>
        [JsonPropertyName("isInvoice")]
        public string IsInvoice { get; set; }
        /// <summary>
        /// 标证文档
        /// </summary>
        [JsonPropertyName("bzwd")]
        public string Bzwd { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        [JsonIgnore]
        public string SD_GYSMC { get; set; }

        /// <summary>
        /// 报价结束时间，系统自动获取
        /// </summary>
        public string baoJiaEndTime
        {
            // Returns null when no valid time was set; otherwise the string comes from
            // DateTime.ToString in the current culture, so it may differ from the text that was
            // assigned.
            get { return _baoJiaEndTime?.ToString(); }
            set
            {
                // Unlike JieBShJ this accepts any format DateTime.TryParse understands under the
                // current culture, and it keeps no raw copy of text that fails to parse.
                if (!string.IsNullOrWhiteSpace(value) && DateTime.TryParse(value, out var dateTime))
                {
                    _baoJiaEndTime = dateTime;
                }
                else
                {
                    _baoJiaEndTime = null;
                }
            }
        }

        /// <summary>
        /// 标段主键ID
        /// </summary>
        [JsonIgnore]
        public string PCLunCID
        {
            get
            {
                // The key joins both IDs with a comma, as the bid tree's round node does, for
                // example ID "7" and LunCID "3" give "7,3", so the same section in different rounds gets distinct keys.
                if (ID != null && LunCID != null)
                {
                    return $"{ID},{LunCID}";
                }
                else if (ID != null)
                {
                    return ID;
                }
                else if (LunCID != null)
                {
                    // The leading comma keeps a round-only key from matching a key made from
                    // an ID alone.
                    return $",{LunCID}";
                }

                // With neither ID set, every such section shares this empty key.
                return string.Empty;
            }
        }

        /// <summary>
        /// 得到标段更新时间
        /// </summary>
        /// <returns>时间</returns>
        public DateTime GetJBTime()
        {
            return _jbsj;
        }

        private DateTime? _baoJiaEndTime;   // 结束报价时间
        private string _jbtime = string.Empty; // 更新时间
        private DateTime _jbsj;             // 更新实际时间
    }

    /// <summary>
    /// 标段搜索条件
    /// </summary>
    internal class CProjectPartPageParam
    {
        /// <summary>
        /// 项目名称，为null表示不过滤分标名
        /// </summary>
        [JsonPropertyName("fenbname")]
        public string FBiaoName { get; set; }
        /// <summary>
        /// 项目编号，为null表示不过滤项目编号
        /// </summary>
        [JsonPropertyName("baoname")]
        public string FBaoName { get; set; }
        /// <summary>
        /// 分页页码
        /// </summary>
        [JsonPropertyName("pageNum")]
        public int PageNum { get; set; }
        /// <summary>
        /// 分页每页大小
        /// </summary>
        [JsonPropertyName("pageSize")]
        public int PageSize { get; set; }
    }
    /// <summary>
    /// 标段分页查询响应
    /// </summary>
    internal class CProjectPage
    {
        /// <summary>
        /// 标段分页查询的标段数据
        /// </summary>
        [JsonPropertyName("project")]
        public CProject Project { get; set; }
        /// <summary>
        /// 搜索条件
        /// </summary>
        [JsonPropertyName("page")]
        public CProjectPartPageParam SearchParam { get; set; }
    }
}
