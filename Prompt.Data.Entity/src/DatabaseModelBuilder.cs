/*
 * Keeps one mapping configuration per entity type, keyed by its CLR type, and turns them all into
 * a DatabaseModel when Build is called. Calling Entity again for the same type returns the stored
 * object, so later calls keep configuring the same mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prompt.Data.Entity {
	public class DatabaseModelBuilder {
		private readonly IDictionary<Type, Configuration> configurations = new Dictionary<Type, Configuration>();

		public DatabaseModelBuilder() {
		}

		public TypeConfiguration<TEntity> Entity<TEntity>() where TEntity : class {
			if (configurations.ContainsKey(typeof(TEntity))) {
				return (TypeConfiguration<TEntity>)configurations[typeof(TEntity)];
			}

			var configuration = new TypeConfiguration<TEntity>();
			configurations.Add(typeof(TEntity), configuration);

			return configuration;
		}

		public void AddConfiguration<TEntity>(TypeConfiguration<TEntity> configuration) where TEntity : class {
			if (configuration == null) {
				throw new ArgumentNullException("configuration");
			}

			// If a type is already registered, it keeps its first configuration and any later one
			// for that type is ignored without error.
			if (!configurations.ContainsKey(typeof(TEntity))) {
				configurations.Add(typeof(TEntity), configuration);
			}
		}

		public DatabaseModel Build() {
			var definitions = configurations.Select(configuration => configuration.Value.CreateEntityConfiguration()).ToList();
			return new DatabaseModel(definitions);
		}
	}
}
