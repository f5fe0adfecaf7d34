/*
 * Reads and rewrites attributes of guide-template XML. GetTitleFromXml streams to the first
 * guide-template element anywhere in the text. The two Generate methods parse the whole document,
 * require guide-template as the root, change one attribute and return the XML unindented.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Sytato.Utility;

namespace Lorvinix.Documents.Contracts.Guides
{
	public static class TemplateXmlUtility
	{
		public static string GetTitleFromXml(string xml)
		{
			if (xml == null)
				throw new ArgumentNullException("xml");

			using (var stringReader = new StringReader(xml))
			using (var reader = XmlReader.Create(stringReader))
			{
				// If no such element exists, the reader ends past the content and GetAttribute
				// returns null, as it also does when the title attribute is missing.
				reader.ReadToFollowing("guide-template");
				var title = reader.GetAttribute("title");
				return title;
			}
		}

		public static string GenerateXmlWithNewTitle(string oldXml, string title)
		{
			if (oldXml == null)
				throw new ArgumentNullException("oldXml");

			var element = XElement.Parse(oldXml);

			var elementName = element.Name;
			if (elementName != "guide-template")
				throw new ArgumentException(StringUtility.FormatInvariant("top level xml element must be 'guide-template' but was '{0}'", elementName), "oldXml");

			// A null title removes the attribute instead of writing an empty one.
			element.SetAttributeValue("title", title);
			return element.ToString(SaveOptions.DisableFormatting);
		}

		public static string GenerateXmlWithNewId(string oldXml, string id)
		{
			if (oldXml == null)
				throw new ArgumentNullException("oldXml");

			var element = XElement.Parse(oldXml);

			var elementName = element.Name;
			if (elementName != "guide-template")
				throw new ArgumentException(StringUtility.FormatInvariant("top level xml element must be 'guide-template' but was '{0}'", elementName), "oldXml");

			element.SetAttributeValue("name", id);
			return element.ToString(SaveOptions.DisableFormatting);
		}
	}
}
