/*
 * Manages bidder records through the server and builds a local file cache keyed by content hash
 * for bidding files. Each async bidder method posts to an endpoint from _URIServerConfig through
 * PostAsync and parses the JSON reply. A reply code of 200 becomes Status 1; any other code
 * becomes Status 0 with the server message as Data. FileCacheSave walks bidding nodes, then
 * content nodes, then files. It copies each distinct file into the cache folder under its MD5 name
 * while holding _lock_file_obj_copy, and returns each node paired with a manifest of names and
 * hashes.
 */
using Microsoft.Web.WebView2.WinForms;
using My.General;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using CloudBiddingFileTool.Class.HttpEntitys;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {
        // 获取投标人
        public async Task<CTaskData> GetBiddersAsync(CRequest request)
        {
            // The company ID from _httpRequestFlag is the only request parameter.
            var responseContent = await PostAsync(request, _URIServerConfig.LXRURI, new RequestParam<string>(_httpRequestFlag.CompanyID));
            var jsonResult = JsonSerializer.Deserialize<PersonMsg>(responseContent);
            // On any code other than 200 the server message is returned as Data; on success Data
            // is a List<CBidder>.
            if (jsonResult.code != 200)
            {
                return new CTaskData { Request = request, Status = 0, Data = jsonResult.msg };
            }

            var bidders = new List<CBidder>();
            foreach (var item in jsonResult.data)
            {
                // Server fields map onto CBidder as name→Template, person→Legal and iphone→Phone.
                // AddBidderAsync maps them back the same way.
                bidders.Add(new CBidder
                {
                    ID = item.id,
                    Template = item.name,
                    Legal = item.person,
                    Contact = item.contact,
                    Phone = item.iphone,
                    EMail = item.email,
                    Address = item.addr
                });
            }
            return new CTaskData { Request = request, Status = 1, Data = bidders };
        }

        // 添加投标人
        public async Task<CTaskData> AddBidderAsync(CRequest request)
        {
            // MessageData must be a Tuple whose Item1 is the zhaobgs ID, Item2 the uk ID and Item3
            // the bidder. A null or wrongly typed value returns Status 0 and sends no request.
            var data = request.MessageData as Tuple<string, string, CBidder>;
            if (data == null) return new CTaskData { Request = request, Status = 0, Data = "无效的请求数据" };
            string zhaobgsID = data.Item1;
            string ukID = data.Item2;
            var bidder = data.Item3;

            var param = new UserInfo
            {
                id = bidder.ID,
                name = bidder.Template,
                person = bidder.Legal,
                contact = bidder.Contact,
                iphone = bidder.Phone,
                email = bidder.EMail,
                addr = bidder.Address,
                ukId = ukID,
                zhaobgsId = zhaobgsID,
            };
            var responseContent = await PostAsync(request, _URIServerConfig.LXRADDURI, param);
            var jsonResult = JsonSerializer.Deserialize<Msg>(responseContent);
            if (jsonResult.code != 200) return new CTaskData { Request = request, Status = 0, Data = jsonResult.msg };
            // On success Data is an empty string rather than a result object.
            return new CTaskData { Request = request, Status = 1, Data = string.Empty };
        }

        // 删除投标人
        public async Task<CTaskData> DeleteBidderAsync(CRequest request)
        {
            // The IDs travel as one string wrapped in RequestData, so the caller decides how
            // several IDs are joined.
            var messageData = request.MessageData as string;
            if (messageData == null) return new CTaskData { Request = request, Status = 0, Data = "无效的请求数据" };
            var ids = messageData;

            var responseContent = await PostAsync(request, _URIServerConfig.LXRDelURI, new RequestData<string>(ids));
            var jsonResult = JsonSerializer.Deserialize<Msg>(responseContent);
            if (jsonResult.code != 200) return new CTaskData { Request = request, Status = 0, Data = jsonResult.msg };
            return new CTaskData { Request = request, Status = 1, Data = string.Empty };
        }

        // 设置为默认投标人
        public async Task<CTaskData> SetDefaultBidderAsync(CRequest request)
        {
            var messageData = request.MessageData as string;
            if (messageData == null) return new CTaskData { Request = request, Status = 0, Data = "无效的请求数据" };
            var ids = messageData;

            // This is the same call shape as DeleteBidderAsync, sent to the default-bidder
            // endpoint instead.
            var responseContent = await PostAsync(request, _URIServerConfig.LXRDefURI, new RequestData<string>(ids));
            var jsonResult = JsonSerializer.Deserialize<Msg>(responseContent);
            if (jsonResult.code != 200) return new CTaskData { Request = request, Status = 0, Data = jsonResult.msg };
            return new CTaskData { Request = request, Status = 1, Data = string.Empty };
        }


        /// <summary>
        /// 文件本地缓存存储方法
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public CTaskData FileCacheSave(CRequest request)
        {
            // Item1 is the cache directory and Item2 is the list of bidding nodes to record.
            var param = request.MessageData as Tuple<string, List<CBiddingNode>>;
            if (param == null) return new CTaskData { Request = request, Status = 0, Data = "无效的请求数据" };

            var savePath = param.Item1;
            var bidFiles = param.Item2;

            var savefiles = new List<Tuple<CBiddingNode, CSaveFile>>();
            //1、检查下载目录是否建立，没有则建立
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }
            //2、遍历投标文件项目节点，检查是否需要下载，保存根节点信息
            foreach (var item in bidFiles)
            {
                var saveFile = new CSaveFile
                {
                    ID = item.ID,
                    Name = item.Name,
                    FilesContent = new List<CSaveFileContent>()
                };
                // Maps a lowercased source path to its MD5. It is rebuilt for each bidding node,
                // so a file shared by two nodes is hashed once per node.
                var cache_filename = new Dictionary<string, string>();
                //3、遍历投标文件内容节点
                foreach (var content in item.FileContents)
                {
                    //3.1没有文件或文件长度为0，则不继续下面操作
                    if (content.FileNames == null || content.FileNames.Count == 0) continue;
                    var saveContent = new CSaveFileContent { ID = content.ID, XQID = content.WenJXQID, Name = content.Name, FilesMD5 = new List<CSaveFileMd5>() };
                    saveFile.FilesContent.Add(saveContent);
                    //4、遍历投标文件内ZF/QZ/JBXX节点中的文件集合
                    foreach (var file in content.FileNames)
                    {
                        // The lowercased path is used for the existence check, hashing and the
                        // cache key, while the manifest keeps the original FileName.
                        var source_file_name = file.FileName.ToLower();//附件文件名
                        //实际的附件内容文件不存在
                        if (!File.Exists(source_file_name))
                        {
                            // The first missing file aborts the whole save with Status 0, and
                            // files copied earlier stay in the cache folder.
                            return new CTaskData { Request = request, Status = 0, Data = string.Format("文件：{0}不存在，请重新下载或移除该文件。", file.FileName) };
                        }
                        string md5;
                        if (!cache_filename.TryGetValue(source_file_name, out md5))
                        {
                            md5 = CPublic.HashFileMD5String(source_file_name);
                            // If another path in this node already produced the same hash, that
                            // content is already cached, so it is only recorded and not copied.
                            // For example, identical a.pdf files in two folders are copied once.
                            if (!cache_filename.ContainsValue(md5))
                            {
                                //构建要另存的文件名
                                lock (_lock_file_obj_copy)
                                {                                    
                                    var copyfile = true;
                                    // savePath is joined by plain concatenation, so it must end
                                    // with a directory separator for the hash-named file to land
                                    // inside the folder.
                                    var cache_file = savePath + md5;
                                    // The cheap length comparison runs first, so the existing
                                    // cache file is rehashed only when the sizes match. The copy
                                    // is skipped only when both checks match; otherwise the cache
                                    // file is overwritten.
                                    if (File.Exists(cache_file) && new FileInfo(source_file_name).Length == new FileInfo(cache_file).Length)
                                    {
                                        var file_md5 = CPublic.HashFileMD5String(cache_file);
                                        if (md5 == file_md5)
                                        {
                                            copyfile = false;
                                        }
                                    }
                                    if (copyfile)
                                    {
                                        File.Copy(source_file_name, cache_file, true);
                                    }
                                }
                            }
                            cache_filename[source_file_name] = md5;
                        }
                        // MD5_GmSSL is left empty here, and Ext comes from the lowercased path, so
                        // ".PDF" is stored as ".pdf".
                        saveContent.FilesMD5.Add(new CSaveFileMd5 { FileName = file.FileName, MD5 = md5, MD5_GmSSL = string.Empty, Ext = Path.GetExtension(source_file_name) });
                    }
                    //对不同的文件使用同一文件名进行检查
                    var fileGroup = saveContent.FilesMD5.GroupBy(e => Path.GetFileName(e.FileName)).Where(e => e.Select(f => f.FileName.ToLower()).Distinct().Count() > 1);
                    if (fileGroup.Any())
                    {
                        var logs = new StringBuilder();
                        //部分投标文件存在多个文件使用相同的名称
                        logs.Append(string.Format("投标文件节点：{0}下的{1}节点存在多个文件使用相同的名称：", item.Name, content.Name));
                        foreach (var group in fileGroup)
                        {
                            logs.Append("\r\n");
                            foreach (var file in group)
                            {
                                logs.Append(file.FileName);
                                logs.Append("\r\n");
                            }
                        }
                        // A name clash aborts with Status 0 and a message listing every
                        // conflicting path, one per line.
                        return new CTaskData { Request = request, Status = 0, Data = logs.ToString() };
                    }
                }
                // A node is added only after all of its content nodes pass both checks.
                savefiles.Add(new Tuple<CBiddingNode, CSaveFile>(item, saveFile));
            }
            // On success Data is a List<Tuple<CBiddingNode, CSaveFile>> in input order.
            return new CTaskData { Request = request, Status = 1, Data = savefiles };
        }
    }

}
