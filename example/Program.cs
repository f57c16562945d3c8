using System;
using System.IO;
using System.Linq;
using LorbeRo.Prompt;
using Prompt.Data.Entity;
using RalnoLia.Data;

namespace SyncExample
{
    /// <summary>
    /// Plays the sync program's part for one company: pulls its sales orders and pushes its queued
    /// customers.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit code 2 means bad arguments, 1 an unknown company or a failed push, and 0
            // success.
            if (args.Length < 5 || !long.TryParse(args[0], out long companyId))
            {
                Console.Error.WriteLine("usage: mono SyncExample.exe COMPANY_ID SERVICE_URL VENDOR_ID USER_ID PASSWORD");
                return 2;
            }
            string url = args[1], vendor = args[2], user = args[3], password = args[4];

            // The company list is read from Company.db in the program's folder.
            var company = new CompanyDatabase().Companies.Find(companyId);
            if (company == null)
            {
                Console.Error.WriteLine("No company {0} in {1}.", companyId, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Company.db"));
                return 1;
            }
            Console.WriteLine("Company {0}: {1} ({2})", company.Id, company.Name, company.Folder);

            var orders = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InfoServer", "Import", "Orders");
            new PromptPull(vendor).SalesOrders(url, vendor, user, password);
            // GetFiles throws if the Orders folder does not exist after the pull.
            Console.WriteLine("Sales orders in {0}: {1}", orders, string.Join(", ", Directory.GetFiles(orders).Select(Path.GetFileName)));

            // Result blocks until the push completes. True means every queued customer row was
            // settled.
            var pushed = new PromptPush(company, vendor).Customers(url, vendor, user, password, null).Result;
            Console.WriteLine("Customers pushed: {0}", pushed ? "all queued rows settled" : "some rows failed, see the queue's messages");
            using (var year = YearDatabase.Of(company))
            {
                // Read after the push, so each row's status reflects its outcome.
                foreach (var row in year.ProcessingQueues.FindAll("FileType = 'Customer'"))
                    Console.WriteLine("  queue row {0} {1}: {2}", row.Id, row.FileName, row.Status);
            }
            // A partial push failure yields 1 even though the pull succeeded.
            return pushed ? 0 : 1;
        }
    }
}
