using System.Collections.ObjectModel;
using Sytato.DigitalLibrary.Resources.Places;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// One place of the section: the place, its media, and the information loaded for it.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class BiblicalPlaceModel : NotifyPropertyChangedDispatcherBase
	{
		public static readonly string InfoProperty = ExpressionUtility.GetPropertyName((BiblicalPlaceModel x) => x.Info);
		public static readonly string IsLoadedProperty = ExpressionUtility.GetPropertyName((BiblicalPlaceModel x) => x.IsLoaded);

		private readonly Place m_place;
		private readonly ReadOnlyCollection<BiblicalPlaceMediaItemModel> m_collMedia;
		private ReadOnlyCollection<RichTextElement> m_collInfo;
		private bool m_bIsLoaded;

		public BiblicalPlaceModel(Place place, ReadOnlyCollection<BiblicalPlaceMediaItemModel> collMedia)
		{
			m_place = place;
			m_collMedia = collMedia;
		}

		public Place Place
		{
			get { return m_place; }
		}

		public ReadOnlyCollection<BiblicalPlaceMediaItemModel> Media
		{
			get { return m_collMedia; }
		}

		/// <summary>
		/// The information on the place, once loaded.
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
			Verify.IsTrue(!m_bIsLoaded);
			IsLoaded = true;
		}
	}
}
