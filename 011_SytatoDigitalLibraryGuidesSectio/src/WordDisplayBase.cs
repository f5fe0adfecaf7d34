/*
 * Holds the view model for one displayed word. Its text, language, position, transliteration and
 * content unit are fixed by the constructor, and its selection, expansion and notes state are
 * raised through DataModel change notification. Setters call VerifyAccess before changing
 * anything, and a notes change or the end of an edit sets NeedsSaving until Save clears it. Save
 * writes a "word" element keyed by Tag, and ReadWordSettings turns a parent of such elements back
 * into VerseWordSavedSettings keyed by tag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using System.Xml.Linq;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Sytato.Utility.With;
using Sytato.Utility.Windows;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisibleAttribute]
	public class WordDisplayBase : DataModel
	{
		public static readonly string IsSelectedProperty = ExpressionUtility.GetPropertyName((WordDisplayBase x) => x.IsSelected);
		public static readonly string IsExpandedProperty = ExpressionUtility.GetPropertyName((WordDisplayBase x) => x.IsExpanded);
		public static readonly string NeedsSavingProperty = ExpressionUtility.GetPropertyName((WordDisplayBase x) => x.NeedsSaving);
		public static readonly string NotesProperty = ExpressionUtility.GetPropertyName((WordDisplayBase x) => x.Notes);
		public static readonly string NotesFocusedProperty = ExpressionUtility.GetPropertyName((WordDisplaySingle x) => x.NotesFocused);

		internal WordDisplayBase(string strText, LanguageName language, ResourcePosition resourcePosition,
			ReverseInterlinearReference reverseInterlinearReference,
			ReadOnlyCollection<RichTextElement> collTransliteration,
			RichTextContentUnitOld contentUnit, bool bIsExpanded,
			IEnumerable<RichTextElement> seqNotes)
		{
			m_strText = strText;
			m_language = language;
			m_resourcePosition = resourcePosition;
			m_reverseInterlinearReference = reverseInterlinearReference;
			m_collTransliteration = collTransliteration;
			m_contentUnit = contentUnit;
			m_bIsSelected = false;
			m_bIsExpanded = bIsExpanded;
			m_seqNotes = seqNotes;
		}

		public string Text
		{
			get { return m_strText; }
		}

		public LanguageName Language
		{
			get { return m_language; }
		}

		public ResourcePosition ResourcePosition
		{
			get { return m_resourcePosition; }
		}

		public ReverseInterlinearReference ReverseInterlinearReference
		{
			get { return m_reverseInterlinearReference; }
		}

		public ReadOnlyCollection<RichTextElement> Transliteration
		{
			get { return m_collTransliteration; }
		}

		public RichTextContentUnitOld RichTextContentUnit
		{
			get { return m_contentUnit; }
		}

		public virtual string Tag
		{
			// The tag comes from the content unit and is the key under which settings are saved
			// and read back, so RichTextContentUnit must be set.
			get { return RichTextContentUnit.Tag; }
		}

		public bool IsSelected
		{
			get { return m_bIsSelected; }
			set
			{
				VerifyAccess();
				SetPropertyField(IsSelectedProperty, value, ref m_bIsSelected);
			}
		}

		public bool IsExpanded
		{
			get { return m_bIsExpanded; }
			set
			{
				VerifyAccess();
				SetPropertyField(IsExpandedProperty, value, ref m_bIsExpanded);
			}
		}

		public bool NeedsSaving
		{
			get { return m_bNeedsSaving; }
			private set
			{
				VerifyAccess();
				SetPropertyField(NeedsSavingProperty, value, ref m_bNeedsSaving);
			}
		}

		public IEnumerable<RichTextElement> Notes
		{
			get { return m_seqNotes; }
			set
			{
				VerifyAccess();
				// Notes with no RichTextRun carrying text, such as null, an empty sequence or only
				// non-run elements, are stored as null. NeedsSaving is set only when
				// SetPropertyField reports that the stored value changed.
				var seqNotesToSave = value.EmptyIfNull().OfType<RichTextRun>().Any(run => !string.IsNullOrEmpty(run.Text)) ? value : null;
				if (SetPropertyField(NotesProperty, seqNotesToSave, ref m_seqNotes))
					NeedsSaving = true;
			}
		}

		public bool NotesFocused
		{
			get { return m_bNotesFocused; }
			private set
			{
				VerifyAccess();
				// Focusing the notes forces the word expanded first, and unfocusing does not
				// collapse it.
				if (value)
					IsExpanded = true;
				SetPropertyField(NotesFocusedProperty, value, ref m_bNotesFocused);
			}
		}

		public virtual bool AcceptsNotes
		{
			get { return true; }
		}

		public IBehavior ToggleNotesBehavior
		{
			get
			{
				return new Behavior(() =>
				{
					// The toggle alternates on its own flag, not on NotesFocused, so focus set by
					// the begin or end behaviors does not affect it. All three note behaviors are
					// enabled only while AcceptsNotes is true.
					m_bExplicitNotesToggleState = !m_bExplicitNotesToggleState;
					NotesFocused = m_bExplicitNotesToggleState;
				}, () => AcceptsNotes);
			}
		}

		public IBehavior EndNoteEditingBehavior
		{
			get
			{
				return new Behavior(() =>
				{
					// Ending an edit marks the word dirty even when the notes setter stored no
					// change.
					NeedsSaving = true;
					NotesFocused = false;
				}, () => AcceptsNotes);
			}
		}

		public IBehavior BeginNoteEditingBehavior
		{
			get { return new Behavior(() => NotesFocused = true, () => AcceptsNotes); }
		}

		public void Save(XmlWriter writer)
		{
			// Booleans are written with XmlConvert as "true" or "false", which is the form the
			// (bool) attribute casts in ReadWordSettings parse.
			using (var scope = writer.WriteScopedElement(c_strWord, c_strTag, Tag, c_strIsSelected,
				XmlConvert.ToString(IsSelected), c_strIsExpanded, XmlConvert.ToString(IsExpanded)))
			{
				// When there are no notes the element is left out, and ReadWordSettings then
				// yields null notes.
				if ((Notes != null) && (Notes.Count() > 0))
				{
					using (writer.WriteScopedElement(c_strNotes))
						DigitalLibraryRichText.Serializer.WriteRichTextToXml(Notes, writer);
				}
			}

			// The dirty flag clears only after the whole element is written, so it stays set if
			// writing throws.
			NeedsSaving = false;
		}

		public static Dictionary<string, VerseWordSavedSettings> ReadWordSettings(XElement elementWords)
		{
			var result = new Dictionary<string, VerseWordSavedSettings>();

			if (elementWords != null)
			{
				foreach (XElement elementWord in elementWords.Elements(c_strWord))
				{
					string strTag = (string) elementWord.Attribute(c_strTag);
					// A missing is-selected or is-expanded attribute makes these casts throw, so
					// every word element needs both.
					bool bIsSelected = (bool) elementWord.Attribute(c_strIsSelected);
					bool bIsExpanded = (bool) elementWord.Attribute(c_strIsExpanded);
					// With no notes element the value is null. Otherwise the reader is moved onto
					// the notes element before its child nodes are read.
					var seqNotes = elementWord.Element(c_strNotes)
						.IfNotNull(elemNotes => DigitalLibraryRichText.Serializer.ReadRichTextFromXmlChildNodes(elemNotes.CreateReader()
							.With(readerNotes => readerNotes.MoveToContent())));

					// Words with a missing or empty tag are skipped, and a repeated tag overwrites
					// the earlier entry.
					if (!string.IsNullOrEmpty(strTag))
						result[strTag] = new VerseWordSavedSettings(bIsSelected, bIsExpanded, seqNotes);
				}
			}

			return result;
		}

		private const string c_strWord = "word";
		private const string c_strTag = "tag";
		private const string c_strNotes = "notes";
		private const string c_strIsExpanded = "is-expanded";
		private const string c_strIsSelected = "is-selected";

		private readonly string m_strText;
		private readonly LanguageName m_language;
		private readonly ResourcePosition m_resourcePosition;
		private readonly ReverseInterlinearReference m_reverseInterlinearReference;
		private readonly ReadOnlyCollection<RichTextElement> m_collTransliteration;
		private readonly RichTextContentUnitOld m_contentUnit;

		private IEnumerable<RichTextElement> m_seqNotes;
		private bool m_bIsSelected;
		private bool m_bIsExpanded;
		private bool m_bNotesFocused;
		private bool m_bNeedsSaving;
		private bool m_bExplicitNotesToggleState;
	}
}
