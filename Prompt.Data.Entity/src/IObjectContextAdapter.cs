namespace Prompt.Data.Entity
{
    /// <summary>
    /// Exposes the underlying ObjectContext of a higher-level context.
    /// </summary>
    public interface IObjectContextAdapter
    {
        /// <summary>
        /// Gets the ObjectContext associated with this context.
        /// </summary>
        /// <value>The ObjectContext.</value>
        ObjectContext ObjectContext { get; }
    }
}
