/*
 * Holds the state shared by a people, place or thing item of a guide section. The item and its
 * media are fixed at construction, while the information and the loaded flag are set later by the
 * section's loading code. Both later values change only through internal methods, whose setters
 * check the calling thread and raise change notices under the names in the static fields; the
 * loaded flag is set once and never cleared.
 */
using System.Collections.ObjectModel;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// One item of a biblical people, places or things section: the item, its media, and the information loaded for it.
	/// </summary>
	[ObjectiveCVisible]
	public abstract class BiblicalItemModel<TItem, TMediaItem> : NotifyPropertyChangedDispatcherBase
	{
		/// <summary>
		/// Names are taken from expressions, so a property rename keeps the notices in step.
		/// </summary>
		public static readonly string InfoProperty = ExpressionUtility.GetPropertyName((BiblicalItemModel<TItem, TMediaItem> x) => x.Info);
		public static readonly string IsLoadedProperty = ExpressionUtility.GetPropertyName((BiblicalItemModel<TItem, TMediaItem> x) => x.IsLoaded);

		private readonly TItem m_item;
		private readonly ReadOnlyCollection<TMediaItem> m_collMedia;
		private ReadOnlyCollection<RichTextElement> m_collInfo;
		private bool m_bIsLoaded;

		protected BiblicalItemModel(TItem item, ReadOnlyCollection<TMediaItem> collMedia)
		{
			m_item = item;
			m_collMedia = collMedia;
		}

		protected TItem Item
		{
			get { return m_item; }
		}

		public ReadOnlyCollection<TMediaItem> Media
		{
			get { return m_collMedia; }
		}

		/// <summary>
		/// The information on the item, once loaded.
		/// </summary>
		public ReadOnlyCollection<RichTextElement> Info
		{
			get { VerifyAccess(); return m_collInfo; }
			private set { VerifyAccess(); SetPropertyField(InfoProperty, value, ref m_collInfo); }
		}

		public bool IsLoaded
		{
			get { VerifyAccess(); return m_bIsLoaded; }
			private set { VerifyAccess(); SetPropertyField(IsLoadedProperty, value, ref m_bIsLoaded); }
		}

		internal void SetInfo(ReadOnlyCollection<RichTextElement> collInfo)
		{
			Info = collInfo;
		}

		internal void SetLoaded()
		{
			VerifyAccess();
			// Requires that the item is not yet marked loaded, so marking happens once per item.
			Verify.IsTrue(!m_bIsLoaded);
			IsLoaded = true;
		}
	}
}
