/*
 * Builds rich-text element lists for exporting a guide section: a gray, uppercase level-2 heading,
 * a bold notes label followed by the caller's notes, and a de-duplicated list of references
 * gathered from NamedBy entries. The two element builders return a new read-only list that is
 * empty when their main input is null, so callers can append the result without checking.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DigitalLibrary.Resources.SemanticDataResources;
using Sytato.RichText;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    static class GuideSectionExportUtility
    {
        public static Color32 GrayColor
        {
            get { return Color32.FromRgb(170, 170, 170); }
        }
        public static Color32 LightGrayColor
        {
            get { return Color32.FromRgb(215, 215, 215); }
        }

        /// <summary>
        /// Create a section notes area.
        /// </summary>
        /// <param name="notes">the notes to add.</param>
        public static ReadOnlyCollection<RichTextElement> CreateNotesSection(IEnumerable<RichTextElement> notes)
        {
            var listElements = new List<RichTextElement>();
            if (notes != null)
            {
                // The label gets its own paragraph with an 8-unit top margin, and the end element
                // closes it so the caller's notes come after the label rather than inside it.
                listElements.AddRange(
                    new RichTextElement[]
                {
                    new RichTextParagraph { Margin = new RichTextFrameThickness(0, 8f, 0, 0) },
                    new RichTextRun { FontBold = true, Text = OurResources.PanelsExportUtilityNotesText},
                    new RichTextEndElement(),
                });
                listElements.AddRange(notes);
            }
            return listElements.AsReadOnly();
        }

        /// <summary>
        /// Creates the section heading area
        /// </summary>
        /// <param name="strTitle">the list's title.</param>
        /// <param name="strSubtitle">the list's subtitle</param>
        public static ReadOnlyCollection<RichTextElement> CreateSectionHeading(string strTitle, string strSubtitle)
        {
            var listElements = new List<RichTextElement>();
            if (strTitle != null)
            {
                var margin = new RichTextFrameThickness(0, 4, 0, 0);
                var padding = new RichTextFrameThickness(0, 4, 0, 4);
                // Runs added inside this using block become the heading's content, and the scope
                // ends when the block is disposed, so both runs must be added before it closes.
                using (listElements.AddScopedElement(new RichTextHeading { Level = 2, FontCapitals = RichTextFontCapitals.Uppercase, BackgroundColor = GrayColor, Margin = margin, Padding = padding }))
                {
                    listElements.Add(new RichTextRun { FontBold = true, Text = strTitle });
                    // The subtitle is appended only when non-empty, so the title "Genesis" with
                    // the subtitle "Overview" gives "Genesis | Overview" and no trailing separator
                    // appears without a subtitle.
                    if (!string.IsNullOrEmpty(strSubtitle))
                    {
                        listElements.Add(new RichTextRun { FontBold = true, Text = " | " + strSubtitle });
                    }
                }
            }
            return listElements.AsReadOnly();
        }

        /// <summary>
        /// Gets a copy of the given DataTypeReferences minus any duplicates, etc.
        /// </summary>
        public static ReadOnlyCollection<DataTypeReference> ConsolidateNamedBysReferences(IEnumerable<NamedBy> namedBy)
        {
            // Distinct keeps the first occurrence of each reference in source order and compares
            // with the reference type's default equality, while a null namedBy throws from
            // SelectMany.
            return namedBy.SelectMany((x) => x.References).Distinct().ToList().AsReadOnly();
        }
    }
}
