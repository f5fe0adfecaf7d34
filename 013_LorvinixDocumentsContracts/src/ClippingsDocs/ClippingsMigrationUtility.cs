/*
 * Parses a clippings XML string into a ClippingsXmlItem whose Items hold one
 * ClippingsItemRevisionData per child of the root's items element. LoadXml reads the whole
 * document first, then checks each child in turn. It throws a FormatException, built by the two
 * private helpers, at the first missing required value, so one bad clipping rejects the whole
 * input. Rich text, title and notes keep their inner markup through GetInnerXml.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Sytato.Utility;

namespace Lorvinix.Documents.Contracts.ClippingsDocs
{
    public sealed class GetClippingsItemsResult
    {
        [Newtonsoft.Json.JsonProperty("items", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public IEnumerable<ClippingsItemRevisionData> Items { get; set; }
    }

    public static class ClippingsMigrationUtility
    {
        public static readonly Guid ClippingsNamespace = new Guid("5A0EB9FA-B1B2-11E1-AC43-90F68FDE6AD3");

        public static ClippingsXmlItem LoadXml(string xml)
        {
            var items = new List<ClippingsItemRevisionData>();
            var resultValue = new ClippingsXmlItem();

            XElement root;
            // A DTD in the input makes loading fail with an XmlException instead of being
            // processed, no external resource is resolved, and whitespace-only nodes are dropped.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true };
            using (var xmlReader = XmlReader.Create(new StringReader(xml), settings))
            {
                root = XElement.Load(xmlReader);
            }
            XElement itemsElement = root.Element("items");
            if (itemsElement == null)
            {
                throw CreateMissingElementException("items");
            }
            // Every child element counts as a clipping, whatever its name. End-position and notes
            // are optional and are not checked.
            foreach (XElement element in itemsElement.Elements())
            {
                string start = (string)element.Attribute("start-position");
                if (start.IsNullOrEmpty())
                {
                    throw CreateMissingAttributeException("start-position", "clipping");
                }
                string end = (string)element.Attribute("end-position");
                string created = (string)element.Attribute("created-at");
                if (created.IsNullOrEmpty())
                {
                    throw CreateMissingAttributeException("created-at", "clipping");
                }
                string resourceId = (string)element.Attribute("resource-id");
                if (resourceId.IsNullOrEmpty())
                {
                    throw CreateMissingAttributeException("resource-id", "clipping");
                }
                // Rich text is kept as inner markup, so <rich-text>A <b>B</b></rich-text> yields
                // "A <b>B</b>" rather than plain text.
                string content = element.Element("rich-text").IfNotNull(x => GetInnerXml(x));
                if (content == null)
                {
                    throw CreateMissingElementException("rich-text");
                }
                string title = element.Element("title").IfNotNull(x => GetInnerXml(x));
                if (title == null)
                {
                    throw CreateMissingElementException("title");
                }
                // A missing tags element becomes an empty string, which Split turns into a single
                // empty tag, while "a;b" gives the two tags a and b.
                string rawTags = (string)element.Element("tags") ?? "";
                var tags = new ReadOnlyCollection<string>(rawTags.Split(';'));
                string notes = element.Element("notes").IfNotNull(x => GetInnerXml(x));

                // DateTime.Parse throws a FormatException for an unreadable created-at, the same
                // exception type as the explicit checks above.
                items.Add(new ClippingsItemRevisionData
                {
                    ResourceId = resourceId,
                    StartPosition = start,
                    EndPosition = end,
                    CreatedDate = DateTime.Parse(created),
                    UserTitle = title,
                    Content = content,
                    Tags = tags,
                    Notes = notes
                });
            }
            resultValue.Items = items.AsReadOnly();
            return resultValue;
        }

        private static FormatException CreateMissingElementException(string element)
        {
            return new FormatException("Missing element \"{0}\" in XML clippings source.".FormatInvariant(element));
        }

        /// <summary>
        /// Callers here always pass "clipping" as the element name, whatever the child element is
        /// actually called.
        /// </summary>
        private static FormatException CreateMissingAttributeException(string attribute, string element)
        {
            return new FormatException("Missing attribute \"{0}\" in element \"{1}\" in XML clippings source.".FormatInvariant(attribute, element));
        }

        /// <summary>
        /// Returns the element's children as markup without the element's own start and end tags. A
        /// null element gives an empty string.
        /// </summary>
        private static string GetInnerXml(XElement element)
        {
            if (element == null)
            {
                return string.Empty;
            }
            using (var reader = element.CreateReader())
            {
                // Positions the reader on the element itself so ReadInnerXml reads its content.
                reader.MoveToContent();
                return reader.ReadInnerXml();
            }
        }
    }
}
