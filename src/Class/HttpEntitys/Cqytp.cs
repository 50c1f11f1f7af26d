/*
 * Pairs the Cbase fields with relationship and node lists; each list stays null unless assigned.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class Cqytp : Cbase
    {
        public List<Crelationship> relationships { get; set; }

        public List<Cnode> nodes { get; set; }
    }
}
