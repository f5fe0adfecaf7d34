// Stand-in for the maker's Windows library: the event arguments of NotificationAreaIcon.
using System;

namespace Sytato.Utility.Windows
{
	/// <summary>
	/// Lets a context menu item be hidden or made the default before the menu shows.
	/// </summary>
	public class NotificationAreaIconContextMenuUpdateEventArgs : EventArgs
	{
		/// <summary>
		/// True to hide the item.
		/// </summary>
		public bool IsHidden { get; set; }

		/// <summary>
		/// True to show the item as the default one.
		/// </summary>
		public bool IsDefault { get; set; }
	}

	/// <summary>
	/// A single click on the icon.
	/// </summary>
	public class NotificationAreaIconSingleClickEventArgs : EventArgs
	{
	}
}
