/*
 * Extends Msg so that a response carries a list of BiaobWjxx records as data.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class BiaobWjxxMsg : Msg
    {
        public List<BiaobWjxx> data { get; set; }
    }
}
