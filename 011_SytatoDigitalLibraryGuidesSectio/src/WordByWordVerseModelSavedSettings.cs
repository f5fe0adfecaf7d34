namespace Sytato.DigitalLibrary.Guides.Sections
{
	using System.Collections.Generic;
	using Sytato.DataTypes.Morph;

	/// <summary>
	/// Saved state of a word-by-word verse section; the constructor sets only expansion and
	/// per-word settings, and the filter properties keep their defaults until set.
	/// </summary>
	public class WordByWordVerseModelSavedSettings
	{
		#region Construction/Destruction

		public WordByWordVerseModelSavedSettings(bool bIsExpanded, Dictionary<string, VerseWordSavedSettings> dictWordSettings)
		{
			this.IsExpanded = bIsExpanded;
			// The dictionary is stored as given, so later changes by the caller show up here.
			this.WordSettings = dictWordSettings;
		}
		#endregion

		#region Public Properties
		
		/// <summary>
		/// Whether or not the wordbyword section is expanded
		/// </summary>
		public bool IsExpanded { get; set; }
		
		/// <summary>
		/// Dictionary with persisted wordsettings
		/// </summary>
		public Dictionary<string, VerseWordSavedSettings> WordSettings	{ get; set; }

		/// <summary>
		/// Whether or not to show all words
		/// </summary>
		public bool ShowAllWords { get; set; }

		/// <summary>
		/// Whether or not to show all parts of speech
		/// </summary>
		public bool ShowAllPartsOfSpeech { get; set; }

		/// <summary>
		/// filter setting for whether a word occurs as few times in the given work
		/// </summary>
		public int LemmaOccurrenceCountThreshold { get; set; }
		
		/// <summary>
		/// Filter setting for a specific set of parts of speech
		/// </summary>
		public HashSet<MorphPartOfSpeech> SpecificPartsOfSpeech { get; set; }
		#endregion
	}
}
