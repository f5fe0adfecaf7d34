/*
 * Wraps one literary type for display, exposing its reference, a culture-rendered reference and
 * genre, its nesting level and a left indent derived from that level.
 */
using Sytato.DataTypes;
using Sytato.Utility;
using Sytato.DigitalLibrary.Resources.LiteraryTyping;
using System.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
    public sealed class LiteraryTypingEntry
    {
        #region Fields

        /// <summary>
        /// Pixels of left indent added per nesting level.
        /// </summary>
        private const int                   c_nIndentSize   = 15;
        private readonly LiteraryType       m_literaryType;

        #endregion

        public LiteraryTypingEntry(
            LiteraryType    literaryType
            )
        {
            this.m_literaryType = literaryType;
        }

        #region Public Properties
        public DataTypeReference            Reference           { get { return this.m_literaryType.Reference; } }
        /// <summary>
        /// Rendered on every read with the current culture, so a culture change shows up on the
        /// next access.
        /// </summary>
        public string                       DisplayReference    { get { return DataTypeUtility.RenderCurrentCulture(this.m_literaryType.Reference,      DataTypeRenderStyle.Literary); } }
        public string                       DisplayGenre        { get { return DataTypeUtility.RenderCurrentCulture(this.m_literaryType.GenreReference, DataTypeRenderStyle.Literary); } }
        public int                          Level               { get { return this.m_literaryType.Level; } }
        /// <summary>
        /// The level is offset by one, so even the top level is indented. Level 0 gives a left
        /// margin of 15, level 2 gives (2 + 1) × 15 = 45, and the other sides are 0.
        /// </summary>
        public Thickness                    Indent              { get { return new Thickness((this.m_literaryType.Level + 1) * c_nIndentSize, 0, 0, 0); } }
        #endregion Public Properties
    }
}
