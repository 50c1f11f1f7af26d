/*
 * Maps one file entry of a bidding section from JSON and pairs a CProjectPart with its list of
 * such entries. CFileContent's copy constructor is what CBiddingNode uses to copy file contents
 * when it clones a node tree.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class
{
    internal class CFileContent
    {
        public CFileContent() { }
        public CFileContent(CFileContent other)
        {
            ID = other.ID;
            Name = other.Name;
            MultiFile = other.MultiFile;
            FileFilter = other.FileFilter;
            // A new list is built, so adding or removing entries on the copy leaves the source
            // list unchanged. The CFileName elements themselves are shared between both lists, and
            // a null list stays null.
            FileNames = other.FileNames != null ? new List<CFileName>(other.FileNames) : null;
            ShiFBT = other.ShiFBT;
            ZhaoBiaoWJID = other.ZhaoBiaoWJID;
            ZhaoBiaoWJLXID = other.ZhaoBiaoWJLXID;
            WenJXQID = other.WenJXQID;
        }

        [JsonPropertyName("id")]
        public string? ID { get; set; }
        [JsonPropertyName("name")]
        public string? Name { get; set; }
        [JsonPropertyName("sfdwj")]
        public string? MultiFile { get; set; }        
        [JsonPropertyName("wjhz")]
        public string? FileFilter { get; set; }
        [JsonPropertyName("wjlb")]
        public List<CFileName>? FileNames { get; set; }
        [JsonPropertyName("sfbt")]
        public string? ShiFBT { get; set; }

        [JsonPropertyName("zhaobiaowjId")]
        public string? ZhaoBiaoWJID { get; set; }
        [JsonPropertyName("sswjlx")]
        public string? ZhaoBiaoWJLXID { get; set; }
        [JsonPropertyName("wjxqId")]
        public string? WenJXQID { get; set; }
    }

    /// <summary>
    /// Neither property is initialised or JSON-mapped, so both stay null until code assigns them.
    /// </summary>
    internal class CBiddingFileInfo
    {
        public CProjectPart File { get; set; }
        public List<CFileContent> FileContents { get; set; }
    }
}
