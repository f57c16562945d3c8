/*
 * Declares the upload contract. Each member sends one kind of payload as a byte array to a url for
 * a vendor, using a user name and password, and reports the outcome as a bool. Company is optional
 * and defaults to null in every member.
 */
namespace LorbeRo.Common
{
    /// <summary>
    /// Unlike the pull contract, no member returns data; the payload travels outward and only a
    /// bool comes back.
    /// </summary>
    public interface IPush 
    {
        /// <summary>
        /// Every member shares this parameter order: url, VendorId, UserId, Password, the payload,
        /// then the optional Company.
        /// </summary>
        bool Customers(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        bool Products(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        bool SalesmanCompanionMapping(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        bool Stock(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        bool StockBatchwise(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        bool SchemeOffers(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        bool Outstanding(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        bool Ledger(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        bool Salesmen(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        bool Invoices(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        bool DebitNotes(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        bool CreditNotes(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        /// <summary>
        /// InvoicesLegacy has the same signature as Invoices, so an implementation must supply
        /// both.
        /// </summary>
        bool InvoicesLegacy(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        bool Status(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        bool Prices(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        bool Orders(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);

        /// <summary>
        /// The payload parameter here is named file rather than content, so callers passing it by
        /// name must use file.
        /// </summary>
        bool Statements(string url, string VendorId, string UserId, string Password, byte[] file, string Company = null);

        bool DeliverySheet(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);
        bool SSOrders(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null);
    }
}
