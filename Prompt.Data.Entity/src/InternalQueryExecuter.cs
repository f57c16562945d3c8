/*
 * Runs SQL against one ADO.NET connection, using the provider factory to build commands,
 * parameters and adapters. Work either runs at once (non-query, scalar, DataTable, reader) or is
 * queued and run later by ExecuteCommands, optionally inside one transaction. Whether the executer
 * opens and closes the connection around each call is decided once at construction: it manages
 * only a connection that was closed then. SqlQuery adds positional parameters, gets a reader from
 * ExecuteReader, and reads every row into a list through a compiled expression tree that disposes
 * the reader. Each Async method runs its synchronous counterpart in a task from
 * Task.Factory.StartNew, against the same connection and pending queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Prompt.Framework.Converter;

namespace Prompt.Data.Entity
{
    internal class InternalQueryExecuter: IQueryExecuter, IDisposable
    {
        /// <summary>
        /// Shared by every command this executer creates or accepts; commands are rebound to it
        /// before they run.
        /// </summary>
        DbConnection connection;
        DbProviderFactory factory;
        /// <summary>
        /// Commands queued by AddCommand and AddSqlCommand; nothing in it reaches the database
        /// until ExecuteCommands runs. It is emptied after a successful run and by
        /// ThrowCommandNotValidException on failure.
        /// </summary>
        List<DbCommand> _pendingSqlCommands = new List<DbCommand>();
        bool isDisposed;
        /// <summary>
        /// Null means each command keeps the timeout it already has; set through SetCommandTimeout.
        /// </summary>
        int? commandTimeout;
        /// <summary>
        /// True when the executer owns the open/close cycle; OpenConnection, CloseConnection and
        /// the reader paths check it.
        /// </summary>
        bool _shallModifyConnection;
        /// <summary>
        /// Ownership is fixed here and never rechecked. A connection that is closed now is opened
        /// and closed around each operation. One that is already open, or is connecting, is never
        /// opened or closed by this class.
        /// </summary>
        internal InternalQueryExecuter(DbConnection connection, DbProviderFactory factory)
        {
            this.connection = connection;
            this.factory = factory;
            _shallModifyConnection = connection.State == ConnectionState.Closed;
        }

        #region sql commands

        /// <summary>
        /// Only queues the command; it runs later, in order, when ExecuteCommands is called.
        /// </summary>
        public void AddCommand(string sql)
        {
            CheckNotDispose();
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentException($"Invalid sql command", nameof(sql));
            }
            var cmd = CreateCommand(sql);
            _pendingSqlCommands.Add(cmd);
        }

        /// <summary>
        /// Overwrites whatever connection the command had, so it always runs on this executer's
        /// connection.
        /// </summary>
        public void AddCommand(DbCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            command.Connection = connection;
            _pendingSqlCommands.Add(command);
        }

        /// <summary>
        /// Returns the same instance that was queued, so parameters the caller adds to it are
        /// present when the queue runs.
        /// </summary>
        public DbCommand AddSqlCommand(string sql)
        {
            CheckNotDispose();
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentException($"Invalid sql command", nameof(sql));
            }
            var cmd = CreateCommand(sql);
            _pendingSqlCommands.Add(cmd);
            return cmd;
        }

        /// <summary>
        /// Runs at once and does not touch the queued commands while it succeeds. A failure goes
        /// through ThrowCommandNotValidException, which also empties the pending queue.
        /// </summary>
        public int ExecuteSqlCommand(string sql)
        {
            CheckNotDispose();
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentException($"Invalid sql command", nameof(sql));
            }
            var cmd = GetSqlStringCommand(sql);
            try
            {
                OpenConnection();
                return cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ThrowCommandNotValidException(sql, ex);
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Builds the command with this connection and timeout but neither queues nor runs it;
        /// callers add parameters and pass it to ExecuteReader, ExecuteScalar or AddCommand.
        /// </summary>
        public DbCommand GetSqlStringCommand(string sql)
        {
            CheckNotDispose();
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentException($"Invalid sql command", nameof(sql));
            }
            return CreateCommand(sql);
        }

        /// <summary>
        /// Returns the sum of the counts that ExecuteNonQuery reports for each queued command; for
        /// example, commands affecting 2, 0 and 5 rows give 7. An empty queue returns 0 without
        /// opening the connection.
        /// </summary>
        public int ExecuteCommands(bool useTransaction)
        {
            CheckNotDispose();
            if (_pendingSqlCommands.Count == 0)
            {
                return 0;
            }
            var result = 0;
            if (useTransaction)
            {
                result = ExecuteCommandsUsingTransaction();
            }
            else
            {
                result = ExecuteCommandsNonTransaction();
            }
            // Reached only on success; on failure the queue was already cleared before the
            // exception left.
            _pendingSqlCommands.Clear();
            return result;
        }

        /// <summary>
        /// Each command commits on its own, so when the third of five fails, the first two stay
        /// applied and the rest never run.
        /// </summary>
        private int ExecuteCommandsNonTransaction()
        {
            OpenConnection();
            var currentCommandText = string.Empty;
            var result = 0;
            try
            {
                foreach (var command in _pendingSqlCommands)
                {
                    // Applied at run time, so a timeout set after a command was queued still takes
                    // effect.
                    command.CommandTimeout = commandTimeout ?? command.CommandTimeout;
                    // Kept so the exception names the command that failed, not the last one
                    // queued.
                    currentCommandText = command.CommandText;
                    command.Connection = connection;
                    result += command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                CloseConnection();
                // This call always throws, so the return after it runs only on success.
                ThrowCommandNotValidException(currentCommandText, ex);
            }
            CloseConnection();
            return result;
        }

        /// <summary>
        /// All queued commands share one transaction: either all are committed or, on the first
        /// failure, all are rolled back.
        /// </summary>
        private int ExecuteCommandsUsingTransaction()
        {
            OpenConnection();
            var result = 0;

            // BeginTransaction needs an open connection, which is why OpenConnection runs first; a
            // connection this executer does not own must already be open.
            using (var transaction = connection.BeginTransaction())
            {
                var currentCommandText = string.Empty;
                try
                {
                    foreach (var command in _pendingSqlCommands)
                    {
                        command.CommandTimeout = commandTimeout ?? command.CommandTimeout;
                        currentCommandText = command.CommandText;
                        command.Connection = connection;
                        command.Transaction = transaction;
                        result += command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback comes before CloseConnection, while the transaction's connection is
                    // still open.
                    transaction.Rollback();
                    CloseConnection();
                    ThrowCommandNotValidException(currentCommandText, ex);
                }
            }
            CloseConnection();
            return result;
        }

        #endregion sql commands

        #region helpers

        /// <summary>
        /// The factory yields the provider's own command type; the current timeout is copied at
        /// creation, and null leaves the provider default.
        /// </summary>
        private DbCommand CreateCommand(string sql)
        {
            var cmd = factory.CreateCommand();
            cmd.Connection = connection;
            cmd.CommandTimeout = commandTimeout ?? cmd.CommandTimeout;
            cmd.CommandText = sql;
            return cmd;
        }

        /// <summary>
        /// Rebinds the select command to this executer's connection before the adapter uses it.
        /// </summary>
        private DbDataAdapter CreateSelectDataAdapter(DbCommand selectCommand)
        {
            selectCommand.Connection = connection;
            var result = factory.CreateDataAdapter();
            result.SelectCommand = selectCommand;
            return result;
        }

        /// <summary>
        /// Does nothing for a connection the caller owned. The Connecting check avoids calling Open
        /// on a connection already being opened.
        /// </summary>
        private void OpenConnection()
        {
            if (!_shallModifyConnection)
            {
                return;
            }
            if (connection.State != ConnectionState.Connecting &&
                connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
        }

        /// <summary>
        /// Also does nothing for a caller-owned connection, so a connection the caller opened stays
        /// open after every call.
        /// </summary>
        private void CloseConnection()
        {
            if (!_shallModifyConnection)
            {
                return;
            }
            if (connection.State != ConnectionState.Closed)
            {
                connection.Close();
            }
        }
        #endregion helpers

        #region Commands Async
        /// <summary>
        /// CheckNotDispose runs inside the async method, so a disposed executer gives a faulted
        /// task rather than a synchronous throw.
        /// </summary>
        public async Task<int> ExecuteCommandsAsync(bool useTransaction)
        {
            CheckNotDispose();
            var result = await Task.Factory.StartNew<int>(() =>
            {
                return ExecuteCommands(useTransaction);
            });
            return result;
        }
        #endregion commands Async

        #region ExecuteScalar

        public object ExecuteScalar(string sql)
        {
            CheckNotDispose();
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentException($"Invalid sql command", nameof(sql));
            }
            // The command is created with the current timeout before it runs.
            return InternalExecuteScalar(CreateCommand(sql));
        }

        public Task<object> ExecuteScalarAsync(string sql)
        {
            return Task.Factory.StartNew(() =>
            {
                return ExecuteScalar(sql);
            });
        }

        /// <summary>
        /// A command passed in keeps its own timeout; only its connection is replaced.
        /// </summary>
        public object ExecuteScalar(DbCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            CheckNotDispose();
            return InternalExecuteScalar(command);
        }

        public Task<object> ExecuteScalarAsync(DbCommand command)
        {
            return Task.Factory.StartNew(() =>
            {
                return ExecuteScalar(command);
            });
        }

        /// <summary>
        /// ADO.NET ExecuteScalar yields the first column of the first row, null when there are no
        /// rows, and DBNull for a database null. On failure the owned connection is closed before
        /// the wrapped exception is thrown.
        /// </summary>
        private object InternalExecuteScalar(DbCommand command)
        {
            object result = null;
            try
            {
                OpenConnection();
                command.Connection = connection;
                result = command.ExecuteScalar();
                CloseConnection();
            }
            catch (Exception ex)
            {
                CloseConnection();
                ThrowCommandNotValidException(command.CommandText, ex);
            }
            return result;
        }

        #endregion scalar

        #region ExecuteDataTable

        public DataTable ExecuteDataTable(string sql)
        {
            CheckNotDispose();
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentException($"Invalid sql command", nameof(sql));
            }
            return ExecuteDataTable(CreateCommand(sql));
        }

        /// <summary>
        /// Unlike ExecuteDataTable, it fills through FillDataTable. Any exception from it is not
        /// rethrown: the owned connection is closed and the table is returned with whatever schema
        /// and rows it had by then.
        /// </summary>
        public DataTable ExecuteNEDataTable(string sql)
        {
            CheckNotDispose();
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentException($"Invalid sql command", nameof(sql));
            }
            using (var dataAdapter = CreateSelectDataAdapter(CreateCommand(sql)))
            {
                var dt = new DataTable();
                try
                {
                    FillDataTable(dataAdapter, dt);
                }
                catch (Exception)
                {
                    CloseConnection();
                }
                return dt;
            }
        }

        /// <summary>
        /// FillSchema loads the columns and key constraints first, so each row can be added as a
        /// positional object array in reader order.
        /// </summary>
        private DataTable FillDataTable(DbDataAdapter adapter, DataTable dt)
        {
            if (dt == null)
            {
                dt = new DataTable();
            }
            adapter.FillSchema(dt, SchemaType.Source);
            // Opens the connection directly when it is not open, without checking
            // _shallModifyConnection.
            if (adapter.SelectCommand.Connection.State != ConnectionState.Open)
            {
                adapter.SelectCommand.Connection.Open();
            }
            // Disposing the select command here leaves the adapter's SelectCommand unusable
            // afterwards, so the adapter is not reused.
            using (var cmd = adapter.SelectCommand)
            {
                // For an owned connection, CommandBehavior.CloseConnection makes disposing the
                // reader close the connection.
                using (var reader = _shallModifyConnection ? cmd.ExecuteReader(CommandBehavior.CloseConnection) : cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        try
                        {
                            var values = new object[reader.FieldCount];
                            reader.GetValues(values);
                            dt.Rows.Add(values);
                        }
                        catch { }
                    }
                }
            }
            return dt;
        }

        #endregion table

        #region ExecuteDataTable Async

        public Task<DataTable> ExecuteDataTableAsync(string sql)
        {
            return Task.Factory.StartNew(() =>
            {
                return ExecuteDataTable(sql);
            });
        }

        public DataTable ExecuteDataTable(DbCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            CheckNotDispose();
            return InternalExecuteDataTable(command);
        }

        public Task<DataTable> ExecuteDataTableAsync(DbCommand command)
        {
            return Task.Factory.StartNew(() =>
            {
                return ExecuteDataTable(command);
            });
        }

        /// <summary>
        /// Uses DbDataAdapter.Fill, which builds the columns from the result; the owned connection
        /// is closed on success and before the wrapped exception on failure.
        /// </summary>
        private DataTable InternalExecuteDataTable(DbCommand command)
        {
            using (var da = CreateSelectDataAdapter(command))
            {
                var dataTable = new DataTable();
                try
                {
                    OpenConnection();
                    da.Fill(dataTable);
                    CloseConnection();
                    return dataTable;
                }
                catch (Exception ex)
                {
                    CloseConnection();
                    ThrowCommandNotValidException(command.CommandText, ex);
                }
                return dataTable;
            }
        }

        #endregion datatable

        #region ExecuteReader

        public DbDataReader ExecuteReader(string sql)
        {
            CheckNotDispose();
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentException($"Invalid sql command", nameof(sql));
            }
            return ExecuteReader(CreateCommand(sql));
        }

        public Task<DbDataReader> ExecuteReaderAsync(string sql)
        {
            return Task.Factory.StartNew(() =>
            {
                return ExecuteReader(sql);
            });
        }

        /// <summary>
        /// The caller has to dispose the reader. For an owned connection,
        /// CommandBehavior.CloseConnection makes disposing the reader close the connection too. A
        /// connection that was already open stays open. A command that fails leaves no reader, so an
        /// owned connection is closed here.
        /// </summary>
        public DbDataReader ExecuteReader(DbCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            CheckNotDispose();
            // OpenConnection runs outside the try, so if opening fails the provider's exception
            // leaves unchanged and no close is tried.
            OpenConnection();
            command.Connection = connection;
            try
            {
                if (!_shallModifyConnection)
                {
                    return command.ExecuteReader();
                }
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                CloseConnection();
                throw;
            }
        }

        public Task<DbDataReader> ExecuteReaderAsync(DbCommand command)
        {
            return Task.Factory.StartNew(() =>
            {
                return ExecuteReader(command);
            });
        }
        #region low

        /// <summary>
        /// Passes a literal null for the params array, which SqlQuery below treats as no
        /// parameters.
        /// </summary>
        public IEnumerable SqlQuery(Type elementType, string sql)
        {
            return SqlQuery(elementType, sql, null);
        }

        public Task<IEnumerable> SqlQueryAsync(Type elementType, string sql)
        {
            return Task.Factory.StartNew(() =>
            {
                return SqlQuery(elementType, sql);
            });
        }

        /// <summary>
        /// Parameters must be all DbParameter or all plain values; a mix throws. A null element is
        /// not a DbParameter, so it counts as a plain value.
        /// </summary>
        public IEnumerable SqlQuery(Type elementType, string sql, params object[] parameters)
        {
            if (elementType == null)
            {
                throw new ArgumentNullException(nameof(elementType));
            }
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentException($"Invalid sql query", nameof(sql));
            }
            if (parameters != null && !parameters.All(param => param is DbParameter) && !parameters.All(param => !(param is DbParameter)))
            {
                throw new InvalidOperationException("All parameters must be DbParameter or object.");
            }
            var dbParams = new List<DbParameter>();
            int parameterIndex = 0;
            // Plain values are named by position: (5, "x") becomes @p0 = 5 and @p1 = "x", so the
            // SQL must use those names.
            foreach (var param in parameters ?? new object[0])
            {
                var dbParam = param as DbParameter;
                if (dbParam != null)
                {
                    dbParams.Add(dbParam);
                }
                else
                {
                    dbParam = factory.CreateParameter();
                    dbParam.ParameterName = $"@p{parameterIndex++}";
                    dbParam.Value = param;
                    dbParams.Add(dbParam);
                }
            }
            var command = GetSqlStringCommand(sql);
            foreach (var dbParam in dbParams)
            {
                command.Parameters.Add(dbParam);
            }
            // The reader is handed to the reader overload, which disposes it; for an owned
            // connection that also closes the connection.
            var dataReader = ExecuteReader(command);
            return SqlQuery(elementType, dataReader);
        }

        public Task<IEnumerable> SqlQueryAsync(Type elementType, string sql, params object[] parameters)
        {
            return Task.Factory.StartNew(() =>
            {
                return SqlQuery(elementType, sql, parameters);
            });
        }

        /// <summary>
        /// Builds and compiles an expression tree that loops while Read() returns true, adding one
        /// element per row to a new list, and returns that list when Read() returns false. The tree
        /// is compiled again on every call.
        /// </summary>
        public IEnumerable SqlQuery(Type elementType, DbDataReader dataReader)
        {
            if (elementType == null)
            {
                throw new ArgumentNullException(nameof(elementType));
            }
            if (dataReader == null)
            {
                throw new ArgumentNullException(nameof(dataReader));
            }

            var resultType = typeof(List<>).MakeGenericType(elementType);
            var parameterReader = Expression.Parameter(typeof(DbDataReader), "dataReader");
            var blockReturnLabel = Expression.Label(resultType, "breakLoop");
            ConditionalExpression callAddAndBreakExpression = null;
            // A single list instance is captured as a constant in the tree, and the returned
            // result is that list.
            var resultExpr = Expression.Constant(Activator.CreateInstance(resultType));
            var getValueExpr = typeof(DbDataReader).GetMethod("GetValue");
            var isDbNullExpr = typeof(DbDataReader).GetMethod("IsDBNull");
            var readExpr = typeof(DbDataReader).GetMethod("Read");
            var listAddExpr = resultType.GetMethod("Add");
            var disposeExpr = typeof(DbDataReader).GetMethod("Dispose");
            var disposeBlock = Expression.Call(parameterReader, disposeExpr);
            var checkMoreRead = Expression.Call(parameterReader, readExpr);

            // Any type whose full name starts with System is read as a single value: int, string
            // and int? (System.Nullable`1) all take the else branch and read column 0.
            if (!elementType.FullName.StartsWith("System"))
            {
                // Public and non-public parameterless constructors both count, so a class with a
                // private empty constructor can still be mapped.
                var constructor = elementType.GetConstructors(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic).FirstOrDefault(x => x.GetParameters().Length == 0);
                if (constructor == null)
                {
                    throw new ArgumentException("There is no default constructor in " + elementType);
                }
                var memberBindings = new List<MemberBinding>();

                // Deferred: the reader's column names and types are read when the join below runs,
                // before any row is read.
                var dtCols = Enumerable.Range(0, dataReader.FieldCount).Select(x => new
                {
                    Name = dataReader.GetName(x),
                    DataType = dataReader.GetFieldType(x),
                    Ordinal = x
                });

                var typeProps = elementType.GetProperties();

                // A column and a property match only when names are equal (case-sensitive) and
                // their types match after unwrapping Nullable. An int column binds to an int?
                // property, but a long column does not bind to an int property, which keeps its
                // default.
                var colPropMaps = dtCols.Join(typeProps, dtcol => new
                {
                    dtcol.Name,
                    DataType = Nullable.GetUnderlyingType(dtcol.DataType) ?? dtcol.DataType
                },
                typeProp => new
                {
                    typeProp.Name,
                    DataType = Nullable.GetUnderlyingType(typeProp.PropertyType) ?? typeProp.PropertyType
                },
                (dtcol, typeProp) => new
                {
                    Name = dtcol.Name,
                    Type = typeProp.PropertyType,
                    Ordinal = dtcol.Ordinal,
                    Property = typeProp
                }).ToArray();

                // Thrown when no column matches any property, rather than returning objects with
                // only default values.
                if (colPropMaps.Length == 0)
                {
                    throw new Exception("No same column exists in both type.");
                }
                foreach (var map in colPropMaps)
                {
                    var valueExpr = Expression.Call(parameterReader, isDbNullExpr, Expression.Constant(map.Ordinal));
                    var readValueExpr = Expression.Call(parameterReader, getValueExpr, Expression.Constant(map.Ordinal));
                    // A DBNull becomes default(T) for the property type. Any other value is
                    // converted to the property type, which the join above matched to the column type.
                    var propValueExpression = Expression.Condition(valueExpr, Expression.Default(map.Type), ConvertValue(readValueExpr, map.Type));
                    var propBindExpression = Expression.Bind(map.Property, propValueExpression);
                    memberBindings.Add(propBindExpression);
                }
                var newExpression = Expression.New(constructor);
                var initExpression = Expression.MemberInit(newExpression, memberBindings);
                // Typed to return object, so the element must be converted back to elementType
                // before List.Add; for a value type that is an unbox.
                var lambda = Expression.Lambda<Func<DbDataReader, object>>(initExpression, parameterReader);

                callAddAndBreakExpression = Expression.IfThenElse(checkMoreRead,
                      Expression.Call(resultExpr, listAddExpr, Expression.Convert(Expression.Invoke(lambda, parameterReader), elementType)),
                      Expression.Break(blockReturnLabel, resultExpr));
            }
            else
            {
                // Only the first column is read; for example SELECT COUNT(*) yields a list with
                // one number. Any other columns are ignored.
                var valueExpr = Expression.Call(parameterReader, isDbNullExpr, Expression.Constant(0));
                var readValueExpr = Expression.Call(parameterReader, getValueExpr, Expression.Constant(0));
                var callAdd = Expression.IfThenElse(valueExpr, Expression.Call(resultExpr, listAddExpr, Expression.Default(elementType)), Expression.Call(resultExpr, listAddExpr, ConvertValue(readValueExpr, elementType)));
                callAddAndBreakExpression = Expression.IfThenElse(checkMoreRead, callAdd, Expression.Break(blockReturnLabel, resultExpr));
            }

            // The Break in the else branch leaves the loop with the list as its value, and the
            // block then returns the same list.
            var loopExpr = Expression.Loop(callAddAndBreakExpression, blockReturnLabel);
            // The reader is disposed even when a conversion throws.
            var blockExpression = Expression.TryFinally(Expression.Block(loopExpr, resultExpr), disposeBlock);

            var queryable = Expression.Lambda<Func<DbDataReader, IEnumerable>>(blockExpression, parameterReader);
            return queryable.Compile().Invoke(dataReader);
        }

        #endregion low

        public Task<IEnumerable> SqlQueryAsync(Type elementType, DbDataReader dataReader)
        {
            return Task.Factory.StartNew(() =>
            {
                return SqlQuery(elementType, dataReader);
            });
        }

        /// <summary>
        /// Same null-parameters path as the non-generic SqlQuery, but returns a typed list.
        /// </summary>
        public IEnumerable<TElement> SqlQuery<TElement>(string sql)
        {
            return SqlQuery<TElement>(sql, null);
        }

        public Task<IEnumerable<TElement>> SqlQueryAsync<TElement>(string sql)
        {
            return Task.Factory.StartNew(() =>
            {
                return SqlQuery<TElement>(sql);
            });
        }

        public IEnumerable<TElement> SqlQuery<TElement>(string sql, params object[] parameters)
        {
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentException("Invalid sql query", nameof(sql));
            }
            if (parameters != null && !parameters.All(param => param is DbParameter) && !parameters.All(param => !(param is DbParameter)))
            {
                throw new InvalidOperationException("All parameters must be DbParameter or object.");
            }
            var dbParams = new List<DbParameter>();
            int parameterIndex = 0;
            foreach (var param in parameters ?? new object[0])
            {
                var dbParam = param as DbParameter;
                if (dbParam != null)
                {
                    dbParams.Add(dbParam);
                }
                else
                {
                    dbParam = factory.CreateParameter();
                    dbParam.ParameterName = $"@p{parameterIndex++}";
                    dbParam.Value = param;
                    dbParams.Add(dbParam);
                }
            }
            var command = GetSqlStringCommand(sql);
            foreach (var dbParam in dbParams)
            {
                command.Parameters.Add(dbParam);
            }
            // The reader goes to SqlQuery<TElement>(DbDataReader), which disposes it when reading
            // ends or fails.
            var dataReader = ExecuteReader(command);
            return SqlQuery<TElement>(dataReader);
        }

        public Task<IEnumerable<TElement>> SqlQueryAsync<TElement>(string sql, params object[] parameters)
        {
            return Task.Factory.StartNew(() =>
            {
                return SqlQuery<TElement>(sql, parameters);
            });
        }

        /// <summary>
        /// Same loop and dispose structure as the non-generic reader overload, typed through
        /// TElement so the list needs no Activator and the element needs no cast.
        /// </summary>
        public IEnumerable<TElement> SqlQuery<TElement>(DbDataReader dataReader)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException(nameof(dataReader));
            }

            var parameterReader = Expression.Parameter(typeof(DbDataReader), "dataReader");
            var blockReturnLabel = Expression.Label(typeof(List<TElement>), "breakLoop");
            ConditionalExpression callAddAndBreakExpression = null;
            // Each call makes a new list, so results from separate calls never share a list.
            var resultExpr = Expression.Constant(new List<TElement>());
            var getValueExpr = typeof(DbDataReader).GetMethod("GetValue");
            var isDbNullExpr = typeof(DbDataReader).GetMethod("IsDBNull");
            var readExpr = typeof(DbDataReader).GetMethod("Read");
            var listAddExpr = typeof(List<TElement>).GetMethod("Add");
            var disposeExpr = typeof(DbDataReader).GetMethod("Dispose");
            var disposeBlock = Expression.Call(parameterReader, disposeExpr);
            var checkMoreRead = Expression.Call(parameterReader, readExpr);

            // As in the non-generic overload, a type in a System namespace, including Nullable<T>,
            // is read from column 0 as one value.
            if (!typeof(TElement).FullName.StartsWith("System"))
            {
                var constructor = typeof(TElement).GetConstructors(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic).FirstOrDefault(x => x.GetParameters().Length == 0);
                if (constructor == null)
                {
                    throw new ArgumentException("There is no default constructor in " + typeof(TElement));
                }
                var memberBindings = new List<MemberBinding>();

                var dtCols = Enumerable.Range(0, dataReader.FieldCount).Select(x => new
                {
                    Name = dataReader.GetName(x),
                    DataType = dataReader.GetFieldType(x),
                    Ordinal = x
                });

                var typeProps = typeof(TElement).GetProperties();

                // Unlike the non-generic overload, this join matches on the name only. A column
                // whose type differs from the property type is still bound and converted.
                var colPropMaps = dtCols.Join(typeProps, dtcol => dtcol.Name,
                    typeProp => typeProp.Name,
                    (dtcol, typeProp) => new
                    {
                        Name = dtcol.Name,
                        Type = typeProp.PropertyType,
                        DataType = dtcol.DataType,
                        PropertyType = typeProp.PropertyType,
                        Ordinal = dtcol.Ordinal,
                        Property = typeProp
                    }).ToArray();

                if (colPropMaps.Length == 0)
                {
                    throw new Exception("No same column exists in both type.");
                }
                foreach (var map in colPropMaps)
                {
                    var valueExpr = Expression.Call(parameterReader, isDbNullExpr, Expression.Constant(map.Ordinal));
                    var readValueExpr = Expression.Call(parameterReader, getValueExpr, Expression.Constant(map.Ordinal));
                    // With the name-only join, a long column bound to an int property goes through
                    // ConvertValue to int; when the value cannot be converted, the exception comes
                    // from ConvertValue while rows are read.
                    var propValueExpression = Expression.Condition(valueExpr, Expression.Default(map.PropertyType), ConvertValue(readValueExpr, map.PropertyType));
                    var propBindExpression = Expression.Bind(map.Property, propValueExpression);
                    memberBindings.Add(propBindExpression);
                }
                var newExpression = Expression.New(constructor);
                var initExpression = Expression.MemberInit(newExpression, memberBindings);
                var lambda = Expression.Lambda<Func<DbDataReader, TElement>>(initExpression, parameterReader);

                // No Convert is needed because the lambda already returns TElement.
                callAddAndBreakExpression = Expression.IfThenElse(checkMoreRead,
                      Expression.Call(resultExpr, listAddExpr, Expression.Invoke(lambda, parameterReader)),
                      Expression.Break(blockReturnLabel, resultExpr));
            }
            else
            {
                var valueExpr = Expression.Call(parameterReader, isDbNullExpr, Expression.Constant(0));
                var readValueExpr = Expression.Call(parameterReader, getValueExpr, Expression.Constant(0));
                var callAdd = Expression.IfThenElse(valueExpr, Expression.Call(resultExpr, listAddExpr, Expression.Default(typeof(TElement))), Expression.Call(resultExpr, listAddExpr, ConvertValue(readValueExpr, typeof(TElement))));
                callAddAndBreakExpression = Expression.IfThenElse(checkMoreRead, callAdd, Expression.Break(blockReturnLabel, resultExpr));
            }

            var loopExpr = Expression.Loop(callAddAndBreakExpression, blockReturnLabel);
            // The finally disposes the reader whether the loop ends normally or a conversion
            // throws.
            var blockExpression = Expression.TryFinally(Expression.Block(loopExpr, resultExpr), disposeBlock);

            var queryable = Expression.Lambda<Func<DbDataReader, List<TElement>>>(blockExpression, parameterReader);
            return queryable.Compile().Invoke(dataReader);
        }

        public Task<IEnumerable<TElement>> SqlQueryAsync<TElement>(DbDataReader dataReader)
        {
            return Task.Factory.StartNew(() =>
            {
                return SqlQuery<TElement>(dataReader);
            });
        }

        /// <summary>
        /// Calls ObjectConverter.ConvertTo(object, Type) and casts the object it returns to the
        /// target type, which unboxes for value types. A null field never gets here because
        /// IsDBNull picks default(T) first.
        /// </summary>
        private static Expression ConvertValue(Expression value, Type type)
        {
            var convertTo = typeof(ObjectConverter).GetMethod(nameof(ObjectConverter.ConvertTo), new[] { typeof(object), typeof(Type) });
            return Expression.Convert(Expression.Call(convertTo, value, Expression.Constant(type, typeof(Type))), type);
        }
        #endregion Reader

        #region exception and dispose

        /// <summary>
        /// Never returns normally: it empties the pending queue and throws InvalidCommandException
        /// with the SQL text and the original error. That is why code after a call to it runs only
        /// on success.
        /// </summary>
        private InvalidOperationException ThrowCommandNotValidException(string sql, Exception innerException)
        {
            _pendingSqlCommands.Clear();
            throw new InvalidCommandException(sql, innerException);
        }

        /// <summary>
        /// Called first by most public entry points; after Dispose they throw
        /// ObjectDisposedException.
        /// </summary>
        private void CheckNotDispose()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(nameof(InternalQueryExecuter));
            }
        }

        /// <summary>
        /// Only drops the references and empties the queue; the connection is neither closed nor
        /// disposed, and queued commands are not disposed. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (!isDisposed)
            {
                this.connection = null;
                this.factory = null;
                this._pendingSqlCommands.Clear();
                this._pendingSqlCommands = null;
                this.isDisposed = true;
            }
        }
        #endregion

        /// <summary>
        /// Applies to commands created afterward and to queued commands when ExecuteCommands runs.
        /// A DbCommand passed straight to ExecuteScalar, ExecuteDataTable or ExecuteReader keeps
        /// its own timeout.
        /// </summary>
        public void SetCommandTimeout(int seconds)
        {
            this.commandTimeout = seconds;
        }
    }
}
