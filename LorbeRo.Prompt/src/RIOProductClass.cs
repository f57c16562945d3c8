namespace LorbeRo.Prompt
{
    /// <summary>
    /// A product as the Retail.io products API takes it.
    /// </summary>
    public class RIOProductClass
    {
        public string name { get; set; }
        public string distributorItemCode { get; set; }
        public string pack { get; set; }
        public string BoxPacking { get; set; }
        public string CasePacking { get; set; }
        /// <summary>
        /// Prices pass through as text from the file. RetailIOPush fixes GSTPercentage and VPTR at
        /// "0.00" and fills pack, BoxPacking and CasePacking from one column.
        /// </summary>
        public string mrp { get; set; }
        public string ptr { get; set; }
        public string GSTPercentage { get; set; }
        public string VPTR { get; set; }
        public string PTS { get; set; }
        public string manufacturerName { get; set; }
        public string ManufacturerCode { get; set; }
        public string brand { get; set; }
        public string CompanyCode { get; set; }
        public string Contents { get; set; }
        public string Category { get; set; }
        public string isActive { get; set; }
        public string MinOrderQty { get; set; }
        public string MaxOrderQty { get; set; }
        public string hsnCode { get; set; }
        public string stock { get; set; }
    }
}
