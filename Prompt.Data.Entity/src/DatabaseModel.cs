/*
 * Holds the entity configurations built for one database type and creates object contexts that
 * refer back to this model. Configure applies every configuration to a context only on its first
 * call for this model, and later calls return at once. TryGetConfiguration looks a configuration
 * up by its entity type.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Prompt.Data.Entity
{
    /// <summary>
    /// Represents a database model.
    /// </summary>
    public class DatabaseModel : IDisposable
    {
        private readonly List<EntityConfiguration> configurations;
        private bool isConfigured;

        internal DatabaseModel(List<EntityConfiguration> configurations)
        {
            this.configurations = configurations;
        }

        /// <summary>
        /// Gets an enumerable sequence of configuration.
        /// </summary>
        public IEnumerable<EntityConfiguration> Configurations => configurations;

        public void Dispose()
        {
            configurations.ForEach(x => x.Dispose());
        }

        internal void Configure(ObjectContext context)
        {
            if (isConfigured)
            {
                return;
            }

            // The flag is set before the loop, so a call that reaches Configure again while
            // configurations are still running returns at once instead of configuring twice.
            isConfigured = true;
            configurations.ForEach(x => x.Configure(this, context));
        }

        public bool TryGetConfiguration(Type type, out EntityConfiguration configuration)
        {
            // Find compares types exactly, so a base or derived type finds nothing; if a type
            // occurs twice, the first one added is returned.
            var value = configurations.Find(x => x.Type == type);
            if (value != null)
            {
                configuration = value;
                return true;
            }
            configuration = null;
            return false;
        }

        /// <summary>
        /// Creates object context for given connection.
        /// </summary>
        /// <param name="connection">A database connection.</param>
        /// <param name="configuration">A database configuration.</param>
        /// <returns>The instance of <see cref="ObjectContext"/>.</returns>
        /// <exception cref="ArgumentNullException">connection or configuration is null.</exception>
        public ObjectContext CreateObjectContext(DbConnection connection, DbConfiguration configuration)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            return new ObjectContext(connection, configuration, this);
        }
    }
}
