/*
 * Groups one Cybnsr, one Cqycym and one Cqytp object together.
 */
namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class TianYCh
    {
        public Cybnsr ybnsr { get; set; }

        public Cqycym qycym { get; set; }

        public Cqytp qytp { get; set; }
    }
}
