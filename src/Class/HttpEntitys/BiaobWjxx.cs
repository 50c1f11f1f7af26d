/*
 * A flat record in which every property is a string, so createTime, updateTime and uploadTime stay
 * unparsed text. The id, zhaobiaowjId and wjxqId fields hold identifiers as plain strings, and
 * nothing here checks or links them to other records.
 */
namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class BiaobWjxx
    {
        public string createBy { get; set; }

        public string createTime { get; set; }

        public string updateBy { get; set; }

        public string updateTime { get; set; }

        public string remark { get; set; }

        public string id { get; set; }

        public string name { get; set; }

        public string sswjlx { get; set; }

        public string paix { get; set; }

        public string sfdwj { get; set; }

        public string wjhz { get; set; }

        public string bzwd { get; set; }

        public string sfbt { get; set; }

        public string zhaobiaowjId { get; set; }

        public string uploadTime { get; set; }

        public string wjxqId { get; set; }
    }
}
