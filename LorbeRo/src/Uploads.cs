/*
 * Each public method sends one kind of upload. It builds a new client for that call: an EdxUploads
 * client for the given url, or a SmartUploads client when Customers gets a DeveloperID of "Smart".
 * It copies UserState onto the client, calls SetVersion on EdxUploads clients, and passes Content
 * through CommonUtils.GetProcessedByteArray together with that client. Whether RequestComplete has
 * subscribers decides which call is made: with subscribers, the handlers are attached to the
 * client and the Async variant is awaited; without them, the plain method is awaited. Statements
 * and SSOrders skip the content processing and send Content unchanged.
 */
namespace LorbeRo
{
    using LorbeRo.EdxUploads;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// The instance keeps only UserState and the RequestComplete subscribers between calls, because
    /// every upload method creates and discards its own client.
    /// </summary>
    public class Uploads
    {
        /// <summary>
        /// Read when each upload method starts. Its invocation list at that moment is added to the
        /// new client, so a handler subscribed after a call has begun is not attached to that
        /// call's client.
        /// </summary>
        public event EventHandler<RequestCompleteEventArgs> RequestComplete;

        /// <summary>
        /// Assigned to each client when it is constructed. Changing it after a call has started
        /// does not change the value that call's client holds.
        /// </summary>
        public object UserState { get; set; }

        /// <summary>
        /// Customers is the only method with two back ends. Any exception from the constructor,
        /// SetVersion, the processing or the client call is not caught here and surfaces through
        /// the returned Task, as in every method below.
        /// </summary>
        public async Task Customers(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            // The comparison is culture-invariant and case-insensitive, so "smart" or "SMART" also
            // choose SmartUploads. A null DeveloperID throws a NullReferenceException here, before
            // any client is created.
            if (DeveloperID.Equals("Smart", StringComparison.InvariantCultureIgnoreCase))
            {
                // The url argument is not used on this path. SmartUploads is created without it,
                // and SetVersion is not called for it.
                var uploads = new SmartUploads() { UserState = this.UserState };
                // The client is passed in along with the bytes, so the content is processed
                // against the same instance that will send it.
                var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
                // An event with no subscribers is null, and that selects the plain Customers call
                // instead of CustomersAsync.
                if (RequestComplete != null)
                {
                    // Adding this object's delegate to the client's event passes the client's
                    // completion notification on to the subscribers of this Uploads instance.
                    // Because the client is new, handlers never pile up across calls.
                    uploads.RequestComplete += this.RequestComplete;
                    await uploads.CustomersAsync(DeveloperID, UserID, Password, processedContent);
                }
                else
                {
                    await uploads.Customers(DeveloperID, UserID, Password, processedContent);
                }
            }
            else
            {
                // The client is built from url on every call, so consecutive uploads can go to
                // different endpoints.
                var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
                // SetVersion runs before GetProcessedByteArray on every EdxUploads path, so
                // processing always receives a client that has already been versioned. Keep this
                // order in any new method.
                CommonUtils.SetVersion(uploads);
                var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
                if (RequestComplete != null)
                {
                    uploads.RequestComplete += this.RequestComplete;
                    await uploads.CustomersAsync(DeveloperID, UserID, Password, processedContent);
                }
                else
                {
                    await uploads.Customers(DeveloperID, UserID, Password, processedContent);
                }
            }
        }

        /// <summary>
        /// Products and all the methods below repeat the EdxUploads branch of Customers; only the
        /// client methods differ. A change to that sequence has to be copied into each of them.
        /// </summary>
        public async Task Products(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            // Same rule as in Customers: subscribers select ProductsAsync, and no subscribers
            // selects Products.
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.ProductsAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.Products(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Sends the processed Content through SalesmanCompanionMapping or
        /// SalesmanCompanionMappingAsync on a client for url.
        /// </summary>
        public async Task SalesmanCompanionMapping(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.SalesmanCompanionMappingAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.SalesmanCompanionMapping(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Sends the processed Content through Stock or StockAsync.
        /// </summary>
        public async Task Stock(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.StockAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.Stock(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Separate from Stock. It calls the client's StockBatchwise methods with the same
        /// credentials and processed bytes.
        /// </summary>
        public async Task StockBatchwise(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.StockBatchwiseAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.StockBatchwise(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Sends the processed Content through SchemeOffers or SchemeOffersAsync.
        /// </summary>
        public async Task SchemeOffers(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.SchemeOffersAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.SchemeOffers(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Sends the processed Content through Outstanding or OutstandingAsync.
        /// </summary>
        public async Task Outstanding(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.OutstandingAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.Outstanding(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Sends the processed Content through Ledger or LedgerAsync.
        /// </summary>
        public async Task Ledger(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.LedgerAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.Ledger(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Sends the processed Content through Salesmen or SalesmenAsync.
        /// </summary>
        public async Task Salesmen(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.SalesmenAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.Salesmen(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Sends the processed Content through Invoices or InvoicesAsync. InvoicesLegacy below uses
        /// separate client methods with the same inputs.
        /// </summary>
        public async Task Invoices(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.InvoicesAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.Invoices(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Sends the processed Content through DebitNotes or DebitNotesAsync.
        /// </summary>
        public async Task DebitNotes(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.DebitNotesAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.DebitNotes(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Sends the processed Content through CreditNotes or CreditNotesAsync.
        /// </summary>
        public async Task CreditNotes(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.CreditNotesAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.CreditNotes(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Same sequence as Invoices, but it calls the client's InvoicesLegacy methods.
        /// </summary>
        public async Task InvoicesLegacy(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.InvoicesLegacyAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.InvoicesLegacy(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Status also takes Content and runs it through the same processing before sending.
        /// </summary>
        public async Task Status(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.StatusAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.Status(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Sends the processed Content through Prices or PricesAsync.
        /// </summary>
        public async Task Prices(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.PricesAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.Prices(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Sends the processed Content through Orders or OrdersAsync. OrdersLegacy below uses
        /// separate client methods.
        /// </summary>
        public async Task Orders(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.OrdersAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.Orders(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Same sequence as Orders, but it calls the client's OrdersLegacy methods.
        /// </summary>
        public async Task OrdersLegacy(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.OrdersLegacyAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.OrdersLegacy(DeveloperID, UserID, Password, processedContent);
            }
        }

        /// <summary>
        /// Unlike most methods here, Statements does not call GetProcessedByteArray. The Content
        /// array is handed to the client exactly as received.
        /// </summary>
        public async Task Statements(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            // The version is still set before sending, so only the content processing step is left
            // out.
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.StatementsAsync(DeveloperID, UserID, Password, Content);
            }
            else
            {
                await uploads.Statements(DeveloperID, UserID, Password, Content);
            }
        }

        /// <summary>
        /// Like Statements, SSOrders sends Content without processing, after setting the version.
        /// </summary>
        public async Task SSOrders(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.SSOrdersAsync(DeveloperID, UserID, Password, Content);
            }
            else
            {
                await uploads.SSOrders(DeveloperID, UserID, Password, Content);
            }
        }

        /// <summary>
        /// DeliverySheet goes back to the usual path: version, then processing, then the call
        /// chosen by whether RequestComplete has subscribers.
        /// </summary>
        public async Task DeliverySheet(string url, string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var uploads = new EdxUploads.EdxUploads(url) { UserState = this.UserState };
            CommonUtils.SetVersion(uploads);
            // The processed bytes, not Content, reach both the Async and the plain DeliverySheet
            // call.
            var processedContent = CommonUtils.GetProcessedByteArray(uploads, Content);
            if (RequestComplete != null)
            {
                uploads.RequestComplete += this.RequestComplete;
                await uploads.DeliverySheetAsync(DeveloperID, UserID, Password, processedContent);
            }
            else
            {
                await uploads.DeliverySheet(DeveloperID, UserID, Password, processedContent);
            }
        }
    }
}
