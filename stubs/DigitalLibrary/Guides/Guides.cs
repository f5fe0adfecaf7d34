// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.Guides): the library the
// sections are registered with, the templates and guides they are copied into, and the media the media sections share.
// Plain: lists and sets that the host and tests fill.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides
{
	/// <summary>
	/// How much of a section is saved. The sections name the modes in several ways; the names of one mode are the
	/// same value here: a full save with results (None), the settings alone (SettingsOnly), and a copy for a template.
	/// </summary>
	public enum GuideSectionXmlOptions
	{
		None,
		SettingsOnly,
		CopyWithUniqueSectionName,
		IncludeResults = None,
		AllSaveOperations = None,
		InternalStorage = None,
		Settings = SettingsOnly,
		DoNotIncludeResults = SettingsOnly,
		EnhancedView = SettingsOnly,
		ExternalTransitory = SettingsOnly,
	}

	/// <summary>
	/// The order in which the media sections of a guide claim shared media: a section does not show media that a
	/// section of a lower rank has shown. The order is that of their registration: people, places, things, then the
	/// media resources.
	/// </summary>
	public enum GuideSectionMediaRank
	{
		BiblicalPeople,
		Bronze,
		Verse,
		High,
	}

	/// <summary>
	/// The sections the host knows, in the order they were registered, and the template of the passage guide.
	/// </summary>
	public sealed class GuideLibrary
	{
		/// <summary>
		/// Registers a section.
		/// </summary>
		public void RegisterSection(GuideSection section)
		{
			m_sections.Add(section);
		}

		/// <summary>
		/// The registered sections, in order.
		/// </summary>
		public ReadOnlyCollection<GuideSection> Sections => m_sections.AsReadOnly();

		/// <summary>
		/// The template of new passage guides.
		/// </summary>
		public GuideTemplate PassageGuideTemplate { get; } = new GuideTemplate();

		readonly List<GuideSection> m_sections = new List<GuideSection>();
	}

	/// <summary>
	/// The sections a new guide starts with.
	/// </summary>
	public sealed class GuideTemplate
	{
		/// <summary>
		/// Adds a section.
		/// </summary>
		public void AddSection(GuideSection section)
		{
			m_sections.Add(section);
		}

		/// <summary>
		/// The sections, in order.
		/// </summary>
		public ReadOnlyCollection<GuideSection> Sections => m_sections.AsReadOnly();

		readonly List<GuideSection> m_sections = new List<GuideSection>();
	}

	/// <summary>
	/// An open guide: its key, the group its sections' work runs in, and the media its sections share.
	/// </summary>
	public sealed class GuideDocument
	{
		public GuideDocument(string guideId, GuideKey key, AsyncWorkGroup workGroup)
		{
			GuideId = guideId;
			Key = key;
			WorkGroup = workGroup;
			MediaManager = new GuideMediaManager();
		}

		/// <summary>
		/// The id of the guide.
		/// </summary>
		public string GuideId { get; }

		/// <summary>
		/// The key the guide is open for.
		/// </summary>
		public GuideKey Key { get; }

		/// <summary>
		/// The group the sections' work runs in.
		/// </summary>
		public AsyncWorkGroup WorkGroup { get; }

		/// <summary>
		/// The media the sections share.
		/// </summary>
		public GuideMediaManager MediaManager { get; }
	}

	/// <summary>
	/// The set of media the media sections of a guide have shown.
	/// </summary>
	public sealed class GuideMediaManager
	{
		/// <summary>
		/// Gives a section of the given rank access to the shared set.
		/// </summary>
		public UsedMediaProvider GetUsedMediaProvider(GuideSectionMediaRank rank)
		{
			return new UsedMediaProvider(this, rank);
		}

		/// <summary>
		/// The shared set, unlocked.
		/// </summary>
		public HashSet<MediaReference> UnsafeGetUsedMediaSet()
		{
			return m_usedMedia;
		}

		internal readonly object m_lock = new object();
		readonly HashSet<MediaReference> m_usedMedia = new HashSet<MediaReference>();
	}

	/// <summary>
	/// A section's access to the shared set of used media.
	/// </summary>
	public sealed class UsedMediaProvider : System.IDisposable
	{
		internal UsedMediaProvider(GuideMediaManager manager, GuideSectionMediaRank rank)
		{
			m_manager = manager;
			Rank = rank;
		}

		/// <summary>
		/// The rank of the section.
		/// </summary>
		public GuideSectionMediaRank Rank { get; }

		/// <summary>
		/// Locks the shared set until the returned data is disposed. The action waits for nothing: the stand-in runs
		/// the sections one after another, so a section of a lower rank has claimed its media when it was started
		/// first.
		/// </summary>
		public LockedData<HashSet<MediaReference>> Lock(out AsyncAction action)
		{
			action = AsyncActions.AllowCancel;
			System.Threading.Monitor.Enter(m_manager.m_lock);
			return new LockedData<HashSet<MediaReference>>(m_manager.UnsafeGetUsedMediaSet(), () => System.Threading.Monitor.Exit(m_manager.m_lock));
		}

		/// <summary>
		/// Ends the access.
		/// </summary>
		public void Dispose()
		{
		}

		readonly GuideMediaManager m_manager;
	}

	/// <summary>
	/// Ids of the documents that the library index holds for guides.
	/// </summary>
	public static class GuideManager
	{
		const string c_prefix = "guide:";

		/// <summary>
		/// True if the indexed document id is that of a guide.
		/// </summary>
		public static bool IsGuideIndexedDocumentId(string documentId)
		{
			return documentId != null && documentId.StartsWith(c_prefix, System.StringComparison.Ordinal);
		}

		/// <summary>
		/// The guide id in an indexed document id.
		/// </summary>
		public static string ExtractGuideIdFromIndexedDocumentId(string documentId)
		{
			return documentId.Substring(c_prefix.Length);
		}
	}
}
