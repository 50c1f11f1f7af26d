/*
 * Reports a change in the running-upload count to the server and returns its reply.
 * RequestXianChShAsync passes the request, the company ID from gPublic and the signed count to
 * PostAsync, parses the returned JSON as MsgData and logs it. Any exception is logged and null is
 * returned instead.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Unicode;
using System.Security.Cryptography;
using System.Threading.Tasks;
using CloudBiddingFileTool.Class.HttpEntitys;

namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// Http通信は時間がかかるので非同期実行 Async
    /// </summary>
    internal partial class CHttp : IDisposable
    {
        /// <summary>
        /// 会社IDと実行中アップロード数の増減を添えてリクエストを送信し、応答メッセージを取得する
        /// </summary>
        /// <param name="request">リクエスト</param>
        /// <param name="xcnum">実行中アップロード数の増減（開始時 1、終了時 -1）</param>
        /// <returns>応答メッセージ（失敗時は null）</returns>
        public async Task<MsgData> RequestXianChShAsync(CRequest request, int xcnum)
        {
            MsgData msgData = null;
            try
            {
                string json = await PostAsync(request, UriServerConfig.XianChShURI, new { companyId = gPublic.gCompany.ID, xcnum = xcnum });
                msgData = JsonSerializer.Deserialize<MsgData>(json);
                // The reply is logged only after it parses, so a malformed reply leaves only the
                // exception message in the log.
                _log.WriteLog(ELogType.Log, string.Format("デスク番号：{0}、応答：{1}", xcnum, json));
            }
            catch (Exception ex)
            {
                _log.WriteLog(ELogType.Log, "送信エラー：" + ex.Message);
            }
            return msgData;
        }
    }
}
