/*
 * Describes one mapped property of an entity. It holds the PropertyInfo, a column length and a
 * primary-key flag, and reads and writes values through the getter and setter delegates it is
 * given rather than through PropertyInfo. It is built only inside this assembly; outside code
 * reads it.
 */
using System.Reflection;

namespace Prompt.Data.Entity
{
    public class MemberConfiguration
    {
        private readonly PropertyGetter propertyGetter;
        private readonly PropertySetter propertySetter;
        private readonly PropertyInfo propertyInfo;
        private readonly int length;
        private readonly string name;
        private readonly bool primary;

        /// <summary>
        /// propertyInfo must not be null, because its Name is read here. length defaults to 0 and
        /// isPrimaryKey to false when they are left out.
        /// </summary>
        internal MemberConfiguration(PropertyGetter propertyGetter,
            PropertySetter propertySetter, PropertyInfo propertyInfo, int length = 0, bool isPrimaryKey = false)
        {
            this.propertyGetter = propertyGetter;
            this.propertySetter = propertySetter;
            this.propertyInfo = propertyInfo;
            this.length = length;
            this.name = propertyInfo.Name;
            this.primary = isPrimaryKey;
        }

        public string Name
        {
            get { return this.name; }
        }

        public bool Primary
        {
            get { return this.primary; }
        }

        public PropertyInfo PropertyInfo
        {
            get { return this.propertyInfo; }
        }

        /// <summary>
        /// Passes obj straight to the getter delegate, so what happens with a null or wrong-typed
        /// obj depends on that delegate.
        /// </summary>
        public object GetValue(object obj)
        {
            return this.propertyGetter.Invoke(obj);
        }

        public void SetValue(object obj, object value)
        {
            this.propertySetter.Invoke(obj, value);
        }

        public int Length { get { return this.length; } }
    }
}
