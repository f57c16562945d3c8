using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;

namespace Prompt.Data.Entity
{
    /// <summary>
    /// Represents a session with a database and can be used to query and save instances of your entities.
    /// </summary>
    public class Database : IDisposable, IObjectContextAdapter
    {
        /// <summary>
        /// Set only by the protected constructor. It stays null when the instance is built from an
        /// ObjectContext.
        /// </summary>
        [ComVisible(false)]
        private DbConnection connection;
        [ComVisible(false)]
        private DatabaseModel model;
        [ComVisible(false)]
        private readonly DbConfiguration configuration;
        /// <summary>
        /// One compiled model per runtime Database type, shared by every instance of that type and
        /// never removed.
        /// </summary>
        [ComVisible(false)]
        private static readonly IDictionary<Type, DatabaseModel> _compiledModels = new Dictionary<Type, DatabaseModel>();
        [ComVisible(false)]
        private ObjectContext _internalContext;
        /// <summary>
        /// Marks _internalContext as ready. It also stops Initialize(false) from running the
        /// initializer again.
        /// </summary>
        [ComVisible(false)]
        private bool _isContextCreated;
        private bool isDisposed;

        /// <summary>
        /// Creates an instance of <see cref="Database"/>.
        /// </summary>
        /// <param name="connection">A database connection that will be used to database operations.</param>
        /// <exception cref="ArgumentNullException">The connection is null.</exception>
        /// <exception cref="InvalidOperationException">No configuration type specified.</exception>
        protected Database(DbConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            this.connection = connection;

            // Inherited attributes count, so a base class can name the configuration for its
            // subclasses. Only the first attribute found is used.
            var values = this.GetType().GetCustomAttributes(typeof(DbConfigurationTypeAttribute), true);
            if (values == null || values.Length == 0)
            {
                throw new InvalidOperationException("No configuration type specified.");
            }
            var attribute = (DbConfigurationTypeAttribute)values[0];

            // The configuration type must be creatable by Activator with no arguments, or
            // construction fails here.
            configuration = (DbConfiguration)Activator.CreateInstance(attribute.ConfigurationType);
        }

        /// <summary>
        /// Creates an instance of <see cref="Database"/>.
        /// </summary>
        /// <param name="objectContext">An object context that will be used to database operations.</param>
        /// <exception cref="ArgumentNullException">The objectContext is null.</exception>
        public Database(ObjectContext objectContext)
        {
            if (objectContext == null)
            {
                throw new ArgumentNullException(nameof(objectContext));
            }

            // Marking the context as created skips model building and the initializer. The
            // configuration field stays null on this path, so Initialize does nothing.
            _internalContext = objectContext;
            _isContextCreated = true;
        }

        /// <summary>
        /// Gets object context.
        /// </summary>
        ObjectContext IObjectContextAdapter.ObjectContext
        {
            get { return GetInternalContextWithCheck(nameof(ObjectContext)); }
        }

        /// <summary>
        /// Configures database model.
        /// </summary>
        /// <param name="modelBuilder">The instances of <see cref="DatabaseModelBuilder"/>.</param>
        protected virtual void OnModelCreating(DatabaseModelBuilder modelBuilder)
        { }

        /// <summary>
        /// Creates query executer is used to manipulate database.
        /// </summary>
        /// <returns>An instances of <see cref="IQueryExecuter"/>.</returns>
        public IQueryExecuter BeingQueryExecuter()
        {
            return GetInternalContextWithCheck("BeingQueryExecuter").BeingQueryExecuter();
        }

        /// <summary>
        /// Executes given sql and returns affected rows.
        /// </summary>
        /// <param name="sql">SQL to execute.</param>
        /// <returns>The number of rows affected.</returns>
        /// <exception cref="ArgumentNullException">The sql is null.</exception>
        public int ExecuteSqlCommand(string sql)
        {
            if (sql == null)
            {
                throw new ArgumentNullException(nameof(sql));
            }

            return GetInternalContextWithCheck("ExecuteSqlCommand").ExecuteSqlCommand(sql);
        }

        /// <summary>
        /// Executes given sql and returns affected rows.
        /// </summary>
        /// <param name="command">Command to execute.</param>
        /// <returns>The number of rows affected.</returns>
        /// <exception cref="ArgumentNullException">The command is null.</exception>
        public int ExecuteSqlCommand(DbCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("sql");
            }

            return GetInternalContextWithCheck("ExecuteSqlCommand").ExecuteSqlCommand(command);
        }

        /// <summary>
        /// Executes the given command query and returns values.
        /// </summary>
        /// <typeparam name="TElement">The type of values.</typeparam>
        /// <param name="sql">SQL to execute.</param>
        /// <param name="parameters">The parameters of sql.</param>
        /// <returns>A enumerable sequence of results.</returns>
        public IEnumerable<TElement> SqlQuery<TElement>(string sql, params object[] parameters)
        {
            return GetInternalContextWithCheck("SqlQuery<TElement>").SqlQuery<TElement>(sql, parameters);
        }

        /// <summary>
        /// Gets sql script from database model configuration.
        /// </summary>
        /// <returns>Sql script.</returns>
        public string CreateDatabaseScript()
        {
            return GetInternalContextWithCheck(nameof(CreateDatabaseScript)).CreateDatabaseScript();
        }

        /// <summary>
        /// Gets an instance of <see cref="Table{TEntity}"/>.
        /// </summary>
        /// <returns>The instances of <see cref="Table{TEntity}"/>.</returns>
        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            return GetInternalContextWithCheck("GetTable<TEntity>").GetTable<TEntity>();
        }

        /// <summary>
        /// Gets an instance of <see cref="ObjectSet{TEntity}"/>.
        /// </summary>
        /// <typeparam name="TEntity">The type of entity.</typeparam>
        /// <returns>An instance of <see cref="ObjectSet{TEntity}"/>.</returns>
        public ObjectSet<TEntity> Set<TEntity>() where TEntity : class
        {
            return GetInternalContextWithCheck("Set<TEntity>").Set<TEntity>();
        }

        /// <summary>
        /// Saves all pending changes in given instances of database.
        /// </summary>
        public void SaveChanges()
        {
            GetInternalContextWithCheck(nameof(SaveChanges)).SaveChanges();
        }

        /// <summary>
        /// Initializes the database that specified by <see cref="IDatabaseInitializer{TContext}"/>.
        /// </summary>
        /// <param name="force">true to initialize database explicitly; otherwise, false.</param>
        public void Initialize(bool force)
        {
            CheckNotDispose();
            // | binds tighter than &&, so this reads initializer != null && (!_isContextCreated |
            // force). Without force it runs only while the context is not yet marked created,
            // which is the call made during the first model build.
            if (configuration?.DatabaseInitializer != null && !_isContextCreated | force)
            {
                configuration.DatabaseInitializer.Initialize(this);
            }
        }

        /// <summary>
        /// Gets an instances of <see cref="Table"/> for given type.
        /// </summary>
        /// <param name="type">The type of table that need to get.</param>
        /// <returns>An instances of <see cref="Table"/>.</returns>
        /// <exception cref="ArgumentNullException">The type is null.</exception>
        public Table GetTable(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            return GetInternalContextWithCheck(nameof(GetTable)).GetTable(type);
        }

        /// <summary>
        /// Executes given sql and returns first result.
        /// </summary>
        /// <param name="sql">Sql to execute.</param>
        /// <returns>A first result.</returns>
        /// <exception cref="ArgumentNullException">The sql is null.</exception>
        public object ExecuteScalar(string sql)
        {
            if (sql == null)
            {
                throw new ArgumentNullException(nameof(sql));
            }

            return GetInternalContextWithCheck(nameof(ExecuteScalar)).ExecuteScalar(sql);
        }

        /// <summary>
        /// Executes given sql and returns a <see cref="DataTable"/>.
        /// </summary>
        /// <param name="sql">Sql to execute.</param>
        /// <returns>A <see cref="DataTable"/>.</returns>
        /// <exception cref="ArgumentNullException">The sql is null.</exception>
        public DataTable ExecuteDataTable(string sql)
        {
            if (sql == null)
            {
                throw new ArgumentNullException(nameof(sql));
            }

            return GetInternalContextWithCheck(nameof(ExecuteDataTable)).ExecuteDataTable(sql);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // This also disposes a context that was passed to the public constructor. If
                    // no context exists yet, only the connection is disposed.
                    if (_isContextCreated)
                    {
                        _internalContext.Dispose();
                    }
                    else
                    {
                        connection.Dispose();
                    }
                }

                // The model is shared through _compiledModels, so it is only dropped here and not
                // disposed.
                connection = null;
                model = null;

                isDisposed = true;
            }
        }

        /// <summary>
        /// There is no finalizer, so Dispose(false) is reached only when a derived class calls it.
        /// </summary>
        public void Dispose() => Dispose(true);

        private void CheckNotDispose()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// Every public operation comes through here, so the first call does the lazy build, not
        /// the constructor. methodName is used only in the error text.
        /// </summary>
        private ObjectContext GetInternalContextWithCheck(string methodName)
        {
            CheckNotDispose();
            // The lock keeps two first calls on other threads from building or adding one model twice.
            lock (_compiledModels)
            {
                if (!_isContextCreated)
                {
                    // OnModelCreating runs once per runtime type. For example, the first instance of a
                    // subclass builds, caches and initializes the model. A second instance finds it
                    // cached and only creates a context, so the initializer does not run for it unless
                    // Initialize(true) is called.
                    if (!_compiledModels.TryGetValue(GetType(), out model))
                    {
                        var builder = new DatabaseModelBuilder();
                        // The result is cached for the type, so instance state read by an override
                        // affects only the first instance built.
                        OnModelCreating(builder);
                        model = builder.Build();
                        _compiledModels.Add(GetType(), model);
                        _internalContext = model.CreateObjectContext(connection, configuration);
                        // _isContextCreated is still false here, which lets Initialize(false) run the
                        // initializer. Calls the initializer makes back into this instance see the
                        // flag still false and the model already cached. They take the else branch and
                        // keep the context made here.
                        Initialize(false);
                    }
                    else
                    {
                        _internalContext = _internalContext ?? model.CreateObjectContext(connection, configuration);
                    }

                    _isContextCreated = true;
                }
            }
            if (_internalContext == null)
            {
                throw new NotSupportedException("The call " + methodName);
            }
            return _internalContext;
        }

        /// <summary>
        /// Creates query executer.
        /// </summary>
        /// <param name="connection">A database connection that will be used to database operations.</param>
        /// <param name="factory">A database factory that will be used to resolve database types.</param>
        /// <returns>An instance of <see cref="IQueryExecuter"/>.</returns>
        /// <exception cref="ArgumentNullException">connection or factory is null.</exception>
        public static IQueryExecuter CreateQueryExecuter(DbConnection connection, DbProviderFactory factory)
        {
            // Static, so it needs no Database instance, model or configuration.
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            return new InternalQueryExecuter(connection, factory);
        }
    }
}
