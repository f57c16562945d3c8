namespace Prompt.Data.Entity
{
    using System.Data.SQLite;

    /// <summary>
    /// Represents a factory to create query provider.
    /// </summary>
    public static class SQLiteQueryProviderFactory
    {
        /// <summary>
        /// Represents the instance of this factory.
        /// </summary>
        public static readonly QueryProviderFactory Instance = new QueryProviderFactory(configuration => new SQLiteQueryProvider(configuration));
    }
}
