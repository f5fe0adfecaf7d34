/*
 * Holds one revision of a bibliography entry as a JSON contract: Id and Revision guids, a document
 * and resource reference, a position range, citation fields and notes. Clone and IsEquivalentTo
 * cover every serialized property. Validate enforces the fields a stored entry needs, and
 * GetApproximateJsonByteCount estimates the serialized size without serializing. The static
 * utility class exposes the same Id and Revision pairing as an extension method.
 */
using System;
using Sytato.Utility;

namespace Lorvinix.Documents.Contracts.Bibliography
{
   using System.ComponentModel;
   using System.Linq;
   using Sytato.Utility.Json.Converters;
   using Lorvinix.Documents.Contracts.ItemRevisions;
   using Newtonsoft.Json;

   public class BibliographyItemRevisionData
   {
      /// <summary>
      /// DefaultValueHandling.Ignore omits the property when it holds Guid.Empty, so an unassigned
      /// Id or Revision does not appear in the JSON.
      /// </summary>
      [JsonConverter( typeof( GuidLowerNoDashJsonConverter ) )]
      [JsonProperty( "id", DefaultValueHandling = DefaultValueHandling.Ignore )]
      public Guid Id
      {
         get;
         set;
      }

      [JsonConverter( typeof( GuidLowerNoDashJsonConverter ) )]
      [JsonProperty( "rev", DefaultValueHandling = DefaultValueHandling.Ignore )]
      public Guid Revision
      {
         get;
         set;
      }

      [JsonProperty( "docId", NullValueHandling = NullValueHandling.Ignore )]
      public string DocumentId
      {
         get;
         set;
      }

      [JsonProperty( "resourceId", NullValueHandling = NullValueHandling.Ignore )]
      public string ResourceId
      {
         get;
         set;
      }

      [JsonProperty( "metadataVersion", NullValueHandling = NullValueHandling.Ignore )]
      public string ResourceMetadataVersion
      {
         get;
         set;
      }

      [JsonProperty( "startPosition", NullValueHandling = NullValueHandling.Ignore )]
      public string StartPosition
      {
         get;
         set;
      }

      [JsonProperty( "endPosition", NullValueHandling = NullValueHandling.Ignore )]
      public string EndPosition
      {
         get;
         set;
      }

      [JsonProperty( "citationFields", NullValueHandling = NullValueHandling.Ignore )]
      public ReadOnlyDictionary<string, string> CitationFields
      {
         get;
         set;
      }

      /// <summary>
      /// With DefaultValueHandling.Ignore and a default of false, the property is written only when
      /// it is true.
      /// </summary>
      [JsonProperty( "hideArticleCitation", DefaultValueHandling = DefaultValueHandling.Ignore )]
      [DefaultValue( false )]
      public bool HideArticleCitation
      {
         get;
         set;
      }

      [JsonProperty( "notes", NullValueHandling = NullValueHandling.Ignore )]
      public string Notes
      {
         get;
         set;
      }

      /// <summary>
      /// Pairs only Id and Revision; the content fields do not take part in the revision identity.
      /// </summary>
      public ItemRevisionId GetItemRevisionId()
      {
         return new ItemRevisionId
         {
            Id = this.Id,
            Revision = this.Revision
         };
      }

      public BibliographyItemRevisionData Clone()
      {
         // Strings are immutable and can be shared, but CitationFields is wrapped in a new
         // ReadOnlyDictionary, so the clone does not share that instance with the source.
         return new BibliographyItemRevisionData
         {
            Id = this.Id,
            Revision = this.Revision,
            DocumentId = this.DocumentId,
            ResourceId = this.ResourceId,
            StartPosition = this.StartPosition,
            EndPosition = this.EndPosition,
            ResourceMetadataVersion = this.ResourceMetadataVersion,
            HideArticleCitation = this.HideArticleCitation,
            CitationFields = this.CitationFields == null ? null : new ReadOnlyDictionary<string, string>( this.CitationFields.ToDictionary() ),
            Notes = this.Notes
         };
      }

      public bool IsEquivalentTo( BibliographyItemRevisionData other )
      {
         // A null argument yields false; otherwise every serialized property must match, including
         // Revision, so two revisions of one item are never equivalent.
         return other != null && other.Id == this.Id &&
                other.Revision == this.Revision &&
                other.DocumentId == this.DocumentId &&
                other.ResourceId == this.ResourceId &&
                other.StartPosition == this.StartPosition &&
                other.EndPosition == this.EndPosition &&
                other.HideArticleCitation == this.HideArticleCitation &&
                other.ResourceMetadataVersion == this.ResourceMetadataVersion &&
                other.CitationFields.AreEqual( this.CitationFields ) &&
                other.Notes == this.Notes;
      }

      /// <summary>
      /// Validates a data object, throwing an exception if any required fields are null.
      /// </summary>
      /// <exception cref="System.InvalidOperationException">A required field is null.</exception>
      public void Validate()
      {
         // The explicit null check gives a distinct message. IsLegalId would also reject null, and
         // it rejects an empty string, which therefore fails with the "Invalid resource id"
         // message instead.
         if( this.ResourceId == null )
         {
            throw new InvalidOperationException( "Resource Id of bibliography item cannot be null" );
         }

         if( !ResourceIdUtility.IsLegalId( this.ResourceId ) )
         {
            throw new InvalidOperationException( StringUtility.FormatInvariant( "Invalid resource id: '{0}'", ResourceId ) );
         }

         // StartPosition, EndPosition, CitationFields and Notes stay optional; only the resource
         // id, metadata version and document id are required.
         if( this.ResourceMetadataVersion == null )
         {
            throw new InvalidOperationException( "Resource metadata version of bibliography item cannot be null" );
         }

         if( this.DocumentId == null )
         {
            throw new InvalidOperationException( "Document Id of bibliography item cannot be null" );
         }
      }

      public int GetApproximateJsonByteCount()
      {
         // Starts from a fixed base; each non-null optional property adds its own constant plus
         // its value length. For example, DocumentId "abc" adds 11 + 3 = 14.
         var count = 159;

         if( this.DocumentId != null )
         {
            // Length counts UTF-16 characters, not encoded bytes, so escaped or non-ASCII text can
            // make the real JSON larger than the estimate.
            count += 11+ this.DocumentId.Length;
         }

         if( this.ResourceId != null )
         {
            count += 16 + this.ResourceId.Length;
         }

         if( this.ResourceMetadataVersion != null )
         {
            count += 20 + this.ResourceMetadataVersion.Length;
         }

         if( this.StartPosition != null )
         {
            count += 19 + this.StartPosition.Length;
         }

         if( this.EndPosition != null )
         {
            count += 17 + this.EndPosition.Length;
         }

         if( this.CitationFields != null )
         {
            // Adds a fixed amount once for the dictionary itself, then 6 plus the key and value
            // lengths per entry; one entry "a" to "bc" adds 21 + 6 + 1 + 2 = 30.
            count += 20 + 1;
            count += this.CitationFields.Sum( x => 
                                           {
                                              return 6 + x.Key.Length + x.Value.Length;
                                           } );
         }

         if( this.Notes != null )
         {
            count += 11 + this.Notes.Length;
         }

         // Added whether or not any optional property is present, so an object with only defaults
         // still returns 159 + 27 = 186.
         count += 27;

         return count;
      }
   }

   public static class BibliographyItemRevisionDataUtility
   {
      /// <summary>
      /// Returns the same pair as GetItemRevisionId but as an extension; a null argument throws
      /// NullReferenceException on the property access.
      /// </summary>
      public static ItemRevisionId GetRevisionId( this BibliographyItemRevisionData data )
      {
         return new ItemRevisionId
         {
            Id = data.Id,
            Revision = data.Revision
         };
      }
   }
}
