// Stand-in for the browser engine (Awesomium.Mono): the settings the engine starts with.

namespace Awesomium.Mono
{
	/// <summary>
	/// The settings of the engine, given to <see cref="WebCore.Initialize"/>.
	/// </summary>
	public sealed class WebCoreConfig
	{
		/// <summary>
		/// The Accept-Language header sent with requests.
		/// </summary>
		public string AcceptLanguageOverride { get; set; }

		/// <summary>
		/// The engine's child process.
		/// </summary>
		public string ChildProcessPath { get; set; }

		/// <summary>
		/// Whether the host pumps the window messages.
		/// </summary>
		public bool DisableWinMessagePump { get; set; }

		/// <summary>
		/// Whether pages may use databases.
		/// </summary>
		public bool EnableDatabases { get; set; }

		/// <summary>
		/// Whether pages may run JavaScript.
		/// </summary>
		public bool EnableJavascript { get; set; }

		/// <summary>
		/// Whether pages may run plug-ins.
		/// </summary>
		public bool EnablePlugins { get; set; }

		/// <summary>
		/// The folder of the locales.
		/// </summary>
		public string LocalePath { get; set; }

		/// <summary>
		/// How much the engine logs.
		/// </summary>
		public LogLevel LogLevel { get; set; }

		/// <summary>
		/// The folder of the log.
		/// </summary>
		public string LogPath { get; set; }

		/// <summary>
		/// Whether cache and cookies are kept.
		/// </summary>
		public bool SaveCacheAndCookies { get; set; }

		/// <summary>
		/// The folder of the user's data.
		/// </summary>
		public string UserDataPath { get; set; }

		/// <summary>
		/// The User-Agent header sent with requests.
		/// </summary>
		public string UserAgentOverride { get; set; }
	}
}
