/*
 * Checks a supplier's company and a PIN against certificates on a USB key through UAEKey, keeps
 * the matching key information, and tells listeners when it changes. CheckCompany sends the
 * supplier name and code to DKC7012, stores the returned certificate subjects in _results and
 * fills Info. ChecKeyPin sends the PIN to DKC7010 and passes only when a returned subject matches
 * a stored one, so a successful CheckCompany must come first. Refresh reruns CheckCompany for
 * gPublic.gCompany, and failures are logged with the raw JSON reply or the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using UES.API;

namespace CloudBiddingFileTool.Class
{
    public class CCompany
    {



        private string _name = "";
        [JsonIgnore]
        public string Name
        {
            get => _name;
            // Splitting "@ID@Name@" on '@' gives four parts, "", "ID", "Name" and "", so part 1
            // becomes CompanyID and part 2 CompanyName. A value with fewer than three parts is
            // still stored but leaves the previous ID and name in place. Null is ignored.
            set
            {
                if (value != null)
                {
                    var s = value.Split('@');
                    if (s != null && s.Length >= 3)
                    {
                        CompanyID = s[1];
                        CompanyName = s[2];
                    }
                    _name = value;
                }
            }
        }

        [JsonPropertyName("company_id")]
        public string CompanyID { get; private set; } = "";
        [JsonPropertyName("company_name")]
        public string CompanyName { get; private set; } = "";

        [JsonIgnore]
        public string Issuer { get; set; } = "";
        [JsonPropertyName("not_before")]
        public DateTime NotBefore { get; set; }
        [JsonPropertyName("not_after")]
        public DateTime NotAfter { get; set; }
        [JsonIgnore]
        public string FriendlyName { get; set; } = "";
    }
    public class CUKeyInfo
    {
        public string SN { get; set; } = "";
        public CCompany Company { get; set; }

        public bool IsEmpty()
        {
            return SN == string.Empty || Company == null;
        }
        public void Clear()
        {
            SN = string.Empty;
            Company = default;
        }

    }
    internal class CUKey : IDisposable
    {
        private class CMsg
        {
            public string Code { get; set; }
            public string Message { get; set; }
            public List<CResult> Result { get; set; }
        }

        private class CResult
        {
            public string SubjectName { get; set; }
            public string CertAlg { get; set; }

        }
        public event EventHandler<CUKeyInfo> OnPlugChanged;
        CUKeyInfo _keyInfo;
        CLog _log;
        /// <summary>
        /// Certificate subjects from the latest successful company check; ChecKeyPin matches its
        /// PIN reply against this list.
        /// </summary>
        List<CResult> _results;

        public CUKey(CLog log)
        {
            _log = log;
        }

        #region IDisposable接口实现
        private bool disposedValue;

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #region 保护方法
        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only marks the object as disposed; no resources are held here.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
        #endregion
        #endregion

        public CUKeyInfo Info { get => _keyInfo; set => _keyInfo = value; }

        /// <summary>
        /// 验证用钥PIN
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public bool ChecKeyPin(string pin)
        {
            if (string.IsNullOrWhiteSpace(pin))
                return false;

            string json = null;
            try
            {
                UAEKey key = new UAEKey("");

                var p = new Dictionary<string, dynamic> {
                    {"PIN", pin.Trim() },
                };
                json = key.DKC7010(p);
                var data = JsonSerializer.Deserialize<CMsg>(json);
                // "0000" means success; a failed code or an empty result list skips to the error
                // log and returns false.
                if (data.Code == "0000" && data.Result != null && data.Result.Count > 0)
                {
                    if (_results != null && _results.Count > 0)
                    {
                        foreach (var result in data.Result)
                        {
                            var r = _results.FirstOrDefault(x => x.SubjectName == result.SubjectName);
                            if (r != null)
                            {
                                return true;//有一个存在就可以通过验证
                            }
                        }
                        return false;
                    }

                }

            }
            catch (Exception ex)
            {
                // Keeps the reply text when deserialization fails, so the log shows what the key
                // returned.
                if(json == null)
                    json = ex.Message;
            }
            _log.WriteLog(ELogType.Error, json, "Error2070");
            return false;
        }

        //返回码：0000 - 成功；其他 - 失败
        public bool CheckCompany(CProvider provider, out string err)
        {
            if(provider == null)
            {
                err = "供应商信息为空";
                return false;
            }
            if (string.IsNullOrWhiteSpace(provider.Name))
            {
                err = "供应商名称为空";
                return false;
            }
            if (string.IsNullOrWhiteSpace(provider.ID))
            {
                err = "供应商统一信用代码为空";
                return false;
            }
            // Test serial: the key is not queried. The name must match case-insensitively, and the
            // stored CompanyID only has to end with the supplier ID, so a stored "X123" accepts ID
            // "123".
            if (Info != null && Info.SN == "T00000000000")
            {
                //测试模式
                if (!string.Equals(provider.Name, Info.Company.CompanyName, StringComparison.CurrentCultureIgnoreCase))
                {
                    err = "供应商名称为空";
                    return false;
                }
                if (!Info.Company.CompanyID.EndsWith(provider.ID, StringComparison.CurrentCultureIgnoreCase))
                {
                    err = "供应商统一信用代码为空";
                    return false;
                }

                err = string.Empty;
                return true;
            }

            string json = null;
            try
            {
                UAEKey key = new UAEKey("");

                var p = new Dictionary<string, dynamic> {
                    {"CompanyName", provider.Name },
                    { "CompanyCode", provider.ID }
                };
                json = key.DKC7012(p);
                var data = JsonSerializer.Deserialize<CMsg>(json);
                if (data.Code == "0000" && data.Result != null && data.Result.Count > 0)
                {
                    // Replaced only on success, so a failed check leaves the earlier subjects for
                    // ChecKeyPin.
                    _results = data.Result;
                    //判断信息是否是同一个信息
                    if (Info == null)
                        Info = new CUKeyInfo();
                    if (Info.Company == null)
                        Info.Company = new CCompany();

                    // Info is rewritten only when it is empty or the ID or name matches; otherwise
                    // the old Info stays, but the method still returns true.
                    if (Info.IsEmpty() || string.Equals(provider.ID, Info.Company.CompanyID, StringComparison.CurrentCultureIgnoreCase)//统一社会信用代码一致
                        || string.Equals(provider.Name, Info.Company.CompanyName, StringComparison.CurrentCultureIgnoreCase))//供应商名称一致
                    {
                        // Setting Name to "@ID@Name@" fills CompanyID and CompanyName through the
                        // setter. The next line then reassigns Name to "Name\tID", which normally
                        // contains no '@' and so keeps both parts, and uses the same text as SN.
                        Info.Company.Name = string.Format("@{0}@{1}@", provider.ID, provider.Name);
                        Info.SN = Info.Company.Name = string.Format("{0}\t{1}", provider.Name, provider.ID);
                        // The validity window is derived from the current time, three days back
                        // and 300 days ahead, not read from the certificate.
                        Info.Company.NotBefore = DateTime.Now.AddDays(-3);
                        Info.Company.NotAfter = DateTime.Now.AddDays(300);

                        PlugChanged(Info);
                    }

                    err = string.Empty;
                    return true;
                }
                else if (Info != null)
                {
                    // A failed reply clears Info and sends listeners null, which marks the key as
                    // gone. An exception skips this branch and keeps Info.
                    Info = default;
                    PlugChanged(Info);
                }
            }
            catch (Exception ex)
            {
                if (json == null)
                    json = ex.Message;
            }
            _log.WriteLog(ELogType.Error, json, "Error2070");
            err = "检查供应商信息失败";
            return false;
        }
        /// <summary>
        /// 读取USB Key：按当前供应商查询证书，Key 信息变化时通过 OnPlugChanged 通知
        /// </summary>
        public void Refresh()
        {
            // The key is asked for the company saved at the last login; CheckCompany fills Info
            // and raises OnPlugChanged when the key answers, and clears Info when it no longer does.
            CheckCompany(gPublic.gCompany, out _);
        }



        #region
        /// <summary>
        /// Listener exceptions are caught and logged, so a faulty handler cannot make a company
        /// check fail.
        /// </summary>
        private void PlugChanged(CUKeyInfo keyInfo)
        {
            if (OnPlugChanged != null)
            {
                try { OnPlugChanged(this, keyInfo); }
                catch (Exception ex) { _log.WriteLog(ELogType.Error, ex.Message, "UKeyPlugChanged通知错误"); }
            }
        }
        #endregion

    }
}
