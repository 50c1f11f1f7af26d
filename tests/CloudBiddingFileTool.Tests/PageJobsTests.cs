using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Windows.Forms;
using CloudBiddingFileTool.Class;
using Xunit;

namespace CloudBiddingFileTool.Tests
{
    /// <summary>
    /// The main window's local page jobs and the upload's checks, as WindowTests drives the window:
    /// the bid tree is in the data folder as the program saves it, a page message goes into
    /// frmMain.WebJsonReceived, and the reply posted to the page (the WebView2 stand-in's log) or the
    /// file the job writes is checked.
    /// </summary>
    [Collection("Server")]
    public class PageJobsTests : IDisposable
    {
        const BindingFlags F = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        const string CreditCode = "91110000PAGEJOB01X";
        readonly string _dir = Path.Combine(Path.GetTempPath(), "cbft-page-" + Guid.NewGuid().ToString("N"));
        readonly string _company = "页面测试公司" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly string _file;
        readonly string _data;
        readonly frmMain _main;
        readonly string _key = Environment.GetEnvironmentVariable("CBFT_UKEY_FILE");

        /// <summary>
        /// One round with one section and package and two file slots under the sample seed's
        /// agent A001: "投标书" (W1,T1) has its file, "技术文件" (W2,T2) has a required slot with no
        /// file; both are uploaded and have saved-file entries.
        /// </summary>
        public PageJobsTests(ServerFixture server)
        {
            Directory.CreateDirectory(_dir);
            gPublic.gAgent = new CAgent { ID = "A001", Name = "页面测试大厅" };
            gPublic.gCompany = new CProvider { ID = CreditCode, Name = _company };
            gPublic.gTask.Http.SetCompanyInfo(CreditCode, _company);
            File.WriteAllText(Path.Combine(_dir, "key.json"), "{\"CompanyName\":\"" + _company + "\",\"CompanyCode\":\"" + CreditCode + "\",\"PIN\":\"1234\",\"SubjectName\":\"" + _company + "\",\"CertAlg\":\"SM2\"}");
            Environment.SetEnvironmentVariable("CBFT_UKEY_FILE", Path.Combine(_dir, "key.json"));
            _file = Path.Combine(_dir, "投标书.pdf");
            File.WriteAllText(_file, "投标书内容");
            _main = new frmMain();
            _ = _main.Handle;
            _data = (string)typeof(frmMain).GetMethod("GetSavePathData", F).Invoke(_main, new object[] { true });
            WriteBidTree("PC1,LC1");
        }

        public void Dispose()
        {
            _main.Dispose();
            // The key is pulled, so that the key info checked here does not stay for the next window.
            File.Delete(Path.Combine(_dir, "key.json"));
            gPublic.gUKey.Refresh();
            Environment.SetEnvironmentVariable("CBFT_UKEY_FILE", _key);
            try { Directory.Delete(_dir, true); } catch { }
            try { Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(_data))), true); } catch { }
        }

        void WriteBidTree(string roundID, string w1 = "W1,T1", string slot1 = "C-W1,T1", string xq1 = "XQ-W1")
        {
            string md5;
            using (var hash = System.Security.Cryptography.MD5.Create())
                md5 = string.Concat(hash.ComputeHash(File.ReadAllBytes(_file)).Select(b => b.ToString("x2")));
            string Slot(string id, string label, string files) =>
                "{\"id\":\"" + id + "\",\"label\":\"" + label + "\",\"flag\":\"已上传文件\",\"level\":4,\"children\":[],"
                + "\"leixing\":[{\"id\":\"" + (id == w1 ? slot1 : "C-" + id) + "\",\"wjxqId\":\"" + (id == w1 ? xq1 : "XQ-" + id) + "\",\"name\":\"正文\",\"sfbt\":\"1\",\"wjlb\":[" + files + "]}]}";
            var file = "{\"name\":\"投标书.pdf\",\"path\":" + JsonSerializer.Serialize(_dir + Path.DirectorySeparatorChar) + ",\"size\":15}";
            File.WriteAllText(_data + "bidding.json", "[{\"id\":\"" + roundID + "\",\"label\":\"项目一\",\"level\":1,\"flag\":\"已上传文件\",\"bzwd\":\"标段:20,包件:2000\",\"children\":["
                + "{\"id\":\"B1\",\"label\":\"标段一\",\"level\":2,\"flag\":\"已上传文件\",\"children\":[{\"id\":\"K1\",\"label\":\"包一\",\"level\":3,\"flag\":\"已上传文件\",\"children\":["
                + Slot(w1, "投标书", file) + "," + Slot("W2,T2", "技术文件", "") + "]}]}]}]");
            string Save(string id, string label, string files) =>
                "{\"id\":\"" + id + "\",\"name\":\"项目一 - 标段一 - 包一 - " + label + "\",\"contents\":[{\"id\":\"" + (id == w1 ? slot1 : "C-" + id) + "\",\"xqid\":\"" + (id == w1 ? xq1 : "XQ-" + id) + "\",\"name\":\"正文\",\"files\":[" + files + "]}]}";
            var files = (string)typeof(frmMain).GetMethod("GetSavePathFiles", F).Invoke(_main, new object[] { true });
            File.Copy(_file, files + md5, true); // the cached copy, named by its MD5
            File.WriteAllText(files + "files.json", "[" + Save(w1, "投标书", "{\"filename\":" + JsonSerializer.Serialize(_file) + ",\"md5\":\"" + md5 + "\",\"ext\":\".pdf\"}")
                + "," + Save("W2,T2", "技术文件", "") + "]");
            typeof(frmMain).GetMethod("LoadLocalData", F).Invoke(_main, null);
        }

        /// <summary>Sends the page's message to the window and returns the reply posted for it.</summary>
        JsonElement Page(string type, string data)
        {
            int before = Replies(type).Length;
            Send(type, data);
            WaitFor(() => Replies(type).Length > before);
            return Replies(type)[before];
        }

        void Send(string type, string data) =>
            typeof(frmMain).GetMethod("WebJsonReceived", F).Invoke(_main, new object[] { JsonDocument.Parse("{\"msg_type\":\"" + type + "\",\"msg_data\":" + data + "}").RootElement });

        JsonElement[] Replies(string type) =>
            ((Control)typeof(frmMain).GetField("webView", F).GetValue(_main)).Controls["log"].Text.Split('\n')
                .Where(l => l.StartsWith("< ")).Select(l => JsonDocument.Parse(l.Substring(2)).RootElement)
                .Where(e => e.GetProperty("msg_type").GetString() == type).ToArray();

        static void WaitFor(Func<bool> done, int seconds = 30) => Assert.True(ServerFixture.Pump(done, seconds));

        static void AssertSuccess(JsonElement reply) => Assert.True(reply.GetProperty("msg_result").GetString() == "success", reply.ToString());

        static string Error(JsonElement reply)
        {
            Assert.Equal("error", reply.GetProperty("msg_result").GetString());
            return reply.GetProperty("msg_info").GetString();
        }

        const string DeleteW2 = "{\"id\":\"W2,T2\",\"label\":\"技术文件\",\"level\":4}";

        /// <summary>J7: the title and the invoice help are answered; both help pages ship beside the program.</summary>
        [Fact]
        public void TitleAndInvoiceHelp_AreAnswered()
        {
            Assert.Equal($"{gPublic.gAppTitle}-v{gPublic.gAppVersion}", Page("apptitle_request", "null").GetProperty("msg_data").GetString());

            var help = Page("faphelp_request", "null").GetProperty("msg_data");
            Assert.Equal(gPublic.gUriLocalConfig.HelpURIFaPMp4, help.GetProperty("FaPZBAnlMp4").GetString());
            Assert.Equal(gPublic.gUriLocalConfig.HelpURIFaP, help.GetProperty("FaPCFSy").GetString());
            Assert.True(File.Exists(gPublic.gUriLocalConfig.HelpURIFaP));
            Assert.True(File.Exists(gPublic.gUriLocalConfig.HelpURI));
        }

        /// <summary>J17: removing a file slot rewrites the tree and the saved files; the audit line sent to the server gets no second reply.</summary>
        [Fact]
        public void FileDelete_RewritesTreeAndSavedFiles()
        {
            AssertSuccess(Page("filedelete_request", DeleteW2));

            Assert.DoesNotContain("W2,T2", File.ReadAllText(_data + "bidding.json"));
            Assert.Contains("W1,T1", File.ReadAllText(_data + "bidding.json"));
            Assert.DoesNotContain("W2,T2", File.ReadAllText(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(_data)), "Files", "files.json")));
            var end = DateTime.Now.AddSeconds(3);
            while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(20); }
            Assert.Single(Replies("filedelete_request"));
        }

        /// <summary>J17 branch: removing a lot that holds file slots leaves its section selecting the lots that remain.</summary>
        [Fact]
        public void FileDelete_LotLeavesSectionSelectingTheOthers()
        {
            // A second lot K2 after K1: the last five characters close the section's list, the
            // section, the round's list, the round and the tree.
            string tree = File.ReadAllText(_data + "bidding.json");
            File.WriteAllText(_data + "bidding.json", tree.Insert(tree.Length - 5, ",{\"id\":\"K2\",\"label\":\"包二\",\"level\":3,\"flag\":\"已上传文件\",\"children\":[]}"));
            typeof(frmMain).GetMethod("LoadLocalData", F).Invoke(_main, null);
            AssertSuccess(Page("filedelete_request", "{\"id\":\"K1\",\"label\":\"包一\",\"level\":3}"));

            var section = JsonDocument.Parse(File.ReadAllText(_data + "bidding.json")).RootElement[0].GetProperty("children")[0];
            Assert.Equal("K2", section.GetProperty("children")[0].GetProperty("id").GetString());
            Assert.Equal("K2", section.GetProperty("id_selected").GetString());
            Assert.Equal("包二", section.GetProperty("label_selected").GetString());
        }

        /// <summary>J20: building marks an uploaded file as matched in bidding.json; its package stays until every file is matched.</summary>
        [Fact]
        public void FileBuild_MarksFileMatched()
        {
            AssertSuccess(Page("filebuild_request", "[\"W1,T1\"]"));

            var package = JsonDocument.Parse(File.ReadAllText(_data + "bidding.json")).RootElement[0].GetProperty("children")[0].GetProperty("children")[0];
            Assert.Equal("已匹配完成", package.GetProperty("children")[0].GetProperty("flag").GetString());
            Assert.Equal("已上传文件", package.GetProperty("children")[1].GetProperty("flag").GetString());
            Assert.Equal("已上传文件", package.GetProperty("flag").GetString());
        }

        /// <summary>J21: the sizes per category count the file nodes and sum the saved files; a complete file validates.</summary>
        [Fact]
        public void SizesAndValidation_BeforeUpload()
        {
            var sizes = Page("filesize_request", "{\"jsh\":[\"W1,T1\"],\"sw\":[\"K1\"]}").GetProperty("msg_data");
            Assert.Equal(1, sizes.GetProperty("jCurrent").GetProperty("count").GetInt32());
            Assert.Equal(new FileInfo(_file).Length, sizes.GetProperty("jCurrent").GetProperty("size").GetInt64());
            Assert.Equal(2, sizes.GetProperty("conformityLetter").GetProperty("count").GetInt32());
            Assert.Equal(new FileInfo(_file).Length, sizes.GetProperty("conformityLetter").GetProperty("size").GetInt64());

            AssertSuccess(Page("jiamvalidate_request", "[\"W1,T1\"]"));
        }

        /// <summary>J21 branch: a required slot without a file fails the validation and is named.</summary>
        [Fact]
        public void Validation_ReportsMissingRequiredSlot()
        {
            var info = Error(Page("jiamvalidate_request", "[\"K1\"]"));
            Assert.Contains("技术文件 - 正文: 文件不存在", info);
            Assert.DoesNotContain("投标书 - 正文", info);
        }

        /// <summary>J21 branch: a slot the parts sync made has no file list until a file is saved into it; required, it is named, optional, it passes.</summary>
        [Fact]
        public void Validation_SlotWithoutFileList()
        {
            string tree = File.ReadAllText(_data + "bidding.json");
            File.WriteAllText(_data + "bidding.json", tree.Replace("\"sfbt\":\"1\",\"wjlb\":[]", "\"sfbt\":\"0\",\"wjlb\":null"));
            typeof(frmMain).GetMethod("LoadLocalData", F).Invoke(_main, null);
            AssertSuccess(Page("jiamvalidate_request", "[\"K1\"]"));

            File.WriteAllText(_data + "bidding.json", tree.Replace("\"wjlb\":[]", "\"wjlb\":null"));
            typeof(frmMain).GetMethod("LoadLocalData", F).Invoke(_main, null);
            Assert.Contains("技术文件 - 正文: 文件不存在", Error(Page("jiamvalidate_request", "[\"K1\"]")));
        }

        /// <summary>J17 branch: while an upload has a progress row, deleting is refused and the tree stays.</summary>
        [Fact]
        public void FileDelete_IsRefusedWhileAnUploadRuns()
        {
            AssertSuccess(Page("fileupload_request", "{\"bidder\":{\"id\":\"BD1\"},\"ids\":[\"W1,T1\"]}"));
            Assert.Contains("不能删除", Error(Page("filedelete_request", DeleteW2)));

            Assert.Contains("W2,T2", File.ReadAllText(_data + "bidding.json"));
            Assert.Contains("W1,T1", File.ReadAllText(_data + "Uploadings.json"));
        }

        /// <summary>
        /// J22 rule: with the round's list from the server, an upload for a round whose deadline
        /// (seed: P002 round L0021, 2026-06-30) has passed is refused with the program's message and
        /// nothing is queued; a round still open (P001 round L0012) is accepted.
        /// </summary>
        [Fact]
        public void Upload_PastTheRoundsDeadline_IsRefused()
        {
            WriteBidTree("P002,L0021");
            Page("projects_request", "null");

            var info = Error(Page("fileupload_request", "{\"bidder\":{\"id\":\"BD1\"},\"ids\":[\"W1,T1\"]}"));
            Assert.Equal("投标的项目已经过了截标时间(项目: 2026年办公用品框架招标)", info);
            Assert.False(File.Exists(_data + "Uploadings.json"));

            WriteBidTree("P001,L0012");
            AssertSuccess(Page("fileupload_request", "{\"bidder\":{\"id\":\"BD1\"},\"ids\":[\"W1,T1\"]}"));
        }

        /// <summary>
        /// J22 completion: an upload of the seed's part WJ0001 (round L0012, still open) that the
        /// server accepts leaves the progress list and Uploadings.json.
        /// </summary>
        [Fact]
        public void Upload_Finished_LeavesUploadingList()
        {
            WriteBidTree("P001,L0012", "WJ0001,1", "NR000101", "XQ000101");
            AssertSuccess(Page("fileupload_request", "{\"bidder\":{\"id\":\"BD1\"},\"ids\":[\"WJ0001,1\"]}"));
            Assert.Contains("WJ0001,1", File.ReadAllText(_data + "Uploadings.json"));

            JsonElement rows = default;
            bool Finished()
            {
                Thread.Sleep(200);
                rows = Page("fileuploadprogress_request", "null").GetProperty("msg_data");
                return !rows.EnumerateArray().Any(r => r.GetProperty("taskid").GetInt32() != 0);
            }
            WaitFor(Finished, 60);
            Assert.True(rows.GetArrayLength() == 0, rows.ToString());
            Assert.DoesNotContain("WJ0001,1", File.ReadAllText(_data + "Uploadings.json"));
        }

        /// <summary>
        /// J22 stop and retry of a failed upload (the server knows no part W1): the failed row
        /// carries the file ID; retry sends the upload through the handler again; stop drops it
        /// from Uploadings.json.
        /// </summary>
        [Fact]
        public void Upload_Failed_IsRetriedOrDropped()
        {
            WriteBidTree("P001,L0012");
            AssertSuccess(Page("fileupload_request", "{\"bidder\":{\"id\":\"BD1\"},\"ids\":[\"W1,T1\"]}"));
            JsonElement failed = default;
            WaitFor(() => (failed = Page("fileuploadprogress_request", "null").GetProperty("msg_data").EnumerateArray()
                .FirstOrDefault(r => r.GetProperty("fileid").GetString() == "W1,T1")).ValueKind != JsonValueKind.Undefined);
            Assert.NotEqual("", failed.GetProperty("err").GetString());

            Send("fileuploadretry_request", failed.ToString());
            WaitFor(() => Replies("fileupload_request").Length == 2);
            AssertSuccess(Replies("fileupload_request")[1]);

            WaitFor(() => (failed = Page("fileuploadprogress_request", "null").GetProperty("msg_data").EnumerateArray()
                .FirstOrDefault(r => r.GetProperty("fileid").GetString() == "W1,T1")).ValueKind != JsonValueKind.Undefined);
            Send("fileuploadstop_request", failed.ToString());
            Assert.DoesNotContain("W1,T1", File.ReadAllText(_data + "Uploadings.json"));
        }
    }
}
