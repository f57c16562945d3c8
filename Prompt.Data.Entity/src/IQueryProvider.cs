using System.Data.Common;

namespace Prompt.Data.Entity
{
    /// <summary>
    /// Builds provider-specific SQL text and commands for one entity type.
    /// </summary>
    public interface IQueryProvider
    {
        string CreateFirstQuery();
        string CreateFirstQuery(string whereClause);
        string CreateCountQuery();
        /// <summary>
        /// Builds a select of the single row that matches the given key value, passed as a parameter.
        /// </summary>
        DbCommand CreatePrimaryKeySelectQuery(object primaryKey);
        DbCommand CreateInsertCommand(object entity);
        DbCommand CreateUpdateCommand(object entity);
        DbCommand CreateDeleteCommand(object entity);
        string CreateSelectQuery();
        string CreateSelectQuery(string whereClause);
        string CreateMaxQuery(string columnName);
        string CreateSumQuery(string columnName);
        DbCommand CreateSelectQuery(string columnName, object value);
    }
}
