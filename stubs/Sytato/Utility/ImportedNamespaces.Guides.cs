// Stand-in for the maker's libraries: namespaces that files of the guide sections (011) import without using anything
// in them. A namespace exists in an assembly only through a type, so each holds one internal marker.
namespace Sytato.Utility.Analytics { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Collections { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Controls { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Diagnostics { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Globalization { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Interop.Windows { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Linq { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Parameters { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Parsing { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Serialization { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Xml { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Windows.ComponentModel { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Windows.Controls { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Windows.Media { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Windows.Media.Imaging { internal static class NamespaceMarker { } }
namespace Sytato.Utility.Windows.Media.TextFormatting { internal static class NamespaceMarker { } }
namespace Sytato.Globalization.Data { internal static class NamespaceMarker { } }
namespace Sytato.DataTypes.RichText { internal static class NamespaceMarker { } }
