namespace LorbeRo.Prompt
{
    /// <summary>
    /// A fulfilled item of an invoiced order.
    /// </summary>
    public class RIOOrderInvoiceItemClass
    {
        public string distributorItemCode { get; set; }
        public string fulfilledQuantity { get; set; }
    }
}
