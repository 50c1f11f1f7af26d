using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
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

        static int FreePort()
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
