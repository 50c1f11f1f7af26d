/*
 * A string-only record with fenbiao and fenbao id and name pairs, plus gmid and a status kept as
 * text.
 */
namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class JMTJ
    {
        public string fenbiaoId { get; set; }

        public string fenbiaoName { get; set; }

        public string fenbaoId { get; set; }

        public string fenbaoName { get; set; }

        public string gmid { get; set; }

        public string status { get; set; }
    }
}
