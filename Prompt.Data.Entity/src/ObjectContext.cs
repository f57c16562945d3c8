/*
 * Sets up the unit of work for one database connection. The constructor takes the connection,
 * provider services and model, creates one shared query executer and builds an ObjectStateManager
 * from the model. GetTable and Set create a Table or ObjectSet for each registered entity type
 * once, cache it by Type, and reuse it on later calls. Raw SQL helpers pass through the shared
 * executer. SaveChanges asks each cached ObjectSet to write its tracked changes. Dispose releases
 * the executer and connection, and every method that calls CheckNotDispose then throws
 * ObjectDisposedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.InteropServices;
using Prompt.Data.Entity.Infrastructure;

namespace Prompt.Data.Entity
{



    /// <summary>
    /// Nearly all public members need the model to contain a configuration for the entity type
    /// involved; unregistered types cause InvalidOperationException.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ObjectContext
    {

        [ComVisible(false)]
        private DbConnection connection;
        [ComVisible(false)]
        private IDatabaseInitializer databaseInitializer;
        /// <summary>
        /// The single executer behind QueryExecuter. All ExecuteSqlCommand, ExecuteScalar and
        /// ExecuteDataTable calls share it, and Dispose disposes it.
        /// </summary>
        [ComVisible(false)]
        private IQueryExecuter executer;
        [ComVisible(false)]
        private DatabaseModel model;
        [ComVisible(false)]
        private IDbProviderServices providerServices;
        private bool isDisposed;

        /// <summary>
        /// Caches keyed by entity Type: generic tables, non-generic tables and ObjectSets. Each is
        /// filled on the first request for a type and returns that same instance afterwards.
        /// </summary>
        [ComVisible(false)]
        private IDictionary<Type, object> _tables = new Dictionary<Type, object>();
        [ComVisible(false)]
        private IDictionary<Type, object> _nonGenericTables = new Dictionary<Type, object>();
        [ComVisible(false)]
        private IDictionary<Type, ObjectSet> objectSets = new Dictionary<Type, ObjectSet>();


        /// <summary>
        /// Each of the three arguments is null-checked before any field is set, so a failed check
        /// leaves nothing half-built.
        /// </summary>
        public ObjectContext(DbConnection connection, DbConfiguration configuration, DatabaseModel model)
        {


            if (connection == null)
                throw new ArgumentNullException("connection");

            if (configuration == null)
                throw new ArgumentNullException("configuration");

            if (model == null)
                throw new ArgumentNullException("model");


            this.connection = connection;
            this.model = model;
            this.databaseInitializer = configuration.DatabaseInitializer;
            this.providerServices = configuration.ProviderServices;
            // Uses the provider's DbProviderFactory together with the same connection object that
            // Dispose later disposes.
            this.executer = new InternalQueryExecuter(connection, providerServices.GetDbProviderFactory());

            // Runs before ObjectStateManager is assigned, so that property is still null while
            // Configure is running.
            model.Configure(this);

            this.ObjectStateManager = new ObjectStateManager(model);

        }

        /// <summary>
        /// Gets the ObjectStateManager that tracks the states of the entities.
        /// </summary>
        public ObjectStateManager ObjectStateManager { get; private set; }


        /// <summary>
        /// Gets a new IQueryExecuter to execute queries.
        /// </summary>
        /// <returns></returns>
        public IQueryExecuter BeingQueryExecuter()
        {
            // Returns a new executer on every call. The caller owns it and must dispose it, as
            // ObjectSet.SaveChanges does with a using block. This keeps it separate from the
            // shared executer.
            return new InternalQueryExecuter(connection, providerServices.GetDbProviderFactory());
        }

        internal IQueryExecuter QueryExecuter { get { return this.executer; } }

        internal QueryProviderFactory QueryProviderFactory
        {
            get
            {
                // Returns the provider's factory delegate. The GetTable and Set methods call it
                // with an EntityConfiguration to get the IQueryProvider for that entity.
                return this.providerServices.GetQueryProviderFactory();
            }
        }



        /// <summary>
        /// Executes the given DDL/DML command against the database.
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int ExecuteSqlCommand(string sql)
        {
            CheckNotDispose();
            // Empty or whitespace-only SQL is rejected here, so it never reaches the executer.
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentException("Invalid sql command", "sql");
            }
            // The command is first queued on the shared executer and then run by ExecuteCommands.
            // The returned count is whatever ExecuteCommands reports.
            QueryExecuter.AddCommand(sql);
            return QueryExecuter.ExecuteCommands(false);
        }

        /// <summary>
        /// Executes the given DbCommand against the database.
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public int ExecuteSqlCommand(DbCommand command)
        {
            CheckNotDispose();
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            QueryExecuter.AddCommand(command);
            return QueryExecuter.ExecuteCommands(false);
        }

        /// <summary>
        /// Executes the given &quot;SELECT&quot; command against the database an returns a IEnumerable query results.
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public IEnumerable<TElement> SqlQuery<TElement>(string sql, params object[] parameters)
        {
            // Forwards straight to the shared executer, along with the params array.
            return QueryExecuter.SqlQuery<TElement>(sql, parameters);
        }


        /// <summary>
        /// Create the Database Script
        /// </summary>
        /// <returns></returns>
        public string CreateDatabaseScript()
        {

            CheckNotDispose();
            // Throws when the provider supplies no script generator, so support for scripts
            // depends on the provider.
            IDatabaseScriptGenerator scriptGenerator = this.providerServices.GetDatabaseScriptGenerator();
            if (scriptGenerator == null)
            {
                throw new InvalidOperationException("Operation not supported by the provider");
            }
            // Builds one script per entity configuration in the model. The Select runs lazily, so
            // the generator is called only when string.Join enumerates it. The scripts are joined
            // with newlines, and a model with no configurations gives an empty string.
            IEnumerable<string> scripts = model.Configurations.Select(configuration => scriptGenerator.Generate(configuration));
            return string.Join(Environment.NewLine, scripts);
        }

        /// <summary>
        /// Gets the Table&lt;TEntity&gt; for querying and manipulating objects as TEntity of a specified type.
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <returns></returns>
        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            CheckNotDispose();
            // On a cache hit, later calls receive the same Table<TEntity> and so share one Local
            // collection.
            if (_tables.TryGetValue(typeof(TEntity), out object entitySet))
            {
                return (Table<TEntity>)entitySet;
            }
            if (!model.TryGetConfiguration(typeof(TEntity), out EntityConfiguration entityConfiguration))
            {
                throw new InvalidOperationException(typeof(TEntity).FullName + " is not registered in the model.");
            }
            // Each new table gets its own query provider, built from the entity's configuration,
            // and an empty EntityCollection.
            Table<TEntity> set = new Table<TEntity>(entityConfiguration, providerServices.GetQueryProviderFactory()(entityConfiguration), this, new EntityCollection<TEntity>());
            _tables.Add(typeof(TEntity), set);
            return set;
        }

        public ObjectSet<TEntity> Set<TEntity>() where TEntity : class
        {
            CheckNotDispose();
            // Only ObjectSets created through this method go into objectSets, and SaveChanges
            // walks only that dictionary.
            if (objectSets.TryGetValue(typeof(TEntity), out ObjectSet entitySet))
            {
                return (ObjectSet<TEntity>)entitySet;
            }
            if (!model.TryGetConfiguration(typeof(TEntity), out EntityConfiguration entityConfiguration))
            {
                throw new InvalidOperationException(typeof(TEntity).FullName + " is not registered in the model.");
            }
            // Unlike GetTable, no local collection is created here; change tracking goes through
            // the shared ObjectStateManager.
            ObjectSet<TEntity> set = new ObjectSet<TEntity>(this, entityConfiguration, this.providerServices.GetQueryProviderFactory()(entityConfiguration));
            this.objectSets.Add(typeof(TEntity), set);
            return set;
        }

        public void SaveChanges()
        {
            // Each set writes its own tracked entries in a separate batch, one set after another
            // in dictionary order. An exception from one set stops the sets after it.
            foreach (KeyValuePair<Type, ObjectSet> valuePair in this.objectSets)
            {
                valuePair.Value.SaveChanges();
            }
        }

        /// <summary>
        /// Creates a non-generic Table for querying and manipulating objects of a specified type.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Table GetTable(Type type)
        {
            // A null type is checked before disposal, so it throws ArgumentNullException even on a
            // disposed context.
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            CheckNotDispose();
            if (_nonGenericTables.TryGetValue(type, out object entitySet))
            {
                return (Table)entitySet;
            }
            if (!model.TryGetConfiguration(type, out EntityConfiguration entityConfiguration))
            {
                throw new InvalidOperationException(type.FullName + " is not registered in the model.");
            }
            // Non-generic tables are cached in a dictionary separate from the generic ones.
            // Because of that, GetTable(typeof(X)) and GetTable<X>() return different objects.
            Table set = new Table(entityConfiguration, this.providerServices.GetQueryProviderFactory().Invoke(entityConfiguration), this);
            this._nonGenericTables.Add(type, set);
            return set;
        }


        /// <summary>
        /// Executes the given command and returns the first column of the first row of the result.
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public object ExecuteScalar(string sql)
        {
            CheckNotDispose();
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentException("Invalid sql command", "sql");
            }
            // The result is the executer's scalar as an object, with no conversion. Callers such
            // as TableExtensions.Any convert it themselves.
            return QueryExecuter.ExecuteScalar(sql);
        }

        public DataTable ExecuteDataTable(string sql)
        {
            CheckNotDispose();
            if (string.IsNullOrWhiteSpace(sql))
            {
                throw new ArgumentException("Invalid sql command", "sql");
            }
            return QueryExecuter.ExecuteDataTable(sql);
        }

        public DataTable ExecuteDataTable(DbCommand command)
        {
            CheckNotDispose();
            return QueryExecuter.ExecuteDataTable(command);
        }

        /// <summary>
        /// The isDisposed guard makes repeated calls do nothing. Managed resources are released
        /// only when disposing is true. Both paths then null out the fields and set the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    executer.Dispose();
                    this._tables.Clear();
                    connection.Dispose();
                }
                // Once these fields are null, any method that skips CheckNotDispose would hit a
                // NullReferenceException instead of ObjectDisposedException.
                this.connection = null;
                this.executer = null;
                this.model = null;
                this.providerServices = null;
                this._tables = null;
                this.isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }


        /// <summary>
        /// Called at the start of most public members to turn use after Dispose into
        /// ObjectDisposedException.
        /// </summary>
        private void CheckNotDispose()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
    }




}
