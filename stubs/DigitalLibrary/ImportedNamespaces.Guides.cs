// Stand-in for the desktop program that hosts the guide sections: namespaces that files of the guide sections (011)
// import without using anything in them. A namespace exists in an assembly only through a type, so each holds one
// internal marker.
namespace Sytato.DigitalLibrary.Controls { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.Resources.Bible { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.Resources.ClausalData { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.Resources.Dictionaries { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.Resources.DictionarySearchResults { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.Resources.DocumentSearchResults { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.Resources.FrameAuthoring { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.Resources.LemmaList { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.Resources.LibraryForm { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.Resources.SemanticFrames { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.Resources.Text { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.Resources.WordByWord { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.Resources.WordSearchResults { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.Utility.Threading { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.ViewModels.BookView { internal static class NamespaceMarker { } }
namespace Sytato.DigitalLibrary.ViewModels.Guides { internal static class NamespaceMarker { } }
