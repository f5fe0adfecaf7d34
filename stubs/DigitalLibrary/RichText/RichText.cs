// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.RichText): the rich text
// elements the host adds to the maker's (links into resources and guides, bitmaps) and the XML form of rich text.
// The XML form: one element per rich text element, named after its type without "RichText" (Paragraph, Run...), its
// simple properties as attributes, the elements it encloses as children; a run's text is its content, and text
// directly inside an element is a run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Sytato.DataTypes;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary.Resources;
using Sytato.RichText;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.RichText
{
	/// <summary>
	/// A link to a place in a resource.
	/// </summary>
	public class RichTextResourceLink : RichTextElement
	{
		public string ResourceId { get; set; }

		/// <summary>
		/// The saved position (see ResourcePosition.SaveToString), or null.
		/// </summary>
		public string Position { get; set; }

		public int? Offset { get; set; }

		public DataTypeReference Reference { get; set; }

		public string Headword { get; set; }

		public bool IsLink { get; set; }

		public bool HasUnderline { get; set; }

		public Color32 FontColor { get; set; }

		public Color32 BackgroundColor { get; set; }
	}

	/// <summary>
	/// A link to a passage in the resource being read.
	/// </summary>
	public class RichTextResourceLinkFromResource : RichTextElement
	{
		public Sytato.DataTypes.Bible.BibleReference Reference { get; set; }
	}

	/// <summary>
	/// A link that opens a note of a resource in a popup.
	/// </summary>
	public class RichTextResourcePopupLink : RichTextElement
	{
		public string ResourceId { get; set; }

		/// <summary>
		/// The saved position of the note.
		/// </summary>
		public string Position { get; set; }
	}

	/// <summary>
	/// A link to a word in a reverse interlinear.
	/// </summary>
	public class RichTextReverseInterlinearReferenceLink : RichTextElement
	{
		public string ResourceId { get; set; }

		public DataTypeReference Reference { get; set; }

		public int DocumentPosition { get; set; }
	}

	/// <summary>
	/// A link that opens a guide for a word or lemma.
	/// </summary>
	public class RichTextGuideLink : RichTextElement
	{
		public string Headword { get; set; }

		public LanguageName HeadwordLanguage { get; set; }

		public LemmaReference Lemma { get; set; }

		public LanguageName Language { get; set; }
	}

	/// <summary>
	/// A picture.
	/// </summary>
	public class RichTextBitmap : RichTextElement
	{
		public System.Windows.Media.Imaging.BitmapSource Bitmap
		{
			get { return (System.Windows.Media.Imaging.BitmapSource) m_bitmap; }
			set { m_bitmap = value; }
		}

		public string AltText { get; set; }

		public double? Width { get; set; }

		public double? Height { get; set; }

		public override bool IsStart => false;

		// Held as an object so that the class loads where WPF is missing (Mono); only the bitmap's users need WPF.
		object m_bitmap;
	}

	/// <summary>
	/// The XML form of rich text.
	/// </summary>
	public static class DigitalLibraryRichText
	{
		public static RichTextXmlSerializer Serializer { get; } = new RichTextXmlSerializer();
	}

	/// <summary>
	/// Writes rich text as XML and reads it back.
	/// </summary>
	public sealed class RichTextXmlSerializer
	{
		/// <summary>
		/// Writes the elements into the writer.
		/// </summary>
		public void WriteRichTextToXml(IEnumerable<RichTextElement> elements, XmlWriter writer)
		{
			foreach (RichTextElement element in elements)
			{
				if (element is RichTextEndElement)
				{
					writer.WriteEndElement();
					continue;
				}
				writer.WriteStartElement(GetName(element.GetType()));
				foreach (PropertyInfo property in GetSimpleProperties(element.GetType()))
				{
					if (element is RichTextRun && property.Name == "Text")
						continue;
					object value = property.GetValue(element);
					if (value != null)
						writer.WriteAttributeString(property.Name, Convert.ToString(value, CultureInfo.InvariantCulture));
				}
				if (element is RichTextRun run)
					writer.WriteString(run.Text ?? "");
				if (IsLeaf(element))
					writer.WriteEndElement();
			}
		}

		/// <summary>
		/// The elements as one XML element (a span around them when there are several).
		/// </summary>
		public string WriteRichTextToXml(IEnumerable<RichTextElement> elements)
		{
			var list = elements.ToList();
			bool wrap = list.Count == 0 || !(IsLeaf(list[0]) ? list.Count == 1 : list[list.Count - 1] is RichTextEndElement && Depth(list) == 0);
			var text = new StringWriter(CultureInfo.InvariantCulture);
			using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
			{
				if (wrap)
					writer.WriteStartElement("Span");
				WriteRichTextToXml(list, writer);
				if (wrap)
					writer.WriteEndElement();
			}
			return text.ToString();
		}

		/// <summary>
		/// The rich text of the child nodes of the element the reader is on.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<RichTextElement> ReadRichTextFromXmlChildNodes(XmlReader reader)
		{
			var list = new List<RichTextElement>();
			if (reader.IsEmptyElement)
				return list.AsReadOnly();
			int depth = reader.Depth;
			reader.Read();
			while (!reader.EOF && reader.Depth > depth)
			{
				if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.SignificantWhitespace || reader.NodeType == XmlNodeType.CDATA)
				{
					list.Add(new RichTextRun { Text = reader.Value });
					reader.Read();
				}
				else if (reader.NodeType == XmlNodeType.Element)
				{
					RichTextElement element = CreateElement(reader.LocalName);
					if (element == null)
					{
						reader.Skip();
						continue;
					}
					if (reader.HasAttributes)
					{
						foreach (PropertyInfo property in GetSimpleProperties(element.GetType()))
						{
							string value = reader.GetAttribute(property.Name);
							if (value != null)
								property.SetValue(element, ParseValue(value, property.PropertyType));
						}
					}
					if (element is RichTextRun run)
					{
						run.Text = reader.ReadElementContentAsString();
						list.Add(run);
						continue;
					}
					list.Add(element);
					if (!IsLeaf(element))
						list.AddRange(ReadRichTextFromXmlChildNodes(reader));
					reader.Read();
					if (!IsLeaf(element))
						list.Add(new RichTextEndElement());
				}
				else
				{
					reader.Read();
				}
			}
			return list.AsReadOnly();
		}

		static int Depth(List<RichTextElement> list)
		{
			int depth = 0;
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] is RichTextEndElement)
					depth--;
				else if (!IsLeaf(list[i]))
					depth++;
				if (depth == 0 && i != list.Count - 1)
					return -1;
			}
			return depth;
		}

		static bool IsLeaf(RichTextElement element)
		{
			return !element.IsStart;
		}

		static string GetName(Type type)
		{
			return type.Name.StartsWith("RichText", StringComparison.Ordinal) ? type.Name.Substring("RichText".Length) : type.Name;
		}

		static RichTextElement CreateElement(string name)
		{
			Type type = typeof(RichTextRun).Assembly.GetType("Sytato.RichText.RichText" + name) ?? typeof(RichTextResourceLink).Assembly.GetType("Sytato.DigitalLibrary.RichText.RichText" + name);
			return type == null || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null ? null : (RichTextElement) Activator.CreateInstance(type);
		}

		static IEnumerable<PropertyInfo> GetSimpleProperties(Type type)
		{
			return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType));
		}

		static bool IsSimple(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type == typeof(string) || type == typeof(bool) || type == typeof(int) || type == typeof(double) || type.IsEnum;
		}

		static object ParseValue(string value, Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string))
				return value;
			if (type.IsEnum)
				return Enum.Parse(type, value);
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}

namespace Sytato.RichText
{
	/// <summary>
	/// A link to a person, place or thing, with a picture of it. (The host adds it to the maker's rich text; it names
	/// the host's media.)
	/// </summary>
	public class RichTextBibleKnowledgebaseLink : RichTextElement
	{
		public BibleKnowledgebaseReference Reference { get; set; }

		public MediaReference Media { get; set; }
	}
}
