/*
 * Holds five string properties as a plain data object, with no validation or conversion.
 */
using Newtonsoft.Json;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    public class FaPCSh
    {
        public string fpdm { get; set; }

        public string fphm { get; set; }

        public string kprq { get; set; }

        public string je { get; set; }

        public string jym { get; set; }
    }
}
