/*
 * Uploads one company's queued export data to a remote service, one record type per override, and
 * records each item's outcome in a processing-queue table. Most overrides select queue records
 * that are Fresh, unprocessed, owned by the vendor and whose file name starts with the user id.
 * For each record they load its bytes through GetBytesFromDataBase, which marks it Processing,
 * pass them to the base class upload, and then call MoveFile to mark it Success, Fail or Fresh
 * again. Statements instead scans a Statements folder on disk and moves files into PROCESSD or
 * INVALID subfolders. OnUploadCompleted applies the same outcome rules to an HTTP response,
 * decoding the "Type|Id" text the upload methods put in UserState. The constructor must run first:
 * it sets the global company, initializes the context and resolves the queue service that every
 * other method uses.
 */
using LorbeRo.Common;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using RalnoLia.Core;
using RalnoLia.Core.CompanyDomain;
using RalnoLia.Core.Infrastructure;
using RalnoLia.Services;
using Newtonsoft.Json;


namespace LorbeRo.Prompt
{
    /// <summary>
    /// Overrides the base upload entry points so that each one drains matching queue records, or
    /// Statements files, instead of sending the single content buffer it is given.
    /// </summary>
    public class PromptPush : Push
    {
        /// <summary>
        /// Created in the constructor only after the lifetime scope has been refreshed for the new
        /// company, and used there once to resolve the queue service.
        /// </summary>
        private readonly DependencyResolver resolver;
        /// <summary>
        /// Shared by every method. The upload loops query it for candidates, and
        /// GetBytesFromDataBase and MoveFile load and update single records through it by id.
        /// </summary>
        private IProcessingQueueService _ProcessingQueueService;
        /// <summary>
        /// When above zero, every queue-driven upload narrows its Fresh candidates to this one
        /// record id. Zero or a negative value leaves all matches in play. If the id is not among
        /// the candidates, the list becomes empty, nothing is sent and the method still returns
        /// true.
        /// </summary>
        public long ProccessingQueueId;
        /// <summary>
        /// MoveFile writes this text straight into a record's Status, so it is a stored status
        /// value as well as a folder name.
        /// </summary>
        public const string ProcessedFolder = "Success";
        /// <summary>
        /// MoveFile does not store this text. A record passed with it gets the Status "Fail"
        /// instead.
        /// </summary>
        public const string InvalidFolder = "Invalid";
        /// <summary>
        /// These markers are searched for in lowercased exception messages, so they only match
        /// while they stay lowercase. Both longer markers below begin with this one, so any message
        /// carrying either of them also matches this marker.
        /// </summary>
        private string improperFile = "improper file!";
        /// <summary>
        /// Statements and OnUploadCompleted look for this marker and the next one to move a file to
        /// an invalid location instead of retrying it.
        /// </summary>
        private string stockistCodeMismatch = "improper file! .stockist code mismatch";
        private string fileAlreadyExist = "improper file! .file already exist";
        /// <summary>
        /// This is the default export base under the application directory, and the constructor may
        /// replace it. Statements builds its path from it, and MoveFile looks for file-backed
        /// records directly inside it.
        /// </summary>
        string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InfoServer", "Export");

        /// <summary>
        /// VendorId defaults to empty, which keeps the InfoServer export folder. cmp becomes the
        /// process-wide current company for everything resolved afterwards.
        /// </summary>
        public PromptPush(CompanyData cmp, string VendorId = "")
        {
            // Only an exact, case-sensitive match on this one vendor id switches to that vendor's
            // own Export folder. Any other value keeps the default.
            if (VendorId == "PharmaOrders")
            {
                Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PharmaOrders", "Export");
            }
        
            // The company is set before the context is initialized and the scope refreshed, and
            // the resolver and queue service are created only after those calls. Reordering these
            // lines would resolve the service before the company switch has been applied.
            Global.CurrentCompany = cmp;
            RalnoLiaContext.Initialize(false);
            DependencyResolver.RefreshLifeTimeScopeOnComapanyChange();
            resolver = new DependencyResolver();
            // The ?. operators make these lines log an empty value rather than throw when cmp or
            // the current year is null.
            Utils.InserLog($"Prompt Current cmp?.Folder: {cmp?.Folder}", "InfoSync");
            Utils.InserLog($"Prompt Current Year: {Global.CurrentYear?.Year}", "InfoSync");
            _ProcessingQueueService = resolver.Resolve<IProcessingQueueService>();
            // This runs last, once Folder holds its final value for this vendor.
            CommonUtils.RootFileNameAndEnsureTargetFolderExists(Folder);
        }

        /// <summary>
        /// The content argument is ignored: bytes come from each queued "Customer" record instead.
        /// Returns true when there are no candidates or every one succeeds. Returns false when
        /// Folder is empty, the query throws, or any file fails.
        /// </summary>
        public override async Task<bool> Customers(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = this.Folder;
                Utils.InserLog($"Prompt Customers websync folder {folder}", "InfoSync");
                // A null or empty Folder ends the method with false before the queue is touched.
                if (string.IsNullOrEmpty(folder))
                    return false;
                // StartsWith is a plain prefix test. With UserId "ST01", file names "ST01_a.csv"
                // and "ST012_b.csv" both match. Only Id is projected, and the bytes are fetched
                // one record at a time inside the loop.
                var lstFiles = _ProcessingQueueService.GetAll(x => x.FileType == "Customer" && x.Status == "Fresh" && x.IsProcessed == false && x.DeveloperId == VendorId && x.FileName.StartsWith(UserId)).Select(e => new { e.Id }).ToList();
                if (ProccessingQueueId > 0)
                    lstFiles = lstFiles.Where(x => x.Id == ProccessingQueueId).ToList();
                if (lstFiles.Count > 0)
                {
                    // Failures are collected here instead of rethrown at once, so one bad record
                    // does not stop the rest of the batch.
                    var exception = string.Empty;
                    foreach (var file in lstFiles)
                    {
                        // {file} is an anonymous object, so it prints as "{ Id = 42 }".
                        Utils.InserLog($"Prompt Customers file {file}", "InfoSync");
                        try
                        {
                            // GetBytesFromDataBase sets the record to Processing before it
                            // returns. A null result means the record or its file was missing or
                            // reading failed. That record is skipped with the status that call
                            // left, and it is not counted as an error.
                            var bytes = GetBytesFromDataBase(file.Id);
                            if (bytes == null)
                                continue;
                            // This sets UserState to a value such as "Customers|42".
                            // OnUploadCompleted splits that text on '|' to recover the type and
                            // the queue id.
                            UserState = $"Customers|{file.Id}";
                            // The freshly loaded bytes are sent, not the content parameter.
                            await base.Customers(url, VendorId, UserId, Password, bytes);
                            // Success is recorded only after the base upload returns without
                            // throwing. An exception from EnsureFolder or MoveFile here also lands
                            // in the catch below, which then rewrites the record's status.
                            CommonUtils.EnsureFolder(folder, ProcessedFolder);
                            MoveFile(ProcessedFolder, Utils.ToLong(file.Id));
                        }
                        catch (Exception ex)
                        {
                            // The message is lowercased before matching. "Improper File! missing
                            // column" therefore sends the record to Fail with its messages stored.
                            // Any other error resets it to Fresh, so the next run picks it up
                            // again.
                            if (ex.Message.ToLower().Contains(improperFile))
                                MoveFile(InvalidFolder, file.Id, ex);
                            else
                                MoveFile("Fresh", file.Id);

                            // Each message is prefixed with a line break, so the combined text
                            // lists one failure per line.
                            exception += $"\r\n Exception: {ex.Message} during uploading Customers file {file}";
                            Utils.InserLog($"Prompt Customers Exception {ex}", "InfoSync");
                        }
                    }
                    // The outer handler catches this throw, logs the combined text and returns
                    // false. Callers therefore see failure even when some records went through.
                    if (!string.IsNullOrEmpty(exception))
                        throw new Exception(exception);
                }
                // This is also reached when the query found nothing to send.
                return true;
            }
            catch (Exception ex)
            {
                // This catch also covers failures of the queue query itself and of the aggregated
                // rethrow.
                Utils.InserLog($"Prompt Customers Exception {ex}", "InfoSync");
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as Customers for records of FileType "Product", tagging each
        /// upload as "Products|id".
        /// </summary>
        public override async Task<bool> Products(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = this.Folder;
                Utils.InserLog($"Prompt Products websync folder {folder}", "InfoSync");
                if (string.IsNullOrEmpty(folder))
                    return false;
                // Only the FileType differs from the other queue queries, so a record typed
                // differently (for example "Products") is never picked up.
                var lstFiles = _ProcessingQueueService.GetAll(x => x.FileType == "Product" && x.Status == "Fresh" && x.IsProcessed == false && x.DeveloperId == VendorId && x.FileName.StartsWith(UserId)).Select(e => new { e.Id }).ToList();
                if (ProccessingQueueId > 0)
                    lstFiles = lstFiles.Where(x => x.Id == ProccessingQueueId).ToList();
                if (lstFiles.Count > 0)
                {
                    var exception = string.Empty;
                    foreach (var file in lstFiles)
                    {
                        Utils.InserLog($"Prompt Products file {file}", "InfoSync");
                        try
                        {
                            // A null result skips the record without adding to the error text, so
                            // it does not make the method return false.
                            var bytes = GetBytesFromDataBase(file.Id);
                            if (bytes == null)
                                continue;
                            UserState = $"Products|{file.Id}";
                            await base.Products(url, VendorId, UserId, Password, bytes);
                            CommonUtils.EnsureFolder(folder, ProcessedFolder);
                            MoveFile(ProcessedFolder, Utils.ToLong(file.Id));
                        }
                        catch (Exception ex)
                        {
                            // Improper-file errors are final (Fail). Other errors put the record
                            // back to Fresh for a later run.
                            if (ex.Message.ToLower().Contains(improperFile))
                                MoveFile(InvalidFolder, file.Id, ex);
                            else
                                MoveFile("Fresh", file.Id);

                            exception += $"\r\n Exception: {ex.Message} during uploading product file {file}";
                            Utils.InserLog($"Prompt Products Exception {ex}", "InfoSync");
                        }
                    }
                    // Any failed product record turns the whole call into false after every
                    // candidate has been tried.
                    if (!string.IsNullOrEmpty(exception))
                        throw new Exception(exception);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.InserLog($"Prompt Products Exception {ex}", "InfoSync");
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as Customers for records of FileType "Stock", tagged "Stock|id".
        /// </summary>
        public override async Task<bool> Stock(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = this.Folder;
                // Unlike the other uploads, an empty folder returns false here without logging
                // first.
                if (string.IsNullOrEmpty(folder))
                    return false;
                var lstFiles = _ProcessingQueueService.GetAll(x => x.FileType == "Stock" && x.Status == "Fresh" && x.IsProcessed == false && x.DeveloperId == VendorId && x.FileName.StartsWith(UserId)).Select(e => new { e.Id }).ToList();
                if (ProccessingQueueId > 0)
                    lstFiles = lstFiles.Where(x => x.Id == ProccessingQueueId).ToList();

                // The count is taken after the ProccessingQueueId filter, so it shows 0 or 1
                // whenever a single id is set.
                Utils.InserLog($"Prompt Stock websync folder {folder}, File Count{lstFiles.Count}", "InfoSync");
                if (lstFiles.Count > 0)
                {
                    var exception = string.Empty;
                    foreach (var file in lstFiles)
                    {
                        Utils.InserLog($"Prompt Stock file {file}", "InfoSync");
                        try
                        {
                            var bytes = GetBytesFromDataBase(file.Id);
                            if (bytes == null)
                                continue;
                            UserState = $"Stock|{file.Id}";
                            // Marking Success follows only when the base Stock upload completes
                            // without throwing.
                            await base.Stock(url, VendorId, UserId, Password, bytes);
                            CommonUtils.EnsureFolder(folder, ProcessedFolder);
                            MoveFile(ProcessedFolder, Utils.ToLong(file.Id));
                        }
                        catch (Exception ex)
                        {
                            // The same triage as the other uploads applies: improper files become
                            // Fail, anything else returns to Fresh.
                            if (ex.Message.ToLower().Contains(improperFile))
                                MoveFile(InvalidFolder, file.Id, ex);
                            else
                                MoveFile("Fresh", file.Id);
                            exception += $"\r\n Exception: {ex.Message} during uploading Stock file {file}";
                            Utils.InserLog($"Prompt Stock Exception {ex}", "InfoSync");
                        }
                    }
                    if (!string.IsNullOrEmpty(exception))
                        throw new Exception(exception);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.InserLog($"Prompt Stock Exception {ex}", "InfoSync");
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as Customers for queue records of FileType "Outstanding", tagged
        /// "Outstanding|id".
        /// </summary>
        public override async Task<bool> Outstanding(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = this.Folder;
                Utils.InserLog($"Prompt Outstanding websync folder {folder}", "InfoSync");
                if (string.IsNullOrEmpty(folder))
                    return false;
                // Records must still be Fresh and unprocessed, so rows left in Processing by an
                // earlier interrupted run are not retried here.
                var lstFiles = _ProcessingQueueService.GetAll(x => x.FileType == "Outstanding" && x.Status == "Fresh" && x.IsProcessed == false && x.DeveloperId == VendorId && x.FileName.StartsWith(UserId)).Select(e => new { e.Id }).ToList();
                if (ProccessingQueueId > 0)
                    lstFiles = lstFiles.Where(x => x.Id == ProccessingQueueId).ToList();
                if (lstFiles.Count > 0)
                {
                    var exception = string.Empty;
                    foreach (var file in lstFiles)
                    {
                        Utils.InserLog($"Prompt Outstanding file {file}", "InfoSync");
                        try
                        {
                            var bytes = GetBytesFromDataBase(file.Id);
                            if (bytes == null)
                                continue;
                            UserState = $"Outstanding|{file.Id}";
                            // The bytes passed come from the queue record, not from the ignored
                            // content argument.
                            await base.Outstanding(url, VendorId, UserId, Password, bytes);
                            CommonUtils.EnsureFolder(folder, ProcessedFolder);
                            MoveFile(ProcessedFolder, Utils.ToLong(file.Id));
                        }
                        catch (Exception ex)
                        {
                            // Only messages containing the improper-file marker are treated as
                            // permanent rejections.
                            if (ex.Message.ToLower().Contains(improperFile))
                                MoveFile(InvalidFolder, file.Id, ex);
                            else
                                MoveFile("Fresh", file.Id);
                            exception += $"\r\n Exception: {ex.Message} during uploading Outstanding file {file}";
                            Utils.InserLog($"Prompt Outstanding Exception {ex}", "InfoSync");
                        }
                    }
                    if (!string.IsNullOrEmpty(exception))
                        throw new Exception(exception);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.InserLog($"Prompt Outstanding Exception {ex}", "InfoSync");
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as Customers for queue records of FileType "Ledger", tagged
        /// "Ledger|id".
        /// </summary>
        public override async Task<bool> Ledger(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = this.Folder;
                Utils.InserLog($"Prompt Ledger websync folder {folder}", "InfoSync");
                if (string.IsNullOrEmpty(folder))
                    return false;
                // ProccessingQueueId narrows this list after the query, so the query still runs in
                // full for a single-id request.
                var lstFiles = _ProcessingQueueService.GetAll(x => x.FileType == "Ledger" && x.Status == "Fresh" && x.IsProcessed == false && x.DeveloperId == VendorId && x.FileName.StartsWith(UserId)).Select(e => new { e.Id }).ToList();
                if (ProccessingQueueId > 0)
                    lstFiles = lstFiles.Where(x => x.Id == ProccessingQueueId).ToList();
                if (lstFiles.Count > 0)
                {
                    var exception = string.Empty;
                    foreach (var file in lstFiles)
                    {
                        Utils.InserLog($"Prompt Ledger file {file}", "InfoSync");
                        try
                        {
                            var bytes = GetBytesFromDataBase(file.Id);
                            if (bytes == null)
                                continue;
                            UserState = $"Ledger|{file.Id}";
                            // The record reaches Success only if this upload and the following
                            // folder step both finish without an exception.
                            await base.Ledger(url, VendorId, UserId, Password, bytes);
                            CommonUtils.EnsureFolder(folder, ProcessedFolder);
                            MoveFile(ProcessedFolder, Utils.ToLong(file.Id));
                        }
                        catch (Exception ex)
                        {
                            // Non-marker errors reset the record to Fresh without storing the
                            // exception text on it.
                            if (ex.Message.ToLower().Contains(improperFile))
                                MoveFile(InvalidFolder, file.Id, ex);
                            else
                                MoveFile("Fresh", file.Id);
                            exception += $"\r\n Exception: {ex.Message} during uploading Ledger file {file}";
                            Utils.InserLog($"Prompt Ledger Exception {ex}", "InfoSync");
                        }
                    }
                    if (!string.IsNullOrEmpty(exception))
                        throw new Exception(exception);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.InserLog($"Prompt Ledger Exception {ex}", "InfoSync");
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as Customers for queue records whose FileType is "Salesmen",
        /// tagged "Salesmen|id".
        /// </summary>
        public override async Task<bool> Salesmen(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = this.Folder;
                Utils.InserLog($"Prompt Salesmen websync folder {folder}", "InfoSync");
                if (string.IsNullOrEmpty(folder))
                    return false;
                // The stored FileType must be the plural "Salesmen" for records to be found.
                var lstFiles = _ProcessingQueueService.GetAll(x => x.FileType == "Salesmen" && x.Status == "Fresh" && x.IsProcessed == false && x.DeveloperId == VendorId && x.FileName.StartsWith(UserId)).Select(e => new { e.Id }).ToList();
                if (ProccessingQueueId > 0)
                    lstFiles = lstFiles.Where(x => x.Id == ProccessingQueueId).ToList();
                if (lstFiles.Count > 0)
                {
                    var exception = string.Empty;
                    foreach (var file in lstFiles)
                    {
                        Utils.InserLog($"Prompt Salesmen file {file}", "InfoSync");
                        try
                        {
                            var bytes = GetBytesFromDataBase(file.Id);
                            if (bytes == null)
                                continue;
                            UserState = $"Salesmen|{file.Id}";
                            await base.Salesmen(url, VendorId, UserId, Password, bytes);
                            CommonUtils.EnsureFolder(folder, ProcessedFolder);
                            MoveFile(ProcessedFolder, Utils.ToLong(file.Id));
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.ToLower().Contains(improperFile))
                                MoveFile(InvalidFolder, file.Id, ex);
                            else
                                MoveFile("Fresh", file.Id);
                            // The message text calls the record "Salesman", so searches over these
                            // logs need that spelling.
                            exception += $"\r\n Exception: {ex.Message} during uploading Salesman file {file}";
                            Utils.InserLog($"Prompt Salesmen Exception {ex}", "InfoSync");
                        }
                    }
                    if (!string.IsNullOrEmpty(exception))
                        throw new Exception(exception);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.InserLog($"Prompt Salesmen Exception {ex}", "InfoSync");
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as Customers, but the queue FileType is "Scheme" while UserState
        /// uses the method name, for example "SchemeOffers|7".
        /// </summary>
        public override async Task<bool> SchemeOffers(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = this.Folder;
                Utils.InserLog($"Prompt SchemeOffers websync folder {folder}", "InfoSync");
                if (string.IsNullOrEmpty(folder))
                    return false;
                // Records must be stored as "Scheme"; "SchemeOffers" would not match.
                var lstFiles = _ProcessingQueueService.GetAll(x => x.FileType == "Scheme" && x.Status == "Fresh" && x.IsProcessed == false && x.DeveloperId == VendorId && x.FileName.StartsWith(UserId)).Select(e => new { e.Id }).ToList();
                if (ProccessingQueueId > 0)
                    lstFiles = lstFiles.Where(x => x.Id == ProccessingQueueId).ToList();
                if (lstFiles.Count > 0)
                {
                    var exception = string.Empty;
                    foreach (var file in lstFiles)
                    {
                        Utils.InserLog($"Prompt SchemeOffers file {file}", "InfoSync");
                        try
                        {
                            var bytes = GetBytesFromDataBase(file.Id);
                            if (bytes == null)
                                continue;
                            UserState = $"SchemeOffers|{file.Id}";
                            await base.SchemeOffers(url, VendorId, UserId, Password, bytes);
                            CommonUtils.EnsureFolder(folder, ProcessedFolder);
                            MoveFile(ProcessedFolder, Utils.ToLong(file.Id));
                        }
                        catch (Exception ex)
                        {
                            // Improper-file rejections are permanent; other errors return the
                            // record to Fresh.
                            if (ex.Message.ToLower().Contains(improperFile))
                                MoveFile(InvalidFolder, file.Id, ex);
                            else
                                MoveFile("Fresh", file.Id);
                            exception += $"\r\n Exception: {ex.Message} during uploading Schemes file {file}";
                            Utils.InserLog($"Prompt SchemeOffers Exception {ex}", "InfoSync");
                        }
                    }
                    if (!string.IsNullOrEmpty(exception))
                        throw new Exception(exception);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.InserLog($"Prompt SchemeOffers Exception {ex}", "InfoSync");
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as Customers for queue records of FileType "Invoice", tagged
        /// "Invoices|id".
        /// </summary>
        public override async Task<bool> Invoices(string url, string VendorId, string UserId, string Password, byte[] content, String Company = null)
        {
            try
            {
                var folder = this.Folder;
                Utils.InserLog($"Prompt Invoices websync folder {folder}", "InfoSync");
                if (string.IsNullOrEmpty(folder))
                    return false;
                // FileName is projected alongside Id and is used only in the log and error text,
                // for example "{ Id = 9, FileName = ST01_inv.csv }".
                var lstFiles = _ProcessingQueueService.GetAll(x => x.FileType == "Invoice" && x.Status == "Fresh" && x.IsProcessed == false && x.DeveloperId == VendorId && x.FileName.StartsWith(UserId)).Select(e => new { e.Id, e.FileName }).ToList();
                if (ProccessingQueueId > 0)
                    lstFiles = lstFiles.Where(x => x.Id == ProccessingQueueId).ToList();
                if (lstFiles.Count > 0)
                {
                    var exception = string.Empty;
                    foreach (var file in lstFiles)
                    {
                        Utils.InserLog($"Prompt Invoices file {file}", "InfoSync");
                        try
                        {
                            var bytes = GetBytesFromDataBase(file.Id);
                            if (bytes == null)
                                continue;
                            UserState = $"Invoices|{file.Id}";
                            // Success is marked only after this upload returns normally.
                            await base.Invoices(url, VendorId, UserId, Password, bytes);
                            CommonUtils.EnsureFolder(folder, ProcessedFolder);
                            MoveFile(ProcessedFolder, Utils.ToLong(file.Id));
                        }
                        catch (Exception ex)
                        {
                            // Improper-file errors end in Fail with the exception stored. All
                            // others return the record to Fresh.
                            if (ex.Message.ToLower().Contains(improperFile))
                                MoveFile(InvalidFolder, file.Id, ex);
                            else
                                MoveFile("Fresh", file.Id);
                            exception += $"\r\n Exception: {ex.Message} during uploading Invoices file {file}";
                            Utils.InserLog($"Prompt Invoices Exception {ex}", "InfoSync");
                        }
                    }
                    if (!string.IsNullOrEmpty(exception))
                        throw new Exception(exception);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.InserLog($"Prompt Invoices Exception {ex}", "InfoSync");
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as Customers for queue records of FileType "DebitNote", tagged
        /// "DebitNotes|id".
        /// </summary>
        public override async Task<bool> DebitNotes(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = this.Folder;
                Utils.InserLog($"Prompt DebitNotes websync folder {folder}", "InfoSync");
                if (string.IsNullOrEmpty(folder))
                    return false;
                // The FileType is singular here while the method and UserState are plural.
                var lstFiles = _ProcessingQueueService.GetAll(x => x.FileType == "DebitNote" && x.Status == "Fresh" && x.IsProcessed == false && x.DeveloperId == VendorId && x.FileName.StartsWith(UserId)).Select(e => new { e.Id }).ToList();
                if (ProccessingQueueId > 0)
                    lstFiles = lstFiles.Where(x => x.Id == ProccessingQueueId).ToList();
                if (lstFiles.Count > 0)
                {
                    var exception = string.Empty;
                    foreach (var file in lstFiles)
                    {
                        Utils.InserLog($"Prompt DebitNotes file {file}", "InfoSync");
                        try
                        {
                            var bytes = GetBytesFromDataBase(file.Id);
                            if (bytes == null)
                                continue;
                            UserState = $"DebitNotes|{file.Id}";
                            await base.DebitNotes(url, VendorId, UserId, Password, bytes);
                            CommonUtils.EnsureFolder(folder, ProcessedFolder);
                            MoveFile(ProcessedFolder, Utils.ToLong(file.Id));
                        }
                        catch (Exception ex)
                        {
                            // The same triage as the other uploads: marker errors become Fail, the
                            // rest are retried.
                            if (ex.Message.ToLower().Contains(improperFile))
                                MoveFile(InvalidFolder, file.Id, ex);
                            else
                                MoveFile("Fresh", file.Id);
                            exception += $"\r\n Exception: {ex.Message} during uploading DebitNotes file {file}";
                            Utils.InserLog($"Prompt DebitNotes Exception {ex}", "InfoSync");
                        }
                    }
                    if (!string.IsNullOrEmpty(exception))
                        throw new Exception(exception);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.InserLog($"Prompt DebitNotes Exception {ex}", "InfoSync");
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as Customers for queue records of FileType "CreditNote", tagged
        /// "CreditNotes|id".
        /// </summary>
        public override async Task<bool> CreditNotes(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = this.Folder;
                Utils.InserLog($"Prompt CreditNotes websync folder {folder}", "InfoSync");
                if (string.IsNullOrEmpty(folder))
                    return false;
                // Only unprocessed Fresh rows for this vendor and user prefix are chosen.
                var lstFiles = _ProcessingQueueService.GetAll(x => x.FileType == "CreditNote" && x.Status == "Fresh" && x.IsProcessed == false && x.DeveloperId == VendorId && x.FileName.StartsWith(UserId)).Select(e => new { e.Id }).ToList();
                if (ProccessingQueueId > 0)
                    lstFiles = lstFiles.Where(x => x.Id == ProccessingQueueId).ToList();
                if (lstFiles.Count > 0)
                {
                    var exception = string.Empty;
                    foreach (var file in lstFiles)
                    {
                        Utils.InserLog($"Prompt CreditNotes file {file}", "InfoSync");
                        try
                        {
                            var bytes = GetBytesFromDataBase(file.Id);
                            if (bytes == null)
                                continue;
                            UserState = $"CreditNotes|{file.Id}";
                            await base.CreditNotes(url, VendorId, UserId, Password, bytes);
                            CommonUtils.EnsureFolder(folder, ProcessedFolder);
                            MoveFile(ProcessedFolder, Utils.ToLong(file.Id));
                        }
                        catch (Exception ex)
                        {
                            // The same triage as the other uploads: marker errors become Fail, the
                            // rest return to Fresh.
                            if (ex.Message.ToLower().Contains(improperFile))
                                MoveFile(InvalidFolder, file.Id, ex);
                            else
                                MoveFile("Fresh", file.Id);
                            exception += $"\r\n Exception: {ex.Message} during uploading CreditNote file {file}";
                            Utils.InserLog($"Prompt CreditNotes Exception {ex}", "InfoSync");
                        }
                    }
                    if (!string.IsNullOrEmpty(exception))
                        throw new Exception(exception);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.InserLog($"Prompt CreditNotes Exception {ex}", "InfoSync");
                return false;
            }
        }

        /// <summary>
        /// Reports success at once without touching the queue or sending anything.
        /// </summary>
        public override async Task<bool> Status(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            return true;
        }

        /// <summary>
        /// Reports success at once; no price records are read or uploaded.
        /// </summary>
        public override async Task<bool> Prices(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            return true;
        }

        /// <summary>
        /// Follows the same flow as Customers for queue records of FileType "Order", tagged
        /// "Orders|id".
        /// </summary>
        public override async Task<bool> Orders(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = this.Folder;
                Utils.InserLog($"Prompt Orders websync folder {folder}", "InfoSync");
                if (string.IsNullOrEmpty(folder))
                    return false;
                // The singular "Order" is the stored type for these records.
                var lstFiles = _ProcessingQueueService.GetAll(x => x.FileType == "Order" && x.Status == "Fresh" && x.IsProcessed == false && x.DeveloperId == VendorId && x.FileName.StartsWith(UserId)).Select(e => new { e.Id }).ToList();
                if (ProccessingQueueId > 0)
                    lstFiles = lstFiles.Where(x => x.Id == ProccessingQueueId).ToList();
                if (lstFiles.Count > 0)
                {
                    var exception = string.Empty;
                    foreach (var file in lstFiles)
                    {
                        Utils.InserLog($"Prompt Orders file {file}", "InfoSync");
                        try
                        {
                            var bytes = GetBytesFromDataBase(file.Id);
                            if (bytes == null)
                                continue;
                            UserState = $"Orders|{file.Id}";
                            await base.Orders(url, VendorId, UserId, Password, bytes);
                            CommonUtils.EnsureFolder(folder, ProcessedFolder);
                            MoveFile(ProcessedFolder, Utils.ToLong(file.Id));
                        }
                        catch (Exception ex)
                        {
                            // Improper-file errors end in Fail; others go back to Fresh.
                            if (ex.Message.ToLower().Contains(improperFile))
                                MoveFile(InvalidFolder, file.Id, ex);
                            else
                                MoveFile("Fresh", file.Id);
                            exception += $"\r\n Exception: {ex.Message} during uploading Orders file {file}";
                            Utils.InserLog($"Prompt Orders Exception {ex}", "InfoSync");
                        }
                    }
                    if (!string.IsNullOrEmpty(exception))
                        throw new Exception(exception);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.InserLog($"Prompt Orders Exception {ex}", "InfoSync");
                return false;
            }
        }

        /// <summary>
        /// Reads files from disk instead of the queue. The byte[] parameter named filename is
        /// ignored. Returns false only when the Statements folder is absent or an unexpected error
        /// escapes. Per-file failures are logged and still end in true.
        /// </summary>
        public override async Task<bool> Statements(string url, string VendorId, string UserId, string Password, byte[] filename, string Company = null)
        {
            try
            {
                // The folder is Folder\Statements, for example <app>\InfoServer\Export\Statements
                // with the default export path.
                var folder = Path.Combine(Folder, "Statements");
                if (!CommonUtils.FolderExist(folder)) return false;
                Utils.InserLog("Uploading SSLiveStatements ...", "InfoSync");

                // PROCESSD is ensured up front, so the final Archive call has a folder to work on
                // even when no file was sent.
                CommonUtils.EnsureFolder(folder, "PROCESSD");
                // Names must begin with the user id and an underscore. With UserId "ST01",
                // "ST01_jan.zip" is selected but "ST01jan.zip" is not.
                var files = System.IO.Directory.GetFiles(folder, UserId + "_*");
                var filesProcessed = 0;

                if (files.Length > 0)
                {
                    foreach (var file in files)
                    {
                        // Only .ss and .zip files are sent, compared without regard to case, and
                        // only when CommonUtils.FileUnused accepts the file.
                        if (System.IO.Path.GetExtension(file).Equals(".ss",
                                StringComparison.InvariantCultureIgnoreCase)
                            || System.IO.Path.GetExtension(file)
                                .Equals(".zip", StringComparison.InvariantCultureIgnoreCase))
                            if (CommonUtils.FileUnused(file))
                            {
                                Utils.InserLog($"Uploading SSLiveStatements: {file}", "InfoSync");

                                try
                                {
                                    var bytes = File.ReadAllBytes(file);
                                    if (bytes == null)
                                        continue;

                                    // Unlike the queue uploads, UserState carries the full file
                                    // path after the '|', for example
                                    // "Statements|C:\\app\\...\\ST01_jan.zip".
                                    UserState = $"Statements|{file}";

                                    await base.Statements(url, VendorId, UserId, Password, bytes);

                                    CommonUtils.EnsureFolder(folder, "PROCESSD");

                                    // A sent file is moved out of the scan folder, so the next run
                                    // does not send it again.
                                    CommonUtils.MoveFile(folder, "PROCESSD", file);
                                    CommonUtils.Archive(Path.Combine(folder, "PROCESSD"));
                                    filesProcessed++;
                                }
                                catch (Exception ex)
                                {
                                    var msg = ex.Message.ToLower();

                                    // Only the stockist-mismatch and already-exists markers move a
                                    // file to INVALID. Any other error leaves it in place, so it
                                    // is picked up again on the next run.
                                    if (msg.Contains(stockistCodeMismatch) || msg.Contains(fileAlreadyExist))
                                    {
                                        CommonUtils.EnsureFolder(folder, "INVALID");
                                        CommonUtils.MoveFile(folder, "INVALID", file);
                                    }

                                    Utils.InserLog(
                                        "Exception during uploading SSLiveStatements: " + ex.Message, "InfoSync");
                                }
                            }
                    }
                }
                

                // The processed folder is archived again after the loop, whether or not any file
                // was sent.
                CommonUtils.Archive(folder + "\\PROCESSD");
                
                return true;
            }
            catch (Exception ex)
            {
                Utils.InserLog("Exception during uploading SSLiveStatements: " + ex.Message, "InfoSync");
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as Customers for queue records of FileType "DeliverySheet", tagged
        /// "DeliverySheet|id".
        /// </summary>
        public override async Task<bool> DeliverySheet(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = this.Folder;
                Utils.InserLog($"Prompt DeliverySheet websync folder {folder}", "InfoSync");
                if (string.IsNullOrEmpty(folder))
                    return false;
                // Candidates need the exact type "DeliverySheet" and the user id prefix on the
                // file name.
                var lstFiles = _ProcessingQueueService.GetAll(x => x.FileType == "DeliverySheet" && x.Status == "Fresh" && x.IsProcessed == false && x.DeveloperId == VendorId && x.FileName.StartsWith(UserId)).Select(e => new { e.Id }).ToList();
                if (ProccessingQueueId > 0)
                    lstFiles = lstFiles.Where(x => x.Id == ProccessingQueueId).ToList();
                if (lstFiles.Count > 0)
                {
                    var exception = string.Empty;
                    foreach (var file in lstFiles)
                    {
                        Utils.InserLog($"Prompt DeliverySheet file {file}", "InfoSync");
                        try
                        {
                            var bytes = GetBytesFromDataBase(file.Id);
                            if (bytes == null)
                                continue;
                            UserState = $"DeliverySheet|{file.Id}";
                            await base.DeliverySheet(url, VendorId, UserId, Password, bytes);
                            CommonUtils.EnsureFolder(folder, ProcessedFolder);
                            MoveFile(ProcessedFolder, Utils.ToLong(file.Id));
                        }
                        catch (Exception ex)
                        {
                            // Improper-file errors end in Fail; others return the record to Fresh.
                            if (ex.Message.ToLower().Contains(improperFile))
                                MoveFile(InvalidFolder, file.Id, ex);
                            else
                                MoveFile("Fresh", file.Id);
                            exception += $"\r\n Exception: {ex.Message} during uploading DeliverySheet file {file}";
                            Utils.InserLog($"Prompt DeliverySheet Exception {ex}", "InfoSync");
                        }
                    }
                    if (!string.IsNullOrEmpty(exception))
                        throw new Exception(exception);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.InserLog($"Prompt DeliverySheet Exception {ex}", "InfoSync");
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as Customers for queue records of FileType "PO", tagged
        /// "SSOrders|id".
        /// </summary>
        public override async Task<bool> SSOrders(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var folder = this.Folder;
                Utils.InserLog($"Prompt SSOrders websync folder {folder}", "InfoSync");
                if (string.IsNullOrEmpty(folder))
                    return false;
                // These orders are stored under the type "PO", not "SSOrders".
                var lstFiles = _ProcessingQueueService.GetAll(x => x.FileType == "PO" && x.Status == "Fresh" && x.IsProcessed == false && x.DeveloperId == VendorId && x.FileName.StartsWith(UserId)).Select(e => new { e.Id }).ToList();
                if (ProccessingQueueId > 0)
                    lstFiles = lstFiles.Where(x => x.Id == ProccessingQueueId).ToList();
                if (lstFiles.Count > 0)
                {
                    var exception = string.Empty;
                    foreach (var file in lstFiles)
                    {
                        Utils.InserLog($"Prompt SSOrders file {file}", "InfoSync");
                        try
                        {
                            var bytes = GetBytesFromDataBase(file.Id);
                            if (bytes == null)
                                continue;
                            UserState = $"SSOrders|{file.Id}";
                            await base.SSOrders(url, VendorId, UserId, Password, bytes);
                            CommonUtils.EnsureFolder(folder, ProcessedFolder);
                            MoveFile(ProcessedFolder, Utils.ToLong(file.Id));
                        }
                        catch (Exception ex)
                        {
                            // The same triage as the other uploads: marker errors are final, the
                            // rest are retried.
                            if (ex.Message.ToLower().Contains(improperFile))
                                MoveFile(InvalidFolder, file.Id, ex);
                            else
                                MoveFile("Fresh", file.Id);
                            exception += $"\r\n Exception: {ex.Message} during uploading SSOrders file {file}";
                            Utils.InserLog($"Prompt SSOrders Exception {ex}", "InfoSync");
                        }
                    }
                    if (!string.IsNullOrEmpty(exception))
                        throw new Exception(exception);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.InserLog($"Prompt SSOrders Exception {ex}", "InfoSync");
                return false;
            }
        }

        /// <summary>
        /// Applies upload outcomes from an HTTP response rather than from exceptions. It recovers
        /// the type and id from the UserState text the upload methods set. For statements it uses a
        /// folder under the fixed InfoServer export path, not the Folder field.
        /// </summary>
        private void OnUploadCompleted(object sender, RequestCompleteEventArgs e)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InfoServer", "Export");
            string fileType = string.Empty;
            string file = string.Empty;
            // A missing UserState becomes "", which splits into one empty part, so fileType and
            // file stay empty.
            string userState = (e.UserState != null) ? Convert.ToString(e.UserState) : "";
            string[] parts = userState.Split('|');
            // "Invoices|42" gives fileType "Invoices" and file "42". A value with no '|' sets only
            // the type.
            if (parts.Length == 1)
            {
                fileType = parts[0];
            }
            else if (parts.Length > 1)
            {
                fileType = parts[0];
                file = parts[1];
            }
            // A 500 or 206 is handled here and the method returns, so these responses are never
            // marked Success or reset to Fresh.
            if (e.HttpResponse.StatusCode == HttpStatusCode.InternalServerError ||
                e.HttpResponse.StatusCode == HttpStatusCode.PartialContent)
            {
                Utils.InserLog($"Sync {userState}: Async Exception: {e.HttpResponse.Content}", "InfoSync");


                // Most markers are matched against the lowercased body. The stockist-mismatch and
                // already-exists markers are matched against the raw body, so their letter case
                // must match exactly.
                if (e.HttpResponse.Content.ToLower().Contains(improperFile) ||
                    e.HttpResponse.Content.ToLower().Contains("period out of bound for invoice") ||
                    e.HttpResponse.Content.Contains(stockistCodeMismatch) ||
                    e.HttpResponse.Content.Contains(fileAlreadyExist) ||
                    e.HttpResponse.Content.ToLower().Contains("bad values") ||
                    e.HttpResponse.Content.ToLower().Contains("is invalid, at row") ||
                    e.HttpResponse.Content.ToLower().Contains("separated columns are less than"))

                {
                    // Queue records are sent to Fail with the lowercased body stored as the
                    // message. Statements files are moved into an "Invalid" subfolder of their
                    // type folder instead.
                    if (!fileType.Equals("statements", StringComparison.InvariantCultureIgnoreCase))
                        MoveFile(InvalidFolder, Utils.ToLong(file),
                            new Exception(e.HttpResponse.Content.ToLower()));
                    else
                        CommonUtils.MoveFile(Path.Combine(folder, fileType), InvalidFolder, file);
                }
                // Rejected responses without a known marker are logged only, and the record keeps
                // its current status.
                return;
            }

            Utils.InserLog($"Sync {userState}: StatusCode:{e.HttpResponse.StatusCode}!", "InfoSync");

            // Only 200 and 204 count as success. Any other status falls to the retry branch below.
            if (e.HttpResponse.StatusCode == HttpStatusCode.OK ||
                e.HttpResponse.StatusCode == HttpStatusCode.NoContent)
            {
                Utils.InserLog($"Sync {userState}: Async Success!", "InfoSync");

                // An empty file part gives nothing to move, so success is only logged.
                if (!string.IsNullOrEmpty(file) && !string.IsNullOrEmpty(folder))
                {
                    if (fileType.Equals("statements", StringComparison.InvariantCultureIgnoreCase))
                    {
                        CommonUtils.MoveFile(Path.Combine(folder, fileType),
                            "PROCESSD", file);
                        // This archives the statements PROCESSD folder after every successful
                        // move.
                        CommonUtils.Archive(Path.Combine(folder, fileType) + "\\PROCESSD");
                    }
                    else
                        MoveFile(ProcessedFolder, Utils.ToLong(file));
                }
            }
            else if (!fileType.Equals("statements", StringComparison.InvariantCultureIgnoreCase))
                MoveFile("Fresh", Utils.ToLong(file),
                    new Exception("No Request Process, Check your internet connection!"));
        }

        /// <summary>
        /// Reads a file opened with FileShare.None, so other processes cannot open it while the
        /// read is under way. The stream is handed to CommonUtils.AddFileInCatch and is not closed
        /// here. Any failure is logged and yields null.
        /// </summary>
        public byte[] GetBytesFromFile(string file)
        {
            try
            {
                var stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None);
                CommonUtils.AddFileInCatch(file, stream);
                // The buffer is sized from the stream length and filled by a single Read call.
                var inArray = new byte[stream.Length];

                stream.Read(inArray, 0, (int)stream.Length);

                return inArray;
            }
            catch (Exception ex)
            {
                Utils.InserLog($"Get Bytes Exception : File:{file}, Exception:{ex}", "InfoSync");
            }
            return null;
        }

        /// <summary>
        /// Loads the payload for one queue record and sets its Status to Processing. Returns null,
        /// without updating anything, when no record has that id. Returns null after marking the
        /// record processed when its backing file is missing. On any exception it sets the record
        /// back to Fresh and returns null.
        /// </summary>
        public byte[] GetBytesFromDataBase(long Id)
        {
            try
            {
                byte[] inArray = null;

                var processingQueue = _ProcessingQueueService.Find(Id);

                if (processingQueue != null)
                {
                    // Any Store value other than "Filebase" (compared without case) means the
                    // payload is the Content text itself. A null Content makes Encoding.GetBytes
                    // throw, which lands in the catch and resets the record to Fresh.
                    if (Utils.ToString(processingQueue.Store).Equals("Filebase", StringComparison.InvariantCultureIgnoreCase) == false)
                    {
                        // UTF-8 keeps accented and non-Latin characters in Content.
                        inArray = Encoding.UTF8.GetBytes(processingQueue.Content);
                    }
                    else
                    {
                        // The backing file lives under <app>\<DeveloperId>\Export. One DeveloperId
                        // value is redirected to the InfoServer folder.
                        var devId = processingQueue.DeveloperId;
                        if (devId == "Prompt")
                        {
                            devId = "InfoServer";
                        }
                        var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, devId,
                        "Export", processingQueue.FileName);

                        string path = file;

                        // Path.Combine already yields a rooted path whenever the application base
                        // directory is rooted. This only changes relative results.
                        if (!Path.IsPathRooted(path))
                        {
                            // Convert relative to full
                            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
                        }

                        string folderPath = Path.GetDirectoryName(path); // gets only the folder portion

                        // This creates the folder that should hold the file, including a subfolder
                        // named inside FileName. The file itself is not created, so the existence
                        // check below still decides.
                        if (!string.IsNullOrEmpty(folderPath) && !Directory.Exists(folderPath))
                        {
                            Directory.CreateDirectory(folderPath); // creates full path including subfolders
                        }
                       
                        if (File.Exists(file))
                        {
                            inArray = File.ReadAllBytes(file);
                        }
                        else
                        {
                            // A missing file marks the record processed with a remark. It then
                            // ends in Processing with IsProcessed set, so no upload loop selects
                            // it again.
                            processingQueue.IsProcessed = true;
                            processingQueue.Remarks = "File not Found";
                        }
                    }

                    // This runs for both storage kinds and also after a missing file, and it is
                    // saved before the bytes are returned.
                    processingQueue.Status = "Processing";
                    _ProcessingQueueService.Update(processingQueue);
                }
                return inArray;
            }

            catch (Exception ex)
            {
                // The record is looked up again because the failure may have happened before or
                // after the first lookup. Setting it to Fresh lets the next run retry it.
                var processingQueue = _ProcessingQueueService.Find(Id);
                if (processingQueue != null)
                {
                    processingQueue.Status = "Fresh";
                    _ProcessingQueueService.Update(processingQueue);

                }
                Utils.InserLog($"Get Bytes Exception : File:{Id}, Exception:{ex}", "InfoSync");
            }
            return null;
        }


        /// <summary>
        /// Records the outcome of one queue record. folder is one of "Success", "Invalid" or
        /// "Fresh" and becomes the Status, except that "Invalid" is stored as "Fail". Ids of zero
        /// or less, and ids with no record, change nothing.
        /// </summary>
        public void MoveFile(string folder, long Id, Exception exception = null)
        {
            if (Id > 0)
            {
                var dbObject = _ProcessingQueueService.Find(Id);
                if (dbObject != null)
                {
                    // Any value other than the two handled below, such as "Fresh", is stored as
                    // the Status unchanged and leaves IsProcessed and the payload as they are.
                    dbObject.Status = Utils.ToString(folder);
                    if (Utils.ToString(folder) == ProcessedFolder)
                    {
                        dbObject.Status = ProcessedFolder;
                        // For file-backed records the file is looked for directly in Folder. If
                        // present, it is moved into PROCESSD and that folder is archived.
                        if (Utils.ToString(dbObject.Store).Equals("Filebase", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var file = Path.Combine(Folder, dbObject.FileName);

                            dbObject.IsProcessed = true;
                            if (File.Exists(file))
                            {
                                CommonUtils.EnsureFolder(Folder, "PROCESSD");
                                CommonUtils.MoveFile(Folder, "PROCESSD", file);
                                CommonUtils.Archive(Folder + "\\PROCESSD");
                            }

                        }
                        else
                        {
                            // Inline records have their Content cleared once sent, so the payload
                            // is not kept after success.
                            dbObject.Content = "";
                            dbObject.IsProcessed = true;

                        }
                    }
                    if (Utils.ToString(folder) == InvalidFolder)
                    {
                        // Rejected records are also closed with IsProcessed set, so the Fresh
                        // query never selects them again.
                        dbObject.Status = "Fail";
                        if (Utils.ToString(dbObject.Store).Equals("Filebase", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var file = Path.Combine(Folder, dbObject.FileName);

                            dbObject.IsProcessed = true;
                            if (File.Exists(file))
                            {
                                // A rejected file-backed record's file goes into PROCESSD, the
                                // same folder used on success.
                                CommonUtils.EnsureFolder(Folder, "PROCESSD");
                                CommonUtils.MoveFile(Folder, "PROCESSD", file);
                                CommonUtils.Archive(Folder + "\\PROCESSD");
                            }
                        }
                        else
                        {
                            dbObject.Content = "";
                            dbObject.IsProcessed = true;
                        }
                    }
                    // Messages are stored for any outcome that passes an exception, including a
                    // reset to Fresh from OnUploadCompleted.
                    if (exception != null)
                    {
                        dbObject.ShortMessage = exception.Message;
                        dbObject.FullMessage = $"{exception}";
                    }
                    // One Update per call saves the status, processed flag, content and message
                    // changes together.
                    _ProcessingQueueService.Update(dbObject);
                }
            }
        }

        /// <summary>
        /// Registers EndPointUrl with the remote user service. Returns true whenever the request
        /// completes, whatever the status code or returned flag. Returns false only when an
        /// exception is thrown.
        /// </summary>
        public async Task<bool> SetIPEndPoint(string url, string VendorId, string UserId, string Password, string EndPointUrl)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // An empty url falls back to the configured "InfoSyncDownload" address.
                    if (string.IsNullOrEmpty(url))
                        url = CommonUtils.GetUrl("InfoSyncDownload");
                    // Only the SHA-256 hash produced by Hash.GetHash is sent, never the plain
                    // password.
                    Password = Hash.GetHash(Password, HashType.SHA256);
                    client.BaseAddress = new Uri(url);
                    // UserId fills both the Workspace and Username query values, and all values
                    // are placed in the query string as given.
                    var requestUrl = $"/api/v2/User/SetIPEndPoint?Workspace={UserId}&Username={UserId}&Password={Password}&IPUrl={EndPointUrl}";
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, requestUrl);
                    // The timeout must be set before SendAsync; it allows up to five minutes for
                    // the call.
                    client.Timeout = TimeSpan.FromMinutes(5);
                    request.Headers.Add("Accept", "application/json");

                    var response = await client.SendAsync(request);
                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent)
                    {
                        Utils.InserLog($"SetIPEndPoint Response StatusCode: {response.StatusCode}", "InfoSync");
                        // On 200 or 204 the body is read as a JSON boolean and only logged; the
                        // result does not change the return value.
                        var IsSuccess = JsonConvert.DeserializeObject<bool>(await response.Content.ReadAsStringAsync());
                        Utils.InserLog($"SetIPEndPoint JString: {IsSuccess}", "InfoSync");
                    }
                    else
                    {
                        Utils.InserLog($"SetIPEndPoint Response StatusCode: {response.StatusCode}", "InfoSync");
                        // For other status codes the raw body is logged as text, without any JSON
                        // parsing.
                        var jString = await response.Content.ReadAsStringAsync();
                        Utils.InserLog($"SetIPEndPoint JString: {jString}", "InfoSync");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.InserLog($"SetEndPointUrl: Exception: {ex}", "InfoSync");
                return false;
            }
        }
    }
}
