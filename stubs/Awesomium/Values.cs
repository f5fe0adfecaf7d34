// Stand-in for the browser engine (Awesomium.Mono): the values a view hands out and takes.
using System;

namespace Awesomium.Mono
{
	/// <summary>
	/// The pixels of a rendered view: BGRA, Rowspan bytes a row.
	/// </summary>
	public sealed class RenderBuffer
	{
		internal RenderBuffer(int width, int height, int rowspan, IntPtr buffer)
		{
			Width = width;
			Height = height;
			Rowspan = rowspan;
			Buffer = buffer;
		}

		/// <summary>
		/// The width in pixels.
		/// </summary>
		public int Width { get; }

		/// <summary>
		/// The height in pixels.
		/// </summary>
		public int Height { get; }

		/// <summary>
		/// The bytes a row.
		/// </summary>
		public int Rowspan { get; }

		/// <summary>
		/// The first pixel; valid until the view renders again, resizes or closes.
		/// </summary>
		public IntPtr Buffer { get; }
	}

	/// <summary>
	/// The selection of a page.
	/// </summary>
	public sealed class Selection
	{
		/// <summary>
		/// No selection.
		/// </summary>
		public static readonly Selection Empty = new Selection("", "");

		internal Selection(string text, string html)
		{
			Text = text;
			HTML = html;
		}

		/// <summary>
		/// The selected text.
		/// </summary>
		/// <summary>
		/// The text the key makes.
		/// </summary>
		public string Text { get; }

		/// <summary>
		/// The selected HTML.
		/// </summary>
		public string HTML { get; }
	}

	/// <summary>
	/// The scroll position and size of a page.
	/// </summary>
	public sealed class ScrollData
	{
	}

	/// <summary>
	/// A request for a resource of a page.
	/// </summary>
	public sealed class ResourceRequest
	{
	}

	/// <summary>
	/// A response given in place of a requested resource.
	/// </summary>
	public sealed class ResourceResponse
	{
	}

	/// <summary>
	/// A keyboard event to inject into a view.
	/// </summary>
	public struct WebKeyboardEvent
	{
		/// <summary>
		/// Whether the key is a system key (with Alt).
		/// </summary>
		public bool IsSystemKey { get; set; }

		/// <summary>
		/// The modifier keys held.
		/// </summary>
		public WebKeyModifiers Modifiers { get; set; }

		/// <summary>
		/// The platform key code.
		/// </summary>
		public int NativeKeyCode { get; set; }

		/// <summary>
		/// The text the key makes.
		/// </summary>
		public ushort[] Text { get; set; }

		/// <summary>
		/// Down, up or character.
		/// </summary>
		public WebKeyType Type { get; set; }

		/// <summary>
		/// The text the key makes without modifiers.
		/// </summary>
		public ushort[] UnmodifiedText { get; set; }

		/// <summary>
		/// The virtual key code.
		/// </summary>
		public VirtualKey VirtualKeyCode { get; set; }
	}
}
