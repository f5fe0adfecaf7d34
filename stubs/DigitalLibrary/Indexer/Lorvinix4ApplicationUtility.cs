// Stand-in for the desktop program (Sytato.DigitalLibrary.Utility): facts about the running application. A user
// whose folder holds MinimumApplicationVersion.txt needs at least that version of the application.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Sytato.Utility.Logging;

namespace Sytato.DigitalLibrary.Utility
{
	/// <summary>
	/// Facts about the running application.
	/// </summary>
	public static class Lorvinix4ApplicationUtility
	{
		/// <summary>
		/// Sets the assembly of the running application.
		/// </summary>
		public static void SetApplication(Assembly assembly)
		{
			s_application = assembly;
		}

		/// <summary>
		/// Sets the user the application runs for.
		/// </summary>
		public static void SetCurrentUser(User user)
		{
			s_currentUser = user;
		}

		/// <summary>
		/// The product version of the application.
		/// </summary>
		public static string ProductVersion
		{
			get
			{
				AssemblyInformationalVersionAttribute attribute = Application.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
				return attribute != null ? attribute.InformationalVersion : Application.GetName().Version.ToString();
			}
		}

		/// <summary>
		/// True if the product version names a beta.
		/// </summary>
		public static bool IsBetaVersion
		{
			get { return ProductVersion.IndexOf("beta", StringComparison.OrdinalIgnoreCase) >= 0; }
		}

		/// <summary>
		/// False (with a message) if the application is older than the user needs.
		/// </summary>
		public static bool VerifyApplicationVersion(User user, out string message)
		{
			message = null;
			string minimum = HostFiles.ReadLines(Path.Combine(HostFiles.GetUserFolder(user.Id), "MinimumApplicationVersion.txt")).FirstOrDefault();
			if (minimum != null && Application.GetName().Version < new Version(minimum.Trim()))
			{
				message = "This version of the application is too old for the user; version " + minimum.Trim() + " is needed.";
				return false;
			}
			return true;
		}

		/// <summary>
		/// Logs the errors of the SQLite library (nothing more to switch on here).
		/// </summary>
		public static void EnableSqliteErrorLogging()
		{
			Log.Info("SQLite error logging enabled.");
		}

		private static Assembly Application
		{
			get { return s_application ?? Assembly.GetEntryAssembly() ?? typeof(Lorvinix4ApplicationUtility).Assembly; }
		}

		static readonly Logger Log = LogManager.GetLogger("Lorvinix4ApplicationUtility");
		static Assembly s_application;
		static User s_currentUser;
	}
}
