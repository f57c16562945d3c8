/*
 * Downloads order, invoice, debit note, receipt, manual receipt and payment data through the base
 * Pull methods and saves each non-empty result as a CSV file. Each type gets its own folder under
 * an import root that the constructor chooses. Every download method follows the same path: make
 * sure the type folder and its PROCESSD subfolder exist, pick the first free three-digit sequence
 * number for the current hour, convert the downloaded bytes to a DataTable, write it, confirm the
 * first row's BatchId with the server, then call CommonUtils.Archive on PROCESSD. Receipts also
 * runs ManualReceipts, which confirms through its own HTTP endpoint. Exceptions are caught and
 * logged under InfoSync, and the download methods return null, so results reach callers only
 * through the files written.
 */
using log4net;
using Newtonsoft.Json;
using LorbeRo.Common;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using System.Net.NetworkInformation;

namespace LorbeRo.Prompt
{
    /// <summary>
    /// Overrides the Pull downloads so their results land as files rather than as returned bytes;
    /// the only instance state used is the import root held in Folder.
    /// </summary>
    public class PromptPull : Pull
    {
        readonly ILog log = LogManager.GetLogger(typeof(Push));
        /// <summary>
        /// Default import root, which the constructor overwrites in every case. Download methods
        /// copy it into a local also named Folder before appending their subfolder, so the field
        /// keeps pointing at the root across calls.
        /// </summary>
        string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InfoServer", "Import");
        public PromptPull(string VendorId = "")
        {
            // Only the exact, case-sensitive VendorId "PharmaOrders" picks the PharmaOrders\Import
            // root; any other value, including the default empty string, uses InfoServer\Import.
            if (VendorId == "PharmaOrders")
            {
                Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PharmaOrders", "Import");
            }
            else
            {
                Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InfoServer", "Import");
            }
            // Called for its folder side effect; the returned name is not kept.
            CommonUtils.RootFileNameAndEnsureTargetFolderExists(Folder);
        }
        /// <summary>
        /// Downloads sales orders into Orders\&lt;UserId&gt;_&lt;yyMMddHH&gt;.&lt;NNN&gt;, confirms
        /// the batch, shows a tray notice and archives. The Company argument is not passed on; null
        /// goes to the base call instead.
        /// </summary>
        public override byte[] SalesOrders(string url, string VendorId, string UserId, string Password, string Company = null)
        {
            try
            {
                // This local copy shadows the field, so appending "Orders" below does not change
                // this.Folder for later calls.
                var Folder = this.Folder;
                int maxFileNumber = 0;
                if (!string.IsNullOrEmpty(Folder))
                {
                    Utils.InserLog(string.Format("Prompt SalesOrders websync folder {0}", Folder), "InfoSync");
                    CommonUtils.EnsureFolder(Folder, "Orders");
                    Folder = Path.Combine(Folder, "Orders");
                    CommonUtils.EnsureFolder(Folder, "PROCESSD");
                    Utils.InserLog(string.Format("Before File loop"), "InfoSync");
                    // Both stems use the same hour stamp, so a sequence number stays unique across
                    // the pending folder and PROCESSD for one user within one hour.
                    var fileTimeStampExt = Folder + "\\" + UserId + "_" + DateTime.Now.ToString("yyMMddHH.");
                    var existingPath = Folder + "\\PROCESSD\\" + UserId + "_" + DateTime.Now.ToString("yyMMddHH.");
                    maxFileNumber = 0;
                    // Worked case: if .000 exists in Orders and .001 has been moved to PROCESSD,
                    // the loop tests 0 and 1, stops at 2, and the new file gets .002. The "000"
                    // format pads to at least three digits, so 1000 prints as 1000.
                    while (File.Exists(CommonUtils.RootFileNameAndEnsureTargetFolderExists(fileTimeStampExt + maxFileNumber.ToString("000")))
                        || File.Exists(CommonUtils.RootFileNameAndEnsureTargetFolderExists(existingPath + maxFileNumber.ToString("000"))))
                    {
                        maxFileNumber++;
                    }
                    Utils.InserLog(string.Format("After File loop"), "InfoSync");
                    fileTimeStampExt = fileTimeStampExt + maxFileNumber.ToString("000");
                    // The base download runs only after the name is chosen. A null or empty table
                    // writes no file and confirms nothing, but archiving still happens.
                    var dtContent = CommonUtils.ConvertByteArrayToDataTable(base.SalesOrders(url, VendorId, UserId, Password, null));
                    if (dtContent != null && dtContent.Rows.Count > 0)
                    {
                        Utils.InserLog(string.Format("Prompt SalesOrders dtContent rows count {0}", dtContent.Rows.Count), "InfoSync");
                        // Only the first row's BatchId is read, so all rows are treated as one
                        // batch. DataRow's indexer throws if the column is missing, and that lands
                        // in the catch. A DBNull value becomes an empty string and skips
                        // confirmation.
                        string Batch = dtContent.Rows[0]["BatchId"] != null ? dtContent.Rows[0]["BatchId"].ToString() : "";
                        CommonUtils.WriteCSV(dtContent, fileTimeStampExt);
                        if (!string.IsNullOrEmpty(Batch))
                        {
                            Utils.InserLog(string.Format("Prompt SalesOrders Batch {0}", Batch), "InfoSync");
                            // Confirmation is sent after the CSV is written, so a batch whose file
                            // fails to write stays pending and comes again. An exception from
                            // either step ends this method in the catch below, and the archive
                            // step is then skipped too.
                            ConfirmDownload(url, VendorId, Batch);
                        }
                        // Only sales orders show this notice, and it runs whether or not a batch
                        // was confirmed.
                        ShowBallonToolTip("Order Received", "Processing Order");
                    }
                    // Runs after every pass that gets this far, even when the download was empty;
                    // it is skipped only when an earlier step threw.
                    CommonUtils.Archive(Folder + "\\PROCESSD");
                }
            }
            catch (Exception ex)
            {
                // Any failure, from folder creation to confirmation, is logged with its message
                // and the full exception and then swallowed; the method still returns null.
                Utils.InserLog(string.Format("Prompt SalesOrders Exception Message:{0} \r\ne {1}", ex.Message, ex), "InfoSync");
            }
            return null;
        }
        /// <summary>
        /// Same flow as SalesOrders, using the Invoices subfolder and showing no tray notice.
        /// </summary>
        public override byte[] Invoices(string url, string VendorId, string UserId, string Password, string Company = null)
        {
            try
            {
                var Folder = this.Folder;
                int maxFileNumber = 0;
                if (!string.IsNullOrEmpty(Folder))
                {
                    Utils.InserLog(string.Format("Prompt Invoices websync folder {0}", Folder), "InfoSync");
                    CommonUtils.EnsureFolder(Folder, "Invoices");
                    Folder = Path.Combine(Folder, "Invoices");
                    CommonUtils.EnsureFolder(Folder, "PROCESSD");
                    var fileTimeStampExt = Folder + "\\" + UserId + "_" + DateTime.Now.ToString("yyMMddHH.");
                    var existingPath = Folder + "\\PROCESSD\\" + UserId + "_" + DateTime.Now.ToString("yyMMddHH.");
                    maxFileNumber = 0;
                    // Same hour-scoped numbering as SalesOrders, checked against Invoices and
                    // Invoices\PROCESSD.
                    while (File.Exists(CommonUtils.RootFileNameAndEnsureTargetFolderExists(fileTimeStampExt + maxFileNumber.ToString("000")))
                        || File.Exists(CommonUtils.RootFileNameAndEnsureTargetFolderExists(existingPath + maxFileNumber.ToString("000"))))
                    {
                        maxFileNumber++;
                    }
                    fileTimeStampExt = fileTimeStampExt + maxFileNumber.ToString("000");
                    var dtContent = CommonUtils.ConvertByteArrayToDataTable(base.Invoices(url, VendorId, UserId, Password, null));
                    if (dtContent != null && dtContent.Rows.Count > 0)
                    {
                        Utils.InserLog(string.Format("Prompt Invoices dtContent rows count {0}", dtContent.Rows.Count), "InfoSync");
                        string Batch = dtContent.Rows[0]["BatchId"] != null ? dtContent.Rows[0]["BatchId"].ToString() : "";
                        CommonUtils.WriteCSV(dtContent, fileTimeStampExt);
                        if (!string.IsNullOrEmpty(Batch))
                        {
                            Utils.InserLog(string.Format("Prompt Invoices Batch {0}", Batch), "InfoSync");
                            ConfirmDownload(url, VendorId, Batch);
                        }
                    }
                    CommonUtils.Archive(Folder + "\\PROCESSD");
                }
            }
            catch (Exception ex)
            {
                Utils.InserLog(string.Format("Prompt Invoices Exception e {0}", ex), "InfoSync");
            }
            return null;
        }
        /// <summary>
        /// Same flow for debit notes, written under the DN subfolder.
        /// </summary>
        public override byte[] DebitNotes(string url, string VendorId, string UserId, string Password, string Company = null)
        {
            try
            {
                var Folder = this.Folder;
                int maxFileNumber = 0;
                if (!string.IsNullOrEmpty(Folder))
                {
                    Utils.InserLog(string.Format("Prompt DebitNotes websync folder {0}", Folder), "InfoSync");
                    CommonUtils.EnsureFolder(Folder, "DN");
                    Folder = Path.Combine(Folder, "DN");
                    CommonUtils.EnsureFolder(Folder, "PROCESSD");
                    var fileTimeStampExt = Folder + "\\" + UserId + "_" + DateTime.Now.ToString("yyMMddHH.");
                    var existingPath = Folder + "\\PROCESSD\\" + UserId + "_" + DateTime.Now.ToString("yyMMddHH.");
                    maxFileNumber = 0;
                    // Numbering is checked against DN and DN\PROCESSD, with the UserId prefix.
                    while (File.Exists(CommonUtils.RootFileNameAndEnsureTargetFolderExists(fileTimeStampExt + maxFileNumber.ToString("000")))
                        || File.Exists(CommonUtils.RootFileNameAndEnsureTargetFolderExists(existingPath + maxFileNumber.ToString("000"))))
                    {
                        maxFileNumber++;
                    }
                    fileTimeStampExt = fileTimeStampExt + maxFileNumber.ToString("000");
                    var dtContent = CommonUtils.ConvertByteArrayToDataTable(base.DebitNotes(url, VendorId, UserId, Password, null));
                    if (dtContent != null && dtContent.Rows.Count > 0)
                    {
                        Utils.InserLog(string.Format("Prompt DebitNotes dtContent rows count {0}", dtContent.Rows.Count), "InfoSync");
                        string Batch = dtContent.Rows[0]["BatchId"] != null ? dtContent.Rows[0]["BatchId"].ToString() : "";
                        CommonUtils.WriteCSV(dtContent, fileTimeStampExt);
                        if (!string.IsNullOrEmpty(Batch))
                        {
                            Utils.InserLog(string.Format("Prompt DebitNotes Batch {0}", Batch), "InfoSync");
                            ConfirmDownload(url, VendorId, Batch);
                        }
                    }
                    CommonUtils.Archive(Folder + "\\PROCESSD");
                }
            }
            catch (Exception ex)
            {
                Utils.InserLog(string.Format("Prompt DebitNotes Exception e {0}", ex), "InfoSync");
            }
            return null;
        }
        /// <summary>
        /// Downloads receipts like the other methods, then runs ManualReceipts before archiving the
        /// Receipts PROCESSD folder.
        /// </summary>
        public override byte[] Receipts(string url, string VendorId, string UserId, string Password, string Company = null)
        {
            try
            {
                var Folder = this.Folder;
                int maxFileNumber = 0;
                if (!string.IsNullOrEmpty(Folder))
                {
                    Utils.InserLog(string.Format("Prompt Receipts websync folder {0}", Folder), "InfoSync");
                    CommonUtils.EnsureFolder(Folder, "Receipts");
                    Folder = Path.Combine(Folder, "Receipts");
                    CommonUtils.EnsureFolder(Folder, "PROCESSD");
                    var fileTimeStampExt = Folder + "\\" + UserId + "_" + DateTime.Now.ToString("yyMMddHH.");
                    var existingPath = Folder + "\\PROCESSD\\" + UserId + "_" + DateTime.Now.ToString("yyMMddHH.");
                    maxFileNumber = 0;
                    while (File.Exists(CommonUtils.RootFileNameAndEnsureTargetFolderExists(fileTimeStampExt + maxFileNumber.ToString("000")))
                        || File.Exists(CommonUtils.RootFileNameAndEnsureTargetFolderExists(existingPath + maxFileNumber.ToString("000"))))
                    {
                        maxFileNumber++;
                    }
                    fileTimeStampExt = fileTimeStampExt + maxFileNumber.ToString("000");
                    var dtContent = CommonUtils.ConvertByteArrayToDataTable(base.Receipts(url, VendorId, UserId, Password, null));
                    if (dtContent != null && dtContent.Rows.Count > 0)
                    {
                        Utils.InserLog(string.Format("Prompt Receipts dtContent rows count {0}", dtContent.Rows.Count), "InfoSync");
                        string Batch = dtContent.Rows[0]["BatchId"] != null ? dtContent.Rows[0]["BatchId"].ToString() : "";
                        CommonUtils.WriteCSV(dtContent, fileTimeStampExt);
                        if (!string.IsNullOrEmpty(Batch))
                        {
                            Utils.InserLog(string.Format("Prompt Receipts Batch {0}", Batch), "InfoSync");
                            ConfirmDownload(url, VendorId, Batch);
                        }
                    }
                    // Runs whether or not the receipt download had rows. ManualReceipts catches
                    // its own exceptions, so a failure there does not stop the archive below. It
                    // is skipped if anything above threw.
                    ManualReceipts(url, VendorId, UserId, Password);
                    CommonUtils.Archive(Folder + "\\PROCESSD");
                }
            }
            catch (Exception ex)
            {
                Utils.InserLog(string.Format("Prompt Receipts Exception e {0}", ex), "InfoSync");
            }
            return null;
        }

        /// <summary>
        /// Public, so it can also be called on its own. It uses the ManualReceipts subfolder and
        /// file names with no UserId prefix, such as &lt;yyMMddHH&gt;.000, so different users in
        /// the same hour share one sequence. VendorId reaches the base download but not the
        /// confirmation, and Company is not forwarded.
        /// </summary>
        public byte[] ManualReceipts(string url, string VendorId, string UserId, string Password, string Company = null)
        {
            try
            {
                var Folder = this.Folder;
                int maxFileNumber = 0;
                if (!string.IsNullOrEmpty(Folder))
                {
                    Utils.InserLog(string.Format("Prompt ManualReceipts websync folder {0}", Folder), "InfoSync");
                    CommonUtils.EnsureFolder(Folder, "ManualReceipts");
                    Folder = Path.Combine(Folder, "ManualReceipts");
                    CommonUtils.EnsureFolder(Folder, "PROCESSD");
                    var fileTimeStampExt = Folder + "\\" + DateTime.Now.ToString("yyMMddHH.");
                    var existingPath = Folder + "\\PROCESSD\\" + DateTime.Now.ToString("yyMMddHH.");
                    maxFileNumber = 0;
                    // Numbering is checked against ManualReceipts and its PROCESSD folder only.
                    while (File.Exists(CommonUtils.RootFileNameAndEnsureTargetFolderExists(fileTimeStampExt + maxFileNumber.ToString("000")))
                        || File.Exists(CommonUtils.RootFileNameAndEnsureTargetFolderExists(existingPath + maxFileNumber.ToString("000"))))
                    {
                        maxFileNumber++;
                    }
                    fileTimeStampExt = fileTimeStampExt + maxFileNumber.ToString("000");
                    var dtContent = CommonUtils.ConvertByteArrayToDataTable(base.ManualReceipts(url, VendorId, UserId, Password, null));
                    if (dtContent != null && dtContent.Rows.Count > 0)
                    {
                        Utils.InserLog(string.Format("Prompt ManualReceipts dtContent rows count {0}", dtContent.Rows.Count), "InfoSync");
                        string Batch = dtContent.Rows[0]["BatchId"] != null ? dtContent.Rows[0]["BatchId"].ToString() : "";
                        CommonUtils.WriteCSV(dtContent, fileTimeStampExt);
                        if (!string.IsNullOrEmpty(Batch))
                        {
                            Utils.InserLog(string.Format("Prompt ManualReceipts Batch {0}", Batch), "InfoSync");
                            // The file is already written; failures here are only logged inside it.
                            ConfirmDownloadManualReceipt(url, Batch);
                        }
                    }
                    CommonUtils.Archive(Folder + "\\PROCESSD");
                }
            }
            catch (Exception ex)
            {
                Utils.InserLog(string.Format("Prompt ManualReceipts Exception e {0}", ex), "InfoSync");
            }
            return null;
        }
        /// <summary>
        /// Posts the batch id to the manual-receipt confirm endpoint and returns true only on 200
        /// or 204. Any other status, a timeout or a transport error is logged and yields false. It
        /// is virtual, so a subclass can replace the endpoint call.
        /// </summary>
        public virtual bool ConfirmDownloadManualReceipt(string url, string Batch)
        {
            var isConfirm = false;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // URL fallback order: the caller's url, then
                    // CommonUtils.GetUrl("InfoSyncDownload", true), then the fixed default below.
                    if (string.IsNullOrEmpty(url))
                    {
                        url = CommonUtils.GetUrl("InfoSyncDownload", true);
                    }
                    if (string.IsNullOrEmpty(url))
                    {
                        url = "http://sync.example/";
                    }
                    // new Uri throws on a malformed url; that exception is caught and logged like
                    // any other failure.
                    client.BaseAddress = new Uri(url);
                    // Because the relative path starts with a slash, it resolves from the host
                    // root, so any path segment in the base address is dropped. Batch is inserted
                    // into the query exactly as given.
                    string relativeUrl = string.Format("/api/v2/EdxDownloads/ConfirmDownloadManualReceipt?BatchID={0}", Batch);
                    HttpResponseMessage response;
                    HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Post, relativeUrl);
                    // Set before the request is sent, because HttpClient rejects timeout changes
                    // once its first request has started. Five minutes bounds the blocking wait
                    // below.
                    client.Timeout = TimeSpan.FromMinutes(5);
                    httpRequest.Headers.Add("Accept", "application/json");

                    // .Result blocks the calling thread until a response arrives or the timeout
                    // fires. A timeout surfaces as an AggregateException and is caught below.
                    response = client.SendAsync(httpRequest).Result;

                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent)
                    {
                        return true;
                    }
                    // Other statuses are turned into an exception so they follow the same logging
                    // path as transport errors.
                    throw new Exception(String.Format("Prompt ConfirmDownloadManualReceipt Response StatusCode: {0}", response.StatusCode));
                }
            }
            catch (Exception ex)
            {
                Utils.InserLog(string.Format("Prompt ConfirmDownloadManualReceipt Exception {0}", ex), "InfoSync");
            }
            // Reached only after a failure; isConfirm is never set to true, so this returns false.
            return isConfirm;
        }
        /// <summary>
        /// Same flow for payments under the Payments subfolder, with the standard ConfirmDownload
        /// call.
        /// </summary>
        public override byte[] Payments(string url, string VendorId, string UserId, string Password, string Company = null)
        {
            try
            {
                var Folder = this.Folder;
                int maxFileNumber = 0;
                if (!string.IsNullOrEmpty(Folder))
                {
                    Utils.InserLog(string.Format("Prompt Payments websync folder {0}", Folder), "InfoSync");
                    CommonUtils.EnsureFolder(Folder, "Payments");
                    Folder = Path.Combine(Folder, "Payments");
                    CommonUtils.EnsureFolder(Folder, "PROCESSD");
                    var fileTimeStampExt = Folder + "\\" + UserId + "_" + DateTime.Now.ToString("yyMMddHH.");
                    var existingPath = Folder + "\\PROCESSD\\" + UserId + "_" + DateTime.Now.ToString("yyMMddHH.");
                    maxFileNumber = 0;
                    // Numbering is checked against Payments and Payments\PROCESSD, with the UserId
                    // prefix.
                    while (File.Exists(CommonUtils.RootFileNameAndEnsureTargetFolderExists(fileTimeStampExt + maxFileNumber.ToString("000")))
                        || File.Exists(CommonUtils.RootFileNameAndEnsureTargetFolderExists(existingPath + maxFileNumber.ToString("000"))))
                    {
                        maxFileNumber++;
                    }
                    fileTimeStampExt = fileTimeStampExt + maxFileNumber.ToString("000");
                    var dtContent = CommonUtils.ConvertByteArrayToDataTable(base.Payments(url, VendorId, UserId, Password, null));
                    if (dtContent != null && dtContent.Rows.Count > 0)
                    {
                        Utils.InserLog(string.Format("Prompt Payments dtContent rows count {0}", dtContent.Rows.Count), "InfoSync");
                        // As in the other methods, the batch comes from the first row only.
                        string Batch = dtContent.Rows[0]["BatchId"] != null ? dtContent.Rows[0]["BatchId"].ToString() : "";
                        CommonUtils.WriteCSV(dtContent, fileTimeStampExt);
                        if (!string.IsNullOrEmpty(Batch))
                        {
                            Utils.InserLog(string.Format("Prompt Payments Batch {0}", Batch), "InfoSync");
                            ConfirmDownload(url, VendorId, Batch);
                        }
                    }
                    CommonUtils.Archive(Folder + "\\PROCESSD");
                }
            }
            catch (Exception ex)
            {
                Utils.InserLog(string.Format("Prompt Payments Exception e {0}", ex), "InfoSync");
            }
            // The written file is the output; null is returned on success and failure alike.
            return null;
        }
    }
}
