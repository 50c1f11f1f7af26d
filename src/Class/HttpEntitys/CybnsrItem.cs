/*
 * Holds one entry of the Cybnsr items list; gid is its only numeric field, and startDate and
 * endDate stay strings with no parsing or range check.
 */
namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class CybnsrItem
    {
        public int gid { get; set; }

        public string taxpayerQualificationType { get; set; }

        public string endDate { get; set; }

        public string name { get; set; }

        public string logo { get; set; }

        public string alias { get; set; }

        public string taxpayerIdentificationNumber { get; set; }

        public string startDate { get; set; }
    }
}
