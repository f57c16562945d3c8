using System;
using System.Globalization;

namespace Prompt.Framework.Converter
{
    /// <summary>
    /// 表示将数据库读出的值转换为目标类型的扩展方法。
    /// </summary>
    public static class ObjectConverter
    {
        /// <summary>
        /// A null value cast to a non-nullable value type T throws a NullReferenceException.
        /// </summary>
        public static T ConvertTo<T>(this object value)
        {
            return (T)value.ConvertTo(typeof(T));
        }

        /// <summary>
        /// 值已是目标类型时原样返回；枚举按名称或数值转换；其余按固定区域性调用 Convert.ChangeType。
        /// </summary>
        public static object ConvertTo(this object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            // An int? target is treated as int, so a long 5 becomes the int 5.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) return value is string name ? Enum.Parse(type, name) : Enum.ToObject(type, value);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
