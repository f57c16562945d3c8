/*
 * Names a firm by its id, name and code, all strings.
 */
namespace LorbeRo.Prompt
{
    public class FirmClass
    {
        public string FirmId { get;  set; }
        public string FirmName { get;  set; }
        public string FirmCode { get;  set; }
    }
}
