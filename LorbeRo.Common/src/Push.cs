/*
 * Uploads each kind of payload by handing the bytes to a fresh Uploads object and awaiting it.
 * Along the way it can relay that object's completion event to this class's own UploadCompleted
 * event. Callers set UserState and subscribe to UploadCompleted before calling a method. At call
 * time, if there is a subscriber, the state is copied onto the Uploads object and
 * OnUploadCompleted is attached to its RequestComplete. Every method returns true once the upload
 * finishes or is skipped. Any exception is logged and then rethrown, so a failure faults the
 * returned task instead of producing false.
 */
using System;
using log4net;
using log4net.Config;
using System.Threading.Tasks;

namespace LorbeRo.Common
{
    /// <summary>
    /// Methods here return Task&lt;bool&gt; and must be awaited to observe failures. Concurrent
    /// calls each get their own Uploads object but share UserState and the UploadCompleted
    /// subscribers.
    /// </summary>
    public class Push
    {
        #region Class Members & Constructors

        /// <summary>
        /// Caller-supplied value handed to the Uploads object at call time; reassigning it later
        /// does not change what an upload already started received. Most methods copy it only when
        /// UploadCompleted has a subscriber, while Stock always copies it.
        /// </summary>
        public Object UserState = null;
        
        /// <summary>
        /// One logger per instance, named after Push; Stock alone bypasses it and logs through
        /// Utils.InserLog.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(typeof(Push));

        #endregion

        #region Public Methods and Delegates 

        /// <summary>
        /// This event handler is used to return information about the asynchronous file 
        /// upload to the caller of LorbeRo.Common.Push.
        /// </summary>

        public event EventHandler<RequestCompleteEventArgs> UploadCompleted;
        
        /// <summary>
        /// Sends the customer payload. With non-null content it logs the size and the url, wires up
        /// completion forwarding if anyone listens, and then awaits Uploads.Customers.
        /// </summary>
        public async virtual Task<Boolean> Customers(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                // A null payload skips the whole upload yet still returns true; an empty array is
                // not null, so a zero-length payload is still sent.
                if (content != null)
                {
                    // Logs the byte count before anything else; for example, a 2048-byte array
                    // logs Content Length: 2048.
                    log.InfoFormat("Sync Customers: Content Length: {0}...", content.Length);

                    var upload = new Uploads();

                    // An empty or null url only suppresses this log line; the upload below is
                    // still attempted with that url.
                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat("Sync Customers: Url: {0}...", url);

                    // The subscriber check is a snapshot. If no one has subscribed when the call
                    // starts, this upload's completion is never relayed, even if a handler is
                    // added while the upload runs.
                    if (UploadCompleted != null)
                    {
                        upload.UserState = UserState;
                        // Attached before the await so that a completion raised during the upload
                        // is not missed. Because the Uploads object is new on each call, the
                        // handler is attached once per upload and never accumulates.
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs>
                        (OnUploadCompleted);
                    }

                    // Only url, VendorId, UserId, Password and content reach Uploads; Company is
                    // accepted but not forwarded.
                    await upload.Customers(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                // Logged at error level and rethrown, so the returned task faults instead of
                // completing with false.
                log.ErrorFormat("Sync Customers: Exception: {0}...", ex);

                throw ex;
            }
            // Reached after a finished upload and also when content was null, so true alone does
            // not prove anything was sent.
            return true;
        }


        
        /// <summary>
        /// Same flow as Customers, except that the entry log is a fixed line without the payload
        /// size.
        /// </summary>
        public virtual async Task<Boolean> Products(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {
                    var upload=new Uploads();

                    log.InfoFormat("Prompt Common Products Upload Entity");

                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat("Prompt Common Products: url={0}", url);

                    // With no subscriber, neither UserState nor the handler is set, so the Uploads
                    // object is left without this caller's state and without the relay.
                    if(UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                    }

                    // Awaiting here means Products completes only after Uploads.Products does; the
                    // relayed event, if any, comes from that object.
                    await upload.Products(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common Products Exceptions={0}", ex);

                throw ex;
            }
            
            return true;
        }

        /// <summary>
        /// Follows Customers step for step, including logging content.Length before the Uploads
        /// object is created.
        /// </summary>
        public virtual async Task<Boolean> SalesmanCompanionMapping(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {
                    log.InfoFormat("Sync SalesmanCompanionMapping: Content Length: {0}...", content.Length);

                    var upload = new Uploads();

                    if (!string.IsNullOrEmpty(url))
                        log.InfoFormat("Sync SalesmanCompanionMapping: Url: {0}...", url);

                    if (UploadCompleted != null)
                    {
                        upload.UserState = UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs>
                        (OnUploadCompleted);
                    }

                    // Awaited inside the try, so an exception from the upload is caught, logged
                    // below and rethrown.
                    await upload.SalesmanCompanionMapping(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Sync SalesmanCompanionMapping: Exception: {0}...", ex);

                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Sends stock data under the same null-skip rule, but all its logging goes through
        /// Utils.InserLog, with InfoSync as the second argument, instead of the class logger.
        /// </summary>
        public virtual async Task<Boolean> Stock(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {
                    var upload = new Uploads();
#pragma warning disable CS0618
                    // Utils.InserLog is marked obsolete, so warning CS0618 is disabled around each
                    // call and restored right after to keep the suppression local.
                    Utils.InserLog("Prompt Common Stock Upload Entity", "InfoSync");
#pragma warning restore CS0618

                    if (!string.IsNullOrEmpty(url))
#pragma warning disable CS0618
                        Utils.InserLog(string.Format("Prompt Common Stock: url={0}", url), "InfoSync");
#pragma warning restore CS0618

                    if (UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        // Subscribes with a method group, which produces the same delegate that
                        // the explicit new EventHandler form builds elsewhere.
                        upload.RequestComplete += this.OnUploadCompleted;
                    }

                    // Copies UserState a second time, unconditionally, so here Uploads receives it
                    // even when nobody listens to UploadCompleted.
                    upload.UserState = this.UserState;
                    await upload.Stock(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
#pragma warning disable CS0618
                // The exception text also goes through InserLog, so stock failures do not appear
                // in the class logger's output.
                Utils.InserLog(string.Format("Prompt Common Stock Exceptions={0}", ex), "InfoSync");
#pragma warning restore CS0618
                throw ex;
            }

            return true;
        }


        
        /// <summary>
        /// Batch-level stock upload under the same rules: null content returns true untouched;
        /// otherwise the payload goes to Uploads.StockBatchwise.
        /// </summary>
        public virtual async Task<Boolean> StockBatchwise(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {

                    var upload=new Uploads();

                    log.InfoFormat("Prompt Common Stockbatchwise Upload");

                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat("Prompt Common StockBatchwise Url {0}", url);

                    if(UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                    }

                    // Nothing runs after the await except returning true, so the result is known
                    // only once Uploads.StockBatchwise has finished.
                    await upload.StockBatchwise(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common StockBatchwise Exception {0}", ex);

                throw ex;
            }
            return true;
        }


        

        /// <summary>
        /// Sends the scheme-offer payload; null content returns true without creating an Uploads
        /// object.
        /// </summary>
        public virtual async Task<Boolean> SchemeOffers(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {

                    var upload=new Uploads();

                    log.InfoFormat("Prompt Common SchemeOffers Upload");

                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat("Prompt Common SchemeOffers Url {0}", url);

                    if(UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                    }

                    // Company is not part of this call either, so every Company value leads to the
                    // same Uploads call.
                    await upload.SchemeOffers(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common SchemeOffers Exception {0}", ex);

                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Follows the same sequence: null check, log, optional relay wiring, await, return true.
        /// </summary>
        public virtual async Task<Boolean> Outstanding(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {

                    var upload=new Uploads();

                    log.InfoFormat("Prompt Common Outstanding Upload");

                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat("Prompt Common Outstanding Url {0}", url);

                    if(UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                    }

                    await upload.Outstanding(url, VendorId, UserId, Password, content);
                }
            }
            catch(Exception ex)
            {
                // Catches every exception type, including any from the logging calls above, not
                // only failures of the upload itself.
                log.ErrorFormat("Prompt Common Outstanding Exception {0}", ex);

                throw ex;
            }
            return true;
        }





        

        /// <summary>
        /// Ledger payload upload; like its neighbours it never returns false, since every failure
        /// leaves as an exception.
        /// </summary>
        public virtual async Task<Boolean> Ledger(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {

                    var upload=new Uploads();

                    log.InfoFormat("Prompt Common Ledger Upload");

                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat("Prompt Common Ledger Url {0}", url);

                    if(UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                    }

                    await upload.Ledger(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common Ledger Exception {0}", ex);

                throw ex;
            }
            return true;
        }


        

        /// <summary>
        /// Salesmen payload upload under the shared rules; the url is logged only when it is
        /// non-empty.
        /// </summary>
        public virtual async Task<Boolean> Salesmen(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {

                    var upload=new Uploads();

                    log.InfoFormat("Prompt Common Salesmen Uploads");

                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat("Prompt Common Salesmen Url {0}", url);

                    if(UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                    }

                    await upload.Salesmen(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common Salesmen Exception {0}", ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Invoice upload through Uploads.Invoices; InvoicesLegacy below has the same shape but
        /// calls a separate Uploads method.
        /// </summary>
        public virtual async Task<Boolean> Invoices(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {

                    var upload=new Uploads();

                    log.InfoFormat("Prompt Common Invoices Uploads");

                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat("Prompt Common Invoices Url {0}", url);

                    // Each call attaches the handler to its own fresh Uploads object, so two
                    // overlapping Invoices calls relay two separate completions.
                    if(UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                    }

                    await upload.Invoices(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common Invoices Exception {0}", ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Debit-note upload with the same null-skip, relay and rethrow rules as the methods above.
        /// </summary>
        public virtual async Task<Boolean> DebitNotes(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {

                    var upload=new Uploads();

                    log.InfoFormat("Prompt Common DebitNotes Uploads");

                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat("Prompt Common DebitNotes Url {0}", url);

                    if(UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                    }

                    await upload.DebitNotes(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common DebitNotes Exception {0}", ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Credit-note upload; the payload array is handed to Uploads as it is, with no validation
        /// here.
        /// </summary>
        public virtual async Task<Boolean> CreditNotes(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {

                    var upload=new Uploads();

                    log.InfoFormat("Prompt Common CreditNotes Uploads");

                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat("Prompt Common CreditNotes Url {0}", url);

                    if(UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                    }

                    await upload.CreditNotes(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common CreditNotes Exception {0}", ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Same body as Invoices but awaits Uploads.InvoicesLegacy, so the caller chooses between
        /// the two by which method it calls.
        /// </summary>
        public virtual async Task<Boolean> InvoicesLegacy(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {

                    var upload=new Uploads();

                    log.InfoFormat("Prompt Common InvoicesLegacy Uploads");

                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat("Prompt Common InvoicesLegacy Url {0}", url);

                    if(UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                    }

                    await upload.InvoicesLegacy(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common InvoicesLegacy Exception {0}", ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Sends the payload through Uploads.Status under the same null-skip rule and returns true
        /// once that call completes.
        /// </summary>
        public virtual async Task<Boolean> Status(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {
                    var upload=new Uploads();

                    log.InfoFormat("Prompt Common Status Uploads");

                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat("Prompt Common Status Url {0}", url);

                    if(UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                    }

                    await upload.Status(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common Status Exception {0}", ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Prices upload; its log lines start with a space, which matters only to someone searching
        /// the log text.
        /// </summary>
        public virtual async Task<Boolean> Prices(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {

                    var upload=new Uploads();

                    log.InfoFormat(" Prompt Common Prices Uploads");

                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat(" Prompt Common  Prices Url {0}", url);

                    if(UploadCompleted != null)
                    {
                        upload.UserState = UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs>( OnUploadCompleted);
                    }

                    await upload.Prices(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(" Prompt Common Prices Exception: {0}", ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Order upload with the shared flow; OrdersLegacy below differs only in the Uploads method
        /// it awaits and in its log text.
        /// </summary>
        public virtual async Task<Boolean> Orders(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {

                    var upload = new Uploads();

                    log.InfoFormat("Prompt Common Orders Upload");

                    if (!string.IsNullOrEmpty(url))
                        log.InfoFormat("Prompt Common Orders Url {0}", url);

                    if (UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs>(this.OnUploadCompleted);
                    }

                    await upload.Orders(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common Orders Exception {0}", ex);

                throw ex;
            }

            return true;
        }

        /// <summary>
        /// Not declared in IPush, unlike Orders, so it is reachable only through Push itself or a
        /// subclass.
        /// </summary>
        public virtual async Task<Boolean> OrdersLegacy(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {

                    var upload=new Uploads();

                    log.InfoFormat("Prompt Common OrdersLegacy Upload");

                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat("Prompt Common OrdersLegacy Url {0}", url);

                    if(UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                    }

                    await upload.OrdersLegacy(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common OrdersLegacy Exception {0}", ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Unlike most methods here there is no null check, so Uploads.Statements is called
        /// whatever Content holds, including null; the payload parameter is spelled Content.
        /// </summary>
        public virtual async Task<Boolean> Statements(string url, string VendorId, string UserId, string Password, byte[] Content, string Company = null)
        {
            try
            {
                // Created unconditionally, so how a null Content is handled is left entirely to
                // Uploads.Statements.
                var upload=new Uploads();

                log.InfoFormat("Prompt Common Statements Upload");

                if(!string.IsNullOrEmpty(url))
                    log.InfoFormat("Prompt Common Statements Url {0}", url);

                if(UploadCompleted != null)
                {
                    upload.UserState = this.UserState;
                    upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                }

                await upload.Statements(url, VendorId, UserId, Password, Content);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common Statements Exception {0}", ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Also has no null check, so content is passed to Uploads.SSOrders even when it is null,
        /// and the method returns true as long as that call does not throw.
        /// </summary>
        public virtual async Task<Boolean> SSOrders(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                var upload=new Uploads();

                log.InfoFormat("Prompt Common SSOrders Upload");

                if(!string.IsNullOrEmpty(url))
                    log.InfoFormat("Prompt Common SSOrders Url {0}", url);

                // Relay wiring is the same as elsewhere; with no subscriber, the Uploads object
                // gets neither UserState nor the handler.
                if(UploadCompleted != null)
                {
                    upload.UserState = this.UserState;
                    upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                }

                await upload.SSOrders(url, VendorId, UserId, Password, content);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common SSOrders Exception {0}", ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Delivery-sheet upload with the null check back in place: null content skips the upload
        /// and returns true.
        /// </summary>
        public virtual async Task<Boolean> DeliverySheet(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                if (content != null)
                {
                    var upload=new Uploads();

                    log.InfoFormat("Prompt Common DeliverySheet Uploads");

                    if(!string.IsNullOrEmpty(url))
                        log.InfoFormat("Prompt Common DeliverySheet Url {0}", url);

                    if(UploadCompleted != null)
                    {
                        upload.UserState = this.UserState;
                        upload.RequestComplete += new EventHandler<RequestCompleteEventArgs> (this.OnUploadCompleted);
                    }

                    // As in the other methods, the await keeps exceptions inside the try, so they
                    // are logged before being rethrown.
                    await upload.DeliverySheet(url, VendorId, UserId, Password, content);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Prompt Common DeliverySheet Exception {0}", ex);
                throw ex;
            }
            return true;
        }


        #endregion
        
        #region Event Handlers

        /// <summary>
        /// Forwards the completion of an asynchronous file upload
        /// to the subscribers of UploadCompleted.
        /// <param name="e">An EventArgs data structure that holds parameters
        /// returned from the asynchronous file upload.</param>
        /// </summary>
        private void OnUploadCompleted(object sender, RequestCompleteEventArgs e)
        {
            // Reads the event once through the null-conditional call, so if every subscriber has
            // been removed since the upload started, nothing is invoked and no
            // NullReferenceException occurs. Sender and e are passed on unchanged, as the Uploads
            // object raised them.
            UploadCompleted?.Invoke(sender, e);
        }
        #endregion
    }
}
