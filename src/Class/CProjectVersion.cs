/*
 * Plain in-memory holder pairing a name string and a round id with an integer version. It has no
 * JSON attributes, so any serializer would use the property names as keys.
 */
using CloudBiddingFileTool.Class;
using SqlSugar;
using System;

namespace CloudBiddingFileTool.Class
{
    class CProjectVersion
    {
        public string GongYShMCh
        {
            get => this._GongYShMCh;
            set
            {
                this._GongYShMCh = value;
            }
        }
        public string LunCID
        {
            get => this._LunCID;
            set
            {
                this._LunCID = value;
            }
        }

        public int Version
        {
            get => this._Version;
            set
            {
                this._Version = value;
            }
        }

        private string _GongYShMCh;
        private string _LunCID;
        /// <summary>
        /// Version starts at 0 when never set.
        /// </summary>
        private int _Version;
    }
}
