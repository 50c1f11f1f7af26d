/*
 * Holds the state of one request and the data of its outcome. Each CRequest takes an ID from a
 * locked static counter at construction and carries the message type, payload, cancellation source
 * and two callbacks. CTaskData pairs a request with an integer status and result data.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// WebBrowser请求
    /// </summary>
    internal class CRequest
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ID { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        /// <summary>
        /// 是否为长时间运行的
        /// </summary>
        public bool IsLong { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = false;
        /// <summary>
        /// 消息类型
        /// </summary>
        public EMessageType MessageType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = EMessageType.None;
        /// <summary>
        /// 消息数据
        /// </summary>
        public object? MessageData { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// 文件上传进度消息
        /// </summary>
        public string? FileUploadProgressMessage { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// 取消令牌
        /// </summary>
        public CancellationTokenSource? CancellationTokenSource { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// 进度改变事件
        /// </summary>
        public Action<int, EMessageType, int, object?>? ProgressChanged { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// 请求完成事件
        /// </summary>
        public Action<int, EMessageType, int, object?>? Completed { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        #region 其他程序粘贴来的请求方法（CHttp.cs、CHttp.RetryPost.cs）使用的参数，本程序的任务不设置
        public string? ProjectID { get; set; }
        public string? ServiceProviderCode { get; set; }
        public string? ClassificationCode { get; set; }
        public string? PackageID { get; set; }
        public string? StandardFileGuidID { get; set; }
        public string? BiddingCheckGuidID { get; set; }
        public string? Hid { get; set; }
        public object? SendData { get; set; }
        public string? RequestURI { get; set; }
        public ERequestMethord RequestMethord { get; set; }
        public Stream? BackData { get; set; }
        #endregion

        /// <summary>
        /// 静态ID
        /// </summary>
        private static int _s_id = 0;
        /// <summary>
        /// 静态锁
        /// </summary>
        private static readonly object _s_lock = new();

        /// <summary>
        /// 构造函数
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CRequest()
        {
            // The lock makes the increment, the wrap check and the assignment one step, so
            // constructors running on different threads never receive the same value within a
            // cycle.
            lock (_s_lock)
            {
                // IDs run from 1 to 999999999 and then wrap. After 999999999 the modulo gives 0,
                // which is bumped to 1, so 0 is never issued, and IDs repeat only after a full
                // cycle.
                _s_id = (_s_id + 1) % 1000000000;
                if (_s_id == 0) { _s_id = 1; }
                // ID is assigned inside the lock, so it holds the value this constructor produced
                // rather than one already advanced by another thread.
                ID = _s_id;
            }
        }
    }

    /// <summary>
    /// 任务返回消息
    /// </summary>
    internal class CTaskData
    {
        /// <summary>
        /// 状态：失败
        /// </summary>
        public const int STATUS_ERROR = 0;
        /// <summary>
        /// 状态：完成
        /// </summary>
        public const int STATUS_COMPLETED = 1;

        /// <summary>
        /// This form leaves Status at 0, which equals STATUS_ERROR, so a result built this way
        /// reads as failed until Status is set.
        /// </summary>
        public CTaskData()
        {
        }

        /// <summary>
        /// 完成的任务数据（其他程序粘贴来的请求方法使用）
        /// </summary>
        public CTaskData(CRequest request, object? data = null)
        {
            Request = request;
            // Only an Exception payload counts as failure. A null or any other object, such as a
            // string or a stream, marks the task completed, and an exception stays in Data where
            // the receiver can inspect it.
            Status = data is Exception ? STATUS_ERROR : STATUS_COMPLETED;
            Data = data;
        }
        /// <summary>
        /// 请求
        /// </summary>
        public CRequest? Request { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = 0;
        /// <summary>
        /// 数据
        /// </summary>
        public object? Data { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        #region 其他程序粘贴来的请求方法（CHttp.cs、CHttp.ApiRequests.cs）使用的结果
        public string? File { get; set; }
        public Stream? Stream { get; set; }
        public long? Length { get; set; }
        public string? Source { get; set; }
        public string? Message { get; set; }
        public string? Type { get; set; }
        /// <summary>
        /// ItemDS is a pair of longs that stays (0, 0) when never set.
        /// </summary>
        public (long, long) ItemDS { get; set; }
        #endregion
    }
}
