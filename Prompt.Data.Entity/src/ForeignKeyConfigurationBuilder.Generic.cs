/*
 * Lets callers choose, with a lambda, the navigation property that a foreign key fills.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Prompt.Data.Entity {
	public sealed class ForeignKeyConfigurationBuilder<TEntity> : ForeignKeyConfigurationBuilder {
		internal ForeignKeyConfigurationBuilder(PropertyInfo foreignKey)
			: base(foreignKey) {
		}

		public void Entity<TEntityType>(Expression<Func<TEntity, TEntityType>> foreignKeyExpression) where TEntityType : class {
			if (foreignKeyExpression == null) {
				throw new ArgumentNullException("foreignKeyExpression");
			}

			// The lambda body must be a plain member access; anything else makes the as cast yield
			// null, and this line then throws NullReferenceException.
			foreignKeyEntity = (foreignKeyExpression.Body as MemberExpression).Member as PropertyInfo;
		}
	}
}
