/*
 * Plain data object whose property names match JSON keys, so a serializer can fill or emit it with
 * only one renamed property. Every scalar value is held as a string, so any conversion is left to
 * callers.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
	internal class FaPXX
	{
		public string buyerAccount { get; set; }

		public string buyerAddressPhone { get; set; }

		public string buyerName { get; set; }

		public string buyerTaxNo { get; set; }

		public string checkCode { get; set; }

		public string createBy { get; set; }

		public string createTime { get; set; }

		public string fapmch { get; set; }

		public string fapszd { get; set; }

		public string histId { get; set; }

		public string id { get; set; }

		public string invoiceAmount { get; set; }

		public string invoiceCode { get; set; }

		public string invoiceDate { get; set; }

		public string invoiceNo { get; set; }

		public string invoiceType { get; set; }

		/// <summary>
		/// Because params is a C# keyword, the property is named Params, and this System.Text.Json
		/// attribute binds it to the JSON key params.
		/// </summary>
		[JsonPropertyName("params")]
		public object Params { get; set; }

		public string remark { get; set; }

		public string resultCode { get; set; }

		public string resultTip { get; set; }

		public string salerAccount { get; set; }

		public string salerAddressPhone { get; set; }

		public string salerName { get; set; }

		public string salerTaxNo { get; set; }

		public string taxAmount { get; set; }

		public string totalAmount { get; set; }

		public string turnId { get; set; }

		public string updateBy { get; set; }

		public string updateTime { get; set; }

		/// <summary>
		/// Null until set or deserialized; holds the nested FaPDetail entries.
		/// </summary>
		public List<FaPDetail> detailList { get; set; }
	}
}
