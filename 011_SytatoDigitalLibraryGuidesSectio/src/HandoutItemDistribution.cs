/*
 * A plain settable holder for a list of handout items, an index and two distribution counts, with
 * no checks or logic of its own.
 */
using System.Collections.Generic;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Documents.Handout;


namespace  Sytato.DigitalLibrary.Guides.Sections
{
    public class HandoutItemDistribution
    {
        public int MaxDistribution
        {
            get;
            set;
        }

        public int NextDistribution
        {
            get;
            set;
        }

        public int CurrentIndex
        {
            get;
            set;
        }

        public IList<HandoutItem> Collection
        {
            get;
            set;
        }
    }
}
