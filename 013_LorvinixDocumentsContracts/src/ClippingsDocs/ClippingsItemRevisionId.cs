using System;
using System.Collections.Generic;
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ClippingsDocs
{
   /// <summary>
   /// Converts a ClippingsItemRevisionId instance to JSON and back.
   /// </summary>
   public sealed class ClippingsItemRevisionIdJsonConverter : JsonConverter
   {
      /// <summary>
      /// Returns true if the specified type can be handled by this converter.
      /// </summary>
      /// <param name="objectType">The type under consideration.</param>
      /// <returns>True if the type can be handled by this converter.</returns>
      public override bool CanConvert( Type objectType )
      {
         return objectType == typeof( ClippingsItemRevisionId );
      }

      /// <summary>
      /// Writes the specified object out JSON.
      /// </summary>
      /// <param name="writer">The writer</param>
      /// <param name="value">The value to be written.</param>
      /// <param name="serializer">The serializer.</param>
      public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
      {
         // Writes exactly the two properties "id" and "rev" as lower-case, dash-free GUID strings,
         // and ReadJson accepts only those names, so the two methods must change together. The
         // class carries this converter, so Json.NET uses it for this type and the property
         // attributes below do not shape its JSON.
         ClippingsItemRevisionId id = (ClippingsItemRevisionId)value;
         writer.WriteStartObject();
         writer.WritePropertyName( "id" );
         writer.WriteValue( GuidUtility.ToLowerNoDashString( id.Id ) );
         writer.WritePropertyName( "rev" );
         writer.WriteValue( GuidUtility.ToLowerNoDashString( id.Revision ) );
         writer.WriteEndObject();
      }

      /// <summary>
      /// Reads a value from JSON.
      /// </summary>
      /// <param name="reader">The reader</param>
      /// <param name="objectType">The expected type of the value.</param>
      /// <param name="existingValue">The existing value.</param>
      /// <param name="serializer">The serializer.</param>
      /// <returns>Returns the expected type of the value already read.</returns>
      /// <exception cref="System.FormatException">Unexpected JSON format</exception>
      public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
      {
         // A JSON null becomes a null reference, not an instance with empty GUIDs.
         if( reader.TokenType == JsonToken.Null )
         {
            return null;
         }

         if( reader.TokenType == JsonToken.StartObject )
         {
            ClippingsItemRevisionId id = new ClippingsItemRevisionId();
            bool gotId = false;
            bool gotRev = false;
            // Steps past StartObject. Each branch below reads the value and then one more token,
            // leaving the reader on the next property name or on EndObject. EndObject ends the
            // loop and is where the reader must be left when ReadJson returns.
            reader.Read();
            while( reader.TokenType == JsonToken.PropertyName )
            {
               // Names are matched exactly and case-sensitively, and any other name fails the
               // whole read. If a name repeats, the later value wins.
               if( Object.Equals( reader.Value, "id" ) )
               {
                  reader.Read();
                  if( reader.TokenType == JsonToken.String )
                  {
                     id.Id = GuidUtility.FromLowerNoDashString( (string)reader.Value );
                     gotId = true;
                  }
                  else
                  {
                     throw new FormatException( "Property 'id' has wrong type." );
                  }

                  reader.Read();
               }
               else if( Object.Equals( reader.Value, "rev" ) )
               {
                  reader.Read();
                  if( reader.TokenType == JsonToken.String )
                  {
                     id.Revision = GuidUtility.FromLowerNoDashString( (string)reader.Value );
                     gotRev = true;
                  }
                  else
                  {
                     throw new FormatException( "Property 'rev' has wrong type." );
                  }

                  reader.Read();
               }
               else
               {
                  throw new FormatException( "Unexpected property name " + reader.Value );
               }
            }

            // Both properties are required, in either order, so an empty object throws here.
            if( !gotId )
            {
               throw new FormatException( "Missing required 'id'." );
            }
            if( !gotRev )
            {
               throw new FormatException( "Missing required 'rev'." );
            }
            return id;
         }

         // Any other token, such as a bare string or number, is rejected.
         throw new FormatException( "Unexpected " + reader.TokenType );
      }
   }


   /// <summary>
   /// The ID for a clipping item revision.
   /// </summary>
   [JsonConverter( typeof( ClippingsItemRevisionIdJsonConverter ) )]
   public sealed class ClippingsItemRevisionId : IHasEquivalence<ClippingsItemRevisionId>
   {
      /// <summary>
      /// Compares items based only upon their Id.
      /// </summary>
      public static readonly IEqualityComparer<ClippingsItemRevisionId> IdentityComparer = new IdentityComparerImpl();

      /// <summary>
      /// Compares items based on their Id and revision.
      /// </summary>
      public static readonly IEqualityComparer<ClippingsItemRevisionId> EquivalenceComparer = new EquivalenceComparerImpl();

      /// <summary>
      /// Matches on Id alone, so two revisions of the same item compare equal.
      /// </summary>
      private sealed class IdentityComparerImpl : IEqualityComparer<ClippingsItemRevisionId>
      {
         public bool Equals( ClippingsItemRevisionId x, ClippingsItemRevisionId y )
         {
            if( x == null )
            {
               return y == null;
            }

            return y != null && x.Id == y.Id;
         }

         public int GetHashCode( ClippingsItemRevisionId obj )
         {
            return obj.Id.GetHashCode();
         }
      }

      /// <summary>
      /// Matches on both Id and Revision. Under both comparers, two nulls compare equal.
      /// </summary>
      private sealed class EquivalenceComparerImpl : IEqualityComparer<ClippingsItemRevisionId>
      {
         public bool Equals( ClippingsItemRevisionId x, ClippingsItemRevisionId y )
         {
            if( x == null )
            {
               return y == null;
            }

            return y != null && x.Id == y.Id && x.Revision == y.Revision;
         }

         public int GetHashCode( ClippingsItemRevisionId obj )
         {
            return HashCodeUtility.CombineHashCodes( obj.Id.GetHashCode(), obj.Revision.GetHashCode() );
         }
      }

      /// <summary>
      /// Initializes a new instance of the ClippingsItemRevisionId class.
      /// </summary>
      public ClippingsItemRevisionId()
      {
      }

      /// <summary>
      /// The unique ID for this item.
      /// </summary>
      [JsonConverter( typeof( GuidLowerNoDashJsonConverter ) )]
      [JsonProperty( "id", Required = Required.Always )]
      public Guid Id
      {
         get;
         set;
      }

      /// <summary>
      /// The revision ID.
      /// </summary>
      [JsonConverter( typeof( GuidLowerNoDashJsonConverter ) )]
      [JsonProperty( "rev", Required = Required.Always )]
      public Guid Revision
      {
         get;
         set;
      }

      /// <summary>
      /// Returns a semantic copy of this instance.
      /// </summary>
      /// <returns>A copy of this instance.</returns>
      public ClippingsItemRevisionId Clone()
      {
         // Id and Revision are Guid values, so the copy shares no state with this instance.
         return new ClippingsItemRevisionId( this );
      }

      /// <summary>
      /// Determines if this instance represents an item with the same revision ID as another.
      /// </summary>
      /// <param name="other">The other item.</param>
      /// <returns>True if both instances are equivalent.</returns>
      public bool IsEquivalentTo( ClippingsItemRevisionId other )
      {
         // Same rule as EquivalenceComparer, except that a null argument is never equivalent.
         return other != null && other.Id == this.Id && other.Revision == this.Revision;
      }

      private ClippingsItemRevisionId( ClippingsItemRevisionId source )
      {
         this.Id = source.Id;
         this.Revision = source.Revision;
      }
   }
}
