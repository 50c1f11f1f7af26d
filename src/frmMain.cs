/*
 * Main window: it hosts a WebView2 page and loads and saves the bidding data as JSON files in a
 * data directory named after the company and the agent. On load it sets up the UI and controls and
 * reads each local JSON store into the fields. It then subscribes to key plug and
 * network-availability events, starts timerXintiao, queues an XinTiao task and, when a database
 * column is absent, creates it. Each Read* method logs its own failure and returns an empty
 * collection when its file is missing or cannot be read. After a confirmed close it deletes saved
 * content files in Files and Files/GM whose 32-character names are not referenced by any saved
 * file entry.
 */
using CloudBiddingFileTool.Class;
using CloudBiddingFileTool.Class.HttpEntitys;
using CloudBiddingFileTool.Forms;
using My;
using NPOI.HSSF.Util;
using NPOI.SS.Formula;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Text.Json;
using System.Windows.Forms;

namespace CloudBiddingFileTool
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Created in the constructor with this form passed in.
        /// </summary>
        FrmLoading frmLoading;

        #region 属性
        /// <summary>
        /// 服务器返回单位工程
        /// </summary>
        List<CProject> _projects;

        /// <summary>
        /// 服务器返回单位工程-优县局
        /// </summary>
        List<CProject> _projects_youx;

        /// <summary>
        /// 当前投标文件
        /// </summary>
        List<CBiddingNode> _biddingNodes;

        /// <summary>
        /// 当前投标文件（列表）
        /// </summary>
        List<CBiddingNode> _biddingNodesList = new List<CBiddingNode>();

        /// <summary>
        /// 保存的投标文件（Files目录下）
        /// </summary>
        List<CSaveFile> _biddingSaveFiles;

        /// <summary>
        /// 上传中的文件（Uploading目录下）
        /// </summary>
        List<CUploadingFile> _uploadingFiles;

        /// <summary>
        /// 投标文件文件信息字典（key=投标文件节点MD5 BiddingFiles目录下，value=投标文件信息）
        /// </summary>
        Dictionary<string, CBiddingFileInfo> _biddingFileInfoDic;

        /// <summary>
        /// 文件版本号
        /// </summary>
        List<CProjectVersion> _projectVersions;

        /// <summary>
        /// 进度文件字典
        /// -1选择投标文件 0=获取章节目录 1=获取单位工程 2=生成投标文件
        /// </summary>
        readonly Dictionary<int, CProgressFile> _progressFileDic = new Dictionary<int, CProgressFile>();

        /// <summary>
        /// 等待上传的文件字典
        /// </summary>
        readonly Dictionary<int, CSaveFile> _uploadSaveFileDic = new Dictionary<int, CSaveFile>();

        Dictionary<string, List<CJGHChapter>> _jgh_ty_chapter_dic = new Dictionary<string, List<CJGHChapter>>();

        bool _isShowDialog;

        #endregion

        private System.ComponentModel.IContainer components;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView;
        private OpenFileDialog openFileDialog;
        private System.Windows.Forms.Timer timerShowDialog;
        private System.Windows.Forms.Timer timerServerDateTime;
        private SaveFileDialog saveFileDialog;
        private System.Windows.Forms.Timer timerXintiao;

        #region 构造函数
        [MethodImpl(MethodImplOptions.NoInlining)]
        public frmMain()
        {
            InitializeComponent();
            // WebView2 starts asynchronously. The completion callback navigates to MainURI only if
            // the window handle already exists, so frmMain_Load also tries to navigate in case
            // initialization finished first.
            gPublic.InitializeWebViewAsync(this.webView, this.WebJsonReceived, wv => { if (this.IsHandleCreated) wv.CoreWebView2.Navigate(gPublic.gUriLocalConfig.MainURI); });
            this.frmLoading = new FrmLoading(this);
            // Publishes this instance through the static Config.frmMainInstance.
            Config.frmMainInstance = this;
        }
        #endregion

        #region 页面事件处理
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmMain_Load(object sender, EventArgs e)
        {
            gPublic.InitializeUI();

            // Subscribed before controls and local data are loaded. webView_NavigationCompleted
            // also calls the same handler directly.
            gPublic.gUKey.OnPlugChanged += UKey_OnPlugChanged;

            // 控件初始化
            this.InitControl();

            // 本地数据加载
            this.LoadLocalData();

            // CoreWebView2 stays null until WebView2 initialization has finished, so navigation
            // happens here only if it is already ready.
            // Otherwise the init-completed callback passed in the constructor navigates.
            if (this.webView.CoreWebView2 != null)
            {
                try
                {
                    this.webView.CoreWebView2.Navigate(gPublic.gUriLocalConfig.MainURI); //导航到本地主文件
                }
                catch (Exception ex)
                {
                    // A navigation failure is only logged and does not stop the rest of the load.
                    gPublic.gLog.WriteLog(ELogType.Error, ex.Message, "native/加载主页面失败");
                }
            }

            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;

            this.timerXintiao.Start();
            // Queues an XinTiao task with argument 1 right after the timer starts. FormClosing
            // queues one with argument 3.
            this.AddTask(false, EMessageType.XinTiao, new Tuple<int>(1));

            //首次使用工具的用户，执行升级DB
            #region 确认是否需要升级数据库

            if (!Commons.CheckColumnExists(DbHelper.DB, nameof(HeTFaPXX), nameof(HeTFaPXX.FapExtendParamJson)))
            {
                //初始化 1、增加字段如果表存在则增加
                DbHelper.DB.CodeFirst.InitTables<HeTFaPXX, FapInfos>();

                // Runs only when the FapExtendParamJson column was missing. After InitTables adds
                // it, rows whose CompanyName is null or empty get the HTTP client's GongYShName.
                DbHelper.DB.Updateable<HeTFaPXX>()
                .SetColumns(x => new HeTFaPXX() { CompanyName = gPublic.gTask.Http.GongYShName })
                .Where(x => x.CompanyName == null || x.CompanyName == "")
                .ExecuteCommand();
            }

            #endregion
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmMain_Shown(object sender, EventArgs e)
        {
            // Maximizes and activates the window once it is first shown.
            this.WindowState = FormWindowState.Maximized;

            this.Activate();

            if (gPublic.gUKey.Info == null)
            {
                // Refreshes only when no key Info has been read yet, so a key already read is not
                // read again.
                gPublic.gUKey.Refresh();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A Windows shutdown skips both the confirmation and the XinTiao(3) task.
            if (e.CloseReason == CloseReason.WindowsShutDown)
            {
                return;
            }
            // Example: with two entries waiting in _uploadSaveFileDic, the prompt is prefixed with
            // the unsent-files notice. With zero entries, only the plain exit question is shown.
            var msg = this._uploadSaveFileDic.Count == 0 ? string.Empty : $"还有保存的文件未上传；";
            if (My.General.CPublic.ShowQuestion($"{msg}确定要退出{gPublic.gAppTitle}吗？", gPublic.gAppTitle) == DialogResult.No)
            {
                // Answering No cancels the close, so FormClosed and the file cleanup do not run.
                e.Cancel = true;
                return;
            }
            this.AddTask(false, EMessageType.XinTiao, new Tuple<int>(3));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs only after the close is confirmed, using the saved-file list that is in memory
            // at that moment.
            this.DeleteFilesNotUsed();
        }



        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void webView_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            // Replays the current key Info through the plug handler after every navigation,
            // including reloads. The sender is null.
            UKey_OnPlugChanged(null, gPublic.gUKey.Info);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowUploadStatus()
        {
            List<CShChTJXM> statusRows = new List<CShChTJXM> { };
            // GetUploadStatus fills statusRows from the current node tree through the ref list.
            GetUploadStatus(this._biddingNodes, ref statusRows);
            if (statusRows.Count == 0)
            {
                // Nothing is shown when there are no rows.
                return;
            }
            // Modal 1460×760 window that loads UploadStatusURI with the rows as data. The using
            // block disposes it after it closes.
            using (frmMessage frmMessage = new frmMessage(new Size(1460, 760)))
            {
                frmMessage.MessageFormTitle = "上传文件统计";
                frmMessage.MessageType = EMessageType.UploadStatusRequest;
                frmMessage.MessageUrl = gPublic.gUriLocalConfig.UploadStatusURI;
                frmMessage.MessageData = statusRows;
                frmMessage.ShowDialog();
            }
        }

        /// <summary>
        /// timer 取服务器时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void timerServerDateTime_Tick(object sender, EventArgs e)
        {
            // Rebuilds the title on each tick so the displayed server time keeps moving. The timer
            // is enabled in InitControl.
            this.SetFormText();
        }

        #region 内部方法
        /// <summary>
        /// 控件初始化
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitControl()
        {
            this.Icon = gPublic.gAppIcon;

            this.SetFormText();

            // Enabled only after the first SetFormText, so the title is already set before the
            // first tick.
            this.timerServerDateTime.Enabled = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetFormText()
        {
            // Example: title "T", agent "B" and server time "X" give "T - B - X".
            this.Text = $"{gPublic.gAppTitle} - {gPublic.gAgent.Name} - {gPublic.gTask.Http.GetServerDateTime()}";
        }

        /// <summary>
        /// 本地数据加载
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadLocalData()
        {
            string err;
            // Each reader puts its error in err and logs it itself, so loading carries on past a
            // bad or missing file.
            this._biddingNodes = this.ReadBiddingNodes(out err);
            // Cleared before GetBiddingNodesList fills it from the loaded tree. SaveBiddingNodes
            // repeats the same pair.
            this._biddingNodesList.Clear();
            GetBiddingNodesList(this._biddingNodes);
            this._biddingFileInfoDic = this.ReadBiddingFileInfo(out err);
            this._biddingSaveFiles = this.ReadBiddingFile(out err);
            this._uploadingFiles = this.ReadUploadingFile(out err);
            this._projectVersions = this.ReadProjectVersion(out err);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetSavePath()
        {
            // The result of GetAppPath is joined with no separator added. Example: "C:\App\",
            // company "A" and agent "B" give "C:\App\Data\A\B\".
            return $"{My.General.CPublic.GetAppPath()}Data{Path.DirectorySeparatorChar}{gPublic.gCompany.Name}{Path.DirectorySeparatorChar}{gPublic.gAgent.Name}{Path.DirectorySeparatorChar}";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetSavePathData(bool isCreateDir)
        {
            // Bidding holds bidding.json, biddingfiles.json, Uploadings.json and
            // ProjectVersion.json. Readers pass false so reading never creates folders; savers
            // pass true.
            string sPath = $"{this.GetSavePath()}Bidding{Path.DirectorySeparatorChar}";
            if (isCreateDir && !Directory.Exists(sPath))
            {
                Directory.CreateDirectory(sPath);
            }
            return sPath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetSavePathFiles(bool isCreateDir)
        {
            // Files holds files.json and the saved content files.
            string sPath = $"{this.GetSavePath()}Files{Path.DirectorySeparatorChar}";
            if (isCreateDir && !Directory.Exists(sPath))
            {
                Directory.CreateDirectory(sPath);
            }
            return sPath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetSavePathFilesGM(bool isCreateDir)
        {
            // Passes isCreateDir on to the Files level, so Files is created before its GM
            // subfolder.
            string sPath = $"{this.GetSavePathFiles(isCreateDir)}GM{Path.DirectorySeparatorChar}";
            if (isCreateDir && !Directory.Exists(sPath))
            {
                Directory.CreateDirectory(sPath);
            }
            return sPath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteFilesNotUsed()
        {
            // 当前可用的保存文件目录
            Dictionary<string, string> fileList = new Dictionary<string, string>();
            List<string> fileListTmp = new List<string>();
            // Both paths are built with false so the cleanup never creates folders.
            string fileBasePath = this.GetSavePathFiles(false);
            string fileBasePathGM = this.GetSavePathFilesGM(false);

            // Listing errors are swallowed, and whatever was gathered before the error is still
            // processed.
            try
            {
                // GM is scanned only when Files exists, because GM lies inside it.
                if (Directory.Exists(fileBasePath))
                {
                    // 普通文件目录
                    fileListTmp.AddRange(Directory.GetFiles(fileBasePath));

                    // 国密文件目录
                    if (Directory.Exists(fileBasePathGM))
                    {
                        fileListTmp.AddRange(Directory.GetFiles(fileBasePathGM));
                    }
                }
            }
            catch
            {
            }

            // 本地目录实际保存的文件列表
            foreach (var f in fileListTmp)
            {
                string fileName = Path.GetFileName(f);

                // Only names exactly 32 characters long can be deleted. files.json and any other
                // name are always kept.
                if (fileName.Length == 32)
                {
                    // Keyed by file name. If the same name exists in both folders, the GM path
                    // (added later) replaces the Files path, so only the GM copy can be deleted.
                    fileList[fileName] = f;
                }
            }

            // 如果没有保存文件则无需清理
            if (fileList.Count == 0)
            {
                // With no candidate files, the saved-file list is never walked.
                return;
            }

            // 保存文件当中引用的文件
            HashSet<string> usedMD5s = new HashSet<string>();


            //添加保存文件当中包含文件路径
            foreach (var f in _biddingSaveFiles)
            {

                // Entries with no FilesContent, or contents with no FilesMD5, add nothing to the
                // set.
                if (f.FilesContent is null || f.FilesContent.Count == 0) continue;
                foreach (var fc in f.FilesContent)
                {
                    if (fc.FilesMD5 is null || fc.FilesMD5.Count == 0) continue;
                    foreach (var fm in fc.FilesMD5)
                    {
                        if (!string.IsNullOrEmpty(fm.MD5))
                        {
                            // MD5 and MD5_GmSSL go into the same set, so a name in either folder
                            // is kept if it matches either value of any entry.
                            usedMD5s.Add(fm.MD5);
                        }

                        if (!string.IsNullOrEmpty(fm.MD5_GmSSL))
                        {
                            usedMD5s.Add(fm.MD5_GmSSL);
                        }
                    }
                }
            }

            //删除
            foreach (KeyValuePair<string, string> f in fileList)
            {
                // HashSet<string> compares ordinally and case-sensitively, so a referenced value
                // that differs only in letter case does not keep the file.
                if (!usedMD5s.Contains(f.Key))
                {
                    try
                    {
                        // A failed delete is ignored, and the file is considered again at the next
                        // close.
                        File.Delete(f.Value);
                    }
                    catch
                    {
                    }
                }
            }

        }
        #endregion

        #region 文件及UKey处理
        /// <summary>
        /// 检测选择的Ukey是否有效
        /// </summary>
        /// <returns>返回检测结果 true 检测成功 false 检测失败</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckUKey(out string err)
        {
            // err is whatever CheckCompany reports for the current company.
            return gPublic.gUKey.CheckCompany(gPublic.gCompany, out err);
        }

        /// <summary>
        /// 添加投标文件节点父节点
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetBiddingNodesParent(List<CBiddingNode> nodes, CBiddingNode parent)
        {
            // A null Children list ends a branch. Recursion depth equals tree depth.
            if (nodes == null)
            {
                return;
            }

            foreach (var node in nodes)
            {
                node.Parent = parent;
                // Each child points to the node that contains it. ReadBiddingNodes starts the walk
                // with null, so top-level nodes have no Parent.
                this.SetBiddingNodesParent(node.Children, node);
            }
        }


        /// <summary>
        /// 保存投标文件
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SaveBiddingNodes(List<CBiddingNode> nodes)
        {
            try
            {
                string contents = JsonSerializer.Serialize(nodes, options: CMessage.JSO);
                // Overwrites the whole tree and creates the Bidding folder if needed.
                File.WriteAllText($"{this.GetSavePathData(true)}bidding.json", contents);

                this._biddingNodesList.Clear();
                // The list is rebuilt from the nodes passed in, not from the _biddingNodes field.
                GetBiddingNodesList(nodes);
            }
            catch (Exception e)
            {
                gPublic.gLog.WriteLog(ELogType.Error, e.Message, "投标文件保存");
                // Returns false on any error, including one raised while rebuilding the list after
                // the file was already written.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 读取投标文件
        /// </summary>
        /// <returns>true读取成功 false 读取失败</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<CBiddingNode> ReadBiddingNodes(out string err)
        {
            err = string.Empty;
            List<CBiddingNode> nodes = null;

            try
            {
                string path = $"{this.GetSavePathData(false)}bidding.json";

                if (File.Exists(path))
                {
                    nodes = JsonSerializer.Deserialize<List<CBiddingNode>>(File.ReadAllText(path));
                }
            }
            catch (Exception e)
            {
                err = e.Message;
                gPublic.gLog.WriteLog(ELogType.Error, e.Message, "读取投标文件");
            }

            // Covers a missing file, an exception, and JSON that deserializes to null. All three
            // give an empty tree.
            if (nodes == null)
            {
                nodes = new List<CBiddingNode>();
            }

            // 添加父节点
            this.SetBiddingNodesParent(nodes, null);

            // The returned tree always has its Parent links set.
            return nodes;
        }

        /// <summary>
        /// 保存投标文件的文件信息
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SaveBiddingFileInfo(Dictionary<string, CBiddingFileInfo> files)
        {
            try
            {
                string contents = JsonSerializer.Serialize(files, options: CMessage.JSO);
                // The dictionary keys are the keys of _biddingFileInfoDic and are written
                // unchanged.
                File.WriteAllText($"{this.GetSavePathData(true)}biddingfiles.json", contents);
            }
            catch (Exception e)
            {
                gPublic.gLog.WriteLog(ELogType.Error, e.Message, "投标文件保存投标文件的文件信息");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 读取投标文件的文件信息
        /// </summary>
        /// <returns>true读取成功 false 读取失败</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Dictionary<string, CBiddingFileInfo> ReadBiddingFileInfo(out string err)
        {
            err = string.Empty;
            Dictionary<string, CBiddingFileInfo> files = null;

            try
            {
                string path = $"{this.GetSavePathData(false)}biddingfiles.json";

                if (File.Exists(path))
                {
                    files = JsonSerializer.Deserialize<Dictionary<string, CBiddingFileInfo>>(File.ReadAllText(path));
                }
            }
            catch (Exception e)
            {
                err = e.Message;
                gPublic.gLog.WriteLog(ELogType.Error, e.Message, "读取投标文件的文件信息");
            }

            // A missing file, a read error or null JSON all give an empty dictionary.
            if (files == null)
            {
                files = new Dictionary<string, CBiddingFileInfo>();
            }

            return files;
        }

        /// <summary>
        /// 保存正在上传的文件信息
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SaveUploadingFile(List<CUploadingFile> uploadingFiles)
        {
            try
            {
                string contents = JsonSerializer.Serialize(uploadingFiles, options: CMessage.JSO);
                // Overwrites the whole list each time. Entries not in uploadingFiles are dropped
                // from the file.
                File.WriteAllText($"{this.GetSavePathData(true)}Uploadings.json", contents);
            }
            catch (Exception e)
            {
                gPublic.gLog.WriteLog(ELogType.Error, e.Message, "投标文件保存正在上传的文件");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 读取上传中的文件
        /// </summary>
        /// <returns>true读取成功 false 读取失败</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<CUploadingFile> ReadUploadingFile(out string err)
        {
            err = string.Empty;

            try
            {
                string path = $"{this.GetSavePathData(false)}Uploadings.json";

                if (File.Exists(path))
                {
                    List<CUploadingFile> files = JsonSerializer.Deserialize<List<CUploadingFile>>(File.ReadAllText(path));

                    // 兼容老版本处理

                    foreach (CUploadingFile f in files)
                    {
                        // Entries loaded with an empty UploadErr get the fixed message, so every
                        // loaded entry carries an error text.
                        if (string.IsNullOrEmpty(f.UploadErr))
                        {
                            f.UploadErr = "文件上传已终止";
                        }
                    }

                    // The list is returned only after every entry has passed the check above.
                    return files;
                }
            }
            catch (Exception e)
            {
                err = e.Message;
                gPublic.gLog.WriteLog(ELogType.Error, e.Message, "读取投标文件");
            }

            // A missing file, or an exception while reading, parsing or during the loop, gives an
            // empty list.
            return new List<CUploadingFile>();
        }

        /// <summary>
        /// 保存投标文件
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SaveBiddingFile(List<CSaveFile> saveFiles)
        {
            try
            {
                string contents = JsonSerializer.Serialize(saveFiles, options: CMessage.JSO);
                // Stored in Files rather than Bidding, next to the content files it references. It
                // is also the source of the names that DeleteFilesNotUsed keeps.
                File.WriteAllText($"{this.GetSavePathFiles(true)}files.json", contents);
            }
            catch (Exception e)
            {
                gPublic.gLog.WriteLog(ELogType.Error, e.Message, "投标文件保存");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 读取投标文件
        /// </summary>
        /// <returns>true读取成功 false 读取失败</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<CSaveFile> ReadBiddingFile(out string err)
        {
            err = string.Empty;

            try
            {
                string path = $"{this.GetSavePathFiles(false)}files.json";

                if (File.Exists(path))
                {
                    // The deserialized list is returned as is.
                    return JsonSerializer.Deserialize<List<CSaveFile>>(File.ReadAllText(path));
                }
            }
            catch (Exception e)
            {
                err = e.Message;
                gPublic.gLog.WriteLog(ELogType.Error, e.Message, "读取投标文件");
            }

            // A missing or unreadable files.json gives an empty list.
            return new List<CSaveFile>();
        }

        /// <summary>
        /// 保存工程对应文件版本号
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SaveProjectVersion(List<CProjectVersion> projectVersions)
        {
            try
            {
                string contents = JsonSerializer.Serialize(projectVersions, options: CMessage.JSO);
                // Overwrites ProjectVersion.json in the Bidding folder, creating the folder if
                // needed.
                File.WriteAllText($"{this.GetSavePathData(true)}ProjectVersion.json", contents);
            }
            catch (Exception e)
            {
                gPublic.gLog.WriteLog(ELogType.Error, e.Message, "工程对应文件版本号保存");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 读取工程对应文件版本号
        /// </summary>
        /// <returns>true读取成功 false 读取失败</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<CProjectVersion> ReadProjectVersion(out string err)
        {
            err = string.Empty;

            try
            {
                string path = $"{this.GetSavePathData(false)}ProjectVersion.json";

                if (File.Exists(path))
                {
                    return JsonSerializer.Deserialize<List<CProjectVersion>>(File.ReadAllText(path));
                }
            }
            catch (Exception e)
            {
                err = e.Message;
                gPublic.gLog.WriteLog(ELogType.Error, e.Message, "读取投标文件");
            }

            // A missing or unreadable ProjectVersion.json gives an empty list.
            return new List<CProjectVersion>();
        }

        #endregion
    }
}
