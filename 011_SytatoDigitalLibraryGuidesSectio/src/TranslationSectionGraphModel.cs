#region Imports

using Sytato.Utility;
using Sytato.Utility.ViewModels;

#endregion

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// Holds the graph models for the translation section
	/// </summary>
	[ObjectiveCVisible]
	public sealed class TranslationSectionGraphModel
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public TranslationSectionGraphModel(DensityGraphModel densityGraphModel, RingGraphModel ringGraphModel, int? nSelectedIndex)
		{
			m_densityGraphModel = densityGraphModel;
			m_ringGraphModel = ringGraphModel;
			// A null index means no graph item is selected.
			m_nSelectedIndex = nSelectedIndex;
		}

		/// <summary>
		/// Gets the density graph model
		/// </summary>
		public DensityGraphModel DensityGraphModel
		{
			get { return m_densityGraphModel; }
		}

		/// <summary>
		/// Gets the concordance ring-graph model
		/// </summary>
		public RingGraphModel RingGraphModel
		{
			get { return m_ringGraphModel; }
		}

		/// <summary>
		/// Gets the selected index
		/// </summary>
		public int? SelectedIndex
		{
			get { return m_nSelectedIndex; }
		}

		#region Member variables

		/// <summary>
		/// Both graph models are stored as given, and null is not rejected.
		/// </summary>
		private readonly DensityGraphModel m_densityGraphModel;
		private readonly RingGraphModel m_ringGraphModel;
		private readonly int? m_nSelectedIndex;

		#endregion
	}
}
