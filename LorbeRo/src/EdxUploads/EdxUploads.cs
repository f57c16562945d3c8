/*
 * Wraps two upload services as clients that each send credentials and a byte payload. Every public
 * action puts DeveloperID, UserID and Password into a new parameter dictionary, wraps the caller's
 * byte array in a ResponseData, and passes both to the inherited PostAsync along with the action's
 * name. SmartUploads builds its base from the Smart base URL plus api/SmartUploads/. EdxUploads
 * takes its base from an optional argument or two configuration fallbacks, then adds
 * api/v2/EdxUploads/. Both classes keep a Headers dictionary that callers fill; their
 * OnPreparingRequest override copies it, with a five-minute timeout, onto each request it
 * prepares.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorbeRo.EdxUploads
{
    /// <summary>
    /// Client for the Smart upload service. It offers eleven of the EdxUploads actions and lacks
    /// Ledger, Orders, OrdersLegacy, Statements, InvoicesLegacy, DeliverySheet, DebitNotes,
    /// CreditNotes and SSOrders.
    /// </summary>
    public class SmartUploads : HttpClientProtocol
    {
        public SmartUploads()
        {
            // The base URL comes only from CommonUtils.GetSmartBaseUrl, with no fallback. The path
            // is joined by plain concatenation, so that value must end in a slash for the segments
            // to join correctly.
            BaseUrl = CommonUtils.GetSmartBaseUrl() + "api/SmartUploads/";
            // Created empty here and never replaced, because the property has no setter. Callers
            // add entries to this same instance, and later requests pick them up.
            Headers = new Dictionary<string, string>();
        }
        /// <summary>
        /// The reference is read-only but the contents can change. The dictionary is enumerated
        /// while a request is prepared, so it should not be modified while requests are in flight.
        /// </summary>
        public IDictionary<string, string> Headers { get; }
        /// <summary>
        /// Despite the name, this still returns a Task. It only awaits CustomersAsync, so both
        /// entry points send the identical request.
        /// </summary>
        public async Task<HttpContentResponse> Customers(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await CustomersAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Builds one POST for the Customers action. This same pattern is repeated in every action
        /// of both classes, and only the action string passed to PostAsync differs.
        /// </summary>
        public async Task<HttpContentResponse> CustomersAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            // A new dictionary per call keeps concurrent uploads on one client from sharing
            // parameter state. The indexer assignment overwrites rather than throws if a key is
            // set twice.
            var parameters = new Dictionary<string, object>();
            // The key strings, not the C# parameter names, are what reach PostAsync, so they must
            // keep exactly this spelling.
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            // The caller's array is handed over as it is; nothing here checks it for null or for
            // zero length.
            var data = new ResponseData
            {
                Content = Content
            };

            // The first argument is the action name and matches the method name. The awaited
            // HttpContentResponse is returned unchanged, so failures surface however PostAsync
            // reports them.
            return await PostAsync("Customers", parameters, data);
        }
        public async Task<HttpContentResponse> Products(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await ProductsAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Same request shape as CustomersAsync with the Products action. A parameter added to one
        /// action has to be added to every copy in both classes to keep them aligned.
        /// </summary>
        public async Task<HttpContentResponse> ProductsAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Products", parameters, data);
        }
        public async Task<HttpContentResponse> Stock(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await StockAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Sends the Stock action. It takes exactly the same arguments as StockBatchwiseAsync, so
        /// only the method the caller picks decides which action the payload goes to.
        /// </summary>
        public async Task<HttpContentResponse> StockAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Stock", parameters, data);
        }
        public async Task<HttpContentResponse> StockBatchwise(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await StockBatchwiseAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Posts StockBatchwise. The layout of Content is not inspected here; the bytes go through
        /// untouched.
        /// </summary>
        public async Task<HttpContentResponse> StockBatchwiseAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("StockBatchwise", parameters, data);
        }
        public async Task<HttpContentResponse> SchemeOffers(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await SchemeOffersAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Posts SchemeOffers with the same three credential keys and payload wrapper.
        /// </summary>
        public async Task<HttpContentResponse> SchemeOffersAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("SchemeOffers", parameters, data);
        }
        public async Task<HttpContentResponse> Salesmen(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await SalesmenAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Posts Salesmen. SalesmanCompanionMappingAsync below uses a different action string, so
        /// the two are separate requests even though their arguments match.
        /// </summary>
        public async Task<HttpContentResponse> SalesmenAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Salesmen", parameters, data);
        }
        public async Task<HttpContentResponse> Outstanding(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await OutstandingAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Posts Outstanding, built the same way as the actions above.
        /// </summary>
        public async Task<HttpContentResponse> OutstandingAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Outstanding", parameters, data);
        }
        public async Task<HttpContentResponse> Invoices(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await InvoicesAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Posts Invoices to the Smart base. EdxUploads also offers InvoicesLegacy, which this
        /// class lacks.
        /// </summary>
        public async Task<HttpContentResponse> InvoicesAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Invoices", parameters, data);
        }
        public async Task<HttpContentResponse> Status(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await StatusAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Status is sent the same way as the uploads: a POST with the credentials and a byte
        /// payload.
        /// </summary>
        public async Task<HttpContentResponse> StatusAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Status", parameters, data);
        }
        public async Task<HttpContentResponse> Prices(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await PricesAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Posts Prices. Like every action here, it adds no headers of its own beyond those in
        /// Headers.
        /// </summary>
        public async Task<HttpContentResponse> PricesAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Prices", parameters, data);
        }
        public async Task<HttpContentResponse> SalesmanCompanionMapping(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await SalesmanCompanionMappingAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Last Smart action. Its action string matches the EdxUploads method of the same name, but
        /// this instance holds the SmartUploads base.
        /// </summary>
        public async Task<HttpContentResponse> SalesmanCompanionMappingAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("SalesmanCompanionMapping", parameters, data);
        }
        /// <summary>
        /// Overrides the base-class hook. It sets the timeout and then adds every Headers entry, so
        /// any entry present when a request is prepared is sent with it.
        /// </summary>
        protected override void OnPreparingRequest(HttpRequest request)
        {
            // 300000 ms is 5 minutes (300000 / 1000 = 300 s, and 300 / 60 = 5). It applies to each
            // request whatever the action or payload size.
            request.Timeout = TimeSpan.FromMilliseconds(300000);
            // Dictionary keys compare case-sensitively by default, so two entries that differ only
            // in case are both added to the request.
            foreach (var h in Headers)
            {
                request.AddHeader(h.Key, h.Value);
            }
        }
    }
    /// <summary>
    /// Client for the v2 EdxUploads endpoints. It carries all eleven SmartUploads actions plus nine
    /// more.
    /// </summary>
    public class EdxUploads : HttpClientProtocol
    {
        /// <summary>
        /// A null or empty Url selects configured bases in order: GetBaseUrl first, then GetUrl
        /// with the InfoSyncUpload key. A non-empty argument skips both lookups.
        /// </summary>
        public EdxUploads(string Url = "")
        {
            if (string.IsNullOrEmpty(Url)) { Url = CommonUtils.GetBaseUrl(); }
            // Runs only when GetBaseUrl also returned null or empty, so GetUrl is the last resort.
            if (string.IsNullOrEmpty(Url)) { Url = CommonUtils.GetUrl("InfoSyncUpload", true); }
            // For example, a resolved base X/ gives BaseUrl X/api/v2/EdxUploads/. A base without
            // the trailing slash would be joined straight onto "api".
            BaseUrl = Url + "api/v2/EdxUploads/";
            // This dictionary is separate from the one in SmartUploads, so headers set on one
            // client never reach the other.
            Headers = new Dictionary<string, string>();
        }
        public IDictionary<string, string> Headers { get; }
        public async Task<HttpContentResponse> Customers(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await CustomersAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Same as SmartUploads.CustomersAsync; the only difference is the BaseUrl this instance
        /// holds.
        /// </summary>
        public async Task<HttpContentResponse> CustomersAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            // Each EdxUploads action returns the PostAsync response directly, with no status check
            // or retry here.
            return await PostAsync("Customers", parameters, data);
        }
        public async Task<HttpContentResponse> Products(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await ProductsAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Posts Products; argument and payload handling match CustomersAsync above.
        /// </summary>
        public async Task<HttpContentResponse> ProductsAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Products", parameters, data);
        }
        public async Task<HttpContentResponse> Stock(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await StockAsync(DeveloperID, UserID, Password, Content); }

        public async Task<HttpContentResponse> StockAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Stock", parameters, data);
        }
        public async Task<HttpContentResponse> StockBatchwise(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await StockBatchwiseAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Posts StockBatchwise to the v2 base. The bytes are passed on exactly as given.
        /// </summary>
        public async Task<HttpContentResponse> StockBatchwiseAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("StockBatchwise", parameters, data);
        }
        public async Task<HttpContentResponse> SchemeOffers(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await SchemeOffersAsync(DeveloperID, UserID, Password, Content); }

        public async Task<HttpContentResponse> SchemeOffersAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("SchemeOffers", parameters, data);
        }
        public async Task<HttpContentResponse> Salesmen(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await SalesmenAsync(DeveloperID, UserID, Password, Content); }

        public async Task<HttpContentResponse> SalesmenAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Salesmen", parameters, data);
        }
        public async Task<HttpContentResponse> Outstanding(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await OutstandingAsync(DeveloperID, UserID, Password, Content); }

        public async Task<HttpContentResponse> OutstandingAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Outstanding", parameters, data);
        }
        public async Task<HttpContentResponse> Invoices(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await InvoicesAsync(DeveloperID, UserID, Password, Content); }

        public async Task<HttpContentResponse> InvoicesAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Invoices", parameters, data);
        }
        public async Task<HttpContentResponse> Status(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await StatusAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Posts Status to the v2 base; Status exists on both clients.
        /// </summary>
        public async Task<HttpContentResponse> StatusAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Status", parameters, data);
        }
        public async Task<HttpContentResponse> Prices(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await PricesAsync(DeveloperID, UserID, Password, Content); }

        public async Task<HttpContentResponse> PricesAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Prices", parameters, data);
        }
        public async Task<HttpContentResponse> Ledger(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await LedgerAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// First of the actions found only in this class. Code that switches between the two
        /// clients must account for these missing on SmartUploads.
        /// </summary>
        public async Task<HttpContentResponse> LedgerAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Ledger", parameters, data);
        }
        public async Task<HttpContentResponse> Orders(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await OrdersAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Orders and OrdersLegacy send the same parameters and payload shape; only the action
        /// string given to PostAsync tells them apart.
        /// </summary>
        public async Task<HttpContentResponse> OrdersAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Orders", parameters, data);
        }
        public async Task<HttpContentResponse> OrdersLegacy(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await OrdersLegacyAsync(DeveloperID, UserID, Password, Content); }

        public async Task<HttpContentResponse> OrdersLegacyAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("OrdersLegacy", parameters, data);
        }
        public async Task<HttpContentResponse> Statements(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await StatementsAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Posts Statements, an action that exists only on EdxUploads.
        /// </summary>
        public async Task<HttpContentResponse> StatementsAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("Statements", parameters, data);
        }
        public async Task<HttpContentResponse> InvoicesLegacy(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await InvoicesLegacyAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Pairs with InvoicesAsync the way OrdersLegacy pairs with OrdersAsync: same inputs,
        /// different action name.
        /// </summary>
        public async Task<HttpContentResponse> InvoicesLegacyAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("InvoicesLegacy", parameters, data);
        }
        public async Task<HttpContentResponse> DeliverySheet(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await DeliverySheetAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Posts DeliverySheet, which SmartUploads also lacks.
        /// </summary>
        public async Task<HttpContentResponse> DeliverySheetAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("DeliverySheet", parameters, data);
        }
        public async Task<HttpContentResponse> SalesmanCompanionMapping(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await SalesmanCompanionMappingAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Same action string as the SmartUploads method of this name, sent under the v2 base
        /// instead.
        /// </summary>
        public async Task<HttpContentResponse> SalesmanCompanionMappingAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("SalesmanCompanionMapping", parameters, data);
        }
        public async Task<HttpContentResponse> DebitNotes(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await DebitNotesAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// DebitNotes and CreditNotes build their requests identically. Swapping their action
        /// strings would send each payload to the other endpoint.
        /// </summary>
        public async Task<HttpContentResponse> DebitNotesAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("DebitNotes", parameters, data);
        }
        public async Task<HttpContentResponse> CreditNotes(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await CreditNotesAsync(DeveloperID, UserID, Password, Content); }

        public async Task<HttpContentResponse> CreditNotesAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("CreditNotes", parameters, data);
        }
        public async Task<HttpContentResponse> SSOrders(string DeveloperID, string UserID, string Password, byte[] Content)
        { return await SSOrdersAsync(DeveloperID, UserID, Password, Content); }

        /// <summary>
        /// Last action in the class. The action string keeps the method name's capitalisation, as
        /// every action here does.
        /// </summary>
        public async Task<HttpContentResponse> SSOrdersAsync(string DeveloperID, string UserID, string Password, byte[] Content)
        {
            var parameters = new Dictionary<string, object>();
            parameters["DeveloperID"] = DeveloperID;
            parameters["UserID"] = UserID;
            parameters["Password"] = Password;

            var data = new ResponseData
            {
                Content = Content
            };

            return await PostAsync("SSOrders", parameters, data);
        }
        /// <summary>
        /// Same hook as in SmartUploads, with the same five-minute timeout. The two copies need to
        /// change together for the clients to behave alike.
        /// </summary>
        protected override void OnPreparingRequest(HttpRequest request)
        {
            // Set on each request rather than once on the client, so it covers every action of
            // this instance.
            request.Timeout = TimeSpan.FromMilliseconds(300000);
            foreach (var h in Headers)
            {
                request.AddHeader(h.Key, h.Value);
            }
        }
    }
}
