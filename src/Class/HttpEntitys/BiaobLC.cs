namespace CloudBiddingFileTool.Class.HttpEntitys
{
    /// <summary>
    /// Bidding round identifiers, both kept as strings exactly as the server returns them.
    /// </summary>
    class BiaobLC
    {
        /// <summary>
        /// ID
        /// </summary>
        public string turnId { get; set; }
        /// <summary>
        /// 轮次编号
        /// </summary>
        public string turnNum { get; set; }
    }
}
