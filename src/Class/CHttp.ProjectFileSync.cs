/*
 * Works out which bidding files changed on the server for each project round whose server-side
 * version is newer than the version stored locally for the current company. Local file records are
 * grouped by project, and the server's version list decides which projects to refresh. Each
 * refreshed project's parts, their statuses and their table resources are then fetched and
 * compared with the old records. The comparison marks files as added, removed or modified, and
 * pending uploads for affected files are cancelled. Local version records are updated only once
 * every fetch has succeeded, so an early return leaves them unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Windows.Forms.VisualStyles;
using CloudBiddingFileTool.Class.HttpEntitys;
using SqlSugar;

namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {
        /// <summary>
        /// Expects MessageData to be a five-item tuple: all nodes, the selected nodes, local file
        /// records, projects, and local version records. Returns Status 1 with the first two items
        /// and a dictionary of changed files keyed by LunCID. The same request object is reused for
        /// every server call, and its MessageData is overwritten before each one.
        /// </summary>
        private async Task<CTaskData> RequestSyncProjectFile(CRequest request)
        {
            // Any other MessageData shape skips all network work and falls through to the Status 0
            // result at the end.
            if (request.MessageData is Tuple<
                    List<CBiddingNode>,
                    List<CBiddingNode>,
                    List<CBiddingFileInfo>,
                    List<CProject>,
                    List<CProjectVersion>
                > tuple)
            {
                List<CBiddingNode> bidding_node = tuple.Item1;
                List<CBiddingNode> bidding_node_select = tuple.Item2;
                List<CBiddingFileInfo> file_info_list = tuple.Item3;
                List<CProject> proj_list = tuple.Item4;
                List<CProjectVersion> local_proj_version_list = tuple.Item5;
                // Keys are the CProject instances taken from proj_list, so files that share a
                // LunCID end up under one key.
                var proj_file_dict = new Dictionary<CProject, List<CBiddingFileInfo>>();

                foreach (var file_info in file_info_list)
                {
                    var proj = proj_file_dict
                        .Keys.FirstOrDefault(x => x.LunCID == file_info.File.LunCID)
                        ?? proj_list.FirstOrDefault(x => x.LunCID == file_info.File.LunCID);
                    // A file whose LunCID matches no project in proj_list is left out of the sync
                    // entirely.
                    if (proj == null)
                        continue;

                    if (!proj_file_dict.ContainsKey(proj))
                        proj_file_dict[proj] = new List<CBiddingFileInfo>();

                    proj_file_dict[proj].Add(file_info);
                }

                var success_file_info = new Dictionary<string, List<CBiddingFileInfo>>();
                // The result is built before any server call and holds a reference to
                // success_file_info. Filling or clearing that dictionary later changes what the
                // caller receives, and every early return still reports Status 1.
                var result = new CTaskData
                {
                    Request = request,
                    Status = 1,
                    Data = Tuple.Create(
                        tuple.Item1,
                        tuple.Item2,
                        success_file_info
                    )
                };
                var lunci_ids = proj_file_dict.Keys.Select(x => x.LunCID).ToList();
                // Only rounds that actually have local files are sent for a version check.
                request.MessageData = lunci_ids;
                var result_ver = await PostProjectVersionAsync(request);
                // If the version request fails or returns an unexpected type, the result goes back
                // with an empty change set and local versions untouched.
                if (
                    result_ver.Status != 1
                    || !(result_ver.Data is List<ProjectVersion> remote_pro_versions))
                    return result;
                // A round the server did not report is treated as version 0. With no local record
                // it is still refreshed. With a local record of version 0 or higher it is skipped.
                // For example, local 3 and remote 5 refreshes the round, while local 5 and remote
                // 5 skips it.
                foreach (var lunciId in lunci_ids)
                {
                    if (
                        remote_pro_versions.FirstOrDefault(x => x.lcId == lunciId)
                        == null
                    )
                    {
                        remote_pro_versions.Add(
                            new ProjectVersion
                            {
                                lcId = lunciId,
                                version = 0,
                            }
                        );
                    }
                }
                // Version changes are staged in this copy. They are written back to
                // local_proj_version_list only at the end, after all fetches have succeeded.
                var proj_version_list = new List<CProjectVersion>(local_proj_version_list);
                foreach (var pro_ver in remote_pro_versions)
                {
                    var localver = proj_version_list.FirstOrDefault(x =>
                        x.LunCID == pro_ver.lcId
                        && x.GongYShMCh == _httpRequestFlag.CompanyName
                    );
                    // Only a project with no local record, or an older one, is refreshed.
                    // Otherwise its files are dropped from the work set, so the loop below skips
                    // it.
                    if (localver == null || localver.Version < pro_ver.version)
                    {
                        if (localver != null)
                            proj_version_list.Remove(localver);

                        proj_version_list.Add(
                            new CProjectVersion
                            {
                                LunCID = pro_ver.lcId,
                                GongYShMCh = _httpRequestFlag.CompanyName,
                                Version = pro_ver.version,
                            }
                        );
                    }
                    else
                    {
                        var proj_key = proj_file_dict.Keys.FirstOrDefault(x =>
                            x.LunCID == pro_ver.lcId
                        );
                        if (proj_key != null)
                            proj_file_dict.Remove(proj_key);
                    }
                }
                foreach (var proj_file_pair in proj_file_dict)
                {
                    List<CProjectPart> file_list = null;
                    // For this kind of project the full part list is fetched as a single page of
                    // up to 10000 rows, filtered by the selected nodes.
                    if (proj_file_pair.Key.IsBaoMB)
                    {
                        var proj_page = new CProjectPage
                        {
                            Project = proj_file_pair.Key,
                            SearchParam = new CProjectPartPageParam
                            {
                                FBiaoName = string.Empty,
                                FBaoName = string.Empty,
                                PageNum = 1,
                                PageSize = 10000
                            }
                        };
                        request.MessageData = Tuple.Create(
                            proj_page,
                            bidding_node
                        );
                        // A failure on any project clears changes already found for earlier
                        // projects, so the caller gets either all changes or none.
                        var result_part = await RequestProjectPartsAsync(request);
                        if (result_part.Status == 0)
                        {
                            success_file_info.Clear();
                            return result;
                        }

                        file_list = (result_part.Data as Tuple<int, List<CProjectPart>>).Item2;
                    }
                    else
                    {
                        // Otherwise the part list comes only from the BaoIDs of the old local
                        // files, as stubs that the status call below fills in.
                        var list_bao_id = (
                            from x in proj_file_pair.Value
                            select x.File.BaoID
                        ).ToList();
                        file_list = new List<CProjectPart>();
                        foreach (var file_id in list_bao_id)
                        {
                            file_list.Add(new CProjectPart
                            {
                                BaoID = file_id
                            });
                        }
                    }
                    request.MessageData = Tuple.Create(
                        file_list,
                        false
                    );
                    var result_file = await RequestProjectPartStatusAsync(request);
                    if (result_file.Status == 0)
                    {
                        success_file_info.Clear();
                        return result;
                    }
                    // The parts returned by the status call replace the stubs or the page result.
                    // Their IDs drive the resource fetch and the comparison.
                    var file_list_data = result_file.Data as Tuple<List<CProjectPart>, Dictionary<string, int>>;
                    file_list = file_list_data.Item1;
                    request.MessageData = (
                        from x in file_list
                        select x.ID
                    ).ToList();
                    var result_content =
                        await RequestTableResourceAsync(request);
                    if (result_content.Status == 0)
                    {
                        success_file_info.Clear();
                        return result;
                    }
                    var file_content_dict =
                        result_content.Data as Dictionary<string, List<CFileContent>>;
                    // Keyed by part ID, so if an ID appears twice the last entry wins.
                    // FileContents stays null when the server returned no resources for that ID.
                    var file_dict = new Dictionary<string, CBiddingFileInfo>();
                    foreach (var file in file_list)
                        file_dict[file.ID] = new CBiddingFileInfo()
                        {
                            File = file,
                            FileContents = (
                                file_content_dict.ContainsKey(file.ID)
                                ? file_content_dict[file.ID]
                                : null
                            )
                        };

                    
                    var file_info_list_old = proj_file_pair.Value;
                    var file_info_list_new = file_dict.Values.ToList();
                    var file_change_info = new List<CBiddingFileInfo>();
                    // XuH marks the kind of change: "1" is added, "2" is removed, "3" is modified.
                    // A new part whose ID is absent from the old records counts as added.
                    foreach (var fileInfoNew in file_info_list_new)
                    {
                        if (
                            file_info_list_old.FirstOrDefault(x =>
                                x.File.ID == fileInfoNew.File.ID
                            ) == null
                        )
                        {
                            fileInfoNew.File.XuH = "1";
                            file_change_info.Add(fileInfoNew);
                        }
                    }

                    // Removed files are reported as the old local objects, and the marker is
                    // written onto them directly.
                    foreach (var fileInfoOld in file_info_list_old)
                    {
                        if (
                            file_info_list_new.FirstOrDefault(x =>
                                x.File.ID == fileInfoOld.File.ID
                            ) == null
                        )
                        {
                            fileInfoOld.File.XuH = "2";
                            file_change_info.Add(fileInfoOld);
                        }
                    }

                    // For parts present on both sides, the checks run in a fixed order and only
                    // the first differing group sets BeiZh. The order is tender id and name, then
                    // selected tender, then package, then selected package, then file type, then
                    // contents.
                    foreach (var fileInfoNew in file_info_list_new)
                    {
                        var fileInfoOld = file_info_list_old.FirstOrDefault(x =>
                            x.File.ID == fileInfoNew.File.ID
                        );
                        if (fileInfoOld != null)
                        {
                            if (
                                fileInfoOld.File.BiaoID != fileInfoNew.File.BiaoID
                                || fileInfoOld.File.BiaoMCh != fileInfoNew.File.BiaoMCh
                            )
                            {
                                fileInfoNew.File.BeiZh = "bbb";
                            }
                            else if (
                                fileInfoOld.File.BiaoID_Selected != fileInfoNew.File.BiaoID_Selected
                                || fileInfoOld.File.BiaoMCh_Selected != fileInfoNew.File.BiaoMCh_Selected
                            )
                            {
                                fileInfoNew.File.BeiZh = "aaa";
                            }
                            else if (
                                fileInfoOld.File.BaoID != fileInfoNew.File.BaoID
                                || fileInfoOld.File.BaoMCh != fileInfoNew.File.BaoMCh
                            )
                            {
                                fileInfoNew.File.BeiZh = "ccc";
                            }
                            else if (
                                fileInfoOld.File.BaoID_Selected
                                    != fileInfoNew.File.BaoID_Selected
                                || fileInfoOld.File.BaoMCh_Selected
                                    != fileInfoNew.File.BaoMCh_Selected
                            )
                            {
                                fileInfoNew.File.BeiZh = "ddd";
                            }
                            else if (
                                fileInfoOld.File.WenJLXID != fileInfoNew.File.WenJLXID
                                || fileInfoOld.File.WenJLX != fileInfoNew.File.WenJLX
                            )
                            {
                                fileInfoNew.File.BeiZh = "fff";
                            }
                            else
                            {
                                // A null content list and an empty one both count as 0, so
                                // changing between them is not treated as a change.
                                int oldcount =
                                    fileInfoOld.FileContents == null
                                    || fileInfoOld.FileContents.Count == 0
                                        ? 0
                                        : fileInfoOld.FileContents.Count;
                                int newcount =
                                    fileInfoNew.FileContents == null
                                    || fileInfoNew.FileContents.Count == 0
                                        ? 0
                                        : fileInfoNew.FileContents.Count;
                                bool findnotsame = false;
                                // Equal counts are compared entry by entry, matching by ID from
                                // the old side. For example, two old and two new entries where one
                                // old ID is missing on the new side, or where one entry was
                                // renamed, sets "eee".
                                if (oldcount != newcount)
                                    findnotsame = true;
                                else if (newcount > 0)
                                {
                                    foreach (var wjnrOld in fileInfoOld.FileContents)
                                    {
                                        var wjnrNew = fileInfoNew.FileContents.FirstOrDefault(x =>
                                            x.ID == wjnrOld.ID
                                        );
                                        if (
                                            wjnrNew == null
                                            || wjnrOld.Name != wjnrNew.Name
                                            || wjnrOld.MultiFile != wjnrNew.MultiFile
                                            || wjnrOld.FileFilter != wjnrNew.FileFilter
                                            || wjnrOld.ShiFBT != wjnrNew.ShiFBT
                                            || wjnrOld.WenJXQID != wjnrNew.WenJXQID
                                        )
                                        {
                                            findnotsame = true;
                                            break;
                                        }
                                    }
                                }
                                // A part with no detected difference is left out of the change
                                // set.
                                if (!findnotsame)
                                    continue;
                                fileInfoNew.File.BeiZh = "eee";
                            }
                            fileInfoNew.File.XuH = "3";
                            file_change_info.Add(fileInfoNew);
                        }
                    }
                    // Rounds with no added, removed or modified files get no entry. An empty
                    // dictionary therefore means nothing changed.
                    if (file_change_info.Count > 0)
                        success_file_info[proj_file_pair.Key.LunCID] = file_change_info;
                }
                // Collects NodeWJ2LXID from every changed entry with State 0, including removed
                // ones, so their pending uploads can be cancelled.
                if (success_file_info.Count > 0)
                {
                    var ids = new List<string>();
                    foreach (var value in success_file_info.Values)
                    {
                        ids.AddRange(
                            value.Where(x => x.File.State == 0)
                            .Select(x => x.File.NodeWJ2LXID)
                            .ToList()
                        );
                    }
                    if (ids.Count > 0)
                    {
                        request.MessageData = ids;
                        // Any exception from the cancel call is swallowed, so the sync result is
                        // returned whether or not the cancel succeeded.
                        try
                        {
                            await CancelAllUploadUndo(request);
                        }
                        catch
                        { }
                    }
                }
                // Merges the staged versions back into the caller's list in place. Missing rounds
                // are appended and existing records get the new version. This runs only after all
                // per-project fetches have succeeded.
                foreach (var pro_ver in proj_version_list)
                {
                    var localver = local_proj_version_list.FirstOrDefault(x => 
                        x.LunCID == pro_ver.LunCID
                        && x.GongYShMCh == pro_ver.GongYShMCh
                    );
                    if (localver == null)
                        local_proj_version_list.Add(pro_ver);
                    else
                    {
                        if (localver.Version != pro_ver.Version)
                            localver.Version = pro_ver.Version;
                    }
                }
                return result;
            }

            return new CTaskData
            {
                Request = request,
                Status = 0,
                Data = "Invalid request data"
            };
        }
    }
}
