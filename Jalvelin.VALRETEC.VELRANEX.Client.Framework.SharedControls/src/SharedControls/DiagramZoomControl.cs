/*
 * Shows a diagram inside a templated ScrollViewer and Viewbox. The mouse wheel zooms it, and
 * dragging with the left button pans it. The diagram's explicit Width and Height become
 * DiagramWidth and DiagramHeight, and a fit-to-space zoom is computed once: from the first
 * measure, or from the control's actual size when the diagram changes. Zoom is held between
 * MinimumZoom and MaximumZoom, and every accepted Zoom sets DiagramViewWidth and DiagramViewHeight
 * to the diagram size times Zoom. Dragging records the pointer and scroll offsets on button down,
 * then scrolls by the pointer's travel on each move while the Viewbox holds mouse capture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    /// <summary>
    /// Both parts are optional. Without the Viewbox, neither panning nor Viewbox wheel zoom is
    /// wired; without the ScrollViewer, the button handlers return early.
    /// </summary>
    [TemplatePart(Name = TemplatePartDiagramViewbox, Type = typeof(Viewbox))]
    [TemplatePart(Name = TemplatePartDiagramScrollView, Type = typeof(ScrollViewer))]
    public class DiagramZoomControl : Control
    {
        #region Constructor
        public DiagramZoomControl()
        {
            DefaultStyleKey = typeof(DiagramZoomControl);

            // Marks the fit-to-space zoom as pending for the first MeasureOverride.
            _isDefaultZoomUncalculated = true;

            _diagramScrollviewer = null;
            _diagramViewbox = null;
        }
        #endregion

        #region Dependency Property
        /// <summary>
        /// This property can be used to take accessories and the width of total diagram into consideration.
        /// This is not the actual size of the diagram element displayed on the screen.
        /// </summary>
        public static readonly DependencyProperty DiagramWidthProperty = DependencyProperty.Register(
            "DiagramWidth",
            typeof(double),
            typeof(DiagramZoomControl),
            new PropertyMetadata(0.0)
        );

        /// <summary>
        /// This property can be used to take accessories and the height of total diagram into consideration.
        /// This is not the actual size of the diagram element displayed on the screen.
        /// </summary>
        public static readonly DependencyProperty DiagramHeightProperty = DependencyProperty.Register(
            "DiagramHeight",
            typeof(double),
            typeof(DiagramZoomControl),
            new PropertyMetadata(0.0)
        );

        /// <summary>
        /// ViewBox width of displayed diagram.
        /// </summary>
        public static readonly DependencyProperty DiagramViewWidthProperty = DependencyProperty.Register(
            "DiagramViewWidth",
            typeof(double),
            typeof(DiagramZoomControl),
            new PropertyMetadata(0.0)
        );

        /// <summary>
        /// Viewbox height of displayed diagram.
        /// </summary>
        public static readonly DependencyProperty DiagramViewHeightProperty = DependencyProperty.Register(
            "DiagramViewHeight",
            typeof(double),
            typeof(DiagramZoomControl),
            new PropertyMetadata(0.0)
        );

        /// <summary>
        /// This property defines the diagram user wants to show.
        /// Do not change this property in the DiagramZoomControl itself.
        /// The control's logic will automatically adjust default width, height.
        /// </summary>
        public static readonly DependencyProperty DiagramProperty = DependencyProperty.Register(
            "Diagram",
            typeof(UIElement),
            typeof(DiagramZoomControl),
            new PropertyMetadata(null, OnDiagramPropertyChanged)
        );

        /// <summary>
        /// This property defines the minimum zoom scale of diagram.
        /// </summary>
        public static readonly DependencyProperty MinimumZoomProperty = DependencyProperty.Register(
            "MinimumZoom",
            typeof(double),
            typeof(DiagramZoomControl),
            new PropertyMetadata(0.1, OnMinimumZoomPropertyChanged)
        );

        /// <summary>
        /// This property defines the maximum zoom scale of diagram.
        /// </summary>
        public static readonly DependencyProperty MaximumZoomProperty = DependencyProperty.Register(
            "MaximumZoom",
            typeof(double),
            typeof(DiagramZoomControl),
            new PropertyMetadata(2.0, OnMaximumZoomPropertyChanged)
        );

        /// <summary>
        /// This property defines the current zoom scale of diagram.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
            "Zoom",
            typeof(double),
            typeof(DiagramZoomControl),
            new PropertyMetadata(1.0, OnZoomPropertyChanged)
        );

        /// <summary>
        /// Set true if valid Diagram
        /// </summary>
        public static readonly DependencyProperty ValidDiagramProperty = DependencyProperty.Register(
            "ValidDiagram",
            typeof(bool),
            typeof(DiagramZoomControl),
            new PropertyMetadata(false)
        );

        /// <summary>
        /// This property defines the sensitivity of mouse wheel.
        /// </summary>
        public static readonly DependencyProperty MouseWheelSensitivityProperty = DependencyProperty.Register(
            "MouseWheelSensitivity",
            typeof(double),
            typeof(DiagramZoomControl),
            new PropertyMetadata(2500.0)
        );
        #endregion

        #region Dependency Property Changed Methods
        /// <summary>
        /// Each zoom callback passes the old value, so the instance method can restore it when the
        /// new value is rejected.
        /// </summary>
        private static void OnMinimumZoomPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DiagramZoomControl instance = d as DiagramZoomControl;
            if (instance == null)
            {
                return;
            }

            instance.OnMinimumZoomChanged((double)e.OldValue);
        }

        private static void OnMaximumZoomPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DiagramZoomControl instance = d as DiagramZoomControl;
            if (instance == null)
            {
                return;
            }

            instance.OnMaximumZoomChanged((double)e.OldValue);
        }

        private static void OnZoomPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DiagramZoomControl instance = d as DiagramZoomControl;
            if (instance == null)
            {
                return;
            }

            instance.OnZoomChanged((double)e.OldValue);
        }

        private static void OnDiagramPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DiagramZoomControl instance = d as DiagramZoomControl;
            if (instance == null)
            {
                return;
            }

            instance.OnDiagramChanged();
        }
        #endregion

        #region Properties
        public double DiagramWidth
        {
            get
            {
                return (double)GetValue(DiagramWidthProperty);
            }

            set
            {
                SetValue(DiagramWidthProperty, value);
            }
        }

        public double DiagramHeight
        {
            get
            {
                return (double)GetValue(DiagramHeightProperty);
            }

            set
            {
                SetValue(DiagramHeightProperty, value);
            }
        }

        public double DiagramViewWidth
        {
            get
            {
                return (double)GetValue(DiagramViewWidthProperty);
            }

            set
            {
                SetValue(DiagramViewWidthProperty, value);
            }
        }

        public double DiagramViewHeight
        {
            get
            {
                return (double)GetValue(DiagramViewHeightProperty);
            }

            set
            {
                SetValue(DiagramViewHeightProperty, value);
            }
        }

        public UIElement Diagram
        {
            get
            {
                return GetValue(DiagramProperty) as UIElement;
            }

            set
            {
                SetValue(DiagramProperty, value);
            }
        }

        public double MinimumZoom
        {
            get
            {
                return (double)GetValue(MinimumZoomProperty);
            }

            set
            {
                SetValue(MinimumZoomProperty, value);
            }
        }

        public double MaximumZoom
        {
            get
            {
                return (double)GetValue(MaximumZoomProperty);
            }

            set
            {
                SetValue(MaximumZoomProperty, value);
            }
        }

        public double Zoom
        {
            get
            {
                return (double)GetValue(ZoomProperty);
            }

            set
            {
                SetValue(ZoomProperty, value);
            }
        }

        public bool ValidDiagram
        {
            get
            {
                return (bool)GetValue(ValidDiagramProperty);
            }

            set
            {
                SetValue(ValidDiagramProperty, value);
            }
        }

        public double MouseWheelSensitivity
        {
            get
            {
                return (double)GetValue(MouseWheelSensitivityProperty);
            }

            set
            {
                SetValue(MouseWheelSensitivityProperty, value);
            }
        }
        #endregion

        #region Control Methods
        private const string TemplatePartDiagramViewbox = "DiagramViewbox";
        private const string TemplatePartDiagramScrollView = "DiagramScrollView";

        /// <summary>
        /// Template parts found in OnApplyTemplate; either can be null when the template lacks it.
        /// </summary>
        private ScrollViewer _diagramScrollviewer;
        private Viewbox _diagramViewbox;

        /// <summary>
        /// Pointer position in ScrollViewer coordinates at the left button press, used as the
        /// anchor for panning.
        /// </summary>
        private double _mouseClickX;
        private double _mouseClickY;

        /// <summary>
        /// Scroll offsets at the press. Each move scrolls relative to these, not to the previous
        /// move.
        /// </summary>
        private double _curHorizontalOffset;
        private double _curVerticalOffset;

        /// <summary>
        /// True while the fit-to-space zoom still has to be computed on the next measure.
        /// </summary>
        private bool _isDefaultZoomUncalculated;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _diagramViewbox = GetTemplateChild(TemplatePartDiagramViewbox) as Viewbox;
            if (_diagramViewbox != null)
            {
                // The false argument means these handlers do not run for button events already
                // marked handled inside the Viewbox.
                _diagramViewbox.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnDiagramViewboxMouseLeftButtonDown), false);
                _diagramViewbox.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnDiagramViewboxMouseLeftButtonUp), false);
                _diagramViewbox.LostMouseCapture += new MouseEventHandler(OnDiagramViewboxLostMouseCapture);
                _diagramViewbox.MouseWheel += new MouseWheelEventHandler(OnDiagramViewboxMouseWheel);
            }

            _diagramScrollviewer = GetTemplateChild(TemplatePartDiagramScrollView) as ScrollViewer;
        }

        private void OnDiagramViewboxMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marked handled so that elements above the Viewbox do not also act on this wheel
            // event.
            e.Handled = true;
            // Capturing on a wheel turn while the left button is down keeps wheel input on the
            // Viewbox; capture is released by the left button release or lost capture.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _diagramViewbox.CaptureMouse();
            }
            // With the default sensitivity of 2500, one wheel notch with a delta of 120 changes
            // Zoom by 0.048. OnZoomChanged then clamps or rejects the result.
            Zoom += e.Delta / MouseWheelSensitivity;
        }

        /// <summary>
        /// Losing capture, whether through the button release or otherwise, ends the pan by
        /// detaching the move handler.
        /// </summary>
        private void OnDiagramViewboxLostMouseCapture(object sender, MouseEventArgs e)
        {
            _diagramViewbox.MouseMove -= OnDiagramViewboxMouseMove;
        }

        private void OnDiagramViewboxMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_diagramViewbox == null || _diagramScrollviewer == null)
            {
                return;
            }

            // Releasing capture raises LostMouseCapture, whose handler detaches MouseMove.
            _diagramViewbox.ReleaseMouseCapture();
        }

        private void OnDiagramViewboxMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_diagramViewbox == null || _diagramScrollviewer == null)
            {
                return;
            }

            _diagramViewbox.CaptureMouse();
            // Removing before adding keeps a second press without a release from attaching the
            // move handler twice.
            _diagramViewbox.MouseMove -= OnDiagramViewboxMouseMove;
            _diagramViewbox.MouseMove += OnDiagramViewboxMouseMove;

            // Positions are taken relative to the ScrollViewer, which itself does not move while
            // scrolling, so the travel is measured in viewport coordinates.
            _mouseClickX = e.GetPosition(_diagramScrollviewer).X;
            _mouseClickY = e.GetPosition(_diagramScrollviewer).Y;
            _curHorizontalOffset = _diagramScrollviewer.HorizontalOffset;
            _curVerticalOffset = _diagramScrollviewer.VerticalOffset;
        }

        private void OnDiagramViewboxMouseMove(object sender, MouseEventArgs e)
        {
            if (_diagramScrollviewer == null)
            {
                return;
            }

            Point curMouse = e.GetPosition(_diagramScrollviewer);

            // The offset moves opposite to the pointer, so the diagram follows it. With offset 50
            // and a press at x 100, moving to x 70 scrolls to 80.
            _diagramScrollviewer.ScrollToHorizontalOffset(_curHorizontalOffset + _mouseClickX - curMouse.X);
            _diagramScrollviewer.ScrollToVerticalOffset(_curVerticalOffset + _mouseClickY - curMouse.Y);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The default zoom is computed only while the flag is set, from the size the parent
            // offers, which may be infinite.
            if (_isDefaultZoomUncalculated)
            {
                MeasureDefaultDiagramSize(availableSize);
                _isDefaultZoomUncalculated = false;
            }

            return base.MeasureOverride(availableSize);
        }

        protected virtual void OnDiagramChanged()
        {
            // A control that has been laid out computes the fit now from its actual size. Before
            // the first layout its sizes are zero, so the flag defers the work to MeasureOverride.
            if (this.ActualHeight != 0 && this.ActualWidth != 0)
            {
                MeasureDefaultDiagramSize(new Size(this.ActualWidth, this.ActualHeight));
                _isDefaultZoomUncalculated = false;
            }
            else
            {
                _isDefaultZoomUncalculated = true;
            }
        }

        protected virtual void OnMinimumZoomChanged(double oldZoomFactor)
        {
            // NaN, infinite, zero or negative values are reset to the previous value, and that
            // reset fires this callback again with a valid value.
            if (double.IsNaN(MinimumZoom) || double.IsInfinity(MinimumZoom) || MinimumZoom <= 0)
            {
                MinimumZoom = oldZoomFactor;
            }
        }

        protected virtual void OnMaximumZoomChanged(double oldZoomFactor)
        {
            if (double.IsNaN(MaximumZoom) || double.IsInfinity(MaximumZoom) || MaximumZoom <= 0)
            {
                MaximumZoom = oldZoomFactor;
            }
        }

        /// <summary>
        /// Above the maximum, Zoom is clamped to MaximumZoom; below the minimum, the change is
        /// undone by restoring the old value. Either reset reenters this callback before the view
        /// size lines run. With defaults 0.1 to 2.0, 2.3 becomes 2.0, and 0.102 minus 0.048 = 0.054
        /// goes back to 0.102.
        /// </summary>
        protected virtual void OnZoomChanged(double oldZoomFactor)
        {
            if (Zoom > MaximumZoom)
            {
                Zoom = MaximumZoom;
            }

            if (Zoom < MinimumZoom)
            {
                Zoom = oldZoomFactor;
            }

            // DiagramHeight and DiagramWidth are set by MeasureDefaultDiagramSize, so until a
            // valid diagram is measured they are 0, and so are the view sizes.
            DiagramViewHeight = DiagramHeight * Zoom;
            DiagramViewWidth = DiagramWidth * Zoom;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            // Wheel turns anywhere over the control change Zoom by the same rule as over the
            // Viewbox.
            e.Handled = true;
            Zoom += e.Delta / MouseWheelSensitivity;
        }

        private void MeasureDefaultDiagramSize(Size availableSize)
        {
            var ele = Diagram as FrameworkElement;

            // A diagram counts as valid only when it is a FrameworkElement with a finite Width and
            // Height. FrameworkElement leaves both as NaN unless they are set, so an auto-sized
            // diagram is invalid.
            if (ele != null && !double.IsNaN(ele.Width) && !double.IsInfinity(ele.Width) && !double.IsNaN(ele.Height) && !double.IsInfinity(ele.Height))
            {
                ValidDiagram = true;
                DiagramHeight = ele.Height;
                DiagramWidth = ele.Width;

                // With finite space, the zoom fits the whole diagram by taking the smaller of the
                // height and width ratios.
                if (!double.IsInfinity(availableSize.Width) && !double.IsInfinity(availableSize.Height))
                {
                    double enableZoom = 0;
                    // With space 750x600 and a diagram of 1000x500, the ratios are 1.2 and 0.75,
                    // so 0.75 is chosen and then truncated to 0.7.
                    if ((availableSize.Height / DiagramHeight) < (availableSize.Width / DiagramWidth))
                    {
                        enableZoom = availableSize.Height / DiagramHeight;
                    }
                    else
                    {
                        enableZoom = availableSize.Width / DiagramWidth;
                    }

                    Zoom = (int)(enableZoom * 10) / (double)10.0; // truncate to one decimal place
                    // Set explicitly because assigning a Zoom equal to the current value raises no
                    // change callback, so OnZoomChanged would not update the view size. Reading
                    // Zoom back also picks up any clamping or restoring that OnZoomChanged
                    // applied.
                    DiagramViewHeight = DiagramHeight * Zoom;
                    DiagramViewWidth = DiagramWidth * Zoom;
                }
                else
                {
                    // With infinite available size, the diagram is shown at its own size.
                    Zoom = 1;
                    DiagramViewHeight = DiagramHeight * Zoom;
                    DiagramViewWidth = DiagramWidth * Zoom;
                }
            }
            else
            {
                // An invalid diagram zeroes the raw size but leaves Zoom and the view sizes
                // unchanged.
                ValidDiagram = false;
                DiagramWidth = 0;
                DiagramHeight = 0;
            }
        }
        #endregion
    }
}
