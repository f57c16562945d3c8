/*
 * Names a salesman of a firm by name and code, all strings.
 */
namespace LorbeRo.Prompt
{
    public class SalesmanClass
    {
        public string FirmId { get; set; }
        public string SalesmanName { get;  set; }
        public string SalesmanCode { get;  set; }
    }
}
