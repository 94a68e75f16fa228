/*
 * Finds an external calibration tool through the registry, checks its version against a minimum
 * and launches it for one DUT channel, passing the channel's USB serial number on the command
 * line. Both registry reads use the 32-bit view of HKEY_LOCAL_MACHINE and return null on any
 * failure. StartBelbedorCalUiAsync does the lookup and launch on a worker thread and waits there
 * for the tool to exit. Meanwhile the channel's settings panel is closed and the channel is listed
 * in belbeDorCalRunning, and both are undone afterwards. Errors are reported through dialogs
 * queued on the UI dispatcher.
 */
namespace CalSolution2
{
    using Microsoft.Win32;
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using UserControlsLib;
    using UtilsStandard;
    using Conv = UtilsStandard.Conv;

    public class TStartExternalApp : INotifyPropertyChangedBase
    {
        public enum TApp
        {
            BelbeDorCal
        }

        private const double BelbeDorCalMinVer = 1.4;

        private const string RegKeyBelbedorCalSettings = @"SOFTWARE\Dravivik AG\belbeDor-CAL\Settings";
        private const string RegValInstPath = @"InstallPath";
        private const string RegValVerPath = @"Version";

        public const char D2XX_SernumSeparator = '@';

        /// <summary>
        /// On 64-bit Windows this view reads the WOW6432Node branch, where 32-bit installers write
        /// their keys.
        /// </summary>
        public static readonly RegistryKey RegBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

        /// <summary>
        /// Channels whose tool run is in progress. Add and Remove happen in the async method on the
        /// caller's context, before the await and after it resumes.
        /// </summary>
        public ObservableCollection<UcDutChannelView> belbeDorCalRunning { get; private set; } = new ObservableCollection<UcDutChannelView>();

        public static bool? AppCheckMinVersion(TApp app)
        {
            // Stays null when the key is missing. Any exception, such as a missing or unparsable
            // value, also gives null, so null means unknown rather than too old.
            bool? ret = null;

            try
            {
                switch (app)
                {
                    case TApp.BelbeDorCal:
                        {
                            var key = RegBaseKey.OpenSubKey(TStartExternalApp.RegKeyBelbedorCalSettings);
                            if (key != null)
                            {
                                using (key)
                                {
                                    var verStr = (string)key.GetValue(TStartExternalApp.RegValVerPath);
                                    // Non-numeric characters are stripped except the dot, and the
                                    // value is compared as a version, part by part. For example,
                                    // "V1.10" is 1.10 and passes, and "V1.04" equals 1.4.
                                    var ver = new Version(Conv.StringRemoveNotNumeric(verStr, false, new char[] { '.' }));
                                    // Version needs at least two parts, so a stored value of just
                                    // "2" throws and gives null. The minimum 1.4 is formatted with
                                    // the invariant culture, giving "1.4".
                                    ret = ver >= new Version(TStartExternalApp.BelbeDorCalMinVer.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }

                            break;
                        }
                }
            }
            catch
            {
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// installation path.
        /// null if not found
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public static string AppGetInstalPath(TApp app)
        {
            string ret = null;

            try
            {
                switch (app)
                {
                    case TApp.BelbeDorCal:
                        {
                            var key = RegBaseKey.OpenSubKey(TStartExternalApp.RegKeyBelbedorCalSettings);
                            if (key != null)
                            {
                                using (key)
                                {
                                    ret = key.GetValue(TStartExternalApp.RegValInstPath) as string;
                                }
                            }

                            break;
                        }
                }
            }
            catch
            {
                ret = null;
            }

            return ret;
        }

        public static string D2XX_ExtractSernum(string sernum)
        {
            // Returns the text after the first separator, so "ab@123" gives "123". With no
            // separator, IndexOf gives -1, the start index becomes 0 and the whole string is
            // returned.
            return sernum.Substring(sernum.IndexOf(TStartExternalApp.D2XX_SernumSeparator) + 1);
        }

        private static Exception StartBelbedorCal(string instPath, UcDutChannelView dcv)
        {
            Exception ret = null;
            // The serial number is read through the UI dispatcher because dcv is a UI control and
            // this method is called on a worker thread.
            string sernum = TStartExternalApp.D2XX_ExtractSernum(Application.Current.Dispatcher.Invoke(() => dcv.SensChannel.UsbItemLast.Sernum));
            var args = new StringBuilder("DisUsbSelect");
            // The command line is DisUsbSelect followed by USB$ and the serial number.
            args.Append(" USB$" + sernum);

            try
            {
                var pr = new Process();
                var processInfo = new ProcessStartInfo(instPath, string.Empty);
                pr.StartInfo = processInfo;
                pr.StartInfo.Arguments = args.ToString();
                pr.Start();
                // Blocks until the tool exits. Any failure is returned instead of thrown, so the
                // caller can show it in a dialog.
                pr.WaitForExit();
                pr.Dispose();
            }
            catch (Exception e)
            {
                ret = e;
            }

            return ret;
        }

        public async void StartBelbedorCalUiAsync(UcDutChannelView dcv, bool nonSoftCalVerErrorWindow)
        {
            bool oldOpened = dcv.DutChannelSettings.Opened;
            // The settings panel is closed while the tool runs. Its previous state is restored in
            // finally, even if the task fails.
            dcv.DutChannelSettings.Opened = false;
            this.belbeDorCalRunning.Add(dcv);

            try
            {
                await System.Threading.Tasks.Task.Run(()
                   =>
                   {
                       var instPath = AppGetInstalPath(TApp.BelbeDorCal);
                       // A version that is too old or unknown is treated like a missing
                       // installation, so both show the same message, which
                       // nonSoftCalVerErrorWindow suppresses.
                       if (AppCheckMinVersion(TApp.BelbeDorCal) != true)
                       {
                           instPath = null;
                       }

                       if (instPath == null)
                       {
                           Application.Current.Dispatcher.BeginInvoke(new Action(()
                            => {
                                if (!nonSoftCalVerErrorWindow)
                                {
                                    new PopupWindow(Application.Current?.MainWindow)
                                        .ShowMessageDialog(InfoKind.ErrorMessage, string.Format(TextResources.TbErrInstBelbedorCal, Conv.DoubleToString(TStartExternalApp.BelbeDorCalMinVer, 2)));
                                }
                            }));
                       }
                       else
                       {
                           var res = StartBelbedorCal(instPath, dcv);

                           if (res != null)
                           {
                               Application.Current?.Dispatcher.BeginInvoke(new Action(()
                                   => {
                                       TVmMain.DispErrWindow(TVmMain.ErrKind.Exception, res, null);
                                   }));
                           }
                       }
                   });
            }
            finally
            {
                dcv.DutChannelSettings.Opened = oldOpened;
                this.belbeDorCalRunning.Remove(dcv);
            }
        }
    }
}
