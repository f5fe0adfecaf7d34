/*
 * View model bound to one thread for a single media slot. The media reference and rank are set at
 * creation, the item arrives later through SetMediaItem, and SetLoaded marks the slot loaded. Each
 * access checks the thread, and changes to Item and IsLoaded raise property-change notices.
 */
using System.Collections.ObjectModel;
using Sytato.DigitalLibrary.Resources;
using Sytato.Utility;
using Sytato.Utility.Windows;
using System.Linq.Expressions;


namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisible]
	public class MediaItemModel : NotifyPropertyChangedDispatcherBase
	{
		/// <summary>
		/// Property names for change notices, taken from the property expressions.
		/// </summary>
		public static readonly string ItemProperty = ExpressionUtility.GetPropertyName((MediaItemModel x) => x.Item);
		public static readonly string IsLoadedProperty = ExpressionUtility.GetPropertyName((MediaItemModel x) => x.IsLoaded);

		private readonly ReadOnlyCollection<MediaItemType> m_collSupportedTypes;
		private readonly MediaReference m_reference;
		private readonly double m_fRank;
		private MediaItem m_item;
		private bool m_bIsLoaded;

		public MediaReference Reference
		{
			get { return m_reference; }
		}

		public double Rank
		{
			get { return m_fRank; }
		}

		public MediaItem Item
		{
			get { VerifyAccess(); return m_item; }
			private set { VerifyAccess(); SetPropertyField(ItemProperty, value, ref m_item); }
		}

		public bool IsLoaded
		{
			get { VerifyAccess(); return m_bIsLoaded; }
			set { VerifyAccess(); SetPropertyField(IsLoadedProperty, value, ref m_bIsLoaded); }
		}

		/// <summary>
		/// The listed types are the only ones SetMediaItem accepts.
		/// </summary>
		internal MediaItemModel(MediaReference reference, double fRank, params MediaItemType[] aSupportedTypes)
		{
			m_collSupportedTypes = aSupportedTypes.AsReadOnly();
			m_reference = reference;
			m_fRank = fRank;
		}

		/// <summary>
		/// Must run on the model's thread, with an item of a supported type, while IsLoaded is
		/// still false.
		/// </summary>
		internal void SetMediaItem(MediaItem item)
		{
			VerifyAccess();
			Verify.IsTrue(m_collSupportedTypes.Contains(item.Type));
			Verify.IsTrue(!m_bIsLoaded);
			Item = item;
		}

		/// <summary>
		/// Fails if IsLoaded is already true, so it works once unless the public setter clears the
		/// flag.
		/// </summary>
		internal void SetLoaded()
		{
			VerifyAccess();
			Verify.IsTrue(!m_bIsLoaded);
			IsLoaded = true;
		}
	}
}
