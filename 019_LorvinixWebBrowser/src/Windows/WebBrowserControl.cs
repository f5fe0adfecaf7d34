namespace Lorvinix.WebBrowser.Windows;

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Sytato.Utility;
using Sytato.Utility.Logging;
using Sytato.Utility.Windows;
using Awesomium.Mono;
using CursorType = Awesomium.Mono.CursorType;
using MouseButton = System.Windows.Input.MouseButton;

/// <summary>
/// WPF user control wrapper for <see cref="WebBrowserModel"/>.
/// </summary>
public class WebBrowserControl : FrameworkElement
{
    /// <summary>
    /// Gets or sets the model.
    /// </summary>
    public WebBrowserModel Model
    {
        get { return (WebBrowserModel)GetValue(ModelProperty); }
        set { SetValue(ModelProperty, value); }
    }

    /// <summary>
    /// Gets or sets whether to use device pixels to render the web view. This property is provided because it can be
    /// costly to change the size of the 3D texture that contains the web view without changing the
    /// <see cref="FrameworkElement.Width"/> and <see cref="FrameworkElement.Height"/> properties of this control.
    /// </summary>
    public bool UsesDevicePixels
    {
        get { return (bool)GetValue(UsesDevicePixelsProperty); }
        set { SetValue(UsesDevicePixelsProperty, value); }
    }

    /// <summary>
    /// Gets or sets whether to use the model's <see cref="WebBrowserModel.PixelWidth"/> and
    /// <see cref="WebBrowserModel.PixelHeight"/> properties to render the target texture and control <see
    /// cref="FrameworkElement.Width"/> and <see cref="FrameworkElement.Height"/>.
    /// </summary>
    public bool UseModelSize
    {
        get { return (bool)GetValue(UseModelSizeProperty); }
        set { SetValue(UseModelSizeProperty, value); }
    }

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_ctor']/method[@name='ctor']/*"/>
    public WebBrowserControl()
    {
        // Create a hidden tool tip to invalidate the cursor when revealing a tool tip. Otherwise, WebBrowserControl
        // doesn't get mouse move events while the cursor is within the tool tip.
        ToolTip = m_toolTip = new ToolTip { IsOpen = false, IsEnabled = false };
        ToolTipService.SetIsEnabled(this, false);

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        LayoutUpdated += OnLayoutUpdated;
    }

    #region Event Handlers

    private void InjectMouseMove(MouseEventArgs e)
    {
        if (Model == null)
        {
            return;
        }

        var position = e.GetPosition(this);
        if (UsesDevicePixels)
        {
            // Maps the visual-space position to device pixels, because the web view is sized in
            // device pixels whenever UsesDevicePixels is set; mixing the two spaces would offset
            // clicks on scaled displays.
            position = (Point)TransformToDevice((Vector)e.GetPosition(this));
        }
        // The engine takes whole pixels, so coordinates are rounded half up; for example 10.5
        // becomes 11.
        Model.InjectMouseMove(RoundToInteger(position.X), RoundToInteger(position.Y));
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        if (Model == null)
        {
            return;
        }

        // Only vertical wheel deltas are forwarded; horizontal scrolling is always passed as zero.
        Model.InjectMouseWheel(e.Delta, 0);
        e.Handled = true;
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        // Provide the latest mouse position so that MouseOver events underneath can be evaluated
        InjectMouseMove(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        InjectMouseMove(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        // Provide the latest mouse position so that MouseOut events underneath can be evaluated
        InjectMouseMove(e);
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        // Taking focus first lets keyboard input reach the page after a click, and capture keeps
        // drag moves and the matching button-up arriving here even outside the control's bounds.
        Focus();
        CaptureMouse();

        // Update the mouse position because OnMouseMove might not be called for some simulated events
        InjectMouseMove(e);

        if (Model != null)
        {
            switch (e.ChangedButton)
            {
                case MouseButton.Left:
                    Model.InjectMouseLeftButtonDown();
                    break;

                case MouseButton.Middle:
                    Model.InjectMouseMiddleButtonDown();
                    break;

                case MouseButton.Right:
                    Model.InjectMouseRightButtonDown();
                    break;
            }
        }

        e.Handled = true;
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        // Capture is released before the button-up is injected, so every press taken in
        // OnMouseDown ends here regardless of which button was used.
        ReleaseMouseCapture();

        // Update the mouse position because OnMouseMove might not be called for some simulated events
        InjectMouseMove(e);

        if (Model != null)
        {
            switch (e.ChangedButton)
            {
                case MouseButton.Left:
                    Model.InjectMouseLeftButtonUp();
                    break;

                case MouseButton.Middle:
                    Model.InjectMouseMiddleButtonUp();
                    break;

                case MouseButton.Right:
                    Model.InjectMouseRightButtonUp();
                    break;
            }
        }

        e.Handled = true;
    }

    protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnIsKeyboardFocusWithinChanged(e);

        if (Model == null)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            Model.Focus();
            // Keyboard messages are hooked at the thread's message loop only while focus is within
            // this control, so key strokes go to just one focused browser and the handler is
            // dropped when focus leaves.
            ComponentDispatcher.ThreadPreprocessMessage += ComponentDispatcherOnThreadPreprocessMessage;
        }
        else
        {
            Model.Unfocus();
            ComponentDispatcher.ThreadPreprocessMessage -= ComponentDispatcherOnThreadPreprocessMessage;
            // Closing the tool tip on focus loss stops a stale page tool tip from staying open
            // over other controls.
            m_toolTip.IsOpen = false;
        }
    }

    private void ComponentDispatcherOnThreadPreprocessMessage(ref MSG msg, ref bool handled)
    {
        if (Model == null)
        {
            return;
        }

        // Only key-down, key-up and character messages are forwarded; handled is left unchanged,
        // so WPF still processes the same keys.
        const int WM_KEYFIRST = 0x100;
        const int WM_KEYUP = 0x101;
        const int WM_CHAR = 0x102;
        if (msg.message == WM_KEYFIRST || msg.message == WM_KEYUP || msg.message == WM_CHAR)
        {
            Model.InjectKeyboardWindowsMessage(msg.message, (int)msg.wParam, (int)msg.lParam);
        }
    }

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_ModelChanged']/method/*"/>
    private void OnModelChanged(WebBrowserModel oldModel, WebBrowserModel newModel)
    {
        // Handlers are moved from the old model to the new one so a replaced model cannot keep
        // raising events into this control.
        if (oldModel != null)
        {
            oldModel.PropertyChanged -= Model_PropertyChanged;
            oldModel.BitmapUpdated -= ModelOnBitmapUpdated;
            oldModel.CursorChanged -= ModelOnCursorChanged;
            oldModel.NeedsFocus -= ModelOnNeedsFocus;
            oldModel.TooltipRequested -= ModelOnTooltipRequested;
        }

        if (newModel != null)
        {
            newModel.PropertyChanged += Model_PropertyChanged;
            newModel.BitmapUpdated += ModelOnBitmapUpdated;
            newModel.CursorChanged += ModelOnCursorChanged;
            newModel.NeedsFocus += ModelOnNeedsFocus;
            newModel.TooltipRequested += ModelOnTooltipRequested;
        }

        // Rendering is restarted only while loaded, so the new model gets the current size and
        // resumes, and the old one is paused.
        if (m_isLoaded)
        {
            oldModel?.PauseRendering();
            StopRendering();
            StartRendering();
        }
    }

    private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Model size changes matter only in UseModelSize mode, where the model drives the
        // control's Width and Height.
        if (UseModelSize)
        {
            if (NotifyPropertyChangedUtility.HasChanged(e, WebBrowserModel.PixelWidthProperty) ||
                NotifyPropertyChangedUtility.HasChanged(e, WebBrowserModel.PixelHeightProperty))
            {
                ResizeWebView();
            }
        }
    }

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_UsesDevicePixelsChanged']/method/*"/>
    private void OnUsesDevicePixelsChanged(bool oldUsesDevicePixels, bool newUsesDevicePixels)
    {
        InvalidateVisual();
    }

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_BitmapUpdatedHandler']/method/*"/>
    private void ModelOnBitmapUpdated(object sender, EventArgs eventArgs)
    {
        InvalidateVisual();
    }

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_CursorChangedHandler']/method/*"/>
    private void ModelOnCursorChanged(object sender, GenericEventArgs<string> e)
    {
        // An unknown cursor name makes the parse fail; known names map through ToWindowsValue,
        // which falls back to the arrow.
        Cursor = AwesomiumUtility.ToWindowsValue(EnumUtility.Parse<CursorType>(e.Value));
    }

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_NeedsFocusHandler']/method/*"/>
    private void ModelOnNeedsFocus(object sender, EventArgs eventArgs)
    {
        Focus();
    }

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_TooltipRequestedHandler']/method/*"/>
    private void ModelOnTooltipRequested(object sender, GenericEventArgs<string> e)
    {
        // A new tool tip is created for each request rather than changing the content, and an
        // empty or null text just closes the current one.
        m_toolTip.IsOpen = false;
        if (!string.IsNullOrEmpty(e.Value))
        {
            ToolTip = m_toolTip = new ToolTip { Content = e.Value, IsEnabled = false, IsOpen = true };
        }
    }

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_Loaded']/method/*"/>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The m_isLoaded flag pairs each Loaded with one Unloaded, since WPF can raise Loaded more
        // than once without an Unloaded between.
        if (!m_isLoaded)
        {
            Log.Debug("Element loaded; start rendering.");
            m_isLoaded = true;
            StartRendering();
        }
    }

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_Unloaded']/method/*"/>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (m_isLoaded)
        {
            Log.Debug("Element unloaded; stop rendering.");
            StopRendering();
            m_isLoaded = false;
        }
    }

    #endregion

    #region Private Methods

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_ResizeWebView']/method/*"/>
    private void ResizeWebView()
    {
        if (Model == null)
        {
            return;
        }

        // Use the preferred pixel dimensions
        if (UseModelSize)
        {
            // In model-size mode the control takes the model's pixel size and the engine is not
            // resized here; the new layout size then reaches OnRenderSizeChanged.
            Height = Model.PixelHeight;
            Width = Model.PixelWidth;
            return;
        }

        // Adjust the rendering texture to cover the target render surface
        var size = RenderSize;
        if (UsesDevicePixels)
        {
            // Size the web view in device pixels
            size = (Size)TransformToDevice((Vector)RenderSize);
        }
        Model.Resize(RoundToInteger(size.Width), RoundToInteger(size.Height));
    }

    private static int RoundToInteger(double value)
    {
        // Rounds half up for non-negative values; negative values truncate toward zero, so -0.7
        // gives 0.
        return (int)(value + 0.5);
    }

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_StartRendering']/method/*"/>
    private void StartRendering()
    {
        if (Model == null)
        {
            return;
        }

        // Resizing before resuming makes the first frames match the current layout.
        ResizeWebView();
        Model.ResumeRendering();
        InvalidateVisual();
    }

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_StopRendering']/method/*"/>
    private void StopRendering()
    {
        if (Model == null)
        {
            return;
        }

        Model.PauseRendering();
        InvalidateVisual();
    }

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_UpdatePixelOffset']/method/*"/>
    private bool UpdatePixelOffset()
    {
        // Finds how far this control's origin sits from a whole device pixel and shifts drawing by
        // that amount, so the page image lines up with physical pixels and is not blurred.
        var pixelOffset = default(Point);
        if (UsesDevicePixels)
        {
            pixelOffset = TransformToDevice(pixelOffset);
            pixelOffset.X = Math.Round(pixelOffset.X);
            pixelOffset.Y = Math.Round(pixelOffset.Y);
            // Converting the rounded device origin back gives the offset in this control's
            // coordinates, for example 0.33 device pixels off the grid gives an offset of about
            // -0.22 at 150% scaling.
            pixelOffset = TransformFromDevice(pixelOffset);
        }
        // Returns true only on a real change, so layout passes that leave the position alone do
        // not trigger a repaint.
        if (!AreClose(pixelOffset, m_pixelOffset))
        {
            m_pixelOffset = pixelOffset;
            return true;
        }
        return false;
    }

    #region Transform Methods

    /// <summary>
    /// Transforms the specified vector from this visual's coordinate system to a device coordinate system.
    /// </summary>
    /// <param name="vector">The vector that will be transformed.</param>
    /// <returns>A transformed representation of the specified vector.</returns>
    private Vector TransformToDevice(Vector vector)
    {
        // Subtracting the transformed origin removes translation, so only scale and rotation apply
        // to sizes and offsets.
        return TransformToDevice((Point)vector) - TransformToDevice(default(Point));
    }

    /// <summary>
    /// Transforms the specified vector from a device coordinate system to this visual's coordinate system.
    /// </summary>
    /// <param name="vector">The vector that will be transformed.</param>
    /// <returns>A transformed representation of the specified vector.</returns>
    private Vector TransformFromDevice(Vector vector)
    {
        return TransformFromDevice((Point)vector) - TransformFromDevice(default(Point));
    }

    /// <summary>
    /// Transforms the specified point from this visual's coordinate system to a device coordinate system.
    /// </summary>
    /// <param name="point">The point that will be transformed.</param>
    /// <returns>A transformed representation of the specified point.</returns>
    private Point TransformToDevice(Point point)
    {
        // Transforms from Visual to ApplicationRoot to Window coordinates to Graphics Device coordinates
        var presentationSource = PresentationSource.FromVisual(this);
        var compositionTarget = presentationSource?.CompositionTarget;
        var rootVisual = presentationSource?.RootVisual;

        if (compositionTarget == null || rootVisual == null)
        {
            // Without a presentation source, for example before the control is shown, points are
            // returned unchanged, which treats device and visual units as equal.
            return point;
        }

        point = TransformToAncestor(rootVisual).Transform(point);
        // The root visual's own transform and offset are not part of TransformToAncestor, so they
        // are applied separately here.
        point = ApplyVisualTransform(point, rootVisual, false);
        point = compositionTarget.TransformToDevice.Transform(point);
        return point;
    }

    /// <summary>
    /// Transforms the specified point from a device coordinate system to this visual's coordinate system.
    /// </summary>
    /// <param name="point">The point that will be transformed.</param>
    /// <returns>A transformed representation of the specified point.</returns>
    private Point TransformFromDevice(Point point)
    {
        // Transforms from Graphics Device coordinates to Window coordinates to ApplicationRoot to Visual
        var presentationSource = PresentationSource.FromVisual(this);
        var compositionTarget = presentationSource?.CompositionTarget;
        var rootVisual = presentationSource?.RootVisual;

        if (compositionTarget == null || rootVisual == null)
        {
            return point;
        }

        point = compositionTarget.TransformFromDevice.Transform(point);
        // The inverse steps run in reverse order of TransformToDevice so that a round trip returns
        // the starting point.
        point = ApplyVisualTransform(point, rootVisual, true);
        point = rootVisual.TransformToDescendant(this).Transform(point);
        return point;
    }

    /// <summary>
    /// Applies the transformation if the visual is not null.
    /// </summary>
    /// <param name="point">The point to be transformed.</param>
    /// <param name="v">The Visual to apply the transform on.</param>
    /// <param name="inverse">True to apply the inverse of the transform; otherwise false.</param>
    /// <returns>The point with the visual transformation applied.</returns>
    private static Point ApplyVisualTransform(Point point, Visual v, bool inverse)
    {
        if (v == null)
        {
            return point;
        }

        var visualTransform = GetVisualTransform(v);
        if (inverse)
        {
            // Invert throws if the matrix is not invertible, for example under a zero scale.
            visualTransform.Invert();
        }
        return visualTransform.Transform(point);
    }

    /// <summary>
    /// Returns transform matrix from the specified Visual.
    /// </summary>
    private static Matrix GetVisualTransform(Visual v)
    {
        if (v == null)
        {
            return Matrix.Identity;
        }

        var transform = Matrix.Identity;

        var offsetTransform = VisualTreeHelper.GetTransform(v);
        if (offsetTransform != null)
        {
            var offsetMatrix = offsetTransform.Value;
            transform = Matrix.Multiply(transform, offsetMatrix);
        }

        var offset = VisualTreeHelper.GetOffset(v);
        // The visual offset is applied after the render transform, matching the order in which WPF
        // places a visual inside its parent.
        transform.Translate(offset.X, offset.Y);
        return transform;
    }

    #endregion

    private static bool AreClose(Point point1, Point point2)
    {
        return AreClose(point1.X, point2.X) && AreClose(point1.Y, point2.Y);
    }

    private static bool AreClose(double value1, double value2)
    {
        // The equality check also makes equal infinities count as close, which the subtraction
        // would not.
        if (value1 == value2)
        {
            return true;
        }
        var delta = value1 - value2;
        return delta > -Tolerance && delta < Tolerance;
    }

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_LayoutUpdated']/method/*"/>
    private void OnLayoutUpdated(object sender, EventArgs e)
    {
        if (UpdatePixelOffset())
        {
            InvalidateVisual();
        }
    }

    #endregion

    #region Overrides

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_OnRender']/method/*"/>
    protected override void OnRender(DrawingContext dc)
    {
        if (Model == null)
        {
            return;
        }

        // Render the web page pixels
        var bitmapImage = Model.GetBitmap();
        if (bitmapImage != null)
        {
            // Called again here because the offset can change without a layout pass that raises
            // LayoutUpdated.
            UpdatePixelOffset();
            // The web page might not be fully updated if a new size hasn't been requested yet, so clip to visible area
            dc.PushClip(new RectangleGeometry(new Rect(RenderSize)));
            var renderSize = new Size(bitmapImage.Width, bitmapImage.Height);
            if (UsesDevicePixels)
            {
                // The web page bitmap needs to be scaled to render at visual size
                renderSize = (Size)TransformFromDevice((Vector)renderSize);
            }
            dc.DrawImage(bitmapImage, new Rect(m_pixelOffset, renderSize));
            dc.Pop();
        }
    }

    /// <include file="../../Documentation.xml" path="Lorvinix/WebBrowser/Windows[@name='WebBrowserControl_OnRenderSizeChanged']/method/*"/>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);

        // Resize the web view to the new control size
        ResizeWebView();
    }

    #endregion

    #region Dependency Properties

    /// <summary>
    /// Identifies the <see cref="WebBrowserControl.Model"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ModelProperty = DependencyPropertyUtility<WebBrowserControl>.Register(
        x => x.Model,
        (WebBrowserModel)null,
        x => x.OnModelChanged);

    /// <summary>
    /// Identifies the <see cref="UsesDevicePixels"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty UsesDevicePixelsProperty = DependencyPropertyUtility<WebBrowserControl>
        .Register(x => x.UsesDevicePixels, true, x => x.OnUsesDevicePixelsChanged);

    /// <summary>
    /// Identifies the <see cref="UseModelSize"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty UseModelSizeProperty = DependencyPropertyUtility<WebBrowserControl>
        .Register(x => x.UseModelSize, false);

    #endregion

    #region Fields

    /// <summary>
    /// Tolerance for offset comparisons; smaller differences count as no change and cause no
    /// repaint.
    /// </summary>
    private const double Tolerance = 1.53e-06;
    private static readonly Logger Log = LogManager.GetLogger(nameof(WebBrowserControl));
    private Point m_pixelOffset;
    private bool m_isLoaded;
    private ToolTip m_toolTip;
    #endregion

    #region Static Constructor

    static WebBrowserControl()
    {
        // Focusable defaults to true so clicks and NeedsFocus can give the control keyboard focus;
        // the dotted focus rectangle is turned off over the page.
        UIElement.FocusableProperty.OverrideMetadata(
            typeof(WebBrowserControl), new FrameworkPropertyMetadata(true));
        FrameworkElement.FocusVisualStyleProperty.OverrideMetadata(
            typeof(WebBrowserControl), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
    }
    #endregion
}
