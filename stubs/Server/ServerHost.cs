// 本机的服务端替身（stubs/Server）：投标平台、天眼查企业查询、发票查验服务和邮件接收（SMTP），都在 127.0.0.1 上运行。
// Server replacement for this machine: the bidding platform, the company lookup (TianYanCha), the invoice
// service and the mail server that the program's resources name, answered from a data folder (seed.json
// plus everything clients send). HttpListener on 127.0.0.1:<httpPort>; TYC root = /tyc, invoice root = /fp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudBiddingServer
{
    /// <summary>
    /// 服务端替身的宿主：HTTP 监听、路由、身份标头解密和 SMTP 接收
    /// </summary>
    public sealed class ServerHost
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Func<Ctx, Reply>> _routes = new Dictionary<string, Func<Ctx, Reply>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<KeyValuePair<string, Func<Ctx, Reply>>> _prefixRoutes = new List<KeyValuePair<string, Func<Ctx, Reply>>>();
        private SmtpReceiver _smtp;
        private volatile bool _running;

        internal Store Store { get; private set; }
        internal HeaderCrypto Crypto { get; private set; }

        /// <summary>
        /// "http://127.0.0.1:&lt;port&gt;"
        /// </summary>
        public string BaseUri { get; private set; }
        public string DataDir { get; private set; }
        public int SmtpPort { get; private set; }

        private ServerHost() { }

        /// <summary>
        /// 启动：dataDir 必须已有 seed.json
        /// </summary>
        public static ServerHost Start(string dataDir, int httpPort, int smtpPort)
        {
            var host = new ServerHost();
            host.DataDir = Path.GetFullPath(dataDir);
            host.Store = new Store(host.DataDir);
            host.Crypto = HeaderCrypto.Load();
            host.BaseUri = "http://127.0.0.1:" + httpPort;
            host.SmtpPort = smtpPort;
            new PlatformHandlers(host.Store).Register(host);
            new UploadHandlers(host.Store).Register(host);
            new ReportHandlers(host.Store).Register(host);
            try
            {
                host._listener.Prefixes.Add(host.BaseUri + "/");
                host._listener.Start();
                host._running = true;
                Task.Run(host.AcceptLoop);
                host._smtp = SmtpReceiver.Start(Path.Combine(host.DataDir, "mail"), smtpPort);
            }
            catch
            {
                host.Stop();
                throw;
            }
            return host;
        }

        public void Stop()
        {
            _running = false;
            try { _listener.Stop(); _listener.Close(); } catch { }
            _smtp?.Stop();
        }

        /// <summary>
        /// 把随附的样例数据（stubs/Server/seed/*）复制到 targetDir
        /// </summary>
        public static void CopySeed(string targetDir)
        {
            string seed = FindShipped("seed");
            if (seed == null) throw new DirectoryNotFoundException("seed folder of the server replacement not found");
            CopyDir(seed, targetDir);
        }

        private static void CopyDir(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
            foreach (var d in Directory.GetDirectories(from)) CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
        }

        /// <summary>
        /// 找随附的文件夹（seed、keys）：先在程序集旁边找，再向上找 stubs/Server/
        /// </summary>
        internal static string FindShipped(string name)
        {
            // 测试运行器可能影子复制程序集，所以先看原始位置（CodeBase）和应用程序目录
            var dirs = new List<string>();
            try { dirs.Add(Path.GetDirectoryName(new Uri(typeof(ServerHost).Assembly.CodeBase).LocalPath)); } catch { }
            dirs.Add(AppDomain.CurrentDomain.BaseDirectory);
            dirs.Add(Path.GetDirectoryName(typeof(ServerHost).Assembly.Location));
            foreach (var dir in dirs.Where(d => !string.IsNullOrEmpty(d)))
            {
                if (Directory.Exists(Path.Combine(dir, name))) return Path.Combine(dir, name);
                for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
                {
                    string p = Path.Combine(d.FullName, "stubs", "Server", name);
                    if (Directory.Exists(p)) return p;
                }
            }
            return null;
        }

        internal void Route(string path, Func<Ctx, Reply> handler) => _routes[path] = handler;
        internal void RoutePrefix(string prefix, Func<Ctx, Reply> handler) => _prefixRoutes.Add(new KeyValuePair<string, Func<Ctx, Reply>>(prefix, handler));

        private async Task AcceptLoop()
        {
            while (_running)
            {
                HttpListenerContext c;
                try { c = await _listener.GetContextAsync(); }
                catch { if (_running) continue; return; }
                _ = Task.Run(() => Handle(c));
            }
        }

        private void Handle(HttpListenerContext c)
        {
            Reply reply;
            string path = Uri.UnescapeDataString(c.Request.Url.AbsolutePath);
            if (path.Length > 1) path = path.TrimEnd('/');
            try
            {
                var ctx = new Ctx(this, c.Request, path);
                var handler = FindHandler(path);
                if (handler == null)
                    reply = Reply.NotFound("接口不存在：" + path);
                else if (!ctx.Anonymous && !ctx.Identified)
                    reply = ctx.IsDownload ? Reply.FileError(401, "非法请求：身份标头缺失或无法解密") : Reply.Fail(401, "非法请求：身份标头缺失或无法解密");
                else
                    reply = handler(ctx);
            }
            catch (JsonException ex)
            {
                reply = Reply.Fail(400, "请求格式不正确：" + ex.Message);
            }
            catch (Exception ex)
            {
                Log("error " + path + ": " + ex);
                reply = new Reply { Status = 500, Json = new JObject { ["code"] = 500, ["msg"] = "服务器内部错误：" + ex.Message, ["data"] = null } };
            }
            if (Verbose) Log($"{c.Request.HttpMethod} {path} -> {reply.Status} {(reply.File != null ? reply.FileName : (string)reply.Json["code"] + " " + (string)reply.Json["msg"])}");
            try
            {
                reply.Write(c.Response);
            }
            catch (Exception ex) { Log("write " + path + ": " + ex.Message); }
        }

        private Func<Ctx, Reply> FindHandler(string path)
        {
            if (_routes.TryGetValue(path, out var h)) return h;
            foreach (var p in _prefixRoutes)
                if (path.StartsWith(p.Key, StringComparison.OrdinalIgnoreCase)) return p.Value;
            return null;
        }

        /// <summary>控制台程序把每个请求记到标准输出</summary>
        internal static bool Verbose;

        internal static void Log(string text)
        {
            try { Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] {text}"); } catch { }
        }
    }

    /// <summary>
    /// 一次请求：路径、正文、表单、调用方身份（Kpowc → uuid，gys → 供应商）
    /// </summary>
    internal sealed class Ctx
    {
        public readonly HttpListenerRequest Request;
        public readonly string Path;
        public readonly byte[] Body;
        public readonly string Uuid;
        public readonly string CompanyId = string.Empty;
        public readonly string CompanyName = string.Empty;
        public readonly bool Identified;
        /// <summary>无需身份标头的请求（安装包下载用的是普通 HttpClient）</summary>
        public bool Anonymous => Path.StartsWith("/download/", StringComparison.OrdinalIgnoreCase);
        /// <summary>文件下载类请求（错误以 text/html 的 JSON 返回）</summary>
        public bool IsDownload => Request.HttpMethod == "GET" && !Path.EndsWith("/getIpInfo", StringComparison.OrdinalIgnoreCase);
        public string BaseUri => "http://" + (Request.Headers["Host"] ?? Request.Url.Authority);
        public string RemoteIp
        {
            // Mono throws here once the client has closed the connection.
            get { try { return Request.RemoteEndPoint?.Address.ToString() ?? string.Empty; } catch (NullReferenceException) { return string.Empty; } }
        }

        private JToken _json;
        private bool _jsonRead;
        private Dictionary<string, string> _form;
        private Dictionary<string, KeyValuePair<string, byte[]>> _files;

        public Ctx(ServerHost host, HttpListenerRequest request, string path)
        {
            Request = request;
            Path = path;
            using (var ms = new MemoryStream())
            {
                if (request.HasEntityBody) request.InputStream.CopyTo(ms);
                Body = ms.ToArray();
            }
            string kpowc = request.Headers["Kpowc"];
            if (string.IsNullOrEmpty(kpowc) || host.Crypto == null) return;
            try
            {
                Uuid = host.Crypto.DecryptKpowc(kpowc);
                var gys = request.Headers["gys"];
                if (string.IsNullOrEmpty(gys)) return;
                var company = JObject.Parse(HeaderCrypto.AesDecrypt(gys, Uuid));
                CompanyId = (string)company["id"] ?? string.Empty;
                CompanyName = (string)company["name"] ?? string.Empty;
                Identified = true;
            }
            catch (Exception ex)
            {
                ServerHost.Log("identity " + path + ": " + ex.Message);
            }
        }

        /// <summary>
        /// 其它加密标头（ipAddress、appVersion、callTime…）的明文
        /// </summary>
        public string Header(string name)
        {
            var v = Request.Headers[name];
            if (string.IsNullOrEmpty(v) || Uuid == null) return string.Empty;
            try { return HeaderCrypto.AesDecrypt(v, Uuid); } catch { return string.Empty; }
        }

        public string Text => Encoding.UTF8.GetString(Body);

        /// <summary>
        /// JSON 正文；空正文为 null
        /// </summary>
        public JToken Json
        {
            get
            {
                if (!_jsonRead)
                {
                    _jsonRead = true;
                    var t = Text.Trim();
                    _json = t.Length == 0 ? null : JToken.Parse(t);
                }
                return _json;
            }
        }

        public JObject Obj => Json as JObject ?? new JObject();

        public string Str(string name) => Obj[name]?.Type == JTokenType.Null ? null : (string)Obj[name];

        /// <summary>
        /// multipart/form-data 的字符串字段
        /// </summary>
        public Dictionary<string, string> Form { get { ReadForm(); return _form; } }

        /// <summary>
        /// multipart/form-data 的文件字段：名称 → (文件名, 内容)
        /// </summary>
        public Dictionary<string, KeyValuePair<string, byte[]>> Files { get { ReadForm(); return _files; } }

        private void ReadForm()
        {
            if (_form != null) return;
            _form = new Dictionary<string, string>();
            _files = new Dictionary<string, KeyValuePair<string, byte[]>>();
            if (Request.ContentType == null || !Request.ContentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase)) return;
            var content = new ByteArrayContent(Body);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(Request.ContentType);
            var provider = content.ReadAsMultipartAsync().GetAwaiter().GetResult();
            foreach (var part in provider.Contents)
            {
                var cd = part.Headers.ContentDisposition;
                string name = cd?.Name?.Trim('"') ?? string.Empty;
                string fileName = cd?.FileNameStar ?? cd?.FileName?.Trim('"');
                if (fileName != null)
                    _files[name] = new KeyValuePair<string, byte[]>(fileName, part.ReadAsByteArrayAsync().GetAwaiter().GetResult());
                else
                    _form[name] = part.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }

        public string Field(string name) => Form.TryGetValue(name, out var v) ? v : string.Empty;
    }

    /// <summary>
    /// 应答：JSON {"code","msg","data"} 或文件
    /// </summary>
    internal sealed class Reply
    {
        public int Status = 200;
        public JObject Json;
        public byte[] File;
        public string FileName;
        public string ContentType;

        public static Reply Ok(object data, string msg = "操作成功") =>
            new Reply { Json = new JObject { ["code"] = 200, ["msg"] = msg, ["data"] = data == null ? JValue.CreateNull() : JToken.FromObject(data) } };

        public static Reply Fail(int code, string msg) =>
            new Reply { Json = new JObject { ["code"] = code, ["msg"] = msg, ["data"] = null } };

        public static Reply NotFound(string msg) => new Reply { Status = 404, Json = new JObject { ["code"] = 404, ["msg"] = msg, ["data"] = null } };

        /// <summary>
        /// 下载出错：HTTP 错误码 + text/html 的 JSON（客户端按 Msg 解析）
        /// </summary>
        public static Reply FileError(int code, string msg) =>
            new Reply { Status = code, ContentType = "text/html; charset=utf-8", Json = new JObject { ["code"] = code, ["msg"] = msg, ["data"] = null } };

        public static Reply Download(byte[] file, string fileName) =>
            new Reply { File = file, FileName = fileName, ContentType = "application/octet-stream" };

        public void Write(HttpListenerResponse response)
        {
            response.StatusCode = Status;
            byte[] body;
            if (File != null)
            {
                body = File;
                response.ContentType = ContentType;
                // filename= 用百分号编码（客户端 Uri.UnescapeDataString），filename* 供标准解析
                string escaped = Uri.EscapeDataString(FileName).Replace("(", "%28").Replace(")", "%29").Replace("!", "%21").Replace("'", "%27").Replace("*", "%2A");
                response.AddHeader("Content-Disposition", $"attachment; filename={escaped}; filename*=UTF-8''{escaped}");
            }
            else
            {
                body = Encoding.UTF8.GetBytes(Json.ToString(Formatting.None));
                response.ContentType = ContentType ?? "application/json; charset=utf-8";
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }
    }
}
