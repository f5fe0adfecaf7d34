namespace Lorvinix.WebBrowser
{
	using Sytato.Utility;

	/// <summary>
	/// The settings for creating a <see cref="WebBrowserFactory"/>.
	/// </summary>
	public sealed class WebBrowserFactorySettings
	{
        /// <summary>
        /// A null path leaves logging off and creates no folder.
        /// </summary>
        public string LogFolderPath { get; set; }

	    public string UserAgent { get; set; }

	    public string UserDataFolderPath { get; set; }

	    public bool EnablePlugins { get; set; }

	    /// <summary>
	    /// When true, WebCore.Initialize is asked not to start the engine at once.
	    /// </summary>
	    public bool DelayStart { get; set; }

	    public bool IsInternetAccessible { get; set; }
    }
}
