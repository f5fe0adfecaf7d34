// Stand-in for the maker's data types library (Sytato.DataTypes.Morph): morphology data types, their parts of speech
// and fields, and morphology references (a part of speech with field values). Only what the guide sections (011)
// need: a morphology data type is described by the parts of speech and field values it is given, with no grammar of
// its own and no parsing of morphology codes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sytato.DataTypes.Morph
{
	/// <summary>
	/// Parts of speech that every morphology maps to.
	/// </summary>
	public enum GenericPartOfSpeech
	{
		Noun,
		Verb,
		Adjective,
		Adverb,
		Pronoun,
		Preposition,
		Conjuction,
	}

	/// <summary>
	/// A morphology data type: its parts of speech.
	/// </summary>
	public class MorphDataType : DataType
	{
		public MorphDataType(string name, IEnumerable<MorphPartOfSpeech> partsOfSpeech)
			: base(name)
		{
			PartsOfSpeech = partsOfSpeech.ToList().AsReadOnly();
			foreach (MorphPartOfSpeech partOfSpeech in PartsOfSpeech)
				partOfSpeech.Reference = new MorphFieldReference(this, partOfSpeech.Code, partOfSpeech.Title);
		}

		public ReadOnlyCollection<MorphPartOfSpeech> PartsOfSpeech { get; }

		/// <summary>
		/// This morphology's part of speech for the generic one; null when it has none.
		/// </summary>
		public MorphPartOfSpeech GetPartOfSpeech(GenericPartOfSpeech partOfSpeech)
		{
			return PartsOfSpeech.FirstOrDefault(x => x.GenericPartOfSpeech == partOfSpeech);
		}
	}

	/// <summary>
	/// A part of speech of a morphology.
	/// </summary>
	public class MorphPartOfSpeech
	{
		/// <param name="code">The code of the part of speech (e.g. "N").</param>
		/// <param name="title">Its name (e.g. "noun").</param>
		/// <param name="genericPartOfSpeech">The generic part of speech it is, if any.</param>
		/// <param name="similarities">Ids shared with similar parts of speech and field values of other morphologies.</param>
		public MorphPartOfSpeech(string code, string title, GenericPartOfSpeech? genericPartOfSpeech, params int[] similarities)
		{
			Code = code ?? throw new ArgumentNullException(nameof(code));
			Title = title ?? code;
			GenericPartOfSpeech = genericPartOfSpeech;
			Similarities = similarities;
		}

		public string Code { get; }

		public string Title { get; }

		public GenericPartOfSpeech? GenericPartOfSpeech { get; }

		/// <summary>
		/// The ids this part of speech shares with similar ones; null for none.
		/// </summary>
		public int[] Similarities { get; }

		/// <summary>
		/// The part of speech as a reference (set by its morphology data type).
		/// </summary>
		public MorphFieldReference Reference { get; internal set; }

		/// <summary>
		/// True if the other part of speech is this one or shares a similarity id with it.
		/// </summary>
		public bool IsSimilarToPartOfSpeech(MorphPartOfSpeech other)
		{
			return other != null && (ReferenceEquals(this, other) || (Code == other.Code && Reference?.DataType == other.Reference?.DataType) ||
				(Similarities ?? new int[0]).Intersect(other.Similarities ?? new int[0]).Any());
		}
	}

	/// <summary>
	/// A part of speech or a field value of a morphology, as a reference (e.g. "noun", "genitive").
	/// </summary>
	public class MorphFieldReference : DataTypeReference
	{
		public MorphFieldReference(MorphDataType dataType, string code, string title)
			: base(dataType)
		{
			Code = code ?? throw new ArgumentNullException(nameof(code));
			Title = title ?? code;
		}

		public string Code { get; }

		public string Title { get; }

		public override bool Equals(DataTypeReference other)
		{
			return other is MorphFieldReference reference && reference.DataType == DataType && reference.Code == Code;
		}

		public override int GetHashCode()
		{
			return StringComparer.Ordinal.GetHashCode(Code);
		}

		protected override int CompareToCore(DataTypeReference other)
		{
			return string.CompareOrdinal(Code, ((MorphFieldReference) other).Code);
		}

		/// <summary>
		/// The code in the abbreviated styles, else the title.
		/// </summary>
		protected internal override string Render(DataTypeRenderStyle style, DataTypeReference previous)
		{
			return style == DataTypeRenderStyle.Abbreviate || style == DataTypeRenderStyle.Abbreviated || style == DataTypeRenderStyle.Abbreviation ? Code : Title;
		}
	}

	/// <summary>
	/// The value of a field (case, number, tense...) in a morphology reference.
	/// </summary>
	public struct MorphFieldValue : IEquatable<MorphFieldValue>
	{
		/// <param name="name">The name of the field (e.g. "case").</param>
		/// <param name="reference">The value as a reference; null when the value has none.</param>
		/// <param name="similarities">Ids shared with similar values of other morphologies.</param>
		public MorphFieldValue(string name, MorphFieldReference reference, params int[] similarities)
		{
			Name = name;
			Reference = reference;
			Similarities = similarities;
		}

		public string Name { get; }

		public MorphFieldReference Reference { get; }

		/// <summary>
		/// The ids this value shares with similar ones; null for none.
		/// </summary>
		public int[] Similarities { get; }

		/// <summary>
		/// True if the other value is of the same field and value, or shares a similarity id with this one.
		/// </summary>
		public bool IsSimilarToField(MorphFieldValue other)
		{
			return (Name == other.Name && Reference == other.Reference) || (Similarities ?? new int[0]).Intersect(other.Similarities ?? new int[0]).Any();
		}

		public bool Equals(MorphFieldValue other)
		{
			return Name == other.Name && Reference == other.Reference;
		}

		public override bool Equals(object obj)
		{
			return obj is MorphFieldValue other && Equals(other);
		}

		public override int GetHashCode()
		{
			return (Name ?? "").GetHashCode() ^ (Reference?.GetHashCode() ?? 0);
		}
	}

	/// <summary>
	/// The morphology of a word: a part of speech and field values.
	/// </summary>
	public class MorphReference : DataTypeReference
	{
		public MorphReference(MorphDataType dataType, MorphPartOfSpeech partOfSpeech, IEnumerable<MorphFieldValue> fieldValues)
			: base(dataType)
		{
			PartOfSpeech = partOfSpeech ?? throw new ArgumentNullException(nameof(partOfSpeech));
			FieldValues = (fieldValues ?? Enumerable.Empty<MorphFieldValue>()).ToList().AsReadOnly();
		}

		public MorphPartOfSpeech PartOfSpeech { get; }

		public ReadOnlyCollection<MorphFieldValue> FieldValues { get; }

		public override bool Equals(DataTypeReference other)
		{
			return other is MorphReference reference && reference.DataType == DataType && reference.PartOfSpeech == PartOfSpeech && reference.FieldValues.SequenceEqual(FieldValues);
		}

		public override int GetHashCode()
		{
			return PartOfSpeech.Code.GetHashCode() ^ FieldValues.Count;
		}

		protected override int CompareToCore(DataTypeReference other)
		{
			return string.CompareOrdinal(Render(DataTypeRenderStyle.Abbreviated, null), other.Render(DataTypeRenderStyle.Abbreviated, null));
		}

		/// <summary>
		/// The part of speech and the field values, e.g. "noun, genitive, singular" (codes in the abbreviated styles).
		/// </summary>
		protected internal override string Render(DataTypeRenderStyle style, DataTypeReference previous)
		{
			return string.Join(", ", new[] { PartOfSpeech.Reference.Render(style, null) }
				.Concat(FieldValues.Where(x => x.Reference != null).Select(x => x.Reference.Render(style, null))));
		}
	}
}
