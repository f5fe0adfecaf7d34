/*
 * Builds a guide section that lists literary genres for a Bible passage, with one group for each
 * literary typing resource that has data for the passage. OnStartWork runs DoWork. DoWork reads
 * the key on the work group, then moves to the thread pool to open the "lbx.literary.typing"
 * resources and collect their types, trying converted references when there is no direct match. It
 * then returns to the sync context, stores the full result in m_listAllGenres and calls FindMore.
 * Each FindMore call raises the display count by eight and publishes trimmed groups, CanContinue
 * and HasContent. Export writes the untrimmed list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.Resources.LiteraryTyping;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows.Threading;
using Sytato.Utility.Windows.Media;
using Sytato.DigitalLibrary.GuideTransactions;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisible]
	public sealed class LiteraryTypingSection : GuideSection
	{
		/// <summary>
		/// Entries per group added on each FindMore call; after two calls each group shows up to 16
		/// entries.
		/// </summary>
		private const int c_nDisplayIncrement = 8;

		/// <summary>
		/// Name passed to SetPropertyField; it is taken from the lambda, so it follows the property
		/// if the property is renamed.
		/// </summary>
		public static readonly string LiteraryTypingGroupsProperty = ExpressionUtility.GetPropertyName((LiteraryTypingSection s) => s.LiteraryTypingGroups);

		private readonly ResourceManager m_resourceManager;
		private readonly LibraryCatalog m_libraryCatalog;
		/// <summary>
		/// Full untrimmed groups stored by DoWork. It is null before that and again after Clear,
		/// and FindMoreWork and export both read it.
		/// </summary>
		private List<LiteraryTypingGroup> m_listAllGenres;
		/// <summary>
		/// Trimmed copy exposed through LiteraryTypingGroups.
		/// </summary>
		private ReadOnlyCollection<LiteraryTypingGroup> m_displayedGenres;
		/// <summary>
		/// Running per-group entry limit, raised by FindMoreWork and reset to zero by Clear.
		/// </summary>
		private int m_nDisplayCount;

		public LiteraryTypingSection (ResourceManager resourceManager, LibraryCatalog libraryCatalog)
		{
			m_resourceManager = resourceManager;
			m_libraryCatalog = libraryCatalog;
		}

		public override string Name
		{
			get { return "LiteraryTyping"; }
		}

		public override string Title
		{
			get { return OurResources.GuidePanelLiteraryTypingSectionTitle; }
		}

		public override string Description
		{
			get { return OurResources.GuidePanelLiteraryTypingSectionDescription; }
		}

		public override string SortTitle
		{
			get { return OurResources.GuidePanelLiteraryTypingSectionTitle; }
		}

		public override GuideTransactions.GuideKeyKind Kind
		{
			// This only works for Bible passages for now.
			get { return GuideTransactions.GuideKeyKind.Bible; }
		}

		public override int Version
		{
			get { return 1; }
		}

		public ReadOnlyCollection<LiteraryTypingGroup> LiteraryTypingGroups
		{
			get { return m_displayedGenres; }
			// VerifyAccess ties the setter to the owning thread, which is why FindMoreWork
			// switches back to the sync context before assigning.
			private set
			{
				VerifyAccess();
				SetPropertyField(LiteraryTypingGroupsProperty, value, ref m_displayedGenres);
			}
		}

		public override bool HasRequiredResources(ResourceManager resourceManager, LibraryCatalog libraryCatalog, Utility.ResourceLists resourceLists, 
			HashSet<string> availableResourceTypes, IWorkState workState)
		{
			// Availability depends only on the set of resource types; the other arguments are
			// ignored.
			return availableResourceTypes.Contains("lbx.literary.typing");
		}

		protected override GuideSection OnCopy()
		{
			// The copy shares the manager and catalog but starts with no results.
			return new LiteraryTypingSection(m_resourceManager, m_libraryCatalog);
		}

		protected override void Clear()
		{
			LiteraryTypingGroups = null;
			m_listAllGenres = null;
			m_nDisplayCount = 0;
		}

		protected override void FindMore()
		{
			// Stays false until FindMoreWork sets it from the new count.
			CanContinue = false;
			DispatcherAsyncWorker.Start(Parent.WorkGroup, FindMoreWork(this));
		}

		private static IEnumerable<AsyncAction> FindMoreWork (LiteraryTypingSection self)
		{
			// Switch to the WorkGroup to doe the work.
			using (var work = self.StartWorking())
			{
				// The list and count are captured while still on the sync context, so the
				// thread-pool part works from locals only.
				var listAllGenres = self.m_listAllGenres;

				// Add the next increment of entries.
				self.m_nDisplayCount += c_nDisplayIncrement;
				// The first call, made from DoWork, raises the count from 0 to 8.
				int displayCount = self.m_nDisplayCount;

				yield return AsyncActions.SwitchToThreadPool;

				// Calculate the display information.
				ReadOnlyCollection<LiteraryTypingGroup> groups = listAllGenres.Select(group =>
					new LiteraryTypingGroup(group.Title, group.Entries.Take(displayCount))).ToList().AsReadOnly();

				// With groups of 5 and 12 entries and a count of 8 this is true; at 16 it becomes
				// false.
				bool bCanContinue = listAllGenres.Any(group => group.Entries.Count > displayCount);

				yield return AsyncActions.SwitchToSyncContext;

				// Set the properties on the section.
				self.LiteraryTypingGroups = groups;
				self.CanContinue = bCanContinue;
				// Reflects whether any group exists at all, whatever the display count.
				self.HasContent = self.m_listAllGenres.Count > 0;
			}
		}

		protected override IEnumerable<AsyncAction> OnStartWork()
		{
			return DoWork(this);
		}

		private static IEnumerable<AsyncAction> DoWork (LiteraryTypingSection section)
		{
			// Switch to the work group to access the guide key.
			using (var work = section.StartWorking())
			{
				// The cast relies on the key being a Bible reference key, which matches Kind.
				var key = (BibleReferenceGuideKey)section.Key;
				var catalog = section.m_libraryCatalog;
				var resourceManager = section.m_resourceManager;
				BibleReference reference = key.Reference;

				// Switch to the thread pool to find literary typing resource.s
				yield return AsyncActions.SwitchToThreadPool;

				// Opened resources that come back null are dropped after the cast.
				var resources =
					catalog.GetResourcesByResourceType("lbx.literary.typing", ResourceFieldSet.ResourceId)
					.UntilCanceled()
					.Select(info => resourceManager.OpenResource(info.ResourceId))
					.Cast<LiteraryTypingResource>()
					.WhereNotNull()
					.ToList();

				yield return AsyncActions.AllowCancel;

				var listGenres = new List<LiteraryTypingGroup>();
				foreach (LiteraryTypingResource resource in resources.UntilCanceled())
				{
					// The resource title becomes the group heading.
					string strResourceName = catalog.GetResourceInfo(resource.ResourceId, new ResourceFieldSet(ResourceField.Title)).Value.Title;

					var genres = resource.GetLiteraryTypes (reference);
					// The direct lookup is tried first, and converted types are used only when it
					// finds nothing.
					if (genres.Count > 0)
					{
						listGenres.Add(new LiteraryTypingGroup (strResourceName, CreateEntries (genres)));
					}
					else
					{
						// Didn't find entries for reference directly? Try converting types and try again.
						foreach (string name in resource.GetDataTypeNames(reference).UntilCanceled())
						{
							DataType type = DataTypeManager.Instance.DataTypes[name];
							if (reference.CanConvertTo(type))
							{
								// A conversion can yield several references. Their types are
								// merged, duplicates with the same Reference are removed, and the
								// result is sorted with the hierarchy comparer. A group is added
								// for each convertible type that has results, so one resource can
								// contribute more than one group with the same title.
								var referencesToSearch = reference.ConvertTo(type);
								IEnumerable<LiteraryType> seqGenres =
									referencesToSearch.SelectMany(r =>
										resource.GetLiteraryTypes(r))
										.DistinctBy(t => t.Reference)
										.OrderBy(t => t, LiteraryType.HierarchyComparer);
								// seqGenres is lazy, so Any runs the query to test for results.
								if (seqGenres.Any())
								{
									// We've found matching genres!
									listGenres.Add (new LiteraryTypingGroup (strResourceName, CreateEntries (seqGenres)));
								}
							}
						}
					}
				}

				// Switch back to the sync context to save results.
				yield return AsyncActions.SwitchToSyncContext;
				// This is assigned after returning to the sync context; FindMore then shows the
				// first eight entries of each group.
				section.m_listAllGenres = listGenres;
				section.FindMore();
			}
		}

		private static IEnumerable<LiteraryTypingEntry> CreateEntries(IEnumerable<LiteraryType> seqTypes)
		{
			// The projection is lazy and creates one entry per type.
			return seqTypes.Select(t => new LiteraryTypingEntry(t));
		}

		protected override IEnumerable<RichTextElement> ExportToRichTextCore(Size pageSize)
		{
			var elements = new List<RichTextElement>(GuideSectionExportUtility.CreateSectionHeading(Title, Subtitle));
			// Exports every entry from the full list, not only the displayed ones.
			foreach (LiteraryTypingGroup group in m_listAllGenres)
			{
				using (RichTextUtility.AddScopedElement(elements, new RichTextParagraph()))
				{
					elements.Add(new RichTextRun
					{
						Text = group.Title
					});
				}

				foreach (LiteraryTypingEntry le in group.Entries)
				{
					// Indent is 32 per level, so a level-2 entry gets a left padding of 64.
					using (RichTextUtility.AddScopedElement(elements, new RichTextParagraph { Padding = new RichTextFrameThickness(32 * le.Level, 0, 0, 0) }))
					{
						// The reference text is nested inside a link to that reference.
						using (RichTextUtility.AddScopedElement(elements, new RichTextResourceLink
						{
							Reference = le.Reference
						}))
						{
							elements.Add(new RichTextRun
							{
								Text = le.DisplayReference
							});
						}

						// A tab separates the reference from its genre.
						elements.Add(new RichTextTab());

						elements.Add(new RichTextRun
						{
							Text = le.DisplayGenre
						});
					}
				}
			}

			return elements;
		}
	}
}
