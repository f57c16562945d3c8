/*
 * Fetches pending sales orders from a remote order service, writes them to a CSV file under an
 * Orders folder, and reports back on them. SalesOrders archives the PROCESSD folder, picks a file
 * name that is unused in both Orders and Orders\PROCESSD, and POSTs to /Orders. It turns the JSON
 * reply into Orders objects and builds one CSV row per order item. For each order it also builds
 * one DownloadStatus and one OrderStatus. After the file is written, ConfirmDownload reports the
 * DownloadStatus list back to the same service, and UpdateStatus posts the OrderStatus list to a
 * separate order-history endpoint. The small classes at the end are the JSON shapes of these
 * request and reply bodies.
 */
using Newtonsoft.Json;
using LorbeRo.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

namespace LorbeRo.Prompt
{
    public class PharmarackPull : Pull
    {

        /// <summary>
        /// Base import folder under the application directory; SalesOrders works in its Orders
        /// subfolder.
        /// </summary>
        string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pharmarack", "Import");
        public PharmarackPull()
        {
            // Runs once per instance, before SalesOrders uses the folder; the returned value is
            // discarded.
            CommonUtils.RootFileNameAndEnsureTargetFolderExists(Folder);
        }
        /// <summary>
        /// The return value is always null; the result is the CSV file on disk. Exceptions are
        /// logged and rethrown to the caller.
        /// </summary>
        public override byte[] SalesOrders(string url, string VendorId, string UserId, string Password, string Company = null)
        {
            try
            {
                string fileTimeStampExt = "", existingPath = "";
                int count = 0;
                string folder = Folder;
                if (!string.IsNullOrEmpty(folder))
                {
                    CommonUtils.Archive(folder + @"\PROCESSD");
                    Utils.InserLogPharmarack(string.Format("Pharmarack SalesOrders websync folder {0}", folder));
                    CommonUtils.EnsureFolder(folder, "Orders");
                    folder = Path.Combine(folder, "Orders");
                    CommonUtils.EnsureFolder(folder, "PROCESSD");

                    // The name is UserId, an underscore, the hour stamp (two-digit year, month,
                    // day and hour), a dot, and then a three-digit counter added below. Two runs
                    // in the same hour therefore share the stamp, and only the counter tells their
                    // files apart.
                    fileTimeStampExt = folder + "\\" + UserId + "_" + DateTime.Now.ToString("yyMMddHH.");
                    existingPath = folder + "\\PROCESSD\\" + UserId + "_" + DateTime.Now.ToString("yyMMddHH.");
                    count = 0;
                    while (true)
                    {
                        // Both the Orders folder and its PROCESSD subfolder are checked, so a file
                        // already moved out this hour is not reused. For example, if ".000" exists
                        // in Orders and ".001" exists in PROCESSD, the loop tries 000 and 001 and
                        // stops at 002.
                        if (!File.Exists(CommonUtils.RootFileNameAndEnsureTargetFolderExists(fileTimeStampExt + count.ToString("000"))) && !File.Exists(CommonUtils.RootFileNameAndEnsureTargetFolderExists(existingPath + count.ToString("000"))))
                        {
                            break;
                        }
                        count++;
                    }
                    fileTimeStampExt = fileTimeStampExt + count.ToString("000");

                    List<Orders> pending = new List<Orders>();


                    // The POST to /Orders carries no body; the distributor is identified only by
                    // UserId in the DISTRIBUTORAPIKEY header.
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(url);
                        var apiUrl = string.Format("/Orders");
                        var request = new HttpRequestMessage(HttpMethod.Post, apiUrl);
                        request.Headers.Add("Accept", "application/json");
                        request.Headers.Add("DISTRIBUTORAPIKEY", UserId);
                        request.Headers.Add("BILLINGSOFTWAREAPIKEY", "YOUR_BILLING_SOFTWARE_API_KEY");
                        // The call blocks on .Result, so this method runs synchronously.
                        var postTask = client.SendAsync(request);
                        var result = postTask.Result;
                        // NoContent is also treated as success; the body is then deserialized as
                        // well, and the null check below covers a result of null.
                        if (result.StatusCode == HttpStatusCode.OK || result.StatusCode == HttpStatusCode.NoContent)
                        {
                            try
                            {
                                Utils.InserLogPharmarack(string.Format("Pharmarack Order Response StatusCode: {0}", result.StatusCode));
                                var JString = result.Content.ReadAsStringAsync().Result;
                                Utils.InserLogPharmarack(string.Format("Pharmarack Order JString: {0}", JString));
                                pending = JsonConvert.DeserializeObject<List<Orders>>(JString);
                            }
                            catch
                            {
                                throw;
                            }
                        }
                        else
                        {
                            // Any other status is only logged; pending stays an empty list, so no
                            // file is written and nothing is thrown.
                            Utils.InserLogPharmarack(string.Format("Pharmarack Order Response StatusCode: {0}", result.StatusCode));
                        }
                    }

                    List<DownloadStatus> downloadStatuses = new List<DownloadStatus>();
                    if (pending != null && pending.Count > 0)
                    {
                        Utils.InserLogPharmarack(string.Format("Pharmarack Order Count: {0}", pending.Count));
                        // The table has 19 columns, filled in this order, and gets one row per
                        // order item, not one per order.
                        DataTable dt = new DataTable();
                        dt.Columns.Add("BatchId");
                        dt.Columns.Add("BuyerId");
                        dt.Columns.Add("SellerId");
                        dt.Columns.Add("OrderNumber");
                        dt.Columns.Add("OrderDate");
                        dt.Columns.Add("BuyerProductCode");
                        dt.Columns.Add("UPC");
                        dt.Columns.Add("SellerProductCode");
                        dt.Columns.Add("BuyerProductName");
                        dt.Columns.Add("BuyerProductPack");
                        dt.Columns.Add("Quantity");
                        dt.Columns.Add("FreeQuantity");
                        dt.Columns.Add("Remarks");
                        dt.Columns.Add("ReceivedDate");
                        dt.Columns.Add("SchemePercentage");
                        dt.Columns.Add("DiscountPercentage");
                        dt.Columns.Add("Username");
                        dt.Columns.Add("OrderBy");
                        dt.Columns.Add("OrderRemarks");
                        var orderStatuses = new List<OrderStatus>();
                        foreach (Orders d in pending)
                        {
                            // Each order's confirmation entry is marked "Uploaded" with FirmId
                            // fixed at "1" and the current time, formatted yyyy/MM/dd HH:mm:ss.
                            downloadStatuses.Add(new DownloadStatus() { FirmId = "1", OrderNo = d.OrderNo, Status = "Uploaded", UploadDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") });
                            // OrderCount is the number of item lines in the order, not a quantity.
                            // Supplier becomes an empty string when no current company is set.
                            orderStatuses.Add(new OrderStatus()
                            {
                                VendorId = "Pharmarack",
                                Supplier = RalnoLia.Core.Global.CurrentCompany?.Name ?? "",
                                SupplierId = UserId,
                                BuyerId = d.PartyCode,
                                SalesmanCode = d.salesmanCode,
                                OrderCount = d.OrderDetails.Count
                            });

                            // An order with no items still gets status entries but no rows. If
                            // every order is empty, the table stays empty, and neither the CSV nor
                            // ConfirmDownload is reached.
                            foreach (OrderItems r in d.OrderDetails)
                            {

                                DataRow row = dt.NewRow();
                                row["BatchId"] = "";
                                // The buyer's party code is written with an "L_" prefix.
                                row["BuyerId"] = "L_" + d.PartyCode;
                                row["SellerId"] = UserId;
                                row["OrderNumber"] = d.OrderNo;
                                try
                                {
                                    // If the order date cannot be converted, the current time is
                                    // used instead, in the same dd/MM/yyyy HH:mm:ss format.
                                    row["OrderDate"] = Utils.ToDateTime(d.OrderDate).ToString("dd/MM/yyyy HH:mm:ss");
                                }
                                catch
                                {
                                    row["OrderDate"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                                }
                                row["BuyerProductCode"] = "";
                                row["UPC"] = "";
                                row["SellerProductCode"] = r.ItemDetailId;
                                row["BuyerProductName"] = r.Item;
                                row["BuyerProductPack"] = "";
                                row["Quantity"] = r.Qty;
                                row["FreeQuantity"] = r.Free;
                                // The order's delivery option is placed before each item's remark,
                                // separated by a semicolon. For example, "Express" and "urgent"
                                // become "Express;urgent".
                                if (!string.IsNullOrEmpty(d.DeliveryOption))
                                {
                                    row["Remarks"] = d.DeliveryOption + ";" + r.ItemWiseRemarks;
                                }
                                else
                                {
                                    row["Remarks"] = r.ItemWiseRemarks;
                                }
                                // ReceivedDate is the time of this run, not taken from the order.
                                row["ReceivedDate"] = string.Format("{0:dd/MM/yyyy HH:mm:ss}", DateTime.Now);
                                row["SchemePercentage"] = 0;
                                row["DiscountPercentage"] = 0;
                                row["Username"] = "";
                                try
                                {
                                    // salesmanCode goes through Utils.ToLong and back to text. If
                                    // that throws, the cell is left unset and the row is still
                                    // added.
                                    row["OrderBy"] = Utils.ToLong(d.salesmanCode).ToString();
                                }
                                catch (Exception)
                                {

                                }
                                row["OrderRemarks"] = d.Remarks;
                                dt.Rows.Add(row);
                            }
                        }

                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // The CSV is written before the platform is told the orders were taken,
                            // and removed when it does not accept the confirmation, so an order
                            // that fails to confirm gets no file on this run.
                            CommonUtils.WriteCSV(dt, fileTimeStampExt);
                            // ConfirmDownload returns false rather than throwing, so a failed
                            // confirmation leads to the delete and never to the outer catch.
                            if (!ConfirmDownload(downloadStatuses, url, UserId))
                            {
                                File.Delete(CommonUtils.RootFileNameAndEnsureTargetFolderExists(fileTimeStampExt));
                            }
                            // UpdateStatus runs whether or not the confirmation succeeded.
                            try
                            {
                                UpdateStatus(orderStatuses);
                            }
                            catch
                            {

                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Utils.InserLogPharmarack(string.Format("Pharmarack SalesOrders Exception e {0}", ex));
                throw;
            }
            return null;
        }

        /// <summary>
        /// POSTs the DownloadStatus list as JSON to /UpdateOrderStatus, using the same headers as
        /// the order fetch. It returns true only on OK or NoContent. Any other status, or any
        /// exception such as a bad url or a failed connection, gives false.
        /// </summary>
        public bool ConfirmDownload(List<DownloadStatus> Data, string url, string UserId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(url);
                    var apiUrl = string.Format("/UpdateOrderStatus");
                    Utils.InserLogPharmarack(string.Format("Pharmarack ConfirmDownload apiURL {0}, Url:{1}", apiUrl, url));
                    var request = new HttpRequestMessage(HttpMethod.Post, apiUrl);
                    request.Headers.Add("Accept", "application/json");
                    request.Headers.Add("DISTRIBUTORAPIKEY", UserId);
                    request.Headers.Add("BILLINGSOFTWAREAPIKEY", "YOUR_BILLING_SOFTWARE_API_KEY");
                    var jsonData = JsonConvert.SerializeObject(Data);
                    Utils.InserLogPharmarack(string.Format("Pharmarack ConfirmDownload Json data: {0}", jsonData));
                    request.Content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                    var postTask = client.SendAsync(request);
                    var result = postTask.Result;
                    // The reply body is read and logged before the status is checked, so failed
                    // replies are logged too.
                    Utils.InserLogPharmarack(string.Format("Pharmarack ConfirmDownload StatusCode: {0}, Response {1}", result.StatusCode, result.Content.ReadAsStringAsync().Result));
                    if (result.StatusCode == HttpStatusCode.OK || result.StatusCode == HttpStatusCode.NoContent)
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                Utils.InserLogPharmarack(string.Format("Pharmarack ConfirmDownload Exception: {0}", ex));
                return false;
            }
        }

        /// <summary>
        /// Posts the per-order counts to a fixed order-history address, not to the url used for
        /// orders. The reply is not inspected, and exceptions are only logged, so this method never
        /// fails its caller.
        /// </summary>
        public void UpdateStatus(List<OrderStatus> Data)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri("http://api.orderhistory.example/");

                    //HTTP POST
                    var apiUrl = string.Format("/api/v2/app/OrderHistory");
                    var request = new HttpRequestMessage(HttpMethod.Post, apiUrl);
                    request.Headers.Add("Accept", "application/json");

                    var jsonData = JsonConvert.SerializeObject(Data);
                    request.Content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                    var postTask = client.SendAsync(request);
                    var result = postTask.Result;
                }
            }
            catch (Exception ex)
            {
                Utils.InserLogPharmarack(string.Format("Pharmarack Prompt ConfirmDownload Exception: {0}", ex));
            }
        }

    }

    /// <summary>
    /// Shape of one order in the /Orders reply.
    /// </summary>
    public class Orders
    {
        public string FirmId { get; set; }
        public string OrderNo { get; set; }
        public string PartyCode { get; set; }
        public string Remarks { get; set; }
        public string salesmanCode { get; set; }
        public string DeliveryOption { get; set; }
        public string OrderDate { get; set; }
        /// <summary>
        /// OrderDetails is a field initialised to an empty list, so an order whose JSON omits it
        /// gives no rows rather than an error.
        /// </summary>
        public List<OrderItems> OrderDetails = new List<OrderItems>();
    }
    /// <summary>
    /// Body item for UpdateStatus, one per order.
    /// </summary>
    public class OrderStatus
    {
        public string VendorId { get; set; }
        public string SupplierId { get; set; }
        public string Supplier { get; set; }
        public string BuyerId { get; set; }
        public string SalesmanCode { get; set; }
        public long OrderCount { get; set; }
    }
    /// <summary>
    /// Quantities are kept as strings and copied into the CSV as received.
    /// </summary>
    public class OrderItems
    {
        public string Item { get; set; }
        public string ItemDetailId { get; set; }
        public string Qty { get; set; }
        public string Free { get; set; }
        public string ItemWiseRemarks { get; set; }
    }
    /// <summary>
    /// Body item for ConfirmDownload, one per fetched order.
    /// </summary>
    public class DownloadStatus
    {
        public string FirmId { get; set; }
        public string OrderNo { get; set; }
        public string Status { get; set; }
        public string UploadDate { get; set; }
    }
}
