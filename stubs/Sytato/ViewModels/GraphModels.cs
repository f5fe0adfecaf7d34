// Stand-in for the maker's view model library: the density graph (bars of hits per book) and the ring graph (segments
// of a total) that the guide sections (011) show and export. Only what 011 uses. GetBitmap draws with WPF
// (PresentationCore), which Mono lacks: it is checked by reading; the models themselves run anywhere.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows.Threading;

namespace Sytato.Utility.ViewModels
{
	/// <summary>
	/// The color of a bar: a palette (e.g. 0 for the Old Testament, 1 for the New) and a shade in it.
	/// </summary>
	public struct DensityDataColorIndex : IEquatable<DensityDataColorIndex>
	{
		public DensityDataColorIndex(int palette, int shade)
		{
			Palette = palette;
			Shade = shade;
		}

		public int Palette { get; }

		public int Shade { get; }

		public bool Equals(DensityDataColorIndex other) => Palette == other.Palette && Shade == other.Shade;

		public override bool Equals(object obj) => obj is DensityDataColorIndex other && Equals(other);

		public override int GetHashCode() => (Palette * 31) ^ Shade;
	}

	/// <summary>
	/// A bar of a density graph: how many hits there are among how many words.
	/// </summary>
	public class DensityData
	{
		public DensityData(string label, int hits, int total, DensityDataColorIndex colorIndex)
		{
			Label = label;
			Hits = hits;
			Total = total;
			ColorIndex = colorIndex;
		}

		public string Label { get; }

		public int Hits { get; }

		public int Total { get; }

		public DensityDataColorIndex ColorIndex { get; }

		/// <summary>
		/// Hits per word; 0 for no words.
		/// </summary>
		public double Density => Total == 0 ? 0.0 : (double) Hits / Total;
	}

	/// <summary>
	/// A density graph: one bar per item, as high as its density relative to the densest.
	/// </summary>
	public class DensityGraphModel
	{
		/// <param name="title">The title of the graph.</param>
		/// <param name="data">The bars.</param>
		/// <param name="source">What the graph is of (for the view's links).</param>
		public DensityGraphModel(string title, IEnumerable<DensityData> data, object source)
		{
			Title = title;
			Data = data.ToList().AsReadOnly();
			Source = source;
		}

		public string Title { get; }

		public ReadOnlyCollection<DensityData> Data { get; }

		public object Source { get; }

		/// <summary>
		/// The graph as a bitmap (a bar per item, the title above); null when there are no bars.
		/// </summary>
		public BitmapSource GetBitmap()
		{
			if (Data.Count == 0)
				return null;
			const double c_dBarWidth = 6.0;
			const double c_dHeight = 80.0;
			const double c_dTitleHeight = 16.0;
			double dMax = Data.Max(x => x.Density);
			var visual = new DrawingVisual();
			using (DrawingContext context = visual.RenderOpen())
			{
				context.DrawRectangle(Brushes.White, null, new Rect(0, 0, Data.Count * c_dBarWidth, c_dHeight + c_dTitleHeight));
				context.DrawText(GraphDrawing.CreateText(Title ?? "", 11), new Point(0, 0));
				for (int nIndex = 0; nIndex < Data.Count; nIndex++)
				{
					double dBar = dMax == 0.0 ? 0.0 : c_dHeight * Data[nIndex].Density / dMax;
					context.DrawRectangle(GraphDrawing.GetBrush(Data[nIndex].ColorIndex.Palette * 5 + Data[nIndex].ColorIndex.Shade), null,
						new Rect(nIndex * c_dBarWidth, c_dTitleHeight + c_dHeight - dBar, c_dBarWidth - 1, dBar));
				}
			}
			return GraphDrawing.Render(visual, Data.Count * c_dBarWidth, c_dHeight + c_dTitleHeight);
		}
	}

	/// <summary>
	/// A segment of a ring graph.
	/// </summary>
	public class RingGraphDataPoint
	{
		/// <param name="title">The label of the segment.</param>
		/// <param name="tooltip">The tooltip (null to create one with the ring's tooltip work).</param>
		/// <param name="count">The size of the segment.</param>
		/// <param name="colorIndex">The color of the segment.</param>
		/// <param name="showLabel">Whether the label is drawn.</param>
		/// <param name="data">What the segment stands for.</param>
		public RingGraphDataPoint(string title, string tooltip, int count, int colorIndex, bool showLabel, object data)
		{
			Title = title;
			Tooltip = tooltip;
			Count = count;
			ColorIndex = colorIndex;
			ShowLabel = showLabel;
			Data = data;
		}

		public string Title { get; }

		public string Tooltip { get; }

		public int Count { get; }

		public int ColorIndex { get; }

		public bool ShowLabel { get; }

		public object Data { get; }
	}

	/// <summary>
	/// A ring graph: segments as large as their counts around a title.
	/// </summary>
	public class RingGraphModel
	{
		public RingGraphModel(string title, IEnumerable<RingGraphDataPoint> dataPoints)
			: this(title, null, dataPoints)
		{
		}

		public RingGraphModel(string title, string subtitle, IEnumerable<RingGraphDataPoint> dataPoints)
			: this(title, subtitle, dataPoints, null, null, null)
		{
		}

		/// <param name="title">The title in the middle.</param>
		/// <param name="subtitle">The line under the title.</param>
		/// <param name="dataPoints">The segments.</param>
		/// <param name="workGroup">The group that tooltip work runs in.</param>
		/// <param name="createTooltip">Work that creates the tooltip of a segment: given the context, the segment and
		/// the action that sets the tooltip.</param>
		/// <param name="context">Passed to the tooltip work.</param>
		public RingGraphModel(string title, string subtitle, IEnumerable<RingGraphDataPoint> dataPoints, AsyncWorkGroup workGroup,
			Func<object, RingGraphDataPoint, Action<object>, IEnumerable<AsyncAction>> createTooltip, object context)
		{
			Title = title;
			Subtitle = subtitle;
			DataPoints = dataPoints.ToList().AsReadOnly();
			m_workGroup = workGroup;
			m_createTooltip = createTooltip;
			m_context = context;
		}

		public string Title { get; }

		public string Subtitle { get; }

		public ReadOnlyCollection<RingGraphDataPoint> DataPoints { get; }

		/// <summary>
		/// Gives the segment's tooltip to the action: its own, or the one the tooltip work creates.
		/// </summary>
		public void LoadTooltip(RingGraphDataPoint dataPoint, Action<object> setTooltip)
		{
			if (dataPoint.Tooltip != null || m_createTooltip == null)
				setTooltip(dataPoint.Tooltip);
			else
				DispatcherAsyncWorker.Start(m_workGroup, m_createTooltip(m_context, dataPoint, setTooltip));
		}

		/// <summary>
		/// The graph as a bitmap (the segments around the title); null when there are no segments.
		/// </summary>
		public BitmapSource GetBitmap()
		{
			int nTotal = DataPoints.Sum(x => x.Count);
			if (nTotal == 0)
				return null;
			const double c_dSize = 200.0;
			var center = new Point(c_dSize / 2, c_dSize / 2);
			var visual = new DrawingVisual();
			using (DrawingContext context = visual.RenderOpen())
			{
				context.DrawRectangle(Brushes.White, null, new Rect(0, 0, c_dSize, c_dSize));
				double dAngle = 0.0;
				foreach (RingGraphDataPoint point in DataPoints)
				{
					double dSweep = 2 * Math.PI * point.Count / nTotal;
					context.DrawGeometry(GraphDrawing.GetBrush(point.ColorIndex), new Pen(Brushes.White, 1), CreateSegment(center, 90, 55, dAngle, dSweep));
					dAngle += dSweep;
				}
				FormattedText text = GraphDrawing.CreateText(Title ?? "", 12);
				context.DrawText(text, new Point(center.X - text.Width / 2, center.Y - text.Height / 2));
			}
			return GraphDrawing.Render(visual, c_dSize, c_dSize);
		}

		private static Geometry CreateSegment(Point center, double dOuter, double dInner, double dStart, double dSweep)
		{
			Func<double, double, Point> at = (dRadius, dAngle) => new Point(center.X + dRadius * Math.Sin(dAngle), center.Y - dRadius * Math.Cos(dAngle));
			bool bLarge = dSweep > Math.PI;
			var figure = new PathFigure { StartPoint = at(dOuter, dStart), IsClosed = true };
			figure.Segments.Add(new ArcSegment(at(dOuter, dStart + dSweep), new Size(dOuter, dOuter), 0, bLarge, SweepDirection.Clockwise, true));
			figure.Segments.Add(new LineSegment(at(dInner, dStart + dSweep), true));
			figure.Segments.Add(new ArcSegment(at(dInner, dStart), new Size(dInner, dInner), 0, bLarge, SweepDirection.Counterclockwise, true));
			return new PathGeometry(new[] { figure });
		}

		readonly AsyncWorkGroup m_workGroup;
		readonly Func<object, RingGraphDataPoint, Action<object>, IEnumerable<AsyncAction>> m_createTooltip;
		readonly object m_context;
	}

	// Drawing shared by the graphs.
	internal static class GraphDrawing
	{
		public static Brush GetBrush(int nIndex)
		{
			Color[] acolors = { Colors.SteelBlue, Colors.IndianRed, Colors.SeaGreen, Colors.Goldenrod, Colors.MediumPurple, Colors.DarkCyan, Colors.Peru, Colors.SlateGray, Colors.OliveDrab, Colors.Tomato };
			return new SolidColorBrush(acolors[Math.Abs(nIndex) % acolors.Length]);
		}

		public static FormattedText CreateText(string text, double dSize)
		{
			return new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), dSize, Brushes.Black, 1.0);
		}

		public static BitmapSource Render(Visual visual, double dWidth, double dHeight)
		{
			var bitmap = new RenderTargetBitmap((int) Math.Ceiling(dWidth), (int) Math.Ceiling(dHeight), 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(visual);
			bitmap.Freeze();
			return bitmap;
		}
	}
}
