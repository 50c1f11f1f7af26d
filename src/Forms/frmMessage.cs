/*
 * Shows a local web page in a WebView2 window and answers it with data. When the page sends a
 * message of the configured MessageType, the form replies with MessageData under that same type
 * and ignores all other messages. Navigation waits until both the window and WebView2 are ready,
 * whichever of them is ready last. Callers must set the title, message type, URL and data before
 * the window loads.
 */
using CloudBiddingFileTool.Class;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows.Forms;

namespace CloudBiddingFileTool.Forms
{
    /// <summary>
    /// 消息窗口：在单独的窗口中显示本地网页（如上传文件统计 upload_status.html），
    /// 网页请求 MessageType 消息时回复 MessageData
    /// </summary>
    public class frmMessage : Form
    {
        /// <summary>
        /// Fills the whole client area.
        /// </summary>
        private WebView2 webView;

        /// <summary>
        /// 窗口标题
        /// </summary>
        public string MessageFormTitle { get; set; }

        /// <summary>
        /// 网页请求数据的消息类型（回复使用同一类型）
        /// </summary>
        internal EMessageType MessageType { get; set; }

        /// <summary>
        /// 显示的网页地址
        /// </summary>
        public string MessageUrl { get; set; }

        /// <summary>
        /// 回复给网页的数据
        /// </summary>
        public object MessageData { get; set; }

        /// <summary>
        /// size becomes the client size, and the window centres on its parent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public frmMessage(Size size)
        {
            this.webView = new WebView2();
            ((System.ComponentModel.ISupportInitialize)this.webView).BeginInit();
            this.SuspendLayout();
            this.webView.Dock = DockStyle.Fill;
            this.webView.Name = "webView";
            this.ClientSize = size;
            this.Controls.Add(this.webView);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            // Load applies the title and icon and may start navigation.
            this.Load += new EventHandler(this.frmMessage_Load);
            ((System.ComponentModel.ISupportInitialize)this.webView).EndInit();
            this.ResumeLayout(false);

            // WebView2 初始化完成时窗口已加载则在此导航，否则由 Load 导航
            gPublic.InitializeWebViewAsync(this.webView, this.WebJsonReceived, wv => { if (this.IsHandleCreated) this.NavigateMessageUrl(); });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmMessage_Load(object sender, EventArgs e)
        {
            this.Text = this.MessageFormTitle;
            this.Icon = gPublic.gAppIcon;
            // CoreWebView2 is still null when WebView2 has not finished starting; the callback
            // passed in the constructor navigates once it has.
            if (this.webView.CoreWebView2 != null)
            {
                this.NavigateMessageUrl();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NavigateMessageUrl()
        {
            try
            {
                // MessageUrl is read at navigation time, so it must be set before the window is
                // shown.
                this.webView.CoreWebView2.Navigate(this.MessageUrl);
            }
            catch (Exception ex)
            {
                // A bad URL is logged, and the window stays open and empty.
                gPublic.gLog.WriteLog(ELogType.Error, ex.Message, "frmMessage.NavigateMessageUrl");
            }
        }

        /// <summary>
        /// 网页消息：请求 MessageType 时回复 MessageData，其它消息忽略
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WebJsonReceived(JsonElement el)
        {
            // Only the one configured type is answered, and each such request gets the current
            // MessageData.
            if (CMessage.GetMessageType(el) == this.MessageType)
            {
                gPublic.PostWebMessageAsJson(this.webView, CMessage.MakeMessageDataJson(this.MessageType, this.MessageData));
            }
        }
    }
}
