/*
 * A string-only record with creation and update stamps, id and name, contact fields such as
 * person, contact, iphone, email and addr, and also zhaobgsId, ukId, state and xmmingch. Times and
 * state stay as unparsed text, so any format rules are left to the code that fills them.
 */
namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class Person
    {
        public string createBy { get; set; }

        public string createTime { get; set; }

        public string updateBy { get; set; }

        public string updateTime { get; set; }

        public string remark { get; set; }

        public string id { get; set; }

        public string name { get; set; }

        public string person { get; set; }

        public string contact { get; set; }

        public string iphone { get; set; }

        public string xmmingch { get; set; }

        public string zhaobgsId { get; set; }

        public string state { get; set; }

        public string ukId { get; set; }

        public string email { get; set; }

        public string addr { get; set; }
    }
}
