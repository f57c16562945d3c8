using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace Prompt.Data.Entity
{
    /// <summary>
    /// Collects commands and runs them against one database; it owns resources that are released on
    /// Dispose.
    /// </summary>
    public interface IQueryExecuter : IDisposable
    {
        /// <summary>
        /// Queues a command; the queued commands run together through ExecuteCommands.
        /// </summary>
        void AddCommand(string sql);

        void AddCommand(DbCommand command);

        /// <summary>
        /// Queues the SQL and also returns the created command, so the caller can add parameters to
        /// it.
        /// </summary>
        DbCommand AddSqlCommand(string sql);

        /// <summary>
        /// Executes the specified SQL statement against the database.
        /// </summary>
        /// <param name="sql">The SQL statement to execute.</param>
        /// <returns>The number of rows impacted by the execution.</returns>
        int ExecuteSqlCommand(string sql);

        /// <summary>
        /// Obtiene la instrucción DbCommand, correspondiente a la instrucción sql.
        /// </summary>
        /// <param name="sql">La instrucción sql.</param>
        /// <returns>La instrucción DbCommand de ADO.NET.</returns>
        DbCommand GetSqlStringCommand(string sql);

        /// <summary>
        /// Runs all queued commands, inside one transaction when useTransaction is true, and
        /// returns the number of affected rows.
        /// </summary>
        int ExecuteCommands(bool useTransaction);
        Task<int> ExecuteCommandsAsync(bool useTransaction);

        /// <summary>
        /// Executes the query and returns the first column of the first row in the result set returned by the query. All other columns and rows are ignored.
        /// </summary>
        /// <param name="sql">Query.</param>
        /// <returns>The first column of the first row in the result set from the query.</returns>
        object ExecuteScalar(string sql);
        Task<object> ExecuteScalarAsync(string sql);
        object ExecuteScalar(DbCommand command);
        Task<object> ExecuteScalarAsync(DbCommand command);

        /// <summary>
        /// Returns System.Data.DataTable.
        /// </summary>
        /// <param name="sql">Query.</param>
        /// <returns>The requested data.</returns>
        DataTable ExecuteDataTable(string sql);
        /// <summary>
        /// Like ExecuteDataTable, but a failure while filling is swallowed and the table comes back
        /// with the rows read so far.
        /// </summary>
        DataTable ExecuteNEDataTable(string sql);
        Task<DataTable> ExecuteDataTableAsync(string sql);
        DataTable ExecuteDataTable(DbCommand command);
        Task<DataTable> ExecuteDataTableAsync(DbCommand command);

        /// <summary>
        /// Sends the query to the database and returns a data reader.
        /// </summary>
        /// <param name="sql">Query.</param>
        /// <returns>System.Data.Common.DbDataReader object.</returns>
        DbDataReader ExecuteReader(string sql);
        Task<DbDataReader> ExecuteReaderAsync(string sql);
        DbDataReader ExecuteReader(DbCommand command);
        Task<DbDataReader> ExecuteReaderAsync(DbCommand command);

        /// <summary>
        /// Converts a DataReader into a list of System.Object.
        /// </summary>
        /// <param name="elementType">Type to Object.</param>
        /// <param name="sql">Query to execute.</param>
        /// <returns>List of System.Object. (IEnumerable)</returns>
        IEnumerable SqlQuery(Type elementType, string sql);
        Task<IEnumerable> SqlQueryAsync(Type elementType, string sql);
        IEnumerable SqlQuery(Type elementType, string sql, params object[] parameters);
        Task<IEnumerable> SqlQueryAsync(Type elementType, string sql, params object[] parameters);
        /// <summary>
        /// Materializes rows from a reader the caller supplies; the caller keeps ownership of that
        /// reader.
        /// </summary>
        IEnumerable SqlQuery(Type elementType, DbDataReader dataReader);
        Task<IEnumerable> SqlQueryAsync(Type elementType, DbDataReader dataReader);

        /// <summary>
        /// Converts a DataReader into a list of TElement.
        /// </summary>
        /// <typeparam name="TElement">Type to Object.</typeparam>
        /// <param name="sql">Query to execute.</param>
        /// <returns>List of TElement. (IEnumerable)</returns>
        IEnumerable<TElement> SqlQuery<TElement>(string sql);
        Task<IEnumerable<TElement>> SqlQueryAsync<TElement>(string sql);
        IEnumerable<TElement> SqlQuery<TElement>(string sql, params object[] parameters);
        Task<IEnumerable<TElement>> SqlQueryAsync<TElement>(string sql, params object[] parameters);
        IEnumerable<TElement> SqlQuery<TElement>(DbDataReader dataReader);
        Task<IEnumerable<TElement>> SqlQueryAsync<TElement>(DbDataReader dataReader);

        /// <summary>
        /// Sets the timeout, in seconds, for the commands this executer runs.
        /// </summary>
        void SetCommandTimeout(int seconds);
    }
}
