/*
 * Tracks upload progress per request ID from web request progress events, keeping _progressFileDic
 * in step with the uploads listed in _uploadSaveFileDic.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CloudBiddingFileTool.Class;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.Windows.Forms;

namespace CloudBiddingFileTool
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class frmMain : Form
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Web_Request_Progress_Changed(int requestID, EMessageType messageType, int status, object data)
        {
            // 上传
            if (messageType == EMessageType.FileUploadRequest)
            {              
                // Updates are serialized by locking _progressFileDic itself.
                lock (_progressFileDic)
                {
                    // A request ID still in _uploadSaveFileDic gets its latest progress, and data
                    // that is not a CProgressFile is stored as null. Otherwise the entry is
                    // dropped, and Remove does nothing if the ID is absent.
                    if (_uploadSaveFileDic.TryGetValue(requestID, out var file))
                        _progressFileDic[requestID] = data as CProgressFile;
                    else
                        // 删除
                        _progressFileDic.Remove(requestID);
                }
            }
        }
    }
}
