namespace LorbeRo.Prompt
{
    /// <summary>
    /// The scheme of one product.
    /// </summary>
    public class RIOSchemeClass
    {
        public string distributorItemCode { get; set; }
        public string scheme { get; set; }
        public string SchemeFrom { get; set; }
        public string SchemeUpto { get; set; }
        public string PercentageScheme { get; set; }
    }
}
