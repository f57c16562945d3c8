/*
 * Describes one invoice header for a party of a firm; FirmId is an int here, while several other
 * records hold it as a string.
 */
namespace LorbeRo.Prompt
{
    public class InvoiceClass
    {
        public int FirmId { get; set; }
        public string PartyCode { get; set; }
        public string InvoiceNo { get; set; }
        /// <summary>
        /// InvoiceDate stays a string, so no date format is checked.
        /// </summary>
        public string InvoiceDate { get; set; }
        public string PharmarackOrderNumber { get; set; }
        public double OverallDiscountPercent { get; set; }
        public double OverallDiscountAmount { get; set; }
        public double CreditNoteAmount { get; set; }
        public double InvoiceAmount { get; set; }
        public double ReceivedAmount { get; set; }
        public double OtherAjustmentAmount { get; set; }
    }
}
