/*
 * Holds five strings that map to the JSON keys typename, filter, defaultext, filename and title.
 * The class has no behaviour of its own, and any key missing from the JSON leaves its property
 * null.
 */
using My;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class
{
    internal class CSaveFileDialog
    {
        [JsonPropertyName("typename")]
        public string TypeName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Each value is a plain string, so deserialization applies no format check to the filter
        /// or extension text.
        /// </summary>
        [JsonPropertyName("filter")]
        public string Filter { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [JsonPropertyName("defaultext")]
        public string DefaultExt { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [JsonPropertyName("filename")]
        public string FileName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [JsonPropertyName("title")]
        public string Title { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
