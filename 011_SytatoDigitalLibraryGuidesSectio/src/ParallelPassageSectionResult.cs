/*
 * Holds one section's title, position and rows of parallel passage results, each row being
 * passages that run side by side. The rows start as the caller's raw lists.
 * NormalizeParallelSectionResults then lines each row up against a list of book columns, building
 * a wide form padded with empty results, a narrow form holding only the filled cells, and the
 * rendered column headers. The narrow results and the headers stay null until that call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Sytato.DataTypes;
using Sytato.DigitalLibrary.Guides.ParallelPassages;
using System.Windows;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.Guides;
using Sytato.Globalization.Data;
using Sytato.Globalization;
using Sytato.DigitalLibrary.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisible]
	public sealed class ParallelPassageSectionResult : NotifyPropertyChangedThreadAffinedBase
	{
		/// <summary>
		/// Keeps the rows as given; they are not aligned to any columns until
		/// NormalizeParallelSectionResults replaces them.
		/// </summary>
		public ParallelPassageSectionResult( string strSectionTitle, ResourcePosition position, ReadOnlyCollection<ReadOnlyCollection<ParallelPassageResult>> listParallelPassages )
		{
			m_strSectionTitle = strSectionTitle;
			m_position = position;
			m_listParallelPassageSets = listParallelPassages;
		}

		public bool IsNarrowView
		{
			get
			{
				VerifyAccess();

				return m_bIsNarrowView;
			}
			set
			{
				VerifyAccess();

				SetPropertyField( IsNarrowViewProperty, value, ref m_bIsNarrowView );
			}
		}

		public string SectionTitle
		{
			get
			{
				VerifyAccess();

				return m_strSectionTitle;
			}
		}

		public ResourcePosition SectionPosition
		{
			get
			{
				VerifyAccess();

				return m_position;
			}
		}

		public ReadOnlyCollection<ReadOnlyCollection<ParallelPassageResult>> ParallelSectionResults
		{
			get
			{
				VerifyAccess();

				return m_listParallelPassageSets.AsReadOnly();
			}
		}
		public ReadOnlyCollection<ReadOnlyCollection<ParallelPassageResult>> ParallelSectionNarrowResults
		{
			get
			{
                VerifyAccess();

				return m_collParallelPassageNarrowSets.AsReadOnly();
			}
		}

		public ReadOnlyCollection<string> ColumnHeaders
		{
			get
			{
				VerifyAccess();

				return m_listColumns;
			}
		}

		/// <summary>
		/// Each Bible result in a row goes into the column of its reference's first book. A result
		/// whose reference is null or not a BibleReference is dropped, as is one whose book is not
		/// among the columns. A later result for the same book overwrites an earlier one. Example:
		/// columns Matthew, Mark, Luke and a row with Luke and Matthew results give a wide row of
		/// Matthew, empty, Luke and a narrow row of Matthew, Luke.
		/// </summary>
		internal void NormalizeParallelSectionResults( ReadOnlyCollection<DataTypeReference> listColumns )
		{
			VerifyAccess();

			List<ReadOnlyCollection<ParallelPassageResult>> listParallelPassageSets = new List<ReadOnlyCollection<ParallelPassageResult>>();
			List<ReadOnlyCollection<ParallelPassageResult>> listParallelPassageNarrowSets = new List<ReadOnlyCollection<ParallelPassageResult>>();

			foreach( ReadOnlyCollection<ParallelPassageResult> collParallelPassageWideVerses in m_listParallelPassageSets )
			{
                ParallelPassageResult[] arrayColumns = new ParallelPassageResult[ listColumns.Count ];

				foreach( ParallelPassageResult ppResult in collParallelPassageWideVerses.Where( r => r.Reference != null && r.Reference is BibleReference ) )
				{
					int iColumn = listColumns.IndexOf( ((BibleReference)ppResult.Reference ).FirstBook );

					if( iColumn >= 0 )
						arrayColumns[ iColumn ] = ppResult;
				}

				// The empty placeholder keeps every wide row as long as the column list, so cells
				// line up across rows.
				listParallelPassageSets.Add( arrayColumns.Select( r => r ?? new ParallelPassageResult( new DataTypeReference[] { } ) ).ToList().AsReadOnly() );
				listParallelPassageNarrowSets.Add( arrayColumns.Where( r => r != null ).ToList().AsReadOnly() );
			}

			m_listColumns = listColumns.Select( dtr => DataTypeUtility.RenderCurrentCulture( dtr, DataTypeRenderStyle.ShortName ) ).ToList().AsReadOnly();
			m_listParallelPassageSets = listParallelPassageSets.AsReadOnly();
			m_collParallelPassageNarrowSets = listParallelPassageNarrowSets.AsReadOnly();
		}

		public static readonly string IsNarrowViewProperty = ExpressionUtility.GetPropertyName( ( ParallelPassageSectionResult x ) => x.IsNarrowView );

		private readonly string m_strSectionTitle;
		private readonly ResourcePosition m_position;

		private bool														m_bIsNarrowView;
		private ReadOnlyCollection<ReadOnlyCollection<ParallelPassageResult>>	m_listParallelPassageSets;
		private ReadOnlyCollection<ReadOnlyCollection<ParallelPassageResult>>	m_collParallelPassageNarrowSets;
		private ReadOnlyCollection<string>									m_listColumns;
    
	}
}
