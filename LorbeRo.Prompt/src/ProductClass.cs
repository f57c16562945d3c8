/*
 * Carries a firm's product master record, every field a settable string, covering names, packing,
 * prices, tax, maker, company, order limits and stock.
 */
namespace LorbeRo.Prompt
{
    public class ProductClass
    {
        public string FirmId { get;  set; }
        public string ProductName { get;  set; }
        public string ProductCode { get;  set; }
        public string Packing { get;  set; }
        public string BoxPacking { get;  set; }
        public string CasePacking { get;  set; }
        /// <summary>
        /// Prices and the GST percentage are kept as text, so they must be parsed before any
        /// arithmetic.
        /// </summary>
        public string MRP { get;  set; }
        public string PTR { get;  set; }
        public string GSTPercentage { get;  set; }
        public string VPTR { get;  set; }
        public string PTS { get;  set; }
        public string ManufacturerName { get;  set; }
        public string ManufacturerCode { get;  set; }
        public string CompanyName { get;  set; }
        public string CompanyCode { get;  set; }
        public string Contents { get;  set; }
        public string Category { get;  set; }
        public string Locked { get;  set; }
        /// <summary>
        /// Min and max order quantities are strings too, and nothing here checks that the minimum
        /// is below the maximum.
        /// </summary>
        public string MinOrderQty { get; set; }
        public string MaxOrderQty { get; set; }
        public string HSNCode { get; set; }
        public string TotalStock { get; set; }
    }
}
