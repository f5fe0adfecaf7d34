/*
 * Base for guide sections that show media. It holds the library services a section needs and keeps
 * the media this section has claimed in step with the parent's shared used-media set as the
 * section is added and removed. It also lays media out as a rich-text table of square thumbnails.
 * m_objLockUsedMedia guards the recorded list and the removed flag across the add, remove and
 * record paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Sytato.Utility;
using Sytato.DigitalLibrary.Resources;
using Sytato.Utility.Preferences;
using System.Threading;
using System.Collections.ObjectModel;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	public abstract class MediaGuideSectionBase : GuideSection
	{
		private const Int32 c_nImageSize = 160;
		/// <summary>
		/// Exported thumbnails are scaled to fit or fill a 500 by 500 box, keeping their aspect
		/// ratio, and then cropped from the centre to that square.
		/// </summary>
		private const Int32 c_nImageSizeAtPrintDpi = 500;
		private static readonly BitmapSizeConstraint s_constraint = new BitmapSizeConstraint() { Width = c_nImageSizeAtPrintDpi, Height = c_nImageSizeAtPrintDpi, Kind = BitmapSizeConstraintKind.Uniform };

		private readonly LibraryCatalog m_libraryCatalog;

		private readonly ResourceManager m_resourceManager;
		private readonly LibraryIndex m_libraryIndex;
		private readonly ResourceLists m_resourceLists;
		/// <summary>
		/// Chooses which used-media provider of the parent's media manager this section works with.
		/// </summary>
		private readonly GuideSectionMediaRank m_rank;
		private readonly object m_objLockUsedMedia;
		private readonly PreferencesSource m_userPreferences;
		/// <summary>
		/// Media this section has recorded as used. It is null until SetUsedMedia runs, and it is
		/// kept after removal so that a completed section can restore it when added again.
		/// </summary>
		private List<MediaReference> m_listUsedMedia;
		/// <summary>
		/// Set once the section is removed, so that a late SetUsedMedia call records nothing.
		/// </summary>
		private bool m_bRemoved;

		protected MediaGuideSectionBase(ResourceManager resourceManager, LibraryCatalog libraryCatalog, LibraryIndex libraryIndex, ResourceLists resourceLists, PreferencesSource userPreferences, GuideSectionMediaRank rank)
		{
			if (resourceManager == null)
				throw new ArgumentNullException("resourceManager");
			if (libraryIndex == null)
				throw new ArgumentNullException("libraryIndex");
			if (resourceLists == null)
				throw new ArgumentNullException("resourceLists");
			if (userPreferences == null)
				throw new ArgumentNullException("userPreferences");

			m_resourceManager = resourceManager;
			m_libraryCatalog = libraryCatalog;
			m_resourceLists = resourceLists;
			m_libraryIndex = libraryIndex;
			m_userPreferences = userPreferences;
			m_rank = rank;
			m_objLockUsedMedia = new object();
		}

		protected UsedMediaProvider GetUsedMediaProvider()
		{
			return Parent.MediaManager.GetUsedMediaProvider(m_rank);
		}

		/// <summary>
		/// Locks the provider, which hands back an action through action. The result wraps that
		/// lock together with this section's lock and SetUsedMedia, which is the delegate that
		/// records the media.
		/// </summary>
		protected LockedUsedMediaSet WaitForUsedMedia(UsedMediaProvider usedMediaProvider, out AsyncAction action)
		{
			return new LockedUsedMediaSet(m_objLockUsedMedia, usedMediaProvider.Lock(out action), SetUsedMedia);
		}

		protected ResourceManager ResourceManager
		{
			get { return m_resourceManager; }
		}

		protected LibraryCatalog LibraryCatalog
		{
			get { return m_libraryCatalog; }
		}

		protected LibraryIndex LibraryIndex
		{
			get { return m_libraryIndex; }
		}

		protected ResourceLists ResourceLists
		{
			get { return m_resourceLists; }
		}
		
		public PreferencesSource UserPreferences
		{
			get { return m_userPreferences; }
		}

		protected sealed override void OnAddedCore()
		{
			// A section whose work is already done won't record media again, so its remembered
			// list is put back into the shared set. Otherwise the list is cleared, because
			// SetUsedMedia requires it to be null before recording.
			if (IsWorkCompleted)
			{
				lock (m_objLockUsedMedia)
				{
					HashSet<MediaReference> setUsedMedia = Parent.MediaManager.UnsafeGetUsedMediaSet();
					setUsedMedia.UnionWith(m_listUsedMedia);
				}
			}
			else
			{
				m_listUsedMedia = null;
			}
			lock (m_objLockUsedMedia)
			{
				m_bRemoved = false;
			}
			base.OnAddedCore();
		}

		protected sealed override void OnRemovedCore()
		{
			// Takes this section's media back out of the shared set; the list itself stays, for a
			// later re-add.
			lock (m_objLockUsedMedia)
			{
				if (m_listUsedMedia != null)
				{
					HashSet<MediaReference> setUsedMedia = Parent.MediaManager.UnsafeGetUsedMediaSet();
					setUsedMedia.ExceptWith(m_listUsedMedia);
				}
				m_bRemoved = true;
			}
		}

		/// <summary>
		/// Writes the media as one table. The leading items are drawn double size, spanning two
		/// columns and two rows, and the rest fill single cells from left to right. Each image
		/// links to bkReference with its own media reference.
		/// </summary>
		protected void ExportMediaToRichText(Size pageSize, BibleKnowledgebaseReference bkReference, ReadOnlyCollection<MediaItemModel> collMedia, IList<RichTextElement> listRichText)
		{
			if (collMedia == null)
				throw new ArgumentNullException("collMedia");

			using (RichTextUtility.AddScopedElement(listRichText, new RichTextTable()))
			{
				Int32 nMediaCount = collMedia.Count;
				// The column count is always even, two for each whole 168 units of page width. A
				// width of 504 gives 6 columns, and each cell side is then min(80, 504 / 6 - 4) =
				// 80.
				Int32 nTableWidth = 2 * (Int32)(pageSize.Width / 168.0);
				Double fRect = Math.Min(80, pageSize.Width / nTableWidth - 4);
				// Number of leading items drawn large. When there are fewer items than columns,
				// this is up to three, but never more than the item count or half the columns;
				// otherwise only the first item is large.
				Int32 nMaxHeaderUsableWidth = nMediaCount < nTableWidth ? Math.Min(3, Math.Min(nMediaCount, nTableWidth / 2)) : 1;
				// Columns that can hold images; any further columns in a row get empty cells.
				Int32 nMaxMediaColumnCount = Math.Min(Math.Min(nTableWidth, nMediaCount + nMaxHeaderUsableWidth), (nMediaCount + 1) / 2 + nMaxHeaderUsableWidth * 2);
				Int32 nLastItemUsableWidth = 0;
				Int32 nColumn = 0;
				RichTextFrameThickness padding = new RichTextFrameThickness(1, 2, 1, 2);
				foreach (MediaItemModel modelMedia in collMedia)
				{
					// An item is large while its column is below twice the large count, and the
					// column after it is then skipped because the large cell spans it.
					Boolean bContinueHeader = nMaxHeaderUsableWidth * 2 > nColumn;
					Int32 nColSpan = bContinueHeader ? 2 : 1;
					// At the start of a row, the columns still covered by large cells from the row
					// above are skipped. With 6 columns and 10 items, item 0 takes columns 0 and 1
					// of rows one and two, and items 1 to 4 fill columns 2 to 5. The row then ends
					// with nLastItemUsableWidth at 2, so item 5 starts row two at column 2.
					if (0 == nColumn)
					{
						listRichText.Add(new RichTextTableRow()
						                 	{
						                 		KeepRowsTogether = true
						                 	});
						nColumn += nLastItemUsableWidth;
						nLastItemUsableWidth = 0;
					}
					using (
						RichTextUtility.AddScopedElement(listRichText, new RichTextTableCell()
						                                               	{
						                                               		ColumnSpan = nColSpan,
						                                               		RowSpan = nColSpan,
						                                               		Padding = padding
						                                               	}))
					{
						using (RichTextUtility.AddScopedElement(listRichText, new RichTextParagraph()))
						using (
							RichTextUtility.AddScopedElement(listRichText, new RichTextBibleKnowledgebaseLink()
							                                               	{
							                                               		Reference = bkReference,
							                                               		Media = modelMedia.Reference
							                                               	}))
							listRichText.Add(
								new DigitalLibrary.RichText.RichTextBitmap()
								{
									Bitmap =
										modelMedia.Item.Media.ScaleToUniformlyFitOrFill(s_constraint).
										CropCenter(c_nImageSizeAtPrintDpi, c_nImageSizeAtPrintDpi),
									Width = fRect * nColSpan,
									Height = fRect * nColSpan,
									AltText = modelMedia.Item.Title
								});
					}
					if (bContinueHeader)
					{
						nColumn++;
					}
					// Once the last usable image column is reached, the rest of the row up to its
					// final column gets empty cells.
					while (nColumn >= nMaxMediaColumnCount - 1 && nColumn < nTableWidth - 1)
					{
						listRichText.AddEmptyElement(new RichTextTableCell() { Padding = padding });
						nColumn++;
					}
					// At the last column the row is closed. The width of the large cells carries
					// over to the next row, and no further items are drawn large.
					if (nColumn == nTableWidth - 1)
					{
						listRichText.Add(new RichTextEndElement());
						nLastItemUsableWidth = 2 * nMaxHeaderUsableWidth;
						nMaxHeaderUsableWidth = 0;
					}
					nColumn = (nColumn + 1) % nTableWidth;
				}
				// A partly filled last row is padded with empty cells and closed.
				if (nColumn != 0)
				{
					while (nColumn++ < nTableWidth)
						listRichText.AddEmptyElement(new RichTextTableCell() { Padding = padding });

					listRichText.Add(new RichTextEndElement());
				}
			}
		}

		/// <summary>
		/// Copies the sequence into this section's list and adds it to the shared set held in
		/// usedMedia. It does nothing once the section is removed, and Verify requires that nothing
		/// has been recorded since the last add.
		/// </summary>
		private void SetUsedMedia(LockedData<HashSet<MediaReference>> usedMedia, IEnumerable<MediaReference> seqUsedMedia)
		{
			if (!m_bRemoved)
			{
				Verify.IsNull(m_listUsedMedia);
				m_listUsedMedia = new List<MediaReference>(seqUsedMedia);
				usedMedia.Value.AddRange(m_listUsedMedia);
			}
		}
	}
}
