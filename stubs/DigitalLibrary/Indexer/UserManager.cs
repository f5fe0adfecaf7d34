// Stand-in for the desktop program (Sytato.DigitalLibrary): the users of the machine; the last one to sign in is
// named in Users/LastUser.txt under the local data folder.
using System;
using System.IO;
using System.Linq;

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// The users of the program on this machine.
	/// </summary>
	public sealed class UserManager : IDisposable
	{
		/// <summary>
		/// Opens the user list shared by the programs.
		/// </summary>
		public static UserManager CreateCommon()
		{
			return new UserManager();
		}

		private UserManager()
		{
		}

		/// <summary>
		/// The last user to sign in, or null if there is none.
		/// </summary>
		public User GetLastUser()
		{
			string id = HostFiles.ReadLines(Path.Combine(HostFiles.UsersFolder, "LastUser.txt")).Select(x => x.Trim()).FirstOrDefault();
			return id == null ? null : new User(id);
		}

		public void Dispose()
		{
		}
	}
}
