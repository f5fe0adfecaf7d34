// Stand-in for the maker's Windows library: an icon in the notification area (a WinForms NotifyIcon) with a context
// menu whose items are updated before it shows.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Sytato.Utility.Windows
{
	/// <summary>
	/// An icon in the notification area with a context menu.
	/// </summary>
	public class NotificationAreaIcon : IDisposable
	{
		/// <summary>
		/// Creates the icon (hidden until Show).
		/// </summary>
		public NotificationAreaIcon()
		{
			m_items = new List<MenuItemInfo>();
			m_menu = new ContextMenuStrip();
			m_menu.Opening += Menu_Opening;
			m_notifyIcon = new NotifyIcon { ContextMenuStrip = m_menu };
			m_notifyIcon.MouseClick += NotifyIcon_MouseClick;
			m_notifyIcon.DoubleClick += (s, e) => EventHandlerUtility.Raise(DoubleClick, this);
			m_notifyIcon.BalloonTipClicked += NotifyIcon_BalloonTipClicked;
		}

		/// <summary>
		/// The icon shown.
		/// </summary>
		public Icon Icon
		{
			get { return m_notifyIcon.Icon; }
			set { m_notifyIcon.Icon = value; }
		}

		/// <summary>
		/// The tool tip of the icon.
		/// </summary>
		public string ToolTipText
		{
			get { return m_notifyIcon.Text; }
			set { m_notifyIcon.Text = value ?? ""; }
		}

		/// <summary>
		/// Raised when the icon is double-clicked.
		/// </summary>
		public event EventHandler DoubleClick;

		/// <summary>
		/// Raised when the icon is clicked with the left button.
		/// </summary>
		public event EventHandler<NotificationAreaIconSingleClickEventArgs> SingleClick;

		/// <summary>
		/// Adds a context menu item; onUpdate (may be null) is called before each display of the menu.
		/// </summary>
		public void AddContextMenuItem(string caption, EventHandler onClick, EventHandler<NotificationAreaIconContextMenuUpdateEventArgs> onUpdate)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(caption);
			if (onClick != null)
				item.Click += onClick;
			m_menu.Items.Add(item);
			m_items.Add(new MenuItemInfo { Item = item, OnUpdate = onUpdate });
		}

		/// <summary>
		/// Shows the icon.
		/// </summary>
		public void Show()
		{
			m_notifyIcon.Visible = true;
		}

		/// <summary>
		/// Shows the context menu at the mouse position.
		/// </summary>
		public void ShowContextMenu()
		{
			m_menu.Show(Cursor.Position);
		}

		/// <summary>
		/// Shows a balloon tip.
		/// </summary>
		public void ShowBalloonTip(ToolTipIcon icon, string title, string text, TimeSpan timeout)
		{
			ShowBalloonTip(icon, title, text, timeout, null);
		}

		/// <summary>
		/// Shows a balloon tip; onBalloonClicked (may be null) is called if the user clicks it.
		/// </summary>
		public void ShowBalloonTip(ToolTipIcon icon, string title, string text, TimeSpan timeout, EventHandler onBalloonClicked)
		{
			m_onBalloonClicked = onBalloonClicked;
			m_notifyIcon.ShowBalloonTip((int) timeout.TotalMilliseconds, title, text, icon);
		}

		/// <summary>
		/// Removes the icon.
		/// </summary>
		public void Dispose()
		{
			if (m_notifyIcon != null)
			{
				m_notifyIcon.Visible = false;
				DisposableUtility.Dispose(ref m_notifyIcon);
				DisposableUtility.Dispose(ref m_menu);
			}
		}

		private void Menu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			foreach (MenuItemInfo info in m_items)
			{
				NotificationAreaIconContextMenuUpdateEventArgs args = new NotificationAreaIconContextMenuUpdateEventArgs();
				if (info.OnUpdate != null)
					info.OnUpdate(this, args);
				info.Item.Visible = !args.IsHidden;
				info.Item.Font = new Font(m_menu.Font, args.IsDefault ? FontStyle.Bold : FontStyle.Regular);
			}
		}

		private void NotifyIcon_MouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
				EventHandlerUtility.Raise(SingleClick, this, new NotificationAreaIconSingleClickEventArgs());
		}

		private void NotifyIcon_BalloonTipClicked(object sender, EventArgs e)
		{
			EventHandler onBalloonClicked = m_onBalloonClicked;
			m_onBalloonClicked = null;
			EventHandlerUtility.Raise(onBalloonClicked, this);
		}

		private sealed class MenuItemInfo
		{
			public ToolStripMenuItem Item;
			public EventHandler<NotificationAreaIconContextMenuUpdateEventArgs> OnUpdate;
		}

		readonly List<MenuItemInfo> m_items;
		ContextMenuStrip m_menu;
		NotifyIcon m_notifyIcon;
		EventHandler m_onBalloonClicked;
	}
}
