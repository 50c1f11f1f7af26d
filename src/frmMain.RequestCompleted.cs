/*
 * Handles completed background web requests. Each call gets a request ID, a message type, a status
 * and a result object, and turns a completed result into a JSON reply that
 * gPublic.PostWebMessageAsJson sends to the WebView page. Several cases also update the form's
 * shared in-memory state (_biddingNodes, _biddingFileInfoDic, _biddingSaveFiles, _projectVersions,
 * _projects, _projects_youx) and write it back through the Save* methods. Two cases queue a second
 * request through AddTask and return without replying. Upload completions get extra bookkeeping
 * under a lock, and a path that builds no reply ends in an Error result for the message type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Windows.Forms;
using CloudBiddingFileTool.Class;
using CloudBiddingFileTool.Class.HttpEntitys;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using SqlSugar;
using static System.Windows.Forms.LinkLabel;
using File = System.IO.File;
using static vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il;

namespace CloudBiddingFileTool
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Each case puts its reply in sendMessage. A case that leaves it null ends in the generic
        /// Error reply at the end, and that includes every case whose data fails its type pattern.
        /// Cases that return skip that reply entirely. messageType is reassigned near the end, so
        /// the type an error reply carries can differ from the type this method was called with.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Web_Request_Completed(int requestID, EMessageType messageType, int status, object data)
        {
            // 处理请求结果并执行回调
            string error = null;
            // error is filled only by the STATUS_ERROR branch and by FileUndoRequest. It becomes
            // the text of the Error reply when sendMessage stays null.
            string sendMessage = null;

            // A status that is neither completed nor error builds no reply here. It ends in an
            // Error result whose text is whatever HandleErrorMessage returns for a null error.
            if (status == CTaskData.STATUS_COMPLETED)
            {
                switch (messageType)
                {
                    // Simple cases like this one forward the typed result as the data of a reply
                    // with the same message type.
                    case EMessageType.TouMChShRequest:
                        if (data is not CTouMChSh touMChSh)
                            break;
                        sendMessage = CMessage.MakeMessageDataJson(messageType, touMChSh);
                        break;

                    case EMessageType.AppVersionRequest:
                        if (data is not AppVersion appVersion)
                            break;
                        // The Success result is posted under AgentSelect, not AppVersionRequest,
                        // and it is sent at once, before either branch below.
                        gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(EMessageType.AgentSelect, EMessageResult.Success));
                        // If the current version string contains the fixed text, this form's
                        // DialogResult is set to OK. Otherwise the key string and the received
                        // AppVersion are packed into the timer's Tag and the timer is started, so
                        // the follow-up happens from the timer rather than from here.
                        if (gPublic.gAppVersion.Contains(KX0HrYNeb(6516)))
                        {
                            this.DialogResult = DialogResult.OK;
                        }
                        else
                        {
                            timerShowDialog.Tag = new Tuple<string, object>(KX0HrYNeb(6524), appVersion);
                            timerShowDialog.Start();
                        }
                        // Returns so that the generic reply at the end is not also posted for this
                        // request.
                        return;

                    case EMessageType.ProjectsRequest:
                        if (data is not List<CProject> receivedProjects)
                            break;
                        // _projects keeps the full received list. _projects_youx is a separate
                        // copy, so the filtering below cannot shrink _projects.
                        _projects = receivedProjects;
                        _projects_youx = new List<CProject>(receivedProjects);
                        // Only the IDs of the top-level entries of _biddingNodes are collected. A
                        // project stays in _projects_youx only when its PCLunCID is one of them.
                        var biddingProjectId_Set = _biddingNodes.Select(a => a.ID).ToHashSet();
                        // The loop runs backwards so that RemoveAt does not shift elements still
                        // to be checked. Example: PCLunCIDs A, B, C with bidding node IDs {A, C}
                        // leave _projects_youx as [A, C].
                        for (Int32 i = _projects_youx.Count - 1; i >= 0; i--)
                        {
                            if (!biddingProjectId_Set.Contains(_projects_youx[i].PCLunCID))
                            {
                                _projects_youx.RemoveAt(i);     
                            }
                        }
                        // The page is sent the unfiltered list, not _projects_youx.
                        sendMessage = CMessage.MakeMessageDataJson(messageType, receivedProjects);
                        break;

                    case EMessageType.ProjectPartsRequest:
                        if (data is not Tuple<int, List<CProjectPart>> projectParts)
                            break;
                        // The anonymous object serialises as ProjectID and ProjectParts, so the
                        // parts stay paired with their project.
                        sendMessage = CMessage.MakeMessageDataJson(messageType, new { ProjectID = projectParts.Item1, ProjectParts = projectParts.Item2 });
                        break;

                    case EMessageType.ProjectPartsSyncRequest:
                        if (data is not Tuple<List<CProjectPart>, Dictionary<string, Int32>> partsSync)
                            break;                       
                        // Item1 lists the project parts to sync; Item2 maps a LunCID to a version
                        // number.
                        var history_part_list = partsSync.Item1;
                        var projectPartLunCID_Dic = partsSync.Item2;
                        bool bModifyProjectVersion = false;
                        foreach (var projectPartLunCID in projectPartLunCID_Dic)
                        {
                            // A version record counts as existing only when both LunCID and the
                            // current company name match, so records of other companies do not
                            // stop a new one being added.
                            var projectVersion = _projectVersions.FirstOrDefault(projectVersion =>
                            {
                                return projectVersion.LunCID == projectPartLunCID.Key && projectVersion.GongYShMCh == gPublic.gCompany.Name;
                            });

                            // Only missing records are added with the received version. An
                            // existing record keeps its old Version even when Item2 carries a
                            // different one.
                            if (projectVersion is null)
                            {
                                bModifyProjectVersion = true;
                                _projectVersions.Add(new CProjectVersion
                                {
                                    LunCID = projectPartLunCID.Key,
                                    GongYShMCh = gPublic.gCompany.Name,
                                    Version = projectPartLunCID.Value
                                });
                            }
                        }

                        // The version list is written to disk only when at least one record was
                        // added.
                        if (bModifyProjectVersion)
                        {
                            SaveProjectVersion(_projectVersions);
                        }

                        List<CProjectPart> remove_part_list = new List<CProjectPart>();
                        foreach (var projectPart in history_part_list)
                        {
                            // A part is left out of the content fetch when AddBiddingNode returns
                            // false and the node it hands back already holds file contents. When
                            // AddBiddingNode returns true, the part is always fetched.
                            if (!AddBiddingNode(_biddingNodes, projectPart, out var biddingNode)
                                && biddingNode.FileContents is not null && biddingNode.FileContents.Count > 0)
                            {
                                remove_part_list.Add(projectPart);
                            }
                            // Every part, fetched or not, has its CBiddingFileInfo.File set to the
                            // received part, and the dictionary entry is created when none exists.
                            if (_biddingFileInfoDic.TryGetValue(projectPart.ID, out var fileInfo))
                            {
                                fileInfo.File = projectPart;
                            }                                                
                            else
                            {
                                fileInfo = new CBiddingFileInfo() { File = projectPart };
                                _biddingFileInfoDic[projectPart.ID] = fileInfo;
                            }
                        }
                        // Removal happens after the loop because history_part_list is being
                        // enumerated above. This changes the list that arrived in data.
                        foreach (var projectPart in remove_part_list)
                        {
                            history_part_list.Remove(projectPart);
                        }

                        // Example: three parts, two of which already have contents, leave one ID.
                        // ProjectFileContentRequest is queued for it and this call returns without
                        // replying. The file info is not saved on this path; the
                        // ProjectFileContentRequest case saves it.
                        if (history_part_list.Count > 0)
                        {
                            AddTask(false, EMessageType.ProjectFileContentRequest, history_part_list.Select(a => a.ID).ToList());
                            return;
                        }

                        // Reached only when no part needs contents, so the file info is saved and
                        // Success is sent straight away.
                        SaveBiddingFileInfo(_biddingFileInfoDic);                      
                        sendMessage = CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success);
                        break;

                    case EMessageType.ProjectFileContentRequest:
                        if (data is not Dictionary<string, List<CFileContent>> fileContentDic)
                            break;
                        // SetFileContent attaches the received contents to the matching nodes
                        // first, so the save status computed for each key below already sees them.
                        SetFileContent(_biddingNodes, fileContentDic);
                        foreach (var item in fileContentDic)
                        {
                            UpdateBiddingSaveStatus(_biddingNodes, item.Key);
                            // A key with no CBiddingFileInfo entry still updates node status but
                            // gets no file info record.
                            if (_biddingFileInfoDic.TryGetValue(item.Key, out var fileInfo))
                            {
                                fileInfo.FileContents = item.Value;
                            }
                        }
                        // The upload status is recomputed once for the whole tree after all keys
                        // are handled, and then both nodes and file info are saved.
                        UpdateBiddingUploadStatus(_biddingNodes);
                        SaveBiddingNodes(_biddingNodes);
                        SaveBiddingFileInfo(_biddingFileInfoDic);
                        // The reply carries ProjectPartsSyncRequest because the sync case above
                        // queues this request and returns without replying, so the page's answer
                        // to that sync comes from here.
                        sendMessage = CMessage.MakeMessageResultsJson(EMessageType.ProjectPartsSyncRequest, EMessageResult.Success);
                        break;

                    case EMessageType.BiddingProjectRequest:
                        if (data is not List<CProject> biddingProjects)
                            break;
                        // This applies the same PCLunCID filter as ProjectsRequest, but here the
                        // received list itself is trimmed in place and becomes _projects_youx.
                        // _projects is left untouched.
                        var parentId_Set = _biddingNodes.Select(a => a.ID).ToHashSet();
                        for (Int32 i = biddingProjects.Count - 1; i >= 0; i--)
                        {
                            if (!parentId_Set.Contains(biddingProjects[i].PCLunCID))
                            {
                                biddingProjects.RemoveAt(i);
                            }
                        }
                        _projects_youx = biddingProjects;
                        // The page receives the filtered list, unlike ProjectsRequest, which sends
                        // the full one.
                        sendMessage = CMessage.MakeMessageDataJson(messageType, biddingProjects);
                        break;

                    case EMessageType.BiddingProjectTurnRequest:
                        if (data is not List<BiaobLC> turns)
                            break;
                        sendMessage = CMessage.MakeMessageDataJson(messageType, turns);
                        break;

                    case EMessageType.BiddingProjectTurnTypeRequest:
                        if (data is not List<BiaobLCFL> turnTypes)
                            break;
                        sendMessage = CMessage.MakeMessageDataJson(messageType, turnTypes);
                        break;

                    case EMessageType.BiddingCheckRequest:
                        // Item1 is the checked node tree that drives the cleanup. Item2 is passed
                        // through unchanged into the reply or the follow-up request.
                        if (data is not Tuple<List<CBiddingNode>, List<CBiddingNode>> checkedTree)
                            break;
                        // Status is recomputed and saved before any cleanup, so the nodes on disk
                        // match the state being checked.
                        UpdateBiddingUploadStatus(_biddingNodes);
                        SaveBiddingNodes(_biddingNodes);
                        // file_id_set gathers IDs through GetBiddingFileID, and file_id1_set
                        // gathers them through GetBiddingFileID1. lunci_set holds the ID2 of each
                        // top-level checked node. These three sets decide which local records
                        // survive.
                        HashSet<string> file_id_set = new HashSet<string>(), file_id1_set = new HashSet<string>(), lunci_set = new HashSet<string>();
                        foreach (var node in checkedTree.Item1)
                        {
                            GetBiddingFileID(node, file_id_set);
                            GetBiddingFileID1(node, file_id1_set);
                            lunci_set.Add(node.ID2);
                        }

                        // 清理_biddingSaveFiles
                        var saveFiles = _biddingSaveFiles.Where(a => !file_id_set.Contains(a.ID)).ToList();
                        // Save files whose ID is not in file_id_set are dropped, and the list is
                        // written only when something was removed.
                        if (saveFiles.Count > 0)
                        {
                            foreach (var item in saveFiles)
                            {
                                _biddingSaveFiles.Remove(item);
                            }
                            SaveBiddingFile(_biddingSaveFiles);
                        }
                        // File info entries survive only when their key is in file_id1_set, so
                        // after this step every remaining key belongs to that set.
                        var fileInfoIds = _biddingFileInfoDic.Where(a => !file_id1_set.Contains(a.Key)).Select(a => a.Key).ToList();
                        if (fileInfoIds.Count > 0)
                        {
                            foreach (var item in fileInfoIds)
                            {
                                _biddingFileInfoDic.Remove(item);
                            }
                            SaveBiddingFileInfo(_biddingFileInfoDic);
                        }
                        // A version record survives only when its LunCID is in lunci_set and it
                        // belongs to the current company. Records of any other company are removed
                        // and saved away here.
                        var projectVersions = _projectVersions.Where(a => !(lunci_set.Contains(a.LunCID) && a.GongYShMCh == gPublic.gCompany.Name)).ToList();
                        if (projectVersions.Count > 0)
                        {
                            foreach (var item in projectVersions)
                            {
                                _projectVersions.Remove(item);
                            }
                            SaveProjectVersion(_projectVersions);
                        }

                        // fileInfos holds the surviving entries whose FileContents is null or
                        // empty.
                        var fileInfos = _biddingFileInfoDic.Where(a => !(a.Value.FileContents is not null && a.Value.FileContents.Count > 0)).Select(a => a.Value).ToList();    // 没有内容的文件信息
                        // All surviving keys are in file_id1_set, so the counts are equal only
                        // when every ID in that set has an entry and none has contents. Example:
                        // set {a, b} with both entries empty gives 2 == 2 and queues the check. If
                        // b has contents, 1 != 2 and the else branch replies directly. Two empty
                        // sets also match and queue the check.
                        if (fileInfos.Count == file_id1_set.Count)
                        {
                            // The follow-up gets the checked tree, the pass-through list, the
                            // entries without contents, _projects and _projectVersions, and this
                            // call returns without a reply. If the follow-up fails, the remapping
                            // near the end labels its error as BiddingRequest.
                            AddTask(false, EMessageType.BiddingCheckFileInfoRequest, Tuple.Create(checkedTree.Item1, checkedTree.Item2, fileInfos, _projects, _projectVersions));
                            return;
                        }
                        else
                        {
                            gPublic.gLog.WriteLog(ELogType.Error, $"招标文件信息({fileInfos.Count})总数错误，本地实际招标文件信息总数{file_id1_set.Count}。", $"WebMessageReceived-{messageType}");
                            // 去掉没有文件的投标文件
                            var nodes = new List<CBiddingNode>(checkedTree.Item1.Select(n => n.CloneWithoutFileContents()));
                            // The reply is built from CloneWithoutFileContents copies held in a
                            // new list, so RemoveBiddingNodes prunes that list rather than
                            // checkedTree.Item1.
                            RemoveBiddingNodes(nodes, KX0HrYNeb(6680));
                            // Here MakeBiddingJson gets no error list, unlike the file-info case
                            // below.
                            sendMessage = CMessage.MakeBiddingJson(nodes, checkedTree.Item2);
                        }
                        break;
                    case EMessageType.BiddingCheckFileInfoRequest:
                        // 提示解密错误，已生成新文件
                        if (data is not Tuple<List<CBiddingNode>, List<CBiddingNode>, Dictionary<string, List<CBiddingFileInfo>>> checkedFileInfos)
                            break;
                        // Item1 is the checked tree to be repaired. Item2 passes through to the
                        // reply. Item3 maps a project node ID to the file infos returned for it.
                        var checkedNodes = checkedFileInfos.Item1;
                        var fileInfoNodes = checkedFileInfos.Item2;
                        var fileInfoDic = checkedFileInfos.Item3;
                        // isModifyNode records whether any branch changed the tree, so statuses
                        // are recomputed and the stores saved once after all items rather than per
                        // item.
                        var isModifyNode = false;
                        List<string> errors = new List<string>();
                        foreach (var file_info in fileInfoDic)
                        {
                            foreach (var item in file_info.Value)
                            {
                                if (item.File.XuH == KX0HrYNeb(6696))        // 标段文件
                                {
                                    // Only a node that AddBiddingNode newly added gets the
                                    // returned contents, a file info entry and an error message. A
                                    // part already present in the tree is left as it is.
                                    if (AddBiddingNode(checkedNodes, item.File, out var node))
                                    {
                                        isModifyNode = true;
                                        node.FileContents = item.FileContents;
                                        _biddingFileInfoDic[item.File.ID] = item;
                                        // The full display name is taken after the node is added,
                                        // so it reflects the node's place in checkedNodes.
                                        var fileNameString1 = GetFileAllName(checkedNodes, node);
                                        var errorMessage = $"【{fileNameString1}】文件信息解密失败，本地已经重新生成加密文件。";
                                        gPublic.gLog.WriteLog(ELogType.ModifyNode, errorMessage, $"WebMessageReceived-{messageType}");
                                        errors.Add(errorMessage);
                                    }
                                }
                                else if (item.File.XuH == KX0HrYNeb(6722))   // 分包标段文件
                                {
                                    // file_info.Key is matched against the top-level node IDs.
                                    // When there is no match, the item is skipped without any
                                    // message.
                                    var projectNode = checkedNodes.FirstOrDefault(s => s.ID == file_info.Key);
                                    if (projectNode is not null)
                                    {
                                        // GetBiddingNodeWJ1 looks up the file node by the part ID,
                                        // searching only within that project.
                                        var fileNode = GetBiddingNodeWJ1(projectNode, item.File.ID);
                                        if (fileNode is not null)
                                        {
                                            // The name is read before DeleteBiddingNode, while the
                                            // node can still be located in checkedNodes.
                                            var fileNameString1 = GetFileAllName(checkedNodes, fileNode);
                                            if (DeleteBiddingNode(checkedNodes, fileNode))
                                            {
                                                isModifyNode = true;
                                                // After a successful delete, the selection state,
                                                // the saved files and the file info entry tied to
                                                // the node are cleared. The save-file list is
                                                // written only when DeleteBiddingFiles reports a
                                                // change.
                                                UpdateBiddingSelected(fileNode, _biddingFileInfoDic);
                                                if (DeleteBiddingFiles(_biddingSaveFiles, fileNode))
                                                {
                                                    SaveBiddingFile(_biddingSaveFiles);
                                                }
                                                _biddingFileInfoDic.Remove(item.File.ID);
                                                var errorMessage = $"【{fileNameString1}】文件信息解密失败。";
                                                gPublic.gLog.WriteLog(ELogType.ModifyNode, errorMessage, $"WebMessageReceived-{messageType}");
                                                errors.Add(errorMessage);
                                            }                                            
                                        }                                        
                                    }                                  
                                }
                                else if (item.File.XuH == KX0HrYNeb(6748))       // 分包文件(上传分包文件，更新分包文件名称)
                                {
                                    var projectNode = checkedNodes.FirstOrDefault(s => s.ID == file_info.Key);
                                    if (projectNode is not null)
                                    {
                                        var fileNode = GetBiddingNodeWJ1(projectNode, item.File.ID);
                                        if (fileNode is not null)
                                        {
                                            // fbcIndex records where fileNode sits (project, i, j,
                                            // k), so the replacement is added back at the same
                                            // place. It stays -1 if fileNode is not found three
                                            // levels below projectNode. The outer loops stop once it is
                                            // set.
                                            long fbcIndex = -1;
                                            // The search walks project, then biao, then bao, then
                                            // file. The i and j loops test fbcIndex, so the search
                                            // ends as soon as the inner break fires.
                                            for (int i = 0; i < projectNode.Children.Count && fbcIndex == -1; i++)
                                            {
                                                var biaoNode = projectNode.Children[i];
                                                if (biaoNode.Children is not null && biaoNode.Children.Count > 0)
                                                {                     
                                                    for (int j = 0; j < biaoNode.Children.Count && fbcIndex == -1; j++)
                                                    {
                                                        var baoNode = biaoNode.Children[j];
                                                        if (baoNode.Children is not null && baoNode.Children.Count > 0)
                                                        {                                                           
                                                            for (int k = 0; k < baoNode.Children.Count; k++)
                                                            {
                                                                if (baoNode.Children[k] == fileNode)
                                                                {
                                                                    // projectIndex is the position of projectNode in
                                                                    // checkedNodes and is the first of the four
                                                                    // coordinates passed to MakeNodeID.
                                                                    int projectIndex = checkedNodes.IndexOf(projectNode);
                                                                    fbcIndex = MakeNodeID(projectIndex, i, j, k);
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // The old name is read while fileNode is still in checkedNodes,
                                            // before DeleteBiddingNode removes it.
                                            var fileNameString1 = GetFileAllName(checkedNodes, fileNode);
                                            // The rename is done as delete-then-add. The old node
                                            // and its records are cleared exactly as in the
                                            // subpackage section branch, and then the part is
                                            // re-added.
                                            if (DeleteBiddingNode(checkedNodes, fileNode))
                                            {
                                                isModifyNode = true;
                                                UpdateBiddingSelected(fileNode, _biddingFileInfoDic);
                                                if (DeleteBiddingFiles(_biddingSaveFiles, fileNode))
                                                {
                                                    SaveBiddingFile(_biddingSaveFiles);
                                                }
                                                _biddingFileInfoDic.Remove(item.File.ID);
                                                // fbcIndex is passed so the new node goes back where
                                                // the old one sat. Its contents and file info come
                                                // from the returned item.
                                                AddBiddingNode(checkedNodes, item.File, out var node, fbcIndex);
                                                node.FileContents = item.FileContents;
                                                _biddingFileInfoDic[item.File.ID] = item;
                                                var fileNameString2 = GetFileAllName(checkedNodes, node);
                                                // The log keeps the old and new names together with
                                                // the part's BeiZh, while the page message shows
                                                // only the new name.
                                                gPublic.gLog.WriteLog(ELogType.ModifyNode, $"【{item.File.BeiZh}】分包文件信息名称从【{fileNameString1}】修改为【{fileNameString2}】。", $"WebMessageReceived-{messageType}");
                                                var errorMessage = $"【{fileNameString2}】分包文件信息名称已经调整。";
                                                errors.Add(errorMessage);
                                            }    
                                        }                                        
                                    }                                  
                                }
                            }
                        }
                        // Statuses are recomputed over checkedNodes, and the node, file info and
                        // version stores are saved together once any item has changed the tree.
                        if (isModifyNode)
                        {
                            UpdateBiddingSaveStatus(checkedNodes);
                            UpdateBiddingUploadStatus(checkedNodes);
                            SaveBiddingNodes(_biddingNodes);
                            SaveBiddingFileInfo(_biddingFileInfoDic);
                            SaveProjectVersion(_projectVersions);
                        }
                        // 去掉没有文件的投标文件
                        var replyNodes = new List<CBiddingNode>(checkedNodes.Select(n => n.CloneWithoutFileContents()));
                        // As in BiddingCheckRequest, pruning runs on clones in a new list, so
                        // checkedNodes keeps its nodes. The reply carries every message collected
                        // in errors to the page.
                        RemoveBiddingNodes(replyNodes, KX0HrYNeb(6680));
                        sendMessage = CMessage.MakeBiddingJson(replyNodes, fileInfoNodes, errors);
                        Console.WriteLine(sendMessage);
                        break;

                    case EMessageType.BiddersRequest:
                        if (data is not List<CBidder> bidders)
                            break;
                        sendMessage = CMessage.MakeMessageDataJson(messageType, bidders);
                        break;

                    // These requests need no result data; their completion alone is reported as
                    // Success under the same type.
                    case EMessageType.BiddersSaveRequest:
                    case EMessageType.BidderDeleteRequest:
                    case EMessageType.BidderDefaultRequest:
                    case EMessageType.TianYKPXXSaveRequest:
                        sendMessage = CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success);
                        break;

                    case EMessageType.FileUndoRequest:
                        // Item1 is an error text and Item2 holds the IDs of the nodes to undo.
                        if (data is not Tuple<string, List<string>> undoResult)
                            break;
                        List<CBiddingNode> list = new List<CBiddingNode>();
                        // GetBiddingNodeWJ collects the nodes matching those IDs into list.
                        GetBiddingNodeWJ(_biddingNodes, undoResult.Item2, list);
                        if (list.Count > 0)
                        {
                            // Each undone node gets the fixed SaveStatus and IsUpload set to
                            // false, and then its save status is updated by ID. Upload status is
                            // recomputed and saved once after the loop. All of this runs even when
                            // Item1 holds an error.
                            foreach (var node in list)
                            {
                                node.SaveStatus = KX0HrYNeb(4498);
                                node.IsUpload = false;
                                UpdateBiddingSaveStatus(_biddingNodes, node.ID);
                            }
                            UpdateBiddingUploadStatus(_biddingNodes);
                            SaveBiddingNodes(_biddingNodes);
                        }
                        // A non-null Item1 becomes the text of the final Error reply instead of
                        // Success.
                        error = undoResult.Item1;
                        if (error is not null)
                            break;
                        sendMessage = CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success);
                        break;

                    case EMessageType.FileSaveRequest:
                        if (data is not List<Tuple<CBiddingNode, CSaveFile>> savedFiles)
                            break;
                        // Maps each known MD5 to its MD5_GmSSL. The map is built once from every
                        // existing saved file, using only pairs where both values are non-empty; a
                        // later duplicate MD5 overwrites an earlier one.
                        Dictionary<string, string> gmsslMd5_dic = new Dictionary<string, string>();
                        foreach (var saveFile in _biddingSaveFiles)
                        {
                            if (saveFile.FilesContent is not null && saveFile.FilesContent.Count > 0)
                            {
                                foreach (var saveFileContent in saveFile.FilesContent)
                                {
                                    if (saveFileContent.FilesMD5 is not null && saveFileContent.FilesMD5.Count > 0)
                                    {
                                        foreach (var saveFileMd5 in saveFileContent.FilesMD5)
                                        {
                                            if ((!string.IsNullOrEmpty(saveFileMd5.MD5)) && (!string.IsNullOrEmpty(saveFileMd5.MD5_GmSSL)))
                                            {
                                                gmsslMd5_dic[saveFileMd5.MD5] = saveFileMd5.MD5_GmSSL;
                                            }
                                        }
                                    }                                    
                                }
                            }
                        }
                        foreach (var item in savedFiles)
                        {
                            var node = item.Item1;
                            var saveFile =  item.Item2;
                            var baoID_Selected = string.Empty;
                            // GetFileAllName returns the display name and fills the selected bao
                            // ID through ref. A null name is replaced by an empty string.
                            saveFile.Name = GetFileAllName(_biddingNodes, node, ref baoID_Selected);
                            saveFile.BaoID_Selected = baoID_Selected;
                            bool isAdd = true;
                            saveFile.Name ??= string.Empty;
                            // A save file with the same ID as an existing entry replaces it in
                            // place and keeps its position; otherwise it is appended.
                            for (var i = 0; i < _biddingSaveFiles.Count; i++)
                            {
                                if (_biddingSaveFiles[i].ID == saveFile.ID)
                                {
                                    // Before the replacement, each non-empty MD5 found in the map
                                    // gets its stored MD5_GmSSL copied onto the new entry, so
                                    // GmSSL hashes are carried over. Example: if an existing entry
                                    // maps m1 to g1, a new entry listing m1 gets MD5_GmSSL g1. The
                                    // map covers all saved files, so the match need not come from
                                    // the entry being replaced.
                                    foreach (var fileContent in saveFile.FilesContent)
                                    {
                                        if (fileContent.FilesMD5 is not null && fileContent.FilesMD5.Count > 0)
                                        {
                                            foreach (var fileMd5 in fileContent.FilesMD5)
                                            {
                                                if ((!string.IsNullOrEmpty(fileMd5.MD5)) && gmsslMd5_dic.TryGetValue(fileMd5.MD5, out var md5))
                                                {
                                                    fileMd5.MD5_GmSSL = md5;
                                                }
                                            }
                                        }                                        
                                    }
                                    _biddingSaveFiles[i] = saveFile;
                                    isAdd = false;
                                    break;
                                }
							}
                            if (isAdd)
                            {
                                _biddingSaveFiles.Add(saveFile);
                            }
                            // Node files and save status are updated for each saved node. Nodes
                            // and the save-file list are written once, after the loop.
                            UpdateBiddingFiles(_biddingNodes, node);
                            UpdateBiddingSaveStatus(_biddingNodes, node.ID);
                        }
                        SaveBiddingNodes(_biddingNodes);
                        SaveBiddingFile(_biddingSaveFiles);

                        sendMessage = CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success);
                        break;

                    case EMessageType.FileTBTJRequest:
                        if (data is not List<TBTJ> tbtjList)
                            break;
                        sendMessage = CMessage.MakeMessageDataJson(messageType, tbtjList);
                        break;

                    case EMessageType.TouBChGRequest:
                        if (data is not Tuple<string, List<CTouBCG>> touBCGResult)
                            break;

                        // Item1 is the batch ID that is matched against Bzwd of the top-level
                        // nodes. Item2 is the list from the server, which is both relabelled and
                        // extended below.
                        var piciId = touBCGResult.Item1;
                        var touBCGList = touBCGResult.Item2;
                        var ids_save = new HashSet<string>();

                        // ids_save holds each saved file ID cut at its first comma. Example:
                        // "abc,2" contributes "abc", and an ID with no comma is kept whole.
                        foreach (var item in _biddingSaveFiles)
                        {
                            var id = item.ID;
                            var index = id.IndexOf(',');
                            ids_save.Add(index == -1 ? id : id.Substring(0, index));
                        }

                        // One fixed tjzt value is rewritten to another. Every other value is
                        // replaced by one of two labels, depending on whether bbwjxxID is among
                        // the saved file IDs.
                        foreach (var item in touBCGList)
                        {
                            if (item.tjzt == KX0HrYNeb(6822))
                            {
                                item.tjzt = KX0HrYNeb(6832);
                            }
                            else
                            {
                                item.tjzt = ids_save.Contains(item.bbwjxxID) ? KX0HrYNeb(6856) : KX0HrYNeb(6846);
                            }
                        }

                        // Local files missing from the server list are added only when a top-level
                        // node's Bzwd equals the batch ID exactly.
                        var nodePC = _biddingNodes.FirstOrDefault(a => a.Bzwd == piciId);
                        if (nodePC is not null)
                        {
                            string xmcode;
                            CTouBCG touBCG;

                            // Bzwd is read as comma-separated key:value pairs, each split at its
                            // first colon and trimmed. Pairs without a colon are ignored, and a
                            // later repeat of a key overwrites the earlier value.
                            var bzwdSplit = nodePC.Bzwd?.Split(',');
                            string fbbdID = "", fbbdcode = "";
                            touBCG = null;
                            if (bzwdSplit != null)
                            {
                                foreach (var item in bzwdSplit)
                                {
                                    var keyValue = item.Split(new char[] { ':' }, 2);
                                    if (keyValue.Length == 2)
                                    {
                                        var key = keyValue[0].Trim();
                                        var value = keyValue[1].Trim();
                                        if (key == KX0HrYNeb(5748))
                                        {
                                            fbbdcode = value;
                                        }
                                        else if (key == KX0HrYNeb(5760))
                                        {
                                            fbbdID = value;
                                        }
                                    }
                                }
                            }

                            // xmcode comes from the first server entry, or is empty when the list
                            // is empty.
                            xmcode = touBCGList.Count == 0 ? string.Empty : touBCGList[0].xmcode;
                            // The ID set is built before the loop, so entries added below do not
                            // change which nodes are skipped.
                            var dicTouBCG_bbwjxxID = touBCGList.Select(a => a.bbwjxxID).ToHashSet();

                            foreach (var nodeBiao in nodePC.Children)
                            {
                                foreach (var nodeBao in nodeBiao.Children)
                                {
                                    foreach (var nodeWJ in nodeBao.Children)
                                    {
                                        // Files without ID1 cannot be matched to a server entry
                                        // and are skipped, as are files the server already listed.
                                        if (nodeWJ.ID1 is null)
                                        {
                                            continue;
                                        }
                                        if (dicTouBCG_bbwjxxID.Contains(nodeWJ.ID1))
                                        {
                                            continue;
                                        }

                                        // The size is the sum of the lengths of every file named
                                        // in every content entry. A file that cannot be read adds
                                        // nothing, because the catch swallows the exception.
                                        long all_file_size = 0;
                                        if (nodeWJ.FileContents is not null && nodeWJ.FileContents.Count > 0)
                                        {
                                            foreach (var wjContent in nodeWJ.FileContents)
                                            {
                                                if (wjContent.FileNames is not null && wjContent.FileNames.Count > 0)
                                                {
                                                    foreach (var wjFile in wjContent.FileNames)
                                                    {
                                                        try
                                                        {
                                                            all_file_size += new FileInfo(wjFile.FileName).Length;
                                                        }
                                                        catch { }
                                                    }
                                                }
                                            }
                                        }
                                        // The name tests choose between the section ID, the
                                        // section code, and the biao/bao names built by
                                        // AddTouBCGByPart; the first test that matches wins.
                                        if (nodeWJ.Name.Contains(KX0HrYNeb(5772)))
                                        {
                                            AddTouBCG(fbbdID, nodeWJ.Name);
                                        }
                                        else if (nodeWJ.Name.Contains(KX0HrYNeb(6866)))
                                        {
                                            AddTouBCG(fbbdcode, nodeWJ.Name);
                                        }
                                        else
                                        {
                                            AddTouBCGByPart(nodeBiao.Name_Selected, nodeBao.Name_Selected, nodeWJ.Name);
                                        }

                                        // This local function shares nodeWJ, nodeBao, xmcode and
                                        // all_file_size with the loop. It fills FBBDID and Path,
                                        // which AddTouBCGByPart leaves unset.
                                        void AddTouBCG(string fbbd, string name)
                                        {
                                            // tjzt is the EFileStatus name of the node's Status.
                                            // zixrDH keeps at most the first 50 characters of the
                                            // company phone, or is null when there is no phone.
                                            touBCG = new CTouBCG
                                            {
                                                tbqyID = gPublic.gCompany.ID,
                                                FBBDID = fbbd,
                                                bbwjxxID = nodeWJ.ID1,
                                                xmcode = xmcode,
                                                tjzt = ((EFileStatus)nodeWJ.Status).ToString(),
                                                Name = name,
                                                Path = nodeBao.ProjectPartFullName,
                                                XuH = "6",
                                                filesize = all_file_size.ToString(),
                                                zixrID = gPublic.gCompany.NameID,
                                                zixrDH = gPublic.gCompany.Phone?.Substring(0, Math.Min(gPublic.gCompany.Phone.Length, 50))
                                            };
                                            touBCGList.Add(touBCG);
                                        }

                                        // The name is formed as "[biao]bao.file" with the file
                                        // extension dropped. Example: biao "B1", bao "P2" and file
                                        // "doc.pdf" give "[B1]P2.doc".
                                        void AddTouBCGByPart(string biaoName, string baoName, string wjName)
                                        {
                                            touBCG = new CTouBCG
                                            {
                                                tbqyID = gPublic.gCompany.ID,
                                                bbwjxxID = nodeWJ.ID1,
                                                xmcode = xmcode,
                                                tjzt = ((EFileStatus)nodeWJ.Status).ToString(),
                                                Name = $"[{biaoName}]{baoName}.{Path.GetFileNameWithoutExtension(wjName)}",
                                                XuH = "6",
                                                filesize = all_file_size.ToString(),
                                                zixrID = gPublic.gCompany.NameID,
                                                zixrDH = gPublic.gCompany.Phone?.Substring(0, Math.Min(gPublic.gCompany.Phone.Length, 50))
                                            };
                                            touBCGList.Add(touBCG);
                                        }
                                    }
                                }
                            }
                        }

                        // The reply carries the relabelled server entries followed by any added
                        // local ones. When no node matches the batch ID, only the relabelled list
                        // is sent.
                        sendMessage = CMessage.MakeMessageDataJson(messageType, touBCGList);
                        break;

                    case EMessageType.TouBZLRequest:
                        if (data is not List<TBZL> tbzlList)
                            break;
                        sendMessage = CMessage.MakeMessageDataJson(messageType, tbzlList);
                        break;

                    case EMessageType.TouBQKRequest:
                        if (data is not List<TBQK> tbqkList)
                            break;
                        sendMessage = CMessage.MakeMessageDataJson(messageType, tbqkList);
                        break;

                    case EMessageType.JiaMTJRequest:
                        if (data is not string jmtjResult)
                            break;
                        sendMessage = CMessage.MakeMessageDataJson(messageType, jmtjResult);
                        break;

                    case EMessageType.TianYKPXXRequest:
                        if (data is not TYKPXX tyKPXX)
                            break;
                        sendMessage = CMessage.MakeMessageDataJson(messageType, tyKPXX);
                        break;

                    case EMessageType.GetIPRequest:
                        // The IP is stored on the HTTP client. The method returns with no reply
                        // even when data is not a string.
                        if (data is string ip)
                        {
                            gPublic.gTask.Http.GongYShIPGlobal = ip;
                        }
                        return;

                    case EMessageType.ShangChQK_DaoCh_Request:
                        if (data is not string shangChQKFile)
                            break;
                        sendMessage = CMessage.MakeMessageDataJson(messageType, shangChQKFile);
                        break;

                    // There is no data check here: any completed result is reported as Success.
                    case EMessageType.TouBQKTJ_DaoCh_Request:
                        sendMessage = CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success);
                        break;

                    case EMessageType.JGH_FP_Check:
                        if (data is not HeTFaPXX heTFaPXX)
                            break;
                        sendMessage = CMessage.MakeMessageDataJson(messageType, heTFaPXX);
                        break;

                    case EMessageType.JGH_FP_CheckList:
                        // The loading indicator is hidden before the type check, so it closes even
                        // when the result has the wrong type. Only Success is sent, not the list.
                        frmLoading.HideLoading();
                        if (data is not List<HeTFaPXX> checkedFaPXXs)
                            break;
                        sendMessage = CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success);
                        break;

                    case EMessageType.JGH_FileOpenTempHeTExtendRequest:
                        frmLoading.HideLoading();
                        if (data is not List<HeTFaPXX> importedFaPXXs)
                            break;
                        sendMessage = CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success);
                        break;

                    // 心跳和节点删除记录只报给服务器，成功时页面不需要回复
                    case EMessageType.XinTiao:
                    case EMessageType.FileDeleteRequest:
                        // These return only on completion; an error status for them still reaches
                        // the generic Error reply.
                        return;

                    case EMessageType.JiaMTJTaskMaxCountRequest:
                        if (data is not Int32 count)
                            break;
                        // The new limit is applied to gTask.RequestTaskMaxCount before Success is
                        // reported.
                        gPublic.gTask.RequestTaskMaxCount = count;
                        sendMessage = CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success);
                        break;
                }
            }
            else if (status == CTaskData.STATUS_ERROR)
            {
                // The loading indicator is closed on any error. data is taken as the error text,
                // or null when it is not a string.
                frmLoading.HideLoading();
                error = data as string;
                gPublic.gLog.WriteLog(ELogType.Error, error, $"WebMessageReceived-{messageType}");
            }

            // Upload bookkeeping runs after the switch for every status, so both success and
            // failure release the request's tracking entries.
            if (messageType == EMessageType.FileUploadRequest)
            {
                // The lock on _progressFileDic covers the removal from both request maps and the
                // change to _uploadingFiles.
                lock (_progressFileDic)
                {
                    _progressFileDic.Remove(requestID);
                    if (_uploadSaveFileDic.TryGetValue(requestID, out var saveFile))
                    {
                        _uploadSaveFileDic.Remove(requestID);
                        // Uploading entries are matched by FileID. A completed upload drops its
                        // entry; a failed one keeps it with UploadErr set.
                        var uploadingFile = _uploadingFiles.FirstOrDefault(a => a.FileID == saveFile.ID);
                        if (uploadingFile is not null)
                        {
                            if (status == CTaskData.STATUS_COMPLETED)
                            {
                                _uploadingFiles.Remove(uploadingFile);
                            }
                            else
                            {
                                uploadingFile.UploadErr = error;
                            }
                        }
                    }
                }
                // The emptiness check is made outside the lock. When the last tracked request
                // finishes, a fixed JSON message is parsed and queued through BeginInvoke to
                // WebJsonReceived on the UI thread. Example: with two uploads running, the first
                // completion leaves one entry and sends nothing; the second empties the map and
                // fires the message.
                if (!_progressFileDic.Any())
                {
                    var jsonString = KX0HrYNeb(6874);
                    this.BeginInvoke(new Action<JsonElement>(WebJsonReceived), JsonDocument.Parse(jsonString).RootElement);
                }
                // Save files and the uploading list are written after every upload completion,
                // whether it succeeded or failed.
                SaveBiddingFile(_biddingSaveFiles);
                SaveUploadingFile(_uploadingFiles);
                if (status == CTaskData.STATUS_COMPLETED)
                {
                    // A successful upload shows a toast with data as its text and returns without
                    // a page reply.
                    gPublic.PostWinToast(KX0HrYNeb(6938), data as string);
                    return;
                }
                else
                {
                    gPublic.PostWinToast(KX0HrYNeb(6956), error);
                    // A failed upload shows a toast with the error and switches the type, so the
                    // Error reply below is labelled FileUploadOverRequest.
                    messageType = EMessageType.FileUploadOverRequest;
                }
            }

            // The remapping applies only when no reply was built. It labels errors of queued
            // follow-ups with the type of the request that queued them: a failed content fetch
            // reports as ProjectPartsSyncRequest, and a failed bidding check or file-info check
            // reports as BiddingRequest.
            if (sendMessage is null)
            {
                if (messageType == EMessageType.ProjectFileContentRequest)
                {
                    messageType = EMessageType.ProjectPartsSyncRequest;
                }
                else if (messageType == EMessageType.BiddingCheckRequest || messageType == EMessageType.BiddingCheckFileInfoRequest)
                {
                    messageType = EMessageType.BiddingRequest;
                }
            }


            // HandleErrorMessage runs on every path that reaches this point, but its result is
            // used only when sendMessage is still null.
            error = Commons.HandleErrorMessage(error);
            sendMessage ??= CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, error);
            // Every reply that reaches this line, whether data or error, goes to the page through
            // webView.
            gPublic.PostWebMessageAsJson(webView, sendMessage);
        }
    }
}
