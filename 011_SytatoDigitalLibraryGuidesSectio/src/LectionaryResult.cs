using Sytato.DataTypes;
using Sytato.DataTypes.Specific;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary>A Lectionary Results item.</summary>
    [ObjectiveCVisible]
    public sealed class LectionaryResult
    {
        /// <summary>Create a LectionaryResult</summary>
        /// <param name="strResourceId">the id of the resource this results item is linked to.</param>
        /// <param name="strResourceTitle">the title of the resource this results item is linked to.</param>
        /// <param name="strArticleTitle">the title of the article this results item is linked to.</param>
        /// <param name="position">the position within the resource.</param>
        /// <param name="dtrDate">the date that was referenced.</param>
        public LectionaryResult(string strResourceId, string strResourceTitle, string strArticleTitle, ResourcePosition position, YearMonthDayReference dtrDate)
        {
            // No argument is checked, so any of these values may be null and the properties return
            // them unchanged.
            m_strResourceId = strResourceId;
            m_strResourceTitle = strResourceTitle;
            m_strArticleTitle = strArticleTitle;
            m_position = position;
            m_dtrDate = dtrDate;
            // The display text is rendered once, at construction, in the culture current at that
            // moment; a later culture change does not update Date.
            m_strDate = DataTypeUtility.RenderCurrentCulture(dtrDate, DataTypeRenderStyle.NamesOnly);
        }

        /// <summary>the id of the resource this results item is linked to.</summary>
        public string ResourceId
        {
            get { return m_strResourceId; }
        }

        /// <summary>the title of the resource this results item is linked to.</summary>
        public string ResourceTitle
        {
            get { return m_strResourceTitle; }
        }

        /// <summary>the title of the article this results item is linked to.</summary>
        public string ArticleTitle
        {
            get { return m_strArticleTitle; }
        }

        /// <summary>the position within the resource.</summary>
        public ResourcePosition Position
        {
            get { return m_position; }
        }

        /// <summary>the date reference referenced.</summary>
        public YearMonthDayReference DateReference
        {
            get { return m_dtrDate; }
        }

        /// <summary>the date that was referenced.</summary>
        public string Date
        {
            get { return m_strDate; }
        }

        private readonly string m_strResourceTitle;
        private readonly string m_strArticleTitle;
        private readonly string m_strResourceId;
        private readonly string m_strDate;
        private readonly YearMonthDayReference m_dtrDate;
        private readonly ResourcePosition m_position;
    }
}
