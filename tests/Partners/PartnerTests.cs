using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Back.Tests.ErpCore;
using LorbeRo.Prompt;
using Newtonsoft.Json.Linq;
using Prompt.Data.Entity;
using RalnoLia.Data;
using Xunit;

namespace Back.Tests.Partners
{
    public class PartnerTests
    {
        static readonly string Url = Stub.Server.BaseUrl;
        static readonly string Export = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pharmarack", "Export");
        /// <summary>
        /// The user name is random per test instance, so export files in the shared Export folder
        /// never collide.
        /// </summary>
        readonly string user = "D" + Guid.NewGuid().ToString("N").Substring(0, 8);

        const string Customers = "Code|Name|Address1|Address2|Area|City|Pincode|Phone|Cell|Email|PAN|GSTIN|DrugLic1|KeyPerson|SalesmanName|SalesmanCode|deleted\r\n"
            + "C1|Sharma Medicals|Main Rd|Near Park|Andheri|Mumbai|400053|022111|98200|a@b.in|PAN1|27ABCDE|DL1|Ravi|Amit|S1|0\r\n"
            + "C2|Closed Chemist|||||||||||||||1";
        const string Products = "ProductCode|ProductName|ProductPack|MRP|PTR|PTS|DivisionName|DivisionCode|CompanyName|CompanyCode|HSN|Closing|deleted\r\n"
            + "P1|Paracetamol 500|10 TAB|25.5|20|18|Pain|D1|Acme|A1|3004|120|0";
        const string Stock = "ProductCode|Closing\r\nP1|42";
        const string Outstanding = "CustomerCode|DocumentDate|DocumentNumber|Amount|PendingAmount\r\nC1|01/04/2024|INV1|100|40\r\nC1|16/04/2024|INV2|250.5|250.5";
        const string Salesmen = "UserCode|UserName\r\nS1|Amit";
        const string Schemes = "ProductCode|SchemePercentage|Quantity|FreeQuantity|SchemeStartDate|SchemeExpiryDate\r\nP1|0|10|1|01/04/2024|30/06/2024";
        const string Invoices = "BuyerID|BuyerCode|BillNumber|BillDate|OrderNumber|OrderDate|Discount|DiscountAmount|NetInvoiceAmount|SupplierProductName|SupplierProductCode|Quantity|FreeQuantity|Rate|MRP|Batch|Expiry|SGST|SGSTAmount|CGST|CGSTAmount|IGST|IGSTAmount|Amount\r\n"
            + "C1|C1|B100|16/04/2024|O9|15/04/2024|0|0|236|Paracetamol 500|P1|10|1|20|25.5|BT1|12/26|6|12|6|12|0|0|236\r\n"
            + "C1|C1|B100|16/04/2024|O9|15/04/2024|0|0|236|Cetirizine 10|P2|5|0|8|12|BT2|01/27|6|2|6|2|0|0|40";

        /// <summary>Writes the user's export file, runs the upload and returns what the stub received at the path.</summary>
        async Task<JArray> Upload(string extension, string content, Func<Task<bool>> upload, string path, bool wrapped = false)
        {
            // The partner push is given null content and reads user_1 plus the extension from
            // Export itself. After a successful upload the file must sit in PROCESSD. Single()
            // demands exactly one request to the path. RetailIO payloads sit under "data".
            Directory.CreateDirectory(Export);
            var name = user + "_1" + extension;
            File.WriteAllText(Path.Combine(Export, name), content);
            Stub.Forget(path);
            Assert.True(await upload());
            Assert.True(File.Exists(Path.Combine(Export, "PROCESSD", name)), name + " is not in PROCESSD");
            var json = JToken.Parse(Stub.Received(path).Single());
            return (JArray)(wrapped ? json["data"] : json);
        }

        [Fact]
        public async Task Pharmarack_Firm_sends_the_current_company()
        {
            // Firm sends whichever company Erp.Select made current.
            Erp.Select(Erp.NewCompany("Gupta Distributors"));
            Stub.Forget("GetFirms");
            Assert.True(await new PharmarackPush().Firm(Url, "Pharmarack", user, "pw", null));
            Assert.Equal("Gupta Distributors", (string)JArray.Parse(Stub.Received("GetFirms").Single())[0]["FirmName"]);
        }

        [Fact]
        public async Task Pharmarack_Customers_skip_deleted_rows()
        {
            var sent = await Upload(".ump", Customers, () => new PharmarackPush().Customers(Url, "Pharmarack", user, "pw", null), "GetParty");
            // MobileNumber comes from Cell, not Phone.
            Assert.Equal(("C1", "Sharma Medicals", "98200", "S1"), ((string)sent.Single()["PartyCode"], (string)sent[0]["PartyName"], (string)sent[0]["MobileNumber"], (string)sent[0]["SalesmanCode"]));
        }

        [Fact]
        public async Task Pharmarack_Products_carry_prices_and_stock()
        {
            var sent = await Upload(".uum", Products, () => new PharmarackPush().Products(Url, "Pharmarack", user, "pw", null), "GetProducts");
            // Prices go out with two decimals, 25.5 as "25.50". ManufacturerName is taken from
            // DivisionName, not CompanyName.
            Assert.Equal(("P1", "25.50", "18.00", "Pain", "3004"), ((string)sent.Single()["ProductCode"], (string)sent[0]["MRP"], (string)sent[0]["PTS"], (string)sent[0]["ManufacturerName"], (string)sent[0]["HSNCode"]));
        }

        [Fact]
        public async Task Pharmarack_Stock_sends_the_closing_stock()
        {
            var sent = await Upload(".stk", Stock, () => new PharmarackPush().Stock(Url, "Pharmarack", user, "pw", null), "GetProductsStock");
            // The closing 42 goes out as "42.00".
            Assert.Equal(("P1", "42.00"), ((string)sent.Single()["ProductCode"], (string)sent[0]["TotalStock"]));
        }

        [Fact]
        public async Task Pharmarack_Outstanding_sends_received_and_balance()
        {
            var sent = await Upload(".os", Outstanding, () => new PharmarackPush().Outstanding(Url, "Pharmarack", user, "pw", null), "Outstanding");
            // ReceivedAmount is Amount minus PendingAmount: 100 - 40 = 60 and 250.5 - 250.5 = 0.
            // TotalBalance is PendingAmount.
            Assert.Equal(new[] { 60.0, 0.0 }, sent.Select(x => (double)x["ReceivedAmount"]));
            Assert.Equal(new[] { 40.0, 250.5 }, sent.Select(x => (double)x["TotalBalance"]));
        }

        [Fact]
        public async Task Pharmarack_Salesmen_map_user_name_and_code()
        {
            var sent = await Upload(".sm", Salesmen, () => new PharmarackPush().Salesmen(Url, "Pharmarack", user, "pw", null), "GetSalesmans");
            Assert.Equal(("Amit", "S1"), ((string)sent.Single()["SalesmanName"], (string)sent[0]["SalesmanCode"]));
        }

        [Fact]
        public async Task Pharmarack_SchemeOffers_send_quantity_schemes()
        {
            var sent = await Upload(".sch", Schemes, () => new PharmarackPush().SchemeOffers(Url, "Pharmarack", user, "pw", null), "GetSchemes");
            // Scheme joins Quantity and FreeQuantity, 10 and 1 giving "10+1". SchemeFrom keeps the
            // file's day-first date.
            Assert.Equal(("P1", "10+1", "01/04/2024"), ((string)sent.Single()["ProductCode"], (string)sent[0]["Scheme"], (string)sent[0]["SchemeFrom"]));
        }

        [Fact]
        public async Task Pharmarack_Invoices_confirm_the_order_then_send_header_and_lines()
        {
            Stub.Forget("OrderProcessedStatus");
            Stub.Forget("GetInvoices");
            var lines = await Upload(".invx", Invoices, () => new PharmarackPush().Invoices(Url, "Pharmarack", user, "pw", null), "GetInvoiceDetails");
            Assert.Equal(new[] { "P1", "P2" }, lines.Select(x => (string)x["ProductCode"]));
            // InvoiceDate is rewritten from the day-first bill date into year-month-day with a
            // time.
            Assert.Equal((20.0, "BT1", "2024-04-16 00:00:00"), ((double)lines[0]["Rate"], (string)lines[0]["BatchNo"], (string)lines[0]["InvoiceDate"]));
            var status = JArray.Parse(Stub.Received("OrderProcessedStatus").Single()).Single();
            // OrderDate is read day-first and sent month-first.
            Assert.Equal(("O9", "04/15/2024"), ((string)status["OrderNo"], (string)status["OrderDate"]));
            Assert.Equal(new[] { "P1", "P2" }, status["OrderDetails"].Select(x => (string)x["ItemDetailId"]));
            // The two-line bill gives one header whose InvoiceAmount is the NetInvoiceAmount 236,
            // not the line sum 236 + 40 = 276.
            Assert.Equal(236.0, (double)JArray.Parse(Stub.Received("GetInvoices").Single()).Single()["InvoiceAmount"]);
        }

        [Fact]
        public void Pharmarack_SalesOrders_become_a_numbered_file_and_are_marked_uploaded()
        {
            Erp.Select(Erp.NewCompany("Gupta Distributors"));
            Directory.CreateDirectory(Stub.Server.OrdersFolder(user));
            File.WriteAllText(Path.Combine(Stub.Server.OrdersFolder(user), "O1.json"), new JObject
            {
                ["FirmId"] = "1", ["OrderNo"] = "O1", ["PartyCode"] = "1007", ["Remarks"] = "urgent", ["salesmanCode"] = "5", ["DeliveryOption"] = "", ["OrderDate"] = "2024-04-04T10:30:00",
                ["OrderDetails"] = new JArray(new JObject { ["Item"] = "Paracetamol 500", ["ItemDetailId"] = "P1", ["Qty"] = "10", ["Free"] = "1", ["ItemWiseRemarks"] = "" }),
            }.ToString());
            Stub.Forget("api/v2/app/OrderHistory");
            // The output name carries an hour stamp, so the blocked and the real run must fall in
            // the same hour.
            var stamp = DateTime.Now.ToString("yyMMddHH");
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pharmarack", "Import", "Orders", user + "_" + stamp + ".000");
            // Orders whose file can't be written are not marked taken.
            Directory.CreateDirectory(file);
            Assert.ThrowsAny<Exception>(() => new PharmarackPull().SalesOrders(Url, "Pharmarack", user, "pw"));
            Assert.Single(Directory.GetFiles(Stub.Server.OrdersFolder(user)));
            // Removing the blocking folder frees the same .000 name for the retry.
            Directory.Delete(file);

            new PharmarackPull().SalesOrders(Url, "Pharmarack", user, "pw");

            var lines = File.ReadAllLines(file);
            Assert.StartsWith("BatchId|BuyerId|SellerId|OrderNumber|OrderDate", lines[0]);
            // BatchId is empty, BuyerId is the PartyCode with an "L_" prefix, and SellerId is the
            // user. The order date is rewritten day-first with its time.
            Assert.StartsWith("|L_1007|" + user + "|O1|04/04/2024 10:30:00||", lines[1]);
            Assert.Empty(Directory.GetFiles(Stub.Server.OrdersFolder(user)));
            var history = JArray.Parse(Stub.Received("api/v2/app/OrderHistory").Single()).Single();
            // The history entry names the current company as Supplier, the user as SupplierId, and
            // counts the one order.
            Assert.Equal(("Gupta Distributors", user, 1L), ((string)history["Supplier"], (string)history["SupplierId"], (long)history["OrderCount"]));
        }

        [Fact]
        public async Task RetailIO_Customers_are_wrapped_in_data()
        {
            var sent = await Upload(".ump", Customers, () => new RetailIOPush().Customers(Url, "RetailIO", user, "pw", null), "distributorStoreRetailers/myRetailers", true);
            // gstinStateCode is the first two characters of GSTIN. The deleted flag 0 becomes
            // isActive "true".
            Assert.Equal(("C1", "27", "true"), ((string)sent[0]["distributorRetailerCode"], (string)sent[0]["gstinStateCode"], (string)sent[0]["isActive"]));
            Assert.Equal("false", (string)sent[1]["isActive"]);
        }

        [Fact]
        public async Task RetailIO_Products_carry_brand_and_stock()
        {
            var sent = await Upload(".uum", Products, () => new RetailIOPush().Products(Url, "RetailIO", user, "pw", null), "distributorStoreProducts/myProducts", true);
            Assert.Equal(("P1", "Acme", "3004"), ((string)sent.Single()["distributorItemCode"], (string)sent[0]["brand"], (string)sent[0]["hsnCode"]));
        }

        [Fact]
        public async Task RetailIO_Stock_is_put_to_the_inventory()
        {
            var sent = await Upload(".stk", Stock, () => new RetailIOPush().Stock(Url, "RetailIO", user, "pw", null), "distributorStoreInventory/myInventory", true);
            // Unlike Pharmarack, stock goes out without decimals.
            Assert.Equal(("P1", "42"), ((string)sent.Single()["distributorItemCode"], (string)sent[0]["stock"]));
        }

        [Fact]
        public async Task RetailIO_Outstanding_goes_zipped_and_grouped_by_customer()
        {
            var sent = await Upload(".os", Outstanding, () => new RetailIOPush().Outstanding(Url, "RetailIO", user, "pw", null), "distributorStoreInvoices/myInvoices/usingFile", true);
            // Both bills of C1 fold into one entry: pending 40 + 250.5 = 290.50 over 2 bills.
            Assert.Equal(("C1", "290.50", "2"), ((string)sent.Single()["customerCode"], (string)sent[0]["totalOutstandingAmount"], (string)sent[0]["totalOutstandingBills"]));
            Assert.Equal(new[] { "INV1", "INV2" }, sent[0]["currentOutstanding"].Select(x => (string)x["invoiceNumber"]));
            Assert.Equal(new[] { "2024-04-01", "2024-04-16" }, sent[0]["currentOutstanding"].Select(x => (string)x["invDate"]));
            // The zip is built in Export and moves to PROCESSD with the source file, so none stays
            // behind in Export.
            Assert.Single(Directory.GetFiles(Path.Combine(Export, "PROCESSD"), "*_Json_" + user + "_1_json.zip"));
            Assert.Empty(Directory.GetFiles(Export, "*_Json_" + user + "_1_json.zip"));
        }

        [Fact]
        public async Task RetailIO_SchemeOffers_send_the_scheme()
        {
            var sent = await Upload(".sch", Schemes, () => new RetailIOPush().SchemeOffers(Url, "RetailIO", user, "pw", null), "distributorStoreScheme/myScheme", true);
            // SchemeUpto keeps the expiry date as written in the file.
            Assert.Equal(("P1", "30/06/2024"), ((string)sent.Single()["distributorItemCode"], (string)sent[0]["SchemeUpto"]));
        }

        [Fact]
        public async Task RetailIO_Invoices_mark_the_order_invoiced()
        {
            var sent = await Upload(".invx", Invoices, () => new RetailIOPush().Invoices(Url, "RetailIO", user, "pw", null), "distributorStoreOrders/myOrders", true);
            // The bill's OrderNumber becomes uniqueId and its BillNumber the invoiceNumber.
            Assert.Equal(("O9", "B100", "Invoiced", "P1"), ((string)sent.Single()["uniqueId"], (string)sent[0]["invoiceNumber"], (string)sent[0]["orderStatus"], (string)sent[0]["fulfilledItems"][0]["distributorItemCode"]));
        }

        [Fact]
        public async Task TP_Products_send_the_company_products_with_the_token()
        {
            // TP reads products from the company's year database, not an export file. The password
            // argument is sent as the token.
            var company = Erp.Select(Erp.NewCompany());
            using (var year = YearDatabase.Of(company))
                year.Products.Add(new Product { Code = "P1", Name = "Paracetamol 500", Mrp = 25.5m, ClosingStock = 120 });
            Directory.CreateDirectory(Export);
            Stub.Forget("api/update-data-from-erp");
            Assert.True(await new TPPush(company).Products(Url, "TP", user, "token-1", null));
            var sent = JArray.Parse(Stub.Received("api/update-data-from-erp").Single()).Single();
            Assert.Equal(("token-1", "P1", "25.50", "120"), ((string)sent["token"], (string)sent["product_code"], (string)sent["mrp"], (string)sent["closing"]));
        }

        [Fact]
        public async Task An_upload_answer_files_the_upload_in_PROCESSD_or_INVALID()
        {
            Directory.CreateDirectory(Path.Combine(Export, "INVALID"));
            var file = Path.Combine(Export, user + "_1.led");
            File.WriteAllText(file, "");
            var push = new PharmarackPush { UserState = "Ledger|" + file };
            // Here the file path comes from UserState after the "|". Empty bytes send the file to
            // INVALID and nonempty bytes send it to PROCESSD.
            await push.Ledger(Url, "Pharmarack", user, "pw", new byte[0]);
            Assert.True(File.Exists(Path.Combine(Export, "INVALID", user + "_1.led")));
            Assert.False(File.Exists(file));

            Directory.CreateDirectory(Path.Combine(Export, "PROCESSD"));
            File.WriteAllText(file, "");
            await new PharmarackPush { UserState = "Ledger|" + file }.Ledger(Url, "Pharmarack", user, "pw", System.Text.Encoding.UTF8.GetBytes("C1|100"));
            Assert.True(File.Exists(Path.Combine(Export, "PROCESSD", user + "_1.led")));
            Assert.False(File.Exists(file));
        }
    }
}
