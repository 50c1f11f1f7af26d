/*
 * Extends Msg with a list of plain strings as data.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class ReturnMsg : Msg
    {
        public List<string> data { get; set; }
    }
}
