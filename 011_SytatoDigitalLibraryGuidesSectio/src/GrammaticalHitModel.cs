/*
 * An empty abstract base that adds nothing to its immutable property-change parent; subclasses
 * supply all content.
 */
namespace Sytato.DigitalLibrary.Guides.Sections
{
    using Sytato.Utility;
    using Sytato.Utility.Windows;

    [ObjectiveCVisible]
    public abstract class GrammaticalHitModel : NotifyPropertyChangedImmutableBase
    {
        protected GrammaticalHitModel()
        {
        }
    }
}
