using System;
using System.Configuration;
using System.Diagnostics;

namespace Lorvinix.DocumentSharing.Client.Properties
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
	internal sealed class Settings : ApplicationSettingsBase
	{
		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[DebuggerNonUserCode]
		[DefaultSettingValue("http://internal.docapi.example/v1/")]
		[ApplicationScopedSetting]
		public Uri BaseUri
		{
			get { return (Uri) this["BaseUri"]; }
		}

		private static Settings defaultInstance = (Settings) Synchronized(new Settings());
	}
}
