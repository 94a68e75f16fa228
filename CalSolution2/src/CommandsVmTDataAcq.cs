/*
 * Builds the set of WPF commands the main window binds to and gives each one access to the main
 * view model through its owner. TCommands creates every command in its constructor and passes
 * itself in. Each command reads Owner.Vm and its sub-models and does its work there. When the
 * view-model state its CanExecute depends on changes, the command raises CanExecuteChanged. The
 * all-channels calibration start drives the per-channel start through a shared parameter object,
 * and three commands inherit the CalEnabled gate from CommandBaseCalEnabled. TSensChannelTag holds
 * a channel's statistic and its view.
 */
using CalSolution2;

using Microsoft.Win32;

using nLnSChNS;


using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using NovaxProt = AlsaRel;
using System.Windows.Input;


using UserControlsLib;

using UtilsStandard;

using WPF_Helper;

namespace CalSolution2
{
    // this class describes the commands, that are mapped in the MainWindow to WPF-events
    public class TCommands
    {
        /// <summary>
        /// Vm is assigned before any command is created because several command constructors read
        /// owner.Vm to subscribe to change events; creating a command first would hand it a null
        /// Vm.
        /// </summary>
        public TCommands(TVmMain vm)
        {
            Vm = vm;
            Quit = new QuitCommand(this);
            ShowAbout = new ShowAboutCommand(this);
            StoreLogData = new StoreLogDataCommand(this);
            ReadLogDataUiToExcel = new ReadLogDataUiToExcelCommand(this);
            ShowLogInExcel = new ShowLogInExcelCommand(this);
            SensChannelsRefreshAndOpenAsync = new SensChannelsRefreshAndOpenAsyncCommand(this);
            ActivateAllAdapters = new ActivateAllAdaptersCommand(this);
            DeActivateAllAdapters = new DeActivateAllAdaptersCommand(this);
            ShowUcChannelSettings = new ShowUcChannelSettingsCommand(this);
            ShowUcPreferences = new ShowUcPreferencesCommand(this);
            AddCalPointAllSens = new AddCalPointAllSensCommand(this);
            EditCalPoint = new EditCalPointCommand(this);
            DeleteCalPoint = new DeleteCalPointCommand(this);
            CalibrateAllSensors = new CalibrateAllSensorsCommand(this);
            CalibrationShowStatus = new CalibrationShowStatusCommand(this);
            CalibrationRestoreFromTempFile = new CalibrationRestoreFromTempFileCommand(this);
            CalibrationDeleteAllCalPoints = new CalibrationDeleteAllCalPointsCommand(this);
            CertGenerate = new CertGenerateCommand(this);
            EnterSensorPassword = new EnterSensorPasswordCommand(this);
            BelbeDorCalStart = new BelbeDorCalStartCommand(this);
            BelbeDorCalStartAllChannels = new BelbeDorCalStartAllChannelsCommand(this);
        }

        /// <summary>
        /// Main view model used by every command; assigned in the constructor.
        /// </summary>
        [NotNull]
        internal TVmMain Vm { get; private set; }

        // callbacks
        [NotNull]
        public QuitCommand Quit { get; private set; }

        [NotNull]
        public ShowAboutCommand ShowAbout { get; private set; }

        [NotNull]
        public StoreLogDataCommand StoreLogData { get; private set; }

        [NotNull]
        public ReadLogDataUiToExcelCommand ReadLogDataUiToExcel { get; private set; }

        [NotNull]
        public ShowLogInExcelCommand ShowLogInExcel { get; private set; }

        [NotNull]
        public SensChannelsRefreshAndOpenAsyncCommand SensChannelsRefreshAndOpenAsync { get; private set; }

        [NotNull]
        public ActivateAllAdaptersCommand ActivateAllAdapters { get; private set; }

        [NotNull]
        public DeActivateAllAdaptersCommand DeActivateAllAdapters { get; private set; }

        [NotNull]
        public ShowUcChannelSettingsCommand ShowUcChannelSettings { get; private set; }

        [NotNull]
        public ShowUcPreferencesCommand ShowUcPreferences { get; private set; }

        [NotNull]
        public AddCalPointAllSensCommand AddCalPointAllSens { get; private set; }

        [NotNull]
        public EditCalPointCommand EditCalPoint { get; private set; }

        [NotNull]
        public DeleteCalPointCommand DeleteCalPoint { get; private set; }

        [NotNull]
        public CalibrateAllSensorsCommand CalibrateAllSensors { get; private set; }

        [NotNull]
        public CalibrationShowStatusCommand CalibrationShowStatus { get; private set; }

        [NotNull]
        public CalibrationRestoreFromTempFileCommand CalibrationRestoreFromTempFile { get; private set; }

        [NotNull]
        public CalibrationDeleteAllCalPointsCommand CalibrationDeleteAllCalPoints { get; private set; }

        [NotNull]
        public CertGenerateCommand CertGenerate { get; private set; }

        [NotNull]
        public EnterSensorPasswordCommand EnterSensorPassword { get; private set; }

        [NotNull]
        public BelbeDorCalStartCommand BelbeDorCalStart { get; private set; }

        [NotNull]
        public BelbeDorCalStartAllChannelsCommand BelbeDorCalStartAllChannels { get; private set; }

        /*
         * starts the calibration for all open channels, one after the other;
         * only the first channel shows the user dialog.
         * Stops at the first channel whose start was not executed
         */
        public class BelbeDorCalStartAllChannelsCommand : CommandBase, ICommand
        {
            public BelbeDorCalStartAllChannelsCommand(TCommands owner) : base(owner)
            {
                CanExecuteIfLoggerRecording = true;
            }

            public override void Execute(object parameter)
            {
                // ToArray takes a snapshot of the channel views whose sensor channel is open, so
                // changes to DutChannelViews during the loop do not change which channels are
                // visited.
                var view = Owner.Vm.DutChannelViews.Where(x => x.SensChannel.IsOpen).ToArray();

                // Only the first visited channel can show the user dialog. Every later one runs
                // with NoUserDialog set, even when the first channel was skipped because its
                // command could not execute.
                var noUserDialog = false;
                foreach (var x in view)
                {
                    // A fresh parameter object per channel carries the view in and the Executed
                    // result back out.
                    var parameters = new BelbeDorCalStartCommand.BelbeDorCalStartCommandParameter(x);
                    parameters.NoUserDialog = noUserDialog;

                    // False when the command cannot run, e.g. while the program already runs for
                    // this channel.
                    bool ran = WpfHelper.CommandExecute(Owner.Vm.Cmds.BelbeDorCalStart, parameters);

                    noUserDialog = true;

                    // A declined start on one channel stops the loop; channels after it are not
                    // started. A channel the command skipped does not stop it.
                    if (ran && !parameters.Executed) break;
                }
            }
        }

        /// <summary>
        /// Starts the external calibration program for one channel view. When the logger is
        /// recording and the sensor reports compatibility, it asks the user first. Accepts either a
        /// bare UcDutChannelView or a BelbeDorCalStartCommandParameter.
        /// </summary>
        public class BelbeDorCalStartCommand : CommandBase, ICommand
        {
            /// <summary>
            /// In/out object: the caller sets the view and NoUserDialog, and Execute writes
            /// Executed.
            /// </summary>
            public class BelbeDorCalStartCommandParameter
            {
                public BelbeDorCalStartCommandParameter(UcDutChannelView ucDutChannelView)
                {
                    UcDutChannelView = ucDutChannelView;
                }

                public bool NoUserDialog { get; set; }

                public UcDutChannelView UcDutChannelView { get; private set; }

                /// <summary>
                /// Written by Execute with whether the start was requested; it stays false if
                /// Execute was never reached, for example when CanExecute refused.
                /// </summary>
                public bool Executed { get; set; }
            }

            public BelbeDorCalStartCommand(TCommands owner) : base(owner)
            {
                CanExecuteIfLoggerRecording = true;
                // while the calibration runs for a channel, it can't be started again for that channel
                Owner.Vm.StartExternalApp.belbeDorCalRunning.CollectionChanged += BelbeDorCalRunning_CollectionChanged;
            }

            /// <summary>
            /// Any add or remove in the running list raises CanExecuteChanged again, so the buttons
            /// of channels that start or finish are refreshed.
            /// </summary>
            private void BelbeDorCalRunning_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                FireCanExecuteChanged();
            }

            public override bool CanExecute(object parameter)
            {
                // A BelbeDorCalStartCommandParameter is checked for the view it carries.
                var ucDutChannelView = parameter as UcDutChannelView ?? (parameter as BelbeDorCalStartCommandParameter)?.UcDutChannelView;

                // Blocked when this view is already in the running list. For a parameter of
                // another type the view is null, and it is blocked only if a null entry is in the
                // list.
                var belbeDorCalRunning = Owner.Vm.StartExternalApp.belbeDorCalRunning.Count(x => x == ucDutChannelView) > 0;

                return base.CanExecute(parameter) && !belbeDorCalRunning;
            }

            public override void Execute(object parameter)
            {
                var okToExec = true;

                BelbeDorCalStartCommandParameter parameters;
                // A null parameter or one of any other type throws here, before any dialog or
                // start.
                if (parameter is UcDutChannelView)
                    parameters = new BelbeDorCalStartCommandParameter((UcDutChannelView)parameter);
                else if (parameter is BelbeDorCalStartCommandParameter)
                    parameters = (BelbeDorCalStartCommandParameter)parameter;
                else
                    throw new ArgumentException("Wrong type!", nameof(parameter));

                // With NoUserDialog set the question is skipped, so in an all-channels run only
                // the first channel can ask.
                if (!parameters.NoUserDialog)
                {
                    if (Owner.Vm.LogVm.Recording)
                    {
                        // Sensor must be null or a NovaxDevice, because any other type makes this
                        // cast throw; a null sensor skips the question and lets the start go
                        // ahead.
                        var sensor = (NovaxProt.NovaxDevice)parameters.UcDutChannelView.SensChannel.Sensor;
                        if (sensor?.IsCompatible == true)
                        {
                            var ret = new PopupWindow(Application.Current?.MainWindow).
                                ShowMessageDialog(InfoKind.Question, TextResources.TbQuestBelbeDorCalWhileRecording);

                            // Any answer other than Yes cancels the start.
                            okToExec = ret == Buttons.Yes;
                        }
                    }
                }

                // The start is not awaited, so Execute returns at once. Executed therefore records
                // that a start was requested, not that the program finished.
                if (okToExec)
                    Owner.Vm.StartExternalApp.StartBelbedorCalUiAsync(parameters.UcDutChannelView, parameters.NoUserDialog);

                // Reported back so BelbeDorCalStartAllChannelsCommand can stop at a cancelled
                // channel.
                parameters.Executed = okToExec;
            }
        }

        /// <summary>
        /// Enabled only while CalVm holds calibration data read from a temp file; restores the cal
        /// points from it and reports success or failure in a popup.
        /// </summary>
        public class CalibrationRestoreFromTempFileCommand : CommandBase, ICommand
        {
            public CalibrationRestoreFromTempFileCommand(TCommands owner) : base(owner)
            {
                CanExecuteIfLoggerRecording = true;
                // CanExecute is queried again whenever CalDataSensorsFromTempFile changes,
                // including when it becomes null.
                owner.Vm.CalVm.PropertyChanged += (se, ea) =>
                {
                    if (INotifyPropertyChangedBase.HasChanged(ea, nameof(TVmCal.CalDataSensorsFromTempFile)))
                        FireCanExecuteChanged();
                };
            }

            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter) && Owner.Vm.CalVm.CalDataSensorsFromTempFile != null;
            }

            public override void Execute(object parameter)
            {
                // The boolean result of RestoreCalpointsFromTempFile alone picks the info message
                // or the warning message.
                if (Owner.Vm.CalVm.RestoreCalpointsFromTempFile())
                    new PopupWindow(Application.Current?.MainWindow).
                        ShowMessageDialog(InfoKind.Info, TextResources.TbRestoreCallSucc);
                else
                    new PopupWindow(Application.Current?.MainWindow).
                        ShowMessageDialog(InfoKind.Exclamation, TextResources.TbRestoreCallFail);
            }
        }

        /// <summary>
        /// The CalEnabled gate comes from CommandBaseCalEnabled.
        /// </summary>
        public class CalibrationDeleteAllCalPointsCommand : CommandBaseCalEnabled, ICommand
        {
            public CalibrationDeleteAllCalPointsCommand(TCommands owner) : base(owner)
            {
                // empty implementation
            }

            public override void Execute(object parameter)
            {
                var ret = new PopupWindow(Application.Current?.MainWindow).ShowMessageDialog(
                    InfoKind.Question, TextResources.TbQuestDelAllSensors);

                // Only a Yes answer acts. It sets CalEnabled to false, and through
                // CommandBaseCalEnabled that disables this command together with
                // CalibrateAllSensors and CertGenerate.
                if (ret == Buttons.Yes)
                    Owner.Vm.CalVm.CalEnabled = false;
            }
        }

        public class CalibrationShowStatusCommand : CommandBase, ICommand
        {
            public CalibrationShowStatusCommand(TCommands owner) : base(owner)
            {
                CanExecuteIfLoggerRecording = true;
            }

            // called when the user clicks an Button for showing the calibration status popup window
            public override void Execute(object parameter)
            {
                // The parameter must be a TCalResult or null; any other type makes the cast throw
                // InvalidCastException.
                var calResult = (TCalResult)parameter;
                Owner.Vm.CalVm.ShowCalStatusPopUp(calResult);
            }
        }

        /// <summary>
        /// Enabled only while CalEnabled is true; the calibration of all sensors runs in CalVm.
        /// </summary>
        public class CalibrateAllSensorsCommand : CommandBaseCalEnabled, ICommand
        {
            public CalibrateAllSensorsCommand(TCommands owner) : base(owner)
            {
            }

            // called when the user clicks the calibrate button
            public override void Execute(object parameter)
            {
                Owner.Vm.CalVm.CalibrateAllSensorsUiAsync();
            }
        }

        /// <summary>
        /// Uses the same CalEnabled gate as CalibrateAllSensorsCommand; certificate generation runs
        /// in CalVm.CertGenerate.
        /// </summary>
        public class CertGenerateCommand : CommandBaseCalEnabled, ICommand
        {
            public CertGenerateCommand(TCommands owner) : base(owner)
            {
            }

            // called when the user clicks the button that generates the certificates
            public override void Execute(object parameter)
            {
                Owner.Vm.CalVm.CertGenerate();
            }
        }

        public class DeleteCalPointCommand : CommandBase, ICommand
        {
            public DeleteCalPointCommand(TCommands owner) : base(owner)
            {
                CanExecuteIfLoggerRecording = true;
            }

            // called when the user clicks the red trashcan next to a cal point in the datagrid
            public override void Execute(object parameter)
            {
                /* don't use 'await', because the execute method must return immediately
                 * to prevent the trashcan-button from being focused and thus ending in endless loop
                 */
                try
                {
                    // The confirmation, the parameter cast and the delete all sit inside the try.
                    // A wrong parameter type or a failing delete is therefore shown in the error
                    // window instead of escaping to WPF.
                    var ret = new PopupWindow(Application.Current?.MainWindow).ShowMessageDialog(InfoKind.Question,
                        caption: TextResources.CaptDelCalPoint, text: TextResources.TbQuestDelCalPoint);

                    if (ret == Buttons.Yes)
                        Owner.Vm.CalVm.DeleteCalPoint((TCalibrationPoint)parameter);
                }
                catch (Exception e)
                {
                    TVmMain.DispErrWindow(TVmMain.ErrKind.Exception, e, TVmCal.ErrTxtGenerator);
                }
            }
        }

        /// <summary>
        /// Adds a calibration point to all sensors. It is disabled while the current CalDataSensors
        /// reports CalDataTransferred as true.
        /// </summary>
        public class AddCalPointAllSensCommand : CommandBase, ICommand
        {
            /// <summary>
            /// The CalDataSensors instance that currently carries the CalDataPropertyChanged
            /// handler, kept so the handler can be moved when CalVm swaps in a new instance.
            /// </summary>
            TCalDataSensors oldCalDataSens;

            public AddCalPointAllSensCommand(TCommands owner) : base(owner)
            {
                CanExecuteIfLoggerRecording = true;
                owner.Vm.CalVm.PropertyChanged += CalVm_PropertyChanged;
                // CalDataSensors must be non-null at construction, since its event is subscribed
                // directly.
                owner.Vm.CalVm.CalDataSensors.PropertyChanged += CalDataPropertyChanged;
                oldCalDataSens = owner.Vm.CalVm.CalDataSensors;
            }

            private void CalVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // When CalDataSensors is replaced, the handler is detached from the old instance
                // and attached to the new one. Otherwise the old object would keep raising
                // CanExecuteChanged and the new one would raise none. CanExecute is queried again
                // because the new data may carry a different CalDataTransferred.
                if (INotifyPropertyChangedBase.HasChanged(e, nameof(TVmCal.CalDataSensors)))
                {
                    if (oldCalDataSens != null)
                        oldCalDataSens.PropertyChanged -= CalDataPropertyChanged;
                    var sensors = ((TVmCal)sender).CalDataSensors;
                    sensors.PropertyChanged += CalDataPropertyChanged;
                    oldCalDataSens = sensors;
                    FireCanExecuteChanged();
                }
            }

            private void CalDataPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (INotifyPropertyChangedBase.HasChanged(e, nameof(TCalDataSensors.CalDataTransferred)))
                    FireCanExecuteChanged();
            }

            // the user can add calibration points to all sensors,
            // if there is NO transferred (running) calibration
            public override bool CanExecute(object parameter)
            {
                // Only a true CalDataTransferred blocks; a null CalDataSensors, or a false or
                // missing flag, leaves the command enabled.
                return base.CanExecute(parameter) &&
                    Owner.Vm.CalVm.CalDataSensors?.CalDataTransferred != true;
            }

            // called when the user clicks the + button in the calibration panel
            public override void Execute(object parameter)
            {
                Owner.Vm.CalVm.AddCalPointAllSensUi();
            }
        }

        public class EditCalPointCommand : CommandBase, ICommand
        {
            public EditCalPointCommand(TCommands owner) : base(owner)
            {
                CanExecuteIfLoggerRecording = true;
            }

            // called when the user clicks a calibration signal as input value
            public override void Execute(object parameter)
            {
                // The parameter must be the TCalibrationPoint to edit; EditRefInputUi reports
                // whether the reference input was changed.
                var calPoint = (TCalibrationPoint)parameter;

                var success = Owner.Vm.CalVm.EditRefInputUi(calPoint);
                // Changed(null) is called only after a successful edit, so a cancelled edit leaves
                // the point untouched here.
                if (success)
                    calPoint.Changed(null);
            }
        }

        // quit the program
        public class QuitCommand : CommandBase, ICommand
        {
            public QuitCommand(TCommands owner) : base(owner)
            {
                CanExecuteIfLoggerRecording = true;
            }

            public override void Execute(object parameter)
            {
                // Closing the main window runs MainWindow.OnClosing, which hands the event to the
                // view model's closing handler first. With no application or no main window
                // nothing happens.
                Application.Current?.MainWindow?.Close();
            }
        }

        // show the about dialog
        public class ShowAboutCommand : CommandBase, ICommand
        {
            public ShowAboutCommand(TCommands owner) : base(owner)
            {
                CanExecuteIfLoggerRecording = true;
            }

            public override void Execute(object parameter)
            {
                // Requires Application.Current to exist, since it is read without a null check.
                var popupWindow = new PopupWindow(Application.Current.MainWindow);

                // The content is built in BevoreShow, just before the popup appears: the left
                // image is removed and the about control, bound to the main view model, becomes
                // the extra content.
                popupWindow.BevoreShow += (se, ea) =>
                {
                    // ucAboutContent creates the about dialog content
                    var ucAboutContent = new UcAboutContent
                    {
                        VmMain = Owner.Vm
                    };
                    ea.PopWindVm.ImageLeftContent = null;
                    ea.PopWindVm.AdditionalContent = ucAboutContent;
                };
                // No message text is passed; what is shown comes from the content set in the
                // handler above.
                popupWindow.ShowMessageDialog(InfoKind.Info, null);
            }
        }

        /// <summary>
        /// Saves the logged data to a file and names it in a popup. It is enabled only while the
        /// logger holds log data, and ShowLogInExcelCommand inherits this gate.
        /// </summary>
        public class StoreLogDataCommand : CommandBase, ICommand
        {
            public StoreLogDataCommand(TCommands owner) : base(owner)
            {
                CanExecuteIfLoggerRecording = true;
                // LogVm must already exist when the command is constructed.
                Owner.Vm.LogVm.PropertyChanged += Logger_PropertyChanged;
            }

            private void Logger_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // BeginInvoke queues the re-query on the UI dispatcher, so CanExecuteChanged is
                // raised on the UI thread whichever thread reported the LogData change.
                if (INotifyPropertyChangedBase.HasChanged(e, nameof(TLogger.LogData)))
                    Application.Current.Dispatcher.BeginInvoke(() => FireCanExecuteChanged());
            }

            public override bool CanExecute(object parameter)
            {
                // False when the base check fails or when LogVm, its Logger or LogData is missing.
                if (base.CanExecute(parameter))
                    return Owner.Vm.LogVm?.Logger?.LogData != null;
                return false;
            }

            public override void Execute(object parameter)
            {
                // A null result shows no message.
                var fileName = Owner.Vm.LogDataStore(false);

                if (fileName != null)
                {
                    // Only the file name goes into the message; for example, C:\Data\run1.csv is
                    // shown as run1.csv.
                    fileName = Path.GetFileName(fileName);

                    new PopupWindow(Application.Current?.MainWindow).ShowMessageDialog(InfoKind.Info,
                        string.Format(TextResources.FsSaveSucc, fileName));
                }
            }
        }

        public class ReadLogDataUiToExcelCommand : CommandBase, ICommand
        {
            public ReadLogDataUiToExcelCommand(TCommands owner) : base(owner)
            {
                CanExecuteIfLoggerRecording = true;
            }

            /// <summary>
            /// async void lets Execute return to WPF at the first await while reading goes on; the
            /// null argument is passed through as is.
            /// </summary>
            public override async void Execute(object parameter)
            {
                await Owner.Vm.LogDataShowInExcelReadUiAsync(null);
            }
        }

        // store logged data and start Excel to show the chart
        // the user can use it then for further analysis
        public class ShowLogInExcelCommand : StoreLogDataCommand, ICommand
        {
            public ShowLogInExcelCommand(TCommands owner) : base(owner)
            {
                // empty implementation
            }

            /// <summary>
            /// Only Execute is replaced. CanExecute and the LogData subscription come from
            /// StoreLogDataCommand, so this command is also enabled only while log data exists.
            /// </summary>
            public override void Execute(object parameter)
            {
                try
                {
                    Owner.Vm.ShowLogDataInExcel();
                }
                catch (Exception e)
                {
                    // Any exception from ShowLogDataInExcel is shown in the error window and not
                    // rethrown; no text generator is passed.
                    TVmMain.DispErrWindow(TVmMain.ErrKind.Exception, e, null);
                }
            }
        }

        /// <summary>
        /// Switches all sensor channels on and is enabled only while UsbItems is non-empty. Unlike
        /// most commands here, it leaves CanExecuteIfLoggerRecording at the base default.
        /// </summary>
        public class ActivateAllAdaptersCommand : CommandBase, ICommand
        {
            public ActivateAllAdaptersCommand(TCommands owner) : base(owner)
            {
                owner.Vm.PropertyChanged += (se, ea) =>
                {
                    // Only an event naming UsbItems exactly triggers the re-query, which is queued
                    // on the UI dispatcher.
                    if (ea.PropertyName == nameof(TVmMain.UsbItems))
                        Application.Current.Dispatcher.BeginInvoke(() => FireCanExecuteChanged());
                };
            }

            public override bool CanExecute(object parameter)
            {
                // UsbItems must be non-null, since its Length is read directly.
                return base.CanExecute(parameter) &&
                    Owner.Vm.UsbItems.Length > 0;
            }

            public override void Execute(object parameter)
            {
                Owner.Vm.ActDeActAllSensChannels(true);
            }
        }

        /// <summary>
        /// Same UsbItems gate and dispatcher re-query as ActivateAllAdaptersCommand; passing false
        /// switches the channels off.
        /// </summary>
        public class DeActivateAllAdaptersCommand : CommandBase, ICommand
        {
            public DeActivateAllAdaptersCommand(TCommands owner) : base(owner)
            {
                owner.Vm.PropertyChanged += (se, ea) =>
                {
                    if (ea.PropertyName == nameof(TVmMain.UsbItems))
                        Application.Current.Dispatcher.BeginInvoke(() => FireCanExecuteChanged());
                };
            }

            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter) &&
                    Owner.Vm.UsbItems.Length > 0;
            }

            public override void Execute(object parameter)
            {
                Owner.Vm.ActDeActAllSensChannels(false);
            }
        }

        public class SensChannelsRefreshAndOpenAsyncCommand : CommandBase, ICommand
        {
            public SensChannelsRefreshAndOpenAsyncCommand(TCommands owner) : base(owner)
            {
                // empty implementation
            }

            /// <summary>
            /// async void returns control to WPF at the first await. Beyond the base check, there
            /// is no CanExecute condition.
            /// </summary>
            public override async void Execute(object parameter)
            {
                await Owner.Vm.SensChannelsRefreshAndOpenAsync();
            }
        }

        public class EnterSensorPasswordCommand : CommandBase, ICommand
        {
            public EnterSensorPasswordCommand(TCommands owner) : base(owner)
            {
                CanExecuteIfLoggerRecording = true;
            }

            public override void Execute(object parameter)
            {
                // get the sensor/Usb-channel related to the event
                var view = parameter as UcDutChannelView;

                // A parameter that is not a UcDutChannelView arrives here as null and is passed on
                // as null.
                Owner.Vm.SetSensorPasswordUI(view);
            }
        }

        public class ShowUcChannelSettingsCommand : CommandBase, ICommand
        {
            public ShowUcChannelSettingsCommand(TCommands owner) : base(owner)
            {
                // empty implementation
            }

            public override void Execute(object parameter)
            {
                // A null parameter, or one of any type other than TUcDutChannelSettings, throws
                // ArgumentException before the view model is called.
                if (!(parameter is TUcDutChannelSettings usbChanStgs))
                    throw new ArgumentException("Wrong Type or null!", nameof(parameter));

                Owner.Vm.ShowUcChannelSettings(usbChanStgs);
            }
        }

        public class ShowUcPreferencesCommand : CommandBase, ICommand
        {
            public ShowUcPreferencesCommand(TCommands owner) : base(owner)
            {
                // empty implementation
            }

            public override void Execute(object parameter)
            {
                // The parameter is not used.
                Owner.Vm.ShowUcPreferences();
            }
        }
    }

    /// <summary>
    /// Per-channel tag holding the channel's statistic and its view; disposing it clears the view
    /// reference.
    /// </summary>
    public class TSensChannelTag : IDisposableBase
    {
        public delegate TPersistentParameters GetPersParsDelegate();

        readonly GetPersParsDelegate persParsAccess;

        public TSensChannelTag(GetPersParsDelegate persParsAccess)
        {
            this.persParsAccess = persParsAccess;
            // The initial statistic receives the same delegate this tag was built with.
            Statistic = new TChannelStatistic(persParsAccess);
        }

        /// <summary>
        /// volatile makes every read of Statistic see the last reference written, whichever thread
        /// replaced it.
        /// </summary>
        private volatile TChannelStatistic _Statistic;

        [NotNull]
        public TChannelStatistic Statistic
        {
            get => _Statistic;
            set => _Statistic = value;
        }

        public UcDutChannelView DutChannelView { get; set; }

        /// <summary>
        /// Drops the view reference so the tag no longer keeps the view alive; the tag owns nothing
        /// unmanaged.
        /// </summary>
        public override void DisposeManaged()
        {
            DutChannelView = null;
        }

        public override void DisposeUnManaged()
        {
            /* empty */
        }
    }
}
