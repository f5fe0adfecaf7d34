/*
 * Ties a media item of the things section to the Realia it shows. The item is typed as resource
 * media with a rank, the Realia is required at construction, and it is read only after a thread
 * check.
 */
using System;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.Things;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
    public sealed class BiblicalThingMediaItemModel : MediaItemModel
    {
        private readonly Realia m_realia;

        public BiblicalThingMediaItemModel(Realia realia, MediaReference reference, double fRank)
            : base(reference, fRank, MediaItemType.ResourceMedia)
        {
            // Null is rejected here, so Realia never returns null.
            if (realia == null)
            {
                throw new ArgumentNullException("realia");
            }
            m_realia = realia;
        }

        public Realia Realia
        {
            get
            {
                VerifyAccess();
                return m_realia;
            }
        }
    }
}
