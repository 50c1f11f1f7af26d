/*
 * Extends Msg with a data list of TBTJ entries.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class TBTJMsg : Msg
    {
        public List<TBTJ> data { get; set; }
    }
}
