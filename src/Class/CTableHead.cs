/*
 * Defines two small records for tabular data. CTableHead maps a column name and its description
 * from the JSON keys "name" and "desc". CTableData pairs a column name with a string value and
 * carries no attributes, so it serializes under its property names.
 */
using CloudBiddingFileTool.Class;
using SqlSugar;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class
{
    class CTableHead
    {
        [JsonPropertyName("name")]
        public string ColumnName
        {
            get => this._ColumnName;
            set
            {
                this._ColumnName = value;
            }
        }

        [JsonPropertyName("desc")]
        public string Description
        {
            get => this._Description;
            set
            {
                this._Description = value;
            }

        }
        private string _ColumnName;
        private string _Description;
    }

    class CTableData
    {
        public string ColumnName
        {
            get => this._ColumnName;
            set
            {
                this._ColumnName = value;
            }
        }

        public string Value
        {
            get => this._Value;
            set
            {
                this._Value = value;
            }

        }
        /// <summary>
        /// Both fields start null, and Value is a string, so every cell is held as text.
        /// </summary>
        private string _ColumnName;
        private string _Value;
    }
}
