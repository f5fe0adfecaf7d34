using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary>An immutable represenation of a grouping of entries for the LiteraryTyping section.</summary>
    [ObjectiveCVisible]
    public sealed class LiteraryTypingGroup
    {
        private readonly string m_strTitle;
        private readonly ReadOnlyCollection<LiteraryTypingEntry> m_listEntries;

        /// <summary>The group's title.</summary>
        public string Title
        {
            get { return m_strTitle; }
        }

        /// <summary>The group's entries.</summary>
        public ReadOnlyCollection<LiteraryTypingEntry> Entries
        {
            get { return m_listEntries; }
        }

        /// <summary>Construct a populated LiteraryTypingGroup</summary>
        /// <param name="strTitle">the title for the group</param>
        /// <param name="seqEntries">the entries for the group</param>
        public LiteraryTypingGroup(string strTitle, IEnumerable<LiteraryTypingEntry> seqEntries)
        {
            // A null title and an empty title are rejected separately so the caller sees which
            // rule failed; whitespace-only titles are accepted.
            if (strTitle == null)
            {
                throw new ArgumentNullException("strTitle");
            }
            if (strTitle.Length == 0)
            {
                throw new ArgumentException("value must not be empty.", "strTitle");
            }
            if (seqEntries == null)
            {
                throw new ArgumentNullException("seqEntries");
            }
            m_strTitle = strTitle;
            // Copying into a new list means later changes to the caller's sequence don't show
            // through Entries, and a lazy sequence is enumerated exactly once, here.
            m_listEntries = seqEntries.ToList().AsReadOnly();
        }
    }
}
