/*
 * Extends Msg with a data list of TBZL entries.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class TBZLMsg : Msg
    {
        public List<TBZL> data { get; set; }
    }
}
