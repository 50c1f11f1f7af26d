/*
 * Models a JSON document whose Information array holds InformationEntity records, each made of
 * string fields plus a contract array. Neither class uses JsonPropertyName, so with default
 * options the keys must match the property names exactly as declared. Both constructors create
 * their lists up front, so an object built or deserialized without those arrays exposes empty
 * lists instead of null.
 */
using My;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class
{
    public class HeTFaPInformation
    {
        /// <summary>
        /// With default options this is read and written under the key "Information", capitalized
        /// as declared.
        /// </summary>
        public List<InformationEntity> Information { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HeTFaPInformation()
        {
            // System.Text.Json calls this constructor before it reads any properties, so input
            // without Information keeps this empty list. An explicit JSON null would still replace
            // the list with null.
            Information = new List<InformationEntity>();
        }
    }

    public class InformationEntity
    {
        public string sspc { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string pcCode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string xmmingch { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string ssfbiaoid { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string ssfbiaomc { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string ssfbaoid { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string ssfbaomc { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string sswjlx { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string filetype { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string sslc { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string gysId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string gysName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Elements are typed object, so System.Text.Json turns each contract entry into a
        /// JsonElement.
        /// </summary>
        public List<object> contract { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InformationEntity()
        {
            contract = new List<object>();
        }
    }
}
