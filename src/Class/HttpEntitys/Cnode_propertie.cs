/*
 * Holds a node's aias, name, logo and ntype as plain strings with no validation.
 */
namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class Cnode_propertie
    {
        public string aias { get; set; }

        public string name { get; set; }

        public string logo { get; set; }

        public string ntype { get; set; }
    }
}
