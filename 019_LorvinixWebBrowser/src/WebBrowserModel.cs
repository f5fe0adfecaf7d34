/*
 * Wraps one Awesomium WebView as a bindable model. Callers navigate, resize, inject input and
 * queue script, and the model turns the view's events into property changes and its own events.
 * The view is created lazily: Resize calls UpdateWebView, which creates it when none exists, and
 * CreateWebView then replays the URI or HTML, whitelist and focus request recorded beforehand.
 * UpdateStatus recomputes Status from the view's flags on loading, DOM, crash and disposal events.
 * Entering Ready drains the queue of script and global-object calls deferred while the page was
 * not ready. JSON tokens are converted recursively to and from Awesomium JS values for properties
 * and callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Awesomium.Mono;
using Sytato.Utility;
using Sytato.Utility.Json;
using Sytato.Utility.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lorvinix.WebBrowser
{
    [ObjectiveCVisible]
    public sealed class WebBrowserModel : NotifyPropertyChangedThreadAffinedBase, IDisposable
    {
        /// <summary>
        /// Property names come from lambda expressions, so they follow renames. They are the keys
        /// passed to SetPropertyField and RaisePropertyChanged below.
        /// </summary>
        public static readonly string UriProperty = ExpressionUtility.GetPropertyName((WebBrowserModel x) => x.Uri);
        public static readonly string TitleProperty = ExpressionUtility.GetPropertyName((WebBrowserModel x) => x.Title);
        public static readonly string HasFocusProperty = ExpressionUtility.GetPropertyName((WebBrowserModel x) => x.HasFocus);
        public static readonly string HasSelectionProperty = ExpressionUtility.GetPropertyName((WebBrowserModel x) => x.HasSelection);
        public static readonly string CanGoBackProperty = ExpressionUtility.GetPropertyName((WebBrowserModel x) => x.CanGoBack);
        public static readonly string CanGoForwardProperty = ExpressionUtility.GetPropertyName((WebBrowserModel x) => x.CanGoForward);
        public static readonly string ShouldFocusOnNavigationProperty = ExpressionUtility.GetPropertyName((WebBrowserModel x) => x.ShouldFocusOnNavigation);
        public static readonly string StatusProperty = ExpressionUtility.GetPropertyName((WebBrowserModel x) => x.Status);
        public static readonly string ZoomPercentageProperty = ExpressionUtility.GetPropertyName((WebBrowserModel x) => x.ZoomPercentage);
        public static readonly string PixelWidthProperty = ExpressionUtility.GetPropertyName((WebBrowserModel x) => x.PixelWidth);
        public static readonly string PixelHeightProperty = ExpressionUtility.GetPropertyName((WebBrowserModel x) => x.PixelHeight);

        /// <summary>
        /// Carries a short reason when the page asks for something this model does not carry out:
        /// "Download", "Authentication", "Move", "Upload", or "Prompt", "Confirm" or "Alert" for
        /// script dialogs.
        /// </summary>
        public event EventHandler<GenericEventArgs<string>> ActionFailed;
        /// <summary>
        /// Raised through RaiseBitmapUpdated, which first marks a render as pending, so a handler
        /// calling GetBitmap gets a fresh frame.
        /// </summary>
        public event EventHandler BitmapUpdated;
        /// <summary>
        /// The payload is the cursor type's enum name as text, not a cursor object.
        /// </summary>
        public event EventHandler<GenericEventArgs<string>> CursorChanged;
        /// <summary>
        /// Raised only when the link parses as an absolute URI; other links are dropped.
        /// </summary>
        public event EventHandler<GenericEventArgs<Uri>> ExternalUriOpened;
        public event EventHandler<GenericEventArgs<WebBrowserContextInfo>> ContextMenuOpened;
        /// <summary>
        /// Raised at the start of each navigation while ShouldFocusOnNavigation is true.
        /// </summary>
        public event EventHandler NeedsFocus;
        /// <summary>
        /// The payload is null when the target URL is not absolute, because Uri.TryCreate leaves
        /// its out value null on failure.
        /// </summary>
        public event EventHandler<GenericEventArgs<Uri>> UriTargeted;
        public event EventHandler<GenericEventArgs<string>> TooltipRequested;

        private static readonly Logger Log = LogManager.GetLogger("WebBrowserModel");

        /// <summary>
        /// Calls deferred until Status becomes Ready. Each closure re-enters its public method, so
        /// on replay it runs or queues itself again. Dispose clears the queue so nothing runs
        /// against a closed view.
        /// </summary>
        private readonly List<Action> m_actionsWhenReady = new List<Action>();

        /// <summary>
        /// Null until the first Resize to a new size creates it, and null again after Dispose.
        /// </summary>
        private WebView m_webView;

        /// <summary>
        /// m_uri and m_html are kept mutually exclusive by NavigateToUri and LoadHtml.
        /// CreateWebView loads whichever is set, preferring the URI.
        /// </summary>
        private Uri m_uri;
        /// <summary>
        /// Stored only while there is no valid view; CreateWebView applies it, and null there
        /// clears all filters.
        /// </summary>
        private ReadOnlyCollection<string> m_whitelistUriPatterns;
        private string m_html;
        /// <summary>
        /// Requested size in pixels. The view may still be resizing towards it while m_needsResize
        /// is true.
        /// </summary>
        private int m_pixelWidth;
        private int m_pixelHeight;
        private string m_title;
        /// <summary>
        /// Set by Resize. Cleared only once the view accepts the new size, and retried on
        /// ResizeComplete and IsDirtyChanged while the view is busy resizing.
        /// </summary>
        private bool m_needsResize;
        /// <summary>
        /// Remembers a Focus call made while no valid view existed, so that CreateWebView can
        /// replay it.
        /// </summary>
        private bool m_needsFocus;
        /// <summary>
        /// True between a BitmapUpdated notification and the next copy of a frame. While true,
        /// IsDirtyChanged does not raise another notification.
        /// </summary>
        private bool m_needsRender;
        private bool m_hasFocus;
        private bool m_hasSelection;
        private bool m_canGoBack;
        private bool m_canGoForward;
        private bool m_shouldFocusOnNavigation = true;
        private WebBrowserModelStatus m_status;
        /// <summary>
        /// Starts at 100. It is pushed to the view on each BeginLoading, so a zoom set before a
        /// view exists still takes effect.
        /// </summary>
        private int m_zoomPercentage = 100;
        /// <summary>
        /// Reused across frames and may be larger than the current render buffer. It is null when
        /// the view size is zero or rendering is paused.
        /// </summary>
        private WriteableBitmap m_bitmap;

        public Uri Uri
        {
            get { return m_uri; }
            private set { SetPropertyField(UriProperty, value, ref m_uri); }
        }

        public string Title
        {
            get { return m_title; }
            private set { SetPropertyField(TitleProperty, value, ref m_title); }
        }

        public bool HasFocus
        {
            get { return m_hasFocus; }
            private set { SetPropertyField(HasFocusProperty, value, ref m_hasFocus); }
        }

        public bool HasSelection
        {
            get { return m_hasSelection; }
            private set { SetPropertyField(HasSelectionProperty, value, ref m_hasSelection); }
        }

        public bool CanGoBack
        {
            get { return m_canGoBack; }
            private set { SetPropertyField(CanGoBackProperty, value, ref m_canGoBack); }
        }

        public bool CanGoForward
        {
            get { return m_canGoForward; }
            private set { SetPropertyField(CanGoForwardProperty, value, ref m_canGoForward); }
        }

        public bool ShouldFocusOnNavigation
        {
            get { return m_shouldFocusOnNavigation; }
            set { SetPropertyField(ShouldFocusOnNavigationProperty, value, ref m_shouldFocusOnNavigation); }
        }

        public WebBrowserModelStatus Status
        {
            get { return m_status; }
            private set
            {
                // Captured before SetPropertyField overwrites m_status, so the log line and the
                // Ready check can compare old and new.
                WebBrowserModelStatus originalStatus = Status;

                if (SetPropertyField(StatusProperty, value, ref m_status))
                {
                    Log.Debug("Status is {0} (was {1})", m_status, originalStatus);

                    // Only a transition into Ready runs queued actions. Setting Ready again while
                    // already Ready does not replay anything.
                    if (m_status == WebBrowserModelStatus.Ready && originalStatus != WebBrowserModelStatus.Ready)
                        ExecuteActionsWhenReady();
                }
            }
        }

        public int ZoomPercentage
        {
            get { return m_zoomPercentage; }
            set
            {
                // The value is stored without a range check. It reaches the view immediately only
                // if a valid view exists, and otherwise on the next BeginLoading.
                if (SetPropertyField(ZoomPercentageProperty, value, ref m_zoomPercentage))
                {
                    if (IsWebViewValid)
                    {
                        Log.Debug("Changing official zoom to {0}.", m_zoomPercentage);
                        m_webView.Zoom = m_zoomPercentage;
                    }
                }
            }
        }

        /// <summary>
        /// Read-only. Resize changes both dimensions and raises both property names together.
        /// </summary>
        public int PixelWidth { get { return m_pixelWidth; } }
        public int PixelHeight { get { return m_pixelHeight; } }

        /// <summary>
        /// Clearing Uri makes a later CreateWebView load this HTML instead of an old URI. Setting
        /// Navigating at once makes script and global-object calls queue until the view reports
        /// Ready again.
        /// </summary>
        public void LoadHtml(string html)
        {
            if (html == null)
                throw new ArgumentNullException("html");

            // Throws only after Dispose has closed a view, since only UpdateStatus with a null
            // view sets Disposed.
            if (Status == WebBrowserModelStatus.Disposed)
                throw new ObjectDisposedException(GetType().Name);

            m_html = html;
            Uri = null;
            Status = WebBrowserModelStatus.Navigating;

            if (IsWebViewValid)
                m_webView.LoadHTML(html);
        }

        /// <summary>
        /// Mirror of LoadHtml: it records the URI, drops any stored HTML and loads through the
        /// AbsoluteUri string when a valid view exists.
        /// </summary>
        public void NavigateToUri(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");

            if (Status == WebBrowserModelStatus.Disposed)
                throw new ObjectDisposedException(GetType().Name);

            Uri = uri;
            m_html = null;
            Status = WebBrowserModelStatus.Navigating;

            if (IsWebViewValid)
                m_webView.LoadURL(uri.AbsoluteUri);
        }

        /// <summary>
        /// With a valid view the patterns apply immediately; otherwise a read-only snapshot is kept
        /// for CreateWebView. Null means no filtering.
        /// </summary>
        public void SetUriWhitelist(IEnumerable<string> uriPatterns)
        {
            if (IsWebViewValid)
                DoSetUriWhitelist(uriPatterns);
            else
                m_whitelistUriPatterns = uriPatterns == null ? null : uriPatterns.ToReadOnlyCollection();
        }

        public string GetSelectedText()
        {
            // These getters return an empty string when there is no valid view, the same result as
            // an empty selection or page.
            return IsWebViewValid ? m_webView.Selection.Text : String.Empty;
        }

        public string GetSelectedHtml()
        {
            return IsWebViewValid ? m_webView.Selection.HTML : String.Empty;
        }

        public string GetPageText()
        {
            return IsWebViewValid ? m_webView.PageContents : String.Empty;
        }

        /// <summary>
        /// Clipboard commands are forwarded only to a valid view; without one they are ignored, not
        /// queued.
        /// </summary>
        public void CutSelectedText()
        {
            if (IsWebViewValid)
                m_webView.Cut();
        }

        public void CopySelectedText()
        {
            if (IsWebViewValid)
                m_webView.Copy();
        }

        public void Paste()
        {
            if (IsWebViewValid)
                m_webView.Paste();
        }

        /// <summary>
        /// Calls made while not ready are queued in call order and replayed first-in first-out when
        /// Status next enters Ready.
        /// </summary>
        public void ExecuteJavaScript(string script)
        {
            if (IsWebViewValidAndReady)
            {
                Log.Debug("Executing JavaScript: {0}", script);
                m_webView.ExecuteJavascript(script);
            }
            else
            {
                Log.Debug("Waiting to execute JavaScript: {0}", script);
                // The closure calls this method again rather than the view, so the readiness check
                // is repeated at replay time.
                m_actionsWhenReady.Add(() => ExecuteJavaScript(script));
            }
        }

        /// <summary>
        /// Creates a named object in the page's script context, or defers creation until the page
        /// is ready.
        /// </summary>
        public void CreateGlobalObject(string objectName)
        {
            if (IsWebViewValidAndReady)
            {
                Log.Debug("Creating global object {0}.", objectName);
                m_webView.CreateObject(objectName);
            }
            else
            {
                Log.Debug("Waiting to create global object {0}.", objectName);
                m_actionsWhenReady.Add(() => CreateGlobalObject(objectName));
            }
        }

        /// <summary>
        /// The JSON value is converted by ConvertAwesomiumValue; a JSON null becomes a null
        /// JSValue.
        /// </summary>
        public void SetGlobalObjectProperty(string objectName, string propertyName, JValue value)
        {
            if (IsWebViewValidAndReady)
            {
                Log.Debug("Setting global object property {0}.{1} to {2}.", objectName, propertyName, value.ToString(Formatting.None));
                m_webView.SetObjectProperty(objectName, propertyName, ConvertAwesomiumValue(value));
            }
            else
            {
                Log.Debug("Waiting to set global object property {0}.{1} to {2}.", objectName, propertyName, value.ToString(Formatting.None));
                m_actionsWhenReady.Add(() => SetGlobalObjectProperty(objectName, propertyName, value));
            }
        }

        /// <summary>
        /// The managed callback is wrapped so that each call from script delivers its arguments as
        /// a JArray.
        /// </summary>
        public void SetGlobalObjectCallback(string objectName, string propertyName, Action<JArray> callback)
        {
            if (IsWebViewValidAndReady)
            {
                Log.Debug("Setting global object callback {0}.{1}.", objectName, propertyName);
                m_webView.SetObjectCallback(objectName, propertyName, CreateAwesomiumObjectCallback(callback));
            }
            else
            {
                Log.Debug("Waiting to set global object callback {0}.{1}.", objectName, propertyName);
                m_actionsWhenReady.Add(() => SetGlobalObjectCallback(objectName, propertyName, callback));
            }
        }

        /// <summary>
        /// Negative sizes throw. An unchanged size returns early: on a fresh model Resize(0, 0)
        /// matches the zero fields and creates no view. Resize(800, 600) stores the size, sets
        /// m_needsResize and calls UpdateWebView, which creates the view at 800x600 and clears the
        /// flag.
        /// </summary>
        public void Resize(int pixelWidth, int pixelHeight)
        {
            if (pixelWidth < 0)
                throw new ArgumentOutOfRangeException("pixelWidth", "Pixel width must not be negative.");

            if (pixelHeight < 0)
                throw new ArgumentOutOfRangeException("pixelHeight", "Pixel height must not be negative.");

            if (pixelWidth == m_pixelWidth && pixelHeight == m_pixelHeight)
                return;

            Log.Debug("Resizing web view to {0}x{1}", pixelWidth, pixelHeight);

            m_pixelWidth = pixelWidth;
            m_pixelHeight = pixelHeight;
            m_needsResize = true;
            UpdateWebView();
            // Both names are raised together, after the view has been created or asked to resize.
            RaisePropertyChanged(PixelWidthProperty, PixelHeightProperty);
        }

        /// <summary>
        /// Renders only when a frame is pending and the view is rendering. Otherwise it returns the
        /// last bitmap, which can be null.
        /// </summary>
        public WriteableBitmap GetBitmap()
        {
            if (m_needsRender && IsWebViewValid && m_webView.IsRendering)
            {
                RenderBuffer buffer = m_webView.Render();

                int width = buffer.Width;
                int height = buffer.Height;
                int pixels = width * height;

                int oldWidth = m_bitmap == null ? 0 : m_bitmap.PixelWidth;
                int oldHeight = m_bitmap == null ? 0 : m_bitmap.PixelHeight;
                int oldPixels = oldWidth * oldHeight;

                // A new bitmap is made when either dimension grows or the area drops to three
                // quarters or less of the old one. With an old 1000x800 (800000 px), 900x800
                // (720000) reuses it, since 720000 > 600000. 800x600 (480000) replaces it. With no
                // old bitmap, any growth replaces it.
                if (width > oldWidth || height > oldHeight || pixels <= oldPixels * 3 / 4)
                {
                    Log.Debug("Replacing old bitmap ({0}x{1}) with new bitmap ({2}x{3})", oldWidth, oldHeight, width, height);

                    // We never want the bitmap in this object to become oversized.

                    m_bitmap = width == 0 || height == 0
                                   ? null
                                   : new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32,
                                                         BitmapPalettes.WebPaletteTransparent);
                }

                if (m_bitmap != null)
                    m_bitmap.WritePixels(new Int32Rect(0, 0, width, height), buffer.Buffer, buffer.Rowspan * height, buffer.Rowspan, 0, 0);

                // Cleared even when the bitmap is null, so a zero-size frame is not rendered again
                // until the next BitmapUpdated.
                m_needsRender = false;
            }

            return m_bitmap;
        }

        /// <summary>
        /// Returns the raw frame instead of copying it into the bitmap, and clears the pending flag
        /// so GetBitmap will not copy the same frame. It requires the view to exist.
        /// </summary>
        [CLSCompliant(false)]
        public RenderBuffer GetRenderBuffer()
        {
            m_needsRender = false;

            return m_webView.Render();
        }

        /// <summary>
        /// Dropping the bitmap and notifying lets consumers redraw with nothing. GetBitmap keeps
        /// returning null while the view is not rendering.
        /// </summary>
        public void PauseRendering()
        {
            if (IsWebViewValid && m_webView.IsRendering)
            {
                m_webView.IsRendering = false;
                m_bitmap = null;
                RaiseBitmapUpdated();
            }
        }

        /// <summary>
        /// Notifying here marks a render as pending, so the next GetBitmap copies a current frame.
        /// </summary>
        public void ResumeRendering()
        {
            if (IsWebViewValid && !m_webView.IsRendering)
            {
                m_webView.IsRendering = true;
                RaiseBitmapUpdated();
            }
        }

        /// <summary>
        /// Mouse and keyboard input goes only to a valid view; input sent without one is dropped,
        /// not queued.
        /// </summary>
        public void InjectMouseLeftButtonDown()
        {
            if (IsWebViewValid)
                m_webView.InjectMouseDown(MouseButton.Left);
        }

        public void InjectMouseLeftButtonUp()
        {
            if (IsWebViewValid)
                m_webView.InjectMouseUp(MouseButton.Left);
        }

        public void InjectMouseRightButtonDown()
        {
            if (IsWebViewValid)
                m_webView.InjectMouseDown(MouseButton.Right);
        }

        public void InjectMouseRightButtonUp()
        {
            if (IsWebViewValid)
                m_webView.InjectMouseUp(MouseButton.Right);
        }

        public void InjectMouseMiddleButtonDown()
        {
            if (IsWebViewValid)
                m_webView.InjectMouseDown(MouseButton.Middle);
        }

        public void InjectMouseMiddleButtonUp()
        {
            if (IsWebViewValid)
                m_webView.InjectMouseUp(MouseButton.Middle);
        }

        public void InjectMouseMove(int x, int y)
        {
            if (IsWebViewValid)
                m_webView.InjectMouseMove(x, y);
        }

        /// <summary>
        /// The vertical delta comes first, matching the view call's order.
        /// </summary>
        public void InjectMouseWheel(int verticalDelta, int horizontalDelta)
        {
            if (IsWebViewValid)
                m_webView.InjectMouseWheel(verticalDelta, horizontalDelta);
        }

        /// <summary>
        /// Passes raw window-message parameters through to the view unchanged.
        /// </summary>
        public void InjectKeyboardWindowsMessage(int msg, int wparam, int lparam)
        {
            if (IsWebViewValid)
                m_webView.InjectKeyboardEventWin(msg, wparam, lparam);
        }

        /// <summary>
        /// Assembles a WebKeyboardEvent from its parts so callers need not build the struct.
        /// </summary>
        [CLSCompliant(false)]
        public void InjectKeyboardEvent(bool isSystemKey, WebKeyModifiers modifiers, int nativeKeyCode, ushort[] text,
                                 WebKeyType type, ushort[] unmodifiedText, VirtualKey virtualKeyCode)
        {
            if (!IsWebViewValid)
                return;

            var args = new WebKeyboardEvent
                {
                    IsSystemKey = isSystemKey,
                    Modifiers = modifiers,
                    NativeKeyCode = nativeKeyCode,
                    Text = text,
                    Type = type,
                    UnmodifiedText = unmodifiedText,
                    VirtualKeyCode = virtualKeyCode
                };

            m_webView.InjectKeyboardEvent(args);
        }

        /// <summary>
        /// Without a valid view the request is remembered in m_needsFocus and replayed by
        /// CreateWebView.
        /// </summary>
        public void Focus()
        {
            if (IsWebViewValid)
            {
                m_webView.Focus();
                m_needsFocus = false;
            }
            else
                m_needsFocus = true;
        }

        /// <summary>
        /// There is no pending flag here: an Unfocus without a view is dropped and leaves any
        /// remembered Focus request in place.
        /// </summary>
        public void Unfocus()
        {
            if (IsWebViewValid)
                m_webView.Unfocus();
        }

        /// <summary>
        /// Acts only when a view exists, so a second call does nothing. Clearing the queue before
        /// Close keeps deferred actions from running. UpdateStatus then sets Disposed, which makes
        /// LoadHtml and NavigateToUri throw.
        /// </summary>
        public void Dispose()
        {
            if (m_webView != null)
            {
                m_actionsWhenReady.Clear();
                m_webView.Close();
                m_webView = null;
                UpdateStatus();
            }
        }

        /// <summary>
        /// Instances can only be created inside this assembly. A new model has no view until Resize
        /// is called with a non-zero size.
        /// </summary>
        internal WebBrowserModel()
        {
        }

        /// <summary>
        /// A view counts as usable only while it exists and reports itself enabled.
        /// </summary>
        private bool IsWebViewValid
        {
            get { return m_webView != null && m_webView.IsEnabled; }
        }

        /// <summary>
        /// Gates the script and global-object calls, which must wait for Ready.
        /// </summary>
        private bool IsWebViewValidAndReady
        {
            get { return IsWebViewValid && Status == WebBrowserModelStatus.Ready; }
        }

        /// <summary>
        /// Creates the view when missing. Otherwise it sends a pending size unless a resize is in
        /// progress. If the view's Resize returns false the flag stays set and is retried on
        /// ResizeComplete or IsDirtyChanged.
        /// </summary>
        private void UpdateWebView()
        {
            if (m_webView == null)
                CreateWebView();
            else if (IsWebViewValid && m_needsResize && !m_webView.IsResizing)
                m_needsResize = !m_webView.Resize(m_pixelWidth, m_pixelHeight);
        }

        /// <summary>
        /// Verify.IsNull checks that no view exists yet. The view is created at the current size
        /// and its handlers are attached before anything loads, so the first BeginLoading and
        /// BeginNavigation are observed.
        /// </summary>
        private void CreateWebView()
        {
            Verify.IsNull(m_webView);

            m_webView = WebCore.CreateWebView(m_pixelWidth, m_pixelHeight);
            m_webView.NavigationInfo = NavigationInfo.None;

            m_webView.BeginLoading += WebViewOnBeginLoading;
            m_webView.BeginNavigation += WebViewOnBeginNavigation;
            m_webView.Crashed += WebViewOnCrashed;
            m_webView.CursorChanged += WebViewOnCursorChanged;
            m_webView.DomReady += WebViewOnDomReady;
            m_webView.Download += WebViewOnDownload;
            m_webView.FindResultsReceived += WebViewOnFindResultsReceived;
            m_webView.HistoryChanged += WebViewOnHistoryChanged;
            m_webView.ImeUpdated += WebViewOnImeUpdated;
            m_webView.IsDirtyChanged += WebViewOnIsDirtyChanged;
            m_webView.JSConsoleMessageAdded += WebViewOnJsConsoleMessageAdded;
            m_webView.KeyboardFocusChanged += WebViewOnKeyboardFocusChanged;
            m_webView.LoadCompleted += WebViewOnLoadCompleted;
            m_webView.LoginRequest += WebViewOnLoginRequest;
            m_webView.Move += WebViewOnMove;
            m_webView.OpenExternalLink += WebViewOnOpenExternalLink;
            m_webView.PageContentsReceived += WebViewOnPageContentsReceived;
            m_webView.PluginCrashed += WebViewOnPluginCrashed;
            m_webView.ResizeComplete += WebViewOnResizeComplete;
            m_webView.ResourceRequest += WebViewOnResourceRequest;
            m_webView.ResourceResponse += WebViewOnResourceResponse;
            m_webView.ScrollDataReceived += WebViewOnScrollDataReceived;
            m_webView.SelectionChanged += WebViewOnSelectionChanged;
            m_webView.SelectLocalFiles += WebViewOnSelectLocalFiles;
            m_webView.ShowContextMenu += WebViewOnShowContextMenu;
            m_webView.ShowJavascriptDialog += WebViewOnShowJavascriptDialog;
            m_webView.TargetUrlChanged += WebViewOnTargetUrlChanged;
            m_webView.TitleReceived += WebViewOnTitleReceived;
            m_webView.ToolTipChanged += WebViewOnToolTipChanged;

            // The stored whitelist is applied before the first load, so filtering covers the
            // initial page.
            DoSetUriWhitelist(m_whitelistUriPatterns);

            // Replays the navigation requested before the view existed; a URI takes precedence
            // over HTML.
            if (m_uri != null)
                m_webView.LoadURL(m_uri.AbsoluteUri);
            else if (m_html != null)
                m_webView.LoadHTML(m_html);

            if (m_needsFocus)
                Focus();

            // The view was just created at m_pixelWidth x m_pixelHeight, so no separate resize is
            // needed.
            m_needsResize = false;
        }

        private void DoSetUriWhitelist(IEnumerable<string> uriPatterns)
        {
            // Null removes all filters; a non-null sequence removes existing filters, switches to
            // whitelist mode and adds patterns, so an empty sequence sets whitelist mode with no
            // patterns added.
            if (uriPatterns == null)
            {
                m_webView.ClearAllURLFilters();
            }
            else
            {
                m_webView.ClearAllURLFilters();
                m_webView.SetURLFilteringMode(URLFilteringMode.Whitelist);
                foreach (string uriPattern in uriPatterns)
                    m_webView.AddURLFilter(uriPattern);
            }
        }

        private void RaiseBitmapUpdated()
        {
            // Set before raising so that a handler calling GetBitmap renders the new frame.
            m_needsRender = true;

            BitmapUpdated.Raise(this);
        }

        #region Awesomium Event Handlers

        /// <summary>
        /// Updates Uri to the URL being loaded and reapplies the zoom, which covers zoom changes
        /// made while no valid view existed.
        /// </summary>
        private void WebViewOnBeginLoading(object sender, BeginLoadingEventArgs e)
        {
            Log.Debug("BeginLoading: " + e.ToJson());
            Uri = new Uri(e.Url);
            m_webView.Zoom = m_zoomPercentage;

            UpdateStatus();
        }

        /// <summary>
        /// Raises NeedsFocus before recomputing Status.
        /// </summary>
        private void WebViewOnBeginNavigation(object sender, BeginNavigationEventArgs e)
        {
            Log.Debug("BeginNavigation: " + e.ToJson());
            Uri = new Uri(e.Url);

            if (m_shouldFocusOnNavigation)
                NeedsFocus.Raise(this);

            UpdateStatus();
        }

        /// <summary>
        /// UpdateStatus will report Crashed, which outranks all the loading states.
        /// </summary>
        private void WebViewOnCrashed(object sender, EventArgs e)
        {
            Log.Debug("Crashed");

            UpdateStatus();
        }

        private void WebViewOnCursorChanged(object sender, ChangeCursorEventArgs e)
        {
            Log.Debug("CursorChanged: " + e.CursorType);

            CursorChanged.Raise(this, e.CursorType.ToString());
        }

        /// <summary>
        /// Status may become LoadingPage if the page is still loading after its DOM is ready, or
        /// Ready if it is not.
        /// </summary>
        private void WebViewOnDomReady(object sender, EventArgs e)
        {
            Log.Debug("DomReady");

            UpdateStatus();
        }

        /// <summary>
        /// The download is not performed; the model reports it as an unsupported action.
        /// </summary>
        private void WebViewOnDownload(object sender, UrlEventArgs e)
        {
            Log.Debug("Download: " + JsonUtility.ToJson(e.Url));

            ActionFailed.Raise(this, "Download");
        }

        private void WebViewOnFindResultsReceived(object sender, GetFindResultsEventArgs e)
        {
            Log.Debug("FindResultsReceived: " + e.ToJson());
        }

        /// <summary>
        /// Each flag is true when at least one history entry lies in that direction.
        /// </summary>
        private void WebViewOnHistoryChanged(object sender, ChangeHistoryEventArgs e)
        {
            Log.Debug("HistoryChanged: " + e.ToJson());

            CanGoBack = e.BackCount > 0;
            CanGoForward = e.ForwardCount > 0;
        }

        private void WebViewOnImeUpdated(object sender, UpdateImeEventArgs e)
        {
            Log.Debug("ImeUpdated: " + e.ToJson());
        }

        /// <summary>
        /// Notifies only once per pending frame, then retries any pending resize.
        /// </summary>
        private void WebViewOnIsDirtyChanged(object sender, EventArgs eventArgs)
        {
            if (!m_needsRender)
                RaiseBitmapUpdated();
            UpdateWebView();
        }

        private void WebViewOnJsConsoleMessageAdded(object sender, JSConsoleMessageEventArgs e)
        {
            Log.Debug("JsConsoleMessageAdded: " + e.ToJson());
        }

        /// <summary>
        /// HasFocus mirrors the view's keyboard focus.
        /// </summary>
        private void WebViewOnKeyboardFocusChanged(object sender, ChangeKeyboardFocusEventArgs e)
        {
            Log.Debug("KeyboardFocusChanged: " + e.IsFocused.ToJson());

            HasFocus = e.IsFocused;
        }

        private void WebViewOnLoadCompleted(object sender, EventArgs e)
        {
            Log.Debug("LoadCompleted");

            UpdateStatus();
        }

        /// <summary>
        /// Authentication is not handled; the request is reported as a failed action.
        /// </summary>
        private void WebViewOnLoginRequest(object sender, LoginRequestEventArgs e)
        {
            Log.Debug("LoginRequest: " + e.ToJson());

            ActionFailed.Raise(this, "Authentication");
        }

        private void WebViewOnMove(object sender, MoveEventArgs e)
        {
            Log.Debug("Move: " + e.ToJson());

            ActionFailed.Raise(this, "Move");
        }

        /// <summary>
        /// URLs that are not absolute are ignored without raising anything.
        /// </summary>
        private void WebViewOnOpenExternalLink(object sender, OpenExternalLinkEventArgs e)
        {
            Log.Debug("OpenExternalLink: " + e.ToJson());

            Uri newUri;
            if (Uri.TryCreate(e.Url, UriKind.Absolute, out newUri))
                ExternalUriOpened.Raise(this, newUri);
        }

        private void WebViewOnPageContentsReceived(object sender, GetPageContentsEventArgs e)
        {
            Log.Debug("PageContentsReceived: " + e.ToJson());
        }

        private void WebViewOnPluginCrashed(object sender, PluginCrashedEventArgs e)
        {
            Log.Debug("PluginCrashed: " + e.PluginName);
        }

        /// <summary>
        /// Picks up a size requested during a resize: Resize(800, 600) then Resize(1024, 768) while
        /// busy leaves the flag set, and this call sends 1024x768.
        /// </summary>
        private void WebViewOnResizeComplete(object sender, ResizeEventArgs e)
        {
            Log.Debug("ResizeComplete: " + e.ToJson());

            UpdateWebView();
        }

        /// <summary>
        /// Only logs; every request gets null back from this handler.
        /// </summary>
        private ResourceResponse WebViewOnResourceRequest(object sender, ResourceRequestEventArgs e)
        {
            Log.Debug("ResourceRequest: " + e.Request.ToJson());

            return null;
        }

        private void WebViewOnResourceResponse(object sender, ResourceResponseEventArgs e)
        {
            Log.Debug("ResourceResponse: " + e.ToJson());
        }

        private void WebViewOnScrollDataReceived(object sender, ScrollDataEventArgs e)
        {
            Log.Debug("ScrollDataReceived: " + e.ScrollData.ToJson());
        }

        private void WebViewOnSelectionChanged(object sender, WebSelectionEventArgs e)
        {
            Log.Debug("SelectionChanged: " + e.Selection.ToJson());

            // HasSelection is true whenever the reported selection differs from Selection.Empty.
            HasSelection = e.Selection != Selection.Empty;
        }

        private void WebViewOnSelectLocalFiles(object sender, SelectLocalFilesEventArgs e)
        {
            Log.Debug("SelectLocalFiles: " + e.ToJson());

            // File selection for uploads is not offered; it is reported as a failed action.
            ActionFailed.Raise(this, "Upload");
        }

        private void WebViewOnShowContextMenu(object sender, ContextMenuEventArgs e)
        {
            Log.Debug("ShowContextMenu: " + e.ToJson());

            // Try to convert the context info into a managed object.

            Uri linkUri;
            // Failed parses leave null, so relative or empty URLs simply appear as missing in the
            // context info.
            Uri.TryCreate(e.LinkURL, UriKind.Absolute, out linkUri);

            Uri sourceUri;
            Uri.TryCreate(e.SourceURL, UriKind.Absolute, out sourceUri);

            EditFlags editFlags = e.EditFlags;

            var contextInfo = new WebBrowserContextInfo
                {
                    LinkUri = linkUri,
                    ImageUri = e.Type == MediaType.Image ? sourceUri : null,
                    Text = e.SelectionText,
                    IsEditable = e.IsEditable,
                    CanUndo = editFlags.HasFlag(EditFlags.CanUndo),
                    CanRedo = editFlags.HasFlag(EditFlags.CanRedo),
                    CanCut = editFlags.HasFlag(EditFlags.CanCut),
                    CanCopy = editFlags.HasFlag(EditFlags.CanCopy),
                    CanPaste = editFlags.HasFlag(EditFlags.CanPaste),
                    CanDelete = editFlags.HasFlag(EditFlags.CanDelete),
                    CanSelectAll = editFlags.HasFlag(EditFlags.CanSelectAll),
                };

            // Raise an event so the view model can open a custom context menu.
            e.Handled = true;
            // Handled is set before raising, so the view does not show a menu of its own.
            ContextMenuOpened.Raise(this, contextInfo);
        }

        private void WebViewOnShowJavascriptDialog(object sender, JavascriptDialogEventArgs e)
        {
            Log.Debug("ShowJavascriptDialog: " + e.ToJson());

            // Precedence: a prompt field gives "Prompt", otherwise a cancel button gives
            // "Confirm", otherwise "Alert". Flags with both a prompt field and a cancel button
            // therefore give "Prompt".
            string reason = e.DialogFlags.HasFlag(JSDialogFlags.HasPromptField) ? "Prompt" :
                            e.DialogFlags.HasFlag(JSDialogFlags.HasCancelButton) ? "Confirm" : "Alert";
            
            ActionFailed.Raise(this, reason);
        }

        private void WebViewOnTargetUrlChanged(object sender, UrlEventArgs e)
        {
            Log.Debug("TargetUrlChanged: " + e.Url);

            Uri newUri;
            // The result is left null when the URL is not absolute; an empty string, for example,
            // yields null.
            Uri.TryCreate(e.Url, UriKind.Absolute, out newUri);

            UriTargeted.Raise(this, newUri);
        }

        private void WebViewOnTitleReceived(object sender, ReceiveTitleEventArgs e)
        {
            Log.Debug("TitleReceived: " + e.Title + (e.FrameName.Length == 0 ? "" : " (frame: " + e.FrameName + ")"));

            // Only the main frame, whose FrameName is empty, sets Title; frame titles are only
            // logged.
            if (e.FrameName.Length == 0)
                Title = e.Title;
        }

        private void WebViewOnToolTipChanged(object sender, ChangeToolTipEventArgs e)
        {
            Log.Debug("ToolTipChanged: " + e.ToolTip);

            // The tooltip text is forwarded as given.
            TooltipRequested.Raise(this, e.ToolTip);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Checks run in priority order. A null view gives Disposed, a crash gives Crashed, and
        /// loading after DOM ready gives LoadingPage. Loading before then gives LoadingDom,
        /// navigation gives Navigating, and anything else gives Ready.
        /// </summary>
        private void UpdateStatus()
        {
            if (m_webView == null)
                Status = WebBrowserModelStatus.Disposed;
            else if (m_webView.IsCrashed)
                Status = WebBrowserModelStatus.Crashed;
            else if (m_webView.IsDomReady && m_webView.IsLoadingPage)
                Status = WebBrowserModelStatus.LoadingPage;
            else if (m_webView.IsLoadingPage)
                Status = WebBrowserModelStatus.LoadingDom;
            else if (m_webView.IsNavigating)
                Status = WebBrowserModelStatus.Navigating;
            else
                Status = WebBrowserModelStatus.Ready;
        }

        /// <summary>
        /// The queue is copied and cleared before running. An action that queues itself again
        /// because Status changed mid-replay lands in the fresh list instead of being rerun or lost
        /// in this pass.
        /// </summary>
        private void ExecuteActionsWhenReady()
        {
            if (m_actionsWhenReady.Count > 0)
            {
                Action[] actions = m_actionsWhenReady.ToArray();
                m_actionsWhenReady.Clear();
                foreach (Action action in actions)
                    action();
            }
        }

        /// <summary>
        /// Each invocation converts the JS arguments in order into a new JArray for the managed
        /// callback.
        /// </summary>
        private static JSCallback CreateAwesomiumObjectCallback(Action<JArray> callback)
        {
            return (s, e) => callback(new JArray(e.Arguments.Select(ConvertAwesomiumValue)));
        }

        /// <summary>
        /// Objects and arrays recurse. Integers are narrowed to int; floats, strings and booleans
        /// map directly. JSON null becomes a null JSValue, and any other token type, such as a
        /// date, throws ArgumentException.
        /// </summary>
        private static JSValue ConvertAwesomiumValue(JToken value)
        {
            switch (value.Type)
            {
                case JTokenType.Object:
                    return ConvertAwesomiumObject((JObject)value);
                case JTokenType.Array:
                    return ConvertAwesomiumArray((JArray)value);
                case JTokenType.Integer:
                    return new JSValue((int)value);
                case JTokenType.Float:
                    return new JSValue((double)value);
                case JTokenType.String:
                    return new JSValue((string)value);
                case JTokenType.Boolean:
                    return new JSValue((bool)value);
                case JTokenType.Null:
                    return null;
                default:
                    throw new ArgumentException("JValue type not supported: " + value.Type);
            }
        }

        /// <summary>
        /// Each property is converted recursively and stored under the same name.
        /// </summary>
        private static JSValue ConvertAwesomiumObject(JObject jValue)
        {
            var jsObject = new JSObject();

            foreach (JProperty property in jValue.Properties())
                jsObject[property.Name] = ConvertAwesomiumValue(property.Value);

            return new JSValue(jsObject);
        }

        /// <summary>
        /// Elements are converted recursively and keep their positions.
        /// </summary>
        private static JSValue ConvertAwesomiumArray(JArray jArray)
        {
            var jsValues = new JSValue[jArray.Count];
            for (int i = 0; i < jArray.Count; i++)
                jsValues[i] = ConvertAwesomiumValue(jArray[i]);

            return new JSValue(jsValues);
        }

        /// <summary>
        /// Reverse mapping. A JS null becomes a JValue holding null rather than a C# null, so
        /// arrays and objects keep their entries. Unknown types throw ArgumentException.
        /// </summary>
        private static JToken ConvertAwesomiumValue(JSValue value)
        {
            switch (value.Type)
            {
                case JSValueType.Null:
                    return new JValue((object) null);
                case JSValueType.Boolean:
                    return new JValue(value.ToBoolean());
                case JSValueType.Integer:
                    return new JValue(value.ToInteger());
                case JSValueType.Double:
                    return new JValue(value.ToDouble());
                case JSValueType.String:
                    return new JValue(value.ToString());
                case JSValueType.Object:
                    return ConvertAwesomiumObject(value.GetObject());
                case JSValueType.Array:
                    return ConvertAwesomiumArray(value.GetArray());
                default:
                    throw new ArgumentException("JSValue type not supported: " + value.Type);
            }
        }

        /// <summary>
        /// Copies every key of the JS object with its value converted recursively.
        /// </summary>
        private static JObject ConvertAwesomiumObject(JSObject jsObject)
        {
            var jValue = new JObject();

            foreach (string key in jsObject.Keys)
                jValue[key] = ConvertAwesomiumValue(jsObject[key]);

            return jValue;
        }

        /// <summary>
        /// Converts each element in order into a JArray.
        /// </summary>
        private static JArray ConvertAwesomiumArray(JSValue[] jsValues)
        {
            return new JArray(jsValues.Select(ConvertAwesomiumValue));
        }

        #endregion
    }
}
