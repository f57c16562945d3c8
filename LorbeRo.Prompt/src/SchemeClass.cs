/*
 * Links a scheme to a firm's product, with its start and end bounds kept as strings.
 */
namespace LorbeRo.Prompt
{
    public class SchemeClass
    {
        public string FirmId { get;  set; }
        public string ProductCode { get;  set;}
        public string Scheme { get;  set; }
        public string SchemeFrom { get;  set; }
        public string SchemeUpto { get;  set; }
        public string PercentageScheme { get;  set; }
    }
}
