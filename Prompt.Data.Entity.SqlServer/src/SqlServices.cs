/*
 * Bundles the SQL Server script generator, the SqlClient provider factory and the query provider
 * factory behind IDbProviderServices, with one shared instance.
 */
using System.Data.Common;
using System.Data.SqlClient;

namespace Prompt.Data.Entity
{
    public sealed class SqlServices : IDbProviderServices
    {
        /// <summary>
        /// Private, so instances come through Singleton, whose reflection also finds non-public
        /// constructors.
        /// </summary>
        private SqlServices()
        {
        }

        public static SqlServices Instance => Singleton<SqlServices>.Instance;

        IDatabaseScriptGenerator IDbProviderServices.GetDatabaseScriptGenerator()
        {
            // The generator keeps no state, so a new one per call is enough.
            return new SqlDatabaseScriptGenerator();
        }

        DbProviderFactory IDbProviderServices.GetDbProviderFactory()
        {
            return SqlClientFactory.Instance;
        }

        QueryProviderFactory IDbProviderServices.GetQueryProviderFactory()
        {
            return SqlQueryProviderFactory.Instance;
        }
    }
}
