/*
 * Acts as the main window's view model: it finds FTDI USB sensor devices, wraps each one in a
 * TSensChannel with a matching UcDutChannelView, and keeps per-device settings, logging,
 * auto-save, Excel export and error dialogs in step. The constructor wires up the persistent
 * parameters, the log and calibration view models and a running-job counter, and loads saved
 * settings. It then starts a channel refresh and defers command-line handling to the dispatcher.
 * Assigning a non-null SensChannels array rebuilds the views, and each channel's Opened setting
 * drives opening and running it. WPF work is marshalled onto Application.Current's dispatcher,
 * device and file work runs on thread-pool tasks, and long operations register with JobCounter to
 * show a wait cursor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using nLnSCh;
using nSensProfile;
using AlsaRel;
using UserControlsLib;
using UtilsStandard;
using WPF_Helper;
using static UserControlsLib.PopupWindow;

namespace CalSolution2
{
    public class TVmMain : INotifyPropertyChanged, ITVmMain
    {
        #region  ==================================================  Public Properties
        public string MainWindowTitle
        {
            get
            {
                // The title is built on every read, as "AssemblyTitle (version)", with " [channel
                // name]" appended when a channel is selected and the selected tab is not marked
                // TabCal.
                var ai = new AssemblyInformation();
                var sb = new System.Text.StringBuilder( ai.AssemblyTitle + " (" + ai.AssemblyVersionDravivik + ")" );
                if ( SelectedDutChannelView != null )
                {
                    // A tab whose Tag is not a TagMarker gives null here, and null differs from
                    // TabCal, so the channel name is still shown.
                    TagMarker? tagMarker = MainTabItemSelected?.Tag as TagMarker?;
                    if ( tagMarker != TagMarker.TabCal )
                    {
                        sb.Append( " [" );
                        sb.Append( SelectedDutChannelView.ActualDutChannelName );
                        sb.Append( "]" );
                    }
                }
                return sb.ToString();
            }
        }

        public TPersistentParameters PersPars
        {
            // Reads and writes go through syncObj because the refresh task and the settings
            // handlers can reach PersPars from other threads.
            get { lock ( syncObj ) { return _PersPars; } }
            set { lock ( syncObj ) { _PersPars = value; Changed( nameof( PersPars ) ); } }
        }

        public TCommands Cmds { get; private set; }

        /// <summary>
        /// Returns a snapshot taken under the lock that holds only views whose settings are Opened
        /// and whose sensor reports online. With three views, where one is closed and one is
        /// offline, the result has length one.
        /// </summary>
        public UcDutChannelView[] DutChannelViewsGetActive()
        {
            UcDutChannelView[] result;
            lock ( syncObj )
            {
                var l = new List<UcDutChannelView>();
                result = DutChannelViews;
                for ( int i = 0; i < result.Length; i++ )
                {
                    UcDutChannelView x = result[i];
                    if ( x.DutChannelSettings.Opened && x.SensChannel.SensorIsOnline ) l.Add( x );
                }
                result = l.ToArray();
            }
            return result;
        }

        public UcDutChannelView[] DutChannelViews
        {
            get => _DutChannelViews;
            set
            {
                lock ( syncObj )
                {
                    _DutChannelViews = value;
                    Changed( nameof( DutChannelViews ) );
                }
            }
        }

        public UcDutChannelView SelectedDutChannelView
        {
            // The getter reads the volatile field without taking the lock, so callers get
            // whichever array was last published.
            get => _SelectedDutChannelView;
            set
            {
                // The log data and the window title both derive from the selection, so their
                // change notifications are raised as well.
                _SelectedDutChannelView = value;
                Changed( nameof( SelectedDutChannelView ) );
                Changed( nameof( LogDataFromSelectedDutChannelView ) );
                Changed( nameof( MainWindowTitle ) );
            }
        }

        public int SelectedDutChannelViewIndex
        {
            get => _SelectedDutChannelViewIndex;
            // The Recording handler in the constructor toggles this index through -1 to force
            // bound lists to re-select.
            set
            {
                _SelectedDutChannelViewIndex = value;
                Changed( nameof( SelectedDutChannelViewIndex ) );
            }
        }

        public TDataLogSens LogDataFromSelectedDutChannelView
        {
            // Returns null when nothing is selected; otherwise the logger looks up the data
            // recorded for the selected view's channel.
            get
            {
                TDataLogSens l = null;

                if ( SelectedDutChannelView != null )
                {
                    l = LogVm.Logger.GetLogDataFromSensChannel( this.SelectedDutChannelView.SensChannel );
                }

                return l;
            }
        }

        public TSensChannel[] SensChannels
        {
            get { lock ( syncObj ) { return _SensChannels; } }
            // Every assignment also rebuilds the channel views inside the same lock. Monitor locks
            // are re-entrant, so the nested lock in GenerateDutChannelViews does not block.
            private set
            {
                lock ( syncObj )
                {
                    _SensChannels = value;
                    Changed( nameof( SensChannels ) );
                    GenerateDutChannelViews();
                }
            }
        }

        /// <summary>
        /// Settings are keyed by the device serial number of the channel's last USB item, so a
        /// device keeps its settings across refreshes.
        /// </summary>
        private TUcDutChannelSettings UcDutChannelSettingsGetSettingRef( TSensChannel sensChannel )
        {
            TUcDutChannelSettings r = PersPars.UcDutChannelSettingsGetSettingRef( sensChannel.UsbItemLast.Sernum );
            return r;
        }

        /// <summary>
        /// This is the reverse lookup of the settings key back to a live channel. It returns null
        /// when no current channel has that serial number, for example after the device was
        /// unplugged.
        /// </summary>
        private TSensChannel UcDutChannelSettingsGetSensChannel( TUcDutChannelSettings settings )
        {
            return SensChannels.FirstOrDefault( x => x.UsbItemLast.Sernum == settings.Key );
        }

        /// <summary>
        /// Builds one view per channel and binds each view's enable checkbox to
        /// IsNoJobAndNoRecording, so the checkboxes are disabled while a job runs or logging
        /// records. It disposes the previous views only after the new ones exist, then publishes
        /// them sorted.
        /// </summary>
        private void GenerateDutChannelViews()
        {
            lock ( syncObj )
            {
                if ( this.SensChannels != null )
                {
                    var uaUcDutChannels = new UcDutChannelView[this.SensChannels.Length];
                    for ( int i = 0; i < uaUcDutChannels.Length; i++ )
                    {
                        // Each view gets the live settings object from PersPars rather than a
                        // copy, so edits in the view reach the persisted parameters and
                        // SensChannelSettingsChanged directly.
                        uaUcDutChannels[i] = new UcDutChannelView( SensChannels[i], 
                            PersPars.UcDutChannelSettingsGetSettingRef( SensChannels[i].UsbItemLast.Sernum ), Cmds)
                        {
                            PersPars = PersPars,
                            SharedWidthGroup = "SgUcDutCh"
                        };
                        BindingOperations.SetBinding( uaUcDutChannels[i], UcDutChannelView.EnableCheckboxEnabledProperty, new Binding()
                        {
                            Source = this,
                            Path = new PropertyPath( nameof( IsNoJobAndNoRecording ) )
                        } );
                    }
                    // Old views are disposed here because each new set of views replaces them
                    // completely.
                    if ( DutChannelViews != null )
                    {
                        foreach ( UcDutChannelView ucdc in DutChannelViews ) ucdc.Dispose();
                    }
                    // The sort key adds leading spaces only to channels with a ChannelName set,
                    // which places those channels ahead of unnamed ones. Inside each group the
                    // order follows the displayed name.
                    DutChannelViews = uaUcDutChannels.OrderBy( x =>
                    {
                        string result = x.ActualDutChannelName;
                        if ( x.DutChannelSettings.ChannelName != null ) result = "                     " + result;
                        return result;
                    } ).ToArray();
                }
            }
        }

        public FTDI_Com_NS.FTDI_Com.UsbItem[] UsbItems
        {
            get { lock ( syncObj ) { return _UsbItems; } }
            set
            {
                lock ( syncObj )
                {
                    _UsbItems = value;
                    Changed( nameof( UsbItems ) );
                }
            }
        }

        public TRunningJobCounter JobCounter { get; private set; }

        /// <summary>
        /// Both flags are computed on read. The JobCounter and Recording handlers in the
        /// constructor raise their change notifications, because nothing else would.
        /// </summary>
        public bool IsNoJobRunning => JobCounter.IsNoJobRunning;
        public bool IsNoJobAndNoRecording => IsNoJobRunning && ( !LogVm.Recording );
        public TVmLog LogVm { get; private set; }
        public TVmCal CalVm { get; private set; }
        public TStartExternalApp StartExternalApp { get; private set; } = new TStartExternalApp();

        #endregion  =============================================  Public Properties


        #region  ==================================================  Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion  =============================================  Public Events


        #region  ==================================================  Public Ctors

        public TVmMain()
        {
            // Determine the Office version
            if ( !WpfHelper.IsInDesignTime() )
            {
                // Word and Excel versions are queried in parallel, and reading Result blocks the
                // constructor until both queries finish.
                var t_WordVersion = Task.Run( () => { return TWordCertConnection.GetVersion(); } );
                var t_ExcelVersion = Task.Run( () => { return TExcelConnection.GetVersion(); } );
                VersionWord = t_WordVersion.Result;
                VersionExcel = t_ExcelVersion.Result;
            }

            //--------------------------------------------------   
            Directory.SetCurrentDirectory( Environment.GetFolderPath( Environment.SpecialFolder.Personal ) );

            // syncObj must exist before the first PersPars assignment, because that setter locks
            // on it.
            syncObj = new object();
            PersPars = new TPersistentParameters();
            // This first instance is subscribed directly because the PersPars re-subscription
            // handler further down is attached only after this assignment.
            PersPars.PropertyChanged += PersPars_PropertyChanged;
            LogVm = new TVmLog( this );
            LogVm.Logger.StartErr += Logger_StartErr;
            CalVm = new TVmCal( this );
            // Assigning the empty array already runs GenerateDutChannelViews, so DutChannelViews
            // is an empty array rather than null before any device is found.
            SensChannels = Array.Empty<TSensChannel>();
            JobCounter = new TRunningJobCounter();
            // Only the transitions between zero and one running jobs matter. With two overlapping
            // jobs the count goes 0→1 (wait cursor on), 1→2 and 2→1 (nothing), then 1→0 (cursor
            // restored).
            JobCounter.StatusChanged += ( se, ea ) =>
            {
                if ( ea.CountNew == 1 && ea.CountOld == 0 )
                {
                    Application.Current.Dispatcher.Invoke( () => Mouse.OverrideCursor = Cursors.Wait );
                    Changed( nameof( IsNoJobRunning ) );
                    Changed( nameof( IsNoJobAndNoRecording ) );
                }
                else if ( ea.CountNew == 0 && ea.CountOld == 1 )
                {
                    Application.Current.Dispatcher.Invoke( () => Mouse.OverrideCursor = null );
                    Changed( nameof( IsNoJobRunning ) );
                    Changed( nameof( IsNoJobAndNoRecording ) );
                }
            };
            LogVm.PropertyChanged += ( se, ea ) =>
            {
                // A change of the Recording state also restarts or stops the auto-save timer
                // through AutoSaveSet.
                if ( INotifyPropertyChangedBase.HasChanged( ea, nameof( TVmLog.Recording ) ) )
                {
                    Changed( nameof( IsNoJobAndNoRecording ) );
                    AutoSaveSet();
                    if ( LogVm.Recording )
                    {
                        // A new recording forgets the previous session's auto-save file, so the
                        // next store does not delete it.
                        autoSaveLastStoredFilePath = null;
                        Application.Current?.Dispatcher.BeginInvoke( new Action( () =>
                         {
                             // Setting the index to -1 and back makes bindings see a change even
                             // when the index stays the same. With no previous selection (-1), the
                             // first channel (0) is selected.
                             int selectedDutChannelViewIndex = SelectedDutChannelViewIndex;
                             SelectedDutChannelViewIndex = -1;
                             SelectedDutChannelViewIndex = (selectedDutChannelViewIndex > -1)? selectedDutChannelViewIndex : 0;
                         } ) );
                    }
                    else
                    {
                        Application.Current?.Dispatcher.BeginInvoke( new Action( () =>
                        {
                            // After recording stops, the user is asked whether to store the data.
                            // The remembered auto-save path is then cleared, so that file is kept
                            // whatever the answer.
                            if ( LogVm.Logger.LogData != null )
                            {
                                var pw = new PopupWindow( Application.Current?.MainWindow );
                                Buttons bt = pw.ShowMessageDialog( InfoKind.Question, MessageBoxButton.YesNo, Buttons.Yes, null,
                                    TextResources.QuestStoreLogData );
                                if ( bt == Buttons.Yes ) WpfHelper.CommandExecute( Cmds.StoreLogData );
                                autoSaveLastStoredFilePath = null;
                            }
                            // This completes the quit path started in OnMainWindowClosingHandler,
                            // once the store prompt has been handled.
                            if(QuitAfterLogStop) Application.Current?.Shutdown();
                        } ) );
                    }
                }
            };
            this.PropertyChanged += ( se, ea ) =>
             {
                 if ( INotifyPropertyChangedBase.HasChanged( ea, nameof( PersPars ) ) )
                 {
                     // The handler is attached to each PersPars instance assigned after this
                     // point; the instance created above was subscribed where it was created.
                     PersPars.PropertyChanged += PersPars_PropertyChanged;
                 }
             };

            //--------------------------------------------------   
            UsbItems = Array.Empty<FTDI_Com_NS.FTDI_Com.UsbItem>();

            //--------------------------------------------------   
            Cmds = new TCommands( this );
            #region  ================  Set 'SaveToXml' on closing MainWindow
            // The design-time check keeps the designer from touching the main window and the
            // settings file.
            if ( !WpfHelper.IsInDesignTime() )
            {
                Application.Current.MainWindow.Closing += ( se, ea ) =>
                {
                    // The window geometry is captured into PersPars before saving, so it is
                    // written together with the other parameters.
                    PersPars.WindowPrefs = WindowSizeAndStateSaver.GetWinPrefs( Application.Current.MainWindow );
                    SaveToXml();
                };
                var psw = new PersistentParametersStorage( this );
                // When loading fails, LoadFromXmlErrHandler queues a notice on the dispatcher, and
                // the parameters created above stay in use.
                psw.LoadFromXml( LoadFromXmlErrHandler );
            }
            #endregion  ==============  Set 'SaveToXml' on closing MainWindow            
            // The refresh is started without awaiting it. Device discovery continues after the
            // constructor returns, with JobCounter showing the wait cursor.
            SensChannelsRefreshAndOpenAsync();
            // BeginInvoke defers argument handling until the dispatcher runs again, after
            // construction has finished.
            _ = Application.Current?.Dispatcher.BeginInvoke( new Action( () => ParseCmdLineArgs() ) );
        }
        
        #endregion  =============================================  Public Ctors
        
        #region >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>  Logger

        /// <summary>
        /// The logger reports an unusable log folder. The warning names the invalid path together
        /// with the settings caption and label where it can be changed, and Invoke blocks the
        /// raising thread until the dialog closes.
        /// </summary>
        private void Logger_StartErr( object sender, TLogger.StartErrEventArgs e )
        {
            Application.Current?.Dispatcher.Invoke( () =>
            {
                var pw = new PopupWindow( Application.Current?.MainWindow );
                pw.ShowMessageDialog( InfoKind.Warning, string.Format( TextResources.TbTfFolderAtStart, 
                    e.Reason.InvalidPath, TextResources.CaptSettings, TextResources.LabPathLogFiles ) );
            } );
        }

        #endregion <<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<  Logger


        private  void LoadFromXmlErrHandler( Exception e )
        {
            // BeginInvoke queues the notice and returns at once, so loading continues while the
            // message waits for the dispatcher.
            Application.Current.Dispatcher.BeginInvoke( new Action( () =>
             {
                 var pw = new PopupWindow( Application.Current?.MainWindow );
                 var bt = pw.ShowMessageDialog( InfoKind.Information, TextResources.TbFactSett );

             } ) );
        }

        /// <summary>
        /// Any PersPars change reapplies FilterTime to every channel's statistic. Only changes to
        /// the auto-save switch or interval rebuild the timer.
        /// </summary>
        private void PersPars_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if ( SensChannels != null )
            {
                foreach ( var sc in SensChannels ) UpdateSensChannelTagParameters( sc );
            }
            if ( INotifyPropertyChangedBase.HasChanged( e, "AutoSaveEnabled" ) 
                || INotifyPropertyChangedBase.HasChanged( e, "AutoSaveInterval" ) )
            {
                AutoSaveSet();
            }
        }

        #region  ==================================================  CmdLine Arguments
        /// <summary>
        /// Environment.GetCommandLineArgs puts the executable path at index 0, so index 1 is the
        /// first user argument. The file must exist and pass LogDataStorage's check, and any
        /// exception, including one from a null array, gives false.
        /// </summary>
        public static bool ShouldOpenFileFromCmdArgs( string[] cmdArgs )
        {
            bool result = false;
            try
            {
                if ( cmdArgs.Length > 1 && File.Exists( cmdArgs[1] ) && LogDataStorage.CheckIsFileValid( cmdArgs[1] ) )
                    result = true;
            }
            catch { result = false; };
            return result;
        }
        /// <summary>
        /// The method is async void, so the try block is the only place where failures are caught.
        /// In multi-instance mode the process exits once the file has been sent to Excel.
        /// </summary>
        private async void ParseCmdLineArgs()
        {
            string[] cmdArgs = Environment.GetCommandLineArgs();
            try
            {
                if ( ShouldOpenFileFromCmdArgs( cmdArgs ) )
                {
                    await LogDataShowInExcelReadUiAsync( cmdArgs[1] );
                    if ( ((App)Application.Current).IsMultiInstance ) 
                        Application.Current.Shutdown();
                }
            }
            catch { }
        }
        #endregion  =============================================  CmdLine Arguments

        public void SaveToXml()
        {
            // Multi-instance runs never write the parameters file, so only the main instance
            // persists settings.
            if ( !WpfHelper.IsInDesignTime() && !(( App )Application.Current).IsMultiInstance )
            {
                var psstor = new PersistentParametersStorage( this );
                psstor.SaveToXML();
            }
        }

        #region >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>  UsbItems
        /// <summary>
        /// Keeps only devices whose serial contains the fixed marker and whose description equals
        /// one of the allowed descriptions. At design time no driver call is made.
        /// </summary>
        private static FTDI_Com_NS.FTDI_Com.UsbItem[] GetUsbItems( string[] allowedDescriptions )
        {
            if ( WpfHelper.IsInDesignTime() ) return Array.Empty<FTDI_Com_NS.FTDI_Com.UsbItem>();
            var ftdiCom = new FTDI_Com_NS.FTDI_Com();
            var allItems = ftdiCom.D2XX_GetItemsList();
            var allowedItems = allItems.FindAll( x => x.Sernum.Contains( "NONBCNV@" ) && allowedDescriptions.Count( y => x.Description == y ) > 0 );
            return allowedItems.ToArray();
        }
        private void UpdateUsbItems()
        {
            // The UsbAllowNlinkUsb option code selects the full description list; without it the
            // restricted list is used.
            UsbItems = GetUsbItems( PersPars.OptionCodesIsSet( TOptionCodes.UsbAllowNlinkUsb ) ? Constants.USB_DescriptionsAll : Constants.USB_DescriptionsRestricted );
        }
        #endregion <<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<  UsbItems

        #region >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>  Process

        delegate void ProcessAsyncDelegate( object parameter );

        /// <summary>
        /// The job is registered before the delegate runs on the thread pool and is removed in
        /// finally, so a throwing delegate still releases it. Convert.ChangeType turns the
        /// parameter into Tpar before it is passed on as object.
        /// </summary>
        private async Task ProcessAsync<Tpar>( ProcessAsyncDelegate asyncDelegate, Tpar parameter )
        {
            string job = null;
            try
            {
                job = JobCounter.JobAdd( nameof( ProcessAsync ) );
                await Task.Run( () => asyncDelegate( ( Tpar )Convert.ChangeType( parameter, typeof( Tpar ) ) ) );
            }
            finally
            {
                JobCounter.JobRemove( job );
            }
        }
        #endregion  <<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<  Process

        #region >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>  SensChannelsRefreshAndOpenAsync

        public async Task SensChannelsRefreshAndOpenAsync()
        {
            // toOpen is shared between the worker and the dispatcher callbacks; each channel's
            // Invoke sets it before it is read.
            bool toOpen = false;
            TSensChannel[] oldSensChannels = SensChannels;
            var job = JobCounter.JobAdd( nameof( SensChannelsRefreshAndOpenAsync ) );
            // The old channels are disposed: calibration ends, its points stay in the temporary
            // file for Restore.
            CalVm.CalEnabled = false;
            try
            {
                // Clearing SensChannels first rebuilds the views as empty, disposing the old views
                // while their channels still exist.
                SensChannels = Array.Empty<TSensChannel>();
                TSensChannel[] newsensChannels = await Task.Run( () =>
                 {
                     var l = new List<TSensChannel>();
                     for ( int i = 0; i < oldSensChannels.Length; i++ )
                     {
                         // Slots are set to null as soon as each channel is disposed; the finally
                         // block filters out null entries, so a failure partway through never
                         // republishes a disposed channel.
                         oldSensChannels[i].Dispose();
                         oldSensChannels[i] = null;
                     }
                     UpdateUsbItems();
                     foreach ( var ui in UsbItems )
                     {
                         var sc = new TSensChannel( ui );
                         TUcDutChannelSettings settings = null;
                         // Settings belong to PersPars and are bound in the UI, so they are read
                         // and subscribed on the dispatcher. Removing the handler before adding it
                         // keeps repeated refreshes from stacking duplicate subscriptions.
                         Application.Current.Dispatcher.Invoke( () =>
                         {
                             settings = UcDutChannelSettingsGetSettingRef( sc );
                             settings.PropertyChanged -= SensChannelSettingsChanged;
                             settings.PropertyChanged += SensChannelSettingsChanged;
                             toOpen = settings.Opened;
                         } );
                         // The channel is opened according to the saved Opened flag, and the flag
                         // is then written back with whatever IsOpen reports, so the setting
                         // follows the actual device state.
                         sc.IsOpen = toOpen;
                         Application.Current.Dispatcher.Invoke( () => settings.Opened = sc.IsOpen );
                         l.Add( sc );
                     }
                     // Tags are created and open channels started only after every channel exists,
                     // so no channel starts while the list is still being built.
                     foreach ( var sc in l )
                     {
                         CreateSensChannelTag( sc );
                         if ( sc.IsOpen ) sc.Run = true;
                     }

                     return l.ToArray();
                 } );

                oldSensChannels = newsensChannels;
            }
            finally
            {
                // The job is removed before SensChannels is published, so the view rebuild happens
                // after the job count has dropped.
                JobCounter.JobRemove( job );
                // On success oldSensChannels already holds the new array, so this publishes it and
                // rebuilds the views. After a failure, the channels already disposed are left out.
                SensChannels = oldSensChannels.Where( x => x != null ).ToArray();
            }
        }

        private void CreateSensChannelTag( TSensChannel sensCh )
        {
            // The tag reads PersPars through a delegate, so it always sees the current parameters
            // instance, even after PersPars is replaced.
            var tag = new TSensChannelTag( () => PersPars );
            // Each measurement update without values is ignored. New sensor info clears the
            // statistic, so values from a different sensor state are not mixed in.
            sensCh.MeasValsUpdated += ( se, ea ) => { if ( ea.MeasVals != null ) tag.Statistic.Push( ea.MeasVals ); };
            sensCh.SensInfoUpdated += ( se, ea ) => { tag.Statistic.Clr(); };
            sensCh.Tag = tag;
            UpdateSensChannelTagParameters( sensCh );
        }

        /// <summary>
        /// Copies FilterTime into the tag's statistic Cnt. Channels whose Tag is not a
        /// TSensChannelTag, such as those not yet tagged during a refresh, are skipped.
        /// </summary>
        private void UpdateSensChannelTagParameters( TSensChannel sensCh )
        {
            if ( SensChannels != null && PersPars != null )
            {
                var tag = sensCh.Tag as TSensChannelTag;
                if ( tag != null )
                {
                    tag.Statistic.Cnt = PersPars.FilterTime;
                }
            }
        }

        /// <summary>
        /// This handler reacts only to Opened. Writing the actual IsOpen back raises the event
        /// again, but then IsOpen equals Opened and the inner block is skipped, so the loop ends
        /// after one round.
        /// </summary>
        private void SensChannelSettingsChanged( object sender, PropertyChangedEventArgs e )
        {
            TUcDutChannelSettings settings = sender as TUcDutChannelSettings;
            if ( INotifyPropertyChangedBase.HasChanged( e, nameof( settings.Opened ) ) )
            {
                // The lookup returns null for settings whose device is not currently connected,
                // and then nothing is changed.
                TSensChannel sc = UcDutChannelSettingsGetSensChannel( ( TUcDutChannelSettings )sender );
                if ( sc != null && sc.IsOpen != settings.Opened )
                {
                    sc.IsOpen = settings.Opened;
                    if ( sc.IsOpen ) sc.Run = true;
                    settings.Opened = sc.IsOpen;
                }
            }
        }
        #endregion <<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<  SensChannelsRefreshAndOpenAsync

        #region >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>  Helpers
        /// <summary>
        /// The event is raised on the calling thread, which can be a worker thread for changes made
        /// inside the refresh task.
        /// </summary>
        private void Changed( string propertyName )
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        
        }

        #endregion <<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<  Helpers

        #region >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>  PreDefinedCmds

        /// <summary>
        /// Each Opened assignment goes through SensChannelSettingsChanged, which opens or closes
        /// and starts the matching channel. The wait cursor is restored to its earlier value even
        /// if a setting throws.
        /// </summary>
        public void ActDeActAllSensChannels( bool activated )
        {
            Application.Current.Dispatcher.Invoke( () =>
            {
                Cursor cursorOld = Mouse.OverrideCursor;
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    foreach ( TSensChannel sc in this.SensChannels )
                    {
                        TUcDutChannelSettings settings = UcDutChannelSettingsGetSettingRef( sc );
                        settings.Opened = activated;
                    }
                }
                finally
                {
                    Mouse.OverrideCursor = cursorOld;
                }
            } );
        }

        /// <summary>
        /// The dialog edits a deep copy, so Cancel leaves the live settings untouched. The settings
        /// must belong to one of the current views, or First throws InvalidOperationException.
        /// </summary>
        public void ShowUcChannelSettings( TUcDutChannelSettings settings )
        {
            var tempSettings = CloneManager.CopyObject( settings );
            UcDutChannelView dutChannelView = this.DutChannelViews.First( x => x.DutChannelSettings == settings );
            var pw = new PopupWindow( Application.Current.MainWindow );
            pw.BevoreShow += ( se, ea ) =>
            {
                ea.PopWindVm.ImageLeftContent = null;
                ea.PopWindVm.AdditionalContent = new UcDutChannelSettings()
                {
                    DutChannelSettings = tempSettings,
                    DutChannelView = dutChannelView,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                };
            };
            var bt = pw.ShowMessageDialog( InfoKind.Question, MessageBoxButton.OKCancel, Buttons.OK, string.Format( TextResources.FSAdapter, dutChannelView.SensChannel?.UsbItemLast?.ToString() ) );
            if ( bt == Buttons.OK )
            {
                // On OK the fields are copied back into the live object, which views and handlers
                // keep referencing, and Changed with an empty name notifies for all properties.
                ClassHelper.CopyFields<TUcDutChannelSettings>( tempSettings, settings );
                settings.Changed( "" );
            }
        }

        /// <summary>
        /// A null result from the password dialog means it was cancelled, and nothing is sent to
        /// the sensor.
        /// </summary>
        public void SetSensorPasswordUI( UcDutChannelView dcv )
        {
            var pw = new PopupWindow( Application.Current?.MainWindow );
            pw.BevoreShow += ( se, ea ) =>
            {
                var icon = ( System.Windows.Controls.Viewbox )Application.Current.FindResource( "IcoPwdProtected" );
                icon.Width = 32;
                ea.PopWindVm.ImageLeftContent = icon;
                ea.PopWindVm.Caption = dcv.ActualDutChannelName;
            };
            string newPsw = pw.ShowPasswordDialog( string.Empty, TextResources.TbPsw, 12 );
            if ( newPsw != null )
            {
                // The callback is installed before the password is set, so it sees the status that
                // results. A ProtectedWrong status shows a warning and clears the stored password.
                dcv.SensChannel.PswStatUpdateCallback = ( newPswStatus, oldPswStatus ) =>
                {
                    if ( newPswStatus == nSensProfile.iSensProfile.TPswStat.ProtectedWrong )
                    {
                        new PopupWindow( Application.Current?.MainWindow ).ShowMessageDialog( InfoKind.Warning, TextResources.TbWrongPassword );
                        dcv.SensChannel.Password = string.Empty;
                    }
                };
                dcv.SensChannel.Password = newPsw;
            }
        }

        public void ShowUcPreferences()
        {

            // Preferences are edited on a deep copy, so Cancel discards every change.
            var tempSettings = CloneManager.CopyObject( PersPars );
            var pw = new PopupWindow( Application.Current.MainWindow );
            pw.BevoreShow += ( se, ea ) =>
            {
                ea.PopWindVm.ImageLeftContent = null;
                ea.PopWindVm.AdditionalContent = new UcPreferences()
                {
                    Settings = tempSettings,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                };
            };
            var bt = pw.ShowMessageDialog( InfoKind.Question, MessageBoxButton.OKCancel, Buttons.OK, TextResources.CaptPrefs );
            
            if ( bt == Buttons.OK )
            {
                // The channel, log and calibration settings stay the objects in use, which views and
                // handlers hold; only their values are taken over.
                ClassHelper.CopyFields<TPersLogSettings>( tempSettings.LogSettings, PersPars.LogSettings );
                ClassHelper.CopyFields<TPersCalSettings>( tempSettings.CalSettings, PersPars.CalSettings );
                tempSettings.LogSettings = PersPars.LogSettings;
                tempSettings.CalSettings = PersPars.CalSettings;
                tempSettings.UcDutChannelSettings = PersPars.UcDutChannelSettings;
                // After the nested references have been pointed at the live objects, copying the
                // top-level fields keeps those same nested instances in PersPars.
                ClassHelper.CopyFields<TPersistentParameters>( tempSettings, PersPars );
                // Drops the copy's forwarding from the live log settings.
                tempSettings.LogSettings = null;
                // Both raises use an empty name, so bindings and the PersPars handler re-evaluate
                // all properties, including FilterTime and the auto-save settings.
                PersPars.LogSettings.Changed( "" );
                PersPars.Changed( "" );
            }
        }

        /// <summary>
        /// Saves the current log as a zip archive and returns its path, or null when there is no
        /// data or the save fails. The first Invoke adds the job and repaints, so the wait cursor
        /// appears before the slow save starts.
        /// </summary>
        public string LogDataStore( bool autoSave )
        {
            string result = null;
            Application.Current.Dispatcher.Invoke( () =>
            {
                JobCounter.JobAdd( "LogDataStore" );
                WpfHelper.Refresh( Application.Current?.MainWindow );
            } );

            Application.Current?.Dispatcher.Invoke( () =>
            {
                WpfHelper.Refresh( Application.Current?.MainWindow );
                try
                {

                    GC.Collect();
                    string fileName = null;
                    // AutoSaveSet recreates the timer, so each store restarts the auto-save
                    // countdown from a full interval.
                    AutoSaveSet();
                    if ( LogVm?.Logger?.LogData != null )
                    {
                        try
                        {
                            fileName = LogDataStorage.GetLogFilePath( PersPars.LogSettings.LogFolder, LogVm.Logger.LogData, autoSave );
                            // The archive is written to a .tmp file first. Any existing file at
                            // the target path is deleted only after the archive is complete, and
                            // the temporary file is then renamed into place.
                            string tempFilename = Path.ChangeExtension( fileName, "tmp" );
                            Directory.CreateDirectory( Path.GetDirectoryName( fileName ) );
                            using ( var fs = new FileStream( tempFilename, FileMode.Create ) )
                            {
                                // leaveOpen is true, so the archive does not close the stream; the
                                // outer using disposes it.
                                using ( var zipArchive = new ZipArchive( fs, ZipArchiveMode.Create, true ) )
                                {
                                    LogDataStorage.Write( zipArchive.CreateEntry( LogDataStorage.FiLogData, CompressionLevel.Optimal ).Open(), LogVm.Logger?.LogData );
                                }
                            }
                            File.Delete( fileName );
                            File.Move( tempFilename, fileName );
                            result = fileName;
                            // After a successful save the previous auto-save file is deleted, so
                            // at most one auto-save file per recording remains. A failed delete is
                            // ignored.
                            if ( result != null && autoSaveLastStoredFilePath != null )
                            {
                                try { File.Delete( autoSaveLastStoredFilePath ); }
                                catch { }
                            }
                        }
                        catch ( Exception exc )
                        {
                            // Errors are shown to the user and result stays null, so the auto-save
                            // callback keeps the previous path.
                            DispErrWindow( ErrKind.Exception, exc, null );
                        }
                    }
                }
                finally
                {
                    JobCounter.JobRemove( "LogDataStore" );
                }
            } );

            return result;
        }

        public void ShowLogDataInExcel()
        {
            // Nothing happens unless CheckOfficeVersion passes. The export runs synchronously on
            // the calling thread, with the job keeping the wait cursor visible.
            if ( TExcelConnection.CheckOfficeVersion() )
            {
                GC.Collect();
                JobCounter.JobAdd( "ShowLogDataInExcel" );
                WpfHelper.Refresh( Application.Current?.MainWindow );
                try
                {
                    TExcelTableGenerator.SendToExcel( LogVm.Logger.LogData, PersPars.DravivikMode );
                }
                catch ( Exception exc )
                {
                    DispErrWindow( ErrKind.Exception, exc, null );
                }
                finally
                {
                    JobCounter.JobRemove( "ShowLogDataInExcel" );
                }
            }
        }

        /// <summary>
        /// A null filePath opens a file dialog; a given path skips the dialog. The archive is read
        /// and exported on the thread pool.
        /// </summary>
        public async Task LogDataShowInExcelReadUiAsync( string filePath )
        {
            if ( TExcelConnection.CheckOfficeVersion() )
            {
                GC.Collect();
                OpenFileDialog openDialog = null;
                if ( filePath == null ) 
                { 
                    openDialog = new OpenFileDialog();
                    // Constructing a FileInfo throws on a malformed path, in which case the
                    // dialog's initial folder falls back to empty.
                    try { new FileInfo( PersPars.LogSettings.LogFolder ); openDialog.InitialDirectory = PersPars.LogSettings.LogFolder; }
                    catch { openDialog.InitialDirectory = string.Empty; }
                    // The filter shows the assembly title as its label and matches files with the
                    // log archive extension.
                    openDialog.Filter = (new AssemblyInformation()).AssemblyTitle + "|*" + LogDataStorage.FiZipFileExtension;
                }

                if ( filePath != null || openDialog.ShowDialog( Application.Current.MainWindow ) == true )
                {
                    JobCounter.JobAdd( "LogDataShowInExcelReadUiAsync" );
                    try
                    {
                        string filename = ( filePath == null ) ? openDialog.FileName : filePath;
                        await Task.Run( () =>
                        {
                            // FileShare.ReadWrite allows opening an archive that another process
                            // still holds open.
                            using ( var fs = new FileStream( filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ) )
                            {
                                using ( var zipArchive = new ZipArchive( fs, ZipArchiveMode.Read ) )
                                {
                                    // GetEntry returns null when the log entry is missing. The
                                    // resulting exception is caught below and shown as an error.
                                    LogDataStorage.Read( zipArchive.GetEntry( LogDataStorage.FiLogData ).Open(), out TLogAllSensors logAllSensors );
                                    TExcelTableGenerator.SendToExcel( logAllSensors, PersPars.DravivikMode );
                                }
                            }
                        } );
                    }
                    catch ( Exception exc )
                    {
                        DispErrWindow( ErrKind.Exception, exc, null );
                    }
                    finally
                    {
                        JobCounter.JobRemove( "LogDataShowInExcelReadUiAsync" );
                        GC.Collect();
                    }
                }
            }
        }

        public enum ErrKind
        {
            Exception,
            SensorNotCompatible,
            NoLogData,
            NotSupported
        }
        public delegate string ErrTextDelegate( ErrKind kind, object err, string prop, ref bool suppressPop );

        /// <summary>
        /// Shows an error dialog chosen by kind and returns whether the optional checkbox was left
        /// checked. The dialog runs through Dispatcher.Invoke, so worker threads can call this
        /// method. The override cursor is forced to an arrow meanwhile and restored afterwards.
        /// </summary>
        public static bool DispErrWindow( ErrKind kind, object err, ErrTextDelegate errTextDel, UcDutChannelView dcv, string addCheckBoxText )
        {
            bool result = false;
            Cursor cursorOld = Mouse.OverrideCursor;
            var pw = new PopupWindow( Application.Current?.MainWindow );
            pw.BevoreShow += ( se, ea ) =>
             {
                 if ( addCheckBoxText != null )
                 {
                     CheckBox cb = new CheckBox() { Content = addCheckBoxText, VerticalContentAlignment = VerticalAlignment.Center, Margin = ea.PopWindVm.MarginForMessage };
                     // result tracks the checkbox live. It starts from the box's initial state,
                     // which is unchecked, so it is false unless the user ticks it.
                     cb.Checked += ( se1, ea1 ) => result = true;
                     cb.Unchecked += ( se2, ea2 ) => result = false;
                     ea.PopWindVm.AdditionalContent = cb;
                     result = cb.IsChecked == true;
                 }
             };
            try
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                var appl = Application.Current;
                bool suppressPop = false;
                bool belbeDorCalStart = false;
                InfoKind infoKind = InfoKind.Warning;
                string txt = TextResources.TbNoInfo;
                appl?.Dispatcher.Invoke( () =>
                    {
                        switch ( kind )
                        {
                            case ErrKind.Exception:
                                // For exceptions, the full ToString text, including the stack
                                // trace, is appended after a blank line.
                                txt = TextResources.TbOperationFail + "\r\n" + "\r\n" + TextResources.TbOperationErrCd + err.ToString();
                                break;
                            case ErrKind.SensorNotCompatible:
                                // Only ProductNotCompatible offers the follow-up action. Other
                                // values keep the default TbNoInfo text, as do non-Compatibility
                                // errors.
                                if ( err is Compatibility compatibility ) switch ( compatibility )
                                    {
                                        case Compatibility.SensorAndProductNotCompatible:
                                            txt = TextResources.TbDeviceUnknown;
                                            break;
                                        case Compatibility.ProductNotCompatible:
                                            txt = TextResources.TbErrDeviceCapDevice;
                                            belbeDorCalStart = true;
                                            break;
                                        case Compatibility.MasterNotCompatible:
                                            txt = TextResources.TbErrCapMaster;
                                            break;
                                    }
                                break;
                            case ErrKind.NotSupported:
                                txt = TextResources.TbNotSupported;
                                break;
                            // Kinds without a case, such as NoLogData, reach this branch and throw
                            // ArgumentException inside the dispatcher call.
                            default:
                                throw new ArgumentException( "Unknown! ", nameof(kind) );
                        }
                        // The delegate can rewrite the text and set suppressPop to skip the dialog
                        // completely.
                        if ( errTextDel != null ) txt = errTextDel( kind, err, txt, ref suppressPop );
                        if ( suppressPop == false )
                        {
                            var span = new Span();
                            span.Inlines.Add(txt);
                            // With a channel view given, the compatibility case becomes a
                            // question. Yes runs that view's BelbeDorCalStart command, and a
                            // warning follows when the command does not execute.
                            if ( belbeDorCalStart && dcv != null )
                            {
                                span.Inlines.Add( Environment.NewLine );
                                span.Inlines.Add( Environment.NewLine );
                                span.Inlines.Add( String.Format( TextResources.TbnSoftCalUpdate, "V2.10" ) );
                                var pressedBtn = pw.ShowMessageDialog( InfoKind.Question, span );
                                if ( pressedBtn == Buttons.Yes )
                                {
                                    if ( !WpfHelper.CommandExecute( dcv.Cmds.BelbeDorCalStart, dcv ) )
                                    {
                                        pw.ShowMessageDialog( InfoKind.Warning, TextResources.TbnSoftCalNotStartCmd );
                                    }
                                }
                            }
                            else
                            {
                                pw.ShowMessageDialog( infoKind, span );
                            }
                        }
                    } 
                    );
            }
            finally
            {
                Mouse.OverrideCursor = cursorOld;
            }
            return result;
        }

        /// <summary>
        /// This overload has no channel view and no checkbox, so its result is always false and is
        /// not returned.
        /// </summary>
        public static void DispErrWindow( ErrKind kind, object err, ErrTextDelegate errTextDel )
        {
            DispErrWindow( kind, err, errTextDel, null, null );
        }

        /// <summary>
        /// Starts signalled, so the first timer tick is not blocked.
        /// </summary>
        AutoResetEvent autoSaveTimerCallbackNotRunning = new AutoResetEvent( true );
        private void AutoSaveTimerCallback( object state )
        {
            // Overlapping timer ticks wait here, so only one auto-save runs at a time: the event
            // lets one waiter through. Set in finally releases the next tick even after an exception.
            autoSaveTimerCallbackNotRunning.WaitOne();
            autoSaveTimerCallbackNotRunning.Reset();
            try
            {
                // A tick that arrives after recording has stopped does nothing.
                if ( LogVm?.Recording ?? false )
                {
                    var fn = LogDataStore( true );
                    if ( fn != null ) autoSaveLastStoredFilePath = fn;
                }
            }
            catch
            {
            }
            finally
            {
                autoSaveTimerCallbackNotRunning.Set();
            }
        }

        /// <summary>
        /// Disposes any running timer and, only while auto-save is enabled and recording is active,
        /// starts a new one. AutoSaveInterval is in seconds: 60 gives a first tick and a period of
        /// 60000 ms.
        /// </summary>
        private void AutoSaveSet()
        {
            void AutoSaveSetTimer()
            {
                autoSaveTimer = new Timer( AutoSaveTimerCallback );
                autoSaveTimer.Change( PersPars.LogSettings.AutoSaveInterval * 1000, PersPars.LogSettings.AutoSaveInterval * 1000 );
            }
            bool activeAuto = ( PersPars.LogSettings.AutoSaveEnabled && ( LogVm?.Recording ?? false ) );
            autoSaveTimer?.Dispose();
            if ( activeAuto ) AutoSaveSetTimer();
        }

        public bool QuitAfterLogStop
        {
            get => _QuitAfterLogStop;
            set => INotifyPropertyChangedBase.SetProperty( ref _QuitAfterLogStop, value, () => Changed( nameof( QuitAfterLogStop ) ) );
        }

        public void OnMainWindowClosingHandler( CancelEventArgs e )
        {
            // While recording, closing is always cancelled. Yes stops recording on the dispatcher
            // and sets QuitAfterLogStop, so the Recording handler asks about storing and then
            // shuts down; No just keeps the window open.
            if ( LogVm?.Recording ?? false )
            {
                PopupWindow pw = new( Application.Current?.MainWindow );
                Buttons bt = pw.ShowMessageDialog( InfoKind.Question, null, Buttons.No, null, TextResources.TbQuit);
                if ( bt == Buttons.Yes )
                {
                    e.Cancel = true;
                    Application.Current?.Dispatcher.BeginInvoke( new Action( () =>
                    {
                        LogVm.Recording = false;
                        QuitAfterLogStop = true;
                        e.Cancel = true;
                    } ) );
                }
                else
                {
                    e.Cancel = true;
                }
            }

        }

        /// <summary>
        /// Files that fail the validity check are dropped. The rest are opened one after another,
        /// each awaiting the previous export.
        /// </summary>
        public async void DragDropDrop( DragEventArgs e )
        {
            if ( e.Data.GetDataPresent( System.Windows.DataFormats.FileDrop ) )
            {
                string[] fileNames = ( string[] )e.Data.GetData( System.Windows.DataFormats.FileDrop );
                fileNames = fileNames.Where( x => LogDataStorage.CheckIsFileValid( x ) ).ToArray();
                foreach ( var fileName in fileNames )
                {
                    await LogDataShowInExcelReadUiAsync( fileName );
                };
            }
        }

        public void DragDropDragOver( DragEventArgs e )
        {
            // GetData returns null when no files are dragged, which gives the None effect. Link is
            // offered as soon as at least one file passes the check.
            string[] fileNames = ( string[] )e.Data.GetData( System.Windows.DataFormats.FileDrop );
            bool dragOk = fileNames != null && fileNames.Where( x => LogDataStorage.CheckIsFileValid( x ) ).ToArray().Length > 0;
            e.Effects = dragOk ? System.Windows.DragDropEffects.Link : System.Windows.DragDropEffects.None;
            e.Handled = true;
        }
        



        #endregion <<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<  PreDefinedCmds

        public TabItem MainTabItemSelected
        {
            get => _MainTabItemSelected;
            // The title depends on the selected tab's TagMarker, so it is refreshed with each tab
            // change.
            set => INotifyPropertyChangedBase.SetProperty( ref _MainTabItemSelected, value, () =>
            {
                Changed( nameof( MainTabItemSelected ) );
                Changed( nameof( MainWindowTitle ) );
            } );
        }

        #region Properties
        /// <summary>
        /// Both versions are static and are set from the Office queries in the constructor, skipped
        /// at design time.
        /// </summary>
        public static TExcelConnection.TOfficeVersion VersionWord { get; private set; }

        public static TExcelConnection.TOfficeVersion VersionExcel { get; private set; }

        /// <summary>
        /// The Excel version is preferred; the Word version is used only when no Excel version was
        /// found.
        /// </summary>
        public TExcelConnection.TOfficeVersion OfficeVersion => VersionExcel ?? VersionWord;
        #endregion


        #region Fields
        /// <summary>
        /// Guards PersPars, SensChannels, UsbItems and writes to DutChannelViews.
        /// </summary>
        private readonly object syncObj;
        private TPersistentParameters _PersPars;
        private volatile UcDutChannelView[] _DutChannelViews;

        private UcDutChannelView _SelectedDutChannelView;
        private int _SelectedDutChannelViewIndex;

        private TSensChannel[] _SensChannels;
        private FTDI_Com_NS.FTDI_Com.UsbItem[] _UsbItems;
        private Timer autoSaveTimer;
        /// <summary>
        /// Holds the last auto-save file so the next successful store can delete it. It is volatile
        /// because the timer thread writes it and the UI thread reads and clears it.
        /// </summary>
        private volatile string autoSaveLastStoredFilePath;
        /// <summary>
        /// Set only when a close request stops recording; read after the store prompt to shut down
        /// the application.
        /// </summary>
        private bool _QuitAfterLogStop;
        TabItem _MainTabItemSelected;
        #endregion

    }
}
