/*
 * Maps a JSON chapter object onto CJGHChapter with System.Text.Json, binding each key to a
 * property through JsonPropertyName and nesting a Pages object under the "page" key. Every
 * accessor is marked NoInlining, so the JIT keeps each get and set as a separate call.
 */
using My;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class
{
    internal class CJGHChapter
    {
        [JsonPropertyName("id")]
        public string ID { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [JsonPropertyName("code")]
        public string Code { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Typed as object, so System.Text.Json reads whatever value sits under "content" into a
        /// JsonElement rather than into a concrete type.
        /// </summary>
        [JsonPropertyName("content")]
        public object Content { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// There is no initializer, so when "file_list" is absent this stays null and callers must
        /// check it before iterating.
        /// </summary>
        [JsonPropertyName("file_list")]
        public List<CJGHFileNameMD5> Files { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [JsonPropertyName("page")]
        public Pages Pages { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [JsonPropertyName("type")]
        public string Type { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }

    /// <summary>
    /// With no JsonPropertyName attributes and default options, these four properties match JSON
    /// keys spelled exactly as declared, case-sensitively.
    /// </summary>
    public class Pages
    {
        public int pageSize { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public int pageNum { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string type { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string whCon { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
