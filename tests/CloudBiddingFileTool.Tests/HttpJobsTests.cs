using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CloudBiddingFileTool;
using CloudBiddingFileTool.Class;
using CloudBiddingFileTool.Class.HttpEntitys;
using CloudBiddingFileTool.Forms;
using My.General;
using Xunit;

namespace CloudBiddingFileTool.Tests
{
    /// <summary>
    /// The server jobs of the main and login windows (J3–J27), each queued as the windows queue it:
    /// gTask.Add → CTask → CHttp.RequestAsync → the handler → the server replacement on loopback, the
    /// result coming back through CTask's completion callback.
    /// </summary>
    [Collection("Server")]
    public sealed class HttpJobsTests
    {
        readonly ServerFixture _server;
        readonly JsonElement _seed;
        readonly string _company = "测试单位" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly string _companyID = "co-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public HttpJobsTests(ServerFixture server)
        {
            _server = server;
            _seed = JsonDocument.Parse(File.ReadAllText(Path.Combine(server.DataDir, "seed.json"))).RootElement;
            Login(_companyID, _company);
        }

        static void Login(string id, string name)
        {
            gPublic.gCompany = new CProvider { ID = id, Name = name };
            gPublic.gTask.Http.SetCompanyInfo(id, name);
        }

        /// <summary>Queues a request as frmMain.AddTask does and waits for its completion.</summary>
        static (int Status, object Data) Run(EMessageType type, object data, CTask task = null)
        {
            var done = new TaskCompletionSource<(int, object)>();
            (task ?? gPublic.gTask).Add(false, type, data, null, (id, t, status, d) => done.TrySetResult((status, d)));
            return ServerFixture.Await(done.Task, 60, type + " got no completion");
        }

        static T Ok<T>((int Status, object Data) r)
        {
            Assert.True(r.Status == 1, "Status 0: " + r.Data);
            return Assert.IsType<T>(r.Data);
        }

        IEnumerable<JsonElement> Seed(string name) => _seed.GetProperty(name).EnumerateArray();

        /// <summary>Whether a file the server wrote into its data folder (not the seed) contains the text.</summary>
        bool ServerHoldsNow(string text, string folder = null)
        {
            var dir = folder == null ? _server.DataDir : Path.Combine(_server.DataDir, folder);
            return Directory.Exists(dir) && Directory.GetFiles(dir).Where(f => Path.GetFileName(f) != "seed.json" && !f.EndsWith(".zip"))
                .Any(f => File.ReadAllText(f).Contains(text));
        }

        /// <summary>Waits up to 10 s until the server holds the text.</summary>
        bool ServerHolds(string text, string folder = null)
        {
            for (int i = 0; i < 100 && !ServerHoldsNow(text, folder); i++)
                Thread.Sleep(100);
            return ServerHoldsNow(text, folder);
        }

        /// <summary>The projects of the first agent, queued as frmMain does with the agent's ID and name.</summary>
        List<CProject> Projects()
        {
            var agent = Seed("agents").First();
            return Ok<List<CProject>>(Run(EMessageType.ProjectsRequest, Tuple.Create(agent.GetProperty("id").GetString(), agent.GetProperty("name").GetString())));
        }

        CProject FirstProject()
        {
            var projects = Projects();
            return projects.First(p => DateTime.Parse(p.JieBShJ) > DateTime.Now && Seed("parts").Count(x => x.GetProperty("sslc").GetString() == p.LunCID) >= 2);
        }

        // J3: the login page's agent list (POST /agents) holds the enabled agents of the platform.
        [Fact]
        public void AgentList_IsThePlatformsEnabledAgents()
        {
            var agents = Ok<List<CAgent>>(Run(EMessageType.AgentListRequest, null));
            var expected = Seed("agents").Where(a => !a.TryGetProperty("enablestate", out var s) || s.ToString() != "0")
                .Select(a => a.GetProperty("id").GetString());
            Assert.Equal(expected, agents.Select(a => a.ID));
        }

        // J10: an answer of the server rebases the server clock (title bar, deadlines) on its Date
        // header, which is UTC: the platform's clock is eight hours ahead of it.
        [Fact]
        public void ServerClock_FollowsTheServersAnswer()
        {
            Ok<List<CAgent>>(Run(EMessageType.AgentListRequest, null));
            var offset = gPublic.gTask.Http.GetServerDateTime() - DateTime.UtcNow.AddHours(8);
            Assert.True(Math.Abs(offset.TotalSeconds) < 5, "server clock off by " + offset);
        }

        // J4: the version check answers the web version, and the web zip of that version downloads
        // whole (its MD5 is the one the check gave); a version the server lacks fails and leaves no file.
        [Fact]
        public void AppUpdate_ChecksVersionAndDownloadsWebZip()
        {
            var version = Ok<AppVersion>(Run(EMessageType.AppVersionRequest, null));
            string app = Path.Combine(Path.GetTempPath(), "cbft-app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(app);
            var file = Ok<string>(Run(EMessageType.AppWebDistZipRequest, Tuple.Create(version.webVersion, version.webDistZipMD5, app)));
            try
            {
                Assert.Equal(version.webDistZipMD5, CPublic.HashFileMD5String(file), StringComparer.OrdinalIgnoreCase);
            }
            finally
            {
                File.Delete(file);
            }

            Assert.Equal(0, Run(EMessageType.AppWebDistZipRequest, Tuple.Create(version.webVersion + 1, string.Empty, app)).Status);
            Assert.Empty(Directory.GetFiles(app));
            Directory.Delete(app);
        }

        /// <summary>
        /// A server on a free loopback port (at Root) that reads each request and writes
        /// back what <paramref name="answer"/> makes of its path, for replies the server replacement
        /// doesn't give; it stops when disposed.
        /// </summary>
        internal sealed class Answering : IDisposable
        {
            readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly string Root;

            public Answering(Func<string, byte[]> answer)
            {
                _listener.Start();
                Root = "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port;
                Task.Run(() =>
                {
                    while (true)
                        try
                        {
                            using var client = _listener.AcceptTcpClient();
                            var stream = client.GetStream();
                            var head = new StringBuilder();
                            for (int b; !head.ToString().EndsWith("\r\n\r\n"); head.Append((char)b))
                                if ((b = stream.ReadByte()) < 0) throw new IOException("closed");
                            if (head.ToString().IndexOf("Expect: 100-continue", StringComparison.OrdinalIgnoreCase) >= 0)
                                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
                            var length = Regex.Match(head.ToString(), @"Content-Length: *(\d+)", RegexOptions.IgnoreCase);
                            var body = new byte[81920];
                            for (long n = length.Success ? long.Parse(length.Groups[1].Value) : 0, r; n > 0; n -= r)
                                if ((r = stream.Read(body, 0, (int)Math.Min(n, body.Length))) == 0) throw new IOException("closed");
                            byte[] reply = answer(head.ToString().Split(' ')[1]);
                            stream.Write(reply, 0, reply.Length);
                        }
                        catch (ObjectDisposedException) { return; }
                        catch (SocketException) { return; }
                        catch (IOException) { }
                });
            }

            /// <summary>A 200 reply with these header lines, the body's length and the body.</summary>
            public static byte[] Reply(byte[] body, params string[] headers) =>
                Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + string.Concat(headers.Select(h => h + "\r\n")) + $"Content-Length: {body.Length}\r\nConnection: close\r\n\r\n").Concat(body).ToArray();

            public void Dispose() => _listener.Stop();
        }

        // J4: the web zip also downloads whole when the server quotes its file name, as is common,
        // or sends it without a content type.
        [Fact]
        public void AppUpdate_WebZipWithQuotedNameOrNoContentType()
        {
            string app = Path.Combine(Path.GetTempPath(), "cbft-app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(app);
            foreach (bool quoted in new[] { true, false })
            {
                byte[] zip = Guid.NewGuid().ToByteArray();
                string md5 = CPublic.HashMD5String(new MemoryStream(zip));
                using var server = new Answering(path => Answering.Reply(zip, quoted
                    ? new[] { "Content-Type: application/octet-stream", "Content-Disposition: attachment; filename=\"dist_1.zip\"" }
                    : new[] { "Content-Disposition: attachment; filename=dist_1.zip" }));
                var http = ServerFixture.HttpWith(ref gPublic.gHttpServerUri, server.Root);
                var task = new CTask(http, gPublic.gLog, new CMailConfig(gPublic.gMailConfig));
                var result = Run(EMessageType.AppWebDistZipRequest, Tuple.Create(1, md5, app), task);
                task.Dispose();
                try
                {
                    Assert.Equal(md5, CPublic.HashFileMD5String(Ok<string>(result)), StringComparer.OrdinalIgnoreCase);
                }
                finally
                {
                    if (result.Data is string file && File.Exists(file)) File.Delete(file);
                }
            }
            Directory.Delete(app, true);
        }

        // J4: an error status with a JSON reply is a failed web zip download, even when the update
        // gives no MD5 to check the file against.
        [Fact]
        public void AppUpdate_WebZipErrorStatusIsAFailure()
        {
            string app = Path.Combine(Path.GetTempPath(), "cbft-app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(app);
            byte[] body = Encoding.UTF8.GetBytes("{\"code\":500,\"msg\":\"网页组件暂不可用\",\"data\":null}");
            using var server = new Answering(path => Encoding.ASCII.GetBytes("HTTP/1.1 500 Internal Server Error\r\nContent-Type: application/json\r\n" +
                $"Content-Length: {body.Length}\r\nConnection: close\r\n\r\n").Concat(body).ToArray());
            var http = ServerFixture.HttpWith(ref gPublic.gHttpServerUri, server.Root);
            var task = new CTask(http, gPublic.gLog, new CMailConfig(gPublic.gMailConfig));
            var result = Run(EMessageType.AppWebDistZipRequest, Tuple.Create(1, string.Empty, app), task);
            task.Dispose();
            if (result.Data is string file && File.Exists(file)) File.Delete(file);

            Assert.Equal((0, (object)"网页组件暂不可用"), result);
            Assert.Empty(Directory.GetFiles(app));
            Directory.Delete(app);
        }

        // J4: the update window saves the program the version check offers under the server's file
        // name in the chosen folder and unpacks it into a subfolder of that name; a later update
        // replaces what the earlier one left there; a download that can't be unpacked is shown as
        // a failed update.
        [Fact]
        public void AppUpdate_SavesProgramUnderItsNameAndUnpacksIt()
        {
            string zipPath = Path.Combine(_server.DataDir, "download", "CloudBiddingFileTool.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            string folder = Path.Combine(Path.GetTempPath(), "cbft-update-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var version = Ok<AppVersion>(Run(EMessageType.AppVersionRequest, null));

            foreach (string content in new[] { "first version", "second version" })
            {
                File.Delete(zipPath);
                using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                using (var entry = new StreamWriter(zip.CreateEntry("readme.txt").Open()))
                    entry.Write(content);
                using (var window = new frmUpdate { HttpUri = version.path, SavePath = folder })
                {
                    window.Show();
                    ServerFixture.Pump(() => window.Controls["labInfo"].Text.StartsWith("更新"), 30);
                }

                Assert.True(File.Exists(Path.Combine(folder, "CloudBiddingFileTool.zip")));
                Assert.Equal(content, File.ReadAllText(Path.Combine(folder, "CloudBiddingFileTool", "readme.txt")));
            }

            // The window shows the unpack's error and stays open, as after a failed download.
            File.WriteAllText(zipPath, "no archive");
            using (var window = new frmUpdate { HttpUri = version.path, SavePath = folder })
            {
                window.Show();
                Assert.True(ServerFixture.Pump(() => window.Controls["labInfo"].Text.StartsWith("更新"), 30));
                Assert.Equal("更新失败", window.Controls["labInfo"].Text);
                Assert.NotEqual("", window.Controls["labErr"].Text);
                Assert.NotEqual(DialogResult.OK, window.DialogResult);
            }
            Directory.Delete(folder, true);
        }

        // J4: a server that names the program by Content-Location alone, without Content-Disposition,
        // or quotes its name in Content-Disposition, as is common, still gets it saved under that
        // name and unpacked.
        [Fact]
        public void AppUpdate_ProgramNamedByContentLocationOrQuotedName()
        {
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var entry = new StreamWriter(archive.CreateEntry("readme.txt").Open()))
                entry.Write("named");
            // A failed download shows its message in a box; it is closed so that the test fails instead of waiting.
            using var closer = new System.Windows.Forms.Timer { Interval = 200, Enabled = true };
            closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList().ForEach(f => f.Close());
            foreach (string name in new[] { "Content-Location: /download/CloudBiddingFileTool.zip", "Content-Disposition: attachment; filename=\"CloudBiddingFileTool.zip\"" })
            {
                string folder = Path.Combine(Path.GetTempPath(), "cbft-update-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                using var server = new Answering(path => Answering.Reply(zip.ToArray(), "Content-Type: application/octet-stream", name));
                using (var window = new frmUpdate { HttpUri = server.Root + "/download/CloudBiddingFileTool.zip", SavePath = folder })
                {
                    window.Show();
                    ServerFixture.Pump(() => window.Controls["labInfo"].Text.StartsWith("更新"), 30);
                }

                Assert.Equal("named", File.ReadAllText(Path.Combine(folder, "CloudBiddingFileTool", "readme.txt")));
                Directory.Delete(folder, true);
            }
        }

        // J8: the page's pass-through posts its data to the given address of the platform and gets
        // the server's data back in the same message.
        [Fact]
        public void PassThrough_ReturnsTheServersData()
        {
            var msg = Ok<CTouMChSh>(Run(EMessageType.TouMChShRequest, new CTouMChSh { Guid = "g1", Addr = "/agents" }));
            Assert.Equal("g1", msg.Guid);
            Assert.Equal(Seed("agents").First().GetProperty("id").GetString(), ((JsonElement)msg.Data)[0].GetProperty("id").GetString());
        }

        // J9 and J11: the heartbeat is recorded for the company; the public IP is the address the
        // server sees.
        [Fact]
        public void HeartbeatAndPublicIP()
        {
            Assert.Equal(1, Run(EMessageType.XinTiao, new Tuple<int>(1)).Status);
            Assert.True(ServerHolds(_companyID));
            Assert.Equal("127.0.0.1", Ok<string>(Run(EMessageType.GetIPRequest, null)));
        }

        // J12: an error written to the log is reported to the server; a task that fails is mailed
        // when the task queue closes.
        [Fact]
        public void ErrorReport_GoesToServerAndMail()
        {
            string marker = "err-" + Guid.NewGuid().ToString("N");
            gPublic.gLog.WriteLog(ELogType.Error, marker);
            Assert.True(ServerHolds(marker));

            var offline = ServerFixture.HttpWith(ref gPublic.gHttpServerUri, "http://127.0.0.1:1");
            offline.SetCompanyInfo(_companyID, _company);
            var task = new CTask(offline, gPublic.gLog, new CMailConfig(gPublic.gMailConfig));
            var failed = Run(EMessageType.AgentListRequest, null, task);
            task.Dispose();
            Assert.Equal(0, failed.Status);
            Assert.True(ServerHolds(_company, "mail"));
            Assert.True(ServerHolds(nameof(EMessageType.AgentListRequest), "mail"));
        }

        // J13: the agent's projects, the rounds of a project and the file categories of a round.
        [Fact]
        public void ProjectsRoundsAndCategories()
        {
            var agent = Seed("agents").First();
            var projects = Projects();
            Assert.Equal(Seed("projects").Where(p => p.GetProperty("organization").GetString() == agent.GetProperty("id").GetString()).Select(p => p.GetProperty("id").GetString()), projects.Select(p => p.ID));
            Assert.All(projects, p => Assert.Equal(agent.GetProperty("name").GetString(), p.ZhaoBDLJG));
            var project = FirstProject();
            var rounds = Ok<List<BiaobLC>>(Run(EMessageType.BiddingProjectTurnRequest, project.ID));
            Assert.Contains(rounds, r => r.turnId == project.LunCID);
            var used = Seed("parts").Where(x => x.GetProperty("sslc").GetString() == project.LunCID).Select(x => x.GetProperty("classify").GetString()).Distinct();
            var categories = Ok<List<BiaobLCFL>>(Run(EMessageType.BiddingProjectTurnTypeRequest, project.LunCID));
            Assert.Equal(used.OrderBy(c => c), categories.Select(c => c.classify).OrderBy(c => c));
        }

        // J13 branches: without a company the platform refuses (a non-200 code becomes Status 0 with
        // its message); a company the platform has no credit record of is looked up at TianYanCha,
        // saved, and then gets the project list.
        [Fact]
        public void Projects_NoCompanyIsRefused_UnknownCompanyFallsBackToTianYanCha()
        {
            Login(string.Empty, string.Empty);
            var refused = Run(EMessageType.ProjectsRequest, Tuple.Create(string.Empty, string.Empty));
            Assert.Equal(0, refused.Status);
            Assert.Equal("请先选择投标单位", refused.Data);

            string name = Seed("companies").Select(c => c.GetProperty("name").GetString()).First(n => !ServerHoldsNow(n));
            Login(_companyID, name);
            Assert.NotEmpty(Projects());
            Assert.True(ServerHolds(name));

            // The lookup failing (TianYanCha unreachable) refuses with the platform's answer.
            var offline = ServerFixture.HttpWith(ref gPublic.gHttpServerTYCUri, "http://127.0.0.1:9/tyc");
            offline.SetCompanyInfo(_companyID, _company);
            var task = new CTask(offline, gPublic.gLog, new CMailConfig(gPublic.gMailConfig));
            var failed = Run(EMessageType.ProjectsRequest, Tuple.Create(string.Empty, string.Empty), task);
            task.Dispose();
            Assert.Equal(0, failed.Status);
            Assert.Equal("投标信用查询失败，请检查填报的单位名称是否存在。", failed.Data);
        }

        // J14: a round's parts page by page; numbering runs on across pages and the total is the
        // round's.
        [Fact]
        public void ProjectParts_ArePaged()
        {
            var project = FirstProject();
            Tuple<int, List<CProjectPart>> Page(int n) => Ok<Tuple<int, List<CProjectPart>>>(Run(EMessageType.ProjectPartsRequest,
                Tuple.Create(new CProjectPage { Project = project, SearchParam = new CProjectPartPageParam { PageNum = n, PageSize = 1 } }, new List<CBiddingNode>())));
            var p1 = Page(1);
            var p2 = Page(2);
            Assert.Equal(Seed("parts").Count(x => x.GetProperty("sslc").GetString() == project.LunCID), p1.Item1);
            Assert.Equal("1", p1.Item2.Single().XuH);
            Assert.Equal("2", p2.Item2.Single().XuH);
            Assert.NotEqual(p1.Item2[0].ID, p2.Item2[0].ID);
        }

        // J15: adding parts fetches their current state with the round's version, and their file
        // slots.
        [Fact]
        public void AddingParts_GetsStateVersionAndSlots()
        {
            var project = FirstProject();
            var parts = Ok<Tuple<int, List<CProjectPart>>>(Run(EMessageType.ProjectPartsRequest,
                Tuple.Create(new CProjectPage { Project = project, SearchParam = new CProjectPartPageParam { PageNum = 1, PageSize = 20 } }, new List<CBiddingNode>()))).Item2;
            var state = Ok<Tuple<List<CProjectPart>, Dictionary<string, int>>>(Run(EMessageType.ProjectPartsSyncRequest, Tuple.Create(parts, true)));
            Assert.Equal(parts.Select(p => p.ID), state.Item1.Select(p => p.ID));
            Assert.True(state.Item2.ContainsKey(project.LunCID));

            var slots = Ok<Dictionary<string, List<CFileContent>>>(Run(EMessageType.ProjectFileContentRequest, parts.Select(p => p.ID).ToList()));
            Assert.Equal(parts.Select(p => p.ID), slots.Keys);
            Assert.All(slots, s => Assert.All(s.Value, c => Assert.Equal(s.Key, c.ZhaoBiaoWJID)));
        }

        // J16: refreshing my bids keeps the nodes of open rounds and drops those of unknown rounds.
        [Fact]
        public void RefreshingMyBids_SplitsOpenFromGone()
        {
            var project = FirstProject();
            var open = new CBiddingNode { ID = project.ID + "," + project.LunCID, PiCId = project.ID, Name = "open" };
            var gone = new CBiddingNode { ID = project.ID + ",no-such-round", PiCId = project.ID, Name = "gone" };
            var nodes = new List<CBiddingNode> { open, gone };
            var result = Ok<Tuple<List<CBiddingNode>, List<CBiddingNode>>>(Run(EMessageType.BiddingCheckRequest,
                Tuple.Create(nodes, new List<CProject> { project }, new List<CBiddingNode>())));
            Assert.Equal(new[] { open }, result.Item1);
            Assert.Equal(new[] { gone }, result.Item2);
        }

        // J18: bidders are added, set as default and deleted; deleting one that is gone is refused.
        [Fact]
        public void Bidders_AddDefaultDelete()
        {
            var first = new CBidder { Template = "甲", Legal = "张三", Contact = "李四", Phone = "123", EMail = "a@b.c", Address = "地址" };
            Assert.Equal(1, Run(EMessageType.BiddersSaveRequest, Tuple.Create("agent", "sn", first)).Status);
            Assert.Equal(1, Run(EMessageType.BiddersSaveRequest, Tuple.Create("agent", "sn", new CBidder { Template = "乙" })).Status);
            var bidders = Ok<List<CBidder>>(Run(EMessageType.BiddersRequest, null));
            Assert.Equal(new[] { "甲", "乙" }, bidders.Select(b => b.Template));
            Assert.Equal("张三", bidders[0].Legal);

            string second = bidders[1].ID;
            Assert.Equal(1, Run(EMessageType.BidderDefaultRequest, second).Status);
            Assert.Equal(1, Run(EMessageType.BidderDeleteRequest, second).Status);
            Assert.Equal(new[] { "甲" }, Ok<List<CBidder>>(Run(EMessageType.BiddersRequest, null)).Select(b => b.Template));
            Assert.Equal(0, Run(EMessageType.BidderDeleteRequest, second).Status);
        }

        // J19: the chosen files are copied into the cache under their MD5; a missing file stops the
        // save.
        [Fact]
        public void SavingChosenFiles_CopiesThemIntoTheCache()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cbft-cache-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            string source = dir + "a.pdf";
            File.WriteAllText(source, "bid file");
            CBiddingNode Node(CFileName file) => new CBiddingNode
            {
                ID = "p,b",
                Name = "node",
                FileContents = new List<CFileContent> { new CFileContent { ID = "c", Name = "content", FileNames = new List<CFileName> { file } } }
            };
            var saved = Ok<List<Tuple<CBiddingNode, CSaveFile>>>(Run(EMessageType.FileSaveRequest, Tuple.Create(dir + "cache" + Path.DirectorySeparatorChar, new List<CBiddingNode> { Node(new CFileName(source)) })));
            string md5 = saved.Single().Item2.FilesContent.Single().FilesMD5.Single().MD5;
            Assert.Equal("bid file", File.ReadAllText(dir + "cache" + Path.DirectorySeparatorChar + md5));

            Assert.Equal(0, Run(EMessageType.FileSaveRequest, Tuple.Create(dir + "cache" + Path.DirectorySeparatorChar, new List<CBiddingNode> { Node(new CFileName { Path = dir, Name = "missing.pdf" }) })).Status);
        }

        // J21: the decryption warning lists each decrypted package of the chosen parts under one
        // heading; the platform here holds a file uploaded to a part of a round now closed.
        [Fact]
        public void DecryptionWarning_ListsEachDecryptedPackageOnce()
        {
            var closed = Seed("projects").SelectMany(p => p.GetProperty("rounds").EnumerateArray())
                .Where(r => DateTime.Parse(r.GetProperty("zbEndDate").GetString()) < DateTime.Now).Select(r => r.GetProperty("turnId").GetString());
            var part = Seed("parts").First(x => closed.Contains(x.GetProperty("sslc").GetString()));
            string dir = Path.Combine(Path.GetTempPath(), "cbft-decrypted-" + Guid.NewGuid().ToString("N"));
            CloudBiddingServer.ServerHost.CopySeed(dir);
            File.WriteAllText(Path.Combine(dir, "state.json"), "{\"submissions\":[{\"gysId\":\"" + _companyID + "\",\"partId\":\"" + part.GetProperty("id").GetString()
                + "\",\"status\":\"uploaded\",\"files\":[{\"gmMd5\":\"0123456789abcdef0123456789abcdef\",\"status\":\"uploaded\"}]}]}");
            var host = CloudBiddingServer.ServerHost.Start(dir, ServerFixture.FreePort(), ServerFixture.FreePort());
            var platform = ServerFixture.HttpWith(ref gPublic.gHttpServerUri, host.BaseUri);
            platform.SetCompanyInfo(_companyID, _company);
            var task = new CTask(platform, gPublic.gLog, new CMailConfig(gPublic.gMailConfig));
            string warning;
            try
            {
                warning = Ok<string>(Run(EMessageType.JiaMTJRequest, new List<string> { part.GetProperty("id").GetString() }, task));
            }
            finally
            {
                task.Dispose();
                host.Stop();
                try { Directory.Delete(dir, true); } catch { }
            }
            Assert.Contains(part.GetProperty("ssfbaomc").GetString(), warning);
            Assert.Single(warning.Split(new[] { "项目包件解密情况如下" }, StringSplitOptions.None).Skip(1));
        }

        // J23: a registered file is withdrawn; withdrawing it again is refused with the server's reason.
        [Fact]
        public void Withdraw_RegisteredFile()
        {
            var project = FirstProject();
            var part = Ok<Tuple<int, List<CProjectPart>>>(Run(EMessageType.ProjectPartsRequest,
                Tuple.Create(new CProjectPage { Project = project, SearchParam = new CProjectPartPageParam { PageNum = 1, PageSize = 1 } }, new List<CBiddingNode>()))).Item2[0];
            var slot = Ok<Dictionary<string, List<CFileContent>>>(Run(EMessageType.ProjectFileContentRequest, new List<string> { part.ID }))[part.ID][0];
            var register = new CTouMChSh
            {
                Addr = "/tender/file_info",
                Data = new { gysId = _companyID, bbwjxxID = part.ID, bbwjscxx = new[] { new { bbwjscxxID = slot.ID, wjxx = new[] { new { id = "f1", ysmd5 = "0123456789abcdef0123456789abcdef" } } } } }
            };
            Assert.Equal(1, Run(EMessageType.TouMChShRequest, register).Status);

            string entry = part.ID + "," + part.WenJLXID;
            var undone = Ok<Tuple<string, List<string>>>(Run(EMessageType.FileUndoRequest, new List<string> { entry }));
            Assert.Null(undone.Item1);
            Assert.Equal(new[] { entry }, undone.Item2);
            Assert.NotNull(Ok<Tuple<string, List<string>>>(Run(EMessageType.FileUndoRequest, new List<string> { entry })).Item1);
        }

        // J25: statistics, upload records, process documents and progress answer from the server.
        [Fact]
        public void StatisticsRecordsProcessAndProgress()
        {
            var project = FirstProject();
            Ok<List<TBTJ>>(Run(EMessageType.FileTBTJRequest, project.LunCID));
            var records = Ok<Tuple<string, List<CTouBCG>>>(Run(EMessageType.TouBChGRequest, Tuple.Create(project.LunCID, "records")));
            Assert.Equal("records", records.Item1);
            Assert.NotEmpty(Ok<List<TBZL>>(Run(EMessageType.TouBZLRequest, new CTouBZLChXTJ())));
            Ok<List<TBQK>>(Run(EMessageType.TouBQKRequest, new CTouBQKChXTJ { turnId = project.LunCID }));
        }

        // J27: invoicing details are read (prefilled with the company name), saved, and read back.
        [Fact]
        public void InvoicingDetails_ReadSaveReadBack()
        {
            var first = Ok<TYKPXX>(Run(EMessageType.TianYKPXXRequest, null));
            Assert.Equal(_company, first.dwName);
            first.nshrshbh = "91310000TEST";
            first.gsdh = "021-1234";
            Assert.Equal(1, Run(EMessageType.TianYKPXXSaveRequest, first).Status);
            var again = Ok<TYKPXX>(Run(EMessageType.TianYKPXXRequest, null));
            Assert.Equal(("91310000TEST", "021-1234"), (again.nshrshbh, again.gsdh));
        }
    }
}
