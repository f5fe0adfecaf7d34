/*
 * Holds update preferences, namely the update channel, an opt-in flag and a start and stop
 * download hour, and stores them as XML attributes. Property setters report changes through
 * SetPropertyField, using names taken from property expressions; OnLoad reads the attributes and
 * OnSave writes them back.
 */
using System;
using System.Linq.Expressions;
using System.Xml;
using Sytato.Utility;
using Sytato.DigitalLibrary;

namespace BRIVIVEX.Indexer
{
	public sealed class UpdateManagerPreferences : PreferencesBase
	{
		public UpdateManagerPreferences()
		{
			// By default the user is opted in and both hours are 0.
			m_bOptIn = true;
			StartDownloadHour = 0;
			StopDownloadHour = 0;
		}

		public static readonly string ApplicationUpdateChannelProperty =
			ExpressionUtility.GetPropertyName<UpdateManagerPreferences, string>(x => x.ApplicationUpdateChannel);
		public string ApplicationUpdateChannel {
			get { return m_strApplicationUpdateChannel; }
			set { SetPropertyField(ApplicationUpdateChannelProperty, value, ref m_strApplicationUpdateChannel); }
		}

		public static readonly string OptInProperty =
			ExpressionUtility.GetPropertyName<UpdateManagerPreferences, bool>(x => x.OptIn);
		public bool OptIn {
			get { return m_bOptIn; }
			set { SetPropertyField(OptInProperty, value, ref m_bOptIn); }
		}


		public static readonly string StartDownloadHourProperty =
			ExpressionUtility.GetPropertyName<UpdateManagerPreferences, int>(x => x.StartDownloadHour);
		public int StartDownloadHour {
			get { return m_startDownloadHour; }
			set { SetPropertyField(StartDownloadHourProperty, value, ref m_startDownloadHour); }
		}

		public static readonly string StopDownloadHourProperty =
			ExpressionUtility.GetPropertyName<UpdateManagerPreferences, int>(x => x.StopDownloadHour);
		public int StopDownloadHour {
			get { return m_stopDownloadHour; }
			set { SetPropertyField(StopDownloadHourProperty, value, ref m_stopDownloadHour); }
		}

		protected override void OnLoad(XmlReader reader)
		{
			// A missing attribute leaves the channel null.
			m_strApplicationUpdateChannel = reader.GetAttribute(c_strUpdateChannelPreference);
			string strOptIn = reader.GetAttribute(c_strOptInElementName);
			// An absent OptIn counts as true; a present value must be a valid XML boolean, or
			// XmlConvert throws.
			m_bOptIn = (strOptIn == null || XmlConvert.ToBoolean(strOptIn));
			string strStartDownloadHour = reader.GetAttribute("StartDownloadHour");
			// The hours go through the property setters, unlike channel and opt-in; an absent
			// attribute keeps the current value, and no range is checked.
			if (strStartDownloadHour != null)
				StartDownloadHour = XmlConvert.ToInt32(strStartDownloadHour);
			string strStopDownloadHour = reader.GetAttribute("StopDownloadHour");
			if (strStopDownloadHour != null)
				StopDownloadHour = XmlConvert.ToInt32(strStopDownloadHour);
		}

		protected override void OnSave(XmlWriter writer)
		{
			XmlWriterUtility.WriteAttribute(writer, c_strUpdateChannelPreference, m_strApplicationUpdateChannel);
			XmlWriterUtility.WriteAttribute(writer, c_strOptInElementName, XmlConvert.ToString(m_bOptIn));
			XmlWriterUtility.WriteAttribute(writer, "StartDownloadHour", XmlConvert.ToString(m_startDownloadHour));
			XmlWriterUtility.WriteAttribute(writer, "StopDownloadHour", XmlConvert.ToString(m_stopDownloadHour));
		}

		private static string ToString(Version version)
		{
			return version == null ? null : VersionUtility.ToInvariantString(version);
		}

		/// <summary>
		/// The stored attribute name differs from the property name.
		/// </summary>
		private const string c_strUpdateChannelPreference = "ApplicationUpdateChannelv2";
		private const string c_strOptInElementName = "OptIn";
		private string m_strApplicationUpdateChannel;
		private bool m_bOptIn;
		private int m_startDownloadHour;
		private int m_stopDownloadHour;
	}
}
