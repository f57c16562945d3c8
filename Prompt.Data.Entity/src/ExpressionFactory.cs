/*
 * Builds compiled delegates from expression trees, so mapped properties can be read and written,
 * and instances created, without a reflection call on each access.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Prompt.Data.Entity {
	internal static class ExpressionFactory {
		public static PropertyGetter CreatePropertyGetter(PropertyInfo propertyInfo) {
			if (propertyInfo == null) {
				throw new ArgumentNullException(nameof(propertyInfo));
			}

			var instanceExpression = Expression.Parameter(typeof(object));
			var memberExpression = Expression.Property(Expression.Convert(instanceExpression, propertyInfo.DeclaringType), propertyInfo);
			// This is the compiled form of (object o) => (object)((DeclaringType)o).Property; a
			// value-type result is boxed.
			return Expression.Lambda<PropertyGetter>(Expression.Convert(memberExpression, typeof(object)), new[] { instanceExpression }).Compile();
		}

		public static PropertySetter CreatePropertySetter(PropertyInfo propertyInfo) {
			if (propertyInfo == null) {
				throw new ArgumentNullException(nameof(propertyInfo));
			}

			var instanceExpression = Expression.Parameter(typeof(object));
			var parameterExpression = Expression.Parameter(typeof(object));
			var sourceExpression = Expression.Convert(instanceExpression, propertyInfo.DeclaringType);
			// Converting object to a value type is an unbox, so the runtime type must match
			// exactly: a boxed int set on a long property, or DBNull set on an int property,
			// throws InvalidCastException.
			var valueExpression = Expression.Convert(parameterExpression, propertyInfo.PropertyType);
			var memberExpression = Expression.Property(sourceExpression, propertyInfo);
			var assignmentExpression = Expression.Assign(memberExpression, valueExpression);

			return Expression.Lambda<PropertySetter>(assignmentExpression, new[] { instanceExpression, parameterExpression }).Compile();
		}

		public static Func<object> CreateActivator(Type type) {
			// Expression.New(Type) needs a parameterless constructor and throws ArgumentException
			// otherwise.
			return Expression.Lambda<Func<object>>(Expression.New(type)).Compile();
		}
	}
}
