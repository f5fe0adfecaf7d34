using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Morph;
using Sytato.DigitalLibrary.Utility;
using Sytato.Utility;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// One verse of the word-by-word section: its original text as content units, the words shown for it, and where
	/// the verse stands in the original and in the translation. Its expansion and its words' state are saved under
	/// the verse's reference.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class WordByWordVerseModel : NotifyPropertyChangedImmutableBase
	{
		public static readonly string IsExpandedProperty = ExpressionUtility.GetPropertyName((WordByWordVerseModel x) => x.IsExpanded);
		public static readonly string NeedsSavingProperty = ExpressionUtility.GetPropertyName((WordByWordVerseModel x) => x.NeedsSaving);
		public static readonly string SelectedPartsOfSpeechProperty = ExpressionUtility.GetPropertyName((WordByWordVerseModel x) => x.SelectedPartsOfSpeech);

		private const string c_strVerse = "verse";
		private const string c_strReference = "reference";
		private const string c_strIsExpanded = "is-expanded";
		private const string c_strWords = "words";

		private readonly BibleReference m_reference;
		private readonly WordByWordResource m_resource;
		private readonly ResourceMilestoneRange m_rangeOriginal;
		private readonly ResourceMilestoneRange m_rangeTranslated;
		private readonly string m_strTranslatedResourceName;
		private readonly ReadOnlyCollection<RichTextContentUnitOld> m_collOriginalText;
		private readonly ReadOnlyCollection<WordDisplayBase> m_collOriginalWords;
		private HashSet<GenericPartOfSpeech> m_setSelectedPartsOfSpeech;
		private bool m_bIsExpanded;
		private bool m_bNeedsSaving;

		public WordByWordVerseModel(BibleReference reference, WordByWordResource resource, ResourceMilestoneRange rangeOriginal, ResourceMilestoneRange rangeTranslated,
			string strTranslatedResourceName, ReadOnlyCollection<RichTextContentUnitOld> collOriginalText, ReadOnlyCollection<WordDisplayBase> collOriginalWords,
			WordByWordVerseModelSavedSettings savedSettings, HashSet<GenericPartOfSpeech> setSelectedPartsOfSpeech)
		{
			m_reference = reference;
			m_resource = resource;
			m_rangeOriginal = rangeOriginal;
			m_rangeTranslated = rangeTranslated;
			m_strTranslatedResourceName = strTranslatedResourceName;
			m_collOriginalText = collOriginalText;
			m_collOriginalWords = collOriginalWords;
			m_bIsExpanded = savedSettings.IsExpanded;
			m_setSelectedPartsOfSpeech = setSelectedPartsOfSpeech;

			foreach (WordDisplayBase word in m_collOriginalWords)
				word.PropertyChanged += Word_PropertyChanged;
		}

		/// <summary>
		/// The verse.
		/// </summary>
		public BibleReference Reference
		{
			get { return m_reference; }
		}

		/// <summary>
		/// The resource the original text was read from.
		/// </summary>
		public WordByWordResource Resource
		{
			get { return m_resource; }
		}

		/// <summary>
		/// Where the verse stands in the original, or null.
		/// </summary>
		public ResourceMilestoneRange OriginalMilestoneRange
		{
			get { return m_rangeOriginal; }
		}

		/// <summary>
		/// Where the verse stands in the translation, or null.
		/// </summary>
		public ResourceMilestoneRange TranslatedMilestoneRange
		{
			get { return m_rangeTranslated; }
		}

		public string TranslatedResourceName
		{
			get { return m_strTranslatedResourceName; }
		}

		/// <summary>
		/// The original text, word by word.
		/// </summary>
		public ReadOnlyCollection<RichTextContentUnitOld> OriginalText
		{
			get { return m_collOriginalText; }
		}

		/// <summary>
		/// The words shown with their details.
		/// </summary>
		public ReadOnlyCollection<WordDisplayBase> OriginalWords
		{
			get { return m_collOriginalWords; }
		}

		public bool IsExpanded
		{
			get { return m_bIsExpanded; }
			set
			{
				if (SetPropertyField(IsExpandedProperty, value, ref m_bIsExpanded))
					NeedsSaving = true;
			}
		}

		/// <summary>
		/// The parts of speech whose words are shown.
		/// </summary>
		public HashSet<GenericPartOfSpeech> SelectedPartsOfSpeech
		{
			get { return m_setSelectedPartsOfSpeech; }
			set
			{
				m_setSelectedPartsOfSpeech = value;
				RaisePropertyChanged(SelectedPartsOfSpeechProperty);
			}
		}

		/// <summary>
		/// True if the verse or one of its words has changed since it was saved.
		/// </summary>
		public bool NeedsSaving
		{
			get { return m_bNeedsSaving || m_collOriginalWords.Any(word => word.NeedsSaving); }
			private set
			{
				m_bNeedsSaving = value;
				RaisePropertyChanged(NeedsSavingProperty);
			}
		}

		/// <summary>
		/// Writes the verse's expansion and its words.
		/// </summary>
		public void Save(XmlWriter writer)
		{
			using (writer.WriteScopedElement(c_strVerse, new[] { c_strReference, m_reference.ToString(), c_strIsExpanded, XmlConvert.ToString(m_bIsExpanded) }))
			using (writer.WriteScopedElement(c_strWords))
			{
				foreach (WordDisplayBase word in m_collOriginalWords)
					word.Save(writer);
			}
			NeedsSaving = false;
		}

		/// <summary>
		/// Reads what Save wrote under the verses element, by the verse's reference.
		/// </summary>
		public static Dictionary<string, WordByWordVerseModelSavedSettings> ReadSavedSettings(XElement elementVerses)
		{
			var dictSettings = new Dictionary<string, WordByWordVerseModelSavedSettings>();
			foreach (XElement elementVerse in elementVerses.Elements(c_strVerse))
			{
				string strReference = (string)elementVerse.Attribute(c_strReference);
				if (!string.IsNullOrEmpty(strReference))
					dictSettings[strReference] = new WordByWordVerseModelSavedSettings(((bool?)elementVerse.Attribute(c_strIsExpanded)) ?? true, WordDisplayBase.ReadWordSettings(elementVerse.Element(c_strWords)));
			}
			return dictSettings;
		}

		private void Word_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (NotifyPropertyChangedUtility.HasChanged(e, WordDisplayBase.NeedsSavingProperty))
				RaisePropertyChanged(NeedsSavingProperty);
		}
	}
}
