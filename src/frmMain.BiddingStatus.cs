/*
 * Maintains a tree of bidding chapters held as CBiddingNode objects. It checks whether a chapter
 * may take files, finds and rewrites the preferred-selection chapter, merges saved file lists into
 * the tree, and rolls per-chapter save statuses up to their ancestors. Statuses rank "未上传文件", "否",
 * "已上传文件", "已匹配完成", "已检查完成". UpdateBiddingSaveStatus recomputes one chapter from its file entries;
 * UpdateBiddingBuildStatus and UpdateBiddingJMTJStatus each advance one chosen chapter a step and
 * push the result down through UpdateBiddingStatus. The searching walks stop at their first match,
 * and only the ancestors on that path are then re-evaluated.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using My;

using CloudBiddingFileTool.Class;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.Json;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Toolkit.Uwp.Notifications;

namespace CloudBiddingFileTool
{
    public partial class frmMain
    {

        /// <summary>
        /// 获取节点是否可以传文件。
        /// </summary>
        /// <param name="biddingNodes"></param>
        /// <param name="biddingNode"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetBiddingNodeIsUpload(List<CBiddingNode> biddingNodes,CBiddingNode biddingNode,out string msg, bool bl = false)
        {

            // msg is always assigned. A true result means a blocking rule was hit and msg explains
            // it; false means no rule applied.
            msg = "";
            // Picks the first node of the same Level whose Name contains the given node's Name, so
            // a shorter name can match a longer one. With no match the method returns false and
            // msg stays empty.
            var node = biddingNodes.Where(e => e.Name.Contains(biddingNode.Name) && e.Level == biddingNode.Level).FirstOrDefault();
            if (node != null)
            {
                // Groups the form's _biddingNodesList by ID and keeps every entry whose ID equals
                // the found node's PiCId; all later rules inspect only these entries. An ILookup
                // indexer yields an empty sequence for a missing key, so roundNodes is empty
                // rather than null.
                var roundNodes=_biddingNodesList.ToLookup(_ => _.ID)[node.PiCId]?.ToList()?? new List<CBiddingNode>();
                if (node.Level == 1)
                {
                    // At level 1, any entry whose name lacks "封面" blocks the node. msg lists those
                    // names joined by "、" and followed by "章节待删除。". Example: entries A and 封面 give
                    // "A章节待删除。".
                    var names = roundNodes.Where(e => !e.Name.Contains("封面")).Select(e => e.Name).ToList();
                    if(names.Any())
                    {
                        msg = string.Join("、", names) + "章节待删除。";
                        return true;
                    }
                }
                else if (node.Level == 2)
                {
                    // Level 2 begins with the same cover rule as level 1. Every entry reaching the
                    // letter checks below therefore has a name containing "封面".
                    var names = roundNodes.Where(e => !e.Name.Contains("封面")).Select(e => e.Name).ToList();
                    if (names.Any())
                    {
                        msg = string.Join("、", names) + "章节待删除。";
                        return true;
                    }

                    var letterNodes =roundNodes.Where(e => e.Name.Contains("投标函（PDF格式）")).ToList();
                    if(letterNodes.Any())
                    {
                        // When every entry is a PDF-format letter, any such letter that already
                        // holds a file name is reported for deletion. An entry with null
                        // FileContents, or with only empty FileNames, counts as holding no file.
                        if (!roundNodes.Where(e => !e.Name.Contains("投标函（PDF格式）")).Any())
                        {
                            names = letterNodes.Where(e => e.FileContents != null? e.FileContents.Where(f=> f.FileNames != null && f.FileNames.Count > 0).Any():false).Select(e => e.Name).ToList();
                            if (names.Any())
                            {
                                msg = string.Join("、", names) + "章节待删除。";
                                return true;
                            }
                        }
                        // Reached unless the previous rule returned. A PDF-format letter alongside
                        // any "投标函（格式待补）" entry always blocks, with a fixed message.
                        letterNodes = roundNodes.Where(e => e.Name.Contains("投标函（格式待补）")).ToList();
                        if (letterNodes.Any())
                        {
                            msg = "章节不能同时存在投标函（PDF格式）和投标函（格式待补）。";
                            return true;
                        }
                    }
                }
                else if (node.Level == 3)
                {
                    // At level 3, the first rule checks whether roundNodes contains the found
                    // node's parent by ID. If it does, that parent's name is reported for
                    // deletion.
                    var names = roundNodes.Where(e => e.ID == node.ParentId).Select(e => e.Name).ToList();
                    if (names.Any())
                    {
                        msg = string.Join("、", names) + "章节待删除。";
                        return true;
                    }
                    // nodes_shw holds the PDF-format letter entries. Only the first one's ParentId
                    // is compared with the found node's ID.
                    var nodes_shw = roundNodes.Where(e => e.Name.Contains("投标函（PDF格式）")).ToList();
                    if (nodes_shw.Any())
                    {
                        if (node.ID == nodes_shw[0].ParentId)
                        {
                            // Blocks when the found node is that letter's parent and exactly one
                            // entry is not a PDF-format letter. Example: entries {letter, X},
                            // where the letter's ParentId equals node.ID, give a count of 1 and
                            // the fixed message.
                            if (roundNodes.Where(e => !e.Name.Contains("投标函（PDF格式）")).ToList().Count == 1)
                            {
                                msg = "章节的相同级数中不能存在投标函（PDF格式）和章节的子章节。";
                                return true;
                            }
                        }

                        // With no "格式待补" letter present, PDF-format letters that already hold
                        // files are reported for deletion, as at level 2.
                        if(!roundNodes.Where(e => e.Name.Contains("投标函（格式待补）")).Any())
                        {
                            names = nodes_shw.Where(e => e.FileContents != null ? e.FileContents.Where(f => f.FileNames != null && f.FileNames.Count > 0).Any() : false).Select(e => e.Name).ToList();
                            if (names.Any())
                            {
                                msg = string.Join("、", names) + "章节待删除。";
                                return true;
                            }
                        }
                    }
                    // nodes_yx gathers entries whose names contain "优选" or "声明函". As with the
                    // letters, only the first one's ParentId is compared.
                    var nodes_yx = roundNodes.Where(e => e.Name.Contains("优选") || e.Name.Contains("声明函")).ToList();
                    if (nodes_yx.Any())
                    {
                        // Blocks whenever the found node is the parent of the first 优选 or 声明函
                        // entry, before any file check is made.
                        if (node.ID == nodes_yx[0].ParentId)
                        {
                            msg = "章节不能同时存在投标函（PDF格式）和投标函（格式待补）。";
                            return true;
                        }
                        // With a PDF-format letter present and no "格式待补" letter, 优选 and 声明函
                        // entries that already hold files are reported for deletion.
                        if (nodes_shw.Any() && !roundNodes.Where(e => e.Name.Contains("投标函（格式待补）")).Any())
                        {
                            names = nodes_yx.Where(e => e.FileContents != null ? e.FileContents.Where(f => f.FileNames != null && f.FileNames.Count > 0).Any() : false).Select(e => e.Name).ToList();
                            if (names.Any())
                            {
                                msg = string.Join("、", names) + "章节待删除。";
                                return true;
                            }
                        }

                    }
                }
            }
            // An unmatched name, a Level other than 1, 2 or 3, or passing every rule all end here
            // with false.
            return false;
        }
        /// <summary>
        /// 获取子章节优或优先选
        /// </summary>
        /// <param name="biddingNodes"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CBiddingNode GetBiddingNodeYouXSXB(List<CBiddingNode> biddingNodes)
        {
            // Searches depth-first in list order: each node is tested before its Children, and the
            // first hit anywhere ends the search.
            if (biddingNodes != null && biddingNodes.Any())
            {
                foreach (var node in biddingNodes)
                {
                    // A hit is climbed at most Level steps through Parent. The climb returns the
                    // first ancestor at Level 2, or the last node reached when Parent is null. The
                    // hit itself is tested only for a missing Parent, never for its own Level.
                    // Example: a level-4 hit with a level-3 parent and a level-2 grandparent
                    // returns the grandparent after two steps. A level-2 hit under a parentless
                    // level-1 node returns that level-1 node.
                    if (node.Name.Contains("优选") || node.Name.Contains("优先选"))
                    {
                        var ancestor = node;
                        for (var i = 0; i < node.Level; i++)
                        {
                            if (ancestor.Parent == null)
                            {
                                return ancestor;
                            }
                            ancestor = ancestor.Parent;
                            if (ancestor.Level == 2)
                            {
                                return ancestor;
                            }
                        }
                    }

                    // When the climb ends without returning, as for a Level of 0, the search
                    // continues into this node's Children. A null Children list makes the
                    // recursive call return null.
                    var found = GetBiddingNodeYouXSXB(node.Children);
                    if (found != null)
                    {
                        return found;
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// 修改子章节，优先选子章节
        /// </summary>
        /// <param name="biddingNodes"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool UpdBiddingNodeYouXSXB(List<CBiddingNode> biddingNodes,CBiddingNode youxNode)
        {

            // Works on one sibling list. Preferred-selection entries are skipped, and every other
            // entry that has children contributes its selection to youxNode.
            if (biddingNodes != null && biddingNodes.Any())
            {
                var selectedIDs= new List<string>();
                var selectedNames = new List<string>();
                var childIDs = new List<string>();
                var childNames = new List<string>();
                foreach(var xnode in biddingNodes.Where(e=> !(e.Name.Contains("优选") || e.Name.Contains("优先选"))).ToList())
                {
                    if(xnode.Children != null && xnode.Children.Any())
                    {
                        // ID_Selected is added for each qualifying entry, duplicates included,
                        // while Name_Selected values are kept unique. The joined ID and name
                        // strings can therefore hold different numbers of parts.
                        selectedIDs.Add(xnode.ID_Selected);
                        if(!selectedNames.Contains(xnode.Name_Selected))
                        {
                            selectedNames.Add(xnode.Name_Selected);
                        }
                      
                        foreach (var cnode in xnode.Children)
                        {
                            // Only children whose ID contains no comma are collected; an ID with
                            // comma-separated parts is left out.
                            if(cnode.ID.Split(',').Length == 1)
                            {
                                childIDs.Add(cnode.ID);
                                if (!childNames.Contains(cnode.Name_Selected))
                                {
                                    childNames.Add(cnode.Name_Selected);
                                }
                            }
                        }
                    }
                }
                string msg = "";
                // When no other entry has children, the first preferred-selection entry is removed
                // from biddingNodes itself, the change is queued through AddTask and logged, and
                // true is returned. If there is no such entry, nothing changes and false is
                // returned.
                if (!selectedIDs.Any())
                {
                    var preferredNode = biddingNodes.FirstOrDefault((e) => (e.Name.Contains("优选") || e.Name.Contains("优先选")));
                    if(preferredNode != null)
                    {
                        biddingNodes.Remove(preferredNode);
                        msg = "清除子章节:" + preferredNode.Name_Selected + "|" + preferredNode.ID_Selected + "多选";
                        this.AddTask(false, EMessageType.FileDeleteRequest, msg);
                        gPublic.gLog.WriteLog(ELogType.ModifyNode, msg, "清除子章节多选");
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Collected values are joined with "、", so IDs a and b become "a、b". youxNode and
                // its Children list are read without a null check here.
                youxNode.ID_Selected = string.Join("、",selectedIDs);
                youxNode.Name_Selected = string.Join("、", selectedNames);

                if(youxNode.Children.Any())
                {
                    // Only the first child of youxNode receives the joined child IDs and names;
                    // other children keep theirs.
                    youxNode.Children[0].ID_Selected = string.Join("、", childIDs);
                    youxNode.Children[0].Name_Selected = string.Join("、", childNames);
                }

                // Uses the same task type and log call as the removal branch, with the newly
                // joined values in the message.
                msg = "修改子章节:" + youxNode.Name_Selected + "|" + youxNode.ID_Selected + "多选";
                this.AddTask(false, EMessageType.FileDeleteRequest, msg);
                gPublic.gLog.WriteLog(ELogType.ModifyNode, msg, "清除子章节多选");
                return true;
            }

            // A null or empty list changes nothing.
            return false;
        }

        /// <summary>
        /// 删除GetBiddingFileID选中的Files
        /// </summary>
        /// <param name="saveFiles"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool DeleteBiddingFiles(List<CSaveFile> saveFiles, CBiddingNode biddingNode)
        {
            // GetBiddingFileID gathers IDs for biddingNode into the set, and GetUpdateFiles uses
            // them to pick the saved files to drop.
            var fileIDs = new HashSet<string>();
            GetBiddingFileID(biddingNode, fileIDs);
            var updateFiles = GetUpdateFiles(saveFiles, fileIDs);
            // Removes each picked file from the caller's own saveFiles list, in place. The result
            // is true when at least one file was picked.
            foreach (var file in updateFiles)
            {
                saveFiles.Remove(file);
            }
            return updateFiles.Count > 0;
        }

        /// <summary>
        /// 更新标书中的实际数据
        /// </summary>
        /// <param name="biddingNodes"></param>
        /// <param name="biddingNode"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool UpdateBiddingFiles(List<CBiddingNode> biddingNodes, CBiddingNode biddingNode)
        {
            // Searches depth-first, parent before children, for the node with biddingNode's ID,
            // and updates only the first match.
            if (biddingNodes == null) return false;
            foreach (var node in biddingNodes)
            {
                if (node.ID == biddingNode.ID)
                {
                    // For each existing file entry, the entry in biddingNode with the same ID
                    // supplies FileNames. Entries without a counterpart keep their names, and
                    // entries found only in biddingNode are not added. Both FileContents lists are
                    // read without a null check.
                    foreach (var file in node.FileContents)
                    {
                        foreach (var file2 in biddingNode.FileContents)
                        {
                            if (file.ID == file2.ID)
                            {
                                // When the two entries compare equal, nothing is copied.
                                if (file != file2)
                                {
                                    file.FileNames = file2.FileNames;
                                }
                                break;
                            }
                        }
                    }
                    // FaPXXs is taken over as a whole from biddingNode.
                    node.FaPXXs = biddingNode.FaPXXs;
                    return true;
                }

                // Recursing into null Children hits the guard above and returns false, so descent
                // ends at leaves.
                if (UpdateBiddingFiles(node.Children, biddingNode))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 更新标书目录保存状态
        /// </summary>
        /// <param name="biddingNodes"></param>
        /// <param name="biddingNodeID"></param>
        /// <returns>true表示替换成功</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool UpdateBiddingSaveStatus(List<CBiddingNode> biddingNodes, string biddingNodeID = null)
        {
            if (biddingNodes == null || biddingNodes.Count == 0) return false;

            // With no ID, the target is the first leaf reached depth-first. With an ID, it is the
            // first node, parent before children, whose ID begins with that text, so "1" also
            // matches "12". Only that target is recomputed; its ancestors are re-aggregated on the
            // way back out.
            bool isIDEmpty = string.IsNullOrEmpty(biddingNodeID);
            foreach (var node in biddingNodes)
            {
                if ((isIDEmpty && (node.Children == null || node.Children.Count == 0)) || (!isIDEmpty && node.ID.StartsWith(biddingNodeID)))
                {
                    // A target with null FileContents returns false, so the caller moves on to its
                    // next sibling as if nothing had matched.
                    if (node.FileContents == null) return false;
                    int count = 0;
                    int countJS = 0;
                    foreach (var fileContent in node.FileContents)
                    {
                        // Entries whose ShiFBT is "否" always add to count, and add to countJS once
                        // they hold a file. Other entries add to both only when they hold a file.
                        // So count equals countJS exactly when every "否" entry has at least one
                        // file.
                        if (fileContent.ShiFBT == "否")
                        {
                            count++;
                            if (fileContent.FileNames != null && fileContent.FileNames.Count != 0)
                            {
                                countJS++;
                            }
                        }
                        else
                        {
                            if (fileContent.FileNames != null && fileContent.FileNames.Count != 0)
                            {
                                count++;
                                countJS++;
                            }
                        }

                    }

                    // Example: two "否" entries, one holding a file, plus one other entry holding a
                    // file give count 3 and countJS 2, so the status is "否". If both "否" entries
                    // held files, count and countJS would both be 3, giving "已上传文件". No files at
                    // all gives "未上传文件".
                    if (countJS == 0)
                    {
                        node.SaveStatus = "未上传文件";
                    }
                    else if (count == countJS)
                    {
                        node.SaveStatus = "已上传文件";
                    }
                    else
                    {
                        node.SaveStatus = "否";
                    }

                    return true;
                }
                else
                {
                    // Children are summarized only when a descendant was actually updated. The
                    // parent's status is then derived from all its children's current statuses,
                    // not just the updated one.
                    if (UpdateBiddingSaveStatus(node.Children, biddingNodeID))
                    {
                        // Bits rank the children from least to most advanced: 1 for any unlisted
                        // status (including "未上传文件"), 2 for "否", 4 for uploaded, 8 for matched, 16
                        // for checked. The parent takes the lowest bit set, so one lagging child
                        // holds it back. Example: "已匹配完成" plus "已上传文件" gives statusBits = 12, and the
                        // parent becomes "已上传文件".
                        int statusBits = 0;
                        foreach (CBiddingNode childJBSCML in node.Children)
                        {
                            if (childJBSCML.SaveStatus == "否")
                            {
                                statusBits |= 2;
                            }
                            else
                            {
                                if (childJBSCML.SaveStatus == "已上传文件")
                                {
                                    statusBits |= 4;
                                    continue;
                                }

                                if (childJBSCML.SaveStatus == "已匹配完成")
                                {
                                    statusBits |= 8;

                                    continue;
                                }

                                if (childJBSCML.SaveStatus == "已检查完成")
                                {
                                    {
                                        statusBits |= 16;
                                    }
                                    continue;
                                }

                                statusBits |= 1;

                            }
                        }

                        // Bits are tested from lowest to highest. The final branch applies only
                        // when every child is "已检查完成"; Children cannot be empty here, because the
                        // recursive call returned true.
                        if ((statusBits & 1) != 0)
                        {
                            node.SaveStatus = "未上传文件";
                        }
                        else if ((statusBits & 2) != 0)
                        {
                            node.SaveStatus = "否";
                        }
                        else if ((statusBits & 4) != 0)
                        {
                            node.SaveStatus = "已上传文件";
                        }
                        else if ((statusBits & 8) != 0)
                        {
                            node.SaveStatus = "已匹配完成";
                        }
                        else
                        {
                            node.SaveStatus = "已检查完成";
                        }

                        return true;
                    }
                }

            }

            return false;
        }

        /// <summary>
        /// 更新标书的目录保存状态 未生成投标文件(保存数据) | 已生成投标文件(完成内部检查) | 已生成投标文件(完成合同金额校核)
        /// </summary>
        /// <param name="biddingNodes"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool UpdateBiddingBuildStatus(List<CBiddingNode> biddingNodes, string id, ref int success)
        {
            // success reports the outcome separately from the return value. It is 8 when the
            // target is, or becomes, matched; 4 when the target is not ready; and left unchanged
            // when the target is outside this subtree. A caller must start it at a value other
            // than 4 or 8, since either value stops the search at the first sibling that does not
            // contain the target.
            if (biddingNodes == null || biddingNodes.Count == 0) return false;
            foreach (var node in biddingNodes)
            {
                if (node.ID == id)
                {
                    // A node that is already matched or checked keeps its status.
                    if (node.SaveStatus == "已匹配完成" || node.SaveStatus == "已检查完成")
                    {
                        success = 8;
                        return true;
                    }
                    else if (node.SaveStatus == "已上传文件")
                    {
                        // Only an "已上传文件" node advances. UpdateBiddingStatus then overwrites its
                        // whole subtree with "已匹配完成", including descendants that were "已检查完成".
                        UpdateBiddingStatus(node, "已匹配完成");
                        success = 8;
                        return true;
                    }
                    else
                    {
                        // Any other status, such as "未上传文件", "否" or an unlisted one, refuses the
                        // step.
                        success = 4;
                        return false;
                    }
                }
                else
                {
                    // After a successful step, this parent is promoted when every child is matched
                    // or checked. It then returns true, so its own parent applies the same test.
                    if (UpdateBiddingBuildStatus(node.Children, id, ref success))
                    {
                        var isAllMatched = true;
                        foreach (var node2 in node.Children)
                        {
                            if (node2.SaveStatus != "已匹配完成" && node2.SaveStatus != "已检查完成")
                            {
                                isAllMatched = false;
                                break;
                            }
                        }
                        if (isAllMatched)
                        {
                            if (node.SaveStatus != "已匹配完成" && node.SaveStatus != "已检查完成")
                            {
                                node.SaveStatus = "已匹配完成";
                            }
                            return true;
                        }
                    }

                    // Once success is set, this level stops and returns false. A parent with any
                    // unmatched child keeps its status, and so do all ancestors above it. Example:
                    // the target becomes matched while a sibling is still "已上传文件"; the result is
                    // success 8, a false return, and an unchanged parent.
                    if (success == 8)
                    {
                        break;
                    }
                    else if (success == 4)
                    {
                        break;
                    }

                }

            }

            return false;
        }
        /// <summary>
        /// 更新标书的目录保存状态 未生成投标文件(保存数据) | 已生成投标文件(完成内部检查) | 已生成投标文件(完成合同金额校核)
        /// </summary>
        /// <param name="biddingNodes"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool UpdateBiddingJMTJStatus(List<CBiddingNode> biddingNodes, string id, ref int success)
        {
            if (biddingNodes == null || biddingNodes.Count == 0) return false;
            foreach (var node in biddingNodes)
            {
                if (node.ID == id)
                {
                    // Same walk as UpdateBiddingBuildStatus, one step further: only a "已匹配完成" node
                    // advances to "已检查完成", and that status is pushed through its whole subtree.
                    if (node.SaveStatus == "已检查完成")
                    {
                        success = 8;
                        return true;
                    }
                    else if (node.SaveStatus == "已匹配完成")
                    {
                        UpdateBiddingStatus(node, "已检查完成");
                        success = 8;
                        return true;
                    }
                    else
                    {
                        // Nodes not yet matched, "已上传文件" included, set success to 4 and return
                        // false.
                        success = 4;
                        return false;
                    }
                }
                else
                {
                    if (UpdateBiddingJMTJStatus(node.Children, id, ref success))
                    {
                        var isAllChecked = true;
                        foreach (var node2 in node.Children)
                        {
                            if (node2.SaveStatus != "已检查完成")
                            {
                                isAllChecked = false;
                                break;
                            }
                        }
                        // A parent is promoted only when every child is "已检查完成". After that it
                        // returns true so the next ancestor runs the same test.
                        if (isAllChecked)
                        {
                            node.SaveStatus = "已检查完成";
                            return true;
                        }
                    }

                    // As in the build walk, a set success ends this level with false, leaving this
                    // parent and those above it unchanged.
                    if (success == 8)
                    {
                        break;
                    }
                    else if (success == 4)
                    {
                        break;
                    }

                }

            }

            return false;
        }
        /// <summary>
        /// 更新标书和所有子节点状态
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateBiddingStatus(CBiddingNode biddingNode, string saveStatus)
        {
            // Every descendant is overwritten with saveStatus, regardless of its current status.
            biddingNode.SaveStatus = saveStatus;
            // Descends the whole subtree depth-first; a null or empty Children list ends a branch.
            if (biddingNode.Children != null && biddingNode.Children.Count != 0)
            {
                foreach (var node in biddingNode.Children)
                {
                    UpdateBiddingStatus(node, saveStatus);
                }
            }
        }
    }
}
