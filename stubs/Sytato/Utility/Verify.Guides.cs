// Stand-in for the maker's utility library: argument checks that the guide sections (011) use.
using System;

namespace Sytato.Utility
{
	public static partial class Verify
	{
		/// <summary>
		/// Throws ArgumentNullException (naming the argument) when the value is null.
		/// </summary>
		public static void VerifyNotNull(this object value, string name)
		{
			if (value == null)
				throw new ArgumentNullException(name);
		}
	}
}
