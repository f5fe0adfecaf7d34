// Stand-in for the maker's data types library (Sytato.DataTypes): references that are plain strings (word numbers,
// tags) of a named data type. Only what the guide sections (011) use.
using System;

namespace Sytato.DataTypes
{
	/// <summary>
	/// A data type whose references are strings.
	/// </summary>
	public class StringDataType : DataType
	{
		public StringDataType(string name)
			: base(name)
		{
		}

		/// <summary>
		/// The reference of the string.
		/// </summary>
		public StringReference CreateReference(string value)
		{
			return new StringReference(this, value);
		}
	}

	/// <summary>
	/// A reference that is a string of a string data type; compared ordinally.
	/// </summary>
	public class StringReference : DataTypeReference
	{
		public StringReference(StringDataType dataType, string value)
			: base(dataType)
		{
			Value = value ?? throw new ArgumentNullException(nameof(value));
		}

		public string Value { get; }

		public override bool Equals(DataTypeReference other)
		{
			return other is StringReference reference && reference.DataType == DataType && reference.Value == Value;
		}

		public override int GetHashCode()
		{
			return StringComparer.Ordinal.GetHashCode(Value) ^ DataType.GetHashCode();
		}

		protected override int CompareToCore(DataTypeReference other)
		{
			return string.CompareOrdinal(Value, ((StringReference) other).Value);
		}

		protected internal override string Render(DataTypeRenderStyle style, DataTypeReference previous)
		{
			return Value;
		}
	}
}
