/*
 * Lazily creates and caches one instance per closed type T through the first parameterless
 * constructor found, public or not, so a type with only a private constructor can still be built.
 */
namespace Prompt.Data.Entity
{
    using System.Linq;
    using System.Reflection;

    internal static class Singleton<T>
    {
        static T m_instance;

        public static T Instance
        {
            get
            {
                // If T has no parameterless constructor, the field stays default and every read
                // retries creation.
                if (m_instance == null)
                {
                    TryCreateInstance(out m_instance);
                }
                return m_instance;
            }
            set { m_instance = value; }
        }

        static bool TryCreateInstance(out T instance)
        {
            var ctor = typeof(T).GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(x => x.GetParameters().Length == 0);

            if (ctor != null)
            {
                instance = (T)ctor.Invoke(null);
                return true;
            }

            instance = default(T);
            return false;
        }
    }
}
