#region Imports

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes;
using Sytato.Utility;
using Sytato.RichText;
using Sytato.Utility.Windows;

#endregion

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// A single usage summary hit with its text and surrounding text
	/// </summary>
	[ObjectiveCVisible]
	public sealed class UsageSummaryHitModel : NotifyPropertyChangedImmutableBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public UsageSummaryHitModel(ReverseInterlinearReference reference, IEnumerable<RichTextElement> seqRichText, IEnumerable<RichTextElement> seqRichTextPre, IEnumerable<RichTextElement> seqRichTextPost)
		{
			m_reference = reference;
			// Every hit starts as a mark of its own. Callers raise the count when they fold
			// similar marks into this one.
			SimilarMarkCount = 1;
			// The sequences are copied into lists at construction, so later changes to the
			// caller's sequences do not reach this hit. A null sequence throws here.
			m_collRichText     = seqRichText    .ToList().AsReadOnly();
			m_collRichTextPre  = seqRichTextPre .ToList().AsReadOnly();
			m_collRichTextPost = seqRichTextPost.ToList().AsReadOnly();
		}

		/// <summary>
		/// Get the reference
		/// </summary>
		public ReverseInterlinearReference Reference { get { return m_reference; } }

		/// <summary>
		/// Gets the text
		/// </summary>
		public ReadOnlyCollection<RichTextElement> Text { get { return m_collRichText; } }

		/// <summary>
		/// Gets the pre-text
		/// </summary>
		public ReadOnlyCollection<RichTextElement> PreText { get { return m_collRichTextPre; } }

		/// <summary>
		/// Gets the post-text
		/// </summary>
		public ReadOnlyCollection<RichTextElement> PostText { get { return m_collRichTextPost; } }

		/// <summary>
		/// Gets the count of similar marks
		/// </summary>
		public int SimilarMarkCount
		{
			get { return m_similarMarkCount; }
			// This is the only mutable member. The setter stores the value without raising a
			// change notification.
			set { m_similarMarkCount = value; }
		}

		#region Member variables

		private readonly ReverseInterlinearReference m_reference;
		private readonly ReadOnlyCollection<RichTextElement> m_collRichText;
		private readonly ReadOnlyCollection<RichTextElement> m_collRichTextPre;
		private readonly ReadOnlyCollection<RichTextElement> m_collRichTextPost;
		private int m_similarMarkCount;

		#endregion
	}
}
