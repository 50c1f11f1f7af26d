using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Windows.Forms;
using CloudBiddingFileTool.Class;
using CloudBiddingFileTool.Forms;
using Xunit;

namespace CloudBiddingFileTool.Tests
{
    /// <summary>
    /// The main, login and message windows: a page message goes into the window's own handler, the
    /// window's dialog timer opens the dialog, the test answers the dialog as a user would (types a
    /// path into Mono's file dialog and presses its accept button, or sends the login page's
    /// message), and the reply posted to the page (the WebView2 stand-in's log) or the file is checked.
    /// </summary>
    [Collection("Server")]
    public class WindowTests : IDisposable
    {
        const BindingFlags F = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        readonly string _dir = Path.Combine(Path.GetTempPath(), "cbft-win-" + Guid.NewGuid().ToString("N"));
        readonly string _key = Environment.GetEnvironmentVariable("CBFT_UKEY_FILE");
        readonly frmMain _main;
        readonly System.Windows.Forms.Timer _answer = new System.Windows.Forms.Timer { Interval = 100 };

        public WindowTests(ServerFixture server)
        {
            Directory.CreateDirectory(_dir);
            gPublic.gAgent = new CAgent { ID = "A1", Name = "甲服务厅" };
            gPublic.gCompany = new CProvider { ID = "91110000MA0TEST001", Name = "测试投标公司" };
            gPublic.gTask.Http.SetCompanyInfo(gPublic.gCompany.ID, gPublic.gCompany.Name); // as the login window does
            File.WriteAllText(Path.Combine(_dir, "key.json"), "{\"CompanyName\":\"测试投标公司\",\"CompanyCode\":\"91110000MA0TEST001\",\"PIN\":\"1234\",\"SubjectName\":\"测试投标公司\",\"CertAlg\":\"SM2\"}");
            Environment.SetEnvironmentVariable("CBFT_UKEY_FILE", Path.Combine(_dir, "key.json"));
            _main = new frmMain();
            _ = _main.Handle;
        }

        public void Dispose()
        {
            _answer.Dispose();
            _main.Dispose();
            Environment.SetEnvironmentVariable("CBFT_UKEY_FILE", _key);
            try { Directory.Delete(_dir, true); } catch { }
        }

        static void Page(Form form, string json) =>
            form.GetType().GetMethod("WebJsonReceived", F).Invoke(form, new object[] { JsonDocument.Parse(json).RootElement });

        static string Log(Form form) => ((Control)form.GetType().GetField("webView", F).GetValue(form)).Controls["log"].Text;

        /// <summary>The last message of this type posted to the window's page, or null.</summary>
        static JsonElement? Reply(Form form, string type) => Log(form).Split('\n').Where(l => l.StartsWith("< "))
            .Select(l => (JsonElement?)JsonDocument.Parse(l.Substring(2)).RootElement)
            .LastOrDefault(e => e.Value.GetProperty("msg_type").GetString() == type);

        static void WaitFor(Func<bool> done, int seconds = 30) => Assert.True(ServerFixture.Pump(done, seconds));

        /// <summary>
        /// Once a window that <paramref name="find"/> accepts is open, runs <paramref name="act"/> on it (on the UI thread).
        /// </summary>
        void WhenOpen(Func<Form, bool> find, Action<Form> act)
        {
            _answer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && find(f));
                if (form == null) return;
                _answer.Stop();
                act(form);
            };
            _answer.Start();
        }

        /// <summary>Types <paramref name="path"/> into the open file dialog's name box and presses its accept button.</summary>
        void AnswerFileDialog(string path) => WhenOpen(f => f.AcceptButton != null && f.GetType().FullName.Contains("DialogForm"), f =>
        {
            var combo = All(f).Where(c => c.GetType() == typeof(ComboBox)).Cast<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown);
            combo.Text = path;
            f.AcceptButton.PerformClick();
        });

        static System.Collections.Generic.IEnumerable<Control> All(Control c) =>
            c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>
        /// Registers a file for the sample seed's part WJ0001 (project 2026-001) through the page's
        /// server pass-through, so that the server holds a record to export.
        /// </summary>
        void RegisterFile()
        {
            Page(_main, "{\"msg_type\":\"toumchsh_request\",\"msg_data\":{\"guid\":\"reg\",\"root\":\"\",\"addr\":\"/tender/file_info\",\"params\":\"\",\"data\":" +
                "{\"gysId\":\"91110000MA0TEST001\",\"bbwjxxID\":\"WJ0001\",\"bbwjscxx\":[{\"bbwjscxxID\":\"NR000101\",\"wjxx\":[{\"id\":\"f1\",\"ysmd5\":\"0123456789abcdef0123456789abcdef\",\"name\":\"投标函.pdf\"}]}]}}}");
            WaitFor(() => Reply(_main, "toumchsh_request") != null);
        }

        /// <summary>J5: login_request opens the login window; choosing another service hall there reloads the main window for it.</summary>
        [Fact]
        public void LoginRequest_OpensLoginWindow_AndSwitchesAgent()
        {
            gPublic.gFormLogin = new frmLogin();
            WhenOpen(f => f == gPublic.gFormLogin, f => Page(f,
                "{\"msg_type\":\"agentselect_request\",\"msg_data\":{\"agent\":{\"id\":\"A2\",\"name\":\"乙服务厅\"},\"company\":{\"id\":\"91110000MA0TEST001\",\"name\":\"测试投标公司\"},\"webversion\":100}}"));

            Page(_main, "{\"msg_type\":\"login_request\"}");

            WaitFor(() => _main.Text.Contains("乙服务厅"));
            Assert.Equal("A2", gPublic.gAgent.ID);
            Assert.Contains("reload", Log(_main));
            gPublic.gFormLogin.Dispose();
            gPublic.gFormLogin = null;
        }

        /// <summary>J19: fileselect_request opens the file picker and replies with the chosen file's name, folder and size.</summary>
        [Fact]
        public void FileSelect_RepliesChosenFiles()
        {
            var file = Path.Combine(_dir, "投标函.txt");
            File.WriteAllText(file, "12345");
            AnswerFileDialog(file);

            Page(_main, "{\"msg_type\":\"fileselect_request\",\"msg_data\":{\"filter\":\"txt\",\"multiselect\":true}}");

            WaitFor(() => Reply(_main, "fileselect_request") != null);
            var chosen = Reply(_main, "fileselect_request").Value.GetProperty("msg_data")[0];
            Assert.Equal("投标函.txt", chosen.GetProperty("name").GetString());
            Assert.Equal(5, chosen.GetProperty("size").GetInt64());
        }

        /// <summary>J19 branch: a filter of several extensions lists the files of each kind in the picker, and no others.</summary>
        [Fact]
        public void FileSelect_FilterListsEachExtension()
        {
            foreach (var name in new[] { "投标函.pdf", "报价单.docx", "说明.txt" })
                File.WriteAllText(Path.Combine(_dir, name), "x");
            string[] listed = null;
            WhenOpen(f => f.AcceptButton != null && f.GetType().FullName.Contains("DialogForm"), f =>
            {
                All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = _dir;
                f.AcceptButton.PerformClick(); // opens the folder, whose list fills in the background
                for (int i = 0; i < 20; i++) { Application.DoEvents(); Thread.Sleep(50); }
                listed = All(f).OfType<ListView>().First().Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                f.CancelButton.PerformClick();
            });

            Page(_main, "{\"msg_type\":\"fileselect_request\",\"msg_data\":{\"filter\":\"pdf,docx\",\"multiselect\":true}}");

            WaitFor(() => Reply(_main, "fileselect_request") != null);
            Assert.Equal(new[] { "投标函.pdf", "报价单.docx" }.OrderBy(n => n), listed.OrderBy(n => n));
        }

        /// <summary>J19 branch: a chosen name over 80 characters rejects the selection with an error.</summary>
        [Fact]
        public void FileSelect_NameOver80Characters_IsRefused()
        {
            var file = Path.Combine(_dir, new string('a', 81) + ".txt");
            File.WriteAllText(file, "x");
            AnswerFileDialog(file);

            Page(_main, "{\"msg_type\":\"fileselect_request\",\"msg_data\":{\"filter\":\"txt\",\"multiselect\":false}}");

            WaitFor(() => Reply(_main, "fileselect_request") != null);
            var reply = Reply(_main, "fileselect_request").Value;
            Assert.Equal("error", reply.GetProperty("msg_result").GetString());
            Assert.False(reply.TryGetProperty("msg_data", out _));
        }

        /// <summary>J24: uploadstatus_request opens the upload-status window, whose page gets the counts per round and file type.</summary>
        [Fact]
        public void UploadStatus_ShowsCountsInItsOwnWindow()
        {
            var dataPath = (string)typeof(frmMain).GetMethod("GetSavePathData", F).Invoke(_main, new object[] { true });
            File.WriteAllText(dataPath + "bidding.json",
                "[{\"id\":\"P1,L1\",\"label\":\"第一轮\",\"level\":1,\"children\":[{\"id\":\"B1,B1\",\"label\":\"标段一\",\"level\":2,\"children\":[{\"id\":\"K1,K1\",\"label\":\"包一\",\"level\":3,\"children\":[" +
                "{\"id\":\"W1,T1\",\"label\":\"商务文件\",\"level\":4,\"tjzt\":true},{\"id\":\"W2,T1\",\"label\":\"商务文件\",\"level\":4,\"tjzt\":false}]}]}]}]");
            typeof(frmMain).GetMethod("LoadLocalData", F).Invoke(_main, null);
            string navigated = null;
            JsonElement? status = null;
            WhenOpen(f => f is frmMessage, f =>
            {
                Page(f, "{\"msg_type\":\"uploadstatus_request\"}");
                navigated = Log(f);
                status = Reply(f, "uploadstatus_request");
                f.Close();
            });

            Page(_main, "{\"msg_type\":\"uploadstatus_request\"}");

            WaitFor(() => navigated != null);
            Assert.Contains("navigate " + gPublic.gUriLocalConfig.UploadStatusURI, navigated);
            var round = status.Value.GetProperty("msg_data")[0];
            Assert.Equal("第一轮", round.GetProperty("pcmc").GetString());
            var type = round.GetProperty("wjtj")[0];
            Assert.Equal("商务文件", type.GetProperty("wjmc").GetString());
            Assert.Equal(2, type.GetProperty("wjzs").GetInt32());
            Assert.Equal(1, type.GetProperty("wjzs_tj").GetInt32());
        }

        /// <summary>J26: shangchqkdaoch_request asks where to save, and the server's Excel file lands there.</summary>
        [Fact]
        public void ShangChQKExport_SavesServerFileWhereChosen()
        {
            RegisterFile();
            var target = Path.Combine(_dir, "报名及开标记录情况表.xlsx");
            AnswerFileDialog(target);

            Page(_main, "{\"msg_type\":\"shangchqkdaoch_request\",\"msg_data\":\"上传情况\"}");

            WaitFor(() => Reply(_main, "shangchqkdaoch_request") != null);
            Assert.Equal(target, Reply(_main, "shangchqkdaoch_request").Value.GetProperty("msg_data").GetString());
            Assert.Equal("PK", Encoding.ASCII.GetString(File.ReadAllBytes(target), 0, 2));
        }

        /// <summary>J26: an export saved over a longer earlier file leaves none of that file's bytes behind.</summary>
        [Fact]
        public void ShangChQKExport_OverALongerFile_LeavesOnlyTheNewFile()
        {
            var target = Path.Combine(_dir, "报名及开标记录情况表.xlsx");
            File.WriteAllBytes(target, Enumerable.Repeat((byte)'X', 300_000).ToArray());
            var done = new System.Threading.Tasks.TaskCompletionSource<int>();
            // The queued export as the save dialog's OK queues it (frmMain.FileIDsAndDialogs.cs).
            gPublic.gTask.Add(false, EMessageType.ShangChQK_DaoCh_Request, new Tuple<string, string>("上传情况", target), null, (id, t, status, d) => done.TrySetResult(status));

            Assert.Equal(1, ServerFixture.Await(done.Task, 60, "export got no completion"));
            var bytes = File.ReadAllBytes(target);
            Assert.Equal("PK\u0005\u0006", Encoding.ASCII.GetString(bytes, bytes.Length - 22, 4)); // the zip's end record ends the file
        }

        /// <summary>J26: toubqktjdaoch_request asks where to save, and the server's statistics file lands there.</summary>
        [Fact]
        public void TouBQKTJExport_SavesServerFileWhereChosen()
        {
            RegisterFile();
            var target = Path.Combine(_dir, "投标情况统计.xlsx");
            AnswerFileDialog(target);

            Page(_main, "{\"msg_type\":\"toubqktjdaoch_request\",\"msg_data\":{\"typename\":\"0\",\"form\":{\"pcCode\":[\"2026-001\"],\"gysName\":\"测试投标公司\",\"btnType\":\"1\"}}}");

            WaitFor(() => Reply(_main, "toubqktjdaoch_request") != null);
            Assert.Equal("success", Reply(_main, "toubqktjdaoch_request").Value.GetProperty("msg_result").GetString());
            Assert.Equal("PK", Encoding.ASCII.GetString(File.ReadAllBytes(target), 0, 2));
        }

        /// <summary>J31: jghfilesaveextend_request asks for a name and copies the generated file there.</summary>
        [Fact]
        public void FileSaveExtend_CopiesFileToChosenName()
        {
            var source = Path.Combine(_dir, "合同清单.xlsx");
            File.WriteAllText(source, "contract list");
            var target = Path.Combine(_dir, "我的合同清单.xlsx");
            AnswerFileDialog(target);

            Page(_main, "{\"msg_type\":\"jghfilesaveextend_request\",\"msg_data\":{\"typename\":\"xlsx\",\"filter\":\"Excel|*.xlsx\",\"defaultext\":\"xlsx\",\"filename\":" + JsonSerializer.Serialize(source) + ",\"title\":\"保存\"}}");

            WaitFor(() => Reply(_main, "jghfilesaveextend_request") != null);
            Assert.Equal("success", Reply(_main, "jghfilesaveextend_request").Value.GetProperty("msg_result").GetString());
            Assert.Equal("contract list", File.ReadAllText(target));
        }
    }
}
