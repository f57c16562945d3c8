using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RalnoLia.Core.CompanyDomain;
using RalnoLia.Data;

namespace RalnoLia.Core
{
    /// <summary>
    /// The company and year the program works on. Services resolved after a change of company
    /// belong to the new one once the resolver scope is refreshed.
    /// </summary>
    public static class Global
    {
        public static CompanyData CurrentCompany { get; set; }

        public static MasterData CurrentYear { get; set; }
    }

    public enum HashType
    {
        SHA256,
    }

    public static class Hash
    {
        /// <summary>
        /// The hash of the UTF-8 text as lower-case hex.
        /// </summary>
        public static string GetHash(string text, HashType type)
        {
            using (var algorithm = SHA256.Create())
            {
                return string.Concat(algorithm.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}

namespace RalnoLia.Core.CompanyDomain
{
    /// <summary>
    /// A company of the company list; its year data lives in Folder under the program's folder.
    /// </summary>
    public class CompanyData
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Folder { get; set; }
    }
}

namespace RalnoLia.Core.Configuration
{
    /// <summary>
    /// The BusinessConfig section of PromptERP.exe.config; the engine is built from it.
    /// </summary>
    public class BusinessConfig : System.Configuration.ConfigurationSection
    {
    }
}
