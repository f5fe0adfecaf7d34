// Stand-in for the maker's utility library: a marker for the types that are visible to Objective-C code.
using System;

namespace Sytato.Utility
{
	/// <summary>
	/// Marks a member as visible to Objective-C code.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class ObjectiveCVisibleAttribute : Attribute
	{
		/// <summary>
		/// The name of the Objective-C wrapper, where it differs from the type's.
		/// </summary>
		public string WrapperName { get; set; }
	}
}
