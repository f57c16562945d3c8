using System;
using System.Collections.Generic;

namespace Prompt.Data.Entity
{
    /// <summary>
    /// Represents configuration for direct configurations.
    /// </summary>
    public abstract class Configuration
    {
        /// <summary>
        /// Read only when CreateEntityConfiguration is called, so a table name set later does not
        /// reach an EntityConfiguration that was already created.
        /// </summary>
        internal string tableName;
        internal readonly Type type;
        /// <summary>
        /// Both lists are passed to EntityConfiguration as these same instances; nothing here
        /// copies them.
        /// </summary>
        internal readonly List<MemberConfiguration> configurations = new List<MemberConfiguration>();
        internal readonly List<ForeignKeyConfigurationBuilder> foreignKeyBuilders = new List<ForeignKeyConfigurationBuilder>();

        /// <summary>
        /// Initializes base class.
        /// </summary>
        /// <param name="type">The type that need to configure.</param>
        protected Configuration(Type type)
        {
            this.type = type;
        }

        /// <summary>
        /// Create new entity configuration.
        /// </summary>
        /// <returns>An instances of <see cref="EntityConfiguration"/> class.</returns>
        public EntityConfiguration CreateEntityConfiguration() => new EntityConfiguration(type, configurations, tableName, foreignKeyBuilders);
    }
}
