namespace LorbeRo.Prompt
{
    /// <summary>
    /// A retailer as the Retail.io retailers API takes it.
    /// </summary>
    public class RIOCustomerClass
    {
        public string distributorRetailerCode { get; set; }
        public string addressText { get; set; }
        public string Address2 { get; set; }
        public string name { get; set; }
        public string Area { get; set; }
        public string city { get; set; }
        public string Pincode { get; set; }
        public string Telephone { get; set; }
        public string contactPersonMobileNumber { get; set; }
        public string email { get; set; }
        public string CSTNumber { get; set; }
        public string gstin { get; set; }
        public string gstinStateCode { get; set; }
        public string drugLicense { get; set; }
        public string contactPerson { get; set; }
        /// <summary>
        /// isActive and isRetailerBlocked are text, not bool. RetailIOPush fills isActive with
        /// "true" or "false" from the deleted column and leaves isRetailerBlocked empty.
        /// </summary>
        public string isActive { get; set; }
        public string Category { get; set; }
        public string isRetailerBlocked { get; set; }
        public string SalesmanName { get; set; }
        public string SalesmanCode { get; set; }
        public string Group { get; set; }
    }
}
