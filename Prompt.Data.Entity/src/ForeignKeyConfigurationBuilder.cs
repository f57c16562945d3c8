/*
 * Turns a foreign-key property and a chosen navigation property into a ForeignKeyConfiguration.
 * Entity on the generic subclass must run before Build, because Build reads foreignKeyEntity.
 */
using System.Reflection;

namespace Prompt.Data.Entity {
	public abstract class ForeignKeyConfigurationBuilder {
		private readonly PropertyInfo foreignKey;
		internal PropertyInfo foreignKeyEntity;

		internal ForeignKeyConfigurationBuilder(PropertyInfo foreignKey) {
			this.foreignKey = foreignKey;
		}

		public ForeignKeyConfiguration Build(DatabaseModel databaseModel, ObjectContext context) {
			var getter = ExpressionFactory.CreatePropertyGetter(foreignKey);
			var setter = ExpressionFactory.CreatePropertySetter(foreignKey);
			var memberConfiguration = new MemberConfiguration(getter, setter, foreignKey, 0, false);

			EntityConfiguration configuration;
			// Both the linked type's configuration and its table are looked up by the navigation
			// property's type.
			databaseModel.TryGetConfiguration(foreignKeyEntity.PropertyType, out configuration);
			return new ForeignKeyConfiguration(configuration, memberConfiguration, ExpressionFactory.CreatePropertySetter(foreignKeyEntity), context.GetTable(foreignKeyEntity.PropertyType));
		}
	}
}
