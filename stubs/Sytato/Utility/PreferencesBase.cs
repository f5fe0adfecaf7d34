// Stand-in for the maker's utility library: the base of a preferences object that is stored as the attributes of
// one XML element; the store that opens it saves it on Commit.
using System;
using System.Xml;

namespace Sytato.Utility
{
	/// <summary>
	/// Preferences stored as the attributes of an XML element.
	/// </summary>
	public abstract class PreferencesBase : NotifyPropertyChangedBase
	{
		/// <summary>
		/// Reads the preferences from the reader, which is on the element.
		/// </summary>
		public void Load(XmlReader reader)
		{
			OnLoad(reader);
		}

		/// <summary>
		/// Writes the preferences into the open element of the writer.
		/// </summary>
		public void Save(XmlWriter writer)
		{
			OnSave(writer);
		}

		/// <summary>
		/// Stores the preferences (raises Committed, which the store that opened them handles).
		/// </summary>
		public void Commit()
		{
			EventHandlerUtility.Raise(Committed, this);
		}

		/// <summary>
		/// Raised by Commit.
		/// </summary>
		public event EventHandler Committed;

		protected abstract void OnLoad(XmlReader reader);

		protected abstract void OnSave(XmlWriter writer);
	}
}
