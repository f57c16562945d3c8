/*
 * Describes how one entity type maps to a table: its mapped members, the single primary member,
 * the non-primary members used for inserts, and its foreign-key links. Configure builds the links,
 * needs the whole DatabaseModel and an ObjectContext, and does its work only once; until it runs,
 * HasForeignKeys is false. Translate creates an instance through a compiled constructor delegate,
 * copies each column into its member and then loads the linked entities.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Prompt.Data.Entity {
	public class EntityConfiguration : IDisposable {
		private readonly Type type;
		private readonly List<MemberConfiguration> configurations;
		private readonly List<MemberConfiguration> insertConfigurations;
		private readonly MemberConfiguration primaryConfiguration;
		private readonly string tableName;
		private readonly List<ForeignKeyConfiguration> foreignKeyConfigurations = new List<ForeignKeyConfiguration>();
		private readonly IEnumerable<ForeignKeyConfigurationBuilder> builders;
		private bool _isConfigured;
		private readonly Func<object> createInstance;

		internal EntityConfiguration(Type type, List<MemberConfiguration> configurations, string tableName, IEnumerable<ForeignKeyConfigurationBuilder> builders) {
			this.type = type;
			this.configurations = configurations;
			this.tableName = tableName;
			this.builders = builders;

			createInstance = ExpressionFactory.CreateActivator(type);
			// Single throws InvalidOperationException unless exactly one member is marked primary,
			// so a type with no key or with two keys fails here.
			primaryConfiguration = configurations.Single(x => x.Primary);
			insertConfigurations = configurations.FindAll(x => !x.Primary);

			EnableIdentityInsert = false;
		}

		internal void Configure(DatabaseModel databaseModel, ObjectContext context) {
			// The flag makes later calls do nothing, so foreign keys are never added twice.
			if (_isConfigured) {
				return;
			}

			_isConfigured = true;

			foreach (var builder in builders) {
				foreignKeyConfigurations.Add(builder.Build(databaseModel, context));
			}
		}

		public bool EnableIdentityInsert { get; set; }

		public IEnumerable<ForeignKeyConfiguration> ForeignKeyConfigurations {
			get { return foreignKeyConfigurations; }
		}

		public bool HasForeignKeys {
			get { return foreignKeyConfigurations.Count > 0; }
		}

		public void SetForeignKeyEntities(object entity) {
			if (entity == null) {
				throw new ArgumentNullException("entity");
			}

			foreignKeyConfigurations.ForEach(foreignKey => foreignKey.SetForeignKey(entity));
		}

		internal void SetForeignKeyEntities(object entity, ObjectContext context) {
			foreignKeyConfigurations.ForEach(foreignKey => foreignKey.SetForeignKey(entity, context));
		}

		public Type Type {
			get { return type; }
		}

		public IEnumerable<MemberConfiguration> Configurations {
			get { return configurations; }
		}

		public string TableName {
			get { return tableName; }
		}

		public IEnumerable<MemberConfiguration> InsertConfigurations {
			get { return insertConfigurations; }
		}

		public MemberConfiguration PrimaryConfiguration {
			get { return primaryConfiguration; }
		}

		public object CreateEntityInstance() {
			return createInstance();
		}


		public void Dispose() {
			// The list given to the constructor is stored, not copied, so clearing it here also
			// empties the caller's list.
			configurations.Clear();
			insertConfigurations.Clear();
		}

		/// <summary>
		/// Every mapped member must have a column of the same name in the row, or the indexer
		/// throws. Linked records are read through the given context.
		/// </summary>
		internal object Translate(DataRow row, ObjectContext context) {
			if (row == null) {
				throw new ArgumentNullException(nameof(row));
			}

			var entity = CreateEntityInstance();

			foreach (MemberConfiguration configuration in Configurations) {
				// A column holding NULL yields DBNull.Value here, which is handed to SetValue as
				// is.
				var value = row[configuration.Name];
				configuration.SetValue(entity, value);
			}

			// Linked entities are loaded only after all columns are set, because each link reads
			// its key from the entity.
			SetForeignKeyEntities(entity, context);

			return entity;
		}
	}
}
