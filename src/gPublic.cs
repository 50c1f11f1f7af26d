/*
 * Holds application-wide state in static fields and sets up the shared services that the forms
 * use. InitializeUI builds the HTTP client, the mail settings and the task runner from the
 * configuration and logger held here. InitializeWebViewAsync and PostWebMessageAsJson carry JSON
 * both ways between a WebView2 page and C# code, and each message passes through the shared log.
 * Other helpers show Windows toasts, check for the WebView2 runtime, turn Base64 resource strings
 * back into text, and split a slash-separated mail setting into its fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text;
using System.Windows.Forms;
using CloudBiddingFileTool.Forms;
using System.Runtime.CompilerServices;
using CloudBiddingFileTool.Class;
using Microsoft.Toolkit.Uwp.Notifications;
using CloudBiddingFileTool.Properties;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using My.General;
using CLog = CloudBiddingFileTool.Class.CLog;
using CConfig = CloudBiddingFileTool.Class.CConfig;

namespace CloudBiddingFileTool
{
    /// <summary>
    /// Most fields are filled elsewhere; InitializeUI reads gConfig, gLog, gHttpRequestRSAPublicKey
    /// and gMailConfig, so these must be set before it runs.
    /// </summary>
    static class gPublic
    {
        public static int app_version_code = 100;
        public static int web_version_code = 100;
        public static string gAppTitle = "";
        public static string gAppCompany = "";
        public static string gAppVersion = "";
        public static Icon gAppIcon = null;
        public static Image gAppImage = null;
        public static string gAppSplashTitle = "";
        public static Image gAppSplashImage = null;
        public static string gFileKey = null;
        public static string gHttpRequestRSAPublicKey = null;
        public static string gHttpServerUri = null;
        public static string gHttpServerTYCUri = null;
        public static string gMailConfig = null;

        public static frmLogin gFormLogin = null;
        public static frmMain gFormMain = null;
        public static CLog gLog = null;
        public static CConfig gConfig = null;
        public static CUriLocalConfig gUriLocalConfig = null;

        public static CAgent gAgent = null;
        public static CProvider gCompany = null;
        public static CTask gTask = null;
        public static CUKey gUKey = null;

        public static string gHttpServerJGHFPUri = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeUI()
        {
            // Each service is built only while its field is still null, so calling again keeps the
            // instances that already exist.
            if (gTask == null)
            {
                var http = new CHttp(new CUriServerConfig(), gLog, gHttpRequestRSAPublicKey)
                {
                    HttpTimeout = gConfig.GetHttpTimeout(),
                    HttpFileTimeout = gConfig.GetHttpFileTimeout()
                };
                var mailConfig = new CMailConfig(gMailConfig);
                var task = new CTask(http, gLog, mailConfig);
                // The upload limit is applied after construction, before the task is published
                // through gTask.
                task.RequestTaskMaxCount = gConfig.GetUploadMaxCount();
                gTask = task;
            }
            if (gUKey == null)
            {
                gUKey = new CUKey(gLog);
            }
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it; webViewInitCompleted is the
        /// only completion signal, and it does not fire when setup fails or CoreWebView2 stays
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async void InitializeWebViewAsync(WebView2 webView, Action<JsonElement> webJsonReceived, Action<WebView2> webViewInitCompleted = null, bool isDeleteEBWebViewFolder = false)
        {
            string user_data_folder = CPublic.GetFolderApplicationData() + CPublic.GetAppName() + Path.DirectorySeparatorChar;
            // The EBWebView folder is removed before the environment is created, because a running
            // environment would hold its files; a failed delete, such as a locked file, is
            // ignored.
            if (isDeleteEBWebViewFolder)
            {
                string folder = user_data_folder + "EBWebView";  // 删除这个目录
                if (Directory.Exists(folder))
                {
                    try
                    {
                        Directory.Delete(folder, true);
                    }
                    catch { }
                }
            }
            try
            {
                if (!Directory.Exists(user_data_folder)) Directory.CreateDirectory(user_data_folder);
                // The Chromium switch lets pages loaded from file URLs read other local files; the
                // profile is stored under user_data_folder.
                await webView.EnsureCoreWebView2Async(await CoreWebView2Environment.CreateAsync(null, user_data_folder,
                    new CoreWebView2EnvironmentOptions("--allow-file-access-from-files", null, null, false)));
                if (webView.CoreWebView2 == null)
                {
                    gLog.WriteLog(ELogType.Error, "webView.CoreWebView2 为 Null。", "Microsoft.Web.WebView2未安裝");
                    return;
                }
                else
                {
                    string local_distPath = CWebPage.GetDistPath();
                    // The virtual host is mapped only when the dist folder exists; Deny blocks
                    // other origins from loading its resources.
                    if (Directory.Exists(local_distPath))
                    {
                        webView.CoreWebView2.SetVirtualHostNameToFolderMapping(CUriLocalConfig.VIRTUAL_HOST_NAME, local_distPath, CoreWebView2HostResourceAccessKind.Deny);  // 指定windows下安装的文件夹
                    }
                    webView.CoreWebView2.Settings.AreDevToolsEnabled = false;  // 禁用了 F12
                    webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;  // 禁用了类似 Ctrl -、Ctrl 滚轮、Ctrl P 之类的快捷键功能
                }
            }
            catch (Exception ex)
            {
                gLog.WriteLog(ELogType.Error, ex.Message, "webView.CoreWebView2 为 Null。");
                return;
            }
            // The handler is attached only after setup succeeded, so CoreWebView2 is non-null
            // here.
            webView.CoreWebView2.WebMessageReceived += (object sender, CoreWebView2WebMessageReceivedEventArgs e) =>
            {
                if (webJsonReceived == null) return;
                string json = string.Empty;
                JsonElement root;
                try
                {
                    json = e.WebMessageAsJson;
                    // Falls back to the plain string form when the JSON form is empty; if the
                    // message is not a string this throws, and the catch below logs it.
                    if (string.IsNullOrEmpty(json)) json = e.TryGetWebMessageAsString();
                }
                catch (Exception ex)
                {
                    gLog.WriteLog(ELogType.Error, ex.Message, "webView.CoreWebView2.WebMessageReceived获取信息错误");
                    return;
                }
                if (string.IsNullOrEmpty(json)) return;
                try
                {
                    JsonDocument jsonDocument = JsonDocument.Parse(json);
                    if (jsonDocument == null) return;
                    root = jsonDocument.RootElement;
                    // Only JSON objects reach webJsonReceived; arrays, strings and numbers are
                    // dropped without logging.
                    if (root.ValueKind != JsonValueKind.Object) return;
                }
                catch (Exception ex)
                {
                    gLog.WriteLog(ELogType.Error, $"JSON 解析错误, {ex.Message},\r\nJSON: {json}", "webView.CoreWebView2.WebMessageReceived,JSON 解析错误");
                    return;
                }
                // Changes only the logged text, since root was already parsed; for instance
                // {"api":"Console_log",... becomes "Console_log",... so the marker below falls
                // near the start.
                if (json.IndexOf("{\"api\":") != -1)
                {
                    json = json.Replace(json.IndexOf("\",\"api\":") == -1 ? "{\"api\":" : "\",\"api\":", "");
                }
                // Limits the search to the first 38 characters, or to the whole text when it is
                // shorter, for instance 20 for a 20-character message; Console_log messages are
                // not logged.
                int min = json.Length;
                if (min > 38) min = 38;  // 截取前部分 38是长度
                if (json.IndexOf("Console_log", 0, min) == -1)
                {
                    gLog.WriteLog(ELogType.HtmlMessage, json, null);
                }
                try
                {
                    // Exceptions thrown by the handler are logged and go no further, so one bad
                    // message does not stop later ones.
                    webJsonReceived.Invoke(root);
                }
                catch (Exception ex)
                {
                    gLog.WriteLog(ELogType.Error, ex.Message, "webView.CoreWebView2.WebMessageReceived将JSON发送到Web");
                }
            };
            webViewInitCompleted?.Invoke(webView);
        }

        /// <summary>
        /// A null json is posted as an empty string. When called off the UI thread, the post is
        /// queued with BeginInvoke and true is returned at once, so errors inside the queued post
        /// are not caught here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool PostWebMessageAsJson(this WebView2 webView, string json)
        {
            if (json == null) json = string.Empty;
            try
            {
                if (webView.InvokeRequired)
                {
                    webView.BeginInvoke(new Action(() =>
                    {
                        webView.CoreWebView2.PostWebMessageAsJson(json);
                    }));
                }
                else
                {
                    webView.CoreWebView2.PostWebMessageAsJson(json);
                }
            }
            catch (Exception ex)
            {
                gLog.WriteLog(ELogType.Error, ex.Message, "webView.CoreWebView2.PostWebMessageAsJson");
                return false;
            }
            int min = json.Length;
            if (min > 38) min = 38;  // 截取前部分 38是长度
            // Messages with Server_responseServ near their start are not logged.
            if (json.IndexOf("Server_responseServ", 0, min) == -1)
            {
                gLog.WriteLog(ELogType.CSharpMessage, json, null);
            }
            return true;
        }

        /// <summary>
        /// Three states: null means the setting has not yet been read from gConfig.
        /// </summary>
        private static bool? _useWinToast = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PostWinToast(string title, string msg)
        {
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(msg)) return;
            // The setting is read on the first call only, so the activation handler is registered
            // at most once.
            if (!_useWinToast.HasValue)
            {
                _useWinToast = gConfig.GetUseWinToast();
                if (_useWinToast.Value)
                {
                    ToastNotificationManagerCompat.OnActivated += (e) =>
                    {
                        ToastArguments args = ToastArguments.Parse(e.Argument);
                        string argTitle = args.Get("title");
                        string text = $"{argTitle} : {args.Get("msg")}";
                        // Clicking a toast whose title ends in 发生错误 opens an error box; any other
                        // title opens an information box.
                        if (argTitle.EndsWith("发生错误"))
                        {
                            CPublic.ShowError(text, gAppTitle);
                        }
                        else
                        {
                            CPublic.ShowInformation(text, gAppTitle);
                        }
                    };
                }
            }
            if (_useWinToast.HasValue && _useWinToast.Value)
            {
                // The title and msg arguments travel with the toast and are read back by the
                // OnActivated handler.
                new ToastContentBuilder()
                .AddArgument("title", title)  // 参数 = key+value， 用户回应
                .AddArgument("msg", msg)
                .AddText(title)
                .AddText(msg)
                .Show();
            }
        }

        /// <summary>
        /// Returns true when the version query throws or returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsWebView2RuntimeNotFound()
        {
            string version_info = null;
            try
            {
                version_info = CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch { }
            return version_info == null;
        }

        #region 资源混淆

        /// <summary>
        /// Saves PNG_Splash1 as a BMP and hashes it with SHA-256, which gives 32 bytes: bytes 0–15
        /// form the key and bytes 16–31 the IV. Each entry in keys is replaced in place. The method
        /// stops at the first entry that yields an empty string and returns false, which leaves
        /// earlier entries converted and later ones untouched. An empty list returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool MakeResources(List<string> keys)
        {
            using (var stream = new MemoryStream())
            {
                Resources.PNG_Splash1.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                // Rewinds the stream so the hash covers the whole image rather than starting at
                // the end.
                stream.Seek(0, SeekOrigin.Begin);
                var keyHash = CPublic.Hash(CPublic.EHashMethod.SHA256, stream);
                var key = new byte[16];
                var iv = new byte[16];
                Array.Copy(keyHash, 0, key, 0, 16);  // hash的前16个字节
                Array.Copy(keyHash, 16, iv, 0, 16);  // hash的后16个字节
                for (int i = 0; i < keys.Count; i++)
                {
                    keys[i] = MakeResources(key, iv, keys[i]);
                    if (keys[i].Length == 0) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Any failure, such as invalid Base64 or a failed decrypt, returns an empty string, which
        /// the caller treats as failure; a value that really decrypts to empty text looks the same.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string MakeResources(byte[] key, byte[] iv, string value)
        {
            try
            {
                var decData = CGmSSLAsync.Decrypt(Convert.FromBase64String(value), key, iv);  // 解密
                return Encoding.UTF8.GetString(decData);
            }
            catch { }
            return string.Empty;
        }

        #endregion
    }

    /// <summary>
    /// Parses a single string of the form host/port/ssl/from/password/to; for example
    /// h/465/True/f/p/t gives port 465 and SSL on.
    /// </summary>
    class CMailConfig
    {
        public string SmtpHost { get; private set; }
        public int SmtpPort { get; private set; }
        public bool SmtpEnabledSSL { get; private set; }
        public string FromAddress { get; private set; }
        public string FromPassword { get; private set; }
        public string ToAddress { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CMailConfig(string mailConfig)
        {
            // Null or whitespace input, or any count other than six fields (for example, a slash
            // inside the password), leaves every property at its default. A port or flag that
            // cannot be parsed throws FormatException out of the constructor.
            if (!string.IsNullOrWhiteSpace(mailConfig))
            {
                string[] fields = mailConfig.Split('/');
                if (fields.Length == 6)
                {
                    SmtpHost = fields[0];
                    SmtpPort = int.Parse(fields[1]);
                    SmtpEnabledSSL = bool.Parse(fields[2]);
                    FromAddress = fields[3];
                    FromPassword = fields[4];
                    ToAddress = fields[5];
                }
            }
        }
    }
}
