/*
 * Keeps one lazily created, replaceable instance per type argument, built on first read through
 * reflection with a parameterless constructor, public or not.
 */
using System.Linq;
using System.Reflection;

namespace Prompt.Data.Entity
{
    internal static class Singleton<T>
    {
        private static T m_instance;

        public static T Instance
        {
            get
            {
                // A failed creation leaves the field null, so each later read tries again; for a
                // non-nullable value type this check is never true and default is returned.
                if (m_instance == null)
                {
                    TryCreateInstance(out m_instance);
                }

                return m_instance;
            }
            set
            {
                m_instance = value;
            }
        }

        private static bool TryCreateInstance(out T instance)
        {
            var ctor = typeof(T).GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(x => x.GetParameters().Length == 0);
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
