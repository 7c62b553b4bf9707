/*
 * Starts the WPF application so that only one copy per executable file name runs at a time. The
 * first copy builds the main window, restores its saved bounds and state, turns the colour
 * settings into application resources, and shows it. A later copy shuts itself down and, when it
 * was given a file on the command line, passes that file name to every process named JR2K that has
 * a main window, using WM_COPYDATA. Settings are saved on exit, and a startup failure ends the
 * application.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace ACR.JR2K
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Holds the named mutex for the life of the process, so a later copy finds the name
        /// already taken; ownership is given up at once, so only the mutex's existence marks the
        /// first copy.
        /// </summary>
        private static Mutex TRMutex;
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try 
            {
                if (GetIsSingleton())
                {
                    NewMainWindow MainForm;
                    MainForm = new NewMainWindow();
                    MainForm.CommandLineChecks(e);

                    System.Drawing.Rectangle BoundRect = JR2K.Properties.Settings.Default.MainWindowPosition;
                    // A zero width or height means no bounds were saved. Saved bounds of 1920,0
                    // sized 800x600 on a single 1920x1080 screen have no visible corner, so the
                    // window is centred instead.
                    if (BoundRect.Width > 0 && BoundRect.Height > 0 && isWindowPartiallyVisible(BoundRect))
                    {
                        MainForm.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                        MainForm.Left = BoundRect.Left;
                        MainForm.Top = BoundRect.Top;
                        MainForm.Width = BoundRect.Width;
                        MainForm.Height = BoundRect.Height;
                    }
                    else
                    {
                        MainForm.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }

                    int savedWindowState = JR2K.Properties.Settings.Default.MainWindowState;
                    // The value 1 restores maximized and 2 minimized; 0 and any other value give a
                    // normal window.
                    switch(savedWindowState)
                    {
                        case 1:
                            MainForm.WindowState = System.Windows.WindowState.Maximized;
                        break;
                        case 2:
                            MainForm.WindowState = System.Windows.WindowState.Minimized;
                        break;
                        default:
                            MainForm.WindowState = System.Windows.WindowState.Normal;
                        break;

                    }
                    
                    SolidColorBrush scb = new SolidColorBrush();

                    // A colour string that ColorConverter cannot parse throws here, which the
                    // general handler below reports before shutting down.
                    scb.Color =  (Color)ColorConverter.ConvertFromString(JR2K.Properties.Settings.Default.ControlBackground);
                    // Removing first lets Add succeed even when the dictionary already holds this
                    // key.
                    this.Resources.Remove("LoggerGraphBackground");
                    this.Resources.Add("LoggerGraphBackground", scb);

                    scb = new SolidColorBrush();

                    scb.Color = (Color)ColorConverter.ConvertFromString(JR2K.Properties.Settings.Default.MenuBarBackground);
                    this.Resources.Remove("ControlsBackground");
                    this.Resources.Add("ControlsBackground", scb);

                    scb = new SolidColorBrush();
                    scb.Color = (Color)ColorConverter.ConvertFromString(JR2K.Properties.Settings.Default.MenuBarForeground);
                    this.Resources.Remove("ControlsForeground");
                    this.Resources.Add("ControlsForeground", scb);

                    Color c;
                    c = (Color)ColorConverter.ConvertFromString(JR2K.Properties.Settings.Default.TitleBarBackground);
                    this.Resources.Remove("TitleBarColor");
                    // This key holds a bare Color, unlike the brush entries above.
                    this.Resources.Add("TitleBarColor", c);
                    // The window reads the title-bar colour as these two brushes, built as the
                    // Options dialog builds them.
                    this.Resources["TitleBarBackground"] = new SolidColorBrush(c);
                    // The gradient runs left to right, with the title-bar colour at both ends and
                    // white in the middle.
                    this.Resources["ACRTitleBarBrush"] = new LinearGradientBrush(new GradientStopCollection {
                        new GradientStop(c, 0.0), new GradientStop(Colors.White, 0.5), new GradientStop(c, 1.0) },
                        new System.Windows.Point(0, 0.5), new System.Windows.Point(1, 0.5));

                    MainForm.Show();
                }
                else
                {
                    // Shutdown does not end this method, so the code below still runs and can
                    // forward the file.
                    string cmdFile = NewMainWindow.GetCommandLineFile();
                    System.Windows.Application.Current.Shutdown();
                    if (cmdFile != "")
                    {
                        // Processes without a main window are skipped, because they have nowhere
                        // to receive the message.
                        Process[] localByName = Process.GetProcessesByName("JR2K");
                        foreach (Process p2 in localByName)
                        {
                            System.IntPtr win = p2.MainWindowHandle;
                            if (win != System.IntPtr.Zero)
                            {
                                // The extra unit covers the string terminator that the receiver
                                // reads.
                                int szFile = cmdFile.Length + 1;
                                Win.COPYDATASTRUCT cds = new Win.COPYDATASTRUCT();
                                cds.dwData = new System.IntPtr(58);
                                cds.cbData = szFile;
                                cds.lpData = cmdFile;
                                Win.SendMessage(win, Win.WM_COPYDATA, System.IntPtr.Zero, ref cds);
                            }
                        }
                    }
                }
            } 
            catch (System.NullReferenceException)
            {
                // A null reference during startup ends the application without showing any
                // message.
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    ErrorMessageDisplays.ShowError(ex, "AppMain Entry Point"); 
				}
                else
                {
                     ErrorMessageDisplays.ShowError("Application_Startup", "Exception Message: Unknown Excpeption", "A System Excpetion has occurred on the AppMain Entry Point","");
                }
                
                System.Windows.Application.Current.Shutdown();
            }      
        }

        private bool isPointVisible(System.Windows.Point pt)
        {
            foreach(System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
            {
                // The left and top edges belong to the screen, the right and bottom ones to the
                // next, so a window placed exactly on a screen has its top-left corner visible.
                if (pt.X < s.Bounds.Right && pt.X >= s.Bounds.Left && pt.Y >= s.Bounds.Top && pt.Y < s.Bounds.Bottom)
                {
                    return true;
                }
            }
            return false;
        }

        private bool isWindowPartiallyVisible(System.Drawing.Rectangle rct)
        {
            // Only the four corners are tested, so a window that covers a screen while all four of
            // its corners lie off-screen counts as not visible.
            return (isPointVisible(new System.Windows.Point(rct.Left, rct.Top)) ||
                isPointVisible(new System.Windows.Point(rct.Left + rct.Width, rct.Top)) ||
                isPointVisible(new System.Windows.Point(rct.Left, rct.Top + rct.Height)) ||
                isPointVisible(new System.Windows.Point(rct.Left + rct.Width, rct.Top + rct.Height)));
        }

        /// <summary>
        ///     Single instance only application
        /// </summary>
        /// <returns>TRUE true if singleton)</returns>
        private static bool GetIsSingleton()
        {
            bool createdNew = false;

            try
            {
                System.IO.FileInfo FI = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location);
                string MutexName = @"Global\" + FI.Name;
                // The Global prefix makes the name shared across sessions. If creating the mutex
                // throws, createdNew stays false, so this copy acts as a later one and exits.
                TRMutex = new Mutex(true, MutexName, out createdNew);
                // Ownership is needed only to create the mutex, so it is given up straight away.
                if (createdNew) TRMutex.ReleaseMutex();

            }
            catch (Exception ex)
            {
                ErrorMessageDisplays.ShowError(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
    
            }
            return createdNew;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Saves the settings that the next startup reads.
            ACR.JR2K.Properties.Settings.Default.Save();
        }
    }
}
