/*
 * Holds a percent kept as a string, not a number, plus a list of label strings.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class Crelationship_propertie
    {
        public string percent { get; set; }

        public List<string> labels { get; set; }
    }
}
