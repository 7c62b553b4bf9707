using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ACR.JR2K
{
    /// <summary>
    /// The graph of one GraphVM, drawn on a Canvas (the Canvas is what printing prints): every
    /// channel's readings between the VM's ZoomStart and ZoomEnd, thinned by
    /// LineInputData.PopulateView, values through MyTempConverter and times through
    /// MyDateTimeFormatConverter. Dragging across the plot zooms in; UndoLastZoom and UndoAllZoom
    /// take it back. With AllowZoomYAxis the mouse wheel zooms the value axis.
    /// </summary>
    public partial class GraphView : UserControl
    {
        private const double MarginLeft = 70, MarginRight = 20, MarginTop = 30, MarginBottom = 45;
        private static readonly Brush[] LineBrushes = { Brushes.Blue, Brushes.Red, Brushes.Green, Brushes.DarkOrange, Brushes.Purple, Brushes.Teal };

        private GraphVM _vm;
        private readonly Stack<KeyValuePair<DateTime, DateTime>> _zoomHistory = new Stack<KeyValuePair<DateTime, DateTime>>();
        private Point? _dragStart;
        private Rectangle _dragRect;
        private double? _yMin, _yMax;
        private double _shownMin, _shownMax;
        private bool _renderPosted;

        public GraphView()
        {
            InitializeComponent();
            AllowZoomYAxis = true;
        }

        /// <summary>
        /// When set, the mouse wheel over the graph zooms the value axis.
        /// </summary>
        public bool AllowZoomYAxis { get; set; }

        private Rect PlotArea
        {
            get
            {
                return new Rect(MarginLeft, MarginTop,
                    Math.Max(1, GraphCanvas.ActualWidth - MarginLeft - MarginRight),
                    Math.Max(1, GraphCanvas.ActualHeight - MarginTop - MarginBottom));
            }
        }

        #region VM wiring
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_vm != null)
            {
                _vm.PropertyChanged -= Vm_PropertyChanged;
                _vm.UndoLastZoomEvent -= Vm_UndoLastZoom;
                _vm.UndoAllZoomEvent -= Vm_UndoAllZoom;
                _vm.ACREventBelow -= Vm_ACREventBelow;
            }
            _vm = e.NewValue as GraphVM;
            _zoomHistory.Clear();
            _yMin = _yMax = null;
            if (_vm != null)
            {
                _vm.PropertyChanged += Vm_PropertyChanged;
                _vm.UndoLastZoomEvent += Vm_UndoLastZoom;
                _vm.UndoAllZoomEvent += Vm_UndoAllZoom;
                _vm.ACREventBelow += Vm_ACREventBelow;
            }
            Redraw();
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ZoomStart" || e.PropertyName == "ZoomEnd" || e.PropertyName == "MainGraphTitle")
            {
                OnUIThread(Redraw);
            }
        }

        private void Vm_ACREventBelow(object sender, ACREventArgs e)
        {
            switch (e.EventType)
            {
                case ACREventTypes.SizeChanged:
                    OnUIThread(() => FitTo(e.EventData as FrameworkElement));
                    break;
                case ACREventTypes.UnitsChanged:
                    _yMin = _yMax = null;
                    OnUIThread(Redraw);
                    break;
                case ACREventTypes.TimeChanged:
                case ACREventTypes.HideLegendChanged:
                    OnUIThread(Redraw);
                    break;
            }
        }

        private void OnUIThread(Action action)
        {
            if (Dispatcher.CheckAccess()) action();
            else Dispatcher.Invoke(action);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            FitTo(VisualTreeFunctions.FindVisualParent<ListBox>(this));
            Redraw();
        }

        /// <summary>
        /// Fills the list the graph sits in, less room for its scroll bar and item border.
        /// </summary>
        private void FitTo(FrameworkElement host)
        {
            if (host != null && host.ActualWidth > 60 && host.ActualHeight > 40)
            {
                Width = host.ActualWidth - 40;
                Height = host.ActualHeight - 20;
            }
        }

        private void GraphCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Redraw();
        }
        #endregion

        #region Zoom
        private IEnumerable<GraphChannel> Channels()
        {
            if (_vm == null) yield break;
            foreach (GraphFile gf in _vm.GraphFileObjects)
                foreach (GraphLogger gl in gf.GraphLoggerObjects)
                    foreach (GraphChannel gc in gl.GraphChannelObjects)
                        if (gc.EngAsDoubles != null)
                            yield return gc;
        }

        private DateTime XToTime(double x)
        {
            Rect plot = PlotArea;
            double f = Math.Min(1, Math.Max(0, (x - plot.Left) / plot.Width));
            return _vm.ZoomStart.AddTicks((long)((_vm.ZoomEnd - _vm.ZoomStart).Ticks * f));
        }

        /// <summary>
        /// Sets the window and the reading index and count that a DLF stores with it.
        /// </summary>
        private void SetZoom(DateTime start, DateTime end)
        {
            long pos = 0, count = 0;
            foreach (GraphChannel gc in Channels())
            {
                foreach (KeyValuePair<DateTime, double> kv in gc.EngAsDoubles.ValuesList)
                {
                    if (kv.Key < start) pos++;
                    else if (kv.Key <= end) count++;
                }
                break;
            }
            _vm.ZoomPos = pos;
            _vm.ZoomCount = count;
            _vm.ZoomStart = start;
            _vm.ZoomEnd = end;
        }

        private void Vm_UndoLastZoom(object sender, EventArgs e)
        {
            OnUIThread(() =>
            {
                if (_zoomHistory.Count > 0)
                {
                    KeyValuePair<DateTime, DateTime> previous = _zoomHistory.Pop();
                    SetZoom(previous.Key, previous.Value);
                }
            });
        }

        private void Vm_UndoAllZoom(object sender, EventArgs e)
        {
            OnUIThread(() =>
            {
                DateTime first = DateTime.MaxValue, last = DateTime.MinValue;
                foreach (GraphChannel gc in Channels())
                {
                    var values = gc.EngAsDoubles.ValuesList;
                    if (values.Count == 0) continue;
                    if (values[0].Key < first) first = values[0].Key;
                    if (values[values.Count - 1].Key > last) last = values[values.Count - 1].Key;
                }
                _zoomHistory.Clear();
                _yMin = _yMax = null;
                if (first <= last) SetZoom(first, last);
                Redraw();
            });
        }

        private void GraphCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_vm == null) return;
            Point p = e.GetPosition(GraphCanvas);
            if (!PlotArea.Contains(p)) return;
            _dragStart = p;
            _dragRect = new Rectangle { Stroke = Brushes.Gray, StrokeDashArray = new DoubleCollection { 4, 2 }, Fill = new SolidColorBrush(Color.FromArgb(40, 0, 0, 255)) };
            Canvas.SetLeft(_dragRect, p.X);
            Canvas.SetTop(_dragRect, PlotArea.Top);
            _dragRect.Height = PlotArea.Height;
            GraphCanvas.Children.Add(_dragRect);
            GraphCanvas.CaptureMouse();
            // The ListBox takes the capture back, so the release may land anywhere: the window
            // sees it first wherever it lands.
            Window.GetWindow(this).PreviewMouseLeftButtonUp += GraphCanvas_MouseLeftButtonUp;
        }

        private void GraphCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragStart == null) return;
            Rect plot = PlotArea;
            double x = Math.Min(plot.Right, Math.Max(plot.Left, e.GetPosition(GraphCanvas).X));
            Canvas.SetLeft(_dragRect, Math.Min(x, _dragStart.Value.X));
            _dragRect.Width = Math.Abs(x - _dragStart.Value.X);
        }

        private void GraphCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragStart == null) return;
            ((Window)sender).PreviewMouseLeftButtonUp -= GraphCanvas_MouseLeftButtonUp;
            GraphCanvas.ReleaseMouseCapture();
            double x0 = _dragStart.Value.X, x1 = e.GetPosition(GraphCanvas).X;
            _dragStart = null;
            GraphCanvas.Children.Remove(_dragRect);
            if (Math.Abs(x1 - x0) < 5) return;
            DateTime start = XToTime(Math.Min(x0, x1)), end = XToTime(Math.Max(x0, x1));
            _zoomHistory.Push(new KeyValuePair<DateTime, DateTime>(_vm.ZoomStart, _vm.ZoomEnd));
            SetZoom(start, end);
        }

        private void GraphCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!AllowZoomYAxis || _vm == null || _shownMax <= _shownMin) return;
            Rect plot = PlotArea;
            double f = (plot.Bottom - e.GetPosition(GraphCanvas).Y) / plot.Height;
            double centre = _shownMin + f * (_shownMax - _shownMin);
            double scale = e.Delta > 0 ? 0.8 : 1.25;
            _yMin = centre - (centre - _shownMin) * scale;
            _yMax = centre + (_shownMax - centre) * scale;
            e.Handled = true;
            Redraw();
        }
        #endregion

        #region Drawing
        private void AddText(string text, double x, double y, Brush brush, double size = 11, bool bold = false)
        {
            TextBlock tb = new TextBlock { Text = text, Foreground = brush, FontSize = size, FontWeight = bold ? FontWeights.Bold : FontWeights.Normal };
            Canvas.SetLeft(tb, x);
            Canvas.SetTop(tb, y);
            GraphCanvas.Children.Add(tb);
        }

        private void AddLine(double x1, double y1, double x2, double y2, Brush brush)
        {
            GraphCanvas.Children.Add(new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = brush, StrokeThickness = 1 });
        }

        private void Redraw()
        {
            GraphCanvas.Children.Clear();
            if (_vm == null || GraphCanvas.ActualWidth < 50 || GraphCanvas.ActualHeight < 50) return;

            Rect plot = PlotArea;
            DateTime start = _vm.ZoomStart, end = _vm.ZoomEnd;
            double span = Math.Max(1, (end - start).Ticks);
            TemperatureConverter tc = _vm.MyTempConverter;
            AddText(_vm.MainGraphTitle, MarginLeft, 4, Brushes.Black, 14, true);

            // Gather the thinned readings of each channel in display units.
            List<KeyValuePair<GraphChannel, List<KeyValuePair<DateTime, double>>>> lines = new List<KeyValuePair<GraphChannel, List<KeyValuePair<DateTime, double>>>>();
            double min = double.MaxValue, max = double.MinValue;
            foreach (GraphChannel gc in Channels())
            {
                if (!gc.EngAsDoubles.PopulateView(start, end, (int)plot.Width)) continue;
                List<KeyValuePair<DateTime, double>> points = new List<KeyValuePair<DateTime, double>>();
                foreach (KeyValuePair<DateTime, double> kv in gc.EngAsDoubles.ViewValuesList)
                {
                    double v = tc.Convert(kv.Value);
                    points.Add(new KeyValuePair<DateTime, double>(kv.Key, v));
                    if (double.IsNaN(v)) continue;
                    min = Math.Min(min, v);
                    max = Math.Max(max, v);
                }
                lines.Add(new KeyValuePair<GraphChannel, List<KeyValuePair<DateTime, double>>>(gc, points));
            }
            if (min > max) { min = 0; max = 1; }
            if (max - min < 1e-9) { min -= 1; max += 1; }
            double pad = (max - min) * 0.05;
            _shownMin = _yMin ?? min - pad;
            _shownMax = _yMax ?? max + pad;
            double vspan = _shownMax - _shownMin;

            // Axes, grid and labels.
            Rectangle frame = new Rectangle { Width = plot.Width, Height = plot.Height, Stroke = Brushes.Black, StrokeThickness = 1 };
            Canvas.SetLeft(frame, plot.Left);
            Canvas.SetTop(frame, plot.Top);
            GraphCanvas.Children.Add(frame);
            string format = string.IsNullOrEmpty(tc.NumericalFormat) ? "G4" : tc.NumericalFormat;
            for (int i = 0; i <= 5; i++)
            {
                double y = plot.Bottom - plot.Height * i / 5;
                AddLine(plot.Left, y, plot.Right, y, Brushes.LightGray);
                AddText((_shownMin + vspan * i / 5).ToString(format, CultureInfo.CurrentCulture), 4, y - 8, Brushes.Black);
            }
            AddText(tc.TypeSymbol, 4, MarginTop - 20, Brushes.Black);
            for (int i = 0; i <= 4; i++)
            {
                double x = plot.Left + plot.Width * i / 4;
                AddLine(x, plot.Top, x, plot.Bottom, Brushes.LightGray);
                DateTime t = start.AddTicks((long)(span * i / 4));
                object label = _vm.MyDateTimeFormatConverter.Convert(t, typeof(string), null, CultureInfo.CurrentCulture);
                AddText(label as string ?? t.ToLocalTime().ToString(), Math.Min(x - 40, GraphCanvas.ActualWidth - 140), plot.Bottom + 4 + (i % 2) * 16, Brushes.Black);
            }

            // One polyline per unbroken run: a NaN reading leaves a gap.
            int index = 0;
            foreach (var line in lines)
            {
                Brush brush = LineBrushes[index % LineBrushes.Length];
                List<KeyValuePair<DateTime, double>> pts = line.Value;
                Polyline poly = null;
                for (int i = 0; i < pts.Count; i++)
                {
                    if (double.IsNaN(pts[i].Value)) { poly = null; continue; }
                    if (poly == null)
                    {
                        poly = new Polyline { Stroke = brush, StrokeThickness = 1.5 };
                        GraphCanvas.Children.Add(poly);
                    }
                    double x = plot.Left + plot.Width * (pts[i].Key - start).Ticks / span;
                    double y = plot.Bottom - plot.Height * (pts[i].Value - _shownMin) / vspan;
                    poly.Points.Add(new Point(x, Math.Min(plot.Bottom, Math.Max(plot.Top, y))));
                }
                if (!Properties.Settings.Default.HideLegend)
                {
                    AddLine(plot.Right - 180, plot.Top + 12 + 16 * index, plot.Right - 160, plot.Top + 12 + 16 * index, brush);
                    AddText(line.Key.ChannelTitle, plot.Right - 155, plot.Top + 4 + 16 * index, brush);
                }
                index++;
            }

            if (!_renderPosted && lines.Count > 0)
            {
                _renderPosted = true;
                _vm.OnACREventAbove(new ACREventArgs(ACREventTypes.GraphRendered));
            }
        }
        #endregion
    }
}
