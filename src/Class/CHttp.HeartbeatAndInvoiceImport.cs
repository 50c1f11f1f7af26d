/*
 * Handles three request kinds for CHttp, each answering with a CTaskData whose Status is 1 on
 * success or 0 on failure and whose Data holds a message or result. The first posts a heartbeat
 * with the machine identity, the second asks the server for a count with a fallback of 1, and the
 * third imports invoice rows from a spreadsheet. The import reads the sheet, builds items, runs
 * checks that stop early, derives ChouXID, gathers duplicate errors, then passes the list on and
 * saves it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using CloudBiddingFileTool.Class.HttpEntitys;

namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {
        private async Task<CTaskData> SendXinTiao(CRequest request)
        {
            // MessageData must be a Tuple<int> whose Item1 is sent as HavaData; any other payload
            // returns Status 0 without contacting the server.
            var t = request.MessageData as Tuple<int>;
            if (t == null) return new CTaskData { Request = request, Status = 0, Data = $"查询信息发送异常" };
            var result = new CTaskData();
            int haveData = t.Item1;
            // One timestamp fills OperationTime, ClientTime and ServerTime, so all three always
            // carry the same value.
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var response = await PostAsync(request, UriServerConfig.XinTiaoURI, new
            {
                _httpRequestFlag.CompanyID,
                _httpRequestFlag.CompanyName,
                _httpRequestFlag.IP,
                _httpRequestFlag.CPUID,
                _httpRequestFlag.MAC,
                _httpRequestFlag.DiskID,
                OperationTime = now,
                ClientTime = now,
                ServerTime = now,
                HavaData = haveData
            });
            // There is no try/catch here, so a failed post or unreadable JSON throws to the caller
            // instead of producing Status 0.
            var data = JsonSerializer.Deserialize<MsgData>(response);
            result = new CTaskData { Request = request, Status = 1, Data = data.msg };
            return result;
        }

        // 合同编号是否已登记
        private async Task<CTaskData> RequestTaskMaxCount(CRequest request)
        {
            int maxCount = 0;
            var t = request.MessageData as Tuple<int>;
            if (t == null) return new CTaskData { Request = request, Status = 0, Data = $"合同登记登记信息发送异常" };
            var companyID = gPublic.gCompany.ID;
            var url = UriServerConfig.XianChShURI;
            // Set before the try so that the catch and the non-200 branch both return 1 rather
            // than 0.
            maxCount = 1;
            try
            {
                var response = await PostAsync(request, url, new { CompanyID = companyID, HavaData = t.Item1 });
                var data = JsonSerializer.Deserialize<MsgData>(response);
                if (data.code != 200) return new CTaskData { Request = request, Status = 1, Data = maxCount };
                // TryParse writes 0 on failure, so the value is reset to 1; for example data "3"
                // gives 3, while "abc" or null gives 1.
                if (data.data == null || !int.TryParse(data.data.ToString(), out maxCount)) maxCount = 1;
                return new CTaskData { Request = request, Status = 1, Data = maxCount };
            }
            catch (Exception)
            {
                // Connection failures still report Status 1 with the default count, so callers
                // cannot tell them apart from a server reply.
                return new CTaskData { Request = request, Status = 1, Data = maxCount }; //服务器连接异常，不做提示
            }
        }

        /// <summary>
        /// 导入发票文件，校验后提交并保存
        /// </summary>
        private async Task<CTaskData> ImportFaPData(CRequest request, string fileName, FrmLoading frmLoading)
        {
            var dbList = new List<HeTFaPXX>();
            try
            {
                string msg = "";
                var errors = new List<string>();
                // Reads "Sheet1"; the column names below must match the sheet's headers exactly,
                // and ValidateRowsColumns reports any problem through msg.
                DataTable table = ExcelHelper.ToDataTable(fileName, "Sheet1", 1);
                dbList = DbHelper.DB.Queryable<HeTFaPXX>().Where(z => z.CompanyName == GongYShName).ToList();
                var columns = new List<string> { "XuH", "HetName", "GongYSh", "JiaF", "YiF", "HetQdrq", "FaPDM", "FaPHM", "KaiPRQ", "FaPJE", "XiaoYM" };
                ValidateRowsColumns(table, columns, ref msg);
                // Any non-empty msg from the column check aborts the import before any row is
                // built.
                if (msg != "")
                {
                    return new CTaskData { Request = request, Status = 0, Data = msg };
                }

                var list = new List<HeTFaPXX>();
                foreach (DataRow row in table.Rows)
                {
                    msg = "";
                    var item = new HeTFaPXX();
                    item.Guid = Guid.NewGuid().ToString("N");
                    item.XuH = Commons.String2Json(Convert.ToString(row[columns[0]]));
                    item.HetName = Commons.String2Json(Convert.ToString(row[columns[1]]));
                    item.GongYSh = Commons.String2Json(Convert.ToString(row[columns[2]]));
                    item.JiaF = Commons.String2Json(Convert.ToString(row[columns[3]]));
                    item.YiF = Commons.String2Json(Convert.ToString(row[columns[4]]));
                    item.HetQdrq = Commons.String2Json(Convert.ToString(row[columns[5]]));
                    item.FaPDM = Commons.String2Json(Convert.ToString(row[columns[6]]));
                    item.FaPHM = Commons.String2Json(Convert.ToString(row[columns[7]]));
                    item.KaiPRQ = Commons.String2Json(Convert.ToString(row[columns[8]]));
                    item.FaPJE = Commons.String2Json(Convert.ToString(row[columns[9]]));
                    item.XiaoYM = Commons.String2Json(Convert.ToString(row[columns[10]]));
                    item.CompanyName = GongYShName;
                    list.Add(item);
                }

                // A single row without an invoice number rejects the whole file.
                if (list.Where(z => string.IsNullOrEmpty(z.FaPHM)).ToList().Count() > 0)
                {
                    msg = "存在发票号码为空的数据";
                    return new CTaskData { Request = request, Status = 0, Data = msg };
                }

                // 文件内重复的行
                var repeatRows = list.GroupBy(z => z.XuH).Where(g => g.Count() > 1);
                // Unlike the duplicate checks further down, which collect their errors, repeated
                // serial numbers return at once; for serials 1,2,2,3,3 the message lists "2,3".
                if (repeatRows.Count() > 0)
                {
                    string keys = string.Join(",", repeatRows.Select(g => g.Key));
                    msg = string.Format("文件中存在重复的序号：{0}", keys);
                    return new CTaskData { Request = request, Status = 0, Data = msg };
                }

                var validateErrors = Commons.ValidateData(list);
                if (validateErrors.Any())
                {
                    msg = string.Join("\r\n", validateErrors);
                    return new CTaskData { Request = request, Status = 0, Data = msg };
                }
                // This must run after every field and CompanyName are set and ValidateData has
                // formatted the amount and dates, because the value is derived from the item as stored.
                foreach (var item in list)
                {
                    item.ChouXID = Commons.MakeFaPCShMD5(item);
                }

                // 发票重复
                var repeatFaP = list.GroupBy(z => new { z.FaPHM }).Where(g => g.Count() > 1);
                if (repeatFaP.Count() > 0)
                {
                    msg = "重复数据，序号：";
                    foreach (var g in repeatFaP)
                    {
                        var rows = g.Select(z => z.XuH).ToList();
                        msg = msg + string.Join(",", rows) + "、";
                    }
                    msg = msg.TrimEnd('、') + "（文件内重复）";
                    errors.Add(msg);
                }

                // 与已保存的数据重复
                var newIDs = list.Select(z => z.ChouXID);
                // Matches new rows against rows already stored for the same CompanyName by the
                // derived ChouXID, so the rows have to agree in every field that goes into it.
                var repeatHeT = dbList.Select(z => z.ChouXID).Where(y => newIDs.Contains(y));
                if (repeatHeT.Count() > 0)
                {
                    var rows = list.Where(d => repeatHeT.Contains(d.ChouXID)).Select(z => z.XuH);
                    msg = "重复数据，序号：" + string.Join(",", rows) + "（已导入）";
                    errors.Add(msg);
                }

                // Both duplicate errors are reported together and numbered; two errors give
                // "1.…\r\n2.…\r\n".
                if (errors.Count > 0)
                {
                    msg = "";
                    for (int i = 0; i < errors.Count; i++)
                    {
                        msg += string.Format("{0}.{1}\r\n", i + 1, errors[i]);
                    }
                    return new CTaskData { Request = request, Status = 0, Data = msg };
                }

                // The insert waits for this call on the same list, so any values it sets on the
                // items are saved with them.
                await HandleFaPXXAsync(request, frmLoading, list);

                _log.WriteLog(ELogType.HetFap, "提交硬件锁信息:" + JsonSerializer.Serialize(list, CMessage.JSO));
                // Inserts the rows together with their FapInfo navigation data in one command; a
                // failure here reaches the catch and returns the exception message with Status 0.
                DbHelper.DB.InsertNav(list).Include(z => z.FapInfo).ExecuteCommand();
                return new CTaskData { Request = request, Status = 1, Data = list };
            }
            catch (Exception ex)
            {
                _log.WriteLog(ELogType.HetFap, "提交硬件锁信息异常:" + ex.Message);
                return new CTaskData { Request = request, Status = 0, Data = ex.Message };
            }
        }
    }
}
