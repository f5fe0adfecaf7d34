/*
 * Builds the guide section that lists things and objects tied to a Bible reference, each with a
 * few media items, showing three at first and the rest on request. DoWork searches on the thread
 * pool: it ranks the things found, gathers candidate media, and takes the section's used-media
 * lock. It then shares media out so no two things get the same item and records the chosen items
 * as used. Back on the sync context it fills PrimaryItems and AdditionalItems, then loads details
 * and thumbnails for the primary items through LoadThingsMediaWork and LoadThing. ShowAll moves
 * the additional items into the primary list and starts LoadAdditionalWork to load them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Sytato.DataTypes;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.Media;
using Sytato.DigitalLibrary.Resources.People;
using Sytato.DigitalLibrary.Resources.Places;
using Sytato.DigitalLibrary.Resources.Things;
using Sytato.DigitalLibrary.Searching;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Logging;
using Sytato.Utility.Preferences;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using Sytato.Utility.Windows.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisible]
	public sealed class BiblicalThingsSection : MediaGuideSectionBase
	{
		/// <summary>
		/// At most this many things go into PrimaryItems; any beyond it go into AdditionalItems
		/// until ShowAll merges them.
		/// </summary>
		const int c_nMaxPrimaryItems = 3;
		/// <summary>
		/// Number of sharing passes in DoWork; each pass gives each thing at most one item, so a
		/// thing ends up with at most nine media.
		/// </summary>
		const int c_nMaxMediaPerThing = 9;
		const int c_nImageSize = 160;
		/// <summary>
		/// Thumbnails are scaled to fit a square of this many pixels on each side through
		/// s_constraint.
		/// </summary>
		const int c_nImageSizeAtPrintDpi = 500;

		/// <summary>
		/// The property names come from lambdas rather than literals, so they stay in step with the
		/// property names used in change notification.
		/// </summary>
		static BiblicalThingsSection()
		{
			PrimaryItemsProperty = ExpressionUtility.GetPropertyName((BiblicalThingsSection x) => x.PrimaryItems);

			AdditionalItemsProperty = ExpressionUtility.GetPropertyName((BiblicalThingsSection x) => x.AdditionalItems);
		}

		public BiblicalThingsSection(ResourceManager resourceManager, LibraryCatalog libraryCatalog, LibraryIndex libraryIndex, ResourceLists resourceLists, PreferencesSource userPreferences)
			: base(resourceManager, libraryCatalog, libraryIndex, resourceLists, userPreferences, GuideSectionMediaRank.Verse)
		{
		}

		public override string Name
		{
			get { return "BiblicalThings"; }
		}

		public override string Title
		{
			get { return OurResources.BiblicalThingsSectionTitle; }
		}

		public override string Description
		{
			get { return OurResources.BiblicalThingsSectionDescription; }
		}

		public override string SortTitle
		{
			get { return OurResources.BiblicalThingsSectionTitle; }
		}

		public override GuideKeyKind Kind
		{
			get { return GuideKeyKind.Bible; }
		}

		public override int Version
		{
			get { return 1; }
		}

		public override bool SupportsRefresh
		{
			get { return false; }
		}

		public static readonly string PrimaryItemsProperty;
		public ReadOnlyCollection<BiblicalThingModel> PrimaryItems
		{
			get { return m_collPrimaryItems; }
			// VerifyAccess means the setter must run on the section's own thread, which is why
			// DoWork switches to the sync context before setting it.
			private set
			{
				VerifyAccess();
				SetPropertyField(PrimaryItemsProperty, value, ref m_collPrimaryItems);
			}
		}

		public static readonly string AdditionalItemsProperty;
		public ReadOnlyCollection<BiblicalThingModel> AdditionalItems
		{
			get { return m_collAdditionalItems; }
			private set
			{
				VerifyAccess();
				SetPropertyField(AdditionalItemsProperty, value, ref m_collAdditionalItems);
			}
		}

		/// <summary>
		/// A new Behavior is built on each get, pairing ShowAll with CanShowAll.
		/// </summary>
		public Behavior ShowAllBehavior
		{
			get { return new Behavior(ShowAll, CanShowAll); }
		}

		/// <summary>
		/// The section is offered only when the things resource type is available; the other
		/// arguments are not consulted.
		/// </summary>
		public override bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog, ResourceLists resourceLists, HashSet<string> availableResourceTypes, IWorkState workState)
		{
			return availableResourceTypes.Contains("lbx.biblicalthings");
		}

		protected override GuideSection OnCopy()
		{
			return new BiblicalThingsSection(ResourceManager, LibraryCatalog, LibraryIndex, ResourceLists, UserPreferences);
		}

		protected override void Clear()
		{
			PrimaryItems = null;
			AdditionalItems = null;
		}

		/// <summary>
		/// AdditionalItems is null both when there were three or fewer things and after ShowAll has
		/// run, so show-all is disabled in both cases.
		/// </summary>
		bool CanShowAll()
		{
			return m_collAdditionalItems != null;
		}

		void ShowAll()
		{
			if (CanShowAll())
			{
				// Starts, under m_workTokenAdditional, the background work that loads details and
				// media for the additional items.
				StartAdditionalWork();

				// Example: with 3 primary and 2 additional things, PrimaryItems becomes all 5 in
				// order and AdditionalItems becomes null.
				PrimaryItems = m_collPrimaryItems.Concat(m_collAdditionalItems).ToReadOnlyCollection();
				AdditionalItems = null;
			}
		}

		/// <summary>
		/// Exports a heading, then the full info and media of each primary item, then the notes.
		/// After ShowAll the primary list holds every item.
		/// </summary>
		protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			List<RichTextElement> listElements = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));
			if (PrimaryItems != null)
			{
				foreach (var item in PrimaryItems)
				{
					// References from all lemmas of the thing, with duplicates removed, are what
					// GetAllInfo is given.
					List<DataTypeReference> listReferences = item.Realia.Lemmas.SelectMany(x => x.References).Distinct().ToList();
					var collAllInfo = BiblicalSectionsUtility.GetAllInfo(item.Realia.Id, item.Realia.PrimaryLabel, ((BibleReferenceGuideKey)Key).Reference, listReferences.AsReadOnly(), AsyncWorkItem.Current).ToReadOnlyCollection();
					listElements.AddRange(collAllInfo);

					ExportMediaToRichText(pageSize, item.Realia.BkReference, item.Media.Upcast<BiblicalThingMediaItemModel, MediaItemModel>().ToReadOnlyCollection(), listElements);
				}
			}

			listElements.AddRange(GuideSectionExportUtility.CreateNotesSection(Notes));

			return listElements;
		}

		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			return DoWork(this);
		}

		/// <summary>
		/// Each yield is one step of the async work. The switches keep searching on the thread pool
		/// and keep section property writes on the sync context.
		/// </summary>
		static IEnumerable<AsyncAction> DoWork(BiblicalThingsSection section)
		{
			var resThings = default(ThingsResource);
			var listItems = new List<BiblicalThingModel>();
			using (section.StartWorking())
			{
				ReadOnlyCollection<Realia> collRealia;
				Dictionary<Realia, List<MediaReferenceInfo>> dictBestMedia;

				// The used-media provider is disposed once media selection is done, before results
				// go back to the UI.
				using (var provider = section.GetUsedMediaProvider())
				{
					var resourceManager = section.ResourceManager;
					var libraryCatalog = section.LibraryCatalog;
					var libraryIndex = section.LibraryIndex;
					var resourceLists = section.ResourceLists;

					// The key and the services are read here, before the switch to the thread
					// pool.
					var key = (BibleReferenceGuideKey)section.Key;

					yield return AsyncActions.SwitchToThreadPool;

					resThings = resourceLists.OpenBiblicalThings();
					// Without the things resource the work ends with no change to the items, and
					// HasContent is left unset.
					if (resThings == null)
						yield break;

					// For each thing found, its count of occurrences within the reference is kept
					// for ranking.
					var listRealiaInfo = resThings.FindRealia(new RealiaQuery { Reference = key.Reference }, AsyncWorkItem.Current).Select(x => new { Realia = x.Realia, EntityCount = resThings.GetRealiaCount(x.RealiaId, key.Reference) }).ToList();

					yield return AsyncActions.AllowCancel;

					// The total across all things is the denominator passed to GetEfIpf.
					int nTotalEntityCount = listRealiaInfo.Sum(x => x.EntityCount);

					// List of things to show, ranked by similarity in the chapter, then by rank.
					collRealia = listRealiaInfo.OrderByDescending(x => x.Realia.GetEfIpf(x.EntityCount, nTotalEntityCount)).
						ThenByDescending(x => x.Realia.Rank).
						ThenBy(x => x.Realia.PrimaryLabel).
						Select(x => x.Realia).
						ToReadOnlyCollection();

					yield return AsyncActions.AllowCancel;

					// Candidate media lists, one per thing, filled below and then filtered and
					// consumed by the sharing passes.
					var dictAllMedia = new Dictionary<Realia, List<MediaReferenceInfo>>();

					// Add media from biblical concepts

					var resPeople = resourceLists.OpenBiblicalPeople();
					var resPlaces = resourceLists.OpenBiblicalPlaces();
					// If the people or places resource is missing, an empty id list is used so the
					// media search still runs.
					var collPeopleIds = resPeople != null ? resPeople.FindPeople(new PersonQuery { Reference = key.Reference }, AsyncWorkItem.Current).Select(x => x.PersonId).ToReadOnlyCollection() : ListUtility.CreateReadOnlyCollection<string>();

					yield return AsyncActions.AllowCancel;

					var collPlacesIds = resPlaces != null ? resPlaces.FindPlaces(new PlaceQuery { Reference = key.Reference, WantOnlyIds = true }, AsyncWorkItem.Current).Select(x => x.PlaceId).ToReadOnlyCollection() : ListUtility.CreateReadOnlyCollection<string>();

					yield return AsyncActions.AllowCancel;

					// Ids of all ranked things, passed to GetMedia along with the person and place
					// ids.
					var collIds = collRealia.Select(realia => realia.Id).ToReadOnlyCollection();

					yield return AsyncActions.AllowCancel;

					foreach (var realia in collRealia)
					{
						var query = MediaSearchingUtility.GetMediaQuery(realia.CreateReference());
						var listMedia = BiblicalSectionsUtility.GetMedia(query, resourceManager, libraryCatalog, libraryIndex, collPeopleIds, collPlacesIds, collIds, key.Reference, /* bWeak */ false, AsyncWorkItem.Current);
						dictAllMedia.GetOrAddValue(realia, () => new List<MediaReferenceInfo>()).AddRange(listMedia);

						yield return AsyncActions.AllowCancel;
					}

					// Next, loop through everything, finding the best image that we can use for each thing
					Stopwatch sw = Stopwatch.StartNew();

					// The using keeps usedMedia disposed even if the work is cancelled while
					// waiting on lockAsyncAction. The stopwatch times that wait.
					var usedMedia = section.WaitForUsedMedia(provider, out var lockAsyncAction);

					using (usedMedia)
					{
						yield return lockAsyncAction;

						sw.Stop();
						Log.Debug("swWaitForUsedMedia: {0}ms", sw.ElapsedMilliseconds);

						// Remove items that are already used.

						yield return AsyncActions.AllowCancel;

						// ToList copies the pairs first because the loop writes back into the same
						// dictionary. Each list keeps only unused media, best rank first.
						foreach (var pairAllMedia in dictAllMedia.ToList())
							dictAllMedia[pairAllMedia.Key] = pairAllMedia.Value.Where(info => !usedMedia.Contains(info.Reference)).OrderByDescending(info => info.Rank).ToList();

						dictBestMedia = new Dictionary<Realia, List<MediaReferenceInfo>>();
						// Every thing gets an entry, even if it will get no media, so the lookup
						// when building models never fails.
						foreach (var realia in collRealia)
							dictBestMedia[realia] = new List<MediaReferenceInfo>();

						// Example: things A then B both hold item X. On the first pass A takes X
						// and X is removed from B's list, so B takes its next best.
						for (int i = 0; i < c_nMaxMediaPerThing; ++i)
						{
							// Stops early once every candidate list is empty.
							if (!dictAllMedia.Any(pair => pair.Value.Count > 0))
								break;

							foreach (var realia in collRealia)
							{
								// A null result means this thing has nothing left to take on this
								// pass.
								var info = BiblicalSectionsUtility.GetBestMediaItem(dictAllMedia[realia]);
								if (info != null)
								{
									dictBestMedia[realia].Add(info);
									// Removes the first entry with the chosen reference from every
									// list, including the list it was taken from.
									dictAllMedia.ForEach(pair => pair.Value.Remove(pair.Value.FirstOrDefault(infoFind => infoFind.Reference == info.Reference)));
								}
							}
						}

						yield return AsyncActions.AllowCancel;

						// Update UsedMedia for the represented items

						usedMedia.AddRange(dictBestMedia.Values.SelectMany(list => list.Select(info => info.Reference)).ToList());
					}
				}

				// Put the successful things into our binder for display
				yield return AsyncActions.SwitchToSyncContext;

				var dictRealiaToModel = new Dictionary<Realia, BiblicalThingModel>();

				foreach (var realia in collRealia)
				{
					// Every ranked thing gets a model, including things that received no media.
					BiblicalThingModel model = new BiblicalThingModel(realia, dictBestMedia[realia].Select(info => new BiblicalThingMediaItemModel(realia, info.Reference, info.Rank)).ToReadOnlyCollection());
					dictRealiaToModel[realia] = model;
					listItems.Add(model);
				}

				// Example: 5 things give 3 primary and 2 additional, 2 things give 2 primary and
				// null additional, and 0 things leave both null with HasContent false.
				section.PrimaryItems = listItems.Count == 0 ? null : listItems.Take(c_nMaxPrimaryItems).ToReadOnlyCollection();
				section.AdditionalItems = listItems.Count <= c_nMaxPrimaryItems ? null : listItems.Skip(c_nMaxPrimaryItems).ToReadOnlyCollection();
				section.HasContent = listItems.Count != 0;

				if (section.PrimaryItems != null)
				{
					// Only the primary items are loaded now; the additional ones load when ShowAll
					// runs. Verify runs once the child work has finished.
					var childWorkAction = AsyncActions.Execute(LoadThingsMediaWork(section, section.PrimaryItems, resThings), out var childWorkItem);
					yield return childWorkAction;
					childWorkItem.Verify();
				}
			}
		}

		void StartAdditionalWork()
		{
			DispatcherAsyncWorker.Start(Parent.WorkGroup, LoadAdditionalWork(this), ref m_workTokenAdditional);
		}

		/// <summary>
		/// Reads the current additional list on the sync context, then opens the things resource on
		/// the thread pool and loads those items.
		/// </summary>
		static IEnumerable<AsyncAction> LoadAdditionalWork(BiblicalThingsSection section)
		{
			using (section.StartWorking())
			{
				yield return AsyncActions.SwitchToSyncContext;

				var collItems = section.m_collAdditionalItems;
				var resourceManager = section.ResourceManager;
				var resourceLists = section.ResourceLists;

				yield return AsyncActions.SwitchToThreadPool;

				var resThings = resourceLists.OpenBiblicalThings();
				if (resThings == null)
					yield break;

				var childWorkAction = AsyncActions.Execute(LoadThingsMediaWork(section, collItems, resThings), out var childWorkItem);
				yield return childWorkAction;
				childWorkItem.Verify();
			}
		}

		/// <summary>
		/// Loads the given things one at a time, verifying each child work item before starting the
		/// next.
		/// </summary>
		static IEnumerable<AsyncAction> LoadThingsMediaWork(BiblicalThingsSection section, ReadOnlyCollection<BiblicalThingModel> listItems, ThingsResource resThings)
		{
			yield return AsyncActions.SwitchToSyncContext;

			// ResourceManager is read on the sync context before the switch to the thread pool.
			var resourceManager = section.ResourceManager;

			yield return AsyncActions.SwitchToThreadPool;

			using (Log.TimedDebug("Loading thing media"))
			{
				foreach (var model in listItems)
				{
					var childWorkAction = AsyncActions.Execute(LoadThing(section, model, resourceManager, resThings), out var childWorkItem);
					yield return childWorkAction;
					childWorkItem.Verify();
				}
			}
		}

		static readonly BitmapSizeConstraint s_constraint = new BitmapSizeConstraint { Width = c_nImageSizeAtPrintDpi, Height = c_nImageSizeAtPrintDpi, Kind = BitmapSizeConstraintKind.ScaleToFit };

		/// <summary>
		/// Fills a thing's info, then a thumbnail for each of its media items, then marks it
		/// loaded. Each change to the models is made on the sync context.
		/// </summary>
		static IEnumerable<AsyncAction> LoadThing(BiblicalThingsSection section, BiblicalThingModel modelRealia, ResourceManager resourceManager, ThingsResource resThings)
		{
			yield return AsyncActions.SwitchToSyncContext;

			var key = (BibleReferenceGuideKey)section.Key;

			var realia = modelRealia.Realia;
			using (Log.TimedDebug("Loading id={0}", realia.Id))
			{
				yield return AsyncActions.SwitchToThreadPool;

				// Besides lemma references, an Artifact also contributes the references of its
				// NamedBys, with duplicates removed.
				var collReferences = realia.Lemmas.SelectMany(x => x.References).Concat(realia is Artifact ? ((Artifact)realia).NamedBys.SelectMany(x => x.References) : Enumerable.Empty<DataTypeReference>()).Distinct().ToReadOnlyCollection();

				yield return AsyncActions.AllowCancel;

				var collInfo = BiblicalSectionsUtility.GetInfo(realia.Id, realia.PrimaryLabel, key.Reference, collReferences, AsyncWorkItem.Current).ToReadOnlyCollection();

				yield return AsyncActions.SwitchToSyncContext;

				modelRealia.SetInfo(collInfo);

				foreach (var media in modelRealia.Media)
				{
					// Reads each media model's reference and rank on the sync context before the
					// loading work moves to the thread pool.
					yield return AsyncActions.SwitchToSyncContext;

					var reference = media.Reference;
					double fRank = media.Rank;

					yield return AsyncActions.SwitchToThreadPool;

					MediaItem itemMedia = null;

					// The reference supplies the resource id and media path used to open the
					// resource and find its metadata.
					var referenceResource = (ResourceMediaReference)reference;
					var resource = resourceManager.OpenResource(referenceResource.ResourceId);
					// If the resource cannot be opened or has no metadata, this media item stays
					// unloaded and the loop moves on.
					if (resource != null)
					{
						var metadata = MediaResourceUtility.GetMediaMetadataForName(resource, referenceResource.MediaPath, AsyncWorkItem.Current);

						yield return AsyncActions.AllowCancel;

						if (metadata != null)
						{
							var info = new MediaReferenceInfo(referenceResource, metadata, fRank);
							using (Log.TimedDebug("Loading resource image: ResourceId={0}, Name={1}", referenceResource.ResourceId, referenceResource.MediaPath))
								itemMedia = BiblicalSectionsUtility.GetResourceMediaThumbnailItem(section.Dispatcher, resourceManager, info, s_constraint, AsyncWorkItem.Current);

							yield return AsyncActions.AllowCancel;
						}
					}

					if (itemMedia != null)
					{
						yield return AsyncActions.SwitchToSyncContext;

						media.SetMediaItem(itemMedia);
						media.SetLoaded();
					}
				}

				yield return AsyncActions.SwitchToSyncContext;
				// The thing is marked loaded even when some of its media items got no thumbnail.
				modelRealia.SetLoaded();
			}
		}

		ReadOnlyCollection<BiblicalThingModel> m_collPrimaryItems;
		ReadOnlyCollection<BiblicalThingModel> m_collAdditionalItems;
		/// <summary>
		/// Token for the ShowAll loading work, passed by ref to DispatcherAsyncWorker.Start.
		/// </summary>
		AsyncWorkToken m_workTokenAdditional;

		static readonly Logger Log = LogManager.GetLogger("BiblicalThingsSection");
	}
}
