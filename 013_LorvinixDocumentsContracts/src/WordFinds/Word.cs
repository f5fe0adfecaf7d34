using System;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.WordFinds
{
    /// <summary>
    /// The object of data whose json form will be passed back and forth between the cloud and client.
    /// </summary>
    public sealed class Word : IHasEquivalence<Word>
    {
        /// <summary>
        /// Empty constructor for serialization purposes.
        /// </summary>
        public Word()
        {
        }

        /// <summary>
        /// Content's culture.
        /// </summary>
        [JsonProperty("culture", NullValueHandling = NullValueHandling.Ignore)]
        public string Culture { get; set; }

        /// <summary>
        /// Word string.
        /// </summary>
        [JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)]
        public string Content { get; set; }

        /// <summary>
        /// A global integer string that represents the total number of times all words of the document had appeared in
        /// a Word Find. <see cref="Content"/> and <see cref="Culture"/> should not affect the weight.
        /// </summary>
        [JsonProperty("weight", NullValueHandling = NullValueHandling.Ignore)]
        public double Weight { get; set; }

        /// <summary>
        /// The horizon normalized direction of the word.
        /// </summary>
        [JsonProperty("direction", NullValueHandling = NullValueHandling.Ignore)]
        public WordDirection Direction { get; set; }

        /// <summary>
        /// The absolute angle of where the word is pointing.
        /// </summary>
        [JsonProperty("angle", NullValueHandling = NullValueHandling.Ignore)]
        public WordAngle Angle { get; set; }

        /// <summary>
        /// 0 based index indicating at what row the word starts
        /// </summary>
        [JsonProperty("rowStart", NullValueHandling = NullValueHandling.Ignore)]
        public int RowStart { get; set; }

        /// <summary>
        /// 0 based index indicating at what row the word ends.
        /// Use -1 if it's unknown that the word ends at.
        /// </summary>
        [JsonProperty("rowEnd", NullValueHandling = NullValueHandling.Ignore)]
        public int RowEnd { get; set; }

        /// <summary>
        /// 0 based index indicating at what column the word starts
        /// </summary>
        [JsonProperty("columnStart", NullValueHandling = NullValueHandling.Ignore)]
        public int ColumnStart { get; set; }

        /// <summary>
        /// 0 based index indicating at what column the word ends.
        /// Use -1 if it's unknown that the word ends at.
        /// </summary>
        [JsonProperty("columnEnd", NullValueHandling = NullValueHandling.Ignore)]
        public int ColumnEnd { get; set; }

        /// <summary>
        /// Boolean flag when a word has been found in the game.
        /// </summary>
        [JsonProperty("isFound", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsFound { get; set; }

        /// <summary>
        /// Boolean flag when a word has been placed in the game.
        /// </summary>
        [JsonProperty("isPlace", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsPlaced { get; set; }

        /// <summary>
        /// Boolean flag when a word has been removed from the document.
        /// </summary>
        [JsonProperty("isRemoved", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsRemoved { get; set; }

        #region Interface

        /// <inheritdoc />
        public bool IsEquivalentTo(Word other)
        {
            // Weight is a double, so it is compared with a tolerance of 0.00001 instead of exact
            // equality.
            return other != null && 
                   Culture == other.Culture &&
                   Content == other.Content &&
                   Math.Abs(Weight - other.Weight) <= 1e-05 &&
                   Direction == other.Direction &&
                   Angle == other.Angle &&
                   RowStart == other.RowStart &&
                   RowEnd == other.RowEnd &&
                   ColumnStart == other.ColumnStart &&
                   ColumnEnd == other.ColumnEnd &&
                   IsFound == other.IsFound &&
                   IsPlaced == other.IsPlaced &&
                   IsRemoved == other.IsRemoved;
        }

        #endregion

        #region ICloneable

        /// <inheritdoc />
        public Word Clone()
        {
            // All fields are value types or strings, so this copy shares nothing mutable with the
            // source.
            return new Word(this);
        }

        #endregion

        #region ISyncItemValidator

        /// <summary>
        /// Checks the state and throws a <see cref="SyncItemException"/> if the object state is invalid.
        /// </summary>
        /// <exception cref="SyncItemException">Thrown if the object is in an invalid state.</exception>
        public void Validate()
        {
            // Zero weight is allowed; only negative weights are rejected.
            if (Weight < 0)
            {
                throw new SyncItemException("Words Item must have weight");
            }

            if (RowStart < 0)
            {
                throw new SyncItemException("Words Item must have row start");
            }
            // RowEnd and ColumnEnd allow -1 as the marker for an unknown end, so only values below
            // -1 fail; starts must be zero or more.
            if (RowEnd < -1)
            {
                throw new SyncItemException("Words Item must have row end");
            }
            if (ColumnStart < 0)
            {
                throw new SyncItemException("Words Item must have column start");
            }
            if (ColumnEnd < -1)
            {
                throw new SyncItemException("Words Item must have column end");
            }

            // Culture and Content could be null or empty.
        }

        #endregion

        /// <summary>
        /// A private copy constructor for implementation of the <see cref="ICloneable{WordsItem}"/> interface
        /// </summary>
        /// <param name="source">The <see cref="Word"/> to clone</param>
        private Word(Word source)
        {
            Culture = source.Culture;
            Content = source.Content;
            Weight = source.Weight;
            Direction = source.Direction;
            Angle = source.Angle;
            RowStart = source.RowStart;
            RowEnd = source.RowEnd;
            ColumnStart = source.ColumnStart;
            ColumnEnd = source.ColumnEnd;
            IsFound = source.IsFound;
            IsPlaced = source.IsPlaced;
            IsRemoved = source.IsRemoved;
        }
    }
}
