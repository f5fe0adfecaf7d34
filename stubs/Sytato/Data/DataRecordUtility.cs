// Stand-in for the maker's data library: typed reads from data records (DBNull gives default, SQLite's Int64 is converted).
using System;
using System.Data;
using System.Globalization;

namespace Sytato.Utility.Data
{
	/// <summary>
	/// Typed reads from data records.
	/// </summary>
	public static partial class DataRecordUtility
	{
		/// <summary>
		/// Reads the column at the ordinal as T; DBNull gives default(T).
		/// </summary>
		public static T GetValue<T>(this IDataRecord record, int ordinal)
		{
			return ConvertValue<T>(record.GetValue(ordinal));
		}

		/// <summary>
		/// Reads columns 0 to 3.
		/// </summary>
		public static void GetValues<T1, T2, T3, T4>(this IDataRecord record, out T1 value1, out T2 value2, out T3 value3, out T4 value4)
		{
			value1 = record.GetValue<T1>(0);
			value2 = record.GetValue<T2>(1);
			value3 = record.GetValue<T3>(2);
			value4 = record.GetValue<T4>(3);
		}

		/// <summary>
		/// Reads columns 0 to 4.
		/// </summary>
		public static void GetValues<T1, T2, T3, T4, T5>(this IDataRecord record, out T1 value1, out T2 value2, out T3 value3, out T4 value4, out T5 value5)
		{
			record.GetValues(out value1, out value2, out value3, out value4);
			value5 = record.GetValue<T5>(4);
		}

		/// <summary>
		/// Converts a database value to T: null or DBNull gives default(T); other values are converted to T's underlying type.
		/// </summary>
		public static T ConvertValue<T>(object value)
		{
			if (value == null || value is DBNull)
				return default(T);
			if (value is T)
				return (T) value;

			Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (type == typeof(Guid))
				return (T) (object) (value is byte[] bytes ? new Guid(bytes) : new Guid(Convert.ToString(value, CultureInfo.InvariantCulture)));
			if (type.IsEnum)
				return (T) Enum.ToObject(type, value);
			return (T) Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
