using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ReadingProgress
{
   /// <summary>
   /// The reading progress data that specifies a range of positions.
   /// </summary>
   public sealed class ReadingProgressRange : IHasEquivalence<ReadingProgressRange>
   {
      /// <summary>
      /// Maximum position.
      /// </summary>
      public const int c_maxPosition = 1000000;

      /// <summary>
      /// Gets or sets the starting position of the range.
      /// </summary>
      [JsonProperty( "start", NullValueHandling = NullValueHandling.Ignore )]
      public int StartPosition
      {
         // StartPosition and EndPosition are ints, so they are never null and NullValueHandling
         // never leaves them out.
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the ending position of the range.
      /// </summary>
      [JsonProperty( "end", NullValueHandling = NullValueHandling.Ignore )]
      public int EndPosition
      {
         get;
         set;
      }

      /// <summary>
      /// Determines if this instance represents an item with the same value as another.
      /// </summary>
      /// <param name="value">The other item.</param>
      /// <returns>True if both instances are equivalent.</returns>
      public bool IsEquivalentTo( ReadingProgressRange value )
      {
         return value != null && value.StartPosition == StartPosition && value.EndPosition == EndPosition;
      }
      
      /// <summary>
      /// Returns a semantic copy of this instance.
      /// </summary>
      /// <returns>A copy of this instance.</returns>
      public ReadingProgressRange Clone()
      {
         return new ReadingProgressRange()
         {
            StartPosition = this.StartPosition,
            EndPosition = this.EndPosition
         };
      }

      /// <summary>
      /// Throws an exception if any fields are invalid.
      /// </summary>
      /// <exception cref="Lorvinix.Sync.SyncItemException">A field has an invalid value.</exception>
      public void Validate()
      {
         // Both ends must lie between 0 and 1,000,000 inclusive, and the end may equal the start.
         // So 5 to 5 is valid, but 6 to 5 is not. Bounds are checked first so that the message
         // names the end that is out of range.
         if( StartPosition < 0 || StartPosition > c_maxPosition )
         {
            throw new SyncItemException( "Start position is out of bounds" );
         }

         if( EndPosition < 0 || EndPosition > c_maxPosition )
         {
            throw new SyncItemException( "End position is out of bounds" );
         }

         if( EndPosition < StartPosition )
         {
            throw new SyncItemException( "End position is before start position" );
         }
      }
   }
}
