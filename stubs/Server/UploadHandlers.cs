// 服务端替身：投标文件的登记、分片上传（分片 MD5、"已有此分片"、合并与整文件校验）、撤回、上传状态和合同信息。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CloudBiddingServer
{
    /// <summary>
    /// 一次登记（state.submissions 的一项）：{id, gysId, gysName, tblxrId, partId, fenbaoId, appVer, time, status, uploadTime,
    /// files:[{id, slotId, wjxqId, ysmd5, jmmd5, name, gmMd5, size, chunks, status}]}；
    /// status：registered → uploaded（全部文件到齐）→ replaced（同一招标文件又传了新的）/ withdrawn（撤回）
    /// </summary>
    internal sealed class UploadHandlers
    {
        private readonly Store _s;

        public UploadHandlers(Store store) { _s = store; }

        public void Register(ServerHost h)
        {
            h.Route("/tender/file_info", FileInfo);
            h.Route("/cbt_api/tender/check_file", CheckChunk);
            h.Route("/tender", UploadChunk);
            h.Route("/cbt_api/tender/check_file2", CheckFile);
            h.Route("/projects", UploadedParts);
            h.Route("/tender/undo/all", Undo);
            h.Route("/tender/undo/file", UndoAll);
            h.Route("/UploadContractFile", ContractInfo);
        }

        internal static IEnumerable<JObject> Submissions(Store s, string gysId) =>
            s.List("submissions").OfType<JObject>().Where(x => (string)x["gysId"] == gysId);

        private JObject RoundOfPart(JObject part)
        {
            _s.FindRound((string)part?["sslc"], out _, out var round);
            return round;
        }

        /// <summary>
        /// 登记一个招标文件要上传的文件（Cbbwjsc）
        /// </summary>
        private Reply FileInfo(Ctx ctx)
        {
            var deny = PlatformHandlers.NeedCompany(ctx);
            if (deny != null) return deny;
            var body = ctx.Obj;
            if ((string)body["gysId"] != ctx.CompanyId) return Reply.Fail(403, "供应商与登录信息不一致");
            string partId = (string)body["bbwjxxID"];
            var part = _s.Part(partId);
            if (part == null) return Reply.Fail(404, "招标文件不存在：" + partId);
            if (Store.IsClosed(RoundOfPart(part))) return Reply.Fail(500, "已过投标截止时间，不能上传");
            var slotIds = new HashSet<string>(_s.Slots(part).Select(x => (string)x["id"]));
            var files = new JArray();
            foreach (var content in (body["bbwjscxx"] as JArray ?? new JArray()).OfType<JObject>())
            {
                string slotId = (string)content["bbwjscxxID"];
                if (!slotIds.Contains(slotId)) return Reply.Fail(400, "文件内容不属于该招标文件：" + slotId);
                foreach (var f in (content["wjxx"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    if (string.IsNullOrEmpty((string)f["id"]) || string.IsNullOrEmpty((string)f["ysmd5"])) return Reply.Fail(400, "文件信息不完整");
                    files.Add(new JObject
                    {
                        ["id"] = f["id"], ["slotId"] = slotId, ["wjxqId"] = content["wjxqID"],
                        ["ysmd5"] = f["ysmd5"], ["jmmd5"] = f["jmmd5"], ["name"] = f["name"],
                        ["gmMd5"] = null, ["size"] = 0, ["chunks"] = 0, ["status"] = "registered",
                    });
                }
            }
            if (files.Count == 0) return Reply.Fail(400, "没有要上传的文件");
            string id = Guid.NewGuid().ToString("N");
            lock (_s.Lock)
            {
                _s.List("submissions").Add(new JObject
                {
                    ["id"] = id, ["gysId"] = ctx.CompanyId, ["gysName"] = ctx.CompanyName, ["tblxrId"] = body["tblxrId"],
                    ["partId"] = partId, ["fenbaoId"] = body["fenbaoId"], ["appVer"] = body["appVer"],
                    ["time"] = Store.Now, ["status"] = "registered", ["uploadTime"] = null, ["files"] = files,
                });
                _s.Save();
            }
            return Reply.Ok(new JObject { ["code"] = "200", ["msg"] = id }, "登记成功");
        }

        /// <summary>
        /// 本单位待上传的文件：按登记的文件 ID，或按已关联的密文 MD5（客户端收到"已有分片"后改用它作文件 ID）
        /// </summary>
        private List<JObject> PendingFiles(string gysId, string fileId) =>
            Submissions(_s, gysId).Where(x => (string)x["status"] == "registered")
                .SelectMany(x => ((JArray)x["files"]).OfType<JObject>())
                .Where(f => (string)f["id"] == fileId || (string)f["gmMd5"] == fileId).ToList();

        private string ChunkFile(string gmMd5, int chunkId)
        {
            string dir = _s.PathOf("chunks", gmMd5.ToLowerInvariant());
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, chunkId.ToString());
        }

        private static string Md5OfFile(string file)
        {
            using (var md5 = MD5.Create())
            using (var fs = File.OpenRead(file))
                return string.Concat(md5.ComputeHash(fs).Select(b => b.ToString("x2")));
        }

        private static string Md5OfText(string text) => PlatformHandlers.Md5Hex(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// 表单的公共检查：身份、供应商、分片序号、密文 MD5，并把登记的文件和密文关联起来
        /// </summary>
        private Reply ReadChunkForm(Ctx ctx, out string gm, out int chunkId, out int chunks)
        {
            gm = ctx.Field("gmgfMd5").ToLowerInvariant();
            int.TryParse(ctx.Field("chunkID"), out chunkId);
            int.TryParse(ctx.Field("chunks"), out chunks);
            var deny = PlatformHandlers.NeedCompany(ctx);
            if (deny != null) return deny;
            if (ctx.Field("gysID") != ctx.CompanyId) return Reply.Fail(403, "供应商与登录信息不一致");
            if (gm.Length != 32) return Reply.Fail(400, "密文MD5不正确");
            if (chunks < 1 || chunkId < 1 || chunkId > chunks) return Reply.Fail(400, "分片序号不正确");
            long.TryParse(ctx.Field("gmSize"), out long size);
            lock (_s.Lock)
            {
                var files = PendingFiles(ctx.CompanyId, ctx.Field("ggfileid"));
                if (files.Count == 0) return Reply.Fail(404, "文件未登记：" + ctx.Field("ggfileid"));
                foreach (var f in files)
                {
                    if ((string)f["gmMd5"] != null && (string)f["gmMd5"] != gm) return Reply.Fail(400, "文件与登记时的密文不一致");
                    f["gmMd5"] = gm;
                    f["size"] = size;
                    f["chunks"] = chunks;
                }
                _s.Save();
            }
            return null;
        }

        /// <summary>
        /// 上传前检查：已有此分片时 msg 为 32 位的文件 ID（密文 MD5）；最后一片核对文件特征码
        /// </summary>
        private Reply CheckChunk(Ctx ctx)
        {
            var err = ReadChunkForm(ctx, out string gm, out int chunkId, out int chunks);
            if (err != null) return err;
            string flag = ctx.Field("checkFlagMD5");
            if (chunkId == chunks && flag.Length > 0)
            {
                // 特征码 = MD5(文件ID+文件名+原文MD5+密文MD5+密文大小+标包ID+供应商ID) + MD5(各分片"MD5分片最后时刻第n Hash行统计")
                var sb = new StringBuilder();
                for (int j = 1; j <= chunks; j++)
                {
                    string md5;
                    if (j == chunks) md5 = ctx.Field("chunkMd5");
                    else if (File.Exists(ChunkFile(gm, j))) md5 = Md5OfFile(ChunkFile(gm, j));
                    else return Reply.Fail(400, $"分片{j}缺失");
                    sb.Append(md5).Append("分片最后时刻第").Append(j).Append("Hash行统计");
                }
                string expect = Md5OfText(ctx.Field("ggfileid") + ctx.Field("ggfilename") + ctx.Field("ggmd5") + ctx.Field("gmgfMd5")
                    + ctx.Field("gmSize") + ctx.Field("saveFileId") + ctx.Field("gysID")) + Md5OfText(sb.ToString());
                if (!expect.Equals(flag, StringComparison.OrdinalIgnoreCase)) return Reply.Fail(400, "文件特征码校验失败");
            }
            string chunk = ChunkFile(gm, chunkId);
            if (File.Exists(chunk) && Md5OfFile(chunk).Equals(ctx.Field("chunkMd5"), StringComparison.OrdinalIgnoreCase))
                return Reply.Ok(null, gm);
            return Reply.Ok(null, "分片待上传");
        }

        /// <summary>
        /// 接收一个分片：核对大小和 MD5 后存入 chunks/&lt;密文MD5&gt;/&lt;序号&gt;
        /// </summary>
        private Reply UploadChunk(Ctx ctx)
        {
            var err = ReadChunkForm(ctx, out string gm, out int chunkId, out _);
            if (err != null) return err;
            if (!ctx.Files.TryGetValue("file", out var file)) return Reply.Fail(400, "没有分片数据");
            byte[] data = file.Value;
            if (long.TryParse(ctx.Field("currentSizeChunk"), out long size) && size != data.Length) return Reply.Fail(400, "分片大小不符");
            if (!PlatformHandlers.Md5Hex(data).Equals(ctx.Field("chunkMd5"), StringComparison.OrdinalIgnoreCase)) return Reply.Fail(400, "分片MD5校验失败");
            string target = ChunkFile(gm, chunkId);
            string tmp = target + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllBytes(tmp, data);
            lock (_s.Lock)
            {
                if (File.Exists(target)) File.Delete(target);
                File.Move(tmp, target);
            }
            return Reply.Ok(null, "分片上传成功");
        }

        /// <summary>
        /// 全部分片到齐后合并为 files/&lt;密文MD5&gt;，核对大小和 MD5，登记的文件记为已上传
        /// </summary>
        private Reply CheckFile(Ctx ctx)
        {
            var deny = PlatformHandlers.NeedCompany(ctx);
            if (deny != null) return deny;
            string fid = ctx.Str("FidMD5") ?? string.Empty;
            int chunkNum = (int?)ctx.Obj["ChunkNum"] ?? 0;
            lock (_s.Lock)
            {
                var files = PendingFiles(ctx.CompanyId, fid).Where(f => (string)f["gmMd5"] != null).ToList();
                if (files.Count == 0) return Reply.Fail(404, "文件未登记：" + fid);
                string gm = (string)files[0]["gmMd5"];
                long size = (long)files[0]["size"];
                if (chunkNum != (int)files[0]["chunks"]) return Reply.Fail(400, "分片数不符");
                string whole = _s.PathOf("files", gm);
                if (!File.Exists(whole) || Md5OfFile(whole) != gm)
                {
                    for (int j = 1; j <= chunkNum; j++)
                        if (!File.Exists(ChunkFile(gm, j))) return Reply.Fail(400, $"分片{j}缺失");
                    string tmp = whole + ".tmp";
                    using (var output = File.Create(tmp))
                        for (int j = 1; j <= chunkNum; j++)
                            using (var input = File.OpenRead(ChunkFile(gm, j))) input.CopyTo(output);
                    if (new System.IO.FileInfo(tmp).Length != size || Md5OfFile(tmp) != gm)
                    {
                        File.Delete(tmp);
                        return Reply.Fail(400, "文件校验失败：合并后的大小或MD5与上传时不一致");
                    }
                    if (File.Exists(whole)) File.Delete(whole);
                    File.Move(tmp, whole);
                }
                var subs = Submissions(_s, ctx.CompanyId).Where(x => (string)x["status"] == "registered"
                    && ((JArray)x["files"]).Any(f => files.Contains(f))).ToList();
                if (subs.Any(x => Store.IsClosed(RoundOfPart(_s.Part((string)x["partId"])))))
                    return Reply.Fail(500, "已过投标截止时间，不能上传");
                foreach (var f in files) { f["status"] = "uploaded"; f["uploadTime"] = Store.Now; }
                foreach (var sub in subs)
                {
                    if (((JArray)sub["files"]).Any(f => (string)f["status"] != "uploaded")) continue;
                    foreach (var old in Submissions(_s, ctx.CompanyId).Where(x => (string)x["status"] == "uploaded"
                        && (string)x["partId"] == (string)sub["partId"] && (string)x["fenbaoId"] == (string)sub["fenbaoId"]))
                        old["status"] = "replaced";
                    sub["status"] = "uploaded";
                    sub["uploadTime"] = Store.Now;
                }
                _s.Save();
            }
            return Reply.Ok(null, "文件上传完成");
        }

        /// <summary>
        /// 给出的招标文件中本单位已上传的
        /// </summary>
        private Reply UploadedParts(Ctx ctx)
        {
            var deny = PlatformHandlers.NeedCompany(ctx);
            if (deny != null) return deny;
            if ((ctx.Str("gysId") ?? ctx.CompanyId) != ctx.CompanyId) return Reply.Fail(403, "供应商与登录信息不一致");
            var ids = (ctx.Obj["ids"] as JArray ?? new JArray()).Select(t => (string)t).ToList();
            lock (_s.Lock)
            {
                var uploaded = new HashSet<string>(Submissions(_s, ctx.CompanyId).Where(x => (string)x["status"] == "uploaded").Select(x => (string)x["partId"]));
                return Reply.Ok(ids.Where(uploaded.Contains).Distinct());
            }
        }

        /// <summary>
        /// 撤回本单位一个招标文件的登记和上传；截止后不能撤回
        /// </summary>
        private string Withdraw(string gysId, string partId)
        {
            var part = _s.Part(partId);
            var subs = Submissions(_s, gysId).Where(x => (string)x["partId"] == partId
                && ((string)x["status"] == "uploaded" || (string)x["status"] == "registered")).ToList();
            if (part == null || subs.Count == 0) return "没有可撤回的文件：" + partId;
            if (Store.IsClosed(RoundOfPart(part))) return "已过投标截止时间，不能撤回";
            foreach (var sub in subs)
            {
                sub["status"] = "withdrawn";
                sub["withdrawTime"] = Store.Now;
            }
            return null;
        }

        private Reply Undo(Ctx ctx)
        {
            var deny = PlatformHandlers.NeedCompany(ctx);
            if (deny != null) return deny;
            string partId = ctx.Str("id") ?? string.Empty;
            string type = ctx.Str("file");
            var part = _s.Part(partId);
            if (part != null && !string.IsNullOrEmpty(type) && (string)part["sswjlx"] != type) return Reply.Fail(400, "文件类型与招标文件不符");
            lock (_s.Lock)
            {
                string err = Withdraw(ctx.CompanyId, partId);
                if (err != null) return Reply.Fail(404, err);
                _s.Save();
            }
            return Reply.Ok(null, "撤回成功");
        }

        private Reply UndoAll(Ctx ctx)
        {
            var deny = PlatformHandlers.NeedCompany(ctx);
            if (deny != null) return deny;
            var ids = (ctx.Str("ids") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToList();
            lock (_s.Lock)
            {
                var errors = ids.Select(id => Withdraw(ctx.CompanyId, id)).Where(e => e != null).ToList();
                if (ids.Count == 0 || errors.Count == ids.Count) return Reply.Fail(404, errors.FirstOrDefault() ?? "没有可撤回的文件");
                _s.Save();
            }
            return Reply.Ok(null, "撤回成功");
        }

        /// <summary>
        /// 合同与发票信息（HeTFaPInformation）
        /// </summary>
        private Reply ContractInfo(Ctx ctx)
        {
            var deny = PlatformHandlers.NeedCompany(ctx);
            if (deny != null) return deny;
            var info = ctx.Obj["Information"] as JArray;
            if (info == null || info.Count == 0) return Reply.Fail(400, "没有合同信息");
            if (info.OfType<JObject>().Any(i => !string.IsNullOrEmpty((string)i["gysId"]) && (string)i["gysId"] != ctx.CompanyId))
                return Reply.Fail(403, "供应商与登录信息不一致");
            lock (_s.Lock)
            {
                _s.List("contracts").Add(new JObject { ["time"] = Store.Now, ["gysId"] = ctx.CompanyId, ["gysName"] = ctx.CompanyName, ["information"] = info });
                _s.Save();
            }
            return Reply.Ok(null, "合同信息已保存");
        }
    }
}
