/*
 * Immutable media entry that pairs a type, a title and a bitmap; concrete media kinds derive from
 * it.
 */
using System;
using Sytato.Utility;
using Sytato.Utility.Windows;
using System.Windows.Media.Imaging;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisible]
	public abstract class MediaItem : NotifyPropertyChangedImmutableBase
	{
		public MediaItemType Type
		{
			get { return m_type; }
		}

		public string Title
		{
			get { return m_strTitle; }
		}

		public BitmapSource Media
		{
			get { return m_media; }
		}

		/// <summary>
		/// Title and bitmap must not be null; the type is not checked.
		/// </summary>
		protected MediaItem(MediaItemType type, string strTitle, BitmapSource media)
		{
			if (strTitle == null)
				throw new ArgumentNullException("strTitle");
			if (media == null)
				throw new ArgumentNullException("media");

			m_type = type;
			m_strTitle = strTitle;
			m_media = media;
		}

		readonly MediaItemType m_type;
		readonly string m_strTitle;
		readonly BitmapSource m_media;
	}
}
