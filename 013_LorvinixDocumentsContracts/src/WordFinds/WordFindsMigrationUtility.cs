/*
 * Migrates a word find stored as XML into a WordFindSyncItem. LoadFromXml reads the grid,
 * settings, word lists and passage. It relies on small helpers that return a required element or
 * attribute or throw a FormatException naming what is missing. Failures from the value parsers,
 * such as int.Parse or the enum parser, propagate unchanged. GetRankFromPositionIndex turns a
 * zero-based position into a rank spaced by WordFindSyncItem.DefaultRankGap.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Sytato.Utility;
using System.Xml.Linq;
using Sytato.Utility.IfNotNull;

namespace Lorvinix.Documents.Contracts.WordFinds
{
	public static class WordFindsMigrationUtility
	{
		public static readonly string MissingResourceId = "MissingResourceId";

		/// <summary>
		/// Ranks start at one gap rather than zero: index 0 gives DefaultRankGap, and index 2 gives
		/// three times it.
		/// </summary>
		public static long GetRankFromPositionIndex(long positionIndex)
		{
			return (positionIndex + 1L) * WordFindSyncItem.DefaultRankGap;
		}
		public static WordFindSyncItem LoadFromXml(string xml)
		{
			XElement root = XElement.Parse(xml);
			XElement wordFindDataElement = root.Element("word-find-data");

			// Returns null rather than throwing when word-find-data is absent; the input must
			// still be well-formed XML, or XElement.Parse throws first.
			if (wordFindDataElement == null)
				return null; // empty. No word finds

			XElement settingsElement = GetRequiredElement(wordFindDataElement, "settings");
			XElement wordGridElement = wordFindDataElement.Element("word-grid");
			if (wordGridElement == null)
				throw CreateMissingElementException("word-grid");

			string gridValue = GetRequiredAttributeValue(wordGridElement, "value");
			int rows = GetRequiredAttributeValue(wordGridElement, "rows", int.Parse);
			List<string> rowStrings = new List<string>();

			if (rows > 0)
			{
				// Rows are equal-width slices of the flat value, and integer division drops any
				// remainder. For example, "ABCDEFG" with rows 2 gives width 3 and rows "ABC" and
				// "DEF", losing "G". Zero or negative rows leave the grid empty.
				int rowWidth = gridValue.Length / rows;
				foreach (int rowIndex in Enumerable.Range(0, rows))
				{
					string row = gridValue.Substring(rowIndex * rowWidth, rowWidth);
					rowStrings.Add(row);
				}
			}

			ReadOnlyCollection<string> grid = new ReadOnlyCollection<string>(rowStrings);

			XElement availableWordsElement = GetRequiredElement(wordFindDataElement, "available-words");
			XElement removedWordsElement = GetRequiredElement(wordFindDataElement, "removed-words");
			Dictionary<string, Word> words = new Dictionary<string, Word>();

			// Available words are inserted first, so a root also listed under removed-words is
			// overwritten by the removed entry and ends with IsRemoved true.
			InsertWords(availableWordsElement, words, removed: false);
			InsertWords(removedWordsElement, words, removed: true);

			XElement passageElement = GetRequiredElement(wordFindDataElement, "passage");
            XAttribute passageValueAttribute = passageElement.Attribute("value");
			string passageValue = passageValueAttribute.IfNotNull(_ => _.Value);
			// A passage element without a value attribute yields an empty passage instead of an
			// exception.
			if (passageValueAttribute == null || passageValue == null)
				passageValue = "";

			// The resource-id element is read from the root, not from word-find-data, and an empty
			// value becomes null. References always starts empty.
			return new WordFindSyncItem
			{
				// This may not be present, in which case it is null
				ResourceId = root.Element("resource-id").IfNotNull(x => !String.IsNullOrEmpty(x.Value) ? x.Value : null),

				Culture = GetRequiredAttributeValue(settingsElement, "culture"),
				Display = GetRequiredAttributeValue(settingsElement, "display", Sytato.Utility.EnumUtility.Parse<WordFindDisplay>),
				Size = GetRequiredAttributeValue(settingsElement, "size", Sytato.Utility.EnumUtility.Parse<WordFindSize>),
				AllowUp = GetOptionalBooleanAttributeValue(settingsElement, "allow-up"),
				AllowLeft = GetOptionalBooleanAttributeValue(settingsElement, "allow-left"),
				AllowDiagonals = GetOptionalBooleanAttributeValue(settingsElement, "allow-diagonals"),
				AllowBackwards = GetOptionalBooleanAttributeValue(settingsElement, "allow-backwards"),
				Grid = grid,
				Words = new Sytato.Utility.ReadOnlyDictionary<string, Word>(words),
				Passage = passageValue,
				References = new ReadOnlyCollection<string>(new string[0])
			};

		}

		/// <summary>
		/// Keys each word by its root attribute, so a repeated root within one list keeps the last
		/// element. Every attribute is required, and weight is parsed with the invariant culture so
		/// "0.5" reads the same under any locale.
		/// </summary>
		private static void InsertWords(XElement source, Dictionary<string, Word> words, bool removed)
		{
			foreach (XElement wordElement in source.Elements())
			{
				string root = GetRequiredAttributeValue(wordElement, "root");
				Word word = new Word
				{
					Culture = GetRequiredAttributeValue(wordElement, "culture"),
					Content = GetRequiredAttributeValue(wordElement, "content"),
					Weight = GetRequiredAttributeValue(wordElement, "weight", ParseDouble),
					Direction = GetRequiredAttributeValue(wordElement, "direction", Sytato.Utility.EnumUtility.Parse<WordDirection>),
					Angle = GetRequiredAttributeValue(wordElement, "angle", Sytato.Utility.EnumUtility.Parse<WordAngle>),
					RowStart = GetRequiredAttributeValue(wordElement, "row-start", int.Parse),
					RowEnd = GetRequiredAttributeValue(wordElement, "row-end", int.Parse),
					ColumnStart = GetRequiredAttributeValue(wordElement, "column-start", int.Parse),
					ColumnEnd = GetRequiredAttributeValue(wordElement, "column-end", int.Parse),
					IsFound = GetRequiredAttributeValue(wordElement, "is-found", bool.Parse),
					IsPlaced = GetRequiredAttributeValue(wordElement, "is-placed", bool.Parse),
					IsRemoved = removed
				};

				words[root] = word;
			}
		}

		private static XElement GetRequiredElement(XElement fatherElement, string elementName)
		{
			XElement result = fatherElement.Element(elementName);
			if (result == null)
				throw CreateMissingElementException(elementName);

			return result;
		}

		private static string GetRequiredAttributeValue(XElement element, string attributeName)
		{
			return GetRequiredAttributeValue(element, attributeName, str => str);
		}

		/// <summary>
		/// Throws the missing-attribute FormatException before calling transform; exceptions from
		/// transform itself are not wrapped.
		/// </summary>
		private static T GetRequiredAttributeValue<T>(XElement element, string attributeName, Func<string, T> transform)
		{
			XAttribute attribute = element.Attribute(attributeName);
			if (attribute == null || attribute.Value == null)
				throw CreateMissingAttributeException(attributeName, element.Name.LocalName);

			return transform(attribute.Value);
		}

		private static double ParseDouble(string s)
		{
			return double.Parse(s, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Missing or unparsable values read as false: the string cast of a null attribute gives
		/// null, TryParse fails, and result stays false. Accepted text is "true" or "false" in any
		/// case.
		/// </summary>
		private static bool GetOptionalBooleanAttributeValue(XElement element, string attributeName)
		{
			bool result;
			bool.TryParse((string)element.Attribute(attributeName), out result);
			return result;
		}

		/// <summary>
		/// Returns the exception rather than throwing it; each caller throws it at the call site.
		/// </summary>
		private static FormatException CreateMissingElementException(string element)
		{
			return new FormatException("Missing element \"" + element + "\" in XML word find source.");
		}

		private static FormatException CreateMissingAttributeException(string attribute, string element)
		{
			return new FormatException("Missing attribute \"" + attribute + "\" in element \"" + element + "\" in XML word find source.");
		}

	}
}
