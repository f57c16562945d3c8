/*
 * Gives table-level access to one mapped entity type. Table<TEntity> and the non-generic Table
 * each bundle an EntityConfiguration, the IQueryProvider built for it, and the owning
 * ObjectContext; the generic one also holds a Local entity collection. TableExtensions adds the
 * operations on Table<TEntity>. Each one asks the query provider for SQL text or a command, runs
 * it through the context's ExecuteDataTable, ExecuteScalar or ExecuteSqlCommand, and turns result
 * rows into entities with Translate. Find, Add, Update and Remove also keep Local in step by
 * primary key. The list and First/Last readers neither consult nor fill Local.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Prompt.Data.Entity
{

    /// <summary>
    /// Instances come from ObjectContext.GetTable&lt;TEntity&gt;, which caches one per type, so
    /// Local is shared by everyone who gets the table from the same context.
    /// </summary>
    public class Table<TEntity> where TEntity: class
    {

        private readonly EntityConfiguration entityConfiguration;
        private readonly IQueryProvider queryProvider;
        private readonly ObjectContext context;
        /// <summary>
        /// Keyed by primary-key values taken through PrimaryConfiguration.GetValue, and used by the
        /// Find, Add, Update and Remove extensions.
        /// </summary>
        private readonly EntityCollection<TEntity> entityCollection;

        internal Table(EntityConfiguration entityConfiguration, IQueryProvider queryProvider, ObjectContext context, EntityCollection<TEntity> entityCollection)
        {

            this.entityConfiguration = entityConfiguration;
            this.queryProvider = queryProvider;
            this.context = context;
            this.entityCollection = entityCollection;
        }

        public IQueryProvider QueryProvider { get { return this.queryProvider; } }

        public EntityConfiguration Configuration { get { return this.entityConfiguration; } }

        public EntityCollection<TEntity> Local
        {
            get { return entityCollection; }
        }

        /// <summary>
        /// Row-to-entity mapping is left to the entity configuration, which is given the context. A
        /// null row is rejected before that, and the result is cast to TEntity.
        /// </summary>
        internal TEntity Translate(DataRow row)
        {
            if (row == null) { throw new ArgumentNullException("row"); }

            return (TEntity)this.entityConfiguration.Translate(row, this.context);
        }


        public ObjectContext Context { get { return this.context; } }

        public string TableName { get { return this.entityConfiguration.TableName; } }

        public TEntity Create() { return (TEntity)this.entityConfiguration.CreateEntityInstance(); }

        /// <summary>
        /// Hands this table to the Local collection so it can load every entity.
        /// </summary>
        public void Load()
        {
            this.Local.LoadAllEntities(this);
        }


    }


    /// <summary>
    /// Untyped version returned by ObjectContext.GetTable(Type). It has no Local collection, and
    /// the extension methods below apply only to the generic table, so this class exposes just
    /// Translate, Create and the shared accessors.
    /// </summary>
    public sealed class Table
    {

        private readonly EntityConfiguration entityConfiguration;
        private readonly IQueryProvider queryProvider;
        private readonly ObjectContext context;


        internal Table(EntityConfiguration entityConfiguration, IQueryProvider queryProvider, ObjectContext context)
        {

            this.entityConfiguration = entityConfiguration;
            this.queryProvider = queryProvider;
            this.context = context;
        }

        public IQueryProvider QueryProvider { get { return this.queryProvider; } }

        public EntityConfiguration Configuration { get { return this.entityConfiguration; } }

        /// <summary>
        /// Returns the mapped entity as object, without any cast.
        /// </summary>
        internal object Translate(DataRow row)
        {
            if (row == null) { throw new ArgumentNullException("row"); }

            return this.entityConfiguration.Translate(row, this.context);
        }


        public ObjectContext Context { get { return this.context; } }

        public string TableName { get { return this.entityConfiguration.TableName; } }

        public object Create() { return this.entityConfiguration.CreateEntityInstance(); }



    }



    public static class TableExtensions
    {


        /// <summary>
        /// Check if Table have any records in the data base
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="table"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static bool Any<TEntity>(this Table<TEntity> table) where TEntity : class
        {
            // A null table throws before the provider or context is used.
            if (table == null) { throw new ArgumentNullException("table"); }

            var countQuery = table.QueryProvider.CreateCountQuery();
            var scalar = table.Context.ExecuteScalar(countQuery);
            // TryParse quietly handles an empty result. For example, if the scalar is null or
            // DBNull, Convert.ToString gives "", parsing fails, count stays 0 and the method
            // returns false. A scalar of 3 becomes "3", then 3, and the method returns true.
            long.TryParse(Convert.ToString(scalar), out long count);
            return count > 0;

        }


        /// <summary>
        /// Find First Record
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="table"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static TEntity First<TEntity>(this Table<TEntity> table) where TEntity : class
        {
            if (table == null) { throw new ArgumentNullException("table"); }

            // Only row 0 of the returned DataTable is used. Whatever ordering makes it the first
            // row comes from the provider's CreateFirstQuery.
            var query = table.QueryProvider.CreateFirstQuery();
            var dataTable = table.Context.ExecuteDataTable(query);

            if (dataTable.Rows.Count > 0)
            {
                var firstRow = dataTable.Rows[0];
                var record = table.Translate(firstRow);
                return record;
            }
            else
            {
                // An empty result throws a plain Exception, not InvalidOperationException, so
                // callers must catch Exception to tell this case apart.
                throw new Exception("Table have no records");
            }
        }


        /// <summary>
        /// Find First Record
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="table"></param>
        /// <param name="whereClause">If no Primary Key, connect the conditional clause manually, eg. AND ID='xxx'</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static TEntity First<TEntity>(this Table<TEntity> table, string whereClause) where TEntity : class
        {
            if (table == null) { throw new ArgumentNullException("table"); }

            // whereClause is passed to the provider without being checked. The provider's
            // documentation expects a fragment such as "AND ID='x'" that is appended as is.
            var query = table.QueryProvider.CreateFirstQuery(whereClause);
            var dataTable = table.Context.ExecuteDataTable(query);

            if (dataTable.Rows.Count > 0)
            {
                var firstRow = dataTable.Rows[0];
                var record = table.Translate(firstRow);
                return record;
            }
            else
            {
                throw new Exception("Table have no records");
            }
        }


        /// <summary>
        /// Find First Record (Return Default if not found)
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="table"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static TEntity FirstOrDefault<TEntity>(this Table<TEntity> table) where TEntity : class
        {
            if (table == null) { throw new ArgumentNullException("table"); }

            var query = table.QueryProvider.CreateFirstQuery();
            var dataTable = table.Context.ExecuteDataTable(query);

            // Same as First, except that an empty result returns null instead of throwing.
            if (dataTable.Rows.Count > 0)
            {
                var firstRow = dataTable.Rows[0];
                var record = table.Translate(firstRow);
                return record;
            }
            else
            {
                return default(TEntity);
            }
        }


        /// <summary>
        /// Find First Record(Return Default if not found)
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="table"></param>
        /// <param name="whereClause">If no Primary Key, connect the conditional clause manually, eg. AND ID='xxx'</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static TEntity FirstOrDefault<TEntity>(this Table<TEntity> table, string whereClause) where TEntity : class
        {
            if (table == null) { throw new ArgumentNullException("table"); }

            // Same as First(whereClause), except that no matching row returns null.
            var query = table.QueryProvider.CreateFirstQuery(whereClause);
            var dataTable = table.Context.ExecuteDataTable(query);

            if (dataTable.Rows.Count > 0)
            {
                var firstRow = dataTable.Rows[0];
                var record = table.Translate(firstRow);
                return record;
            }
            else
            {
                return default(TEntity);
            }
        }


        /// <summary>
        /// Find Last Record by Max Primary Key
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="table"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static TEntity Last<TEntity>(this Table<TEntity> table) where TEntity : class
        {
            if (table == null) { throw new ArgumentNullException("table"); }

            // The last record is found by its key, not by row order. For example, with keys 1, 4
            // and 9, Max returns 9 and then the row with key 9 is selected. On an empty table the
            // MAX query can return null or DBNull, and both lead to the throw below.
            var maxVal = table.Max(table.Configuration.PrimaryConfiguration.Name);
            if (maxVal != null && maxVal != DBNull.Value)
            {
                var query = table.QueryProvider.CreatePrimaryKeySelectQuery(maxVal);
                var dataTable = table.Context.ExecuteDataTable(query);

                if (dataTable.Rows.Count > 0)
                {
                    var firstRow = dataTable.Rows[0];
                    var record = table.Translate(firstRow);
                    return record;
                }
            }
            // Reached both when there is no maximum and when the key query finds no row.
            throw new Exception("Table have no records");
        }


        /// <summary>
        /// Find Last Record by Max Primary Key(Return Default if not found)
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="table"></param>
        /// <returns></returns>
        public static TEntity LastOrDefault<TEntity>(this Table<TEntity> table) where TEntity : class
        {
            if (table == null) { throw new ArgumentNullException("table"); }

            // Same two-step lookup as Last: first the maximum key, then the row with that key. An
            // empty table or a missing row returns null instead of throwing.
            var maxVal = table.Max(table.Configuration.PrimaryConfiguration.Name);
            if (maxVal != null && maxVal != DBNull.Value)
            {
                var query = table.QueryProvider.CreatePrimaryKeySelectQuery(maxVal);
                var dataTable = table.Context.ExecuteDataTable(query);

                if (dataTable.Rows.Count > 0)
                {
                    var firstRow = dataTable.Rows[0];
                    var record = table.Translate(firstRow);
                    return record;
                }
            }
            return default(TEntity);
        }


        /// <summary>
        /// Find a record by it id
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="table"></param>
        /// <param name="primaryKey"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public static TEntity Find<TEntity>(this Table<TEntity> table, object primaryKey) where TEntity : class
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }
            if (primaryKey == null)
            {
                throw new ArgumentNullException("primaryKey");
            }

            // Local is checked first. A cached entity is returned without any database call, so
            // changes made in the database since then are not seen.
            if (table.Local.TryGetEntity(primaryKey, table.Configuration.PrimaryConfiguration.GetValue, out TEntity entity))
            {
                return entity;
            }

            // When the cache misses, the key is sent to the provider's primary-key query as given.
            // Unlike ObjectSet.Find, it is not converted to the property type here.
            var query = table.QueryProvider.CreatePrimaryKeySelectQuery(primaryKey);
            var dataTable = table.Context.ExecuteDataTable(query);

            if (dataTable.Rows.Count > 0)
            {
                var firstRow = dataTable.Rows[0];
                var record = table.Translate(firstRow);
                // The cache entry is stored under the primaryKey argument. That value may differ
                // in type from the one the getter reads from the entity.
                table.Local.AddOrUpdateEntity(primaryKey, table.Configuration.PrimaryConfiguration.GetValue, record);
                return record;
            }
            // When no row is found, null is returned and nothing is cached.
            return default(TEntity);

        }


        /// <summary>
        /// Select rows by a whre clause
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="table"></param>
        /// <param name="whereClause"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static List<TEntity> FindAll<TEntity>(this Table<TEntity> table, string whereClause) where TEntity : class
        {
            if (table == null) { throw new ArgumentNullException("table"); }
            // A blank clause is rejected. ToList is the method that selects all rows.
            if (string.IsNullOrWhiteSpace(whereClause)) { throw new ArgumentException("Invalid where clause", "whereClause"); }

            var query = table.QueryProvider.CreateSelectQuery(whereClause);
            var dataTable = table.Context.ExecuteDataTable(query);

            // The list is sized to the row count, and entities keep the row order of the query
            // result. None of them are added to Local.
            var rows = new List<TEntity>(dataTable.Rows.Count);

            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var row = dataTable.Rows[i];
                var record = table.Translate(row);
                rows.Add(record);
            }

            return rows;

        }


        /// <summary>
        /// Select all rows
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="table"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static List<TEntity> ToList<TEntity>(this Table<TEntity> table) where TEntity : class
        {
            if (table == null) { throw new ArgumentNullException("table"); }

            // Same translation loop as FindAll, run on the provider's unfiltered select query.
            var query = table.QueryProvider.CreateSelectQuery();
            var dataTable = table.Context.ExecuteDataTable(query);

            var rows = new List<TEntity>(dataTable.Rows.Count);

            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var row = dataTable.Rows[i];
                var record = table.Translate(row);
                rows.Add(record);
            }

            return rows;


        }


        /// <summary>
        /// Add a row to a data base, the operater will ignore a primary key that marked as DatabaseGeneration
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="table"></param>
        /// <param name="entity"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void Add<TEntity>(this Table<TEntity> table, TEntity entity) where TEntity : class
        {
            if (table == null) { throw new ArgumentNullException("table"); }
            if (entity == null) { throw new ArgumentNullException("entity"); }


            // The provider builds the insert from the entity's current values and the context runs
            // it right away, with no batching or change tracking.
            var command = table.QueryProvider.CreateInsertCommand(entity);

            table.Context.ExecuteSqlCommand(command);

            // With identity insert disabled, the key is assumed to be generated by the database
            // and is read back as MAX(key) after the insert. For example, if MAX returns 42, the
            // entity's key is set to 42 and the entity is cached in Local under 42. With identity
            // insert enabled, the entity keeps its own key and is not added to Local.
            if (!table.Configuration.EnableIdentityInsert)
            {
                var val = table.Max(table.Configuration.PrimaryConfiguration.Name);
                // The raw scalar from ExecuteScalar goes straight to the setter delegate without
                // conversion. Whether it fits the property type depends on that setter.
                table.Configuration.PrimaryConfiguration.SetValue(entity, val);

                table.Local.AddOrUpdateEntity(table.Configuration.PrimaryConfiguration.GetValue(entity), table.Configuration.PrimaryConfiguration.GetValue, entity);

            }

        }

        /// <summary>
        /// Update a row, the operater will use the primary key to detect where and which rows to be updated.
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="table"></param>
        /// <param name="entity"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void Update<TEntity>(this Table<TEntity> table, TEntity entity) where TEntity : class
        {
            if (table == null) { throw new ArgumentNullException("table"); }
            if (entity == null) { throw new ArgumentNullException("entity"); }

            // The provider builds the update from the entity's current values, including its
            // primary key.
            var command = table.QueryProvider.CreateUpdateCommand(entity);
            table.Context.ExecuteSqlCommand(command);
            // Runs only after the update command succeeds. The entity is then passed to Local
            // keyed by the primary key it holds now, so Find returns this instance afterwards.
            table.Local.AddOrUpdateEntity(table.Configuration.PrimaryConfiguration.GetValue(entity), table.Configuration.PrimaryConfiguration.GetValue, entity);
        }

        /// <summary>
        /// Remove a row from a data base, the operater will use the primary key to detect where and which rows to be removed.
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="table"></param>
        /// <param name="entity"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void Remove<TEntity>(this Table<TEntity> table, TEntity entity) where TEntity : class
        {
            if (table == null) { throw new ArgumentNullException("table"); }
            if (entity == null) { throw new ArgumentNullException("entity"); }
            // Removing the cached entry comes after the delete command, so if the command throws,
            // Local keeps the entity.
            var command = table.QueryProvider.CreateDeleteCommand(entity);
            table.Context.ExecuteSqlCommand(command);
            table.Local.RemoveEntity(table.Configuration.PrimaryConfiguration.GetValue(entity), table.Configuration.PrimaryConfiguration.GetValue);
        }


        /// <summary>
        /// Get the Maximum by a specific column
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="table"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static object Max<TEntity>(this Table<TEntity> table, string columnName) where TEntity : class
        {
            if (table == null) { throw new ArgumentNullException("table"); }
            if (string.IsNullOrWhiteSpace(columnName)) { throw new ArgumentException("Invalid Column Name", "columnName"); }

            // columnName is passed to the provider's MAX query. The result is returned as a raw
            // object, which Last and LastOrDefault check against null and DBNull for an empty
            // table.
            var maxQuery = table.QueryProvider.CreateMaxQuery(columnName);
            return table.Context.ExecuteScalar(maxQuery);
        }




    }

}
