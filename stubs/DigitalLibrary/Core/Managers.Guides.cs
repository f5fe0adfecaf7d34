// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary): the reverse interlinears
// the user has, the licence of features, and the services of a user as the guide sections see them.
using System.Collections.Generic;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DigitalLibrary.Documents;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.Utility;
using Sytato.Utility.Preferences;

namespace Sytato.DigitalLibrary
{
	public partial class ReverseInterlinearManager
	{
		/// <summary>
		/// Makes a reverse interlinear known.
		/// </summary>
		public void AddReverseInterlinear(ReverseInterlinearResource resource)
		{
			m_reverseInterlinears.Add(resource);
		}

		/// <summary>
		/// The ids of the reverse interlinears.
		/// </summary>
		public IEnumerable<string> GetAllReverseInterlinears()
		{
			return m_reverseInterlinears.Select(r => r.ResourceId).ToList();
		}

		/// <summary>
		/// The id of the resource the reverse interlinear aligns, or null.
		/// </summary>
		public string GetAssociatedResourceForReverseInterlinear(string reverseInterlinearId)
		{
			return m_reverseInterlinears.FirstOrDefault(r => r.ResourceId == reverseInterlinearId)?.GetAssociatedResourceId();
		}

		/// <summary>
		/// The ids of the resources aligned by a reverse interlinear of the original language.
		/// </summary>
		public IEnumerable<string> GetAssociatedResourceForReverseInterlinearLanguage(LanguageName language)
		{
			return m_reverseInterlinears.Where(r => r.OriginalLanguages.Contains(language)).Select(r => r.GetAssociatedResourceId()).Distinct().ToList();
		}

		/// <summary>
		/// The id of the reverse interlinear of the language that aligns the resource, or null.
		/// </summary>
		public string GetAssociatedReverseInterlinearResource(string resourceId, LanguageName language)
		{
			return m_reverseInterlinears.FirstOrDefault(r => r.GetAssociatedResourceId() == resourceId && r.OriginalLanguages.Contains(language))?.ResourceId;
		}

		/// <summary>
		/// The data type of the reverse interlinear that aligns the resource, or null.
		/// </summary>
		public DataType GetAssociatedReverseInterlinearResourceDataType(string resourceId)
		{
			return m_reverseInterlinears.FirstOrDefault(r => r.GetAssociatedResourceId() == resourceId)?.DataType;
		}

		readonly List<ReverseInterlinearResource> m_reverseInterlinears = new List<ReverseInterlinearResource>();
	}

	public partial class LicenseManager
	{
		/// <summary>
		/// True if the user has bought the feature. The stand-in sells nothing: never.
		/// </summary>
		public bool IsFeatureUnlocked(string commerceId)
		{
			return false;
		}
	}
}

namespace Sytato.DigitalLibrary.Utility
{
	/// <summary>
	/// Preferences held in memory.
	/// </summary>
	public sealed class MemoryPreferencesManager : IPreferencesManager
	{
		public T GetPreferenceValue<T>(string key)
		{
			object value;
			return m_values.TryGetValue(key, out value) ? (T) value : default(T);
		}

		public void SetPreferenceValue<T>(string key, T value)
		{
			m_values[key] = value;
		}

		public void DeletePreferenceValue(string key)
		{
			m_values.Remove(key);
		}

		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
	}

	public sealed partial class DigitalLibraryServices
	{
		public DocumentManager DocumentManager { get; } = new DocumentManager();

		public ResourceCollectionManager ResourceCollectionManager { get; } = new ResourceCollectionManager();

		public ResourceLists ResourceLists => m_resourceLists ?? (m_resourceLists = new ResourceLists(LibraryCatalog));

		public RichTextContentExtractor RichTextContentExtractor { get; } = new RichTextContentExtractor();

		public TransliterationManager TransliterationManager { get; } = new TransliterationManager();

		public UserPreferencesManager UserPreferencesManager { get; } = new UserPreferencesManager(new PreferencesSource(new MemoryPreferencesManager()));

		public VersifiedResourceManager VersifiedResourceManager { get; } = new VersifiedResourceManager();

		ResourceLists m_resourceLists;
	}
}
