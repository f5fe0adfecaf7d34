using System.Collections.Generic;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Documents;
using Sytato.DigitalLibrary.Guides;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.Utility.Preferences;
using Sytato.Utility.Threading;

namespace Guides.Tests
{
	/// <summary>
	/// The host's part, as the desktop program plays it: the services of a user, filled with a little data, and a
	/// guide that sections are put into and run in.
	/// </summary>
	sealed class GuideHost : IDigitalLibraryServices
	{
		public GuideHost()
		{
			LibraryCatalog = new LibraryCatalog();
			KeyLinkManager = new KeyLinkManager { Catalog = LibraryCatalog };
			ResourceLists = new ResourceLists(LibraryCatalog);
			UserPreferencesManager = new UserPreferencesManager(new PreferencesSource(new MemoryPreferencesManager()));
		}

		public ResourceManager ResourceManager { get; } = new ResourceManager();
		public LibraryCatalog LibraryCatalog { get; }
		public KeyLinkManager KeyLinkManager { get; }
		public ReverseInterlinearManager ReverseInterlinearManager { get; } = new ReverseInterlinearManager();
		public LibraryIndex LibraryIndex { get; } = new LibraryIndex();
		public PersonalBookIndex PersonalBookIndex { get; } = new PersonalBookIndex { IsPersonal = true };
		public LibraryIndex BibleIndex => LibraryIndex;
		public DownloadManager DownloadManager => null;
		public UpdateManager UpdateManager => null;
		public DocumentManager DocumentManager { get; } = new DocumentManager();
		public LicenseManager LicenseManager { get; } = new LicenseManager();
		public ResourceCollectionManager ResourceCollectionManager { get; } = new ResourceCollectionManager();
		public ResourceLists ResourceLists { get; }
		public RichTextContentExtractor RichTextContentExtractor { get; } = new RichTextContentExtractor();
		public TransliterationManager TransliterationManager { get; } = new TransliterationManager();
		public UserPreferencesManager UserPreferencesManager { get; }
		public VersifiedResourceManager VersifiedResourceManager { get; } = new VersifiedResourceManager();

		public static BibleReference Ref(string text)
		{
			return (BibleReference) CommonDataTypes.Bible.CurrentCultureFormatInfo.ParseReferences(text)[0].Reference;
		}

		public static List<RichTextElement> Text(params string[] runs)
		{
			return runs.Select(run => (RichTextElement) new RichTextRun { Text = run }).ToList();
		}

		/// <summary>
		/// Adds a resource to the catalog, the resource manager and the library index.
		/// </summary>
		public T Add<T>(T resource, string title, string type, params string[] traits) where T : Resource
		{
			LibraryCatalog.AddResource(new ResourceInfo { ResourceId = resource.ResourceId, RecordId = LibraryCatalog.GetResourceInfos(new long[0], ResourceFieldSet.None).Count + ++m_records, Title = title, AbbreviatedTitle = title, Type = type, Traits = traits, IsAvailable = true });
			ResourceManager.AddResource(resource);
			LibraryIndex.IndexedResources.Add(resource);
			return resource;
		}

		/// <summary>
		/// Key-links the reference to the whole article.
		/// </summary>
		public void Link(DataTypeReference reference, ResourceDisplayArticle article)
		{
			KeyLinkManager.AddKeyLink(reference, new ResourceMilestoneRange(article.Position, article.TextRange.End));
		}

		/// <summary>
		/// Puts the section into a new guide for the key and runs its work there.
		/// </summary>
		public static T Run<T>(T section, GuideKey key, string saved = null) where T : GuideSection
		{
			var guide = new GuideDocument("guide", key, new AsyncWorkGroup());
			if (saved == null)
				section.AddTo(guide);
			else
				section.AddTo(guide, System.Xml.XmlReader.Create(new System.IO.StringReader(saved)));
			section.StartWork(guide.WorkGroup);
			return section;
		}

		/// <summary>
		/// The section as the host saves it into a guide.
		/// </summary>
		public static string Save(GuideSection section, GuideSectionXmlOptions options)
		{
			var xml = new System.IO.StringWriter();
			using (var writer = System.Xml.XmlWriter.Create(xml))
				section.Save(writer, options);
			return xml.ToString();
		}

		int m_records;
	}
}
