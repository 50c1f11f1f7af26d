namespace CloudBiddingFileTool.My
{
    internal partial class MyApplication
    {
    }
}
