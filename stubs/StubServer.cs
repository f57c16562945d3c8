// A stand-in, not the real thing: one small HTTP server that replaces every outside service the
// code calls (the sync service's uploads, downloads and user end points, the Smart upload service,
// the URL registry, and the partner APIs). It listens on the port it is given and keeps what it
// receives, and what it serves, as files under its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LorbeRo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public sealed class StubServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();

        /// <summary>
        /// Listens on every host name at the port, so requests that reach it through http_proxy
        /// for the code's fixed hosts are served too.
        /// </summary>
        public StubServer(int port, string dataFolder)
        {
            DataFolder = dataFolder;
            BaseUrl = string.Format("http://127.0.0.1:{0}/", port);
            listener.Prefixes.Add(string.Format("http://*:{0}/", port));
        }

        public string DataFolder { get; }

        public string BaseUrl { get; }

        /// <summary>
        /// Received bodies: Received/&lt;request path&gt;/&lt;number&gt;.txt (or .cy), oldest first.
        /// </summary>
        public string ReceivedFolder(string path) => Path.Combine(DataFolder, "Received", path.Trim('/').Replace('/', Path.DirectorySeparatorChar));

        /// <summary>
        /// A user's end point: EndPoints/&lt;Workspace&gt;_&lt;Username&gt;.txt holds the IPUrl, then the password hash.
        /// </summary>
        public string EndPointFile(string workspace, string user) => Path.Combine(DataFolder, "EndPoints", workspace + "_" + user + ".txt");

        /// <summary>
        /// Pending downloads of a kind: Downloads/&lt;Kind&gt;/&lt;BatchId&gt;.txt (sent encoded) or .plain (sent as it is).
        /// </summary>
        public string PendingFolder(string kind) => Path.Combine(DataFolder, "Downloads", kind);

        public StubServer Start()
        {
            listener.Start();
            Task.Run(Loop);
            return this;
        }

        public void Dispose() => listener.Close();

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Answer(context.Response, 500, ex.Message);
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }

            lock (sync)
            {
                if (path == "/api/HostRequest")
                {
                    Answer(context.Response, 200, "\"" + BaseUrl + "\"");
                }
                else if (path.StartsWith("/api/v2/EdxUploads/") || path.StartsWith("/api/SmartUploads/"))
                {
                    var text = Decode(body, request.Headers);
                    if (string.IsNullOrEmpty(text))
                    {
                        Answer(context.Response, 500, "Improper File! The content is empty or could not be decoded.");
                        return;
                    }
                    Store(path, text, request.Headers["X-CY_SHARED_KEY"] != null ? ".cy" : ".txt");
                    Answer(context.Response, 200, "true");
                }
                else if (path == "/api/v2/EdxDownloads/ConfirmDownload" || path == "/api/v2/EdxDownloads/ConfirmDownloadManualReceipt")
                {
                    Confirm(request.QueryString["BatchID"]);
                    Answer(context.Response, 200, "true");
                }
                else if (path == "/api/v2/User/SetIPEndPoint")
                {
                    var query = request.QueryString;
                    Directory.CreateDirectory(Path.Combine(DataFolder, "EndPoints"));
                    File.WriteAllLines(EndPointFile(query["Workspace"], query["Username"]), new[] { query["IPUrl"], query["Password"] });
                    Answer(context.Response, 200, "true");
                }
                else if (path.StartsWith("/api/v2/EdxDownloads/"))
                {
                    ServeDownload(context.Response, path.Substring("/api/v2/EdxDownloads/".Length));
                }
                else if (path == "/Orders")
                {
                    var orders = Directory.Exists(OrdersFolder(request.Headers["DISTRIBUTORAPIKEY"]))
                        ? Directory.GetFiles(OrdersFolder(request.Headers["DISTRIBUTORAPIKEY"]), "*.json").OrderBy(f => f).Select(f => JToken.Parse(File.ReadAllText(f)))
                        : Enumerable.Empty<JToken>();
                    Answer(context.Response, 200, new JArray(orders).ToString());
                }
                else if (path == "/UpdateOrderStatus")
                {
                    var statuses = StoreJson(context.Response, path, body, false);
                    if (statuses == null) return;
                    var uploaded = Path.Combine(DataFolder, "Pharmarack", "Uploaded");
                    Directory.CreateDirectory(uploaded);
                    foreach (var status in statuses)
                    {
                        var order = Path.Combine(OrdersFolder(request.Headers["DISTRIBUTORAPIKEY"]), status.Value<string>("OrderNo") + ".json");
                        if (File.Exists(order)) File.Move(order, Path.Combine(uploaded, Guid.NewGuid().ToString("N") + ".json"));
                    }
                    Answer(context.Response, 200, "true");
                }
                else if (PharmarackPaths.Contains(path) || path == "/api/v2/app/OrderHistory" || path == "/api/update-data-from-erp" || RetailIOPaths.Contains(path))
                {
                    if (StoreJson(context.Response, path, body, RetailIOPaths.Contains(path)) != null) Answer(context.Response, 200, "true");
                }
                else if (path == "/distributorStoreInvoices/myInvoices/usingFile")
                {
                    var zip = FilePart(body, request.ContentType);
                    using (var archive = Ionic.Zip.ZipFile.Read(new MemoryStream(zip)))
                    using (var entry = new MemoryStream())
                    {
                        archive.Entries.First().Extract(entry);
                        if (StoreJson(context.Response, path, entry.ToArray(), true) != null) Answer(context.Response, 200, "true");
                    }
                }
                else
                {
                    Answer(context.Response, 404, "No such service: " + path);
                }
            }
        }

        private static readonly string[] PharmarackPaths = { "/GetFirms", "/GetParty", "/GetProducts", "/GetProductsStock", "/Outstanding", "/GetSalesmans", "/GetSchemes", "/OrderProcessedStatus", "/GetInvoices", "/GetInvoiceDetails" };

        private static readonly string[] RetailIOPaths = { "/distributorStoreRetailers/myRetailers", "/distributorStoreProducts/myProducts", "/distributorStoreInventory/myInventory", "/distributorStoreScheme/myScheme", "/distributorStoreOrders/myOrders" };

        /// <summary>
        /// Pending Pharmarack orders of a distributor key: Pharmarack/Orders/&lt;key&gt;/&lt;OrderNo&gt;.json.
        /// </summary>
        public string OrdersFolder(string key) => Path.Combine(DataFolder, "Pharmarack", "Orders", key ?? "");

        /// <summary>
        /// Stores a JSON array, or for Retail.io an object whose "data" is an array, and returns the
        /// array; anything else answers 500 "Improper File!" and gives null.
        /// </summary>
        private JArray StoreJson(HttpListenerResponse response, string path, byte[] body, bool wrapped)
        {
            var text = Encoding.UTF8.GetString(body);
            JToken json;
            try { json = JToken.Parse(text); }
            catch (JsonException) { json = null; }
            var array = (wrapped ? (json as JObject)?["data"] : json) as JArray;
            if (array == null)
            {
                Answer(response, 500, "Improper File! The body is not the expected JSON.");
                return null;
            }
            Store(path, text);
            return array;
        }

        /// <summary>
        /// The content of the multipart part named "file".
        /// </summary>
        private static byte[] FilePart(byte[] body, string contentType)
        {
            var boundary = Encoding.ASCII.GetBytes("--" + contentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"'));
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            var marker = Encoding.GetEncoding("ISO-8859-1").GetString(boundary);
            var part = text.Split(new[] { marker }, StringSplitOptions.None).First(p => p.Contains("name=file") || p.Contains("name=\"file\""));
            var content = part.Substring(part.IndexOf("\r\n\r\n") + 4);
            return Encoding.GetEncoding("ISO-8859-1").GetBytes(content.Substring(0, content.Length - 2));
        }

        /// <summary>
        /// Undoes the X-CY compression and encryption with the project's own routine; a body that
        /// does not decode gives null.
        /// </summary>
        private static string Decode(byte[] body, System.Collections.Specialized.NameValueCollection headers)
        {
            if (body.Length == 0) return null;
            try
            {
                using (var carrier = new HttpResponseMessage())
                {
                    foreach (var name in headers.AllKeys.Where(n => n.StartsWith("X-CY", StringComparison.OrdinalIgnoreCase)))
                    {
                        carrier.Headers.TryAddWithoutValidation(name, headers[name]);
                    }
                    return Encoding.UTF8.GetString(CommonUtils.GetProcessedByteArray(body, carrier.Headers));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A body that came compressed and encrypted is kept decoded as .cy, a plain one as .txt.
        /// </summary>
        private void Store(string path, string text, string extension = ".txt")
        {
            var folder = ReceivedFolder(path);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, Directory.GetFiles(folder).Length.ToString("0000") + extension), text);
        }

        /// <summary>
        /// Serves the oldest pending file of the kind, compressed and encrypted the way the
        /// project's clients encode uploads, or 204 when none is pending.
        /// </summary>
        private void ServeDownload(HttpListenerResponse response, string kind)
        {
            var folder = PendingFolder(kind);
            var file = Directory.Exists(folder) ? new DirectoryInfo(folder).GetFiles().OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name).FirstOrDefault() : null;
            if (file == null)
            {
                Answer(response, 204, "");
                return;
            }
            var content = File.ReadAllBytes(file.FullName);
            if (file.Extension != ".plain")
            {
                var carrier = new LorbeRo.EdxUploads.EdxUploads(BaseUrl);
                content = CommonUtils.GetProcessedByteArray(carrier, content);
                foreach (var header in carrier.Headers) response.AddHeader(header.Key, header.Value);
            }
            Answer(response, 200, content);
        }

        /// <summary>
        /// The confirmed batch's files leave the pending set for Confirmed/.
        /// </summary>
        private void Confirm(string batch)
        {
            var pending = Path.Combine(DataFolder, "Downloads");
            if (string.IsNullOrEmpty(batch) || !Directory.Exists(pending)) return;
            var confirmed = Path.Combine(DataFolder, "Confirmed");
            Directory.CreateDirectory(confirmed);
            foreach (var file in Directory.GetFiles(pending, batch + ".*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(confirmed, Path.GetFileName(Path.GetDirectoryName(file)) + "_" + Path.GetFileName(file));
                if (File.Exists(target)) File.Delete(target);
                File.Move(file, target);
            }
        }

        private static void Answer(HttpListenerResponse response, int status, string text) => Answer(response, status, Encoding.UTF8.GetBytes(text));

        private static void Answer(HttpListenerResponse response, int status, byte[] content)
        {
            response.StatusCode = status;
            if (status != 204)
            {
                response.ContentLength64 = content.Length;
                response.OutputStream.Write(content, 0, content.Length);
            }
            response.Close();
        }
    }

    public static class Program
    {
        /// <summary>
        /// StubServer.exe PORT DATA_FOLDER
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: mono StubServer.exe PORT DATA_FOLDER");
                return 2;
            }
            using (var server = new StubServer(port, Path.GetFullPath(args[1])).Start())
            {
                Console.WriteLine("Stub server on {0}, data in {1}; Ctrl+C stops it.", server.BaseUrl, server.DataFolder);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }
    }
}
