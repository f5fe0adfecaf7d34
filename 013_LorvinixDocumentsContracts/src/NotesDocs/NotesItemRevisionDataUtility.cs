/*
 * Adds a GetRevisionId extension that copies a revision's Id and Revision into a
 * NotesItemRevisionId, the form used in GetNotesItemsRequest.Items.
 */
namespace Lorvinix.Documents.Contracts.NotesDocs
{
    public static class NotesItemRevisionDataUtility
    {
        public static NotesItemRevisionId GetRevisionId(this NotesItemRevisionData data)
        {
            return new NotesItemRevisionId
                   {
                        Id = data.Id,
                        Revision = data.Revision
                   };
        }
    }
}
