/*
 * Uploads one encrypted file to the server in pieces of 5242880 bytes, and turns per-file byte
 * counts into overall progress, speed and time-left reports. For each piece the upload method
 * first posts a check form: a 32-character reply message means the server already holds that
 * piece, and otherwise the piece is posted through a send-progress handler. Both requests are
 * watched by a sleep-and-poll loop that refreshes progress and checks server time, and during
 * upload it cancels when bytes stop moving. A failed request rewinds the file and repeats the same
 * piece, up to three times in a row. A final request confirms the whole file by its ID and piece
 * count.
 */
using CloudBiddingFileTool.Class.HttpEntitys;
using My.General;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Handlers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CloudBiddingFileTool.Class {
  internal partial class CHttp : IDisposable {
    /// <summary>
    /// 异步分片上传一个文件，成功返回空字符串，否则返回错误信息
    /// </summary>
    private async Task<string> UploadFileNew(CRequest request, CUploadFileParam uploadFileParam, Stopwatch stopwatch) {
      using FileStream fileStream = new(uploadFileParam.filenameGmSSL, FileMode.Open, FileAccess.Read, FileShare.Read);
      // Start of the current piece in the file. A retry rewinds the stream here so the same bytes
      // are read again.
      long file_position = 0;
      long total_size = fileStream.Length;
      // The piece count rounds up, and an empty file still counts as one piece. For 12582912
      // bytes, 12582912 / 5242880 = 2 with 2097152 left over, giving 3 pieces.
      int taskPageCount = total_size == 0 ? 1 : (int)(total_size / 5242880) + (total_size % 5242880 == 0 ? 0 : 1);
      // Bytes of pieces already finished. It grows only after a piece is confirmed, so a retried
      // piece is never counted twice.
      long curre_size = 0;
      // Length of the piece being sent. The send-progress handler uses it to scale its percentage
      // into bytes.
      long curre_size_chunk = 0;
      long total_bytesTransferred = 0;
      int total_progressPercentage = 0;
      int retry_count = 0; //预检查重试计数器
      int retry_count_upload = 0; //分片上传重试计数器
      string uuid = string.Empty;
      string file_featureMD5 = string.Empty;
      // One MD5 per piece, indexed by piece number minus one. The last slot stays null until the
      // last piece is read, and filling it is what builds the feature hash.
      string[] file_HashMD5 = new string[taskPageCount];

      void OnHttpSendProgress(object sender, HttpProgressEventArgs e) {
        // Progress is finished bytes plus the sent share of the current piece. With 5242880
        // finished and a 5242880-byte piece at 50%, this gives 7864320, which is 62% of 12582912.
        total_bytesTransferred = curre_size + (curre_size_chunk * e.ProgressPercentage / 100);
        total_progressPercentage = total_size == 0 ? 100 : (int)(total_bytesTransferred * 100 / total_size);
        uploadFileParam.progressChanged(stopwatch, total_progressPercentage, total_bytesTransferred, total_size);
      };

      // The counter advances only after a piece is found on the server or uploaded. A retry uses
      // continue with i unchanged, so the same piece is read and checked again.
      for (int i = 1; i <= taskPageCount;) {
        using HttpClientHandler httpClientHandler = new();
        using ProgressMessageHandler progress = new(httpClientHandler);
        // A new handler chain is made on each pass. Only the upload client gets the progress
        // handler, so the check request never moves the progress.
        progress.HttpSendProgress += OnHttpSendProgress;

        using MemoryStream memoryStream = new(taskPageCount > 1 ? 5242880 : 0); //每个分片大小为5242880字节=5MB
        // Taken before reading, because filling the piece advances the stream.
        file_position = fileStream.Position;

        //如果文件只有1块就直接传文件分片，不用缓存
        string curre_page_MD5;
        Stream curre_stream;
        if (taskPageCount > 1) {
          int readCount; //一次最大读取81,920 bytes
          byte[] buffer = new byte[81920];
          int chunkCount = 0; //记录分片传输字节长度
          // Reads stop when the piece holds 5242880 bytes or a read comes back shorter than the
          // buffer, as happens at the end of the file.
          do {
            // A piece takes 64 full reads of 81920 bytes. After the 64th read the remaining count
            // is 0, so the loop stops without reading into the next piece.
            readCount = 5242880 - chunkCount;
            if (readCount == 0) { break; } //分片已读满
            readCount = await fileStream.ReadAsync(buffer, 0, readCount > buffer.Length ? buffer.Length : readCount); //bytes read stored in readCount
            if (readCount == 0) { break; } //解决文件长度为5242880倍数的情况，避免向后续写入0字节
            await memoryStream.WriteAsync(buffer, 0, readCount); //input stream has been copy to a memory Immediately
            chunkCount += readCount;
          } while (readCount == buffer.Length);
          // Hashing reads the memory stream to its end, so it is rewound before and after. Without
          // the second rewind, the upload would find nothing left to send.
          memoryStream.Position = 0;
          curre_page_MD5 = CPublic.HashMD5String(memoryStream);
          memoryStream.Position = 0;
          curre_stream = memoryStream;
          buffer = null; //释放字节数组
        } else {
          // With one piece, the piece is the whole file. The whole-file MD5 from the parameters
          // serves as the piece MD5, and no copy is made.
          curre_page_MD5 = uploadFileParam.fileGmSSLMD5;
          curre_stream = fileStream;
        }
        // This is the memory stream's length for a copied piece, or the full file length for a
        // single piece.
        curre_size_chunk = curre_stream.Length;

        //v2.0.16.32 增加分片包MD5，fileGmSSLMD5是完整文件MD5，而不是分片包MD5
        if (i < taskPageCount) {
          file_HashMD5[i - 1] = curre_page_MD5;
        } else {
          // On the last piece the slot is null at first, so the feature hash is built on the first
          // pass. A retry of the same piece finds the same MD5 and keeps the existing feature
          // hash.
          if (file_HashMD5[i - 1] != curre_page_MD5) {
            file_HashMD5[i - 1] = curre_page_MD5;
            StringBuilder sb = new(1024); //创建一个StringBuilder对象来拼接字符串
            // Joins every piece MD5 with a fixed separator and its piece number, so the hash below
            // covers both the order and the content of the pieces.
            for (int j = 0; j < file_HashMD5.Length; j++) {
              sb.Append(file_HashMD5[j]);
              sb.Append("分片最后时刻第");
              sb.Append(j + 1);
              sb.Append("Hash行统计");
            }
            //2024.10.09.13 v2.0.17.115 ①通过文件特征MD5，与保存文件ID，记录文件ID ②采用MD5求交计算逻辑
            string fieldsMD5 = CPublic.HashMD5String(string.Format("{0}{1}{2}{3}{4}{5}{6}", uploadFileParam.filenameID, uploadFileParam.filename, uploadFileParam.fileMD5, uploadFileParam.fileGmSSLMD5, total_size, uploadFileParam.saveFileID, uploadFileParam.gysId)); //UploadFileMD5
            string piecesMD5 = CPublic.HashMD5String(sb.ToString());
            // The feature value joins the hash of the file's descriptive fields with the hash of
            // its piece list. It stays empty in the forms of all earlier pieces.
            file_featureMD5 = fieldsMD5 + piecesMD5;
          }
        }

        //上传前检查分片是否已存在
        using HttpClient client = MakeHttpClient(null, out uuid, false);
        using MultipartFormDataContent content_check = MakeUploadFormData(uploadFileParam, curre_page_MD5, i, taskPageCount, 5242880, curre_size_chunk, total_size, file_featureMD5);
        using Task<HttpResponseMessage> checkTask = client.PostAsync(uploadFileParam.requestCheckUri, content_check, uploadFileParam.cancellationToken);
        int taskProgressCountA = 0;
        int taskProgressCountB = -1;
        // Blocks this thread with 36 ms sleeps until the request ends, instead of awaiting it.
        while (!checkTask.IsCompleted) {
          Thread.Sleep(36); //每秒钟刷新获取28次进度，并不意味着每秒钟读取28次进度，在上传任务少时，读取速度比较快，可通过超短路径解决，上传大量任务时只能等待
          // Every 38 sleeps, about 1.4 seconds, progress is reported again so the display keeps
          // refreshing while the request waits.
          taskProgressCountA = (taskProgressCountA + 1) % 38;
          if (taskProgressCountA == 0) {
            uploadFileParam.progressChanged(stopwatch, total_progressPercentage, total_bytesTransferred, total_size);
          }
          // Counter B starts at -1, so the first tick checks server time at once and then every
          // 866 ticks, about 31 seconds. A server time more than 88 seconds past JBTime posts and
          // shows the error, then cancels the request's token source.
          taskProgressCountB = (taskProgressCountB + 1) % 866;
          if (taskProgressCountB == 0) {
            if (GetServerDateTime() > uploadFileParam.JBTime.AddSeconds(88)) {
              string timeoutMessage = string.Format("当前系统时间已超范围，无法{0}文件！\r\n请立即退出程序，检查手动修改后的系统时间。", request.FileUploadProgressMessage);
              _ = PostErrorMessageAsync(new CRequest { MessageData = timeoutMessage });
              _ = MessageBox.Show(timeoutMessage);
              request.CancellationTokenSource.Cancel();
            }
          }
        }
        if (checkTask.IsFaulted) {
          if (++retry_count <= 3) {
            // Rewinding makes the next pass read the same piece again.
            fileStream.Position = file_position;
            // Waits twice for 800 ms before retrying, refreshing progress each time.
            for (int j = 0; j < 2; j++) {
              Thread.Sleep(800);
              uploadFileParam.progressChanged(stopwatch, total_progressPercentage, total_bytesTransferred, total_size);
            }
            string errors = string.Empty;
            // Joins the message of the exception and of each inner exception for the log.
            for (Exception? ex = checkTask.Exception; ex != null; ex = ex.InnerException) { errors += ex.Message; }
            _log.WriteLog(ELogType.Retry, $"Retry Pre_check {retry_count}/3\r\n{errors}");
            continue;
          } else {
            // The fourth failure in a row throws the faulted task's AggregateException to the
            // caller.
            throw checkTask.Exception!;
          }
        } else if (checkTask.IsCanceled) {
          return "用户已取消操作！";
        } else {
          // Any successful check resets the count, so the next failure starts again from one.
          retry_count = 0;
        }
        string checkReply = await checkTask.Result.Content.ReadAsStringAsync();
        // The reply is decoded with the uuid from the client that sent the request.
        Msg? checkMsg = JsonSerializer.Deserialize<Msg>(DecodeHttpResultJson(request, checkReply, uuid));
        if (checkMsg!.code != 200) { return checkMsg.msg; }
        // A 32-character message means the server already holds this piece. That value becomes the
        // file ID, and the piece is counted as done without sending it.
        if (!string.IsNullOrEmpty(checkMsg.msg) && checkMsg.msg.Length == 32) {
          //分片已存在，直接记为完成
          uploadFileParam.filenameID = checkMsg.msg;
          total_bytesTransferred = curre_size + curre_size_chunk;
          total_progressPercentage = total_size == 0 ? 100 : (int)(total_bytesTransferred * 100 / total_size);
          uploadFileParam.progressChanged(stopwatch, total_progressPercentage, total_bytesTransferred, total_size);
          _log.WriteLog(ELogType.Progress, $"{i}/{taskPageCount} PartFile finished【{uploadFileParam.filenameID}】{curre_page_MD5}");
          curre_size += curre_size_chunk;
          i++;
          continue;
        }
        //---------------------------------公有云分片上传前台代码-----------------------------------
        using HttpClient client2 = MakeHttpClient(progress, out uuid, true);
        using MultipartFormDataContent content = MakeUploadFormData(uploadFileParam, curre_page_MD5, i, taskPageCount, 5242880, curre_size_chunk, total_size, file_featureMD5);
        // The piece data is added only to the upload form, not to the check form.
        // A single piece is sent from a file stream of its own: disposing the form closes the
        // stream it holds, and the shared one must stay open for a retry.
        content.Add(new StreamContent(taskPageCount > 1 ? curre_stream : new FileStream(uploadFileParam.filenameGmSSL, FileMode.Open, FileAccess.Read, FileShare.Read)), "file", uploadFileParam.filename);
        using Task<HttpResponseMessage> uploadTask = client2.PostAsync(uploadFileParam.requestUri, content, uploadFileParam.cancellationToken);
        taskProgressCountA = 0;
        taskProgressCountB = -1;
        // Last sampled byte count and the number of samples in a row without change, used to
        // detect a stalled upload.
        long total_bytesTransferred_last = 0;
        int total_bytesTransferred_count = 0;
        while (!uploadTask.IsCompleted) {
          Thread.Sleep(36); //每秒钟刷新获取28次进度，并不意味着每秒钟读取28次进度，在上传任务少时，读取速度比较快，可通过超短路径解决，上传大量任务时只能等待
          taskProgressCountA = (taskProgressCountA + 1) % 38;
          if (taskProgressCountA == 0) {
            // A sample with no change counts toward a stall. More than 66 in a row, about 92
            // seconds, cancels the request's token source, and any change resets the count.
            if (total_bytesTransferred_last == total_bytesTransferred) {
              uploadFileParam.progressChanged(stopwatch, total_progressPercentage, total_bytesTransferred, total_size);
              if (++total_bytesTransferred_count > 66) {
                total_bytesTransferred_count = 0;
                request.CancellationTokenSource.Cancel();
              }
            } else {
              total_bytesTransferred_last = total_bytesTransferred;
              total_bytesTransferred_count = 0;
            }
          }
          taskProgressCountB = (taskProgressCountB + 1) % 866;
          if (taskProgressCountB == 0) {
            if (GetServerDateTime() > uploadFileParam.JBTime.AddSeconds(88)) {
              string timeoutMessage = string.Format("当前系统时间已超范围，无法{0}文件！\r\n请立即退出程序，检查手动修改后的系统时间。", request.FileUploadProgressMessage);
              _ = PostErrorMessageAsync(new CRequest { MessageData = timeoutMessage });
              _ = MessageBox.Show(timeoutMessage);
              request.CancellationTokenSource.Cancel();
            }
          }
        }
        if (uploadTask.IsFaulted) {
          if (++retry_count_upload <= 3) {
            // An upload failure also returns to the top of the loop, so the piece is read and
            // checked again before the next upload attempt.
            fileStream.Position = file_position;
            for (int j = 0; j < 2; j++) {
              Thread.Sleep(800);
              uploadFileParam.progressChanged(stopwatch, total_progressPercentage, total_bytesTransferred, total_size);
            }
            string errors = string.Empty;
            for (Exception? ex = uploadTask.Exception; ex != null; ex = ex.InnerException) { errors += ex.Message; }
            _log.WriteLog(ELogType.Retry, $"Retry proload {retry_count_upload}/3\r\n{errors}");
            continue;
          } else {
            throw uploadTask.Exception!;
          }
        } else if (uploadTask.IsCanceled) {
          return "用户已取消操作！";
        } else {
          retry_count_upload = 0;
        }
        string uploadReply = await uploadTask.Result.Content.ReadAsStringAsync();
        // The response is disposed once its body has been read.
        uploadTask.Result.Dispose();
        Msg? uploadMsg = JsonSerializer.Deserialize<Msg>(DecodeHttpResultJson(request, uploadReply, uuid));
        if (uploadMsg!.code != 200) { return uploadMsg.msg; }
        //-------------------------分片上传记录------------------
        _log.WriteLog(ELogType.Progress, $"{i}/{taskPageCount} PartFile upload succeed【{uploadFileParam.filenameID}】{curre_page_MD5}");
        // Finished bytes advance by this piece's length only after a 200 reply.
        curre_size += curre_size_chunk;
        i++;
      }
      //尝试上传完毕，做上传检查，检查文件大小等
      Msg? checkFileMsg = JsonSerializer.Deserialize<Msg>(await PostAsync(request, _URIServerConfig.UploadCheckFileURI, new { FidMD5 = uploadFileParam.filenameID, ChunkNum = taskPageCount }));
      if (checkFileMsg!.code != 200) { return string.Format("FID【{0}】文件主动转换MD5记录失败！原因：{1}", uploadFileParam.filenameID, checkFileMsg.msg); }
      _log.WriteLog(ELogType.Log, string.Format("{0}文件上传成功，存储编码：FID【{1}】", request.FileUploadProgressMessage, uploadFileParam.filenameID));
      // An empty string is the success result, and any other return is an error message.
      return string.Empty;
    }

    /// <summary>
    /// 文件加密及上传进度汇报，计算总进度、速度与剩余时间
    /// </summary>
    private sealed class FileProgressReporter {
      /// <summary>
      /// Selects which pair of running totals is used: the gmssl pair when true, otherwise
      /// curre_size and total_size.
      /// </summary>
      public bool progress_isUpload;
      /// <summary>
      /// Bytes of files already finished in this phase, added to each incoming per-file count.
      /// </summary>
      public long curre_size_gmssl;
      public long total_size_gmssl;
      public long curre_size;
      public long total_size;
      /// <summary>
      /// Time and overall byte count of the last speed sample, used to measure the next one.
      /// </summary>
      public long last_time;
      public long last_len;
      public string progress_filename = string.Empty;
      public string progress_message = string.Empty;
      public CRequest request = null!;
      /// <summary>
      /// Receives each report; when it is null, reports are dropped.
      /// </summary>
      public Action<CTaskData>? taskProgressChanged;
      public CancellationToken cancellationToken;

      /// <summary>
      /// len and total describe one file. When len equals total, that file's size is added to the
      /// running total after it has been counted, so the next file starts from there. The incoming
      /// percent is replaced by one computed over all files.
      /// </summary>
      public bool ReportProgress(Stopwatch sw, int percent, long len, long total) {
        bool isFinished = len == total;
        if (progress_isUpload) {
          len += curre_size_gmssl;
          if (isFinished) { curre_size_gmssl += total; }
          total = total_size_gmssl;
        } else {
          len += curre_size;
          if (isFinished) { curre_size += total; }
          total = total_size;
        }
        // Clamped so the percent never passes 100.
        if (len > total) { len = total; }
        percent = total == 0 ? 100 : (int)(len * 100 / total);
        long speed = -1;
        long timeLeft = -1;
        long elapsed = sw.ElapsedMilliseconds - last_time;
        // Speed is measured only once at least a second has passed. For example, 3145728 more
        // bytes over 1500 ms gives 2097152 bytes per second, and time left is the remaining bytes
        // divided by that, in whole seconds.
        if (elapsed >= 1000) {
          long increase = len - last_len;
          speed = increase > 0 ? (long)(increase * 1000d / elapsed) : 0;
          // A zero speed leaves time left at -1, which shows as empty text.
          if (speed > 0) { timeLeft = (total - len) / speed; }
          last_time = sw.ElapsedMilliseconds;
          last_len = len;
        }
        // Reports go out only when a speed sample was taken or at 100%, so listeners get about one
        // update a second plus completion.
        if (speed != -1 || percent == 100) {
          string speedText = speed == -1 ? string.Empty : string.Format("{0}", CPublic.GetSizeString(speed));
          // Time left is shown as hours:minutes:seconds without padding, so 3725 seconds reads
          // 1:2:5.
          string timeLeftText = timeLeft == -1 ? string.Empty : string.Format("{0}:{1}:{2}", timeLeft / 3600, timeLeft % 3600 / 60, timeLeft % 60);
          taskProgressChanged?.Invoke(new CTaskData() {
            Request = request,
            Status = 1,
            Data = new CProgressFile() {
              FileName = progress_filename,
              Percent = percent,
              Length = len,
              Total = total,
              Message = progress_message,
              UploadStatus = progress_isUpload ? EUploadStatus.Uploading : EUploadStatus.UploadGmssl,
              TimeLeft = timeLeftText,
              Speed = speedText
            }
          });
        }
        // Returns false once cancellation is requested, telling the caller to stop.
        return !cancellationToken.IsCancellationRequested;
      }
    }
  }
}
