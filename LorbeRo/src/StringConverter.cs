using System;

namespace Prompt
{
    public static class StringConverter
    {
        /// <summary>
        /// The type that holds values of both types: the wider of two numeric types, else string.
        /// </summary>
        public static Type FindCommonType(Type first, Type second)
        {
            if (first == second) return first;
            if (IsNumeric(first) && IsNumeric(second))
                return Type.GetTypeCode(first) > Type.GetTypeCode(second) ? first : second;
            return typeof(string);
        }

        private static bool IsNumeric(Type type)
        {
            var code = Type.GetTypeCode(type);
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }
    }
}
