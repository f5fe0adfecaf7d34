/*
 * Runs as a sequence of async steps that move between the sync context and the thread pool. Models
 * and the section key are read and written on the sync context. Gathering references, building the
 * information and looking up media run on the pool, with cancellation points after each slow call.
 * The information is set before any media item is tried.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Sytato.DataTypes;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.Media;
using Sytato.DigitalLibrary.Resources.People;
using Sytato.Globalization;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    public sealed partial class BiblicalPeopleSection
    {
        /// <summary>
        /// Loads one person the way the places and things sections load theirs: the information on
        /// the person from the references of the names the person is known by, then each media item
        /// (a people diagram, or an image of a resource). A media item that can't be loaded is left
        /// unloaded; the person is marked loaded when every item has been tried.
        /// </summary>
        private static IEnumerable<AsyncAction> LoadPerson(BiblicalPeopleSection section, BiblicalPersonModel modelPerson, ResourceManager resourceManager, PeopleResource resPeople, PeopleDiagramsResource resDiagrams)
        {
            // Starts on the sync context so the section key and the model are read on the thread
            // that owns them.
            yield return AsyncActions.SwitchToSyncContext;

            var key = (BibleReferenceGuideKey)section.Key;

            Person person = modelPerson.Person;
            using (Log.TimedDebug("Loading id={0}", person.Id))
            {
                yield return AsyncActions.SwitchToThreadPool;

                // Pools the references of every name the person goes by; Distinct keeps a
                // reference shared by two names only once.
                var collReferences = person.NamedBys.SelectMany(x => x.References).Distinct().ToReadOnlyCollection();

                yield return AsyncActions.AllowCancel;

                var collInfo = BiblicalSectionsUtility.GetInfo(person.Id, person.PrimaryLabel, key.Reference, collReferences, AsyncWorkItem.Current).ToReadOnlyCollection();

                yield return AsyncActions.SwitchToSyncContext;

                // Set back on the sync context because the Info setter checks the calling thread.
                modelPerson.SetInfo(collInfo);

                foreach (BiblicalPersonMediaItemModel itemModelMedia in modelPerson.Media)
                {
                    // Each pass reads the media item's reference and rank on the sync context,
                    // then leaves for the pool to do the lookups.
                    yield return AsyncActions.SwitchToSyncContext;

                    MediaReference reference = itemModelMedia.Reference;
                    double fRank = itemModelMedia.Rank;

                    yield return AsyncActions.SwitchToThreadPool;

                    MediaItem itemMedia = null;

                    var referenceDiagram = reference as BiblicalPeopleDiagramReference;
                    if (referenceDiagram != null)
                    {
                        // With no diagrams resource, no diagram is made and the item stays
                        // unloaded; the lambda answers null for every person id it is given.
                        BiblicalDiagramModel modelDiagram = resDiagrams == null ? null :
                            resDiagrams.GetDiagram(referenceDiagram.DiagramName, Culture.Current, strPersonId => null, AsyncWorkItem.Current, person.Id);

                        yield return AsyncActions.AllowCancel;

                        // The diagram is drawn by the view; until it is, its image is a blank one of
                        // the size used for print.
                        if (modelDiagram != null)
                            itemMedia = new BiblicalPeopleDiagramMedia(modelDiagram.Title, CreateBlankImage(c_nImageSizeAtPrintDpi));
                    }
                    else
                    {
                        // Any reference that is not a people diagram is taken to be a resource
                        // reference; the cast throws for any other kind.
                        var referenceResource = (ResourceMediaReference)reference;
                        // A resource that does not open, or that has no metadata for the media
                        // path, leaves itemMedia null.
                        Resource resource = resourceManager.OpenResource(referenceResource.ResourceId);
                        if (resource != null)
                        {
                            MediaMetadata metadata = MediaResourceUtility.GetMediaMetadataForName(resource, referenceResource.MediaPath, AsyncWorkItem.Current);

                            yield return AsyncActions.AllowCancel;

                            if (metadata != null)
                            {
                                var info = new MediaReferenceInfo(referenceResource, metadata, fRank);
                                using (Log.TimedDebug("Loading resource image: ResourceId={0}, Name={1}", referenceResource.ResourceId, referenceResource.MediaPath))
                                    itemMedia = BiblicalSectionsUtility.GetResourceMediaThumbnailItem(section.Dispatcher, resourceManager, info, s_constraint, AsyncWorkItem.Current);

                                yield return AsyncActions.AllowCancel;
                            }
                        }
                    }

                    // Only an item that produced media is set and marked loaded; the rest are
                    // skipped without error and stay unloaded.
                    if (itemMedia != null)
                    {
                        yield return AsyncActions.SwitchToSyncContext;

                        itemModelMedia.SetMediaItem(itemMedia);
                        itemModelMedia.SetLoaded();
                    }
                }

                yield return AsyncActions.SwitchToSyncContext;
                // Reached after the loop even when some media items stayed unloaded.
                modelPerson.SetLoaded();
            }
        }

        private static BitmapSource CreateBlankImage(int nSize)
        {
            // Gray8 uses one byte per pixel, so the stride is nSize and the buffer holds nSize ×
            // nSize zero bytes, all black; for example, nSize 300 gives a 90,000-byte buffer.
            return BitmapSource.Create(nSize, nSize, 96, 96, PixelFormats.Gray8, null, new byte[nSize * nSize], nSize);
        }
    }
}
