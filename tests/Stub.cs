using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Back.Tests
{
    /// <summary>
    /// One stub server for the test run, on a free loopback port; the code's fixed hosts reach it
    /// as the default proxy.
    /// </summary>
    public static class Stub
    {
        private static readonly Lazy<StubServer> server = new Lazy<StubServer>(() =>
        {
            var stub = new StubServer(FreePort(), Path.Combine(Path.GetTempPath(), "back-stub-" + Guid.NewGuid().ToString("N"))).Start();
            UseProxy(stub.BaseUrl);
            return stub;
        });

        public static StubServer Server => server.Value;

        /// <summary>
        /// Mono's HttpClient takes its proxy from http_proxy, read for each new client.
        /// </summary>
        public static void UseProxy(string url)
        {
            Environment.SetEnvironmentVariable("http_proxy", url);
            Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
            WebRequest.DefaultWebProxy = new WebProxy(url, true);
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The bodies the stub received at a path, oldest first, with their file extension.
        /// </summary>
        public static string[] Received(string path, string extension = "*")
        {
            var folder = Server.ReceivedFolder(path);
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*." + extension).OrderBy(f => f).Select(File.ReadAllText).ToArray() : new string[0];
        }

        public static void Forget(string path)
        {
            var folder = Server.ReceivedFolder(path);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        public static string DeadUrl => "http://127.0.0.1:" + FreePort() + "/";

        public static void Pending(string kind, string name, string content)
        {
            Directory.CreateDirectory(Server.PendingFolder(kind));
            File.WriteAllText(Path.Combine(Server.PendingFolder(kind), name), content);
        }
    }
}
