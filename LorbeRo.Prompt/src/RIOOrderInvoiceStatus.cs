using System.Collections.Generic;

namespace LorbeRo.Prompt
{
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
}
