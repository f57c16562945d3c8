/*
 * Describes how one entity property maps to a table column, read from its attributes, and holds
 * compiled delegates that read and write the property's value.
 */
using System;
using System.Reflection;

using Prompt.Data.Entity.Core.Attributes;

namespace Prompt.Data.Entity.Core
{
    public class ColumnMapping
    {
        /// <summary>
        /// Private, so Create is the only way to get an instance.
        /// </summary>
        private ColumnMapping()
        { }

        public bool IsPrimary { get; private set; }
        public string TableColumn { get; private set; }
        public string EntityColumn { get; private set; }
        public PropertyInfo PropertyInfo { get; private set; }
        public PropertyGetter Getter { get; private set; }
        public PropertySetter Setter { get; private set; }

        /// <summary>
        /// Finds the property by name on the type, so an unknown name throws; for example
        /// [Column("person_name")] on Name gives EntityColumn Name and TableColumn person_name.
        /// </summary>
        public static ColumnMapping Create(Type entityType, string propertyName)
        {
            if (entityType == null) throw new ArgumentNullException("entityType");
            if (string.IsNullOrWhiteSpace(propertyName)) throw new ArgumentException("Invalid property name", "propertyName");

            var property = entityType.GetProperty(propertyName);
            if (property == null) throw new Exception("Property doesn't exists");

            var primaryKey = property.GetCustomAttribute<PrimaryKeyAttribute>();
            var column = property.GetCustomAttribute<ColumnAttribute>();

            var mapping = new ColumnMapping()
            {
                EntityColumn = property.Name,
                TableColumn = column != null ? column.Name : property.Name,
                IsPrimary = primaryKey != null,
                PropertyInfo = property,
                Getter = ExpressionFactory.CreatePropertyGetter(property),
                Setter = ExpressionFactory.CreatePropertySetter(property),
            };

            return mapping;
        }
    }
}
