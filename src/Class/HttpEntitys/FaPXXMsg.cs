/*
 * Extends Msg with a data list of FaPXX records.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
	internal class FaPXXMsg : Msg
	{
		public List<FaPXX> data { get; set; }
	}
}
