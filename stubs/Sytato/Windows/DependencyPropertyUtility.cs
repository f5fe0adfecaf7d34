// Stand-in for the maker's WPF utility library: registering dependency properties named by expressions.
using System;
using System.Linq.Expressions;
using System.Windows;

namespace Sytato.Utility.Windows
{
	/// <summary>
	/// Registers dependency properties of the owner type.
	/// </summary>
	public static class DependencyPropertyUtility<TOwner>
		where TOwner : DependencyObject
	{
		/// <summary>
		/// Registers the property that the expression reads (x => x.Name), with its default value.
		/// </summary>
		public static DependencyProperty Register<TProperty>(Expression<Func<TOwner, TProperty>> property, TProperty defaultValue)
		{
			return Register(property, defaultValue, null);
		}

		/// <summary>
		/// Registers the property that the expression reads, with its default value; on a change, the method that
		/// onChanged picks from the owner is called with the old and the new value.
		/// </summary>
		public static DependencyProperty Register<TProperty>(Expression<Func<TOwner, TProperty>> property, TProperty defaultValue,
			Func<TOwner, Action<TProperty, TProperty>> onChanged)
		{
			PropertyChangedCallback changed = onChanged == null ? null :
				new PropertyChangedCallback((d, e) => onChanged((TOwner) d)((TProperty) e.OldValue, (TProperty) e.NewValue));
			return DependencyProperty.Register(ExpressionUtility.GetPropertyName(property), typeof(TProperty), typeof(TOwner),
				new PropertyMetadata(defaultValue, changed));
		}
	}
}
