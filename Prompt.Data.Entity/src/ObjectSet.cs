using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Prompt.Data.Entity.Infrastructure;

namespace Prompt.Data.Entity
{
    /// <summary>
    /// Represents a typed collection of entities that can be queried from a data base.
    /// </summary>
    public sealed class ObjectSet<TEntity> : ObjectSet where TEntity : class
    {


        /// <summary>
        /// For internal use only.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="entityConfiguration"></param>
        /// <param name="queryProvider"></param>
        internal ObjectSet(ObjectContext context, EntityConfiguration entityConfiguration, IQueryProvider queryProvider)
            : base(context, entityConfiguration, queryProvider)
        {

        }

        public void Add(TEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            this.Context.ObjectStateManager.Attach(entity).State = EntityState.Added;
        }

        public void Attach(TEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            this.Context.ObjectStateManager.Attach(entity);
        }

        /// <summary>
        /// create new instance as Type TEntity
        /// </summary>
        /// <returns></returns>
        public TEntity Create()
        {
            return (TEntity)this.EntityConfiguration.CreateEntityInstance();
        }

        public void Remove(TEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            this.Context.ObjectStateManager.Entry(entity).State = EntityState.Deleted;
        }

        public EntityEntry Entry(TEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            return this.Context.ObjectStateManager.Entry(entity);
        }

        /// <summary>
        /// Gets an entity with the given primary key values.
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <returns></returns>
        public TEntity Find(object primaryKey)
        {
            if (primaryKey == null)
            {
                throw new ArgumentNullException("primaryKey");
            }
            if (EntityConfiguration.PrimaryConfiguration.PropertyInfo.PropertyType != primaryKey.GetType())
            {
                primaryKey = Convert.ChangeType(primaryKey, EntityConfiguration.PrimaryConfiguration.PropertyInfo.PropertyType);
            }
            EntityEntry entityEntry = this.Context.ObjectStateManager.FindEntityEntry(this.EntityConfiguration, primaryKey);
            if (entityEntry != null)
            {
                return (TEntity)entityEntry.Entity;
            }

            TEntity entity = this.Context.QueryExecuter.SqlQuery<TEntity>(this.Context.QueryExecuter.ExecuteReader(this.QueryProvider.CreatePrimaryKeySelectQuery(primaryKey))).FirstOrDefault();
            if (entity != null)
            {
                this.Context.ObjectStateManager.Attach(entity);
            }
            return entity;
        }


        /// <summary>
        /// creates the query for getting all of instances of entitySet from the database.
        /// </summary>
        /// <returns></returns>
        public List<TEntity> ToList()
        {
            return this.Context.SqlQuery<TEntity>(this.QueryProvider.CreateSelectQuery(), new object[0]) as List<TEntity>;
        }
    }

    /// <summary>
    /// Represents a typed collection of entities that can be queried from a data base.
    /// </summary>
    public abstract class ObjectSet
    {


        internal ObjectSet(ObjectContext context, EntityConfiguration entityConfiguration, IQueryProvider queryProvider)
        {
            this.Context = context;
            this.EntityConfiguration = entityConfiguration;
            this.QueryProvider = queryProvider;
        }

        public ObjectContext Context { get; }

        /// <summary>
        /// MetaData of ObjectSet.
        /// </summary>
        public EntityConfiguration EntityConfiguration { get; }

        /// <summary>
        /// QueryProvider for ObjectSet(exactly to ObjectSet).
        /// </summary>
        public IQueryProvider QueryProvider { get; }

        /// <summary>
        /// TableName of ObjectSet.
        /// </summary>
        public string TableName { get { return this.EntityConfiguration.TableName; } }


        /// <summary>
        /// Saves all updates from ObjectSet
        /// </summary>
        internal void SaveChanges()
        {
            using (IQueryExecuter queryExecuter = this.Context.BeingQueryExecuter())
            {
                var added = new List<object>();
                // Entries are settled only once the batch has run, so a failed batch keeps its changes pending.
                var settled = new List<EntityEntry>();
                foreach (EntityEntry entityEntry in this.Context.ObjectStateManager.GetEntityEntries(this.EntityConfiguration.Type))
                {
                    switch (entityEntry.State)
                    {
                        case EntityState.Added:
                            queryExecuter.AddCommand(this.QueryProvider.CreateInsertCommand(entityEntry.Entity));
                            added.Add(entityEntry.Entity);
                            settled.Add(entityEntry);
                            break;
                        case EntityState.Modified:
                            queryExecuter.AddCommand(this.QueryProvider.CreateUpdateCommand(entityEntry.Entity));
                            settled.Add(entityEntry);
                            break;
                        case EntityState.Deleted:
                            queryExecuter.AddCommand(this.QueryProvider.CreateDeleteCommand(entityEntry.Entity));
                            settled.Add(entityEntry);
                            break;
                        case EntityState.Detached:
                            this.Context.ObjectStateManager.Detach(entityEntry.Entity);
                            break;
                    }
                }
                queryExecuter.ExecuteCommands(true);
                foreach (EntityEntry entityEntry in settled)
                {
                    if (entityEntry.State == EntityState.Deleted)
                    {
                        this.Context.ObjectStateManager.Detach(entityEntry.Entity);
                    }
                    else
                    {
                        entityEntry.State = EntityState.Unchanged;
                    }
                }
                // Reads the new keys back as Table.Add does: the inserts ran in order, so the last
                // one holds MAX(key) and each earlier one the key before it.
                if (added.Count > 0 && !this.EntityConfiguration.EnableIdentityInsert)
                {
                    var primary = this.EntityConfiguration.PrimaryConfiguration;
                    long max = Convert.ToInt64(queryExecuter.ExecuteScalar(this.QueryProvider.CreateMaxQuery(primary.Name)));
                    for (int i = 0; i < added.Count; i++)
                    {
                        primary.SetValue(added[i], max - added.Count + 1 + i);
                    }
                }
            }
        }


    }


}
