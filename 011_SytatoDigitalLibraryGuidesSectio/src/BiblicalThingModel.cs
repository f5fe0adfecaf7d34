using System.Collections.ObjectModel;
using Sytato.DigitalLibrary.Resources.Things;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// One thing of the section: the thing, its media, and the information loaded for it.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class BiblicalThingModel : NotifyPropertyChangedDispatcherBase
	{
		public static readonly string InfoProperty = ExpressionUtility.GetPropertyName((BiblicalThingModel x) => x.Info);
		public static readonly string IsLoadedProperty = ExpressionUtility.GetPropertyName((BiblicalThingModel x) => x.IsLoaded);

		private readonly Realia m_realia;
		private readonly ReadOnlyCollection<BiblicalThingMediaItemModel> m_collMedia;
		private ReadOnlyCollection<RichTextElement> m_collInfo;
		private bool m_bIsLoaded;

		public BiblicalThingModel(Realia realia, ReadOnlyCollection<BiblicalThingMediaItemModel> collMedia)
		{
			m_realia = realia;
			m_collMedia = collMedia;
		}

		public Realia Realia
		{
			get { return m_realia; }
		}

		public ReadOnlyCollection<BiblicalThingMediaItemModel> Media
		{
			get { return m_collMedia; }
		}

		/// <summary>
		/// The information on the thing, once loaded.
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
