using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;

// What the request methods pasted from other programs (CHttp.cs "Field…" requests, CHttp.RetryPost.cs,
// CHttp.ApiRequests.cs) need in order to compile. No job of this program reaches that code; these members
// only let it build, with the plainest behaviour their names and callers imply.
namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp
    {
        /// <summary>
        /// 最多尝试次数
        /// </summary>
        private const int MaxAsyncTry = 3;

        /// <summary>
        /// 返回数据的属性名
        /// </summary>
        private const string DATA = "data";

        /// <summary>
        /// 请求次数与成功次数
        /// </summary>
        private static long HInvokeServer;
        private static long HInvokeSucceeded;
        private (long, long) ItemDS;

        /// <summary>
        /// 是否天翼供应商
        /// </summary>
        private bool CheckTy()
        {
            return _httpRequestFlag.TYCFlag;
        }

        /// <summary>
        /// 记录下载日志
        /// </summary>
        private void ToLogListAdd(CTaskData td, string message)
        {
            _log.WriteLog(ELogType.Log, message, td.Request?.MessageType.ToString());
        }

        private HttpClient MakeHttpClient(CancellationToken? cancellationToken, out string uuid)
        {
            return MakeHttpClient(null, out uuid, false);
        }

        /// <summary>
        /// 取返回对象中的属性，没有则为null
        /// </summary>
        private static JsonElement? GetSuccessJObjEntity(JsonElement obj, string name)
        {
            return obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(name, out JsonElement value) ? value : null;
        }

        private CTaskData GetSuccessData(CRequest request)
        {
            return new CTaskData(request);
        }
    }

    internal partial class CLog
    {
        /// <summary>
        /// 写入程序日志
        /// </summary>
        public static void AddLog(string message)
        {
            WriteLog(message);
        }

        public static void WriteLog(string message, LogLevel level = LogLevel.Info)
        {
            gPublic.gLog?.WriteLog(level == LogLevel.Error ? ELogType.Error : ELogType.Log, message, level.ToString());
        }

        public void WriteLog(Exception ex)
        {
            WriteLog(ELogType.Error, ex.Message, ex.GetType().Name);
        }
    }

    internal enum LogLevel
    {
        Info,
        Warning,
        Error
    }

    internal enum ERequestMethord
    {
        POST,
        POST_GZipUpload
    }

    /// <summary>
    /// 数据接收开关
    /// </summary>
    internal static class CPublicData
    {
        public static CGmk gmk;

        internal class CGmk
        {
            public bool gol;
        }
    }

    internal static class APIDefine
    {
        public static string Api_DataSwitchOn;
    }
}
