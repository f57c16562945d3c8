/*
 * Uploads pipe-delimited export files from a local folder to a remote HTTP API, one method per
 * kind of data: customers, products, stock, outstanding balances, salesmen, scheme offers and
 * invoices. Each sync method lists the files whose names start with UserId and an underscore, maps
 * their rows to request objects, and POSTs them as a JSON array. It authenticates with a
 * distributor key header carrying UserId. A file moves into the PROCESSD subfolder only when the
 * relevant response is 200 or 204, and into INVALID when parsing fails with the "improper file!"
 * marker. Per-file errors are gathered and rethrown once, so a method returns false if any file
 * failed and true otherwise. The handler for the inherited UploadCompleted event applies the same
 * PROCESSD/INVALID rules to uploads reported by the base class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using RalnoLia.Core;
using LorbeRo.Common;
using Newtonsoft.Json;
using System.Linq;

namespace LorbeRo.Prompt
{
    /// <summary>
    /// Each sync override shares one shape: validate the folder, list matching files, convert and
    /// POST each file in its own try block, then archive PROCESSD. Only Invoices calls another
    /// method of this class, ConfirmDownload, before sending.
    /// </summary>
    public class PharmarackPush : Push
    {
        /// <summary>
        /// Export folder beneath the application's base directory. Every sync method and the
        /// completion handler read it, so all file kinds share one folder and are told apart only
        /// by extension.
        /// </summary>
        string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pharmarack", "Export");
        /// <summary>
        /// Kept lowercase because each check lowercases the exception or response text before
        /// searching for it, which makes the match case-insensitive on that side.
        /// </summary>
        string improperFile = "improper file!";

        /// <summary>
        /// Runs the event wiring and folder preparation once per instance, before any sync method
        /// can be called.
        /// </summary>
        public PharmarackPush()
        {
            // The base class raises UploadCompleted for its own asynchronous uploads. This
            // subscription routes those results into the PROCESSD/INVALID bookkeeping below.
            UploadCompleted += OnUploadCompleted;
            // The return value is discarded here. Only the call's effect on Folder matters.
            CommonUtils.RootFileNameAndEnsureTargetFolderExists(Folder);
        }

        /// <summary>
        /// Sends every ".ump" customer file for UserId to /GetParty. VendorId, Password, content
        /// and Company are accepted to match the base signature but are not read. It returns false
        /// when the folder is missing, when any file threw, or when anything outside the per-file
        /// blocks threw. HTTP statuses other than 200/204 do not make it false.
        /// </summary>
        public override async Task<bool> Customers(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = Folder;
                // Guards against an empty Folder before any file-system call. When the guard
                // fails, nothing is scanned and the method still returns true.
                if (!string.IsNullOrEmpty(folder))
                {
                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Customers websync folder {0}", folder));
                    // CommonUtils.FolderExist logs the message with the folder in place of {0}. A
                    // missing folder ends the run with false before anything is created.
                    if (!CommonUtils.FolderExist(folder, "Customer folder: {0} doesn't exist!")) return false;

                    // PROCESSD must exist before any file is moved into it and before it is
                    // archived at the end.
                    CommonUtils.EnsureFolder(folder, "PROCESSD");

                    // The pattern ties files to the account: with UserId "D12", "D12_001.ump"
                    // matches but "D13_001.ump" does not. The search covers only the top
                    // directory, so files already in PROCESSD or INVALID are not picked up again.
                    var SentFiles = Directory.GetFiles(folder, UserId + "_*.ump");
                    if (SentFiles.Length > 0)
                    {
                        var exception = string.Empty;
                        foreach (var file in SentFiles)
                        {
                            // For a three-character extension, the GetFiles pattern also matches
                            // longer extensions, so "D12_1.umpx" would be listed. This test keeps
                            // only true ".ump" files. The File.Exists test covers a file removed
                            // after the listing was taken.
                            if (File.Exists(file) && Path.GetExtension(file).ToLower() == ".ump")
                            {
                                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Customer file {0}", file));
                                // A file that fails this test is skipped without an error and
                                // stays in the folder, so a later run picks it up.
                                if (CommonUtils.FileUnused(file))
                                {
                                    try
                                    {
                                        // The path returned by
                                        // RootFileNameAndEnsureTargetFolderExists is what gets
                                        // parsed as pipe-delimited text. The columns are then read
                                        // by their names, so a renamed or missing column throws
                                        // here or in the loop.
                                        var data = CommonUtils.CSVtoDataTable(CommonUtils.RootFileNameAndEnsureTargetFolderExists(file), '|', true);
                                        // Only the customer and product uploads pass the table
                                        // through RemoveInvalids. The other kinds send the rows as
                                        // parsed.
                                        data = CommonUtils.RemoveInvalids(data);
                                        var rows = new List<CustomerClass>();
                                        foreach (DataRow row in data.Rows)
                                        {
                                            // Rows flagged in the "deleted" column are dropped
                                            // rather than sent. A file without that column makes
                                            // the DataRow indexer throw, which is recorded as a
                                            // failure for this file.
                                            if (!Utils.ToBoolean(row["deleted"]))
                                            {
                                                // FirmId is always "1", and Category, Locked and
                                                // Group are sent empty. The salesman fields become
                                                // empty strings when their columns are absent, so
                                                // older files without them still upload. PAN is sent
                                                // in CSTNumber and DrugLic1 in LicenseNumber.
                                                rows.Add(new CustomerClass
                                                {
                                                    FirmId = "1",
                                                    PartyCode = Utils.ToString(row["Code"]),
                                                    Address1 = Utils.ToString(row["Address1"]),
                                                    Address2 = Utils.ToString(row["Address2"]),
                                                    PartyName = Utils.ToString(row["Name"]),
                                                    Area = Utils.ToString(row["Area"]),
                                                    City = Utils.ToString(row["City"]),
                                                    Pincode = Utils.ToString(row["Pincode"]),
                                                    Telephone = Utils.ToString(row["Phone"]),
                                                    MobileNumber = Utils.ToString(row["Cell"]),
                                                    Email = Utils.ToString(row["Email"]),
                                                    CSTNumber = Utils.ToString(row["PAN"]),
                                                    GSTNumber = Utils.ToString(row["GSTIN"]),
                                                    LicenseNumber = Utils.ToString(row["DrugLic1"]),
                                                    Category = "",
                                                    Locked = "",
                                                    SalesmanName = data.Columns.Contains("SalesmanName") ? Utils.ToString(row["SalesmanName"]) : "",
                                                    SalesmanCode = data.Columns.Contains("SalesmanCode") ? Utils.ToString(row["SalesmanCode"]) : "",
                                                    Group = "",
                                                });
                                            }
                                        }

                                        // A file whose rows are all deleted makes no request and
                                        // is not moved, so it is read again on every run.
                                        if (rows.Count > 0)
                                        {
                                            // Each file gets its own HttpClient, disposed when the
                                            // file is done. The base address comes from url and
                                            // the path below is joined onto it.
                                            using (var client = new HttpClient())
                                            {
                                                // url must be an absolute URI. Otherwise the Uri
                                                // constructor throws, and the per-file catch records
                                                // the failure for every file in turn.
                                                client.BaseAddress = new Uri(url);
                                                string apiURL = string.Format($"/GetParty");
                                                var request = new HttpRequestMessage(HttpMethod.Post, apiURL);
                                                request.Headers.Add("Accept", "application/json");
                                                // UserId doubles as the API key, the same value that
                                                // selected the files.
                                                request.Headers.Add("DISTRIBUTORAPIKEY", UserId);
                                                request.Headers.Add("BILLINGSOFTWAREAPIKEY", "YOUR_BILLINGSOFTWARE_API_KEY");

                                                // The whole file goes out as a single JSON array of
                                                // customer objects in one request.
                                                string jsonString = JsonConvert.SerializeObject(rows);
                                                request.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                                                var response = await client.SendAsync(request);

                                                // 200 and 204 are the only accepted answers. Any
                                                // other status leaves the file in the export folder
                                                // without raising an error, so it is resent on the
                                                // next run and the method can still return true.
                                                if ((response.StatusCode == System.Net.HttpStatusCode.OK) || (response.StatusCode == System.Net.HttpStatusCode.NoContent))
                                                {
                                                    CommonUtils.MoveFile(folder, "PROCESSD", file);
                                                }
                                                // The body is logged for every status, so rejections
                                                // are visible only in the log.
                                                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Customer Response {0}", response.Content.ReadAsStringAsync().Result));
                                            }
                                        };
                                    }
                                    catch (Exception exc)
                                    {
                                        // Only a failure whose message carries the "improper
                                        // file!" marker quarantines the file in INVALID. Other
                                        // errors, such as network faults, leave it in place for a
                                        // retry.
                                        if (exc.Message.ToLower().Contains(improperFile))
                                        {
                                            CommonUtils.EnsureFolder(folder, "INVALID");
                                            CommonUtils.MoveFile(folder, "INVALID", file);
                                        }

                                        // Messages from all failing files are concatenated, so one
                                        // bad file does not stop the others. With three files
                                        // where the second fails, the first and third are still
                                        // sent and moved.
                                        exception += string.Format("\r\n Exception: {0} during uploading customer file {1}", exc.Message, file);
                                        Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Customer inner Exception ee {0}", exc));
                                    }
                                }
                            }
                        }
                        // Rethrowing here sends control to the outer catch, so the method returns
                        // false and the PROCESSD archive below is skipped for this run.
                        if (!string.IsNullOrEmpty(exception)) throw new Exception(exception);
                    }
                    // Runs only when no file failed, including when no file matched at all.
                    CommonUtils.Archive(folder + "\\PROCESSD");
                }
                // Reached on success, and also when Folder is empty.
                return true;
            }
            catch (Exception e)
            {
                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Customer Exception {0}", e));
                // Every error that escapes the per-file handling ends here as a logged false
                // instead of a faulted task.
                return false;
            }
        }

        /// <summary>
        /// Sends ".uum" product files to /GetProducts, following the same file, status and error
        /// rules as Customers. Deleted rows are skipped and invalid rows removed first.
        /// </summary>
        public override async Task<bool> Products(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = Folder;
                if (!string.IsNullOrEmpty(folder))
                {
                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Products websync folder {0}", folder));
                    if (!CommonUtils.FolderExist(folder, "Product folder: {0} doesn't exist!")) return false;

                    CommonUtils.EnsureFolder(folder, "PROCESSD");

                    // As with ".ump", this three-letter extension is matched loosely by GetFiles,
                    // so the extension test below is what limits the set.
                    var SentFiles = Directory.GetFiles(folder, UserId + "_*.uum");
                    if (SentFiles.Length > 0)
                    {
                        var exception = string.Empty;
                        foreach (var file in SentFiles)
                        {
                            Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Products file {0}", file));
                            // The file is logged before the checks here, unlike Customers, so
                            // skipped files also show up in the log.
                            if (File.Exists(file) && Path.GetExtension(file).ToLower() == ".uum" && CommonUtils.FileUnused(file))
                            {
                                try
                                {
                                    var data = CommonUtils.CSVtoDataTable(CommonUtils.RootFileNameAndEnsureTargetFolderExists(file), '|', true);
                                    data = CommonUtils.RemoveInvalids(data);
                                    var rows = new List<ProductClass>();
                                    foreach (DataRow row in data.Rows)
                                    {
                                        // A missing "deleted" column throws for the whole file,
                                        // the same as for customers.
                                        if (!Utils.ToBoolean(row["deleted"]))
                                        {
                                            // ProductPack fills Packing, BoxPacking and
                                            // CasePacking alike. Prices are formatted to two
                                            // decimals: an MRP of 45.5 is sent as "45.50".
                                            // TotalStock falls back to "0" without a Closing
                                            // column. Column-name lookups on a DataTable fall back
                                            // to a case-insensitive match, so "closing" and
                                            // "Closing" resolve to the same column.
                                            rows.Add(new ProductClass
                                            {
                                                FirmId = "1",
                                                ProductName = Utils.ToString(row["ProductName"]),
                                                ProductCode = Utils.ToString(row["ProductCode"]),
                                                Packing = Utils.ToString(row["ProductPack"]),
                                                BoxPacking = Utils.ToString(row["ProductPack"]),
                                                CasePacking = Utils.ToString(row["ProductPack"]),
                                                MRP = Utils.ToDouble(row["MRP"]).ToString("0.00"),
                                                PTR = Utils.ToDouble(row["PTR"]).ToString("0.00"),
                                                GSTPercentage = "0.00",
                                                VPTR = "0.00",
                                                PTS = Utils.ToDouble(row["PTS"]).ToString("0.00"),
                                                ManufacturerName = Utils.ToString(row["DivisionName"]),
                                                ManufacturerCode = Utils.ToString(row["DivisionCode"]),
                                                CompanyName = Utils.ToString(row["CompanyName"]),
                                                CompanyCode = Utils.ToString(row["CompanyCode"]),
                                                Contents = "",
                                                Category = "",
                                                Locked = "",
                                                MinOrderQty = "",
                                                MaxOrderQty = "",
                                                HSNCode = data.Columns.Contains("HSN") ? Utils.ToString(row["HSN"]) : "",
                                                TotalStock = data.Columns.Contains("closing") ? Utils.ToDouble(row["Closing"]).ToString("0.00") : "0",
                                            });
                                        }
                                    }

                                    // An empty product list makes no request and leaves the file
                                    // in place.
                                    if (rows.Count > 0)
                                    {
                                        using (var client = new HttpClient())
                                        {
                                            client.BaseAddress = new Uri(url);
                                            string apiURL = string.Format($"/GetProducts");

                                            var request = new HttpRequestMessage(HttpMethod.Post, apiURL);
                                            request.Headers.Add("accept", "application/json");
                                            request.Headers.Add("DISTRIBUTORAPIKEY", UserId);
                                            request.Headers.Add("BILLINGSOFTWAREAPIKEY", "YOUR_BILLINGSOFTWARE_API_KEY");

                                            string jsonString = JsonConvert.SerializeObject(rows);
                                            request.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                                            var response = await client.SendAsync(request);

                                            if ((response.StatusCode == System.Net.HttpStatusCode.OK) || (response.StatusCode == System.Net.HttpStatusCode.NoContent))
                                            {
                                                // A move to PROCESSD happens only on 200 or 204, so
                                                // a product file can be resent many times until the
                                                // API accepts it.
                                                CommonUtils.MoveFile(folder, "PROCESSD", file);
                                            }
                                            Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Products Response {0}", response.Content.ReadAsStringAsync().Result));
                                        }
                                    };
                                }
                                catch (Exception exc)
                                {
                                    // The quarantine rule is the same as for customers. The
                                    // failure text still goes into the combined exception.
                                    if (exc.Message.ToLower().Contains(improperFile))
                                    {
                                        CommonUtils.EnsureFolder(folder, "INVALID");
                                        CommonUtils.MoveFile(folder, "INVALID", file);
                                    }

                                    exception += string.Format("\r\n Exception: {0} during uploading product file {1}", exc.Message, file);
                                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Products Exception {0}", exc));
                                }
                            }
                        }
                        // Any recorded failure makes the method return false and skips the
                        // archive.
                        if (!string.IsNullOrEmpty(exception)) throw new Exception(exception);
                    }
                    // Every ".uum" file either succeeded or was skipped before this point.
                    CommonUtils.Archive(folder + "\\PROCESSD");
                }

                return true;
            }
            catch (Exception e)
            {
                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Products Exception {0}", e));
                return false;
            }
        }

        /// <summary>
        /// Sends ".stk" stock files to /GetProductsStock, one object per row with the product code
        /// and closing quantity. Unlike products, rows are neither filtered by a deleted flag nor
        /// passed through RemoveInvalids. An empty file is treated as done without a request.
        /// </summary>
        public override async Task<bool> Stock(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = Folder;
                if (!string.IsNullOrEmpty(folder))
                {
                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Stock websync folder {0}", folder));
                    if (!CommonUtils.FolderExist(folder, "Stock folder: {0} doesn't exist!")) return false;

                    CommonUtils.EnsureFolder(folder, "PROCESSD");

                    // Stock files sit in the same folder as the other kinds and are told apart
                    // only by extension.
                    var SentFiles = Directory.GetFiles(folder, UserId + "_*.stk");
                    if (SentFiles.Length > 0)
                    {
                        var exception = string.Empty;
                        foreach (var file in SentFiles)
                        {
                            Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Stock file {0}", file));
                            if (File.Exists(file) && Path.GetExtension(file).ToLower() == ".stk" && CommonUtils.FileUnused(file))
                            {
                                try
                                {
                                    // Stock skips RemoveInvalids, so every parsed row is mapped.
                                    var data = CommonUtils.CSVtoDataTable(CommonUtils.RootFileNameAndEnsureTargetFolderExists(file), '|', true);
                                    // An empty table takes the else branch, which moves and
                                    // archives the file at once, so it does not wait in the folder
                                    // forever.
                                    if (data.Rows.Count > 0)
                                    {
                                        var rows = new List<StockClass>();
                                        foreach (DataRow row in data.Rows)
                                        {
                                            // Closing is formatted to two decimals, so "7" becomes
                                            // "7.00". A missing ProductCode or Closing column
                                            // throws and fails this file.
                                            rows.Add(new StockClass
                                            {
                                                FirmId = "1",
                                                ProductCode = Utils.ToString(row["ProductCode"]),
                                                TotalStock = Utils.ToDouble(row["Closing"]).ToString("0.00"),
                                            });
                                        }

                                        if (rows.Count > 0)
                                        {
                                            using (var client = new HttpClient())
                                            {
                                                client.BaseAddress = new Uri(url);
                                                string apiURL = string.Format($"/GetProductsStock");

                                                var request = new HttpRequestMessage(HttpMethod.Post, apiURL);
                                                request.Headers.Add("Accept", "application/json");
                                                request.Headers.Add("DISTRIBUTORAPIKEY", UserId);
                                                request.Headers.Add("BILLINGSOFTWAREAPIKEY", "YOUR_BILLINGSOFTWARE_API_KEY");

                                                string jsonString = JsonConvert.SerializeObject(rows);
                                                try
                                                {
                                                    // A copy of the JSON body is written to
                                                    // PROCESSD\Stock.json before sending, replacing the
                                                    // copy from the previous file. Only the last stock
                                                    // payload sent is kept.
                                                    string Stockpath = System.IO.Path.Combine(folder, "PROCESSD", "Stock.json");
                                                    if (System.IO.File.Exists(Stockpath))
                                                    {
                                                        System.IO.File.Delete(Stockpath);
                                                    }
                                                    System.IO.File.WriteAllText(Stockpath, jsonString);
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Failing to write the copy is logged and ignored,
                                                    // so the upload itself still proceeds.
                                                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Stocks Write File Exception: {0}", ex));
                                                }

                                                request.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                                                var response = await client.SendAsync(request);

                                                // The same 200/204 rule decides whether the stock
                                                // file is moved.
                                                if ((response.StatusCode == System.Net.HttpStatusCode.OK) || (response.StatusCode == System.Net.HttpStatusCode.NoContent))
                                                {
                                                    CommonUtils.MoveFile(folder, "PROCESSD", file);
                                                }
                                                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Stocks Response {0}", response.Content.ReadAsStringAsync().Result));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An empty stock file is moved and PROCESSD archived here,
                                        // inside the loop, as well as at the end when nothing
                                        // fails.
                                        CommonUtils.MoveFile(folder, "PROCESSD", file);
                                        CommonUtils.Archive(folder + "\\PROCESSD");
                                    }
                                }
                                catch (Exception exc)
                                {
                                    // Quarantine follows the same marker rule as the other kinds.
                                    if (exc.Message.ToLower().Contains(improperFile))
                                    {
                                        CommonUtils.EnsureFolder(folder, "INVALID");
                                        CommonUtils.MoveFile(folder, "INVALID", file);
                                    }

                                    exception += string.Format("\r\n Exception: {0} during uploading stock file {1}", exc.Message, file);
                                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Stock Exception ee {0}", exc));
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(exception)) throw new Exception(exception);
                    }
                    // Skipped when any stock file failed, because the throw above jumps past it.
                    CommonUtils.Archive(folder + "\\PROCESSD");
                }

                return true;
            }
            catch (Exception e)
            {
                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Stock Exception e {0}", e));
                return false;
            }
        }

        /// <summary>
        /// Sends ".os" outstanding-balance files to /Outstanding, one entry per row with no
        /// deleted-row filter. Every entry is typed "Debit" with FirmId as the number 1. The status
        /// code is logged before the usual 200/204 move rule is applied.
        /// </summary>
        public override async Task<bool> Outstanding(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = Folder;
                if (!string.IsNullOrEmpty(folder))
                {
                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Outstanding websync folder {0}", folder));
                    if (!CommonUtils.FolderExist(folder, "Outstanding folder: {0} doesn't exist!")) return false;

                    CommonUtils.EnsureFolder(folder, "PROCESSD");

                    var SentFiles = Directory.GetFiles(folder, UserId + "_*.os");
                    if (SentFiles.Length > 0)
                    {
                        var exception = string.Empty;
                        foreach (var file in SentFiles)
                        {
                            Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Outstanding file {0}", file));
                            if (File.Exists(file) && Path.GetExtension(file).ToLower() == ".os" && CommonUtils.FileUnused(file))
                            {
                                try
                                {
                                    // No RemoveInvalids pass here, so each parsed row becomes one
                                    // entry.
                                    var data = CommonUtils.CSVtoDataTable(CommonUtils.RootFileNameAndEnsureTargetFolderExists(file), '|', true);
                                    var rows = new List<OutstandingClass>();
                                    foreach (DataRow row in data.Rows)
                                    {
                                        // The received amount is derived as Amount minus
                                        // PendingAmount, and the balance is PendingAmount. For
                                        // Amount 1000 and PendingAmount 250, ReceivedAmount is 750
                                        // and TotalBalance is 250. A pending amount larger than
                                        // the amount yields a negative received amount.
                                        // CreditNoteAmount is the fixed string "0.00".
                                        rows.Add(new OutstandingClass
                                        {
                                            FirmId = 1,
                                            PartyCode = Utils.ToString(row["CustomerCode"]),
                                            InvoiceNo = Utils.ToString(row["DocumentNumber"]),
                                            InvoiceDate = Utils.ToString(row["DocumentDate"]),
                                            InvoiceType = "Debit",
                                            InvoiceAmount = Utils.ToDouble(row["Amount"]),
                                            PharmarackOrderNo = "",
                                            CreditNoteAmount = "0.00",
                                            ReceivedAmount = Utils.ToDouble(row["Amount"]) - Utils.ToDouble(row["PendingAmount"]),
                                            TotalBalance = Utils.ToDouble(row["PendingAmount"]),
                                            Salesman = ""
                                        });
                                    }

                                    // With no rows, no request is made and the file stays in the
                                    // folder.
                                    if (rows.Count > 0)
                                    {
                                        using (var client = new HttpClient())
                                        {
                                            client.BaseAddress = new Uri(url);
                                            // The base URL and path are logged separately because
                                            // only this method and ConfirmDownload log them.
                                            Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Outstanding BaseURL {0}", url));
                                            string apiURL = string.Format($"/Outstanding");
                                            Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Outstanding apiURL {0}", apiURL));

                                            var request = new HttpRequestMessage(HttpMethod.Post, apiURL);
                                            request.Headers.Add("Accept", "application/json");
                                            request.Headers.Add("DISTRIBUTORAPIKEY", UserId);
                                            request.Headers.Add("BILLINGSOFTWAREAPIKEY", "YOUR_BILLINGSOFTWARE_API_KEY");

                                            string jsonString = JsonConvert.SerializeObject(rows);
                                            request.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                                            var response = await client.SendAsync(request);

                                            // The status is logged before the move decision, so a
                                            // non-200/204 answer that leaves the file in place can
                                            // be traced.
                                            Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Outstanding StatusCode: {0}", response.StatusCode));
                                            // The move follows the same rule as the other kinds.
                                            if ((response.StatusCode == System.Net.HttpStatusCode.OK) || (response.StatusCode == System.Net.HttpStatusCode.NoContent))
                                            {
                                                CommonUtils.MoveFile(folder, "PROCESSD", file);
                                            }
                                            Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Outstanding Response {0}", response.Content.ReadAsStringAsync().Result));
                                        }
                                    };
                                }
                                catch (Exception exc)
                                {
                                    // An INVALID folder is created on demand, only when a file
                                    // actually needs quarantining.
                                    if (exc.Message.ToLower().Contains(improperFile))
                                    {
                                        CommonUtils.EnsureFolder(folder, "INVALID");
                                        CommonUtils.MoveFile(folder, "INVALID", file);
                                    }

                                    exception += string.Format("\r\n Exception: {0} during uploading Outstanding file {1}", exc.Message, file);
                                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Outstanding Exception ee {0}", exc));
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(exception)) throw new Exception(exception);
                    }
                    CommonUtils.Archive(folder + "\\PROCESSD");
                }
                return true;
            }
            catch (Exception e)
            {
                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Outstanding Exception e {0}", e));
                return false;
            }
        }

        /// <summary>
        /// Sends ".sm" salesman files to /GetSalesmans as name and code pairs taken from UserName
        /// and UserCode. The file, status and error handling is the same as in the other sync
        /// methods.
        /// </summary>
        public override async Task<bool> Salesmen(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = Folder;
                if (!string.IsNullOrEmpty(folder))
                {
                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Salesman websync folder {0}", folder));
                    if (!CommonUtils.FolderExist(folder, "Salesman folder: {0} doesn't exist!")) return false;

                    CommonUtils.EnsureFolder(folder, "PROCESSD");

                    // A two-letter extension is not subject to the longer-extension matching of
                    // three-letter patterns. The explicit test below still applies.
                    var SentFiles = Directory.GetFiles(folder, UserId + "_*.sm");
                    if (SentFiles.Length > 0)
                    {
                        var exception = string.Empty;
                        foreach (var file in SentFiles)
                        {
                            Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Salesman file {0}", file));
                            // Locked files are left for later, as elsewhere.
                            if (File.Exists(file) && Path.GetExtension(file).ToLower() == ".sm" && CommonUtils.FileUnused(file))
                            {
                                try
                                {
                                    var data = CommonUtils.CSVtoDataTable(CommonUtils.RootFileNameAndEnsureTargetFolderExists(file), '|', true);
                                    var rows = new List<SalesmanClass>();
                                    foreach (DataRow row in data.Rows)
                                    {
                                        // Every row becomes a salesman entry under FirmId "1".
                                        // There is no deleted-row filter.
                                        rows.Add(new SalesmanClass
                                        {
                                            FirmId = "1",
                                            SalesmanName = Utils.ToString(row["UserName"]),
                                            SalesmanCode = Utils.ToString(row["UserCode"])
                                        });
                                    }

                                    if (rows.Count > 0)
                                    {
                                        using (var client = new HttpClient())
                                        {
                                            client.BaseAddress = new Uri(url);
                                            string apiURL = string.Format($"/GetSalesmans");

                                            var request = new HttpRequestMessage(HttpMethod.Post, apiURL);
                                            request.Headers.Add("Accept", "application/json");
                                            request.Headers.Add("DISTRIBUTORAPIKEY", UserId);
                                            request.Headers.Add("BILLINGSOFTWAREAPIKEY", "YOUR_BILLINGSOFTWARE_API_KEY");

                                            string jsonString = JsonConvert.SerializeObject(rows);
                                            request.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                                            var response = await client.SendAsync(request);

                                            // The file moves only when the API accepts the whole
                                            // list in a single request.
                                            if ((response.StatusCode == System.Net.HttpStatusCode.OK) || (response.StatusCode == System.Net.HttpStatusCode.NoContent))
                                            {
                                                CommonUtils.MoveFile(folder, "PROCESSD", file);
                                            }
                                            Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Salesman Response {0}", response.Content.ReadAsStringAsync().Result));
                                        }
                                    };
                                }
                                catch (Exception exc)
                                {
                                    if (exc.Message.ToLower().Contains(improperFile))
                                    {
                                        CommonUtils.EnsureFolder(folder, "INVALID");
                                        CommonUtils.MoveFile(folder, "INVALID", file);
                                    }

                                    exception += string.Format("\r\n Exception: {0} during uploading Salesman file {1}", exc.Message, file);
                                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Salesman Exception ee {0}", exc));
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(exception)) throw new Exception(exception);
                    }
                    CommonUtils.Archive(folder + "\\PROCESSD");
                }

                return true;
            }
            catch (Exception e)
            {
                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Salesman Exception e {0}", e));
                return false;
            }
        }

        /// <summary>
        /// Sends ".sch" scheme files to /GetSchemes, one scheme per row, keyed by product code.
        /// Start and expiry dates are passed through as the text found in the file.
        /// </summary>
        public override async Task<bool> SchemeOffers(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = Folder;
                if (!string.IsNullOrEmpty(folder))
                {
                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt SchemeOffers websync folder {0}", folder));
                    if (!CommonUtils.FolderExist(folder, "Scheme Offer folder: {0} doesn't exist!")) return false;

                    CommonUtils.EnsureFolder(folder, "PROCESSD");

                    // ".sch" is three letters, so GetFiles can also list longer extensions that
                    // start with it. The extension test below filters them out.
                    var SentFiles = Directory.GetFiles(folder, UserId + "_*.sch");
                    if (SentFiles.Length > 0)
                    {
                        var exception = string.Empty;
                        foreach (var file in SentFiles)
                        {
                            Utils.InserLogPharmarack(string.Format("Pharmarack Prompt SchemeOffers file {0}", file));
                            if (File.Exists(file) && Path.GetExtension(file).ToLower() == ".sch" && CommonUtils.FileUnused(file))
                            {
                                try
                                {
                                    var data = CommonUtils.CSVtoDataTable(CommonUtils.RootFileNameAndEnsureTargetFolderExists(file), '|', true);
                                    var rows = new List<SchemeClass>();
                                    foreach (DataRow row in data.Rows)
                                    {
                                        // The quantity and free quantity are joined with a plus
                                        // sign: Quantity 10 and FreeQuantity 2 give "10+2".
                                        // SchemePercentage is sent as its raw text.
                                        rows.Add(new SchemeClass
                                        {
                                            FirmId = "1",
                                            ProductCode = Utils.ToString(row["ProductCode"]),
                                            Scheme = Utils.ToString(row["Quantity"]) + "+" + Utils.ToString(row["FreeQuantity"]),
                                            SchemeFrom = Utils.ToString(row["SchemeStartDate"]),
                                            SchemeUpto = Utils.ToString(row["SchemeExpiryDate"]),
                                            PercentageScheme = Utils.ToString(row["SchemePercentage"])
                                        });
                                    }

                                    if (rows.Count > 0)
                                    {
                                        using (var client = new HttpClient())
                                        {
                                            client.BaseAddress = new Uri(url);
                                            string apiURL = string.Format($"/GetSchemes");
                                            var request = new HttpRequestMessage(HttpMethod.Post, apiURL);
                                            request.Headers.Add("Accept", "application/json");
                                            request.Headers.Add("DISTRIBUTORAPIKEY", UserId);
                                            request.Headers.Add("BILLINGSOFTWAREAPIKEY", "YOUR_BILLINGSOFTWARE_API_KEY");

                                            string jsonString = JsonConvert.SerializeObject(rows);
                                            request.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                                            var response = await client.SendAsync(request);

                                            // The scheme file moves to PROCESSD only on 200 or
                                            // 204.
                                            if ((response.StatusCode == System.Net.HttpStatusCode.OK) || (response.StatusCode == System.Net.HttpStatusCode.NoContent))
                                            {
                                                CommonUtils.MoveFile(folder, "PROCESSD", file);
                                            }
                                            Utils.InserLogPharmarack(string.Format("Pharmarack Prompt GetSchemes Response {0}", response.Content.ReadAsStringAsync().Result));
                                        }
                                    };
                                }
                                catch (Exception exc)
                                {
                                    // Marker-based quarantine, as in the other methods.
                                    if (exc.Message.ToLower().Contains(improperFile))
                                    {
                                        CommonUtils.EnsureFolder(folder, "INVALID");
                                        CommonUtils.MoveFile(folder, "INVALID", file);
                                    }

                                    exception += string.Format("\r\n Exception: {0} during uploading scheme file {1}", exc.Message, file);
                                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt SchemeOffers inner Exception {0}", exc));
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(exception)) throw new Exception(exception);
                    }
                    CommonUtils.Archive(folder + "\\PROCESSD");
                }
                return true;
            }
            catch (Exception e)
            {
                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt SchemeOffers Exception {0}", e));
                return false;
            }
        }

        /// <summary>
        /// Sends ".invx" files, each treated as one invoice whose rows are its line items. For each
        /// file it first reports the order as processed through ConfirmDownload. Then it posts the
        /// invoice header to /GetInvoices and the line items to /GetInvoiceDetails. A failed
        /// confirmation aborts the file before either post.
        /// </summary>
        public override async Task<bool> Invoices(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = Folder;
                if (!string.IsNullOrEmpty(folder))
                {
                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Invoices websync folder {0}", folder));
                    if (!CommonUtils.FolderExist(folder, "Invoices folder: {0} doesn't exist!")) return false;

                    CommonUtils.EnsureFolder(folder, "PROCESSD");

                    // The four-letter ".invx" pattern is matched exactly, so no longer extensions
                    // are listed.
                    var SentFiles = Directory.GetFiles(folder, UserId + "_*.invx");
                    if (SentFiles.Length > 0)
                    {

                        var exception = string.Empty;
                        foreach (var file in SentFiles)
                        {
                            // The extension test runs before the log line, so only true ".invx"
                            // files are logged.
                            if (File.Exists(file) && Path.GetExtension(file).ToLower() == ".invx")
                            {
                                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt InvoicesLegacy file {0}", file));
                                if (CommonUtils.FileUnused(file))
                                {
                                    try
                                    {
                                        // The resolved path is kept because it is also used in the
                                        // confirmation-failure message.
                                        var fileWithName = CommonUtils.RootFileNameAndEnsureTargetFolderExists(file);
                                        var data = CommonUtils.CSVtoDataTable(fileWithName, '|', true);
                                        var dataStatus = new List<OrderProcessedStatus>();
                                        var dataStatusDetails = new List<OrderProcessedStatusItem>();
                                        var Data = new List<InvoiceClass>();
                                        var DataItems = new List<InvoiceItemClass>();
                                        // An empty invoice file is moved and archived straight
                                        // away. The continue then skips the confirmation and both
                                        // posts.
                                        if (data.Rows.Count <= 0)
                                        {
                                            CommonUtils.MoveFile(folder, "PROCESSD", file);
                                            CommonUtils.Archive(folder + "\\PROCESSD");
                                            continue; ;
                                        }

                                        // j counts rows so the header objects are built from the
                                        // first row only.
                                        int j = 0;
                                        foreach (DataRow row in data.Rows)
                                        {
                                            // The header values come from row 0. Later rows must
                                            // carry the same bill and order, since their header
                                            // columns are never read.
                                            if (j == 0)
                                            {
                                                Data.Add(new InvoiceClass
                                                {
                                                    FirmId = 1,
                                                    PartyCode = Utils.ToString(row["BuyerID"]),
                                                    InvoiceNo = Utils.ToString(row["BillNumber"]),
                                                    InvoiceDate = Utils.ToString(row["BillDate"]),
                                                    PharmarackOrderNumber = Utils.ToString(row["OrderNumber"]),
                                                    OverallDiscountPercent = Utils.ToDouble(row["Discount"]),
                                                    OverallDiscountAmount = Utils.ToDouble(row["DiscountAmount"]),
                                                    CreditNoteAmount = 0.0,
                                                    InvoiceAmount = Utils.ToDouble(row["NetInvoiceAmount"]),
                                                    ReceivedAmount = 0.0,
                                                    OtherAjustmentAmount = 0.0
                                                });
                                                // The status record formats OrderDate and BillDate
                                                // as MM/dd/yyyy, a different format from the line
                                                // items below. Its PartyCode comes from BuyerCode,
                                                // while the invoice header and items use BuyerID.
                                                dataStatus.Add(new OrderProcessedStatus
                                                {
                                                    FirmId = 1,
                                                    OrderNo = Utils.ToString(row["OrderNumber"]),
                                                    Status = "Processed",
                                                    OrderDate = Utils.ToDateTime(row["OrderDate"]).ToString("MM/dd/yyyy"),
                                                    InvoiceDate = Utils.ToDateTime(row["BillDate"]).ToString("MM/dd/yyyy"),
                                                    PartyCode = Utils.ToString(row["BuyerCode"]),
                                                    InvoiceNo = Utils.ToString(row["BillNumber"]),
                                                    OrderDetails = new List<OrderProcessedStatusItem>()
                                                });
                                            }
                                            // Every row, including the first, adds an order line
                                            // whose processed quantity equals the ordered quantity
                                            // and whose PTR is the row Rate formatted to two
                                            // decimals.
                                            dataStatusDetails.Add(new OrderProcessedStatusItem
                                            {
                                                Item = Utils.ToString(row["SupplierProductName"]),
                                                ItemDetailId = Utils.ToString(row["SupplierProductCode"]),
                                                OrderQty = Utils.ToString(row["Quantity"]),
                                                ProcessedQty = Utils.ToString(row["Quantity"]),
                                                ProcessedPTR = Utils.ToDouble(row["Rate"]).ToString("0.00"),
                                                ProcessedMRP = Utils.ToDouble(row["MRP"]).ToString("0.00"),
                                            });


                                            // Every row also becomes an invoice item, with
                                            // BillDate reformatted as "yyyy-MM-dd HH:mm:ss" and
                                            // all amounts sent as numbers. A file of five rows
                                            // gives one header, one status and five items.
                                            DataItems.Add(new InvoiceItemClass
                                            {
                                                FirmId = 1,
                                                PartyCode = Utils.ToString(row["BuyerID"]),
                                                InvoiceNo = Utils.ToString(row["BillNumber"]),
                                                InvoiceDate = Utils.ToDateTime(row["BillDate"]).ToString("yyyy-MM-dd HH:mm:ss"),
                                                PharmarackOrderNumber = Utils.ToString(row["OrderNumber"]),
                                                ProductCode = Utils.ToString(row["SupplierProductCode"]),
                                                Rate = Utils.ToDouble(row["Rate"]),
                                                MRP = Utils.ToDouble(row["MRP"]),
                                                TotalQuantity = Utils.ToDouble(row["Quantity"]),
                                                Free = Utils.ToDouble(row["FreeQuantity"]),
                                                BatchNo = Utils.ToString(row["Batch"]),
                                                Expiry = Utils.ToString(row["Expiry"]),
                                                ProductDiscountPercent = Utils.ToDouble(row["Discount"]),
                                                TotalProductAmount = Utils.ToDouble(row["DiscountAmount"]),
                                                SGSTPercent = Utils.ToDouble(row["SGST"]),
                                                SGSTAmount = Utils.ToDouble(row["SGSTAmount"]),
                                                CGSTPercent = Utils.ToDouble(row["CGST"]),
                                                CGSTAmount = Utils.ToDouble(row["CGSTAmount"]),
                                                IGSTPercent = Utils.ToDouble(row["IGST"]),
                                                IGSTAmount = Utils.ToDouble(row["IGSTAmount"]),
                                                ProductDiscountAmount = Utils.ToDouble(row["Amount"]),
                                            });
                                            j++;
                                        }
                                        // The collected lines are attached only to the single
                                        // status record. The record was created with an empty
                                        // list, so the lines replace that list.
                                        if (dataStatus.Count > 0)
                                            dataStatus[0].OrderDetails = dataStatusDetails;

                                        try
                                        {
                                            // The confirmation must succeed before anything else
                                            // is sent for this file. A false result becomes an
                                            // exception naming the file, which this file's catch
                                            // then records, leaving the file in place.
                                            if (await ConfirmDownload(dataStatus, url, UserId) == false)
                                                throw new Exception("Status Not Update File Name :" + fileWithName);
                                        }
                                        catch (Exception ex1)
                                        {
                                            throw ex1;
                                        }

                                        // The header post's status is only logged and does not
                                        // decide the move. A rejected header still lets the item
                                        // post go ahead.
                                        if (Data.Count > 0)
                                        {
                                            using (var client = new HttpClient())
                                            {
                                                client.BaseAddress = new Uri(url);
                                                string apiURL = string.Format($"/GetInvoices");
                                                var request = new HttpRequestMessage(HttpMethod.Post, apiURL);
                                                request.Headers.Add("Accept", "application/json");
                                                request.Headers.Add("DISTRIBUTORAPIKEY", UserId);
                                                request.Headers.Add("BILLINGSOFTWAREAPIKEY", "YOUR_BILLINGSOFTWARE_API_KEY");

                                                string jsonString = JsonConvert.SerializeObject(Data);
                                                request.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                                                var response = await client.SendAsync(request);

                                                // This response is logged but not checked.
                                                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Invoices Response {0}", response.Content.ReadAsStringAsync().Result));
                                            }
                                        };

                                        // Only the line-item post decides whether the file is
                                        // moved. A retry resends the confirmation and the header
                                        // along with the items.
                                        if (DataItems.Count > 0)
                                        {
                                            using (var client = new HttpClient())
                                            {
                                                client.BaseAddress = new Uri(url);
                                                string apiURL = string.Format($"/GetInvoiceDetails");
                                                var request = new HttpRequestMessage(HttpMethod.Post, apiURL);
                                                request.Headers.Add("Accept", "application/json");
                                                request.Headers.Add("DISTRIBUTORAPIKEY", UserId);
                                                request.Headers.Add("BILLINGSOFTWAREAPIKEY", "YOUR_BILLINGSOFTWARE_API_KEY");

                                                string jsonString = JsonConvert.SerializeObject(DataItems);
                                                request.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                                                var response = await client.SendAsync(request);

                                                // Only a 200/204 from /GetInvoiceDetails moves the
                                                // invoice file.
                                                if ((response.StatusCode == System.Net.HttpStatusCode.OK) || (response.StatusCode == System.Net.HttpStatusCode.NoContent))
                                                {
                                                    CommonUtils.MoveFile(folder, "PROCESSD", file);
                                                }
                                                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt InvoicesDetails Response {0}", response.Content.ReadAsStringAsync().Result));
                                            }
                                        };
                                    }
                                    catch (Exception exc)
                                    {
                                        // Quarantine follows the same marker rule. A confirmation
                                        // failure carries no marker, so that file stays for a
                                        // retry.
                                        if (exc.Message.ToLower().Contains(improperFile))
                                        {
                                            CommonUtils.EnsureFolder(folder, "INVALID");
                                            CommonUtils.MoveFile(folder, "INVALID", file);
                                        }

                                        exception += string.Format("\r\n Exception: {0} during uploading InvoicesLegacy file {1}", exc.Message, file);
                                        Utils.InserLogPharmarack(string.Format("Pharmarack Prompt InvoicesLegacy inner Exception ee {0}", exc));
                                    }
                                }
                            }
                        }
                        // A recorded failure makes Invoices return false and skips the PROCESSD
                        // archive.
                        if (!string.IsNullOrEmpty(exception)) throw new Exception(exception);
                    }
                    CommonUtils.Archive(folder + "\\PROCESSD");
                }
                return true;
            }
            catch (Exception e)
            {
                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Invoices Exception {0}", e));
                return false;
            }
        }
        /// <summary>
        /// Posts the order-status list to /OrderProcessedStatus. It returns true only on 200 or
        /// 204. Any exception, such as an invalid url or a network error, is logged and reported as
        /// false instead of thrown, so the caller sees every failure as a plain false.
        /// </summary>
        public async Task<bool> ConfirmDownload(List<OrderProcessedStatus> Data, string url, string UserId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(url);
                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt ConfirmDownload BaseURL {0}", url));
                    string apiURL = string.Format($"/OrderProcessedStatus");
                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt ConfirmDownload apiURL {0}", apiURL));

                    var request = new HttpRequestMessage(HttpMethod.Post, apiURL);
                    request.Headers.Add("Accept", "application/json");
                    request.Headers.Add("DISTRIBUTORAPIKEY", UserId);
                    request.Headers.Add("BILLINGSOFTWAREAPIKEY", "YOUR_BILLINGSOFTWARE_API_KEY");

                    string jsonString = JsonConvert.SerializeObject(Data);
                    // The full JSON body is logged before sending, so a rejected confirmation can
                    // be matched to its payload.
                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt ConfirmDownload Invoice Json data: {0}", jsonString));

                    request.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                    var response = await client.SendAsync(request);

                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt ConfirmDownload StatusCode: {0}", response.StatusCode));
                    Utils.InserLogPharmarack(string.Format("Pharmarack Prompt ConfirmDownload Response {0}", response.Content.ReadAsStringAsync().Result));

                        // Any status other than 200 or 204 counts as not confirmed.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.NoContent)
                            return true;
                        else
                            return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed here, so Invoices sees only false and raises its own
                // file-named error.
                Utils.InserLogPharmarack(string.Format("Smart Prompt ConfirmDownload Exception: {0}", ex));
                return false;
            }
        }

        /// <summary>
        /// Completes at once with true and performs no upload or file work.
        /// </summary>
        public override async Task<bool> Status(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            return true;
        }

        /// <summary>
        /// Completes at once with true. It sends nothing and touches no files.
        /// </summary>
        public override async Task<bool> Prices(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            return true;
        }

        /// <summary>
        /// Registers a single firm with id and code "1" at /GetFirms. Its name comes from
        /// Global.CurrentCompany, or is empty when there is no current company. No folder or file
        /// is involved. It returns true whenever no exception occurs, whatever the HTTP status.
        /// </summary>
        public async Task<bool> Firm(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var rows = new List<FirmClass>();

                // The FirmId "1" here matches the firm id sent with every record by the sync
                // methods.
                rows.Add(new FirmClass
                {
                    FirmId = "1",
                    FirmName = Global.CurrentCompany?.Name ?? "",
                    FirmCode = "1",
                });

                if (rows.Count > 0)
                {
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(url);
                        string apiURL = string.Format($"/GetFirms");

                        var request = new HttpRequestMessage(HttpMethod.Post, apiURL);
                        request.Headers.Add("Accept", "application/json");
                        request.Headers.Add("DISTRIBUTORAPIKEY", UserId);
                        request.Headers.Add("BILLINGSOFTWAREAPIKEY", "YOUR_BILLINGSOFTWARE_API_KEY");

                        string jsonString = JsonConvert.SerializeObject(rows);
                        request.Content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                        var response = await client.SendAsync(request);

                        // The response body is logged only on 200 or 204. Other statuses leave no
                        // log entry and still return true.
                        if ((response.StatusCode == System.Net.HttpStatusCode.OK) || (response.StatusCode == System.Net.HttpStatusCode.NoContent))
                        {
                            Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Stocks Response {0}", response.Content.ReadAsStringAsync().Result));
                        }
                    }
                }

                // Reached after any HTTP answer. Only an exception yields false.
                return true;
            }
            catch (Exception e)
            {
                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt Stock Exception ee {0}", e));
                return false;
            }
        }

        /// <summary>
        /// Returns false and logs the formatted message when the path is null, empty or not an
        /// existing directory. nonExistText is a format string with {0} replaced by the folder. A
        /// null or empty text suppresses the log line.
        /// </summary>
        private bool FolderExist(string folder, string nonExistText = null)
        {
            // The emptiness test comes first, so Directory.Exists is never asked about an empty
            // path.
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                if (!string.IsNullOrEmpty(nonExistText)) Utils.InserLogPharmarack(string.Format(nonExistText, folder));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles results of uploads raised by the base class, whose UserState is read as
        /// "type|file|status". On an OK response it moves the file into PROCESSD, in a subfolder
        /// named after the type for "statements". On other outcomes it quarantines the file only
        /// when the response text carries the "improper file!" marker.
        /// </summary>
        void OnUploadCompleted(object sender, RequestCompleteEventArgs e)
        {
            var type = string.Empty;
            var file = string.Empty;
            // A null UserState becomes an empty string, which splits into one empty part, so type
            // stays empty and no file is moved.
            var userStateString = e.UserState != null ? Convert.ToString(e.UserState) : "";
            // The state "statements|S_1.csv|200" splits into type "statements", file "S_1.csv" and
            // status "200". A state without a pipe yields a type only.
            var userState = userStateString.Split('|');
            var statusCode = string.Empty;
            // A one-part state sets only the type, so file stays empty and the success branch
            // skips the move.
            if (userState.Length == 1)
            {
                type = userState[0];
            }
            else if (userState.Length > 1)
            {
                type = userState[0];
                file = userState[1];
                if (userState.Length > 2) statusCode = userState[2];
            }

            // Folder is the base for both branches. Statement files are looked up one level
            // deeper.
            var folder = Folder;

            // No answer, or any answer but OK, is a failure.
            if (e.HttpResponse?.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Utils.InserLogPharmarack(string.Format("Sync {0}: Async Exception: {1}", userStateString, e.HttpResponse?.Content));
                // Convert.ToString turns a null content into an empty string, so a missing
                // response never matches the marker and only gets logged.
                if (Convert.ToString(e.HttpResponse?.Content).ToLower().Contains(improperFile))
                {
                    CommonUtils.MoveFile(folder, "INVALID", file);
                    CommonUtils.Archive(folder + "\\INVALID");
                }
            }
            else if (e.HttpResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                Utils.InserLogPharmarack(string.Format("Sync {0}: Async Success!", userStateString));
                // Both a file name and a folder are required. A state without a file part is
                // logged as a success and nothing is moved.
                if (!string.IsNullOrEmpty(file) && !string.IsNullOrEmpty(folder))
                {
                    // The type is compared case-insensitively, so "Statements" also selects the
                    // statements subfolder, and its own PROCESSD is the one archived.
                    if (type.Equals("statements", StringComparison.InvariantCultureIgnoreCase))
                    {
                        CommonUtils.MoveFile(Path.Combine(folder, type), "PROCESSD", file);
                        CommonUtils.Archive(Path.Combine(folder, type) + "\\PROCESSD");
                    }
                    else
                    {
                        CommonUtils.MoveFile(folder, "PROCESSD", file);
                        CommonUtils.Archive(folder + "\\PROCESSD");
                    }
                }
            }
        }
    }
}
