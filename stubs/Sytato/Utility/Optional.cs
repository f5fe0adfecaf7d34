// Stand-in for the maker's utility library: a value that may be unset; unset differs from set to null.
using Newtonsoft.Json;
using Sytato.Utility.Json.Converters;

namespace Sytato.Utility
{
	/// <summary>
	/// A value that may or may not be set.
	/// </summary>
	[JsonConverter(typeof(OptionalJsonConverter))]
	public struct Optional<T>
	{
		public Optional(T value)
		{
			m_value = value;
			m_hasValue = true;
		}

		/// <summary>
		/// True if the value is set (perhaps to null).
		/// </summary>
		public bool HasValue => m_hasValue;

		/// <summary>
		/// The value; default when unset.
		/// </summary>
		public T Value => m_value;

		public static implicit operator Optional<T>(T value)
		{
			return new Optional<T>(value);
		}

		public override string ToString()
		{
			return m_hasValue ? (m_value?.ToString() ?? "") : "(unset)";
		}

		readonly T m_value;
		readonly bool m_hasValue;
	}
}
