/*
 * Handles several requests from the page hosted in the web view. It saves an exported temporary
 * file through a save dialog, picks a file to import, and assembles contract and invoice data for
 * one file node of the bidding tree. Each request arrives as a tuple whose second item must match
 * the expected tuple type, otherwise the handler returns without replying. Results go back to the
 * page as JSON messages tagged with the request's message type. Export files sit in a per-company
 * folder under the system temp path. The form also prunes the bidding tree against the flat node
 * list and sends a heartbeat on a timer.
 */
namespace CloudBiddingFileTool;

using CloudBiddingFileTool.Class;
using CloudBiddingFileTool.Class.HttpEntitys;
using CloudBiddingFileTool.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;

public partial class frmMain : Form
{
    /// <summary>
    /// 导出临时文件
    /// </summary>
    /// <param name="tuple"></param>
    private void ShowSaveFileDialog(Tuple<string, object> tuple)
    {
        // A payload of any other shape is ignored, so the page gets no reply at all for it.
        if (tuple.Item2 is not Tuple<EMessageType, CSaveFileDialog> fileDialogTuple) return;
        var messageType = fileDialogTuple.Item1;
        var fileDialog = fileDialogTuple.Item2;
        saveFileDialog.Filter = fileDialog.Filter;
        saveFileDialog.DefaultExt = fileDialog.DefaultExt;
        saveFileDialog.Title = fileDialog.Title;
        // Only the file name is offered as the default, so the dialog opens in its own folder
        // rather than in the temp export folder.
        saveFileDialog.FileName = Path.GetFileName(fileDialog.FileName);
        if (saveFileDialog.ShowDialog() == DialogResult.OK)
        {
            try
            {
                var toFileName = saveFileDialog.FileName;
                // For the PDF type the copy is skipped and only the chosen path is reported back
                // as a success; for every other type the temp file overwrites any existing file at
                // the chosen path.
                if (fileDialog.TypeName != "PDF")
                {
                    File.Copy(fileDialog.FileName, toFileName, true);
                }
                gPublic.PostWebMessageAsJson(webView,CMessage.MakeMessageResultsJson(messageType, EMessageResult.Success, toFileName));
            }
            catch (Exception ex)
            {
                gPublic.PostWebMessageAsJson(webView,CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, "保存文件失败:" + ex.Message));
            }
            // The temp export folder is deleted after both a successful and a failed save, and
            // errors while deleting are ignored; on cancel it is left in place.
            string path = GetSavePathTemp(false);
            try
            { Directory.Delete(path,true);}
            catch { }
        }
        else
        {
            gPublic.PostWebMessageAsJson(webView,CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, "已取消"));
        }
    }

    /// <summary>
    /// 获取导出临时目录
    /// </summary>
    /// <param name="isCreateDir"></param>
    /// <returns></returns>
    private string GetSavePathTemp(bool isCreateDir)
    {
        // Path.GetTempPath ends with a separator, so the company name becomes a subfolder, for
        // example "...\Temp\" plus "Acme" gives "...\Temp\Acme".
        var filePath = Path.GetTempPath() + gPublic.gCompany.Name;
        // Creation is optional so that the same path can be computed for deletion without
        // recreating the folder.
        if (isCreateDir && !Directory.Exists(filePath))
        {
            Directory.CreateDirectory(filePath);
        }
        return filePath;
    }

    /// <summary>
    /// 导入临时文件
    /// </summary>
    /// <param name="tuple"></param>
    private void ImportTemp(Tuple<string, object> tuple)
    {
        if (tuple.Item2 is not Tuple<EMessageType, CJGHTYChapter> fileDialogTuple) return;
        var messageType = fileDialogTuple.Item1;
        var chapter = fileDialogTuple.Item2;
        openFileDialog.Filter = "所有文件|*.*";
        openFileDialog.Title = "开始导入";
        openFileDialog.Multiselect = false;
        // Clearing the name stops the previous selection from being offered again.
        openFileDialog.FileName = "";
        if (openFileDialog.ShowDialog() == DialogResult.OK)
        {
            frmLoading.ShowLoading();
            // The actual import is not done here; the chapter, the chosen path and the loading
            // form are handed to AddTask in one tuple.
            AddTask(false,messageType, new Tuple<EMessageType, CJGHTYChapter, string,FrmLoading>(messageType, chapter, openFileDialog.FileName,frmLoading));
        }
        else
        {
            gPublic.PostWebMessageAsJson(webView,CMessage.MakeMessageResultsJson(messageType, EMessageResult.Error, "已取消"));
        }
    }
    
    public HeTFaPInformation GetHeTFaPInformation(string id)
    {
        var wenj =_biddingNodesList.Where(item => item.ID4 == id).FirstOrDefault();
        // Returns null when the id matches no node or the node carries no invoice list.
        if (wenj == null|| wenj.FaPXXs == null) return null;
        // This walks up the tree through the ancestor IDs that the flat list keeps on each
        // file node: its package, its section and its batch.
        var bao = _biddingNodesList.Where(item => item.ID4 == wenj.FBaoId).FirstOrDefault();
        var biao = _biddingNodesList.Where(item => item.ID4 == wenj.FBiaoId).FirstOrDefault();
        var pc = _biddingNodesList.Where(item => item.ID4 == wenj.PiCId).FirstOrDefault();
        HeTFaPInformation information = new HeTFaPInformation();
        InformationEntity informationEntity = new InformationEntity();
        informationEntity.sspc= pc.ID1;
        informationEntity.xmmingch = pc.Name;
        informationEntity.ssfbiaoid= biao.FBiaoId;
        informationEntity.ssfbiaomc = biao.Name;
        informationEntity.ssfbaoid = bao.FBaoId;
        informationEntity.ssfbaomc = bao.Name;
        informationEntity.sswjlx = wenj.ID2;
        informationEntity.filetype = wenj.Name;
        informationEntity.sslc = pc.ID2;
        informationEntity.gysId = gPublic.gCompany.ID;
        informationEntity.gysName = gPublic.gCompany.Name;
        
        var project = _projects?.Where(item => item.ID == bao.ProjectID).FirstOrDefault();
        informationEntity.pcCode = project?.XiangMBH;
        
        List<object> contractEntityList = new List<object>();
        var faPGuids = wenj.FaPXXs.Select(item => item.Guid).ToList();
        // Rows are limited to the invoice entries attached to this node, matched by Guid, and
        // grouped by the six contract fields so that each group stands for one contract.
        var contractQuery = DbHelper.DB.Queryable<HeTFaPXX>().Where(item => faPGuids.Contains(item.Guid));
        var contractRows = contractQuery.GroupBy(item => new {item.HetName, item.GongYSh,item.JiaF,item.YiF,item.HetQdrq,item.BiaoDw
        }).ToList();
        foreach (var contractRow in contractRows)
        {
            List<object> fapInfoEntityList = new List<object>();
            var invoiceQuery = DbHelper.DB.Queryable<HeTFaPXX>().Where(item => faPGuids.Contains(item.Guid));
            // Each contract group is queried again to get its individual invoice rows with the
            // same six field values.
            var invoiceRows = invoiceQuery.Where(item => item.HetName == contractRow.HetName && item.GongYSh == contractRow.GongYSh&& item.JiaF == contractRow.JiaF&& item.YiF == contractRow.YiF && item.HetQdrq == contractRow.HetQdrq&& item.BiaoDw == contractRow.BiaoDw).ToList();
            foreach (var item in invoiceRows)
            {
                var fapInfoRow = DbHelper.DB.Queryable<FapInfos>().Where(it => it.ID == item.ID).ToList().FirstOrDefault();
                // With no stored invoice JSON, a single-entry list is built from the row's own
                // columns; otherwise each stored entry keeps its other values but takes this row's
                // invoice code and number.
                if (fapInfoRow.FapInfo == null || string.IsNullOrEmpty(fapInfoRow.FapInfo.ToString()))
                {
                    List<object> fapXXList = new List<object>();
                    fapXXList.Add(new { invoiceCode = item.FaPDM,invoiceNo =item.FaPHM,billTime=item.KaiPRQ,billAmount=item.FaPJE,discountPrice=item.XiaoYM ,deduction=item.Type ,other=item.Title });
                    fapInfoRow.FapInfo= JsonSerializer.Serialize(fapXXList,CMessage.JSO);
                }
                else
                {
                    List<FaPXX> list= JsonSerializer.Deserialize<List<FaPXX>>(fapInfoRow.FapInfo.ToString());
                    foreach(FaPXX fapxx in list)
                    {
                        fapxx.invoiceCode = item.FaPDM;
                        fapxx.invoiceNo = item.FaPHM;
                    }
                    fapInfoRow.FapInfo= JsonSerializer.Serialize(list, CMessage.JSO);
                }
                // The serialized invoice JSON is wrapped in literal double quotes, so it is sent
                // as a quoted string inside the field.
                fapInfoEntityList.Add(new { docId = item.Guid??"", fapInformation = string.Format("\"{0}\"", fapInfoRow.FapInfo) });
            }
            var jsonContract = JsonSerializer.Serialize(contractRow);
            if(!contractEntityList.Contains(contractRow.Guid))
                contractEntityList.Add(new { docId = contractRow.Guid,contractInformation = jsonContract, invoiceInformation = fapInfoEntityList });
        }
        informationEntity.contract = contractEntityList;
        information.Information.Add(informationEntity);
        // The full request body is logged before it is returned.
        gPublic.gLog.WriteLog(ELogType.HetFap, "形成合同发票信息录入参数:"+JsonSerializer.Serialize(information, CMessage.JSO), null);
        return information;
    }

    private void RemoveBiddingNodes(List<CBiddingNode> biddingNodes, string baoJiaName)
    {
        // A snapshot is iterated because the branches below clear or remove entries from the child
        // lists, which can include the list being walked.
        foreach (var child in biddingNodes.ToList())
        {
            // Level 1 nodes whose parent's ID2 is absent from the flat list are skipped, and so is
            // their whole subtree.
            if (child.Level == 1&& _biddingNodesList.Where(item => item.ID4 == child.Parent?.ID2).FirstOrDefault()==null)
            { 
                continue; 
            }
            //确认结构
            if (child.Level == 4)
            {

                // A file whose name contains the given text becomes its parent's only child. For
                // example, siblings [A, B, C] where only B matches become [B]; C is still visited
                // from the snapshot but is no longer attached.
                if (child.Name.Contains(baoJiaName))
                {
                    child.Parent.Children.Clear();
                    child.Parent.Children.Add(child);

                }
                else if (_biddingNodesList.Where(item => item.ID4 == child.Parent.ID2).FirstOrDefault() == null)
                {
                    // When the parent's ID2 is missing from the flat list, the grandparent node is
                    // detached from its own parent.
                    child.Parent.Parent.Parent.Children.Remove(child.Parent.Parent);
                }
                else if (_biddingNodesList.Where(item => item.ID4 == child.Parent.ID4).FirstOrDefault() == null)
                {
                    child.Parent.Parent.Children.Remove(child.Parent);
                }
            }
            else
            {
                // Levels other than 1 and 4 are only containers, so the walk continues into their
                // children.
                RemoveBiddingNodes(child.Children, baoJiaName);
            }

        }
    }
    
    /// <summary>
    /// Runs on each timer tick and queues a heartbeat through AddTask instead of sending it
    /// directly.
    /// </summary>
    private void timerXintiao_Tick(object sender, EventArgs e)
    {
        //发送心跳
        AddTask(false, EMessageType.XinTiao, new Tuple<int>(2));
    }

    protected override void Dispose(bool disposing)
    {
        // Disposes the designer components only on explicit disposal, not from a finalizer.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
