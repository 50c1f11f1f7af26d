/*
 * Defines records that serve both as System.Text.Json shapes and as SqlSugar tables: HeTFaPXX
 * links a contract to one invoice's code, number, date, amount, check code and check status;
 * FaPZhT carries a title, type and loose invoice payload for JSON only; FapInfos holds the invoice
 * file payload. JsonPropertyName fixes each wire name, which need not match the property's casing;
 * for example, XiaoYM is read from "XiaoyM". Properties without it, such as XuH, FapState and
 * FapExtendParamJson, use their own names. Dates and amounts stay strings, so no format is
 * checked. CreateDate gets server time on insert, while UpdateDate is skipped on insert and
 * stamped on update.
 */
using SqlSugar;
using System;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    /// <summary>
    /// Stores the invoice file payload as an untyped object in a nullable column, keyed by a
    /// database-generated identity ID that JSON exposes as "id". HeTFaPXX reaches it through its
    /// FapInfo one-to-one navigation, which matches HeTFaPXX.ID against this ID; that navigation
    /// property is not a column of its own, so a row here belongs to the contract whose ID equals
    /// its own. Both IDs are assigned by identity, so, for example, contract 7 finds its file only
    /// if this table also holds a row with ID 7.
    /// </summary>
    public class FapInfos
    {
        /// <summary>
        /// 发票ID,自增
        /// </summary>
        [JsonPropertyName("id")]
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { get; set; }

        /// <summary>
        /// 发票文件信息
        /// </summary>
        [SugarColumn(IsNullable = true)]
        [JsonPropertyName("fapinfo")]
        public object FapInfo { get; set; }
    }
    /// <summary>
    /// 发票查验
    /// </summary>
    public class FaPZhT
    {
        /// <summary>
        /// 发票标题
        /// </summary>
        [JsonPropertyName("title")]
        public string Title { set; get; }

        /// <summary>
        /// 发票类型
        /// </summary>
        [JsonPropertyName("type")]
        public string Type { set; get; }

        /// <summary>
        /// 发票信息
        /// </summary>
        public object FapInfo { set; get; }
    }
    /// <summary>
    /// 合同与发票的关系
    /// </summary>
    public class HeTFaPXX
    {
        /// <summary>
        /// 唯一标识
        /// </summary>
        [JsonPropertyName("id")]
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int ID { set; get; }
        /// <summary>
        /// 客户端唯一识别码
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string XuH { get; set; }

        /// <summary>
        /// 公司名称
        /// </summary>
        [SugarColumn(IsNullable = true)]
        [JsonPropertyName("companyName")]
        public string CompanyName { get; set; }

        /// <summary>
        /// 合同GUID
        /// </summary>
        [SugarColumn(IsNullable = true)]
        [JsonPropertyName("guid")]
        public string Guid { set; get; }

        /// <summary>
        /// 合同名称
        /// </summary>
        [SugarColumn(IsNullable = true)]
        [JsonPropertyName("htName")]
        public string HetName { set; get; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        [SugarColumn(IsNullable = true)]
        [JsonPropertyName("gongysh")]
        public string GongYSh { set; get; }

        /// <summary>
        /// 甲方
        /// </summary>
        [SugarColumn(IsNullable = true)]
        [JsonPropertyName("jiaf")]
        public string JiaF { set; get; }

        /// <summary>
        /// 乙方
        /// </summary>
        [JsonPropertyName("yif")]
        [SugarColumn(IsNullable = true)]
        public string YiF { set; get; }

        /// <summary>
        /// 签约标段
        /// </summary>
        [JsonPropertyName("biaodw")]
        [SugarColumn(IsNullable = true)]
        public string BiaoDw { set; get; }

        /// <summary>
        /// 合同签订日期
        /// </summary>
        [JsonPropertyName("hetqdrq")]
        [SugarColumn(IsNullable = true)]
        public string HetQdrq { set; get; }

        /// <summary>
        /// 发票代码
        /// </summary>
        [JsonPropertyName("FaPDM")]
        [SugarColumn(IsNullable = true)]
        public string FaPDM { set; get; }

        /// <summary>
        /// 发票号码
        /// </summary>
        [JsonPropertyName("FaPHM")]
        [SugarColumn(IsNullable = true)]
        public string FaPHM { set; get; }

        /// <summary>
        /// 开票日期
        /// </summary>
        [JsonPropertyName("KaiPRQ")]
        [SugarColumn(IsNullable = true)]
        public string KaiPRQ { set; get; }

        /// <summary>
        /// 发票金额
        /// </summary>
        [SugarColumn(IsNullable = true)]
        [JsonPropertyName("FaPJE")]
        public string FaPJE { set; get; }

        /// <summary>
        /// 校验码
        /// </summary>
        [JsonPropertyName("XiaoyM")]
        [SugarColumn(IsNullable = true)]
        public string XiaoYM { set; get; }

        /// <summary>
        /// 抽象ID
        /// </summary>
        [SugarColumn(IsNullable = true)]
        [JsonPropertyName("chouxid")]
        public string ChouXID { set; get; }

        /// <summary>
        /// 发票标题
        /// </summary>
        [SugarColumn(IsNullable = true)]
        [JsonPropertyName("title")]
        public string Title { set; get; }

        /// <summary>
        /// 发票类型
        /// </summary>
        [SugarColumn(IsNullable = true)]
        [JsonPropertyName("type")]
        public string Type { set; get; }

        /// <summary>
        /// 发票查验状态
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string FapState { set; get; }

        /// <summary>
        /// 发票查验扩展参数（JSON）
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string FapExtendParamJson { set; get; }

        /// <summary>
        /// 发票文件信息
        /// </summary>
        [Navigate(NavigateType.OneToOne, nameof(ID))]
        public FapInfos FapInfo { set; get; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [SugarColumn(InsertServerTime = true, IsOnlyIgnoreUpdate = false, IsNullable = true)]
        public DateTime CreateDate { set; get; }

        /// <summary>
        /// 修改时间
        /// </summary>
        [SugarColumn(UpdateServerTime = true, IsOnlyIgnoreInsert = true, IsNullable = true)]
        public string UpdateDate { set; get; }
    }
}
