/*
 * Loads the entity that a foreign key points to and assigns it to the owning entity. It reads the
 * key from the owner, runs a select on the linked type's primary column through a context, and
 * translates the first row returned.
 */
using System;
using System.Data;

namespace Prompt.Data.Entity {

	public sealed class ForeignKeyConfiguration {
		private readonly EntityConfiguration configuration;
		private readonly MemberConfiguration foreignKey;
		private readonly PropertySetter foreignKeySetter;
		private readonly Table table;

		internal ForeignKeyConfiguration(EntityConfiguration configuration, MemberConfiguration foreignKey, PropertySetter foreignKeySetter, Table table) {
			this.configuration = configuration;
			this.foreignKey = foreignKey;
			this.foreignKeySetter = foreignKeySetter;
			this.table = table;
		}

		public void SetForeignKey(object entity) {
			SetForeignKey(entity, table.Context);
		}

		/// <summary>
		/// Loads the linked record through the given context, the one whose table is reading the entity.
		/// </summary>
		internal void SetForeignKey(object entity, ObjectContext context) {
			if (entity == null) {
				throw new ArgumentNullException("entity");
			}

			var foreignKeyValue = foreignKey.GetValue(entity);
			if (foreignKeyValue == null) {
				// A null key leaves the navigation property untouched.
				return;
			}

			var linkedTable = context.GetTable(configuration.Type);
			var query = linkedTable.QueryProvider.CreateSelectQuery(configuration.PrimaryConfiguration.Name, foreignKeyValue);
			var dataTable = context.ExecuteDataTable(query);

			if (dataTable.Rows.Count > 0) {
				var row = dataTable.Rows[0];
				// Translate also loads the linked entity's own foreign keys, so chains are
				// followed until a key is null or no row is found; an empty result leaves the
				// property as it was.
				var foreignKeyEntity = configuration.Translate(row, context);
				foreignKeySetter(entity, foreignKeyEntity);
			}
		}
	}
}
