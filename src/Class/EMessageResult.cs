namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// 消息反馈类型
    /// </summary>
    enum EMessageResult
    {
        // 摘要:
        //     摘要：不做操作
        None = 0,
        // 摘要:
        //     摘要：做操作按钮
        OK = 1,
        // 摘要:
        //     摘要：取消操作按钮
        Cancel = 2,
        // 摘要:
        //     摘要：继续操作按钮
        Success = 3,
        // 摘要:
        //     摘要：停止操作按钮
        Error = 4,
    }
}
