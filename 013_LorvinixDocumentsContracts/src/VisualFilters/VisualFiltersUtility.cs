/*
 * Parses a visual filter from XML into a VisualFilterSyncItem, and checks names against a fixed
 * set of system style names. LoadFromXml returns null unless both "search-kind" and "queries" are
 * present. Otherwise it fills the search kind, optional flags, an optional reference range, a
 * required resource list, optional morphology and markup selection, and one query per child of
 * "queries". Style names in the XML are turned into paths by the caller's getStylePathFromName.
 * Missing required parts throw FormatException from the private helpers, and malformed values
 * throw from calls such as bool.Parse.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sytato.Utility.IfNotNull;
using Sytato.Utility;

namespace Lorvinix.Documents.Contracts.VisualFilters
{
    public sealed class VisualFiltersUtility
    {
        /// <summary>
        /// getStylePathFromName is called once for each non-empty markup style token before a "#",
        /// and once for each query.
        /// </summary>
        public static VisualFilterSyncItem LoadFromXml(string xml, Func<string, string> getStylePathFromName)
        {
            VisualFilterSyncItem result = null;
            // Malformed XML throws at this point, before any check that could otherwise yield a
            // null result.
            XElement document = XElement.Parse(xml);
            XElement typeElement = document.Element("search-kind");
            XElement queriesElements = document.Element("queries");
            // Only these two elements decide whether a result is built. A document missing either
            // one yields null rather than an exception, even if other required parts are absent.
            if (typeElement != null && queriesElements != null)
            {
                // Search kind is parsed as an enum ignoring case. The two flags come from optional
                // elements, are stored as nullable booleans, and are parsed with bool.Parse, which
                // throws on anything but true or false.
                result = new VisualFilterSyncItem
                {
                    SearchKind = EnumUtility.Parse<VisualFilterSearchKind>(typeElement.Value, CaseSensitivity.IgnoreCase),
                    MatchCase = document.Element("match-case").IfNotNull<XElement, bool?>(x => bool.Parse(x.Value)),
                    MatchForms = document.Element("match-all-word-forms").IfNotNull<XElement, bool?>(x => bool.Parse(x.Value)),
                };
                XElement rangeElement = document.Element("reference-range");
                if (rangeElement != null)
                {
                    VisualFilterRange range = new VisualFilterRange();
                    // The element text is itself a parameters string. Title, References and
                    // IsUserDefined must all be keys in it, or a FormatException names the missing
                    // key.
                    ParametersDictionary rangeElementParameters = new ParametersDictionary(rangeElement.Value);
                    string title;
                    if (!rangeElementParameters.TryGetValue("Title", out title))
                        throw CreateMissingAttributeException("Title", "reference-range");
                    range.Title = title;
                    string referencesText;
                    if (!rangeElementParameters.TryGetValue("References", out referencesText))
                        throw CreateMissingAttributeException("References", "reference-range");
                    // References are separated by spaces. For "A  B", the double space produces an
                    // empty entry that is removed, leaving two references. If none remain, the
                    // range stores null instead of an empty collection.
                    var referencesList = new List<string>(referencesText.Split(' '));
                    // Remove empty strings, which come from instances of multiple spaces in a row.
                    referencesList.RemoveWhere(x => x.IsNullOrEmpty());
                    range.References = referencesList.ToReadOnlyCollection().NullIfEmpty();
                    string isUserDefinedText;
                    if (!rangeElementParameters.TryGetValue("IsUserDefined", out isUserDefinedText))
                        throw CreateMissingAttributeException("IsUserDefined", "reference-range");
                    // Text other than a boolean literal throws FormatException from bool.Parse.
                    range.IsUserDefined = bool.Parse(isUserDefinedText);
                    result.Range = range;
                }
                
                // "saved-resource-list-provider" is required. Its text is read as a parameters
                // string and handed to ResourceList.LoadFromParametersDictionary, so a composite
                // list nests further parameter strings inside it.
                result.ResourceList = Lorvinix.Documents.Contracts.ResourceLists.ResourceList.LoadFromParametersDictionary(new ParametersDictionary(GetRequiredElementValue(document, "saved-resource-list-provider")));
                // Morphology is optional and stored as raw element text.
                result.Morph = document.Element("selected-morphology").IfNotNull(x => x.Value);
                XElement markupAndFieldsElement = document.Element("selected-markup-and-fields");
                if (markupAndFieldsElement != null)
                {
                    VisualFilterSelection selection = new VisualFilterSelection();
                    // Tokens before the first ";" are style names and tokens after it are field
                    // names. A "#" token stops the scan. For "Red Box ; Title # Extra", styles get
                    // the paths for Red and Box, fields get Title, and Extra is ignored.
                    bool fieldMode = false;
                    List<string> fieldsList = new List<string>();
                    List<string> markupStyleList = new List<string>();
                    var markupAndFields = markupAndFieldsElement.Value;
                    foreach (string current in StringUtility.SplitOnWhitespace(markupAndFields))
                    {
                        if (current == ";")
                        {
                            fieldMode = true;
                        }
                        else
                        {
                            if (current == "#") break;
                            if (fieldMode)
                                fieldsList.Add(current);
                            else
                            {
                                // An empty style token is skipped so the callback never receives
                                // an empty name.
                                if (current != "")
                                    markupStyleList.Add(getStylePathFromName(current));
                            }
                        }
                    }

                    selection.Styles = markupStyleList.AsReadOnly().NullIfEmpty();
                    selection.Fields = fieldsList.AsReadOnly().NullIfEmpty();
                    // A selection with neither styles nor fields is stored as null. For example,
                    // text containing only ";" leaves Selection unset.
                    result.Selection = selection.Styles == null && selection.Fields == null ? null : selection;
                }
                
                // Every child of "queries" becomes a query, whatever its element name. Each child
                // needs a "formatting-style" attribute and a "text" child element, or
                // FormatException is thrown. An empty style path or empty text is stored as null.
                var queriesList = queriesElements.Elements()
                                      .Select(
                                          queryElement => new VisualFilterQuery
                                          {
                                              Style = 
                                                  getStylePathFromName(GetRequiredAttributeValue(queryElement, "formatting-style"))
                                                      .NullIfEmpty(),
                                              Text = GetRequiredElementValue(queryElement, "text").NullIfEmpty()
                                          }).ToList();

                result.Queries = queriesList.AsReadOnly();
            }
            
            return result;
        }
        
        /// <summary>
        /// Uses the default string comparer, so IsSystemStyleName matches names ordinally and
        /// case-sensitively. LoadFromXml does not consult this set.
        /// </summary>
        private static readonly HashSet<string> s_systemStyleNames = new HashSet<string>
            {
                "BlueForeground",
                "BrownForeground",
                "GrayForeground",
                "GreenForeground",
                "OrangeForeground",
                "PinkForeground",
                "PurpleForeground",
                "RedForeground",
                "YellowForeground",
                "Blue",
                "Green",
                "Orange",
                "Purple",
                "Red",
                "Yellow",
                "AllCaps",
                "BlueUnderline",
                "BoldText",
                "Box",
                "Brackets",
                "ColorBox",
                "DoubleBox",
                "DoubleUnderline",
                "Exclamation",
                "GreenUnderline",
                "InlinePointers",
                "LargeText",
                "LeftMarginBarRed",
                "LeftMarginPointer",
                "NewlineBeforeAndAfter",
                "OnFire",
                "OrangeOutline",
                "OrangeWavyUnderline",
                "Outline",
                "PencilUnderline",
                "Question",
                "RedUnderline",
                "Shadow",
                "Strike",
                "TripleUnderline",
                "YellowGlow",
                "BlueHighlighter",
                "BrownHighlighter",
                "GrayHighlighter",
                "GreenHighlighter",
                "OrangeHighlighter",
                "PinkHighlighter",
                "PurpleHighlighter",
                "RedHighlighter",
                "YellowHighlighter",
                "Atonement",
                "Believe",
                "Bless",
                "Blood",
                "ComingOfTheLord",
                "Covenant",
                "Cry",
                "Curse",
                "DayOfTheLord",
                "Death",
                "EternalLife",
                "God",
                "Gospel",
                "Grace",
                "Holy",
                "HolySpirit",
                "Israel",
                "JesusChrist",
                "Kingdom",
                "Land",
                "Law",
                "Listen",
                "Love",
                "Location",
                "Nations",
                "Pray",
                "Redeem",
                "Remnant",
                "Righteous",
                "Sign",
                "Sin",
                "Suffer",
                "Tabernacle",
                "Wrath"
            };

        /// <summary>
        /// Returns the named child element, or throws the same missing-element FormatException as
        /// the value helpers.
        /// </summary>
        private static XElement GetRequiredElement(XElement fatherElement, string elementName)
        {
            XElement result = fatherElement.Element(elementName);
            if (result == null)
                throw CreateMissingElementException(elementName);
            return result;
        }
        
        private static string GetRequiredElementValue(XElement fatherElement, string elementName)
        {
            return GetRequiredElementValue(fatherElement, elementName, s => s);
        }

        /// <summary>
        /// The transform runs only after the element is found, and receives the element's full text
        /// value.
        /// </summary>
        private static T GetRequiredElementValue<T>(XElement fatherElement, string elementName, Func<string, T> transform)
        {
            XElement element = fatherElement.Element(elementName);
            if (element == null)
                throw CreateMissingElementException(elementName);
            return transform(element.Value);
        }

        private static string GetRequiredAttributeValue(XElement element, string attributeName)
        {
            return GetRequiredAttributeValue(element, attributeName, str => str);
        }

        /// <summary>
        /// The exception names both the attribute and the element's local name without its
        /// namespace, so the caller can locate the gap.
        /// </summary>
        private static T GetRequiredAttributeValue<T>(XElement element, string attributeName, Func<string, T> transform)
        {
            XAttribute result = element.Attribute(attributeName);
            if (result == null || result.Value == null)
                throw CreateMissingAttributeException(attributeName, element.Name.LocalName);
            return transform(result.Value);
        }

        private static FormatException CreateMissingElementException(string element)
        {
            return new FormatException("Missing element \"" + element + "\" in XML word find source.");
        }

        private static FormatException CreateMissingAttributeException(string attribute, string element)
        {
            return new FormatException(
                "Missing attribute \"" + attribute + "\" in element \"" + element + "\" in XML word find source.");
        }
        
        /// <summary>
        /// Returns true only for an exact, case-sensitive match. "Red" matches but "red" does not,
        /// and a null name returns false.
        /// </summary>
        public static bool IsSystemStyleName(string styleName)
        {
            return s_systemStyleNames.Contains(styleName);
        }
    }
}
