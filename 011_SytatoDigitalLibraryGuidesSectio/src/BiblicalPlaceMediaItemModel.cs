using System;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.Places;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary>
    /// An immutable object used to model Biblical Place (Map or Resource Media) media in an object-oriented manner.
    /// </summary>
    [ObjectiveCVisible]
    public sealed class BiblicalPlaceMediaItemModel : MediaItemModel
    {
        private readonly Place m_place;

        /// <summary>Construct a BiblicalPlaceMediaItemModel</summary>
        /// <param name="place">the place the media represents</param>
        /// <param name="reference">a reference to the media</param>
        /// <param name="fRank">the rank of the media or -1 if it shouldn't be weighted.</param>
        public BiblicalPlaceMediaItemModel(Place place, MediaReference reference, double fRank)
            : base(reference, fRank, MediaItemType.PlacesMap, MediaItemType.ResourceMedia)
        {
            // A media item always has a place, so Place never returns null.
            if (place == null)
            {
                throw new ArgumentNullException("place");
            }
            m_place = place;
        }

        /// <summary>The place referenced by this media object.</summary>
        public Place Place
        {
            get
            {
                // Access is checked on every read, so Place is subject to the same thread or
                // access rule the base class enforces.
                VerifyAccess();
                return m_place;
            }
        }
    }
}
