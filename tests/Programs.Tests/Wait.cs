using System;
using System.Diagnostics;
using System.Threading;

namespace Programs.Tests
{
	static class Wait
	{
		/// <summary>
		/// Polls the condition for up to the seconds given.
		/// </summary>
		public static bool For(Func<bool> condition, int seconds = 30)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			while (!condition())
			{
				if (stopwatch.Elapsed > TimeSpan.FromSeconds(seconds))
					return false;
				Thread.Sleep(100);
			}
			return true;
		}

		/// <summary>
		/// Runs a program to its end and returns its exit code.
		/// </summary>
		public static int Run(string fileName, string arguments = "")
		{
			using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
			{
				process.WaitForExit();
				return process.ExitCode;
			}
		}
	}
}
