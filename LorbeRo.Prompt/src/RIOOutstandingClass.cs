using System.Collections.Generic;

namespace LorbeRo.Prompt
{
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
}
