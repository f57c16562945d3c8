namespace Prompt.Data.Entity
{
    using System.Data.SQLite;

    /// <summary>
    /// Represents an services to obtain <see cref="SQLiteDatabaseScriptGenerator" />, <see cref="SQLiteFactory" /> and <see cref="SQLiteQueryProviderFactory" />.
    /// </summary>
    public sealed class SQLiteServices : IDbProviderServices
    {

        /// <summary>
        /// Kept private so callers go through Instance; Singleton finds this parameterless
        /// constructor by reflection, including non-public ones.
        /// </summary>
        SQLiteServices()
        {
        }

        /// <summary>
        /// Represents the instance of this factory.
        /// </summary>
        public static SQLiteServices Instance { get { return Singleton<SQLiteServices>.Instance; } }

        /// <summary>
        /// Gets database script generator.
        /// </summary>
        /// <returns>The database script generator.</returns>
        IDatabaseScriptGenerator IDbProviderServices.GetDatabaseScriptGenerator()
        {
            // Returns a new generator on every call, whereas the provider and query factories
            // below return shared static instances.
            return new SQLiteDatabaseScriptGenerator();
        }

        /// <summary>
        /// Gets database provider factory.
        /// </summary>
        /// <returns>The database provider factory.</returns>
        System.Data.Common.DbProviderFactory IDbProviderServices.GetDbProviderFactory()
        {
            return SQLiteFactory.Instance;
        }

        /// <summary>
        /// Gets query provider factory.
        /// </summary>
        /// <returns>The query provider factory.</returns>
        QueryProviderFactory IDbProviderServices.GetQueryProviderFactory()
        {
            return SQLiteQueryProviderFactory.Instance;
        }
    }
}
