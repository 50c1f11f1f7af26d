/*
 * Extends Msg with a data property holding a list of ProjectVersion entries.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class ProjectVersionMsg : Msg
    {
        public List<ProjectVersion> data { get; set; }
    }
}
