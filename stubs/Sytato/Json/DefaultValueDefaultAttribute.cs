// Stand-in for the maker's JSON library: a DefaultValue attribute whose value is default(T) of the given type.
using System;
using System.ComponentModel;

namespace Sytato.Utility.Json
{
	/// <summary>
	/// Sets the default value of a member to the default value of a type.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class DefaultValueDefaultAttribute : DefaultValueAttribute
	{
		public DefaultValueDefaultAttribute(Type type)
			: base(type.IsValueType ? Activator.CreateInstance(type) : null)
		{
		}
	}
}
