/*
 * Flags an entity property as part of its table's primary key.
 */
using System;

namespace Prompt.Data.Entity.Core.Attributes
{
    [AttributeUsageAttribute(AttributeTargets.Property, AllowMultiple = false)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute()
        { }
    }
}
