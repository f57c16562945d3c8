/*
 * Runs insert and update commands for entities over one DbConnection and turns DataRows back into
 * entities. Inserts and updates go through GetInsertCommand or GetUpdateCommand, which fill a
 * provider command from the entity type's TableConfiguration, and then through ExecuteNonQuery,
 * which opens the connection for the call and closes it afterwards. Table configurations are
 * cached per type in a static dictionary that every Context shares.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Prompt.Data.Entity.Core;

namespace Prompt.Data.Entity.Core
{
    public class Context
    {
        protected Context(DbConnection connection)
        {
            Connection = connection;
            // The provider factory is taken from the connection, so commands created later belong
            // to the same provider.
            DbProviderFactory = DbProviderFactories.GetFactory(connection);
        }

        public DbConnection Connection { get; }
        public DbProviderFactory DbProviderFactory { get; }

        public virtual void Insert(object entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            var command = GetInsertCommand(entity);
            ExecuteNonQuery(command);
        }

        public virtual void Update(object entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            var command = GetUpdateCommand(entity);
            ExecuteNonQuery(command);
        }

        public static Context Create(DbConnection connection)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            return new Context(connection);
        }

        public static Context Create(string connectionString, DbProviderFactory factory)
        {
            if (string.IsNullOrWhiteSpace(connectionString)) throw new ArgumentException("Invalid connection string", "connectionString");
            if (factory == null) throw new ArgumentNullException("factory");

            var connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;

            return new Context(connection);
        }

        /// <summary>
        /// Fills a new T from one row: each table column is matched to the mapping whose
        /// TableColumn equals its name exactly, unmatched columns are skipped, and DBNull leaves
        /// the property at its default; for example a row with Id=5, Name=DBNull and Extra=1 yields
        /// Id 5 with Name unset.
        /// </summary>
        public static T Translate<T>(DataRow row)
            where T : new()
        {
            if (row == null) throw new ArgumentNullException("row");

            var config = GetTableConfiguration(typeof(T));
            T instance = new T();
            List<ColumnMapping> columns = config.Columns.ToList();

            foreach (DataColumn column in row.Table.Columns)
            {
                var map = columns.Find(x => x.TableColumn == column.ColumnName);
                if (map != null)
                {
                    object value = row[column];
                    if (value != DBNull.Value) map.Setter(instance, value);
                }
            }

            return instance;
        }

        public static List<T> Translate<T>(DataRow[] rows)
            where T : new()
        {
            if (rows == null) throw new ArgumentNullException("rows");

            var config = GetTableConfiguration(typeof(T));
            var list = new List<T>();
            List<ColumnMapping> columns = config.Columns.ToList();

            foreach (DataRow row in rows)
            {
                T instance = new T();
                // Each row is read through its own table's columns, so rows from different tables
                // can be mixed in the array.
                foreach (DataColumn column in row.Table.Columns)
                {
                    var map = columns.Find(x => x.TableColumn == column.ColumnName);
                    if (map != null)
                    {
                        object value = row[column];
                        if (value != DBNull.Value) map.Setter(instance, value);
                    }
                }

                list.Add(instance);
            }

            return list;
        }

        protected virtual DbCommand GetInsertCommand(object entity)
        {
            var command = DbProviderFactory.CreateCommand();
            var config = GetTableConfiguration(entity.GetType());
            config.PrepareInsertCommand(command, entity);

            return command;
        }

        protected virtual DbCommand GetUpdateCommand(object entity)
        {
            var command = DbProviderFactory.CreateCommand();
            var config = GetTableConfiguration(entity.GetType());
            config.PrepareUpdateCommand(command, entity);

            return command;
        }

        protected virtual void ExecuteNonQuery(DbCommand command)
        {
            if (command == null) throw new ArgumentNullException("command");

            // The command is bound to the connection here, so commands from GetInsertCommand and
            // GetUpdateCommand need no connection of their own.
            command.Connection = Connection;

            // The connection is closed after every call, whether it succeeds or throws, and this
            // includes a connection the caller had opened beforehand.
            try
            {
                OpenConnection();
                command.ExecuteNonQuery();
                CloseConnection();
            }
            catch (Exception ex)
            {
                CloseConnection();
                throw ex;
            }
        }

        protected virtual void OpenConnection()
        {
            // A connection that is already open or still connecting is left alone, so Open is not
            // called twice.
            if (Connection.State != ConnectionState.Connecting && Connection.State != ConnectionState.Open)
                Connection.Open();
        }

        protected virtual void CloseConnection()
        {
            Connection.Close();
        }

        /// <summary>
        /// Keyed by exact runtime type; GetOrAdd builds a configuration on first use, and when
        /// several threads ask at once the builder may run more than once while only one result is
        /// kept.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, TableConfiguration> m_TableConfigurations = new ConcurrentDictionary<Type, TableConfiguration>();
        public static TableConfiguration GetTableConfiguration(Type entityType)
        {
            return m_TableConfigurations.GetOrAdd(entityType, BuildTableConfiguration);
        }

        protected static TableConfiguration BuildTableConfiguration(Type entityType)
        {
            if (entityType == null) throw new ArgumentNullException("entityType");
            return TableConfiguration.CreateTableConfiguration(entityType);
        }
    }
}
