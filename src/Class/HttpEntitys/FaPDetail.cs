namespace CloudBiddingFileTool.Class.HttpEntitys
{
    /// <summary>
    /// Invoice detail line as sent by the server. Every field is a string, including amounts,
    /// quantities, rates and times, so callers must parse them and handle empty or malformed values
    /// themselves. The lowercase property names match the JSON keys exactly; renaming a property
    /// breaks deserialization unless a mapping attribute is added. Fields that do not apply to a
    /// line's kind, such as flight fields on a goods line, are simply left null.
    /// </summary>
    class FaPDetail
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
        /// 发票id
        /// </summary>
        public string invoiceId { get; set; }

        /// <summary>
        /// 费用项目名称
        /// </summary>
        public string expenseItem { get; set; }

        /// <summary>
        /// 出发时间
        /// </summary>
        public string departureTime { get; set; }

        /// <summary>
        /// 规格型号
        /// </summary>
        public string specificationModel { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public string num { get; set; }

        /// <summary>
        /// 单位类型
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// 费用项目的税额
        /// </summary>
        public string taxDetailAmount { get; set; }

        /// <summary>
        /// 航班号
        /// </summary>
        public string flightNum { get; set; }

        /// <summary>
        /// 座位等级
        /// </summary>
        public string seatClass { get; set; }

        /// <summary>
        /// 行程
        /// </summary>
        public string segment { get; set; }

        /// <summary>
        /// 出发站
        /// </summary>
        public string departureStation { get; set; }

        /// <summary>
        /// 到达站
        /// </summary>
        public string destinationStation { get; set; }

        /// <summary>
        /// 货物名称
        /// </summary>
        public string goodsName { get; set; }

        /// <summary>
        /// 含税单价
        /// </summary>
        public string unitPrice { get; set; }

        /// <summary>
        /// 车牌号
        /// </summary>
        public string plateNo { get; set; }

        /// <summary>
        /// 车次开始时间
        /// </summary>
        public string trafficDatestart { get; set; }

        /// <summary>
        /// 税率
        /// </summary>
        public string taxRate { get; set; }

        /// <summary>
        /// 不含税单价
        /// </summary>
        public string taxUnitPrice { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public string carrierDate { get; set; }

        /// <summary>
        /// 费用项目编号
        /// </summary>
        public string detailNo { get; set; }

        /// <summary>
        /// 增值税税收分类编码
        /// </summary>
        public string taxClassificationCode { get; set; }

        /// <summary>
        /// 费用项目含税金额
        /// </summary>
        public string detailAmount { get; set; }

        /// <summary>
        /// 舱位等级编码
        /// </summary>
        public string ticketLevelType { get; set; }

        /// <summary>
        /// 费用项目的不含税金额
        /// </summary>
        public string taxAmount { get; set; }

        /// <summary>
        /// 车次结束时间
        /// </summary>
        public string trafficDateEnd { get; set; }
    }
}
