using System;
using System.Globalization;
using log4net;

namespace LorbeRo
{
    /// <summary>
    /// Logging and value conversion shared by the sync adapters.
    /// </summary>
    public static class Utils
    {
        [Obsolete("Log through a log4net logger of the class.")]
        public static void InserLog(string message, string category)
        {
            LogManager.GetLogger(category).Info(message);
        }

        public static void InserLogPharmarack(string message)
        {
            LogManager.GetLogger("Pharmarack").Info(message);
        }

        public static void InserLogTPModule(string message)
        {
            LogManager.GetLogger("TPModule").Info(message);
        }

        /// <summary>
        /// Never null: null and DBNull give "".
        /// </summary>
        public static string ToString(object value)
        {
            return value == null || value == DBNull.Value ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "1" and "true" in any case are true; anything else, empty included, is false.
        /// </summary>
        public static bool ToBoolean(object value)
        {
            var text = ToString(value).Trim();
            return text == "1" || (bool.TryParse(text, out bool result) && result);
        }

        /// <summary>
        /// An empty value is 0; a value that is not a number throws.
        /// </summary>
        public static long ToLong(object value)
        {
            var text = ToString(value).Trim();
            return text.Length == 0 ? 0 : Convert.ToInt64(text, CultureInfo.InvariantCulture);
        }

        public static double ToDouble(object value)
        {
            var text = ToString(value).Trim();
            return text.Length == 0 ? 0 : Convert.ToDouble(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Read day-first (en-GB), as the project writes its dates; ISO dates read too. A value that
        /// is not a date throws.
        /// </summary>
        public static DateTime ToDateTime(object value)
        {
            return value is DateTime date ? date : DateTime.Parse(ToString(value), CultureInfo.GetCultureInfo("en-GB"));
        }
    }
}
