/*
 * Splits the bidding nodes carried in the request into two lists by asking the server which node
 * IDs it reports and by checking quote end times against server time. When a company ID is set and
 * the first list is not empty, a second server query sets IsUpload on the nodes in that list. The
 * result carries status 1 and both lists, or status 0 with a message when the input is malformed
 * or either reply code is not 200.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using CloudBiddingFileTool.Class.HttpEntitys;

namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {
        public async Task<CTaskData> PostBackValidateRequest(CRequest request)
        {
            // Any other MessageData shape returns status 0 with a localized message instead of
            // throwing.
            if (request.MessageData is not Tuple<List<CBiddingNode>, List<CProject>, List<CBiddingNode>> data)
            {
                return new CTaskData()
                {
                    Request = request,
                    Status = 0,
                    Data = GLOC.T(20430)
                };
            }

            var ProjectNodes = data.Item1;
            var ProjectInfos = data.Item2;
            var ProjectInfosSucceed = data.Item3;



            // Nodes with a null ID2 are left out of this request but are still sorted below.
            List<string> iDsProjectNode = new List<string>();
            foreach (var item in ProjectNodes)
            {
                if (item.ID2 != null)
                {
                    iDsProjectNode.Add(item.ID2);
                }

            }

            var result = await PostAsync(request, _URIServerConfig.ZBZTURI, new ZBZTRequestParam<List<string>>(iDsProjectNode));
            var msg = JsonSerializer.Deserialize<ReturnMsg>(result);
            if (msg.code != 200)
            {
                return new CTaskData()
                {
                    Request = request,
                    Status = 0,
                    Data = msg.msg
                };
            }

            List<CBiddingNode> ds = new List<CBiddingNode>();
            List<CBiddingNode> succeedList = new List<CBiddingNode>();

            // Quote end times are compared against server time, not the local clock.
            DateTime server_time = gPublic.gTask.Http.GetServerDateTime();

            foreach (var node in ProjectNodes)
            {
                bool blecbj = false;
                // blecbj is true only when a succeeded entry shares the node's PiCId and its Name
                // contains localized text 6680; otherwise openProject is always null.
                if (ProjectInfosSucceed.Any(d => d.PiCId == node.PiCId && (d.Name.Contains(GLOC.T(6680)))))
                {
                    blecbj = true;
                }
                var openProject = ProjectInfos.FirstOrDefault(d => (d.ID == node.ID1 && (d.baoJiaEndTime != null && Convert.ToDateTime(d.baoJiaEndTime) > server_time))&& blecbj);

                // Each node lands in exactly one list: ds when the server listed its ID2 or
                // openProject matched, otherwise succeedList.
                if (msg.data.Contains(node.ID2) || openProject != null)
                {
                    ds.Add(node);
                    continue;
                }

                succeedList.Add(node);
            }

            
            // When CompanyID is empty or ds is empty, no IsUpload flag is changed.
            if (_httpRequestFlag.CompanyID.Length != 0 && ds.Count!=0)
            {
                Dictionary<string, CBiddingNode> keys = new Dictionary<string, CBiddingNode>();
                GetBiddingFileID(ds, keys);

                result = await PostAsync(request, _URIServerConfig.TJZTURI, new TJZTRequestParam<string, List<string>>(_httpRequestFlag.CompanyID, keys.Keys.ToList()));
                msg = JsonSerializer.Deserialize<ReturnMsg>(result);
                if (msg.code != 200)
                {
                    return new CTaskData()
                    {
                        Request = request,
                        Status = 0,
                        Data = msg.msg
                    };
                }
                // Every flag is cleared first, so only IDs returned by the server end up true.
                foreach (var key in keys)
                {
                    key.Value.IsUpload = false;
                }
                foreach (var id in msg.data)
                {
                    if (keys.TryGetValue(id, out var item))
                    {
                        item.IsUpload = true;
                    }
                }
                
            }

            return new CTaskData()
            {
                Request = request,
                Status = 1,
                Data = Tuple.Create(ds, succeedList)
            };
        }
    }
}
