// Stand-in for the maker's JSON library: thrown when a JSON patch can't be applied or checked.
using System;

namespace Sytato.Utility.Json
{
	/// <summary>
	/// A JSON patch can't be applied or checked.
	/// </summary>
	public class JsonPatchException : Exception
	{
		/// <summary>
		/// Creates the exception with a message.
		/// </summary>
		public JsonPatchException(string message)
			: base(message)
		{
		}
	}
}
