/*
 * A WPF user control that draws a live line chart of readings held by its LoggerVM data context,
 * and passes its own error and diagnostic messages to that view model through a weak event
 * subscription. On the first Loaded event it subscribes to the view model's PropertyChanged, wires
 * ACREventAbove to the view model's listener, and builds a LineSeries over
 * RealtimeReadingsCollection. When the view model reports a first or new reading, the date-time X
 * axis is re-ranged on the UI dispatcher and its tick interval is recalculated from the new span.
 * Button handlers switch tabs, call view model logger commands, and show or hide the button bar's
 * children on hover.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace ACR.JR2K
{
	/// <summary>
	/// Interaction logic for LoggerView.xaml
	/// </summary>
	public partial class LoggerView : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Guards UserControl_Loaded so the subscriptions and the chart series are created only
		/// once, because Loaded can fire again each time the control re-enters the visual tree.
		/// </summary>
		private bool zz_IsLoaded = false;

		public LoggerView() : base()
		{
			InitializeComponent();
		}

		
		public event EventHandler<ACREventArgs> ACREventAbove;
		private void OnACREventAbove(ACREventArgs e)
		{
			if (ACREventAbove != null)
				ACREventAbove(this, e);
		}
		private void PostACRMsg(ACREventTypes msgType, object msg)
		{

			ACREventArgs e = new ACREventArgs();
			e.EventData = msg;
			e.EventType = msgType;
			OnACREventAbove(e);
		}
		public void ErrMsg(string hdr, string msg)
		{
			// Messages travel as a two-element string array: the source header prefixed with
			// "LoggerView." and the text prefixed with "ERROR:".
			PostACRMsg(ACREventTypes.ErrorMsg, new string[] { "LoggerView." + hdr, "ERROR:" + msg });
		}
		public void ErrMsg(string hdr, Exception ex)
		{
			// Same shape as the string overload, with the exception message followed by the
			// location text from ACREventArgs.getErrLine.
			PostACRMsg(ACREventTypes.ErrorMsg, new string[] { "LoggerView." + hdr, "ERROR:" + ex.Message + " at:" + ACREventArgs.getErrLine(ex) });
		}
		public void DebugMsg(string hdr, string msg)
		{
			PostACRMsg(ACREventTypes.DiagnosticMsg, new string[] { "LoggerView." + hdr, msg });
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// DataContext must already be a LoggerVM by now, or the casts below throw.
			if ((zz_IsLoaded == false))
			{
				((LoggerVM)DataContext).PropertyChanged += NewVM_PropertyChanged;
				// The event is named by string, so it must match the ACREventAbove declaration;
				// through the weak manager this subscription does not keep the view model alive.
				WeakEventManager<LoggerView, ACREventArgs>.AddHandler(this, "ACREventAbove", ((LoggerVM)DataContext).ACREventListenerBelow);
				// Must run after DataContext is set, since the series reads its axis settings and
				// items from the view model.
				CreateLineSeries();
				zz_IsLoaded = true;
			}
		}


		private void AddIlluminatuses(PropertyInfo[] aa_Properties)
		{
			foreach (PropertyInfo p in from p in aa_Properties
									   orderby p.Name
									   select p)
			{
				AddIlluminatusTry(p);
			}
			IlluminatusExpander.Visibility = Visibility.Visible;
		}
		private void AddIlluminatusTry(PropertyInfo aa_Property)
		{
			try
			{
				//Add display property's name
				IlluminatusPanel.Children.Add(new TextBlock(new Run(aa_Property.Name)));
				//Add display property's value
				Label lb_Value = new Label();
				// The binding has no explicit source, so the property name resolves against the
				// inherited DataContext.
				lb_Value.SetBinding(ContentControl.ContentProperty, new Binding(aa_Property.Name));
				IlluminatusPanel.Children.Add(lb_Value);
			}
			catch (Exception ex)
			{
				ErrMsg("AddIlluminatusTry", ex);
			}
		}

		private void NewVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if ((e.PropertyName == "FirstRTReading") || (e.PropertyName == "NewReadingAdded"))
			{
				//First reading added to the list or reading added
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					// Relies on Series[0] being the LineSeries added by CreateLineSeries, with a
					// DateTimeAxis as its independent axis.
					DateTimeAxis dta = ((DateTimeAxis)((LineSeries)RTGraph.Series[0]).IndependentAxis);
					UpdateXAxis(dta);
				}), new object[] { });
			}
		}

		private void CreateLineSeries()
		{
			try
			{
				LineSeries ls = new LineSeries();
				var vm = (LoggerVM)this.DataContext;

				// Items are read as Key/Value pairs; UpdateXAxis treats Key as the DateTime of
				// each reading.
				ls.IndependentValuePath = "Key";
				ls.DependentValuePath = "Value";
				
				//Don't do anything with the title, except steal it from the VM
				//Set Binding for Input to the series' Title
				Binding BindingChannelTitle = new Binding("ChannelTitle");
				BindingChannelTitle.Mode = BindingMode.TwoWay;
				ls.SetBinding(LineSeries.TitleProperty, BindingChannelTitle);
				ls.IsSelectionEnabled = true;

				//Change Y Axis
				LinearAxis axis = new LinearAxis();
				axis.Orientation = AxisOrientation.Y;
				axis.Title = "°C";
				axis.ShowGridLines = true;
				ls.DependentRangeAxis = axis;

				//Change X axis
				int totalSec = (int)((vm.RTPointsToShow - 1) * vm.RTSecondsBetweenCalls);
				DateTimeAxis dta = new DateTimeAxis();
				dta.Orientation = AxisOrientation.X;
				dta.Minimum = DateTime.Now;
				dta.Maximum = DateTime.Now.AddSeconds(totalSec);
				dta.IntervalType = DateTimeIntervalType.Seconds;
				dta.Interval = 10;
				dta.Location = AxisLocation.Bottom;
				// Replaces the Interval and IntervalType set above; for the 120-second example the
				// seconds branch gives an interval of 120 / 5 = 24.
				RecalcXAxisLabels(dta);
				ls.IndependentAxis = dta;


				//Style the LineSeries DataPoints:
				//Use x=0 y=0 to hide DataPoints
				Style ds = new Style(typeof(LineDataPoint));
				// Zero opacity and a null template keep the data points invisible, so only the
				// line is drawn.
				ds.Setters.Add(new Setter(UIElement.OpacityProperty, 0d));
				ds.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Colors.Red)));
				ds.Setters.Add(new Setter(Control.BorderBrushProperty, new SolidColorBrush(Colors.White)));
				ds.Setters.Add(new Setter(Control.BorderThicknessProperty, new System.Windows.Thickness(0.1d)));
				ds.Setters.Add(new Setter(Control.TemplateProperty, null));
				ls.DataPointStyle = ds;


				ls.ItemsSource = ((LoggerVM)this.DataContext).RealtimeReadingsCollection;

				//Add LineSeries to Chart1
				RTGraph.Series.Add(ls);

			}
			catch (Exception ex)
			{
				ErrMsg("CreateLineSeries", ex);
			}
		}
		private void UpdateXAxis(DateTimeAxis dta)
		{
			try
			{
				var vm = (LoggerVM)DataContext;
				// The left edge stays pinned to the first reading; only the right edge moves.
				dta.Minimum = vm.FirstRTReading;
				int count = vm.RealtimeReadingsCollection.Count;
				DateTime last = vm.FirstRTReading;
				if (count > 0)
				{
					last = vm.RealtimeReadingsCollection[count - 1].Key;
					// Once the window holds RTPointsToShow readings it ends exactly at the last
					// one; before that it only widens when a reading passes the current maximum.
					if (count >= vm.RTPointsToShow)
					{
						//we have enough points. Set the scale according to the readings
						dta.Maximum = last;
					}
					else if (last > dta.Maximum)
					{
						//A new maximum was reached
						dta.Maximum = last;
					}
					else if (count > 1)
					{
						TimeSpan ts = (TimeSpan)(last - dta.Minimum);
						ts = new TimeSpan(ts.Ticks / (vm.RTPointsToShow - 1));
					}
				}
				else
				{
					// With no readings the window is (RTPointsToShow - 1) whole-second steps after
					// FirstRTReading, matching the width CreateLineSeries started with.
					dta.Maximum = vm.FirstRTReading.AddTicks(((vm.RTPointsToShow - 1) * new TimeSpan(0, 0, (int)vm.RTSecondsBetweenCalls).Ticks));
				}
				RecalcXAxisLabels(dta);
			}
			catch (Exception ex)
			{
				ErrMsg("UpdateXAxis", ex);
			}
		}

		private void RecalcXAxisLabels(DateTimeAxis axis)
		{
			try
			{
				// Both bounds must already be set; an unset bound fails the cast and is reported
				// through ErrMsg.
				DateTime firstDate = (DateTime)axis.Minimum;
				DateTime lastDate = (DateTime)axis.Maximum;
				TimeSpan ts = lastDate.Subtract(firstDate);
				DateTimeIntervalType dits = DateTimeIntervalType.Years;
				double interval = 1;

			
				// A span of 1500 days or more keeps the default interval of one year.
				if (ts.TotalDays < 1500)
				{
					if (ts.TotalDays > 150)
					{
						//Bi-monthly
						dits = DateTimeIntervalType.Months;
						// Each branch divides the span by its own threshold, so a span just over
						// the threshold gets an interval of 1; for example 400 days gives
						// trunc(400 / 150) = 2 months.
						interval = Math.Truncate(ts.TotalDays / 150);
					}
					else if (ts.TotalDays > 35)
					{
						//Weekly
						dits = DateTimeIntervalType.Weeks;
						interval = Math.Truncate(ts.TotalDays / 35);
					}
					else if (ts.TotalDays > 5)
					{
						//Daily
						dits = DateTimeIntervalType.Days;
						interval = Math.Truncate(ts.TotalDays / 5);
					}
					else if (ts.TotalHours > 5)
					{
						//Hourly
						dits = DateTimeIntervalType.Hours;
						interval = Math.Truncate(ts.TotalHours / 5);
					}
					else if (ts.TotalMinutes > 5)
					{
						//Minutes
						dits = DateTimeIntervalType.Minutes;
						// For example a 30-minute span is not over 5 hours, so it lands here with
						// trunc(30 / 5) = 6 minutes.
						interval = Math.Truncate(ts.TotalMinutes / 5);
					}
					else if (ts.TotalSeconds > 5)
					{
						//Seconds
						dits = DateTimeIntervalType.Seconds;
						interval = Math.Truncate(ts.TotalSeconds / 5);
					}
					else
					{
						//Milliseconds
						dits = DateTimeIntervalType.Milliseconds;
						interval = Math.Truncate(ts.TotalMilliseconds / 5d);
					}
				}
				axis.Interval = interval;
				axis.IntervalType = dits;
			}
			catch (Exception ex)
			{
				ErrMsg("RecalcXAxisLabel", ex);
			}

		}

		private void DatePicker_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			DateTime? dt = (sender as DatePicker).SelectedDate;
		}

		private void SendClearLogger_Click(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as LoggerVM;
			// The as-cast yields null if DataContext is not a LoggerVM, and the call then throws.
			vm.SendClearLogger();
		}

		private void SendBackupLogger_Click(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as LoggerVM;
			vm.SendBackupLogger();
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		private void btnRealtime_Click(object sender, RoutedEventArgs e)
		{
			LoggerViewTab.SelectedIndex = 1;
		}

		private void btnSettings_Click(object sender, RoutedEventArgs e)
		{
			LoggerViewTab.SelectedIndex = 0;
		}

		/// <summary>
		/// Leaving the bar straight from a button does not change the bar's IsMouseDirectlyOver, so
		/// the buttons are hidden from here as well.
		/// </summary>
		private void ButtonBar_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// The handler ignores its event arguments, so a default instance is passed.
			ButtonBar_IsMouseDirectlyOverChanged(sender, new DependencyPropertyChangedEventArgs());
		}

		private void ButtonBar_IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// IsMouseOver stays true while the pointer is over any child, so hovering a button
			// keeps every button visible.
			if (ButtonBar.IsMouseOver)
			{
				foreach (var btn in ButtonBar.Children) {
					((UIElement)btn).Visibility = Visibility.Visible;
				}
			}
			else
			{
				foreach (var btn in ButtonBar.Children)
				{
					((UIElement)btn).Visibility = Visibility.Hidden;
				}
			}
		}
	}

}
