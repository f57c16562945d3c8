/*
 * Marks an entity property with the table column name it maps to, in place of the property's own
 * name.
 */
using System;

namespace Prompt.Data.Entity.Core.Attributes
{
    [AttributeUsageAttribute(AttributeTargets.Property, AllowMultiple = false)]
    public class ColumnAttribute : Attribute
    {
        public ColumnAttribute(string name)
        {
            this.Name = name;
        }
        public string Name { get; }
    }
}
