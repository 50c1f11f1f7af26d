using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using CloudBiddingFileTool;
using CloudBiddingFileTool.Class;
using My.General;
using Xunit;

namespace CloudBiddingFileTool.Tests
{
    /// <summary>
    /// The upload job (J22) as frmMain queues it: gTask.Add(FileUploadRequest, CFileUploadTaskParam)
    /// → CHttp.FileUpload → SM4 with the file key → UploadFileNew in 5 MB chunks against the server
    /// replacement; progress and completion come back through CTask's callbacks.
    /// </summary>
    [Collection("Server")]
    public sealed class UploadTests : IDisposable
    {
        const int Chunk = 5242880;
        readonly ServerFixture _server;
        readonly string _dir = Path.Combine(Path.GetTempPath(), "cbft-upload-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly byte[] _key;

        public UploadTests(ServerFixture server)
        {
            _server = server;
            Directory.CreateDirectory(_dir + "Files" + Path.DirectorySeparatorChar + "GM");
            _key = Encoding.UTF8.GetBytes(gPublic.gFileKey);
            gPublic.gCompany = new CProvider { ID = UploadSeed.CompanyID, Name = UploadSeed.CompanyName };
            gPublic.gTask.Http.SetCompanyInfo(UploadSeed.CompanyID, UploadSeed.CompanyName);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        /// <summary>Writes a source file into the cache folder under its MD5, as FileCacheSave does.</summary>
        CSaveFileMd5 CacheFile(byte[] content, string name)
        {
            string tmp = _dir + name;
            File.WriteAllBytes(tmp, content);
            string md5 = CPublic.HashFileMD5String(tmp);
            File.Copy(tmp, _dir + "Files" + Path.DirectorySeparatorChar + md5, true);
            return new CSaveFileMd5 { FileName = tmp, MD5 = md5, MD5_GmSSL = string.Empty, Ext = Path.GetExtension(name) };
        }

        CFileUploadTaskParam MakeParam(params CSaveFileMd5[] files)
        {
            var saveFile = new CSaveFile
            {
                ID = UploadSeed.SaveFileID,
                BaoID_Selected = UploadSeed.BaoID,
                Name = "upload-test",
                FilesContent = new List<CSaveFileContent>
                {
                    new CSaveFileContent { ID = UploadSeed.ContentID, XQID = UploadSeed.ContentXQID, Name = "content", FilesMD5 = files.ToList() }
                }
            };
            return new CFileUploadTaskParam
            {
                SaveFiles = new List<CSaveFile> { saveFile },
                SaveFile = saveFile,
                FilesSavePath = _dir + "Files" + Path.DirectorySeparatorChar,
                FilesGMPath = _dir + "Files" + Path.DirectorySeparatorChar + "GM" + Path.DirectorySeparatorChar,
                MYMM = _key,
                BidderID = UploadSeed.BidderID,
                JBTime = DateTime.Now.AddDays(1),
            };
        }

        /// <summary>Queues the upload as frmMain does and waits for its completion.</summary>
        static (int id, Task<Tuple<int, object>> done, List<CProgressFile> progress) Queue(CFileUploadTaskParam param, Action<int, CProgressFile> onProgress = null)
        {
            var done = new TaskCompletionSource<Tuple<int, object>>();
            var progress = new List<CProgressFile>();
            int id = 0;
            id = gPublic.gTask.Add(true, EMessageType.FileUploadRequest, param,
                (rid, type, status, data) => { if (data is CProgressFile p) { lock (progress) progress.Add(p); onProgress?.Invoke(rid, p); } },
                (rid, type, status, data) => done.TrySetResult(Tuple.Create(status, data)));
            return (id, done.Task, progress);
        }

        static Tuple<int, object> Wait(Task<Tuple<int, object>> done)
        {
            return ServerFixture.Await(done, 180, "upload did not complete");
        }

        /// <summary>The server replacement's whole copy of a file: files/&lt;encrypted MD5&gt;.</summary>
        string ServerCopy(string md5) => Path.Combine(_server.DataDir, "files", md5);

        static byte[] RandomBytes(int length, int seed)
        {
            var b = new byte[length];
            new Random(seed).NextBytes(b);
            return b;
        }

        [Fact]
        public void TwoChunkFileReachesServerWholeAndDecryptsWithFileKey()
        {
            byte[] original = RandomBytes(Chunk + 700_000, 1);
            var file = CacheFile(original, "two-chunks.pdf");
            var param = MakeParam(file);

            var (_, done, progress) = Queue(param);
            var result = Wait(done);

            Assert.True(result.Item1 == 1, result.Item2 as string);
            Assert.Equal("upload-test", result.Item2);
            Assert.Equal(32, file.MD5_GmSSL.Length);
            lock (progress)
            {
                Assert.Contains(progress, p => p.UploadStatus == EUploadStatus.UploadGmssl);
                Assert.Contains(progress, p => p.UploadStatus == EUploadStatus.Uploading && p.Percent == 100);
            }
            string stored = ServerCopy(file.MD5_GmSSL);
            Assert.Equal(file.MD5_GmSSL, CPublic.HashFileMD5String(stored));
            Assert.Equal(2, Directory.GetFiles(Path.Combine(_server.DataDir, "chunks", file.MD5_GmSSL)).Length);
            string plain = _dir + "decrypted";
            var dec = ServerFixture.Await(CGmSSLAsync.DecryptAsync(stored, plain, _key, null), 60, "decryption did not finish");
            Assert.Equal(string.Empty, dec.Error);
            Assert.Equal(original, File.ReadAllBytes(plain));
        }

        [Fact]
        public void ChunkTheServerHoldsIsNotSentAgain()
        {
            byte[] original = RandomBytes(Chunk + 300_000, 2);
            var first = CacheFile(original, "again.pdf");
            Assert.Equal(1, Wait(Queue(MakeParam(first)).done).Item1);
            // The server keeps chunks under chunks/<encrypted MD5>/<number>; a chunk sent again is rewritten.
            var chunks = Directory.GetFiles(Path.Combine(_server.DataDir, "chunks", first.MD5_GmSSL));
            Assert.Equal(2, chunks.Length);
            var written = chunks.ToDictionary(f => f, f => File.GetLastWriteTimeUtc(f));
            System.Threading.Thread.Sleep(50);

            // The same file again (as after a stop and retry): every chunk is answered as already held.
            var again = CacheFile(original, "again.pdf");
            var result = Wait(Queue(MakeParam(again)).done);

            Assert.True(result.Item1 == 1, result.Item2 as string);
            Assert.Equal(first.MD5_GmSSL, again.MD5_GmSSL);
            Assert.All(written, w => Assert.Equal(w.Value, File.GetLastWriteTimeUtc(w.Key)));
        }

        [Fact]
        public void StopCancelsRunningUpload()
        {
            var file = CacheFile(RandomBytes(8 * Chunk, 4), "large.pdf");
            int cancelled = 0;
            var (_, done, _) = Queue(MakeParam(file), (rid, p) =>
            {
                if (System.Threading.Interlocked.Exchange(ref cancelled, 1) == 0)
                    gPublic.gTask.CancelTaskAsync(rid);
            });
            var result = Wait(done);

            Assert.Equal(1, cancelled);
            Assert.Equal(0, result.Item1);
            Assert.Contains("取消", (string)result.Item2); // cancelled, not failed
        }

        /// <summary>
        /// A stop that the queue takes in the same pass as an older task's completion still reaches
        /// the running upload: the walk goes on past the finished task.
        /// </summary>
        [Fact]
        public void StopCancelsRunningUploadWhileAnotherTaskFinishes()
        {
            var file = CacheFile(RandomBytes(300_000, 6), "stopped.pdf");
            var done = new TaskCompletionSource<Tuple<int, object>>();
            object longQueue = typeof(CTask).GetField("_messageRequestsLong", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gPublic.gTask);
            // While the test holds the long queue, the queue's loop waits in its start step, so the
            // older task (an upload without data, finished at once) and the upload start in one pass
            // and the stop is taken in the next, with the finished task first in the walk.
            lock (longQueue)
            {
                gPublic.gTask.Add(true, EMessageType.FileUploadRequest, null, null, null);
                System.Threading.Thread.Sleep(500);
                int id = gPublic.gTask.Add(false, EMessageType.FileUploadRequest, MakeParam(file), null,
                    (rid, type, status, data) => done.TrySetResult(Tuple.Create(status, data)));
                gPublic.gTask.CancelTaskAsync(id);
            }
            var result = Wait(done.Task);

            Assert.Equal(0, result.Item1);
            Assert.Contains("取消", (string)result.Item2);
        }

        /// <summary>The company's count of running uploads on the server (getWordExportNew xcnum ±1).</summary>
        int UploadsRunning()
        {
            string file = Path.Combine(_server.DataDir, "state.json");
            if (!File.Exists(file)) return 0;
            var state = System.Text.Json.JsonDocument.Parse(File.ReadAllText(file)).RootElement;
            return state.TryGetProperty("uploadCounter", out var map) && map.TryGetProperty(UploadSeed.CompanyID, out var n) ? n.GetInt32() : 0;
        }

        [Fact]
        public void RefusedContractInfoFailsTheUploadAndEndsItsRunningCount()
        {
            var param = MakeParam(CacheFile(RandomBytes(1000, 7), "contract.pdf"));
            param.HeTFaPxxs = new HeTFaPInformation(); // no contract: the server refuses the list
            int before = UploadsRunning();

            var result = Wait(Queue(param).done);

            Assert.Equal(0, result.Item1);
            Assert.Contains("没有合同信息", (string)result.Item2);
            Assert.Equal(before, UploadsRunning());
        }

        [Fact]
        public void OnePieceFileIsSentAgainAfterItsUploadFaulted()
        {
            var file = CacheFile(RandomBytes(300_000, 8), "retry.pdf");
            var sent = new List<int>();
            // Every request is answered as done, except the first upload of the piece, which gets no HTTP reply.
            using var server = new HttpJobsTests.Answering(path =>
            {
                if (path == "/tender") sent.Add(sent.Count);
                return path == "/tender" && sent.Count == 1 ? Encoding.ASCII.GetBytes("no reply\r\n\r\n")
                    : HttpJobsTests.Answering.Reply(Encoding.UTF8.GetBytes("{\"code\":200,\"msg\":\"ok\",\"data\":null}"), "Content-Type: application/json");
            });
            var http = ServerFixture.HttpWith(ref gPublic.gHttpServerUri, server.Root);
            http.SetCompanyInfo(UploadSeed.CompanyID, UploadSeed.CompanyName);
            var task = new CTask(http, gPublic.gLog, new CMailConfig(gPublic.gMailConfig));
            var done = new TaskCompletionSource<Tuple<int, object>>();
            task.Add(true, EMessageType.FileUploadRequest, MakeParam(file), null, (rid, type, status, data) => done.TrySetResult(Tuple.Create(status, data)));
            var result = Wait(done.Task);
            task.Dispose();

            Assert.True(result.Item1 == 1, result.Item2 as string);
            Assert.Equal(2, sent.Count); // sent again after the fault
        }

        [Fact]
        public void Sm4RoundTripWithFileKey()
        {
            byte[] original = RandomBytes(100_003, 5);
            File.WriteAllBytes(_dir + "plain", original);
            var enc = ServerFixture.Await(CGmSSLAsync.EncryptAsync(_dir + "plain", _dir + "enc", _key, null), 60, "encryption did not finish");

            Assert.Equal(string.Empty, enc.Error);
            Assert.Equal(CPublic.HashFileMD5String(_dir + "plain"), enc.SrcMD5);
            Assert.Equal(CPublic.HashFileMD5String(_dir + "enc"), enc.DstMD5);
            Assert.Equal(100_016L, new FileInfo(_dir + "enc").Length);
            Assert.NotEqual(original.Take(64), File.ReadAllBytes(_dir + "enc").Take(64));
            var dec = ServerFixture.Await(CGmSSLAsync.DecryptAsync(_dir + "enc", _dir + "dec", _key, null), 60, "decryption did not finish");
            Assert.Equal(string.Empty, dec.Error);
            Assert.Equal(original, File.ReadAllBytes(_dir + "dec"));
        }
    }

    /// <summary>
    /// A bid file of the server replacement's sample seed whose round is still open (WJ0001, round
    /// L0012, slot NR000101), and the supplier that uploads it.
    /// </summary>
    static class UploadSeed
    {
        public const string CompanyID = "91110000MA00000000";
        public const string CompanyName = "示例建设工程有限公司";
        /// <summary>A leaf ID of the bid tree: part ID, then file type.</summary>
        public const string SaveFileID = "WJ0001,1";
        public const string BaoID = "P001-BD01-B01";
        public const string ContentID = "NR000101";
        public const string ContentXQID = "XQ000101";
        public const string BidderID = "upload-test-bidder";
    }
}
