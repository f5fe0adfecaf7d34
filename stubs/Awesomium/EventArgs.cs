// Stand-in for the browser engine (Awesomium.Mono): the arguments of the events of a view.
using System;

namespace Awesomium.Mono
{
	/// <summary>
	/// A page of a frame begins to load.
	/// </summary>
	public sealed class BeginLoadingEventArgs : EventArgs
	{
		internal BeginLoadingEventArgs(string url)
		{
			Url = url;
		}

		/// <summary>
		/// The absolute URL of the page.
		/// </summary>
		public string Url { get; }
	}

	/// <summary>
	/// A frame begins to navigate.
	/// </summary>
	public sealed class BeginNavigationEventArgs : EventArgs
	{
		internal BeginNavigationEventArgs(string url)
		{
			Url = url;
		}

		/// <summary>
		/// The absolute URL navigated to.
		/// </summary>
		public string Url { get; }
	}

	/// <summary>
	/// The page asks for another cursor.
	/// </summary>
	public sealed class ChangeCursorEventArgs : EventArgs
	{
		/// <summary>
		/// The cursor.
		/// </summary>
		public CursorType CursorType { get; set; }
	}

	/// <summary>
	/// An event about a URL (a download, the link under the mouse).
	/// </summary>
	public sealed class UrlEventArgs : EventArgs
	{
		/// <summary>
		/// The URL.
		/// </summary>
		public string Url { get; set; }
	}

	/// <summary>
	/// The history of the view changed.
	/// </summary>
	public sealed class ChangeHistoryEventArgs : EventArgs
	{
		internal ChangeHistoryEventArgs(int backCount, int forwardCount)
		{
			BackCount = backCount;
			ForwardCount = forwardCount;
		}

		/// <summary>
		/// The number of pages to go back to.
		/// </summary>
		public int BackCount { get; }

		/// <summary>
		/// The number of pages to go forward to.
		/// </summary>
		public int ForwardCount { get; }
	}

	/// <summary>
	/// The view gained or lost the keyboard focus.
	/// </summary>
	public sealed class ChangeKeyboardFocusEventArgs : EventArgs
	{
		internal ChangeKeyboardFocusEventArgs(bool isFocused)
		{
			IsFocused = isFocused;
		}

		/// <summary>
		/// Whether the view has the focus.
		/// </summary>
		public bool IsFocused { get; }
	}

	/// <summary>
	/// A link asks to open outside the view.
	/// </summary>
	public sealed class OpenExternalLinkEventArgs : EventArgs
	{
		/// <summary>
		/// The URL of the link.
		/// </summary>
		public string Url { get; set; }
	}

	/// <summary>
	/// A plug-in crashed.
	/// </summary>
	public sealed class PluginCrashedEventArgs : EventArgs
	{
		/// <summary>
		/// The name of the plug-in.
		/// </summary>
		public string PluginName { get; set; }
	}

	/// <summary>
	/// The view asks for a resource.
	/// </summary>
	public sealed class ResourceRequestEventArgs : EventArgs
	{
		/// <summary>
		/// The request.
		/// </summary>
		public ResourceRequest Request { get; set; }
	}

	/// <summary>
	/// Handles a resource request; returns a response to use, or null for the view's own handling.
	/// </summary>
	public delegate ResourceResponse ResourceRequestEventHandler(object sender, ResourceRequestEventArgs e);

	/// <summary>
	/// The scroll data of the page arrived.
	/// </summary>
	public sealed class ScrollDataEventArgs : EventArgs
	{
		/// <summary>
		/// The scroll data.
		/// </summary>
		public ScrollData ScrollData { get; set; }
	}

	/// <summary>
	/// The selection changed.
	/// </summary>
	public sealed class WebSelectionEventArgs : EventArgs
	{
		/// <summary>
		/// The new selection.
		/// </summary>
		public Selection Selection { get; set; }
	}

	/// <summary>
	/// The page asks for a context menu.
	/// </summary>
	public sealed class ContextMenuEventArgs : EventArgs
	{
		/// <summary>
		/// The URL of the link under the mouse, or empty.
		/// </summary>
		public string LinkURL { get; set; }

		/// <summary>
		/// The URL of the media under the mouse, or empty.
		/// </summary>
		public string SourceURL { get; set; }

		/// <summary>
		/// The editing commands available.
		/// </summary>
		public EditFlags EditFlags { get; set; }

		/// <summary>
		/// The kind of media under the mouse.
		/// </summary>
		public MediaType Type { get; set; }

		/// <summary>
		/// The selected text.
		/// </summary>
		public string SelectionText { get; set; }

		/// <summary>
		/// Whether the place is editable.
		/// </summary>
		public bool IsEditable { get; set; }

		/// <summary>
		/// Set when the handler shows its own menu.
		/// </summary>
		public bool Handled { get; set; }
	}

	/// <summary>
	/// The page asks for a JavaScript dialog.
	/// </summary>
	public sealed class JavascriptDialogEventArgs : EventArgs
	{
		/// <summary>
		/// What the dialog shows.
		/// </summary>
		public JSDialogFlags DialogFlags { get; set; }
	}

	/// <summary>
	/// The title of a frame arrived.
	/// </summary>
	public sealed class ReceiveTitleEventArgs : EventArgs
	{
		internal ReceiveTitleEventArgs(string title, string frameName)
		{
			Title = title;
			FrameName = frameName;
		}

		/// <summary>
		/// The title.
		/// </summary>
		public string Title { get; }

		/// <summary>
		/// The name of the frame; empty for the main frame.
		/// </summary>
		public string FrameName { get; }
	}

	/// <summary>
	/// The page asks for a tool tip.
	/// </summary>
	public sealed class ChangeToolTipEventArgs : EventArgs
	{
		/// <summary>
		/// The text of the tool tip, or empty to hide it.
		/// </summary>
		public string ToolTip { get; set; }
	}

	/// <summary>
	/// Results of a search in the page.
	/// </summary>
	public sealed class GetFindResultsEventArgs : EventArgs
	{
	}

	/// <summary>
	/// The input method's state changed.
	/// </summary>
	public sealed class UpdateImeEventArgs : EventArgs
	{
	}

	/// <summary>
	/// The page wrote to the JavaScript console.
	/// </summary>
	public sealed class JSConsoleMessageEventArgs : EventArgs
	{
	}

	/// <summary>
	/// The page asks for a login.
	/// </summary>
	public sealed class LoginRequestEventArgs : EventArgs
	{
	}

	/// <summary>
	/// The page asks to move its window.
	/// </summary>
	public sealed class MoveEventArgs : EventArgs
	{
	}

	/// <summary>
	/// The contents of the page arrived.
	/// </summary>
	public sealed class GetPageContentsEventArgs : EventArgs
	{
	}

	/// <summary>
	/// A resize of the view finished.
	/// </summary>
	public sealed class ResizeEventArgs : EventArgs
	{
	}

	/// <summary>
	/// A response for a resource arrived.
	/// </summary>
	public sealed class ResourceResponseEventArgs : EventArgs
	{
	}

	/// <summary>
	/// The page asks the user to pick local files.
	/// </summary>
	public sealed class SelectLocalFilesEventArgs : EventArgs
	{
	}
}
