// Stand-in for the maker's data types library (Sytato.DataTypes): a reference to an article of a dictionary resource
// (the resource and the saved position of the article). Only what the guide sections (011) use.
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
		/// The reference to the article at the saved position in the resource.
		/// </summary>
		public DictionaryReference CreateReference(string resourceId, string resourcePosition)
		{
			return new DictionaryReference(this, resourceId, resourcePosition);
		}
	}

	/// <summary>
	/// An article of a dictionary resource, named by the resource and the saved position of the article.
	/// </summary>
	public class DictionaryReference : DataTypeReference
	{
		internal DictionaryReference(DictionaryDataType dataType, string resourceId, string resourcePosition)
			: base(dataType)
		{
			ResourceId = resourceId ?? throw new ArgumentNullException(nameof(resourceId));
			ResourcePosition = resourcePosition ?? throw new ArgumentNullException(nameof(resourcePosition));
		}

		/// <summary>
		/// The id of the dictionary resource.
		/// </summary>
		public string ResourceId { get; }

		/// <summary>
		/// The position of the article in the resource, as saved (the resource loads it back).
		/// </summary>
		public string ResourcePosition { get; }

		public override bool Equals(DataTypeReference other)
		{
			return other is DictionaryReference reference && reference.DataType == DataType && reference.ResourceId == ResourceId &&
				reference.ResourcePosition == ResourcePosition;
		}

		public override int GetHashCode()
		{
			return StringComparer.Ordinal.GetHashCode(ResourceId) ^ StringComparer.Ordinal.GetHashCode(ResourcePosition);
		}

		protected override int CompareToCore(DataTypeReference other)
		{
			var reference = (DictionaryReference) other;
			int nCompare = string.CompareOrdinal(ResourceId, reference.ResourceId);
			return nCompare != 0 ? nCompare : string.CompareOrdinal(ResourcePosition, reference.ResourcePosition);
		}

		protected internal override string Render(DataTypeRenderStyle style, DataTypeReference previous)
		{
			return ResourceId + ":" + ResourcePosition;
		}
	}
}
