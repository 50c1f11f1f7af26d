// 服务端替身的控制台程序：本机的投标平台、天眼查企业查询、发票查验服务和邮件接收（见 ServerHost.cs）。
// Usage: mono CloudBiddingServer.exe <dataDir> [httpPort=18080] [smtpPort=2525]
//        mono CloudBiddingServer.exe --make-resources <repoRoot>   (remakes the six settings in src/Properties/Resources.resx)
using System;
using System.IO;
using System.Threading;

namespace CloudBiddingServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--make-resources")
                return MakeResources.Run(args.Length > 1 ? args[1] : Directory.GetCurrentDirectory());
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: CloudBiddingServer.exe <dataDir> [httpPort=18080] [smtpPort=2525] | --make-resources <repoRoot>");
                return 2;
            }
            string dataDir = Path.GetFullPath(args[0]);
            int httpPort = args.Length > 1 ? int.Parse(args[1]) : 18080;
            int smtpPort = args.Length > 2 ? int.Parse(args[2]) : 2525;
            if (!File.Exists(Path.Combine(dataDir, "seed.json")))
            {
                ServerHost.CopySeed(dataDir);
                Console.WriteLine("sample seed copied to " + dataDir);
            }
            ServerHost.Verbose = true;
            var host = ServerHost.Start(dataDir, httpPort, smtpPort);
            Console.WriteLine($"CloudBiddingServer: {host.BaseUri} (tyc: /tyc, invoices: /fp), smtp 127.0.0.1:{smtpPort}, data {dataDir}");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            host.Stop();
            return 0;
        }
    }
}
