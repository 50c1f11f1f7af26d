/*
 * Extends Msg with data typed as object, so callers must cast or convert it.
 */
namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class TianYChMsg : Msg
    {
        public object data { get; set; }
    }
}
