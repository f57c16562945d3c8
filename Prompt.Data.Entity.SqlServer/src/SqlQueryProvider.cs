/*
 * Generates SQL Server statements for one entity: the constructor builds the bracketed column
 * lists and the insert, update and select text from the entity configuration once, and the
 * IQueryProvider members reuse them. Count, first, select, max and sum return plain strings, with
 * any where clause appended as given and column names only bracketed. Key lookups, column lookups,
 * insert, update and delete return commands from the SqlClient factory, with parameters named
 * after the columns.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace Prompt.Data.Entity
{
    public sealed class SqlQueryProvider : IQueryProvider
    {
        private readonly EntityConfiguration entityConfiguration;
        /// <summary>
        /// CreateCommand on this factory gives a SqlCommand with no connection, so callers must
        /// attach one before running it.
        /// </summary>
        private readonly DbProviderFactory factory = SqlClientFactory.Instance;

        /// <summary>
        /// Comma-separated bracketed names of all configurations, key included, shared by the
        /// select and top-1 queries.
        /// </summary>
        private readonly string selectFields;

        private readonly string tableName;

        private readonly string insertParameterizedFormat;
        /// <summary>
        /// Lists every configuration including the key, for tables whose key values are supplied by
        /// the caller.
        /// </summary>
        private readonly string insertIdentityParameterizedFormat;
        private readonly string updateParameterizedFormat;

        private readonly string select;
        private readonly string singleSelectFormat;

        public SqlQueryProvider(EntityConfiguration entityConfiguration)
        {
            this.entityConfiguration = entityConfiguration;
            // Bracketed as the script generator writes it, so a reserved word or a space in the name works.
            this.tableName = "[" + entityConfiguration.TableName + "]";
            var primaryConfiguration = entityConfiguration.PrimaryConfiguration;
            var insertConfigurations = entityConfiguration.InsertConfigurations;
            var insertConfigurationColumns = insertConfigurations.Select(x => $"[{x.Name}]").ToArray();
            var insertConfigurationParameters = string.Join(", ", insertConfigurations.Select(x => "@" + x.Name));
            insertConfigurationParameters = insertConfigurationParameters.Trim().TrimEnd(',');

            // For insert columns Name and Age on table Person this reads INSERT INTO
            // [Person]([Name], [Age]) VALUES(@Name, @Age).
            this.insertParameterizedFormat = "INSERT INTO " + this.tableName + "(" + string.Join(", ", insertConfigurationColumns) + ") VALUES(" + insertConfigurationParameters + ")";

            var insertIdentityConfigurationParameters = string.Join(", ", entityConfiguration.Configurations.Select(x => "@" + x.Name));
            var insertIdentityConfigurationColumns = entityConfiguration.Configurations.Select(x => $"[{x.Name}]").ToArray();
            this.insertIdentityParameterizedFormat = "INSERT INTO " + this.tableName + "(" + string.Join(", ", insertIdentityConfigurationColumns) + ") VALUES(" + insertIdentityConfigurationParameters + ")";

            var combination = string.Join(", ", insertConfigurations.Select(x => "[" + x.Name + "]" + " = @" + x.Name));
            // The key is kept out of SET, so every insert column of the row whose key matches is
            // overwritten; CreateUpdateCommand binds the key parameter last.
            this.updateParameterizedFormat = "UPDATE " + this.tableName + " SET " + combination + " WHERE [" + primaryConfiguration.Name + "] = @" + primaryConfiguration.Name;

            var list = new System.Collections.Generic.List<string>();
            foreach (var configuration in entityConfiguration.Configurations)
            {
                list.Add($"[{configuration.Name}]");
            }

            var fields = string.Join(", ", list.ToArray());
            this.selectFields = fields;
            this.select = "SELECT " + fields + " FROM " + this.tableName;
            this.singleSelectFormat = "SELECT " + fields + " FROM " + this.tableName + " WHERE [" + primaryConfiguration.Name + "] = @" + primaryConfiguration.Name;
        }

        string IQueryProvider.CreateCountQuery() => "SELECT COUNT(*) FROM " + this.tableName;
        /// <summary>
        /// TOP 1 without ORDER BY, so the server decides which row comes back.
        /// </summary>
        string IQueryProvider.CreateFirstQuery() => string.Format("SELECT TOP 1 {0} FROM {1}", this.selectFields, this.tableName);
        /// <summary>
        /// whereClause is appended after WHERE unchanged, so it must be valid T-SQL for this table.
        /// </summary>
        string IQueryProvider.CreateSelectQuery(string whereClause) => this.select + " WHERE " + whereClause;
        string IQueryProvider.CreateFirstQuery(string whereClause) => string.Format("SELECT TOP 1 {0} FROM {1} WHERE {2}", this.selectFields, this.tableName, whereClause);
        string IQueryProvider.CreateSelectQuery() => this.select;
        string IQueryProvider.CreateMaxQuery(string columnName) => $"SELECT MAX([{columnName}]) FROM {this.tableName}";
        string IQueryProvider.CreateSumQuery(string columnName) => $"SELECT SUM([{columnName}]) FROM {this.tableName}";

        DbCommand IQueryProvider.CreatePrimaryKeySelectQuery(object primaryKey)
        {
            var command = this.factory.CreateCommand();
            command.CommandText = this.singleSelectFormat;
            command.AddParameter("@" + entityConfiguration.PrimaryConfiguration.Name, primaryKey);
            return command;
        }

        DbCommand IQueryProvider.CreateSelectQuery(string columnName, object value)
        {
            var command = this.factory.CreateCommand();
            // Whatever the column, the value is always bound to a parameter named @value.
            command.CommandText = $"{this.select} WHERE [{columnName}] = @value";
            command.AddParameter("@value", value);
            return command;
        }

        DbCommand IQueryProvider.CreateInsertCommand(object entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            var command = this.factory.CreateCommand();
            // Must match the table: for integer keys the script generator adds IDENTITY only when
            // this flag is off, and then the key is left for the server to number.
            if (entityConfiguration.EnableIdentityInsert)
            {
                command.CommandText = this.insertIdentityParameterizedFormat;
                foreach (var configuration in entityConfiguration.Configurations)
                {
                    command.AddParameter("@" + configuration.Name, configuration.GetValue(entity));
                }
            }
            else
            {
                command.CommandText = this.insertParameterizedFormat;
                foreach (var configuration in entityConfiguration.InsertConfigurations)
                {
                    command.AddParameter("@" + configuration.Name, configuration.GetValue(entity));
                }
            }

            return command;
        }

        DbCommand IQueryProvider.CreateUpdateCommand(object entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            var command = this.factory.CreateCommand();
            command.CommandText = this.updateParameterizedFormat;
            foreach (var configuration in entityConfiguration.InsertConfigurations)
            {
                command.AddParameter("@" + configuration.Name, configuration.GetValue(entity));
            }

            // Added after the SET parameters because the key parameter appears only in the WHERE
            // clause.
            command.AddParameter("@" + entityConfiguration.PrimaryConfiguration.Name, entityConfiguration.PrimaryConfiguration.GetValue(entity));

            return command;
        }

        DbCommand IQueryProvider.CreateDeleteCommand(object entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            var command = this.factory.CreateCommand();
            // Built on each call, deleting by the key value read from the entity.
            command.CommandText = $"DELETE FROM {this.tableName} WHERE [{this.entityConfiguration.PrimaryConfiguration.Name}] = @{this.entityConfiguration.PrimaryConfiguration.Name}";
            command.AddParameter("@" + entityConfiguration.PrimaryConfiguration.Name, entityConfiguration.PrimaryConfiguration.GetValue(entity));

            return command;
        }
    }
}
