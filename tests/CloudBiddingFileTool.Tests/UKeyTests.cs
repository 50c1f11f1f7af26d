/*
 * Tests the USB-key checks against a key simulated as a JSON file in the temp folder. The
 * constructor writes the key file, points CBFT_UKEY_FILE at it, sets gCompany to the key's company
 * and records every OnPlugChanged report in _events. Each test calls Refresh before checking,
 * since Info is null until then. Dispose puts back the variable and gCompany and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CloudBiddingFileTool;
using CloudBiddingFileTool.Class;
using Xunit;

namespace CloudBiddingFileTool.Tests
{
    /// <summary>
    /// The USB-key job as the windows run it: Shown calls Refresh, ukey_request answers with
    /// gUKey.Info, guarded requests call CheckCompany(gCompany), ukeypin_request calls ChecKeyPin.
    /// The plugged key is the JSON file named by CBFT_UKEY_FILE.
    /// </summary>
    public sealed class UKeyTests : IDisposable
    {
        const string Company = "测试投标有限公司";
        const string CreditCode = "91110000TEST00001X";
        const string Pin = "123456";

        /// <summary>
        /// A fresh GUID per instance gives each test its own key file.
        /// </summary>
        readonly string _keyFile = Path.Combine(Path.GetTempPath(), "cbft-ukey-" + Guid.NewGuid().ToString("N") + ".json");
        /// <summary>
        /// Saved so Dispose can restore process-wide state that other test classes read.
        /// </summary>
        readonly string _oldKeyVariable = Environment.GetEnvironmentVariable("CBFT_UKEY_FILE");
        readonly CProvider _oldCompany = gPublic.gCompany;
        readonly CUKey _ukey;
        readonly List<CUKeyInfo> _events = new List<CUKeyInfo>();

        public UKeyTests()
        {
            PlugKey();
            Environment.SetEnvironmentVariable("CBFT_UKEY_FILE", _keyFile);
            if (gPublic.gLog == null) gPublic.gLog = new CLog();
            // Matches the key's CompanyName and CompanyCode, so CheckCompany passes while the key
            // is plugged.
            gPublic.gCompany = new CProvider { ID = CreditCode, Name = Company };
            _ukey = new CUKey(gPublic.gLog);
            // Tests check both how many reports came and the last one, which is null after a pull.
            _ukey.OnPlugChanged += (sender, info) => _events.Add(info);
        }

        void PlugKey()
        {
            // Built by concatenation; none of the values holds quotes or backslashes, so no
            // escaping is needed.
            File.WriteAllText(_keyFile, "{\"CompanyName\":\"" + Company + "\",\"CompanyCode\":\"" + CreditCode + "\",\"PIN\":\"" + Pin
                + "\",\"SubjectName\":\"CN=" + Company + "\",\"CertAlg\":\"SM2\"}");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CBFT_UKEY_FILE", _oldKeyVariable);
            gPublic.gCompany = _oldCompany;
            _ukey.Dispose();
            // Errors are ignored so the rest of the teardown is not skipped.
            try { File.Delete(_keyFile); } catch { }
        }

        [Fact]
        public void PluggedKeyIsReadAndRightPinPasses()
        {
            _ukey.Refresh();

            // One Refresh with a key plugged gives exactly one report.
            var info = Assert.Single(_events);
            Assert.Same(_ukey.Info, info);
            Assert.Equal(Company, info.Company.CompanyName);
            Assert.Equal(CreditCode, info.Company.CompanyID);
            Assert.Contains(Company, CMessage.MakeUKeyRequestCompanyJson(_ukey.Info));
            Assert.True(_ukey.CheckCompany(gPublic.gCompany, out string err), err);
            Assert.True(_ukey.ChecKeyPin(Pin));
        }

        [Fact]
        public void WrongPinIsRefused()
        {
            _ukey.Refresh();

            Assert.False(_ukey.ChecKeyPin("654321"));
            // A blank PIN is refused as well as a different one.
            Assert.False(_ukey.ChecKeyPin(" "));
        }

        [Fact]
        public void NoKeyOrPulledKeyFailsTheCheck()
        {
            File.Delete(_keyFile);
            _ukey.Refresh();
            Assert.Null(_ukey.Info);
            // Refresh with no key and nothing plugged before reports nothing.
            Assert.Empty(_events);

            PlugKey();
            _ukey.Refresh();
            Assert.NotNull(_ukey.Info);

            // Pulling the key: the next guarded request fails, clears Info and tells the windows.
            File.Delete(_keyFile);
            Assert.False(_ukey.CheckCompany(gPublic.gCompany, out string err));
            Assert.False(string.IsNullOrEmpty(err));
            Assert.Null(_ukey.Info);
            Assert.Null(_events[_events.Count - 1]);
            Assert.False(_ukey.ChecKeyPin(Pin));
        }
    }
}
