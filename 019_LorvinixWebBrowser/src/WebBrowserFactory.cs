/*
 * Sets up the process-wide Awesomium WebCore and hands out WebBrowserModel instances that share
 * it. The constructor checks that the child process, the locale folder and en-US.dll exist beside
 * the executing assembly. It then turns WebBrowserFactorySettings into a WebCoreConfig and
 * initializes WebCore. SetCookie and Dispose act on that same static WebCore. A static flag makes
 * any second construction in the process throw, even after the first factory has been disposed.
 */
namespace Lorvinix.WebBrowser;

using System;
using System.IO;
using System.Reflection;
using Sytato.Globalization;
using Sytato.Utility;
using Awesomium.Mono;

/// <summary>
/// Factory for some Awesomium web browser resources WebCore and types that must be shared across WebBrowserModel
/// references.
/// </summary>
public sealed class WebBrowserFactory : IDisposable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="WebBrowserFactory"/> class.
	/// </summary>
	public WebBrowserFactory(WebBrowserFactorySettings settings)
	{
        // The flag is set before the file checks. If a check throws, a later attempt hits this
        // exception rather than retrying.
        if (s_initialized)
        {
            throw new InvalidOperationException("Only one WebBrowserFactory can be created per process.");
        }
        s_initialized = true;

        var executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        Verify.IsNotNull(executingAssemblyPath);

	    var childProcessPath = Path.Combine(executingAssemblyPath, "LorvinixAP");
		if (!File.Exists(childProcessPath))
		{
			throw new InvalidOperationException("Child process is missing: " + childProcessPath);
		}

	    var localesPath = Path.Combine(executingAssemblyPath, "AwesomiumLocales");
	    if (!Directory.Exists(localesPath))
	    {
	        throw new InvalidOperationException("Locale folder is missing: " + localesPath);
	    }

	    var defaultLocale = Path.Combine(localesPath, "en-US.dll");
	    if (!File.Exists(defaultLocale))
	    {
	        throw new InvalidOperationException("Default locale is missing: " + defaultLocale);
	    }

		// A null log folder turns logging off: LogLevel becomes None and LogPath stays null.
		if (settings.LogFolderPath != null)
		{
		    Directory.CreateDirectory(settings.LogFolderPath);
		}

	    var webCoreConfig = new WebCoreConfig
	    {
            AcceptLanguageOverride = Culture.Current.LanguageName.ToString(),
            ChildProcessPath = childProcessPath,
            DisableWinMessagePump = true,
            EnableDatabases = true,
            EnableJavascript = true,
            EnablePlugins = settings.EnablePlugins,
            LocalePath = localesPath,
            LogLevel = settings.LogFolderPath != null ? LogLevel.Verbose : LogLevel.None,
            LogPath = settings.LogFolderPath
	    };
	    if (settings.UserDataFolderPath != null)
	    {
	        Directory.CreateDirectory(settings.UserDataFolderPath);
	        webCoreConfig.UserDataPath = settings.UserDataFolderPath;
	    }
	    if (settings.UserAgent != null)
	    {
	        webCoreConfig.UserAgentOverride = settings.UserAgent;
	    }
	    // When access is off, IsInternetAccessible stays false, so SetCookie later does nothing
	    // and cache and cookies are not saved.
	    if (settings.IsInternetAccessible)
	    {
	        IsInternetAccessible = true;
	        webCoreConfig.SaveCacheAndCookies = true;
	    }
	    else
	    {
            webCoreConfig.SaveCacheAndCookies = false;
	    }

	    // The second argument is the negation of DelayStart.
	    WebCore.Initialize(webCoreConfig, !settings.DelayStart);
	}

	public bool IsInternetAccessible { get; private set; }

    /// <summary>
	/// Sets the cookie for the specified URI.
	/// </summary>
    public void SetCookie(Uri uri, string cookieHeader)
    {
        // Cookies are dropped silently unless the factory was built as internet-accessible. The
        // uri must be non-null because AbsoluteUri is read.
        if (IsInternetAccessible)
        {
            const bool exclusiveControl = true;
            const bool preventHttpOnly = false;
            WebCore.SetCookie(uri.AbsoluteUri, cookieHeader, exclusiveControl, preventHttpOnly);
        }
    }

	/// <summary>
	/// Creates a WebBrowserModel.
	/// </summary>
	/// <returns>A <see cref="WebBrowserModel"/>.</returns>
	public WebBrowserModel CreateWebBrowserModel()
	{
		return new WebBrowserModel();
	}

	public void Dispose()
	{
		// Repeated calls shut WebCore down only once. s_initialized is never cleared, so no new
		// factory can follow.
		if (!m_isDisposed)
		{
			m_isDisposed = true;
			WebCore.Shutdown();
		}
	}

	private static bool s_initialized;
	private bool m_isDisposed;
}
