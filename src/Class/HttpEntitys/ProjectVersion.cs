/*
 * Pairs an lcId string with an integer version number.
 */
namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class ProjectVersion
    {
        public string lcId { get; set; }
        public int version { get; set; }
    }
}
