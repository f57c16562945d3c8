/*
 * Collects pipe-delimited export files for one user from an export folder under the application
 * base directory, maps their rows to payload objects, and sends them to a remote distributor-store
 * API. Each feed method follows the same path: check the folder, ensure a PROCESSD subfolder, list
 * files named with the UserId prefix and the feed's extension, parse each file that is not in use
 * into a DataTable, map the rows, and send one request per file. A file moves to PROCESSD only on
 * a 200 or 204 reply. Per-file errors are gathered into one message, thrown after the loop, and
 * turned into a false result by the outer catch. Outstanding instead groups rows per customer and
 * uploads the JSON as a zip built by ProcessJson and Archive.
 */
using LorbeRo.Common;
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using DotNetZip = Ionic.Zip;
using System.IO;
using System.Net;
using System.Linq;

namespace LorbeRo.Prompt
{
    /// <summary>
    /// Retail.io integration code
    /// </summary>
    public class RetailIOPush : Push
    {
        /// <summary>
        /// The logger is created for the base Push type, so entries from this class are logged
        /// under the base class's logger name.
        /// </summary>
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Push));
        /// <summary>
        /// This is compared against lowercased exception and response messages, so it must stay all
        /// lowercase for the Contains checks to match.
        /// </summary>
        string improperFile = "improper file!";
        /// <summary>
        /// This is the only folder scanned by every feed method; PROCESSD and INVALID are created
        /// beneath it. It is fixed at construction from the application base directory, not taken
        /// from the url or Company arguments.
        /// </summary>
        string Folder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pharmarack", "Export");
        private long RecordCount = 5000;

        /// <summary>
        /// Detaches this class's OnUploadCompleted handler from the inherited UploadCompleted
        /// event. Uploads here finish inside each method, which moves its own files.
        /// </summary>
        public RetailIOPush()
        {
            //To remove POST completion Event
            UploadCompleted -= OnUploadCompleted;
        }

        /// <summary>
        /// Push post
        /// </summary>
        /// <param name="VendorId">Vendor Id</param>
        /// <param name="UserId"></param>
        /// <param name="Password"></param>
        /// <param name="content">Content of the post</param>
        /// <param name="Company"></param>
        /// <returns></returns>
        public override async Task<bool> Customers(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            // Everything is wrapped so that any failure, including the combined per-file message
            // thrown at the end, becomes a logged false result instead of an exception for the
            // caller.
            try
            {
                // The local copy shadows the field, so the rest of the method and the file moves
                // all work against the same path.
                var Folder = this.Folder;
                if (!string.IsNullOrEmpty(Folder))
                {
                    log.InfoFormat("RetailIO Customers websync folder {0}", Folder);
                    // Returns false before any file is touched when the export folder is missing.
                    // This differs from per-file failures, which are collected and reported after
                    // the loop.
                    if (!CommonUtils.FolderExist(Folder, "Customer folder: {0} doesn't exist!"))
                        return false;
                    // PROCESSD must exist before any MoveFile call targets it; the later Archive
                    // call also points at it.
                    CommonUtils.EnsureFolder(Folder, "PROCESSD");
                    // Only files that start with the UserId followed by an underscore are picked
                    // up. For example, user U1 matches U1_20.ump but not U2_20.ump.
                    var files = Directory.GetFiles(Folder, UserId + "_*.ump");
                    if (files.Length > 0)
                    {
                        string Exception = string.Empty;
                        foreach (var file in files)
                        {
                            // Windows matches a three-letter extension pattern against longer
                            // extensions that start with the same letters, so "*.ump" could also
                            // return something like a .umpx file. The explicit extension test
                            // filters those out.
                            if (File.Exists(file)
                                && Path.GetExtension(file).ToLower() == ".ump")
                            {
                                log.InfoFormat("RetailIO Customer file {0}", file);
                                // A file still held open, for instance while the exporter is
                                // writing it, is skipped. It stays in the folder and is picked up
                                // again on a later run.
                                if (CommonUtils.FileUnused(file))
                                {
                                    // The first row of the file is treated as column headers, with
                                    // '|' as the separator. The mapping below indexes columns by
                                    // these header names, so a file missing a named column throws
                                    // and goes to the per-file catch.
                                    DataTable dt = CommonUtils.CSVtoDataTable(CommonUtils.RootFileNameAndEnsureTargetFolderExists(file),'|', true);
                                    // Customers and Products pass the table through RemoveInvalids
                                    // before mapping. The other feeds map the parsed rows
                                    // directly.
                                    dt = CommonUtils.RemoveInvalids(dt);

                                    try
                                    {
                                        List<RIOCustomerClass> Data = new List<RIOCustomerClass>();
                                        foreach (DataRow r in dt.Rows)
                                        {
                                            // There is one payload object per row. addressText
                                            // joins Address1 and Address2 with no separator, and
                                            // Address2 is also sent on its own. The state code is
                                            // the first two GSTIN characters only when the GSTIN
                                            // is longer than two characters; otherwise it is
                                            // empty. isActive is the text "false" when the deleted
                                            // column converts to true, and "true" otherwise.
                                            Data.Add(new RIOCustomerClass()
                                            {
                                                distributorRetailerCode = Utils.ToString(r["Code"]),//code
                                                addressText = Utils.ToString(r["Address1"]) + Utils.ToString(r["Address2"]),//Address1
                                                Address2 = Utils.ToString(r["Address2"]) , //Address2
                                                name = Utils.ToString(r["Name"]), //name
                                                Area = Utils.ToString(r["Area"]),
                                                city = Utils.ToString(r["City"]) , //city
                                                Pincode = Utils.ToString(r["Pincode"]), //pincode
                                                Telephone = Utils.ToString( r["Phone"]), //phone
                                                contactPersonMobileNumber = Utils.ToString(r["Cell"]), //Cell
                                                email = Utils.ToString(r["Email"]), //Email
                                                CSTNumber = Utils.ToString(r["PAN"]), //pan
                                                gstin = Utils.ToString(r["GSTIN"]), //gstin
                                                gstinStateCode = Utils.ToString(r["GSTIN"]).Length > 2 ? Utils.ToString(r["GSTIN"]).Substring(0,2) : "", //gstinstate
                                                drugLicense = Utils.ToString(r["DrugLic1"]), //druglic1
                                                contactPerson = Utils.ToString(r["KeyPerson"]), //KeyPerson
                                                isActive = Utils.ToBoolean( r["deleted"]) ? "false" : "true",
                                                Category = "",
                                                isRetailerBlocked = "",
                                                SalesmanName = "",
                                                SalesmanCode = "",
                                                Group = "",
                                            });
                                        }
                                        // A file that produced no rows sends nothing and is not
                                        // moved, so it is read again on every run.
                                        if (Data.Count > 0)
                                        {
                                            using (var client = new HttpClient())
                                            {
                                                // Because the api path starts with "/", it replaces
                                                // any path in url, so only the scheme, host and port
                                                // of url take effect.
                                                client.BaseAddress = new System.Uri(url);

                                                var apiURL = string.Format("/distributorStoreRetailers/myRetailers");

                                                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                                                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, apiURL);
                                                // The UserId is sent as the bearer token, the same
                                                // value used to select the files.
                                                httpRequestMessage.Headers.Add("Authorization", "Bearer " + UserId);
                                                httpRequestMessage.Headers.Add("source", "api-client");
                                                httpRequestMessage.Headers.Add("version", "1.0.0");
                                                // The rows are wrapped in a PostData object whose
                                                // data list holds all customers from this one file,
                                                // so each file is one request.
                                                var jsonString = JsonConvert.SerializeObject(new PostData() { data = Data.ToList<object>() });
                                                log.InfoFormat("RetailIO Customer JString {0}", jsonString);
                                                httpRequestMessage.Content = new StringContent(jsonString, System.Text.Encoding.UTF8, "application/json");
                                                var response = await client.SendAsync(httpRequestMessage);
                                                // Only 200 and 204 count as success. Any other
                                                // status leaves the file in place for the next run,
                                                // adds no error text, and does not make the method
                                                // return false.
                                                if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.NoContent)
                                                    CommonUtils.MoveFile(Folder, "PROCESSD", file);
                                                // The reply body is read synchronously after the
                                                // status check, so it is logged whether or not the
                                                // file was moved.
                                                log.InfoFormat("RetailIO Customer Response {0}", response.Content.ReadAsStringAsync().Result);
                                            }
                                        }
                                    }
                                    catch (Exception ee)
                                    {

                                        // The message is lowercased before the check, so any
                                        // casing of the improper-file text moves this file to
                                        // INVALID. Other failures leave the file where it is to be
                                        // retried.
                                        if (ee.Message.ToLower().Contains(improperFile))
                                        {
                                            CommonUtils.EnsureFolder(Folder, "INVALID");
                                            CommonUtils.MoveFile(Folder, "INVALID", file);
                                        }

                                        // The message is appended rather than thrown, so one bad
                                        // file does not stop the rest of the folder from being
                                        // processed.
                                        Exception += string.Format("\r\n Exception: {0} during uploading customer file {1}", ee.Message, file);
                                        log.ErrorFormat("RetailIO Customer inner Exception ee {0}", ee);
                                    }
                                }
                            }
                        }
                        // The combined message is raised only after every file has been tried. The
                        // outer catch then logs it and returns false. In that case the PROCESSD
                        // archive step below is skipped for this run.
                        if (!string.IsNullOrEmpty(Exception))
                            throw new Exception(Exception);
                    }
                    // This runs after all files are handled, even when none matched, so earlier
                    // processed files are still passed to the archive step.
                    CommonUtils.Archive(Folder + "\\" + "PROCESSD");
                }
                // True means the folder existed and no file raised an exception. It does not mean
                // every file was accepted by the server.
                return true;
            }
            catch (Exception e)
            {
                // This logs the full exception, including the combined per-file message, and
                // reports failure to the caller.
                log.ErrorFormat("RetailIO Customer Exception {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Sends product master rows from the user's .uum files as a POST, following the same
        /// folder, move and error-collection steps as Customers.
        /// </summary>
        public override async Task<bool> Products(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var Folder = this.Folder;
                if (!string.IsNullOrEmpty(Folder))
                {
                    log.InfoFormat("RetailIO Products websync folder {0}", Folder);
                    if (!CommonUtils.FolderExist(Folder, "Product folder: {0} doesn't exist!"))
                        return false;
                    CommonUtils.EnsureFolder(Folder, "PROCESSD");
                    // Products use the .uum extension; the same prefix and extension filtering as
                    // Customers applies.
                    var files = Directory.GetFiles(Folder, UserId + "_*.uum");
                    if (files.Length > 0)
                    {
                        string Exception = string.Empty;
                        foreach (var file in files)
                        {
                            log.InfoFormat("RetailIO Products file {0}", file);
                            // Here the in-use check is part of the same condition, so a busy file
                            // is skipped without entering the try block.
                            if (File.Exists(file)
                                && Path.GetExtension(file).ToLower() == ".uum"
                                && CommonUtils.FileUnused(file))
                            {
                                // This logs the constant false, not a value read from the file.
                                log.InfoFormat("RetailIO Products file {0}", false);
                                try
                                {
                                    // The header row supplies column names, and rows are cleaned
                                    // by RemoveInvalids before mapping. The row count is logged
                                    // next to help trace empty files.
                                    DataTable dt = CommonUtils.CSVtoDataTable(CommonUtils.RootFileNameAndEnsureTargetFolderExists(file), '|', true);
                                    dt = CommonUtils.RemoveInvalids(dt);
                                    log.InfoFormat("RetailIO Products dt.Rows.Count {0}", dt.Rows.Count);
                                    List<RIOProductClass> Data = new List<RIOProductClass>();
                                    foreach (DataRow r in dt.Rows)
                                    {
                                        // ProductPack fills pack, box and case packing alike. GST
                                        // percentage and VPTR are always sent as "0.00". HSN and
                                        // stock are filled only when those columns exist;
                                        // DataColumnCollection.Contains ignores case, so "closing"
                                        // matches a "Closing" header and the row lookup finds it
                                        // the same way.
                                        Data.Add(new RIOProductClass()
                                        {
                                            name = Utils.ToString(r["ProductName"]),
                                            distributorItemCode = Utils.ToString(r["ProductCode"]),
                                            pack = Utils.ToString(r["ProductPack"]),
                                            BoxPacking = Utils.ToString(r["ProductPack"]), 
                                            CasePacking = Utils.ToString(r["ProductPack"]), 
                                            mrp = Utils.ToString(r["MRP"]), 
                                            ptr = Utils.ToString(r["PTR"]), 
                                            GSTPercentage = "0.00", 
                                            VPTR = "0.00", 
                                            PTS = Utils.ToString(r["PTS"]), 
                                            manufacturerName = Utils.ToString(r["DivisionName"]),
                                            ManufacturerCode = Utils.ToString(r["DivisionCode"]),
                                            brand = Utils.ToString(r["CompanyName"]),
                                            CompanyCode = Utils.ToString(r["CompanyCode"]), 
                                            Contents = "",
                                            Category = "", 
                                            isActive = Utils.ToBoolean(r["deleted"]) ? "false" : "true",
                                            MinOrderQty = "", 
                                            MaxOrderQty = "",
                                            hsnCode = dt.Columns.Contains("HSN") ? Utils.ToString(r["HSN"] ) : "",
                                            stock = dt.Columns.Contains("closing") ? Utils.ToString(r["Closing"]) : "",
                                        });
                                    }
                                    log.InfoFormat("RetailIO Products Data.Count {0}", Data.Count);
                                    // A file that yields no rows is neither sent nor moved.
                                    if (Data.Count > 0)
                                    {
                                        using (var client = new HttpClient())
                                        {
                                            client.BaseAddress = new System.Uri(url);

                                            // This is the product endpoint; the headers and bearer
                                            // token match the customer request.
                                            var apiURL = string.Format("/distributorStoreProducts/myProducts");

                                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                                            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, apiURL);
                                            httpRequestMessage.Headers.Add("Authorization", "Bearer " + UserId);
                                            httpRequestMessage.Headers.Add("source", "api-client");
                                            httpRequestMessage.Headers.Add("version", "1.0.0");
                                            var jsonString = JsonConvert.SerializeObject(new PostData() { data = Data.ToList<object>() });
                                            httpRequestMessage.Content = new StringContent(jsonString, System.Text.Encoding.UTF8, "application/json");
                                            var response = await client.SendAsync(httpRequestMessage);
                                            log.InfoFormat("RetailIO Products Response {0}", response.Content.ReadAsStringAsync().Result);

                                            // The reply is logged before this check, unlike
                                            // Customers. Only 200 or 204 moves the file to
                                            // PROCESSD.
                                            if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.NoContent)
                                                CommonUtils.MoveFile(Folder, "PROCESSD", file);
                                        }
                                    }
                                }
                                catch (Exception ee)
                                {
                                    if (ee.Message.ToLower().Contains(improperFile))
                                    {
                                        CommonUtils.EnsureFolder(Folder, "INVALID");
                                        CommonUtils.MoveFile(Folder, "INVALID", file);
                                    }

                                    Exception += string.Format("\r\n Exception: {0} during uploading product file {1}", ee.Message, file);
                                    log.ErrorFormat("RetailIO Products Exception {0}", ee);
                                }
                            }
                        }
                        // Errors from all product files are raised together here, which makes the
                        // method return false and skip the archive step.
                        if (!string.IsNullOrEmpty(Exception))
                            throw new Exception(Exception);
                    }
                    // Processed product files are archived once per run, after the loop.
                    CommonUtils.Archive(Folder + "\\" + "PROCESSD");
                }
                
                return true;
            }
            catch (Exception e)
            {
                log.ErrorFormat("RetailIO Products Exception {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Sends closing stock per product code from .stk files. It uses PUT, not POST, and handles
        /// empty files by filing them away at once.
        /// </summary>
        public override async Task<bool> Stock(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var Folder = this.Folder;
                if (!string.IsNullOrEmpty(Folder))
                {
                    log.InfoFormat("RetailIO Stock websync folder {0}", Folder);
                    if (!CommonUtils.FolderExist(Folder, "Stock folder: {0} doesn't exist!"))
                        return false;
                    CommonUtils.EnsureFolder(Folder, "PROCESSD");
                    // Stock files use the .stk extension under the same UserId prefix rule.
                    var files = Directory.GetFiles(Folder, UserId + "_*.stk");
                    if (files.Length > 0)
                    {
                        string Exception = string.Empty;
                        foreach (var file in files)
                        {
                            log.InfoFormat("RetailIO Stock file {0}", file);
                            if (File.Exists(file)
                                && Path.GetExtension(file).ToLower() == ".stk"
                                && CommonUtils.FileUnused(file))
                            {
                                try
                                {
                                    DataTable dt = CommonUtils.CSVtoDataTable(CommonUtils.RootFileNameAndEnsureTargetFolderExists(file),'|', true);
                                    // A file with a header but no rows is moved to PROCESSD and
                                    // archived right away without any request, so it is not read
                                    // again. Then the loop continues with the next file.
                                    if (dt.Rows.Count <= 0)
                                    {
                                        CommonUtils.MoveFile(Folder, "PROCESSD", file);
                                        CommonUtils.Archive(Folder + "\\" + "PROCESSD");
                                        continue;
                                    }
                                    // Each row becomes one item holding only the product code and
                                    // the Closing value as text. No RemoveInvalids pass is made on
                                    // stock rows.
                                    List<RIOStockClass> Data = new List<RIOStockClass>();
                                    foreach (DataRow r in dt.Rows)
                                    {
                                        Data.Add(new RIOStockClass()
                                        {
                                            distributorItemCode = Utils.ToString(r["ProductCode"]),
                                            stock = Utils.ToString(r["Closing"]),
                                        });
                                    }
                                    if (Data.Count > 0)
                                    {
                                        using (var client = new HttpClient())
                                        {
                                            client.BaseAddress = new System.Uri(url);

                                            var apiURL = string.Format("/distributorStoreInventory/myInventory");

                                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                                            // Inventory updates are sent with PUT to the inventory
                                            // endpoint. Otherwise the headers, body wrapping and
                                            // success check match the other feeds.
                                            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, apiURL);
                                            httpRequestMessage.Headers.Add("Authorization", "Bearer " + UserId);
                                            httpRequestMessage.Headers.Add("source", "api-client");
                                            httpRequestMessage.Headers.Add("version", "1.0.0");
                                            var jsonString = JsonConvert.SerializeObject(new PostData() { data = Data.ToList<object>() });
                                            httpRequestMessage.Content = new StringContent(jsonString, System.Text.Encoding.UTF8, "application/json");
                                            var response = await client.SendAsync(httpRequestMessage);
                                            // Only a 200 or 204 reply moves the stock file; any
                                            // other status leaves it for a later run.
                                            if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.NoContent)
                                                CommonUtils.MoveFile(Folder, "PROCESSD", file);
                                            log.InfoFormat("RetailIO Stocks Response {0}", response.Content.ReadAsStringAsync().Result);
                                        }
                                    }
                                }
                                catch (Exception ee)
                                {
                                    if (ee.Message.ToLower().Contains(improperFile))
                                    {
                                        CommonUtils.EnsureFolder(Folder, "INVALID");
                                        CommonUtils.MoveFile(Folder, "INVALID", file);
                                    }

                                    Exception += string.Format("\r\n Exception: {0} during uploading stock file {1}", ee.Message, file);
                                    log.ErrorFormat("RetailIO Stock Exception ee {0}", ee);
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(Exception))
                            throw new Exception(Exception);
                    }
                    CommonUtils.Archive(Folder + "\\" + "PROCESSD");
                }
                return true;
            }
            catch (Exception e)
            {
                log.ErrorFormat("RetailIO Stock Exception e {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Uploads outstanding bills from .os files. It groups rows per customer, writes the
        /// payload as JSON, zips it, and posts the zip as a multipart file. On success both the
        /// source file and the zip move to PROCESSD.
        /// </summary>
        public override async Task<bool> Outstanding(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var Folder = this.Folder;
                if (!string.IsNullOrEmpty(Folder))
                {
                    log.InfoFormat("RetailIO Outstanding websync folder {0}", Folder);
                    if (!CommonUtils.FolderExist(Folder, "Outstanding folder: {0} doesn't exist!"))
                        return false;
                    CommonUtils.EnsureFolder(Folder, "PROCESSD");
                    // Outstanding files use the two-letter .os extension, so the three-letter
                    // wildcard quirk does not arise; the extension is still checked explicitly
                    // below.
                    var files = Directory.GetFiles(Folder, UserId + "_*.os");
                    if (files.Length > 0)
                    {
                        string Exception = string.Empty;
                        foreach (var file in files)
                        {
                            log.InfoFormat("RetailIO Outstanding file {0}", file);
                            // A file must exist, end in .os, and not be held open before it is
                            // parsed.
                            if (File.Exists(file)
                                && Path.GetExtension(file).ToLower() == ".os"
                                && CommonUtils.FileUnused(file)
                                )
                            {
                                try
                                {
                                    DataTable dt = CommonUtils.CSVtoDataTable(CommonUtils.RootFileNameAndEnsureTargetFolderExists(file),'|', true);
                                    // The sort applies only to the table's DefaultView. The loop
                                    // below reads dt.Rows, which keeps the file's order, so the
                                    // grouping sees rows in file order.
                                    dt.DefaultView.Sort = "CustomerCode";
                                    List<RIOOutstandingClass> Data = new List<RIOOutstandingClass>();

                                    List<RIOOutstandingOrg> OutstandingOrg = new List<RIOOutstandingOrg>();
                                    //prefix is blank
                                    //invoice number as order number
                                    //erp ref id as invoice number

                                    foreach (DataRow r in dt.Rows)
                                    {
                                        OutstandingOrg.Add(new RIOOutstandingOrg()
                                        {
                                            CustomerCode = Utils.ToString(r["CustomerCode"]),
                                            DocumentDate = Utils.ToDateTime(r["DocumentDate"]),
                                            DocumentNumber = Utils.ToString(r["DocumentNumber"]),
                                            Amount = Utils.ToDouble(r["Amount"]),
                                            PendingAmount = Utils.ToDouble(r["PendingAmount"]),
                                        });
                                    }

                                    // Rows are grouped by customer code, and the pending amounts
                                    // are summed. Customers appear in the order their code first
                                    // occurs in the file. For example, two rows for one customer
                                    // with pending 100.5 and 49.5 give one entry with an
                                    // outstanding total of 150.5.
                                    foreach (var item in OutstandingOrg.GroupBy(a => new { a.CustomerCode }).Select(m => new { CustomerCode = m.Key.CustomerCode, Outstanding = m.Sum(x => x.PendingAmount) }))
                                    {
                                        RIOOutstandingClass d = new RIOOutstandingClass();
                                        d.customerCode = item.CustomerCode;
                                        // The total is formatted with two decimals, so the example
                                        // 150.5 is sent as "150.00"-style text, here "150.50". The
                                        // formatting follows the current culture's decimal
                                        // separator.
                                        d.totalOutstandingAmount = item.Outstanding.ToString("0.00");
                                        // The bill count is the number of rows for this customer,
                                        // so the two-row example yields "2". Credit notes and
                                        // credit limit are always sent as "0".
                                        d.totalOutstandingBills = OutstandingOrg.Where(x => x.CustomerCode == item.CustomerCode).Count().ToString();
                                        d.totalPendingCreditnotes = "0";
                                        d.creditLimit = "0";
                                        d.currentOutstanding = new List<RIOOutstandingItemClass>();
                                        // Each of the customer's rows becomes one bill line. The
                                        // due date and invoice date both come from DocumentDate in
                                        // yyyy-MM-dd form. The document number fills
                                        // invoiceNumber, erpRefId and the ordered field alike, and
                                        // days is always "0".
                                        foreach (var x in OutstandingOrg.Where(x => x.CustomerCode == item.CustomerCode))
                                        {
                                            d.currentOutstanding.Add(new RIOOutstandingItemClass()
                                            {
                                                balAmt = x.PendingAmount.ToString("0.00"),
                                                days = "0",
                                                dueDate = x.DocumentDate.ToString("yyyy-MM-dd"),
                                                invDate = x.DocumentDate.ToString("yyyy-MM-dd"),
                                                invoiceNumber = x.DocumentNumber,
                                                invPrefix = "",
                                                erpRefId = x.DocumentNumber, //same as invoice number
                                                ordered = x.DocumentNumber, //orderd and invoice is same.
                                                invAmt = x.Amount.ToString("0.00"),
                                            });
                                        }
                                        Data.Add(d);
                                    }

                                    if (Data.Count > 0)
                                    {
                                        // RecordCounter and CurrentRecordPos only drive the log
                                        // line and the loop test. The whole Data list is sent in
                                        // each pass.
                                        int RecordCounter = 0, CurrentRecordPos = 0;
                                        do
                                        {
                                            RecordCounter += CurrentRecordPos;
                                            // CurrentRecordPos is set to the full count, so the
                                            // loop condition Data.Count > CurrentRecordPos is
                                            // false after the first pass and the body runs once
                                            // per file. For 3 customers, the log shows Start=0,
                                            // Limit=3.
                                            CurrentRecordPos = Data.Count;
                                            log.InfoFormat("RetailIO Outstanding RecordCount Start={0},Limit={1}", RecordCounter, CurrentRecordPos);
                                            
                                            using (var client = new HttpClient())
                                            {
                                                client.BaseAddress = new System.Uri(url);
                                                log.InfoFormat("RetailIO Outstanding BaseURL {0}", url);

                                                var apiURL = string.Format("/distributorStoreInvoices/myInvoices/usingFile?fileZipped=true");
                                                log.InfoFormat("RetailIO Outstanding apiURL {0}", apiURL);

                                                // Headers are set on the client here because the
                                                // request is built by PostAsync, not by a separate
                                                // HttpRequestMessage. No Accept header is added for
                                                // this endpoint.
                                                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + UserId);
                                                client.DefaultRequestHeaders.Add("source", "api-client");
                                                client.DefaultRequestHeaders.Add("version", "1.0.0");
                                                var postData = new PostData() { data = Data.ToList<object>() };
                                                // ProcessJson writes the payload next to the source
                                                // file as a _json.txt file, zips it into a
                                                // timestamped zip in the same folder, deletes the
                                                // text file, and returns the zip's file name. It
                                                // returns an empty name if the text file is missing.
                                                var ZipFileName = ProcessJson(postData, file, Folder);

                                                // Create a new MultipartFormDataContent
                                                MultipartFormDataContent formData = new MultipartFormDataContent();
                                                log.InfoFormat("RetailIO Outstanding ZipFileName:{0}", ZipFileName);

                                                // Load the file content
                                                var streamContent = new StreamContent(File.OpenRead(Path.Combine(Folder, ZipFileName)));
                                                // The zip is read fully into memory and the stream
                                                // is disposed before sending. This releases the file
                                                // handle so the zip can be moved once the upload
                                                // succeeds.
                                                var fileBytes = streamContent.ReadAsByteArrayAsync().Result;
                                                // Closes the zip, so that it can be moved to PROCESSD.
                                                streamContent.Dispose();
                                                log.InfoFormat("RetailIO Outstanding Content Length:{0}", fileBytes.Length);

                                                // Create ByteArrayContent from the file content
                                                var fileContent = new ByteArrayContent(fileBytes);
                                                // The file part's own content type is set to
                                                // multipart/form-data. The part is added under the
                                                // form field name "file" with the zip's file name.
                                                fileContent.Headers.ContentType = new MediaTypeHeaderValue("multipart/form-data");

                                                // Add the file content to the form data
                                                formData.Add(fileContent, "file", Path.GetFileName(ZipFileName));

                                                // Create and send the POST request
                                                var response = client.PostAsync(apiURL, formData).Result;

                                                log.InfoFormat("RetailIO Outstanding StatusCode: {0}", response.StatusCode);
                                                log.InfoFormat("RetailIO Outstanding Response {0}", response.Content.ReadAsStringAsync().Result);

                                                // A 200 or 204 reply moves both files; any other
                                                // status leaves the source .os file and its zip in
                                                // the folder.
                                                if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.NoContent)
                                                {
                                                    try
                                                    {
                                                        // A failure to move the source file is only logged,
                                                        // so it neither adds to the collected error text nor
                                                        // stops the zip move below.
                                                        CommonUtils.MoveFile(Folder, "PROCESSD", file);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        log.InfoFormat("RetailIO Outstanding Exception Move {0}", ex);
                                                    }
                                                    finally
                                                    {
                                                        // The zip moves to PROCESSD only if it is no longer
                                                        // held open; otherwise it stays in the export
                                                        // folder.
                                                        if (CommonUtils.FileUnused(Path.Combine(Folder, ZipFileName)))
                                                            CommonUtils.MoveFile(Folder, "PROCESSD", Path.Combine(Folder, ZipFileName));
                                                    }
                                                    
                                                }
                                            }
                                        } while (Data.Count > CurrentRecordPos);
                                    }
                                }
                                catch (Exception ee)
                                {
                                    if (ee.Message.ToLower().Contains(improperFile))
                                    {
                                        CommonUtils.EnsureFolder(Folder, "INVALID");
                                        CommonUtils.MoveFile(Folder, "INVALID", file);
                                    }

                                    // Any parse, mapping, zip or network error for this file is
                                    // added to the combined message, and the loop moves on to the
                                    // next .os file.
                                    Exception += string.Format("\r\n Exception: {0} during uploading Outstanding file {1}", ee.Message, file);
                                    log.ErrorFormat("RetailIO Outstanding Exception ee {0}", ee);
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(Exception))
                            throw new Exception(Exception);
                    }
                    CommonUtils.Archive(Folder + "\\" + "PROCESSD");
                }
                return true;
            }
            catch (Exception e)
            {
                log.ErrorFormat("RetailIO Outstanding Exception e {0}", e);
                return false;
            }
        }

        /// <summary>
        /// This returns true without reading any files or making any request.
        /// </summary>
        public override async Task<bool> Salesmen(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            return true;
        }

        /// <summary>
        /// Sends scheme offers from .sch files. All rows for the same product code are merged into
        /// one entry whose scheme text lists every offer, separated by commas.
        /// </summary>
        public override async Task<bool> SchemeOffers(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var Folder = this.Folder;
                if (!string.IsNullOrEmpty(Folder))
                {
                    log.InfoFormat("RetailIO SchemeOffers websync folder {0}", Folder);
                    if (!CommonUtils.FolderExist(Folder, "Scheme Offer folder: {0} doesn't exist!"))
                        return false;
                    CommonUtils.EnsureFolder(Folder, "PROCESSD");
                    var files = Directory.GetFiles(Folder, UserId + "_*.sch");
                    if (files.Length > 0)
                    {
                        string Exception = string.Empty;
                        foreach (var file in files)
                        {
                            log.InfoFormat("RetailIO SchemeOffers file {0}", file);
                            if (File.Exists(file)
                                && Path.GetExtension(file).ToLower() == ".sch"
                                && CommonUtils.FileUnused(file)
                                )
                            {
                                try
                                {
                                    DataTable dt = CommonUtils.CSVtoDataTable(CommonUtils.RootFileNameAndEnsureTargetFolderExists(file),'|', true);
                                    List<RIOSchemeClass> Data = new List<RIOSchemeClass>();
                                    foreach (DataRow r in dt.Rows)
                                    {
                                        // A linear search looks for an entry already built for
                                        // this product code, so the merge works even when a
                                        // product's rows are not next to each other in the file.
                                        var d = Data.Find(x => x.distributorItemCode == Utils.ToString(r["ProductCode"]));
                                        if (d == null)
                                        {
                                            // The first row for a product sets the scheme text. If
                                            // SchemePercentage is above zero, it is that
                                            // percentage as text; otherwise it is Quantity "+"
                                            // FreeQuantity. For example, Quantity 10 and
                                            // FreeQuantity 1 give "10+1". The start date, expiry
                                            // date and percentage come only from this first row.
                                            Data.Add(new RIOSchemeClass()
                                            {
                                                distributorItemCode = Utils.ToString(r["ProductCode"]),
                                                scheme = Utils.ToDouble(r["SchemePercentage"]) > 0 ? Utils.ToString(r["SchemePercentage"]) : Utils.ToString(r["Quantity"]) + "+" + Utils.ToString(r["FreeQuantity"]), 
                                                SchemeFrom = Utils.ToString(r["SchemeStartDate"]),
                                                SchemeUpto = Utils.ToString(r["SchemeExpiryDate"]),
                                                PercentageScheme = Utils.ToString(r["SchemePercentage"]),
                                            });
                                        }
                                        else
                                        {
                                            // Later rows for the same product append to the text.
                                            // Continuing the example, a row with SchemePercentage
                                            // 5 turns "10+1" into "10+1,5". Dates from these later
                                            // rows are ignored.
                                            if (Utils.ToDouble(r["SchemePercentage"]) > 0)
                                                d.scheme = d.scheme + "," + Utils.ToString(r["SchemePercentage"]);
                                            else
                                                d.scheme = d.scheme + "," + Utils.ToString(r["Quantity"]) + "+" + Utils.ToString(r["FreeQuantity"]);
                                        }
                                    }
                                    
                                    if (Data.Count > 0)
                                    {
                                        using (var client = new HttpClient())
                                        {
                                            client.BaseAddress = new System.Uri(url);
                                            
                                            // Schemes are posted to the scheme endpoint, and the
                                            // JSON is logged before sending. Only 200 or 204 moves
                                            // the file.
                                            var apiURL = string.Format("/distributorStoreScheme/myScheme");

                                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                                            
                                            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, apiURL);
                                            httpRequestMessage.Headers.Add("Authorization", "Bearer " + UserId);
                                            httpRequestMessage.Headers.Add("source", "api-client");
                                            httpRequestMessage.Headers.Add("version", "1.0.0");
                                            var jsonString = JsonConvert.SerializeObject(new PostData() { data = Data.ToList<object>() });
                                            log.InfoFormat("RetailIO GetSchemes JString: {0}", jsonString);
                                            httpRequestMessage.Content = new StringContent(jsonString, System.Text.Encoding.UTF8, "application/json");
                                            var response = await client.SendAsync(httpRequestMessage);
                                            if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.NoContent)
                                                CommonUtils.MoveFile(Folder, "PROCESSD", file);
                                            log.InfoFormat("RetailIO GetSchemes Response {0}", response.Content.ReadAsStringAsync().Result);
                                        }
                                    }
                                }
                                catch (Exception ee)
                                {
                                    if (ee.Message.ToLower().Contains(improperFile))
                                    {
                                        CommonUtils.EnsureFolder(Folder, "INVALID");
                                        CommonUtils.MoveFile(Folder, "INVALID", file);
                                    }

                                    Exception += string.Format("\r\n Exception: {0} during uploading scheme file {1}", ee.Message, file);
                                    log.ErrorFormat("RetailIO SchemeOffers inner Exception {0}", ee);
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(Exception))
                            throw new Exception(Exception);
                    }
                    CommonUtils.Archive(Folder + "\\" + "PROCESSD");
                }
                return true;
            }
            catch (Exception e)
            {
                log.ErrorFormat("RetailIO SchemeOffers Exception {0}", e);
                return false;
            }
        }
        /// <summary>
        /// Reports one order as invoiced for each .invx file, using a PUT to the orders endpoint.
        /// The file's rows become that order's fulfilled items.
        /// </summary>
        public override async Task<bool> Invoices(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var Folder = this.Folder;
                if (!string.IsNullOrEmpty(Folder))
                {
                    log.InfoFormat("RetailIO Invoices websync folder {0}", Folder);
                    if (!CommonUtils.FolderExist(Folder, "Invoices folder: {0} doesn't exist!"))
                        return false;
                    CommonUtils.EnsureFolder(Folder, "PROCESSD");
                    // The four-letter .invx extension is matched by the pattern and checked again
                    // below.
                    var files = Directory.GetFiles(Folder, UserId + "_*.invx");
                    if (files.Length > 0)
                    {
                        string Exception = string.Empty;
                        foreach (var file in files)
                        {
                            if (File.Exists(file)
                                && Path.GetExtension(file).ToLower() == ".invx")
                            {
                                log.InfoFormat("RetailIO InvoicesLegacy file {0}", file);
                                if (CommonUtils.FileUnused(file))
                                {
                                    try
                                    {
                                        DataTable dt = CommonUtils.CSVtoDataTable(CommonUtils.RootFileNameAndEnsureTargetFolderExists(file),'|', true); 
                                        List<RIOOrderInvoiceStatus> Data = new List<RIOOrderInvoiceStatus>();
                                        List<RIOOrderInvoiceItemClass> items = new List<RIOOrderInvoiceItemClass>();
                                        // A file with a header but no rows is moved to PROCESSD
                                        // and archived at once without a request, then skipped.
                                        if (dt.Rows.Count <= 0)
                                        {
                                            CommonUtils.MoveFile(Folder, "PROCESSD", file);
                                            CommonUtils.Archive(Folder + "\\" + "PROCESSD");
                                            continue;
                                        }
                                        int index = 0;
                                        foreach (DataRow r in dt.Rows)
                                        {
                                            // Only the first row supplies the order details:
                                            // OrderNumber becomes both uniqueId and
                                            // erpReferenceId, BillNumber becomes the invoice
                                            // number, and the status is fixed as "Invoiced". Order
                                            // and bill numbers on later rows are not read.
                                            if (index == 0)
                                                Data.Add(new RIOOrderInvoiceStatus()
                                                {
                                                    uniqueId = Utils.ToString(r["OrderNumber"]),
                                                    invoiceNumber = Utils.ToString(r["BillNumber"]),
                                                    erpReferenceId = Utils.ToString(r["OrderNumber"]),
                                                    orderStatus = "Invoiced",
                                                });
                                            // Every row, including the first, adds one fulfilled
                                            // item with the supplier product code and the quantity
                                            // as text.
                                            items.Add(new RIOOrderInvoiceItemClass()
                                            {
                                                distributorItemCode = Utils.ToString(r["SupplierProductCode"]),
                                                fulfilledQuantity = Utils.ToString(r["Quantity"]),
                                            });
                                            index++;
                                        }
                                        if (Data.Count > 0)
                                        {
                                            // All items from the file are attached to the single
                                            // status entry, so a three-row file sends one order
                                            // with three fulfilled items.
                                            Data[0].fulfilledItems = items;
                                            using (var client = new HttpClient())
                                            {
                                                client.BaseAddress = new System.Uri(url);

                                                var apiURL = string.Format("/distributorStoreOrders/myOrders");

                                                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                                                // The order update uses PUT. As with the other
                                                // feeds, only a 200 or 204 reply moves the file.
                                                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, apiURL);
                                                httpRequestMessage.Headers.Add("Authorization", "Bearer " + UserId);
                                                httpRequestMessage.Headers.Add("source", "api-client");
                                                httpRequestMessage.Headers.Add("version", "1.0.0");
                                                var jsonString = JsonConvert.SerializeObject(new PostData() { data = Data.ToList<object>() });
                                                httpRequestMessage.Content = new StringContent(jsonString, System.Text.Encoding.UTF8, "application/json");
                                                var response = await client.SendAsync(httpRequestMessage);
                                                if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.NoContent)
                                                    CommonUtils.MoveFile(Folder, "PROCESSD", file);
                                                log.InfoFormat("RetailIO Invoices Response {0}", response.Content.ReadAsStringAsync().Result);
                                            }
                                        }
                                    }
                                    catch (Exception ee)
                                    {
                                        if (ee.Message.ToLower().Contains(improperFile))
                                        {
                                            CommonUtils.EnsureFolder(Folder, "INVALID");
                                            CommonUtils.MoveFile(Folder, "INVALID", file);
                                        }

                                        Exception += string.Format("\r\n Exception: {0} during uploading InvoicesLegacy file {1}", ee.Message, file);
                                        log.ErrorFormat("RetailIO InvoicesLegacy inner Exception ee {0}", ee);
                                    }
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(Exception))
                            throw new Exception(Exception);
                    }
                    CommonUtils.Archive(Folder + "\\" + "PROCESSD");
                }

                return true;
            }
            catch (Exception e)
            {
                log.ErrorFormat("RetailIO Invoices Exception {0}", e);
                return false;
            }
        }

        /// <summary>
        /// This returns true without reading any files or making any request.
        /// </summary>
        public override async Task<bool> Status(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            return true;
        }

        /// <summary>
        /// This returns true without reading any files or making any request.
        /// </summary>
        public override async Task<bool> Prices(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            return true;
        }

        /// <summary>
        /// Returns true only for a non-empty path that exists. When the check fails, it logs
        /// nonExistText with the folder name filled in at {0}, but only when that text is given.
        /// </summary>
        bool FolderExist(string folder, string nonExistText = null)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                if (!string.IsNullOrEmpty(nonExistText))
                    log.Error(string.Format(nonExistText, folder));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handler shaped for the UploadCompleted event. It reads "type|filename" from the
        /// request's user state and moves the named file based on the HTTP response.
        /// </summary>
        void OnUploadCompleted(object sender, RequestCompleteEventArgs e)
        {
            var Folder = this.Folder;
            string type = string.Empty;
            string filename = string.Empty;

            // A null user state becomes an empty string, which splits into a single empty element,
            // so type and filename both stay empty.
            string user = e.UserState != null ? Convert.ToString(e.UserState) : "";
            // The text before the first '|' is the type, and the text after it is the file name.
            // For example, "statements|a.txt" gives type "statements" and filename "a.txt".
            // Anything after a second '|' is ignored.
            string[] userInfo = user.Split('|');
            if (userInfo.Length == 1)
                type = userInfo[0];
            else if (userInfo.Length > 1)
            {
                type = userInfo[0];
                filename = userInfo[1];
            }

            // A present response is logged as an error with its content. The file is moved only
            // when that content contains the improper-file text.
            if (e.HttpResponse != null) //unknown error, intermittently is there
            {
                log.ErrorFormat("Sync {0}: Async Exception: {1}", user, e.HttpResponse.Content);
                // The content is lowercased before the check so the lowercase marker matches any
                // casing. The file then goes to INVALID, and that folder is archived.
                if (e.HttpResponse.Content.ToLower().Contains(improperFile))
                {
                    CommonUtils.MoveFile(Folder, "INVALID", filename);
                    CommonUtils.Archive(Folder  + "\\INVALID");
                }    
            }
            else if ((e.HttpResponse.StatusCode == System.Net.HttpStatusCode.OK))//test that status is OK
            {
                log.InfoFormat("Sync {0}: Async Success!", user);
                // Nothing is moved unless both the file name and the folder are known.
                if (!string.IsNullOrEmpty(filename) && !string.IsNullOrEmpty(Folder))
                {
                    // The statements type keeps its files in a subfolder named after the type, so
                    // the move and archive target that subfolder's PROCESSD. Every other type uses
                    // PROCESSD directly under the export folder.
                    if (type.Equals("statements", StringComparison.InvariantCultureIgnoreCase))
                    {
                        CommonUtils.MoveFile(Path.Combine(Folder, type), "PROCESSD", filename);
                        CommonUtils.Archive(Path.Combine(Folder, type) + "\\PROCESSD");
                    }
                    else
                    {
                        CommonUtils.MoveFile(Folder, "PROCESSD", filename);
                        CommonUtils.Archive(Folder + "\\PROCESSD");
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the payload, writes it next to the source file, and hands that text file to
        /// Archive. The return value is the zip's file name only, not its path, so callers combine
        /// it with BasePath themselves.
        /// </summary>
        public static string ProcessJson(PostData Content, string FileName, string BasePath)
        {
            var jsonString = JsonConvert.SerializeObject(Content);
            // The text file takes the source file's name without its extension, plus "_json.txt".
            // For example, U1_5.os in the export folder gives U1_5_json.txt in the same folder,
            // and any earlier file of that name is overwritten.
            var filePath = BasePath + "\\" + Path.GetFileNameWithoutExtension(FileName) + "_json.txt";
            File.WriteAllText(filePath, jsonString);
            // Archive zips the text file into BasePath and deletes it. It returns an empty string
            // if the text file is not found.
            return Archive(BasePath, filePath);
        }

        /// <summary>
        /// Zips one file into a new timestamped archive inside path, deletes the original, and
        /// returns the zip's file name. If the file does not exist, nothing is created or deleted
        /// and an empty string is returned.
        /// </summary>
        public static string Archive(string path, string filename)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            var files = Directory.GetFiles(path);
            var fi = new FileInfo(filename);
            if (fi.Exists)
            {
                // The name combines the local time to the second with the original name without
                // extension. For example, U1_5_json.txt gives a name of the form
                // <yyyyMMddHHmmss>_Json_U1_5_json.zip.
                string zFileName = String.Format("{0}_Json_{1}.zip", DateTime.Now.ToString("yyyyMMddHHmmss"), Path.GetFileNameWithoutExtension(filename));
                // The zip is opened at the target path and written when Save runs. Disposing it at
                // the end of the using block closes it before the source file is deleted.
                using (DotNetZip.ZipFile zip = new DotNetZip.ZipFile(Path.Combine(path, zFileName)))
                {
                    // If the archive already holds an entry with this file's name, that entry is
                    // removed first, so adding the file again does not fail on a duplicate name.
                    var entry = zip[fi.Name];
                    if (entry != null)
                        zip.RemoveEntry(entry);
                    // The file is placed at the root of the archive rather than under its original
                    // folder path.
                    zip.AddFile(fi.FullName, "\\");
                    zip.Save();
                }
                // The text file is deleted only after the zip has been saved, so the payload is
                // kept in exactly one place.
                fi.Delete();
                return zFileName;
            }
            // An empty name tells the caller that no zip was made. Outstanding would then try to
            // open the export folder itself as the zip.
            return "";
        }

    }
}
