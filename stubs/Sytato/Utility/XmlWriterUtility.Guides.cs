// Stand-in for the maker's utility library: XML writing helpers that the guide sections (011) use.
using System;
using System.Xml;

namespace Sytato.Utility
{
	public static partial class XmlWriterUtility
	{
		/// <summary>
		/// Writes the start of the element with the attributes (name, value, name, value...; a null value writes
		/// nothing); the end of the element is written when the result is disposed.
		/// </summary>
		public static IDisposable WriteScopedElement(this XmlWriter writer, string name, params string[] attributeNamesAndValues)
		{
			writer.WriteStartElement(name);
			WriteAttributes(writer, attributeNamesAndValues);
			return Scope.Create(writer.WriteEndElement);
		}

		/// <summary>
		/// Writes the element with the text (an empty element for null).
		/// </summary>
		public static void WriteElement(this XmlWriter writer, string name, string value)
		{
			writer.WriteStartElement(name);
			if (value != null)
				writer.WriteString(value);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes an empty element with the attributes (name, value, name, value...; a null value writes nothing).
		/// </summary>
		public static void WriteElement(this XmlWriter writer, string name, string attributeName, string attributeValue, params string[] moreAttributeNamesAndValues)
		{
			writer.WriteStartElement(name);
			WriteAttribute(writer, attributeName, attributeValue);
			WriteAttributes(writer, moreAttributeNamesAndValues);
			writer.WriteEndElement();
		}

		private static void WriteAttributes(XmlWriter writer, string[] attributeNamesAndValues)
		{
			if (attributeNamesAndValues == null)
				return;
			if (attributeNamesAndValues.Length % 2 != 0)
				throw new ArgumentException("Attributes come in name and value pairs.", nameof(attributeNamesAndValues));
			for (int nIndex = 0; nIndex < attributeNamesAndValues.Length; nIndex += 2)
				WriteAttribute(writer, attributeNamesAndValues[nIndex], attributeNamesAndValues[nIndex + 1]);
		}
	}
}
