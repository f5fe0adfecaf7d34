// Stand-in for the maker's utility library: property names from expressions, in the form the guide sections (011) use.
using System;
using System.Linq.Expressions;

namespace Sytato.Utility
{
	public static partial class ExpressionUtility
	{
		/// <summary>
		/// The name of the property that the expression reads (e.g. s => s.Title gives "Title").
		/// </summary>
		public static string GetPropertyName<TSource>(Expression<Func<TSource, object>> expression)
		{
			Expression body = expression.Body;
			if (body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
				body = unary.Operand;
			if (body is MemberExpression member)
				return member.Member.Name;
			throw new ArgumentException("The expression does not read a property.", nameof(expression));
		}
	}
}
