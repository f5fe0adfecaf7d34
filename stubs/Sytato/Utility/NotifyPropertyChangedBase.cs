// Stand-in for the maker's utility library: the base of an object that raises PropertyChanged.
using System.Collections.Generic;
using System.ComponentModel;

namespace Sytato.Utility
{
	/// <summary>
	/// Implements INotifyPropertyChanged.
	/// </summary>
	public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged for each name.
		/// </summary>
		protected void RaisePropertyChanged(params string[] propertyNames)
		{
			foreach (string propertyName in propertyNames)
				OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Raises PropertyChanged.
		/// </summary>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Sets the field; raises PropertyChanged and returns true if the value changed.
		/// </summary>
		protected bool SetPropertyField<T>(string propertyName, T value, ref T field)
		{
			if (EqualityComparer<T>.Default.Equals(value, field))
				return false;
			field = value;
			RaisePropertyChanged(propertyName);
			return true;
		}
	}
}
