using Sytato.RichText;
using Sytato.Utility;
using Sytato.DigitalLibrary.Utility;

using LocalResources = Sytato.DigitalLibrary.Guides.Sections.Properties.Resources;

using Sytato.Utility.Logging;
using System.Collections.ObjectModel;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary>
    /// This class is intended to store the temporary values used by the
    /// translation and study guide sections in order to remember states of
    /// these verses when verse selection changes
    /// </summary>
    public class VerseWordSavedSettings
    {
        /// <summary>
        /// Initializes a new instance of the VerseWordSavedSettings class
        /// </summary>
        /// <param name="bIsSelected">The selected state</param>
        /// <param name="bIsExpanded">The expanded state</param>
        /// <param name="seqNotes">The notes to store.</param>
        public VerseWordSavedSettings(bool bIsSelected, bool bIsExpanded, ReadOnlyCollection<RichTextElement> seqNotes)
        {
            // Only these three values are kept per verse, so selection, panel state and notes are
            // all that survive a change of verse selection.
            IsSelected = bIsSelected;
            IsExpanded = bIsExpanded;
            // The collection is stored as given, not copied, so later changes to a caller's
            // underlying list show through here.
            Notes = seqNotes;
        }

        /// <summary>
        /// Returns or sets a value indicating whether this item is selected
        /// </summary>
        public bool IsSelected { get; set; }
        /// <summary>
        /// Returns or sets a value indicating whether this item is expanded,
        /// i.e. the side panel of the study guide is showing content
        /// </summary>
        public bool IsExpanded { get; set; }
        /// <summary>
        /// Returns or sets the rich text elements stored as notes.
        /// </summary>
        public ReadOnlyCollection<RichTextElement> Notes { get; set; }

        /// <summary>
        /// Returns a value indicating whether this instance has notes
        /// </summary>
        /// <returns>If Notes is null returns false else if Notes Count is
        /// greater than zero returns true else returns false</returns>
        public bool HasNotes()
        {
            // A null Notes and an empty Notes both count as having no notes.
            return Notes != null && Notes.Count > 0;
        }
    }
}
