/*
 * Builds identifiers for moving legacy notes into the NotesDocument format. Document GUIDs come
 * from a user id and a palette title. Revision GUIDs come from ISO 8601 sync date text. Each GUID
 * is made by GuidUtility.Create from one of two fixed namespace GUIDs and a name string. The class
 * also prefixes highlight import ids and maps a fixed set of old ARGB colour values to new ones.
 */
using System;
using System.Linq;
using Sytato.Utility;

namespace Lorvinix.Documents.Contracts.NotesDocs
{
    /// <summary>
    /// Contains helpful methods for migrating notes from legacy formats to the new NotesDocument format.
    /// </summary>
    public static class NotesMigrationUtility
    {
        public static readonly string HighlightImportIdPrefix = "Highlight:";
        public static readonly string MissingStylePaletteTitle = "Miscellaneous Highlights";
        public static readonly string MissingStylePaletteId = "8268fd7f-da37-4ace-9465-59e9be92af6c";
        /// <summary>
        /// Namespace given to GuidUtility.Create for document GUIDs; revision GUIDs use the
        /// separate namespace on the next line.
        /// </summary>
        private static readonly Guid s_notesDocumentImportNamespace = new Guid("80de6d5e-0ccd-4f40-b214-8e40c9a2006e");
        private static readonly Guid s_notesItemRevisionImportNamespace = new Guid("bd39fb8f-1357-46a8-ba7f-8a9216177cb1");

        #region Helper Methods

        public static Guid CreateDocGuidFromPaletteTitle(Int32 userId, String paletteTitle)
        {
            // Forwards the number's text, so userId 42 gives the same GUID as the string overload
            // called with "42".
            return CreateDocGuidFromPaletteTitle(userId.ToString(), paletteTitle);
        }
        public static Guid CreateDocGuidFromPaletteTitle(String userId, String paletteTitle)
        {
            // The name is userId, a slash, then paletteTitle, as in "42/Work". Pairs that join to
            // the same text, such as ("a/b", "c") and ("a", "b/c"), pass an identical name.
            return GuidUtility.Create(s_notesDocumentImportNamespace, userId + "/" + paletteTitle);
        }

        public static Guid CreateNotesItemRevisionGuidFromSyncDate(String syncDateString)
        {
            DateTime temp;
            // The parse only validates the text. The original string, not a reformatted one,
            // becomes the name, so different spellings of one instant give different names.
            if (!DateTimeUtility.TryParseIso8601(syncDateString, out temp))
            {
                throw new InvalidOperationException("syncDateString must be in Iso8601 format.");
            }
            return NotesItemRevisionGuidFromSyncDate(syncDateString);
        }

        public static Guid CreateNotesItemRevisionGuidFromSyncDate(DateTime syncDate)
        {
            // Local and Unspecified kinds are rejected before formatting, so only UTC instants
            // reach ToIso8601.
            if (syncDate.Kind != DateTimeKind.Utc)
            {
                throw new InvalidOperationException("syncDate must be UTC.");
            }
            return NotesItemRevisionGuidFromSyncDate(DateTimeUtility.ToIso8601(syncDate));
        }

        public static String CreateNotesImportIdFromHighlightImportId(String highlightImportId)
        {
            // Null or empty input returns null rather than the bare prefix; "abc" becomes
            // "Highlight:abc".
            return String.IsNullOrEmpty(highlightImportId)
                ? null
                : HighlightImportIdPrefix + highlightImportId;
        }

        public static Int32 MapOldColorValueToNewColorValue(Int32 oldArgb)
        {
            // Only the listed old values are remapped. Any other value falls through unchanged,
            // and a few listed entries map to themselves.
            switch (oldArgb)
            {
                case -65536: return -65536; 
                case -16745984: return -16744448; 
                case -16724992: return -16724992; 
                case -10035098: return -8329600; 
                case -16761447: return -16752474; 
                case -16750849: return -16744193; 
                case -12779398: return -11525756; 
                case -10050561: return -8339457; 
                case -10092340: return -8375348; 
                case -6068512: return -4220443; 
                case -10747782: return -10223546; 
                case -6750004: return -6750106; 
                case -6750208: return -5898240; 
                case -4036896: return -3374926; 
                case -6734592: return -5874432; 
                case -6711040: return -6711040; 
                case -23706: return -13184; 
                case -39424: return -26368; 
                case -39322: return -32640; 
                case -154: return -592256; 
                case -256: return -1118720; 
            }

            return oldArgb;
        }

        #endregion Helper Methods

        #region Private Methods

        /// <summary>
        /// Both public overloads end here, so the string path and the DateTime path build the name
        /// from the same ISO text.
        /// </summary>
        private static Guid NotesItemRevisionGuidFromSyncDate(String syncDateString)
        {
            return GuidUtility.Create(s_notesItemRevisionImportNamespace, syncDateString);
        }

        #endregion Private Methods
    }
}
