/*
 * Holds one node: a string id, a properties object and a list of label strings.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class Cnode
    {
        public string id { get; set; }

        public Cnode_propertie properties { get; set; }

        public List<string> labels { get; set; }
    }
}
