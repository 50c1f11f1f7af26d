using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CloudBiddingFileTool;
using CloudBiddingFileTool.Class;
using Xunit;

// The program keeps its state in static fields (gPublic), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloudBiddingFileTool.Tests
{
    /// <summary>
    /// Starts the server replacement on free loopback ports with a fresh copy of the sample seed,
    /// and sets the program's settings as Program.Main does: the six resource strings through
    /// gPublic.MakeResources, then the server roots and the mail setting pointed at this server.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public CloudBiddingServer.ServerHost Host { get; }
        public string DataDir { get; }
        public int SmtpPort { get; }

        public ServerFixture()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "cbft-server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            CloudBiddingServer.ServerHost.CopySeed(DataDir);
            SmtpPort = FreePort();
            Host = CloudBiddingServer.ServerHost.Start(DataDir, FreePort(), SmtpPort);

            var list = StartTests.ResourceStrings();
            Assert.True(gPublic.MakeResources(list));
            gPublic.gFileKey = list[0];
            gPublic.gHttpRequestRSAPublicKey = list[1];
            gPublic.gHttpServerUri = Host.BaseUri;
            gPublic.gHttpServerTYCUri = Host.BaseUri + "/tyc";
            gPublic.gHttpServerJGHFPUri = Host.BaseUri + "/fp";
            var mail = list[4].Split('/');
            mail[1] = SmtpPort.ToString();
            gPublic.gMailConfig = string.Join("/", mail);
            if (gPublic.gLog == null) gPublic.gLog = new CLog();
            if (gPublic.gConfig == null) gPublic.gConfig = new CConfig(null);
            if (gPublic.gUriLocalConfig == null) gPublic.gUriLocalConfig = new CUriLocalConfig();
            gPublic.gTask = null;
            gPublic.InitializeUI();
        }

        /// <summary>
        /// Runs the UI thread's messages, as the program's message loop does, until done or the time is up:
        /// the task queue reports progress and completions there.
        /// </summary>
        public static bool Pump(Func<bool> done, int seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(20); }
            return done();
        }

        /// <summary>The task's result once it is done, pumping the UI thread meanwhile (a plain Result would block the thread its awaits resume on).</summary>
        public static T Await<T>(System.Threading.Tasks.Task<T> task, int seconds, string what)
        {
            Assert.True(Pump(() => task.IsCompleted, seconds), what);
            return task.Result;
        }

        /// <summary>A client made while one of the program's server settings points elsewhere (a test's own responder or an unreachable port); the setting is put back at once.</summary>
        internal static CHttp HttpWith(ref string setting, string value)
        {
            string kept = setting;
            setting = value;
            try { return new CHttp(new CUriServerConfig(), gPublic.gLog, gPublic.gHttpRequestRSAPublicKey); }
            finally { setting = kept; }
        }

        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            Host.Stop();
            try { Directory.Delete(DataDir, true); } catch { }
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
