using System;

namespace LorbeRo.Prompt
{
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
}
