// 服务端替身：由存储的上传记录算出的统计、上传记录、过程文件、投标进度、解密情况，以及用 NPOI 生成的 .xlsx 导出。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;

namespace CloudBiddingServer
{
    internal sealed class ReportHandlers
    {
        private readonly Store _s;

        /// <summary>导出接口（按客户端 TypeName "0"…"7" 的顺序）及其表名</summary>
        private static readonly string[][] Exports =
        {
            new[] { "/GongSTB", "投标情况统计（树状）" },
            new[] { "/toc_bd_upload_and_download_list", "投标情况统计（列表）" },
            new[] { "/tender/xml/file_xml", "投标文件清单" },
            new[] { "/tender/zip/file_xml", "投标文件清单（压缩）" },
            new[] { "/tender/auto_save_project_state", "操作状态" },
            new[] { "/tender/xml/final_file_xml", "规范性响应终版" },
            new[] { "/tender/versionFile/get_file_xml", "文件版本清单" },
            new[] { "/tender/versionFile/get_zip_xml", "文件版本清单（压缩）" },
        };

        private static readonly string[] RecordColumns = { "项目编号", "项目名称", "轮次", "分标", "分包", "包号", "文件类型", "文件名", "大小", "状态", "上传时间" };

        public ReportHandlers(Store store) { _s = store; }

        public void Register(ServerHost h)
        {
            h.Route("/UpdateFile", UploadRecords);
            h.Route("/project/upload_stat", UploadStat);
            h.Route("/process", ProcessDocs);
            h.Route("/project/progress", Progress);
            h.Route("/notice/qrcode", Decrypted);
            h.RoutePrefix("/toc_bd_upload_and_download_list/", UploadListExport);
            foreach (var e in Exports)
            {
                string title = e[1];
                h.RoutePrefix(e[0] + "_(", ctx => StatExport(ctx, title));
            }
        }

        /// <summary>
        /// 本单位的一条上传记录连同招标文件、项目和轮次
        /// </summary>
        private sealed class Rec
        {
            public JObject Sub, Part, Project, Round;
            public string Status => (string)Sub["status"] == "uploaded" ? "已提交" : (string)Sub["status"] == "withdrawn" ? "已撤回" : (string)Sub["status"] == "replaced" ? "已替换" : "未完成";
            public long Size => ((JArray)Sub["files"]).Sum(f => (long?)f["size"] ?? 0);
            public string Files => string.Join(";", ((JArray)Sub["files"]).Select(f => (string)f["name"]));
            public string Time => (string)Sub["uploadTime"] ?? (string)Sub["time"];
        }

        private List<Rec> Records(string gysId)
        {
            lock (_s.Lock)
            {
                var list = new List<Rec>();
                foreach (var sub in UploadHandlers.Submissions(_s, gysId))
                {
                    var part = _s.Part((string)sub["partId"]);
                    if (part == null) continue;
                    _s.FindRound((string)part["sslc"], out var project, out var round);
                    list.Add(new Rec { Sub = (JObject)sub.DeepClone(), Part = part, Project = project, Round = round });
                }
                return list;
            }
        }

        /// <summary>
        /// 上传记录：{gysId, id = 代理机构, file = 项目（ID、编号或 bzwd，空为全部）}
        /// </summary>
        private Reply UploadRecords(Ctx ctx)
        {
            var deny = PlatformHandlers.NeedCompany(ctx);
            if (deny != null) return deny;
            string agent = ctx.Str("id") ?? string.Empty, project = ctx.Str("file") ?? string.Empty;
            var rows = Records(ctx.CompanyId)
                .Where(r => (string)r.Sub["status"] != "registered")
                .Where(r => agent.Length == 0 || (string)r.Project?["organization"] == agent)
                .Where(r => project.Length == 0 || (string)r.Project?["id"] == project || (string)r.Project?["pcItemCode"] == project || (string)r.Project?["bzwd"] == project)
                .Select(r => new JObject
                {
                    ["id"] = r.Sub["id"],
                    ["chunkId"] = ((JArray)r.Sub["files"]).Count.ToString(),
                    ["xmcode"] = r.Project?["pcItemCode"],
                    ["xmmingch"] = r.Project?["pcItemName"],
                    ["ssfbiaoid"] = r.Part["ssfbiaoid"],
                    ["fenbname"] = r.Part["ssfbiaomc"],
                    ["ssfbaoid"] = r.Part["ssfbaoid"],
                    ["baohao"] = r.Part["ssfbaobh"],
                    ["lunc"] = r.Round?["turnNum"],
                    ["zbStartDate"] = r.Round?["zbStartDate"],
                    ["zbEndDate"] = r.Round?["zbEndDate"],
                    ["filetype"] = r.Part["name"],
                    ["filesize"] = r.Size.ToString(),
                    ["uploadtime"] = r.Time,
                    ["bbwjxxID"] = r.Part["id"],
                    ["wjxqID"] = r.Sub["files"][0]["wjxqId"],
                    ["identifier"] = r.Sub["files"][0]["gmMd5"],
                    ["bbwjscxxID"] = r.Sub["files"][0]["slotId"],
                    ["tjzt"] = r.Status,
                });
            return Reply.Ok(rows);
        }

        /// <summary>
        /// 投标文件上传统计：一个项目（或轮次）按分标/分包计已提交的商务、技术、报价文件（份数与文件个数）
        /// </summary>
        private Reply UploadStat(Ctx ctx)
        {
            var deny = PlatformHandlers.NeedCompany(ctx);
            if (deny != null) return deny;
            string id = ctx.Str("id") ?? string.Empty;
            var parts = _s.Parts.Where(p => (string)p["sspc"] == id || (string)p["sslc"] == id).ToList();
            if (parts.Count == 0) return Reply.Fail(404, "项目不存在：" + id);
            var uploaded = Records(ctx.CompanyId).Where(r => (string)r.Sub["status"] == "uploaded").ToList();
            var rows = parts.GroupBy(p => new { biao = (string)p["ssfbiaoid"], bao = (string)p["ssfbaoid"] }).Select(g =>
            {
                var mine = uploaded.Where(r => g.Any(p => p == r.Part)).ToList();
                string Count(string kind) => mine.Count(r => (string)r.Part["classify"] == kind).ToString();
                string Files(string kind) => mine.Where(r => (string)r.Part["classify"] == kind).Sum(r => ((JArray)r.Sub["files"]).Count).ToString();
                return new JObject
                {
                    ["fbiaoId"] = g.Key.biao, ["fbiaoName"] = g.First()["ssfbiaomc"],
                    ["fbaoId"] = g.Key.bao, ["fbaoName"] = g.First()["ssfbaomc"],
                    ["swwj"] = Count("商务"), ["fzgjsw"] = Files("商务"),
                    ["jswj"] = Count("技术"), ["fzgjjs"] = Files("技术"),
                    ["bjwj"] = Count("报价"),
                };
            });
            return Reply.Ok(rows);
        }

        /// <summary>
        /// 过程文件（澄清、答疑…）：按类型、年份、项目名称、主题筛选
        /// </summary>
        private Reply ProcessDocs(Ctx ctx)
        {
            string type = ctx.Str("type") ?? "", year = ctx.Str("year") ?? "", name = ctx.Str("pcItemName") ?? "", trun = ctx.Str("trun") ?? "";
            var rows = _s.SeedList("processDocs").Where(d => (type.Length == 0 || (string)d["type"] == type)
                && (year.Length == 0 || (string)d["year"] == year)
                && ((string)d["pcItemName"] ?? "").Contains(name) && ((string)d["trun"] ?? "").Contains(trun))
                .Select(d => new JObject { ["name"] = d["name"], ["id"] = d["id"] });
            return Reply.Ok(rows);
        }

        /// <summary>
        /// 投标进度：一个轮次（可限一个分标）各分包的招标文件及本单位的上传状态
        /// </summary>
        private Reply Progress(Ctx ctx)
        {
            var deny = PlatformHandlers.NeedCompany(ctx);
            if (deny != null) return deny;
            string turnId = ctx.Str("turnId") ?? "", biao = ctx.Str("fenBiaoId") ?? "", org = ctx.Str("organization") ?? "";
            if (!_s.FindRound(turnId, out var project, out var round)) return Reply.Fail(404, "轮次不存在：" + turnId);
            if (org.Length > 0 && (string)project["organization"] != org) return Reply.Ok(new JArray());
            var recs = Records(ctx.CompanyId);
            var rows = _s.Parts.Where(p => (string)p["sslc"] == turnId && (biao.Length == 0 || (string)p["ssfbiaoid"] == biao))
                .GroupBy(p => new { biao = (string)p["ssfbiaoid"], bao = (string)p["ssfbaoid"] })
                .Select(g => new JObject
                {
                    ["fenBiaoId"] = g.Key.biao, ["fenBiaoName"] = g.First()["ssfbiaomc"],
                    ["fenBaoId"] = g.Key.bao, ["fenBaoName"] = g.First()["ssfbaomc"],
                    ["childrenList"] = new JArray(g.Select(p =>
                    {
                        var r = recs.LastOrDefault(x => x.Part == p && (string)x.Sub["status"] != "registered" && (string)x.Sub["status"] != "replaced");
                        return new JObject
                        {
                            ["fileType"] = p["name"],
                            ["fileSize"] = r == null ? "" : r.Size.ToString(),
                            ["banben"] = p["version"],
                            ["turnNum"] = round["turnNum"],
                            ["status"] = r == null ? "未上传" : r.Status,
                            ["uploadTime"] = r?.Time ?? "",
                        };
                    })),
                });
            return Reply.Ok(rows);
        }

        /// <summary>
        /// 解密情况：所选项目中本单位已提交且已过截止时间（开标解密）的分包
        /// </summary>
        private Reply Decrypted(Ctx ctx)
        {
            var deny = PlatformHandlers.NeedCompany(ctx);
            if (deny != null) return deny;
            var ids = new HashSet<string>((ctx.Obj["xmIDs"] as JArray ?? new JArray()).Select(t => (string)t));
            var rows = Records(ctx.CompanyId)
                .Where(r => (string)r.Sub["status"] == "uploaded" && ids.Contains((string)r.Part?["id"]) && Store.IsClosed(r.Round))
                .GroupBy(r => (string)r.Part["ssfbaoid"])
                .Select(g => new JObject
                {
                    ["fenbiaoId"] = g.First().Part["ssfbiaoid"], ["fenbiaoName"] = g.First().Part["ssfbiaomc"],
                    ["fenbaoId"] = g.Key, ["fenbaoName"] = g.First().Part["ssfbaomc"],
                    ["gmid"] = g.First().Sub["files"][0]["gmMd5"], ["status"] = "已解密",
                });
            return Reply.Ok(rows);
        }

        #region 导出

        /// <summary>
        /// 上传情况导出：/toc_bd_upload_and_download_list/{文件名}，本单位全部上传记录（没有记录时只有表头）
        /// </summary>
        private Reply UploadListExport(Ctx ctx)
        {
            if (string.IsNullOrEmpty(ctx.CompanyId)) return Reply.FileError(401, "请先选择投标单位");
            string name = Path.GetFileName(ctx.Path.Substring("/toc_bd_upload_and_download_list/".Length));
            if (name.Length == 0) return Reply.FileError(400, "缺少文件名");
            var recs = Records(ctx.CompanyId);
            if (Path.GetExtension(name).Length == 0) name += ".xlsx";
            return Reply.Download(Workbook("上传情况", recs, false), name);
        }

        /// <summary>
        /// 投标情况统计导出：{接口}_({项目编号,…})_{供应商名称}[_1|_2]；_1 只含已提交的，_2 含全部
        /// </summary>
        private Reply StatExport(Ctx ctx, string title)
        {
            if (string.IsNullOrEmpty(ctx.CompanyId)) return Reply.FileError(401, "请先选择投标单位");
            int open = ctx.Path.IndexOf("_(", StringComparison.Ordinal), close = ctx.Path.IndexOf(")_", open, StringComparison.Ordinal);
            if (close < 0) return Reply.FileError(400, "导出参数不正确");
            var codes = ctx.Path.Substring(open + 2, close - open - 2).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string gysName = ctx.Path.Substring(close + 2);
            string variant = gysName.EndsWith("_1") || gysName.EndsWith("_2") ? gysName.Substring(gysName.Length - 1) : null;
            if (variant != null && gysName.Substring(0, gysName.Length - 2) == ctx.CompanyName) gysName = ctx.CompanyName;
            if (gysName != ctx.CompanyName) return Reply.FileError(403, "供应商与登录信息不一致");
            var recs = Records(ctx.CompanyId).Where(r => codes.Length == 0 || codes.Contains((string)r.Project?["pcItemCode"]))
                .Where(r => variant != "1" || (string)r.Sub["status"] == "uploaded").ToList();
            string file = $"{title}_{string.Join(",", codes)}_{ctx.CompanyName}.xlsx";
            return Reply.Download(Workbook(title, recs, title.Contains("树状")), file);
        }

        /// <summary>
        /// 记录表：列表，或按 项目 › 分标 › 分包 › 文件 缩进的树
        /// </summary>
        private static byte[] Workbook(string title, List<Rec> recs, bool tree)
        {
            var wb = new XSSFWorkbook();
            var sheet = wb.CreateSheet(title);
            int row = 0;
            var header = sheet.CreateRow(row++);
            for (int i = 0; i < RecordColumns.Length; i++) header.CreateCell(i).SetCellValue(RecordColumns[i]);
            string lastProject = null, lastBiao = null, lastBao = null;
            foreach (var r in recs.OrderBy(r => (string)r.Project?["pcItemCode"]).ThenBy(r => (string)r.Part["ssfbiaoid"]).ThenBy(r => (string)r.Part["ssfbaoid"]).ThenBy(r => r.Time))
            {
                string[] values =
                {
                    (string)r.Project?["pcItemCode"], (string)r.Project?["pcItemName"], (string)r.Round?["turnNum"],
                    (string)r.Part["ssfbiaomc"], (string)r.Part["ssfbaomc"], (string)r.Part["ssfbaobh"], (string)r.Part["name"],
                    r.Files, r.Size.ToString(), r.Status, r.Time,
                };
                if (tree)
                {
                    // 树：项目、分标、分包各占一行，文件行只填后面几列
                    string p = values[0], b = p + values[3], k = b + values[4];
                    if (p != lastProject) { var x = sheet.CreateRow(row++); x.CreateCell(0).SetCellValue(values[0]); x.CreateCell(1).SetCellValue(values[1]); x.CreateCell(2).SetCellValue(values[2]); lastProject = p; lastBiao = lastBao = null; }
                    if (b != lastBiao) { sheet.CreateRow(row++).CreateCell(3).SetCellValue(values[3]); lastBiao = b; lastBao = null; }
                    if (k != lastBao) { var x = sheet.CreateRow(row++); x.CreateCell(4).SetCellValue(values[4]); x.CreateCell(5).SetCellValue(values[5]); lastBao = k; }
                    for (int i = 0; i < 6; i++) values[i] = null;
                }
                var line = sheet.CreateRow(row++);
                for (int i = 0; i < values.Length; i++)
                    if (values[i] != null) line.CreateCell(i).SetCellValue(values[i]);
            }
            using (var ms = new MemoryStream())
            {
                wb.Write(ms, true);
                return ms.ToArray();
            }
        }

        #endregion
    }
}
