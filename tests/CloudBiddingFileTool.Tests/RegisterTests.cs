/*
 * Drives the main window's contract and invoice register through reflection. Each test instance
 * points DbHelper.DB at a SQLite file in its own temp folder and a key file named by
 * CBFT_UKEY_FILE, and Dispose puts both back and deletes the folders. Send invokes the non-public
 * WebJsonReceived handler with a msg_type/msg_data message, pumps the UI thread until a new reply
 * of that type shows in the log control, and returns that reply. Save and List build the two
 * message bodies, and Rows reads back this run's rows. Old gives the upgrade test a narrower table
 * to create before the window opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Windows.Forms;
using CloudBiddingFileTool;
using CloudBiddingFileTool.Class;
using CloudBiddingFileTool.Class.HttpEntitys;
using SqlSugar;
using Xunit;

namespace CloudBiddingFileTool.Tests
{
    /// <summary>
    /// The contract and invoice register (J28) and its schema upgrade (J32) as the main window runs
    /// them: page messages into frmMain.WebJsonReceived, replies read from the WebView2 stand-in's log,
    /// rows read from a database file in a temp folder.
    /// </summary>
    [Collection("Server")]
    public sealed class RegisterTests : IDisposable
    {
        /// <summary>
        /// Lets reflection reach the non-public WebJsonReceived and LoadLocalData methods and the
        /// webView field.
        /// </summary>
        const BindingFlags F = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        /// <summary>
        /// A fresh folder per test instance, so the database and key files of one test are not seen
        /// by another.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "cbft-register-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The random suffix keeps this run's company distinct, so Rows and the Data folder deleted
        /// in Dispose cover only what this run made.
        /// </summary>
        readonly string _company = "登记测试公司" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Read before the constructor replaces DbHelper.DB, so Dispose can hand the program's own
        /// client back to later tests.
        /// </summary>
        readonly SqlSugarClient _appDb = DbHelper.DB;
        /// <summary>
        /// The earlier value of the variable, put back in Dispose; when it was null, setting null
        /// removes the variable again.
        /// </summary>
        readonly string _key = Environment.GetEnvironmentVariable("CBFT_UKEY_FILE");

        /// <summary>
        /// xUnit passes the shared fixture of the "Server" collection, which has already started
        /// the server and set gPublic's server settings.
        /// </summary>
        public RegisterTests(ServerFixture server)
        {
            // Must exist before SQLite creates HeTFaP.db and before key.json is written into it.
            Directory.CreateDirectory(_dir);
            // The program's client, on a database file of this test.
            DbHelper.DB = new SqlSugarClient(new ConnectionConfig
            {
                IsAutoCloseConnection = true,
                DbType = SqlSugar.DbType.Sqlite,
                ConnectionString = "Data Source=" + Path.Combine(_dir, "HeTFaP.db"),
                LanguageType = LanguageType.Default
            }, db => { });
            // gAgent.Name becomes a folder in the bidding path the first test builds; gCompany.ID
            // equals the CompanyCode in key.json.
            gPublic.gAgent = new CAgent { ID = "A1", Name = "登记服务厅" };
            gPublic.gCompany = new CProvider { ID = "91110000REGISTER01", Name = _company };
            gPublic.gTask.Http.SetCompanyInfo(gPublic.gCompany.ID, _company);
            // The plugged USB key names the company whose rows the register holds.
            File.WriteAllText(Path.Combine(_dir, "key.json"), "{\"CompanyName\":\"" + _company + "\",\"CompanyCode\":\"91110000REGISTER01\",\"PIN\":\"1234\",\"SubjectName\":\"" + _company + "\",\"CertAlg\":\"SM2\"}");
            // Set only after the file is written, so the window reads a complete key when it
            // opens.
            Environment.SetEnvironmentVariable("CBFT_UKEY_FILE", Path.Combine(_dir, "key.json"));
        }

        /// <summary>
        /// Runs after each test, because xUnit makes a new instance for every test.
        /// </summary>
        public void Dispose()
        {
            DbHelper.DB = _appDb;
            Environment.SetEnvironmentVariable("CBFT_UKEY_FILE", _key);
            // Cleanup errors are swallowed, for example a file still open, so they cannot fail a
            // test.
            try { Directory.Delete(_dir, true); } catch { }
            // The per-company Data folder under the app path, which the first test fills with
            // bidding.json.
            try { Directory.Delete(Path.Combine(My.General.CPublic.GetAppPath(), "Data", _company), true); } catch { }
        }

        /// <summary>The table as an earlier version of the program made it.</summary>
        static class Old
        {
            public class HeTFaPXX
            {
                /// <summary>
                /// Identity key: AddOld leaves ID at 0 and SQLite assigns it.
                /// </summary>
                [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
                public int ID { get; set; }
                /// <summary>
                /// AddOld leaves this null, the state the upgrade is expected to fill with the
                /// company.
                /// </summary>
                [SugarColumn(IsNullable = true)]
                public string CompanyName { get; set; }
                [SugarColumn(IsNullable = true)]
                public string HetName { get; set; }
            }
        }

        /// <summary>
        /// Writes through the old shape, so it works both before and after the upgrade adds
        /// columns; CompanyName stays null.
        /// </summary>
        static void AddOld(string name) =>
            DbHelper.DB.InsertNav(new List<Old.HeTFaPXX> { new Old.HeTFaPXX { HetName = name } }).ExecuteCommand();

        /// <summary>
        /// Show plus one DoEvents lets the form's start-up work run, which the upgrade test relies
        /// on.
        /// </summary>
        static frmMain Open()
        {
            var form = new frmMain();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Counting first means a reply left by an earlier message of the same type is not taken as
        /// the new one: the reply at index before is the first that arrived after this call. Pump's
        /// result is not checked, so with no reply within 10 seconds the list indexer throws.
        /// </summary>
        static JsonElement Send(frmMain form, string type, string data)
        {
            int before = Replies(form, type).Count;
            // msg_data is spliced in as raw text, so data must already be a JSON value.
            form.GetType().GetMethod("WebJsonReceived", F).Invoke(form, new object[] { JsonDocument.Parse("{\"msg_type\":\"" + type + "\",\"msg_data\":" + data + "}").RootElement });
            ServerFixture.Pump(() => Replies(form, type).Count > before, 10);
            return Replies(form, type)[before];
        }

        /// <summary>
        /// Keeps log lines starting with "&lt; {", parses the JSON after the two-character prefix
        /// and filters by msg_type; other lines are ignored.
        /// </summary>
        static List<JsonElement> Replies(frmMain form, string type) =>
            ((Control)form.GetType().GetField("webView", F).GetValue(form)).Controls["log"].Text
                .Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Where(l => l.StartsWith("< {"))
                .Select(l => JsonDocument.Parse(l.Substring(2)).RootElement)
                .Where(e => e.GetProperty("msg_type").GetString() == type)
                .ToList();

        /// <summary>A save message: the page sends the type as JSON text and the rows as a JSON string.</summary>
        static string Save(string type, object rows) =>
            "{\"bzlx\":\"\",\"chapter\":{\"type\":" + JsonSerializer.Serialize("\"" + type + "\"")
            + ",\"content\":" + JsonSerializer.Serialize(JsonSerializer.Serialize(rows)) + "}}";

        /// <summary>
        /// The filter object is serialized twice, so content is a JSON string holding JSON, as in
        /// Save; pageNum starts at 1 in these tests.
        /// </summary>
        static string List(string htName, int pageNum, int pageSize) =>
            "{\"bzlx\":\"\",\"chapter\":{\"content\":" + JsonSerializer.Serialize(JsonSerializer.Serialize(new { htName }))
            + ",\"page\":{\"pageNum\":" + pageNum + ",\"pageSize\":" + pageSize + "}}}";

        /// <summary>
        /// Appends msg_info when present, so a failed assertion shows the reply's message next to
        /// "error".
        /// </summary>
        static string Result(JsonElement reply) =>
            reply.GetProperty("msg_result").GetString() + (reply.TryGetProperty("msg_info", out var info) ? ": " + info.GetString() : "");

        /// <summary>
        /// Only rows stamped with this run's company; rows whose CompanyName is null are left out,
        /// which the upgrade test relies on.
        /// </summary>
        List<HeTFaPXX> Rows() => DbHelper.DB.Queryable<HeTFaPXX>().Where(o => o.CompanyName == _company).ToList();

        /// <summary>
        /// Add contracts with their invoice info, list them with a filter page by page, update one
        /// that a bid node uses (the node in bidding.json follows), refuse to delete it, delete another.
        /// </summary>
        [Fact]
        public void Register_AddListUpdateDelete()
        {
            var form = Open();
            try
            {
                // Three new rows without id; only the first carries FapInfo, whose fapinfo text
                // the list reply is expected to return unchanged.
                var add = Send(form, "jghtyfilesavechapter_request", Save("合同", new object[]
                {
                    new { htName = "施工合同甲", guid = "G-A", FaPHM = "1001", FapInfo = new { fapinfo = "{\"je\":\"100.00\"}" } },
                    new { htName = "施工合同乙", guid = "G-B", FaPHM = "1002" },
                    new { htName = "监理协议", guid = "G-C", FaPHM = "1003" }
                }));
                Assert.Equal("success", Result(add));
                Assert.Equal(3, Rows().Count);

                // The filter matches two of the three names, and page size 1 puts one match on
                // each page, so page one reports page_count 2.
                var page1 = Send(form, "jghtyfilechapter_request", List("施工合同", 1, 1));
                var page2 = Send(form, "jghtyfilechapter_request", List("施工合同", 2, 1));
                Assert.Equal(2, page1.GetProperty("page_count").GetInt32());
                var listed = page1.GetProperty("msg_data").EnumerateArray().Concat(page2.GetProperty("msg_data").EnumerateArray()).ToList();
                // Sorted because only which names come back is asserted, not their order across
                // pages.
                Assert.Equal(new[] { "施工合同乙", "施工合同甲" }, listed.Select(r => r.GetProperty("htName").GetString()).OrderBy(s => s));
                var a = listed.Single(r => r.GetProperty("guid").GetString() == "G-A");
                Assert.Equal("{\"je\":\"100.00\"}", a.GetProperty("fapinfo").GetString());
                // IDs are assigned by the database, so later steps read them from the list instead
                // of assuming values.
                int idA = a.GetProperty("id").GetInt32();
                int idB = listed.Single(r => r.GetProperty("guid").GetString() == "G-B").GetProperty("id").GetInt32();

                // A bid tree whose invoice slot holds contract A.
                string bidding = Path.Combine(My.General.CPublic.GetAppPath(), "Data", _company, gPublic.gAgent.Name, "Bidding");
                Directory.CreateDirectory(bidding);
                // A tree of levels 1 to 4 whose level-4 node lists contract A in its fapxx array
                // by id, guid and name.
                File.WriteAllText(Path.Combine(bidding, "bidding.json"),
                    "[{\"id\":\"PC1,LC1\",\"label\":\"项目一\",\"level\":1,\"children\":[{\"id\":\"B1\",\"label\":\"标段一\",\"level\":2,\"children\":["
                    + "{\"id\":\"K1\",\"label\":\"包一\",\"level\":3,\"children\":[{\"id\":\"W1,T1\",\"label\":\"合同发票\",\"level\":4,\"children\":[],"
                    + "\"fapxx\":[{\"id\":" + idA + ",\"guid\":\"G-A\",\"htName\":\"施工合同甲\"}]}]}]}]}]");
                // Makes the window read the tree just written before the update is sent.
                typeof(frmMain).GetMethod("LoadLocalData", F).Invoke(form, null);

                // With id set, the test expects row A changed in place: new name and FaPHM in
                // HeTFaPXX, and the new fapinfo in FapInfos under the same ID.
                var update = Send(form, "jghtyfilesavechapter_request", Save("合同发票", new[]
                {
                    new { id = idA, htName = "施工合同甲（补充）", guid = "G-A", FaPHM = "2001", FapInfo = new { fapinfo = "{\"je\":\"200.00\"}" } }
                }));
                Assert.Equal("success", update.GetProperty("msg_result").GetString());
                var rowA = Rows().Single(r => r.ID == idA);
                Assert.Equal(("施工合同甲（补充）", "2001"), (rowA.HetName, rowA.FaPHM));
                Assert.Equal("{\"je\":\"200.00\"}", DbHelper.DB.Queryable<FapInfos>().Where(f => f.ID == idA).First().FapInfo);
                var tree = JsonSerializer.Deserialize<List<CBiddingNode>>(File.ReadAllText(Path.Combine(bidding, "bidding.json")));
                // The node's copy of contract A in bidding.json is expected to carry the new name
                // after the update.
                Assert.Equal("施工合同甲（补充）", tree[0].Children[0].Children[0].Children[0].FaPXXs[0].HetName);

                // A delete request for contract A, which the tree's node still lists; the test
                // expects an error reply and the row kept.
                var refused = Send(form, "jghtyfilesavechapter_request", Save("保函", new[] { new { id = idA, guid = "G-A" } }));
                Assert.Equal("error", refused.GetProperty("msg_result").GetString());
                Assert.Contains(Rows(), r => r.ID == idA);

                // A delete request for contract B, which no node lists; it succeeds and rows A and
                // C remain.
                var deleted = Send(form, "jghtyfilesavechapter_request", Save("保函发票", new[] { new { id = idB, guid = "G-B" } }));
                Assert.Equal("success", Result(deleted));
                Assert.DoesNotContain(Rows(), r => r.ID == idB);
                Assert.Equal(2, Rows().Count);
            }
            finally
            {
                form.Dispose();
            }
        }

        /// <summary>
        /// A table from an earlier version gets the new columns and its rows the company on the first
        /// start; later starts leave the table alone.
        /// </summary>
        [Fact]
        public void SchemaUpgrade_RunsOnce()
        {
            // Creates HeTFaPXX in the old three-column shape, plus FapInfos, on this test's empty
            // database.
            DbHelper.DB.CodeFirst.InitTables<Old.HeTFaPXX, FapInfos>();
            AddOld("旧合同");
            // The check names a column by its whole name: "Name" is only part of CompanyName and HetName.
            Assert.False(Commons.CheckColumnExists(DbHelper.DB, nameof(HeTFaPXX), "Name"));

            // Opening the window is expected to add FapState and FapExtendParamJson and to stamp
            // the old row's null CompanyName with this company, which is why Rows finds it.
            Open().Dispose();
            var columns = DbHelper.DB.DbMaintenance.GetColumnInfosByTableName(nameof(HeTFaPXX), false).Select(c => c.DbColumnName).ToList();
            Assert.Contains(nameof(HeTFaPXX.FapState), columns);
            Assert.Contains(nameof(HeTFaPXX.FapExtendParamJson), columns);
            Assert.Equal(new[] { "旧合同" }, Rows().Select(r => r.HetName));

            // A second null-company row added after the upgrade. The next start leaves the table
            // alone, so this row stays unstamped and Rows still lists only the first.
            AddOld("无公司合同");
            Open().Dispose();
            Assert.Equal(new[] { "旧合同" }, Rows().Select(r => r.HetName));
            Assert.Null(DbHelper.DB.Queryable<HeTFaPXX>().Where(o => o.HetName == "无公司合同").First().CompanyName);
        }
    }
}
