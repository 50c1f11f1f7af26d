/*
 * Extends Msg so that a response carries a list of BiaobWJTree items as data.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class BiaobWJTreeMsg : Msg
    {
        public List<BiaobWJTree> data { get; set; }
    }
}
