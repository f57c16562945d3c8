/*
 * Holds one stock record for a product batch of a firm, with its prices as doubles and its expiry
 * and purchase date kept as unformatted strings.
 */
namespace LorbeRo.Prompt
{
    public class BatchWiseStockClass
    {
        public int FirmdId { get; set; }
        public string ProductCode { get; set; }
        public string BatchNo { get; set; }
        public string Expiry { get; set; }
        public double MRP { get; set; }
        public double PTR { get; set; }
        public double PTS { get; set; }
        public string PurchaseDate { get; set; }
        public string Scheme { get; set; }
        public double TotalStock { get; set; }
    }
}
