namespace LorbeRo.Prompt
{
    /// <summary>
    /// One outstanding bill of a customer.
    /// </summary>
    public class RIOOutstandingItemClass
    {
        public string balAmt { get; set; }
        /// <summary>
        /// RetailIOPush sends days as "0", and dueDate repeats invDate, both as yyyy-MM-dd.
        /// </summary>
        public string days { get; set; }
        public string dueDate { get; set; }
        public string invDate { get; set; }
        public string invoiceNumber { get; set; }
        public string invPrefix { get; set; }
        public string erpRefId { get; set; }
        public string ordered { get; set; }
        public string invAmt { get; set; }
    }
}
