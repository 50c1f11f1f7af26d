/*
 * Builds the multipart form for one chunk of a file upload, cleans and checks a DataTable read
 * from a spreadsheet, and logs this machine's IP and MAC addresses. CHttpRequestFlag holds machine
 * identity strings and cleans most of them to printable ASCII when they are set; its ToString
 * gives the text that is written to the log. WriteComputerIDLog fills the shared _httpRequestFlag
 * instance before logging it, so the log shows the addresses found when the event fires.
 * CUploadFileParam carries per-file IDs, and MakeUploadFormData copies several of them into the
 * form fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CloudBiddingFileTool.Class.HttpEntitys;
using CloudBiddingFileTool.Forms;
using My.General;
using Newtonsoft.Json.Linq;
using SqlSugar;
using CMsgData = CloudBiddingFileTool.Class.HttpEntitys.MsgData;

namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {
        /// <summary>
        /// 构建文件上传内容 1.14.2
        /// </summary>
        /// <param name="uploadFileParam">上传参数</param>
        /// <param name="chunkMd5"></param>
        /// <param name="chunk_number"></param>
        /// <param name="total_chunks"></param>
        /// <param name="CHUNK_SIZE"></param>
        /// <param name="curre_size_chunk"></param>
        /// <param name="total_size"></param>
        /// <param name="check_flag_md5">检查文件是否已上传</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private MultipartFormDataContent MakeUploadFormData(CUploadFileParam uploadFileParam, string chunkMd5, Int32 chunk_number, Int32 total_chunks, Int32 CHUNK_SIZE, long curre_size_chunk, long total_size, string check_flag_md5)
        {
            // Each call makes a new form with a fresh analyResultUID, a GUID in "N" format (32 hex
            // digits, no hyphens), so no two chunk forms share that value. Every field is sent as
            // text: numbers go through ToString, and docGW is always empty. StringContent throws
            // ArgumentNullException on null, so chunkMd5, check_flag_md5 and every uploadFileParam
            // value used here must be non-null. The caller owns the returned content and should
            // dispose it after sending.
            return new MultipartFormDataContent {
                    { new StringContent(Guid.NewGuid().ToString("N")), "analyResultUID" },//非国密文件分析结果
                    { new StringContent(chunkMd5), "chunkMd5" },
                    { new StringContent(chunk_number.ToString()), "chunkID" },
                    { new StringContent(total_chunks.ToString()), "chunks" },
                    { new StringContent(CHUNK_SIZE.ToString()), "chunkSize" },
                    { new StringContent(curre_size_chunk.ToString()), "currentSizeChunk" },
                    { new StringContent(uploadFileParam.filenameID), "ggfileid" },//文件id
                    { new StringContent(uploadFileParam.filename), "ggfilename" },//文件名
                    { new StringContent(uploadFileParam.fileMD5), "ggmd5" },//非国密MD5
                    { new StringContent(uploadFileParam.fileGmSSLMD5), "gmgfMd5" },//国密MD5
                    { new StringContent(total_size.ToString()), "gmSize" },//文件大小
                    { new StringContent(uploadFileParam.saveFileID), "saveFileId" },//保存原始文件的ID
                    { new StringContent(uploadFileParam.saveFileContentID), "saveFileContentId" },//保存到业务表的ID
                    { new StringContent(uploadFileParam.wenJXQID), "wenJXQID" },//封装前文件解析结果表SYS_FILE_FX_RESULT中的ID
                    { new StringContent(""), "docGW" },//公文ID和标题
                    { new StringContent(uploadFileParam.tblxrId), "tblxrId"},//登录人
                    { new StringContent(uploadFileParam.gysId), "gysID"},//供应商ID
                    { new StringContent(check_flag_md5), "checkFlagMD5"}
            };
        }


        /// <summary>
        /// 验证行/列
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ValidateRowsColumns(DataTable dt, IList<string> columns, ref string err_msg)
        {
            // Column names are collected once so each required name is compared against a plain
            // string list.
            List<string> columnNames = dt.Columns.OfType<DataColumn>().Select(c => c.ColumnName).ToList();
            // A required column counts as present only when a table column has exactly its name,
            // since the rows are read by that name. On the first missing column set the
            // method stops, and the row scan below never runs.
            var err_columns = columns.Where(a => !columnNames.Any(b => b == a)).ToList();
            if (err_columns.Count > 0)
            {
                // err_msg is written only on failure and keeps its incoming value on success, so a
                // caller can tell success only if it passed the value in empty. Example: if
                // required columns A and B are missing, the message ends with "A B".
                err_msg = "表格列不是投标供应商费用信息内规定的格式，请更新文件或新增列" + string.Join(" ", err_columns);
                return;
            }

            // Rows are walked from last to first so that RemoveAt(i) only shifts rows already
            // visited. A forward loop would skip the row after each removed one.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                //过滤空行
                bool is_blank = true;
                foreach (var column in columns)
                {
                    // Convert.ToString turns DBNull and null into an empty string, so empty cells
                    // count as blank. The trimmed text is written back into the cell, so required
                    // cells leave this method trimmed; for example, " 12 " becomes "12".
                    var val = Convert.ToString(dt.Rows[i][column]).Trim();
                    dt.Rows[i][column] = val;
                    if (!string.IsNullOrEmpty(val))
                    {
                        is_blank = false;
                    }
                }
                // A row is dropped only when every required column is empty after trimming. Other
                // columns are not looked at, so a row with data only in extra columns is removed
                // as well.
                if (is_blank)
                    dt.Rows.RemoveAt(i);
            }
            // This case is also reached when columns is empty: the inner loop then never runs,
            // every row counts as blank, and all rows are removed.
            if (dt.Rows.Count == 0)
            {
                err_msg = "excel未识别出数据";
                return;
            }
        }

        /// <summary>
        /// 记录本机IP与MAC
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteComputerIDLog(object sender, EventArgs e)
        {
            // The addresses are joined with single spaces and then pass through the IP_Local and
            // MAC setters' CheckValue, so any control or non-ASCII character becomes '-'.
            _httpRequestFlag.IP_Local = string.Join(" ", CPublic.GetComputerIP4Address());
            _httpRequestFlag.MAC = string.Join(" ", CPublic.GetComputerMacAddress());

            // CPUID and DiskID are not set here, so the log shows whatever they already hold. They
            // are empty from the constructor if no code has set them.
            _log.WriteLog(ELogType.ComputerID, _httpRequestFlag.ToString());
        }


        /// <summary>
        /// 请求头标志
        /// </summary>
        class CHttpRequestFlag
        {
            /// <summary>
            /// These four fields are stored exactly as given. Only the fields behind IP_Local, MAC,
            /// CPUID and DiskID go through CheckValue.
            /// </summary>
            private string _ipGlobal;
            private string _companyID;
            private string _companyName;
            private bool _tycFlag;
            /// <summary>
            /// 内网IP
            /// </summary>
            public string IP_Local
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _ip; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _ip = CheckValue(value); }
            }

            /// <summary>
            /// 外网IP
            /// </summary>
            public string IP_Global
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _ipGlobal; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _ipGlobal = value; }
            }

            public string IP
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    if (IP_Global != "")
                    {
                        if (_ip != "")
                        {
                            return IP_Global + " " + _ip;
                        }
                        else
                        {
                            return IP_Global;
                        }
                    }
                    else
                    {
                        return _ip;
                    }
                }
            }

            /// <summary>
            /// MAC地址
            /// </summary>
            public string MAC
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _mac; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _mac = CheckValue(value); }
            }

            /// <summary>
            /// CPUID
            /// </summary>
            public string CPUID
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _cpuid; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _cpuid = CheckValue(value); }
            }

            /// <summary>
            /// 磁盘ID
            /// </summary>
            public string DiskID
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _diskID; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _diskID = CheckValue(value); }
            }

            /// <summary>
            /// 公司ID
            /// </summary>
            public string CompanyID
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _companyID; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _companyID = value; }
            }

            /// <summary>
            /// 公司名称
            /// </summary>
            public string CompanyName
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _companyName; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _companyName = value; }
            }

            public bool TYCFlag
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _tycFlag; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _tycFlag = value; }
            }
            private string _ip;
            private string _mac;
            private string _cpuid;
            private string _diskID;


            /// <summary>
            /// 输出
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ToString()
            {
                return string.Format("IP={0};MAC={1};CPUID={2};DiskID={3}", IP, MAC, CPUID, DiskID);
            }

            /// <summary>
            /// 验证取值
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private string CheckValue(string value)
            {
                // Every character below 32 (control characters) or at 127 and above (DEL and all
                // non-ASCII) is collected, and each one is then replaced with '-', so the length
                // stays the same. Example: "ab" followed by a tab and "c" becomes "ab-c", and two
                // Chinese characters become "--". value must not be null, because value.Length is
                // read first.
                List<char> cs = new List<char>();
                for (int i = 0; i < value.Length; i++)
                {
                    char c = value[i];
                    if ((c < 32) || (c >= 127))
                    {
                        cs.Add(c);
                    }
                }
                if (cs.Count > 0)
                {
                    for (int i = 0; i < cs.Count; i++)
                    {
                        value = value.Replace(cs[i], '-');
                    }
                }
                return value;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public CHttpRequestFlag()
            {
                // Every string field starts empty rather than null, so the IP getter's comparisons
                // with "" and ToString work before any setter runs. _tycFlag keeps its default
                // value of false.
                _ipGlobal = string.Empty;
                _companyID = string.Empty;
                _companyName = string.Empty;
                _ip = string.Empty;
                _mac = string.Empty;
                _cpuid = string.Empty;
                _diskID = string.Empty;
            }
        }

        /// <summary>
        /// 上传文件参数
        /// </summary>
        partial class CUploadFileParam
        {

            /// <summary>
            /// These properties store values with no checks. saveFileID, saveFileContentID and
            /// wenJXQID are copied into the upload form by MakeUploadFormData, so they must be set
            /// to non-null values before a chunk form is built.
            /// </summary>
            private string _requestUri;
            private string _requestCheckUri;
            private string _saveFileID;
            private string _saveFileContentID;
            private string _wenJXQID;
            /// <summary>
            /// 请求Url
            /// </summary>
            public string requestUri
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _requestUri; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _requestUri = value; }
            }

            /// <summary>
            /// 请求Url
            /// </summary>
            public string requestCheckUri
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _requestCheckUri; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _requestCheckUri = value; }
            }

            // 保存图片id
            public string saveFileID
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _saveFileID; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _saveFileID = value; }
            }

            // 保存线下原始pdf文件信息
            public string saveFileContentID
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _saveFileContentID; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _saveFileContentID = value; }
            }

            //动态文档服务接口返回文档唯一识别码
            public string wenJXQID
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _wenJXQID; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { _wenJXQID = value; }
            }

        }
    }
}
