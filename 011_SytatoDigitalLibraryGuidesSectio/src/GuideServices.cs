/*
 * Wraps an IDigitalLibraryServices and re-exposes a subset of its managers as read-only
 * properties. Each property reads through to the wrapped instance on every access, so nothing is
 * cached here. PreferencesSource reaches one level deeper, to the user preferences of the
 * preferences manager. Extractor is the wrapped RichTextContentExtractor under a shorter name.
 */
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Utility;
using Sytato.Utility.Preferences;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    public sealed class GuideServices
    {
        private readonly IDigitalLibraryServices m_services;

        public GuideServices(IDigitalLibraryServices services)
        {
            // The argument is stored without a null check, so a null services object only fails
            // later, with a NullReferenceException on the first property read.
            m_services = services;
        }

        public ResourceManager ResourceManager
        {
            get { return m_services.ResourceManager; }
        }

        public VersifiedResourceManager VersifiedResourceManager
        {
            get { return m_services.VersifiedResourceManager; }
        }

        public ReverseInterlinearManager ReverseInterlinearManager
        {
            get { return m_services.ReverseInterlinearManager; }
        }

        public LibraryCatalog LibraryCatalog
        {
            get { return m_services.LibraryCatalog; }
        }

        public LibraryIndex LibraryIndex
        {
            get { return m_services.LibraryIndex; }
        }

        public KeyLinkManager KeyLinkManager
        {
            get { return m_services.KeyLinkManager; }
        }

        public ResourceLists ResourceLists
        {
            get { return m_services.ResourceLists; }
        }

        public RichTextContentExtractor Extractor
        {
            get { return m_services.RichTextContentExtractor; }
        }

        public TransliterationManager TransliterationManager
        {
            get { return m_services.TransliterationManager; }
        }

        public PreferencesSource PreferencesSource
        {
            // This is the only property that dereferences twice, so it also depends on
            // UserPreferencesManager being non-null.
            get { return m_services.UserPreferencesManager.UserPreferences; }
        }
    }
}
