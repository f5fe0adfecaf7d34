// Stand-in for the maker's utility library: string helpers used by the documents contracts.
using System.Collections.Generic;

namespace Sytato.Utility
{
	public static partial class StringUtility
	{
		/// <summary>
		/// The parts of the text between runs of white space, without empty parts.
		/// </summary>
		public static IEnumerable<string> SplitOnWhitespace(string text)
		{
			return (text ?? "").Split((char[]) null, System.StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
