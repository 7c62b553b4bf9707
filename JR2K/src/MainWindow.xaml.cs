/*
 * Hosts the main window of the logger and graph viewer, with a MainVM view model as its data
 * context. The constructor binds routed commands: window and file commands go to handlers here,
 * and logger commands go straight to MainVM's paired handlers. A Win32 message hook and a 500 ms
 * DispatcherTimer both trigger logger detection, and the timer also makes a one-time automatic
 * switch between the graph and logger tabs. Command-line arguments are written one per line to a
 * timestamped file in the Documents folder. When a folder watcher reports a changed file, it is
 * read back, each line after the first is treated as an argument, and the file is then deleted.
 * Opening, closing, saving, printing and undoing zoom all act on the GraphVM selected in the graph
 * list box.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop;
using Microsoft.Win32;
using System.IO;
using System.Printing;
using System.Diagnostics;
namespace ACR.JR2K {
/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window {
	/// <summary>
	/// Windows WM_DEVICECHANGE message number and the device-event codes that arrive in its wParam;
	/// WndProc rescans for loggers on any of these four codes and ignores the others.
	/// </summary>
	internal const uint WM_DEVICECHANGE = 0x0219;
	internal const uint DBT_DEVICEARRIVAL = 0x8000;
	internal const uint DBT_DEVICEREMOVEPENDING = 0x8003;
	internal const uint DBT_DEVICEREMOVECOMPLETE = 0x8004;
	internal const uint DBT_CONFIGCHANGED = 0x0018;
	#region Member Data
	/// <summary>
	/// The instance created here is replaced in Window_Loaded, so the timer that is started and
	/// stopped is the one wired to MainTimer_Tick there.
	/// </summary>
	DispatcherTimer zz_MainTimer = new DispatcherTimer();
	/// <summary>
	/// Set by Window_Loaded so the timer is created and wired only once, even if Loaded is raised
	/// again.
	/// </summary>
	bool zz_IsLoaded;
	/// <summary>
	/// One-shot flag: once the timer has moved to the graph tab, it never does so again.
	/// FileOpenedFocus also sets it, so opening a file stops this auto-switch.
	/// </summary>
	bool zz_HaveOneTimeAutoSwitchedToGraph;
	/// <summary>
	/// One-shot flag for the automatic move to the logger tab when the first logger appears; it is
	/// independent of the graph flag.
	/// </summary>
	bool zz_HaveOneTimeAutoSwitchedToLogger;
	/// <summary>
	/// Created by PrepFileWatchers; its WatchedFileChangedEnd event drives OnFileChanged.
	/// </summary>
	CommandLineFileWatcher zz_CommandLineFileWatcher; // needed to stay alive
	#endregion Member Data
	/// <summary>
	/// The view model must exist before the bindings below, because most of them subscribe MainVM
	/// methods directly. The single variable cb is reassigned for each binding, and every binding
	/// is added to this window's CommandBindings.
	/// </summary>
	public MainWindow() {
		this.InitializeComponent();
		this.DataContext = new MainVM();
		(this.DataContext as MainVM).MainWindowTitle = "ACR TrendReader Jr";
		CommandBinding cb = new CommandBinding(MWCommands.MaxMainWindow);
		cb.Executed += MaxMainWindow_Executed;
		cb.CanExecute += MaxMainWindow_CanExecute;
		this.CommandBindings.Add(cb);

		cb = new CommandBinding(MWCommands.MinMainWindow);
		cb.Executed += MinMainWindow_Executed;
		cb.CanExecute += MinMainWindow_CanExecute;
		this.CommandBindings.Add(cb);

		cb = new CommandBinding(MWCommands.CloseMainWindow);
		cb.Executed += CloseMainWindow_Executed;
		cb.CanExecute += CloseMainWindow_CanExecute;
		this.CommandBindings.Add(cb);

		cb = new CommandBinding(MWCommands.FileOpen);
		cb.Executed += FileOpen_Executed;
		cb.CanExecute += FileOpen_CanExecute;
		this.CommandBindings.Add(cb);

		cb = new CommandBinding(MWCommands.FileClose);
		cb.Executed += FileClose_Executed;
		cb.CanExecute += FileClose_CanExecute;
		this.CommandBindings.Add(cb);

		// From here on, both Executed and CanExecute belong to MainVM, so the view model alone
		// decides when the logger commands are enabled.
		cb = new CommandBinding(MWCommands.ToolsBackupLogger);
		cb.Executed += (this.DataContext as MainVM).ToolsBackupLogger_Executed;
		cb.CanExecute += (this.DataContext as MainVM).ToolsBackupLogger_CanExecute;
		this.CommandBindings.Add(cb);

		cb = new CommandBinding(MWCommands.ToolsClearLogger);
		cb.Executed += (this.DataContext as MainVM).ToolsClearLogger_Executed;
		cb.CanExecute += (this.DataContext as MainVM).ToolsClearLogger_CanExecute;
		this.CommandBindings.Add(cb);

		cb = new CommandBinding(MWCommands.DetectLoggers);
		cb.Executed += (this.DataContext as MainVM).DetectLoggers_Executed;
		cb.CanExecute += (this.DataContext as MainVM).DetectLoggers_CanExecute;
		this.CommandBindings.Add(cb);

		cb = new CommandBinding(MWCommands.ContactLogger);
		cb.Executed += (this.DataContext as MainVM).ContactLogger_Executed;
		cb.CanExecute += (this.DataContext as MainVM).ContactLogger_CanExecute;
		this.CommandBindings.Add(cb);
		cb = new CommandBinding(MWCommands.GetPrimeSettings);
		cb.Executed += (this.DataContext as MainVM).GetPrimeSettings_Executed;
		cb.CanExecute += (this.DataContext as MainVM).GetPrimeSettings_CanExecute;
		this.CommandBindings.Add(cb);
		cb = new CommandBinding(MWCommands.GetSettingsA);
		cb.Executed += (this.DataContext as MainVM).GetSettingsA_Executed;
		cb.CanExecute += (this.DataContext as MainVM).GetSettingsA_CanExecute;
		this.CommandBindings.Add(cb);
		cb = new CommandBinding(MWCommands.GetSettingsB);
		cb.Executed += (this.DataContext as MainVM).GetSettingsB_Executed;
		cb.CanExecute += (this.DataContext as MainVM).GetSettingsB_CanExecute;
		this.CommandBindings.Add(cb);

		cb = new CommandBinding(MWCommands.GetChannelTitle);
		cb.Executed += (this.DataContext as MainVM).GetChannelTitle_Executed;
		cb.CanExecute += (this.DataContext as MainVM).GetChannelTitle_CanExecute;
		this.CommandBindings.Add(cb);

		cb = new CommandBinding(MWCommands.GetClockSettings);
		cb.Executed += (this.DataContext as MainVM).GetClockSettings_Executed;
		cb.CanExecute += (this.DataContext as MainVM).GetClockSettings_CanExecute;
		this.CommandBindings.Add(cb);
		cb = new CommandBinding(MWCommands.GetSpecificAddress);
		cb.Executed += (this.DataContext as MainVM).GetSpecificAddress_Executed;
		cb.CanExecute += (this.DataContext as MainVM).GetSpecificAddress_CanExecute;
		this.CommandBindings.Add(cb);

		cb = new CommandBinding(MWCommands.StartStopLogger);
		cb.Executed += (this.DataContext as MainVM).StartStopLogger_Executed;
		cb.CanExecute += (this.DataContext as MainVM).StartStopLogger_CanExecute;
		this.CommandBindings.Add(cb);

		cb = new CommandBinding(MWCommands.SetSettingsA);
		cb.Executed += (this.DataContext as MainVM).SetSettingsA_Executed;
		cb.CanExecute += (this.DataContext as MainVM).SetSettingsA_CanExecute;
		this.CommandBindings.Add(cb);
		cb = new CommandBinding(MWCommands.SetSettingsB);
		cb.Executed += (this.DataContext as MainVM).SetSettingsB_Executed;
		cb.CanExecute += (this.DataContext as MainVM).SetSettingsB_CanExecute;
		this.CommandBindings.Add(cb);
		cb = new CommandBinding(MWCommands.SetChannelTitle);
		cb.Executed += (this.DataContext as MainVM).SetChannelTitle_Executed;
		cb.CanExecute += (this.DataContext as MainVM).SetChannelTitle_CanExecute;
		this.CommandBindings.Add(cb);
		cb = new CommandBinding(MWCommands.SetRTClock);
		cb.Executed += (this.DataContext as MainVM).SetRTClock_Executed;
		cb.CanExecute += (this.DataContext as MainVM).SetRTClock_CanExecute;
		this.CommandBindings.Add(cb);
		cb = new CommandBinding(MWCommands.SetCalibration);
		cb.Executed += (this.DataContext as MainVM).SetCalibration_Executed;
		cb.CanExecute += (this.DataContext as MainVM).SetCalibration_CanExecute;
		this.CommandBindings.Add(cb);
		cb = new CommandBinding(MWCommands.SetSerialNumber);
		cb.Executed += (this.DataContext as MainVM).SetSerialNumber_Executed;
		cb.CanExecute += (this.DataContext as MainVM).SetSerialNumber_CanExecute;
		this.CommandBindings.Add(cb);
		cb = new CommandBinding(MWCommands.SetChipErase);
		cb.Executed += (this.DataContext as MainVM).SetChipErase_Executed;
		cb.CanExecute += (this.DataContext as MainVM).SetChipErase_CanExecute;
		this.CommandBindings.Add(cb);
		cb = new CommandBinding(MWCommands.SetCreateTRJ);
		cb.Executed += (this.DataContext as MainVM).SetCreateTRJ_Executed;
		cb.CanExecute += (this.DataContext as MainVM).SetCreateTRJ_CanExecute;
		this.CommandBindings.Add(cb);
		cb = new CommandBinding(MWCommands.SetReAttachUSB);
		cb.Executed += (this.DataContext as MainVM).SetReAttachUSB_Executed;
		cb.CanExecute += (this.DataContext as MainVM).SetReAttachUSB_CanExecute;
		this.CommandBindings.Add(cb);
	}
	/// <summary>
	/// Closes the view model's message windows and stops the poll, so no Tick runs logger detection
	/// after the window is gone.
	/// </summary>
	protected override void OnClosed(EventArgs e) {
		(this.DataContext as MainVM).MessageWindows.Close();
		zz_MainTimer.Stop();
		base.OnClosed(e);
	}
	/// <summary>
	/// The window's HWND exists only from this point on, so the raw Windows message hook is
	/// attached here rather than in the constructor.
	/// </summary>
	protected override void OnSourceInitialized(EventArgs e) {
		base.OnSourceInitialized(e);
		// FromVisual returns the window's HwndSource, which exposes AddHook for Win32 messages.
		HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
		hwndSource.AddHook(WndProc);
	}
	/// <summary>
	/// Returns zero and never sets handled, so WPF still processes every message normally; a device
	/// arrival, pending or completed removal, or configuration change only adds a call to
	/// DetectLoggers.
	/// </summary>
	private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
		if (msg == WM_DEVICECHANGE) {
			if ((int)wParam == DBT_DEVICEARRIVAL || (int)wParam == DBT_DEVICEREMOVEPENDING || (int)wParam == DBT_DEVICEREMOVECOMPLETE || (int)wParam == DBT_CONFIGCHANGED) {
				(this.DataContext as MainVM).DetectLoggers();
			}
		}
		return IntPtr.Zero;
	}
	/// <summary>
	/// Configures the poll timer but does not start it; Window_ContentRendered starts it once the
	/// window is drawn.
	/// </summary>
	private void Window_Loaded(object sender, RoutedEventArgs e) {
		if (zz_IsLoaded == false) {
			zz_MainTimer = new DispatcherTimer();
			zz_MainTimer.Tick += MainTimer_Tick;
			// Arguments are days, hours, minutes, seconds and milliseconds, so Tick fires about
			// twice a second.
			zz_MainTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
			zz_IsLoaded = true;
		}
	}
	/// <summary>
	/// Order matters. The graph tab is shown first, and PrepFileWatchers runs before
	/// WriteCommandLineArgs, so the watcher is in place when the timestamped file is created.
	/// Polling begins last.
	/// </summary>
	private void Window_ContentRendered(object sender, EventArgs e) {
		MainTabControl.SelectedIndex = (int)EMainWindowTabs.e_GraphTab;
		PrepFileWatchers();
		MainWindow.WriteCommandLineArgs();
		zz_MainTimer.Start();
	}
	/// <summary>
	/// Each tick asks the view model to auto-detect loggers, then applies at most one switch per
	/// direction. For example, with no loggers and the logger tab showing, it moves to the graph
	/// tab and sets that flag. If a logger appears later, it moves once to the logger tab. A flag
	/// is set only when a switch actually happens, so a flag still false while already on the
	/// target tab can still switch on a later tick.
	/// </summary>
	private void MainTimer_Tick(object sender, EventArgs e) {
		if (this.DataContext != null) {
			(this.DataContext as MainVM).AutoDetectLoggers();
			if (zz_HaveOneTimeAutoSwitchedToGraph == false && (this.DataContext as MainVM).LoggerViewModels.Count < 1) {
				// Go to Graph tab if soon as MainWindow appears and no logger found IF it hasn't been done before and if already there we don't switch, as would prevent user from going back to Logger view
				if (MainTabControl.SelectedIndex != (int)EMainWindowTabs.e_GraphTab) {
					zz_HaveOneTimeAutoSwitchedToGraph = true;
					MainTabControl.SelectedIndex = (int)EMainWindowTabs.e_GraphTab;
				}
			}
			if (zz_HaveOneTimeAutoSwitchedToLogger == false && (this.DataContext as MainVM).LoggerViewModels.Count > 0) {
				// Go to Logger tab if soon as MainWindow appears and any logger found IF it hasn't been done before and if already there we don't switch, as would prevent user from going back to Graph view
				if (MainTabControl.SelectedIndex != (int)EMainWindowTabs.e_LoggerTab) {
					zz_HaveOneTimeAutoSwitchedToLogger = true;
					MainTabControl.SelectedIndex = (int)EMainWindowTabs.e_LoggerTab;
				}
			}
		}
	}
	// MainWindow Commands
	private void MaxMainWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
		e.CanExecute = true;
	}
	/// <summary>
	/// Toggles between Maximized and Normal; from Minimized it does nothing.
	/// </summary>
	private void MaxMainWindow_Executed(object sender, ExecutedRoutedEventArgs e) {
		if (this.WindowState == System.Windows.WindowState.Maximized) {
			this.WindowState = System.Windows.WindowState.Normal;
		} else if (this.WindowState == System.Windows.WindowState.Normal) {
			this.WindowState = System.Windows.WindowState.Maximized;
		}
	}
	private void MinMainWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
		e.CanExecute = true;
	}
	private void MinMainWindow_Executed(object sender, ExecutedRoutedEventArgs e) {
		// Same effect as ExecuteMinMainWindow further down.
		this.WindowState = System.Windows.WindowState.Minimized;
	}
	private void CloseMainWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
		e.CanExecute = true;
	}
	private void CloseMainWindow_Executed(object sender, ExecutedRoutedEventArgs e) {
		this.Close();
	}
	// File Commands

	private void FileOpen_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
		e.CanExecute = true;
	}
	
	/// <summary>
	/// The dialog starts in the Documents folder and lists only .trj files. Any exception from the
	/// dialog or from OpenTRJFile is reported through SendError instead of propagating.
	/// </summary>
	private void FileOpen_Executed(object sender, ExecutedRoutedEventArgs e) {
		try {
			// Configure open file dialog
			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			dlg.DefaultExt = ".trj"; // Default file extension
			dlg.Filter = "JR2000 Files|*.trj"; // Filter files by extension
			// Show open file dialog box
			Nullable<bool> result = dlg.ShowDialog();
			// Process open file dialog box results
			if (result == true) {
				OpenTRJFile(dlg.FileName);
			}
		
		} catch (Exception ex) {
			(this.DataContext as MainVM).SendError(ex);
		}
	}
	/// <summary>
	/// Splits the full path on backslashes: for "E:\data\run.trj", trjdrive is "E:" and trjfilename
	/// is "run.trj". A GraphVM is built from the file and added to the graph list, then focused. If
	/// the file's drive equals the drive GetDriveID returns for that logger's serial number, the
	/// user is asked whether to save a DLF copy under a name from GetNewFileName. Exceptions
	/// propagate; every caller here catches them.
	/// </summary>
	private void OpenTRJFile(string fn) {
		string[] pathParts = fn.Split(new Char[] { '\\' });
		string trjdrive = pathParts[0];
		string trjfilename = pathParts[pathParts.Length - 1];
		GraphVM gvm = new GraphVM(fn, trjfilename, null, null, null, null);
		MainVM vm = (this.DataContext as MainVM);
		// Reads the serial number from the first file object's first logger object. Indexing [0]
		// throws if either collection is empty, and the callers' catch blocks report it.
		uint loggerid = (uint)gvm.GraphFileObjects[0].GraphLoggerObjects[0].SerialNo;
		vm.GraphViewModels.Add(gvm);
		// The graph is added and focused before the save prompt, so it stays open whether or not
		// the user agrees to save.
		FileOpenedFocus();
		if (JR2KComms.GetDriveID(loggerid) == trjdrive) {
			// move from logger drive to logger drive, save as dlf on logger in trj folder
			string dlfFileName = vm.GetNewFileName(loggerid, "DLF");
			if (ACRDialog.ShowMessage("File Not Saved!", "Save to " + dlfFileName, Application.Current.Resources["DialogBackground"] as SolidColorBrush, this) == true) {
				gvm.SaveToDLF(dlfFileName);
			}
		}
	}
	/// <summary>
	/// Shows the graph tab, selects the last graph (the one just added), scrolls to it, focuses its
	/// container and sizes its GraphView to the list box height. Any failure, such as a container
	/// not yet generated, is swallowed so opening the file still succeeds.
	/// </summary>
	private void FileOpenedFocus() {
		try {
			// Go to Graph view
			if (MainTabControl.SelectedIndex != (int)EMainWindowTabs.e_GraphTab) {
				MainTabControl.SelectedIndex = (int)EMainWindowTabs.e_GraphTab;
				zz_HaveOneTimeAutoSwitchedToGraph = true;
			}
			int ii = GraphViewModelsListBox.Items.Count - 1;
			GraphViewModelsListBox.SelectedIndex = ii;
			GraphViewModelsListBox.ScrollIntoView(GraphViewModelsListBox.SelectedItem);
			// Give a few ticks for the listbox to update the UI
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
			// Retrieve the selected element & focus it
			ListBoxItem lbi = (ListBoxItem)GraphViewModelsListBox.ItemContainerGenerator.ContainerFromIndex(ii);
			lbi.Focus();
			GraphView gv = FindVisualChild<GraphView>(lbi);
			gv.Height = GraphViewModelsListBox.ActualHeight;
		} catch (Exception) {
		}

	}
	/// <summary>
	/// Enabled only on the graph tab, when there are graphs and both the graph list and the image
	/// list have a selection.
	/// </summary>
	private void FileClose_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
		e.Handled = true;
		e.CanExecute = false;
		if (MainTabControl.SelectedIndex == (int)EMainWindowTabs.e_GraphTab && GraphViewModelsListBox.Items.Count > 0 && GraphViewModelsListBox.SelectedIndex >= 0 && GraphViewModelsImageListBox.SelectedIndex >= 0) {
			e.CanExecute = true;
		} 
	}

	/// <summary>
	/// The prompt shows the path of the item selected in the image list, and on confirmation the
	/// item at the graph list's selected index is removed from GraphViewModels. Cancelling leaves
	/// the list unchanged.
	/// </summary>
	private void FileClose_Executed(object sender, ExecutedRoutedEventArgs e) {
		if (GraphViewModelsListBox.Items.Count > 0) {
			string fn = (this.DataContext as MainVM).GraphViewModels[GraphViewModelsImageListBox.SelectedIndex].FilePathToOpen;
			ACRDialog ad = new ACRDialog() {
				Owner = this,
				TitleText = { Text = "File Close" },
				Message = { Text = "Close " + fn + "?" },
			};
			bool? result = ad.ShowDialog();
			if (result == true) {
				// Purge the file
				(this.DataContext as MainVM).GraphViewModels.RemoveAt(GraphViewModelsListBox.SelectedIndex);
			}
			e.Handled = true;
		}
	}
	/// <summary>
	/// Prints to the default queue in portrait orientation. On the graph tab with graphs present,
	/// only the selected graph's Canvas is printed, rotated 90 degrees and laid out to the
	/// printable area less a 24-unit margin. For an 816 by 1056 area, it is measured at 792 by 1032
	/// and arranged at (24, 24). Otherwise the whole window is printed.
	/// </summary>
	private void PrintCommand_Execute(object sender, ExecutedRoutedEventArgs e) {
		PrintDialog pd = new PrintDialog();
		pd.PrintQueue = LocalPrintServer.GetDefaultPrintQueue();
		pd.PrintTicket = pd.PrintQueue.DefaultPrintTicket;
		pd.PrintTicket.PageOrientation = PageOrientation.Portrait;
		RotateTransform rotateTransform = new RotateTransform(90);
		Nullable<Boolean> x = pd.ShowDialog();
		if (x == true) {
			Visual v = this;
			// These keep the Canvas's on-screen transform and size so they can be restored after
			// printing; they stay at their defaults when the whole window is printed.
			Transform originalTransform = null;
			Size originalSize = Size.Empty;
			if (MainTabControl.SelectedIndex == (int)EMainWindowTabs.e_GraphTab && GraphViewModelsListBox.Items.Count > 0) {
				int printMargin = 24;
				Size fudgesize = new Size(pd.PrintableAreaWidth - printMargin, pd.PrintableAreaHeight - printMargin); // Dynamically get Width/Height
				v = FindVisualChild<Canvas>(GraphViewModelsListBox.ItemContainerGenerator.ContainerFromIndex(GraphViewModelsListBox.SelectedIndex)); // Hack because the naming scheme get confused by resource ref
				originalTransform = (v as Canvas).LayoutTransform;
				originalSize = (v as Canvas).RenderSize;
				(v as Canvas).LayoutTransform = rotateTransform;
				(v as Canvas).Measure(fudgesize);
				(v as Canvas).Arrange(new Rect(printMargin, printMargin, fudgesize.Width, fudgesize.Height));
				(v as Canvas).UpdateLayout();
			}
			// When v is still the window, the v is Canvas test below fails, so nothing is
			// restored.
			pd.PrintVisual(v, "Printing all");
			// The on-screen graph gets back its own transform and size.
			if (v is Canvas) {
				(v as Canvas).LayoutTransform = originalTransform;
				(v as Canvas).Measure(originalSize);
				(v as Canvas).Arrange(new Rect(0, 0, originalSize.Width, originalSize.Height));
				(v as Canvas).UpdateLayout();
			}
		}
	}
	private void PrintCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
		e.CanExecute = true;
		e.Handled = true;
	}

	/// <summary>
	/// Ctrl+Z style undo acts only on zoom, for the graph selected in the list box.
	/// </summary>
	private void UndoCommand_Execute(object sender, ExecutedRoutedEventArgs e) {
		UndoLastZoom();
	}

	private void UndoCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
		e.CanExecute = IsUndoLastZoomCapable();
		e.Handled = true;
	}
	/// <summary>
	/// True only on the graph tab with a graph selected; if the controls cannot be queried, the
	/// catch leaves the result false.
	/// </summary>
	private bool IsUndoLastZoomCapable() {
		bool vv = false;
		try {
			vv = (MainTabControl.SelectedIndex == (int)EMainWindowTabs.e_GraphTab && GraphViewModelsListBox.SelectedItem != null);
		} catch (Exception) {
		}
		return vv;
	}
	private void UndoLastZoom() {
		(GraphViewModelsListBox.SelectedItem as GraphVM).UndoLastZoom();
	}

	/// <summary>
	/// Ctrl+Z from either Control key on the graph tab, under the same guard as
	/// UndoCommand_CanExecute.
	/// </summary>
	private void GraphTab_KeyDown(object sender, KeyEventArgs e) {
		if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
			if (e.Key == Key.Z) {
				// ctrl -z pressed
				if (IsUndoLastZoomCapable() == true) {
					UndoLastZoom();
				}
			}
		}
	}

	/// <summary>
	/// Uses the VirtualizingStackPanel's VerticalOffset, which counts items when the panel scrolls
	/// by item, so its integer part is the first visible index. It returns -1 when there is no list
	/// box or no such panel.
	/// </summary>
	private int FirstVisibleItemIndexInListBox(ListBox lb) {
		int ii = -1;
		if (lb != null) {
			VirtualizingStackPanel vsp = FindVisualChild<VirtualizingStackPanel>(lb);
			if (vsp != null) {
				ii = (int)vsp.VerticalOffset;
			}
		}
		return ii;
	}

	/// <summary>
	/// Depth-first search in visual-tree order: each child is tested, then its whole subtree is
	/// searched before the next sibling. If a Border's first child is a Grid holding a Canvas and
	/// its second child is a Canvas, the Grid's Canvas is returned. It returns null if no
	/// descendant is a T.
	/// </summary>
	public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
	{
		DependencyObject wanted = null;
		int Children = VisualTreeHelper.GetChildrenCount(obj);
		for (int i = 0; i < Children; i++)
		{
			wanted = VisualTreeHelper.GetChild(obj, i);
			if (wanted is T)
				break;
			wanted = FindVisualChild<T>(wanted);
			if (wanted != null)
				break;
		}
		if (wanted != null)
			return (T)wanted;
		else
			return null;

	}

	/// <summary>
	/// The calibration-wizard setting is reset only when arguments exist; with none, the stored
	/// setting is left as it was.
	/// </summary>
	public void CommandLineChecks(StartupEventArgs e) {
		if (e.Args != null && e.Args.Length > 0) {
			// Cleared once, so only a /showCalWiz among the arguments turns the wizard on.
			Properties.Settings.Default.ShowCalibrationWizard = false;
			for (int ii = 0; ii < e.Args.Length; ii++) {
				CommandLineChecksForArg(e.Args[ii]);
			}
		}
	}
	/// <summary>
	/// Switches are tried first; otherwise an argument is opened only if it names an existing file
	/// ending in .trj, compared case-insensitively. Any other argument is ignored.
	/// </summary>
	private bool CommandLineChecksForArg(string aa_Arg) {
		bool vv_UpperCommandHandled = false;
		// Each argument is guarded on its own, so a failing one is reported and does not stop the
		// rest.
		try {
			if (aa_Arg != null && aa_Arg.Length > 0) {
				if (CommandLineChecksForSwitch(aa_Arg) == true) {
				} else if (File.Exists(aa_Arg) == true && aa_Arg.EndsWith(".trj", System.StringComparison.InvariantCultureIgnoreCase)) {
					OpenTRJFile(aa_Arg);
				}
			}
		} catch(Exception ex) {
			(this.DataContext as MainVM).SendError(ex);
		}
		return vv_UpperCommandHandled;
	}

	/// <summary>
	/// Matching uses case-sensitive Contains, so a switch embedded in a longer argument also
	/// counts, and the first match in array order wins. A position in this array is compared with
	/// ECommandeLineCommands values, so the array order must follow that enum. For "/showCalWiz",
	/// the wizard setting is turned on.
	/// </summary>
	private bool CommandLineChecksForSwitch(string aa_Arg) {
		bool vv_UpperCommandHandled = false;
		try {
			string[] switches = {
				"/verbose",
				"/showCalWiz",
			};
			for (int ii = 0; ii < switches.Length; ii++) {
				if (aa_Arg.Contains(switches[ii])) {
					// was one of these strings
					vv_UpperCommandHandled = true;
					if (ii == (int)ECommandeLineCommands.e_Verbose) {
						// do nothing because other code will handle it
					} else if (ii == (int)ECommandeLineCommands.e_ShowCalWiz) {
						Properties.Settings.Default.ShowCalibrationWizard = true;
					}
					break;
				}
			}
		} catch (Exception) {
		}
		return vv_UpperCommandHandled;
	}

	/// <summary>
	/// Writes every process argument, with the executable path first, one per line, to a new
	/// timestamped file in Documents. Failures are ignored.
	/// </summary>
	public static void WriteCommandLineArgs() {
		try {
			string[] OrigArgs = Environment.GetCommandLineArgs();
			TextWriter tw = new StreamWriter(GetCommandLineFilePath());
			if (OrigArgs != null && OrigArgs.Length > 0) {
				// Write the string array file
				for (int ii = 0; ii < OrigArgs.Length; ii++) {
					tw.WriteLine(OrigArgs[ii]);
				}
			}
			tw.Close();
		} catch {
			// ignore errors
		}
	}

	/// <summary>
	/// Returns the first argument containing ".trj" in any case, converted to upper case, so
	/// "c:\a\b.trj" comes back as "C:\A\B.TRJ". It returns an empty string if there is none.
	/// </summary>
	public static string GetCommandLineTRJFile() {
		string vv_FilePath = "";
		try {
			string[] OrigArgs = Environment.GetCommandLineArgs();
			foreach (string aa_Arg in OrigArgs) {
				string vv_Arg = aa_Arg.ToUpper();
				if (vv_Arg.Contains(".TRJ")) {
					vv_FilePath = vv_Arg;
					break;
				}
			}
		} catch {
			// ignore errors
		}
		return vv_FilePath;
	}

	/// <summary>
	/// Writes the same line format as WriteCommandLineArgs. The reader skips the first line, so
	/// callers must put a placeholder or program path in element 0.
	/// </summary>
	public static void WritePseudoCommandLineArg(string[] aa_PseudoArgs) {
		try {
			TextWriter tw = new StreamWriter(GetCommandLineFilePath());
			if (aa_PseudoArgs != null && aa_PseudoArgs.Length > 0) {
				// Write the string array file
				for (int ii = 0; ii < aa_PseudoArgs.Length; ii++) {
					tw.WriteLine(aa_PseudoArgs[ii]);
				}
			}
			tw.Close();
		} catch {
			// ignore errors
		}
	}

	/// <summary>
	/// The name is the current UTC tick count plus ".jrfw", so each call yields a new file in
	/// Documents. On failure it returns an empty string, and the StreamWriter in the callers then
	/// throws into their catch.
	/// </summary>
	private static string GetCommandLineFilePath() {
		string vv_FilePath = "";
		try {
			string vv_DirPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			string vv_FileName = DateTime.UtcNow.Ticks + ".jrfw";
			vv_FilePath = Path.Combine(vv_DirPath, vv_FileName); // Arbitrary filename
		} catch {
		}
		return vv_FilePath;
	}

	/// <summary>
	/// Watches the Documents folder, where the command-line files are written. If setup fails, the
	/// field stays null and no command file is ever processed.
	/// </summary>
	private void PrepFileWatchers() {
		try {
			string vv_DirPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			zz_CommandLineFileWatcher = new CommandLineFileWatcher(vv_DirPath);
			zz_CommandLineFileWatcher.WatchedFileChangedEnd += new CommandLineFileWatcher.WatchedFileChangedEndHandler(OnFileChanged);
		} catch {
		}
	}

	/// <summary>
	/// Watcher events may arrive off the UI thread; this runs the handler synchronously on the
	/// window's dispatcher because it touches controls.
	/// </summary>
	private void OnFileChanged(object sender, FileSystemEventArgs e) {
		try {
			if (this.Dispatcher.Thread.Equals(Thread.CurrentThread)) {
				OnFileChangedDispatched(sender, e);
			} else {
				this.Dispatcher.Invoke((Action)(() => {
					OnFileChangedDispatched(sender, e);
				}));
			}
		} catch {
		}
	}
	/// <summary>
	/// Reads the file line by line, with ii counting lines. The first line holds the program path
	/// from WriteCommandLineArgs and is skipped. Later lines are applied as switches or opened as
	/// existing .trj files. For the lines "app.exe", "/showCalWiz" and "D:\x.trj", the wizard is
	/// enabled and x.trj is opened. The file is then closed and deleted.
	/// </summary>
	private void OnFileChangedDispatched(object sender, FileSystemEventArgs e) {
		try {
			StreamReader sr = File.OpenText(e.FullPath);
			String input;
			int ii = 0;
			while ((input = sr.ReadLine()) != null) {
				ii += 1;
				if (ii > 1) {
					// Now used as if it were command line args, good for up to 2^32 trj to open at once
					// since the first was written by WriteCommandLineArgs()
					if (input != null && input.Length > 0 && CommandLineChecksForSwitch(input) == false) {
						// not a switch so try to open it
						if (File.Exists(input) && input.EndsWith(".trj", System.StringComparison.InvariantCultureIgnoreCase)) {
							// A file that fails to open is reported, and the rest are still read.
							try {
								OpenTRJFile(input);
							} catch (Exception ex) {
								(this.DataContext as MainVM).SendError(ex);
							}
						}
					}

				}
			}
			// One line or none means there were no arguments to apply, so the window is only
			// restored.
			if (ii <= 1) {
				// No trj/args to process, so this single start was to front window the app
				CommandLineResize();
			}
			sr.Close();
			File.Delete(e.FullPath);
		} catch {
		}
	}
	/// <summary>
	/// Brings a minimized window back maximized; any other state is left alone.
	/// </summary>
	private void CommandLineResize() {
		try {
			if (this.WindowState == System.Windows.WindowState.Minimized) {
				this.WindowState = System.Windows.WindowState.Maximized;
			}
		} catch {
		}
	}
	/// <summary>
	/// Same behaviour as CloseMainWindow_Executed, provided as a separate handler pair.
	/// </summary>
	public void ExecuteCloseMainWindow(Object sender, ExecutedRoutedEventArgs e) {
		this.Close();
	}
	private void CanExecuteCloseMainWindow(Object sender, CanExecuteRoutedEventArgs e) {
		e.CanExecute = true;
	}
	// WindowBar Commands
	public void ExecuteMaxMainWindow(Object sender, ExecutedRoutedEventArgs e) {
		if (this.WindowState == System.Windows.WindowState.Maximized) {
			this.WindowState = System.Windows.WindowState.Normal;
		} else if (this.WindowState == System.Windows.WindowState.Normal) {
			this.WindowState = System.Windows.WindowState.Maximized;
		}
	}
	private void CanExecuteMaxMainWindow(Object sender, CanExecuteRoutedEventArgs e) {
		e.CanExecute = true;
	}
	public void ExecuteMinMainWindow(Object sender, ExecutedRoutedEventArgs e) {
		this.WindowState = System.Windows.WindowState.Minimized;
	}
	private void CanExecuteMinMainWindow(Object sender, CanExecuteRoutedEventArgs e) {
		e.CanExecute = true;
	}
	/// <summary>
	/// CanExecuteGenericMenuPlaceHolderEvent always reports false, so anything bound to this pair
	/// stays disabled.
	/// </summary>
	public void ExecuteGenericMenuPlaceHolderEvent(Object sender, ExecutedRoutedEventArgs e) {
		(this.DataContext as MainVM).SendMemo("ExecuteGenericMenuPlaceHolderEvent", "Hello", EMediatedMessageTypes.UnmarkedInfo);
	}
	private void CanExecuteGenericMenuPlaceHolderEvent(Object sender, CanExecuteRoutedEventArgs e) {
		e.CanExecute = false;
	}
	private void AboutMenuItem_Click(object sender, RoutedEventArgs e) {
	}
	private void GraphViewModelsListBox_SizeChanged(object sender, SizeChangedEventArgs e) {
		// Force resizes on all GraphCanvases
		for (int ii = 0; ii < GraphViewModelsListBox.Items.Count; ii++) {
			// Keeps every graph the height of the list box whenever the list box resizes. Items
			// with no container yet (not realized) have no graph to resize.
			DependencyObject container = GraphViewModelsListBox.ItemContainerGenerator.ContainerFromIndex(ii);
			GraphView gv = container == null ? null : FindVisualChild<GraphView>(container);
			if (gv != null)
				gv.Height = GraphViewModelsListBox.ActualHeight;
		}
	}
	/// <summary>
	/// Moves keyboard focus to the container of the selected logger. If the container cast or
	/// lookup fails, the exception is swallowed and focus stays where it was.
	/// </summary>
	private void LoggerViewModelsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
		try {
			if (LoggerViewModelsListBox.HasItems) {
				if (LoggerViewModelsListBox.SelectedItem != null) {
					ListBoxItem lbi = (ListBoxItem)LoggerViewModelsListBox.ItemContainerGenerator.ContainerFromIndex(LoggerViewModelsListBox.SelectedIndex);
					lbi.Focus();
				} else {
					if (LoggerViewModelsListBox.SelectedIndex >= 0 && LoggerViewModelsListBox.SelectedIndex < LoggerViewModelsListBox.Items.Count) {
						ListBoxItem lbi = (ListBoxItem)LoggerViewModelsListBox.ItemContainerGenerator.ContainerFromIndex(LoggerViewModelsListBox.SelectedIndex);
						lbi.Focus();
					}
				}
			}
		} catch {
		}
	}
	/// <summary>
	/// Keeps keyboard focus on the selected graph's container, even when only the index survives a
	/// resize.
	/// </summary>
	private void GraphViewModelsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
		try {
			if (GraphViewModelsListBox.HasItems) {
				if (GraphViewModelsListBox.SelectedItem != null) {
					ListBoxItem lbi = (ListBoxItem)GraphViewModelsListBox.ItemContainerGenerator.ContainerFromIndex(GraphViewModelsListBox.SelectedIndex);
					lbi.Focus();
				} else {
					// You're here because GraphViewmodelsListBox was just resized while this was in focus
					// assumes this is called just before GraphListBoxSizeChanged
					if (GraphViewModelsListBox.SelectedIndex >= 0 && GraphViewModelsListBox.SelectedIndex < GraphViewModelsListBox.Items.Count) {
						ListBoxItem lbi = (ListBoxItem)GraphViewModelsListBox.ItemContainerGenerator.ContainerFromIndex(GraphViewModelsListBox.SelectedIndex);
						lbi.Focus();
					}
				}
			}
		} catch {
		}
	}

	/// <summary>
	/// Saves the selected graph back to the path it was opened from, overwriting that file.
	/// </summary>
	private void SaveCommand_Execute(object sender, ExecutedRoutedEventArgs e) {
		if (MainTabControl.SelectedIndex == (int)EMainWindowTabs.e_GraphTab && GraphViewModelsListBox.Items.Count > 0) {
			GraphVM gvm = (this.DataContext as MainVM).GraphViewModels[GraphViewModelsListBox.SelectedIndex];
			string fn = gvm.FilePathToOpen;
			gvm.SaveToTRJ(fn);
		}
	}

	/// <summary>
	/// Enabled on the graph tab whenever a graph is selected.
	/// </summary>
	private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
		e.Handled = true;
		e.CanExecute = false;
		if (MainTabControl.SelectedIndex == (int)EMainWindowTabs.e_GraphTab && GraphViewModelsListBox.Items.Count > 0 && GraphViewModelsListBox.SelectedIndex >= 0) {
			e.CanExecute = true;
		}
	}

	/// <summary>
	/// The dialog starts with the current path and asks before overwriting; "TRJ" is appended when
	/// the user types no extension. The chosen path is used only for this save.
	/// </summary>
	private void SaveAsCommand_Execute(object sender, ExecutedRoutedEventArgs e) {
		if (MainTabControl.SelectedIndex == (int)EMainWindowTabs.e_GraphTab && GraphViewModelsListBox.Items.Count > 0) {
			GraphVM gvm = (this.DataContext as MainVM).GraphViewModels[GraphViewModelsListBox.SelectedIndex];
			string fn = gvm.FilePathToOpen;
			Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.FileName = fn;
			dlg.DefaultExt = "TRJ"; // Default file extension
			dlg.Filter = "JR2000 Files|*.trj"; // Filter files by extension
			dlg.OverwritePrompt = true;

			// Show save file dialog box
			if (dlg.ShowDialog().Value) {
				fn = dlg.FileName;
				gvm.SaveToTRJ(fn);
			}
		}
	}
}
}
