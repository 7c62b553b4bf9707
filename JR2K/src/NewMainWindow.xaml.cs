/*
 * Hosts the application's main window. It sets a MainVM as the DataContext, hooks raw Windows
 * messages so device changes trigger logger detection and WM_COPYDATA can open a relayed file, and
 * loads .trj and .dlf files into GraphVM objects shown in the graph lists. A 50 ms
 * DispatcherTimer, started after the first render, polls for loggers, makes the one-time automatic
 * tab switches, and keeps tab buttons, button bars and button states in step with the lists.
 * Events come up from view models into Handler_ACREvent and go down to open graphs through
 * PostACRMsg and MainVM's ACREventBelow. Every message passes through WriteToMessages, which
 * appends it to a dated log file in the documents folder and shows status and error lines (and, in
 * verbose mode, diagnostics) in a message pane. Command-line arguments are also written to .jrfw
 * files in that folder, and a file watcher on the folder feeds such files back through the same
 * argument checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ACR.JR2K
{
	public partial class NewMainWindow : Window
	{
		/// <summary>
		/// Each flag lets its automatic tab switch in MainTimer_Tick happen at most once. The
		/// splash screen, the skip-splash command-line path and FileOpenedFocus set them, so the
		/// timer does not override a tab that startup or the user already chose.
		/// </summary>
		bool zz_HaveOneTimeAutoSwitchedToGraph = false;
		bool zz_HaveOneTimeAutoSwitchedToLogger = false;
		/// <summary>
		/// Window_Loaded replaces this with a fresh timer, and Window_ContentRendered starts it, so
		/// ticks begin only after the window first renders; OnClosed stops it.
		/// </summary>
		DispatcherTimer zz_MainTimer = new DispatcherTimer();
		/// <summary>
		/// Both converters are the shared instances from the window resources. The constructor and
		/// the options dialog change them in place, and they are handed to MainVM and to every
		/// GraphVM, so one change reaches all displays that use them.
		/// </summary>
		TemperatureConverter _mainTempConverter = null;
		DateTimeFormatConverter _mainDateTimeFormatConverter = null;
		/// <summary>
		/// Icons placed in front of message lines in WriteToMessages: info for status, warning for
		/// diagnostic, unlogged and warning messages, and error for errors.
		/// </summary>
		BitmapImage _bmiWarning = new BitmapImage(new Uri("pack://application:,,,/Resources/imgWarning_36x36.png"));
		BitmapImage _bmiError = new BitmapImage(new Uri("pack://application:,,,/Resources/imgError_36x36.png"));
		BitmapImage _bmiOK = new BitmapImage(new Uri("pack://application:,,,/Resources/imgConfirmed_36x36.png"));
		BitmapImage _bmiInfo = new BitmapImage(new Uri("pack://application:,,,/Resources/imgInfo_36x36.png"));
		/// <summary>
		/// Log files are named prefix + "(yyyy-MM-dd-HH-mm-ss).txt", and DeleteOldLogFiles depends
		/// on exactly that shape to parse the time stamp back out.
		/// </summary>
		string _logFilePrefix = "TRJLog";
		/// <summary>
		/// Stays empty until the first message is written; AppendToCurrentLogFile then fixes one
		/// file name for the rest of the session.
		/// </summary>
		string _currentLogFile = "";
		// dedicated to device detection
		internal const uint WM_DEVICECHANGE = 0x0219;
		/// <summary>
		/// These are the standard wParam codes of WM_DEVICECHANGE. WndProc treats all four alike
		/// and simply re-runs logger detection.
		/// </summary>
		internal const uint DBT_DEVICEARRIVAL = 0x8000;
		internal const uint DBT_DEVICEREMOVEPENDING = 0x8003; // not too worry about this. Seems to happen regardless if inserted successfully or not
		internal const uint DBT_DEVICEREMOVECOMPLETE = 0x8004;
		internal const uint DBT_CONFIGCHANGED = 0x0018;// usually occurs for multiple consecutive arrival and remove
		// End
		bool zz_IsLoaded = false;
		// new more useful command line options
		private bool zz_IsCommandLineSkipSplash = false;
		/// <summary>
		/// Set by PrepFileWatchers, which routes the watcher's change notifications for the
		/// documents folder to OnFileChanged.
		/// </summary>
		private CommandLineFileWatcher zz_CommandLineFileWatcher = null;
		private bool zz_IsVerboseMode = false;
		// End new
		int _lastValidGraphIndex = 0;
		/// <summary>
		/// Lets Handler_ACREvent ignore the first GraphRendered event and toggle the status row
		/// only on later ones.
		/// </summary>
		bool _firstGraph = true;
		/// <summary>
		/// Same idea for the logger list. -1 means no logger has been selected yet, and every use
		/// clamps it to 0..Count-1 before indexing.
		/// </summary>
		int _lastValidLoggerIndex = -1;

		/// <summary>
		/// Loads the persisted settings into the shared converters before the view model exists, so
		/// the first bindings already use the saved unit and formats.
		/// </summary>
		public NewMainWindow()
		{
			InitializeComponent();
			// This is reset on every start. The /showCalWiz switch or the options dialog can turn
			// it on again.
			ACR.JR2K.Properties.Settings.Default.ShowCalibrationWizard = false; // no longer binds
			this._mainTempConverter = (TemperatureConverter)FindResource("MainTempConverter");
			this._mainTempConverter.OutputType = Properties.Settings.Default.TempOutputUnit;
			string formatStr = "";
			// A DecimalPlaces value of -1 leaves the format empty. A value of 2, for example,
			// gives the standard numeric format "F2", meaning two decimals.
			if (Properties.Settings.Default.DecimalPlaces > -1) {
				formatStr = "F" + Properties.Settings.Default.DecimalPlaces.ToString();
			}
			this._mainTempConverter.NumericalFormat = formatStr;
			this._mainDateTimeFormatConverter = (DateTimeFormatConverter)FindResource("MainDateTimeConverter");
			this._mainDateTimeFormatConverter.OutputFormat = Properties.Settings.Default.DateTimeFormat;
			this._mainDateTimeFormatConverter.Is24Hour = Properties.Settings.Default.Is24HourMode;
			MainVM aVM = new MainVM();
			// Events the view model raises upward land in Handler_ACREvent, which opens files,
			// updates logger state or writes messages.
			aVM.ACREventAbove += Handler_ACREvent;
			this.DataContext = aVM;
			// Runs on every start and removes log files older than the default 7 days.
			this.DeleteOldLogFiles();
		}
		#region Device recognition
		// Fluff for recocgnizing device changes. This too is difficult to implement for the beginner
		// http://stackoverflow.com/questions/621330/c-sharp-handle-usb-device-connected-message
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// The window handle exists only from this point, so the hook that receives raw Windows
			// messages is installed here and not in the constructor.
			HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
			source.AddHook(WndProc);
		}


		/// <summary>
		/// Returns IntPtr.Zero and never sets handled, so every message still goes on to normal WPF
		/// processing after this hook has seen it.
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == WM_DEVICECHANGE) {
				// Arrival, pending removal, completed removal and configuration change all trigger
				// a fresh scan, so plugging or unplugging a logger updates the logger list.
				switch ((int)wParam) {
					case (int)DBT_DEVICEARRIVAL:
					case (int)DBT_DEVICEREMOVEPENDING:
					case (int)DBT_DEVICEREMOVECOMPLETE:
					case (int)DBT_CONFIGCHANGED:
						MainVM aVM = this.DataContext as MainVM;
						aVM.DetectLoggers();
						break;
				}
			}
			// Another process can send a file path with WM_COPYDATA. Only messages whose dwData
			// equals 58 are treated as a path to open; the window is then brought to the front.
			if (msg == Win.WM_COPYDATA) {
				try {
					Win.COPYDATASTRUCT cds = (Win.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(Win.COPYDATASTRUCT));
					if ((int)cds.dwData == 58) {
						string aFileName = cds.lpData;
						this.OpenFile(aFileName);
						this.Activate();
					}
				} catch (Exception ex) {
					this.ErrMsg("WndProc", ex);
				}
			}
			return IntPtr.Zero;
		}
		#endregion

		#region Log file stuff
		/// <summary>
		/// Every message reaches this method through WriteToMessages. A failure is shown in a
		/// message box rather than through ErrMsg, because ErrMsg would call back into this method.
		/// </summary>
		private void AppendToCurrentLogFile(string s)
		{
			try {
				// The first call fixes the file name from the current local time, e.g.
				// TRJLog(2014-10-14-13-51-36).txt in the documents folder. Later calls append to
				// that same file.
				if (_currentLogFile == "") {
					DateTime DT = System.DateTime.Now;
					string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
					if (path[path.Length - 1] != '\\') {
						path += "\\";
					}
					_currentLogFile = path + _logFilePrefix + "(" + DT.ToString("yyyy-MM-dd-HH-mm-ss") + ").txt";
				}
				// The file is opened and closed for each line, so each message reaches disk as
				// soon as it is written and no handle stays open between messages.
				using (StreamWriter log = File.AppendText(_currentLogFile)) {
					log.WriteLine(s);
				}
			} catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Deletes log files whose time stamp, parsed from the file name, is more than days2Delete
		/// days before now. A name that does not parse is reported through ErrMsg, that file is
		/// left in place, and the loop goes on with the next file.
		/// </summary>
		private void DeleteOldLogFiles(int days2Delete = 7)
		{
			try {
				var myDocs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				string[] fn = Directory.GetFiles(myDocs, _logFilePrefix + "*.txt");
				DateTime dueDate = (System.DateTime.Now).AddDays(-days2Delete);
				for (int i = 0; i < fn.Length; i++) {
					try {
						// Cuts out the text between the prefix and the last dot, e.g.
						// "(2014-10-14-13-51-36)". The substrings below read its fixed character
						// positions.
						int index = fn[i].IndexOf(_logFilePrefix) + _logFilePrefix.Length;
						int length = fn[i].LastIndexOf('.') - index;
						string s = fn[i].Substring(index, length);
						// (2014-10-14-13-51-36).txt
						// 0123456789012345678901234
						string year = s.Substring(1, 4);
						string mon = s.Substring(6, 2);
						string day = s.Substring(9, 2);
						string hr = s.Substring(12, 2);
						string min = s.Substring(15, 2);
						string sec = s.Substring(18, 2);
						System.DateTime d = new System.DateTime(int.Parse(year), int.Parse(mon), int.Parse(day),
									int.Parse(hr), int.Parse(min), int.Parse(sec));
						// With the default of 7 days, a file stamped 8 days ago is deleted and one
						// stamped 6 days ago is kept.
						if (d < dueDate) {
							File.Delete(fn[i]);
						}
					} catch (Exception ex) {
						this.ErrMsg("DeleteOldLogFiles", ex.Message + " while trying to parse " + fn[i] + " at:" + ACREventArgs.getErrLine(ex));
					}
				}

			} catch (Exception ex) {
				this.ErrMsg("DeleteOldLogFiles", ex);
			}
		}
		#endregion

		#region OnLoaded
		/// <summary>
		/// The zz_IsLoaded flag keeps this setup to a single run, even if Loaded is raised again.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (!this.zz_IsLoaded) {
				MainVM aMainVM = this.DataContext as MainVM;
				// Without /verbose, the status area in row 4, its splitter and the status bar are
				// collapsed. OpenTRJFile and the GraphRendered event later resize that row.
				if (!this.zz_IsVerboseMode) {
					this.MainGrid.RowDefinitions[4].Height = new GridLength(0.0);
					this.gridSplitter.Visibility = Visibility.Collapsed;
					this.StatusBar.Visibility = Visibility.Collapsed;
				}
				aMainVM.UseAbsoluteStartTime = true;
				aMainVM.MainTempConverter = this._mainTempConverter;
				aMainVM.MainDateTimeConverter = this._mainDateTimeFormatConverter;
				// The title shows the file version of the running assembly.
				TitleBlock.Text = "TrendReader JR " + System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
				this.DebugMsg("Window_Loaded", "Location:" + Assembly.GetExecutingAssembly().Location);
				Title = this.TitleBlock.Text;
				this.zz_MainTimer = new DispatcherTimer();
				this.zz_MainTimer.Tick += new EventHandler(MainTimer_Tick);
				// With a 50 ms interval, MainTimer_Tick runs about 20 times per second once
				// Window_ContentRendered starts the timer.
				this.zz_MainTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
				// A file opened from the command line skips the splash screen and goes straight to
				// the graph tab. Both auto-switch flags are set, so the timer leaves that tab
				// alone.
				if (zz_IsCommandLineSkipSplash == true) {
					this.zz_HaveOneTimeAutoSwitchedToLogger = true;
					this.zz_HaveOneTimeAutoSwitchedToGraph = true;
					MainTab.SelectedIndex = (int)EMainWindowTabs.e_GraphTab;
				} else if (Properties.Settings.Default.ShowSplash) {
					TRJRSplash aScreen = new TRJRSplash();
					aScreen.Owner = this;
					aScreen.ACREvent += Handler_ACREvent;
					aScreen.DataContext = aMainVM;
					bool? rslt = aScreen.ShowDialog();
					// Only a successful splash fixes the tab choice; after a cancelled one the
					// timer is still free to switch tabs automatically.
					if (rslt.HasValue && rslt.Value == true) { // Splash screen success
						this.zz_HaveOneTimeAutoSwitchedToLogger = true;
						this.zz_HaveOneTimeAutoSwitchedToGraph = true;
						this.HandleSplashResult(aScreen);
					}
					// The checkbox is read whether or not the splash succeeded, so unticking it
					// always turns the splash off for later starts.
					if (aScreen.chkShowSplash.IsChecked == false) {
						Properties.Settings.Default.ShowSplash = false;
					}
				}
				this.zz_IsLoaded = true;
			}
		}
		#endregion
		#region Splash Screen Response
		/// <summary>
		/// Acts on the splash screen's Result code. A value other than the three handled cases
		/// changes nothing.
		/// </summary>
		private void HandleSplashResult(TRJRSplash splash)
		{
			try {
				MainVM aVM = this.DataContext as MainVM;
				switch (splash.Result) {
					case (int)TRJRResults.SelectedANewLogger:
						this.MainTab.SelectedIndex = (int)EMainWindowTabs.e_LoggerTab;
						aVM.SelectedLoggerViewModel = splash.SelectedLogger;
						break;
					case (int)TRJRResults.DisplayAGraph:
						this.MainTab.SelectedIndex = (int)EMainWindowTabs.e_GraphTab;
						// Opens the file dialog at once. The RoutedEventArgs passed is null, which
						// the handler does not use.
						this.btnLoadFile_Click(this, null);
						break;
					case (int)TRJRResults.DownLoadFromNewLogger:
						this.MainTab.SelectedIndex = (int)EMainWindowTabs.e_LoggerTab;
						aVM.SelectedLoggerViewModel = splash.SelectedLogger;
						// Setting SelectedItem first makes the selection handler record
						// _lastValidLoggerIndex, and btnDownload_Click uses that index to pick the
						// logger to download from.
						this.LoggerViewModelsListBox.SelectedItem = splash.SelectedLogger;
						this.btnDownload_Click(this, null);
						break;
				}
			} catch (Exception ex) {
				this.ErrMsg("HandleSplashResult", ex);
			}
		}
		#endregion

		#region Other window events
		/// <summary>
		/// Runs after the first render. If nothing has chosen a tab yet, the graph tab is shown
		/// first, and the timer can later move to the logger tab once a logger is detected.
		/// </summary>
		private void Window_ContentRendered(object sender, EventArgs e)
		{ // needed if long startup is expected
			if (!zz_HaveOneTimeAutoSwitchedToGraph) {
				MainTab.SelectedIndex = (int)EMainWindowTabs.e_GraphTab;
			}
			// Stale command-line files are removed before this instance writes its own arguments,
			// and only then does the timer start.
			CommandLineFileWatcher.DeleteCommandLineFiles();
			WriteCommandLineArgs();
			this.zz_MainTimer.Start();
		}

		/// <summary>
		/// Polls for loggers, makes the one-time automatic tab switches, and brings the tab
		/// buttons, button bars and button states into line with the current lists, every 50 ms.
		/// </summary>
		private void MainTimer_Tick(object sender, EventArgs e)
		{
			if (this.DataContext != null) {
				MainVM aMainVM = this.DataContext as MainVM;
				aMainVM.AutoDetectLoggers();
				// Switches to the graph tab once, when no logger is found and another tab is
				// showing.
				if (!zz_HaveOneTimeAutoSwitchedToGraph) { // if no loggers, switch to graph view
					if (aMainVM.LoggerViewModels.Count < 1 && MainTab.SelectedIndex != (int)EMainWindowTabs.e_GraphTab) {
						zz_HaveOneTimeAutoSwitchedToGraph = true;
						MainTab.SelectedIndex = (int)EMainWindowTabs.e_GraphTab;
					}
				}
				// Switches to the logger tab once, the first time a logger is present.
				if (!zz_HaveOneTimeAutoSwitchedToLogger) { // if there are any loggers, switch to logger view
					if (aMainVM.LoggerViewModels.Count > 0 && MainTab.SelectedIndex != (int)EMainWindowTabs.e_LoggerTab) {
						zz_HaveOneTimeAutoSwitchedToLogger = true;
						MainTab.SelectedIndex = (int)EMainWindowTabs.e_LoggerTab;
					}
				}
				if (MainTab.SelectedIndex == (int)EMainWindowTabs.e_LoggerTab) { // this accounts for use of the hardware detection dialog
					btnGraphView.IsChecked = false;
					btnLoggerView.IsChecked = true;
					this.GraphButtonBar.Visibility = Visibility.Collapsed; // may have collapsed gr
					this.LoggerButtonBar.Visibility = Visibility.Visible;
					if (this.LoggerViewModelsListBox.HasItems) {
						btnSaveSettings.IsEnabled = true;
						btnEnableDisableSettings.IsEnabled = true;
						// Keeps the last valid selection when the list has none, then clamps it
						// into range. With 2 loggers and a stored index of 3, for example, the
						// index becomes 1.
						int index = LoggerViewModelsListBox.SelectedIndex;
						if (index > -1) {
							this._lastValidLoggerIndex = index;
						}
						index = this._lastValidLoggerIndex;
						if (index < 0) {
							index = 0;
						}
						if (index >= this.LoggerViewModelsListBox.Items.Count) {
							index = this.LoggerViewModelsListBox.Items.Count - 1;
						}
						this._lastValidLoggerIndex = index;
						LoggerVM lvm = (LoggerVM)this.LoggerViewModelsListBox.Items[index];
						// Download is offered only when the logger reports more than two readings:
						// 3 readings enable the button, while 2 disable it, and
						// btnDownload_IsEnabledChanged then hides it.
						btnDownload.IsEnabled = lvm.NumberOfFileReadingsTaken > 2;
						this.UpdateEnableDisableSettingsButton(lvm);
					} else {
						btnSaveSettings.IsEnabled = false;
						btnDownload.IsEnabled = false; // may have happened when logger disconnected
						btnEnableDisableSettings.IsEnabled = false;
					}
				} else { // 1
					btnGraphView.IsChecked = true;
					btnLoggerView.IsChecked = false;
					this.GraphButtonBar.Visibility = Visibility.Visible;
					this.LoggerButtonBar.Visibility = Visibility.Collapsed; // may have collapsed gr
				}
				// The load button appears only while no graph is open. With graphs open, the
				// unzoom buttons follow the IsZoomed state of the graph at the clamped
				// _lastValidGraphIndex.
				if (this.GraphViewModelsListBox.Items.Count > 0) { // hide ot graph view
					btnLoadFile.Visibility = Visibility.Collapsed;
					if (this.GraphViewModelsListBox.Visibility != Visibility.Visible) {
						this.GraphViewModelsListBox.Visibility = Visibility.Visible;
					}
					int index = this._lastValidGraphIndex;
					if (index < 0) {
						index = 0;
					}
					if (index >= this.GraphViewModelsListBox.Items.Count) {
						index = this.GraphViewModelsListBox.Items.Count - 1;
					}
					GraphVM agvm = this.GraphViewModelsListBox.Items[index] as GraphVM;
					btnUnzoom.Visibility = agvm.IsZoomed ? Visibility.Visible : Visibility.Collapsed;
					btnAllUnzoom.Visibility = agvm.IsZoomed ? Visibility.Visible : Visibility.Collapsed;
				} else { // if !graphlistbox.count
					btnLoadFile.Visibility = Visibility.Visible;
					this.GraphViewModelsListBox.Visibility = Visibility.Collapsed;
					this.btnAllUnzoom.Visibility = Visibility.Collapsed;
					this.btnUnzoom.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Closes the view model's message windows and stops the polling timer before the base
		/// close handling runs.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			if (this.DataContext != null) {
				MainVM aMainVM = this.DataContext as MainVM;
				aMainVM.MessageWindows.Close();
			}
			this.zz_MainTimer.Stop();
			base.OnClosed(e);
		}
		#endregion
		#region Simulated TitleBar

		private void WindowBarCloseButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void WindowBarMaxButton_Click(object sender, RoutedEventArgs e)
		{
			AdjustWindowSize();
		}

		private void WindowBarMinButton_Click(object sender, RoutedEventArgs e)
		{
			WindowState = System.Windows.WindowState.Minimized;
		}

		private void HelpButton_Click(object sender, RoutedEventArgs e)
		{
			// Opens the product help page through the shell, so the system's default handler for
			// the address is used.
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("www.vendor.example/product/JR-2000") { UseShellExecute = true });
		}

		/// <summary>
		/// A left double click toggles maximize, and a single left press starts dragging the
		/// application's main window.
		/// </summary>
		private void TitleBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left) {
				if (e.ClickCount == 2) {
					AdjustWindowSize();
				} else {
					Application.Current.MainWindow.DragMove();
				}
			}
		}

 
		/// <summary>
		/// Toggles between the maximized and the normal window state
		/// </summary>
		private void AdjustWindowSize()
		{
			// Unlike MaxMainWindow_Executed, this also maximizes a window that is currently
			// minimized.
			if (this.WindowState == System.Windows.WindowState.Maximized) {
				this.WindowState = System.Windows.WindowState.Normal;
			} else {
				this.WindowState = System.Windows.WindowState.Maximized;
			}
		}
		#endregion

		private void LoggerView_Click(object sender, RoutedEventArgs e)
		{
			this.MainTab.SelectedIndex = (int)EMainWindowTabs.e_LoggerTab;
		}
		private void GraphView_Click(object sender, RoutedEventArgs e)
		{
			this.MainTab.SelectedIndex = (int)EMainWindowTabs.e_GraphTab;
		}
		#region Core Command implementation
		/// <summary>
		/// Toggles MainWindow maximize/restore state
		/// </summary>
		private void MaxMainWindow_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void MaxMainWindow_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// A minimized window is left unchanged; only Normal and Maximized are toggled.
			if (this.WindowState == System.Windows.WindowState.Maximized) {
				this.WindowState = System.Windows.WindowState.Normal;
			} else if (WindowState == System.Windows.WindowState.Normal) {
				this.WindowState = WindowState.Maximized;
			}
		}
		/// <summary>
		/// Minimizes mainwindow 
		/// </summary>

		private void MinMainWindow_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void MinMainWindow_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			WindowState = System.Windows.WindowState.Minimized;
		}
		/// <summary>
		/// Close mainwindow
		/// </summary>
		private void CloseMainWindow_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void CloseMainWindow_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.Close();
		}

		private void OpenCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void OpenCommand_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			DoOpenCommand();
		}

		/// <summary>
		/// Starts in the last folder a file was opened from, or in the documents folder when none
		/// is stored, and remembers the chosen file's folder for next time.
		/// </summary>
		private void DoOpenCommand()
		{
			try {
				string initialDir = Properties.Settings.Default.LastOpenFileDirectory;
				if (initialDir == "") {
					initialDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				}
				Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
				dlg.InitialDirectory = initialDir;
				dlg.DefaultExt = ".dlf"; // Default file extension
				// The dialog lists both .trj and .dlf files, and OpenFile then picks the loader by
				// extension.
				dlg.Filter = "JR2000 Files|*.trj;*.dlf"; // Filter files by extension
				if (dlg.ShowDialog() == true) {
					Properties.Settings.Default.LastOpenFileDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
					this.OpenFile(dlg.FileName);
				}
			} catch (Exception ex) {
				// A failure is shown in the message pane and also passed to the view model's
				// SendError.
				this.ErrMsg("OpenCommand_Execute", ex);
				MainVM aVM = this.DataContext as MainVM;
				aVM.SendError(ex);
			}
		}

		/// <summary>
		/// Loads a .dlf file into a new GraphVM and adds it to the graph list, unless
		/// MainVM.MAXGRAPHVIEWMODELS graphs are already open. The wait cursor is cleared in the
		/// finally block on every path.
		/// </summary>
		private void OpenDLFFile(string fn)
		{
			try {
				System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
				MainVM aVM = (MainVM)this.DataContext;
				if (aVM.GraphViewModels.Count < MainVM.MAXGRAPHVIEWMODELS) {
					string[] bits;
					string dir = "";
					string file = "";
					// Splits the path on backslashes, and the last segment becomes the graph's
					// display name, e.g. "run1.dlf" from "C:\data\run1.dlf".
					bits = fn.Split('\\');
					dir = bits[0];
					file = bits[bits.Length - 1];
					// Unlike OpenTRJFile, this passes null for the byte buffer.
					GraphVM agraph = new GraphVM(fn, file, this.Handler_ACREvent, null, 
										this._mainTempConverter, this._mainDateTimeFormatConverter);
					// A graph flagged IsNonloadable is dropped without being added or subscribed.
					if (agraph.IsNonloadable) {
						agraph = null;
					} else {
						// GraphVM needs updates on settings change; a weak event handler avoids holding a reference to it
						WeakEventManager<MainVM, ACREventArgs>.AddHandler(aVM, "ACREventBelow", agraph.ACREventListenerAbove);
						aVM.GraphViewModels.Add(agraph); 
						// Switches to the graph tab and selects and focuses the new graph, which
						// is the last one.
						FileOpenedFocus();
					}
				} else {
					ACRDialog.ShowInfoMessage("TRJ File Load Error",
								"Cannot load more than " + MainVM.MAXGRAPHVIEWMODELS + " files.",
								Application.Current.Resources["DialogBackground"] as SolidColorBrush);
				}
			} catch (Exception ex) {
				this.ErrMsg("OpenDLFFile", ex);
			} finally {
				System.Windows.Input.Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Picks the loader from the text after the last dot, upper-cased, so "Run.Trj" counts as
		/// TRJ. It returns true only when a TRJ file loads, because the DLF branch does not set the
		/// result.
		/// </summary>
		private bool OpenFile(string fn)
		{
			bool result = false;
			string[] bits = fn.Split('.');
			string fileExt = bits[bits.Length - 1].ToUpper();
			switch (fileExt) {
				case "TRJ":
					result = OpenTRJFile(fn);
					break;
				case "DLF":
					this.OpenDLFFile(fn);
					break;
				default:
					// Any other extension is reported as an error. A name with no dot is included
					// here, since the whole name is then taken as the extension.
					this.ErrMsg("OpenFile", "ERROR!: Unable to open file:" + fn);
					break;
			}
			return result;
		}

		/// <summary>
		/// Reads a .trj file, and when the file lies on a connected logger's drive, saves it to a
		/// .dlf file first. A dlfName from the caller is used directly; otherwise the user is asked
		/// to save under a name from MainVM.GetNewFileName, and declining cancels the open.
		/// </summary>
		private bool OpenTRJFile(string fn, string dlfName = "")
		{
			bool result = false;
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
			try {
				MainVM aVM = (MainVM)this.DataContext;
				if (aVM.GraphViewModels.Count < MainVM.MAXGRAPHVIEWMODELS) {
					string[] bits;
					string dir = "";
					string file = "";
					bits = fn.Split('\\');
					dir = bits[0];
					file = bits[bits.Length - 1];
					byte[] b = File.ReadAllBytes(fn);
					// The logger's serial number is read as four bytes starting at byte offset 16
					// of the file.
					int aIndex = 16;
					uint aSN = ByteHelperFunctions.Get4Byte(b, ref aIndex);
					this.DebugMsg("OpenTRJFile(" + fn + ")", "SN:" + aSN);
					bool saveToDLF = false;
					string dlfFileName = "";
					bool opFileFlag = true;
					if (this.IsFileOnLogger(aSN, fn)) { // should exclude files opened from memory cards
						if (dlfName == "") {
							dlfFileName = aVM.GetNewFileName(aSN, "DLF");
							// The wait cursor is cleared while the question is shown and set again
							// afterwards.
							System.Windows.Input.Mouse.OverrideCursor = null;
							if (ACRDialog.ShowMessage("File Not Saved!", "Save to " + dlfFileName, Application.Current.Resources["DialogBackground"] as SolidColorBrush)) {
								saveToDLF = true;
							} else {
								opFileFlag = false;
							}
							System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
						} else {
							dlfFileName = dlfName;
							saveToDLF = true;
						}
					}
					if (opFileFlag == true) {
						// When saving to DLF, the graph takes the DLF path and name, so later Save
						// commands act on the .dlf file rather than on the logger's file.
						if (saveToDLF) {
							bits = dlfFileName.Split('\\');
							file = bits[bits.Length - 1];
							fn = dlfFileName;
						}
						this.StatusMsg("File Load", "Loading file:" + fn + "...");
						// The GraphVM receives the bytes already read above.
						GraphVM agraph = new GraphVM(fn, file, this.Handler_ACREvent, b, this._mainTempConverter, this._mainDateTimeFormatConverter);
						// GraphVM needs updates on settings change; a weak event handler avoids holding a reference to it
						WeakEventManager<MainVM, ACREventArgs>.AddHandler(aVM, "ACREventBelow", agraph.ACREventListenerAbove);
						aVM.GraphViewModels.Add(agraph);
						FileOpenedFocus();
						if (saveToDLF) {
							// The graph is added and focused before SaveToDLF writes it to the new
							// path.
							agraph.SaveToDLF(fn);
						}
						// Makes the status row visible, one unit taller than the status bar.
						// Handler_ACREvent later compares the height against exactly 1.0 to
						// collapse it.
						this.MainGrid.RowDefinitions[4].Height = new GridLength(this.StatusBar.ActualHeight + 1.0);
						result = true;
					}
				} else {
					ACRDialog.ShowInfoMessage("TRJ File Load Error",
								"Cannot load more than " + MainVM.MAXGRAPHVIEWMODELS + " files.",
								Application.Current.Resources["DialogBackground"] as SolidColorBrush);
				}
			} catch (Exception ex) {
				this.ErrMsg("OpenTRJFile", ex);
			} finally {
				System.Windows.Input.Mouse.OverrideCursor = null;
			}
			return result;
		}

		/// <summary>
		/// Decides whether fn sits on the logger with serial sn by comparing
		/// JR2KComms.GetDriveID(sn) with the path's first segment, e.g. "E:" for "E:\DATA.TRJ".
		/// </summary>
		private bool IsFileOnLogger(uint sn, string fn)
		{
			bool result = false;
			try {
				string[] bits;
				string dir = "";
				string file = "";
				bits = fn.Split('\\');
				dir = bits[0];
				file = bits[bits.Length - 1];
				try {
					result = JR2KComms.GetDriveID(sn) == dir;
					this.DebugMsg("IsFileOnLogger", "DriveComparison OK:" + result.ToString());
				} catch (Exception ex) {
					this.DebugMsg("IsFileOnLogger", "Drive comparison failed:" + ex.Message);
					// When the drive lookup throws, a file named DATA.TRJ (in any case) directly
					// in a drive root, e.g. "F:\data.trj", still counts as on a logger; deeper
					// paths do not.
					if (bits.Length == 2) {
						file = file.ToUpper();
						result = file == "DATA.TRJ";
					}
				}
			} catch (Exception ex) {
				this.ErrMsg("IsFileOnLogger", ex);
			}
			return result;
		}

		/// <summary>
		/// Receives events raised upward by MainVM and child view models. The two file-loading
		/// branches are marshalled to the UI thread with Dispatcher.Invoke, while the other
		/// branches work on controls directly.
		/// </summary>
		private void Handler_ACREvent(object sender, ACREventArgs e)
		{
			switch (e.EventType) {
				case ACREventTypes.GraphRendered:
					// The first GraphRendered only clears _firstGraph; later ones with exactly one
					// graph open toggle status row 4. When the status bar is collapsed its
					// ActualHeight is 0, so OpenTRJFile leaves the row at 1.0, and the next such
					// render sets it to 0.
					if (!this._firstGraph) {
						if (this.GraphViewModelsListBox.Items.Count == 1) {
							if (this.MainGrid.RowDefinitions[4].Height.Value == 1.0) {
								this.MainGrid.RowDefinitions[4].Height = new GridLength(0.0);
							} else {
								this.MainGrid.RowDefinitions[4].Height = new GridLength(StatusBar.ActualHeight + 1.0);
							}
						}
					} else {
						this._firstGraph = false;
					}
					break;
				case ACREventTypes.LoadFile:
					Application.Current.Dispatcher.Invoke(delegate {
						string initialDir = (string)e.EventData;
						OpenFile(initialDir);
					});
					break;
				// Leaves edit mode and refreshes the lock button for the logger carried in
				// EventData, after reloading its settings.
				case ACREventTypes.LoggerCleared:
					LoggerVM alvm = (LoggerVM)e.EventData;
					alvm.UpdateSettings();
					alvm.IsEditSetupMode = false;
					this.UpdateEnableDisableSettingsButton(alvm);
					break;
				case ACREventTypes.LoadFromLoggerSaveAsDLF:
					// EventData has the form "trjPath|dlfPath". The pair goes to OpenTRJFile, so
					// the logger file is saved straight to the given DLF without asking the user.
					string[] pair = ((string)e.EventData).Split('|');
					string trjFile = pair[0];
					string dlfFile = pair[1];
					Application.Current.Dispatcher.Invoke(delegate {
						this.OpenTRJFile(trjFile, dlfFile);
					});
					break;
				case ACREventTypes.SelectedGraphChanged:
					GraphVM selgvm = (GraphVM)e.EventData;
					this.GraphViewModelsListBox.SelectedItem = selgvm;
					break;
				default:
					// This relies on every message type being declared at or before ErrorMsg in
					// ACREventTypes, and EventData must then be a string array holding a header
					// and a text.
					if (e.EventType <= ACREventTypes.ErrorMsg) { // the message event types
						this.WriteToMessages(e.EventType, (string[])e.EventData);
					}
					break;
			}
		}

		/// <summary>
		/// Can be called from worker threads because the body runs on the UI dispatcher. strings
		/// needs at least two entries. Every message is appended to the log file before filtering,
		/// so hidden diagnostics and ExtraMsg still reach the log.
		/// </summary>
		public void WriteToMessages(ACREventTypes msgType, string[] strings)
		{
			Application.Current.Dispatcher.Invoke(delegate {
				// Each line is a space, the long local time, "-", the header, ": " and the text,
				// e.g. " 13:51:36-NewMainWindow.OpenFile: ERROR:...".
				string s = " " + System.DateTime.Now.ToLongTimeString() + "-" + strings[0] + ": " + strings[1];
				this.AppendToCurrentLogFile(s);
				Image img = new Image();
				Brush ftColor;
				switch (msgType) {
					case ACREventTypes.Statusmsg:
						{
							ftColor = Brushes.Blue;
							img.Source = _bmiInfo;
							break;
						}
					case ACREventTypes.DiagnosticMsg:
					case ACREventTypes.UnloggedMsg:
					case ACREventTypes.WarningMsg:
						// Diagnostic, unlogged and warning messages appear in the pane only in
						// /verbose mode.
						if (zz_IsVerboseMode) {
							ftColor = Brushes.Green;
							img.Source = _bmiWarning;
						} else {
							return;
						}
						break;
					case ACREventTypes.ErrorMsg:
						{
							ftColor = Brushes.Red;
							img.Source = _bmiError;
							break;
						}
					case ACREventTypes.ExtraMsg: // intentioinal fall through
					// ExtraMsg and unknown types are logged but never displayed.
					default:
						return;
				}
				img.Height = 16;
				img.Width = 16;
				// Each message becomes an icon plus coloured text in its own Section, whose Loaded
				// handler scrolls it into view so the pane follows the newest line.
				Paragraph ftxtBlock = new Paragraph();
				ftxtBlock.Inlines.Add(img);
				ftxtBlock.Inlines.Add(new Run(s));
				ftxtBlock.Foreground = ftColor;
				// Construct your Section/Paragraph/Span blocks here...
				Section startPara = new Section();
				// Call your method when the section is laded...
				startPara.Loaded += new RoutedEventHandler(Section_Loaded);
				// Add the paragraph to your section...
				startPara.Blocks.Add(ftxtBlock);
				// Add your section with all the underlying blocks to the flowdocument...
				fdMessages.Blocks.Add(startPara);
			});
		}

		private void Section_Loaded(object sender, RoutedEventArgs e)
		{
			Section s = sender as Section;
			if (s != null) {
				s.BringIntoView();
			}
		}

		public void ErrMsg(string hdr, Exception ex)
		{
			// Appends the source line from ACREventArgs.getErrLine to the exception message.
			string str = ex.Message + " Line:" + ACREventArgs.getErrLine(ex);
			this.ErrMsg(hdr, str);
		}

		public void ErrMsg(string hdr, string msg)
		{
			// Builds the two-entry header and text array that WriteToMessages expects, with the
			// class name in front of the header, e.g. "NewMainWindow.OpenFile".
			string[] bits = new string[2];
			bits[0] = "NewMainWindow." + hdr;
			bits[1] = "ERROR:" + msg;
			this.WriteToMessages(ACREventTypes.ErrorMsg, bits);
		}

		public void DebugMsg(string hdr, string msg)
		{
			// Diagnostic messages always reach the log file, but show in the pane only in verbose
			// mode.
			string[] bits = new string[2];
			bits[0] = "NewMainWindow." + hdr;
			bits[1] = msg;
			this.WriteToMessages(ACREventTypes.DiagnosticMsg, bits);
		}

		public void StatusMsg(string hdr, string msg)
		{
			string[] bits = new string[2];
			bits[0] = "NewMainWindow." + hdr;
			// An empty header stays empty instead of becoming "NewMainWindow.".
			if (hdr == "") {
				bits[0] = "";
			}
			bits[1] = msg;
			this.WriteToMessages(ACREventTypes.Statusmsg, bits);
		}
		/// <summary>
		/// Shows the graph tab and makes the newest (last) graph current in both graph lists, then
		/// focuses its container.
		/// </summary>
		private void FileOpenedFocus()
		{
			try {
				if (this.MainTab.SelectedIndex != (int)EMainWindowTabs.e_GraphTab) {
					this.MainTab.SelectedIndex = (int)EMainWindowTabs.e_GraphTab;
					zz_HaveOneTimeAutoSwitchedToGraph = true;
				}
				int index = this.GraphViewModelsListBox.Items.Count - 1;
				// Setting the index fires GraphViewModelsListBox_SelectionChanged, which stores it
				// in _lastValidGraphIndex.
				GraphViewModelsListBox.SelectedIndex = index;
				this.GraphViewModelsImageListBox.SelectedIndex = index;
				this.DebugMsg("FileOpenedFocus", "Index:" + index + " currentPosition:" + this.GraphViewModelsListBox.Items.CurrentPosition);
				this.GraphViewModelsListBox.Items.MoveCurrentToLast();
				this.GraphViewModelsListBox.ScrollIntoView(GraphViewModelsListBox.Items.CurrentItem);
				//Assigns the keybord focus to the specified element
				Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate {
				}));
				// The empty delegate invoked at Background priority above makes Invoke wait until
				// queued work of higher priority, such as layout, has run, so the new item's
				// container can exist by now. If it is still null, focusing is skipped.
				ListBoxItem lbi = (ListBoxItem)this.GraphViewModelsListBox.ItemContainerGenerator.ContainerFromIndex(index);
				if (lbi != null) {
					lbi.Focus();
				}
			} catch (Exception ex) {
				this.ErrMsg("FileOpenedFocus", ex);
			}
		}

		private void FileClose_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			// Close is offered only on the graph tab, with at least one graph open and a stored
			// index of 0 or more.
			e.Handled = true;
			e.CanExecute = false;
			if (MainTab.SelectedIndex == (int)EMainWindowTabs.e_GraphTab && GraphViewModelsListBox.Items.Count > 0 && _lastValidGraphIndex >= 0) {
				e.CanExecute = true;
			}
		}

		private void FileClose_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// Closes the graph at _lastValidGraphIndex after confirmation, then selects the graph
			// that takes its place. With three graphs, closing index 2 leaves index 1; closing the
			// only graph leaves -1 and selects nothing.
			if (this.GraphViewModelsListBox.Items.Count > 0) {
				int index = _lastValidGraphIndex;
				MainVM aVM = (MainVM)this.DataContext;
				// The index comes from the stored value, not from the list's current selection.
				string FilePath = aVM.GraphViewModels[index].FilePathToOpen;
				if (ACRDialog.ShowMessage("File Close", "Close " + FilePath + "?",
							Application.Current.Resources["DialogBackground"] as SolidColorBrush, this)) {
					ListBoxItem lbi = (ListBoxItem)this.GraphViewModelsListBox.ItemContainerGenerator.ContainerFromIndex(index);
					aVM.GraphViewModels.RemoveAt(index);
					// The stored index must stay inside the shorter list (-1 once it is empty).
					_lastValidGraphIndex = Math.Min(index, aVM.GraphViewModels.Count - 1);
					// The graph now at that index becomes the current one (Print and Undo use it).
					if (_lastValidGraphIndex >= 0) {
						GraphViewModelsListBox.SelectedIndex = _lastValidGraphIndex;
						GraphViewModelsListBox.ScrollIntoView(GraphViewModelsListBox.SelectedItem);
					}
				}
				e.Handled = true;
			}
		}
		// http://msdn.microsoft.com/en-us/library/aa969773.aspx
		// http://msdn.microsoft.com/en-us/library/ms748949.aspx
		private void PrintCommand_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// By default the whole window is printed. On the graph tab, the Canvas inside the
			// selected graph's container is printed instead when one is found.
			Visual myVerticalVisual = this;
			try {
				PrintDialog pd = new PrintDialog();
				pd.PrintQueue = LocalPrintServer.GetDefaultPrintQueue();
				pd.PrintTicket = pd.PrintQueue.DefaultPrintTicket;
				// The ticket starts in landscape. After the dialog, a graph canvas is printed on a
				// portrait ticket with the canvas rotated 90 degrees.
				pd.PrintTicket.PageOrientation = PageOrientation.Landscape;
				//Setting the layout for the page
				//http://stackoverflow.com/questions/14154820/wpf-how-to-print-a-view-which-is-flipped-180-degrees
				//http://stackoverflow.com/questions/16138738/rotated-wpf-printing-stops-at-bottom-of-printable-area
				if (pd.ShowDialog() == true) {
					if (MainTab.SelectedIndex == (int)EMainWindowTabs.e_GraphTab) {
						if (GraphViewModelsListBox.Items.Count > 0) {
							myVerticalVisual = VisualTreeFunctions.FindVisualChild<Canvas>(this.GraphViewModelsListBox.ItemContainerGenerator.ContainerFromIndex(this.GraphViewModelsListBox.SelectedIndex));
						}
						// if its null try printing the whole thing
						if (myVerticalVisual == null) {
							myVerticalVisual = this;
							//Printing
							pd.PrintVisual(myVerticalVisual, "Printing all");
						} else {
							pd.PrintTicket.PageOrientation = PageOrientation.Portrait;

							// scale the app visual to fit the page
							int printMargin = 24;
							// Fits the rotated canvas into the printable area minus a 24-unit
							// margin, e.g. 816 x 1056 becomes 792 x 1032, placed 24 units from the
							// top-left corner.
							Size sz = new Size(pd.PrintableAreaWidth - printMargin, pd.PrintableAreaHeight - printMargin);
							// The on-screen size is saved so the canvas can be measured and
							// arranged back to it after printing.
							Size originalSize = (myVerticalVisual as Canvas).RenderSize;
							(myVerticalVisual as Canvas).LayoutTransform = new RotateTransform(90);
							(myVerticalVisual as Canvas).Measure(sz);
							(myVerticalVisual as Canvas).Arrange(new Rect(printMargin, printMargin, sz.Width, sz.Height));
							(myVerticalVisual as Canvas).UpdateLayout();
							//Printing
							pd.PrintVisual(myVerticalVisual, "Printing all");
							//Restore size
							(myVerticalVisual as Canvas).LayoutTransform = new RotateTransform(0);
							(myVerticalVisual as Canvas).Measure(originalSize);
							(myVerticalVisual as Canvas).Arrange(new Rect(0, 0, originalSize.Width, originalSize.Height));
							(myVerticalVisual as Canvas).UpdateLayout();
						}
					} else {
						//Printing
						pd.PrintVisual(myVerticalVisual, "Printing all");
					}
				}
			} catch (Exception ex) {
				this.ErrMsg("PrintCommand_Execute", ex);
			}
		}

		private void PrintCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.Handled = true;
		}

		private void UndoCommand_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			UndoLastZoom();
		}

		private void UndoCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			// Undo is offered only on the graph tab with a graph selected.
			e.CanExecute = IsUndoLastZoomCapable();
			e.Handled = true;
		}

		private bool IsUndoLastZoomCapable()
		{
			// Any exception during the check is reported and the result stays false.
			bool result = false;
			try {
				result = (this.MainTab.SelectedIndex == (int)EMainWindowTabs.e_GraphTab) && (this.GraphViewModelsListBox.SelectedItem != null);
			} catch (Exception ex) {
				this.ErrMsg("IsUndoLastZoomCapable", ex);
			}
			return result;
		}

		private void UndoLastZoom()
		{
			GraphVM agvm = (GraphVM)this.GraphViewModelsListBox.SelectedItem;
			agvm.UndoLastZoom();
		}

		private void GraphTab_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Ctrl+Z with either Ctrl key undoes the selected graph's last zoom, when
			// IsUndoLastZoomCapable allows it.
			if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
				(System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))) {
				if ((e.Key == System.Windows.Input.Key.Z) && IsUndoLastZoomCapable()) {
					UndoLastZoom();
				}
			}
		}
		private int FirstVisibleItemIndexInListBox(ListBox lb)
		{
			// Returns the VerticalOffset of the list's VirtualizingStackPanel truncated to int, or
			// -1 when the list or the panel is missing. With item-based scrolling that offset
			// counts items, so an offset of 3 means item 3 is first.
			int result = -1;
			if (lb != null) {
				VirtualizingStackPanel vsp = VisualTreeFunctions.FindVisualChild<VirtualizingStackPanel>(lb);
				if (vsp != null) {
					result = (int)vsp.VerticalOffset;
				}
			}
			return result;
		}
		#endregion
		#region custom commandline
		/// <summary>
		/// Processes each argument passed on the command line.
		/// </summary>
		/// <param name="e"> </param>
		public void CommandLineChecks(StartupEventArgs e)
		{
			// Null or empty arguments do nothing; otherwise each argument is handled in order by
			// CommandLineChecksForArg.
			if (e.Args != null && e.Args.Length > 0) {
				for (int ai_Index = 0; ai_Index < e.Args.Length; ai_Index++) {
					this.CommandLineChecksForArg(e.Args[ai_Index]);
				}
			}
		}

		/// <summary>
		/// Checks for a specific command line argument.
		/// </summary>
		/// <param name="aa_Arg"></param>
		/// <returns>true if arg was processed. false if unable to process.</returns>
		private bool CommandLineChecksForArg(string aa_Arg)
		{
			bool result = false;
			try {
				// Switches are checked first. A non-switch argument that names an existing file is
				// opened when it ends in .trj or .dlf (case ignored), and any other argument is
				// ignored.
				if (aa_Arg != null && aa_Arg.Length > 0) {
					if (CommandLineChecksForSwitch(aa_Arg) == false) {
						if (File.Exists(aa_Arg) == true) { // does this file exist?
							if (aa_Arg.EndsWith(".trj", StringComparison.InvariantCultureIgnoreCase)) { // is this a trendreader file?
								// The splash is skipped only if the TRJ file actually loaded,
								// whereas a .dlf argument skips it whatever the outcome.
								zz_IsCommandLineSkipSplash = this.OpenTRJFile(aa_Arg);
							} else if (aa_Arg.EndsWith(".dlf", StringComparison.InvariantCultureIgnoreCase)) { // is this a data file?
								zz_IsCommandLineSkipSplash = true;
								this.OpenDLFFile(aa_Arg);
							}
						}
					}
				}
			} catch (Exception ex) {
				this.ErrMsg("CommandLineChecksForArg", ex);
			}
			return result;
		}
		private bool CommandLineChecksForSwitch(string aa_Arg)
		{
			bool result = false;
			try {
				// The array positions must match the ECommandeLineCommands values used by the
				// switch below. Matching is by substring, so "x/verbosey" also counts, and only
				// the first flag that matches is applied.
				string[] cmdLineFlags = { "/verbose", "/showCalWiz"};
				for (int i = 0; i < cmdLineFlags.Length; i++) {
					if (aa_Arg.Contains(cmdLineFlags[i]) == true) {
						result = true;
						switch (i) {
							case (int)ECommandeLineCommands.e_Verbose: zz_IsVerboseMode = true; break;
							case (int)ECommandeLineCommands.e_ShowCalWiz: ACR.JR2K.Properties.Settings.Default.ShowCalibrationWizard = true; break;
						}
						break; // exit for loop
					}
				}
			} catch (Exception ex) {
				this.ErrMsg("CommandLineChecksForSwitch", ex);
			}
			return result;
		}

		/// <summary>
		/// Used to pipe command line into remote running instance and to temp files.
		/// </summary>
		public static void WriteCommandLineArgs()
		{
			// Writes every argument of this process, one per line, to a new .jrfw file in the
			// documents folder. The first line is the program path from
			// Environment.GetCommandLineArgs, which OnFileChangedDispatched skips.
			try {
				string[] cmdLineArgs = Environment.GetCommandLineArgs();
				TextWriter writeFile = new StreamWriter(GetCommandLineFilePath());
				if (cmdLineArgs != null && cmdLineArgs.Length > 0) {
					for (int ai_Index = 0; ai_Index < cmdLineArgs.Length; ai_Index++) {
						writeFile.WriteLine(cmdLineArgs[ai_Index]);
					}
				}
				writeFile.Close();
			} catch (Exception ex) {
				MessageBox.Show("ERROR!:" + ex.Message + " at:" + ACREventArgs.getErrLine(ex));
			}
		}
		/// <summary>
		/// Used to get filename from command line
		/// </summary>
		public static string GetCommandLineFile()
		{
			// Returns the first argument ending in .trj or .dlf (case ignored), or "" when there
			// is none or anything throws.
			string result = "";
			try {
				string[] cmdLineArgs = Environment.GetCommandLineArgs();
				for (int ai_Index = 0; ai_Index < cmdLineArgs.Length; ai_Index++) {
					if (cmdLineArgs[ai_Index] != null && cmdLineArgs[ai_Index].Length > 0) {
						if (cmdLineArgs[ai_Index].EndsWith(".trj", StringComparison.InvariantCultureIgnoreCase)) { // is this a trendreader file?
							result = cmdLineArgs[ai_Index];
							break;
						} else if (cmdLineArgs[ai_Index].EndsWith(".dlf", StringComparison.InvariantCultureIgnoreCase)) { // is this a data file?
							result = cmdLineArgs[ai_Index];
							break;
						}
					}
				}
			} catch {
			}
			return result;
		}
		/// <summary>
		/// This allows us to start from a macro and write a fake command line for testing
		/// </summary>
		/// <param name="aa_PseudoArgs"></param>
		public static void WritePseudoCommandLineArg(string[] aa_PseudoArgs)
		{
			try {
				// Uses the same file format as WriteCommandLineArgs, but with lines given by the
				// caller. OnFileChangedDispatched skips the first entry, as it does the program
				// path.
				TextWriter writeFile = new StreamWriter(GetCommandLineFilePath());
				if (aa_PseudoArgs != null && aa_PseudoArgs.Length > 0) {
					for (int ai_Index = 0; ai_Index < aa_PseudoArgs.Length; ai_Index++) {
						writeFile.WriteLine(aa_PseudoArgs[ai_Index]);
					}
				}
				writeFile.Close();
			} catch {
			}
		}
		/// <summary>
		/// Returns a fully qualified path and file name for the file used to write the command line into.
		/// </summary>
		/// <returns></returns>
		private static string GetCommandLineFilePath()
		{
			// Names the file after the current UTC tick count, so calls made at different moments
			// get different names, e.g. "638000000000000000.jrfw". An empty string is returned if
			// the folder lookup fails.
			string result = "";
			try {
				// need a unique directory here, must always exist.
				string temp_Folder = 
					Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				string fileName = DateTime.UtcNow.Ticks + ".jrfw";
				result = Path.Combine(temp_Folder, fileName);
			} catch {
			}
			return result;
		}
		/// <summary>
		/// This is hard setup
		/// </summary>
		private void PrepFileWatchers()
		{
			try {
				// Watches the documents folder and sends each finished change notification to
				// OnFileChanged.
				string dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				zz_CommandLineFileWatcher = new CommandLineFileWatcher(dir);
				zz_CommandLineFileWatcher.WatchedFileChangedEnd += OnFileChanged;
			} catch (Exception ex) {
				this.ErrMsg("PrepFileWatchers", ex);
			}
		}
		#region OnFileChanged in new thread
		/// <summary>
		/// Fires off a remote call to pipe new command line.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnFileChanged(object sender, FileSystemEventArgs e)
		{
			try {
				// Watcher events can arrive off the UI thread, so the work runs on the dispatcher
				// unless this is already its thread.
				if (this.Dispatcher.Thread.Equals(Thread.CurrentThread)) {
					this.OnFileChangedDispatched(sender, e);
				} else {
					this.Dispatcher.Invoke(delegate {
						this.OnFileChangedDispatched(sender, e);
					});
				}
			} catch (Exception ex) {
				this.ErrMsg("OnFileChanged", ex);
			}
		}

		private void OnFileChangedDispatched(object sender, FileSystemEventArgs e)
		{
			try {
				StreamReader srCmdLine_File = File.OpenText(e.FullPath);
				string s = null;
				int lineNo = 0;
				while ((s = srCmdLine_File.ReadLine()) != null) {
					lineNo++;
					if (lineNo > 1) { // index 1 is always dummy remote 
						if (s != null && s.Length > 0) {
							if (CommandLineChecksForSwitch(s) == false) {
								if (File.Exists(s) == true) { // does this file exist?
									if (s.EndsWith(".trj", StringComparison.InvariantCultureIgnoreCase)) { // is this a trendreader file?
										this.OpenTRJFile(s);
									}
								}
							}
						}
					}
				}
				if (lineNo <= 1) {
					CommandLineResize();
				}
				srCmdLine_File.Close();
				File.Delete(e.FullPath);
			} catch (Exception ex) {
				this.ErrMsg("OnFileChangedDispatched", ex);
			}
		}
		#endregion
		#region resize command
		/// <summary>
		/// Restores a minimized window to maximized. Supports command line behavior.
		/// </summary>
		private void CommandLineResize()
		{
			try {
				if (this.WindowState == WindowState.Minimized) {
					WindowState = WindowState.Maximized;
				}
			} catch (Exception ex) {
				this.ErrMsg("CommandLineResize", ex);
			}
		}
		#endregion
		#region WindowClose
		public void ExecuteCloseMainWindow(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.Close();
		}

		private void CanExecuteCloseMainWindow(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		#endregion
		#region MaxMainWindow
		/// <summary>
		/// Toggles MainWindow maximize/restore state
		/// </summary>
		public void ExecuteMaxMainWindow(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// Same toggle as MaxMainWindow_Executed, so a minimized window is not changed.
			if (this.WindowState == System.Windows.WindowState.Maximized) {
				this.WindowState = System.Windows.WindowState.Normal;
			}
			else if (this.WindowState == System.Windows.WindowState.Normal) {
				this.WindowState = WindowState.Maximized;
			}
		}

		private void CanExecuteMaxMainWindow(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		#endregion
		#region MinMainWindow
		/// <summary>
		/// Minimizes mainwindow 
		/// </summary>
		public void ExecuteMinMainWindow(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			WindowState = System.Windows.WindowState.Minimized;
		}

		private void CanExecuteMinMainWindow(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		#endregion
		#region Place holder commands
		public void ExecuteGenericMenuPlaceHolderEvent(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			MainVM aMainVM = this.DataContext as MainVM;
			// Sends a fixed test memo through MainVM. Because CanExecute below is false, commands
			// bound to this handler stay disabled.
			aMainVM.SendMemo("ExecuteGenericMenuPlaceHolderEvent", "Hello", EMediatedMessageTypes.UnmarkedInfo);
		}

		private void CanExecuteGenericMenuPlaceHolderEvent(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false; 
		}
		#endregion
		#region Placeholder menu commands
		private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
		{

		}
		#endregion
		#endregion
		#region SizeChanged event handling

		private void GraphViewModelsListBox_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			// Tells MainVM, and through its ACREventBelow the open graphs, that the graph list was
			// resized, passing the list as the event data.
			PostACRMsg(ACREventTypes.SizeChanged, GraphViewModelsListBox);
		}
		#endregion

		private void LoggerViewModelsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Records the selected logger and focuses its container. When the container is not
			// generated yet, that is reported, and the selected item is focused only if it is
			// itself a ListBoxItem.
			try {
				if (this.LoggerViewModelsListBox.HasItems && this.LoggerViewModelsListBox.SelectedIndex > -1) {
					this._lastValidLoggerIndex = LoggerViewModelsListBox.SelectedIndex;
					var item = LoggerViewModelsListBox.ItemContainerGenerator.ContainerFromIndex(LoggerViewModelsListBox.SelectedIndex);
					if (item != null) {
						if (item is ListBoxItem) {
							(item as ListBoxItem).Focus();
						} else {
							ErrMsg("LoggerViewModelsListBox_SelectionChanged", "obj is not listboxitem");
						}
					} else {
						ErrMsg("LoggerViewModelsListBox_SelectionChanged", "obj is null");
						if (this.LoggerViewModelsListBox.SelectedItem != null) {
							if (this.LoggerViewModelsListBox.SelectedItem is ListBoxItem) {
								(this.LoggerViewModelsListBox.SelectedItem as ListBoxItem).Focus();
							}
						}
					}
				}
			} catch (Exception ex) {
				this.ErrMsg("LoggerViewModelsListBox_SelectionChanged", ex);
			}
		}

		// http://stackoverflow.com/questions/2147503/wpf-bind-to-the-scroll-position-of-a-scrollviewer
		// note GraphViewModelsListBox.Items.CurrentItem is not the same as the selected item
		private void GraphViewModelsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try {
				// A cleared selection (-1) keeps the previous index, so commands still have a
				// target graph.
				if (GraphViewModelsListBox.SelectedIndex != -1) {
					this._lastValidGraphIndex = GraphViewModelsListBox.SelectedIndex;
				}
				ListBoxItem sl = GetSelectedListBoxItem(GraphViewModelsListBox);
				if (sl != null) {
					sl.Focus();
				}
			} catch (Exception ex) {
				ErrMsg("GraphViewModelsListBox_SelectionChanged", ex);
			}
		}

		private ListBoxItem GetSelectedListBoxItem(ListBox lb)
		{
			// Returns the container of the selected item, or null when the list is empty, nothing
			// is selected, or the container is not generated.
			ListBoxItem result = null;
			try {
				if (lb.HasItems) {
					int index = lb.SelectedIndex;
					if (index > -1) {
						var item = lb.ItemContainerGenerator.ContainerFromIndex(index);
						if (item != null) {
							if (item is ListBoxItem) {
								result = (ListBoxItem)item;
							}
						}
					}
				}
			} catch (Exception ex) {
				ErrMsg("GetSelectedListBoxItem", ex);
			}
			return result;
		}
		#region SaveCommand
		private void SaveCommand_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// Overwrites the current graph's own file in its existing format, chosen from the text
			// after the last dot. When no index is stored, graph 0 is selected first.
			if (MainTab.SelectedIndex == (int)EMainWindowTabs.e_GraphTab && GraphViewModelsListBox.Items.Count > 0) {
				if (this._lastValidGraphIndex < 0) {
                    var index = 0;
					if (GraphViewModelsListBox.Items.Count > 1) {
						ErrMsg("SaveCommand_Execute", "No graph selected. Selecting graph 0");
					}
					// Setting SelectedIndex fires GraphViewModelsListBox_SelectionChanged, which
					// sets _lastValidGraphIndex to 0 before the lookup below.
					GraphViewModelsListBox.SelectedIndex = index;
				}
				MainVM aVM = (MainVM)this.DataContext;
				GraphVM agvm = aVM.GraphViewModels[this._lastValidGraphIndex];
				string FilePath = agvm.FilePathToOpen;
				string[] bits = FilePath.Split('.');
				if (bits[bits.Length - 1].ToLower() == "trj") {
					agvm.SaveToTRJ(FilePath);
				} else { // save to dlf
					agvm.SaveToDLF(FilePath);
				}
			}
		}

		private void SaveCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			// Save is enabled on the graph tab with graphs open, except when the target graph's
			// path ends in .TRJ.
			e.Handled = true;
			e.CanExecute = false;
			if (MainTab.SelectedIndex == (int)EMainWindowTabs.e_GraphTab && GraphViewModelsListBox.Items.Count > 0) {
				e.CanExecute = true;
				var index = this._lastValidGraphIndex;
				if (index < 0) {
					index = 0;
				}
				GraphVM agvm = (GraphVM)GraphViewModelsListBox.Items[index];
				if (agvm.FilePathToOpen.ToUpper().EndsWith(".TRJ")) { // this kind of file should not be overwritten
					e.CanExecute = false;
				}
			}
		}
		#endregion
		#region SaveAsCommand
		private void SaveAsCommand_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// Offers Save As for the graph at the stored index, or graph 0 if none is stored. The
			// default name is its path without the 4-character extension, e.g. "C:\d\run1.dlf"
			// gives "C:\d\run1".
			bool bResult = false;
			if (MainTab.SelectedIndex == (int)EMainWindowTabs.e_GraphTab && GraphViewModelsListBox.Items.Count > 0) {
				var index = this._lastValidGraphIndex;
				if (index < 0) {
					index = 0;
				}
				MainVM aVM = (MainVM)this.DataContext;
				GraphVM agvm = aVM.GraphViewModels[index];
				string FilePath = agvm.FilePathToOpen;
				Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
				FilePath = FilePath.Remove(FilePath.Length - 4);
				dlg.FileName = FilePath; // Default file name
				dlg.DefaultExt = "dlf"; // Default file extension
				dlg.Filter = "JR2000 file(*.dlf)|*.dlf|Comma Separated Value file(*.csv)|*.csv";

				// Show save file dialog box
				dlg.OverwritePrompt = true; // confirm saving to file name.dlf
				if (dlg.ShowDialog().Value == true) {
					System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
					try {
						// Save document
						FilePath = dlg.FileName;
						// The dialog has already confirmed any overwrite through OverwritePrompt,
						// so an existing file is removed before the chosen writer runs.
						if (File.Exists(FilePath)) {
							File.Delete(FilePath);
						}
						// The writer is chosen from the last three characters, upper-cased. A name
						// ending in anything other than TRJ, CSV or DLF writes nothing and leaves
						// bResult false.
						string ext = FilePath.Substring(FilePath.Length - 3);
						ext = ext.ToUpper();
						if (ext == "TRJ") {
							bResult = agvm.SaveToTRJ(FilePath);
						} else if (ext == "CSV") {
							bResult = agvm.SaveToCSV(FilePath);
						} else if (ext == "DLF") {
							bResult = agvm.SaveToDLF(FilePath);
						}
					} catch (Exception ex) {
						this.ErrMsg("SaveAsCommand_Execute", ex);
					} finally {
						System.Windows.Input.Mouse.OverrideCursor = null;
					}
				}
				if (bResult) {
					this.StatusMsg("SaveAsCommand_Execute", "File saved as " + FilePath);
				} else {
					this.StatusMsg("SaveAsCommand_Execute", "Failed to save file as:" + FilePath);
				}
			}
		}

		private void SaveAsCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			e.CanExecute = false;
			if (MainTab.SelectedIndex == (int)EMainWindowTabs.e_GraphTab && GraphViewModelsListBox.Items.Count > 0) {
				e.CanExecute = true;
			}
		}

		private void MainIconButton_Click(object sender, RoutedEventArgs e)
		{

		}

		#endregion

		private void btnLoadFile_Click(object sender, RoutedEventArgs e)
		{
			DoOpenCommand();
		}

		private void btnFileOptions_Click(object sender, RoutedEventArgs e)
		{
			// Opens the button's own context menu below it on a normal click.
			ContextMenu cm = ((Button)sender).ContextMenu;
			cm.IsEnabled = true;
			cm.PlacementTarget = (Button)sender;
			cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			cm.IsOpen = true;
		}

		private void btnUnzoom_Click(object sender, RoutedEventArgs e)
		{
			// Undoes the last zoom of the graph at the stored index, or of graph 0 if no index was
			// recorded.
			if (GraphViewModelsListBox.HasItems) {
				var index = this._lastValidGraphIndex;
				if (index < 0) {
					index = 0;
				}
				GraphVM agvm = (GraphVM)GraphViewModelsListBox.Items[index];
				agvm.UndoLastZoom();
			}
		}

		private void btnDownload_Click(object sender, RoutedEventArgs e)
		{
			// Clamps the stored logger index into 0..Count-1 (e.g. 4 with 2 loggers becomes 1),
			// makes that logger current in MainVM, and starts its download through
			// SendBackupLogger.
			if (LoggerViewModelsListBox.HasItems) {
				var index = Math.Min(this._lastValidLoggerIndex, LoggerViewModelsListBox.Items.Count - 1);
				if (index < 0) {
					index = 0;
				}
				MainVM aVM = (MainVM)this.DataContext;
				aVM.SelectedLoggerViewModel = (LoggerVM)LoggerViewModelsListBox.Items[index];
				LoggerVM lvm = (LoggerVM)LoggerViewModelsListBox.Items[index];
				lvm.SendBackupLogger();
			}
		}

		private void btnSaveSettings_Click(object sender, RoutedEventArgs e)
		{
			// Chooses the logger the same clamped way as btnDownload_Click, makes it current and
			// sends it SendClearLogger.
			if (LoggerViewModelsListBox.HasItems) {
				var index = Math.Min(this._lastValidLoggerIndex, LoggerViewModelsListBox.Items.Count - 1);
				if (index < 0) {
					index = 0;
				}
				LoggerVM lvm = (LoggerVM)LoggerViewModelsListBox.Items[index];
				((MainVM)this.DataContext).SelectedLoggerViewModel = lvm;
				lvm.SendClearLogger();
			}
		}

		private void Expander_Collapsed(object sender, RoutedEventArgs e)
		{
			((Expander)sender).Background = Brushes.Black;
		}

		private void Expander_Expanded(object sender, RoutedEventArgs e)
		{
			((Expander)sender).Background = Brushes.White;
		}

		private void btnUnzoomAll_Click(object sender, RoutedEventArgs e)
		{
			// Resets every zoom level of the current graph, chosen the same way as in
			// btnUnzoom_Click.
			if (GraphViewModelsListBox.HasItems) {
				var index = this._lastValidGraphIndex;
				if (index < 0) {
					index = 0;
				}
				GraphVM agvm = (GraphVM)GraphViewModelsListBox.Items[index];
				agvm.UndoAllZoom();
			}
		}

		private void btnDownload_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Visibility follows IsEnabled, so the enabling and disabling done in MainTimer_Tick
			// also shows and hides the button.
			if ((bool)e.NewValue) {
				this.btnDownload.Visibility = Visibility.Visible;
			} else {
				this.btnDownload.Visibility = Visibility.Collapsed;
			}
		}

		private void btnSaveSettings_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue) {
				this.btnSaveSettings.Visibility = Visibility.Visible;
			} else {
				this.btnSaveSettings.Visibility = Visibility.Collapsed;
			}
		}

		private void btnUndoChanges_Click(object sender, RoutedEventArgs e)
		{
			// Reverts the edited settings of the clamped logger with RestoreOldSettings.
			if (LoggerViewModelsListBox.HasItems) {
				var index = Math.Min(this._lastValidLoggerIndex, LoggerViewModelsListBox.Items.Count - 1);
				if (index < 0) {
					index = 0;
				}
				LoggerVM lvm = (LoggerVM)LoggerViewModelsListBox.Items[index];
				lvm.RestoreOldSettings();
			}
		}

		private void btnEnableDisableSettings_Click(object sender, RoutedEventArgs e)
		{
			// Toggles edit mode for the clamped logger. Leaving edit mode with changed settings
			// asks first: yes sends SendClearLogger and leaves the mode unchanged here, while no
			// simply leaves edit mode without sending anything.
			if (LoggerViewModelsListBox.HasItems) {
				bool propEditMode = true; // assume success
				var index = Math.Min(this._lastValidLoggerIndex, LoggerViewModelsListBox.Items.Count - 1);
				if (index < 0) {
					index = 0;
				}
				LoggerVM lvm = (LoggerVM)LoggerViewModelsListBox.Items[index];
				if (lvm.IsEditSetupMode && lvm.IsSettingsChanged) {
					if (ACRDialog.ShowMessage("Settings have Changed!", "Do you wish to save changed settings to logger?",
													Application.Current.Resources["DialogBackground"] as SolidColorBrush)) {
						propEditMode = false;
						((MainVM)this.DataContext).SelectedLoggerViewModel = lvm;
						lvm.SendClearLogger(); // causes logger setttings to be restored upon done
					}
				}
				if (propEditMode) {
					lvm.IsEditSetupMode = !lvm.IsEditSetupMode;
					this.UpdateEnableDisableSettingsButton(lvm);
				}
			}
		}

		private void UpdateEnableDisableSettingsButton(LoggerVM lvm)
		{
			// The checked state and the lock or unlock image mirror the logger's IsEditSetupMode.
			if (lvm.IsEditSetupMode) {
				this.btnEnableDisableSettings.IsChecked = true;
				this.btnEnableDisableSettingsImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Settings-Unlock-New-Version.png"));
			} else {
				this.btnEnableDisableSettings.IsChecked = false;
				this.btnEnableDisableSettingsImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Settings-Lock-New-Version.png"));
			}
		}
		private void PostACRMsg(ACREventTypes eventType, object msgData = null)
		{
			// Sends an event downward through MainVM.OnACREventBelow, where the GraphVM objects
			// registered for ACREventBelow in OpenTRJFile and OpenDLFFile receive it. Nothing is
			// sent when the DataContext is not a MainVM.
			if (this.DataContext != null && this.DataContext is MainVM) {
				this.DebugMsg("PostACRMsg", "ACREventType:" + eventType.ToString());
				((MainVM)this.DataContext).OnACREventBelow(new ACREventArgs(eventType, msgData));
			}
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			// Persists the temperature unit in effect at close.
			if (_mainTempConverter != null) {
				Properties.Settings.Default.TempOutputUnit = _mainTempConverter.OutputType;
			}
		}

		private void mnuOptions_Click(object sender, RoutedEventArgs e)
		{
			// Fills the options dialog from the current settings. On OK, each setting that changed
			// is saved and, where graphs or resources depend on it, a matching event is posted or
			// the resource replaced; unchanged settings produce no event.
			OptionsDialog fRmDlg = new OptionsDialog();
			fRmDlg.Owner = Application.Current.MainWindow;
			fRmDlg.TempUnits = this._mainTempConverter.OutputType;
			fRmDlg.Is24Hour = Properties.Settings.Default.Is24HourMode;
			fRmDlg.RealtimeInterval = Properties.Settings.Default.RealtimeRefreshRate;
			fRmDlg.Points2Plot = Properties.Settings.Default.RealtimePoints2Graph;
			fRmDlg.ShowCalibration = Properties.Settings.Default.ShowCalibration;
			fRmDlg.ShowCalibrationWizard = Properties.Settings.Default.ShowCalibrationWizard;
			fRmDlg.ShowSplash = Properties.Settings.Default.ShowSplash;
			fRmDlg.DecimalPlaces = Properties.Settings.Default.DecimalPlaces;
			fRmDlg.MainBorder.Background = Application.Current.Resources["DialogBackground"] as SolidColorBrush;
			fRmDlg.AutoHide = Properties.Settings.Default.AutoHide;
			fRmDlg.LoggerGraphBackground = Properties.Settings.Default.ControlBackground;
			fRmDlg.MenuBarBackground = Properties.Settings.Default.MenuBarBackground;
			fRmDlg.MenuBarForeground = Properties.Settings.Default.MenuBarForeground;
			fRmDlg.TitleBarBackground = Properties.Settings.Default.TitleBarBackground;
			fRmDlg.HideLegend = Properties.Settings.Default.HideLegend;
			// http://stackoverflow.com/questions/14995153/owner-is-set-incorrectly-when-running-new-window-on-top-of-window-hosting-commun
			// need IsModal = True for ACR dialog
			if (fRmDlg.ShowDialog() == true) {
				if (this._mainTempConverter.OutputType != fRmDlg.TempUnits) {
					this._mainTempConverter.OutputType = fRmDlg.TempUnits;
					this.PostACRMsg(ACREventTypes.UnitsChanged);
					Properties.Settings.Default.TempOutputUnit = this._mainTempConverter.OutputType;
				}
				if (Properties.Settings.Default.Is24HourMode != fRmDlg.Is24Hour) {
					Properties.Settings.Default.Is24HourMode = fRmDlg.Is24Hour;
					// Changing 24-hour mode also swaps the date format string, and both converter
					// properties are updated before TimeChanged is posted, so receivers see the
					// new format.
					string outputFormat = "MMM-dd-yyyy hh:mm:ss tt";
					if (fRmDlg.Is24Hour) {
						outputFormat = "yyyy-MM-dd HH:mm:ss";
					}
					Properties.Settings.Default.DateTimeFormat = outputFormat;
					this._mainDateTimeFormatConverter.Is24Hour = fRmDlg.Is24Hour;
					this._mainDateTimeFormatConverter.OutputFormat = outputFormat;
					this.PostACRMsg(ACREventTypes.TimeChanged);
				}
				if (Properties.Settings.Default.RealtimeRefreshRate != fRmDlg.RealtimeInterval) {
					Properties.Settings.Default.RealtimeRefreshRate = fRmDlg.RealtimeInterval;
					this.PostACRMsg(ACREventTypes.RTRefreshChanged);
				}
				if (Properties.Settings.Default.RealtimePoints2Graph != fRmDlg.Points2Plot) {
					Properties.Settings.Default.RealtimePoints2Graph = fRmDlg.Points2Plot;
					this.PostACRMsg(ACREventTypes.RTPoints2GraphChanged);
				}
				if (Properties.Settings.Default.ShowCalibration != fRmDlg.ShowCalibration) {
					Properties.Settings.Default.ShowCalibration = fRmDlg.ShowCalibration;
					bool showAdvancedMode = fRmDlg.ShowCalibration;
					this.PostACRMsg(ACREventTypes.ShowAdvanced, showAdvancedMode);
				}
				if (Properties.Settings.Default.ShowCalibrationWizard != fRmDlg.ShowCalibrationWizard) {
					Properties.Settings.Default.ShowCalibrationWizard = fRmDlg.ShowCalibrationWizard;
					bool showCalibrationWizard = fRmDlg.ShowCalibrationWizard;
					this.PostACRMsg(ACREventTypes.ShowWizard, showCalibrationWizard);
				}
 				if (Properties.Settings.Default.ShowSplash != fRmDlg.ShowSplash) {
					Properties.Settings.Default.ShowSplash = fRmDlg.ShowSplash;
				}
				if (Properties.Settings.Default.DecimalPlaces != fRmDlg.DecimalPlaces) {
					Properties.Settings.Default.DecimalPlaces = fRmDlg.DecimalPlaces;
					// Follows the constructor's rule: -1 clears the numeric format, otherwise "F"
					// plus the count. UnitsChanged is posted so that displays reformat.
					string formatStr = "";
					if (fRmDlg.DecimalPlaces > -1) {
						formatStr = "F" + fRmDlg.DecimalPlaces.ToString();
					}
					this._mainTempConverter.NumericalFormat = formatStr;
					this.PostACRMsg(ACREventTypes.UnitsChanged);
				}
				if (Properties.Settings.Default.AutoHide != fRmDlg.AutoHide) {
					Properties.Settings.Default.AutoHide = fRmDlg.AutoHide;
					this.PostACRMsg(ACREventTypes.AutoHideChanged, fRmDlg.AutoHide);
				}
				if (Properties.Settings.Default.MenuBarBackground != fRmDlg.MenuBarBackground) {
					Properties.Settings.Default.MenuBarBackground = fRmDlg.MenuBarBackground;
					SolidColorBrush abgColorBrush = new SolidColorBrush();
					// The stored colour is a string such as "#FF202020" or a colour name, parsed
					// by ColorConverter; a string it cannot parse throws here.
					abgColorBrush.Color = (Color)(ColorConverter.ConvertFromString(fRmDlg.MenuBarBackground));
					// Removing and re-adding under the same key swaps the resource, which elements
					// that reference it as a DynamicResource pick up.
					this.Resources.Remove("ControlsBackground");
					this.Resources.Add("ControlsBackground", abgColorBrush);
				}
				if (Properties.Settings.Default.ControlBackground != fRmDlg.LoggerGraphBackground) {
					Properties.Settings.Default.ControlBackground = fRmDlg.LoggerGraphBackground;
					SolidColorBrush abgColorBrush = new SolidColorBrush();
					abgColorBrush.Color = (Color)(ColorConverter.ConvertFromString(fRmDlg.LoggerGraphBackground));
					this.Resources.Remove("LoggerGraphBackground");
					this.Resources.Add("LoggerGraphBackground", abgColorBrush);
				}
				if (Properties.Settings.Default.MenuBarForeground != fRmDlg.MenuBarForeground) {
					Properties.Settings.Default.MenuBarForeground = fRmDlg.MenuBarForeground;
					SolidColorBrush abgColorBrush = new SolidColorBrush();
					abgColorBrush.Color = (Color)(ColorConverter.ConvertFromString(fRmDlg.MenuBarForeground));
					this.Resources.Remove("ControlsForeground");
					this.Resources.Add("ControlsForeground", abgColorBrush);
				}
				if (Properties.Settings.Default.TitleBarBackground != fRmDlg.TitleBarBackground) {
					Properties.Settings.Default.TitleBarBackground = fRmDlg.TitleBarBackground;
					// The title bar colour is stored three ways: the raw Color, a solid brush, and
					// a horizontal gradient from the colour at both ends to white at the middle.
					Color aColor = (Color)(ColorConverter.ConvertFromString(fRmDlg.TitleBarBackground));
					this.Resources.Remove("TitleBarColor");
					this.Resources.Add("TitleBarColor", aColor);
					// this is the main window background brush
					SolidColorBrush abgColorBrush = new SolidColorBrush();
					abgColorBrush.Color = aColor;
					this.Resources.Remove("TitleBarBackground");
					this.Resources.Add("TitleBarBackground", abgColorBrush);
					// this is the titlebar window accent brush
					var myLinearGradientBrush = new LinearGradientBrush();
					myLinearGradientBrush.StartPoint = new Point(0, 0.5);
					myLinearGradientBrush.EndPoint = new Point(1, 0.5);
					GradientStop stop = new GradientStop();
					stop.Color = aColor;
					stop.Offset = 0.0;
					myLinearGradientBrush.GradientStops.Add(stop);
					GradientStop stop1 = new GradientStop();
					stop1.Color = Colors.White;
					stop1.Offset = 0.5;
					myLinearGradientBrush.GradientStops.Add(stop1);
					GradientStop stop2 = new GradientStop();
					stop2.Color = aColor;
					stop2.Offset = 1.0;
					myLinearGradientBrush.GradientStops.Add(stop2);
					this.Resources.Remove("ACRTitleBarBrush");
					this.Resources.Add("ACRTitleBarBrush", myLinearGradientBrush);
				}
				if (Properties.Settings.Default.HideLegend != fRmDlg.HideLegend) {
					Properties.Settings.Default.HideLegend = fRmDlg.HideLegend;
					PostACRMsg(ACREventTypes.HideLegendChanged, fRmDlg.HideLegend);
				}
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Saves the window's bounds and its state (0 normal, 1 maximized, 2 minimized) to
			// settings. The window is set to Normal first, so Left, Top, Width and Height describe
			// the restored size; values are truncated to int, so a Left of 100.6 is stored as 100.
			System.Drawing.Rectangle aRectangle = new System.Drawing.Rectangle();
			System.Drawing.Point aPoint = new System.Drawing.Point();
			Window aWindow = Application.Current.MainWindow;
			int window_state = 0;
			if (aWindow.WindowState == WindowState.Maximized) {
				window_state = 1;
			}
			if (aWindow.WindowState == WindowState.Minimized) {
				window_state = 2;
			}
			aWindow.WindowState = WindowState.Normal;
			aPoint.X = (int)aWindow.Left;
			aPoint.Y = (int)aWindow.Top;
			aRectangle.Location = aPoint;
			aRectangle.Width = (int)aWindow.Width;
			aRectangle.Height = (int)aWindow.Height;
			Properties.Settings.Default.MainWindowPosition = aRectangle;
			Properties.Settings.Default.MainWindowState = window_state;
		}

		private void btnEnableDisableSettings_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue) {
				this.btnEnableDisableSettings.Visibility = Visibility.Visible;
			} else {
				this.btnEnableDisableSettings.Visibility = Visibility.Collapsed;
			}
		}

		private void WindowBarIconButton_Click(object sender, RoutedEventArgs e)
		{

		}

		private void btnLoggerWizard_Click(object sender, RoutedEventArgs e)
		{
			try {
				// Reopens the splash screen through its integer constructor, sharing the main view
				// model, and applies a successful result as at startup.
				TRJRSplash aScreen = new TRJRSplash(0);

				aScreen.Owner = this;
				aScreen.DataContext = this.DataContext;
				bool? rslt = aScreen.ShowDialog();
				if (rslt.HasValue && rslt.Value == true) { // Splash screen success
					this.HandleSplashResult(aScreen);
				}
			} catch (Exception ex) {
				this.ErrMsg("btnLoggerWizard_Click", ex);
			}
		}

		private void LoggerViewModelsListBox_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{
			//https://msdn.microsoft.com/en-us/library/system.windows.input.mousewheeleventargs%28v=vs.110%29.aspx
			e.Handled = true; // routed events don't work on listboxes, etc
		}

		private void GraphViewModelsListBox_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{
			//https://msdn.microsoft.com/en-us/library/system.windows.input.mousewheeleventargs%28v=vs.110%29.aspx
			e.Handled = true; // routed events don't work on listboxes, etc
			// Wheel events are kept from scrolling the graph list, unless the selected graph's
			// GraphView allows Y-axis zoom; in that case the event goes on to it.
			ListBoxItem lbi = GetSelectedListBoxItem(GraphViewModelsListBox);
			if (lbi != null) {
				GraphView gv = VisualTreeFunctions.FindVisibleUIElementChild<GraphView>(lbi);
				if (gv != null) {
					if (gv.AllowZoomYAxis) {
						e.Handled = false; // pass the event down to lower levels
					}
				}
			}
		}

		private void GraphViewModelsImageListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Setting the main list's index below also fires
			// GraphViewModelsListBox_SelectionChanged, which stores the same index and focuses the
			// item.
			if (this.GraphViewModelsImageListBox.SelectedIndex != -1) {
				this._lastValidGraphIndex = this.GraphViewModelsImageListBox.SelectedIndex;
				// Show the clicked graph, so that Print and Undo act on it as Save and Close do.
				this.GraphViewModelsListBox.SelectedIndex = this._lastValidGraphIndex;
				this.GraphViewModelsListBox.ScrollIntoView(this.GraphViewModelsListBox.SelectedItem);
			}
			this.DebugMsg("GraphViewModelsImageListBox_SelectionChanged", this.GraphViewModelsImageListBox.SelectedIndex.ToString());
		}
	}
}
