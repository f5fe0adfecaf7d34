using System;
using System.Windows.Forms;

namespace BRIVIVEX.Indexer
{
	/// <summary>
	/// The entry point: runs the tray program for the command line (/user:, /lang:, /commands:) until it exits.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			using (new WindowsIndexerProgram(args))
				Application.Run();
		}
	}
}
