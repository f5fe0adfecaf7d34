using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary> A key topic. </summary>
    public sealed class TopicsSectionKeyTopic
    {
        /// <summary> Contstructor. </summary>
        internal TopicsSectionKeyTopic(string strTopic,
                                       IEnumerable<string> seqAlternateTopicsFolded,
                                       IEnumerable<ResourcePosition> seqRatedPositions,
                                       IEnumerable<Sytato.DataTypes.DataTypeReference> seqKeyReferences)
        {
            // No argument is checked for null here, so a null sequence throws from the copies
            // below, while a null topic is stored as given.
            m_strTopic = strTopic;
            // The alternates are copied into a read-only list, so later changes to the caller's
            // sequence do not show through.
            m_collAlternateTopicsFolded = seqAlternateTopicsFolded.ToList().AsReadOnly();
            // Duplicate positions collapse here, so the set can hold fewer items than the sequence
            // that was passed in.
            m_setRatedPositions = new HashSet<ResourcePosition>(seqRatedPositions);
            // This set is handed out directly through KeyReferences and can be changed by callers,
            // and those changes also show in SortedKeyReferences.
            m_setKeyReferences = new HashSet<Sytato.DataTypes.DataTypeReference>(seqKeyReferences);
        }

        /// <summary> The topic text. </summary>
        public string Topic { get { return m_strTopic; } }

        /// <summary>
        /// A read-only collection of topics which are considered to be the same as
        /// this (search-wise) but different than <see cref="Topic"/>.
        /// </summary>
        public ReadOnlyCollection<string> AlternateTopicsFolded { get { return m_collAlternateTopicsFolded; } }

        /// <summary> The set of relevant key references. </summary>
        public HashSet<Sytato.DataTypes.DataTypeReference> KeyReferences { get { return m_setKeyReferences; } }

        /// <summary> The key references sorted in logical order. </summary>
        public ReadOnlyCollection<Sytato.DataTypes.DataTypeReference> SortedKeyReferences
        {
            // A new sort runs on every read, so callers that need the order more than once should
            // keep the result.
            get { return Sytato.DataTypes.DataTypeUtility.Sort(m_setKeyReferences); }
        }

        /// <summary>
        /// A set of the full positions of the hits for this <see cref="TopicsSectionKeyTopic"/>.
        /// </summary>
        internal HashSet<ResourcePosition> Positions { get { return m_setRatedPositions; } }

        /// <summary> The topic text. </summary>
        private readonly string m_strTopic;

        /// <summary> A read-only collection of folded alternate names. </summary>
        private readonly ReadOnlyCollection<string> m_collAlternateTopicsFolded;

        /// <summary> The set of relevant key positions. </summary>
        private readonly HashSet<ResourcePosition> m_setRatedPositions;

        /// <summary> The set of relevant key references. </summary>
        private readonly HashSet<Sytato.DataTypes.DataTypeReference> m_setKeyReferences;
    }
}
