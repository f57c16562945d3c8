/*
 * Describes one product line of an invoice and repeats the header's firm, party, invoice number,
 * date and order number, so each line stands alone; amounts and percentages are doubles.
 */
namespace LorbeRo.Prompt
{
    public class InvoiceItemClass
    {
        public int FirmId { get; set; }
        public string PartyCode { get; set; }
        public string InvoiceNo { get; set; }
        public string InvoiceDate { get; set; }
        public string PharmarackOrderNumber { get; set; }
        public string ProductCode { get; set; }
        public double Rate { get; set; }
        public double MRP { get; set; }
        public double TotalQuantity { get; set; }
        public double Free { get; set; }
        public string BatchNo { get; set; }
        public string Expiry { get; set; }
        public double ProductDiscountPercent { get; set; }
        public double ProductDiscountAmount { get; set; }
        /// <summary>
        /// Tax is split into SGST, CGST and IGST, each with a percent and an amount side by side;
        /// nothing here derives one from the other.
        /// </summary>
        public double SGSTPercent { get; set; }
        public double SGSTAmount { get; set; }
        public double CGSTPercent { get; set; }
        public double CGSTAmount { get; set; }
        public double IGSTPercent { get; set; }
        public double IGSTAmount { get; set; }
        public double TotalProductAmount { get; set; }
    }
}
