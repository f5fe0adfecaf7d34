/*
 * Holds the references for a parallel passage as a read-only list and exposes the first one as
 * Reference. It renders the references once in the constructor, both as a full abbreviated string
 * and as a shorter display form. An empty sequence leaves Reference and both strings null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.Globalization;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisible]
	public class ParallelPassageResult
	{
		/// <summary>
		/// Matches optional leading digits, whitespace, a non-space token, whitespace and then a
		/// digit.
		/// </summary>
		private static readonly Regex s_reRemoveBookTitle = new Regex(@"^([0-9]*)?\s*[\S]+\s+[0-9]");

		public ParallelPassageResult(IEnumerable<DataTypeReference> seqReferences)
		{
			m_collReferences = seqReferences.ToList().AsReadOnly();
			m_dtr = seqReferences.FirstOrDefault();

			if (m_dtr != null)
			{
				m_strShortRenderStyle = m_dtr.DataType.GetFormatInfo(Culture.Current).RenderReferences(seqReferences, DataTypeRenderStyle.FullAbbr).ToString();
				Match m = s_reRemoveBookTitle.Match(m_strShortRenderStyle);
				// Keeps the text from the matched digit onward. For "1 Ki 2:3" the match is "1 Ki
				// 2" with length 6, so Substring(5) gives "2:3". Without a match the full string
				// is kept.
				m_strDefaultDisplayStyle = m.Success ? m_strShortRenderStyle.Substring(m.Length - 1) : m_strShortRenderStyle;
			}
		}

		private readonly DataTypeReference m_dtr;
		private readonly ReadOnlyCollection<DataTypeReference> m_collReferences;
		private readonly string m_strDefaultDisplayStyle;
		private readonly string m_strShortRenderStyle;

		public DataTypeReference Reference
		{
			get { return m_dtr; }
		}

		public ReadOnlyCollection<DataTypeReference> References
		{
			get { return m_collReferences; }
		}

		public string ShortRenderStyle
		{
			get { return m_strShortRenderStyle; }
		}

		public string DefaultDisplayStyle
		{
			get { return m_strDefaultDisplayStyle; }
		}
	}
}
