// Stand-in for the maker's WPF utility library: sizing, scaling and decoding of bitmaps. Only what the guide sections
// (011) use. The bitmap members use WPF (PresentationCore), which Mono lacks: they are checked by reading; SizeUtility
// uses only WindowsBase and runs anywhere.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Sytato.Utility.Windows
{
	/// <summary>
	/// How a bitmap is fitted to a <see cref="BitmapSizeConstraint"/>.
	/// </summary>
	public enum BitmapSizeConstraintKind
	{
		/// <summary>
		/// Scaled uniformly to fit inside the size (up or down).
		/// </summary>
		Uniform,

		/// <summary>
		/// The same as <see cref="Uniform"/>.
		/// </summary>
		ScaleToFit,

		/// <summary>
		/// Scaled down uniformly to fit inside the size; never scaled up.
		/// </summary>
		FitInside,

		/// <summary>
		/// The same as <see cref="FitInside"/>.
		/// </summary>
		ScaleAsNeededUniformToFit,

		/// <summary>
		/// Scaled uniformly to fill the size (at least as wide and as high).
		/// </summary>
		AtLeast,

		/// <summary>
		/// The same as <see cref="AtLeast"/>.
		/// </summary>
		Larger,

		/// <summary>
		/// Scaled uniformly to fill the size, then cropped to it around the center.
		/// </summary>
		Crop,
	}

	/// <summary>
	/// The resolution a bitmap is rendered at.
	/// </summary>
	public enum BitmapRenderQuality
	{
		/// <summary>
		/// For the screen.
		/// </summary>
		High,

		/// <summary>
		/// For print.
		/// </summary>
		Accurate,
	}

	/// <summary>
	/// A size in pixels and how a bitmap is fitted to it.
	/// </summary>
	public class BitmapSizeConstraint
	{
		public int Width { get; set; }

		public int Height { get; set; }

		public BitmapSizeConstraintKind Kind { get; set; }

		/// <summary>
		/// The size that a bitmap of the size takes under the constraint (before any crop).
		/// </summary>
		internal Size GetScaledSize(Size size)
		{
			if (size.Width <= 0 || size.Height <= 0 || Width <= 0 || Height <= 0)
				return size;
			double dScaleX = Width / size.Width;
			double dScaleY = Height / size.Height;
			double dScale;
			switch (Kind)
			{
			case BitmapSizeConstraintKind.FitInside:
			case BitmapSizeConstraintKind.ScaleAsNeededUniformToFit:
				dScale = Math.Min(1.0, Math.Min(dScaleX, dScaleY));
				break;
			case BitmapSizeConstraintKind.AtLeast:
			case BitmapSizeConstraintKind.Larger:
			case BitmapSizeConstraintKind.Crop:
				dScale = Math.Max(dScaleX, dScaleY);
				break;
			default:
				dScale = Math.Min(dScaleX, dScaleY);
				break;
			}
			return new Size(size.Width * dScale, size.Height * dScale);
		}
	}

	/// <summary>
	/// Helpers for sizes.
	/// </summary>
	public static class SizeUtility
	{
		/// <summary>
		/// Scales the size down uniformly so that it fits inside the bounds; a size that fits is left as it is.
		/// </summary>
		public static void ScaleUniformToFit(ref Size size, Size bounds)
		{
			if (size.Width <= 0 || size.Height <= 0)
				return;
			double dScale = Math.Min(1.0, Math.Min(bounds.Width / size.Width, bounds.Height / size.Height));
			size = new Size(size.Width * dScale, size.Height * dScale);
		}
	}

	/// <summary>
	/// Helpers for WPF bitmaps.
	/// </summary>
	public static class BitmapSourceUtility
	{
		/// <summary>
		/// The resolution (dots per inch) of the quality.
		/// </summary>
		public static double GetDpiForQuality(BitmapRenderQuality quality)
		{
			return quality == BitmapRenderQuality.Accurate ? 300.0 : 192.0;
		}

		/// <summary>
		/// The bitmap decoded from the stream (read at once, so the stream may be closed after); null when the stream
		/// holds no image.
		/// </summary>
		public static BitmapSource CreateFromStream(Stream stream)
		{
			try
			{
				BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
				frame.Freeze();
				return frame;
			}
			catch (NotSupportedException)
			{
				return null;
			}
			catch (FileFormatException)
			{
				return null;
			}
		}

		/// <summary>
		/// The bitmap decoded from the stream and fitted to the constraint; null when the stream holds no image.
		/// </summary>
		public static BitmapSource CreateFromStream(Stream stream, BitmapSizeConstraint constraint)
		{
			BitmapSource source = CreateFromStream(stream);
			return source == null ? null : ScaleToUniformlyFitOrFill(source, constraint);
		}

		/// <summary>
		/// The bitmap scaled uniformly as the constraint says (and cropped around the center for
		/// <see cref="BitmapSizeConstraintKind.Crop"/>).
		/// </summary>
		public static BitmapSource ScaleToUniformlyFitOrFill(this BitmapSource source, BitmapSizeConstraint constraint)
		{
			if (source == null || constraint == null)
				return source;
			Size sizeScaled = constraint.GetScaledSize(new Size(source.PixelWidth, source.PixelHeight));
			BitmapSource result = source;
			if ((int) Math.Round(sizeScaled.Width) != source.PixelWidth || (int) Math.Round(sizeScaled.Height) != source.PixelHeight)
			{
				result = new TransformedBitmap(source, new ScaleTransform(sizeScaled.Width / source.PixelWidth, sizeScaled.Height / source.PixelHeight));
				result.Freeze();
			}
			return constraint.Kind == BitmapSizeConstraintKind.Crop ? CropCenter(result, constraint.Width, constraint.Height) : result;
		}

		/// <summary>
		/// The middle part of the bitmap, at most the given size in pixels.
		/// </summary>
		public static BitmapSource CropCenter(this BitmapSource source, int width, int height)
		{
			int nWidth = Math.Min(width, source.PixelWidth);
			int nHeight = Math.Min(height, source.PixelHeight);
			var cropped = new CroppedBitmap(source, new Int32Rect((source.PixelWidth - nWidth) / 2, (source.PixelHeight - nHeight) / 2, nWidth, nHeight));
			cropped.Freeze();
			return cropped;
		}

		/// <summary>
		/// The bitmap with the resolution of the quality (the same pixels, so a different size in inches); null when it
		/// can't be copied.
		/// </summary>
		public static BitmapSource ChangeDpi(this BitmapSource source, BitmapRenderQuality quality)
		{
			double dDpi = GetDpiForQuality(quality);
			int nStride = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
			var abPixels = new byte[nStride * source.PixelHeight];
			source.CopyPixels(abPixels, nStride, 0);
			BitmapSource result = BitmapSource.Create(source.PixelWidth, source.PixelHeight, dDpi, dDpi, source.Format, source.Palette, abPixels, nStride);
			result.Freeze();
			return result;
		}
	}
}
