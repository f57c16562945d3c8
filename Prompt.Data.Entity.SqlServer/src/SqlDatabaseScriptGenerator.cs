/*
 * Builds a SQL Server CREATE TABLE statement from an entity configuration: the key column comes
 * first, then one column per insert configuration, each typed by mapping the property's TypeCode
 * to a column type name. Nullable<T> properties map their underlying type and are NULL, strings
 * become varchar with the configured length and are NULL, and every other property is NOT NULL.
 */
using System;
using System.Text;

namespace Prompt.Data.Entity
{
    public sealed class SqlDatabaseScriptGenerator : IDatabaseScriptGenerator
    {
        public string Generate(EntityConfiguration entityConfiguration)
        {
            if (entityConfiguration == null)
            {
                throw new ArgumentNullException(nameof(entityConfiguration));
            }

            var sqlBuilder = new StringBuilder();
            var tableName = entityConfiguration.TableName;
            sqlBuilder.AppendFormat("CREATE TABLE [{0}] (", tableName);

            var primaryConfiguration = entityConfiguration.PrimaryConfiguration;
            // A Nullable<T> key type reports TypeCode.Object, so it falls through to varchar and
            // then varchar(255).
            var primaryConfigurationTypeCode = Type.GetTypeCode(primaryConfiguration.PropertyInfo.PropertyType);
            var primaryConfigurationType = GetDatabaseColumnType(primaryConfigurationTypeCode);
            // A text key needs a length: plain varchar holds one character.
            primaryConfigurationType = primaryConfigurationType == "varchar" ? "varchar(255)" : primaryConfigurationType;
            // Without identity insert the key is left out of inserts, so the server numbers it.
            var identity = !entityConfiguration.EnableIdentityInsert && (primaryConfigurationType == "integer" || primaryConfigurationType == "bigint") ? " IDENTITY(1,1)" : "";
            // For an Int32 key named Id with identity insert off this writes "[Id] integer
            // IDENTITY(1,1) PRIMARY KEY, ".
            sqlBuilder.AppendFormat("[{0}] {1}{2} PRIMARY KEY, ", primaryConfiguration.Name, primaryConfigurationType, identity);

            foreach (var configuration in entityConfiguration.InsertConfigurations)
            {
                // Checked before the TypeCode lookup because Nullable<T> itself reports
                // TypeCode.Object; int? on Age, for example, yields "[Age] integer NULL, ".
                if (configuration.PropertyInfo.PropertyType.IsGenericType && configuration.PropertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    var insertConfigurationTypeCode = Type.GetTypeCode(configuration.PropertyInfo.PropertyType.GetGenericArguments()[0]);
                    var configurationType = GetDatabaseColumnType(insertConfigurationTypeCode);
                    sqlBuilder.AppendFormat("[{0}] {1} NULL, ", configuration.Name, configurationType);
                    continue;
                }

                var insertConfigurationDetailTypeCode = Type.GetTypeCode(configuration.PropertyInfo.PropertyType);
                var configurationDetailType = GetDatabaseColumnType(insertConfigurationDetailTypeCode);
                if (configurationDetailType == "varchar")
                {
                    sqlBuilder.AppendFormat("[{0}] {1} NULL, ", configuration.Name, $"{configurationDetailType}({configuration.Length})");
                }
                else
                {
                    sqlBuilder.AppendFormat("[{0}] {1} NOT NULL, ", configuration.Name, configurationDetailType);
                }
            }

            // Trim drops the trailing space and TrimEnd the last comma, so "... PRIMARY KEY, "
            // closes as "... PRIMARY KEY)"; with no insert configurations only the key column
            // remains.
            return sqlBuilder.ToString().Trim().TrimEnd(',') + ")";
        }

        /// <summary>
        /// Any TypeCode not listed, including Object, Char and Byte, falls back to varchar, and
        /// Int16 shares integer with Int32.
        /// </summary>
        private static string GetDatabaseColumnType(TypeCode code)
        {
            switch (code)
            {
                case TypeCode.Boolean:
                    return "bit";
                case TypeCode.DateTime:
                    return "DateTime";
                case TypeCode.Decimal:
                    return "decimal(18, 4)";
                case TypeCode.Double:
                    return "float";
                case TypeCode.Int16:
                    return "integer";
                case TypeCode.Int32:
                    return "integer";
                case TypeCode.Int64:
                    return "bigint";
                case TypeCode.Single:
                    return "real";
                case TypeCode.String:
                    return "varchar";
            }

            return "varchar";
        }
    }
}
