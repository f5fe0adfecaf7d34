/*
 * Immutable value that names a place in a resource by its resource id, its Bible reference and a
 * position in the document.
 */
using System;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.Resources;
using Sytato.Utility;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisible]
	public sealed class ReverseInterlinearReference : NotifyPropertyChangedImmutableBase
	{
		/// <summary>
		/// Values are stored as given, with no checks, so ResourceId may be null.
		/// </summary>
		public ReverseInterlinearReference(string strResourceId, BibleReference reference, Int32 nDocumentPosition)
		{
			m_strResourceId = strResourceId;
			m_reference = reference;
			m_nDocumentPosition = nDocumentPosition;
		}

		public string ResourceId
		{
			get { return m_strResourceId; }
		}

		public BibleReference BibleReference
		{
			get { return m_reference; }
		}

		public Int32 DocumentPosition
		{
			get { return m_nDocumentPosition; }
		}

		readonly string m_strResourceId;
		readonly BibleReference m_reference;
		readonly Int32 m_nDocumentPosition;
	}
}
