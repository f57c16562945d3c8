using System.Collections.Generic;

namespace LorbeRo.Prompt
{
    /// <summary>
    /// The body every Retail.io call sends: {"data":[...]}.
    /// </summary>
    public class PostData
    {
        public List<object> data { get; set; }
    }
}
