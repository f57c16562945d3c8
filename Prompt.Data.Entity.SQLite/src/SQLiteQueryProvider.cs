namespace Prompt.Data.Entity
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SQLite;
    using System.Linq;


    /// <summary>
    /// Represents a factory to create SQLite SQL Command.
    /// </summary>
    public sealed class SQLiteQueryProvider : IQueryProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteQueryProvider" /> class.
        /// </summary>
        /// <param name="entityConfiguration">The database configuration information for the entity.</param>
        public SQLiteQueryProvider(EntityConfiguration entityConfiguration)
        {
            this.entityConfiguration = entityConfiguration;
            // Bracketed as the script generator writes it, so a reserved word or a space in the name works.
            this.tableName = "[" + entityConfiguration.TableName + "]";

            var primaryConfiguration = entityConfiguration.PrimaryConfiguration;
            var insertConfigurations = entityConfiguration.InsertConfigurations;

            var columnNames = insertConfigurations.Select(x => string.Format("[{0}]", x.Name)).ToArray();
            var joinedColumnNames = string.Join(", ", columnNames);
            var joinedParameters = string.Join(", ", insertConfigurations.Select(x => string.Format("@{0}", x.Name)));
            joinedParameters = joinedParameters.Trim().TrimEnd(',');

            insertParameterizedFormat = "INSERT INTO " + tableName + "(" + joinedColumnNames + ") VALUES(" + joinedParameters + ")";

            var realColumnNames = entityConfiguration.Configurations.Select(x => string.Format("[{0}]", x.Name)).ToArray();
            var realParameters = string.Join(", ", entityConfiguration.Configurations.Select(x => string.Format("@{0}", x.Name)));
            insertIdentityParameterizedFormat = "INSERT INTO " + tableName + "(" + string.Join(", ", realColumnNames) + ") VALUES(" + realParameters + ")";

            var joinedColumnNameAndParameters = string.Join(", ", insertConfigurations.Select(x => "[" + x.Name + "]" + " = @" + x.Name));
            updateParameterizedFormat = "UPDATE " + tableName + " SET " + joinedColumnNameAndParameters + " WHERE [" + primaryConfiguration.Name + "] = @" + primaryConfiguration.Name;

            var columnList = new System.Collections.Generic.List<string>();

            foreach (var configuration in entityConfiguration.Configurations)
            {
                columnList.Add(string.Format("[{0}]", configuration.Name));
            }

            var fields = string.Join(", ", columnList.ToArray());
            this.selectFields = fields;

            select = "SELECT " + fields + " FROM " + tableName;
            singleSelectFormat = "SELECT " + fields + " FROM " + tableName + " WHERE [" + primaryConfiguration.Name + "] = @" + primaryConfiguration.Name;
        }

        /// <summary>
        /// Create Queryable object.
        /// </summary>
        /// <returns>The queryable object.</returns>
        string IQueryProvider.CreateCountQuery()
        {
            return "SELECT COUNT(*) FROM " + tableName;
        }

        /// <summary>
        /// Create Queryable object.
        /// </summary>
        /// <returns>The queryable object.</returns>
        string IQueryProvider.CreateFirstQuery()
        {
            return select + " LIMIT 1";
        }

        /// <summary>
        /// Create Select object.
        /// </summary>
        /// <param name="primaryKey">The primary key.</param>
        /// <returns>The select command, with the key as its parameter.</returns>
        DbCommand IQueryProvider.CreatePrimaryKeySelectQuery(object primaryKey)
        {
            var command = factory.CreateCommand();
            command.CommandText = singleSelectFormat;
            command.AddParameter("@" + entityConfiguration.PrimaryConfiguration.Name, primaryKey);
            return command;
        }

        /// <summary>
        /// Create Select object.
        /// </summary>
        /// <param name="whereClause">The WHERE clause.</param>
        /// <returns>The IQueryable string.</returns>
        string IQueryProvider.CreateSelectQuery(string whereClause)
        {
            return select + " WHERE " + whereClause;
        }

        /// <summary>
        /// Create Select object.
        /// </summary>
        /// <param name="whereClause">The WHERE clause.</param>
        /// <returns>The IQueryable string.</returns>
        string IQueryProvider.CreateFirstQuery(string whereClause)
        {
            return select + " WHERE " + whereClause + " LIMIT 1";
        }

        /// <summary>
        /// Create Select object.
        /// </summary>
        /// <returns>The IQueryable object.</returns>
        string IQueryProvider.CreateSelectQuery()
        {
            return select;
        }

        /// <summary>
        /// Create Select object.
        /// </summary>
        /// <param name="columnName">The name of max value.</param>
        /// <returns>The query string.</returns>
        string IQueryProvider.CreateMaxQuery(string columnName)
        {
            return string.Format("SELECT MAX([{0}]) FROM {1}", columnName, tableName);
        }

        /// <summary>
        /// Create Select object.
        /// </summary>
        /// <param name="columnName">The name of sum value</param>
        /// <returns>The query string.</returns>
        string IQueryProvider.CreateSumQuery(string columnName)
        {
            return string.Format("SELECT SUM([{0}]) FROM {1}", columnName, tableName);
        }

        /// <summary>
        /// Create Select object.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <param name="value">The value.</param>
        /// <returns>The select command, with the value as its parameter.</returns>
        DbCommand IQueryProvider.CreateSelectQuery(string columnName, object value)
        {
            var command = factory.CreateCommand();
            command.CommandText = string.Format("{0} WHERE [{1}] = @value", select, columnName);
            command.AddParameter("@value", value);
            return command;
        }

        /// <summary>
        /// Create insert command.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The <see cref="DbCommand" />.</returns>
        DbCommand IQueryProvider.CreateInsertCommand(object entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            var command = factory.CreateCommand();
            if (entityConfiguration.EnableIdentityInsert == true)
            {
                command.CommandText = insertIdentityParameterizedFormat;
                foreach (var configuration in entityConfiguration.Configurations)
                {
                    command.AddParameter("@" + configuration.Name, configuration.GetValue(entity));
                }
            }
            else
            {
                command.CommandText = insertParameterizedFormat;
                foreach (var configuration in entityConfiguration.InsertConfigurations)
                {
                    command.AddParameter("@" + configuration.Name, configuration.GetValue(entity));
                }
            }
            return command;
        }

        /// <summary>
        /// Create update command.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The <see cref="DbCommand" />.</returns>
        DbCommand IQueryProvider.CreateUpdateCommand(object entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            var command = factory.CreateCommand();
            command.CommandText = updateParameterizedFormat;
            foreach (var configuration in entityConfiguration.InsertConfigurations)
            {
                command.AddParameter("@" + configuration.Name, configuration.GetValue(entity));
            }
            command.AddParameter("@" + entityConfiguration.PrimaryConfiguration.Name, entityConfiguration.PrimaryConfiguration.GetValue(entity));
            return command;
        }

        /// <summary>
        /// Create delete command.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The <see cref="DbCommand" />.</returns>
        DbCommand IQueryProvider.CreateDeleteCommand(object entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            var command = factory.CreateCommand();
            command.CommandText = string.Format("DELETE FROM {0} WHERE [{1}] = @{1}", tableName, entityConfiguration.PrimaryConfiguration.Name);
            command.AddParameter("@" + entityConfiguration.PrimaryConfiguration.Name, entityConfiguration.PrimaryConfiguration.GetValue(entity));
            return command;
        }

        string insertParameterizedFormat;

        string insertIdentityParameterizedFormat;

        string updateParameterizedFormat;

        string singleSelectFormat;

        string select;

        string selectFields;

        DbProviderFactory factory = SQLiteFactory.Instance;

        EntityConfiguration entityConfiguration;

        string tableName;
    }
}
