namespace Lorvinix.WebBrowser
{
	using System;

	/// <summary>
	/// Information about context-specific data currently in the web browser.  Typically used to help determine what parts
	/// of the user interface to show (e.g. a context menu) in response to a user's indication to show context UI.  
	/// </summary>
	public sealed class WebBrowserContextInfo
	{
		/// <summary>
		/// If the context is on a link, gets the link URL.
		/// </summary>
		public Uri LinkUri { get; set; }

		/// <summary>
		/// If the context is on an image, gets the image URL.
		/// </summary>
		public Uri ImageUri { get; set; }

		/// <summary>
		/// If the context is on selected text, gets the selected text.
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Gets a value indicating whether the context is editable.
		/// </summary>
		public bool IsEditable { get; set; }

		/// <summary>
		/// Gets a value indicating whether undo for text editing is available.
		/// </summary>
		public bool CanUndo { get; set; }

		/// <summary>
		/// Gets a value indicating whether redo for text editing is available.
		/// </summary>
		public bool CanRedo { get; set; }

		/// <summary>
		/// Gets a value indicating whether cut for text editing is available.
		/// </summary>
		public bool CanCut { get; set; }

		/// <summary>
		/// Gets a value indicating whether copy of selected text for text editing is available.
		/// </summary>
		public bool CanCopy { get; set; }

		/// <summary>
		/// Gets a value indicating whether paste for text editing is available.
		/// </summary>
		public bool CanPaste { get; set; }

		/// <summary>
		/// Gets a value indicating whether delete for text editing is available.
		/// </summary>
		public bool CanDelete { get; set; }

		/// <summary>
		/// Gets a value indicating whether select all for text editing is available.
		/// </summary>
		public bool CanSelectAll { get; set; }
	}
}
