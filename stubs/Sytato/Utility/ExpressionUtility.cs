// Stand-in for the maker's utility library: names taken from expressions.
using System;
using System.Linq.Expressions;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for expressions.
	/// </summary>
	public static partial class ExpressionUtility
	{
		/// <summary>
		/// The name of the property that the expression reads (x => x.Name gives "Name").
		/// </summary>
		public static string GetPropertyName<TSource, TProperty>(Expression<Func<TSource, TProperty>> expression)
		{
			Expression body = expression.Body;
			if (body is UnaryExpression unary)
				body = unary.Operand;
			return ((MemberExpression) body).Member.Name;
		}
	}
}
