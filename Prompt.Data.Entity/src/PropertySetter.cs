/*
 * Untyped accessor that writes a value into an entity property.
 */
namespace Prompt.Data.Entity
{
    public delegate void PropertySetter(object source, object value);
}
