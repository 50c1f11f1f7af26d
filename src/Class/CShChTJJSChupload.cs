/*
 * Holds upload statistics read from or written to JSON: a project record carries its name and a
 * list of per-file-type counts, each with a type name, a total and an uploaded count.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class
{
    internal class CShChTJWJLX
    {
        /// <summary>
        /// 文件类型名称
        /// </summary>
        [JsonPropertyName("wjmc")]
        public string WenJLXMCh { get; set; }
        /// <summary>
        /// 文件类型总数
        /// </summary>
        [JsonPropertyName("wjzs")]
        public int WenJLX_Total { get; set; }
        /// <summary>
        /// 文件类型 已上传总数
        /// </summary>
        [JsonPropertyName("wjzs_tj")]
        public int WenJLX_Uploaded { get; set; }
    }
    internal class CShChTJXM
    {

        /// <summary>
        /// 项目名称（AB或ABC）
        /// </summary>
        [JsonPropertyName("pcmc")]
        public string XiangMMCh { get; set; }
        /// <summary>
        /// Left null unless assigned or present in the JSON; LunCID below is excluded from
        /// serialization.
        /// </summary>
        [JsonPropertyName("wjtj")]
        public List<CShChTJWJLX> ShChWenJLX_List { get; set; }

        /// <summary>
        /// 标段ID
        /// </summary>
        [JsonIgnore]
        public string LunCID { get; set; }
    }
}
