/*
 * Adds a list of historyNames strings to the shared Cbase fields.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class Cqycym : Cbase
    {
        public List<string> historyNames { get; set; }
    }
}
