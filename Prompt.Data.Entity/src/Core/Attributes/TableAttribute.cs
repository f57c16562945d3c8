/*
 * Gives an entity class the database table name it maps to instead of its class name.
 */
using System;

namespace Prompt.Data.Entity.Core.Attributes
{
    [AttributeUsageAttribute(AttributeTargets.Class, AllowMultiple = false)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string name)
        {
            this.Name = name;
        }
        public string Name { get; }
    }
}
