using System.Data.Common;

namespace Prompt.Data.Entity
{
    /// <summary>
    /// Groups the provider-specific services: query building, script generation, and the ADO.NET
    /// factory.
    /// </summary>
    public interface IDbProviderServices
    {
        /// <summary>
        /// Gets the query provider factory for the corresponding provider.
        /// </summary>
        /// <returns>The query provider factory.</returns>
        QueryProviderFactory GetQueryProviderFactory();

        /// <summary>
        /// Gets the database script generator for the corresponding provider.
        /// </summary>
        /// <returns>The database script generator.</returns>
        IDatabaseScriptGenerator GetDatabaseScriptGenerator();

        /// <summary>
        /// Retreives the System.Data.Common.DbProviderFactory with the corresponding provider.
        /// </summary>
        /// <returns>The db provider factory.</returns>
        DbProviderFactory GetDbProviderFactory();
    }
}
