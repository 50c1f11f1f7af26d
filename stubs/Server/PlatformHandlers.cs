// 服务端替身：平台的登录与发布数据（代理机构、程序与网页版本、项目/轮次/分类/招标文件/文件内容），
// 投标人、心跳、并发上传计数、错误报告、天眼查、公网 IP、开票信息和发票查验服务。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace CloudBiddingServer
{
    internal sealed class PlatformHandlers
    {
        private readonly Store _s;
        private string _webZip;
        private string _webZipMd5;

        public PlatformHandlers(Store store) { _s = store; }

        public void Register(ServerHost h)
        {
            h.Route("/agents", Agents);
            h.Route("/ver_self", AppVersion);
            h.RoutePrefix("/web/dist/zip/", WebZip);
            h.RoutePrefix("/download/", Download);
            h.Route("/project/notice1", Projects);
            h.Route("/project/projectform/team", Rounds);
            h.Route("/project_industry", Categories);
            h.Route("/version", RoundVersions);
            h.Route("/GetFileLists", Parts);
            h.Route("/tbFile", PartStatus);
            h.Route("/project/notice_file", Slots);
            h.Route("/project/notice_info", OpenRounds);
            h.Route("/project/contact1", Bidders);
            h.Route("/project/contact_add", BidderAdd);
            h.Route("/project/contact_del", BidderDelete);
            h.Route("/project/contact_default", BidderDefault);
            h.Route("/heart/checkRoute", Heartbeat);
            h.Route("/getWordExportNew", UploadCounter);
            h.Route("/logInfoUnCertain/toMainNewInfo", ErrorReport);
            h.Route("/tocCoins", CoinCheck);
            h.Route("/saveCoinRecord", CoinSave);
            h.Route("/tyc/uploadResult", CompanyLookup);
            h.Route("/tyc/getIpInfo", ctx => Reply.Ok(ctx.RemoteIp));
            h.Route("/project_score/points", Invoicing);
            h.Route("/fp/priceResult/getRetailPriceByJson", InvoiceCheck);
            h.Route("/UploadPriceFile", InvoiceReport);
            MakeWebZip();
        }

        internal static Reply NeedCompany(Ctx ctx) =>
            string.IsNullOrEmpty(ctx.CompanyId) ? Reply.Fail(401, "请先选择投标单位") : null;

        #region 登录与版本

        private Reply Agents(Ctx ctx)
        {
            var agents = _s.SeedList("agents").Where(a => (string)a["enablestate"] != "0").ToList();
            return Reply.Ok(agents);
        }

        private Reply AppVersion(Ctx ctx)
        {
            string appKey = ctx.Str("appKey") ?? string.Empty;
            var app = _s.SeedList("appVersions").FirstOrDefault(a => (string)a["appKey"] == appKey);
            if (app == null) return Reply.Fail(404, "未发布该程序的版本：" + appKey);
            var v = (JObject)app.DeepClone();
            v.Remove("appKey");
            // 相对地址按请求到达的地址补成绝对地址；网页组件的 MD5 取自实际的压缩包
            string path = (string)v["path"];
            if (!string.IsNullOrEmpty(path) && path.StartsWith("/")) v["path"] = ctx.BaseUri + path;
            v["webDistZipMD5"] = _webZipMd5 ?? string.Empty;
            return Reply.Ok(v);
        }

        /// <summary>
        /// 网页组件压缩包：数据文件夹 web/ 的内容（dist/...）压成 web_dist_&lt;版本&gt;.zip，启动时生成一次
        /// </summary>
        private void MakeWebZip()
        {
            string web = Path.Combine(_s.Dir, "web");
            int ver = WebVersion();
            string zip = Path.Combine(_s.Dir, $"web_dist_{ver}.zip");
            if (!File.Exists(zip) && Directory.Exists(web)) ZipFile.CreateFromDirectory(web, zip, CompressionLevel.Optimal, false);
            if (!File.Exists(zip)) return;
            _webZip = zip;
            _webZipMd5 = Md5Hex(File.ReadAllBytes(zip));
        }

        private int WebVersion() => (int?)_s.SeedList("appVersions").FirstOrDefault()?["webVersion"] ?? 0;

        private Reply WebZip(Ctx ctx)
        {
            // /web/dist/zip/{webVersion}/{md5}
            var seg = ctx.Path.Substring("/web/dist/zip/".Length).Split('/');
            int.TryParse(seg[0], out int ver);
            string md5 = seg.Length > 1 ? seg[1] : string.Empty;
            if (_webZip == null || ver != WebVersion()) return Reply.FileError(404, $"网页组件版本{seg[0]}不存在");
            if (md5.Length > 0 && !md5.Equals(_webZipMd5, StringComparison.OrdinalIgnoreCase)) return Reply.FileError(404, "网页组件校验码不匹配");
            return Reply.Download(File.ReadAllBytes(_webZip), $"dist_{ver}.zip");
        }

        /// <summary>
        /// 安装包等公开下载：数据文件夹 download/ 下的文件
        /// </summary>
        private Reply Download(Ctx ctx)
        {
            string name = Path.GetFileName(ctx.Path.Substring("/download/".Length));
            string file = Path.Combine(_s.Dir, "download", name);
            if (name.Length == 0 || !File.Exists(file)) return Reply.FileError(404, "文件不存在：" + name);
            return Reply.Download(File.ReadAllBytes(file), name);
        }

        #endregion

        #region 项目、轮次、分类、招标文件

        /// <summary>
        /// 代理机构的投标项目（每个项目给出当前轮次）；type 0 时要求本单位已有信用记录（天眼查补录后 type 1 跳过）
        /// </summary>
        private Reply Projects(Ctx ctx)
        {
            var deny = NeedCompany(ctx);
            if (deny != null) return deny;
            string agentId = ctx.Str("companyName") ?? string.Empty;
            int type = (int?)ctx.Obj["type"] ?? 0;
            lock (_s.Lock)
            {
                if (type == 0 && _s.Map("coinRecords")[ctx.CompanyName] == null)
                    return Reply.Fail(500, "投标信用查询失败，请检查填报的单位名称是否存在。");
            }
            var rows = new JArray();
            int i = 0;
            foreach (var p in _s.Projects.Where(p => agentId.Length == 0 || (string)p["organization"] == agentId))
            {
                var r = _s.CurrentRound(p);
                rows.Add(new JObject
                {
                    ["id"] = p["id"],
                    ["xuh"] = (++i).ToString(),
                    ["organization"] = p["organization"],
                    ["shengName"] = p["shengName"],
                    ["pcItemCode"] = p["pcItemCode"],
                    ["pcItemName"] = p["pcItemName"],
                    ["lunciId"] = r?["turnId"],
                    ["turnId"] = r?["turnId"],
                    ["turnNum"] = r?["turnNum"],
                    ["zbStartDate"] = r?["zbStartDate"],
                    ["zbEndDate"] = r?["zbEndDate"],
                    ["jbzt"] = r != null && Store.IsClosed(r) ? "已截止" : "投标中",
                    ["cglx"] = p["cglx"],
                    ["hasBmb"] = (bool?)p["hasBmb"] == true ? "是" : "否",
                    ["baoJiaEndTime"] = p["baoJiaEndTime"],
                    ["isInvoice"] = p["isInvoice"],
                    ["bzwd"] = p["bzwd"],
                });
            }
            return Reply.Ok(rows);
        }

        private Reply Rounds(Ctx ctx)
        {
            var p = _s.Project(ctx.Str("caigrmc"));
            if (p == null) return Reply.Fail(404, "项目不存在");
            return Reply.Ok(_s.Rounds(p).Select(r => new JObject { ["turnId"] = r["turnId"], ["turnNum"] = r["turnNum"] }));
        }

        /// <summary>
        /// 分类：keyWord 是轮次 ID 时给出该轮次招标文件用到的分类，否则按分类名或文件类型名包含 keyWord 查
        /// </summary>
        private Reply Categories(Ctx ctx)
        {
            string key = ctx.Str("keyWord") ?? string.Empty;
            var all = _s.SeedList("categories");
            IEnumerable<JObject> hit;
            if (_s.FindRound(key, out _, out _))
            {
                var used = new HashSet<string>(_s.Parts.Where(p => (string)p["sslc"] == key).Select(p => (string)p["classify"]));
                hit = all.Where(c => used.Contains((string)c["classify"]));
            }
            else
                hit = all.Where(c => key.Length == 0 || ((string)c["classify"] ?? "").Contains(key)
                    || (c["wjlx"] as JArray ?? new JArray()).Any(w => ((string)w["wjlxName"] ?? "").Contains(key)));
            return Reply.Ok(hit);
        }

        private Reply RoundVersions(Ctx ctx)
        {
            var ids = (ctx.Str("ids") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var list = new JArray();
            foreach (var id in ids.Distinct())
                if (_s.FindRound(id, out _, out var r))
                    list.Add(new JObject { ["lcId"] = id, ["version"] = (int?)r["version"] ?? 0 });
            return Reply.Ok(list);
        }

        private JObject PartRow(JObject part)
        {
            _s.FindRound((string)part["sslc"], out _, out var round);
            var row = new JObject();
            foreach (var name in new[] { "id", "sspc", "sslc", "ssfbiaoid", "ssfbiaomc", "ssfbaoid", "ssfbaomc", "ssfbaobh", "sswjlx", "name", "beizhu", "version", "classify" })
                row[name] = part[name];
            row["zbStartDate"] = round?["zbStartDate"];
            row["zbEndDate"] = round?["zbEndDate"];
            return row;
        }

        /// <summary>
        /// 一个轮次的招标文件，按分标/分包名过滤并分页；total 是过滤后的总数
        /// </summary>
        private Reply Parts(Ctx ctx)
        {
            string lid = ctx.Str("lid") ?? string.Empty;
            string fbiao = ctx.Str("FBiaoName") ?? string.Empty;
            string fbao = ctx.Str("FBaoName") ?? string.Empty;
            int pageNo = Math.Max(1, (int?)ctx.Obj["pageNo"] ?? 1);
            int pageSize = Math.Max(1, (int?)ctx.Obj["pageSize"] ?? 20);
            if (!_s.FindRound(lid, out _, out _)) return Reply.Fail(404, "轮次不存在");
            var all = _s.Parts.Where(p => (string)p["sslc"] == lid
                && ((string)p["ssfbiaomc"] ?? "").Contains(fbiao) && ((string)p["ssfbaomc"] ?? "").Contains(fbao)).ToList();
            var reply = Reply.Ok(all.Skip((pageNo - 1) * pageSize).Take(pageSize).Select(PartRow));
            reply.Json["total"] = all.Count;
            return reply;
        }

        /// <summary>
        /// 招标文件的当前状态（含项目属性；ssf…New 为当前对应的分标/分包）
        /// </summary>
        private Reply PartStatus(Ctx ctx)
        {
            var ids = (ctx.Obj["ids"] as JArray ?? new JArray()).Select(t => (string)t).ToList();
            var list = new JArray();
            foreach (var id in ids)
            {
                var part = _s.Part(id);
                if (part == null) continue;
                var p = _s.Project((string)part["sspc"]);
                var row = PartRow(part);
                row["fenbaoId"] = part["ssfbaoid"];
                row["ssfbiaoidNew"] = part["ssfbiaoid"];
                row["ssfbiaomcNew"] = part["ssfbiaomc"];
                row["ssfbaoidNew"] = part["ssfbaoid"];
                row["ssfbaomcNew"] = part["ssfbaomc"];
                row["pcName"] = p?["pcItemName"];
                row["cglx"] = p?["cglx"];
                row["hasBmb"] = (bool?)p?["hasBmb"] == true ? "0" : "1";
                row["isInvoice"] = p?["isInvoice"];
                row["baoJiaEndTime"] = p?["baoJiaEndTime"];
                list.Add(row);
            }
            return Reply.Ok(list);
        }

        /// <summary>
        /// 招标文件的文件内容（上传位），uploadTime 为本单位该位已上传的时间
        /// </summary>
        private Reply Slots(Ctx ctx)
        {
            string id = ctx.Str("id");
            var part = _s.Part(id);
            if (part == null) return Reply.Fail(404, "招标文件不存在：" + id);
            var list = new JArray();
            lock (_s.Lock)
            {
                foreach (var slot in _s.Slots(part))
                {
                    var row = (JObject)slot.DeepClone();
                    row["sswjlx"] = part["sswjlx"];
                    row["zhaobiaowjId"] = id;
                    row["uploadTime"] = UploadHandlers.Submissions(_s, ctx.CompanyId)
                        .Where(x => (string)x["partId"] == id && (string)x["status"] == "uploaded"
                            && ((JArray)x["files"]).Any(f => (string)f["slotId"] == (string)slot["id"]))
                        .Select(x => (string)x["uploadTime"]).LastOrDefault();
                    list.Add(row);
                }
            }
            return Reply.Ok(list);
        }

        /// <summary>
        /// 给出的轮次中尚未截止的轮次
        /// </summary>
        private Reply OpenRounds(Ctx ctx)
        {
            var ids = (ctx.Obj["ids"] as JArray ?? new JArray()).Select(t => (string)t);
            return Reply.Ok(ids.Where(id => id != null && _s.FindRound(id, out _, out var r) && !Store.IsClosed(r)).Distinct());
        }

        #endregion

        #region 投标人

        private JArray CompanyBidders(string gysId)
        {
            var map = _s.Map("bidders");
            return map[gysId] as JArray ?? (JArray)(map[gysId] = new JArray());
        }

        private Reply Bidders(Ctx ctx)
        {
            var deny = NeedCompany(ctx);
            if (deny != null) return deny;
            string gysId = ctx.Str("gysId");
            if (!string.IsNullOrEmpty(gysId) && gysId != ctx.CompanyId) return Reply.Fail(403, "供应商与登录信息不一致");
            lock (_s.Lock) return Reply.Ok(CompanyBidders(ctx.CompanyId));
        }

        /// <summary>
        /// 新增或修改（id 已存在）投标人
        /// </summary>
        private Reply BidderAdd(Ctx ctx)
        {
            var deny = NeedCompany(ctx);
            if (deny != null) return deny;
            var body = ctx.Obj;
            if (string.IsNullOrWhiteSpace((string)body["name"])) return Reply.Fail(400, "投标人名称不能为空");
            lock (_s.Lock)
            {
                var list = CompanyBidders(ctx.CompanyId);
                string id = (string)body["id"];
                var person = string.IsNullOrEmpty(id) ? null : list.OfType<JObject>().FirstOrDefault(p => (string)p["id"] == id);
                if (person == null)
                {
                    person = new JObject
                    {
                        ["id"] = Guid.NewGuid().ToString("N"),
                        ["createBy"] = ctx.CompanyId,
                        ["createTime"] = Store.Now,
                        ["state"] = list.Count == 0 ? "1" : "0",
                    };
                    list.Add(person);
                }
                foreach (var name in new[] { "name", "person", "contact", "iphone", "email", "addr", "ukId", "zhaobgsId" })
                    person[name] = (string)body[name] ?? string.Empty;
                person["updateTime"] = Store.Now;
                _s.Save();
            }
            return Reply.Ok(null, "保存成功");
        }

        private Reply BidderDelete(Ctx ctx)
        {
            var deny = NeedCompany(ctx);
            if (deny != null) return deny;
            var ids = (ctx.Str("ids") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            lock (_s.Lock)
            {
                var list = CompanyBidders(ctx.CompanyId);
                var found = list.OfType<JObject>().Where(p => ids.Contains((string)p["id"])).ToList();
                if (found.Count == 0) return Reply.Fail(404, "投标人不存在");
                foreach (var p in found) list.Remove(p);
                _s.Save();
            }
            return Reply.Ok(null, "删除成功");
        }

        private Reply BidderDefault(Ctx ctx)
        {
            var deny = NeedCompany(ctx);
            if (deny != null) return deny;
            string id = (ctx.Str("ids") ?? string.Empty).Split(',')[0];
            lock (_s.Lock)
            {
                var list = CompanyBidders(ctx.CompanyId).OfType<JObject>().ToList();
                if (!list.Any(p => (string)p["id"] == id)) return Reply.Fail(404, "投标人不存在");
                foreach (var p in list) p["state"] = (string)p["id"] == id ? "1" : "0";
                _s.Save();
            }
            return Reply.Ok(null, "设置成功");
        }

        #endregion

        #region 心跳、并发上传数、错误报告

        private Reply Heartbeat(Ctx ctx)
        {
            int count;
            lock (_s.Lock)
            {
                var map = _s.Map("heartbeats");
                string key = string.IsNullOrEmpty(ctx.CompanyId) ? "-" : ctx.CompanyId;
                var hb = map[key] as JObject ?? (JObject)(map[key] = new JObject());
                count = ((int?)hb["count"] ?? 0) + 1;
                hb["count"] = count;
                hb["time"] = Store.Now;
                hb["remoteIp"] = ctx.RemoteIp;
                hb["appVersion"] = ctx.Header("appVersion");
                hb["last"] = ctx.Obj;
                _s.Save();
            }
            return Reply.Ok(count, Store.Now);
        }

        /// <summary>
        /// {companyId, xcnum:±1} 增减本单位正在上传的任务数（答当前数）；{CompanyID, HavaData} 问允许的并发上传数
        /// </summary>
        private Reply UploadCounter(Ctx ctx)
        {
            var body = ctx.Obj;
            int limit = (int?)_s.Seed["uploadLimit"] ?? 3;
            if (body["xcnum"] == null) return Reply.Ok(limit, "允许的并发上传数");
            var deny = NeedCompany(ctx);
            if (deny != null) return deny;
            int n;
            lock (_s.Lock)
            {
                var map = _s.Map("uploadCounter");
                n = Math.Max(0, ((int?)map[ctx.CompanyId] ?? 0) + ((int?)body["xcnum"] ?? 0));
                map[ctx.CompanyId] = n;
                _s.Save();
            }
            return Reply.Ok(n, "当前上传任务数");
        }

        private Reply ErrorReport(Ctx ctx)
        {
            lock (_s.Lock)
            {
                var list = _s.List("errorReports");
                list.Add(new JObject
                {
                    ["time"] = Store.Now,
                    ["remoteIp"] = ctx.RemoteIp,
                    ["gysId"] = ctx.CompanyId,
                    ["gysName"] = ctx.CompanyName,
                    ["report"] = ctx.Obj,
                });
                while (list.Count > 1000) list.RemoveAt(0);
                _s.Save();
            }
            return Reply.Ok(new JArray(), "已记录");
        }

        #endregion

        #region 天眼查

        /// <summary>
        /// 本单位的信用记录是否已在平台登记
        /// </summary>
        private Reply CoinCheck(Ctx ctx)
        {
            string name = ctx.Str("name") ?? string.Empty;
            lock (_s.Lock)
            {
                var rec = _s.Map("coinRecords")[name];
                return rec == null ? Reply.Fail(404, "平台未登记该单位的信用记录") : Reply.Ok(rec, "已登记");
            }
        }

        private Reply CompanyLookup(Ctx ctx)
        {
            string name = ctx.Str("name") ?? string.Empty;
            var rec = _s.SeedList("companies").FirstOrDefault(c => (string)c["name"] == name);
            return rec == null ? Reply.Fail(404, "天眼查未收录该单位：" + name) : Reply.Ok(rec);
        }

        private Reply CoinSave(Ctx ctx)
        {
            var rec = ctx.Json as JObject;
            string name = (string)rec?["name"] ?? (string)rec?["ybnsr"]?["name"];
            if (string.IsNullOrEmpty(name)) return Reply.Fail(400, "单位信息不完整");
            lock (_s.Lock)
            {
                rec["savedTime"] = Store.Now;
                rec["savedBy"] = ctx.CompanyId;
                _s.Map("coinRecords")[name] = rec;
                _s.Save();
            }
            return Reply.Ok(null, "保存成功");
        }

        #endregion

        #region 开票信息与发票

        /// <summary>
        /// 空正文 = 读本单位的开票信息（未填过时按单位名称和信用记录预填）；有正文 = 保存
        /// </summary>
        private Reply Invoicing(Ctx ctx)
        {
            var deny = NeedCompany(ctx);
            if (deny != null) return deny;
            lock (_s.Lock)
            {
                var map = _s.Map("invoicing");
                if (ctx.Json == null)
                {
                    if (map[ctx.CompanyId] is JObject saved) return Reply.Ok(saved);
                    var item = (_s.Map("coinRecords")[ctx.CompanyName]?["ybnsr"]?["items"] as JArray)?.FirstOrDefault();
                    return Reply.Ok(new JObject
                    {
                        ["id"] = null,
                        ["gysId"] = ctx.CompanyId,
                        ["dwName"] = ctx.CompanyName,
                        ["tbdwqch"] = ctx.CompanyName,
                        ["nshrshbh"] = (string)item?["taxpayerIdentificationNumber"],
                    }, "尚未填写开票信息");
                }
                var body = ctx.Obj;
                if ((string)body["gysId"] != ctx.CompanyId) return Reply.Fail(403, "供应商与登录信息不一致");
                if (string.IsNullOrWhiteSpace((string)body["dwName"]) || string.IsNullOrWhiteSpace((string)body["nshrshbh"]))
                    return Reply.Fail(400, "单位名称和纳税人识别号不能为空");
                var old = map[ctx.CompanyId] as JObject;
                body["id"] = (string)old?["id"] ?? Guid.NewGuid().ToString("N");
                map[ctx.CompanyId] = body;
                _s.Save();
                return Reply.Ok(body, "保存成功");
            }
        }

        /// <summary>
        /// 发票查验：按发票号码（和代码）找发票服务已知的发票，再核对开票日期、金额和校验码后 6 位
        /// </summary>
        private Reply InvoiceCheck(Ctx ctx)
        {
            string fpdm = ctx.Str("fpdm") ?? "", fphm = ctx.Str("fphm") ?? "", kprq = ctx.Str("kprq") ?? "", je = ctx.Str("je") ?? "", jym = ctx.Str("jym") ?? "";
            if (fphm.Length == 0 || kprq.Length == 0 || je.Length == 0) return Reply.Fail(500, "请提供所有必填项");
            var inv = _s.SeedList("invoices").FirstOrDefault(i => (string)i["invoiceNo"] == fphm && (fpdm.Length == 0 || (string)i["invoiceCode"] == fpdm));
            string result;
            if (inv == null) result = "增值税发票不存在";
            else if (!SameDate((string)inv["invoiceDate"], kprq) || !(SameAmount((string)inv["invoiceAmount"], je) || SameAmount((string)inv["totalAmount"], je))
                || !((string)inv["checkCode"] ?? "").EndsWith(jym))
                result = "发票校验码不正确、关键要素不匹配、非通行发票";
            else result = null;
            lock (_s.Lock)
            {
                _s.List("invoiceChecks").Add(new JObject { ["time"] = Store.Now, ["gysId"] = ctx.CompanyId, ["request"] = ctx.Obj, ["result"] = result ?? "查验成功" });
                _s.Save();
            }
            return result == null ? Reply.Ok(new JArray(inv), "查验成功") : Reply.Fail(500, result);
        }

        private static bool SameDate(string a, string b)
        {
            string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());
            string da = Digits(a), db = Digits(b);
            return da.Length >= 8 && db.Length >= 8 && da.Substring(0, 8) == db.Substring(0, 8);
        }

        private static bool SameAmount(string a, string b) =>
            decimal.TryParse(a, NumberStyles.Any, CultureInfo.InvariantCulture, out var x)
            && decimal.TryParse(b, NumberStyles.Any, CultureInfo.InvariantCulture, out var y) && x == y;

        private Reply InvoiceReport(Ctx ctx)
        {
            var data = ctx.Obj["data"] as JArray;
            if (data == null || data.Count == 0) return Reply.Fail(400, "没有发票信息");
            lock (_s.Lock)
            {
                _s.List("invoiceReports").Add(new JObject { ["time"] = Store.Now, ["gysId"] = ctx.CompanyId, ["gysName"] = ctx.CompanyName, ["data"] = data });
                _s.Save();
            }
            return Reply.Ok(null, "发票信息已保存");
        }

        #endregion

        internal static string Md5Hex(byte[] data)
        {
            using (var md5 = MD5.Create()) return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }
    }
}
