/*
 * Declares data-only classes nested inside CHttp, with no behavior of their own. CUploadFileParam
 * bundles the values for one file upload. Cbbwjsc, Cbbwjscxx and Cwjxx form a three-level tree:
 * one Cbbwjsc holds a list of Cbbwjscxx, and each of those holds a list of Cwjxx.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Handlers;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using CloudBiddingFileTool.Class;
using CloudBiddingFileTool.Class.HttpEntitys;
using Newtonsoft.Json;
using NPOI.SS.Formula;
using SqlSugar;

namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {
        /// <summary>
        /// 上传文件
        /// </summary>
        private partial class CUploadFileParam
        {
            public string filenameID { get; set; }
            public string filename { get; set; }
            /// <summary>
            /// Each file carries two names and two MD5 values, one pair plain and one pair suffixed
            /// GmSSL.
            /// </summary>
            public string filenameGmSSL { get; set; }
            public string fileMD5 { get; set; }
            public string fileGmSSLMD5 { get; set; }
            public string gysId { get; set; }
            public string tblxrId { get; set; }
            public DateTime JBTime { get; set; }
            /// <summary>
            /// The callback takes a Stopwatch, an int and two longs, and returns a bool.
            /// </summary>
            public Func<Stopwatch, int, long, long, bool> progressChanged { get; set; }
            /// <summary>
            /// As a struct property, this equals CancellationToken.None when it is never set.
            /// </summary>
            public CancellationToken cancellationToken { get; set; }
        }

        #region 证书认证上传StartSealx

        private class Cwjxx
        {
            public string id { get; set; }
            public string ysmd5 { get; set; }
            public string jmmd5 { get; set; }
            public string name { get; set; }
        }

        private class Cbbwjscxx
        {
            public string bbwjscxxID { get; set; }
            public string wjxqID { get; set; }
            /// <summary>
            /// Auto-property lists start as null, not empty, until a caller assigns them.
            /// </summary>
            public List<Cwjxx> wjxx { get; set; }
        }

        private class Cbbwjsc
        {
            public string gysId { get; set; }
            public string tblxrId { get; set; }
            public string bbwjxxID { get; set; }
            public string fenbaoId { get; set; }
            public string appVer { get; set; }
            /// <summary>
            /// Like wjxx, this list is null until it is set.
            /// </summary>
            public List<Cbbwjscxx> bbwjscxx { get; set; }
        }

        #endregion
    }
}
