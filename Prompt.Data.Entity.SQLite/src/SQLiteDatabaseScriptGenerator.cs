/*
 * Builds a SQLite CREATE TABLE statement from an entity configuration: the bracketed table name,
 * the primary key column first, then one column per insert configuration. Each column type comes
 * from the property's TypeCode through GetDatabaseColumnType. Nullable<T> properties are mapped by
 * their underlying type and declared NULL. Varchar columns get the configured length and NOCASE
 * collation, and every other type is NOT NULL.
 */
namespace Prompt.Data.Entity
{
    using System;
    using System.Text;

    /// <summary>
    /// Represents a database script generator for SQLite.
    /// </summary>
    public sealed class SQLiteDatabaseScriptGenerator : IDatabaseScriptGenerator
    {
        /// <summary>
        /// By implementing this method, generate a database table based on the information provided by
        /// <paramref name="entityConfiguration"/> and return the table's generation script.
        /// </summary>
        /// <param name="entityConfiguration">The database configuration information for the entity.</param>
        /// <returns>Table generation script.</returns>
        public string Generate(EntityConfiguration entityConfiguration)
        {
            if (entityConfiguration == null)
                throw new ArgumentNullException(nameof(entityConfiguration));

            var builder = new StringBuilder();
            builder.AppendFormat("CREATE TABLE [{0}] (", entityConfiguration.TableName);

            var typeCode = Type.GetTypeCode(entityConfiguration.PrimaryConfiguration.PropertyInfo.PropertyType);
            // Only "integer PRIMARY KEY" is SQLite's auto-numbered rowid key.
            var columnType = typeCode == TypeCode.Int32 ? "integer" : GetDatabaseColumnType(typeCode);
            builder.AppendFormat("[{0}] {1} PRIMARY KEY, ", entityConfiguration.PrimaryConfiguration.Name, columnType);

            foreach (var configuration in entityConfiguration.InsertConfigurations)
            {
                if (configuration.PropertyInfo.PropertyType.IsGenericType == true &&
                    configuration.PropertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // The single generic argument is the underlying type, so an int? property
                    // gives Int32, then "int", then "[Age] int NULL, ".
                    var code = Type.GetTypeCode(configuration.PropertyInfo.PropertyType.GetGenericArguments()[0]);
                    var type = GetDatabaseColumnType(code);
                    builder.AppendFormat("[{0}] {1} NULL, ", configuration.Name, type);
                    continue;
                }
                else
                {
                    var type = GetDatabaseColumnType(Type.GetTypeCode(configuration.PropertyInfo.PropertyType));
                    // This branch also catches every type code that falls to the default case,
                    // such as Char or Object, so those get a length and NOCASE too. A Length of 50
                    // gives "[Name] varchar(50) NULL COLLATE NOCASE, ".
                    if (type == "varchar")
                        builder.AppendFormat("[{0}] {1} NULL COLLATE NOCASE, ", configuration.Name, string.Format("{0}({1})", type, configuration.Length));
                    else
                        builder.AppendFormat("[{0}] {1} NOT NULL, ", configuration.Name, type);
                }
            }

            // Every column ends in ", ", so "…[A] bit NOT NULL, " loses its space and then its
            // comma before ")" closes the list. With no insert configurations, the primary key's
            // comma is removed the same way.
            return builder.ToString().Trim().TrimEnd(',') + ")";
        }

        /// <summary>
        /// Decimal, Double and Single all map to float; Int64 gives "integer" and Int32 gives
        /// "int".
        /// </summary>
        static string GetDatabaseColumnType(TypeCode code)
        {
            switch (code)
            {
                case TypeCode.Boolean:
                    return "bit";
                case TypeCode.DateTime:
                    return "DateTime";
                case TypeCode.Decimal:
                    return "float";
                case TypeCode.Double:
                    return "float";
                case TypeCode.Int16:
                    return "smallint";
                case TypeCode.Int32:
                    return "int";
                case TypeCode.Int64:
                    return "integer";
                case TypeCode.Single:
                    return "float";
                case TypeCode.String:
                    return "varchar";
                default:
                    return "varchar";
            }
        }
    }
}
