/*
 * Extends CFileName with a string stored under the "md5" JSON key.
 */
using My;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class
{
    internal class CJGHFileNameMD5 : CFileName
    {
        [JsonPropertyName("md5")]
        public string MD5 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// System.Text.Json needs this parameterless constructor to create instances, and MD5 stays
        /// null until its key is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CJGHFileNameMD5() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CJGHFileNameMD5(string fileName, string md5) : base(fileName) 
        {
            MD5 = md5;
        }
    }
}
