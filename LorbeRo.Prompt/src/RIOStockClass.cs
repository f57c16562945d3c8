namespace LorbeRo.Prompt
{
    /// <summary>
    /// The closing stock of one product.
    /// </summary>
    public class RIOStockClass
    {
        public string distributorItemCode { get; set; }
        public string stock { get; set; }
    }
}
