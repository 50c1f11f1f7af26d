/*
 * Handles three request types by checking that a CRequest's MessageData holds the expected
 * payload, returning Status 0 with a parameter-error message if it doesn't. Valid payloads go to
 * HandleFaPXXAsync or ImportFaPData, and the outcome is wrapped in a CTaskData. The batch handler
 * also saves its processed records to the database afterwards.
 */
using CloudBiddingFileTool.Class.HttpEntitys;
using CloudBiddingFileTool.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CloudBiddingFileTool.Class;

namespace CloudBiddingFileTool.Class
{
    internal partial class CHttp : IDisposable
    {

        public async Task<CTaskData> SubmitIdentifyFile(CRequest request)
        {
            // A null MessageData also fails this type test, so it gets the same error result.
            if (request.MessageData is HeTFaPXX faPxx == false)
                return new CTaskData() { Request = request, Status = 0, Data = "参数错误" };
            // The single record is wrapped in a one-item list so the batch helper can process it,
            // with no loading form passed.
            var list = new List<HeTFaPXX> { faPxx };
            await HandleFaPXXAsync(request, null, list);

            return new CTaskData() { Request = request, Status = 1, Data = faPxx };
        }
        public async Task<CTaskData> SubmitIdentifyFilesBatch(CRequest request)
        {
            if (!(request.MessageData is Tuple<List<HeTFaPXX>, FrmLoading> payload))
                return new CTaskData() { Request = request, Status = 0, Data = "参数错误" };

            var faPxxlist = payload.Item1;
            var frmLoading = payload.Item2;

            await HandleFaPXXAsync(request, frmLoading, faPxxlist);

            // Runs after processing finishes, so it saves the records' final state. SqlSugar
            // updates only FapState and FapExtendParamJson on each root record, plus its included
            // FapInfo navigation.
            DbHelper.DB.UpdateNav(faPxxlist, new UpdateNavRootOptions()
            {
                UpdateColumns = new string[] { nameof(HeTFaPXX.FapState), nameof(HeTFaPXX.FapExtendParamJson) }
            }).Include(it => it.FapInfo).ExecuteCommand();

            return new CTaskData() { Request = request, Status = 1, Data = faPxxlist };
        }
        public async Task<CTaskData> SubmitImportTempHeT(CRequest request)
        {
            if (!(request.MessageData is Tuple<EMessageType, CJGHTYChapter, string, FrmLoading> payload))
                return new CTaskData() { Request = request, Status = 0, Data = "参数错误" };

            var importResult = new CTaskData();
            var eMessageType = payload.Item1;
            var hTYChapter = payload.Item2;
            var fileName = payload.Item3;
            var frmLoading = payload.Item4;
            // Only the template-contract request type is handled; any other type leaves importResult
            // empty, so its default Status and Data are returned.
            switch (eMessageType)
            {
                case EMessageType.JGH_FileOpenTempHeTExtendRequest:
                    importResult = await ImportFaPData(request, fileName, frmLoading);
                    break;
            }

            // Only Status and Data are copied from the import result, and they are paired with the
            // original request.
            return new CTaskData() { Request = request, Status = importResult.Status, Data = importResult.Data };
        }
    }
}
