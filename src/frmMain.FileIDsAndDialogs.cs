/*
 * Walks a tree of bidding nodes, which have child lists, Parent links and levels, and runs dialogs
 * for the main form. The tree walks roll upload flags up the tree, merge selected IDs and names
 * into ancestor summaries, collect leaf file IDs, map files to project IDs and count uploads per
 * project and file type. One helper turns packed selection strings into lists of numbered package
 * IDs. Dialog requests are deferred: the caller puts a kind and a payload in timerShowDialog.Tag
 * and starts the timer. The tick handler shows the dialog, guarded by _isShowDialog, and answers
 * the web page with JSON or queues a task through AddTask.
 */
using CloudBiddingFileTool.Class;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.Json.Nodes;
using System.Windows.Forms;

namespace CloudBiddingFileTool
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Post-order rollup: a node with children is set to uploaded only when all its descendants
        /// are, while leaves keep their own IsUpload. The loop keeps going after the first false so
        /// that every subtree gets updated. An empty list returns true.
        /// </summary>
        private bool UpdateBiddingUploadStatus(List<CBiddingNode> biddingNodes)
        {
            bool isUploadTotal = true;
            foreach (var node in biddingNodes)
            {
                if (node.Children != null && node.Children.Count > 0)
                {
                    node.IsUpload = UpdateBiddingUploadStatus(node.Children);
                }
                if (node.IsUpload == false)
                {
                    isUploadTotal = false;
                }
            }
            return isUploadTotal;
        }

        /// <summary>
        /// Rebuilds selection summaries upward from a changed node. A level 3 node merges package
        /// selections from its children and then passes the call up. A level 2 node merges section
        /// selections from its grandchildren and stops there. A null node, or a node with children
        /// at any other level, ends the walk.
        /// </summary>
        private void UpdateBiddingSelected(CBiddingNode node, Dictionary<string, CBiddingFileInfo> biddingFileInfoDic)
        {
            if (node == null)
            {
                return;
            }
            else
            {
                // Leaves at any level, and level 4 nodes, hold no summary of their own, so they
                // only pass the call to their parent.
                if (node.Level == 4 || (node.Children == null || node.Children.Count == 0))
                {
                    UpdateBiddingSelected(node.Parent, biddingFileInfoDic);
                }
                else if (node.Level == 3)
                {
                    // IDs are de-duplicated across children and the first occurrence wins. A name
                    // is added only when it exists at the same index, so the two lists can drift
                    // apart when a file has fewer names than IDs.
                    List<string> bao_id_list = new List<string>(), bao_mch_list = new List<string>();
                    foreach (var childNode in node.Children)
                    {
                        if (biddingFileInfoDic.TryGetValue(childNode.ID1, out var fileInfo))
                        {
                            // Both ',' and ';' act as separators, so "a,b;c" gives three IDs. The
                            // selected-ID and name strings must be non-null, or Split throws.
                            var bao_id_sz = fileInfo.File.BaoID_Selected.Split(',', ';');
                            var bao_mch_sz = fileInfo.File.BaoMCh_Selected.Split(',', ';');
                            for (int n = 0; n < bao_id_sz.Length; n++)
                            {
                                if (bao_id_list.Contains(bao_id_sz[n]) == false)
                                {
                                    bao_id_list.Add(bao_id_sz[n]);
                                    if (n < bao_mch_sz.Length)
                                    {
                                        bao_mch_list.Add(bao_mch_sz[n]);
                                    }
                                }
                            }
                        }
                    }
                    // The merged values are joined with "∷", not with the comma or semicolon used
                    // in the file fields.
                    node.ID_Selected = String.Join("∷", bao_id_list);
                    node.Name_Selected = String.Join("∷", bao_mch_list);
                    UpdateBiddingSelected(node.Parent, biddingFileInfoDic);
                }
                else if (node.Level == 2)
                {
                    List<string> biao_id_list = new List<string>(), biao_mch_list = new List<string>();
                    foreach (var node2 in node.Children)
                    {
                        // A level 2 node reads its grandchildren. A child with a null Children
                        // list is treated as having none.
                        foreach (var node3 in node2.Children ?? new List<CBiddingNode>())
                        {
                            if (biddingFileInfoDic.TryGetValue(node3.ID1, out var fileInfo))
                            {
                                var biao_id_sz = fileInfo.File.BiaoID_Selected.Split(',', ';');
                                var biao_mch_sz = fileInfo.File.BiaoMCh_Selected.Split(',', ';');
                                // Unlike the level 3 branch, the loop stops at the shorter array
                                // so IDs and names stay paired; an ID without a name is dropped.
                                for (int n = 0; n < biao_id_sz.Length && n < biao_mch_sz.Length; n++)
                                {
                                    if (biao_id_list.Contains(biao_id_sz[n]) == false)
                                    {
                                        biao_id_list.Add(biao_id_sz[n]);
                                        biao_mch_list.Add(biao_mch_sz[n]);
                                    }
                                }
                            }
                        }
                    }
                    node.ID_Selected = String.Join("∷", biao_id_list);
                    node.Name_Selected = String.Join("∷", biao_mch_list);
                }
            }
        }

        /// <summary>
        /// Adds the ID of every leaf under the node, or the node's own ID if it is a leaf. The set
        /// drops duplicates.
        /// </summary>
        private void GetBiddingFileID(CBiddingNode biddingNode, HashSet<string> file_id_set)
        {
            if (biddingNode.Children != null && biddingNode.Children.Count > 0)
            {
                foreach (var node in biddingNode.Children)
                {
                    GetBiddingFileID(node, file_id_set);
                }
            }
            else
            {
                file_id_set.Add(biddingNode.ID);
            }
        }

        private void GetBiddingFileID1(CBiddingNode biddingNode, HashSet<string> file_id1_set)
        {
            if (biddingNode.Children != null && biddingNode.Children.Count > 0)
            {
                foreach (var node in biddingNode.Children)
                {
                    GetBiddingFileID1(node, file_id1_set);
                }
            }
            else
            {
                // Uses ID1 when it is set and falls back to ID when ID1 is null.
                file_id1_set.Add(biddingNode.ID1 ?? biddingNode.ID);
            }
        }

        /// <summary>
        /// Searches the list at any depth for nodes whose ID is in node_id_set and collects the
        /// leaf IDs under each match. Descendants of a matched node are not checked again. A null
        /// or empty list ends the search.
        /// </summary>
        private void GetBiddingFileID(List<CBiddingNode> biddingNodes, HashSet<string> node_id_set, HashSet<string> file_id_set)
        {
            if (biddingNodes != null && biddingNodes.Count > 0)
            {
                foreach (var node in biddingNodes)
                {
                    if (node_id_set.Contains(node.ID))
                    {
                        GetBiddingFileID(node, file_id_set);
                    }
                    else
                    {
                        GetBiddingFileID(node.Children, node_id_set, file_id_set);
                    }
                }
            }
        }

        private void GetBiddingProjectID(List<CBiddingNode> biddingNodes, Dictionary<string, string> file_project_id_dic)
        {
            foreach (var node in biddingNodes)
            {
                if (node.Children != null && node.Children.Count > 0)
                {
                    GetBiddingProjectID(node.Children, file_project_id_dic);
                }
                else
                {
                    // Only keys already in the dictionary are filled, so unknown leaves are
                    // ignored. The value is the ID2 of the leaf's great-grandparent, which assumes
                    // every requested leaf has at least three ancestors.
                    if (file_project_id_dic.ContainsKey(node.ID))
                    {
                        file_project_id_dic[node.ID] = node.Parent.Parent.Parent.ID2;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the saved files whose ID is in the set, in their original order.
        /// </summary>
        private List<CSaveFile> GetUpdateFiles(List<CSaveFile> saveFiles, HashSet<string> file_id_set)
        {
            List<CSaveFile> updateFiles = new List<CSaveFile>();
            foreach (var saveFile in saveFiles)
            {
                if (file_id_set.Contains(saveFile.ID))
                {
                    updateFiles.Add(saveFile);
                }
            }
            return updateFiles;
        }

        /// <summary>
        /// Builds upload statistics: each leaf is grouped first under its project node and then
        /// under its own Name as a file type.
        /// </summary>
        private void GetUploadStatus(List<CBiddingNode> nodes, ref List<CShChTJXM> shChTJXM_List)
        {
            foreach (var node in nodes)
            {
                if (node.Children == null || node.Children.Count == 0)
                {
                    var node_pc = node.Parent;
                    // Starting from the parent, two more steps reach the great-grandparent. Leaves
                    // with fewer than three ancestors are skipped.
                    for (int n = 0; n < 2 && node_pc != null; n++) node_pc = node_pc.Parent;
                    if (node_pc != null)
                    {
                        // Projects are matched by ID2, so nodes with the same ID2 share one entry
                        // even if their names differ.
                        var shChTJXM = shChTJXM_List.FirstOrDefault(x => x.LunCID == node_pc.ID2);
                        if (shChTJXM == null)
                        {
                            shChTJXM = new CShChTJXM()
                            {
                                XiangMMCh = node_pc.Name,
                                ShChWenJLX_List = new List<CShChTJWJLX>(),
                                LunCID = node_pc.ID2
                            };
                            shChTJXM_List.Add(shChTJXM);
                        }
                        var wenJLX = shChTJXM.ShChWenJLX_List.FirstOrDefault(x => x.WenJLXMCh == node.Name);
                        if (wenJLX == null)
                        {
                            wenJLX = new CShChTJWJLX()
                            {
                                WenJLXMCh = node.Name,
                                WenJLX_Total = 0,
                                WenJLX_Uploaded = 0
                            };
                            shChTJXM.ShChWenJLX_List.Add(wenJLX);
                        }
                        // Example: two leaves named "X" under one project, one of them uploaded,
                        // give Total 2 and Uploaded 1.
                        wenJLX.WenJLX_Total++;
                        if (node.IsUpload)
                        {
                            wenJLX.WenJLX_Uploaded++;
                        }
                    }
                }
                else
                {
                    GetUploadStatus(node.Children, ref shChTJXM_List);
                }
            }
        }

        /// <summary>
        /// Parses packed selections into one entry per section, each holding (number, package ID)
        /// pairs. BaoMCh_Selected has one ';' group per section and ',' entries inside each group.
        /// The first character of each entry is dropped, and what is left is a number or a range
        /// "a-b". Each number takes the next package ID in order. Example: BiaoID "B1;B2", BaoID
        /// "p1,p2,p3", BaoMCh "x1-2;x5" gives B1:[(1,p1),(2,p2)] and B2:[(5,p3)].
        /// </summary>
        private List<Tuple<string, List<Tuple<int, string>>>> MakeBiaoBaoList(string BiaoID_Selected, string BaoID_Selected, string BaoMCh_Selected)
        {
            var biao_sz = BiaoID_Selected.Split(',', ';');
            var bao_sz = BaoID_Selected.Split(',', ';');
            var biao_bao_list = new List<Tuple<string, List<Tuple<int, string>>>>();
            var BaoMCh_Selected_sz = BaoMCh_Selected.Split(';');
            int n_Bao = 0;
            // The number of sections is limited by whichever is shorter: the section IDs or the
            // name groups.
            for (int n_Biao = 0; n_Biao < biao_sz.Length && n_Biao < BaoMCh_Selected_sz.Length; n_Biao++)
            {
                var bao_list = new List<Tuple<int, string>>();
                biao_bao_list.Add(Tuple.Create(biao_sz[n_Biao], bao_list));
                foreach (var x in BaoMCh_Selected_sz[n_Biao].Split(','))
                {
                    // An empty entry makes Substring throw, and text that is not numeric makes
                    // int.Parse throw.
                    var s = x.Substring(1);
                    var n_Sepr = s.IndexOf('-');
                    if (n_Sepr == -1)
                    {
                        // Returns null for the whole result when the numbers need more package IDs
                        // than were supplied.
                        if (n_Bao >= bao_sz.Length) return null;
                        bao_list.Add(Tuple.Create(int.Parse(s), bao_sz[n_Bao++]));
                    }
                    else
                    {
                        var start_idx = int.Parse(s.Substring(0, n_Sepr));
                        var end_idx = int.Parse(s.Substring(n_Sepr + 1));
                        for (var n = start_idx; n <= end_idx; n++)
                        {
                            if (n_Bao >= bao_sz.Length) return null;
                            bao_list.Add(Tuple.Create(n, bao_sz[n_Bao++]));
                        }
                    }
                }
                // Sorting happens after pairing, so IDs are assigned in text order and only the
                // final list is ordered by number.
                bao_list.Sort((l, r) => l.Item1.CompareTo(r.Item1));
            }
            return biao_bao_list;
        }

        /// <summary>
        /// Ignored while the form is hidden. A null keyInfo sends an empty company ID and name, and
        /// the web page is told of the change in either case.
        /// </summary>
        public void UKey_OnPlugChanged(object sender, CUKeyInfo keyInfo)
        {
            if (this.Visible == false) return;
            string companyID = string.Empty, companyName = string.Empty;
            if (keyInfo != null)
            {
                companyID = keyInfo.Company.CompanyID;
                companyName = keyInfo.Company.CompanyName;
            }
            gPublic.gTask.Http.SetCompanyInfo(companyID, companyName);
            gPublic.PostWebMessageAsJson(webView, CMessage.MakeUKeyChangedCompanyJson(keyInfo));
        }

        private void timerShowDialog_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so each Start leads to one tick. The lock only guards the
            // check-and-set of _isShowDialog. Because a modal dialog runs a message loop, a tick
            // that arrives while one is open returns at once.
            timerShowDialog.Stop();
            lock (timerShowDialog)
            {
                if (_isShowDialog) return;
                _isShowDialog = true;
            }
            timerShowDialog_Tick();
            _isShowDialog = false;
        }

        private void timerShowDialog_Tick()
        {
            // The Tag holds the request kind and its payload. An unknown kind, or a payload of the
            // wrong type, returns without posting anything.
            var tag = timerShowDialog.Tag as Tuple<string, object>;
            if (tag == null) return;
            if (tag.Item1 == "OpenFileSelectDialog")
            {
                var tag2 = tag.Item2 as Tuple<EMessageType, CFileSelect>;
                if (tag2 == null) return;
                EMessageType messageType = tag2.Item1;
                CFileSelect fileSelect = tag2.Item2;
                openFileDialog.Filter = fileSelect.Filter;
                openFileDialog.Multiselect = fileSelect.Multiselect;
                // Clears any name left from the previous use of the shared dialog.
                openFileDialog.FileName = "";
                var filesResults = new List<CFileName>();
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    foreach (var fn in openFileDialog.FileNames)
                    {
                        // A file name over 80 characters, directory excluded, cancels the whole
                        // selection and posts only an error.
                        if (Path.GetFileName(fn).Length > 80)
                        {
                            gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, "候选文件名太长，建议修改文件名后重试。"));
                            return;
                        }
                        filesResults.Add(new CFileName(fn));
                    }
                }
                // A cancelled dialog still posts data, with an empty list.
                gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageDataJson(messageType, System.Text.Json.JsonSerializer.SerializeToNode(filesResults)));
            }
            else if (tag.Item1 == "LoginForm")
            {
                // The agent ID is saved before login so that the title, local data and page are
                // reloaded only when a different agent signs in.
                var agentID = gPublic.gAgent.ID;
                gPublic.gFormLogin.IsCheckAppVersion = false;
                if (gPublic.gFormLogin.ShowDialog() == DialogResult.OK)
                {
                    if (gPublic.gAgent.ID != agentID)
                    {
                        SetFormText();
                        LoadLocalData();
                        webView.CoreWebView2.Reload();
                    }
                }
            }
            else if (tag.Item1 == "ShangChQkDaoCh")
            {
                var tag2 = tag.Item2 as Tuple<EMessageType, string>;
                if (tag2 == null) return;
                EMessageType messageType = tag2.Item1;
                string jsonString = tag2.Item2;
                saveFileDialog.Filter = "Excel文件(*.xlsx)|*.xlsx";
                // The default file name starts with the current time formatted as yyyyMMdd-HHmm.
                saveFileDialog.FileName = String.Format("{0:yyyyMMdd-HHmm}_报名及开标记录情况表", DateTime.Now);
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // The export runs as a short task that gets the JSON and the chosen path. A
                    // cancelled dialog is reported to the page as an error.
                    AddTask(false, messageType, new Tuple<string, string>(jsonString, saveFileDialog.FileName));
                }
                else
                {
                    gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, "另存为文件被取消。"));
                }
            }
            else if (tag.Item1 == "TouBQKTJDaoCh")
            {
                var tag2 = tag.Item2 as Tuple<EMessageType, TouBQKTJMsgData>;
                if (tag2 == null) return;
                EMessageType messageType = tag2.Item1;
                TouBQKTJMsgData touBQKTJMsgData = tag2.Item2;
                saveFileDialog.Filter = "Excel文件(*.xlsx)|*.xlsx";
                saveFileDialog.FileName = String.Format("{0:yyyyMMdd-HHmm}_报名及开标记录情况表", DateTime.Now);
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Same flow as the previous export, but the task gets the typed statistics
                    // data instead of a JSON string.
                    AddTask(false, messageType, new Tuple<TouBQKTJMsgData, string>(touBQKTJMsgData, saveFileDialog.FileName));
                }
                else
                {
                    gPublic.PostWebMessageAsJson(webView, CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, "另存为文件被取消。"));
                }
            }
            else if (tag.Item1 == "FileSaveExtend")
            {
                // The whole tag is passed on, and the handler reads its own payload.
                ShowSaveFileDialog(tag);
            }
            else if (tag.Item1 == "FileOpenTempHeTExtend")
            {
                ImportTemp(tag);
            }
        }

        private int AddTask(bool isLong, EMessageType messageType, object messageData)
        {
            // Returns whatever gTask.Add returns. Progress and completion go to
            // Web_Request_Progress_Changed and Web_Request_Completed.
            return gPublic.gTask.Add(isLong, messageType, messageData, Web_Request_Progress_Changed, Web_Request_Completed);
        }
    }
}
