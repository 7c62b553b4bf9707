// STAND-IN for the WPF Toolkit charting assembly (System.Windows.Controls.DataVisualization.Toolkit),
// which no package registry here serves. A plain stand-in for a renderer: it keeps what the app
// sets on charts, series and axes so the app's code runs, and draws nothing. Only the members the
// app calls (LoggerView, NewLoggerView, LineSeriesX).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public enum AxisOrientation { None, X, Y }

    public enum AxisLocation { Auto, Left, Top, Right, Bottom }

    public enum DateTimeIntervalType { Auto, Milliseconds, Seconds, Minutes, Hours, Days, Weeks, Months, Years }

    public abstract class Axis : Control
    {
        public AxisOrientation Orientation { get; set; }
        public AxisLocation Location { get; set; }
        public bool ShowGridLines { get; set; }
        public object Title { get; set; }
        public Style AxisLabelStyle { get; set; }
    }

    /// <summary>
    /// The range a renderer would settle on; nothing is laid out here, so it stays unknown (null).
    /// </summary>
    public class LinearAxis : Axis
    {
        public double? ActualMinimum { get; protected set; }
        public double? ActualMaximum { get; protected set; }
    }

    public class DateTimeAxis : Axis
    {
        public DateTime? Minimum { get; set; }
        public DateTime? Maximum { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public double? Interval { get; set; }
    }

    public class AxisLabel : Control
    {
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register("StringFormat", typeof(string), typeof(AxisLabel));

        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }
    }

    public class DateTimeAxisLabel : AxisLabel { }

    public class DataPoint : Control { }

    public class LineDataPoint : DataPoint { }

    public class LineSeries : Control
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(LineSeries));

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string IndependentValuePath { get; set; }
        public string DependentValuePath { get; set; }
        public bool IsSelectionEnabled { get; set; }
        public Axis DependentRangeAxis { get; set; }
        public Axis IndependentAxis { get; set; }
        public IEnumerable ItemsSource { get; set; }
        public Style DataPointStyle { get; set; }

        /// <summary>
        /// The point object made for each item when the series is drawn.
        /// </summary>
        protected virtual DataPoint CreateDataPoint()
        {
            return new LineDataPoint();
        }
    }

    public class Chart : Control
    {
        public Collection<LineSeries> Series { get; } = new Collection<LineSeries>();

        public Style LegendStyle { get; set; }

        /// <summary>
        /// The axes in use: those of the chart's series.
        /// </summary>
        public IList<Axis> ActualAxes
        {
            get
            {
                List<Axis> axes = new List<Axis>();
                foreach (LineSeries s in Series)
                {
                    if (s.IndependentAxis != null && !axes.Contains(s.IndependentAxis)) axes.Add(s.IndependentAxis);
                    if (s.DependentRangeAxis != null && !axes.Contains(s.DependentRangeAxis)) axes.Add(s.DependentRangeAxis);
                }
                return axes;
            }
        }
    }
}
