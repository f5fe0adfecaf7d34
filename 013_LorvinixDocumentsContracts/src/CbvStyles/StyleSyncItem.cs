using System;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lorvinix.Documents.Contracts.CbvStyles
{
   /// <summary>
   /// Class that represents a styleSheet item that can be synchronized.
   /// </summary>
   [ObjectiveCVisible]
   public sealed class StyleSyncItem : SyncItem, IHasTitle
   {
      /// <summary>
      /// The name of the sync service which syncs styles.
      /// </summary>
      public const string ServiceName = "CbvStyles";

      /// <summary>
      /// Initializes a new instance of the StyleSyncItem class.
      /// </summary>
      public StyleSyncItem()
      {
      }

      /// <summary>
      /// The maximum length of the style title.
      /// </summary>
      public static readonly int MaximumTitleLength = 256;

      /// <summary>
      /// Gets or sets the style's title.
      /// </summary>
      public string Title
      {
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the style's format.
      /// </summary>
      public string Format
      {
         get;
         set;
      }

      /// <summary>
      /// Makes a semantic copy of this item.
      /// </summary>
      /// <returns>A copy of this object.</returns>
      public StyleSyncItem Clone()
      {
         // The cast holds because CloneCore always returns a StyleSyncItem.
         return (StyleSyncItem)CloneCore();
      }

      /// <summary>
      /// Given an ID as a Guid, convert it to the string ID format.
      /// </summary>
      /// <param name="guid">Id of a style.</param>
      /// <returns>A string-based ID representation.</returns>
      public static string ConvertIdToString( Guid guid )
      {
         // Produces the form that TryConvertIdToGuid demands, so ids made here always convert
         // back.
         return guid.ToString();
      }

      /// <summary>
      /// Convert an id to its guid value.
      /// </summary>
      /// <param name="id">Item id.</param>
      /// <exception cref="Lorvinix.Sync.SyncItemException">Style id was not in a valid format.</exception>
      /// <returns>Id of the Style.</returns>
      public static Guid ConvertIdToGuid( string id )
      {
         // Throws instead of returning null, so ValidateCore can use it as a check.
         Guid ? guid = TryConvertIdToGuid( id );
         if( !guid.HasValue )
         {
            throw new SyncItemException( "ID must be a GUID in the default format." );
         }

         return guid.Value;
      }

      /// <summary>
      /// Tries to convert an id to its guid value.
      /// </summary>
      /// <param name="id">Item id.</param>
      /// <returns>Id of the Style or null if it isn't valid.</returns>
      public static Guid ? TryConvertIdToGuid( string id )
      {
         Guid testGuid;
         // Parsing alone is not enough: the id must also equal Guid.ToString() of the result, the
         // lower-case dashed form. Upper-case, braced or dash-free spellings of the same GUID are
         // therefore rejected.
         if( !GuidUtility.TryParse( id, out testGuid ) || id != ConvertIdToString( testGuid ) )
         {
            return null;
         }

         return testGuid;
      }

      /// <summary>
      /// Compares this instance to another item for equivalence.
      /// </summary>
      /// <param name="other">The item to compare this instance to.</param>
      /// <returns>True if the two instances represent equivalent item values.</returns>
      protected override bool IsEquivalentToCore( SyncItem other )
      {
         StyleSyncItem typedOther = other as StyleSyncItem;
         if( typedOther == null )
         {
            return false;
         }

         // Title and Format are the only fields compared here.
         return typedOther.Title == this.Title
            && typedOther.Format == this.Format;
      }

      /// <summary>
      /// Makes a semantic copy of this instance.
      /// </summary>
      /// <returns>A copy of this Style instance.</returns>
      protected override SyncItem CloneCore()
      {
         return new StyleSyncItem( this );
      }

      /// <summary>
      /// Validates the style sync item.
      /// </summary>
      protected override void ValidateCore()
      {
         // Called only for its exception; the parsed GUID is discarded.
         ConvertIdToGuid( this.Id );
      }

      private StyleSyncItem( StyleSyncItem item )
         : base( item )
      {
         this.Title = item.Title;
         this.Format = item.Format;
      }
   }
}
