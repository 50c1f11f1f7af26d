/*
 * Tests of the invoice register jobs, driven through the client's own request dispatcher against
 * the fake server's invoice service. Each test instance sets the global company to a name with a
 * random suffix. The register is read back filtered by that name, so tests sharing one database
 * see only their own rows. Import tests build small xlsx sheets in the temp folder with NPOI, send
 * them as import messages, and check the stored rows and the returned list. Verification tests
 * send single or batch checks and then read the register, the fake server's state file or the
 * client's answer cache. InvoiceSeed reads the invoices the service knows from seed.json, so the
 * expected values always match the fake service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CloudBiddingFileTool;
using CloudBiddingFileTool.Class;
using CloudBiddingFileTool.Class.HttpEntitys;
using NPOI.XSSF.UserModel;
using Xunit;

namespace CloudBiddingFileTool.Tests
{
    /// <summary>
    /// The contract and invoice register jobs: J29 import (JGH_FileOpenTempHeTExtendRequest →
    /// SubmitImportTempHeT → ImportFaPData) and J30 verification (JGH_FP_Check → SubmitIdentifyFile →
    /// HandleFaPXXAsync), through CHttp.RequestAsync as CTask calls it, against the invoice service
    /// of the server replacement.
    /// </summary>
    [Collection("Server")]
    public sealed class InvoiceTests : IDisposable
    {
        /// <summary>
        /// Header names in the same order Row writes its values; index 7 is FaPHM, which the
        /// missing-column test removes from both.
        /// </summary>
        static readonly string[] Columns = { "XuH", "HetName", "GongYSh", "JiaF", "YiF", "HetQdrq", "FaPDM", "FaPHM", "KaiPRQ", "FaPJE", "XiaoYM" };
        readonly ServerFixture _server;
        /// <summary>
        /// The random eight-character suffix makes the company unique per test instance, and
        /// Register filters on it.
        /// </summary>
        readonly string _company = "发票测试公司" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly List<string> _files = new List<string>();

        public InvoiceTests(ServerFixture server)
        {
            _server = server;
            // xUnit builds a new instance per test, so the global company and the HTTP company
            // info are replaced before every test.
            gPublic.gCompany = new CProvider { ID = "inv-" + _company, Name = _company };
            gPublic.gTask.Http.SetCompanyInfo(gPublic.gCompany.ID, _company);
            // frmMain_Load creates the register's tables the same way.
            DbHelper.DB.CodeFirst.InitTables<HeTFaPXX, FapInfos>();
        }

        public void Dispose()
        {
            // Deletion errors are swallowed so cleanup never fails a test.
            foreach (var f in _files) try { File.Delete(f); } catch { }
        }

        /// <summary>
        /// Contract fields are fixed per XuH; the last five values come from the invoice, as
        /// strings.
        /// </summary>
        static string[] Row(string xuh, InvoiceSeed.Invoice inv) =>
            new[] { xuh, "合同" + xuh, "供应商", "甲方单位", "乙方单位", "20230101", inv.Code, inv.Number, inv.Date, inv.Amount, inv.CheckCode };

        string Workbook(string[] header, params string[][] rows)
        {
            // Every workbook gets its own random name and is recorded so Dispose removes it.
            string file = Path.Combine(Path.GetTempPath(), "cbft-import-" + Guid.NewGuid().ToString("N") + ".xlsx");
            _files.Add(file);
            using (var wb = new XSSFWorkbook())
            {
                var sheet = wb.CreateSheet("Sheet1");
                // The header becomes sheet row 0 and data rows follow from row 1; every cell is
                // written as text, amounts and dates included.
                var all = new[] { header }.Concat(rows).ToArray();
                for (int r = 0; r < all.Length; r++)
                {
                    var row = sheet.CreateRow(r);
                    for (int c = 0; c < all[r].Length; c++) row.CreateCell(c).SetCellValue(all[r][c]);
                }
                using (var fs = File.Create(file)) wb.Write(fs);
            }
            return file;
        }

        static CTaskData Run(CHttp http, EMessageType type, object data)
        {
            // Each request gets a fresh cancellation source; ServerFixture.Await bounds the wait
            // and is given the message to report when nothing comes back.
            var request = new CRequest { MessageType = type, MessageData = data, CancellationTokenSource = new System.Threading.CancellationTokenSource() };
            return ServerFixture.Await(http.RequestAsync(request, null), 60, type + " got no answer");
        }

        /// <summary>
        /// The tuple repeats the message type and passes a null chapter and a null loading form;
        /// the file path is the only real input.
        /// </summary>
        CTaskData Import(string file) =>
            Run(gPublic.gTask.Http, EMessageType.JGH_FileOpenTempHeTExtendRequest,
                Tuple.Create(EMessageType.JGH_FileOpenTempHeTExtendRequest, (CJGHTYChapter)null, file, (FrmLoading)null));

        List<HeTFaPXX> Register() => DbHelper.DB.Queryable<HeTFaPXX>().Where(z => z.CompanyName == _company).ToList();

        /// <summary>
        /// Contract fields are constant; only the invoice fields vary between calls.
        /// </summary>
        static HeTFaPXX Invoice(InvoiceSeed.Invoice inv) => new HeTFaPXX
        {
            XuH = "1", HetName = "合同", GongYSh = "供应商", JiaF = "甲方", YiF = "乙方", HetQdrq = "20230101",
            FaPDM = inv.Code, FaPHM = inv.Number, KaiPRQ = inv.Date, FaPJE = inv.Amount, XiaoYM = inv.CheckCode
        };

        [Fact]
        public void ImportGoodSheetVerifiesAndStoresRows()
        {
            var known = InvoiceSeed.Known(_server);
            string file = Workbook(Columns, Row("1", known[0]), Row("2", known[1]), Row("3", InvoiceSeed.Unknown));

            var result = Import(file);

            Assert.True(result.Status == 1, result.Data as string);
            var rows = Register();
            Assert.Equal(3, rows.Count);
            // The check ID stored on every row must equal the hash Commons.MakeFaPCShMD5 computes
            // from that row.
            Assert.All(rows, r => Assert.Equal(Commons.MakeFaPCShMD5(r), r.ChouXID));
            // XuH values are single digits, so the string order is 1, 2, 3: the two seeded
            // invoices pass ("1") and the unknown one fails ("0").
            Assert.Equal(new[] { "1", "1", "0" }, rows.OrderBy(r => r.XuH).Select(r => r.FapState));
            var imported = (List<HeTFaPXX>)result.Data;
            Assert.NotNull(imported.Single(r => r.XuH == "1").FapInfo.FapInfo);
            Assert.NotNull(imported.Single(r => r.XuH == "2").FapInfo.FapInfo);
            Assert.Null(imported.Single(r => r.XuH == "3").FapInfo.FapInfo);
        }

        [Fact]
        public void ImportRefusesSheetWithMissingColumn()
        {
            var known = InvoiceSeed.Known(_server);
            // Dropping index 7 from the data row keeps ten values under the ten remaining headers.
            string file = Workbook(Columns.Where(c => c != "FaPHM").ToArray(), Row("1", known[0]).Where((v, i) => i != 7).ToArray());

            var result = Import(file);

            Assert.Equal(0, result.Status);
            Assert.Contains("FaPHM", (string)result.Data);
            Assert.Empty(Register());

            // A header with a prefix before the name is not the column either.
            var prefixed = Import(Workbook(Columns.Select(c => c == "FaPHM" ? "1.FaPHM" : c).ToArray(), Row("1", known[0])));
            Assert.Equal(0, prefixed.Status);
            // The prefixed header must give exactly the same error text as the missing column.
            Assert.Equal(result.Data, prefixed.Data);
            Assert.Empty(Register());
        }

        [Fact]
        public void ImportRefusesDuplicates()
        {
            var known = InvoiceSeed.Known(_server);
            // The first import stores XuH 1 with known[0], so a later row with that invoice counts
            // as already imported.
            Assert.Equal(1, Import(Workbook(Columns, Row("1", known[0]))).Status);

            // Row 2 is stored already, rows 3 and 4 repeat one invoice number within the file.
            var result = Import(Workbook(Columns, Row("2", known[0]), Row("3", known[1]), Row("4", known[1])));

            Assert.Equal(0, result.Status);
            // The error lists the XuH values: in-file repeats together, already stored rows
            // separately.
            Assert.Contains("3,4（文件内重复）", (string)result.Data);
            Assert.Contains("2（已导入）", (string)result.Data);
            // One duplicate refuses the whole file: none of rows 2 to 4 is stored.
            Assert.Single(Register());
        }

        // A re-import is refused when the amount is not written with two decimals ("10000"): the
        // key compared is made from the amount as stored ("10000.00").
        [Fact]
        public void ImportRefusesReimportOfAmountWithoutDecimals()
        {
            var known = InvoiceSeed.Known(_server)[0];
            // "0.##" drops trailing zeros, e.g. 10000.00 becomes "10000" and 12.50 becomes "12.5".
            string file = Workbook(Columns, Row("1", known.With(decimal.Parse(known.Amount).ToString("0.##"))));
            // The first import must succeed so the second one meets a stored row.
            Assert.Equal(1, Import(file).Status);

            var result = Import(file);

            Assert.Equal(0, result.Status);
            Assert.Contains("1（已导入）", (string)result.Data);
            Assert.Single(Register());
        }

        [Fact]
        public void VerifyPassingAndFailingInvoice()
        {
            var known = InvoiceSeed.Known(_server)[0];

            var passed = (HeTFaPXX)Run(gPublic.gTask.Http, EMessageType.JGH_FP_Check, Invoice(known)).Data;
            // Only the amount differs, so one key element no longer matches the service's record.
            var wrong = known.With(amount: "1.00");
            var failed = (HeTFaPXX)Run(gPublic.gTask.Http, EMessageType.JGH_FP_Check, Invoice(wrong)).Data;

            Assert.Equal("fapinfo", passed.Type);
            Assert.Contains(known.Number, (string)passed.FapInfo.FapInfo);
            // The fake server's state.json must contain the passed invoice's number after the
            // check.
            Assert.Contains(known.Number, File.ReadAllText(Path.Combine(_server.DataDir, "state.json"))); // reported to /UploadPriceFile
            Assert.Equal(Commons.MakeFaPCShMD5(passed), passed.ChouXID);
            Assert.Equal("fapinfo", failed.Type);
            Assert.Null(failed.FapInfo.FapInfo);
            Assert.Equal("发票校验码不正确、关键要素不匹配、非通行发票", failed.Title); // the service's own message
        }

        [Fact]
        public void BatchVerificationWritesResultsIntoRegister()
        {
            var known = InvoiceSeed.Known(_server)[0];
            // Two rows saved in the register without a check, as the register's own save does.
            var saved = new List<HeTFaPXX> { Invoice(known), Invoice(InvoiceSeed.Unknown) };
            saved[1].XuH = "2";
            // An empty FapInfos is attached so the insert writes a child row for each register
            // row.
            foreach (var r in saved) { r.CompanyName = _company; r.FapInfo = new FapInfos(); }
            // InsertNav with Include writes the register rows together with their FapInfos
            // children.
            DbHelper.DB.InsertNav(saved).Include(z => z.FapInfo).ExecuteCommand();

            var page = Register(); // the page sends back the rows it lists
            var result = Run(gPublic.gTask.Http, EMessageType.JGH_FP_CheckList, Tuple.Create(page, (FrmLoading)null));

            Assert.Equal(1, result.Status);
            var rows = Register().OrderBy(r => r.XuH).ToList();
            Assert.Equal(new[] { "1", "0" }, rows.Select(r => r.FapState));
            // A failed row stores its extra JSON with FapInfo set to null.
            Assert.Contains("\"FapInfo\":null", rows[1].FapExtendParamJson);
            // The child row is looked up by the register row's ID.
            Assert.Contains(known.Number, (string)DbHelper.DB.Queryable<FapInfos>().Where(f => f.ID == rows[0].ID).First().FapInfo);

            // After a restart (empty answer cache) the page sends the listed rows back with their type and
            // check ID, as imported rows carry them: a saved pass stays a pass.
            var cache = (System.Collections.IDictionary)typeof(Commons).GetField("__s_fp_check_result_dic", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            lock (cache) cache.Clear();
            var listed = Register();
            // State and extra JSON are cleared, so the second batch run must write them again.
            foreach (var r in listed) { r.Type = "fapinfo"; r.ChouXID = Commons.MakeFaPCShMD5(r); r.FapState = r.FapExtendParamJson = null; } // the list reply has no state
            Run(gPublic.gTask.Http, EMessageType.JGH_FP_CheckList, Tuple.Create(listed, (FrmLoading)null));
            // With the cache empty, the seeded invoice still ends as "1" and the unknown one as
            // "0".
            Assert.Equal(new[] { "1", "0" }, Register().OrderBy(r => r.XuH).Select(r => r.FapState));
        }

        [Fact]
        public void VerifiedInvoiceIsAnsweredFromCache()
        {
            var known = InvoiceSeed.Known(_server)[1];
            // The first check goes to the reachable service and leaves its answer cached.
            var first = (HeTFaPXX)Run(gPublic.gTask.Http, EMessageType.JGH_FP_Check, Invoice(known)).Data;
            Assert.NotNull(first.FapInfo.FapInfo);

            // A client whose invoice service is unreachable still answers the same invoice.
            var offline = ServerFixture.HttpWith(ref gPublic.gHttpServerJGHFPUri, "http://127.0.0.1:9/fp");
            offline.SetCompanyInfo(gPublic.gCompany.ID, _company);
            // The only way this client can get an answer is from the cache filled by the first
            // call.
            var again = (HeTFaPXX)Run(offline, EMessageType.JGH_FP_Check, Invoice(known)).Data;

            Assert.Equal(first.FapInfo.FapInfo, again.FapInfo.FapInfo);
            Assert.Equal(first.Title, again.Title);
        }
    }

    /// <summary>
    /// The invoices the invoice service of the server replacement knows (seed.json "invoices"), as
    /// the register writes them: dates yyyyMMdd, the last six digits of the check code.
    /// </summary>
    static class InvoiceSeed
    {
        /// <summary>
        /// Field values are kept exactly as the sheet cells hold them.
        /// </summary>
        public sealed class Invoice
        {
            public string Code, Number, Date, Amount, CheckCode;
            /// <summary>
            /// Copies every field but the amount, which is replaced by the given string.
            /// </summary>
            public Invoice With(string amount) => new Invoice { Code = Code, Number = Number, Date = Date, Amount = amount, CheckCode = CheckCode };
        }

        /// <summary>
        /// A fixed invoice that these tests expect the service to reject.
        /// </summary>
        public static readonly Invoice Unknown = new Invoice { Code = "011002100111", Number = "99999999", Date = "20260101", Amount = "1.00", CheckCode = "123456" };

        public static List<Invoice> Known(ServerFixture server)
        {
            using (var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(server.DataDir, "seed.json"))))
            {
                return doc.RootElement.GetProperty("invoices").EnumerateArray().Select(i =>
                {
                    // A missing check code becomes an empty string, which is kept whole below.
                    string check = i.GetProperty("checkCode").GetString() ?? "";
                    return new Invoice
                    {
                        Code = i.GetProperty("invoiceCode").GetString() ?? "",
                        Number = i.GetProperty("invoiceNo").GetString(),
                        Date = new string(i.GetProperty("invoiceDate").GetString().Where(char.IsDigit).ToArray()),
                        Amount = i.GetProperty("invoiceAmount").GetString(),
                        CheckCode = check.Length > 6 ? check.Substring(check.Length - 6) : check
                    };
                }).ToList();
            }
        }
    }
}
