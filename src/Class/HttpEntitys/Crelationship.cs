/*
 * Describes one relationship with a string id, a type and a list of properties.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class Crelationship
    {
        /// <summary>
        /// startNode and endNode are plain strings, not Cnode references, so matching them to nodes
        /// is left to callers.
        /// </summary>
        public string startNode { get; set; }

        public string id { get; set; }

        public string type { get; set; }

        public string endNode { get; set; }

        public List<Crelationship_propertie> properties { get; set; }
    }
}
