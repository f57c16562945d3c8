/*
 * Pairs a tracked entity with its state; Equals and GetHashCode keep the default reference
 * behaviour, so two entries are equal only when they are the same object.
 */
using System;

namespace Prompt.Data.Entity.Infrastructure
{
    public class EntityEntry
    {
        internal EntityEntry(object entity, EntityState state)
        {
            this.Entity = entity;
            this.State = state;
        }
        public object Entity { get; }
        public EntityState State { get; set; }

        public override string ToString()
        {
            return base.ToString();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
