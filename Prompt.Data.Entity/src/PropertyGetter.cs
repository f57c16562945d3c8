/*
 * Untyped accessor that reads a property value from an entity instance.
 */
namespace Prompt.Data.Entity
{
    public delegate object PropertyGetter(object source);
}
