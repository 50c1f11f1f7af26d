namespace CloudBiddingFileTool
{
    internal partial class MyApplication
    {
    }
}
