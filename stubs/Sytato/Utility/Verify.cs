// Stand-in for the maker's utility library: checks that throw on failure.
using System;

namespace Sytato.Utility
{
	/// <summary>
	/// Checks that throw when they fail.
	/// </summary>
	public static partial class Verify
	{
		public static void IsTrue(bool condition)
		{
			if (!condition)
				throw new InvalidOperationException("Verification failed.");
		}

		public static void IsFalse(bool condition)
		{
			IsTrue(!condition);
		}

		public static void IsNotNull(object value)
		{
			IsTrue(value != null);
		}

		public static void IsNull(object value)
		{
			IsTrue(value == null);
		}
	}
}
