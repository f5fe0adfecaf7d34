/*
 * Supplies the resource ids for a guide section about grammars. With no collection set, it takes
 * every catalog entry of resource type "text.monograph.grammar", adds a fixed list of extra ids
 * and removes duplicates. With a collection set, the base class picks the ids. Copies keep the
 * same dependencies and collection.
 */
using Sytato.DigitalLibrary.ViewModels.Guides;
using Sytato.DigitalLibrary.Resources.Text;

using Sytato.Utility;
using Sytato.Utility.Collections;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisible]
	public sealed class GrammarsSection : CollectionsSectionBase
	{
		public GrammarsSection( ResourceManager resourceManager, LibraryCatalog libraryCatalog, LibraryIndex libraryIndex,
			LibraryIndex personalBookIndex, ResourceCollectionManager resourceCollectionManager )
			: base( resourceManager, libraryCatalog, libraryIndex, personalBookIndex, resourceCollectionManager ) { }

		/// <summary>
		/// Name is a fixed string, while Title and Description come from localized resources.
		/// </summary>
		public override string Name => "Grammars";

		public override string Title => OurResources.GuidePanelGrammarsSectionTitle;

		public override string SortTitle => OurResources.GuidePanelGrammarsSectionTitle;

		public override string Description => OurResources.GuidePanelGrammarsSectionDescription;

		public override bool SupportsManyPerTemplate => true;

		protected override GuideSection OnCopy()
		{
			GrammarsSection c = new GrammarsSection( ResourceManager, LibraryCatalog, LibraryIndex, PersonalBookIndex, ResourceCollectionManager );
			// Carrying the collection over makes the copy resolve the same ids as the original.
			c.SetCollection( Collection );
			return c;
		}

		protected override ReadOnlyCollection<string> GetResourceIds( IWorkState workState )
		{
			// Allow hardcoded exceptions to our general Union query used for grammars.
			if ( Collection == null )
				return ( from info in LibraryCatalog.GetResourcesByResourceType( "text.monograph.grammar", ResourceFieldSet.ResourceId ).Concat( LibraryCatalog.GetResourceInfos( c_collHardcodedIds, ResourceFieldSet.ResourceId ) )
				select info.ResourceId ).Distinct().ToList().AsReadOnly();
			// When a collection is set, the hardcoded ids below are not added.
			return base.GetResourceIds( workState );
		}

		/// <summary>
		/// Distinct removes any of these ids that the grammar-type query also returns, so each
		/// appears once.
		/// </summary>
		private static readonly ReadOnlyCollection<string> c_collHardcodedIds = ListUtility.CreateReadOnlyCollection(
			"LLS:46.20.11",
			"LLS:46.20.13",
			"LLS:46.20.17",
			"LLS:46.20.2",
			"LLS:46.20.4",
			"LLS:46.20.1176"
			);
	}
}
