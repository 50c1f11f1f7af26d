/*
 * Builds the main window around a full-size WebView2 browser and sets up its file dialogs, three
 * timers and form lifecycle events. Helpers also queue an IP request when the network comes back,
 * pick the name prefix stored in a validation file's con field, and check tree nodes against the
 * _projects_youx list.
 */
using CloudBiddingFileTool.Class;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace CloudBiddingFileTool
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Timers are created disabled and owned by components; their intervals are 300 ms, 18 s
        /// and 180 s.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.webView = new WebView2();
            this.openFileDialog = new OpenFileDialog();
            this.timerShowDialog = new Timer(this.components);
            this.timerServerDateTime = new Timer(this.components);
            this.saveFileDialog = new SaveFileDialog();
            this.timerXintiao = new Timer(this.components);
            ((ISupportInitialize)this.webView).BeginInit();
            this.SuspendLayout();
            // 
            // webView
            // 
            this.webView.AllowExternalDrop = true;
            this.webView.CreationProperties = null;
            this.webView.DefaultBackgroundColor = Color.White;
            this.webView.Dock = DockStyle.Fill;
            this.webView.Location = new Point(0, 0);
            this.webView.Margin = new Padding(2);
            this.webView.Name = "webView";
            this.webView.Size = new Size(1268, 683);
            this.webView.TabIndex = 0;
            this.webView.ZoomFactor = 1D;
            this.webView.NavigationCompleted += new EventHandler<CoreWebView2NavigationCompletedEventArgs>(this.webView_NavigationCompleted);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Title = "";
            // 
            // timerShowDialog
            // 
            this.timerShowDialog.Interval = 300;
            this.timerShowDialog.Tick += new EventHandler(this.timerShowDialog_Tick);
            // 
            // timerServerDateTime
            // 
            this.timerServerDateTime.Interval = 18000;
            this.timerServerDateTime.Tick += new EventHandler(this.timerServerDateTime_Tick);
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.Title = "";
            // 
            // timerXintiao
            // 
            this.timerXintiao.Interval = 180000;
            this.timerXintiao.Tick += new EventHandler(this.timerXintiao_Tick);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1268, 683);
            this.Controls.Add(this.webView);
            this.Margin = new Padding(2);
            this.MinimumSize = new Size(1284, 700);
            this.Name = "frmMain";
            this.WindowState = FormWindowState.Maximized;
            this.FormClosing += new FormClosingEventHandler(this.frmMain_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.frmMain_FormClosed);
            this.Load += new EventHandler(this.frmMain_Load);
            this.Shown += new EventHandler(this.frmMain_Shown);
            ((ISupportInitialize)this.webView).EndInit();
            this.ResumeLayout(false);
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Only a change to available queues the request; losing the network does nothing.
            if (e.IsAvailable)
            {
                AddTask(false, Class.EMessageType.GetIPRequest, null);
            }
        }
        /// <summary>
        /// For example, fbiaoName "A" and fbaoName "B" under an unlisted bzwd give con "A_B"; the
        /// six listed values clear con.
        /// </summary>
        private static void SetNamePrefix(string bzwd, ref TJMTJValidateFile validateFile)
        {
            switch (bzwd)
            {
                case "旗帜":
                case "次序":
                case "人类":
                case "标":
                case "包":
                case "包锁":
                    validateFile.con = "";
                    break;
                case "类锁":
                    validateFile.con = validateFile.partType;
                    break;
                case "标锁":
                    validateFile.con = validateFile.fbiaoName;
                    break;

                default:
                    validateFile.con = validateFile.fbiaoName + "_" + validateFile.fbaoName;
                    break;
            }
            return;
        }

        /// <summary>
        /// IsNodeRepeat 与 SD_GYSMC 比较的值（经 Config.frmMainInstance 读取）
        /// </summary>
        string _sdGYSMC;

        //检查树形结构中节点是否存在重复的游型
        private bool IsNodeRepeat(CBiddingNode node)
        {
            // Unlike IsNodeInYouX, a match here also needs SD_GYSMC to equal
            // Config.frmMainInstance._sdGYSMC.
            return _projects_youx.Any(x => x.XiangMMCh == node.Name && x.SD_GYSMC == Config.frmMainInstance._sdGYSMC);
        }
       
        //检查节点是否在游型表中
        private bool IsNodeInYouX(CBiddingNode node)
        {
            // Matching on name alone means an entry from any supplier counts.
            return _projects_youx.Any(x => x.XiangMMCh == node.Name);
        }


    }
}
