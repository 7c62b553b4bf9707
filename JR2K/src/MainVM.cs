/*
 * Finds USB data loggers, keeps one LoggerVM per device path in LoggerViewModels, and runs read
 * and write commands against the chosen logger for a WPF window. Most logger commands check and
 * set the logger's IsLoggerCommunicating flag on the calling thread, run a matching *Async worker
 * through Task.Run, and clear the flag afterwards, so a second command for the same logger is
 * ignored while one is pending. Memos, errors, diagnostics and status lines all become
 * ACREventArgs raised upward through ACREventAbove. Events from child LoggerVMs are relayed
 * upward, and events meant for them go down through ACREventBelow. Mediator callbacks registered
 * in the constructor let other components send memos, errors, and clear or backup requests into
 * this class.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Windows.Input;
using System.Reflection;
using System.Windows.Media;
using System.Windows;
using System.Diagnostics;

namespace ACR.JR2K
{
	public class MainVM :INotifyPropertyChanged
	{
		#region EventHandlers
        /// <summary>
        /// Raised toward the owner of this view model; PostACRMsg, the SelectedGraphViewModel
        /// change handler and events relayed from child LoggerVMs all arrive here.
        /// </summary>
        public event EventHandler<ACREventArgs> ACREventAbove;
        /// <summary>
        /// Raised toward child LoggerVMs; DetectLoggers subscribes each new LoggerVM's
        /// ACREventListenerAbove to this event through WeakEventManager.
        /// </summary>
        public event EventHandler<ACREventArgs> ACREventBelow;

        #endregion

        #region Members
        private String zz_MainWindowTitle = "ACR TrendReader Jr";
        private ObservableCollection<LoggerVM> zz_LoggerViewModels = new ObservableCollection<LoggerVM>();
        private ObservableCollection<GraphVM> zz_GraphViewModels = new ObservableCollection<GraphVM>();
        private LoggerVM zz_SelectedLoggerViewModel;
        private GraphVM zz_SelectedGraphViewModel;
        /// <summary>
        /// Converter handed to each LoggerVM that DetectLoggers creates, through that LoggerVM's
        /// LocalTempConverter.
        /// </summary>
        private TemperatureConverter _mainTempConverter = new TemperatureConverter();
        public DateTimeFormatConverter MainDateTimeConverter = new DateTimeFormatConverter();
        public readonly MessageWindow MessageWindows = new MessageWindow(); // Instantiate MessageWindow once for app
        /// <summary>
        /// When true, ClearLoggerAsync turns the logger's absolute DelayStartTime into a relative
        /// DelayStart in seconds before SettingsA is uploaded.
        /// </summary>
        public bool UseAbsoluteStartTime;
        public const int MAXLOGGERVIEWMODELS = 8;
        public const int MAXGRAPHVIEWMODELS = 8;
		#endregion

		/// <summary>
		/// Registers the mediator callbacks and listens to this object's own PropertyChanged, so
		/// that a SelectedGraphViewModel change is re-raised as an upward SelectedGraphChanged
		/// event.
		/// </summary>
		public MainVM()
		{
			AddMediatorCallbacks();
			PropertyChanged += MainVM_PropertyChanged;
		}

        /// <summary>
        /// Plain property with no change notification; replacing the converter does not touch
        /// LoggerVMs created earlier, which keep the one DetectLoggers gave them.
        /// </summary>
        public TemperatureConverter MainTempConverter
        {
            get { return _mainTempConverter; }
            set { _mainTempConverter = value; }
        }

        #region Properties

		public String MainWindowTitle
		{
            get { return zz_MainWindowTitle; }
			set 
			{ 
				zz_MainWindowTitle = value;
				OnPropertyChanged("MainWindowTitle");
			}
		}
        /// <summary>
        /// Replacing the whole collection raises LoggerViewModels; adding and removing items relies
        /// on ObservableCollection's own change notifications instead.
        /// </summary>
        public ObservableCollection<LoggerVM> LoggerViewModels
        {
            get{ return zz_LoggerViewModels; }
            set
            {
                zz_LoggerViewModels = value;
                OnPropertyChanged("LoggerViewModels");
            }
         }
        public ObservableCollection<GraphVM> GraphViewModels
        {
            get { return zz_GraphViewModels; }
            set
            {
                zz_GraphViewModels = value;
                OnPropertyChanged("GraphViewModels");
            }
        }
        /// <summary>
        /// CanExecuteOnLoggerCheck fills this when it is empty, and it is the target of every menu
        /// command and of the mediator clear and backup callbacks.
        /// </summary>
        public LoggerVM SelectedLoggerViewModel
        {
            get{ return zz_SelectedLoggerViewModel; }
            set
            {
                zz_SelectedLoggerViewModel = value;
                OnPropertyChanged("SelectedLoggerViewModel");
            }
        }
        public GraphVM SelectedGraphViewModel
        {
            get { return zz_SelectedGraphViewModel; }
            set
            {
                zz_SelectedGraphViewModel = value;
                // The diagnostic goes out before PropertyChanged, so listeners see it ahead of the
                // SelectedGraphChanged event that MainVM_PropertyChanged raises.
                DebugMsg("SelectedGraphViewModel", "GVMTitle:" + value.MainGraphTitle);
                OnPropertyChanged("SelectedGraphViewModel");
            }
        }

        #endregion

        #region NotifyChanged Implementation

        // Declare the event
        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string propertyName)
        {
            // Raise the PropertyChanged event, passing the name of the property whose value has changed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region AppendGraphVM functions
        /// <summary>
        /// Handles this object's own PropertyChanged. Only SelectedGraphViewModel is forwarded, as
        /// an ACREventArgs carrying the new graph view model; all other property names are ignored.
        /// </summary>
        private void MainVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedGraphViewModel":
                    ACREventArgs aaE = new ACREventArgs();
                    aaE.EventType = ACREventTypes.SelectedGraphChanged;
                    aaE.EventData = this.SelectedGraphViewModel;
                    OnACREventAbove(aaE);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Send Memo and Error Functions

        /// <summary>
        /// Every SendMemo overload builds a MemoArgs and funnels into SendMemo(MemoArgs), which
        /// posts it upward.
        /// </summary>
        public void SendMemo(String aa_Msg)
        {
            SendMemo(new MemoArgs(aa_Msg));
        }
        public void SendMemo(String aa_Msg, EMediatedMessageTypes aa_MsgType)
        {
            SendMemo(new MemoArgs(aa_Msg, aa_MsgType));
        }
        public void SendMemo(String aa_MsgHeader, String aa_Msg, EMediatedMessageTypes aa_MsgType)
        {
            SendMemo(new MemoArgs(aa_MsgHeader, aa_Msg, aa_MsgType));
        }
        public void SendMemo(String aa_MsgHeader, String aa_MsgHeaderResourced, String aa_Msg, String aa_MsgResourced, EMediatedMessageTypes aa_MsgType)
        {
            SendMemo(new MemoArgs(aa_MsgHeader, aa_MsgHeaderResourced, aa_Msg, aa_MsgResourced, aa_MsgType));
        }

        public void SendMemo(MemoArgs aa_MsgArgs)
        {
            // The cast keeps the numeric value, so each EMediatedMessageTypes member must share
            // its value with the intended ACREventTypes member. The header and the text travel as
            // a two-element string array.
            PostACRMsg((ACREventTypes)aa_MsgArgs.MsgType, new string[] { aa_MsgArgs.MsgHeader, aa_MsgArgs.Msg });
        }
        public void SendError(Exception excpt)
        {
            SendError(new ErrorArgs(excpt));
        }
        /// <summary>
        /// Turns one exception into three separate Error memos, all with the same header: the
        /// message plus the line from ACREventArgs.getErrLine, the failing method from TargetSite,
        /// and the stack trace.
        /// </summary>
        public void SendError(ErrorArgs aa_MsgError)
        {
            try
            {
                // When a property is null, its template is sent unformatted and still contains the
                // {0} placeholder.
                String t_ExceptionMessage = "Exception Message: {0}";
                String t_ModuleName = "A System Exception has occured on the {0} module.";
                String t_StackCall = "Stack Call: {0}";


                #region Set Exception Message
                if ((aa_MsgError.MsgError.Message != null))
                {
                    // The line number is appended after formatting, so it follows the exception
                    // text directly.
                    t_ExceptionMessage = String.Format(t_ExceptionMessage, aa_MsgError.MsgError.Message) + " line:" + ACREventArgs.getErrLine(aa_MsgError.MsgError);
                }
                #endregion

                #region Set Module Name
                // TargetSite is formatted through its ToString, which gives the method signature.
                if ((aa_MsgError.MsgError.TargetSite != null))
                {
                    t_ModuleName = String.Format(t_ModuleName, aa_MsgError.MsgError.TargetSite);
                }
                #endregion

                #region Set Stack Call
                if ((aa_MsgError.MsgError.StackTrace != null))
                {
                    t_StackCall = String.Format(t_StackCall, aa_MsgError.MsgError.StackTrace);
                }
                #endregion

                SendMemo(new MemoArgs("ACR TrendReader Jr Exception", t_ExceptionMessage, EMediatedMessageTypes.Error));
                SendMemo(new MemoArgs("ACR TrendReader Jr Exception", t_ModuleName, EMediatedMessageTypes.Error));
                SendMemo(new MemoArgs("ACR TrendReader Jr Exception", t_StackCall, EMediatedMessageTypes.Error));
            }
            catch
            {
                //Do nothing...just in case there are validation problems on the messages
            }
        }

        #endregion

        #region Mediator Pattern Callback Methods

        /// <summary>
        /// Each lambda casts the mediator payload and assigns it to a write-only property whose
        /// setter does the work; a payload of another type makes the cast throw inside the mediator
        /// call.
        /// </summary>
        private void AddMediatorCallbacks()
        {
            Mediator.Instance.Register((o) => { this.SendMemoCallback = (MemoArgs)o; }, EMediatedCallbackTypes.SendMemo);
            Mediator.Instance.Register((o) => { this.SendErrorCallback = (ErrorArgs)o; }, EMediatedCallbackTypes.SendError);
            Mediator.Instance.Register((o) => { this.SendClearLoggerCallback = (EventArgs)o; }, EMediatedCallbackTypes.SendClearLogger);
            Mediator.Instance.Register((o) => { this.SendBackupLoggerCallback = (EventArgs)o; }, EMediatedCallbackTypes.SendBackupLogger);
        }

        /// <summary>
        /// Write-only sinks for the mediator, where assigning a value performs the action. The
        /// clear and backup sinks ignore the value and act on SelectedLoggerViewModel.
        /// </summary>
        public MemoArgs SendMemoCallback { set { this.SendMemo(value); } }
        public ErrorArgs SendErrorCallback { set { this.SendError(value); } }
        /// <summary>
        /// ClearLogger returns a Task that is not awaited here, so the setter returns before the
        /// clear finishes.
        /// </summary>
        public EventArgs SendClearLoggerCallback{set {this.ClearLogger(this.SelectedLoggerViewModel);}}
        public EventArgs SendBackupLoggerCallback{set {this.BackupLogger(this.SelectedLoggerViewModel);}}
        #endregion

        #region Bindings

        // Main Menu Bindings
        private Boolean CanExecuteOnLoggerCheck(Boolean aa_IsCheckForContact, Boolean aa_IsCheckForIsEditSetupMode)
        {
            // The result stays false unless every check below passes; an exception also leaves it
            // false.
            Boolean t_ReturnVal = false;
            try
            {
                // Besides answering, this picks a logger when none is selected: the first LoggerVM
                // with IsSelected set, otherwise the first in the list, and none if the list is
                // empty.
                if (this.SelectedLoggerViewModel == null)
                {
                    if (this.LoggerViewModels.FirstOrDefault(l => l.IsSelected == true) != null)
                    {
                        this.SelectedLoggerViewModel = this.LoggerViewModels.FirstOrDefault(l => l.IsSelected == true);
                    }
                    else if (this.LoggerViewModels.Count > 0)
                    {
                        this.SelectedLoggerViewModel = LoggerViewModels[0];
                    }
                }

                if (this.SelectedLoggerViewModel != null)
                {
                    // Edit mode is checked only when asked. Clear passes (false, true) and needs
                    // IsEditSetupMode, while Backup passes (true, false) and needs
                    // IsLoggerContacted instead. Example: a detected, idle, contacted logger that
                    // is not in edit mode enables Backup but not Clear.
                    if ((!aa_IsCheckForIsEditSetupMode) || (aa_IsCheckForIsEditSetupMode && this.SelectedLoggerViewModel.IsEditSetupMode)) // if it needs to check for editmode and it is in editmode
                    {
                        // A logger that is busy with another command disables both checks,
                        // matching the guard every command wrapper applies before starting.
                        if (!this.SelectedLoggerViewModel.IsLoggerCommunicating) // if the selected logger is NOT communicating
                        {
                            if (this.SelectedLoggerViewModel.IsLoggerDetected) // if the logger has been detected
                            {
                                if (aa_IsCheckForContact)
                                {
                                    t_ReturnVal = this.SelectedLoggerViewModel.IsLoggerContacted;  //check to see if it has been contacted
                                }
                                else
                                {
                                    t_ReturnVal = true;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                //do nothing. If exception occurs t_ReturnVal will be false
            }
            return t_ReturnVal;
        }

        public void ToolsBackupLogger_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = this.CanExecuteOnLoggerCheck(true, false); }
        public void ToolsBackupLogger_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.BackupLogger(this.SelectedLoggerViewModel);
        }

        public void ToolsClearLogger_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = this.CanExecuteOnLoggerCheck(false, true); }
        public void ToolsClearLogger_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.ClearLogger(this.SelectedLoggerViewModel);
        }

        /// <summary>
        /// This and the handlers below it set CanExecute to false in every state, so WPF reports
        /// these commands as unavailable while they are bound to these handlers.
        /// </summary>
        public void DetectLoggers_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void DetectLoggers_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DetectLoggers();
        }


        public void ContactLogger_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void ContactLogger_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Uses the same prime-settings read as GetPrimeSettings_Executed.
            this.GetStatus(this.SelectedLoggerViewModel, EHidCommand.ReadPrimeSettings);
        }


        public void GetPrimeSettings_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute =  false; }
        public void GetPrimeSettings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GetStatus(this.SelectedLoggerViewModel, EHidCommand.ReadPrimeSettings);
        }

        public void GetSettingsA_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void GetSettingsA_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GetStatus(this.SelectedLoggerViewModel, EHidCommand.ReadSettingsA);
        }
        
        public void GetSettingsB_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void GetSettingsB_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GetStatus(this.SelectedLoggerViewModel, EHidCommand.ReadSettingsB);
        }

        public void GetChannelTitle_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void GetChannelTitle_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GetStatus(this.SelectedLoggerViewModel, EHidCommand.ReadChannelTitle);
        }

        public void GetClockSettings_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void GetClockSettings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GetStatus(this.SelectedLoggerViewModel, EHidCommand.ReadClockSettings);
        }

        public void GetSpecificAddress_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void GetSpecificAddress_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GetStatus(this.SelectedLoggerViewModel, EHidCommand.ReadSpecificAddress);
        }

        public void StartStopLogger_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void StartStopLogger_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetStartStopLogger(this.SelectedLoggerViewModel);
        }

        public void SetSettingsA_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void SetSettingsA_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetSettingsA(this.SelectedLoggerViewModel);
        }
        
        public void SetSettingsB_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void SetSettingsB_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetSettingsB(this.SelectedLoggerViewModel);
        }

        public void SetChannelTitle_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void SetChannelTitle_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetChannelTitle(this.SelectedLoggerViewModel);
        }

        public void SetRTClock_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void SetRTClock_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetRTClock(this.SelectedLoggerViewModel);
        }

        public void SetCalibration_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void SetCalibration_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetCalibration(this.SelectedLoggerViewModel);
        }

        public void SetSerialNumber_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void SetSerialNumber_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetSerialNumber(this.SelectedLoggerViewModel);
        }

        public void SetChipErase_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void SetChipErase_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetChipErase(this.SelectedLoggerViewModel);
        }

        public void SetCreateTRJ_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void SetCreateTRJ_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetCreateTRJ(this.SelectedLoggerViewModel);
        }

        public void SetReAttachUSB_CanExecute(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
        public void SetReAttachUSB_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SetReAttachUSB(this.SelectedLoggerViewModel);
        }
        #endregion



        #region General Functionality

        /// <summary>
        /// This is called when AutoDetect set 
        /// </summary>
        public void AutoDetectLoggers()
        {
            this.DetectLoggers();
        } //End AutoDetectLoggers()

        /// <summary>
        /// This is called when the detect USB button is pushed.
        /// </summary>
        public async void DetectLoggers()
        {
            // The worker fills this list through the ref parameter; the lambda captures the local,
            // so the filled list is visible here after the await.
            List<String> adapterList = new List<String>();
            // Device enumeration runs off the calling thread, and the code after the await resumes
            // on the calling context, so LoggerViewModels is changed on the thread that called
            // DetectLoggers.
            bool detected = await Task.Run(() => { return DetectLoggersAsync(ref adapterList); });
            if (detected) // true means USB logger(s) are on the bus
            {
                Boolean t_IsSelectedIndexLost = false;  // need to see if we are removing the logger pointed to by the selectedindex
                // Each existing LoggerVM is first marked undetected and is marked detected again
                // only if its DevicePath is still in the new list.
                for (int curExisting = this.LoggerViewModels.Count - 1; curExisting >= 0; curExisting--)   // count backwards to remove a LVM
                {
                    LoggerVM thisLVM = this.LoggerViewModels[curExisting];
                    thisLVM.IsLoggerDetected = false;
                    for (int curNew = 0; curNew < adapterList.Count; curNew++) // loop through new list and compare to old list
                    {
                        if (adapterList[curNew] == thisLVM.DevicePath)
                        {
                            thisLVM.IsLoggerDetected = true;
                            // Removing the matched path leaves only new, unmatched paths in
                            // adapterList for the add loop below; the break is needed because
                            // curNew no longer points at the same entry after RemoveAt.
                            adapterList.RemoveAt(curNew);
                            // Re-reads prime settings for only some known loggers on each pass:
                            // the list index plus the current second must be a multiple of 5.
                            // Example: index 0 at second 15 reads, index 1 at second 15 does not.
                            if ((curNew + DateTime.Now.Second) % 5 == 0)
                            {
                                GetStatus(thisLVM, EHidCommand.ReadPrimeSettings);
                            }
                            break;
                        }
                    } // End fo checking new adapterList

                    if (!thisLVM.IsLoggerDetected)  // remove it because it was lost because it is NOt in the newlist
                    {
                        DebugMsg("DetectLoggers", "Removing SN" + thisLVM.SerialNumber);
                        if (thisLVM.IsSelected)
                        {
                            t_IsSelectedIndexLost = true;
                        }
                        // Each removed logger posts its own LoggerDetectionLost message.
                        this.LoggerViewModels.RemoveAt(curExisting);
                        this.PostACRMsg(ACREventTypes.LoggerDetectionLost, null);
                    } //End if we lost a logger
                }// End of for loop


                // there are some loggers left in the new list, add them
                foreach (String curNew in adapterList)
                {
                    // New loggers get the shared converter and both event relays before
                    // GetStatusAll, so messages raised during that first read already reach this
                    // class.
                    LoggerVM thisLVM = new LoggerVM(curNew);
                    thisLVM.LocalTempConverter = this.MainTempConverter;
                    // WeakEventManager holds these handlers weakly, so the LoggerVM's event does
                    // not keep this MainVM alive, and ACREventBelow does not keep the LoggerVM
                    // alive.
                    WeakEventManager<LoggerVM, ACREventArgs>.AddHandler(thisLVM, "ACREventAbove", ACREventListenerBelow);
                    WeakEventManager<MainVM, ACREventArgs>.AddHandler(this, "ACREventBelow", thisLVM.ACREventListenerAbove);
                    // GetStatusAll runs here on the thread that resumed after the await, not
                    // through Task.Run.
                    if (thisLVM.GetStatusAll()) // need to get status as a test because if doesnt fail, then it is a USB logger we know about in another terminal
                    {
                        // A serial number of zero is rejected, so such a device is never added to
                        // LoggerViewModels.
                        if (thisLVM.SerialNumberUInt > 0)
                        {
                            this.LoggerViewModels.Add(thisLVM);
                            // Adding a logger also forces the reselection below, so the newest
                            // logger becomes selected.
                            t_IsSelectedIndexLost = true;
                            this.DebugMsg("DetectLoggers", thisLVM.SerialNumberUInt + ":" + curNew);
                        }
                        else
                        {
                            this.ErrMsg("DetectLoggers", "Serial number is ZERO!");
                        }
                    }
                    else  // there is one in the list, but can't commuicate with it (probably it is one we detected, but is locked by another application)
                    {
                        thisLVM.IsLoggerDetected = false;
                        this.ErrMsg("DetectLoggers", "Failed to find SN" + thisLVM.SerialNumber);
                    }
                }  // End of cycle through new newlist

                // adapterList still holds every unmatched path, including ones that failed status
                // or reported serial zero, so LoggerDetected is posted whenever any new path
                // appeared.
                if (adapterList.Count > 0)
                {
                    this.PostACRMsg(ACREventTypes.LoggerDetected, null);
                }

                // Example: with loggers A and B and the selected B unplugged, B is removed and A,
                // now last, is marked IsSelected.
                if ((t_IsSelectedIndexLost) && (this.LoggerViewModels.Count > 0))
                {
                    this.LoggerViewModels[this.LoggerViewModels.Count - 1].IsSelected = true;  // The last one added (or the lost one as default)
                }
            }
            else
            {
                // When no paths are found, every LoggerViewModel is dropped without posting
                // LoggerDetectionLost.
                this.LoggerViewModels.Clear();
            }
        } // End DetectLoggers()

        /// <summary>
        /// Called from Detect Loggers in an Async way
        /// </summary>
        /// <param name="aa_AdapterList"></param>
        /// <returns></returns>
        private Boolean DetectLoggersAsync(ref List<String> aa_AdapterList)
        {
            Boolean t_Continue = false;
            // The second argument is passed as null; results come back only through the ref list.
            JR2KComms.GetUSBDevicePaths(ref aa_AdapterList, null);


            // A null list and an empty list both count as nothing detected.
            if (aa_AdapterList != null)
            {
                if (aa_AdapterList.Count > 0)
                {
                    t_Continue = true;
                }
            }
            return t_Continue;
        }
        #endregion

        #region Get Status Functions

        /// <summary>
        /// The IsLoggerCommunicating check and set happen before the await, so a second call for
        /// the same logger while this one is pending returns without doing anything.
        /// </summary>
        public async void GetStatus(LoggerVM aa_LoggerVM, EHidCommand aa_HidCommand)
        {
            if (!aa_LoggerVM.IsLoggerCommunicating)
            {
                aa_LoggerVM.IsLoggerCommunicating = true;
                bool t_IsLoggerContacted = await Task.Run(() => { return GetStatusAsync(aa_LoggerVM, aa_HidCommand); });
                // IsLoggerContacted takes the worker's result, which CanExecuteOnLoggerCheck later
                // needs before Backup is enabled.
                aa_LoggerVM.IsLoggerContacted = t_IsLoggerContacted;
                if (!t_IsLoggerContacted)
                {
                    this.ErrMsg("GetStatus", "Failed to get status! Logger:" + aa_LoggerVM.SerialNumberUInt + " cmd:" + aa_HidCommand);
                }
                // After a failed read, ResetAllNonConnectionVariables clears the logger's
                // non-connection values; a successful read keeps what was just parsed.
                if (!aa_LoggerVM.IsLoggerContacted)
                {
                    aa_LoggerVM.ResetAllNonConnectionVariables();
                }
                aa_LoggerVM.IsLoggerCommunicating = false;
            }
        }

        /// <summary>
        /// Runs on a worker thread. For each named command, LoggerComms fills its buffer and, only
        /// if that succeeds, the buffer is parsed into the LoggerVM; the result says whether that
        /// read succeeded.
        /// </summary>
        private Boolean GetStatusAsync(LoggerVM aa_LoggerVM,EHidCommand aa_HidCommand)
        {
            Boolean t_WasDataReceived = false;
            switch (aa_HidCommand)
            {
                case EHidCommand.ReadPrimeSettings:
                    if (aa_LoggerVM.LoggerComms.SetSettingsBuffer(aa_HidCommand))
                    {
                        t_WasDataReceived = true;
                        aa_LoggerVM.ParsePrimeSettings();
                    }
                    break;
                case EHidCommand.ReadSettingsA:
                    if (aa_LoggerVM.LoggerComms.SetSettingsBuffer(aa_HidCommand))
                    {
                        t_WasDataReceived = true;
                        aa_LoggerVM.ParseSettingsA();
                    }
                    break;
                case EHidCommand.ReadSettingsB:
                    if (aa_LoggerVM.LoggerComms.SetSettingsBuffer(aa_HidCommand))
                    {
                        t_WasDataReceived = true;
                        aa_LoggerVM.ParseSettingsB();
                    }
                    break;
                case EHidCommand.ReadChannelTitle:
                    if (aa_LoggerVM.LoggerComms.SetSettingsBuffer(aa_HidCommand))
                    {
                        t_WasDataReceived = true;
                        aa_LoggerVM.ParseChannelTitle();
                    }
                    break;
                case EHidCommand.ReadClockSettings:
                    if (aa_LoggerVM.LoggerComms.SetSettingsBuffer(aa_HidCommand))
                    {
                        t_WasDataReceived = true;
                        aa_LoggerVM.ParseRTCDateTime();
                    }
                    break;
                // Specific-address reads take their source and start address from the LoggerVM's
                // IsReadSpecificFromExternal and ReadSpecificAddressStart.
                case EHidCommand.ReadSpecificAddress:
                    if (aa_LoggerVM.LoggerComms.SetSpecificAddressResponse(aa_LoggerVM.IsReadSpecificFromExternal, aa_LoggerVM.ReadSpecificAddressStart))
                    {
                        t_WasDataReceived = true;
                        aa_LoggerVM.ParseSpecificAddressResponse();
                    }
                    break;
                // Any command not listed above takes this path. The result depends only on the
                // prime-settings read; the four later reads are parsed whether or not
                // SetSettingsBuffer reports success for them.
                default:  // This is the Get All version
                    aa_LoggerVM.ResetAllNonConnectionVariables();
                    if (aa_LoggerVM.LoggerComms.SetSettingsBuffer(EHidCommand.ReadPrimeSettings))
                    {
                        t_WasDataReceived = true;
                        aa_LoggerVM.ParsePrimeSettings();

                        aa_LoggerVM.LoggerComms.SetSettingsBuffer(EHidCommand.ReadSettingsA);
                        aa_LoggerVM.ParseSettingsA();

                        aa_LoggerVM.LoggerComms.SetSettingsBuffer(EHidCommand.ReadSettingsB);
                        aa_LoggerVM.ParseSettingsB();

                        aa_LoggerVM.LoggerComms.SetSettingsBuffer(EHidCommand.ReadChannelTitle);
                        aa_LoggerVM.ParseChannelTitle();

                        aa_LoggerVM.LoggerComms.SetSettingsBuffer(EHidCommand.ReadClockSettings);
                        aa_LoggerVM.ParseRTCDateTime();
                    }
                    break;
            }  // end of switch on the command type

            // The title is rebuilt from its two parts only outside edit setup mode, so text being
            // edited is not replaced by the values just read.
            if (!aa_LoggerVM.IsEditSetupMode)
            {
                aa_LoggerVM.LoggerTitle = aa_LoggerVM.LoggerTitlePart1 + aa_LoggerVM.LoggerTitlePart2;
            }

            // Attachment state is refreshed after every command, whether or not data came back.
            aa_LoggerVM.IsAvailable = aa_LoggerVM.LoggerComms.GetIsAttached();

            return t_WasDataReceived;
        }

        #endregion

        #region BackupLogger Functions

        /// <summary>
        /// Shows the wait cursor for the whole backup and restores it in finally, even when the
        /// worker throws.
        /// </summary>
        public async void BackupLogger(LoggerVM aa_LoggerVM)
        {
            if (!aa_LoggerVM.IsLoggerCommunicating)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                this.DebugMsg("Backup", "Backing up logger SN" + aa_LoggerVM.SerialNumber);
                try
                {
                    // Mark it as communicating
                    aa_LoggerVM.IsLoggerCommunicating = true;

                    // Go do the USB stuff in another thread so user can continue to use the application UI
                    bool t_IsBackup = await Task.Run(() => { return BackupLoggerAsync(aa_LoggerVM); });

                    // Contact is cleared after the backup, so CanExecuteOnLoggerCheck keeps Backup
                    // disabled until a new status read marks the logger contacted again.
                    aa_LoggerVM.IsLoggerContacted = false;
                    // Once communications are done, enable the user to communicate again
                    aa_LoggerVM.IsLoggerCommunicating = false;
                }
                catch (Exception excp)
                {
                    this.ErrMsg("BackupLogger", excp);
                    // An exception still releases the communicating flag, so later commands for
                    // this logger are not blocked.
                    aa_LoggerVM.IsLoggerCommunicating = false;
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Since this is run in a different thread, it can't modify any UI items here
        /// So, this function flushes the data file on the logger and posts a request
        /// to load it and save it as a DLF file.
        /// </summary>
        /// <returns>always false</returns>
        private Boolean BackupLoggerAsync(LoggerVM aa_LoggerVM)
        {
            Boolean success = false;
            // The source is Data.TRJ at the root of the logger's drive; the target is a fresh DLF
            // path in the user's Personal folder from GetNewFileName.
            String fileName = aa_LoggerVM.DriveID + "\\Data.TRJ";
            String dlfFileName = GetNewFileName(aa_LoggerVM.SerialNumberUInt, "DLF");

            // The file is opened and closed unbuffered first; the load and save are then left to
            // the receiver of LoadFromLoggerSaveAsDLF, which gets both paths joined by a '|'
            // character.
            aa_LoggerVM.LoggerComms.OpenCloseFileWithoutBuffering(fileName);
            PostACRMsg(ACREventTypes.LoadFromLoggerSaveAsDLF, fileName + '|' + dlfFileName);
            return success;
        }
        #endregion

        #region ClearLogger Functions

        /// <summary>
        /// Returns true after a confirmed and validated upload, and also after the
        /// lost-communication path below. It returns false when the user declines, the alarm limits
        /// are invalid, the logger is busy, or an exception is caught.
        /// </summary>
        public async Task<bool> ClearLogger(LoggerVM aa_LoggerVM)
        {
            bool success = false;
            try
            {
                if (!aa_LoggerVM.IsLoggerCommunicating)  // don't send a command if there is one currently being executed
                {
                    // When IsAlarmValid is false, the user only sees the low-above-high alarm
                    // message and nothing is sent.
                    if (aa_LoggerVM.IsAlarmValid)
                    {
                        if (ACRDialog.ShowMessage("Setup/Clear Logger", "Do you want to clear all data from this logger by uploading these settings?" + Environment.NewLine +
                            "Serial Number:" + aa_LoggerVM.SerialNumber + Environment.NewLine + "Description:" + aa_LoggerVM.LoggerTitle, Application.Current.Resources["DialogBackground"] as SolidColorBrush, null))
                        {
                            do
                            {
                                aa_LoggerVM.IsLoggerCommunicating = true;

                                

                                // Go do the USB stuff in another thread so user can continue to use the application UI
                                for (int i = 0; i < 3; i++)
                                {
                                    // Up to three uploads are tried; a try counts only if
                                    // ClearLoggerAsync succeeds and ValidateSettings then passes.
                                    // A failed validation pauses 200 ms and a failed upload pauses
                                    // 500 ms; these Thread.Sleep calls run on the thread that
                                    // resumed after the await.
                                    bool t_Succeeded = await Task.Run(() => { return ClearLoggerAsync(aa_LoggerVM); });
                                    if (t_Succeeded)
                                    {
                                        if (aa_LoggerVM.ValidateSettings())
                                        {
                                            success = true;
                                            break;
                                        }
                                        else
                                        {
                                            this.ErrMsg("ClearLogger(" + aa_LoggerVM.SerialNumber + ")", "setup failed validation...trying again");
                                            System.Threading.Thread.Sleep(200);
                                        }
                                    }
                                    else
                                    {
                                        this.ErrMsg("ClearLogger(" + aa_LoggerVM.SerialNumber + ")", "Setup failed...trying again");
                                        System.Threading.Thread.Sleep(500);
                                    }
                                }



                                // Set the data on the UI side again (to ensure there isn't data overlap)
                                if (success)
                                {
                                    // After success the logger leaves edit mode, LoggerCleared is
                                    // posted with the LoggerVM, and GetStatusAll reads its
                                    // settings back.
                                    StatusMsg("Setup", "Logger has been setup/cleared");
                                    aa_LoggerVM.IsLoggerContacted = false;
                                    aa_LoggerVM.IsEditSetupMode = false;
                                    this.PostACRMsg(ACREventTypes.LoggerCleared, aa_LoggerVM);
                                    aa_LoggerVM.GetStatusAll();
                                }
                                else
                                {
                                    ACRDialog.ShowInfoMessage("Setup/Clear Logger", "Communication with SN" + aa_LoggerVM.SerialNumberUInt +
                                        " has been lost. Will attempt to reconnect but if attempt fails, then " +
                                        "manually unplug the logger and reinsert.", Application.Current.Resources["DialogBackground"] as SolidColorBrush, null);
                                    // After all three tries fail, the user is told, and a USB
                                    // restart is requested for the device with this serial number.
                                    RestartUSB((int)aa_LoggerVM.SerialNumberUInt);
                                    // Setting success here ends the do-while after one pass, and
                                    // the method then returns true.
                                    success = true;
                                }

                                // The flag is released before the loop condition is tested, so it
                                // is cleared on both the success and the restart path.
                                aa_LoggerVM.IsLoggerCommunicating = false;
                            } while (!success);
                        }
                    }
                    else
                    {
                        ACRDialog.ShowInfoMessage("Setup/Clear Logger", "Cannot save because Low Alarm is set higher than High Alarm" + Environment.NewLine +
                            "Serial Number:" + aa_LoggerVM.SerialNumber + Environment.NewLine + "Description:" + aa_LoggerVM.LoggerTitle, Application.Current.Resources["DialogBackground"] as SolidColorBrush, null);
                    }
                }
                else
                {
                    this.ErrMsg("ClearLogger(" + aa_LoggerVM.SerialNumber + ")", "Cannot clear logger because it is busy");
                }
            }
            catch (Exception e)
            {
                this.ErrMsg("ClearLogger", e);
                aa_LoggerVM.IsLoggerCommunicating = false;
            }
            return success;
        }

        /// <summary>
        /// Starts an external process through the shell with the runas verb, which asks Windows for
        /// elevation. It passes a restart command for a device instance path that ends in the
        /// serial number. The process is not waited on, and any exception is only logged.
        /// </summary>
        private void RestartUSB(int serialnum)
        {
            try
            {
                String base_cmd = "@\"USB\\VID_04D8&PID_EF8D\\";
                String s_num = serialnum.ToString();
                // Example: serial 12345 is padded to 0000012345, ten digits.
                s_num = s_num.PadLeft(10, '0');
                base_cmd = "restart " + base_cmd + s_num + "\"";

                ProcessStartInfo psi = new ProcessStartInfo("devcon.exe");
                psi.UseShellExecute = true;
                psi.Verb = "runas";
                this.DebugMsg("RestartUSB(" + serialnum + ")", base_cmd);
                psi.Arguments = base_cmd;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                Process.Start(psi);
            }
            catch (Exception e)
            {
                this.ErrMsg("RestartUSB(" + serialnum + ")", e);
            }
        }
        /// <summary>
        /// Runs on a worker thread and uploads the full setup in a fixed order: stop logging unless
        /// the user already stopped it, then SettingsA, SettingsB, channel title, real-time clock
        /// and calibration, then restart logging. Each step runs only if the one before it
        /// succeeded, and the first failure is logged by name.
        /// </summary>
        private Boolean ClearLoggerAsync(LoggerVM aa_LoggerVM)
        {
            Boolean success = false;
            Boolean t_IsUsingDelay = false;
            if (UseAbsoluteStartTime)
            {
                // Example: with DelayStartTime 90.7 s ahead, DelayStart becomes 90, because the
                // cast to uint drops the fraction; a start time already in the past gives 0.
                if (aa_LoggerVM.DelayStartTime > DateTime.UtcNow)
                {
                    TimeSpan delaySpan = aa_LoggerVM.DelayStartTime - DateTime.UtcNow;
                    aa_LoggerVM.DelayStart = (uint)delaySpan.TotalSeconds;
                    t_IsUsingDelay = true;
                }
                else
                {
                    aa_LoggerVM.DelayStart = 0;  // Start Immediately  (must start immediately because if we don't then it could be started later and go past start time
                }
            }
            if(aa_LoggerVM.LoggingState != ELoggingStates.StoppedByUser)
            {
                success = aa_LoggerVM.LoggerComms.SetStartStopLogger(false);
            }
            success = false; // force into loop below
            // SettingsA carries the alarm flags and raw limits, the sample rate, the delay just
            // computed and the first title part, all read from the LoggerVM at this moment.
            if (aa_LoggerVM.LoggerComms.SetSettingsA(aa_LoggerVM.IsHighTempLowAdcAlarmEnabled,
                                                     aa_LoggerVM.IsLowTempHighAdcAlarmEnabled,
                                                     aa_LoggerVM.IsStopWhenFullMode,
                                                     aa_LoggerVM.IsApplySpotsToThresholds,
                                                     aa_LoggerVM.IsAlarmLatched,
                                                     aa_LoggerVM.IsSpotReadings,
                                                     aa_LoggerVM.IsNoFlashLED,
                                                     aa_LoggerVM.HighTempLowAdcAlarmRaw,
                                                     aa_LoggerVM.LowTempHighAdcAlarmRaw,
                                                     aa_LoggerVM.SampleRate,
                                                     aa_LoggerVM.DelayStart,
                                                     aa_LoggerVM.LoggerTitlePart1))
            {
                if (aa_LoggerVM.LoggerComms.SetSettingsB(aa_LoggerVM.LoggerTitlePart2,aa_LoggerVM.SWFBlocks))
                {
                    if (aa_LoggerVM.LoggerComms.SetChannelTitle(aa_LoggerVM.ChannelTitle))
                    {
                        // Spins until UtcNow enters a new second, so the clock is set just after a
                        // second boundary.
                        DateTime lastDT = DateTime.UtcNow;
                        DateTime rtDT;
                        do
                        {
                            rtDT = DateTime.UtcNow;
                        } while (rtDT.Second == lastDT.Second);
                        // The time is read again here, a moment after the rollover the loop waited
                        // for.
                        if (aa_LoggerVM.LoggerComms.SetRTClock(DateTime.UtcNow))
                        {
                            if (aa_LoggerVM.LoggerComms.SetCalibration(aa_LoggerVM.CalibrationLow, aa_LoggerVM.CalibrationMid, aa_LoggerVM.CalibrationHigh, aa_LoggerVM.CalibrationExt))
                            {
                                // Starting is tried up to three times, 50 ms apart. DelayedStart
                                // is set on the LoggerVM whenever a future absolute start was
                                // used, even if all three starts failed.
                                for (int i = 0; i < 3; i++)
                                {
                                    success = aa_LoggerVM.LoggerComms.SetStartStopLogger(true);
                                    if (success)
                                    {
                                        break;
                                    }
                                    System.Threading.Thread.Sleep(50); // Sleep for 50 ms before retrying
                                }
                                if (!success)
                                {
                                    this.ErrMsg("ClearLoggerAsync(" + aa_LoggerVM.SerialNumber + ")", "Failed to restart logger!");
                                }
                                if (t_IsUsingDelay)
                                {
                                    aa_LoggerVM.LoggingState = ELoggingStates.DelayedStart;
                                }
                            }
                            else
                            {
                                this.ErrMsg("ClearLoggerAsync(" + aa_LoggerVM.SerialNumber + ")", "Failed to set Calibration");
                            }
                        }
                        else
                        {
                            this.ErrMsg("ClearLoggerAsync(" + aa_LoggerVM.SerialNumber + ")", "Failed to set Realtime Clock");
                        }
                    }
                    else
                    {
                        this.ErrMsg("ClearLoggerAsync(" + aa_LoggerVM.SerialNumber + ")", "Failed to set Channel Description");
                    }
                }
                else
                {
                    this.ErrMsg("ClearLoggerAsync(" + aa_LoggerVM.SerialNumber + ")", "Failed to set SettingsB");
                }
            }
            else
            {
                this.ErrMsg("ClearLoggerAsync(" + aa_LoggerVM.SerialNumber + ")", "Failed to set SettingsA");
            }
            // RTNextDT, availability and the summary memo are updated whichever step failed.
            aa_LoggerVM.RTNextDT = DateTime.UtcNow;
            aa_LoggerVM.IsAvailable = aa_LoggerVM.LoggerComms.GetIsAttached();
            this.SendMemo(String.Format("Setup Logger : {0}.", success), success ? EMediatedMessageTypes.Success : EMediatedMessageTypes.Error);
            return success;
        }

        #endregion

        #region StartStopLogger Functions
        /// <summary>
        /// Toggles logging: SetStartStopLoggerAsync stops a logger whose LoggingState is Logging
        /// and starts it in every other state.
        /// </summary>
        public async void SetStartStopLogger(LoggerVM aa_LoggerVM)
        {
            if (!aa_LoggerVM.IsLoggerCommunicating)
            {
                aa_LoggerVM.IsLoggerCommunicating = true;

                bool t_Succeeded = await Task.Run(() => { return SetStartStopLoggerAsync(aa_LoggerVM); });

                // This wrapper and the Set* wrappers below clear IsLoggerContacted afterwards, so
                // commands that require contact stay disabled until the logger is read again.
                aa_LoggerVM.IsLoggerContacted = false;
                // Once communications are done, enable the user to communicate again
                aa_LoggerVM.IsLoggerCommunicating = false;
            }
        }
        private Boolean SetStartStopLoggerAsync(LoggerVM aa_LoggerVM)
        {
            Boolean success = false;
            String t_Action = "StartStop";
            if ((aa_LoggerVM.LoggingState == ELoggingStates.Logging))
            {
                t_Action = "Stop ";
                success = aa_LoggerVM.LoggerComms.SetStartStopLogger(false);
            }
            else
            {
                t_Action = "Start ";
                success = aa_LoggerVM.LoggerComms.SetStartStopLogger(true);
            }
            aa_LoggerVM.IsAvailable = aa_LoggerVM.LoggerComms.GetIsAttached();
            this.SendMemo(String.Format("Set {0}Logger : {1}.", t_Action, success), success ? EMediatedMessageTypes.Success : EMediatedMessageTypes.Error);
            return success;
        }
        #endregion


        #region StopLogger Functions
        /// <summary>
        /// Unlike SetStartStopLogger, this never starts a logger.
        /// </summary>
        public async void SetStopLogger(LoggerVM aa_LoggerVM)
        {
            if (!aa_LoggerVM.IsLoggerCommunicating)
            {
                aa_LoggerVM.IsLoggerCommunicating = true;

                bool t_Succeeded = await Task.Run(() => { return SetStopLoggerAsync(aa_LoggerVM); });

                aa_LoggerVM.IsLoggerContacted = false;
                // Once communications are done, enable the user to communicate again
                aa_LoggerVM.IsLoggerCommunicating = false;
            }
        }
        /// <summary>
        /// Sends a stop only when LoggingState is Logging; otherwise nothing is sent and the result
        /// is true. A memo is sent only on failure, typed Unconfirmed.
        /// </summary>
        private Boolean SetStopLoggerAsync(LoggerVM aa_LoggerVM)
        {
            Boolean success = true;
            String t_Action = "Stop ";
            if ((aa_LoggerVM.LoggingState == ELoggingStates.Logging))
            {
                t_Action = "Stop ";
                success = aa_LoggerVM.LoggerComms.SetStartStopLogger(false);
            }
            aa_LoggerVM.IsAvailable = aa_LoggerVM.LoggerComms.GetIsAttached();
            if ((!success))
            {
                this.SendMemo(String.Format("Set {0}Logger : {1}.", t_Action, success), EMediatedMessageTypes.Unconfirmed);
            }
            return success;
        }
        #endregion

        #region StartLogger Functions
        public async void SetStartLogger(LoggerVM aa_LoggerVM)
        {
            if (!aa_LoggerVM.IsLoggerCommunicating)
            {
                aa_LoggerVM.IsLoggerCommunicating = true;

                bool t_Succeeded = await Task.Run(() => { return SetStartLoggerAsync(aa_LoggerVM); });

                aa_LoggerVM.IsLoggerContacted = false;
                // Once communications are done, enable the user to communicate again
                aa_LoggerVM.IsLoggerCommunicating = false;
            }
        }
        /// <summary>
        /// Mirrors SetStopLoggerAsync: sends a start in every state except Logging, and reports
        /// only a failure, typed Unconfirmed.
        /// </summary>
        private Boolean SetStartLoggerAsync(LoggerVM aa_LoggerVM)
        {
            Boolean success = true;
            String t_Action = "Start ";
            if ((aa_LoggerVM.LoggingState != ELoggingStates.Logging))
            {
                t_Action = "Start ";
                success = aa_LoggerVM.LoggerComms.SetStartStopLogger(true);
            }
            aa_LoggerVM.IsAvailable = aa_LoggerVM.LoggerComms.GetIsAttached();
            if ((!success))
            {
                this.SendMemo(String.Format("Set {0}Logger : {1}.", t_Action, success), EMediatedMessageTypes.Unconfirmed);
            }
            return success;
        }
        #endregion

        #region SetRTClock Functions
        public async void SetRTClock(LoggerVM aa_LoggerVM)
        {
            if (!aa_LoggerVM.IsLoggerCommunicating)
            {
                aa_LoggerVM.IsLoggerCommunicating = true;
                bool t_Succeeded = await Task.Run(() => { return SetRTClockAsync(aa_LoggerVM); });
                aa_LoggerVM.IsLoggerContacted = false;
                // Once communications are done, enable the user to communicate again
                aa_LoggerVM.IsLoggerCommunicating = false;
            }
        }
        private Boolean SetRTClockAsync(LoggerVM aa_LoggerVM)
        {
            Boolean success = true;

            // The clock is set to the current UTC time, without the second-boundary wait that
            // ClearLoggerAsync uses.
            if (aa_LoggerVM.LoggerComms.SetRTClock(DateTime.UtcNow))
            {
                success = true;
            }


            aa_LoggerVM.IsAvailable = aa_LoggerVM.LoggerComms.GetIsAttached();

            return success;
        }
        #endregion

        #region SetCalibration Functions
        public async void SetCalibration(LoggerVM aa_LoggerVM)
        {
            if (!aa_LoggerVM.IsLoggerCommunicating)
            {
                aa_LoggerVM.IsLoggerCommunicating = true;
                bool t_Succeeded = await Task.Run(() => { return SetCalibrationAsync(aa_LoggerVM); });
                aa_LoggerVM.IsLoggerContacted = false;
                // Once communications are done, enable the user to communicate again
                aa_LoggerVM.IsLoggerCommunicating = false;
            }
        }
        private Boolean SetCalibrationAsync(LoggerVM aa_LoggerVM)
        {
            Boolean success = true;

            // Sends the LoggerVM's four calibration values in one call and reports the outcome as
            // a Success or Error memo.
            success = aa_LoggerVM.LoggerComms.SetCalibration(aa_LoggerVM.CalibrationLow, aa_LoggerVM.CalibrationMid, aa_LoggerVM.CalibrationHigh, aa_LoggerVM.CalibrationExt);
            aa_LoggerVM.IsAvailable = aa_LoggerVM.LoggerComms.GetIsAttached();
            this.SendMemo(String.Format("Set Calibration : {0}.", success), success ? EMediatedMessageTypes.Success : EMediatedMessageTypes.Error);

            return success;
        }
        #endregion

        #region SetSerialNumber Functions
        public async void SetSerialNumber(LoggerVM aa_LoggerVM)
        {
            if (!aa_LoggerVM.IsLoggerCommunicating)
            {
                aa_LoggerVM.IsLoggerCommunicating = true;
                bool t_Succeeded = await Task.Run(() => { return SetSerialNumberAsync(aa_LoggerVM); });
                aa_LoggerVM.IsLoggerContacted = false;
                // Once communications are done, enable the user to communicate again
                aa_LoggerVM.IsLoggerCommunicating = false;
            }
        }
        private Boolean SetSerialNumberAsync(LoggerVM aa_LoggerVM)
        {
            Boolean success = true;

            // Writes the LoggerVM's current SerialNumberUInt to the device; the serial number
            // shown in later messages comes from the same field.
            success = aa_LoggerVM.LoggerComms.SetSerialNumber(aa_LoggerVM.SerialNumberUInt);
            aa_LoggerVM.IsAvailable = aa_LoggerVM.LoggerComms.GetIsAttached();
            this.SendMemo(String.Format("Set Serial Number : {0}.", success), success ? EMediatedMessageTypes.Success : EMediatedMessageTypes.Error);

            return success;
        }
        #endregion

        #region SetCreateTRJ Functions
        public async void SetCreateTRJ(LoggerVM aa_LoggerVM)
        {
            if (!aa_LoggerVM.IsLoggerCommunicating)
            {
                aa_LoggerVM.IsLoggerCommunicating = true;

                bool t_Succeeded = await Task.Run(() => { return SetCreateTRJAsync(aa_LoggerVM); });

                aa_LoggerVM.IsLoggerContacted = false;
                // Once communications are done, enable the user to communicate again
                aa_LoggerVM.IsLoggerCommunicating = false;
            }
        }
        private Boolean SetCreateTRJAsync(LoggerVM aa_LoggerVM)
        {
            Boolean success = true;

            success = aa_LoggerVM.LoggerComms.SetCreateTRJ();
            aa_LoggerVM.IsAvailable = aa_LoggerVM.LoggerComms.GetIsAttached();
            this.SendMemo(String.Format("Set Create TRJ: {0}.", success), success ? EMediatedMessageTypes.Success : EMediatedMessageTypes.Error);

            return success;
        }
        #endregion

        #region SetChipErase Functions
        public async void SetChipErase(LoggerVM aa_LoggerVM)
        {
            if (!aa_LoggerVM.IsLoggerCommunicating)
            {
                aa_LoggerVM.IsLoggerCommunicating = true;

                bool t_Succeeded = await Task.Run(() => { return SetChipEraseAsync(aa_LoggerVM); });

                aa_LoggerVM.IsLoggerContacted = false;
                // Once communications are done, enable the user to communicate again
                aa_LoggerVM.IsLoggerCommunicating = false;
            }
        }
        private Boolean SetChipEraseAsync(LoggerVM aa_LoggerVM)
        {
            Boolean success = true;

            success = aa_LoggerVM.LoggerComms.SetChipErase();
            aa_LoggerVM.IsAvailable = aa_LoggerVM.LoggerComms.GetIsAttached();
            // The memo says Clear Logger, but this path only sends SetChipErase and uploads no
            // settings, unlike ClearLogger.
            this.SendMemo(String.Format("Set Clear Logger: {0}.", success), success ? EMediatedMessageTypes.Success : EMediatedMessageTypes.Error);

            return success;
        }
        #endregion

        #region Re-Attach USB

        public async void SetReAttachUSB(LoggerVM aa_LoggerVM)
        {
            if (!aa_LoggerVM.IsLoggerCommunicating)
            {
                aa_LoggerVM.IsLoggerCommunicating = true;

                bool t_Succeeded = await Task.Run(() => { return SetReAttachUSBAsync(aa_LoggerVM); });

                // Unlike the other wrappers, this also marks the logger undetected, so
                // CanExecuteOnLoggerCheck disables its commands until DetectLoggers finds its path
                // again.
                aa_LoggerVM.IsLoggerDetected = false;
                aa_LoggerVM.IsLoggerContacted = false;
                // Once communications are done, enable the user to communicate again
                aa_LoggerVM.IsLoggerCommunicating = false;
            }
        }
        private Boolean SetReAttachUSBAsync(LoggerVM aa_LoggerVM)
        {
            Boolean success = true;

            success = aa_LoggerVM.LoggerComms.SetReAttachUSB();
            aa_LoggerVM.IsAvailable = aa_LoggerVM.LoggerComms.GetIsAttached();
            this.SendMemo(String.Format("Set Re-attach USB: {0}.", success), success ? EMediatedMessageTypes.Success : EMediatedMessageTypes.Error);

            return success;
        }
        #endregion

        #region CopyTheFile Functions

        /// <summary>
        /// Copies Data.TRJ from the logger drive to a new .trj file in the Personal folder and
        /// returns that path. It returns an empty string if any step throws, including File.Copy
        /// when a file of that name already exists.
        /// </summary>
        private String CopyTheFile(LoggerVM aa_LoggerVM)
        {
            String t_FileName = "";
            try
            {
                String fileName = aa_LoggerVM.DriveID + "\\Data.TRJ";
                String trjFileName = GetNewFileName(aa_LoggerVM.SerialNumberUInt);
                // The unbuffered open and close comes before the copy, matching the order
                // BackupLoggerAsync uses.
                aa_LoggerVM.LoggerComms.OpenCloseFileWithoutBuffering(fileName);
                File.Copy(fileName, trjFileName);
                t_FileName = trjFileName;
                this.StatusMsg("CopyTheFile", "File has been copied from " + fileName + " to " + trjFileName);

                // Only clock offsets of more than one second either way are corrected. The 8 bytes
                // at offset 36 of the copy are read as a BCD date, shifted back by RTCOffset and
                // written back in place. Example: an offset of +5 s moves the stored time 5 s
                // earlier.
                if (Math.Abs(aa_LoggerVM.RTCOffset.TotalSeconds) > 1)
                {
                    // open the file and update it for clock offset
                    FileStream fs = File.Open(trjFileName, FileMode.Open);
                    byte[] LOGINFO = new byte[8];
                    fs.Seek(36, SeekOrigin.Begin);
                    fs.Read(LOGINFO, 0, 8);

                    int index = 0;
                    DateTime dt = ByteHelperFunctions.GetBCDDate8(LOGINFO, ref index);
                    DebugMsg("CopyTheFile", "LastTime:" + dt.ToLocalTime().ToString() + " offset:" + aa_LoggerVM.RTCOffset.TotalSeconds);
                    dt = dt.Subtract(aa_LoggerVM.RTCOffset);
                    DebugMsg("CopyTheFile", "NewLastTime" + dt.ToLocalTime().ToString());
                    // The index is reset so the rewritten date lands in the same 8-byte buffer
                    // position it was read from.
                    index = 0;
                    ByteHelperFunctions.WriteBCDDatetime(ref LOGINFO, ref index, dt);

                    fs.Seek(36, SeekOrigin.Begin);
                    fs.Write(LOGINFO, 0, 8);
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                this.ErrMsg("CopyTheFile", e);
            }

            return t_FileName;
        }

        /// <summary>
        /// Builds "JR&lt;serial&gt; (yyyy-MM-dd HH.mm.ss).&lt;ext&gt;" in the Personal folder; the
        /// time uses dots because colons are not allowed in Windows file names. Two calls for the
        /// same serial within one second give the same name.
        /// </summary>
        public String GetNewFileName(UInt32 SN, String ext = "trj")
        {
            String t_UserPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            String fileName = "JR" + SN + " (" + DateTime.UtcNow.ToLocalTime().ToString("yyyy-MM-dd HH.mm.ss") + ")." + ext;

            return Path.Combine(t_UserPath, fileName);
        }
        #endregion

        #region SendSettingsA Functions
        public async void SetSettingsA(LoggerVM aa_LoggerVM)
        {
            if (!aa_LoggerVM.IsLoggerCommunicating)
            {
                aa_LoggerVM.IsLoggerCommunicating = true;

                bool t_Succeeded = await Task.Run(() => { return SetSettingsAAsync(aa_LoggerVM); });

                aa_LoggerVM.IsLoggerContacted = false;
                // Once communications are done, enable the user to communicate again
                aa_LoggerVM.IsLoggerCommunicating = false;
            }
        }
        /// <summary>
        /// Uploads SettingsA on its own, with the same fields as the SettingsA step of
        /// ClearLoggerAsync, and sends no memo.
        /// </summary>
        private Boolean SetSettingsAAsync(LoggerVM aa_LoggerVM)
        {
            Boolean success = false;
            if (aa_LoggerVM.LoggerComms.SetSettingsA(aa_LoggerVM.IsHighTempLowAdcAlarmEnabled,
                                                     aa_LoggerVM.IsLowTempHighAdcAlarmEnabled,
                                                     aa_LoggerVM.IsStopWhenFullMode,
                                                     aa_LoggerVM.IsApplySpotsToThresholds,
                                                     aa_LoggerVM.IsAlarmLatched,
                                                     aa_LoggerVM.IsSpotReadings,
                                                     aa_LoggerVM.IsNoFlashLED,
                                                     aa_LoggerVM.HighTempLowAdcAlarmRaw,
                                                     aa_LoggerVM.LowTempHighAdcAlarmRaw,
                                                     aa_LoggerVM.SampleRate,
                                                     aa_LoggerVM.DelayStart,
                                                     aa_LoggerVM.LoggerTitlePart1))
            {
                success = true;
            }

            aa_LoggerVM.IsAvailable = aa_LoggerVM.LoggerComms.GetIsAttached();

            return success;
        }
        #endregion

        #region SendSettingsB
        public async void SetSettingsB(LoggerVM aa_LoggerVM)
        {
            if (!aa_LoggerVM.IsLoggerCommunicating)
            {
                aa_LoggerVM.IsLoggerCommunicating = true;

                bool t_Succeeded = await Task.Run(() => { return SetSettingsBAsync(aa_LoggerVM); });

                aa_LoggerVM.IsLoggerContacted = false;
                // Once communications are done, enable the user to communicate again
                aa_LoggerVM.IsLoggerCommunicating = false;
            }
        }
        /// <summary>
        /// Uploads the second title part and SWFBlocks, as in the SettingsB step of
        /// ClearLoggerAsync, and sends no memo.
        /// </summary>
        private Boolean SetSettingsBAsync(LoggerVM aa_LoggerVM)
        {
            Boolean success = false;
            if (aa_LoggerVM.LoggerComms.SetSettingsB(aa_LoggerVM.LoggerTitlePart2,aa_LoggerVM.SWFBlocks))
            {
                success = true;
            }

            aa_LoggerVM.IsAvailable = aa_LoggerVM.LoggerComms.GetIsAttached();

            return success;
        }
        #endregion



        #region SetChannelTitle Functions
        public async void SetChannelTitle(LoggerVM aa_LoggerVM)
        {
            if (!aa_LoggerVM.IsLoggerCommunicating)
            {
                aa_LoggerVM.IsLoggerCommunicating = true;

                bool t_Succeeded = await Task.Run(() => { return SetChannelTitleAsync(aa_LoggerVM); });

                aa_LoggerVM.IsLoggerContacted = false;
                // Once communications are done, enable the user to communicate again
                aa_LoggerVM.IsLoggerCommunicating = false;
            }
        }
        private Boolean SetChannelTitleAsync(LoggerVM aa_LoggerVM)
        {
            Boolean success = false;
            // Sends only the channel title; the logger's other settings are left unchanged.
            if (aa_LoggerVM.LoggerComms.SetChannelTitle(aa_LoggerVM.ChannelTitle))
            {
                success = true;
            }

            aa_LoggerVM.IsAvailable = aa_LoggerVM.LoggerComms.GetIsAttached();

            return success;
        }
        #endregion

        private void ACREventListenerAbove(Object sender, ACREventArgs e)
        {
            this.OnACREventBelow(e);
        }
        /// <summary>
        /// Receives events raised upward by child LoggerVMs and re-raises them on ACREventAbove,
        /// with this MainVM as the sender instead of the LoggerVM.
        /// </summary>
        private void ACREventListenerBelow(Object sender, ACREventArgs e)
        {
            this.OnACREventAbove(e);
        }

        #region OnACREvent Methods
        /// <summary>
        /// Raises with this MainVM as the sender; nothing happens when there are no listeners.
        /// </summary>
        public void OnACREventAbove(ACREventArgs e)
        {
            if (this.ACREventAbove != null)
            {
                this.ACREventAbove(this, e);
            }
        }
        public void OnACREventBelow(ACREventArgs e)
        {
            if (this.ACREventBelow != null)
            {
                this.ACREventBelow(this, e);
            }
        }
        /// <summary>
        /// Every message helper in this class ends here, so memos, errors, diagnostics and status
        /// lines reach the owner only through ACREventAbove.
        /// </summary>
        private void PostACRMsg(ACREventTypes msgType, object msg)
        {
            ACREventArgs t_AllowACREvent = new ACREventArgs();
            t_AllowACREvent.EventData = msg;
            t_AllowACREvent.EventType = msgType;
            this.OnACREventAbove(t_AllowACREvent);
        }
        /// <summary>
        /// Prefixes the header with "MainVM." and the text with "ERROR:". Example:
        /// ErrMsg("GetStatus", "x") posts the pair "MainVM.GetStatus" and "ERROR:x".
        /// </summary>
        public void ErrMsg(String hdr, String msg)
        {
            PostACRMsg(ACREventTypes.ErrorMsg, new String[] { "MainVM." + hdr, "ERROR:" + msg });
        }
        public void ErrMsg(String hdr, Exception ex)
        {
            // The exception overload appends the line from ACREventArgs.getErrLine to the
            // exception message.
            String t_Msg = ex.Message + " line:" + ACREventArgs.getErrLine(ex);
            ErrMsg(hdr, t_Msg);
        }
        public void DebugMsg(String hdr, String msg)
        {
            // Diagnostics keep the "MainVM." header prefix but add no marker to the text.
            PostACRMsg(ACREventTypes.DiagnosticMsg, new String[] { "MainVM." + hdr, msg });
        }
        public void StatusMsg(String hdr, String msg)
        {
            // Status lines are posted without the "MainVM." prefix that ErrMsg and DebugMsg add.
            PostACRMsg(ACREventTypes.Statusmsg, new String[] { hdr, msg });
        }


        #endregion

    } // End of MainVM
}
