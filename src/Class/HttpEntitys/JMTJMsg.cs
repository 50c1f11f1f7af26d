/*
 * Extends Msg with a data list of JMTJ records alongside code and msg.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class JMTJMsg : Msg
    {
        public List<JMTJ> data { get; set; }
    }
}
