/*
 * Carries a Msg-derived response whose data is a list of BiaobPC records. Every BiaobPC property,
 * including the times, dates and flags, is a plain string auto-property. These classes therefore
 * do no parsing or type checks, and any conversion is left to the code that reads them.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class BiaobPC
    {
        public string createBy { get; set; }
        public string createTime { get; set; }
        public string updateBy { get; set; }
        public string updateTime { get; set; }
        public string remark { get; set; }
        public string id { get; set; }
        public string xuh { get; set; }
        public string organization { get; set; }
        public string shengName { get; set; }
        public string pcItemCode { get; set; }
        public string pcItemName { get; set; }
        public string lunciId { get; set; }
        public string turnId { get; set; }
        public string turnNum { get; set; }
        /// <summary>
        /// The start and end dates are strings, and this class fixes no format for them, so they
        /// must be parsed before any comparison by date.
        /// </summary>
        public string zbStartDate { get; set; }
        public string zbEndDate { get; set; }
        public string latchState { get; set; }
        public string jbzt { get; set; }
        public string cgfs { get; set; }
        public string cgfsName { get; set; }
        public string cglx { get; set; }
        public string cglxName { get; set; }
        public string hasBmb { get; set; }
        public string baoJiaEndTime { get; set; }
        public string isInvoice { get; set; }
        public string bzwd { get; set; }
    }

    internal class BiaobPCMsg : Msg
    {
        public List<BiaobPC> data { get; set; }
    }
}
