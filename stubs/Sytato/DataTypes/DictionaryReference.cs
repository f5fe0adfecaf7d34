// Stand-in for the maker's data types library (Sytato.DataTypes): a reference to an article of a dictionary resource
// by its headword. Only what the guide sections (011) use.
using System;

namespace Sytato.DataTypes
{
	/// <summary>
	/// The data type of references to dictionary articles.
	/// </summary>
	public class DictionaryDataType : DataType
	{
		public DictionaryDataType(string name)
			: base(name)
		{
		}

		/// <summary>
		/// The reference to the article of the headword in the resource.
		/// </summary>
		public DictionaryReference CreateReference(string resourceId, string headword)
		{
			return new DictionaryReference(this, resourceId, headword);
		}
	}

	/// <summary>
	/// An article of a dictionary resource, named by its headword.
	/// </summary>
	public class DictionaryReference : DataTypeReference
	{
		internal DictionaryReference(DictionaryDataType dataType, string resourceId, string headword)
			: base(dataType)
		{
			ResourceId = resourceId ?? throw new ArgumentNullException(nameof(resourceId));
			Headword = headword ?? throw new ArgumentNullException(nameof(headword));
		}

		/// <summary>
		/// The id of the dictionary resource.
		/// </summary>
		public string ResourceId { get; }

		public string Headword { get; }

		public override bool Equals(DataTypeReference other)
		{
			return other is DictionaryReference reference && reference.DataType == DataType && reference.ResourceId == ResourceId &&
				string.Equals(reference.Headword, Headword, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return StringComparer.Ordinal.GetHashCode(ResourceId) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(Headword);
		}

		protected override int CompareToCore(DataTypeReference other)
		{
			var reference = (DictionaryReference) other;
			int nCompare = string.CompareOrdinal(ResourceId, reference.ResourceId);
			return nCompare != 0 ? nCompare : string.Compare(Headword, reference.Headword, StringComparison.OrdinalIgnoreCase);
		}

		protected internal override string Render(DataTypeRenderStyle style, DataTypeReference previous)
		{
			return Headword;
		}
	}
}
