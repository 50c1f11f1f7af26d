/*
 * Pairs a CJGHChapter under the "chapter" key with a string read from "bzlx", so one JSON object
 * carries both; either stays null if its key is absent.
 */
using My;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class
{
    internal class CJGHTYChapter
    {
        [JsonPropertyName("bzlx")]
        public string TreeType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [JsonPropertyName("chapter")]
        public CJGHChapter Chapter { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
