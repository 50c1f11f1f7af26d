/*
 * Msg-derived response whose data property holds a list of BiaobLC entries.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class BiaobLCMsg : Msg
    {
        public List<BiaobLC> data { get; set; }
    }
}
