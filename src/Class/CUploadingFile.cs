/*
 * Holds upload data: a record for one file being uploaded for a supplier, whose error text reads
 * as success while empty, and a message pairing a type name with form data.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Windows.Forms;

namespace CloudBiddingFileTool.Class
{
    //上传中的文件
    internal class CUploadingFile
    {
        /// <summary>
        /// 文件ID
        /// </summary>
        public string FileID { get; set; }
        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 供应商id
        /// </summary>
        public string BidderID { get; set; }
        /// <summary>
        /// 上传文件失败原因,为空代表上传成功
        /// </summary>
        public string UploadErr { get; set; }

        public CUploadingFile()
        {
            // Starts empty so a new record reads as successful until an error is stored.
            this.UploadErr = string.Empty;
        }
    }
    public class TouBQKTJMsgData
    {
        [System.Text.Json.Serialization.JsonPropertyName("typename")]
        public string TypeName {  get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("form")]
        public FormData FormData {  get; set; }
    }
    
}
