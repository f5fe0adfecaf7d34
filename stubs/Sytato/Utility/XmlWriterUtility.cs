// Stand-in for the maker's utility library: XmlWriter helpers.
using System.Xml;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for XmlWriter.
	/// </summary>
	public static partial class XmlWriterUtility
	{
		/// <summary>
		/// Writes the attribute; a null value writes nothing.
		/// </summary>
		public static void WriteAttribute(this XmlWriter writer, string name, string value)
		{
			if (value != null)
				writer.WriteAttributeString(name, value);
		}
	}
}
