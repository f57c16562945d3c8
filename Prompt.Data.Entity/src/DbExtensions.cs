/*
 * Extension methods that add named, typed parameters to a DbCommand. Each Add*Parameter throws
 * ArgumentNullException if the command is null or the name is null, empty or whitespace. It may
 * then reshape the value before calling the DbType-taking AddParameter, which creates the
 * parameter from the command, turns null into DBNull.Value and appends it. Nullable overloads pass
 * null through, so it reaches the database as SQL NULL. The reshaping works like this: the
 * DateTime overloads send out-of-range dates as NULL, the double overloads replace NaN and
 * infinities with 0, and the string overloads that take a length cut off extra characters.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Prompt.Data.Entity {
	public static class DbExtensions {
		//8-bit unsigned integer
		//https://docs.microsoft.com/ru-ru/sql/t-sql/data-types/int-bigint-smallint-and-tinyint-transact-sql
		public static void AddByteParameter(this DbCommand command, string name, byte value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			// A whitespace-only name such as " " is also rejected with ArgumentNullException, not
			// ArgumentException.
			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Byte);
		}

		/// <summary>
		/// A null byte? is sent as DBNull.Value by AddParameter; any other value is sent exactly as
		/// in the non-nullable overload.
		/// </summary>
		public static void AddByteParameter(this DbCommand command, string name, byte? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Byte);
		}

		//8-bit signed integer
		public static void AddSByteParameter(this DbCommand command, string name, sbyte value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.SByte);
		}

		public static void AddSByteParameter(this DbCommand command, string name, sbyte? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.SByte);
		}

		/// <summary>
		/// Creates parameter of type Binary
		/// </summary>
		public static void AddBinaryParameter(this DbCommand command, string name, byte[] value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Binary);

		}

		/// <summary>
		/// Tagged DbType.Date with no range check, unlike AddDateTimeParameter, so
		/// DateTime.MinValue is passed on as a value.
		/// </summary>
		public static void AddDateParameter(this DbCommand command, string name, DateTime value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Date);
		}

		/// <summary>
		/// Only null becomes NULL here; every non-null date, however early, is sent unchanged.
		/// </summary>
		public static void AddDateParameter(this DbCommand command, string name, DateTime? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Date);
		}

		public static void AddGuidParameter(this DbCommand command, string name, Guid value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			// Guids are boxed and tagged DbType.Guid; the nullable overload differs only in
			// sending null as NULL.
			command.AddParameter(name, value, DbType.Guid);
		}

		public static void AddGuidParameter(this DbCommand command, string name, Guid? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Guid);
		}

		/// <summary>
		/// The offset travels with the value under DbType.DateTimeOffset, and no range check is
		/// made.
		/// </summary>
		public static void AddDateTimeOffsetParameter(this DbCommand command, string name, DateTimeOffset value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.DateTimeOffset);
		}

		public static void AddDateTimeOffsetParameter(this DbCommand command, string name, DateTimeOffset? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.DateTimeOffset);
		}

		/// <summary>
		/// https://stackoverflow.com/questions/4644954/why-is-value-was-either-too-large-or-too-small-for-a-datetime-thrown
		/// </summary>
		public static void AddDateTimeParameter(this DbCommand command, string name, DateTime value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			// Any value on or before 1 Jan 1753, the first day SQL Server's datetime holds,
			// including DateTime.MinValue from an unset field, is sent as NULL instead of the date.
			if (value <= new DateTime(1753, 1, 1)) {
				// DBNull.Value is passed directly because a DateTime cannot be null; the DbType
				// stays DateTime.
				command.AddParameter(name, DBNull.Value, DbType.DateTime);
				return;
			}

			// Only the lower bound is checked in this overload, so a value near DateTime.MaxValue
			// is passed on unchanged, unlike in the nullable overload.
			command.AddParameter(name, value, DbType.DateTime);
		}

		public static void AddDateTimeParameter(this DbCommand command, string name, DateTime? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			// Out-of-range values are nulled at both ends: on or before the 1753 lower bound, and
			// at or after the .997 millisecond step of the last second of year 9999. For example,
			// DateTime.MinValue and DateTime.MaxValue both become null here.
			if (value.HasValue && ((value.Value <= new DateTime(1753, 1, 1)) || (value.Value >= new DateTime(9999, 12, 31, 23, 59, 59, 997)))) {
				value = null;
			}

			if (value.HasValue && value.Value <= DateTime.MinValue) {
				command.AddParameter(name, DBNull.Value, DbType.DateTime);
				return;
			}

			// A null value, whether passed in or set above, is turned into DBNull.Value by
			// AddParameter.
			command.AddParameter(name, value, DbType.DateTime);
		}

		public static void AddStringParameter(this DbCommand command, string name, string value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			// A null string becomes DBNull.Value, while an empty string is sent as an empty value
			// and not as NULL.
			command.AddParameter(name, value, DbType.String);
		}

		public static void AddStringParameter(this DbCommand command, string name, object value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			//null empty or DbNull.Value
			command.AddParameter(name, value is DBNull ? null : value, DbType.String);
		}

		public static void AddStringParameter(this DbCommand command, string name, string value, int maxLength) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			//truncate value if it's longer than command accepts
			if ((value != null) && (value.Length > maxLength)) {
				// For example, "abcdef" with maxLength 4 becomes "abcd". A maxLength of 0 sends an
				// empty string. A negative maxLength makes Substring throw
				// ArgumentOutOfRangeException for any non-null string.
				value = value.Substring(0, maxLength);
			}

			//add parameter
			command.AddParameter(name, value, DbType.String);
		}

		public static void AddStringParameter(this DbCommand command, string name, object value, int maxLength) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			//parse value
			// null and DBNull stay null, which AddParameter sends as SQL NULL.
			string parsedValue = null;
			if ((value != null) && (value != DBNull.Value)) {
				// Other objects go through ToString and are trimmed before truncation. For
				// example, "  ab  " with maxLength 1 gives "a" rather than a space.
				// Whitespace-only input becomes an empty string, not NULL.
				parsedValue = value.ToString().Trim();
			}

			//truncate value if it's longer than command accepts
			if ((parsedValue != null) && (parsedValue.Length > maxLength)) {
				parsedValue = parsedValue.Substring(0, maxLength);
			}

			//add parameter
			command.AddParameter(name, parsedValue, DbType.String);
		}

		/// <summary>
		/// The Int16 through UInt64 overloads only tag the value with its DbType, with no range
		/// checks or conversions; the nullable versions rely on AddParameter to send NULL.
		/// </summary>
		public static void AddInt16Parameter(this DbCommand command, string name, short value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Int16);
		}

		public static void AddInt16Parameter(this DbCommand command, string name, short? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Int16);
		}

		public static void AddInt32Parameter(this DbCommand command, string name, int value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Int32);
		}

		public static void AddInt32Parameter(this DbCommand command, string name, int? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Int32);
		}

		public static void AddInt64Parameter(this DbCommand command, string name, long value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Int64);
		}

		public static void AddInt64Parameter(this DbCommand command, string name, long? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Int64);
		}

		public static void AddUInt16Parameter(this DbCommand command, string name, ushort value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.UInt16);
		}

		public static void AddUInt16Parameter(this DbCommand command, string name, ushort? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.UInt16);
		}

		public static void AddUInt32Parameter(this DbCommand command, string name, uint value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.UInt32);
		}

		public static void AddUInt32Parameter(this DbCommand command, string name, uint? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.UInt32);
		}

		public static void AddUInt64Parameter(this DbCommand command, string name, ulong value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.UInt64);
		}

		public static void AddUInt64Parameter(this DbCommand command, string name, ulong? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.UInt64);
		}

		/// <summary>
		/// The value is tagged DbType.Boolean; how true and false are stored is left to the
		/// provider.
		/// </summary>
		public static void AddBooleanParameter(this DbCommand command, string name, bool value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Boolean);
		}

		public static void AddBooleanParameter(this DbCommand command, string name, bool? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Boolean);
		}

		/// <summary>
		/// Unlike the double overloads, a float NaN or infinity is not replaced and goes to the
		/// provider unchanged.
		/// </summary>
		public static void AddFloatParameter(this DbCommand command, string name, float value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Single);
		}

		public static void AddFloatParameter(this DbCommand command, string name, float? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Single);
		}

		public static void AddDoubleParameter(this DbCommand command, string name, double value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			// NaN and both infinities are replaced by 0 before sending; for example, 1.0 / 0.0 is
			// positive infinity and is sent as 0.
			if (double.IsNaN(value) || double.IsInfinity(value) || double.IsPositiveInfinity(value) || double.IsNegativeInfinity(value)) {
				value = 0;
			}

			command.AddParameter(name, value, DbType.Double);
		}

		public static void AddDoubleParameter(this DbCommand command, string name, double? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			// GetValueOrDefault gives 0 for null, which passes every check, so null stays null and
			// goes out as DBNull.Value. A NaN or infinity becomes 0, not NULL.
			if (double.IsNaN(value.GetValueOrDefault()) || double.IsInfinity(value.GetValueOrDefault()) || double.IsPositiveInfinity(value.GetValueOrDefault()) || double.IsNegativeInfinity(value.GetValueOrDefault())) {
				value = 0;
			}

			command.AddParameter(name, value, DbType.Double);
		}

		/// <summary>
		/// Precision and scale are left unset on the parameter; only the DbType is given.
		/// </summary>
		public static void AddDecimalParameter(this DbCommand command, string name, decimal value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Decimal);
		}

		public static void AddDecimalParameter(this DbCommand command, string name, decimal? value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			command.AddParameter(name, value, DbType.Decimal);
		}

		/// <summary>
		/// This untyped variant never assigns DbType, so the parameter keeps whatever type the
		/// provider derives from the value.
		/// </summary>
		public static void AddParameter(this DbCommand command, string name, object value) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			// The parameter is created by the command itself, so it has the provider's own
			// parameter type.
			DbParameter parameter = command.CreateParameter();

			// allow null to ADO NET standard
			if (value == null) {
				// Converting null here lets every caller pass C# null and still get SQL NULL.
				value = DBNull.Value;
			}

			parameter.ParameterName = name;
			parameter.Value = value;

			command.Parameters.Add(parameter);
		}


		public static void AddParameter(this DbCommand command, string name, object value, DbType dbType) {
			if (command == null) {
				throw new ArgumentNullException(nameof(command));
			}

			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentNullException(nameof(name));
			}

			DbParameter parameter = command.CreateParameter();

			// allow null to ADO NET standard
			if (value == null) {
				value = DBNull.Value;
			}

			parameter.ParameterName = name;
			// Every typed Add*Parameter method above ends in this method, so the DbType set here
			// is the one each of them chooses.
			parameter.DbType = dbType;
			parameter.Value = value;

			command.Parameters.Add(parameter);
		}
	}
}
