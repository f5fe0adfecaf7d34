// Stand-in for the browser engine (Awesomium.Mono): an off-screen view. It loads a page (http(s) through
// HttpWebRequest, file: from disk, HTML as given) and raises, on the calling thread, the navigation and loading events
// with the page's title; it has no JavaScript engine, but a script that calls a registered callback with literal
// arguments (app.done(1, "x")) runs that callback. It renders blank pixels of its size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// The stand-in page never crashes, selects, scrolls, opens menus or dialogs, so these events are never raised.
#pragma warning disable 67

namespace Awesomium.Mono
{
	/// <summary>
	/// An off-screen web view.
	/// </summary>
	public sealed class WebView
	{
		internal WebView(int width, int height)
		{
			m_width = width;
			m_height = height;
			IsEnabled = true;
			IsRendering = true;
			Zoom = 100;
			PageContents = "";
		}

		/// <summary>A page begins to load.</summary>
		public event EventHandler<BeginLoadingEventArgs> BeginLoading;
		/// <summary>A navigation begins.</summary>
		public event EventHandler<BeginNavigationEventArgs> BeginNavigation;
		/// <summary>The view crashed.</summary>
		public event EventHandler Crashed;
		/// <summary>The page asks for another cursor.</summary>
		public event EventHandler<ChangeCursorEventArgs> CursorChanged;
		/// <summary>The page's document is ready.</summary>
		public event EventHandler DomReady;
		/// <summary>The page asks to download a file.</summary>
		public event EventHandler<UrlEventArgs> Download;
		/// <summary>Results of a search arrived.</summary>
		public event EventHandler<GetFindResultsEventArgs> FindResultsReceived;
		/// <summary>The history changed.</summary>
		public event EventHandler<ChangeHistoryEventArgs> HistoryChanged;
		/// <summary>The input method's state changed.</summary>
		public event EventHandler<UpdateImeEventArgs> ImeUpdated;
		/// <summary>The view needs to be rendered again.</summary>
		public event EventHandler IsDirtyChanged;
		/// <summary>The page wrote to the console.</summary>
		public event EventHandler<JSConsoleMessageEventArgs> JSConsoleMessageAdded;
		/// <summary>The view gained or lost the focus.</summary>
		public event EventHandler<ChangeKeyboardFocusEventArgs> KeyboardFocusChanged;
		/// <summary>A page finished loading.</summary>
		public event EventHandler LoadCompleted;
		/// <summary>The page asks for a login.</summary>
		public event EventHandler<LoginRequestEventArgs> LoginRequest;
		/// <summary>The page asks to move its window.</summary>
		public event EventHandler<MoveEventArgs> Move;
		/// <summary>A link asks to open outside the view.</summary>
		public event EventHandler<OpenExternalLinkEventArgs> OpenExternalLink;
		/// <summary>The contents of the page arrived.</summary>
		public event EventHandler<GetPageContentsEventArgs> PageContentsReceived;
		/// <summary>A plug-in crashed.</summary>
		public event EventHandler<PluginCrashedEventArgs> PluginCrashed;
		/// <summary>A resize finished.</summary>
		public event EventHandler<ResizeEventArgs> ResizeComplete;
		/// <summary>The view asks for a resource.</summary>
		public event ResourceRequestEventHandler ResourceRequest;
		/// <summary>A response for a resource arrived.</summary>
		public event EventHandler<ResourceResponseEventArgs> ResourceResponse;
		/// <summary>The scroll data arrived.</summary>
		public event EventHandler<ScrollDataEventArgs> ScrollDataReceived;
		/// <summary>The selection changed.</summary>
		public event EventHandler<WebSelectionEventArgs> SelectionChanged;
		/// <summary>The page asks the user to pick files.</summary>
		public event EventHandler<SelectLocalFilesEventArgs> SelectLocalFiles;
		/// <summary>The page asks for a context menu.</summary>
		public event EventHandler<ContextMenuEventArgs> ShowContextMenu;
		/// <summary>The page asks for a dialog.</summary>
		public event EventHandler<JavascriptDialogEventArgs> ShowJavascriptDialog;
		/// <summary>The link under the mouse changed.</summary>
		public event EventHandler<UrlEventArgs> TargetUrlChanged;
		/// <summary>The title of a frame arrived.</summary>
		public event EventHandler<ReceiveTitleEventArgs> TitleReceived;
		/// <summary>The page asks for a tool tip.</summary>
		public event EventHandler<ChangeToolTipEventArgs> ToolTipChanged;

		/// <summary>
		/// Whether the view renders.
		/// </summary>
		public bool IsRendering { get; set; }

		/// <summary>
		/// The zoom in percent.
		/// </summary>
		public int Zoom { get; set; }

		/// <summary>
		/// The navigation information shown.
		/// </summary>
		public NavigationInfo NavigationInfo { get; set; }

		/// <summary>
		/// The selection of the page.
		/// </summary>
		public Selection Selection
		{
			get { return Selection.Empty; }
		}

		/// <summary>
		/// The text of the page.
		/// </summary>
		public string PageContents { get; private set; }

		/// <summary>
		/// False once the view is closed.
		/// </summary>
		public bool IsEnabled { get; private set; }

		/// <summary>
		/// Whether a resize is under way; resizes finish at once here.
		/// </summary>
		public bool IsResizing
		{
			get { return false; }
		}

		/// <summary>
		/// Whether the view crashed.
		/// </summary>
		public bool IsCrashed
		{
			get { return false; }
		}

		/// <summary>
		/// Whether the page's document is ready.
		/// </summary>
		public bool IsDomReady { get; private set; }

		/// <summary>
		/// Whether a page is loading.
		/// </summary>
		public bool IsLoadingPage { get; private set; }

		/// <summary>
		/// Whether a navigation is under way.
		/// </summary>
		public bool IsNavigating { get; private set; }

		/// <summary>
		/// Loads the page at the URL; a URL the filters refuse loads an empty page.
		/// </summary>
		public void LoadURL(string url)
		{
			Load(url, IsAllowed(url) ? Fetch(url) : "");
		}

		/// <summary>
		/// Loads the HTML as a page at about:blank.
		/// </summary>
		public void LoadHTML(string html)
		{
			Load("about:blank", html);
		}

		/// <summary>
		/// Runs a script: a call of a registered callback with literal (JSON) arguments runs it; nothing else runs.
		/// </summary>
		public void ExecuteJavascript(string javascript)
		{
			Match match = s_callRegex.Match(javascript);
			if (!match.Success || !m_callbacks.TryGetValue(match.Groups[1].Value + "." + match.Groups[2].Value, out JSCallback callback))
				return;

			JArray arguments;
			try
			{
				arguments = JArray.Parse("[" + match.Groups[3].Value + "]");
			}
			catch (JsonReaderException)
			{
				return;
			}
			callback(this, new JSCallbackEventArgs(arguments.Select(ToJSValue).ToArray()));
		}

		/// <summary>
		/// Creates a global JavaScript object, kept across page loads.
		/// </summary>
		public void CreateObject(string objectName)
		{
			if (!m_objects.ContainsKey(objectName))
				m_objects.Add(objectName, new JSObject());
		}

		/// <summary>
		/// Sets a property of a global object made with <see cref="CreateObject"/>.
		/// </summary>
		public void SetObjectProperty(string objectName, string propertyName, JSValue value)
		{
			if (m_objects.TryGetValue(objectName, out JSObject jsObject))
				jsObject[propertyName] = value;
		}

		/// <summary>
		/// Makes a function of a global object call back to the host.
		/// </summary>
		public void SetObjectCallback(string objectName, string callbackName, JSCallback callback)
		{
			m_callbacks[objectName + "." + callbackName] = callback;
		}

		/// <summary>
		/// Cuts the selection; the stand-in page has none.
		/// </summary>
		public void Cut()
		{
		}

		/// <summary>
		/// Copies the selection; the stand-in page has none.
		/// </summary>
		public void Copy()
		{
		}

		/// <summary>
		/// Pastes; the stand-in page has no editable place.
		/// </summary>
		public void Paste()
		{
		}

		/// <summary>
		/// Renders the view: blank BGRA pixels of its size.
		/// </summary>
		public RenderBuffer Render()
		{
			int nRowspan = m_width * 4;
			if (m_pixels == null || m_pixels.Length != nRowspan * m_height)
			{
				FreePixels();
				m_pixels = new byte[nRowspan * m_height];
				m_pixelsHandle = GCHandle.Alloc(m_pixels, GCHandleType.Pinned);
			}
			return new RenderBuffer(m_width, m_height, nRowspan, m_pixelsHandle.AddrOfPinnedObject());
		}

		/// <summary>
		/// Resizes the view; true when the resize is done.
		/// </summary>
		public bool Resize(int width, int height)
		{
			m_width = width;
			m_height = height;
			return true;
		}

		/// <summary>
		/// Presses a mouse button; the stand-in page does not react.
		/// </summary>
		public void InjectMouseDown(MouseButton button)
		{
		}

		/// <summary>
		/// Releases a mouse button; the stand-in page does not react.
		/// </summary>
		public void InjectMouseUp(MouseButton button)
		{
		}

		/// <summary>
		/// Moves the mouse; the stand-in page does not react.
		/// </summary>
		public void InjectMouseMove(int x, int y)
		{
		}

		/// <summary>
		/// Turns the mouse wheel; the stand-in page does not scroll.
		/// </summary>
		public void InjectMouseWheel(int scrollVertical, int scrollHorizontal)
		{
		}

		/// <summary>
		/// Sends a Windows keyboard message; the stand-in page does not react.
		/// </summary>
		public void InjectKeyboardEventWin(int msg, int wparam, int lparam)
		{
		}

		/// <summary>
		/// Sends a keyboard event; the stand-in page does not react.
		/// </summary>
		public void InjectKeyboardEvent(WebKeyboardEvent keyboardEvent)
		{
		}

		/// <summary>
		/// Gives the view the keyboard focus.
		/// </summary>
		public void Focus()
		{
			SetFocused(true);
		}

		/// <summary>
		/// Takes the keyboard focus from the view.
		/// </summary>
		public void Unfocus()
		{
			SetFocused(false);
		}

		/// <summary>
		/// Closes the view.
		/// </summary>
		public void Close()
		{
			IsEnabled = false;
			FreePixels();
		}

		/// <summary>
		/// Removes all URL filters and turns filtering off.
		/// </summary>
		public void ClearAllURLFilters()
		{
			m_filters.Clear();
			m_filteringMode = URLFilteringMode.None;
		}

		/// <summary>
		/// Sets how the URL filters apply.
		/// </summary>
		public void SetURLFilteringMode(URLFilteringMode mode)
		{
			m_filteringMode = mode;
		}

		/// <summary>
		/// Adds a URL filter; * matches any text.
		/// </summary>
		public void AddURLFilter(string filter)
		{
			m_filters.Add(new Regex("^" + Regex.Escape(filter).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase));
		}

		void Load(string url, string html)
		{
			IsNavigating = true;
			IsDomReady = false;
			BeginNavigation?.Invoke(this, new BeginNavigationEventArgs(url));

			IsNavigating = false;
			IsLoadingPage = true;
			BeginLoading?.Invoke(this, new BeginLoadingEventArgs(url));

			Match title = s_titleRegex.Match(html);
			TitleReceived?.Invoke(this, new ReceiveTitleEventArgs(title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Trim() : "", ""));

			PageContents = GetText(html);
			IsDomReady = true;
			DomReady?.Invoke(this, EventArgs.Empty);

			IsLoadingPage = false;
			LoadCompleted?.Invoke(this, EventArgs.Empty);

			m_historyCount++;
			HistoryChanged?.Invoke(this, new ChangeHistoryEventArgs(m_historyCount - 1, 0));
			IsDirtyChanged?.Invoke(this, EventArgs.Empty);
		}

		bool IsAllowed(string url)
		{
			bool bMatches = m_filters.Any(x => x.IsMatch(url));
			return m_filteringMode == URLFilteringMode.Whitelist ? bMatches :
				m_filteringMode == URLFilteringMode.Blacklist ? !bMatches : true;
		}

		static string Fetch(string url)
		{
			Uri uri = new Uri(url);
			try
			{
				if (uri.IsFile)
					return File.ReadAllText(uri.LocalPath);
				if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
					return "";

				HttpWebRequest request = (HttpWebRequest) WebRequest.Create(uri);
				WebCoreConfig config = WebCore.Config;
				if (config?.UserAgentOverride != null)
					request.UserAgent = config.UserAgentOverride;
				if (config?.AcceptLanguageOverride != null)
					request.Headers[HttpRequestHeader.AcceptLanguage] = config.AcceptLanguageOverride;
				request.CookieContainer = WebCore.Cookies;
				using (WebResponse response = request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					return reader.ReadToEnd();
			}
			catch (Exception ex) when (ex is WebException || ex is IOException || ex is UnauthorizedAccessException)
			{
				// A page that can't be had loads empty, as the engine shows its error page.
				return "";
			}
		}

		static string GetText(string html)
		{
			string text = Regex.Replace(html, @"<(script|style|title)\b.*?</\1\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			text = Regex.Replace(text, "<[^>]*>", " ");
			return Regex.Replace(WebUtility.HtmlDecode(text), @"\s+", " ").Trim();
		}

		static JSValue ToJSValue(JToken token)
		{
			switch (token.Type)
			{
			case JTokenType.Integer:
				long nValue = (long) token;
				return nValue >= int.MinValue && nValue <= int.MaxValue ? new JSValue((int) nValue) : new JSValue((double) nValue);
			case JTokenType.Float:
				return new JSValue((double) token);
			case JTokenType.String:
				return new JSValue((string) token);
			case JTokenType.Boolean:
				return new JSValue((bool) token);
			case JTokenType.Array:
				return new JSValue(token.Select(ToJSValue).ToArray());
			case JTokenType.Object:
				JSObject jsObject = new JSObject();
				foreach (JProperty property in ((JObject) token).Properties())
					jsObject[property.Name] = ToJSValue(property.Value);
				return new JSValue(jsObject);
			default:
				return new JSValue();
			}
		}

		void SetFocused(bool bFocused)
		{
			if (m_bFocused != bFocused)
			{
				m_bFocused = bFocused;
				KeyboardFocusChanged?.Invoke(this, new ChangeKeyboardFocusEventArgs(bFocused));
			}
		}

		void FreePixels()
		{
			if (m_pixelsHandle.IsAllocated)
				m_pixelsHandle.Free();
			m_pixels = null;
		}

		static readonly Regex s_callRegex = new Regex(@"^\s*([A-Za-z_$][\w$]*)\.([A-Za-z_$][\w$]*)\s*\((.*)\)\s*;?\s*$", RegexOptions.Singleline);
		static readonly Regex s_titleRegex = new Regex(@"<title[^>]*>(.*?)</title\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

		readonly Dictionary<string, JSObject> m_objects = new Dictionary<string, JSObject>();
		readonly Dictionary<string, JSCallback> m_callbacks = new Dictionary<string, JSCallback>();
		readonly List<Regex> m_filters = new List<Regex>();
		URLFilteringMode m_filteringMode;
		int m_width;
		int m_height;
		byte[] m_pixels;
		GCHandle m_pixelsHandle;
		bool m_bFocused;
		int m_historyCount;
	}
}
