using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Windows.Forms;
using CloudBiddingFileTool;
using CloudBiddingFileTool.Class;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace CloudBiddingFileTool.Tests
{
    /// <summary>
    /// The main window's page jobs as the program joins them: a page message typed into the WebView2
    /// stand-in's input box reaches frmMain.WebJsonReceived, and the reply is read from the stand-in's
    /// log (or the file the job writes is read from the data folder).
    /// </summary>
    [Collection("Server")]
    public class PageJobsTests
    {
        const string CreditCode = "91110000PAGEJOB01X";
        const string Agent = "测试服务大厅";

        public PageJobsTests(ServerFixture server)
        {
        }

        /// <summary>
        /// The bid tree on disk: one round (PC1,LC1) with one section and package and two file slots.
        /// "投标书" (W1,T1) is uploaded and has its file; "技术文件" (W2,T2) has a required slot with no
        /// file. Both have saved-file entries in files.json.
        /// </summary>
        static void WriteBidTree(string dataPath, string filePath)
        {
            Directory.CreateDirectory(Path.Combine(dataPath, "Bidding"));
            Directory.CreateDirectory(Path.Combine(dataPath, "Files"));
            File.WriteAllText(filePath, "投标书内容");
            var dir = Path.GetDirectoryName(filePath) + Path.DirectorySeparatorChar;
            var name = Path.GetFileName(filePath);
            string Slot(string id, string label, string flag, string files) =>
                "{\"id\":\"" + id + "\",\"label\":\"" + label + "\",\"flag\":\"" + flag + "\",\"level\":4,\"classify\":\"技术\",\"children\":[],"
                + "\"leixing\":[{\"id\":\"C-" + id + "\",\"name\":\"正文\",\"sfbt\":\"1\",\"wjlb\":[" + files + "]}]}";
            var file = "{\"name\":" + JsonSerializer.Serialize(name) + ",\"path\":" + JsonSerializer.Serialize(dir) + ",\"size\":15}";
            var tree = "[{\"id\":\"PC1,LC1\",\"label\":\"项目一\",\"level\":1,\"flag\":\"已上传文件\",\"bzwd\":\"标段:20,包件:2000\",\"children\":["
                + "{\"id\":\"B1\",\"label\":\"标段一\",\"level\":2,\"flag\":\"已上传文件\",\"children\":["
                + "{\"id\":\"K1\",\"label\":\"包一\",\"level\":3,\"flag\":\"已上传文件\",\"children\":["
                + Slot("W1,T1", "投标书", "已上传文件", file) + "," + Slot("W2,T2", "技术文件", "已上传文件", "") + "]}]}]}]";
            File.WriteAllText(Path.Combine(dataPath, "Bidding", "bidding.json"), tree);
            string Save(string id, string label, string files) =>
                "{\"id\":\"" + id + "\",\"name\":\"项目一 - 标段一 - 包一 - " + label + "\",\"contents\":[{\"id\":\"C-" + id + "\",\"name\":\"正文\",\"files\":[" + files + "]}]}";
            var md5 = "{\"filename\":" + JsonSerializer.Serialize(filePath) + ",\"md5\":\"0123456789abcdef0123456789abcdef\"}";
            File.WriteAllText(Path.Combine(dataPath, "Files", "files.json"), "[" + Save("W1,T1", "投标书", md5) + "," + Save("W2,T2", "技术文件", "") + "]");
        }

        /// <summary>
        /// Runs a job in the main window as the program starts it: settings in gPublic as after the
        /// login, the plugged USB key, the bid tree in the data folder, then frmMain shown on its own
        /// UI thread so that the task queue's completions come back to that thread.
        /// </summary>
        static void WithMainWindow(Action<MainWindow> job)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                var oldAgent = gPublic.gAgent;
                var oldCompany = gPublic.gCompany;
                var oldTask = gPublic.gTask;
                var oldKey = Environment.GetEnvironmentVariable("CBFT_UKEY_FILE");
                var company = "页面测试公司" + Guid.NewGuid().ToString("N").Substring(0, 8);
                var keyFile = Path.Combine(Path.GetTempPath(), "cbft-ukey-" + Guid.NewGuid().ToString("N") + ".json");
                var dataPath = Path.Combine(My.General.CPublic.GetAppPath(), "Data", company, Agent);
                var filePath = Path.Combine(Path.GetTempPath(), company + "-投标书.pdf");
                frmMain form = null;
                try
                {
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    File.WriteAllText(keyFile, "{\"CompanyName\":\"" + company + "\",\"CompanyCode\":\"" + CreditCode + "\",\"PIN\":\"123456\",\"SubjectName\":\"CN=" + company + "\",\"CertAlg\":\"SM2\"}");
                    Environment.SetEnvironmentVariable("CBFT_UKEY_FILE", keyFile);
                    gPublic.gAgent = new CAgent { ID = "AG1", Name = Agent };
                    gPublic.gCompany = new CProvider { ID = CreditCode, Name = company };
                    WriteBidTree(dataPath, filePath);
                    // The window's Load creates the task queue on this thread, as the program does.
                    gPublic.gTask = null;
                    form = new frmMain();
                    form.Show();
                    var window = new MainWindow(form, dataPath, filePath);
                    window.Pump(() => window.Log.Contains("navigate "));
                    job(window);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    form?.Dispose();
                    gPublic.gTask?.Dispose();
                    gPublic.gTask = oldTask;
                    gPublic.gAgent = oldAgent;
                    gPublic.gCompany = oldCompany;
                    Environment.SetEnvironmentVariable("CBFT_UKEY_FILE", oldKey);
                    try { File.Delete(keyFile); File.Delete(filePath); } catch { }
                    try { Directory.Delete(Path.GetDirectoryName(dataPath), true); } catch { }
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "the window did not finish");
            if (error != null) throw new Exception(error.Message, error);
        }

        sealed class MainWindow
        {
            readonly WebView2 _view;
            readonly TextBox _log, _input;
            public frmMain Form { get; }
            public string DataPath { get; }
            public string FilePath { get; }

            public MainWindow(frmMain form, string dataPath, string filePath)
            {
                Form = form;
                DataPath = dataPath;
                FilePath = filePath;
                _view = Find<WebView2>(form);
                _log = (TextBox)_view.Controls["log"];
                _input = (TextBox)_view.Controls["input"];
            }

            static T Find<T>(Control parent) where T : Control
            {
                foreach (Control c in parent.Controls)
                {
                    if (c is T t) return t;
                    var inner = Find<T>(c);
                    if (inner != null) return inner;
                }
                return null;
            }

            public string Log => _log.Text;

            public void Pump(Func<bool> until, int seconds = 20)
            {
                var end = DateTime.Now.AddSeconds(seconds);
                while (!until())
                {
                    Assert.True(DateTime.Now < end, "timed out; log:\n" + Log);
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }

            /// <summary>
            /// Lets queued tasks finish and their completions reach the window.
            /// </summary>
            public void Settle(int seconds)
            {
                var end = DateTime.Now.AddSeconds(seconds);
                while (DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }

            /// <summary>
            /// The page's part: the message is typed into the input box and sent with Enter.
            /// </summary>
            public JsonElement Send(string msgType, string msgData)
            {
                int before = Replies(msgType).Count;
                _input.Text = "{\"msg_type\":\"" + msgType + "\",\"msg_data\":" + msgData + "}";
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(_input, new object[] { new KeyEventArgs(Keys.Enter) });
                Pump(() => Replies(msgType).Count > before);
                return Replies(msgType)[before];
            }

            public List<JsonElement> Replies(string msgType) =>
                Log.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(l => l.StartsWith("< {"))
                    .Select(l => JsonDocument.Parse(l.Substring(2)).RootElement)
                    .Where(e => e.TryGetProperty("msg_type", out var t) && t.GetString() == msgType)
                    .ToList();

            public string ReadData(params string[] parts) => File.ReadAllText(Path.Combine(new[] { DataPath }.Concat(parts).ToArray()));
        }

        static void AssertSuccess(JsonElement reply) =>
            Assert.True(reply.GetProperty("msg_result").GetString() == "success", reply.ToString());

        static string Error(JsonElement reply)
        {
            Assert.Equal("error", reply.GetProperty("msg_result").GetString());
            return reply.GetProperty("msg_info").GetString();
        }

        [Fact]
        public void TitleAndInvoiceHelpAreAnswered()
        {
            WithMainWindow(w =>
            {
                var title = w.Send("apptitle_request", "null");
                Assert.Equal($"{gPublic.gAppTitle}-v{gPublic.gAppVersion}", title.GetProperty("msg_data").GetString());

                var help = w.Send("faphelp_request", "null").GetProperty("msg_data");
                Assert.EndsWith("help-FaP.mp4", help.GetProperty("FaPZBAnlMp4").GetString());
                // The invoice help page ships beside the program.
                Assert.True(File.Exists(help.GetProperty("FaPCFSy").GetString()), help.ToString());
                Assert.True(File.Exists(gPublic.gUriLocalConfig.HelpURI));
            });
        }

        [Fact]
        public void DeletingAFileSlotRewritesTheTreeAndTheSavedFiles()
        {
            WithMainWindow(w =>
            {
                AssertSuccess(w.Send("filedelete_request", "{\"id\":\"W2,T2\",\"label\":\"技术文件\",\"level\":4}"));

                Assert.DoesNotContain("W2,T2", w.ReadData("Bidding", "bidding.json"));
                Assert.Contains("W1,T1", w.ReadData("Bidding", "bidding.json"));
                Assert.DoesNotContain("W2,T2", w.ReadData("Files", "files.json"));
                // The audit line goes to the server; its completion posts no second (error) reply.
                w.Settle(3);
                Assert.Single(w.Replies("filedelete_request"));
            });
        }

        [Fact]
        public void BuildingMarksTheFileMatched()
        {
            WithMainWindow(w =>
            {
                AssertSuccess(w.Send("filebuild_request", "[\"W1,T1\"]"));

                var tree = JsonDocument.Parse(w.ReadData("Bidding", "bidding.json")).RootElement;
                var package = tree[0].GetProperty("children")[0].GetProperty("children")[0];
                Assert.Equal("已匹配完成", package.GetProperty("children")[0].GetProperty("flag").GetString());
                Assert.Equal("已上传文件", package.GetProperty("children")[1].GetProperty("flag").GetString());
                Assert.Equal("已上传文件", package.GetProperty("flag").GetString());
            });
        }

        [Fact]
        public void SizesAndValidationBeforeUpload()
        {
            WithMainWindow(w =>
            {
                var sizes = w.Send("filesize_request", "{\"jsh\":[\"W1,T1\"],\"sw\":[\"W2,T2\"]}").GetProperty("msg_data");
                Assert.Equal(1, sizes.GetProperty("jCurrent").GetProperty("count").GetInt32());
                Assert.Equal(new FileInfo(w.FilePath).Length, sizes.GetProperty("jCurrent").GetProperty("size").GetInt64());
                Assert.Equal(1, sizes.GetProperty("conformityLetter").GetProperty("count").GetInt32());
                Assert.Equal(0, sizes.GetProperty("conformityLetter").GetProperty("size").GetInt64());

                AssertSuccess(w.Send("jiamvalidate_request", "[\"W1,T1\"]"));
            });
        }

        [Fact]
        public void DeleteIsRefusedWhileAnUploadRuns()
        {
            WithMainWindow(w =>
            {
                AssertSuccess(w.Send("fileupload_request", "{\"bidder\":{\"id\":\"BD1\"},\"ids\":[\"W1,T1\"]}"));
                Assert.Contains("W1,T1", w.ReadData("Bidding", "Uploadings.json"));

                Assert.Contains("不能删除", Error(w.Send("filedelete_request", "{\"id\":\"W2,T2\",\"label\":\"技术文件\",\"level\":4}")));
                Assert.Contains("W2,T2", w.ReadData("Bidding", "bidding.json"));
            });
        }

        [Fact]
        public void ValidationReportsAMissingRequiredSlot()
        {
            WithMainWindow(w =>
            {
                var info = Error(w.Send("jiamvalidate_request", "[\"K1\"]"));
                Assert.Contains("技术文件 - 正文: 文件不存在", info);
                Assert.DoesNotContain("投标书 - 正文", info);
            });
        }
    }
}
