/*
 * Contract for code that prepares a Database when Initialize is called.
 */
namespace Prompt.Data.Entity
{
    public interface IDatabaseInitializer
    {
        void Initialize(Database database);
    }
}
