/*
 * Gives a product's total stock for a firm, all as strings.
 */
namespace LorbeRo.Prompt
{
    public class StockClass
    {
        public string FirmId { get;  set; }
        public string ProductCode { get;  set; }

        public string TotalStock { get;  set; }
    }
}
