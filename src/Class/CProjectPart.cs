/*
 * Carries one project file record read from or written to JSON, mostly as string pass-through
 * properties keyed by JsonPropertyName. Two pairs of setters do more: ID with WenJLXID, and
 * ProjectID with LunCID. After storing the new value, each rebuilds a comma-joined key from both
 * fields of its pair. Because every setter in a pair recomputes from both stored fields,
 * NodeWJ2LXID and NodePCLunCID come out right whichever value is assigned first. Those two keys
 * are read-only and ignored by the serializer, so they exist only in memory.
 */
using CloudBiddingFileTool.Class;
using SqlSugar;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// 项目部分（增）
    /// </summary>
    class CProjectPart
    {
        /// <summary>
        /// The id is stored in _WJID and the key is rebuilt at once. An id of "12" with no type yet
        /// gives NodeWJ2LXID "12", which becomes "12,3" once WenJLXID is set to "3".
        /// </summary>
        [JsonPropertyName("id")]
        public string ID
        {
            get => this._WJID;
            set
            {
                this._WJID = value;
                this.SetNodeWJ2LXID();
            }
        }

        [JsonPropertyName("xuh")]
        public string XuH
        {
            get => this._XuH;
            set
            {
                this._XuH = value;
            }

        }
        [JsonPropertyName("beizh")]
        public string BeiZh
        {
            get => this._BeiZh;
            set
            {
                this._BeiZh = value;
            }

        }
        [JsonPropertyName("ssfbiaoid")]
        public string BiaoID
        {
            get => this._BiaoID;
            set
            {
                this._BiaoID = value;
            }
        }

        /// <summary>
        /// The New-suffixed properties are read from their own JSON keys. Nothing in this class
        /// fills them from BiaoID or its siblings, so each pair can hold different values.
        /// </summary>
        [JsonPropertyName("ssfbiaoidNew")]
        public string BiaoID_Selected
        {
            get => this._BiaoID_Selected;
            set
            {
                this._BiaoID_Selected = value;
            }
        }

        [JsonPropertyName("fenbname")]
        public string BiaoMCh
        {
            get => this._BiaoMCh;
            set
            {
                this._BiaoMCh = value;
            }
        }

        [JsonPropertyName("ssfbiaomcNew")]
        public string BiaoMCh_Selected
        {
            get => this._BiaoMCh_Selected;
            set
            {
                this._BiaoMCh_Selected = value;
            }
        }

        [JsonPropertyName("ssfbaoid")]
        public string BaoID
        {
            get => this._BaoID;
            set
            {
                this._BaoID = value;
            }
        }

        [JsonPropertyName("ssfbaoidNew")]
        public string BaoID_Selected
        {
            get => this._BaoID_Selected;
            set
            {
                this._BaoID_Selected = value;
            }
        }

        [JsonPropertyName("baoname")]
        public string BaoMCh
        {
            get => this._BaoMCh;
            set
            {
                this._BaoMCh = value;
            }
        }

         [JsonPropertyName("ssfbaomcNew")]
        public string BaoMCh_Selected
        {
            get => this._BaoMCh_Selected;
            set
            {
                this._BaoMCh_Selected = value;
            }
        }
        [JsonPropertyName("baohao")]
        public string BaoH
        {
            get => this._BaoH;
            set
            {
                this._BaoH = value;
            }
        }
        [JsonPropertyName("tongbzht")]
        public string tongBZhT
        {
            get => this._tongBZhT;
            set
            {
                this._tongBZhT = value;
            }
        }

        /// <summary>
        /// 文件状态，0为可撤回
        /// </summary>
        [JsonPropertyName("state")]
        public int State { get; set; }

        /// <summary>
        /// Like ID, this setter rebuilds NodeWJ2LXID; with ID "12" and type "3" the key becomes
        /// "12,3".
        /// </summary>
        [JsonPropertyName("sswjlx")]
        public string WenJLXID
        {
            get => this._WJLXID;
            set
            {
                this._WJLXID = value;
                this.SetNodeWJ2LXID();
            }
        }
        [JsonPropertyName("filetype")]
        public string WenJLX
        {
            get => this._WenJLX;
            set
            {
                this._WenJLX = value;
            }
        }

        [JsonPropertyName("version")]
        public string BanB
        {
            get => this._BanB;
            set
            {
                this._BanB = value;
            }

        }
        [JsonPropertyName("classify")]
        public string BiaoLX
        {
            get => this._BiaoLX;
            set
            {
                this._BiaoLX = value;
            }

        }
        /// <summary>
        /// Both times are kept as plain strings with no parsing here, so whatever text the JSON
        /// carries is stored as-is.
        /// </summary>
        [JsonPropertyName("kaibTime")]
        public string FaBShJ
        {
            get => this._FaBShJ;
            set
            {
                this._FaBShJ = value;
            }
        }

        [JsonPropertyName("jiebTime")]
        public string JieBShJ
        {
            get => this._JieBShJ;
            set
            {
                this._JieBShJ = value;
            }
        }

        /// <summary>
        /// Setting the batch id rebuilds NodePCLunCID together with LunCID; with batch "P1" and
        /// round "2" the key is "P1,2".
        /// </summary>
        [JsonPropertyName("sspc")]
        public string ProjectID
        {
            get => this._PCID;
            set
            {
                this._PCID = value;
                this.SetNodePCLunCID();
            }
        }

        [JsonPropertyName("xmmingch")]
        public string ProjectName
        {
            get => this._ProjectName;
            set
            {
                this._ProjectName = value;
            }
        }

        /// <summary>
        /// Assigning the round after the batch turns "P1" into "P1,2". Assigning it first gives
        /// ",2" until the batch arrives.
        /// </summary>
        [JsonPropertyName("sslc")]
        public string LunCID
        {
            get => this._LunCID;
            set
            {
                this._LunCID = value;
                this.SetNodePCLunCID();
            }
        }
        [JsonPropertyName("cglx")]
        public string CaiGLX
        {
            get => this._CaiGLX;
            set
            {
                this._CaiGLX = value;
            }
        }

        /// <summary>
        /// Bool properties default to false, so a record whose JSON lacks hasBmb or isInvoice reads
        /// as false, not as unknown.
        /// </summary>
        [JsonPropertyName("hasBmb")]
        public bool IsBaoMB
        {
            get => this._IsBaoMB;
            set
            {
                this._IsBaoMB = value;
            }
        }

        [JsonPropertyName("isInvoice")]
        public bool isInvoice
        {
            get => this._isInvoice;
            set
            {
                this._isInvoice = value;
            }
        }


        [JsonPropertyName("bzwd")]
        public string Bzwd
        {
            get => this._Bzwd;
            set
            {
                this._Bzwd = value;
            }
        }
        /// <summary>
        /// Having no JsonPropertyName, this property is matched by the serializer under its own
        /// name, baoJiaEndTime, which is case-sensitive under default options.
        /// </summary>
        public string baoJiaEndTime
        {
            get => this._baoJiaEndTime;
            set
            {
                this._baoJiaEndTime = value;
            }
        }

        /// <summary>
        /// Getter-only and JsonIgnore, so the value is neither written to nor read from JSON. It
        /// changes only when ProjectID or LunCID is assigned, and stays null on a new instance
        /// until then.
        /// </summary>
        [JsonIgnore]
        public string NodePCLunCID
        {
            get
            {
                return this._nodePCLunCID;
            }
        }

        /// <summary>
        /// Read-only counterpart for the file id and type, kept current by the ID and WenJLXID
        /// setters in the same way.
        /// </summary>
        [JsonIgnore]
        public string NodeWJ2LXID
        {
            get
            {
                return this._nodeWJ2LXID;
            }
        }

        private string _XuH;
        private string _BeiZh;
        private string _BiaoID;
        private string _BiaoID_Selected;
        private string _BiaoMCh;
        private string _BiaoMCh_Selected;
        private string _BaoID;
        private string _BaoID_Selected;
        private string _BaoMCh;
        private string _BaoMCh_Selected;
        private string _BaoH;
        private string _tongBZhT;

        /// <summary>
        /// The explicit nulls matter: SetNodePCLunCID chooses its branch by null checks, so an
        /// untouched field is treated as absent.
        /// </summary>
        private string _PCID = null;
        private string _LunCID = null;
        private string _nodePCLunCID = null;
        /// <summary>
        /// Keys on null only: an empty-string id still counts as set, so batch "" with round "2"
        /// gives ",2", the same key as a missing batch.
        /// </summary>
        private void SetNodePCLunCID()
        {
            if (this._PCID != null && this._LunCID != null)
            {
                this._nodePCLunCID = $"{this._PCID},{this._LunCID}";
            }
            else if (this._PCID != null)
            {
                // With only the batch known, the key is the bare batch id, with no trailing ",".
                this._nodePCLunCID = this._PCID;
            }
            else if (this._LunCID != null)
            {
                // A leading "," marks a round with no batch, so ",2" cannot collide with a batch
                // id "2".
                this._nodePCLunCID = $",{this._LunCID}";
            }
            else
            {
                // Clearing works per field. With round "2" still set, setting ProjectID back to
                // null turns "P1,2" into ",2"; only when both are null does the key return to
                // null.
                this._nodePCLunCID = null;
            }
        }


        private string _WJID = null;
        private string _WJLXID = null;
        private string _nodeWJ2LXID = null;
        /// <summary>
        /// Same rules as SetNodePCLunCID: "id,type" when both are set, the bare id when only
        /// the id is set, ",type" when only the type is set, and null when neither is.
        /// </summary>
        private void SetNodeWJ2LXID()
        {
            // The combined case is tested first; if the single-id branch came first, an id with a
            // type would yield only the bare id.
            if (this._WJID != null && this._WJLXID != null)
            {
                this._nodeWJ2LXID = $"{this._WJID},{this._WJLXID}";
            }
            else if (this._WJID != null)
            {
                this._nodeWJ2LXID = this._WJID;
            }
            else if (this._WJLXID != null)
            {
                this._nodeWJ2LXID = $",{this._WJLXID}";
            }
            else
            {
                // Reached only when both fields are null, for example after ID is set to null on a
                // record with no type.
                this._nodeWJ2LXID = null;
            }
        }

        private string _WenJLX;
        private string _BanB;
        private string _BiaoLX;
        private string _FaBShJ;
        private string _JieBShJ;
       
        private string _ProjectName;
        private string _CaiGLX;
        private bool _IsBaoMB;
        private bool _isInvoice;
        private string _Bzwd;
        private string _baoJiaEndTime;
    }
}
