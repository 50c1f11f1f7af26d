namespace CloudBiddingFileTool.Class
{
    // 请求体包装类：由 CHttp.PostAsync 按属性名序列化为 JSON。
    // 服务器（stubs/Server）按同样的属性名读取。

    /// <summary>
    /// 请求参数对象
    /// </summary>
    internal static class HttpJsonClassObj
    {
        /// <summary>
        /// 程序版本请求 {"appKey":…}
        /// </summary>
        internal class ContentAppVersionParams<T>
        {
            public T appKey { get; set; }
            public ContentAppVersionParams(T data) { appKey = data; }
        }

        /// <summary>
        /// 项目（轮次）版本请求 {"ids":"轮次ID,轮次ID"}
        /// </summary>
        internal class ContentProjectVersionParams<T>
        {
            public T ids { get; set; }
            public ContentProjectVersionParams(T data) { ids = data; }
        }

        /// <summary>
        /// 投标项目（批次）请求 {"companyName":代理机构ID,"type":0|1}
        /// </summary>
        internal class ContentBiaobPCParams<T1, T2>
        {
            public T1 companyName { get; set; }
            public T2 type { get; set; }
            public ContentBiaobPCParams(T1 name, T2 type) { companyName = name; this.type = type; }
        }

        /// <summary>
        /// 天眼查企业请求 {"name":…}（与 TYCRequestParam&lt;T&gt; 同形，二者发往同一接口）
        /// </summary>
        internal class ContentTYCParams<T>
        {
            public T name { get; set; }
            public ContentTYCParams(T data) { name = data; }
        }

        /// <summary>
        /// 开标轮次请求 {"caigrmc":项目（批次）ID}
        /// </summary>
        internal class ContentBiaobLCxParams<T>
        {
            public T caigrmc { get; set; }
            public ContentBiaobLCxParams(T data) { caigrmc = data; }
        }
    }

    /// <summary>
    /// 项目分类请求 {"keyWord":…}（与 RequestProjectsAsync 发往同一接口的匿名对象同形）
    /// </summary>
    internal class BiaobLCFLMsgDataString<T>
    {
        public T keyWord { get; set; }
        public BiaobLCFLMsgDataString(T data) { keyWord = data; }
    }

    /// <summary>
    /// 投标状态请求 {"ids":[…]}
    /// </summary>
    internal class ZBZTRequestParam<T>
    {
        public T ids { get; set; }
        public ZBZTRequestParam(T data) { ids = data; }
    }

    /// <summary>
    /// 提交状态请求 {"gysId":…,"ids":[…]}
    /// </summary>
    internal class TJZTRequestParam<T1, T2>
    {
        public T1 gysId { get; set; }
        public T2 ids { get; set; }
        public TJZTRequestParam(T1 gysId, T2 ids) { this.gysId = gysId; this.ids = ids; }
    }

    /// <summary>
    /// 投标人列表请求 {"gysId":…}
    /// </summary>
    internal class RequestParam<T>
    {
        public T gysId { get; set; }
        public RequestParam(T data) { gysId = data; }
    }

    /// <summary>
    /// 投标人删除/默认请求 {"ids":…}
    /// </summary>
    internal class RequestData<T>
    {
        public T ids { get; set; }
        public RequestData(T data) { ids = data; }
    }

    /// <summary>
    /// 天眼查企业请求 {"name":…}
    /// </summary>
    internal class TYCRequestParam<T>
    {
        public T name { get; set; }
        public TYCRequestParam(T data) { name = data; }
    }
}
