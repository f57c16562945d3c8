/*
 * Names, on a class, the configuration type to use, given either as a Type or as a type name.
 */
using System;

namespace Prompt.Data.Entity {
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class DbConfigurationTypeAttribute : Attribute {
		private readonly Type type;

		public DbConfigurationTypeAttribute(Type type) {
			this.type = type;
		}

		public DbConfigurationTypeAttribute(string typeName) {
			// Type.GetType returns null for a name it cannot resolve, and ConfigurationType is
			// then null.
			type = Type.GetType(typeName);
		}

		public Type ConfigurationType {
			get { return type; }
		}
	}
}
