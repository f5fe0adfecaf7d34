// Stand-in for the maker's utility library: enum parsing that the guide sections (011) use.
using System;

namespace Sytato.Utility
{
	public static partial class EnumUtility
	{
		/// <summary>
		/// True (with the value) if the text is the name of a value of the enum, heeding case.
		/// </summary>
		public static bool TryParse<T>(string value, out T result)
			where T : struct
		{
			T? parsed = TryParse<T>(value);
			result = parsed.GetValueOrDefault();
			return parsed.HasValue;
		}
	}
}
