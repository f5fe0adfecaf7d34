using System;
using System.Collections.Generic;
using System.Linq;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lorvinix.Documents.Contracts.SelfTests
{
   /// <summary>
   /// A synced Self-Test item with multiple questions and possibly answers.
   /// </summary>
   public sealed class SelfTestSyncItem : SyncItem
   {
      /// <summary>
      /// Name of the service that syncs this item type.
      /// </summary>
      public const string ServiceName = "SelfTests";

      /// <summary>
      /// Defines the default difference between ranks.
      /// </summary>
      public static readonly long DefaultRankGap = 1000L * 1000L * 1000L;

      /// <summary>
      /// Initializes a new instance of the SelfTestSyncItem class.
      /// </summary>
      public SelfTestSyncItem()
      {
      }

      /// <summary>
      /// Creates the sync id from a resource id and baggage path.
      /// </summary>
      /// <param name="resourceId">The resource id.</param>
      /// <param name="baggagePath">The resource-relative baggage path.</param>
      /// <returns>The new sync id.</returns>
      public static string CreateSyncId( string resourceId, string baggagePath )
      {
         // A null resourceId concatenates as empty text, giving "/" followed by the baggage path.
         return SyncUtility.CreateLegalIdFromText( resourceId + "/" + baggagePath );
      }

      /// <summary>
      /// Gets or sets the name of the self-test.
      /// </summary>
      [JsonProperty( "title", NullValueHandling = NullValueHandling.Ignore )]
      public string Title
      {
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the name of the self-test to sort on.
      /// </summary>
      [JsonProperty( "sortTitle", NullValueHandling = NullValueHandling.Ignore )]
      public string SortTitle
      {
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the resource id representing a book that the self-test belongs to.
      /// </summary>
      [JsonProperty( "resourceId", NullValueHandling = NullValueHandling.Ignore )]
      public string ResourceId
      {
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the resource-relative path to the self-test datafile.
      /// </summary>
      [JsonProperty( "baggagePath", NullValueHandling = NullValueHandling.Ignore )]
      public string BaggagePath
      {
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the date and time the self-test was last accessed by a user.
      /// </summary>
      [JsonConverter( typeof( IsoDateTimeConverter ) )]
      [JsonProperty( "lastAccessed", NullValueHandling = NullValueHandling.Ignore, Order = -999 )]
      public DateTime ? LastAccessed
      {
         // Order = -999 makes Json.NET write lastAccessed ahead of this class's other properties,
         // which set no Order.
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the percentage of how complete the quiz is.
      /// </summary>
      [JsonProperty( "percentCompleted", NullValueHandling = NullValueHandling.Ignore )]
      public int ? PercentCompleted
      {
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the percentage of how correct the quiz is.
      /// </summary>
      [JsonProperty( "percentCorrect", NullValueHandling = NullValueHandling.Ignore )]
      public int ? PercentCorrect
      {
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the answers.
      /// </summary>
      [JsonProperty( "answers", NullValueHandling = NullValueHandling.Ignore )]
      public ReadOnlyDictionary<int, Answer> Answers
      {
         get;
         set;
      }

      /// <summary>
      /// Makes a semantic copy of this item.
      /// </summary>
      /// <returns>A copy of this instance.</returns>
      public SelfTestSyncItem Clone()
      {
         return (SelfTestSyncItem)this.CloneCore();
      }

      /// <summary>
      /// Determines if a JSON sync item is equal to the object defined by this instance.
      /// </summary>
      /// <param name="other">The object that represents the JSON to check for equality.</param>
      /// <returns>True if the item and the object represent the same item.</returns>
      protected override bool IsEquivalentToCore( SyncItem other )
      {
         SelfTestSyncItem otherItem = other as SelfTestSyncItem;

         // Answers match entry by entry: each pair needs equal keys and values that pass
         // Answer.IsEquivalentTo.
         return otherItem != null && this.Title == otherItem.Title &&
                this.SortTitle == otherItem.SortTitle &&
                this.LastAccessed == otherItem.LastAccessed &&
                this.PercentCompleted == otherItem.PercentCompleted &&
                this.PercentCorrect == otherItem.PercentCorrect &&
                otherItem.Answers.AreEqual( this.Answers, new GenericEqualityComparer<KeyValuePair<int, Answer>>( ( x, y ) => x.Key == y.Key && x.Value.IsEquivalentTo( y.Value ) ) );
      }

      /// <summary>
      /// Returns a semantic copy of this instance.
      /// </summary>
      /// <returns>A copy of this instance.</returns>
      protected override SyncItem CloneCore()
      {
         return new SelfTestSyncItem( this );
      }

      /// <summary>
      /// Validates the self-test item.
      /// </summary>
      /// <exception cref="Lorvinix.Sync.SyncItemException">Self-Test had bad values in one or more fields.</exception>
      protected override void ValidateCore()
      {
         // BaggagePath is required. ResourceId may be null, but if present it must be a legal
         // resource id.
         if( this.BaggagePath == null )
         {
            throw new SyncItemException( "Self-Test id must consist of a not null baggagePath" );
         }

         if( this.ResourceId != null && !ResourceIdUtility.IsLegalId( this.ResourceId ) )
         {
            throw new SyncItemException( StringUtility.FormatInvariant( "Invalid resource id: '{0}' in Self-Test id", ResourceId ) );
         }

         if( this.Title == null )
         {
            throw new SyncItemException( "Self-Test must have a title" );
         }

         if( this.SortTitle == null )
         {
            throw new SyncItemException( "Self-Test must have a sort  title" );
         }

         if( this.LastAccessed == null )
         {
            throw new SyncItemException( "Self-Test must have a date when it was last accessed" );
         }

         // With a lifted comparison, a null percentage compares false and passes, so only a
         // negative value throws.
         if( this.PercentCompleted < 0 )
         {
            throw new SyncItemException( "Self-Test must have a percentage of how much was completed" );
         }

         if( this.PercentCorrect < 0 )
         {
            throw new SyncItemException( "Self-Test must have a percentage of how much was correct" );
         }

         // An empty dictionary passes. Each answer is then validated in turn, and the first
         // invalid one throws.
         if( this.Answers == null )
         {
            throw new SyncItemException( "Self-Test must have an answers property" );
         }

         this.Answers.ForEach( x => x.Value.Validate() );
      }

      private SelfTestSyncItem( SelfTestSyncItem source )
         : base( source )
      {
         this.Title = source.Title;
         this.SortTitle = source.SortTitle;
         this.ResourceId = source.ResourceId;
         this.BaggagePath = source.BaggagePath;
         this.LastAccessed = source.LastAccessed;
         this.PercentCompleted = source.PercentCompleted;
         this.PercentCorrect = source.PercentCorrect;
         // Answers is copied into a new dictionary holding clones of each Answer instance.
         this.Answers = source.Answers.IfNotNull( x => x.ToDictionary( y => y.Key, y => y.Value.Clone() ).AsReadOnly() );
      }
   }

   /// <summary>
   /// An answer in a self test.
   /// </summary>
   public sealed class Answer : IHasEquivalence<Answer>
   {
      /// <summary>
      /// Initializes a new instance of the Answer class.
      /// </summary>
      public Answer()
      {
      }

      /// <summary>
      /// Gets or sets the boolean answer, or null if there is none.
      /// </summary>
      [JsonProperty( "boolean", NullValueHandling = NullValueHandling.Ignore )]
      public bool ? BooleanAnswer
      {
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the choice answer, or null if there is none.
      /// </summary>
      [JsonProperty( "choice", NullValueHandling = NullValueHandling.Ignore )]
      public int ? Choice
      {
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the string answer, or null if there is none.
      /// </summary>
      [JsonProperty( "text", NullValueHandling = NullValueHandling.Ignore )]
      public string Text
      {
         get;
         set;
      }

      /// <summary>
      ///  Determines if this instance represents an item with the same
      /// value as another.
      /// </summary>
      /// <param name="other">The other item.</param>
      /// <returns>True if both instances are equivalent.</returns>
      public bool IsEquivalentTo( Answer other )
      {
         if( other != null )
         {
            // Two answers with all three fields null are equivalent.
            return this.BooleanAnswer == other.BooleanAnswer &&
                   this.Choice == other.Choice &&
                   this.Text == other.Text;
         }

         return false;
      }

      /// <summary>
      /// Returns a semantic copy of this instance.
      /// </summary>
      /// <returns>A copy of this instance.</returns>
      public Answer Clone()
      {
         return new Answer( this );
      }

      /// <summary>
      /// Validates the the answer.
      /// </summary>
      /// <exception cref="Lorvinix.Sync.SyncItemException">Answer had bad values in one or more fields.</exception>
      public void Validate()
      {
         // A null Choice compares false and passes; a choice that is set must be 1 or greater.
         if( this.Choice <= 0 )
         {
            throw new SyncItemException( "Answer choice must be positive number" );
         }
      }

      private Answer( Answer source )
      {
         this.BooleanAnswer = source.BooleanAnswer;
         this.Choice = source.Choice;
         this.Text = source.Text;
      }
   }
}
