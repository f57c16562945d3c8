/*
 * Carries one customer record of a firm as plain settable strings, with no validation or
 * conversion, so every value, FirmId and Pincode included, stays text.
 */
namespace LorbeRo.Prompt
{
    public class CustomerClass
    {
        public string FirmId { get; set; }
        public string PartyCode { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string PartyName { get; set; }
        public string Area { get; set; }
        public string City { get; set; }
        public string Pincode { get; set; }
        public string Telephone { get; set; }
        public string MobileNumber { get; set; }
        public string Email { get; set; }
        public string CSTNumber { get; set; }
        public string GSTNumber { get; set; }
        public string LicenseNumber { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// Locked is a string rather than a bool, so whatever text the source supplies is kept as
        /// it is.
        /// </summary>
        public string Locked { get; set; }
        public string SalesmanName { get; set; }
        public string SalesmanCode { get; set; }
        public string Group { get; set; }
    }
}
