/*
 * Tracks entity instances and their states, grouped by entity type, for a DatabaseModel. Only
 * types listed in the model's configurations can be tracked, and any other type, including a
 * subclass of a configured type, makes every lookup throw. Entities are matched by reference, and
 * Attach and Entry both reuse an existing entry, so each instance has at most one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prompt.Data.Entity.Infrastructure
{
    public sealed class ObjectStateManager
    {
        private readonly DatabaseModel model;
        /// <summary>
        /// Keyed by exact runtime type; the keys are all added in the constructor and none are
        /// added later.
        /// </summary>
        private readonly Dictionary<Type, List<EntityEntry>> entityEntries = new Dictionary<Type, List<EntityEntry>>();

        internal ObjectStateManager(DatabaseModel model)
        {
            this.model = model;

            foreach (var config in model.Configurations)
            {
                entityEntries.Add(config.Type, new List<EntityEntry>());
            }
        }
        
        /// <summary>
        /// Adds a new entry unless the entity is already tracked, so attaching twice leaves one entry.
        /// </summary>
        public EntityEntry Attach(object entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            var list = GetEntityCollection(entity.GetType());
            var tracked = list.Find(x => x.Entity == entity);
            if (tracked != null) return tracked;
            var entry = new EntityEntry(entity, EntityState.Unchanged);
            list.Add(entry);

            return entry;
        }

        public void Detach(object entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            var list = GetEntityCollection(entity.GetType());
            var entry = list.Find(x => x.Entity == entity);
            // An entity that is not tracked is ignored.
            if (entry != null) list.Remove(entry);
        }

        /// <summary>
        /// Works the same way as Attach: returns the existing entry, or starts tracking the entity
        /// as Unchanged.
        /// </summary>
        public EntityEntry Entry(object entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            var list = GetEntityCollection(entity.GetType());
            var entry = list.Find(x => x.Entity == entity);
            if (entry == null)
            {                
                entry = new EntityEntry(entity, EntityState.Unchanged);
                list.Add(entry);
            }

            return entry;
        }

        public IEnumerable<EntityEntry> GetEntityEntries(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            // Returns a copy, so callers can attach or detach entities while they enumerate the
            // result.
            return GetEntityCollection(type).ToArray();
        }

        public IEnumerable<EntityEntry> GetEntityEntries(Type type, EntityState state)
        {
            if (type == null) throw new ArgumentNullException("type");
            var list = GetEntityCollection(type);
            // The state is checked when this is called, so an entry whose State changes afterwards
            // stays in the returned array.
            return list.FindAll(x => x.State == state).ToArray();
        }

        public EntityEntry FindEntityEntry(EntityConfiguration configuration, object key)
        {
            if (configuration == null) throw new ArgumentNullException("configuration");
            if (key == null) throw new ArgumentNullException("key");

            // Compares each tracked entity's key value to the given key with Equals, so the key
            // must have the same type: an int 5 does not find an entity whose key is a long 5.
            return GetEntityCollection(configuration.Type)
                .Find(entry => configuration.PrimaryConfiguration.GetValue(entry.Entity).Equals(key));
        }

        private List<EntityEntry> GetEntityCollection(Type type)
        {
            List<EntityEntry> list;
            if (!entityEntries.TryGetValue(type, out list))
            {
                throw new Exception("Unable to attach entity, the entity type does not belong to this context.");
            }

            return list;
        }
    }
}
