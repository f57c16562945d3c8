/*
 * Contract for turning an EntityConfiguration into a database script string.
 */
namespace Prompt.Data.Entity
{
    public interface IDatabaseScriptGenerator
    {
        string Generate(EntityConfiguration entityConfiguration);
    }
}
