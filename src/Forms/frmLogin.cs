/*
 * Hosts a login web page in a WebView2 control and turns the JSON messages the page posts into
 * background tasks or direct replies. WebJsonReceived validates each message and either queues a
 * request through AddTask or posts an error result back. Web_Request_Completed gets every finished
 * task and posts its data, or an error, back to the page. A valid agent selection saves the agent
 * and company; when IsCheckAppVersion is set, it also starts a version check whose result goes
 * through timerShowDialog so the update prompts run from its Tick. The outcome is reported through
 * DialogResult: OK to continue, Cancel after an accepted update prompt, Abort after a web
 * component upgrade.
 */
using CloudBiddingFileTool.Class;
using CloudBiddingFileTool.Class.HttpEntitys;
using Microsoft.Web.WebView2.Core;
using My.General;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.Json;
using System.Windows.Forms;
using static CloudBiddingFileTool.gPublic;

namespace CloudBiddingFileTool.Forms
{
    public partial class frmLogin : Form
    {
        /// <summary>
        /// When true, a valid AgentSelect first queues an AppVersionRequest, and the form closes
        /// only once that check finishes; when false, the form closes with OK straight away.
        /// </summary>
        public bool IsCheckAppVersion { get; set; } = false;

        public frmLogin()
        {
            InitializeComponent();

            // Navigation is passed as the callback that runs once the web view is initialised; the
            // IsHandleCreated check skips it when the form has no window handle yet.
            gPublic.InitializeWebViewAsync(webView, WebJsonReceived, wv => { if (this.IsHandleCreated) wv.CoreWebView2.Navigate(gPublic.gUriLocalConfig.LoginURI); }, true);

            // Restores the size that frmLogin_FormClosed saved.
            this.Size = gConfig.GetLoginFormSize();
        }

        private void frmLogin_Load(object sender, EventArgs e)
        {
            gPublic.InitializeUI();

            // Removed again in frmLogin_FormClosed, so the shared gUKey event does not keep
            // calling a closed form.
            gUKey.OnPlugChanged += UKey_OnPlugChanged;

            this.Text = string.Format("[{0} V{1}]", gAppTitle, gAppVersion);
            this.Icon = gAppIcon;

            // The web view is initialised asynchronously, so CoreWebView2 may still be null here,
            // and then no navigation happens in Load.
            // The init-completed callback passed in the constructor navigates then.
            if (webView.CoreWebView2 != null)
            {
                try
                {
                    webView.CoreWebView2.Navigate(gPublic.gUriLocalConfig.LoginURI);
                }
                catch (Exception ex)
                {
                    // A navigation failure is only logged and the form stays open.
                    gLog.WriteLog(ELogType.Error, ex.Message, "frmLogin.frmLogin_Load");
                }
            }
        }

        void frmLogin_Shown(object sender, EventArgs e)
        {
            this.Activate();

            // The key is refreshed only when no key info has been read yet.
            if (gUKey.Info == null)
            {
                gUKey.Refresh();
            }
        }

        private void frmLogin_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Saved here and read back by the constructor the next time the form is created.
            gConfig.SetLoginFormSize(this.Size);

            gUKey.OnPlugChanged -= UKey_OnPlugChanged;
        }

        /// <summary>
        /// Passes the plugged key's company to the HTTP client, but only while the form is visible;
        /// a null keyInfo sets both values to empty strings.
        /// </summary>
        public void UKey_OnPlugChanged(object sender, CUKeyInfo keyInfo)
        {
            if (this.Visible)
            {
                string companyID = string.Empty;
                string companyName = string.Empty;
                if (keyInfo != null)
                {
                    companyID = keyInfo.Company.CompanyID;
                    companyName = keyInfo.Company.CompanyName;
                }

                gTask.Http.SetCompanyInfo(companyID, companyName);
            }
        }

        /// <summary>
        /// Set while the prompt logic runs, so a second tick cannot start it again.
        /// </summary>
        private bool _isShowDialog = false;
        void timerShowDialog_Tick(object sender, EventArgs e)
        {
            // Stopping first means each Start from Web_Request_Completed leads to a single run of
            // the prompt logic.
            this.timerShowDialog.Stop();
            // The check and the set happen under the same lock; a tick that arrives while a prompt
            // is open returns without doing anything.
            lock (this.timerShowDialog)
            {
                if (this._isShowDialog)
                    return;

                this._isShowDialog = true;
            }

            timerShowDialog_Tick();

            this._isShowDialog = false;
        }

        void timerShowDialog_Tick()
        {
            // The tag is set by Web_Request_Completed; only the "AppVersion" tag is handled, and a
            // missing or different tag does nothing.
            var tag = this.timerShowDialog.Tag as Tuple<string, object>;
            if (tag == null)
                return;

            if (tag.Item1 == "AppVersion")
            {
                var appVersion = tag.Item2 as AppVersion;
                if (appVersion != null)
                {
                    // An app update is offered only when the server version is greater than
                    // app_version_code; with local 105 and server 106 the prompt appears, while
                    // equal values go on to the web version check.
                    if (app_version_code < appVersion.version)
                    {
                        var answer = DialogResult.No;
                        // When isCoerce is "2" a yes/no question is shown; any other value shows
                        // an information box, and its OK also counts as accepting.
                        if (appVersion.isCoerce == "2")
                            answer = CPublic.ShowQuestion("有新版本是否下载更新？", gAppTitle);
                        else
                            answer = CPublic.ShowInformation("有新版本是否下载更新？", gAppTitle);

                        if ((answer == DialogResult.Yes) || (answer == DialogResult.OK))
                        {
                            if (!string.IsNullOrWhiteSpace(appVersion.path))
                            {
                                using (var updateForm = new frmUpdate() { HttpUri = appVersion.path })
                                {
                                    // When the update form ends with Cancel, the path is opened
                                    // with Process.Start, but only if it parses as an absolute
                                    // http or https URI; any other path is just logged.
                                    if (updateForm.ShowDialog() == DialogResult.Cancel)
                                    {
                                        try
                                        {
                                            Uri downloadUri;
                                            if (Uri.TryCreate(appVersion.path.Trim(), UriKind.Absolute, out downloadUri)
                                                && (downloadUri.Scheme == Uri.UriSchemeHttp || downloadUri.Scheme == Uri.UriSchemeHttps))
                                            {
                                                Process.Start(downloadUri.AbsoluteUri);
                                            }
                                            else
                                            {
                                                gLog.WriteLog(ELogType.Error, string.Format("无效的下载地址: {0}", appVersion.path), "frmLogin.Web_Request_Completed");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            gLog.WriteLog(ELogType.Error, ex.Message, "frmLogin.Web_Request_Completed");
                                        }
                                    }
                                }
                            }

                            // After an accepted prompt the form closes with Cancel even when the
                            // path is blank, while the page still gets a success result for
                            // AgentSelect.
                            this.DialogResult = DialogResult.Cancel;
                            gPublic.PostWebMessageAsJson(this.webView, CMessage.MakeMessageResultsJson(EMessageType.AgentSelect, EMessageResult.Success));

                            return;
                        }
                    }

                    // A web component upgrade is queued when the page's version is older and
                    // CWebPage.IsCanDownloadUpgrade allows it; the page is told to wait, and the
                    // long task carries the version, the MD5 and the app path.
                    if (web_version_code < appVersion.webVersion && CWebPage.IsCanDownloadUpgrade)
                    {
                        gPublic.PostWebMessageAsJson(this.webView, CMessage.MakeMessageResultsJson(EMessageType.AgentSelect, EMessageResult.Error, "正在更新组件,请稍等"));

                        this.AddTask(true, EMessageType.AppWebDistZipRequest, Tuple.Create(appVersion.webVersion, appVersion.webDistZipMD5, CPublic.GetAppPath()));

                        return;
                    }
                }

                // Reached when no update applies, when the app prompt is declined, or when Item2
                // is not an AppVersion: the page gets a success result and the form closes with
                // OK.
                gPublic.PostWebMessageAsJson(this.webView, CMessage.MakeMessageResultsJson(EMessageType.AgentSelect, EMessageResult.Success));
                this.DialogResult = DialogResult.OK;
            }
        }

        int AddTask(bool isLong, EMessageType messageType, object messageData)
        {
            // Every task queued by this form reports back to Web_Request_Completed; the method
            // returns whatever gTask.Add returns.
            return gTask.Add(isLong, messageType, messageData, null, Web_Request_Completed);
        }

        void WebJsonReceived(JsonElement el)
        {
            // Only three message types are handled. Any other type returns with no reply, while a
            // handled message that fails validation leaves the switch and gets the error reply at
            // the end.
            var messageType = CMessage.GetMessageType(el);
            string strMessage = null;

            switch (messageType)
            {
                case EMessageType.TouMChShRequest:
                    var touMChSh = CMessage.GetMessageDataObject<CTouMChSh>(el);
                    if (touMChSh != null)
                    {
                        AddTask(false, messageType, touMChSh);
                        return;
                    }

                    break;

                case EMessageType.AgentListRequest:
                    // When no IP is stored yet, an IP lookup is queued before the agent list; its
                    // completion stores the IP.
                    if (gTask.Http.GongYShIPGlobal.Length == 0)
                        AddTask(false, EMessageType.GetIPRequest, null);
                    AddTask(false, messageType, null);
                    return;

                case EMessageType.AgentSelect:
                    var loginInfo = CMessage.GetMessageDataObject<CLoginInfo>(el);
                    if (loginInfo != null)
                    {
                        // Each break here leaves strMessage set, so the page gets this specific
                        // message instead of the generic invalid-operation text.
                        if (loginInfo.Agent == null || string.IsNullOrWhiteSpace(loginInfo.Agent.ID) || string.IsNullOrWhiteSpace(loginInfo.Agent.Name))
                        {
                            strMessage = "请重新选择所在服务厅地点!";
                            break;
                        }

                        if (loginInfo.Company == null  || string.IsNullOrWhiteSpace(loginInfo.Company.ID) || string.IsNullOrWhiteSpace(loginInfo.Company.Name))
                        {
                            strMessage = "请重新选择所属电子投标文件制作系统厂商!";
                            break;
                        }

                        // The trimmed values are the ones stored in gAgent, gCompany and the
                        // config.
                        loginInfo.Agent.ID = loginInfo.Agent.ID.Trim();
                        loginInfo.Agent.Name = loginInfo.Agent.Name.Trim();
                        loginInfo.Company.ID = loginInfo.Company.ID.Trim();
                        loginInfo.Company.Name = loginInfo.Company.Name.Trim();

                        // On failure CheckCompany fills strMessage with its own error text.
                        if (!gUKey.CheckCompany(loginInfo.Company, out strMessage))
                            break;

                        gPublic.web_version_code = loginInfo.WebVersion;
                        var i = gAppVersion.IndexOf('(');
                        if (i == -1)
                        {
                            if (CPublic.SeekChar(gAppVersion, '.', 3) == -1)
                                gAppVersion = string.Format("{0}.{1}", gAppVersion, gPublic.web_version_code);
                        }
                        else
                        {
                            if (CPublic.SeekChar(gAppVersion, '.', 4) == -1)
                                gAppVersion = string.Format("{0}.{1}{2}", gAppVersion.Substring(0, i), gPublic.web_version_code, gAppVersion.Substring(i));
                        }

                        gAgent.ID = loginInfo.Agent.ID;
                        gAgent.Name = loginInfo.Agent.Name;
                        gConfig.SetAgent(gAgent);

                        gCompany.ID = loginInfo.Company.ID;
                        gCompany.Name = loginInfo.Company.Name;
                        gConfig.SetCompany(gCompany);
                        gTask.Http.SetCompanyInfo(gCompany.ID, gCompany.Name);

                        if (gTask.Http.GongYShIPGlobal.Length == 0)
                            AddTask(false, EMessageType.GetIPRequest, null);

                        // In this branch no reply is posted yet; the AppVersionRequest completion
                        // and the timer decide the result.
                        if (this.IsCheckAppVersion)
                        {
                            this.AddTask(false, EMessageType.AppVersionRequest, null);
                            return;
                        }
                        else
                        {
                            gPublic.PostWebMessageAsJson(this.webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success));
                            this.DialogResult = DialogResult.OK;
                            return;
                        }
                    }

                    break;

                default:
                    return;
            }

            if (strMessage == null)
                strMessage = $"操作无效:{messageType}";
            gLog.WriteLog(ELogType.Error, strMessage);
            gPublic.PostWebMessageAsJson(this.webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, strMessage));
        }

        /// <summary>
        /// Callback for every task that AddTask queued. Completed tasks with usable data return
        /// early or fill strMessageJson, and everything else ends in an error result posted to the
        /// page.
        /// </summary>
        private void Web_Request_Completed(int requestID, EMessageType messageType, int status, object data)
        {
            string strMessageText = null;
            string strMessageJson = null;
            
            switch (status)
            {
                case CTaskData.STATUS_COMPLETED: // 成功
                    switch (messageType)
                    {
                        case EMessageType.TouMChShRequest:
                            var touMChSh = data as CTouMChSh;
                            if (touMChSh == null)
                                break;
                            strMessageJson = CMessage.MakeMessageDataJson(messageType, touMChSh);
                            break;

                        case EMessageType.AgentListRequest:
                            var agents = data as List<CAgent>;
                            if (agents == null)
                                break;
                            // The agent list reply also includes the current gAgent and gCompany.
                            strMessageJson = CMessage.MakeMessageDataJson(messageType, new
                            {
                                Agent = gPublic.gAgent,
                                Company = gPublic.gCompany,
                                List = agents
                            });
                            break;

                        case EMessageType.AppVersionRequest:
                            var appVersion = data as AppVersion;
                            if (appVersion == null)
                                break;

                            // When gAppVersion contains CGlobalData.Key_Debug, the update check is
                            // skipped and the form closes with OK.
                            if (gAppVersion.Contains(CGlobalData.Key_Debug))
                            {
                                gPublic.PostWebMessageAsJson(this.webView, CMessage.MakeMessageResultsJson(EMessageType.AgentSelect, EMessageResult.Success));
                                this.DialogResult = DialogResult.OK;
                                return;
                            }

                            // The prompts are not shown inside this callback; they are passed to
                            // timerShowDialog through its Tag.
                            this.timerShowDialog.Tag = new Tuple<string, object>("AppVersion", data);
                            this.timerShowDialog.Start();

                            return;

                        case EMessageType.GetIPRequest:
                            var ip = data as string;
                            // The IP is only stored; the page gets no reply.
                            if (ip != null)
                                gTask.Http.GongYShIPGlobal = ip;
                            return;

                        case EMessageType.AppWebDistZipRequest:
                            var zipFile = data as string;
                            if (zipFile != null)
                            {
                                // A successful upgrade tells the user to restart and closes the
                                // form with Abort.
                                gLog.WriteLog(ELogType.Log, string.Format("解压文件: {0}", Path.GetFileName(zipFile)));

                                CPublic.ShowInformation("程序升级成功，请重启程序使用新的网页程序。", gAppTitle);
                                this.DialogResult = DialogResult.Abort;
                            }

                            return;
                    }
                    break;

                case CTaskData.STATUS_ERROR: // 失败
                    // On error the task data is read as the message text; it is null if the data
                    // is not a string.
                    strMessageText = data as string;

                    gLog.WriteLog(ELogType.Error, data as string, $"Web_Request_Completed {messageType}");

                    // A failed upgrade shows the error and closes with OK, so the login goes on
                    // with the current page version.
                    if (messageType == EMessageType.AppWebDistZipRequest)
                    {
                        CPublic.ShowError("程序升级失败," + strMessageText, gAppTitle);
                        this.DialogResult = DialogResult.OK;
                        return;
                    }

                    break;
            }

            if (messageType == EMessageType.AppVersionRequest)
                messageType = EMessageType.AgentSelect; // 兼容前端

            // A completed task with null or wrong-typed data also reaches here with no text, so an
            // Error result is posted even though the task finished.
            strMessageText = Commons.HandleErrorMessage(strMessageText);

            if (strMessageJson == null)
                strMessageJson = CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, strMessageText);

            gPublic.PostWebMessageAsJson(this.webView, strMessageJson);
        }
    }
}
