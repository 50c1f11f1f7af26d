/*
 * Extends Msg with an untyped object as data, for payloads of any shape.
 */
namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class MsgData : Msg
    {
        public object data { get; set; }
    }
}
