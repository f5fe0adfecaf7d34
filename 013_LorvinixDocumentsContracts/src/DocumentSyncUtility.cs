namespace Lorvinix.Documents.Contracts
{
	using System;
	using Sytato.Utility;
	using Lorvinix.Sync;

	/// <summary>
	/// Utilities useful to the consumers of Lorvinix.Documents contracts.
	/// </summary>
	public static class DocumentSyncUtility
	{
		/// <summary>
		/// Prefix is matched ordinally, so it is case-sensitive.
		/// </summary>
		const string c_documentIdPrefix = "Document:";

		/// <summary>
		/// Converts a Sync 2 dataKey extracted from a document sync item to its corresponding resource ID.
		/// </summary>
		/// <param name="documentId">The data key.</param>
		/// <returns>The converted GUID resource ID.</returns>
		/// <exception cref="SyncItemException">Thrown if the <paramref name="documentId" /> is not in the expected Sync 2 format.</exception>
		/// <remarks>
		/// This converter expects dataKeys to start with <c>Document:</c>, followed by the document's kind and then by a colon and the
		/// document's GUID resource ID in lower case N form (no dashes).
		/// </remarks>
		public static Guid ConvertDocumentIdToGuid(string documentId)
		{
			// Expected form is Document:<kind>:<32 lowercase hex digits>. The kind itself is not
			// checked.
			if ( documentId == null )
				throw new SyncItemException("Document ID cannot be null.");
			if ( !documentId.StartsWith(c_documentIdPrefix, StringComparison.Ordinal) )
				throw new SyncItemException("Invalid document ID.");

			// Only text after the last colon is taken as the GUID, so everything between the
			// prefix and that colon counts as the kind.
			var guidString = documentId.Substring(documentId.LastIndexOf(':') + 1);
			Guid guid;
			// Round-tripping through ToString("N") rejects uppercase, dashed or braced forms. As a
			// result, only the exact lowercase 32-digit form is accepted.
			if ( !GuidUtility.TryParse(guidString, out guid) || guidString != guid.ToString("N") )
				throw new SyncItemException("Cannot parse GUID from specified document ID.");

			return guid;
		}

		/// <summary>
		/// Converts a Sync 2 dataKey extracted from a document sync item to its corresponding resource ID. This overload does
		/// not throw exceptions when converting an invalid id.
		/// </summary>
		/// <param name="documentId">The data key.</param>
		/// <returns>The converted GUID resource ID; otherwise, <see langword="null"/> if the <paramref name="documentId" /> is not in the expected
		/// Sync 2 format.</returns>
		/// <remarks>
		/// This converter expects dataKeys to start with <c>Document:</c>, followed by the document's kind and then by a colon and the
		/// document's GUID resource ID in lower case N form (no dashes).
		/// </remarks>
		public static Guid? TryConvertDocumentIdToGuid( string documentId )
		{
			// Same rules as ConvertDocumentIdToGuid, but returns null instead of throwing.
			if ( documentId == null )
				return null;

			if ( !documentId.StartsWith( c_documentIdPrefix, StringComparison.Ordinal ) )
				return null;

			var guidString = documentId.Substring( documentId.LastIndexOf( ':' ) + 1 );
			Guid guid;
			if ( !GuidUtility.TryParse( guidString, out guid ) || guidString != guid.ToString( "N" ) )
				return null;

			return guid;
		}

		/// <summary>
		/// Converts a resource ID (well actually a document ID that has the same GUID value as its corresponding
		/// resource ID) to a document ID.
		/// </summary>
		/// <param name="documentKindName">The kind of the document.</param>
		/// <param name="guid">The resource ID of a document or the document ID that has the same GUID value of
		/// a document's resource ID.</param>
		/// <returns>A Sync 2 style document ID that corresponds to the GUID value provided.</returns>
		public static string ConvertGuidToDocumentId(string documentKindName, Guid guid)
		{
			// Produces the exact form that the converters above accept. For example, kind "Note"
			// gives Document:Note:<guid in N form>.
			return c_documentIdPrefix + documentKindName + ":" + guid.ToString("N");
		}
	}
}
