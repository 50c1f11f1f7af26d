/*
 * Data shapes for a Msg-derived response whose data lists BiaobLCFL entries, each pairing a
 * classify string with BiaobLCFL_WJLX items.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class BiaobLCFL_WJLX
    {
        public string wjlxName { get; set; }
        public string paix { get; set; }
    }

    internal class BiaobLCFL
    {
        public string classify { get; set; }
        public List<BiaobLCFL_WJLX> wjlx { get; set; }
    }

    internal class BiaobLCFLMsg : Msg
    {
        public List<BiaobLCFL> data { get; set; }
    }
}
