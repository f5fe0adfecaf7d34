// Stand-in for the desktop program (Sytato.DigitalLibrary): a user of the program.
using System.Net;

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// A user of the program.
	/// </summary>
	public class User
	{
		/// <summary>
		/// Creates the user.
		/// </summary>
		public User(string id)
		{
			Id = id;
			CookieManager = new CookieContainer();
		}

		/// <summary>
		/// The user's ID.
		/// </summary>
		public string Id { get; }

		/// <summary>
		/// The user's cookies.
		/// </summary>
		public CookieContainer CookieManager { get; }
	}
}
