// Stand-in for the maker's Windows library: a small window that shows a message until the user dismisses it.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sytato.Utility.Windows
{
	/// <summary>
	/// A window with a message and an OK button.
	/// </summary>
	public class MessageForm : Form
	{
		/// <summary>
		/// Creates the window.
		/// </summary>
		public MessageForm()
		{
			m_label = new Label { Dock = DockStyle.Fill, Padding = new Padding(12) };
			Button button = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
			button.Click += (s, e) => Close();
			Controls.Add(m_label);
			Controls.Add(button);
			AcceptButton = button;
			ClientSize = new Size(360, 160);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = true;
		}

		/// <summary>
		/// The message shown.
		/// </summary>
		public string MessageText
		{
			get { return m_label.Text; }
			set { m_label.Text = value; }
		}

		/// <summary>
		/// Raised when the user closes the window.
		/// </summary>
		public event EventHandler Dismissed;

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			EventHandlerUtility.Raise(Dismissed, this);
		}

		readonly Label m_label;
	}
}
