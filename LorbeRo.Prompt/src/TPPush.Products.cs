using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalnoLia.Services;

namespace LorbeRo.Prompt
{
    public partial class TPPush
    {
        /// <summary>
        /// One TPProductClass per product of the current company, each carrying the token.
        /// </summary>
        public List<TPProductClass> UpdateProducts(string Password)
        {
            // Prices are always sent with two decimals and closing stock with up to two. For
            // example, Pts 12.5 gives "12.50" and closing 12.50 gives "12.5". The invariant
            // culture keeps "." as the decimal mark.
            return resolver.Resolve<IProductService>().GetAll().Select(p => new TPProductClass
            {
                token = Password,
                deleted = p.Deleted ? "true" : "false",
                upc = p.Upc,
                product_code = p.Code,
                product_name = p.Name,
                product_pack = p.Pack,
                company_name = p.CompanyName,
                company_code = p.CompanyCode,
                division_name = p.DivisionName,
                division_code = p.DivisionCode,
                pts = p.Pts.ToString("0.00", CultureInfo.InvariantCulture),
                ptr = p.Ptr.ToString("0.00", CultureInfo.InvariantCulture),
                mrp = p.Mrp.ToString("0.00", CultureInfo.InvariantCulture),
                hsn = p.Hsn,
                closing = p.ClosingStock.ToString("0.##", CultureInfo.InvariantCulture),
            }).ToList();
        }
    }
}
