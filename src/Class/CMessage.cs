/*
 * Builds and reads the flat JSON envelopes used for messages. Each outgoing message is an object
 * with msg_type plus either msg_data (sometimes with page_count) or msg_result and msg_info.
 * Outgoing enum values become wire strings through MSG_TYPE_DIC and MSG_RESULT_DIC, and incoming
 * msg_type strings are mapped back by a reverse scan of MSG_TYPE_DIC. Payloads are first turned
 * into JsonNode trees, attached under msg_data by the private overloads, and then written out as
 * text through ToJsonString with the shared JSO options. The readers take a parsed JsonElement and
 * pull out msg_data as an object, an array or a string.
 */
using CloudBiddingFileTool.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Unicode;

namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// JSON消息
    /// </summary>
    internal static class CMessage
    {
        /// <summary>
        /// JSON序列化参数
        /// </summary>
        public static readonly JsonSerializerOptions JSO = new()
        {
            WriteIndented = false,
            Encoder = JavaScriptEncoder.Create(UnicodeRanges.BasicLatin, UnicodeRanges.CjkUnifiedIdeographs)
        };

        /// <summary>
        /// 消息类型
        /// </summary>
        private static readonly string MSG_TYPE = "msg_type";
        /// <summary>
        /// 消息数据
        /// </summary>
        private static readonly string MSG_DATA = "msg_data";
        /// <summary>
        /// 消息结果
        /// </summary>
        private static readonly string MSG_RESULT = "msg_result";
        /// <summary>
        /// 消息详情
        /// </summary>
        private static readonly string MSG_INFO = "msg_info";
        /// <summary>
        /// 消息类型-字符串
        /// </summary>
        private static readonly Dictionary<EMessageType, string> MSG_TYPE_DIC = new()
        {
            {  EMessageType.TouMChShRequest,                "toumchsh_request" },
            {  EMessageType.AppVersionRequest,              "appversion_request" },
            {  EMessageType.AppTitleRequest,                "apptitle_request" },
            {  EMessageType.AppHelpRequest,                 "apphelp_request" },
            {  EMessageType.FaPHelpRequest,                 "faphelp_request" },
            {  EMessageType.LoginRequest,                   "login_request" },
            {  EMessageType.UploadStatusRequest,            "uploadstatus_request" },
            {  EMessageType.FileSelectRequest,              "fileselect_request" },
            {  EMessageType.UKeyChanged,                    "ukey_changed" },
            {  EMessageType.UKeyRequest,                    "ukey_request" },
            {  EMessageType.UKeyPinRequest,                 "ukeypin_request" },
            {  EMessageType.AgentListRequest,               "agentlist_request" },
            {  EMessageType.AgentLoginRequest,              "agentlogin_request" },
            {  EMessageType.AgentSelect,                    "agentselect_request" },
            {  EMessageType.ProjectsRequest,                "projects_request" },
            {  EMessageType.ProjectPartsRequest,            "projectparts_request" },
            {  EMessageType.ProjectPartsSyncRequest,        "projectpartssync_request" },
            {  EMessageType.BiddersRequest,                 "bidders_request" },
            {  EMessageType.BiddersSaveRequest,             "biddersave_request" },
            {  EMessageType.BidderDeleteRequest,            "biddersdelete_request" },
            {  EMessageType.BidderDefaultRequest,           "biddersdefault_request" },
            {  EMessageType.BiddingProjectRequest,          "biddingproject_request" },
            {  EMessageType.BiddingProjectTurnRequest,      "biddingprojectturn_request" },
            {  EMessageType.BiddingProjectTurnTypeRequest,  "biddingprojectturntype_request" },
            {  EMessageType.BiddingRequest,                 "bidding" },
            {  EMessageType.BiddingCheckRequest,            "biddingcheck" },
            {  EMessageType.FileDeleteRequest,              "filedelete_request" },
            {  EMessageType.FileSaveRequest,                "filesave_request" },
            {  EMessageType.FileBuildRequest,               "filebuild_request" },
            {  EMessageType.FileSizeRequest,                "filesize_request" },
            {  EMessageType.FileUploadRequest,              "fileupload_request" },
            {  EMessageType.FileUploadOverRequest,          "fileuploadover_request" },
            {  EMessageType.FileUploadProgressRequest,      "fileuploadprogress_request" },
            {  EMessageType.FileUploadStopRequest,          "fileuploadstop_request" },
            {  EMessageType.FileUploadRetryRequest,         "fileuploadretry_request" },
            {  EMessageType.FileUndoRequest,                "fileundo_request" },
            {  EMessageType.FileTBTJRequest,                "filetbtj_request" },
            {  EMessageType.TouBChGRequest,                 "toubchg_request" },
            {  EMessageType.TouBZLRequest,                  "toubzl_request" },
            {  EMessageType.TouBQKRequest,                  "toubqk_request" },
            {  EMessageType.JiaMTJRequest,                  "jiamtj_request" },
            {  EMessageType.JiaMTJValidateRequest,          "jiamvalidate_request" },
            {  EMessageType.TianYKPXXRequest,               "tianykpxx_request" },
            {  EMessageType.TianYKPXXSaveRequest,           "tianykpxxsave_request" },
            {  EMessageType.ShangChQK_DaoCh_Request,        "shangchqkdaoch_request" },
            {  EMessageType.TouBQKTJ_DaoCh_Request,         "toubqktjdaoch_request" },
            {  EMessageType.JGH_TY_FileChapterRequest,      "jghtyfilechapter_request" },
            {  EMessageType.JGH_TY_FileSaveChapterRequest,  "jghtyfilesavechapter_request" },
            {  EMessageType.JGH_FileSaveExtendRequest,      "jghfilesaveextend_request" },
            {  EMessageType.JGH_FileOpenTempHeTExtendRequest,"jghfileopentemphetextend_request" },
            {  EMessageType.JGH_FP_Check,                   "jghfp_check_request" },
            {  EMessageType.JGH_FP_CheckList,               "jghfp_checklist_request" },
        };
        /// <summary>
        /// 消息结果-字符串
        /// </summary>
        private static readonly Dictionary<EMessageResult, string> MSG_RESULT_DIC = new()
        {
            {  EMessageResult.OK,           "ok" },
            {  EMessageResult.Cancel,       "cancel" },
            {  EMessageResult.Success,      "success" },
            {  EMessageResult.Error,        "error" }
        };

        /// <summary>
        /// 获取消息类型
        /// </summary>
        /// <param name="el">消息JsonElement</param>
        /// <returns>消息类型</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EMessageType GetMessageType(JsonElement el)
        {
            // A non-object root, a missing msg_type or a non-string msg_type all fall through to
            // EMessageType.None. The ValueKind check comes first because TryGetProperty throws on
            // elements that are not objects.
            if (el.ValueKind == JsonValueKind.Object)
            {
                if (el.TryGetProperty(MSG_TYPE, out JsonElement el_msg_type))
                {
                    if (el_msg_type.ValueKind == JsonValueKind.String)
                    {
                        string? msg_type = el_msg_type.GetString();
                        if (msg_type != null)
                        {
                            // Only the incoming text is lowered before comparison, so
                            // "Login_Request" matches "login_request"; the table values are
                            // already lower case.
                            msg_type = msg_type.ToLower();
                            // The dictionary is scanned linearly by value. When nothing matches,
                            // FirstOrDefault yields a default KeyValuePair whose Key is the zero
                            // value of EMessageType, which is not necessarily None, so an unknown
                            // string such as "foo_request" returns that zero value.
                            return MSG_TYPE_DIC.FirstOrDefault(x => x.Value == msg_type).Key;
                        }
                    }
                }
            }
            return EMessageType.None;
        }

        /// <summary>
        /// 制作消息数据
        /// </summary>
        /// <param name="messageType">消息类型</param>
        /// <param name="messageData">消息对象</param>
        /// <returns>消息数据</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MakeMessageDataJson(EMessageType messageType, object messageData)
        {
            // The payload is serialized with default options rather than JSO, so JSO only shapes
            // the final text. Because the result is typed JsonNode, this call binds to the private
            // overload instead of back to this one. A null payload serializes to a null node, and
            // msg_data is then omitted.
            return MakeMessageDataJson(messageType, JsonSerializer.SerializeToNode(messageData)!);
        }

        /// <summary>
        /// 制作消息数据(多页)
        /// </summary>
        /// <param name="messageType">消息类型</param>
        /// <param name="messageData">消息对象</param>
        /// <returns>消息数据</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MakeMessageDataJson(EMessageType messageType, object messageData, int pageCount)
        {
            // This works like the single-page form, except that the private overload also writes
            // page_count beside msg_data. With a null payload, neither key is written.
            return MakeMessageDataJson(messageType, JsonSerializer.SerializeToNode(messageData)!, pageCount);
        }

        /// <summary>
        /// 制作消息结果
        /// </summary>
        /// <param name="messageType">消息类型</param>
        /// <param name="messageResult">消息结果</param>
        /// <param name="messageInfo">消息详情</param>
        /// <returns>消息数据</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MakeMessageResultsJson(EMessageType messageType, EMessageResult messageResult, string? messageInfo = null)
        {
            // Result messages carry msg_result instead of msg_data. For example, (LoginRequest,
            // Error, "bad pin") becomes
            // {"msg_type":"login_request","msg_result":"error","msg_info":"bad pin"}.
            JsonObject jo = new()
            {
                { MSG_TYPE, GetMessageTypeString(messageType) },
                { MSG_RESULT, GetMessageResultString(messageResult) }
            };
            // Only null suppresses msg_info; an empty string is still written as "msg_info":"".
            if (messageInfo != null)
            {
                jo.Add(MSG_INFO, messageInfo);
            }
            return ToJsonString(jo);
        }

        /// <summary>
        /// 获取消息对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="el">用于反序列化的JSON对象</param>
        /// <returns>消息对象</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T? GetMessageDataObject<T>(JsonElement el) where T : class
        {
            // msg_data must be a JSON object. An array, a string or a missing msg_data returns
            // null without any attempt to deserialize.
            if (TryGetMessageDataObject(el, out JsonElement el_msg_data))
            {
                try
                {
                    // Default serializer options are used, so JSON property names must match T's
                    // member names exactly, including case. Any exception from a mismatched shape
                    // or value is swallowed, which makes null the single signal for both absent
                    // and malformed data.
                    return JsonSerializer.Deserialize<T>(el_msg_data);
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// 获取消息对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="el">用于反序列化的JSON对象</param>
        /// <returns>消息对象</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T? GetMessageDataArray<T>(JsonElement el) where T : class
        {
            // This is the counterpart of GetMessageDataObject for payloads sent as a JSON array,
            // with T a collection type such as a list. An object-shaped msg_data returns null
            // here.
            if (TryGetMessageDataArray(el, out JsonElement el_msg_data))
            {
                try
                {
                    return JsonSerializer.Deserialize<T>(el_msg_data);
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// 获取消息头数据
        /// </summary>
        /// <param name="el">消息JsonElement</param>
        /// <returns>消息头数据</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string? GetMessageDataString(JsonElement el)
        {
            // el must be a JSON object, because TryGetProperty throws InvalidOperationException on
            // other kinds. A msg_data that is a number, object or array returns null, just as a
            // missing one does.
            if (el.TryGetProperty(MSG_DATA, out JsonElement el_msg_data))
            {
                if (el_msg_data.ValueKind == JsonValueKind.String)
                {
                    return el_msg_data.GetString();
                }
            }
            return null;
        }

        #region UKEY
        /// <summary>
        /// 制作USBKEY插入、拔出消息
        /// 消息为当前登录单位信息或null
        /// </summary>
        /// <param name="ukeyInfo">USBKEY信息，null：拔出</param>
        /// <returns>插入、拔出消息</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MakeUKeyChangedCompanyJson(CUKeyInfo? ukeyInfo)
        {
            // A fresh options instance carrying DateTimeConverter makes the company's DateTime
            // values serialize as CDateTime.FORMAT_YMD_HMS text instead of the built-in format. A
            // null ukeyInfo sends an empty CCompany, so msg_data is still present as an object
            // when no key information exists.
            JsonSerializerOptions options = new();
            options.Converters.Add(new DateTimeConverter(CDateTime.FORMAT_YMD_HMS));
            return MakeMessageDataJson(EMessageType.UKeyChanged, JsonSerializer.SerializeToNode(ukeyInfo == null ? new CCompany() : ukeyInfo.Company, options)!);
        }

        /// <summary>
        /// 制作请求USBKEY信息消息
        /// </summary>
        /// <param name="ukeyInfo">USBKEY信息</param>
        /// <returns>请求消息</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MakeUKeyRequestCompanyJson(CUKeyInfo? ukeyInfo)
        {
            // The payload rules match MakeUKeyChangedCompanyJson, but the message goes out under
            // the UKeyRequest type: null becomes an empty CCompany and dates use the fixed format.
            JsonSerializerOptions options = new();
            options.Converters.Add(new DateTimeConverter(CDateTime.FORMAT_YMD_HMS));
            return MakeMessageDataJson(EMessageType.UKeyRequest, JsonSerializer.SerializeToNode(ukeyInfo == null ? new CCompany() : ukeyInfo.Company, options)!);
        }

        /// <summary>
        /// 获取USBKEY的PIN
        /// </summary>
        /// <param name="el">消息JsonElement</param>
        /// <returns>USBKEY的PIN</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string? GetUKeyPin(JsonElement el)
        {
            // msg_data is read as plain text exactly as GetMessageDataString does. el must again
            // be an object, and a msg_data that is not a string gives null.
            if (el.TryGetProperty(MSG_DATA, out JsonElement el_msg_data))
            {
                if (el_msg_data.ValueKind == JsonValueKind.String)
                {
                    return el_msg_data.GetString();
                }
            }
            return null;
        }
        #endregion 

        #region 投标情况
        /// <summary>
        /// 制作投标情况消息
        /// </summary>
        /// <param name="biddingNodes">投标中节点</param>
        /// <param name="bidOverNodes">投标结束节点</param>
        /// <param name="bidding_updated_list">已更新列表</param>
        /// <returns>消息</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MakeBiddingJson(List<CBiddingNode> biddingNodes, List<CBiddingNode> bidOverNodes, List<string> bidding_updated_list = null)
        {
            // The anonymous type's property names become the JSON keys bidding_nodes,
            // bidover_nodes and bidding_updated_list. Default options write null properties, so an
            // omitted updated list appears as "bidding_updated_list":null rather than being
            // dropped.
            return MakeMessageDataJson(EMessageType.BiddingRequest, JsonSerializer.SerializeToNode(new
            {
                bidding_nodes = biddingNodes,
                bidover_nodes = bidOverNodes,
                bidding_updated_list
            })!);
        }
        #endregion 

        #region 私有
        /// <summary>
        /// 获取消息对象
        /// </summary>
        /// <param name="el">消息JsonElement</param>
        /// <param name="el_msg_data">消息对象的JsonElement</param>
        /// <returns>消息对象</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetMessageDataObject(JsonElement el, out JsonElement el_msg_data)
        {
            // The && short-circuits, so the kind is checked only when the property exists. On a
            // false result the out value is default and must not be read.
            return el.TryGetProperty(MSG_DATA, out el_msg_data) && el_msg_data.ValueKind == JsonValueKind.Object;
        }

        /// <summary>
        /// 获取消息对象
        /// </summary>
        /// <param name="el">消息JsonElement</param>
        /// <param name="el_msg_data">消息对象的JsonElement</param>
        /// <returns>消息对象</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetMessageDataArray(JsonElement el, out JsonElement el_msg_data)
        {
            // Same rule as TryGetMessageDataObject, but only an array-valued msg_data passes.
            return el.TryGetProperty(MSG_DATA, out el_msg_data) && el_msg_data.ValueKind == JsonValueKind.Array;
        }

        /// <summary>
        /// 制作消息数据
        /// </summary>
        /// <param name="messageType">消息类型</param>
        /// <param name="messageData">消息对象</param>
        /// <returns>消息数据</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string MakeMessageDataJson(EMessageType messageType, JsonNode messageData)
        {
            // The object initializer writes msg_type before anything else. messageData can still
            // be null despite its non-nullable type, because the public callers pass a
            // serialization result through the null-forgiving operator.
            JsonObject jo = new()
            {
                { MSG_TYPE, GetMessageTypeString(messageType) }
            };
            if (messageData != null)
            {
                jo.Add(MSG_DATA, messageData);
            }
            return ToJsonString(jo);
        }

        /// <summary>
        /// 制作消息数据(多页)
        /// </summary>
        /// <param name="messageType">消息类型</param>
        /// <param name="messageData">消息对象</param>
        /// <returns>消息数据</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string MakeMessageDataJson(EMessageType messageType, JsonNode messageData, int pageCount)
        {
            JsonObject jo = new()
            {
                { MSG_TYPE, GetMessageTypeString(messageType) }
            };
            if (messageData != null)
            {
                jo.Add(MSG_DATA, messageData);
                // page_count is written only together with a payload. For example, a three-page
                // list yields {"msg_type":...,"msg_data":[...],"page_count":3}.
                jo.Add("page_count", pageCount);
            }
            return ToJsonString(jo);
        }

        /// <summary>
        /// 获取消息类型字符串
        /// </summary>
        /// <param name="messageType">消息类型</param>
        /// <returns>消息类型字符串</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetMessageTypeString(EMessageType messageType)
        {
            // Types missing from MSG_TYPE_DIC fall back to the enum member name, so
            // EMessageType.None, which has no entry, is written as "None". Such names do not map
            // back through GetMessageType, which lowers the input and finds no matching value.
            return MSG_TYPE_DIC.TryGetValue(messageType, out string? msg_type) ? msg_type : messageType.ToString();
        }

        /// <summary>
        /// 获取消息结果字符串
        /// </summary>
        /// <param name="messageResult">消息结果</param>
        /// <returns>消息结果字符串</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetMessageResultString(EMessageResult messageResult)
        {
            // Results use the same fallback: a result without a table entry is written with its
            // enum member name.
            return MSG_RESULT_DIC.TryGetValue(messageResult, out string? msg_result) ? msg_result : messageResult.ToString();
        }

        /// <summary>
        /// 转为JSON字符串
        /// </summary>
        /// <param name="jo">JsonObject</param>
        /// <returns>JSON字符串</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ToJsonString(JsonObject jo)
        {
            return jo.ToJsonString(JSO);
        }
        #endregion  

        #region 内部类
        /// <summary>
        /// Formats DateTime values with one fixed pattern given at construction. The USB key
        /// payload builders use it so that dates serialize as that pattern.
        /// </summary>
        private class DateTimeConverter : JsonConverter<DateTime>
        {
            private string _format = string.Empty;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public DateTimeConverter(string format)
            {
                _format = format;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // Parsing is exact against the pattern and uses the current culture because the
                // provider is null. A null token throws ArgumentNullException, and a string that
                // does not match throws FormatException.
                return DateTime.ParseExact(reader.GetString()!, _format, null);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
            {
                // The value is written as a JSON string with the same pattern and the current
                // culture, so Write and Read round-trip within one culture.
                writer.WriteStringValue(value.ToString(_format));
            }
        }

        #endregion 
    }
}
