// Stand-in for the desktop program (Sytato.DigitalLibrary.Statistics): counters of download results, kept in the
// user's preferences.
using System.Xml;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Statistics
{
	/// <summary>
	/// Counts of download and patch results.
	/// </summary>
	public sealed class DownloadStatisticsPreferences : PreferencesBase
	{
		/// <summary>
		/// The DownloadFailureCount counter.
		/// </summary>
		public int DownloadFailureCount { get; set; }

		/// <summary>
		/// The NewResourceDownloadSuccessCount counter.
		/// </summary>
		public int NewResourceDownloadSuccessCount { get; set; }

		/// <summary>
		/// The ExistingResourceDownloadSuccessCount counter.
		/// </summary>
		public int ExistingResourceDownloadSuccessCount { get; set; }

		/// <summary>
		/// The ExistingResourcePatchSuccessCount counter.
		/// </summary>
		public int ExistingResourcePatchSuccessCount { get; set; }

		/// <summary>
		/// The ExistingResourcePatchFailureCount counter.
		/// </summary>
		public int ExistingResourcePatchFailureCount { get; set; }

		/// <summary>
		/// The NewResourcePatchSuccessCount counter.
		/// </summary>
		public int NewResourcePatchSuccessCount { get; set; }

		/// <summary>
		/// The NewResourcePatchFailureCount counter.
		/// </summary>
		public int NewResourcePatchFailureCount { get; set; }

		protected override void OnLoad(XmlReader reader)
		{
			DownloadFailureCount = Read(reader, "DownloadFailureCount");
			NewResourceDownloadSuccessCount = Read(reader, "NewResourceDownloadSuccessCount");
			ExistingResourceDownloadSuccessCount = Read(reader, "ExistingResourceDownloadSuccessCount");
			ExistingResourcePatchSuccessCount = Read(reader, "ExistingResourcePatchSuccessCount");
			ExistingResourcePatchFailureCount = Read(reader, "ExistingResourcePatchFailureCount");
			NewResourcePatchSuccessCount = Read(reader, "NewResourcePatchSuccessCount");
			NewResourcePatchFailureCount = Read(reader, "NewResourcePatchFailureCount");
		}

		protected override void OnSave(XmlWriter writer)
		{
			writer.WriteAttributeString("DownloadFailureCount", XmlConvert.ToString(DownloadFailureCount));
			writer.WriteAttributeString("NewResourceDownloadSuccessCount", XmlConvert.ToString(NewResourceDownloadSuccessCount));
			writer.WriteAttributeString("ExistingResourceDownloadSuccessCount", XmlConvert.ToString(ExistingResourceDownloadSuccessCount));
			writer.WriteAttributeString("ExistingResourcePatchSuccessCount", XmlConvert.ToString(ExistingResourcePatchSuccessCount));
			writer.WriteAttributeString("ExistingResourcePatchFailureCount", XmlConvert.ToString(ExistingResourcePatchFailureCount));
			writer.WriteAttributeString("NewResourcePatchSuccessCount", XmlConvert.ToString(NewResourcePatchSuccessCount));
			writer.WriteAttributeString("NewResourcePatchFailureCount", XmlConvert.ToString(NewResourcePatchFailureCount));
		}

		private static int Read(XmlReader reader, string name)
		{
			string value = reader.GetAttribute(name);
			return value == null ? 0 : XmlConvert.ToInt32(value);
		}
	}
}
