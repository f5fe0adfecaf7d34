// Stand-in for the maker's data types library (Sytato.DataTypes): data types, their formatting, the registry of data
// types and helpers. Only what the guide sections (011) use; rendering and parsing are English only.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.Globalization;
using Sytato.RichText;

namespace Sytato.DataTypes
{
	/// <summary>
	/// A data type: a kind of reference (Bible, lemma, morphology, dates...). Data types are compared by identity.
	/// </summary>
	public abstract class DataType
	{
		protected DataType(string name)
		{
			Name = name ?? throw new ArgumentNullException(nameof(name));
		}

		/// <summary>
		/// The name of the data type (e.g. "Bible").
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// True if references of this type can be converted to the other type (always to itself).
		/// </summary>
		public virtual bool CanConvertReferencesTo(DataType dataType)
		{
			return dataType == this;
		}

		/// <summary>
		/// The formatting of references of this type in the culture.
		/// </summary>
		public DataTypeFormatInfo GetFormatInfo(Culture culture)
		{
			return new DataTypeFormatInfo(this, culture ?? Culture.Invariant);
		}

		/// <summary>
		/// The formatting of references of this type in the current culture.
		/// </summary>
		public DataTypeFormatInfo CurrentCultureFormatInfo => GetFormatInfo(Culture.Current);

		/// <summary>
		/// The item whose data type is this one or else the first whose data type this one converts to; default when
		/// there is none.
		/// </summary>
		public T FindBestMatch<T>(IEnumerable<T> items, Func<T, DataType> getDataType)
		{
			List<T> list = items.ToList();
			foreach (T item in list)
			{
				if (getDataType(item) == this)
					return item;
			}
			foreach (T item in list)
			{
				DataType dataType = getDataType(item);
				if (dataType != null && CanConvertReferencesTo(dataType))
					return item;
			}
			return default(T);
		}

		/// <summary>
		/// The references found in the text, with a score of how well the text parsed.
		/// </summary>
		protected internal virtual ParsedReferenceCollection ParseReferences(string text)
		{
			return new ParsedReferenceCollection(new ParsedReference[0], 0);
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// How references of a data type are written and read in a culture.
	/// </summary>
	public class DataTypeFormatInfo
	{
		internal DataTypeFormatInfo(DataType dataType, Culture culture)
		{
			DataType = dataType;
			Culture = culture;
		}

		public DataType DataType { get; }

		public Culture Culture { get; }

		/// <summary>
		/// The text written between references rendered together.
		/// </summary>
		public string MultiRenderDelimiter => "; ";

		/// <summary>
		/// The references as text, each shortened after the one before.
		/// </summary>
		public string RenderReferences(IEnumerable<DataTypeReference> references, DataTypeRenderStyle style)
		{
			var list = new List<string>();
			DataTypeReference previous = null;
			foreach (DataTypeReference reference in references)
			{
				list.Add(reference.Render(style, previous));
				previous = reference;
			}
			return string.Join(MultiRenderDelimiter, list);
		}

		/// <summary>
		/// The references as rich text: a link to each, joined by <see cref="MultiRenderDelimiter"/>.
		/// </summary>
		public IEnumerable<RichTextElement> RenderRichTextReferences(IEnumerable<DataTypeReference> references, DataTypeRenderStyle style)
		{
			return RenderRichTextReferences(references, style, null);
		}

		/// <summary>
		/// The references as rich text: a link to each, joined by <see cref="MultiRenderDelimiter"/>; the first is
		/// shortened after the previous reference (null for none).
		/// </summary>
		public IEnumerable<RichTextElement> RenderRichTextReferences(IEnumerable<DataTypeReference> references, DataTypeRenderStyle style, DataTypeReference previous)
		{
			bool bFirst = true;
			foreach (DataTypeReference reference in references)
			{
				if (!bFirst)
					yield return new RichTextRun { Text = MultiRenderDelimiter };
				bFirst = false;
				yield return new RichTextReference { Reference = reference, IsLink = true };
				yield return new RichTextRun { Text = reference.Render(style, previous) };
				yield return new RichTextEndElement();
				previous = reference;
			}
		}

		/// <summary>
		/// The references found in the text; <see cref="ParsedReferenceCollection.Score"/> is 100 when all of the text
		/// was read as references, 0 when none was.
		/// </summary>
		public ParsedReferenceCollection ParseReferences(string text)
		{
			return DataType.ParseReferences(text ?? "");
		}
	}

	/// <summary>
	/// A reference found in text.
	/// </summary>
	public sealed class ParsedReference
	{
		public ParsedReference(DataTypeReference reference)
		{
			Reference = reference;
		}

		public DataTypeReference Reference { get; }
	}

	/// <summary>
	/// The references found in a text, in order, and how well the text parsed (0 to 100).
	/// </summary>
	public sealed class ParsedReferenceCollection : ReadOnlyCollection<ParsedReference>
	{
		public ParsedReferenceCollection(IList<ParsedReference> references, int score)
			: base(references)
		{
			Score = score;
		}

		/// <summary>
		/// The share of the text (0 to 100) that was read as references.
		/// </summary>
		public int Score { get; }
	}

	/// <summary>
	/// How a reference is written. The styles come down to a full form ("Genesis 1:1"), an abbreviated form
	/// ("Gen 1:1") and the verse number alone.
	/// </summary>
	public enum DataTypeRenderStyle
	{
		Full,
		Long,
		Detailed,
		Label,
		Literary,
		NamesOnly,
		ResourceNameOnly,
		Abbreviate,
		Abbreviated,
		AbbreviatedBook,
		Abbreviation,
		FullAbbr,
		Short,
		ShortAbbreviation,
		ShortName,
		VerseNumberOnly,
	}

	/// <summary>
	/// The data types that every part knows.
	/// </summary>
	public static class CommonDataTypes
	{
		/// <summary>
		/// The Bible in the English versification.
		/// </summary>
		public static BibleDataType Bible { get; } = new BibleDataType("Bible");

		/// <summary>
		/// The articles of the Bible knowledgebase (people, places, things).
		/// </summary>
		public static BibleKnowledgebaseDataType BibleKnowledgebase { get; } = new BibleKnowledgebaseDataType();

		/// <summary>
		/// Days of the year.
		/// </summary>
		public static YearMonthDayDataType YearMonthDay { get; } = new YearMonthDayDataType();
	}

	/// <summary>
	/// The registry of data types by name.
	/// </summary>
	public sealed class DataTypeManager
	{
		/// <summary>
		/// The registry; holds the common data types until others are registered.
		/// </summary>
		public static DataTypeManager Instance { get; } = new DataTypeManager();

		private DataTypeManager()
		{
			m_dictDataTypes = new Dictionary<string, DataType>();
			DataTypes = new ReadOnlyDictionary<string, DataType>(m_dictDataTypes);
			Register(CommonDataTypes.Bible);
			Register(CommonDataTypes.BibleKnowledgebase);
			Register(CommonDataTypes.YearMonthDay);
		}

		/// <summary>
		/// The data types by name.
		/// </summary>
		public ReadOnlyDictionary<string, DataType> DataTypes { get; }

		/// <summary>
		/// Adds a data type (replacing one of the same name).
		/// </summary>
		public void Register(DataType dataType)
		{
			lock (m_dictDataTypes)
				m_dictDataTypes[dataType.Name] = dataType;
		}

		readonly Dictionary<string, DataType> m_dictDataTypes;
	}

	/// <summary>
	/// Helpers for references of any data type.
	/// </summary>
	public static class DataTypeUtility
	{
		/// <summary>
		/// The references of the data type that the reference stands for.
		/// </summary>
		public static IEnumerable<DataTypeReference> ConvertTo(DataTypeReference reference, DataType dataType)
		{
			return reference.ConvertTo(dataType);
		}

		/// <summary>
		/// True if the references intersect once the second is converted to the type of the first (or the first to the
		/// type of the second).
		/// </summary>
		public static bool IntersectsWithConversion(this DataTypeReference reference, DataTypeReference other)
		{
			if (reference == null || other == null)
				return false;
			if (reference.DataType == other.DataType)
				return reference.Intersects(other);
			if (other.CanConvertTo(reference.DataType))
				return other.ConvertTo(reference.DataType).Any(reference.Intersects);
			if (reference.CanConvertTo(other.DataType))
				return reference.ConvertTo(other.DataType).Any(other.Intersects);
			return false;
		}

		/// <summary>
		/// True if any of the references intersects the reference (with conversion).
		/// </summary>
		public static bool HasIntersectingReference(this IEnumerable<DataTypeReference> references, DataTypeReference reference)
		{
			return references.Any(x => x.IntersectsWithConversion(reference));
		}

		/// <summary>
		/// The references converted to the data type; those that can't be converted are left out.
		/// </summary>
		public static IEnumerable<DataTypeReference> ConvertToOrOmit(this IEnumerable<DataTypeReference> references, DataType dataType)
		{
			return references.Where(x => x.CanConvertTo(dataType)).SelectMany(x => x.ConvertTo(dataType));
		}

		/// <summary>
		/// The references, sorted, with those that overlap or adjoin (e.g. consecutive verses) joined into one and
		/// duplicates dropped.
		/// </summary>
		public static IEnumerable<DataTypeReference> Merge(this IEnumerable<DataTypeReference> references)
		{
			DataTypeReference pending = null;
			foreach (DataTypeReference reference in Sort(references))
			{
				DataTypeReference merged = pending?.MergeWith(reference);
				if (merged != null)
				{
					pending = merged;
					continue;
				}
				if (pending != null)
					yield return pending;
				pending = reference;
			}
			if (pending != null)
				yield return pending;
		}

		/// <summary>
		/// The reference as text in the current culture.
		/// </summary>
		public static string RenderCurrentCulture(DataTypeReference reference, DataTypeRenderStyle style)
		{
			return reference.RenderCurrentCulture(style);
		}

		/// <summary>
		/// The reference as rich text in the current culture.
		/// </summary>
		public static IEnumerable<RichTextElement> RenderRichTextCurrentCulture(DataTypeReference reference, DataTypeRenderStyle style)
		{
			return reference.RenderRichTextCurrentCulture(style);
		}

		/// <summary>
		/// The references in order.
		/// </summary>
		public static ReadOnlyCollection<DataTypeReference> Sort(this IEnumerable<DataTypeReference> references)
		{
			List<DataTypeReference> list = references.ToList();
			list.Sort();
			return list.AsReadOnly();
		}
	}
}
