/*
 * Extends Msg with a data property holding one AppVersion record.
 */
namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class AppVersionMsg : Msg
    {
        public AppVersion data { get; set; }
    }
}
