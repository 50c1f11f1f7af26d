/*
 * Holds a name and id pair, both kept as strings.
 */
namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class TBZL
    {
        public string name { get; set; }

        public string id { get; set; }
    }
}
