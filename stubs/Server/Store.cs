// 服务端替身的数据：数据文件夹里的 seed.json（平台发布的内容，只读）和 state.json（客户端提交的一切），
// 分片在 chunks/<密文MD5>/<序号>，合并后的整文件在 files/<密文MD5>，邮件在 mail/，导出在内存里生成。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudBiddingServer
{
    /// <summary>
    /// JSON 文件存储：seed.json 只读，state.json 随每次修改保存
    /// </summary>
    internal sealed class Store
    {
        public readonly string Dir;
        public readonly JObject Seed;
        public readonly JObject State;
        /// <summary>所有 state 的读写都在这把锁里</summary>
        public readonly object Lock = new object();
        private readonly string _stateFile;

        public Store(string dir)
        {
            Dir = dir;
            string seedFile = Path.Combine(dir, "seed.json");
            if (!File.Exists(seedFile)) throw new FileNotFoundException("数据文件夹里没有 seed.json", seedFile);
            Seed = JObject.Parse(File.ReadAllText(seedFile));
            _stateFile = Path.Combine(dir, "state.json");
            State = File.Exists(_stateFile) ? JObject.Parse(File.ReadAllText(_stateFile)) : new JObject();
        }

        public void Save()
        {
            string tmp = _stateFile + ".tmp";
            File.WriteAllText(tmp, State.ToString(Formatting.Indented));
            if (File.Exists(_stateFile)) File.Delete(_stateFile);
            File.Move(tmp, _stateFile);
        }

        /// <summary>state 里的列表（没有则建）</summary>
        public JArray List(string name) => State[name] as JArray ?? (JArray)(State[name] = new JArray());

        /// <summary>state 里的字典（没有则建）</summary>
        public JObject Map(string name) => State[name] as JObject ?? (JObject)(State[name] = new JObject());

        /// <summary>数据文件夹下的子路径，目录自动创建</summary>
        public string PathOf(string folder, string name = null)
        {
            string d = Path.Combine(Dir, folder);
            Directory.CreateDirectory(d);
            return name == null ? d : Path.Combine(d, name);
        }

        public IEnumerable<JObject> SeedList(string name) => (Seed[name] as JArray ?? new JArray()).OfType<JObject>();

        #region 平台发布的数据

        public IEnumerable<JObject> Projects => SeedList("projects");
        public IEnumerable<JObject> Parts => SeedList("parts");

        public JObject Project(string id) => Projects.FirstOrDefault(p => (string)p["id"] == id);

        public IEnumerable<JObject> Rounds(JObject project) => (project?["rounds"] as JArray ?? new JArray()).OfType<JObject>();

        /// <summary>轮次及其所属项目</summary>
        public bool FindRound(string roundId, out JObject project, out JObject round)
        {
            foreach (var p in Projects)
                foreach (var r in Rounds(p))
                    if ((string)r["turnId"] == roundId) { project = p; round = r; return true; }
            project = round = null;
            return false;
        }

        /// <summary>项目当前的轮次（轮次号最大的一轮）</summary>
        public JObject CurrentRound(JObject project) =>
            Rounds(project).OrderByDescending(r => int.TryParse((string)r["turnNum"], out var n) ? n : 0).FirstOrDefault();

        public JObject Part(string id) => Parts.FirstOrDefault(p => (string)p["id"] == id);

        public IEnumerable<JObject> Slots(JObject part) => (part?["slots"] as JArray ?? new JArray()).OfType<JObject>();

        #endregion

        #region 时间

        public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>平台的时钟是北京时间（UTC+8），截止时间和记录时间都按它计</summary>
        public static DateTime PlatformNow => DateTime.UtcNow.AddHours(8);

        public static string Now => PlatformNow.ToString(TimeFormat, CultureInfo.InvariantCulture);

        public static DateTime? ParseTime(string text) =>
            DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : (DateTime?)null;

        /// <summary>轮次截止时间已过</summary>
        public static bool IsClosed(JObject round)
        {
            var end = ParseTime((string)round?["zbEndDate"]);
            return end != null && PlatformNow > end.Value;
        }

        #endregion
    }
}
