/*
 * Exposes one shared factory that makes a SqlQueryProvider for each entity configuration.
 */
namespace Prompt.Data.Entity
{
    public static class SqlQueryProviderFactory
    {
        public static readonly QueryProviderFactory Instance = new QueryProviderFactory(configuration => new SqlQueryProvider(configuration));
    }
}
