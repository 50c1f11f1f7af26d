/*
 * A dialog that downloads an update package, shows progress, then unpacks the package and launches
 * the newest executable inside. Load starts the download task and enables a 300 ms timer. The
 * progress callback only stores byte counts in fields, and each timer tick copies them to the
 * controls. Once the task finishes, the tick handles failure, cancellation or success. Closing
 * while the task runs asks the user, then stops the timer and cancels through the shared token
 * source.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CloudBiddingFileTool.Forms
{
    public class frmUpdate : Form
    {
        #region 字段/属性

        private string _httpUri;
        private string _savePath;
        /// <summary>
        /// Shared with the download call so that closing the form can stop the download.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private Task<string> _downloadTask;
        /// <summary>
        /// Null until a total size is reported; decides between percentage and marquee progress.
        /// </summary>
        private long? _totalBytes;
        private long _bytesTransferred;
        private int _progressPercentage;

        private System.ComponentModel.IContainer components;
        private Label labInfo;
        private ProgressBar progressBar;
        private Label labErr;
        private Button btnCancel;
        private System.Windows.Forms.Timer timer;
        private Label labProgress;

        public string HttpUri 
        { 
            get => _httpUri; 
            set => _httpUri = value; 
        }

        public string SavePath 
        { 
            get => _savePath; 
            set => _savePath = value; 
        }

        #endregion

        #region 构造函数

        public frmUpdate()
        {
            // The designer sets placeholder texts, including a 50% progress label, and they are
            // cleared right after so nothing shows before the first tick.
            InitializeComponent();

            // 初始化赋值
            labInfo.Text = string.Empty;
            labProgress.Text= string.Empty;
            labErr.Text = string.Empty;
        }

        #endregion

        #region 窗体事件

        private void FrmUpdate_Load(object sender, EventArgs e)
        {
            // Without a URI no download or timer starts, so the close and tick handlers see a null
            // task.
            if(string.IsNullOrWhiteSpace(HttpUri))
            {
                labErr.Text = "升级配置文件不可用";
                return;
            }
            // The first non-empty candidate is used without checking that it exists. The order is
            // downloads, documents, user folder, then application folder.
            if (!Directory.Exists(SavePath))
            {
                string[] candidateFolders = new string[]{ My.General.CPublic.GetFolderMyDownloads(),
                    My.General.CPublic.GetFolderMyDocuments(), My.General.CPublic.GetFolderUser(), Application.StartupPath};
                foreach (string folder in candidateFolders)
                {
                    if (folder.Length == 0)
                        continue;
                    SavePath = folder;
                    break;
                }
            }
            _downloadTask = Class.CHttp.DownloadFile(SavePath, HttpUri, _cancellationTokenSource, HttpReceiveProgress, 900);
            timer.Enabled = true;
        }

        private void frmUpdate_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close asks for confirmation; any other close reason cancels the download
            // directly.
            if (_downloadTask != null && !_downloadTask.IsCompleted)
            {
                if (e.CloseReason==CloseReason.UserClosing && My.General.CPublic.ShowQuestion("是否停止下载更新文件？", gPublic.gAppTitle) == DialogResult.No)
                {
                    e.Cancel= true;
                    return;
                }
                this.timer.Stop();
                _cancellationTokenSource.Cancel();
            }
        }

        private void HttpReceiveProgress(System.Net.Http.Handlers.HttpProgressEventArgs e)
        {
            _totalBytes = e.TotalBytes;
            _bytesTransferred = e.BytesTransferred;
            _progressPercentage = e.ProgressPercentage;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (_downloadTask == null)
                return;
            if (_downloadTask.IsCompleted)
            {
                this.timer.Stop();
                // IsFaulted is tested first because reading Result on a faulted task throws. A
                // task that completed with a null path counts as a failure, but its Exception is
                // null, so the message stays empty.
                if (_downloadTask.IsFaulted || !_downloadTask.IsCanceled && _downloadTask.Result == null)
                {
                    string errMsg = string.Empty;
                    // Walks the inner-exception chain of the AggregateException and keeps the
                    // innermost message.
                    for (Exception ex = _downloadTask.Exception; ex != null; ex = ex.InnerException)
                    {
                        errMsg = ex.Message;
                    }
                    this.labInfo.Text = "更新失败";
                    this.labErr.Text = errMsg;
                    return;
                }
                if (_downloadTask.IsCanceled)
                {
                    this.labErr.Text = "更新取消";
                    // Setting DialogResult closes the form when it was shown with ShowDialog.
                    this.DialogResult = DialogResult.Abort;
                }
                else
                {
                    this.labInfo.Text = "更新成功";
                    try
                    {
                        string filePath = _downloadTask.Result;
                        // Unpacks next to the download into a folder named after it, so
                        // D:\dl\pkg.zip goes to D:\dl\pkg. An older folder is deleted first
                        // because ExtractToDirectory throws on files that already exist.
                        string dirTempPath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath));
                        if (Directory.Exists(dirTempPath))
                        {
                            Directory.Delete(dirTempPath, true);
                        }
                        Directory.CreateDirectory(dirTempPath);
                        ZipFile.ExtractToDirectory(filePath, dirTempPath);
                        var filePathTemps = Directory.GetFiles(dirTempPath, "*.exe", SearchOption.AllDirectories);
                        if (filePathTemps.Length == 0)
                        {
                            // With no executable in the package, the download is shown in Explorer
                            // and the dialog stays open without a DialogResult.
                            Process.Start("explorer.exe", "/select,\"" + filePath);
                            return;
                        }
                        // With several executables, the one with the latest write time is started
                        // through the shell.
                        string latestFilePath = filePathTemps.OrderByDescending(exePath => new FileInfo(exePath).LastWriteTime).FirstOrDefault();
                        if (latestFilePath != null)
                        {
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = latestFilePath,
                                UseShellExecute = true
                            });
                        }
                        else
                        {
                            Process.Start("explorer.exe", "/select,\"" + filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Extraction or launch errors replace the success text set above.
                        this.labInfo.Text = "更新失败";
                        this.labErr.Text = ex.Message;
                        return;
                    }
                    this.DialogResult = DialogResult.OK;
                }
            }
            else
            {
                // Shows the values the progress callback last stored. Without a known total, the
                // bar switches to marquee style.
                this.labInfo.Text = $"下载中……已接收 {My.General.CPublic.GetSizeString(_bytesTransferred)}";
                if (_totalBytes.HasValue)
                {
                    this.labProgress.Text = $"已完成 {_progressPercentage}%";
                    this.progressBar.Style = ProgressBarStyle.Blocks;
                    this.progressBar.Value = _progressPercentage;
                }
                else
                {
                    this.labProgress.Text = string.Empty;
                    this.progressBar.Style = ProgressBarStyle.Marquee;
                    this.progressBar.Value = 0;
                }
            }
        }
        #endregion

        #region 窗体代码
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout. It also wires the Load, FormClosing, timer Tick and cancel button
        /// handlers, and leaves the timer disabled until Load starts a download.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            labInfo = new Label();
            progressBar = new ProgressBar();
            labErr = new Label();
            btnCancel = new Button();
            timer = new System.Windows.Forms.Timer(components);
            labProgress = new Label();
            SuspendLayout();
            // 
            // labInfo
            // 
            labInfo.AutoSize = true;
            labInfo.Location = new Point(15, 18);
            labInfo.Name = "labInfo";
            labInfo.Size = new Size(80, 18);
            labInfo.TabIndex = 0;
            labInfo.Text = "正在下载…";
            // 
            // progressBar
            // 
            progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            progressBar.Location = new Point(18, 51);
            progressBar.Margin = new Padding(3, 4, 3, 4);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(538, 28);
            progressBar.TabIndex = 1;
            // 
            // labErr
            // 
            labErr.AutoSize = true;
            labErr.ForeColor = Color.Red;
            labErr.Location = new Point(15, 98);
            labErr.Name = "labErr";
            labErr.Size = new Size(80, 18);
            labErr.TabIndex = 2;
            labErr.Text = "";
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.Location = new Point(456, 90);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(100, 35);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "取消下载";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // timer
            // 
            timer.Interval = 300;
            timer.Tick += timer_Tick;
            // 
            // labProgress
            // 
            labProgress.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            labProgress.Location = new Point(455, 16);
            labProgress.Name = "labProgress";
            labProgress.Size = new Size(101, 23);
            labProgress.TabIndex = 4;
            labProgress.Text = "已完成 50%";
            labProgress.TextAlign = ContentAlignment.MiddleRight;
            // 
            // frmUpdate
            // 
            AutoScaleDimensions = new SizeF(9F, 18F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(578, 144);
            Controls.Add(labProgress);
            Controls.Add(btnCancel);
            Controls.Add(labErr);
            Controls.Add(progressBar);
            Controls.Add(labInfo);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Margin = new Padding(3, 4, 3, 4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmUpdate";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "检查更新";
            FormClosing += frmUpdate_FormClosing;
            Load += FrmUpdate_Load;
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
