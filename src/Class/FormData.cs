/*
 * Binds the JSON keys pcCode, gysName and btnType to FormData. pcCode is read as a list of
 * strings, and the other two are read as single strings.
 */
using My;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace CloudBiddingFileTool.Class
{
    public class FormData
    {
        /// <summary>
        /// There is no initializer, so this is null rather than empty when "pcCode" is missing.
        /// </summary>
        [JsonPropertyName("pcCode")]
        public List<string> PcCode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [JsonPropertyName("gysName")]
        public string GysName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [JsonPropertyName("btnType")]
        public string BtnType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
