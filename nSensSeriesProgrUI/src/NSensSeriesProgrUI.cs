/*
 * Runs a firmware-update wizard for a set of device targets. StartPrgWizard picks a target (or
 * uses FixedDevice), asks for a firmware file, picks a USB adapter (or uses FixedAdapter), and
 * then ProgramDevice hosts a UcProgram in a popup that starts an iSensPrg run on each button
 * click. Target definitions are built by GenerateStandardTargets into Targets, keyed by
 * DeviceKindPrecise, and EnabledTargets filters them for selection. Programming events update a
 * shared log collection of UcLogItem entries; the tag objects lgItConnect and lgItPrg let later
 * events find and finish the pending "connect" and "program" entries. The adapter list is
 * refreshed each second by a BackgroundWorker, and an AutoResetEvent lets the adapter dialog wait
 * for a running refresh before it returns.
 */
using iSensPrg_;
using Microsoft.Win32;
using AlsaRel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using UserControlsLib;
using WPF_Helper;
using iSensNKP = nSensProfile;

namespace nSensSeriesProgrUI
{
    public class NSensSeriesProgrUI : UserControl
    {
        /// <summary>
        /// Signature of UpTargetSettings.RequestHwResetEventOverride, matching
        /// RequestHwResetEventDefault plus the sender control, so an override can call back into
        /// that control, as GoToBootloader_PnLinkAnalog does.
        /// </summary>
        public delegate void RequestHwResetEventDelegate(NSensSeriesProgrUI sender, iSensPrg_.iSensPrg.RequestHwResetEventAsyncEventArgs ea, UpTargetSettings TargetSettings, ObservableCollection<object> lbItems);

        /// <summary>
        /// Current adapter-refresh worker; RefreshAdapters creates a new one only when this one is
        /// null or no longer busy.
        /// </summary>
        private BackgroundWorker bgRefreshAdapters;
        /// <summary>
        /// Tag of the pending "programming" log entry; replaced by a fresh object for each new
        /// entry, so the reference comparison in UcLogItemResultAndTagComparer matches only the
        /// newest one.
        /// </summary>
        private object lgItPrg = new object();
        /// <summary>
        /// Tag of the pending "connect to bootloader" log entry; like lgItPrg, each new connect
        /// entry gets a fresh object so older entries are never matched again.
        /// </summary>
        private object lgItConnect = new object();
        /// <summary>
        /// Starts signaled so a wait on it does not block before any refresh has run;
        /// RefreshAdapters swaps in a new unsignaled event for each worker it starts, and the
        /// worker signals it when enumeration is done.
        /// </summary>
        private AutoResetEvent bgRefreshAdaptersResetEvent = new AutoResetEvent(true);

        /// <summary>
        /// Treats two adapters as the same when their serial numbers are equal, with a matching
        /// hash, so RefreshAdapters can tell whether the set of connected adapters changed.
        /// </summary>
        public class UsbItemEqualityComparer : IEqualityComparer<Wrp.UsbItem>
        {
            public bool Equals(Wrp.UsbItem x, Wrp.UsbItem y)
            {
                return x.Sernum.Equals(y.Sernum);
            }

            public int GetHashCode(Wrp.UsbItem obj)
            {
                return obj.Sernum.GetHashCode();
            }
        }
        /// <summary>
        /// Targets is created before the owner check, and the resource dictionary is merged before
        /// GenerateStandardTargets, because that method and every later FindResource call look up
        /// strings, images and spans from Resources.xaml.
        /// </summary>
        public NSensSeriesProgrUI(Window ownerWindow)
        {
            Targets = new Dictionary<iSensNKP.DeviceKindPrecise, UpTargetSettings>();

            if (ownerWindow == null)
            {
                throw new ArgumentException("Null not allowed!", "ownerWindow");
            }

            WebLinkDisp = Const.WEB_DravivikDefault;
            WebLinkUrl = Const.URI_DravivikDefault;

            ResourceDictionary resDict = new ResourceDictionary { Source = new Uri("pack://application:,,,/nSensSeriesProgrUI;component/Resources.xaml") };
            Resources.MergedDictionaries.Add(resDict);

            this.ownerWindow = ownerWindow;

            // Must follow the merge above; with the resources missing, the FindResource calls in
            // the target list would fail.
            GenerateStandardTargets();
        }

        /// <summary>
        /// When set, StartPrgWizard skips the device-selection step and uses this target.
        /// </summary>
        public UpTargetSettings FixedDevice { get; set; }
        /// <summary>
        /// When set, StartPrgWizard skips the adapter-selection step and uses this adapter.
        /// </summary>
        public Wrp.UsbItem FixedAdapter { get; set; }

        /// <summary>
        /// Owner for the wizard and programming popups; the result and error popups use
        /// Application.Current.MainWindow instead.
        /// </summary>
        public Window ownerWindow { get; set; }

        public string WebLinkDisp { get; set; }
        public Uri WebLinkUrl { get; set; }

        /// <summary>
        /// Shared button setup for the wizard steps, called from each step's BevoreShow handler:
        /// the OK button reads as "proceed", is at least 100 wide, and the left image is removed.
        /// </summary>
        private void PresetPopVmWizz(PopupWindowViewModell PopWindVm)
        {
            PopWindVm.BtnOkText = (string)FindResource("LblBtnProceed");
            PopWindVm.BtnOkMinWidth = 100;
            PopWindVm.ImageLeftContent = null;
        }

        /// <summary>
        /// True only when obj is a UcLogItem whose Result equals expectedRes and whose Tag is the
        /// very same object as Tag (object == compares references). Plain resource entries in the
        /// log, such as the start text, are not UcLogItem and give false.
        /// </summary>
        private bool UcLogItemResultAndTagComparer(object obj, object Tag, UcLogItemResult expectedRes)
        {
            bool retval = false;

            if (obj is UcLogItem CurrMsg && CurrMsg.Result == expectedRes)
            {
                retval = CurrMsg.Tag == Tag;
            }

            return retval;
        }

        /// <summary>
        /// Two consecutive line breaks leave an empty line between the parts of a message span.
        /// </summary>
        private void AddTwoLineBreaks(Span sp)
        {
            for (int ilp = 0; ilp < 2; ilp++)
            {
                sp.Inlines.Add(new LineBreak());
            }
        }

        /// <summary>
        /// Shows the success dialog, or builds an error span: the failure header, then one
        /// explanation chosen by the checks below, then the support text and the error's own text.
        /// The checks run in order, so an error code match wins over the abort and timeout flags.
        /// </summary>
        private void FinishedPopUp(ErrorsPrg errorsPrg, ObservableCollection<object> lbItems)
        {
            PopupWindow pop = new PopupWindow(Application.Current.MainWindow);
            if (errorsPrg.IsOk)
            {
                pop.ShowMessageDialog(InfoKind.Info, null, null, (string)FindResource("LblCaptUpdateSucc"), (string)FindResource("TbUpSucc"));
            }
            else
            {
                // True when the current connect entry was already marked Ok, i.e.
                // BootloaderConnectedAsync ran; LastOrDefault gives null when nothing matches, and
                // null is not a UcLogItem.
                bool isAnyOkMsg = lbItems.LastOrDefault(n => UcLogItemResultAndTagComparer(n, lgItConnect, UcLogItemResult.Ok)) is UcLogItem;

                Span sp;

                sp = new Span();
                sp.Inlines.Add((Span)FindResource("InlTbUpFail"));
                AddTwoLineBreaks(sp);

                // Codes 227 and 224 and the master-capability code each select their own resource
                // text; any error that matches none of the branches gets only the header and the
                // support part.
                if (errorsPrg.ErrorCodeAsInt == 227)
                {
                    sp.Inlines.Add((Span)FindResource("InlWrongPrgFile"));
                }
                else if (errorsPrg.ErrorCodeAsInt == (int)ErrorsPrg.ErrPrg.IntErr_MasterCapability)
                {
                    sp.Inlines.Add((Span)FindResource("InlTbMasterCapability"));
                }
                else if (errorsPrg.ErrorCodeAsInt == 224)
                {
                    sp.Inlines.Add((Span)FindResource("InlTbWrongDevice"));
                }
                else if (errorsPrg.IsAbort)
                {
                    sp.Inlines.Add((Span)FindResource("InlTbUpAbort"));
                }
                else if (errorsPrg.IsTimeout)
                {
                    // A timeout before the bootloader ever connected is reported as no connection;
                    // after a successful connect it is reported as a communication error.
                    if (!isAnyOkMsg)
                    {
                        sp.Inlines.Add((Span)FindResource("InlNoConnection"));
                    }
                    else
                    {
                        sp.Inlines.Add((Span)FindResource("ComError"));
                    }
                }
                else if (errorsPrg.ErrorCodeAsInt == (int)ErrorsPrg.ErrPrg.IntErr_LastPageViolation)
                {
                    // A last-page violation shows both the wrong-file and the wrong-device texts,
                    // separated by an empty line.
                    sp.Inlines.Add((Span)FindResource("InlWrongPrgFile"));
                    AddTwoLineBreaks(sp);
                    sp.Inlines.Add((Span)FindResource("InlTbWrongDevice"));
                }

                // Every failure ends with the support message followed by errorsPrg.ToString(),
                // whichever branch was taken above.
                AddTwoLineBreaks(sp);
                sp.Inlines.Add((Span)FindResource("InlSupportMsg"));
                sp.Inlines.Add(new Run(errorsPrg.ToString()));
                pop.ShowMessageDialog(InfoKind.Error, null, null, (string)FindResource("LblCaptUpdateFail"), sp);
            }
        }

        /// <summary>
        /// Default reaction to the asynchronous reset request. PowerCycleBevoreManualRestart true:
        /// logs power off, cycles power, logs power on. NeedManualRestart false (and no power-cycle
        /// flag): adds a new connect entry, then cycles power. NeedManualRestart true without the
        /// flag: does nothing here, and the restart popup from RestartDeviceUi asks the user
        /// instead. The power-off pause is slept inside the dispatcher call, so the UI thread waits
        /// for PowerCycleOffTime.
        /// </summary>
        public void RequestHwResetEventDefault(iSensPrg.RequestHwResetEventAsyncEventArgs ea, UpTargetSettings TargetSettings, ObservableCollection<object> lbItems)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (TargetSettings.PowerCycleBevoreManualRestart)
                {
                    lbItems.Add(new UcLogItem((string)FindResource("TbPowerOff"), UcLogItemResult.Ok));
                }
            });

            // The two dispatcher calls are separate, so the power-off log entry is added before
            // the second call starts the power cycle.
            Thread.Sleep(10);
            Application.Current.Dispatcher.Invoke(() =>
                {
                    if (!TargetSettings.NeedManualRestart || TargetSettings.PowerCycleBevoreManualRestart)
                    {
                        if (!TargetSettings.PowerCycleBevoreManualRestart)
                        {
                            // A fresh tag makes BootloaderConnectedAsync and PrgFinished update
                            // this entry rather than an earlier one.
                            lgItConnect = new object();
                            lbItems.Add(new UcLogItem((string)FindResource("TbCnBlRest"), UcLogItemResult.None, lgItConnect));
                        }

                        ea.NdllAsync.D2XX_SetPower(false);
                        System.Threading.Thread.Sleep(TargetSettings.PowerCycleOffTime);
                        ea.NdllAsync.D2XX_SetPower(true);
                        if (TargetSettings.PowerCycleBevoreManualRestart)
                        {
                            lbItems.Add(new UcLogItem((string)FindResource("TbPowerOn"), UcLogItemResult.Ok));
                        }
                    }
                });
        }

        /// <summary>
        /// Reads new firmware and programs it in device.
        /// </summary>
        public void ProgramDevice(Wrp.UsbItem Adapter, string FilePath, UpTargetSettings TargetSettings)
        {
            // An initial instance exists so the IsBusy check in the click handler has an object on
            // the first click; each click replaces it, and the lambdas capture the variable, so
            // Cancel in BevoreClose always reaches the latest run.
            iSensPrg prg = new iSensPrg();
            var app = Application.Current;

            // UcProgram is the popup's content; its list shows lbItems, the log that every
            // programming event handler below appends to or updates.
            var up = new UcProgram();
            // Restart popup of the current run, set by RequestHwResetEvent and cleared through the
            // ref parameter of RestartDeviceUiClose.
            PopupWindow manRestartPopUp = null;
            var lbItems = new ObservableCollection<object>();
            {
                up.ProgressVisible = false;
                up.Adapter = Adapter;
                up.FilePath = FilePath;
                up.TargetSettings = TargetSettings;
                up.Width = 500;
                up.ListBoxItemsSource = lbItems;

                lbItems.Add(FindResource("InlPressStart"));

                // The programming button is enabled exactly when ProgressVisible is false, so it
                // stays disabled while a run shows progress.
                Binding b = new Binding("ProgressVisible");
                b.Source = up;
                b.Converter = new WPF_Helper.InverseBooleanConverter();
                up.SetBinding(UcProgram.PrgButtonEnabledProperty, b);

                // Each click builds a new iSensPrg, wires its events, clears the log and starts
                // ProgramAsync. A click during a running job throws instead of starting a second
                // one.
                up.PrgBtnClick += (se, ea) =>
                {
                    if (prg.IsBusy)
                    {
                        throw new Exception("Programming is already running!");
                    }

                    prg = new iSensPrg();
                    prg.UsbAdapter = Adapter;
                    prg.Target = TargetSettings.ProgrTarget;

                    // The restart-instructions popup is hooked only for targets that need a manual
                    // restart.
                    if (TargetSettings.NeedManualRestart)
                    {
                        prg.RequestHwResetEvent += (se1, ea1) =>
                        {
                            manRestartPopUp = RestartDeviceUi(prg, TargetSettings);
                        };
                    }

                    // The override is read inside a dispatcher call but invoked afterwards on the
                    // thread that raised the event; RequestHwResetEventDefault does its own
                    // dispatcher calls for the log and power steps.
                    prg.RequestHwResetEventAsync += (se3, ea3) =>
                    {
                        RequestHwResetEventDelegate eventOverride = null;
                        app.Dispatcher.Invoke(() =>
                        {
                            eventOverride = TargetSettings.RequestHwResetEventOverride;
                        });

                        if (eventOverride != null)
                        {
                            eventOverride(this, ea3, TargetSettings, lbItems);
                        }
                        else
                        {
                            RequestHwResetEventDefault(ea3, TargetSettings, lbItems);
                        }
                    };

                    // On bootloader connection: closes any restart popup, marks the pending
                    // connect entry Ok, and adds a new programming entry with a fresh lgItPrg tag
                    // for PrgFinished to resolve.
                    prg.BootloaderConnectedAsync += (se4, ea4) =>
                    {
                        app.Dispatcher.Invoke(() =>
                        {
                            RestartDeviceUiClose(ref manRestartPopUp);
                            UcLogItem u = lbItems.LastOrDefault(n => UcLogItemResultAndTagComparer(n, lgItConnect, UcLogItemResult.None)) as UcLogItem;
                            if (u != null)
                            {
                                u.Result = UcLogItemResult.Ok;
                            }

                            lgItPrg = new object();
                            lbItems.Add(new UcLogItem((string)FindResource("TbPrg"), UcLogItemResult.None, lgItPrg));
                        });
                    };

                    // Wraps up a run. A connect entry still in state None means the bootloader
                    // never connected and is marked Error. The programming entry takes the run's
                    // result, a final summary entry is added, and the result popup is shown. The
                    // button text switches to LblStartPrgFu after success and to LblStartPrg after
                    // failure.
                    prg.PrgFinished += (se5, ea5) =>
                    {
                        up.PrgButtonText = (string)FindResource(ea5.err.IsOk ? "LblStartPrgFu" : "LblStartPrg");
                        RestartDeviceUiClose(ref manRestartPopUp);
                        up.ProgressVisible = false;
                        up.SetProgressInPercentSmooth(0);
                        UcLogItem u = lbItems.LastOrDefault(n => UcLogItemResultAndTagComparer(n, lgItConnect, UcLogItemResult.None)) as UcLogItem;
                        if (u != null)
                        {
                            u.Result = UcLogItemResult.Error;
                        }

                        // The direct cast is valid because LastOrDefault yields null or an entry
                        // that already passed the UcLogItem check in the predicate.
                        u = (UcLogItem)lbItems.LastOrDefault(n => UcLogItemResultAndTagComparer(n, lgItPrg, UcLogItemResult.None));
                        if (u != null)
                        {
                            u.Result = ea5.err.IsOk ? UcLogItemResult.Ok : UcLogItemResult.Error;
                        }

                        StringBuilder strBu = new StringBuilder((string)FindResource("TbTaskTerm"));
                        if (!ea5.err.IsOk)
                        {
                            strBu.Append("\r\n" + ea5.err);
                        }

                        lbItems.Add(new UcLogItem(strBu.ToString(), ea5.err.IsOk ? UcLogItemResult.Ok : UcLogItemResult.Error));

                        FinishedPopUp(ea5.err, lbItems);

                        // The target's extra tip appears only for failures that were not aborts,
                        // and only for targets that define OnFailTip (the nLinkAnalog targets in
                        // GenerateStandardTargets).
                        if (!ea5.err.IsOk && !ea5.err.IsAbort && TargetSettings.OnFailTip != null)
                        {
                            PopupWindow pupTip = new PopupWindow(Application.Current?.MainWindow);
                            pupTip.ShowMessageDialog(InfoKind.Info, null, null, (string)FindResource("TbTip"), TargetSettings.OnFailTip);
                        }
                    };

                    prg.ProgressInPerCentChangedAsync += (se6, ea6) =>
                    {
                        // BeginInvoke queues the progress update without waiting for the UI
                        // thread, so progress reports do not hold up the programming thread.
                        up.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            up.SetProgressInPercentSmooth(ea6.PercentProgress);
                        }));
                    };

                    up.SetProgressInPercentSmooth(0);
                    lbItems.Clear();
                    lbItems.Add(FindResource("InlStartPrgTask"));
                    try
                    {
                        // For manual-restart targets the connect entry is added here, before the
                        // run starts, because RequestHwResetEventDefault adds none for them.
                        if (TargetSettings.NeedManualRestart)
                        {
                            lgItConnect = new object();
                            lbItems.Add(new UcLogItem((string)FindResource("TbCnBl"), UcLogItemResult.None, lgItConnect));
                        }

                        prg.ProgramAsync(FilePath, TargetSettings.StartPage, TargetSettings.EndPage);
                        // Progress becomes visible, and so the button disabled, only after
                        // ProgramAsync returned without throwing; after a startup exception the
                        // button stays usable.
                        up.ProgressVisible = true;
                    }
                    catch (Exception e)
                    {
                        // A missing file is reported in a popup; any other startup exception is
                        // written to the log.
                        if (e is System.IO.FileNotFoundException)
                        {
                            PopupWindow popErr = new PopupWindow(Application.Current.MainWindow);
                            popErr.ShowMessageDialog(InfoKind.Error, (string)FindResource("TbFileNotFound") + "\r\n" + ((System.IO.FileNotFoundException)e).FileName);
                            up.ProgressVisible = false;
                        }
                        else
                            lbItems.Add(new UcLogItem(e.Message, UcLogItemResult.Error));
                    }
                };

                // Outer popup hosting UcProgram; its OK button text follows PrgButtonEnabled
                // through the converter, switching between the Abort and Close texts.
                PopupWindow pop = new PopupWindow(ownerWindow);
                pop.BevoreShow += (se, ea) =>
                {
                    ea.PopWindVm.ImageLeftContent = null;
                    var binOk = new ObjectToObjectConverter() { Object0 = true, ObjectVal0 = (string)FindResource("BtnAbort"), ObjectVal1 = (string)FindResource("BtnClose") };
                    var binding = new Binding() { Source = up, Path = new PropertyPath("PrgButtonEnabled"), Converter = binOk };
                    BindingOperations.SetBinding(ea.PopWindVm, PopupWindowViewModell.BtnOkTextProperty, binding);
                };
                // Closing the popup calls Cancel on the latest iSensPrg whether or not a run is in
                // progress.
                pop.BevoreClose += (se, ea) =>
                {
                    prg.Cancel();
                };

                pop.ShowMessageDialog(InfoKind.Info, MessageBoxButton.OK, null, (string)FindResource("LblUpdateFirmwareCapt"), (string)null, up);
            }
        }

        /// <summary>
        /// Returns the chosen firmware path, or null when the dialog is not confirmed with OK. The
        /// file filter depends on whether iSensPrg.Encrypted reports the target as encrypted
        /// (FfBic) or not (FfBin).
        /// </summary>
        private string SelectFile(T_Target target)
        {
            string retVal = null;

            PopupWindow pop = new PopupWindow(ownerWindow);

            SelectFile sf = new SelectFile();
            FileDialog prgFileDialog = new OpenFileDialog { Filter = (string)FindResource(iSensPrg.Encrypted(target) ? "FfBic" : "FfBin") };
            sf.FileDialog = prgFileDialog;
            sf.OwnerWindow = pop;
            sf.HorizontalAlignment = HorizontalAlignment.Stretch;
            sf.CaptionContent = (string)FindResource("LblFirmware");

            TextBlock tb = new TextBlock();
            tb.Inlines.Add((Span)FindResource("InlSwFileCel"));
            tb.Inlines.Add(new LineBreak());

            StackPanel stack = new StackPanel();
            stack.Children.Add(tb);
            stack.Children.Add(sf);

            // Layout is applied in BevoreShow because the message margin comes from the popup's
            // view model, which is read there.
            pop.BevoreShow += (object se, PopupWindow.BevoreShowEventArgs ea) =>
            {
                tb.Margin = pop.PopWindVm.MarginForMessage;
                tb.TextWrapping = TextWrapping.Wrap;
                tb.Width = Const.MaxWidthWizard;
                sf.Width = tb.Width;

                PresetPopVmWizz(ea.PopWindVm);

                // OK is enabled only while FileName is non-empty; PropertyChanged makes the button
                // react to each change, not only when focus leaves.
                Binding binding = new Binding("FileName");
                binding.Source = sf;
                binding.Converter = new WPF_Helper.StringNullOrEmptyToBoolConverter() { Invert = true };
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                BindingOperations.SetBinding(ea.PopWindVm, PopupWindowViewModell.OkYesBtnEnabledProperty, binding);
            };

            if (pop.ShowMessageDialog(InfoKind.Info, MessageBoxButton.OKCancel, null, (string)FindResource("LblUpdateFirmwareCapt"), (string)null, stack) == Buttons.OK)
            {
                retVal = sf.FileName;
            }

            return retVal;
        }

        /// <summary>
        /// Returns true when a refresh is already running, and then starts nothing; otherwise it
        /// starts a worker that enumerates all D2XX devices off the UI thread and, on completion,
        /// rebuilds the combo box content. The callers ignore the return value.
        /// </summary>
        bool RefreshAdapters(UpTargetSettings targetSettings, ComboBox cb)
        {
            bool retVal = bgRefreshAdapters != null && bgRefreshAdapters.IsBusy;
            if (!retVal)
            {
                bgRefreshAdapters = new BackgroundWorker();

                bgRefreshAdapters.DoWork += (se, ea) =>
                {
                    ea.Result = Wrp.D2XX_GetItemsList();
                    // Signaled as soon as enumeration ends, which lets SelectAdapter's final wait
                    // return even before RunWorkerCompleted has updated the combo box.
                    bgRefreshAdaptersResetEvent.Set();
                };
                // Filters the full device list once per adapter kind the target allows, by the
                // given description and serial prefix, and prefixes each item's display text with
                // that kind's label; with both flags off the new list is empty.
                bgRefreshAdapters.RunWorkerCompleted += (se1, ea1) =>
                {
                    List<Wrp.UsbItem> lastItemsList;
                    List<Wrp.UsbItem> itemsList = new List<Wrp.UsbItem>();
                    List<Wrp.UsbItem> itemsListNcomBoth = (List<Wrp.UsbItem>)ea1.Result;
                    if (targetSettings.UseNlinkUsb)
                    {
                        List<Wrp.UsbItem> newItemsList = Wrp.D2XX_GetItemsList("USB-NBUS Converter", "NONBCNV@",
                            out lastItemsList, itemsListNcomBoth);

                        string prefix = (string)FindResource("TbNlinkUsb") + ": ";
                        foreach (Wrp.UsbItem item in newItemsList)
                        {
                            item.ToStringPrefix = prefix;
                        }

                        itemsList.AddRange(newItemsList);
                    }

                    if (targetSettings.UseNcom_485)
                    {
                        List<Wrp.UsbItem> newItemsList = Wrp.D2XX_GetItemsList("USB-RS485 Converter", "NORSCNV@",
                            out lastItemsList, itemsListNcomBoth);

                        string prefix = (string)FindResource("TbNcom485") + ": ";
                        foreach (Wrp.UsbItem item in newItemsList)
                        {
                            item.ToStringPrefix = prefix;
                        }

                        itemsList.AddRange(newItemsList);
                    }

                    // Before the first binding ItemsSource is null; an empty list stands in so the
                    // comparison below works.
                    var oldItemsList = (List<Wrp.UsbItem>)cb.ItemsSource;
                    if (oldItemsList == null)
                    {
                        oldItemsList = new List<Wrp.UsbItem>(0);
                    }

                    // Rebinds only when the set changed: a different count, or any new serial
                    // absent from the old list. Example: old {A,B}, new {A,C} gives equal counts,
                    // but Except yields {C}, so it rebinds; old {A,B}, new {B,A} keeps the binding
                    // and the selection.
                    bool needRebind = itemsList.Count != oldItemsList.Count ||
                        itemsList.Except(oldItemsList, new UsbItemEqualityComparer()).Count() != 0;

                    if (needRebind)
                    {
                        var lastSelItem = (Wrp.UsbItem)cb.SelectedItem;
                        cb.BeginInit();
                        cb.ItemsSource = itemsList;
                        cb.EndInit();

                        // Restores the selection by serial number; FindIndex gives -1 when that
                        // adapter is gone, which clears the selection and so disables OK in
                        // SelectAdapter.
                        if (lastSelItem != null)
                        {
                            int newIndex = itemsList.FindIndex(n => n.Sernum.Equals(lastSelItem.Sernum));
                            cb.SelectedIndex = newIndex;
                        }
                    }

                    // The combo box becomes usable after the first refresh completes;
                    // SelectAdapter creates it disabled.
                    cb.IsEnabled = true;
                };

                // A new unsignaled event per worker, created before the worker starts, so a wait
                // returns only after this enumeration finishes.
                bgRefreshAdaptersResetEvent = new AutoResetEvent(false);
                bgRefreshAdapters.RunWorkerAsync();
            }

            return retVal;
        }

        /// <summary>
        /// Returns the adapter chosen with OK, or null. While the dialog is open a timer refreshes
        /// the adapter list each second; the finally block stops the timer and then waits for the
        /// latest refresh's enumeration, so none is still running after the method returns.
        /// </summary>
        private Wrp.UsbItem SelectAdapter(UpTargetSettings targetSettings)
        {
            Wrp.UsbItem retVal = null;
            DispatcherTimer dt = new DispatcherTimer();
            try
            {
                PopupWindow pop = new PopupWindow(ownerWindow);

                ComboBox cb = new ComboBox();
                cb.IsEnabled = false;
                cb.MinWidth = 100;
                cb.HorizontalAlignment = HorizontalAlignment.Center;
                RefreshAdapters(targetSettings, cb);

                TextBlock tb = new TextBlock();
                if (targetSettings.AdapterSelectionContent != null)
                {
                    tb.Inlines.Add(targetSettings.AdapterSelectionContent);
                }
                tb.Inlines.Add(new LineBreak());


                StackPanel stack = new StackPanel();
                stack.Children.Add(tb);

                LabelValuePair lbvp = new LabelValuePair();
                lbvp.HorizontalAlignment = HorizontalAlignment.Center;
                lbvp.CaptionContent = (string)FindResource("LblAdapter");
                lbvp.ValueContent = cb;
                stack.Children.Add(lbvp);

                TextBlock tbAdCon = new TextBlock() { TextWrapping = TextWrapping.Wrap };
                tbAdCon.Inlines.Add((Span)FindResource("InlAdaptCon"));
                stack.Children.Add(tbAdCon);

                dt.Tick += (se, ea) =>
                {
                    RefreshAdapters(targetSettings, cb);
                };
                // A one-second interval (days, hours, minutes, seconds).
                dt.Interval = new TimeSpan(0, 0, 0, 1);
                dt.Start();

                pop.BevoreShow += (object se, PopupWindow.BevoreShowEventArgs ea) =>
                {
                    tb.Margin = pop.PopWindVm.MarginForMessage;
                    tb.TextWrapping = TextWrapping.Wrap;
                    tb.Width = Const.MaxWidthWizard;

                    tbAdCon.Margin = tb.Margin;
                    tbAdCon.TextWrapping = tb.TextWrapping;
                    tbAdCon.Width = tb.Width;

                    PresetPopVmWizz(ea.PopWindVm);

                    // OK enablement is tied to SelectedIndex, with -1 (nothing selected) as the
                    // value the converter compares against.
                    Binding binding = new Binding("SelectedIndex") { Source = cb, Converter = new ObjectToObjectConverter() { Object0 = -1, ObjectVal0 = true, ObjectVal1 = false } };
                    BindingOperations.SetBinding(ea.PopWindVm, PopupWindowViewModell.OkYesBtnEnabledProperty, binding);
                };

                if (pop.ShowMessageDialog(InfoKind.Info, MessageBoxButton.OKCancel, null, (string)FindResource("LblUpdateFirmwareCapt"), (string)null, stack) == Buttons.OK)
                {
                    retVal = (Wrp.UsbItem)cb.SelectedItem;
                }
            }
            finally
            {
                dt.Stop();
                bgRefreshAdaptersResetEvent.WaitOne();
            }

            return retVal;
        }

        /// <summary>
        /// Shows the manual restart instructions without blocking the event that requests them: a
        /// worker marshals the modal dialog back onto the UI thread, and the popup is returned at
        /// once so the caller can close it later. Its only button is labeled Cancel, and pressing
        /// it (result OK) cancels programming.
        /// </summary>
        PopupWindow RestartDeviceUi(iSensPrg prg, UpTargetSettings targetSettings)
        {
            PopupWindow pop = new PopupWindow(ownerWindow);
            BackgroundWorker bgw = new BackgroundWorker();
            pop.BevoreShow += (se, ea) =>
            {
                ea.PopWindVm.BtnOkText = (string)FindResource("BtnCancel");
            };
            bgw.DoWork += (se, ea) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (pop.ShowMessageDialog(InfoKind.Info, MessageBoxButton.OK, null, (string)FindResource("LblCaptRestart"), targetSettings.ManualRestartContent) == Buttons.OK)
                    {
                        prg.Cancel();
                    }
                });

            };

            bgw.RunWorkerAsync();
            return pop;
        }

        /// <summary>
        /// Records Close as the closing button before closing, so RestartDeviceUi does not see OK
        /// and does not cancel. Setting the ref argument to null makes a second call, first from
        /// BootloaderConnectedAsync and then from PrgFinished, do nothing.
        /// </summary>
        void RestartDeviceUiClose(ref PopupWindow pop)
        {
            if (pop != null)
            {
                pop.PopWindVm.CloseButton = Buttons.Close;
                pop.Close();
                pop = null;
            }
        }

        /// <summary>
        /// Offers only EnabledTargets and returns the chosen target, or null when not confirmed. OK
        /// stays disabled until a target is selected; the result is read back from the popup's
        /// content, which is UcUpSd itself.
        /// </summary>
        private UpTargetSettings SelectDevice()
        {
            UpTargetSettings retVal = null;

            PopupWindow pop = new PopupWindow(ownerWindow);

            UcUpdateSelectDevice UcUpSd = new UcUpdateSelectDevice(EnabledTargets.Values);
            UcUpSd.HorizontalAlignment = HorizontalAlignment.Stretch;
            UcUpSd.SelectTarget(null);
            pop.MaxWidth = Const.MaxWidthWizard;

            pop.BevoreShow += (object se, PopupWindow.BevoreShowEventArgs ea) =>
            {
                PresetPopVmWizz(ea.PopWindVm);

                Binding binding = new Binding("SelectedTarget") { Source = UcUpSd, Converter = new NullObjectToObjectConverter() { ObjectVal0 = false, ObjectVal1 = true } };
                BindingOperations.SetBinding(ea.PopWindVm, PopupWindowViewModell.OkYesBtnEnabledProperty, binding);
            };

            if (pop.ShowMessageDialog(InfoKind.Info, MessageBoxButton.OKCancel, null, (string)FindResource("LblUpdateFirmwareCapt"), (string)FindResource("LblUpdateFirmwareSelectDevice"), UcUpSd) == Buttons.OK)
            {
                retVal = ((UcUpdateSelectDevice)pop.PopWindVm.MessageAsContent).SelectedTarget;
            }

            return retVal;
        }

        /// <summary>
        /// Each step can end the wizard: no target, an empty file path or no adapter stops it
        /// before ProgramDevice. Fixed device and adapter settings bypass their selection dialogs,
        /// but the file is always asked for.
        /// </summary>
        public void StartPrgWizard()
        {
            UpTargetSettings Target;
            string filePath;
            Wrp.UsbItem Adapter;

            if (FixedDevice != null)
            {
                Target = FixedDevice;
            }
            else
            {
                Target = SelectDevice();
            }

            if (Target != null)
            {
                filePath = SelectFile(Target.ProgrTarget);
                if (!string.IsNullOrEmpty(filePath))
                {
                    if (FixedAdapter != null)
                    {
                        Adapter = FixedAdapter;
                    }
                    else
                    {
                        Adapter = SelectAdapter(Target);
                    }

                    if (Adapter != null)
                    {
                        ProgramDevice(Adapter, filePath, Target);
                    }
                }
            }
        }

        /// <summary>
        /// Sets every target's Enabled flag, which decides what EnabledTargets, and so
        /// SelectDevice, offers.
        /// </summary>
        public void TargetDevicesAllSetEnabledFlag(bool enabledFlag)
        {
            foreach (UpTargetSettings item in Targets.Values)
            {
                item.Enabled = enabledFlag;
            }
        }

        /// <summary>
        /// Searches the values by KindPrecise and returns null when no target matches.
        /// </summary>
        public UpTargetSettings GetTargetSettings(iSensNKP.DeviceKindPrecise dk)
        {
            return Targets.Values.FirstOrDefault(n => n.KindPrecise == dk);
        }

        /// <summary>
        /// Reset override for the nLinkAnalog targets: runs the default reset handling through the
        /// sender, then sends SendCommand(5, 2, null) over the same connection and discards its out
        /// value.
        /// </summary>
        public void GoToBootloader_PnLinkAnalog(NSensSeriesProgrUI sender, iSensPrg_.iSensPrg.RequestHwResetEventAsyncEventArgs ea, UpTargetSettings TargetSettings, ObservableCollection<object> lbItems)
        {
            sender.RequestHwResetEventDefault(ea, TargetSettings, lbItems);

            ea.NdllAsync.SendCommand(5, 2, null, out _);
        }

        /// <summary>
        /// Rebuilds Targets from a fixed list. The columns follow the header comment. The
        /// nLinkAnalog targets add the reset override and a failure tip, and the two PT targets
        /// power-cycle before their manual restart, using PowerOffTimeForReset as the off time.
        /// </summary>
        public void GenerateStandardTargets()
        {

            var allTargets = new List<UpTargetSettings>()
            {
                //      Kind,                               Caption,                                                 N_Bic,                             image,                                     nLinkUsb,  Ncom_485, ConnectionHint,                                ManualRestartContent,    
                new UpTargetSettings(iSensNKP.DeviceKindPrecise.nSens_HT_Exx,              (string)FindResource("TbDevnSens_HT_Exx"),                                 iSensPrg_.T_Target.P_iSens,    (BitmapImage)FindResource("ImaiSensHT"),                  true,    false,      (Span)FindResource("InlConnectnSens_HT"),          null),
                new UpTargetSettings(iSensNKP.DeviceKindPrecise.nSens_HT_Cxx,              (string)FindResource("TbDevnSens_HT_Cxx"),                                 iSensPrg_.T_Target.P_iSens,    (BitmapImage)FindResource("ImaiSensHTC"),                 true,    false,      (Span)FindResource("InlConnectnSens_HT"),          null),
                new UpTargetSettings(iSensNKP.DeviceKindPrecise.nSens_T_Nxx,               (string)FindResource("TbDevnSens_T_Nxx"),                                  iSensPrg_.T_Target.P_iSens,    (BitmapImage)FindResource("ImaiSensT"),                   true,    false,      (Span)FindResource("InlConnectnSens_T"),           null),
                new UpTargetSettings(iSensNKP.DeviceKindPrecise.nSens_VAL_xxxHT,           (string)FindResource("TbDevnSens_VAL_HT"),                                 iSensPrg_.T_Target.P_iSens,    (BitmapImage)FindResource("nSens-VAL"),                   true,    false,      (Span)FindResource("InlConnectnSens_VAL"),         null),
                new UpTargetSettings(iSensNKP.DeviceKindPrecise.nLink_Umb_xxC,             (string)FindResource("TbDevnLink_Umb"),                                    iSensPrg_.T_Target.P_UmbAdapter,  (BitmapImage)FindResource("ImaUmbAdapt"),                 false,   true,       (Span)FindResource("InlConnectnLink_Umb"),         null),
                new UpTargetSettings(iSensNKP.DeviceKindPrecise.nDatEc_16C_PT1000,         (string)FindResource("TbDevQuantaDat"),                                    iSensPrg_.T_Target.P_HygroDat200,  (BitmapImage)FindResource("ImaQuantaDat"),                true,    false,      (Span)FindResource("InlConnectQuantaDat"),         (Span)FindResource("RestartQuantaDat")),
                new UpTargetSettings(iSensNKP.DeviceKindPrecise.nLink_Modbus_xxm,          (string)FindResource("TbDevnLink_Modbus"),                                 iSensPrg_.T_Target.P_ModbusAdapter, (BitmapImage)FindResource("ImaUmbAdapt"),                false,   true,       (Span)FindResource("InlConnectnLink_Modbus"),      null),
                new UpTargetSettings(iSensNKP.DeviceKindPrecise.P_PnLinkAnalogEc_nAN,      (string)FindResource("TbDevP_PnLinkAnalogEc"),                             iSensPrg_.T_Target.P_nLinkAnalog,      (BitmapImage)FindResource("ImanLinkAnalogEc"),                 true,    false,      (Span)FindResource("InlConnectnLinkAnalogEc"),         null)
                {
                    RequestHwResetEventOverride = GoToBootloader_PnLinkAnalog,
                    OnFailTip = (Span)FindResource("nLinkAnalogErrTip"),
                },
                new UpTargetSettings(iSensNKP.DeviceKindPrecise.P_PnLinkAnalogIp_Nxx,      (string)FindResource("TbDevP_PnLinkAnalogIp"),                             iSensPrg_.T_Target.P_nLinkAnalog,      (BitmapImage)FindResource("ImanLinkAnalogIp"),                 true,    false,      (Span)FindResource("InlConnectnLinkAnalogIp"),         null)
                {
                    RequestHwResetEventOverride = GoToBootloader_PnLinkAnalog,
                    OnFailTip = (Span)FindResource("nLinkAnalogErrTip"),
                },
                new UpTargetSettings(iSensNKP.DeviceKindPrecise.P_DevP_PnSens_PTEc,        (string)FindResource("TbDevP_DevP_PnSens_PTEc"),                           iSensPrg_.T_Target.P_nSens_PT,  (BitmapImage)FindResource("ImaTempDatEc"),                  false,   true,       (Span)FindResource("InlConnectTempDatEc"),         (Span)FindResource("RestartNsensPt"))
                {
                    PowerCycleBevoreManualRestart = true,
                    PowerCycleOffTime = iSensNKP.iSensProfile.PowerOffTimeForReset,
                },
                new UpTargetSettings(iSensNKP.DeviceKindPrecise.P_DevP_PnSens_PTIp,        (string)FindResource("TbDevP_DevP_PnSens_PTIp"),                           iSensPrg_.T_Target.P_nSens_PT,  (BitmapImage)FindResource("ImaTempDatIp"),                  false,   true,       (Span)FindResource("InlConnectTempDatIp"),         (Span)FindResource("RestartNsensPt"))
                {
                    PowerCycleBevoreManualRestart = true,
                    PowerCycleOffTime = iSensNKP.iSensProfile.PowerOffTimeForReset,
                },
            };

            // Existing targets, and any flags set on them, are dropped; entries are added in
            // SalesName order, and Dictionary.Add throws if two entries share a KindPrecise.
            Targets.Clear();
            foreach (var item in allTargets.OrderBy(s => s.SalesName))
            {
                Targets.Add(item.KindPrecise, item);
            }
        }

        /// <summary>
        /// Public and settable, so callers may replace the whole dictionary; GetTargetSettings,
        /// EnabledTargets and TargetDevicesAllSetEnabledFlag all read it.
        /// </summary>
        public Dictionary<iSensNKP.DeviceKindPrecise, UpTargetSettings> Targets { get; set; }

        /// <summary>
        /// Builds a new dictionary on every read; changing that dictionary does not change Targets,
        /// but its values are the same UpTargetSettings objects.
        /// </summary>
        public Dictionary<iSensNKP.DeviceKindPrecise, UpTargetSettings> EnabledTargets
        {
            get
            {
                return Targets.Where(n => n.Value.Enabled).ToDictionary(n => n.Key, n => n.Value);
            }
        }
    }
}
