/*
 * Declares the download contract: five fetches that take an endpoint, a vendor and credentials and
 * return raw bytes, plus a batch confirmation and a popup that both report back as simple results.
 */
using log4net;
using log4net.Config;
namespace LorbeRo.Common
{
    public interface IPull 
    {
         byte[] SalesOrders(string url, string VendorId, string UserId, string Password, string Company = null);
         byte[] Invoices(string url, string VendorId, string UserId, string Password, string Company = null);
         byte[] DebitNotes(string url, string VendorId, string UserId, string Password, string Company = null);
         byte[] Receipts(string url, string VendorId, string UserId, string Password, string Company = null);
         byte[] Payments(string url, string VendorId, string UserId, string Password, string Company = null);
        /// <summary>
        /// Takes no credentials, only the endpoint, the vendor and a batch identifier.
        /// </summary>
        void ConfirmDownload(string url, string VendorId, string Batch);
        bool Popup(string TitleText, string ContentText);
    }
}
