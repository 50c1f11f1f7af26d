/*
 * Plain record classes that hold string values and do nothing beyond property access. BiaobWJ
 * holds one record. BiaobWJMsg adds an integer total and a list of BiaobWJ to its Msg base.
 * BiaobWJTree carries the same fields as BiaobWJ plus more. Each public property reads and writes
 * a private backing field directly, so nothing is validated, converted or computed on assignment.
 * The classes share no state and need no call order. BiaobWJTree does not inherit from BiaobWJ, so
 * values can only move between them by copying each property.
 */
using System.Collections.Generic;




namespace CloudBiddingFileTool.Class.HttpEntitys
{
    /// <summary>
    /// Every member is a string that starts as null, so callers must handle null for any property
    /// that has not been set. The time and date members are stored as text exactly as given and are
    /// never parsed, so no format or range is enforced.
    /// </summary>
    internal class BiaobWJ
    {

        private string _createBy;

        private string _createTime;

        private string _updateBy;

        private string _updateTime;

        private string _remark;

        private string _id;

        private string _sspc;

        private string _sslc;

        private string _ssfbiaoid;

        private string _ssfbiaomc;

        private string _ssfbaoid;

        private string _ssfbaomc;

        private string _ssfbaobh;

        private string _sswjlx;

        private string _name;

        private string _zbStartDate;

        private string _zbEndDate;

        private string _beizhu;

        private string _version;

        private string _classify;


        public string createBy { get => _createBy; set => _createBy = value; }
        public string createTime { get => _createTime; set => _createTime = value; }
        public string updateBy { get => _updateBy; set => _updateBy = value; }
        public string updateTime { get => _updateTime; set => _updateTime = value; }
        public string remark { get => _remark; set => _remark = value; }
        public string id { get => _id; set => _id = value; }
        public string sspc { get => _sspc; set => _sspc = value; }
        public string sslc { get => _sslc; set => _sslc = value; }
        public string ssfbiaoid { get => _ssfbiaoid; set => _ssfbiaoid = value; }
        public string ssfbiaomc { get => _ssfbiaomc; set => _ssfbiaomc = value; }
        public string ssfbaoid { get => _ssfbaoid; set => _ssfbaoid = value; }
        public string ssfbaomc { get => _ssfbaomc; set => _ssfbaomc = value; }
        public string ssfbaobh { get => _ssfbaobh; set => _ssfbaobh = value; }
        public string sswjlx { get => _sswjlx; set => _sswjlx = value; }
        public string name { get => _name; set => _name = value; }
        public string zbStartDate { get => _zbStartDate; set => _zbStartDate = value; }
        public string zbEndDate { get => _zbEndDate; set => _zbEndDate = value; }
        public string beizhu { get => _beizhu; set => _beizhu = value; }
        public string version { get => _version; set => _version = value; }
        public string classify { get => _classify; set => _classify = value; }
    }



    /// <summary>
    /// Adds a count and a list of BiaobWJ records to whatever its base class carries.
    /// </summary>
    internal class BiaobWJMsg : Msg
    {
        /// <summary>
        /// Nothing ties total to data.Count, because the two are set independently. The total can
        /// therefore differ from the number of items held; for example, total can be 40 while data
        /// holds 10 items.
        /// </summary>
        private int _total;

        public int total { get => _total; set => _total = value; }

        /// <summary>
        /// A newly created instance has data set to null, not an empty list, so check it before
        /// iterating or counting.
        /// </summary>
        private List<BiaobWJ> _data;

        public List<BiaobWJ> data { get => _data; set => _data = value; }
    }


    /// <summary>
    /// Despite the name, this class holds no child collection and no reference to other instances.
    /// It is a flat record that repeats the fields of BiaobWJ and adds more. It is a separate class
    /// rather than a subclass, so a field added to one class does not appear in the other.
    /// </summary>
    internal class BiaobWJTree
    {
        private string _createBy;

        private string _createTime;

        private string _updateBy;

        private string _updateTime;

        private string _remark;

        private string _fenbaoId;

        private string _id;

        private string _sspc;

        private string _pcName;

        private string _sslc;

        private string _ssfbiaoid;

        /// <summary>
        /// The four members with the New suffix are independent fields. No code here copies them
        /// from, or compares them with, their counterparts without the suffix, so each pair can
        /// hold different values.
        /// </summary>
        private string _ssfbiaoidNew;

        private string _ssfbiaomc;

        private string _ssfbiaomcNew;

        private string _ssfbaoid;

        private string _ssfbaoidNew;

        private string _ssfbaomc;

        private string _ssfbaomcNew;

        private string _ssfbaobh;

        private string _sswjlx;

        private string _name;

        private string _zbStartDate;

        private string _zbEndDate;

        private string _beizhu;

        private string _version;

        private string _classify;

        private string _cglx;

        private string _jgh;

        /// <summary>
        /// hasBmb and isInvoice are named like yes/no values but are strings, so any true or false
        /// meaning depends on the text stored in them. Either can also be null.
        /// </summary>
        private string _hasBmb;

        private string _isInvoice;

        private string _baoJiaEndTime;

        public string createBy { get => _createBy; set => _createBy = value; }
        public string createTime { get => _createTime; set => _createTime = value; }
        public string updateBy { get => _updateBy; set => _updateBy = value; }
        public string updateTime { get => _updateTime; set => _updateTime = value; }
        public string remark { get => _remark; set => _remark = value; }
        public string fenbaoId { get => _fenbaoId; set => _fenbaoId = value; }
        public string id { get => _id; set => _id = value; }
        public string sspc { get => _sspc; set => _sspc = value; }
        public string pcName { get => _pcName; set => _pcName = value; }
        public string sslc { get => _sslc; set => _sslc = value; }
        public string ssfbiaoid { get => _ssfbiaoid; set => _ssfbiaoid = value; }
        public string ssfbiaoidNew { get => _ssfbiaoidNew; set => _ssfbiaoidNew = value; }

        public string ssfbiaomc { get => _ssfbiaomc; set => _ssfbiaomc = value; }
        public string ssfbiaomcNew { get => _ssfbiaomcNew; set => _ssfbiaomcNew = value; }


        public string ssfbaoid { get => _ssfbaoid; set => _ssfbaoid = value; }

        public string ssfbaoidNew { get => _ssfbaoidNew; set => _ssfbaoidNew = value; }


        public string ssfbaomc { get => _ssfbaomc; set => _ssfbaomc = value; }

        public string ssfbaomcNew { get => _ssfbaomcNew; set => _ssfbaomcNew = value; }


        public string ssfbaobh { get => _ssfbaobh; set => _ssfbaobh = value; }
        public string sswjlx { get => _sswjlx; set => _sswjlx = value; }
        public string name { get => _name; set => _name = value; }
        public string zbStartDate { get => _zbStartDate; set => _zbStartDate = value; }
        public string zbEndDate { get => _zbEndDate; set => _zbEndDate = value; }
        public string beizhu { get => _beizhu; set => _beizhu = value; }
        public string version { get => _version; set => _version = value; }
        public string classify { get => _classify; set => _classify = value; }
        /// <summary>
        /// 采购类型
        /// </summary>
        public string cglx { get => _cglx; set => _cglx = value; }
        public string jgh { get => _jgh; set => _jgh = value; }
        public string hasBmb { get => _hasBmb; set => _hasBmb = value; }
        public string isInvoice { get => _isInvoice; set => _isInvoice = value; }
        public string baoJiaEndTime { get => _baoJiaEndTime; set => _baoJiaEndTime = value; }
    }



}
