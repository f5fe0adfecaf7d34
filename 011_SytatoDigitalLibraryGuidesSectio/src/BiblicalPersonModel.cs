using System.Collections.ObjectModel;
using Sytato.DigitalLibrary.Resources.People;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// One person of the section: the person, its media, and the information loaded for it.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class BiblicalPersonModel : NotifyPropertyChangedDispatcherBase
	{
		public static readonly string InfoProperty = ExpressionUtility.GetPropertyName((BiblicalPersonModel x) => x.Info);
		public static readonly string IsLoadedProperty = ExpressionUtility.GetPropertyName((BiblicalPersonModel x) => x.IsLoaded);

		private readonly Person m_person;
		private readonly ReadOnlyCollection<BiblicalPersonMediaItemModel> m_collMedia;
		private ReadOnlyCollection<RichTextElement> m_collInfo;
		private bool m_bIsLoaded;

		public BiblicalPersonModel(Person person, ReadOnlyCollection<BiblicalPersonMediaItemModel> collMedia)
		{
			m_person = person;
			m_collMedia = collMedia;
		}

		public Person Person
		{
			get { return m_person; }
		}

		public ReadOnlyCollection<BiblicalPersonMediaItemModel> Media
		{
			get { return m_collMedia; }
		}

		/// <summary>
		/// The information on the person, once loaded.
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
