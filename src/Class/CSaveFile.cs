/*
 * Models the data a bidding-file upload tool saves and shows. CSaveFile is the JSON root: it holds
 * a list of CSaveFileContent documents, and each document holds a list of CSaveFileMd5 file
 * entries. System.Text.Json attributes give these three types short lowercase keys. The hash
 * setters in CSaveFileMd5 normalise every value they receive, whether set in code or during
 * deserialization. CProgressFile carries the progress of one upload and turns its status into
 * display text. CWoDTB and CTouBCG are plain record classes with no behaviour of their own.
 */
using System;
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// One file entry inside a document's "files" array. It holds the name, extension and two hash
    /// strings, plus FileNameID, which is kept only in memory and left out of the JSON.
    /// </summary>
    internal class CSaveFileMd5
    {
        /// <summary>
        /// 文件名称
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("filename")]
        public string FileName { get; set; }

        /// <summary>
        /// 文件md5值
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("md5")]
        public string MD5
        {
            get { return _md5; }
            set
            {
                // A null value becomes an empty string. Any other value is trimmed and lowercased
                // with the current culture, so " AB12\n" is stored as "ab12". Because the
                // serializer assigns through this setter, hashes read from JSON are normalised the
                // same way.
                _md5 = value == null ? string.Empty : value.Trim().ToLower();
            }
        }
        private string _md5;

        /// <summary>
        /// 国密md5
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("md5_gmssl")]
        public string MD5_GmSSL
        {
            get { return _md5_gmssl; }
            set
            {
                // Uses the same normalisation as MD5. Hashes from either source therefore compare
                // equal by plain string equality when they differ only in case or surrounding
                // whitespace.
                _md5_gmssl = value == null ? string.Empty : value.Trim().ToLower();
            }
        }
        private string _md5_gmssl;

        /// <summary>
        /// 文件扩展名
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("ext")]
        public string Ext { get; set; }


        /// <summary>
        /// 文件关联ID，不需要序列化
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore()]
        public string FileNameID { get; set; }

        /// <summary>
        /// Both backing fields start empty rather than null. A getter therefore returns "" for a
        /// hash that was never assigned, for example when the JSON has no "md5" key.
        /// </summary>
        public CSaveFileMd5()
        {
            _md5 = string.Empty;
            _md5_gmssl = string.Empty;
        }
    }

    /// <summary>
    /// One document inside the root's "contents" array. Its files are listed under "files".
    /// </summary>
    internal class CSaveFileContent
    {
        /// <summary>
        /// 唯一标识，wod表中为FWodID
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public string ID { get; set; }

        /// <summary>
        /// 唯一标识，wod表中为FMi
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("xqid")]
        public string XQID { get; set; }

        /// <summary>
        /// 文档名称，wod表中为FName
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// This property has no initialiser. It stays null when the object is built in code or when
        /// the JSON lacks "files", so readers must check for null before iterating.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("files")]
        public List<CSaveFileMd5> FilesMD5 { get; set; }
    }

    /// <summary>
    /// The root object that is serialised. Its "id", "name" and "contents" keys wrap the documents
    /// and their file hashes.
    /// </summary>
    internal class CSaveFile
    {
        /// <summary>
        /// 笔号ID或包号ID，根据不同文档来定义，wod表中为FBiID
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public string ID { get; set; }

        /// <summary>
        /// 笔号ID或包号ID，根据不同文档来定义，统一使用,分割 wod表中为FBiID
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("baoid_selected")]
        public string BaoID_Selected { get; set; }

        /// <summary>
        /// 主文档名称，wod表中为FName
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Like FilesMD5, this list starts null unless it is assigned or present in the JSON.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("contents")]
        public List<CSaveFileContent> FilesContent { get; set; }
    }

    /// <summary>
    /// 文件上传后进度类
    /// </summary>
    internal class CProgressFile
    {
        public string FileName { get; set; }

        public int Percent { get; set; }

        public long Length { get; set; }

        public long Total { get; set; }

        public string Message { get; set; }

        public EUploadStatus UploadStatus { get; set; }

        public string Speed { get; set; }

        public string TimeLeft { get; set; }

        /// <summary>
        /// 根据状态返回对应的描述文本
        /// </summary>
        /// <returns></returns>
        public string GetUploadStatusString()
        {
            // Delegates to the static overload, so code that holds only a status value gets the
            // same text as code that holds a CProgressFile.
            return GetUploadStatusString(UploadStatus);
        }

        /// <summary>
        /// 根据状态返回对应的描述文本
        /// </summary>
        /// <returns></returns>
        public static string GetUploadStatusString(EUploadStatus status)
        {
            // Only four states have their own text. Any other EUploadStatus value falls through to
            // the default "未知状态".
            switch (status)
            {
                case EUploadStatus.UploadAwaiting:
                    return "等待上传";
                case EUploadStatus.UploadGmssl:
                    return "正在核验";
                case EUploadStatus.Uploading:
                    return "正在上传";
                case EUploadStatus.UploadFailed:
                    return "上传失败";
                default:
                    return "未知状态";
            }
        }
    }


    /// <summary>
    /// wod表
    /// </summary>
    public class CWoDTB
    {
        public Int32 taskid { get; set; }

        public string filename { get; set; }

        public string filetype { get; set; }

        public string fileid { get; set; }

        public string time { get; set; }

        public string speed { get; set; }

        public string netspeed { get; set; }

        public string state { get; set; }

        public string schedule { get; set; }

        public string err { get; set; }


        /// <summary>
        /// Sets every string member to empty, so a new row never exposes null text fields. The int
        /// taskid keeps its default value of 0.
        /// </summary>
        public CWoDTB()
        {
            filename = string.Empty;
            filetype = string.Empty;
            fileid = string.Empty;
            time = string.Empty;
            speed = string.Empty;
            netspeed = string.Empty;
            state = string.Empty;
            schedule = string.Empty;
            err = string.Empty;
        }
    }

    /// <summary>
    /// 投标函表
    /// </summary>
    internal class CTouBCG
    {
        /// <summary>
        /// 自增ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// CTouBCG has no constructor, so this and every other string member starts null, unlike
        /// the members of CWoDTB.
        /// </summary>
        public string chunkId { get; set; }

        /// <summary>
        /// 项目编码
        /// </summary>
        public string xmcode { get; set; }

        /// <summary>
        /// 项目名称
        /// </summary>
        public string xmmingch { get; set; }

        /// <summary>
        /// 分标名称
        /// </summary>
        public string fenbname { get; set; }

        /// <summary>
        /// 包号
        /// </summary>
        public string baohao { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        public string filetype { get; set; }

        /// <summary>
        /// 文件大小,kb
        /// </summary>
        public string filesize { get; set; }

        public string lunc { get; set; }

        /// <summary>
        /// 文件上传完成时间
        /// </summary>
        public string uploadtime { get; set; }

        /// <summary>
        /// 标包文件信息ID
        /// </summary>
        public string bbwjxxID { get; set; }

        /// <summary>
        /// 上传状态：已上传，上传中
        /// </summary>
        public string tjzt { get; set; }

        /// <summary>
        /// 投标企业ID
        /// </summary>
        public string tbqyID { get; set; }

        /// <summary>
        /// 分包标段ID
        /// </summary>
        public string FBBDID { get; set; }

        /// <summary>
        /// 文件名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 文件所在的完整路径（批次 - 标段 - 包）
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        public string XuH { get; set; }

        /// <summary>
        /// 执行人ID
        /// </summary>
        public string zixrID { get; set; }

        /// <summary>
        /// 执行人电话
        /// </summary>
        public string zixrDH { get; set; }
    }
}
