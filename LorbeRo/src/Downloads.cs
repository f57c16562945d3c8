using System;
using System.Collections.Generic;
using System.Net.Http;

namespace LorbeRo
{
    /// <summary>
    /// The download twin of Uploads: each call posts the credentials to
    /// api/v2/EdxDownloads/&lt;Kind&gt; and returns the body with its compression and encryption
    /// undone. A non-2xx answer throws.
    /// </summary>
    public class Downloads
    {
        public byte[] SalesOrders(string url, string VendorId, string UserId, string Password) => Download(url, "SalesOrders", VendorId, UserId, Password);

        public byte[] Invoices(string url, string VendorId, string UserId, string Password) => Download(url, "Invoices", VendorId, UserId, Password);

        public byte[] DebitNotes(string url, string VendorId, string UserId, string Password) => Download(url, "DebitNotes", VendorId, UserId, Password);

        public byte[] Receipts(string url, string VendorId, string UserId, string Password) => Download(url, "Receipts", VendorId, UserId, Password);

        public byte[] ManualReceipts(string url, string VendorId, string UserId, string Password) => Download(url, "ManualReceipts", VendorId, UserId, Password);

        public byte[] Payments(string url, string VendorId, string UserId, string Password) => Download(url, "Payments", VendorId, UserId, Password);

        /// <summary>
        /// Tells the service that the batch was received, so it is not served again.
        /// </summary>
        public void ConfirmDownload(string url, string VendorId, string Batch)
        {
            Post(url, "ConfirmDownload", new Dictionary<string, object> { ["DeveloperID"] = VendorId, ["BatchID"] = Batch });
        }

        private static byte[] Download(string url, string kind, string VendorId, string UserId, string Password)
        {
            return Post(url, kind, new Dictionary<string, object> { ["DeveloperID"] = VendorId, ["UserID"] = UserId, ["Password"] = Password });
        }

        /// <summary>
        /// The base falls back as in EdxUploads: the url argument, the EdxUrl setting, then the
        /// registry's "InfoSyncDownload" address.
        /// </summary>
        private static byte[] Post(string url, string action, IDictionary<string, object> parameters)
        {
            if (string.IsNullOrEmpty(url)) { url = CommonUtils.GetBaseUrl(); }
            if (string.IsNullOrEmpty(url)) { url = CommonUtils.GetUrl("InfoSyncDownload", true); }

            using (var client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) })
            using (var response = client.PostAsync(url + "api/v2/EdxDownloads/" + action + "?" + HttpClientProtocol.ToQuery(parameters), new ByteArrayContent(new byte[0])).Result)
            {
                var body = response.Content.ReadAsByteArrayAsync().Result;
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException(string.Format("{0} ({1}): {2}", (int)response.StatusCode, response.StatusCode, System.Text.Encoding.UTF8.GetString(body)));
                }
                return CommonUtils.GetProcessedByteArray(body, response.Headers);
            }
        }
    }
}
