/*
 * Gathers the positions and rank for one topic, from ordinary data and optionally from LCV data,
 * with positions held in hash sets. Each add call replaces the rank, so the last call made sets
 * Rank; an LCV call also replaces the topic text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
   internal sealed class TopicsSectionTopic
   {
      public TopicsSectionTopic(string strTopic)
      {
         m_strTopic = strTopic;
         m_setPositions = new HashSet<ResourcePosition>();
         m_setNonLcvResourceIds = new HashSet<string>();
      }

      public string Topic
      {
         get { return m_strTopic; }
      }

      public double Rank
      {
         get { return m_fRank; }
      }

      public bool ContainsLcvData
      {
         get { return m_bContainsLcvData; }
      }

      public ReadOnlyCollection<ResourcePosition> Positions
      {
         // A new list is built from the set on each read, so callers get a snapshot in the set's
         // enumeration order.
         get { return m_setPositions.ToList().AsReadOnly(); }
      }

      public int NonLcvResourceCount
      {
         get { return m_setNonLcvResourceIds.Count; }
      }

      public void AddPositions( IEnumerable<ResourcePosition> seqPositions, double fRank )
      {
         m_fRank = fRank;

         // Only these positions count toward NonLcvResourceCount, because AddLcvPositions adds
         // positions without recording their resource IDs.
         m_setNonLcvResourceIds.AddRange( seqPositions.Select( position => position.Resource.ResourceId ) );

         m_setPositions.AddRange( seqPositions );
      }

      public void AddLcvPositions( string strLcvTopic, IEnumerable<ResourcePosition> seqPositions, double fLcvRank )
      {
         m_strTopic = strLcvTopic;
         m_fRank = fLcvRank;

         m_setPositions.AddRange( seqPositions );
         m_bContainsLcvData = true;
      }

      private readonly HashSet<ResourcePosition> m_setPositions;
      private readonly HashSet<string> m_setNonLcvResourceIds;

      private string m_strTopic;
      private double m_fRank;
      private bool m_bContainsLcvData;
   }
}
