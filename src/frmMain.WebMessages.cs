/*
 * Routes each JSON message from the web view to a handler picked by its message type, and answers
 * the page through gPublic.PostWebMessageAsJson. A case either replies at once, queues background
 * work with AddTask, or defers a dialog by putting a key/argument pair into timerShowDialog.Tag
 * and starting that timer. Cases that return have finished. Cases that break fall to the shared
 * tail, which logs errorMessage (or generic text when it is null) and posts an Error result. The
 * cases share the form's bidding-node tree, its flat node list, the saved-file list and three
 * upload collections; the upload collections are guarded by locking _progressFileDic. The nested
 * classes at the end hold per-request state, and their methods serve as LINQ predicates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;
using CloudBiddingFileTool.Class;
using CloudBiddingFileTool.Class.HttpEntitys;
using My.General;

namespace CloudBiddingFileTool;

partial class frmMain : Form
{
    /// <summary>
    /// NoInlining stops the JIT from inlining this method into its callers. Besides its normal
    /// caller, the method is re-entered from the retry case through BeginInvoke with a rebuilt
    /// FileUploadRequest element, so a retried upload passes through every upload check again.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void WebJsonReceived(JsonElement el)
    {
        // The type read from the element alone selects the case. A type with no case of its own,
        // or one in the ignore list near the end, gets no reply at all.
        var messageType = CMessage.GetMessageType(el);

        // This stays null unless a step fills it. The CheckUKey(out errorMessage) calls fill it
        // when the key check fails, and the tail turns a null value into a generic message that
        // names the type.
        string? errorMessage = null;
        switch (messageType)
        {
            case EMessageType.TouMChShRequest:
                // When the payload does not deserialize into the expected class,
                // GetMessageDataObject yields null and the case breaks to the generic error. The
                // same pattern holds in almost every case below.
                var touMChSh = CMessage.GetMessageDataObject<CTouMChSh>(el);
                if (touMChSh != null)
                {
                    // The first AddTask argument is false for nearly every request. It is true
                    // only for the file-save task and the per-file upload tasks.
                    AddTask(false, messageType, touMChSh);
                    return;
                }
                break;
            case EMessageType.AppTitleRequest:
                // The reply text joins title and version with "-v". For example, a title "Tool"
                // and version "1.2.3" give "Tool-v1.2.3".
                gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageDataJson(messageType, $"{gPublic.gAppTitle}-v{gPublic.gAppVersion}"));
                return;
            case EMessageType.AppHelpRequest:
                try
                {
                    // Any exception from starting the help URI is caught. Its message becomes
                    // errorMessage, and the break inside the catch leaves the switch, so the
                    // return after the try is skipped and the tail reports the failure. Success is
                    // posted only when Process.Start returned without throwing.
                    Process.Start(gPublic.gUriLocalConfig.HelpURI);
                    gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success));                    
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                    // This break exits the switch, not just the catch, so control goes to the
                    // common error tail.
                    break;
                }
                return;
            case EMessageType.FaPHelpRequest:
                try
                {
                    // Both configured help URIs get every "FaPDecVideo" substring replaced by
                    // "FaPDecVideoWeb". A path ".../FaPDecVideo/x.mp4" becomes
                    // ".../FaPDecVideoWeb/x.mp4". A null configured value throws here and is
                    // reported through the catch like other failures.
                    var helpWebUri = CMessage.MakeMessageDataJson(messageType, new { FaPZBAnlMp4 = gPublic.gUriLocalConfig.HelpURIFaPMp4.Replace("FaPDecVideo", "FaPDecVideoWeb"), FaPCFSy = gPublic.gUriLocalConfig.HelpURIFaP.Replace("FaPDecVideo", "FaPDecVideoWeb") });
                    gPublic.PostWebMessageAsJson(webView, helpWebUri);
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    break;
                }
                return;
            case EMessageType.LoginRequest:
                // No form opens here. The Tag pair holds a dialog key and an optional argument
                // (null for login), and starting the timer hands the work to the timer, so this
                // handler returns at once without a reply.
                timerShowDialog.Tag = new Tuple<string, object?>("LoginForm", null);
                timerShowDialog.Start();
                return;
            case EMessageType.AgentLoginRequest:
                // The current gAgent object itself is serialized as the reply data.
                gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageDataJson(messageType, gPublic.gAgent));
                return;
            case EMessageType.AppVersionRequest:
                // No payload is needed, so the task gets null.
                AddTask(false, EMessageType.AppVersionRequest, null);
                return;
            case EMessageType.FileSelectRequest:
                var fileSelect = CMessage.GetMessageDataObject<CFileSelect>(el);
                // The request must carry a non-blank Filter. A missing payload or an empty filter
                // ends in the generic error.
                if (fileSelect != null && !string.IsNullOrWhiteSpace(fileSelect.Filter))
                {
                    // The message type goes along with the request so that the later dialog result
                    // can be tagged with the same type.
                    timerShowDialog.Tag = new Tuple<string, object?>("OpenFileSelectDialog", Tuple.Create<EMessageType, CFileSelect>(messageType, fileSelect));
                    timerShowDialog.Start();
                    return;
                }
                break;
            case EMessageType.UKeyRequest:
                // The reply is built from the UKey's Info object. The web payload is not read at
                // all.
                gPublic.PostWebMessageAsJson(webView, CMessage.MakeUKeyRequestCompanyJson(gPublic.gUKey.Info));
                return;
            case EMessageType.UKeyPinRequest:
                // A null PIN means the message carried none. That case breaks to the generic
                // error, while a wrong PIN is answered below without logging.
                var ukeyPin = CMessage.GetUKeyPin(el);
                if (ukeyPin != null)
                {
                    // ChecKeyPin's bool maps straight to Success or Error. A wrong PIN therefore
                    // returns here and never reaches the logged tail.
                    bool pinResult = gPublic.gUKey.ChecKeyPin(ukeyPin);
                    gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, pinResult ? EMessageResult.Success : EMessageResult.Error));
                    return;
                }
                break;
            case EMessageType.ProjectsRequest:
            case EMessageType.BiddingProjectRequest:
                // Both request types queue the same (agent ID, agent name) pair. The task is told
                // apart only by messageType.
                AddTask(false, messageType, Tuple.Create<string, string>(gPublic.gAgent.ID, gPublic.gAgent.Name));
                return;
            case EMessageType.ProjectPartsRequest:
                var projectPage = CMessage.GetMessageDataObject<CProjectPage>(el);
                // Because && short-circuits, CheckUKey runs only when the payload is present. If
                // CheckUKey fails, the message it wrote into errorMessage is what the tail
                // reports.
                if (projectPage != null && CheckUKey(out errorMessage))
                {
                    // ToLookup groups the flat node list by parent ID. Indexing a lookup with a
                    // key it lacks gives an empty sequence, so a project whose PCLunCID has no
                    // child nodes yields an empty list rather than an exception.
                    var projectNodes = _biddingNodesList.ToLookup(o => o.PiCId)[projectPage.Project.PCLunCID].ToList() ?? new List<CBiddingNode>();
                    AddTask(false, messageType, Tuple.Create<CProjectPage, List<CBiddingNode>>(projectPage, projectNodes));
                    return;
                }
                break;
            case EMessageType.ProjectPartsSyncRequest:
                var projectParts = CMessage.GetMessageDataArray<List<CProjectPart>>(el);
                if (projectParts != null)
                {
                    // The parts list is queued together with a constant true flag.
                    AddTask(false, messageType, Tuple.Create<List<CProjectPart>, bool>(projectParts, true));
                    return;
                }
                break;
            case EMessageType.BiddersRequest:
                if (CheckUKey(out errorMessage))
                {
                    AddTask(false, messageType, null);
                    return;
                }
                break;
            case EMessageType.BiddersSaveRequest:
                var bidder = CMessage.GetMessageDataObject<CBidder>(el);
                if (bidder != null && CheckUKey(out errorMessage))
                {
                    // The task gets the agent ID, the UKey serial number and the bidder object, so
                    // the save is tied to the key currently plugged in.
                    AddTask(false, messageType, Tuple.Create<string, string, CBidder>(gPublic.gAgent.ID, gPublic.gUKey.Info.SN, bidder));
                    return;
                }
                break;
            case EMessageType.BidderDeleteRequest:
            case EMessageType.BidderDefaultRequest:
                var bidder2 = CMessage.GetMessageDataObject<CBidder>(el);
                if (bidder2 != null && CheckUKey(out errorMessage))
                {
                    // Delete and set-default requests carry only the bidder's ID to the task.
                    // messageType tells the task which action to perform.
                    AddTask(false, messageType, bidder2.ID);
                    return;
                }
                break;
            case EMessageType.BiddingProjectTurnRequest:
                var turnProject = CMessage.GetMessageDataObject<CProject>(el);
                if (turnProject != null)
                {
                    AddTask(false, messageType, turnProject.ID);
                    return;
                }
                break;
            case EMessageType.BiddingProjectTurnTypeRequest:
                var biaobLC = CMessage.GetMessageDataObject<BiaobLC>(el);
                if (biaobLC != null)
                {
                    // Only turnId is passed on; every other field of the posted object is dropped.
                    AddTask(false, messageType, biaobLC.turnId);
                    return;
                }
                break;
            case EMessageType.BiddingRequest:
                // With no bidding nodes, the reply is built at once, passing the empty collection
                // as both arguments. Otherwise a BiddingCheckRequest task is queued with the node
                // tree, the project list and the flat list. A BiddingCheckRequest sent by the page
                // itself is ignored further down.
                if (_biddingNodes.Count == 0)
                {
                    gPublic.PostWebMessageAsJson(webView, CMessage.MakeBiddingJson(_biddingNodes, _biddingNodes));
                    return;
                }
                AddTask(false, EMessageType.BiddingCheckRequest, Tuple.Create(_biddingNodes, _projects, _biddingNodesList));
                return;
            case EMessageType.FileDeleteRequest:
                var deleteFile = CMessage.GetMessageDataObject<CBiddingNode>(el);
                if (deleteFile != null)
                {
                    // Deletion is refused while any progress entry exists, whatever its status. A
                    // null _progressFileDic counts as empty.
                    if (_progressFileDic != null && _progressFileDic.Any())
                    {
                        gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, "上传文件进度界面中还有文件不能删除, 如果没有上传完成, 请先暂停上传"));
                        return;
                    }
                    string deleteError = "";
                    // A true result means the node or a file under it blocks deletion, and
                    // deleteError carries the reason shown to the user.
                    if (GetBiddingNodeIsUpload(_biddingNodesList, deleteFile, out deleteError, false))
                    {
                        gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, deleteError));
                        return;
                    }
                    // The saved-file entries are removed only after the node itself was found and
                    // deleted. The saved-file list is rewritten only when something was removed
                    // from it, while the node tree is always saved on success.
                    if (DeleteBiddingNode(_biddingNodes, deleteFile))
                    {
                        SaveBiddingNodes(_biddingNodes);
                        if (DeleteBiddingFiles(_biddingSaveFiles, deleteFile))
                        {
                            SaveBiddingFile(_biddingSaveFiles);
                        }

                        gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success));
                        return;
                    }
                    // DeleteBiddingNode returned false, so the node was not in the tree. The reply
                    // is an Error, but it is not logged.
                    gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, "文件已经不存在了"));
                    return;
                }
                break;
            case EMessageType.FileSaveRequest:
                var messagePosts = CMessage.GetMessageDataArray<List<CBiddingNode>>(el);
                // A null or empty array breaks to the generic error.
                if (messagePosts != null && messagePosts.Count > 0)
                {
                    var noFCError = false;
                    foreach (var messagePost in messagePosts)
                    {
                        // Every posted node needs at least one FileContents entry. The first node
                        // without one stops the scan and sets the message that the tail reports.
                        if (messagePost.FileContents == null || messagePost.FileContents.Count == 0)
                        {
                            errorMessage = "文件类型节点没有子文件类型节点, 不能选择文件";
                            noFCError = true;
                            break;
                        }
                    }
                    if (!noFCError) // 读取文件
                    {
                        // The task receives the save folder from GetSavePathFiles(false) along
                        // with the validated nodes. It is one of the few tasks queued with a true
                        // first argument.
                        AddTask(true, messageType, Tuple.Create<string, List<CBiddingNode>>(GetSavePathFiles(false), messagePosts));
                        return;
                    }
                }
                break;
            case EMessageType.FileBuildRequest:
                var buildID = CMessage.GetMessageDataArray<List<string>>(el);
                if (buildID != null && CheckUKey(out errorMessage))
                {
                    var buildSuccess = true;
                    foreach (var build in buildID)
                    {
                        int status = 0;
                        // UpdateBiddingBuildStatus returns the node's status through the ref
                        // argument. The first ID whose status is not 8 stops the loop and marks
                        // the request failed. An empty ID list leaves buildSuccess true.
                        UpdateBiddingBuildStatus(_biddingNodes, build, ref status);
                        if (status != 8)
                        {
                            buildSuccess = false;
                            break;
                        }
                    }
                    // The tree is saved on both outcomes, so status updates already applied to
                    // earlier IDs are kept even when a later ID fails.
                    SaveBiddingNodes(_biddingNodes);
                    // Success carries no text. Failure carries a fixed hint and is posted straight
                    // back, so it is not logged by the tail.
                    gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, buildSuccess ? EMessageResult.Success : EMessageResult.Error, buildSuccess ? null : "杰码定制未完成, 请点击定制杰码..."));
                    return;
                }
                break;
            case EMessageType.JiaMTJValidateRequest:
                // jmtj is created before the payload check. It carries the matched save files and
                // the name parts for SetNamePrefix across the steps below, and its
                // IsMissingSaveFile serves as a Where predicate.
                var jmtj = new TJMTJValidateFile();
                var jiaMTJValidate = CMessage.GetMessageDataArray<List<string>>(el);
                if (jiaMTJValidate != null && CheckUKey(out errorMessage))
                {
                    // The HashSet drops duplicate IDs, so posting the same node twice counts it
                    // once.
                    var jiaMTJValidateIDs = new HashSet<string>();
                    foreach (var id in jiaMTJValidate)
                    {
                        jiaMTJValidateIDs.Add(id);
                    }
                    var fileIDs = new HashSet<string>();
                    // GetBiddingFileID fills fileIDs from the posted IDs. Each set entry is
                    // unique, which is what makes the count comparison below meaningful.
                    GetBiddingFileID(_biddingNodes, jiaMTJValidateIDs, fileIDs);
                    if (fileIDs.Count == 0)
                    {
                        errorMessage = "加密投标需要的数据没有找到";
                    }
                    else
                    {
                        // GetUpdateFiles returns the saved-file entries matching these IDs. The
                        // next check requires exactly one entry per file ID.
                        jmtj.updateSaveFiles = GetUpdateFiles(_biddingSaveFiles, fileIDs);
                        // When the counts differ, the names of the nodes that have no saved file
                        // are appended. IsMissingSaveFile is true for IDs that are missing from
                        // updateSaveFiles.
                        if (jmtj.updateSaveFiles.Count != fileIDs.Count)
                        {
                            // Both counts go into the message. For example, 2 saved files against
                            // 3 nodes gives "(2)…(3)", followed by one line per node that has no
                            // saved file.
                            errorMessage = "电子评标文件(" + jmtj.updateSaveFiles.Count + ")和节点数量(" + fileIDs.Count + ")不符, 不能加密投标";

                            var noSaveIDs = fileIDs.Where(jmtj.IsMissingSaveFile).ToList();
                            var nodeWJs = new List<CBiddingNode>();
                            // GetBiddingNodeWJ collects the tree nodes for the missing IDs.
                            // GetFileAllName builds each node's display path, and a null path is
                            // left out of the message.
                            GetBiddingNodeWJ(_biddingNodes, noSaveIDs, nodeWJs);
                            foreach (var nodeWJ in nodeWJs)
                            {
                                var allName = GetFileAllName(_biddingNodes, nodeWJ);
                                if (allName != null)
                                {
                                    errorMessage += "\n" + allName;
                                }
                            }
                        }
                        else
                        {
                            // Every problem found below becomes its own line in this builder.
                            // Nothing is posted until all file IDs and all saved files have been
                            // checked, so the user sees the full list at once.
                            var problems = new StringBuilder();
                            // The dictionary is keyed by node ID over the flat list. ToDictionary
                            // throws if two nodes share an ID, and that exception is not caught in
                            // this handler.
                            var fileIDDicOfPIC = _biddingNodesList.ToDictionary(o => o.ID);
                            foreach (var fileID in fileIDs)
                            {
                                // A file ID with no entry in the flat list is skipped without any
                                // problem line.
                                if (fileIDDicOfPIC.TryGetValue(fileID, out var cid)) // 子节点
                                {
                                    // A node whose PiCId is not itself a node gets a problem line
                                    // and is not checked further, because the standard bit fields
                                    // are read from that parent.
                                    if (!fileIDDicOfPIC.TryGetValue(cid.PiCId, out var pid)) // 父节点
                                    {
                                        problems.AppendLine(@"文件需要指定父节点, 文件名称: " + cid.Name + @", 类型名称: " + cid.PiCId + @" (" + cid.PartType + ")");
                                        continue;
                                    }

                                    string fbiaoName = "", fbaoName = "", partType;
                                    // Each non-empty name part gets " (" appended, so "X" becomes
                                    // "X (", while an empty part stays "". The section and package
                                    // names come from the Name_Selected of the nodes at FBiaoId
                                    // and FBaoId, when those exist.
                                    partType = string.IsNullOrEmpty(cid.PartType) ? "" : cid.PartType + @" (";
                                    if (fileIDDicOfPIC.TryGetValue(cid.FBiaoId, out var fbiao)) // 父节点标段
                                    {
                                        fbiaoName = string.IsNullOrEmpty(fbiao.Name_Selected) ? "" : fbiao.Name_Selected + @" (";
                                    }

                                    if (fileIDDicOfPIC.TryGetValue(cid.FBaoId, out var fbao)) // 父节点包号
                                    {
                                        fbaoName = string.IsNullOrEmpty(fbao.Name_Selected) ? "" : fbao.Name_Selected + @" (";
                                    }

                                    // Bzwd is a comma list of "name:value" pairs. For
                                    // "标段:20,包件:2000", bzwdBiaoD becomes "20" and bzwdBaoJ becomes
                                    // "2000". Split with a limit of 2 keeps any later colon inside
                                    // the value, entries without a colon are ignored, and a null
                                    // Bzwd leaves both values empty.
                                    var bzwds = pid.Bzwd?.Split(','); // 标准位段  [标段:20,包件:2000,文件类型:1,顺序:自动排序]
                                    var bzwdBiaoD = "";
                                    var bzwdBaoJ = "";
                                    if (bzwds != null)
                                    {
                                        foreach (var bzwd in bzwds)
                                        {
                                            var bwds = bzwd.Split(new[] { ':' }, 2);
                                            if (bwds.Length == 2)
                                            {
                                                var n = bwds[0].Trim();
                                                var w = bwds[1].Trim();
                                                if (n == @"标段")
                                                {
                                                    bzwdBiaoD = w;
                                                }
                                                else if (n == @"包件")
                                                {
                                                    bzwdBaoJ = w;
                                                }
                                            }
                                        }
                                    }

                                    // These three fields are the input SetNamePrefix reads. They
                                    // are overwritten for each node before it runs, because the
                                    // same jmtj instance is reused for every file ID.
                                    jmtj.partType = partType;
                                    jmtj.fbiaoName = fbiaoName;
                                    jmtj.fbaoName = fbaoName;
                                    // Nodes whose name contains "投标书" pass the package value and
                                    // all other nodes pass the section value. jmtj.con, set from
                                    // these, is then the prefix of every problem line for this
                                    // node.
                                    if (cid.Name.Contains(@"投标书"))
                                    {
                                        SetNamePrefix(bzwdBaoJ, ref jmtj);
                                    }
                                    else
                                    {
                                        SetNamePrefix(bzwdBiaoD, ref jmtj);
                                    }

                                    foreach (var fc in cid.FileContents)
                                    {
                                        // A content entry marked ShiFBT "1" must list at least one
                                        // file. An entry that is not marked and has no files
                                        // passes without a problem line.
                                        if (fc.ShiFBT == @"1" && (fc.FileNames?.Count ?? 0) < 1)
                                        {
                                            problems.AppendLine(jmtj.con + cid.Name + @" - " + fc.Name + @": 文件不存在");
                                            continue;
                                        }
                                        // Each listed file must exist at Path joined with Name. A
                                        // null FileNames list is treated as empty.
                                        foreach (var f in fc.FileNames ?? new List<CFileName>())
                                        {
                                            if (!File.Exists(Path.Combine(f.Path, f.Name)))
                                            {
                                                problems.AppendLine(jmtj.con + cid.Name + @" - " + fc.Name + @": 文件丢失");
                                            }
                                        }
                                    }
                                }
                            }
                            // The empty line separates the file problems from the invoice problems
                            // added next.
                            if (problems.Length > 0)
                            {
                                problems.AppendLine();
                            }
                            foreach (var saveFile in jmtj.updateSaveFiles)
                            {
                                // The saved name is split on " - " and only its last part is
                                // compared. For "A - B - 投标书" the last part is "投标书", so that file
                                // is checked, provided its ID is also a node.
                                var saveFileNames = saveFile.Name.Split(new[] { @" - " }, StringSplitOptions.None);
                                if (saveFileNames[saveFileNames.Length - 1].Trim() == @"投标书" && fileIDDicOfPIC.TryGetValue(saveFile.ID, out var cid))
                                {
                                    // Only nodes flagged isInvoice need an invoice. A null or
                                    // empty FaPXXs list adds a problem, written with Append rather
                                    // than AppendLine.
                                    if (cid.isInvoice) // 需要发票
                                    {
                                        if (cid.FaPXXs==null || cid.FaPXXs.Count == 0)
                                        {
                                            problems.Append(saveFile.Name + @": 投标文件没有对应的发票");
                                        }
                                    }
                                }
                            }
                            // With no problems at all, the case posts Success and returns.
                            // Otherwise the whole list goes to the tail as one error.
                            if (problems.Length > 0)
                            {
                                // The builder is turned into its text by the string concatenation.
                                // When errorMessage is null at this point, the result is just the
                                // problem list.
                                errorMessage += problems;
                            }
                            else
                            {
                                gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success));
                                return;
                            }
                        }
                    }
                }
                break;
            case EMessageType.JiaMTJRequest:
                var jmtjIDs = CMessage.GetMessageDataArray<List<string>>(el);
                if (jmtjIDs != null && CheckUKey(out errorMessage))
                {
                    var jmtjIDDic = new HashSet<string>();
                    foreach (var jmt in jmtjIDs)
                    {
                        jmtjIDDic.Add(jmt);
                    }
                    var jmtjFileIDs = new HashSet<string>();
                    GetBiddingFileID(_biddingNodes, jmtjIDDic, jmtjFileIDs);
                    // No bidding files were found for the posted IDs, so the case breaks to the
                    // tail with this message.
                    if (jmtjFileIDs.Count == 0)
                    {
                        errorMessage = "加密投标需要的数据没有找到";
                    }
                    else
                    {
                        // The cut IDs are collected in a list that is passed to the task in place
                        // of the full IDs.
                        List<string> jmtjSings = new List<string>();
                        foreach (var jmtjFileID in jmtjFileIDs)
                        {
                            // Each ID is cut at its first comma, so "123,4" becomes "123".
                            // This is a list, not a set, so two IDs with the same prefix produce
                            // the same value twice.
                            var commaIndex = jmtjFileID.IndexOf(@",");
                            if (commaIndex == -1)
                            {
                                jmtjSings.Add(jmtjFileID);
                            }
                            else
                            {
                                jmtjSings.Add(jmtjFileID.Substring(0, commaIndex));
                            }
                        }
                        // Only the comma-cut IDs reach the task. No save-file or deadline check is
                        // made for this request type.
                        AddTask(false, messageType, jmtjSings);
                        return;
                    }
                }
                break;
            case EMessageType.FileSizeRequest:
                var fileSize = CMessage.GetMessageDataObject<CFileUploadSizeHtml>(el);
                // The 13 category lists are read in a fixed order. Position i here feeds property
                // i of the reply built below, so adding or moving a category needs matching edits
                // in both places.
                if (fileSize != null)
                {
                    var categoryNodeIDs = new List<List<string>?>{fileSize.sw,fileSize.jsh,fileSize.bzhj,fileSize.bj,fileSize.zbfz_Js,fileSize.fpxxhz,fileSize.zbfz_Sw,
                        fileSize.fbwj, fileSize.bjwj ,fileSize.yxshxb, fileSize.ydwj, fileSize.kbwj, fileSize.shqwj };
                    // Both arrays have one slot per category and start at zero.
                    int[] fileSizeCounts = new int[categoryNodeIDs.Count];
                    long[] fileSizeLengths = new long[categoryNodeIDs.Count];
                    for (int i = 0; i < fileSizeCounts.Length; i++)
                    {
                        fileSizeCounts[i] = 0;
                    }
                    for (int i = 0; i < fileSizeLengths.Length; i++)
                    {
                        fileSizeLengths[i] = 0;
                    }
                    // Each category is resolved on its own. A file found in two categories is
                    // counted and sized in both, while an empty category keeps count 0 and size 0.
                    for (int i = 0; i < categoryNodeIDs.Count; i++)
                    {
                        List<string>? nodeIDs = categoryNodeIDs[i];
                        if (nodeIDs == null || nodeIDs.Count == 0)
                        {
                            continue;
                        }
                        var fileSizeIDDic = new HashSet<string>();
                        foreach (var id in nodeIDs)
                        {
                            fileSizeIDDic.Add(id);
                        }
                        var fileSizeIDs = new HashSet<string>();
                        GetBiddingFileID(_biddingNodes, fileSizeIDDic, fileSizeIDs);
                        if (fileSizeIDs.Count == 0)
                        {
                            continue;
                        }
                        // The count is the number of bidding file IDs resolved for the category,
                        // not the number of files on disk.
                        fileSizeCounts[i] += fileSizeIDs.Count;
                        // Sizes come from the FilesMD5 entries of the matching saved files. For
                        // example, two entries of 100 and 300 bytes make the category's size 400.
                        var fileSizeSaveFiles = GetUpdateFiles(_biddingSaveFiles, fileSizeIDs);
                        if (fileSizeSaveFiles.Count==0)
                        {
                            continue;
                        }
                        foreach (var fileSizeSave in fileSizeSaveFiles)
                        {
                            if (fileSizeSave.FilesContent==null)
                            {
                                continue;
                            }
                            foreach (var fileSizeSaveContent in fileSizeSave.FilesContent)
                            {
                                if (fileSizeSaveContent.FilesMD5==null)
                                {
                                    continue;
                                }
                                foreach (var fileMD5 in fileSizeSaveContent.FilesMD5)
                                {
                                    // FileName is used as a full path. A file that no longer
                                    // exists adds nothing to the size and raises no error.
                                    if (File.Exists(fileMD5.FileName) )
                                    {
                                        fileSizeLengths[i] = fileSizeLengths[i] + new FileInfo(fileMD5.FileName).Length;
                                    }
                                }
                            }
                        }
                    }

                    // Each property pairs the count and the byte total from the same index. For
                    // example, index 0 (sw) becomes conformityLetter and index 12 (shqwj) becomes
                    // technicalDeviationWord.
                    var resultFileSize = CMessage.MakeMessageDataJson(messageType, new
                    {
                        conformityLetter = new { count = fileSizeCounts[0], size = fileSizeLengths[0] },
                        jCurrent = new { count = fileSizeCounts[1], size = fileSizeLengths[1] },
                        fileHJ = new { count = fileSizeCounts[2], size = fileSizeLengths[2] },
                        projectPlanFile = new { count = fileSizeCounts[3], size = fileSizeLengths[3] },
                        tenderingSchemeJs = new { count = fileSizeCounts[4], size = fileSizeLengths[4] },
                        invoiceSummaryTable = new { count = fileSizeCounts[5], size = fileSizeLengths[5] },
                        tenderingSchemeSw = new { count = fileSizeCounts[6], size = fileSizeLengths[6] },
                        invitationLetterWord = new { count = fileSizeCounts[7], size = fileSizeLengths[7] },
                        schemeWord = new { count = fileSizeCounts[8], size = fileSizeLengths[8] },
                        detailedListOfMaterials = new { count = fileSizeCounts[9], size = fileSizeLengths[9] },
                        modifyListDocument = new { count = fileSizeCounts[10], size = fileSizeLengths[10] },
                        inviteListWord = new { count = fileSizeCounts[11], size = fileSizeLengths[11] },
                        technicalDeviationWord = new { count = fileSizeCounts[12], size = fileSizeLengths[12] }
                    });
                    gPublic.PostWebMessageAsJson(webView, resultFileSize);
                    return;
                }
                break;
            case EMessageType.FileUploadRequest:
                // The steps run in order: resolve file IDs, require one saved file per ID, check
                // each project's deadline, queue one upload task per file not already queued, and
                // then mark and persist the node status.
                TFileUpload jmtjUpload = new TFileUpload();
                var fileUpload = CMessage.GetMessageDataObject<CFileUpload>(el);
                if (fileUpload != null && CheckUKey(out errorMessage))
                {
                    var fileUploadIDDic = new HashSet<string>();
                    // NodeIDs is read without a null check.
                    foreach (var id in fileUpload.NodeIDs)
                    {
                        fileUploadIDDic.Add(id);
                    }
                    var fileUploadIDs = new HashSet<string>();
                    GetBiddingFileID(_biddingNodes, fileUploadIDDic, fileUploadIDs);
                    // This case uses the same resolution step as validation. An empty result
                    // breaks to the tail with its own message.
                    if (fileUploadIDs.Count == 0)
                    {
                        errorMessage = "杰码投标需要的数据没有找到";
                    }
                    else
                    {
                        jmtjUpload.updateSaveFiles = GetUpdateFiles(_biddingSaveFiles, fileUploadIDs);
                        if (jmtjUpload.updateSaveFiles.Count != fileUploadIDs.Count)
                        {
                            // A count mismatch lists the nodes that have no saved file, built the
                            // same way as in the validation case.
                            errorMessage = "电子评标文件(" + jmtjUpload.updateSaveFiles.Count + ")和节点数量(" + fileUploadIDs.Count + ")不符, 不能杰码投标";

                            var noSaveIDs = fileUploadIDs.Where(jmtjUpload.IsMissingSaveFile).ToList();
                            var nodeWJs = new List<CBiddingNode>();
                            GetBiddingNodeWJ(_biddingNodes, noSaveIDs, nodeWJs);
                            foreach (var nodeWJ in nodeWJs)
                            {
                                var allName = GetFileAllName(_biddingNodes, nodeWJ);
                                if (allName != null)
                                {
                                    errorMessage += "\n" + allName;
                                }
                            }
                        }
                        else
                        {
                            // 获得截标时间

                            var projectTimes = new Dictionary<string, DateTime>();
                            // Deadlines are checked only when a project list is loaded. Without
                            // one, projectTimes stays empty and every task later gets
                            // DateTime.MaxValue minus one day.
                            if (_projects != null)
                            {
                                // The server time is fetched once and compared against every
                                // project's deadline.
                                var serverDateTime = gPublic.gTask.Http.GetServerDateTime();
                                var projectIDs = new Dictionary<string, string>();
                                foreach (var id in fileUploadIDs)
                                {
                                    // Each file ID starts with an empty project ID.
                                    // GetBiddingProjectID then fills in the project ID for each
                                    // key.
                                    projectIDs[id] = string.Empty;
                                }

                                GetBiddingProjectID(_biddingNodes, projectIDs);
                                foreach (var projectID in projectIDs)
                                {
                                    var project = _projects.Where(o => o.LunCID == projectID.Value).FirstOrDefault();
                                    // The deadline is the later of GetJBTime() and baoJiaEndTime.
                                    // For example, a close at 10:00 and a quote end at 11:00 give
                                    // 11:00. A project that is not found gets default(DateTime),
                                    // so the server time is past it and the request fails with an
                                    // empty project name.
                                    DateTime endTime = project == null ? default : project.GetJBTime();
                                    DateTime biddingTime = project?.baoJiaEndTime == null ? endTime : Convert.ToDateTime(project.baoJiaEndTime);
                                    if (biddingTime > endTime)
                                    {
                                        endTime = biddingTime;
                                    }
                                    if (serverDateTime > endTime)
                                    {
                                        errorMessage = string.Format("投标的项目已经过了截标时间(项目: {0})", project == null ? string.Empty : project.XiangMMCh);
                                        // This break only leaves the foreach. The check after the
                                        // loop then leaves the switch.
                                        break;
                                    }
                                    projectTimes[projectID.Key] = endTime;
                                }
                                if (!string.IsNullOrEmpty(errorMessage))
                                {
                                    // This break leaves the switch, so the deadline message goes
                                    // to the error tail before any task is queued.
                                    break;
                                }
                            }

                            var jiaMTJs = new StringBuilder(1024);
                            // The set is emptied and reused to collect only the IDs that actually
                            // get a task, which are the ones marked and saved afterwards.
                            fileUploadIDs.Clear();
                            // _progressFileDic is the lock for all three upload collections
                            // (_uploadSaveFileDic, _progressFileDic and _uploadingFiles). The
                            // progress, stop and retry cases take the same lock.
                            lock (_progressFileDic)
                            {
                                // The task limit is set to 1, and a JiaMTJTaskMaxCountRequest task
                                // with 0 is queued, before any upload task is added.
                                gPublic.gTask.RequestTaskMaxCount = 1;
                                AddTask(false, EMessageType.JiaMTJTaskMaxCountRequest, Tuple.Create(0));

                                var filesSavePath = GetSavePathFiles(false);
                                var filesGMPath = GetSavePathFilesGM(false);
                                // The file key's UTF-8 bytes are computed once and handed to every
                                // upload task as MYMM.
                                var mymm = Encoding.UTF8.GetBytes(gPublic.gFileKey);
                                foreach (var jmtfile in jmtjUpload.updateSaveFiles)
                                {
                                    // A file already present in _uploadSaveFileDic is skipped, and
                                    // its name is added to a comma-separated notice. When no entry
                                    // matches, FirstOrDefault returns a default pair whose Value
                                    // is null.
                                    var queuedUpload = _uploadSaveFileDic.Where(o => o.Value.ID == jmtfile.ID).FirstOrDefault();
                                    if (queuedUpload.Value != null)
                                    {
                                        if (jiaMTJs.Length == 0)
                                        {
                                            jiaMTJs.Append(@"文件正在上传等待完成以后, 才可以进行杰码投标: ");
                                        }
                                        else
                                        {
                                            jiaMTJs.Append(@", ");
                                        }
                                        jiaMTJs.Append(queuedUpload.Value.Name);
                                        continue;
                                    }
                                    // The contract and invoice information for the file is looked
                                    // up before its task is queued, so each task carries its own
                                    // copy.
                                    HeTFaPInformation heTFaPs = GetHeTFaPInformation(jmtfile.ID);
                                    fileUploadIDs.Add(jmtfile.ID);

                                    // AddTask returns the task ID, which keys both
                                    // _uploadSaveFileDic and _progressFileDic. A file with no
                                    // known project gets the far-future deadline.
                                    var taskId = AddTask(true, messageType, new CFileUploadTaskParam
                                    {
                                        SaveFiles = _biddingSaveFiles,
                                        SaveFile = jmtfile,
                                        FilesSavePath = filesSavePath,
                                        FilesGMPath = filesGMPath,
                                        MYMM = mymm,
                                        BidderID = fileUpload.Bidder.ID,
                                        JBTime = projectTimes.TryGetValue(jmtfile.ID, out var jbTime) ? jbTime : DateTime.MaxValue.AddDays(-1), // 没有项目列表时不限截标时间
                                        HeTFaPxxs = heTFaPs
                                    });
                                    _uploadSaveFileDic[taskId] = jmtfile;
                                    // The new progress row starts as awaiting with zero progress.
                                    // Message holds the file name, which the progress case later
                                    // parses for an extension.
                                    _progressFileDic[taskId] = new CProgressFile { FileName = string.Empty, Percent = 0, Length = 0, Total = 0, 
                                        Message = jmtfile.Name, UploadStatus = EUploadStatus.UploadAwaiting , TimeLeft = string.Empty , Speed=string.Empty };
                                    // _uploadingFiles keeps one record per file ID, reused if
                                    // present. Clearing UploadErr removes the file from the failed
                                    // rows shown by the progress case.
                                    var prog = _uploadingFiles.Where(o => o.FileID == jmtfile.ID).FirstOrDefault();
                                    if (prog == null)
                                    {
                                        prog = new CUploadingFile { FileID = jmtfile.ID };
                                        _uploadingFiles.Add(prog);
                                    }
                                    prog.FileName = jmtfile.Name;
                                    prog.BidderID = fileUpload.Bidder.ID;
                                    prog.UploadErr = string.Empty;
                                }
                            }
                            // Status marking and both saves happen outside the lock, and only when
                            // at least one task was queued.
                            if (fileUploadIDs.Count>0)
                            {
                                foreach (var fileid in fileUploadIDs)
                                {
                                    int status = 0;
                                    UpdateBiddingJMTJStatus(_biddingNodes, fileid, ref status);
                                }
                                SaveBiddingNodes(_biddingNodes);
                                SaveUploadingFile(_uploadingFiles);
                            }
                            // When some files were skipped, the reply is an error listing them,
                            // even though the other files were queued.
                            if (jiaMTJs.Length > 0)
                            {
                                errorMessage = jiaMTJs.ToString();
                            }
                            else
                            {
                                gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success));
                                return;
                            }
                        }
                    }
                }
                break;
            case EMessageType.FileUploadProgressRequest:
                // The rows come from the live progress entries, followed by the stored failed
                // uploads. The page receives all of them as one list.
                var progressRows = new List<CWoDTB>();
                lock (_progressFileDic)
                {
                    foreach (var progressFile in _progressFileDic)
                    {
                        // The file type is the text after the last dot, and it counts only when it
                        // is 1 to 4 characters long. "a.docx" gives "docx", "a.report" (6
                        // characters) gives "", and "a." gives "".
                        var dotIndex = progressFile.Value.Message.LastIndexOf('.');
                        if (dotIndex!=-1)
                        {
                            var filetypelen = progressFile.Value.Message.Length - dotIndex - 1;
                            if ( filetypelen>4 ||filetypelen<=0 )
                            {
                                dotIndex = -1;
                            }
                        }
                        // The speed field holds "uploaded / total" as size strings, while netspeed
                        // carries the Speed text unchanged.
                        progressRows.Add(new CWoDTB { taskid = progressFile.Key, filename = progressFile.Value.Message
                            , filetype = dotIndex==-1?string.Empty:progressFile.Value.Message.Substring(dotIndex+1)
                            ,schedule = progressFile.Value.Percent.ToString(), speed = $"{CPublic.GetSizeString(progressFile.Value.Length)} / {CPublic.GetSizeString(progressFile.Value.Total)}"
                            , netspeed=progressFile.Value.Speed
                            ,time = progressFile.Value.TimeLeft, state = progressFile.Value.GetUploadStatusString() });
                    }

                    // Negating the comparison sorts the rows by their status text in descending
                    // order.
                    progressRows.Sort((xx, yy) => -string.Compare(xx.state, yy.state));  // 倒序排序
                    // Failed uploads are appended after the sort, so they always come last. Their
                    // taskid is 0 and their fileid is set, which is how the stop and retry cases
                    // recognise them.
                    foreach (var prog in _uploadingFiles)
                    {
                        if (!string.IsNullOrEmpty(prog.UploadErr))
                        {
                            progressRows.Add(new CWoDTB { taskid = 0, filename = prog.FileName, fileid = prog.FileID, state = CProgressFile.GetUploadStatusString(EUploadStatus.UploadFailed), err = prog.UploadErr });
                        }
                    }
                }

                gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageDataJson(messageType, progressRows));
                return;
            case EMessageType.FileUploadStopRequest:
                var uploadStop = new TUploadStop();
                uploadStop.woDTB = CMessage.GetMessageDataObject<CWoDTB>(el);
                if (uploadStop.woDTB != null)
                {
                    // A row without a fileid is a live task, so it is cancelled by taskid and the
                    // call is not awaited. A row with a fileid is a stored failure, so its record
                    // is removed and the list is saved. Neither path posts a reply.
                    if (string.IsNullOrEmpty(uploadStop.woDTB.fileid))
                    {
                        gPublic.gTask.CancelTaskAsync(uploadStop.woDTB.taskid);
                        return;
                    }

                    lock (_progressFileDic)
                    {
                        var uploadingFile = _uploadingFiles.Where(uploadStop.IsPostedFile).FirstOrDefault();
                        if (uploadingFile != null)
                        {
                            _uploadingFiles.Remove(uploadingFile);
                        }
                    }
                    // The list is saved even when no matching record was found.
                    SaveUploadingFile(_uploadingFiles);
                }
                return;
            case EMessageType.FileUploadRetryRequest:
                var uploadRetry = new TUploadRetry();
                uploadRetry.woDTB = CMessage.GetMessageDataObject<CWoDTB>(el);
                // Only stored failures, which are rows carrying a fileid, can be retried. Anything
                // else returns silently.
                if (uploadRetry.woDTB != null && !string.IsNullOrEmpty(uploadRetry.woDTB.fileid))
                {
                    CUploadingFile? uploadingFile = null;
                    lock (_progressFileDic)
                    {
                        // 等待跳过的文件, 进入上传
                        uploadingFile = _uploadingFiles.Where(uploadRetry.IsPostedFile).FirstOrDefault();
                        // With no matching record the case returns, which also releases the lock.
                        if (uploadingFile == null)
                        {
                            return;
                        }
                        _uploadingFiles.Remove(uploadingFile);
                    }

                    // A new single-file FileUploadRequest is built from the stored bidder ID and
                    // file ID. It is serialized and then re-parsed, so it travels the same path as
                    // a request from the page.
                    var fileUploadRetry = new CFileUpload { Bidder = new CBidder { ID = uploadingFile.BidderID }, NodeIDs = new List<string> { uploadingFile.FileID } };
                    var jsonRetry = CMessage.MakeMessageDataJson(EMessageType.FileUploadRequest, fileUploadRetry);
                    // BeginInvoke queues the call on the form's thread, so the rebuilt request
                    // runs after this message returns. It then goes through the UKey, save-file
                    // and deadline checks again.
                    BeginInvoke(new Action<JsonElement>(WebJsonReceived), JsonDocument.Parse(jsonRetry).RootElement);
                }
                return;
            case EMessageType.FileUndoRequest:
                var undoIDs = CMessage.GetMessageDataArray<List<string>>(el);
                if (undoIDs != null)
                {
                    // The undo IDs go to the task unchanged.
                    AddTask(false, messageType, undoIDs);
                    return;
                }
                break;
            case EMessageType.FileTBTJRequest:
                var tbxxtj = CMessage.GetMessageDataString(el);
                if (tbxxtj != null)
                {
                    AddTask(false, messageType, tbxxtj);
                    return;
                }
                break;
            case EMessageType.TouBChGRequest:
                var tbgh = CMessage.GetMessageDataString(el);
                if (tbgh != null && CheckUKey(out errorMessage))
                {
                    AddTask(false, messageType, Tuple.Create(gPublic.gAgent.ID, tbgh));
                    return;
                }
                break;
            case EMessageType.TouBZLRequest:
                var tbzl = CMessage.GetMessageDataObject<CTouBZLChXTJ>(el);
                if (tbzl != null && CheckUKey(out errorMessage))
                {
                    AddTask(false, messageType, tbzl);
                    return;
                }
                break;
            case EMessageType.TouBQKRequest:
                var tbqk = CMessage.GetMessageDataObject<CTouBQKChXTJ>(el);
                if (tbqk != null && CheckUKey(out errorMessage))
                {
                    // organization is always overwritten with the current agent ID, whatever the
                    // page sent.
                    tbqk.organization = gPublic.gAgent.ID;
                    AddTask(false, messageType, tbqk);
                    return;
                }
                break;
            case EMessageType.TianYKPXXRequest:
                if (CheckUKey(out errorMessage))
                {
                    AddTask(false, messageType, null);
                    return;
                }
                break;
            case EMessageType.TianYKPXXSaveRequest:
                var tyKPXX = CMessage.GetMessageDataObject<TYKPXX>(el);
                if (tyKPXX != null && CheckUKey(out errorMessage))
                {
                    AddTask(false, messageType, tyKPXX);
                    return;
                }
                break;
            case EMessageType.ShangChQK_DaoCh_Request:
                var shangChQK_DaoCh = CMessage.GetMessageDataString(el);
                if (shangChQK_DaoCh != null)
                {
                    // Export dialogs are deferred through the timer in the same way as login and
                    // file selection, carrying the type and the posted data.
                    timerShowDialog.Tag = new Tuple<string, object?>("ShangChQkDaoCh", Tuple.Create(messageType, shangChQK_DaoCh));
                    timerShowDialog.Start();
                    return;
                }
                break;
            case EMessageType.TouBQKTJ_DaoCh_Request:
                var touBQKTJ_DaoCh = CMessage.GetMessageDataObject<TouBQKTJMsgData>(el);
                if (touBQKTJ_DaoCh != null)
                {
                    timerShowDialog.Tag = new Tuple<string, object?>("TouBQKTJDaoCh", Tuple.Create(messageType, touBQKTJ_DaoCh));
                    timerShowDialog.Start();
                    return;
                }
                break;
            case EMessageType.JGH_TY_FileChapterRequest:
                var jghtlFileChapter = CMessage.GetMessageDataObject<CJGHTYChapter>(el);
                if (jghtlFileChapter != null)
                {
                    // Content is parsed as one HeTFaPXX used as a filter. In the WhereIF calls,
                    // each non-empty field adds a "contains" condition, and results are always
                    // limited to rows whose CompanyName equals the current GongYShName.
                    int count = 0;
                    var pageParam = jghtlFileChapter.Chapter.Pages;
                    var heTXX = JsonSerializer.Deserialize<HeTFaPXX>(jghtlFileChapter.Chapter.Content.ToString());
                    var where = DbHelper.DB.Queryable<HeTFaPXX>().WhereIF(!string.IsNullOrEmpty(heTXX.HetName), o => o.HetName.Contains(heTXX.HetName))
                        .WhereIF(!string.IsNullOrEmpty(heTXX.FaPHM), o => o.FaPHM.Contains(heTXX.FaPHM))
                        .WhereIF(!string.IsNullOrEmpty(heTXX.FaPDM), o => o.FaPDM.Contains(heTXX.FaPDM)).Where(o => o.CompanyName == gPublic.gTask.Http.GongYShName);
                    // The projection renames fields to the keys the page reads. pageNum and
                    // pageSize come from Chapter.Pages, and ToPageList writes the total row count
                    // into count for the reply.
                    var pageList = where.Select(o => new
                    {
                        id = o.ID,
                        guid = o.Guid,
                        htName = o.HetName,
                        gongysh = o.GongYSh,
                        jiaf = o.JiaF,
                        yif = o.YiF,
                        hetqdrq = o.HetQdrq,
                        biaodw = o.BiaoDw,
                        o.FaPDM,
                        o.FaPHM,
                        o.KaiPRQ,
                        o.FaPJE,
                        XiaoyM = o.XiaoYM,
                        type = o.Type,
                        title = o.Title,
                        chouxid = o.ChouXID,
                        fapinfo = o.FapInfo.FapInfo,
                        o.CreateDate
                    }).OrderByDescending(o => o.CreateDate.ToString("yyyy-MM-dd HH:mm:ss")).OrderBy(o => o.id).ToPageList(pageParam.pageNum, pageParam.pageSize, ref count);
                    gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageDataJson(messageType, pageList, count));
                    return;
                }
                break;
            case EMessageType.JGH_TY_FileSaveChapterRequest:
                var jghtlFileSaveChap = CMessage.GetMessageDataObject<CJGHTYChapter>(el);
                if (jghtlFileSaveChap != null)
                {
                    // The text is declared outside the try so that the catch can log what was
                    // being saved.
                    string heTXXText = "";
                    try
                    {
                        var htm = new THTM
                        {
                            heTXX = JsonSerializer.Deserialize<List<HeTFaPXX>>(jghtlFileSaveChap.Chapter.Content.ToString())
                        };
                        // Every record is stamped with the current company name. The query and
                        // duplicate checks filter on this name, so records saved without it would
                        // not be found.
                        foreach (var item in htm.heTXX)
                        {
                            item.CompanyName = gPublic.gTask.Http.GongYShName;
                        }

                        // 合同发票

                        heTXXText = $"{jghtlFileSaveChap.Chapter.Type}: {JsonSerializer.Serialize(htm.heTXX, CMessage.JSO)}";
                        // The Type values compared here include the JSON double quotes, so Type's
                        // string form keeps them. A Type matching none of the branches skips all
                        // database work and still gets Success.
                        if (jghtlFileSaveChap.Chapter.Type == "\"合同\"")
                        {
                            // InsertNav writes the records together with their FapInfo navigation
                            // data. A false result is logged and reported as an error.
                            var result = DbHelper.DB.InsertNav(htm.heTXX).Include(o => o.FapInfo).ExecuteCommand();
                            if (!result)
                            {
                                gPublic.gLog.WriteLog(ELogType.HetFap, $"合同发票: 合同数据库操作失败 {heTXXText}");
                                gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, "合同保存失败"));
                                return;
                            }
                            gPublic.gLog.WriteLog(ELogType.HetFap, $"合同发票: 添加3个合同数据到数据库成功 {heTXXText}");
                        }
                        else if (jghtlFileSaveChap.Chapter.Type == "\"合同发票\"")
                        {
                            var FaPYC = "";
                            // Only nodes whose name contains "发票" and that already hold invoice
                            // entries are considered.
                            var items = _biddingNodesList.Where(o => o.Name.Contains("发票") && o.FaPXXs.Count > 0).ToList();
                            foreach (var item in items)
                            {
                                var info = new InformationEntity();
                                // The first submitted record whose ID matches one of the node's
                                // invoice entries is written into the tree, and the tree is saved
                                // once per matched node.
                                var faPXX = htm.heTXX.Where(o => item.FaPXXs.Any(f => f.ID == o.ID)).FirstOrDefault();
                                if (faPXX != null)
                                {
                                    SetHeTFaPXX(_biddingNodes, faPXX);
                                    SaveBiddingNodes(_biddingNodes);
                                    // Three parent steps (node, page, section) give the path used
                                    // in the message. For example, "Sec-Page-Pkg" yields a line
                                    // for that invoice node.
                                    var node = _biddingNodesList.Where(o => o.ID == item.PiCId).FirstOrDefault();
                                    var nodePage = _biddingNodesList.Where(o => o.ID == node.PiCId).FirstOrDefault();
                                    var fbiao = _biddingNodesList.Where(o => o.ID == nodePage.PiCId).FirstOrDefault();
                                    info.xmmingch = fbiao.Name;
									info.ssfbiaomc = nodePage.Name;
                                    info.ssfbaomc = node.Name;

                                    FaPYC += $"设置{item.Name}所属{fbiao.Name}-{nodePage.Name}-{node.Name}成功；";
                                }
                            }

                            // The current database row for the first submitted ID is logged before
                            // the update, so the list must hold at least one record.
                            var ht = DbHelper.DB.Queryable<HeTFaPXX>().Where(d => d.ID == htm.heTXX[0].ID).First();
                            if (ht != null)
                            {
                                string heTXXText2 = $"{jghtlFileSaveChap.Chapter.Type}: 添加发票详情 {JsonSerializer.Serialize(ht, CMessage.JSO)}";
                                gPublic.gLog.WriteLog(ELogType.HetFap, heTXXText2);
                            }
                            gPublic.gLog.WriteLog(ELogType.HetFap, $"{heTXXText} {FaPYC}");

                            // UpdateNav updates the records and their FapInfo. On success, the
                            // reply carries the per-node messages and returns before the shared
                            // success reply.
                            var result = DbHelper.DB.UpdateNav(htm.heTXX).Include(o => o.FapInfo).ExecuteCommand();
                            if (!result)
                            {
                                gPublic.gLog.WriteLog(ELogType.HetFap, $"合同发票: 张数设置失败 {heTXXText}");
                                gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, "张数设置失败"));
                                return;
                            }

                            var errorResult = CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success, FaPYC);
                            gPublic.PostWebMessageAsJson(webView, errorResult);
                            return;
                        }
                        else if (jghtlFileSaveChap.Chapter.Type == "\"保函\"" || jghtlFileSaveChap.Chapter.Type == "\"保函发票\"")
                        {
                            // For guarantee types, any bidding node that references a submitted ID
                            // blocks the delete. The reply lists each affected section and package
                            // with the referenced IDs, and no record is deleted.
                            var nodes = _biddingNodesList.Where(o => o.Name.Contains("发票") && o.FaPXXs.Count > 0).ToList();
                            var infos = new List<InformationEntity>();
                            foreach (var item in nodes)
                            {
                                var info = new InformationEntity();
                                var faPs = item.FaPXXs.Where(i => htm.heTXX.Any(o => o.ID == i.ID)).ToList();
                                if (faPs.Any())
                                {
                                    var node = _biddingNodesList.Where(o => o.ID == item.PiCId).FirstOrDefault();
                                    var nodePage = _biddingNodesList.Where(o => o.ID == node.PiCId).FirstOrDefault();
                                    var fbiao = _biddingNodesList.Where(o => o.ID == nodePage.PiCId).FirstOrDefault();
                                    info.xmmingch = fbiao.Name;
                                    info.ssfbiaomc = nodePage.Name;
                                    info.ssfbaomc = node.Name;
                                    info.gysName = string.Join(@"-", faPs.Select(p => p.ID));

                                    // Entries are merged by package name. A second node under the
                                    // same package appends its ID text to the first entry instead
                                    // of adding a new one.
                                    var info1 = infos.FirstOrDefault(o => o.ssfbaomc == info.ssfbaomc);
                                    if (info1 != null)
                                    {
                                        info1.gysName += info.gysName;
                                    }
                                    else
                                    {
                                        infos.Add(info);
                                    }
                                }
                            }
                            if (infos.Any())
                            {
                                string wjing = "添加保函发票有：";
                                foreach (var info in infos)
                                {
                                    wjing += $"{info.xmmingch}-{info.ssfbiaomc}-{info.ssfbaomc}的{info.gysName};";
                                }
                                gPublic.gLog.WriteLog(ELogType.HetFap, $"{heTXXText} {wjing}");
                                gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, wjing));
                                return;
                            }


                            gPublic.gLog.WriteLog(ELogType.HetFap, $"{heTXXText}");

                            // When no node references the records, they are deleted together with
                            // their FapInfo. A false result is reported as an error.
                            var deleteResult = DbHelper.DB.DeleteNav(htm.heTXX).Include(o => o.FapInfo).ExecuteCommand();
                            if (!deleteResult)
                            {
                                gPublic.gLog.WriteLog(ELogType.HetFap, $"保函发票: 合同数据库操作失败 {heTXXText}");
                                gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, "保函发票保存失败"));
                                return;
                            }
                        }

                        // This reply is reached after the contract insert, after the guarantee
                        // delete, and for unmatched Type values.
                        var successResult = CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success);
                        gPublic.PostWebMessageAsJson(webView, successResult);
                    }
                    catch (Exception e)
                    {
                        // Any exception in this case is logged with the data text and answered
                        // directly, and the return below keeps it from reaching the shared tail.
                        gPublic.gLog.WriteLog(ELogType.HetFap, $"示例单位代开发票存档信息录入 出现异常: {e.Message} {heTXXText}");
                        gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, e.Message));
                    }
                    return;
                }
                break;
            case EMessageType.JGH_FileSaveExtendRequest:
                var header = CMessage.GetMessageDataObject<CSaveFileDialog>(el);
                if (header != null)
                {
                    // Only this one TypeName gets preset dialog fields: an xlsx filter and
                    // extension, a title, and a FileName pointing at an output folder under the
                    // app's base directory. Other headers pass through as received.
                    if (header.TypeName == "5_HeTFaP_解析结果.xlsx")
                    {
                        var parentCatalog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"files\电子评标文件\输出文件");
                        header.Filter = "Excel|*.xlsx";
                        header.DefaultExt = "xlsx";
                        header.Title = "解析文件保存";
                        header.FileName = parentCatalog;
                    }

                    // The save dialog is deferred through the timer in the same way as the other
                    // dialogs.
                    timerShowDialog.Tag = new Tuple<string, object?>("FileSaveExtend", Tuple.Create(messageType, header));
                    timerShowDialog.Start();
                    return;
                }
                break;
            case EMessageType.JGH_FileOpenTempHeTExtendRequest:
                var jghtlFileOpenTempHeT = CMessage.GetMessageDataObject<CJGHTYChapter>(el);
                if (jghtlFileOpenTempHeT != null)
                {
                    timerShowDialog.Tag = new Tuple<string, object?>("FileOpenTempHeTExtend", Tuple.Create(messageType, jghtlFileOpenTempHeT));
                    timerShowDialog.Start();
                    return;
                }
                break;
            case EMessageType.JGH_FP_Check:
                // The check runs in a fixed order: normalize the amount, derive the check ID, run
                // field validation, reject duplicates, then queue the record.
                var jghfpCheck = new THTMCheck();
                var fpCheck = CMessage.GetMessageDataObject<CJGHTYChapter>(el);
                if (fpCheck != null)
                {
                    jghfpCheck.heTXX = JsonSerializer.Deserialize<HeTFaPXX>(fpCheck.Chapter.Content.ToString());
                    bool isExist = false;
                    // The amount is normalized before the check ID is computed, so two records
                    // that differ only in how the amount is written get the same ChouXID.
                    jghfpCheck.heTXX.FaPJE = Commons.FormatInvoiceAmount(jghfpCheck.heTXX.FaPJE);
                    // ChouXID is derived from the normalized record. It is the key used for the
                    // duplicate check below.
                    jghfpCheck.chouXID = Commons.MakeFaPCShMD5(jghfpCheck.heTXX);

                    // 其他验证

                    var checkErrors = Commons.ValidateData(new List<HeTFaPXX> { jghfpCheck.heTXX });
                    // All validation messages are joined with newlines into one error reply, which
                    // is posted directly and not logged.
                    if (checkErrors.Any())
                    {
                        errorMessage = string.Join("\n", checkErrors);
                        var checkErrorResult = CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, errorMessage);
                        gPublic.PostWebMessageAsJson(webView, checkErrorResult);
                        return;
                    }


                    // 验证重复发票校验码

                    if (fpCheck.Chapter.Type == "\"合同\"")
                    {
                        // A new contract is a duplicate when any record of the same company
                        // already has this ChouXID.
                        isExist = DbHelper.DB.Queryable<HeTFaPXX>().Any(o => o.ChouXID == jghfpCheck.chouXID &&
                         o.CompanyName == gPublic.gTask.Http.GongYShName
                        );
                    }
                    else if (fpCheck.Chapter.Type == "\"合同发票\"")
                    {
                        // The contract-invoice check excludes the record's own ID, so re-checking
                        // an existing record does not match itself. Other Type values skip the
                        // duplicate check entirely.
                        isExist = DbHelper.DB.Queryable<HeTFaPXX>().Any(o => o.ChouXID == jghfpCheck.chouXID &&
                            o.ID != jghfpCheck.heTXX.ID &&
                            o.CompanyName == gPublic.gTask.Http.GongYShName
                        );
                    }

                    if (isExist)
                    {
                        var errorResult = CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, "出现相同抽取校验码的数据");
                        gPublic.PostWebMessageAsJson(webView, errorResult);
                        return;
                    }

                    // Only the normalized record is queued. The computed ChouXID stays in the
                    // local check object.
                    AddTask(false, messageType, jghfpCheck.heTXX);
                    return;
                }
                break;
            case EMessageType.JGH_FP_CheckList:
                var fpCheckList = CMessage.GetMessageDataArray<List<HeTFaPXX>>(el);
                if (fpCheckList != null)
                {
                    // The loading form is shown before the task is queued and is handed to the
                    // task together with the list.
                    frmLoading.ShowLoading();
                    AddTask(false, messageType, Tuple.Create(fpCheckList, frmLoading));
                    return;
                }
                break;
            case EMessageType.UploadStatusRequest:
                // 上传文件统计窗口在本消息处理结束后打开
                BeginInvoke(new Action(ShowUploadStatus));
                return;
            // These types are received without any reply or action, the same as unknown types.
            case EMessageType.AppWebDistZipRequest:
            case EMessageType.UKeyChanged:
            case EMessageType.AgentListRequest:
            case EMessageType.AgentSelect:
            case EMessageType.ProjectFileContentRequest:
            case EMessageType.BiddingCheckRequest:
            case EMessageType.BiddingCheckFileInfoRequest:
            case EMessageType.FileUploadOverRequest:
            case EMessageType.GetIPRequest:
                return;
            default:
                return;
        }

        // Every break lands here. A null message means a payload failed to parse or a required
        // field was missing, and the generic text names the message type.
        if (errorMessage == null)
        {
            errorMessage = $"'{messageType}'消息错误, 可能接收消息表格参数错误";
        }
        // The error is always logged before it is sent, which the direct error replies in the
        // cases above skip.
        gPublic.gLog.WriteLog(ELogType.Error, errorMessage);
        gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, errorMessage));
    }

    /// <summary>
    /// Holds the posted row for the retry case, so that IsPostedFile can serve as a Where predicate
    /// matching stored records by file ID.
    /// </summary>
    internal class TUploadRetry 
    {
        public CWoDTB? woDTB;

        public bool IsPostedFile(CUploadingFile o) => o.FileID == woDTB?.fileid;
    }

    /// <summary>
    /// Same matching as the retry holder, used by the stop case. With a null woDTB the comparison
    /// is against null, so only records with a null FileID would match.
    /// </summary>
    internal class TUploadStop 
    {
		public CWoDTB? woDTB;

		public bool IsPostedFile(CUploadingFile o) => o.FileID == woDTB?.fileid;
	}

    /// <summary>
    /// Per-request state for the pre-upload validation. It holds the matched save files, the
    /// problem-line prefix con, and the name parts that SetNamePrefix reads.
    /// </summary>
    internal class TJMTJValidateFile
    {
        public List<CSaveFile>? updateSaveFiles;

        /// <summary>
        /// This is the default prefix of problem lines, used until SetNamePrefix replaces it.
        /// </summary>
        public string con = @"节点数据不足: ";

        /// <summary>
        /// 分类、分标、分包名称，SetNamePrefix按标准位段从中选出con
        /// </summary>
        public string? partType, fbiaoName, fbaoName;
        /// <summary>
        /// True when no saved file carries the ID, and also when updateSaveFiles is null. Each call
        /// scans the whole list.
        /// </summary>
        public bool IsMissingSaveFile(string id)
        {
            var saveFile = updateSaveFiles?.Where(o => o.ID == id).FirstOrDefault();
            return saveFile == null;
        }
    }

    /// <summary>
    /// Holds the upload case's matched save files, so that IsMissingSaveFile can serve as a
    /// predicate when listing the nodes that have no saved file.
    /// </summary>
    internal class TFileUpload
    {
        public List<CSaveFile>? updateSaveFiles;
        public bool IsMissingSaveFile(string id)
        {
            var saveFile = updateSaveFiles?.Where(o => o.ID == id).FirstOrDefault();
            return saveFile == null;
        }
    }

    /// <summary>
    /// Wraps the deserialized contract and invoice list for the chapter-save case.
    /// </summary>
    internal class THTM
    {
        public List<HeTFaPXX>? heTXX;
    }

    /// <summary>
    /// Pairs a checked record with the ChouXID computed from its normalized fields.
    /// </summary>
    internal class THTMCheck
    {
        public HeTFaPXX? heTXX;

        public string? chouXID;
    }
}
