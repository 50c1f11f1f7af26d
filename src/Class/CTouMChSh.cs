using System;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// CS#・HTML間でやり取りするメッセージ（送信側）
    /// </summary>
    internal class CTouMChSh
    {
        /// <summary>
        /// CS#・HTML間でやり取りするメッセージ 同定子
        /// </summary>
        [JsonPropertyName("guid")]
        public string? Guid { get; set; }

        /// <summary>
        /// CS#・HTML間でやり取りするメッセージ ルート種類
        /// </summary>
        [JsonPropertyName("root")]
        public string? Root { get; set; }

        /// <summary>
        /// CS#・HTML間でやり取りするメッセージ アドレス
        /// </summary>
        [JsonPropertyName("addr")]
        public string? Addr { get; set; }

        /// <summary>
        /// CS#・HTML間でやり取りするメッセージ アドレス・パラメーター
        /// </summary>
        [JsonPropertyName("params")]
        public string? AddrParams { get; set; }

        /// <summary>
        /// CS#・HTML間でやり取りするメッセージ データ（任意）
        /// </summary>
        [JsonPropertyName("data")]
        public object? Data { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CTouMChSh() { }
    }

    /// <summary>
    /// ファイル・ダイアログ情報
    /// </summary>
    internal class CFileSelect
    {
        /// <summary>
        /// Filterプロパティの文字列に従って複数選択できるファイル・ダイアログ
        /// </summary>
        private bool _multiselect;

        /// <summary>
        /// Filterプロパティの文字列
        /// </summary>
        private string? _filter;

        /// <summary>
        /// Filterプロパティの文字列
        /// </summary>
        [JsonPropertyName("filter")]
        public string? Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                // A null value clears the filter instead of building an empty pattern.
                if (value == null)
                {
                    _filter = null;
                }
                else
                {
                    // 同様にファイルの種類を ';' で区切った文字列を作る
                    string[] exts = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Extensions are expected without dots; empty items are dropped, so
                    // "pdf,,docx" gives "*.pdf" and "*.docx".
                    for (int i = 0; i < exts.Length; i++)
                    {
                        exts[i] = "*." + exts[i];
                    }

                    // Filter ends as "ファイルの種類 (*.pdf;*.docx)|*.pdf;*.docx"; the part after the bar
                    // is the match pattern, whose patterns a file dialog separates with ';'.
                    string patterns = string.Join(";", exts);
                    _filter = $"ファイルの種類 ({patterns})|{patterns}";
                }
            }
        }

        /// <summary>
        /// Filterプロパティの文字列に従って複数選択できるファイル・ダイアログ
        /// </summary>
        [JsonPropertyName("multiselect")]
        public bool Multiselect
        {
            get
            {
                return _multiselect;
            }
            set
            {
                _multiselect = value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CFileSelect() { }
    }

    /// <summary>
    /// ファイル情報
    /// </summary>
    internal class CFileName
    {
        #region メンバ

        /// <summary>
        /// ファイル名（及び拡張子）
        /// </summary>
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// パス
        /// </summary>
        [JsonPropertyName("path")]
        public string? Path { get; set; }

        /// <summary>
        /// サイズ
        /// </summary>
        [JsonPropertyName("size")]
        public long Size { get; set; }

        /// <summary>
        /// フルパス名（読み取り専用）
        /// </summary>
        [JsonIgnore]
        public string FileName
        {
            get
            {
                // Returns an empty string unless both parts are set, so an object made from
                // partial JSON gives no full path.
                if (Path != null && Name != null)
                {
                    // Plain concatenation: Path must keep its trailing separator, as the
                    // constructor taking a full path does.
                    return Path + Name;
                }
                return string.Empty;
            }
        }

        #endregion メンバ

        #region コンストラクタ

        /// <summary>
        /// 引数なしコンストラクタ
        /// </summary>
        public CFileName() { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fileName">フルパス名</param>
        public CFileName(string fileName)
        {
            // GetFileName takes the text after the last separator, so Path becomes the remainder
            // with its separator kept.
            Name = System.IO.Path.GetFileName(fileName);
            // Taking the length of Name from the end, "C:\a\b.txt" splits into "C:\a\" and
            // "b.txt".
            Path = fileName.Substring(0, fileName.Length - Name.Length);
            // FileInfo.Length throws if the file does not exist, so this constructor requires an
            // existing file.
            Size = new System.IO.FileInfo(fileName).Length;
        }

        #endregion コンストラクタ
    }

    /// <summary>
    /// ログイン中の代理店情報
    /// </summary>
    internal class CAgent
    {
        /// <summary>
        /// 特定の代理店かどうか
        /// </summary>
        private bool _isCalroBex;

        /// <summary>
        /// 代理店名
        /// </summary>
        private string? _name;

        /// <summary>
        /// 代理店識別
        /// </summary>
        [JsonPropertyName("id")]
        public string? ID { get; set; }

        /// <summary>
        /// 代理店名
        /// </summary>
        [JsonPropertyName("name")]
        public string? Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // The flag is computed only when Name is set, and is true only for an exact match
                // of this name; it has no JSON name attribute, and its setter is private.
                IsCalroBex = (_name == "中央電気計算株式会社");
            }
        }

        /// <summary>
        /// 特定の代理店かどうか
        /// </summary>
        public bool IsCalroBex
        {
            get
            {
                return _isCalroBex;
            }
            private set
            {
                _isCalroBex = value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CAgent()
        {
            // A new agent starts with an empty name and a false flag, because the setter is
            // bypassed here.
            _name = string.Empty;
        }
    }

    /// <summary>
    /// ログイン中の提供企業情報
    /// </summary>
    internal class CProvider
    {
        /// <summary>
        /// 提供企業識別
        /// </summary>
        [JsonPropertyName("id")]
        public string? ID { get; set; }

        /// <summary>
        /// 提供企業名
        /// </summary>
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// 执行人ID（投标查询中的zixrID）
        /// </summary>
        [JsonPropertyName("nameid")]
        public string? NameID { get; set; }

        /// <summary>
        /// 执行人电话（投标查询中的zixrDH）
        /// </summary>
        [JsonPropertyName("phone")]
        public string? Phone { get; set; }
    }

    /// <summary>
    /// ログイン・ユーザ情報
    /// </summary>
    internal class CLoginInfo
    {
        /// <summary>
        /// ログイン中の代理店情報
        /// </summary>
        [JsonPropertyName("agent")]
        public CAgent? Agent { get; set; }

        /// <summary>
        /// ログイン中の提供企業情報
        /// </summary>
        [JsonPropertyName("company")]
        public CProvider? Company { get; set; }

        /// <summary>
        /// Webバージョン
        /// </summary>
        [JsonPropertyName("webversion")]
        public int WebVersion { get; set; }
    }
}
