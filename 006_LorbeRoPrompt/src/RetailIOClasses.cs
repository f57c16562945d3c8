using System;
using System.Collections.Generic;

namespace LorbeRo.Prompt
{
    /// <summary>
    /// The body every Retail.io call sends: {"data":[...]}.
    /// </summary>
    public class PostData
    {
        public List<object> data { get; set; }
    }

    /// <summary>
    /// A retailer as the Retail.io retailers API takes it.
    /// </summary>
    public class RIOCustomerClass
    {
        public string distributorRetailerCode { get; set; }
        public string addressText { get; set; }
        public string Address2 { get; set; }
        public string name { get; set; }
        public string Area { get; set; }
        public string city { get; set; }
        public string Pincode { get; set; }
        public string Telephone { get; set; }
        public string contactPersonMobileNumber { get; set; }
        public string email { get; set; }
        public string CSTNumber { get; set; }
        public string gstin { get; set; }
        public string gstinStateCode { get; set; }
        public string drugLicense { get; set; }
        public string contactPerson { get; set; }
        public string isActive { get; set; }
        public string Category { get; set; }
        public string isRetailerBlocked { get; set; }
        public string SalesmanName { get; set; }
        public string SalesmanCode { get; set; }
        public string Group { get; set; }
    }

    /// <summary>
    /// A product as the Retail.io products API takes it.
    /// </summary>
    public class RIOProductClass
    {
        public string name { get; set; }
        public string distributorItemCode { get; set; }
        public string pack { get; set; }
        public string BoxPacking { get; set; }
        public string CasePacking { get; set; }
        public string mrp { get; set; }
        public string ptr { get; set; }
        public string GSTPercentage { get; set; }
        public string VPTR { get; set; }
        public string PTS { get; set; }
        public string manufacturerName { get; set; }
        public string ManufacturerCode { get; set; }
        public string brand { get; set; }
        public string CompanyCode { get; set; }
        public string Contents { get; set; }
        public string Category { get; set; }
        public string isActive { get; set; }
        public string MinOrderQty { get; set; }
        public string MaxOrderQty { get; set; }
        public string hsnCode { get; set; }
        public string stock { get; set; }
    }

    /// <summary>
    /// The closing stock of one product.
    /// </summary>
    public class RIOStockClass
    {
        public string distributorItemCode { get; set; }
        public string stock { get; set; }
    }

    /// <summary>
    /// One outstanding bill as read from the export file, before it is grouped by customer.
    /// </summary>
    public class RIOOutstandingOrg
    {
        public string CustomerCode { get; set; }
        public DateTime DocumentDate { get; set; }
        public string DocumentNumber { get; set; }
        public double Amount { get; set; }
        public double PendingAmount { get; set; }
    }

    /// <summary>
    /// The outstanding of one customer, with its bills in currentOutstanding.
    /// </summary>
    public class RIOOutstandingClass
    {
        public string customerCode { get; set; }
        public string totalOutstandingAmount { get; set; }
        public string totalOutstandingBills { get; set; }
        public string totalPendingCreditnotes { get; set; }
        public string creditLimit { get; set; }
        public List<RIOOutstandingItemClass> currentOutstanding { get; set; }
    }

    /// <summary>
    /// One outstanding bill of a customer.
    /// </summary>
    public class RIOOutstandingItemClass
    {
        public string balAmt { get; set; }
        public string days { get; set; }
        public string dueDate { get; set; }
        public string invDate { get; set; }
        public string invoiceNumber { get; set; }
        public string invPrefix { get; set; }
        public string erpRefId { get; set; }
        public string ordered { get; set; }
        public string invAmt { get; set; }
    }

    /// <summary>
    /// The scheme of one product.
    /// </summary>
    public class RIOSchemeClass
    {
        public string distributorItemCode { get; set; }
        public string scheme { get; set; }
        public string SchemeFrom { get; set; }
        public string SchemeUpto { get; set; }
        public string PercentageScheme { get; set; }
    }

    /// <summary>
    /// Marks an order invoiced, with the items that were fulfilled.
    /// </summary>
    public class RIOOrderInvoiceStatus
    {
        public string uniqueId { get; set; }
        public string invoiceNumber { get; set; }
        public string erpReferenceId { get; set; }
        public string orderStatus { get; set; }
        public List<RIOOrderInvoiceItemClass> fulfilledItems { get; set; }
    }

    /// <summary>
    /// A fulfilled item of an invoiced order.
    /// </summary>
    public class RIOOrderInvoiceItemClass
    {
        public string distributorItemCode { get; set; }
        public string fulfilledQuantity { get; set; }
    }
}
