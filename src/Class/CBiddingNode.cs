/*
 * Models one node of a bidding tree read from JSON, with child nodes under "children" and file
 * entries under "leixing". The ID setter splits a comma-joined ID into two halves. ProjectID
 * derives a batch ID from PiCId or ID, and ProjectPartFullName builds a dash-joined name by
 * walking the Parent chain. Deserialisation never fills Parent or the other ignored IDs. Links to
 * a parent exist only where code sets them, as the copy constructor does when it rebuilds the
 * subtree and points each copied child at its new parent. CloneWithoutFileContents makes the same
 * copy, then clears every node's file contents.
 */
using CloudBiddingFileTool.Class.HttpEntitys;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class
{
    internal class CBiddingNode
    {
        /// <summary>创建空实例（反序列化用）</summary>
        public CBiddingNode() { }

        /// <summary>深拷贝构造：复制所有属性，并递归拷贝子树</summary>
        public CBiddingNode(CBiddingNode node)
        {
            // 浅拷贝基础属性
            ParentId = node.ParentId;
            PiCId = node.PiCId;
            FBiaoId = node.FBiaoId;
            FBaoId = node.FBaoId;
            WenJId = node.WenJId;
            // Assigning ID runs its setter, which recomputes ID1 and ID2. The next two lines then
            // copy the source's halves, which that setter derived from the same ID value.
            ID = node.ID;
            ID1 = node.ID1;
            ID2 = node.ID2;
            ID_Selected = node.ID_Selected;
            Name = node.Name;
            Name_Selected = node.Name_Selected;
            FileType = node.FileType;
            SaveStatus = node.SaveStatus;
            IsUpload = node.IsUpload;
            Level = node.Level;

            // 深拷贝子节点集合（列表本身不为 null 时）
            Children = node.Children?
                .Select(child => new CBiddingNode(child) { Parent = this })
                .ToList();

            PartType = node.PartType;
            CaiGLX = node.CaiGLX;
            IsBaoMB = node.IsBaoMB;
            isInvoice = node.isInvoice;

            FaPXXs = node.FaPXXs?.ToList(); // 浅拷贝 List<HeTFaPXX>
            baoJiaStartTime = node.baoJiaStartTime;
            baoJiaEndTime = node.baoJiaEndTime;
            // Copied children still get a parent. The object initializer in the Children
            // projection runs after each child's constructor returns and overwrites this null. A
            // copied root keeps null, so its ProjectPartFullName is just its own Name.
            Parent = null; // Child 节点的 Parent 由父级调用方负责设置

            // 深拷贝标段资料
            FileContents = node.FileContents?.Select(child => new CFileContent(child)).ToList();

            Bzwd = node.Bzwd;
        }

        /// <summary>
        /// These IDs have no JSON name and are ignored, so deserialising leaves them null until
        /// code assigns them. ProjectID prefers PiCId over ID.
        /// </summary>
        [JsonIgnore]
        public string? ParentId { get; set; }
        [JsonIgnore]
        public string? PiCId { get; set; }
        [JsonIgnore]
        public string? FBiaoId { get; set; }
        [JsonIgnore]
        public string? FBaoId { get; set; }
        [JsonIgnore]
        public string? WenJId { get; set; }
        [JsonPropertyName("id")]
        public string? ID 
        { 
            get {
                return _id;
            }
            set
            {
                _id = value;
                if(!string.IsNullOrEmpty(value))
                {
                    // Only the first comma splits. For "P1,F2" the comma is at index 2, giving ID1
                    // "P1" and ID2 "F2". "A,B,C" gives ID1 "A" and ID2 "B,C". A null, empty or
                    // comma-free value clears both halves.
                    int idx = value.IndexOf(',');
                    if (idx != -1)
                    {
                        ID1 = value.Substring(0, idx);
                        ID2 = value.Substring(idx + 1);
                        return;
                    }
                }
                ID1 = null;
                ID2 = null;
            }
        }
        private string? _id;
        [JsonIgnore]
        public string? ID1 { get; private set; }
        [JsonIgnore]
        public string? ID2 { get; private set; }
        [JsonPropertyName("id_selected")]
        public string? ID_Selected { get; set; }
        [JsonPropertyName("label")]
        public string? Name { get; set; }
        [JsonPropertyName("label_selected")]
        public string? Name_Selected { get; set; }
        [JsonPropertyName("type")]
        public string? FileType { get; set; }
        [JsonPropertyName("leixing")]
        public List<CFileContent>? FileContents { get; set; }        
        [JsonPropertyName("flag")]
        public string? SaveStatus { get; set; }
        [JsonPropertyName("tjzt")]
        public bool IsUpload { get; set; }
        [JsonPropertyName("level")]
        public int Level { get; set; }
        [JsonPropertyName("children")]
        public List<CBiddingNode>? Children { get; set; }

        [JsonPropertyName("classify")]
        public string? PartType { get; set; }

        [JsonPropertyName("cglx")]
        public string? CaiGLX { get; set; }

        /// <summary>
        /// This is not serialised, which also keeps the child-to-parent back-reference out of JSON.
        /// ProjectPartFullName walks it up to the first node whose Parent is null.
        /// </summary>
        [JsonIgnore]
        public CBiddingNode? Parent { get; set; }

        [JsonPropertyName("hasBmb")]
        public bool IsBaoMB { get; set; }
        [JsonPropertyName("isInvoice")]
        public bool isInvoice { get; set; }

        [JsonPropertyName("fapxx")]
        public List<HeTFaPXX> FaPXXs { get; set; }

        [JsonPropertyName("bzwd")]
        public string? Bzwd { get; set; }


        public string? baoJiaStartTime { get; set; }
        public string? baoJiaEndTime { get; set; }

        /// <summary>
        /// Same deep copy as the copy constructor. The returned root has a null Parent even when
        /// this node has one.
        /// </summary>
        public CBiddingNode Clone()
        {
            return new CBiddingNode(this);
        }

        /// <summary>
        /// 深拷贝节点树，但不带标段资料（发给页面的投标树不需要文件内容）
        /// </summary>
        public CBiddingNode CloneWithoutFileContents()
        {
            var node = new CBiddingNode(this);
            ClearFileContents(node);
            return node;
        }

        /// <summary>
        /// Recurses over the whole copied subtree. The source tree is untouched because the copy
        /// constructor gave the copy its own node objects.
        /// </summary>
        private static void ClearFileContents(CBiddingNode node)
        {
            node.FileContents = null;
            if (node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    ClearFileContents(child);
                }
            }
        }

        /// <summary>
        /// 节点的完整ID（文件节点即保存文件的ID）
        /// </summary>
        [JsonIgnore]
        public string? ID4 => ID;

        /// <summary>
        /// 所属批次ID（批次节点ID的第一段，列表节点从PiCId得到）
        /// </summary>
        [JsonIgnore]
        public string? ProjectID
        {
            get
            {
                // PiCId wins when set. With PiCId null and ID "P1,F2" the result is "P1", PiCId
                // "P9" gives "P9", and both null gives null.
                var pc = PiCId ?? ID;
                var idx = pc == null ? -1 : pc.IndexOf(',');
                return idx == -1 ? pc : pc.Substring(0, idx);
            }
        }

        /// <summary>
        /// 文件状态（EFileStatus）：已上传为1，否则为0
        /// </summary>
        [JsonIgnore]
        public int Status => IsUpload ? (int)EFileStatus.已上传 : (int)EFileStatus.未上传;

        /// <summary>
        /// 从批次到本节点的完整名称
        /// </summary>
        [JsonIgnore]
        public string? ProjectPartFullName => Parent == null ? Name : Parent.ProjectPartFullName + " - " + Name;
    }
}
