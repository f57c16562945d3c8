/*
 * Holds the table name and column mappings of one entity type and writes INSERT, UPDATE and SELECT
 * statements for that type into provider commands. CreateTableConfiguration builds it from
 * attributes and property types, then splits the mappings into key and non-key lists that the
 * command builders reuse. Each Prepare method replaces the command's text and clears its
 * parameters first, so one command object can be filled again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;

using Prompt.Data.Entity.Core.Attributes;

namespace Prompt.Data.Entity.Core
{
    public class TableConfiguration
    {
        /// <summary>
        /// Holds every mapped column; insertColumns keeps the non-key ones and primaryColumns the
        /// key ones, each in property order.
        /// </summary>
        private readonly List<ColumnMapping> columnMappings = new List<ColumnMapping>();
        private readonly List<ColumnMapping> insertColumns = new List<ColumnMapping>();
        private readonly List<ColumnMapping> primaryColumns = new List<ColumnMapping>();

        private TableConfiguration(Type entityType)
        {
            EntityType = entityType;
        }

        public Type EntityType { get; }
        public string TableName { get; private set; }
        public IReadOnlyCollection<ColumnMapping> Columns { get { return columnMappings.AsReadOnly(); } }

        public void PrepareInsertCommand(DbCommand command, object entity)
        {
            if (command == null) throw new ArgumentNullException("command");
            if (entity == null) throw new ArgumentNullException("entity");
            if (!EntityType.IsAssignableFrom(entity.GetType())) throw new ArgumentException("Invalid entity type.");

            // For table Person with key Id and columns Name and Age this gives INSERT INTO
            // [Person]([Name], [Age]) VALUES(@Name, @Age); key columns are never inserted.
            command.CommandText = "INSERT INTO [" + TableName + "](" +
                                  string.Join(", ", insertColumns.Select(c => "[" + c.TableColumn + "]")) +
                                  ") VALUES(" +
                                  string.Join(", ", insertColumns.Select(c => "@" + c.TableColumn)) + ")";
            command.Parameters.Clear();
            command.CommandType = CommandType.Text;

            insertColumns.ForEach(column => command.AddParameter("@" + column.TableColumn, column.Getter(entity)));
        }

        public void PrepareUpdateCommand(DbCommand command, object entity)
        {
            if (command == null) throw new ArgumentNullException("command");
            if (entity == null) throw new ArgumentNullException("entity");
            if (!EntityType.IsAssignableFrom(entity.GetType())) throw new ArgumentException("Invalid entity type.");

            // Non-key columns go into SET and key columns into WHERE, for example UPDATE [Person]
            // SET [Name] = @Name WHERE [Id] = @Id.
            command.CommandText = "UPDATE [" + TableName + "]" +
                                  " SET " + string.Join(", ", insertColumns.Select(x => "[" + x.TableColumn + "] = @" + x.TableColumn)) +
                                  " WHERE " + string.Join(" AND ", primaryColumns.Select(x => "[" + x.TableColumn + "] = @" + x.TableColumn));
            command.Parameters.Clear();
            command.CommandType = CommandType.Text;

            // Parameters are added for every column, not only the SET ones, so the key values that
            // fill the WHERE clause are bound as well.
            columnMappings.ForEach(column => command.AddParameter("@" + column.TableColumn, column.Getter(entity)));
        }

        public void PrepareSelectCommand(DbCommand command)
        {
            if (command == null) throw new ArgumentNullException("command");

            command.Parameters.Clear();
            command.CommandType = CommandType.Text;
            command.CommandText = "SELECT " + string.Join(", ", columnMappings.Select(x => "[" + x.TableColumn + "]")) + "FROM [" + TableName + "]";
        }

        public static TableConfiguration CreateTableConfiguration(Type entityType)
        {
            if (entityType == null) throw new ArgumentNullException("entityType");

            var config = new TableConfiguration(entityType);

            var table = entityType.GetCustomAttribute<TableAttribute>();
            config.TableName = table != null ? table.Name : entityType.Name;

            // Only writable properties whose type's full name starts with System are mapped, and
            // enumerable types other than string are dropped; for example int Id, string Name and
            // DateTime? Born are kept, while List<int> Tags, byte[] Photo and a custom Address
            // type are not.
            config.columnMappings.AddRange(from x in entityType.GetProperties()

                                           where x.CanWrite && x.PropertyType.FullName.StartsWith("System") &&
                                                 (x.PropertyType == typeof (string) || !typeof (System.Collections.IEnumerable).IsAssignableFrom(x.PropertyType))

                                           select ColumnMapping.Create(entityType, x.Name));

            config.insertColumns.AddRange(config.columnMappings.FindAll(x => x.IsPrimary == false));
            config.primaryColumns.AddRange(config.columnMappings.FindAll(x => x.IsPrimary == true));

            return config;
        }
    }
}
