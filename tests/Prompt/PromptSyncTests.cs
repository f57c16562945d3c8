using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Back.Tests.ErpCore;
using Prompt.Data.Entity;
using LorbeRo.Prompt;
using RalnoLia.Core;
using RalnoLia.Core.CompanyDomain;
using RalnoLia.Data;
using Xunit;

namespace Back.Tests.PromptSync
{
    public class PromptSyncTests
    {
        static readonly string Url = Stub.Server.BaseUrl;
        static readonly string Export = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InfoServer", "Export");
        static readonly string Import = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InfoServer", "Import");
        readonly CompanyData company = Erp.NewCompany();
        readonly string user = "U" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// A new year database per call, so status written by the push is read back, not a cached
        /// row.
        /// </summary>
        ProcessingQueue Row(long id)
        {
            using (var year = YearDatabase.Of(company))
                return year.ProcessingQueues.FindAll("Id = " + id).Single();
        }

        /// <summary>
        /// Rows start Fresh for Prompt with a unique user-prefixed name. Content is held inline
        /// unless Store is "Filebase", when the named file in Export is read.
        /// </summary>
        long Queue(string content = null, string store = null, string file = null) => Erp.Queue(company, new ProcessingQueue
        {
            FileType = "Customer", Status = "Fresh", DeveloperId = "Prompt", Store = store, Content = content, FileName = file ?? user + "_" + Guid.NewGuid().ToString("N") + ".ump",
        });

        [Fact]
        public async Task Customers_rows_held_inline_and_as_files_are_uploaded_and_settled()
        {
            Stub.Forget("api/v2/EdxUploads/Customers");
            var inline = Queue("Code|Name\r\n1|Inline");
            Directory.CreateDirectory(Export);
            File.WriteAllText(Path.Combine(Export, user + "_file.ump"), "Code|Name\r\n2|File");
            var filebase = Queue(store: "Filebase", file: user + "_file.ump");

            Assert.True(await new PromptPush(company).Customers(Url, "Prompt", user, "pw", null));

            // Inline and file rows are both sent, in queue order.
            Assert.Equal(new[] { "Code|Name\r\n1|Inline", "Code|Name\r\n2|File" }, Stub.Received("api/v2/EdxUploads/Customers"));
            var (row, fileRow) = (Row(inline), Row(filebase));
            // A successful inline row has its Content cleared. A file row has its file moved to
            // PROCESSD.
            Assert.Equal(("Success", true, ""), (row.Status, row.IsProcessed, row.Content));
            Assert.Equal(("Success", true), (fileRow.Status, fileRow.IsProcessed));
            Assert.True(File.Exists(Path.Combine(Export, "PROCESSD", user + "_file.ump")));
            Assert.False(File.Exists(Path.Combine(Export, user + "_file.ump")));
        }

        [Fact]
        public async Task Rows_settle_as_Fail_on_an_improper_file_back_to_Fresh_when_unreachable_and_processed_when_the_file_is_missing()
        {
            var improper = Queue("");
            var missing = Queue(store: "Filebase");
            // Any failed row makes the push return false.
            Assert.False(await new PromptPush(company).Customers(Url, "Prompt", user, "pw", null));
            // Empty content settles as Fail and processed, so it is not retried.
            Assert.Equal(("Fail", true), (Row(improper).Status, Row(improper).IsProcessed));
            Assert.Contains("improper file!", Row(improper).ShortMessage.ToLower());
            // A Filebase row whose file does not exist is closed as processed with a remark rather
            // than failed.
            Assert.Equal((true, "File not Found"), (Row(missing).IsProcessed, Row(missing).Remarks));

            var unreachable = Queue("Code|Name\r\n3|Later");
            Assert.False(await new PromptPush(company).Customers(Stub.DeadUrl, "Prompt", user, "pw", null));
            // An unreachable service puts the row back to Fresh and unprocessed, so a later run
            // retries it.
            Assert.Equal(("Fresh", false), (Row(unreachable).Status, Row(unreachable).IsProcessed));
        }

        [Fact]
        public async Task Statements_of_the_user_are_uploaded_and_moved_to_PROCESSD()
        {
            Stub.Forget("api/v2/EdxUploads/Statements");
            var folder = Path.Combine(Export, "Statements");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, user + "_1.ss"), "statement one");
            File.WriteAllText(Path.Combine(folder, user + "_2.txt"), "not a statement");

            Assert.True(await new PromptPush(company).Statements(Url, "Prompt", user, "pw", null));

            Assert.Equal(new[] { "statement one" }, Stub.Received("api/v2/EdxUploads/Statements"));
            Assert.True(File.Exists(Path.Combine(folder, "PROCESSD", user + "_1.ss")));
            // Only the user's .ss files are uploaded. The .txt file is left in place.
            Assert.True(File.Exists(Path.Combine(folder, user + "_2.txt")));
        }

        [Fact]
        public async Task SetIPEndPoint_registers_the_end_point_with_the_password_hash()
        {
            Assert.True(await new PromptPush(company).SetIPEndPoint(Url, "Prompt", user, "secret", "http://127.0.0.1:9001/"));
            // The stub stores the SHA256 hash of the password next to the end point, never the
            // password itself.
            Assert.Equal(new[] { "http://127.0.0.1:9001/", Hash.GetHash("secret", HashType.SHA256) }, File.ReadAllLines(Stub.Server.EndPointFile(user, user)));
        }

        [Fact]
        public void SalesOrders_batches_become_numbered_files_and_are_confirmed()
        {
            var stamp = DateTime.Now.ToString("yyMMddHH");
            var orders = Path.Combine(Import, "Orders");
            // A batch whose file can't be written stays pending and comes again.
            var blocked = Directory.CreateDirectory(Path.Combine(orders, user + "_" + stamp + ".000"));
            Stub.Pending("SalesOrders", user + "A.txt", "BatchId|Item\r\n" + user + "A|Paracetamol");
            new PromptPull().SalesOrders(Url, "Prompt", user, "pw");
            // The batch is still pending at the stub because its file could not be written.
            Assert.Single(Directory.GetFiles(Stub.Server.PendingFolder("SalesOrders"), user + "*"));
            blocked.Delete();
            new PromptPull().SalesOrders(Url, "Prompt", user, "pw");
            Stub.Pending("SalesOrders", user + "B.txt", "BatchId|Item\r\n" + user + "B|Crocin");
            // The second batch in the same hour takes .001 because .000 already exists.
            new PromptPull().SalesOrders(Url, "Prompt", user, "pw");

            Assert.Equal(new[] { "BatchId|Item", user + "A|Paracetamol" }, File.ReadAllLines(Path.Combine(orders, user + "_" + stamp + ".000")));
            Assert.Equal(new[] { "BatchId|Item", user + "B|Crocin" }, File.ReadAllLines(Path.Combine(orders, user + "_" + stamp + ".001")));
            Assert.Empty(Directory.GetFiles(Stub.Server.PendingFolder("SalesOrders"), user + "*"));
        }

        [Fact]
        public void ManualReceipts_are_confirmed_through_ConfirmDownloadManualReceipt()
        {
            Stub.Pending("ManualReceipts", user + ".txt", "BatchId|Amount\r\n" + user + "|250");
            // Confirmation goes through the manual-receipt route, which must empty the pending
            // folder.
            new PromptPull().ManualReceipts(Url, "Prompt", user, "pw");
            Assert.Empty(Directory.GetFiles(Stub.Server.PendingFolder("ManualReceipts"), user + "*"));
            var folder = Path.Combine(Import, "ManualReceipts");
            Assert.Contains(Directory.GetFiles(folder), f => File.ReadAllText(f).Contains(user + "|250"));
        }
    }
}
