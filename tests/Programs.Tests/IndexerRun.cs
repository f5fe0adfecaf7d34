using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BRIVIVEX.Indexer;
using Sytato.Utility.Windows;

namespace Programs.Tests
{
	/// <summary>
	/// Runs the indexer as its Main does, on a UI thread of its own, and works its tray menu.
	/// </summary>
	sealed class IndexerRun
	{
		public IndexerRun(params string[] args)
		{
			s_runs.Add(() =>
			{
				using (m_program = new WindowsIndexerProgram(args))
					Application.Run();
				m_done.Set();
			});
		}

		public bool WaitForExit(int seconds = 30)
		{
			return m_done.WaitOne(TimeSpan.FromSeconds(seconds));
		}

		// Mono's WinForms serves one UI thread: every run of the test process goes on this one, in turn.
		static IndexerRun()
		{
			Thread thread = new Thread(() =>
			{
				foreach (Action run in s_runs.GetConsumingEnumerable())
					run();
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		/// <summary>
		/// Opens the tray menu and returns the captions of the items it shows.
		/// </summary>
		public string[] Menu()
		{
			return OnUiThread(menu => menu.Items.Cast<ToolStripItem>().Where(x => x.Available).Select(x => x.Text).ToArray());
		}

		/// <summary>
		/// Opens the tray menu and clicks the item.
		/// </summary>
		public void Click(string caption)
		{
			OnUiThread(menu =>
			{
				menu.Items.Cast<ToolStripItem>().Single(x => x.Text == caption && x.Available).PerformClick();
				return 0;
			});
		}

		private T OnUiThread<T>(Func<ContextMenuStrip, T> work)
		{
			SynchronizationContext context = null;
			for (int n = 0; n < 300 && context == null; n++)
			{
				Thread.Sleep(n == 0 ? 0 : 100);
				context = m_program == null ? null : (SynchronizationContext) Get(typeof(IndexerProgram), m_program, "SynchronizationContext");
			}
			NotificationAreaIcon icon = (NotificationAreaIcon) Get(typeof(WindowsIndexerProgram), m_program, "m_notification");
			ContextMenuStrip menu = (ContextMenuStrip) Get(typeof(NotificationAreaIcon), icon, "m_menu");
			T result = default(T);
			context.Send(x =>
			{
				icon.ShowContextMenu();
				result = work(menu);
				menu.Close();
			}, null);
			return result;
		}

		private static object Get(Type type, object target, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
			PropertyInfo property = type.GetProperty(name, flags);
			return property != null ? property.GetValue(target) : type.GetField(name, flags).GetValue(target);
		}

		static readonly BlockingCollection<Action> s_runs = new BlockingCollection<Action>();
		readonly ManualResetEvent m_done = new ManualResetEvent(false);
		volatile WindowsIndexerProgram m_program;
	}
}
