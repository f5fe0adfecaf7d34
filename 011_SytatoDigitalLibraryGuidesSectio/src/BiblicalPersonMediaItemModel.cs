using System;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.People;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary>
    /// An immutable object used to model Biblical Person (PESE or Resource Media) media in an object-oriented manner.
    /// </summary>
    [ObjectiveCVisible]
    public sealed class BiblicalPersonMediaItemModel : MediaItemModel
    {
        /// <summary>Construct a BiblicalPersonMediaItemModel</summary>
        /// <param name="person">the person the media represents</param>
        /// <param name="reference">a reference to the media</param>
        /// <param name="fRank">the rank of the media or -1 if it shouldn't be weighted.</param>
        public BiblicalPersonMediaItemModel(Person person, MediaReference reference, double fRank)
            : base(reference, fRank, MediaItemType.PeopleDiagram, MediaItemType.ResourceMedia)
        {
            // A media item always has a person, so Person never returns null.
            if (person == null)
            {
                throw new ArgumentNullException("person");
            }
            m_person = person;
        }

        /// <summary>The person referenced by this media object.</summary>
        public Person Person
        {
            get
            {
                // Access is checked on every read, so Person is subject to the same thread or
                // access rule the base class enforces.
                VerifyAccess();
                return m_person;
            }
        }

        private readonly Person m_person;
    }
}
