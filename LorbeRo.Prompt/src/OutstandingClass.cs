/*
 * Records the unpaid state of one invoice for a party, with invoice, received and balance amounts;
 * the balance is stored, not computed here.
 */
namespace LorbeRo.Prompt
{
    public class OutstandingClass
    {
        public int FirmId { get; set; }
        public string PartyCode { get; set; }
        public string InvoiceNo { get; set; }
        public string InvoiceDate { get; set; }
        public string InvoiceType { get; set; }
        public double InvoiceAmount { get; set; }
        public string PharmarackOrderNo { get; set; }
        /// <summary>
        /// CreditNoteAmount is a string, unlike the double amounts around it.
        /// </summary>
        public string CreditNoteAmount { get; set; }
        public double ReceivedAmount { get; set; }
        public double TotalBalance { get; set; }
        public string Salesman { get; set; }

    }
}
