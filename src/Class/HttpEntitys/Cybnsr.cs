/*
 * Cbase supplies id, name, createTime, updateNums and code to Cqycym, Cqytp and Cybnsr, and Cybnsr
 * adds a list of items.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class Cbase
    {
        public string id { get; set; }

        public string name { get; set; }

        public string createTime { get; set; }

        /// <summary>
        /// The int fields read 0 when never set, while createTime stays an unparsed string.
        /// </summary>
        public int updateNums { get; set; }

        public int code { get; set; }
    }

    internal class Cybnsr : Cbase
    {
        public List<CybnsrItem> items { get; set; }
    }
}
