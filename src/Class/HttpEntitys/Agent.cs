using System;
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    /// <summary>
    /// 经销商
    /// </summary>
    class Agent
    {
        /// <summary>
        /// Audit and key fields are plain strings, so values such as createTime arrive as text and
        /// are never parsed here. Unlike the HeTFaPXX.cs records, no JSON name attributes are used, so
        /// these lowercase property names must match the incoming field names exactly.
        /// </summary>
        public String createBy { get; set; }
        public String createTime { get; set; }
        public String updateBy { get; set; }
        public String updateTime { get; set; }
        public String remark { get; set; }
        public String id { get; set; }

        /// <summary>
        /// 启用状态
        /// </summary>
        public String enablestate { get; set; }
        /// <summary>
        /// 连接地址
        /// </summary>
        public String connectionAddress { get; set; }
        /// <summary>
        /// 连接钥匙
        /// </summary>
        public String connectionKey { get; set; }
        /// <summary>
        /// 连接名称
        /// </summary>
        public String connectionName { get; set; }
        /// <summary>
        /// 软件名称
        /// </summary>
        public String softName { get; set; }
        /// <summary>
        /// 软件下载地址
        /// </summary>
        public String softDownUrl { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public String paix { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public String name { get; set; }

    }

    /// <summary>
    /// Response wrapper for a dealer list. data is the list carried in the message and may be null
    /// when the response has none.
    /// </summary>
    class AgentMsg : Msg
    {
        /// <summary>
        /// Order entries by paix only after converting it to a number, because as strings "10"
        /// sorts before "9".
        /// </summary>
        public List<Agent> data { get; set; }
    }
}
