using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.PassageLists
{
   /// <summary>
   /// Represents a passage quiz result.
   /// </summary>
   public sealed class PassageQuizResult
   {
      /// <summary>
      /// Creates an instance of a quiz result.
      /// </summary>
      public PassageQuizResult()
      {
      }

      /// <summary>
      /// Determines if a passage quiz result is equal to this instance.
      /// </summary>
      /// <param name="other">The item to check for equivalence.</param>
      /// <returns>True if the instances are equal.</returns>
      public bool IsEquivalentTo( PassageQuizResult other )
      {
         // The nullable fields compare equal when both are null.
         return other != null && this.WordCount == other.WordCount &&
                this.WordsCorrect == other.WordsCorrect &&
                this.TimeElapsed == other.TimeElapsed;
      }

      /// <summary>
      /// Returns a semantic copy of this instance.
      /// </summary>
      /// <returns>A copy of this instance.</returns>
      public PassageQuizResult Clone()
      {
         return new PassageQuizResult( this );
      }

      /// <summary>
      /// Validates the current instance.
      /// </summary>
      public void Validate()
      {
         // Only zero is rejected here. Because WordCount is a non-nullable long, a missing "count"
         // property leaves it at 0 and fails this check.
         if( WordCount == 0 )
         {
            throw new SyncItemException( "Word count for quiz result must be at least 1" );
         }
         // A missing "correct" or "time" property deserializes to null, so both must be present.
         if( WordsCorrect == null )
         {
            throw new SyncItemException( "Words correct must not be null" );
         }
         if( TimeElapsed == null )
         {
            throw new SyncItemException( "Time elapsed must not be null" );
         }
      }

      private PassageQuizResult( PassageQuizResult source )
      {
         // All three fields are value types, so the copy is independent of the source.
         this.WordCount = source.WordCount;
         this.WordsCorrect = source.WordsCorrect;
         this.TimeElapsed = source.TimeElapsed;
      }

      /// <summary>
      /// Gets the number of words in the passage.
      /// </summary>
      [JsonProperty( "count", NullValueHandling = NullValueHandling.Ignore )]
      public long WordCount
      {
         get;
         set;
      }

      /// <summary>
      /// Gets how many words the person got correct from the result.
      /// </summary>
      [JsonProperty( "correct", NullValueHandling = NullValueHandling.Ignore )]
      public long ? WordsCorrect
      {
         get;
         set;
      }

      /// <summary>
      /// Gets how long it took the person to take the quiz.
      /// </summary>
      [JsonProperty( "time", NullValueHandling = NullValueHandling.Ignore )]
      public long ? TimeElapsed
      {
         get;
         set;
      }
   }
}
