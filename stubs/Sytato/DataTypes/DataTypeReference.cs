// Stand-in for the maker's data types library (Sytato.DataTypes): a reference into a data type (a Bible reference, a
// lemma, a morphology...). Only what the guide sections (011) use.
using System;
using System.Collections.Generic;
using System.Linq;
using Sytato.Globalization;
using Sytato.RichText;

namespace Sytato.DataTypes
{
	/// <summary>
	/// A reference of a data type. References are values: equal references compare equal.
	/// </summary>
	public abstract class DataTypeReference : IEquatable<DataTypeReference>, IComparable<DataTypeReference>, IComparable
	{
		protected DataTypeReference(DataType dataType)
		{
			m_dataType = dataType ?? throw new ArgumentNullException(nameof(dataType));
		}

		/// <summary>
		/// The data type of the reference.
		/// </summary>
		public DataType DataType => m_dataType;

		/// <summary>
		/// True if the reference can be converted to the data type.
		/// </summary>
		public bool CanConvertTo(DataType dataType)
		{
			return dataType != null && m_dataType.CanConvertReferencesTo(dataType);
		}

		/// <summary>
		/// The references of the other data type that this one stands for (itself for its own type); empty when it
		/// can't be converted.
		/// </summary>
		public IEnumerable<DataTypeReference> ConvertTo(DataType dataType)
		{
			if (dataType == m_dataType)
				return new[] { this };
			return CanConvertTo(dataType) ? ConvertToCore(dataType) : Enumerable.Empty<DataTypeReference>();
		}

		/// <summary>
		/// True if the references share any part (references of different types never do).
		/// </summary>
		public bool Intersects(DataTypeReference other)
		{
			return other != null && other.m_dataType == m_dataType && IntersectsCore(other);
		}

		/// <summary>
		/// How this reference lies against the other (of the same data type), as ranges.
		/// </summary>
		public DataTypeReferenceRangeComparison CompareToRange(DataTypeReference other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));
			if (other.m_dataType != m_dataType)
				throw new ArgumentException("The references are of different data types.", nameof(other));
			return CompareToRangeCore(other);
		}

		/// <summary>
		/// The reference as text in the current culture.
		/// </summary>
		public string RenderCurrentCulture(DataTypeRenderStyle style)
		{
			return Render(style, null);
		}

		/// <summary>
		/// The reference as text in the current culture, shortened after the previous reference (null for none) where
		/// they share a part.
		/// </summary>
		public string RenderCurrentCulture(DataTypeRenderStyle style, DataTypeReference previous)
		{
			return Render(style, previous);
		}

		/// <summary>
		/// The reference as rich text (a link to it) in the current culture.
		/// </summary>
		public IEnumerable<RichTextElement> RenderRichTextCurrentCulture(DataTypeRenderStyle style)
		{
			return RenderRichTextCurrentCulture(style, null);
		}

		/// <summary>
		/// The reference as rich text (a link to it) in the current culture, shortened after the previous reference
		/// where they share a part.
		/// </summary>
		public IEnumerable<RichTextElement> RenderRichTextCurrentCulture(DataTypeRenderStyle style, DataTypeReference previous)
		{
			return m_dataType.CurrentCultureFormatInfo.RenderRichTextReferences(new[] { this }, style, previous);
		}

		public abstract bool Equals(DataTypeReference other);

		public override bool Equals(object obj)
		{
			return Equals(obj as DataTypeReference);
		}

		public abstract override int GetHashCode();

		/// <summary>
		/// Orders references of one data type; references of different types are ordered by the type's name.
		/// </summary>
		public int CompareTo(DataTypeReference other)
		{
			if (other == null)
				return 1;
			if (other.m_dataType != m_dataType)
				return string.CompareOrdinal(m_dataType.Name, other.m_dataType.Name);
			return CompareToCore(other);
		}

		int IComparable.CompareTo(object obj)
		{
			return CompareTo(obj as DataTypeReference);
		}

		public override string ToString()
		{
			return Render(DataTypeRenderStyle.Full, null);
		}

		public static bool operator ==(DataTypeReference left, DataTypeReference right) => ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
		public static bool operator !=(DataTypeReference left, DataTypeReference right) => !(left == right);
		public static bool operator <(DataTypeReference left, DataTypeReference right) => Compare(left, right) < 0;
		public static bool operator <=(DataTypeReference left, DataTypeReference right) => Compare(left, right) <= 0;
		public static bool operator >(DataTypeReference left, DataTypeReference right) => Compare(left, right) > 0;
		public static bool operator >=(DataTypeReference left, DataTypeReference right) => Compare(left, right) >= 0;

		private static int Compare(DataTypeReference left, DataTypeReference right)
		{
			if (ReferenceEquals(left, null))
				return ReferenceEquals(right, null) ? 0 : -1;
			return left.CompareTo(right);
		}

		/// <summary>
		/// Converts to another data type that <see cref="DataType.CanConvertReferencesTo"/> allows.
		/// </summary>
		protected virtual IEnumerable<DataTypeReference> ConvertToCore(DataType dataType)
		{
			return Enumerable.Empty<DataTypeReference>();
		}

		/// <summary>
		/// The one reference that covers this reference and the next (which sorts after it) when they overlap or adjoin;
		/// null when they don't. Equal references merge into one.
		/// </summary>
		protected internal virtual DataTypeReference MergeWith(DataTypeReference next)
		{
			return Equals(next) ? this : null;
		}

		/// <summary>
		/// True if the reference of the same data type shares any part with this one.
		/// </summary>
		protected virtual bool IntersectsCore(DataTypeReference other)
		{
			return Equals(other);
		}

		/// <summary>
		/// How this reference lies against the other of the same data type; by default each reference is one point.
		/// </summary>
		protected virtual DataTypeReferenceRangeComparison CompareToRangeCore(DataTypeReference other)
		{
			int nCompare = CompareToCore(other);
			return new DataTypeReferenceRangeComparison(nCompare, IntersectsCore(other));
		}

		/// <summary>
		/// Orders references of the same data type.
		/// </summary>
		protected abstract int CompareToCore(DataTypeReference other);

		/// <summary>
		/// The reference as text in the style, shortened after the previous reference (null for none) where they share
		/// a part.
		/// </summary>
		protected internal abstract string Render(DataTypeRenderStyle style, DataTypeReference previous);

		readonly DataType m_dataType;
	}

	/// <summary>
	/// How one reference lies against another, as ranges.
	/// </summary>
	public struct DataTypeReferenceRangeComparison
	{
		public DataTypeReferenceRangeComparison(int startToStart, bool intersects)
		{
			StartToStart = startToStart;
			Intersects = intersects;
		}

		/// <summary>
		/// Negative, zero or positive as this reference starts before, with or after the other.
		/// </summary>
		public int StartToStart { get; }

		/// <summary>
		/// True if the references share any part.
		/// </summary>
		public bool Intersects { get; }
	}
}
