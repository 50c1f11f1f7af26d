/*
 * Extends Msg with data as a single string instead of a list.
 */
namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class MsgDataString : Msg
    {
        public string data { get; set; }
    }
}
