/*
 * Main window that connects the app to a sensor adapter and applies command-line options. The
 * title is built from assembly info plus the sensor bus address, and it is rebuilt whenever the
 * sensor reports a NovaxBAddress change. A window-message hook catches device-change messages and
 * starts a timer. When the timer ticks, the USB adapter list is refreshed twice: once at once and
 * again five seconds later. On load, the window picks a COM port, a saved USB adapter or neither,
 * then parses the command line on a background worker. The main window stays disabled until
 * parsing ends, and the parser result becomes the process exit code.
 */
using ComandLineParser;
using nSensSeriesProgrUI;
using AlsaRel;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using UserControlsLib;
using UtilsStandard;
using WPF_Helper;

namespace belbeDorCal
{
    /// <summary>
    /// Only MeasVals is set in this file, by DispMainContent.
    /// </summary>
    public enum ActualView      {   MeasVals,
                                    HumCalibrationDispVals,
                                    HumCalibrationClrVals,
                                    HumCalibrationCalibrate,
                                    TempCalibrationDispVals,
                                    TempCalibrationClrVals,
                                    TempCalibrationCalibrate
                                };



    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow     : Window
    {
        /// <summary>
        /// https://stackoverflow.com/questions/4596257/trigger-event-when-a-usb-drive-is-plugged-in
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;

        /// <summary>
        /// Command names, also used in MainForm_Loaded. There, any argument starting with one of
        /// them means the command line chooses the adapter.
        /// </summary>
        const string CmdAdapterKind = "AdapterKind";
        const string CmdUsb = "USB";

        /// <summary>
        /// Static, so every window shares it. WndProc starts it, and its Tick stops it at once, so
        /// each tick runs one refresh cycle until the next device change starts it again.
        /// </summary>
        static DispatcherTimer timRefreshUsbAdapters =  new DispatcherTimer();     // Wenn eine Adaptierung abgesteckt oder angesteckt wird

        public ViewModel ViewModel_    { get; private set; }

        /// <summary>
        /// Builds "title (version)" and, where the sensor address is not the default, appends the
        /// address in hex and decimal. Called from the constructor and from the sensor's
        /// PropertyChanged handler.
        /// </summary>
        public void SetTitle()
        {
            AssemblyInformation ai = new AssemblyInformation();
            StringBuilder sTitle = new StringBuilder(ai.AssemblyTitle + " (" + ai.AssemblyVersionDravivik + ")");

            // The address suffix is shown only when a sensor exists and its bus address differs
            // from the default.
            if (((App)App.Current).Sens != null && ((App)App.Current).Sens.NovaxBAddress != (int)Wrp.DeviceAddress.Default) sTitle.Append(" " + string.Format(WpfHelper.FindTextRes("LblNovaxAddr"), Conv.IntToHexString(((App)App.Current).Sens.NovaxBAddress, 2), ((App)App.Current).Sens.NovaxBAddress.ToString()));
            Title = sTitle.ToString();
        }

        public MainWindow()
        {
            InitializeComponent();

            ViewModel_ = (ViewModel)FindResource("vmMain");                             // Dieser Zeiger hat andere Bindings und in ViewModel ist der Zeiger des eigentlich eingebundenen
            ((App)App.Current).Sens.PropertyChanged += (se, ea) =>
            {
                // An empty or null property name means all properties changed, so the title is
                // rebuilt then as well.
                if (string.IsNullOrEmpty(ea.PropertyName) || ea.PropertyName == nameof(SensorThreadSave.NovaxBAddress)) SetTitle();
            };
            SetTitle();


            timRefreshUsbAdapters.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            timRefreshUsbAdapters.Tick += (se, ea) =>
            {
                timRefreshUsbAdapters.Stop();


                // Runs off the UI thread so the five-second Sleep does not block the dispatcher.
                // Each refresh is marshalled back with a synchronous Dispatcher.Invoke.
                Task.Factory.StartNew(() =>
                {
                    Dispatcher.Invoke(delegate
                    {
                        ((App)App.Current).VmMain.UsbAdaptersRefresh();                         // Nach dem Einstecken eines USB-Kabels gibt Windows permanent die Meldungen
                    });                             // 1-2 Sek nach der letzten Meldung aktualisieren

                    Thread.Sleep(5000);

                    Dispatcher.Invoke(delegate
                    {
                        ((App)App.Current).VmMain.UsbAdaptersRefresh();                         // Nach dem Einstecken eines USB-Kabels gibt Windows permanent die Meldungen
                    });                             // 1-2 Sek nach der letzten Meldung aktualisieren

                });
            };
        }

        /// <summary>
        /// Static hook added in MainForm_Loaded. It marks device-change messages as handled and
        /// returns zero for every message.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                timRefreshUsbAdapters.Start();
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Dies könnte in der App.xaml.cs stehen. Doch mit dem  de.Close = true;  in App_StartupUri_MainWind..++ funktioniert kein "ShowDialog"
        /// Evtl stimmt da auch die Reihenfolge der Klassenkonstruktoren
        /// </summary>
        private void MainForm_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel vm = ((App)App.Current).VmMain;

            // The hook needs the window handle, which exists by the time Loaded fires.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);

            // The COM port setting wins. Next, if no argument starts with AdapterKind or USB
            // (Array.Find returns null), the saved adapter serial number is looked up. Otherwise
            // the selection is cleared with -1 so the command line can choose.
            if (vm.PersPars.UseComPort) ((App)App.Current).Sens.Open(vm.PersPars.ComPort, false);

            else if (string.IsNullOrEmpty(Array.Find(((App)App.Current).CmdArgs.Args, y => y.StartsWith(CmdAdapterKind) || y.StartsWith(CmdUsb))))
            {
                vm.UsbAdaptersRefresh();


                int fIndex = vm.UsbAdapters.FindIndex(x => vm.PersPars.UsbAdapterSerNum == x.Sernum);
                if (fIndex > -1) vm.UsbAdapterSelectedIndex = fIndex;
                else if (vm.UsbAdapterSelectedIndex < 0 && vm.UsbAdapters.Count >= 0) vm.UsbAdapterSelectedIndex = 0;
            }
            else
            {
                vm.UsbAdapterSelectedIndex = -1;
            }
            

            // Runs on every path, after the adapter choice above.
            ParseCmdArgs();
        }

        public void DispMainContent()
        {
            ViewModel_.View = ActualView.MeasVals;
        }

        private void MainForm_Closing(object sender, CancelEventArgs e)
        {
            // Persisted settings are written to XML each time the window closes.
            App.GetCurrent().PersStorage.SaveToXML();
        }

        public void ParseCmdArgs()
        {
            // Works on ViewModel_, while MainForm_Loaded and the refresh timer use App.VmMain.
            ViewModel vm = ViewModel_;

            // DoWork runs on a pool thread, so every command handler reaches the view model
            // through Dispatcher.Invoke. Because Invoke is synchronous, errors set inside the
            // delegate are visible to the handler's return.
            BackgroundWorker bw = new BackgroundWorker();
            bw.RunWorkerCompleted += (se, ea) =>
                {
                    // The parser result becomes the process exit code; ea.Result holds it only if
                    // DoWork did not throw, else the exit code is -1.
                    Environment.ExitCode = ea.Error == null ? (int)ea.Result : -1;
                    vm.MainWindowEnabled = true;
                };
            bw.DoWork += (se, ea) =>
                {
                    CmdLineParser cmdLinePars = new CmdLineParser();

                    CmdLineParser.Cmd cmd;

                    // The string is matched to an AdapterKindT member with Enum.TryParse. If it
                    // does not match, the result is SyntaxErrorInSubParameter and the adapter kind
                    // is left unchanged.
                    cmd = new CmdLineParser.Cmd(CmdAdapterKind, sp =>
                        {
                            CmdLineParser.Error err;
                            err = ((CmdLineStringType)sp[0]).ToTarget(out object o);
                            if (err.IsOk)
                            {
                                SensorThreadSave.AdapterKindT adaptKind;
                                if (Enum.TryParse(o as string, out adaptKind))
                                {
                                    Application.Current.Dispatcher.Invoke(delegate
                                        {
                                            vm.AdapterKind = adaptKind;
                                        });
                                }
                                else { err = new CmdLineParser.Error(CmdLineParser.Error.CommonErrors.SyntaxErrorInSubParameter); }
                            }
                            return err;
                        }, new ICmdLineParserSpezTypes[] { new CmdLineStringType() });
                    cmdLinePars.Cmds.Add(cmd);

                    // Takes no subparameters and always returns a success error object.
                    cmd = new CmdLineParser.Cmd("DisUsbSelect", sp =>
                        {
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                vm.UsbAdapterSelectDisable = true;
                            });

                            return new CmdLineParser.Error();
                        }, null);
                    cmdLinePars.Cmds.Add(cmd);

                    // Setting the address also raises PropertyChanged, which rebuilds the title.
                    // Any exception from the setter is reported as SyntaxErrorInSubParameter, and
                    // firmware updates are then not turned off.
                    cmd = new CmdLineParser.Cmd("BusAddr", sp =>
                        {

                            CmdLineParser.Error err;
                            err = ((CmdLineIntType)sp[0]).ToTarget(out object o);
                            if (err.IsOk)
                            {
                                Application.Current.Dispatcher.Invoke(delegate
                                {
                                    try
                                    {
                                        ((App)App.Current).Sens.NovaxBAddress = (int)o;
                                        vm.UpdateFirmwareAllowed = false;
                                    }
                                    catch
                                    {
                                        err = new CmdLineParser.Error(CmdLineParser.Error.CommonErrors.SyntaxErrorInSubParameter);
                                    }
                                });
                            }
                            return err;
                        }, new ICmdLineParserSpezTypes[] { new CmdLineIntType() });
                    cmdLinePars.Cmds.Add(cmd);



                    // Retries the selection while the adapter is missing, refreshing the list
                    // after each failure. For example, failures at cnt 1 to 10 each wait 500 ms.
                    // The eleventh failure breaks out and returns UsbAdapterNotAvailable after 11
                    // attempts. Success or any other error ends the loop at once.
                    cmd = new CmdLineParser.Cmd(CmdUsb, sp =>
                        {
                            CmdLineParser.Error err;
                            err = ((CmdLineStringType)sp[0]).ToTarget(out object o);
                            if (err.IsOk)
                            {
                                int cnt = 0;
                                string serNum = (string)o;
                                do
                                {
                                    cnt++;

                                    Application.Current.Dispatcher.Invoke(delegate
                                        {
                                            if (!vm.UsbAdapterSelect(serNum))
                                            {
                                                err = new CmdLineParser.Error(CmdLineParser.Error.CommonErrors.UsbAdapterNotAvailable);
                                            }
                                            else
                                            {
                                                err = new CmdLineParser.Error();
                                            }
                                        });


                                    if (err.ErrorCodeAsInt == (int)CmdLineParser.Error.CommonErrors.UsbAdapterNotAvailable)
                                    {
                                        Application.Current.Dispatcher.Invoke(delegate
                                        {
                                            vm.UsbAdaptersRefresh();
                                        });

                                        if (cnt > 10) break;
                                        Thread.Sleep(500);
                                    }
                                } while (err.ErrorCodeAsInt == (int)CmdLineParser.Error.CommonErrors.UsbAdapterNotAvailable);
                            }
                            return err;
                        }, new ICmdLineParserSpezTypes[] { new CmdLineStringType() });
                    cmdLinePars.Cmds.Add(cmd);

                    // Shows a Yes/No hint dialog with No as the default, naming the failing
                    // argument's position and text. The worker thread waits for the answer, and
                    // Yes sets IgnoreError.
                    cmdLinePars.ErrorEvent += (se1, ea1) =>
                    {
                        Application.Current.Dispatcher.Invoke(delegate
                        {

                            StringBuilder sb = new StringBuilder();
                            sb.Append((string)Application.Current.FindResource("TbErrCmdLinePars"));
                            sb.Append(string.Format("\r\n\r\n" + (string)Application.Current.FindResource("TbErrCmdLineArg"), ea1.CmdPos, ea1.CmdWithSubPars));
                            sb.Append("\r\n\r\n" + (string)Application.Current.FindResource("TbErr") + ea1.Error.ToString());
                            sb.Append("\r\n\r\n" + (string)Application.Current.FindResource("TbIgnoreErr"));

                            PopupWindow pw = new PopupWindow(Application.Current.MainWindow);
                            pw.BevoreShow += (se2, ea2) =>
                                {
                                    ea2.PopWindVm.MessageMaxWidth = 600;
                                };
                            ea1.IgnoreError = pw.ShowMessageDialog(InfoKind.Hint, MessageBoxButton.YesNo, Buttons.No, null, sb.ToString()) == Buttons.Yes;
                        });
                    };

                    // ea.Argument is CmdArgs.Args from RunWorkerAsync. Parse's result is cast to
                    // int in RunWorkerCompleted.
                    ea.Result = cmdLinePars.Parse((string[])ea.Argument);
                };

            // Disabled before the worker starts, and enabled again in RunWorkerCompleted whether
            // or not DoWork threw.
            vm.MainWindowEnabled = false;
            bw.RunWorkerAsync(((App)App.Current).CmdArgs.Args);
        }

        /// <summary>
        /// Manual refresh of the adapter list, bypassing the device-change timer.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            ViewModel_.UsbAdaptersRefresh();
        }
    }
}
