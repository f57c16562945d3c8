/*
 * Reports how an order of a firm was handled, as a header with status and invoice fields plus a
 * list of per-item lines.
 */
using System.Collections.Generic;

namespace LorbeRo.Prompt
{
    public class OrderProcessedStatus
    {
        public int FirmId { get; set; }
        public string OrderNo { get; set; }
        public string OrderDate { get; set; }
        public string PartyCode { get; set; }
        public string Status { get; set; }  
        public string InvoiceNo { get; set; }
        public string InvoiceDate { get; set; }
        /// <summary>
        /// OrderDetails has no initializer, so it is null until a caller assigns a list.
        /// </summary>
        public List<OrderProcessedStatusItem> OrderDetails { get; set; }
    }
    public class OrderProcessedStatusItem
    {
        /// <summary>
        /// Quantities and prices on each item are strings, not numbers.
        /// </summary>
        public string Item { get; set; }
        public string ItemDetailId { get; set; }
        public string OrderQty { get; set; }
        public string ProcessedQty { get; set; }
        public string ProcessedMRP { get; set; }
        public string ProcessedPTR { get; set; }
    }
}
