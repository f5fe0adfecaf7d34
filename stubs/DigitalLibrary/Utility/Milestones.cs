// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.Utility): the milestones of a
// resource (headwords, topics, dated readings, the references its articles cover) as tests fill them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes;

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// What a milestone index marks.
	/// </summary>
	public enum ResourceMilestoneKind
	{
		Headword,
		TopicList,
		SermonIndexingField,
		DataType,
	}

	/// <summary>
	/// A marked stretch of a resource: where it is, and the headwords and references it carries (by default the
	/// references of the article it is in).
	/// </summary>
	public sealed class ResourceMilestone
	{
		public ResourceMilestone(ResourceTextRange textRange, IEnumerable<string> headwords = null, IEnumerable<DataTypeReference> references = null)
		{
			TextRange = textRange;
			Headwords = (headwords ?? Enumerable.Empty<string>()).ToList().AsReadOnly();
			References = (references ?? textRange.Start.DisplayArticle?.References ?? Enumerable.Empty<DataTypeReference>()).ToList().AsReadOnly();
		}

		/// <summary>
		/// The milestone at a position, with no headwords or references.
		/// </summary>
		public ResourceMilestone(ResourcePosition position)
			: this(position.TextRange)
		{
		}

		public Resource Resource => TextRange.Resource;

		public ResourcePosition Position => TextRange.Start;

		public ResourceTextRange TextRange { get; }

		public ReadOnlyCollection<string> Headwords { get; }

		public ReadOnlyCollection<DataTypeReference> References { get; }

		/// <summary>
		/// The range of this milestone alone.
		/// </summary>
		public Utility.ResourceMilestoneRange Range => new Utility.ResourceMilestoneRange(this, this);

		/// <summary>
		/// The milestone's position as a string that Resource.LoadPosition reads.
		/// </summary>
		public string SaveToString()
		{
			return Position.SaveToString();
		}
	}
}

namespace Sytato.DigitalLibrary.Utility
{
	/// <summary>
	/// The milestones from a first one to a last one (a key link's destination, for example).
	/// </summary>
	public sealed class ResourceMilestoneRange : IEnumerable<ResourceMilestone>
	{
		public ResourceMilestoneRange(ResourceMilestone first, ResourceMilestone last)
		{
			First = first;
			Last = last;
		}

		/// <summary>
		/// The range from one position to another, with no headwords.
		/// </summary>
		public ResourceMilestoneRange(ResourcePosition first, ResourcePosition last)
			: this(new ResourceMilestone(first), new ResourceMilestone(last))
		{
		}

		public ResourceMilestone First { get; }

		public ResourceMilestone Last { get; }

		public Resource Resource => First.Resource;

		/// <summary>
		/// The text from the first milestone to the end of the last.
		/// </summary>
		public ResourceTextRange TextRange => First.TextRange.Union(Last.TextRange);

		/// <summary>
		/// The headwords of the milestones.
		/// </summary>
		public ReadOnlyCollection<string> Headwords => this.SelectMany(m => m.Headwords).Distinct().ToList().AsReadOnly();

		/// <summary>
		/// The references of the milestones.
		/// </summary>
		public ReadOnlyCollection<DataTypeReference> References => this.SelectMany(m => m.References).Distinct().ToList().AsReadOnly();

		/// <summary>
		/// The range as a reader sees it: the title of its article, else its first reference.
		/// </summary>
		public override string ToString()
		{
			return First.Position.DisplayArticle?.Title ?? References.FirstOrDefault()?.ToString() ?? "";
		}

		public IEnumerator<ResourceMilestone> GetEnumerator()
		{
			yield return First;
			if (!ReferenceEquals(First, Last))
				yield return Last;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// The milestones of one kind in a resource.
	/// </summary>
	public sealed class ResourceMilestoneIndex
	{
		public ResourceMilestoneIndex(ResourceMilestoneKind kind, DataType dataType = null)
		{
			Kind = kind;
			DataType = dataType;
		}

		public ResourceMilestoneKind Kind { get; }

		/// <summary>
		/// The data type of the references the index holds, or null.
		/// </summary>
		public DataType DataType { get; }

		/// <summary>
		/// The milestones, in order.
		/// </summary>
		public List<ResourceMilestone> Milestones { get; } = new List<ResourceMilestone>();

		/// <summary>
		/// The milestone whose text holds the position, or null.
		/// </summary>
		public ResourceMilestone GetMilestoneAtPosition(ResourcePosition position)
		{
			return Milestones.LastOrDefault(m => m.TextRange.Start <= position && position <= m.TextRange.End);
		}

		/// <summary>
		/// The milestones in the article, or null if it has none.
		/// </summary>
		public ResourceMilestoneRange GetMilestonesInDisplayArticle(ResourceDisplayArticle article)
		{
			var list = Milestones.Where(m => m.Position.DisplayArticle == article).ToList();
			return list.Count == 0 ? null : new ResourceMilestoneRange(list[0], list[list.Count - 1]);
		}

		/// <summary>
		/// The milestones that carry the query's headword.
		/// </summary>
		public IEnumerable<ResourceMilestone> FindMilestones(ViewModels.ResourceMilestoneQuery query)
		{
			return Milestones.Where(m => m.Headwords.Contains(query.Headword, StringComparer.OrdinalIgnoreCase)).ToList();
		}
	}
}

namespace Sytato.DigitalLibrary.ViewModels
{
	/// <summary>
	/// A query of a milestone index.
	/// </summary>
	public sealed class ResourceMilestoneQuery
	{
		public string Headword { get; set; }
	}
}
