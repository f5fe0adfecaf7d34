using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Programs.Tests
{
	/// <summary>
	/// A fresh local data folder with the host stand-in's files for one user.
	/// </summary>
	sealed class Host
	{
		/// <summary>
		/// Sets up the user (the ID gets a suffix of its own, so that runs of the tests don't share names).
		/// </summary>
		public Host(string userId)
		{
			userId += "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			Root = Path.Combine(Path.GetTempPath(), "programs-tests-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
			UserId = userId;
			User = Path.Combine(Root, "Lorvinix4", "Users", userId);
			Directory.CreateDirectory(Path.Combine(User, "Resources"));
			File.WriteAllText(Path.Combine(Root, "Lorvinix4", "Users", "LastUser.txt"), userId);
		}

		public string Root { get; }
		public string UserId { get; }
		public string User { get; }

		public string Resource(string id, string text)
		{
			string path = Path.Combine(User, "Resources", id + ".txt");
			File.WriteAllText(path, text);
			return path;
		}

		public void Offer(string type, string id, string version, string text, string name = null)
		{
			string path = Path.Combine(Root, "offers", name ?? id + ".txt");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			File.AppendAllText(Path.Combine(User, "Updates.txt"), string.Join("|", type, id, version, "Queued", path) + "\n");
		}

		/// <summary>
		/// A download window that opens two hours from now, and a past discovery, so that downloads wait.
		/// </summary>
		public void CloseDownloadWindow()
		{
			File.WriteAllText(Path.Combine(User, "Revision.txt"), "1");
			int hour = (DateTime.Now.Hour + 2) % 24;
			Directory.CreateDirectory(Path.Combine(User, "Preferences"));
			File.WriteAllText(Path.Combine(User, "Preferences", "UpdateManagerPreferences.xml"),
				string.Format("<UpdateManagerPreferences StartDownloadHour='{0}' StopDownloadHour='{1}'/>", hour, (hour + 1) % 24));
		}

		public string Read(string relativePath)
		{
			string path = Path.Combine(User, relativePath);
			return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
		}

		public string Update(string id)
		{
			return File.ReadAllLines(Path.Combine(User, "Updates.txt")).Single(x => x.Split('|')[1] == id).Split('|')[3];
		}
	}
}
