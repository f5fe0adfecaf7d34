#region Imports

using Sytato.DigitalLibrary;
using Sytato.Utility;

#endregion

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// Represents a section based on collections.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class CollectionsSection : CollectionsSectionBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CollectionsSection"/> class.
		/// </summary>
		/// <param name="resourceManager">The resource manager.</param>
		/// <param name="libraryCatalog">The library catalog.</param>
		/// <param name="libraryIndex">The library index.</param>
		/// <param name="personalBookIndex">The personal content index.</param>
		/// <param name="resourceCollectionManager">The resource collection manager.</param>
		public CollectionsSection(ResourceManager resourceManager, 
			LibraryCatalog libraryCatalog,
			LibraryIndex libraryIndex,
			LibraryIndex personalBookIndex, 
			ResourceCollectionManager resourceCollectionManager) : base(resourceManager,
			libraryCatalog,
			libraryIndex,
			personalBookIndex,
			resourceCollectionManager)
		{
			// A new section starts with the all-resources subtitle until a collection is set.
			Subtitle = OurResources.CollectionsSelectorAllResources;
		}

		/// <summary>
		/// Gets the template name.
		/// </summary>
		/// <value>The template name.</value>
		public override string Name
		{
			// This fixed name identifies the template and is not localized, unlike the title.
			get { return "Collections"; }
		}

		/// <summary>
		/// Gets the title.
		/// </summary>
		/// <value>The title.</value>
		public override string Title
		{
			get { return OurResources.GuidePanelCollectionsSectionTitle; }
		}

		/// <summary>
		/// Gets the sort title.
		/// </summary>
		/// <value>The sort title.</value>
		public override string SortTitle
		{
			get { return OurResources.GuidePanelCollectionsSectionTitle; }
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>The description.</value>
		public override string Description
		{
			get { return OurResources.GuidePanelCollectionsSectionDescription; }
		}

		/// <summary>
		/// Gets a value indicating whether this section supports many per template.
		/// </summary>
		/// <value>
		/// <c>true</c> if many sections of this type can be added to a template; otherwise, <c>false</c>.
		/// </value>
		public override bool SupportsManyPerTemplate
		{
			// Returning true allows a template to hold several collection sections, each bound to
			// its own collection.
			get { return true; }
		}

		/// <summary>
		/// Called when this section is being copied.
		/// </summary>
		/// <returns>CollectionsSection.</returns>
		protected override GuideSection OnCopy()
		{
			// The copy is built on the same managers and indexes as this section, so those are
			// shared between the two sections, not duplicated.
			CollectionsSection sec = new CollectionsSection(ResourceManager, LibraryCatalog,
				LibraryIndex, PersonalBookIndex, ResourceCollectionManager);
			// SetCollection is called so the copy takes the current collection through the same
			// path as user selection. That path updates the subtitle through SetCollectionCore.
			sec.SetCollection(Collection);

			return sec;
		}

		/// <summary>
		/// Called when the collection is set.
		/// </summary>
		/// <param name="info">The new value.</param>
		protected override void SetCollectionCore(ResourceCollectionInfo info)
		{
			// After a collection is chosen, the subtitle follows the selected collection's title
			// in place of the default.
			Subtitle = SelectedCollectionTitle;
		}
	}
}
