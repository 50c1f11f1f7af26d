/*
 * Writes numbered, timestamped log lines to a file under the application's settings folder,
 * optionally encrypting each line, and forwards error entries to the server. The constructor sets
 * up the underlying My.General.CLog writer and derives the encryption key from the application
 * GUID. WriteLog builds each line from a counter, the time, a type tag and the message. Dispose
 * releases the writer; WriteLog must not be called afterwards because _log is then null.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using My.Cryptography;
using My.Protocol;

namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// ログ・クラス
    /// </summary>
    internal partial class CLog : IDisposable
    {
        /// <summary>
        /// ログインスタンス
        /// </summary>
        private My.General.CLog? _log;

        /// <summary>
        /// ログライン番号
        /// </summary>
        private int _line_num;

        /// <summary>
        /// ログ暗号化キー（null 暗号化なし）
        /// </summary>
        private byte[]? _log_mm;

        /// <summary>
        /// 重複する呼び出しを検出するには
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CLog()
        {
            // ログ
            _log = new My.General.CLog($@"{My.General.CPublic.GetAppPath()}CloudBiddingFileToolSetting{Path.DirectorySeparatorChar}", true)
            {
                LogMode = My.General.CLog.ELogMode.FILE | My.General.CLog.ELogMode.WRITE,
                LogFileBaseName = "log",
                LogFileExt = ".log",
                LogHoldDay = 28,
                ExceedSize = 10 * 1024 * 1024
            };

            // 暗号化キー
            string? appGuid = My.General.CPublic.GetAppGuid();
            // Without a GUID, _log_mm stays null and lines are written as plain text.
            if (!string.IsNullOrEmpty(appGuid))
            {
                byte[] mm = CCalc.AsciiToByte(appGuid.Replace("-", ""));
                // The key is kept only if the conversion gives exactly 16 bytes; any other length
                // also leaves logging unencrypted.
                if (mm.Length == 16)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        // Each byte is raised by its position plus one and wraps through the byte
                        // cast: 0xFF at index 1 becomes 0x01 (255 + 2 = 257, minus 256).
                        mm[i] = (byte)(mm[i] + (i + 1));
                    }
                    _log_mm = mm;
                }
            }
        }

        #region IDisposable

        /// <summary>
        /// リソースを破棄する
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// リソースを破棄する
        /// </summary>
        /// <param name="disposing">マネージド オブジェクトを破棄するかどうか</param>
        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes every Dispose call after the first do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects)
                    if (_log != null)
                    {
                        _log.Dispose();
                        _log = null;
                    }
                }

                disposedValue = true;
            }
        }

        #endregion IDisposable

        /// <summary>
        /// ログファイルの出力
        /// </summary>
        /// <param name="logType">テキストのタイプ</param>
        /// <param name="message">出力するログメッセージ</param>
        /// <param name="messageSource">メッセージソース</param>
        public void WriteLog(ELogType logType, string? message, string? messageSource = null)
        {
            // メッセージがありません
            if (message == null)
            {
                // A null message is dropped: nothing is written and nothing is sent to the server.
                return;
            }

            string type;
            switch (logType)
            {
                case ELogType.Start:
                    type = "【Start】";
                    break;
                case ELogType.Stop:
                    type = "【Stop】";
                    break;
                case ELogType.Log:
                    type = "【Log】";
                    break;
                case ELogType.Warning:
                    type = "【Warning】";
                    break;
                case ELogType.Error:
                    type = "【Error】";
                    break;
                case ELogType.HtmlMessage:
                    type = "【HTML】";
                    break;
                case ELogType.CSharpMessage:
                    type = "【C#】";
                    break;
                case ELogType.ServerMessage:
                    type = "【Server】";
                    break;
                case ELogType.Progress:
                    type = "【Progress】";
                    break;
                case ELogType.ComputerID:
                    type = "【ID】";
                    break;
                case ELogType.Retry:
                    type = "【再試行処理】";
                    break;
                case ELogType.ModifyNode:
                    type = "【ノードの修正】";
                    break;
                case ELogType.HetFap:
                    type = "【HET-FAP-WASM】";
                    break;
                // Any type without its own tag is labelled 【Log】.
                default:
                    type = "【Log】";
                    break;
            }

            string number;
            // The counter is incremented under a lock on the writer, so concurrent callers each
            // get a distinct number; the third call gives the prefix "(3) ".
            lock (_log!)
            {
                _line_num += 1;
                number = $"({_line_num}) ";
            }

            string log;
            if (messageSource == null)
            {
                log = number + DateTime.Now.ToString("yyyy/MM/dd [ddd] HH:mm:ss.fff ") + type + message;
            }
            else
            {
                // With a source, the line reads number, time, type tag, then the source, a
                // full-width colon and the message.
                log = number + DateTime.Now.ToString("yyyy/MM/dd [ddd] HH:mm:ss.fff ") + type + messageSource + "： " + message;
            }
            // The unencrypted text is kept so that the copy sent to the server stays readable.
            string plainLog = log;

            // ログファイルに書き込む
            if (_log_mm != null)
            {
                // Base64 turns the encrypted bytes into text without line breaks, so each entry
                // stays on one line in the file.
                log = Convert.ToBase64String(CTEA.EncryptAll(Encoding.UTF8.GetBytes(log), _log_mm));
            }
            _log.WriteLine(log);

            // エラーログをサーバーへ送信する
            if (logType == ELogType.Error)
            {
                // Only Error entries are sent. The ?. skips sending when gTask is null, and the
                // call is not awaited, so WriteLog returns without waiting for the server.
                gPublic.gTask?.Http.PostErrorMessageAsync(new CRequest() { MessageData = plainLog });
            }
        }
    }
}
