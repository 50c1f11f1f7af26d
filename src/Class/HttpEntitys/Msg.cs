/*
 * The base response with an integer code and msg text, which the data-carrying types extend.
 */
namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class Msg
    {
        public int code { get; set; }

        private string _msg;
        /// <summary>
        /// Assigning null or empty stores a fixed placeholder text instead, so after any assignment
        /// msg is never empty.
        /// </summary>
        public string msg { get { return _msg; } set { _msg = string.IsNullOrEmpty(value) ? "参数为空" : value; } }

        public Msg()
        {
            // This writes the field directly and bypasses the setter, so a new Msg reports an
            // empty msg rather than the placeholder.
            _msg = string.Empty;
        }
    }
}
