using System;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;

using nSensProfile;
using nSensProfile.DataTypes.NovaxTypes;
using static AlsaRel.Wrp;
using UsbItem = FTDI_Com_NS.FTDI_Com.UsbItem;
using UserControlsLib;
using WPF_Helper;
using UtilsStandard;
using System.Windows.Threading;

namespace belbeDorCal{
	/// <summary>
	/// ViewModel for application
	/// </summary>
	public class ViewModel : DependencyObject {
		#region MainWindowEnabled
		/// <summary>Um mit modalen Dialogen arbeiten zu können, muß man das MainWindow enablen/disablen können</summary>
		public bool MainWindowEnabled{
			get { return (bool) GetValue(MainWindowEnabledProperty); }
			set { SetValue(MainWindowEnabledProperty, value); }
		}
		public static readonly DependencyProperty MainWindowEnabledProperty = DependencyProperty.Register(
			"MainWindowEnabled", 
			typeof(bool), 
			typeof(ViewModel),
			new UIPropertyMetadata(true)
		);
		#endregion
		
		#region ShouldDispContentAutoRestore
		private DispatcherTimer timerShouldDispContent;
		public static readonly DependencyProperty ShouldDispContentAutoRestoreProperty = DependencyProperty.Register(
			"ShouldDispContentAutoRestore", typeof(bool), typeof(ViewModel),
			new UIPropertyMetadata(true, (se, ea) => {
				ViewModel vm = (ViewModel) se;
				
				// Restarting the timer on every change to true gives the full 3000 ms before
				// ShouldDispContent is restored; setting it to false only stops the timer, so a
				// pending restore is cancelled.
				vm.timerShouldDispContent.Stop();                               // enable the Timer for automatic restore of ShouldDispContent to true...
				if ((bool) ea.NewValue) vm.timerShouldDispContent.Start();
			})
		);
		public bool ShouldDispContentAutoRestore{
			get { return (bool) GetValue(ShouldDispContentAutoRestoreProperty); }
			set { SetValue(ShouldDispContentAutoRestoreProperty, value); }
		}
		#endregion
		
		#region ShouldDispContentPropertyKey / ShouldDispContent
		public static readonly DependencyPropertyKey ShouldDispContentPropertyKey = DependencyProperty.RegisterReadOnly(
			"ShouldDispContent", typeof(bool), typeof(ViewModel),
			new UIPropertyMetadata(true, (d, e) => {
				ViewModel vm = (ViewModel) d;

				// Stopping first makes every change restart the countdown, so a false set shortly
				// before the tick still gets the full 3000 ms of suppressed display.
				vm.timerShouldDispContent.Stop();                               // always disable the Timer for automatic restoration
				// The timer runs only when display was switched off and auto-restore is active;
				// with SensClosed set, auto-restore is off and the display stays off until
				// something sets it back.
				if (((bool) e.NewValue==false) && (vm.ShouldDispContentAutoRestore==true)){// enable the Timer for automatic restoration...
					vm.timerShouldDispContent.Start();
				}
			})
		);
		public static readonly DependencyProperty ShouldDispContentProperty = ShouldDispContentPropertyKey.DependencyProperty;
		/// <summary>don't display new measurements. fasten software. addiational security against write commands during updating</summary>
		public bool ShouldDispContent{
			get { return (bool) GetValue(ShouldDispContentProperty); }
			// The key is used because the property is registered read-only; setting through
			// ShouldDispContentProperty would throw.
			set { SetValue(ShouldDispContentPropertyKey, value); }		// READONLY: use ShouldDispContentPropertyKey
		}
		#endregion
		
		#region Commands
		/// <summary>Contains the Application Commands</summary>
		[System.Xml.Serialization.XmlIgnore]
		public Commands Commands {get; private set;}
		#endregion
		
		#region PersPars
		/// <summary>PersitentParameters=normal view object</summary>
		[System.Xml.Serialization.XmlIgnore]
		public PersistentParameters PersPars {
			get { return (PersistentParameters) GetValue(PersParsProperty); }
			set { SetValue(PersParsProperty, value); }
		}
		public static readonly DependencyProperty PersParsProperty = DependencyProperty.Register(
			"PersPars", 
			typeof(PersistentParameters), 
			typeof(ViewModel),
			new UIPropertyMetadata(new PersistentParameters())
		);
		#endregion
		
		#region GetMValFullIfErrFree / GetCalibratedHumIfErrFree / GetCalibratedTempIfErrFree
		public MvalFull GetMValFullIfErrFree(){
			MvalFull ret = null;
			if ((SensStatus!=null) && (SensStatus.MValFull!=null)){
				ret = SensStatus.MValFull;
			}
			return ret;
		}
		
		public double? GetCalibratedHumIfErrFree(){
			double? ret = null;
			try{
				var mvalfull = GetMValFullIfErrFree();
				if (mvalfull != null){
					ret = mvalfull.CalibratedValues.Hum;
				}
			} catch {}
			return ret;
		}
		
		public double? GetCalibratedTempIfErrFree(){
			double? ret = null;
			try{
				var mvalfull = GetMValFullIfErrFree();
				if (mvalfull != null){
					ret = mvalfull.CalibratedValues.Temperature;
				}
			} catch {}
			return ret;
		}
		#endregion
		
		#region SensStatus
		/// <summary>Contains the Sensor Status, if an error is occured Status.Status contains the UsbAdaptersextended Error Status of the Sensor to signal that no communication is possible. In this case MValFull == null</summary>
		[System.Xml.Serialization.XmlIgnore]
		public SensStatus SensStatus {
			get { return (SensStatus) GetValue(SensStatusProperty); }
			set { SetValue(SensStatusProperty, value); }
		}
		public static readonly DependencyProperty SensStatusProperty = DependencyProperty.Register(
			"SensStatus", 
			typeof(SensStatus), 
			typeof(ViewModel),
			new PropertyMetadata(
				null, (dp, ea) => {
					// Stays false for a null status or a status with an error code, so
					// IsSensorReady drops as soon as communication fails.
					bool proposalSensorReady = false;
					if (ea.NewValue != null){
						SensStatus newSensStatus = (SensStatus) ea.NewValue;
						if (newSensStatus.ErrorCode.IsOk) {proposalSensorReady = true;}
						if (newSensStatus.SensInfos != null){
							((ViewModel) dp).HumControlsEnabled = newSensStatus.SensInfos.IsHumiditySens;
						}
					}
					((ViewModel) dp).IsSensorReady = proposalSensorReady;	

					// External listeners run only after IsSensorReady and HumControlsEnabled are
					// updated, so they see consistent state.
					if (((ViewModel) dp).SensStatusChanged != null)
						((ViewModel) dp).SensStatusChanged(dp, ea);
				}
			)
		);
		public event DependencyPropertyChangedEventHandler SensStatusChanged;
		#endregion
		
		#region View
		/// <summary>stores the actual program view</summary>
		[System.Xml.Serialization.XmlIgnore]
		public ActualView View {
			get { return (ActualView) GetValue(ViewProperty); }
			set { SetValue(ViewProperty, value); }
		}
		public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
			"View", typeof(ActualView), typeof(ViewModel),
			new PropertyMetadata(ActualView.MeasVals, new PropertyChangedCallback(_ViewPropertyChanged))
		);
		#endregion
		
		#region UsbAdapters
		/// <summary>list of the available USB Adapters</summary>
		[System.Xml.Serialization.XmlIgnore]
		public List<UsbItem> UsbAdapters {
			get { return (List<UsbItem>) GetValue(UsbAdaptersProperty); }
			private set { SetValue(UsbAdaptersPropertyKey, value); } 	// READONLY: use keyproperty set
		}
		public static readonly DependencyPropertyKey UsbAdaptersPropertyKey = DependencyProperty.RegisterReadOnly(
			"UsbAdapters", typeof(List<UsbItem>), typeof(ViewModel),
			new PropertyMetadata(
				new List<UsbItem> ()
				,(dp, e) => {
					((ViewModel) dp).UsbAdapterSelectedUpdate();						//update UsbAdapterSelected
				}
			)
		);

		public static readonly DependencyProperty UsbAdaptersProperty = UsbAdaptersPropertyKey.DependencyProperty;
		#endregion
		
		#region UsbAdapterSelectedIndex
		/// <summary>selected index of UsbAdapters, it is possible to enter -1 for deselect, but no other not valid entry. -1 is the default</summary>
		[System.Xml.Serialization.XmlIgnore]
		public int UsbAdapterSelectedIndex {
			get { return (int) GetValue(UsbAdapterSelectedIndexProperty); }
			set { SetValue(UsbAdapterSelectedIndexProperty, value); }
		}
		public static readonly DependencyProperty UsbAdapterSelectedIndexProperty = DependencyProperty.Register(
			"UsbAdapterSelectedIndex",
			typeof(int),
			typeof(ViewModel),
			new UIPropertyMetadata(-1, (d, e) => {
				ViewModel vm = (ViewModel) d;
				vm.UsbAdapterSelectedUpdate();
				if (vm.UsbAdapterSelectedIndexChanged != null) vm.UsbAdapterSelectedIndexChanged(d, e);	//Handle external dependencies
			})
		);
		
		/// <summary>notify external Changes to UsbAdapterSelectedIndex</summary>
		public event DependencyPropertyChangedEventHandler UsbAdapterSelectedIndexChanged;
		#endregion
		
		#region UsbAdapterSelectDisable
		private bool StdUsbAdapterSelectDisable = false;   	// save the state of UsbAdapterSelectDisable
		
		/// <summary>disable the Usb adapters selection</summary>
		public bool UsbAdapterSelectDisable {
			get { return (bool) GetValue(UsbAdapterSelectDisableProperty); }
			set { SetValue(UsbAdapterSelectDisableProperty, value); }
		}
		public static readonly DependencyProperty UsbAdapterSelectDisableProperty = DependencyProperty.Register(
			"UsbAdapterSelectDisable", 
			typeof(bool),
			typeof(ViewModel),
			new UIPropertyMetadata(
				false,
				(se, ea) => {((ViewModel) se).StdUsbAdapterSelectDisable = (bool) ea.NewValue;}		// {save the state of UsbAdapterSelectDisable}
			)
		);
		#endregion

		#region UsbAdapterSelected
		/// <summary>an Adapter is selected</summary>
		public UsbItem UsbAdapterSelected {
			get { return (UsbItem) GetValue(UsbAdapterSelectedProperty); }
			private set { SetValue(UsbAdapterSelectedPropertyKey, value); } // READONLY, use key property
		}
		/// <summary>change the selelected adapter and automaticaly open/close the Sensor</summary>
		private static void UsbAdapterSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs ea){
			// Empty strings stand for "no adapter", so a change from null to null, or between
			// items with the same serial number, does not reopen the sensor.
			string OldSernum = String.Empty;
			string NewSernum = String.Empty;
			
			ViewModel vm = (ViewModel) d;
			// Any adapter change returns to the measurement view, so a calibration view never
			// stays bound to a different sensor.
			vm.View = ActualView.MeasVals;
			
			if (ea.OldValue != null) OldSernum = (ea.OldValue as UsbItem).Sernum;
			if (ea.NewValue != null) NewSernum = (ea.NewValue as UsbItem).Sernum;
			
			if (OldSernum != NewSernum) {
				SensorThreadSave Sens = (App.Current as App).Sens;
				// Close comes before Open so only one adapter connection is open at a time; with
				// SensClosed set, the sensor stays closed after the switch.
				Sens.Close();                                                                   // stop all opened connections before
				if ((ea.NewValue != null)&&(vm.SensClosed==false)) {
					Sens.Open(0, (ea.NewValue as UsbItem).Sernum);
					// Hides readings until the new sensor delivers data; the timer restores
					// display after 3000 ms if auto-restore is on.
					vm.ShouldDispContent = false;
				}
			}
		}
		
		public static readonly DependencyPropertyKey UsbAdapterSelectedPropertyKey = DependencyProperty.RegisterReadOnly(
			"UsbAdapterSelected", typeof(UsbItem), typeof(ViewModel),
			new UIPropertyMetadata(null, UsbAdapterSelectedChanged)
		);
		public static readonly DependencyProperty UsbAdapterSelectedProperty = UsbAdapterSelectedPropertyKey.DependencyProperty;
		#endregion	
		
		#region SensClosed
		private void UsbAdapterSelectedUpdate(){
			// During UsbAdaptersRefresh the list and index change in separate steps; skipping here
			// avoids selecting a wrong adapter from a half-updated pair and thereby closing or
			// reopening the sensor.
			if (UsbAdapterSelectedUpdateInhibit == true) return;					//Inhibit for Code flow control
			UsbItem usbAdapterSelected = null;
			try{
				// Index -1 or out of range yields null, which deselects and closes the sensor
				// through UsbAdapterSelectedChanged.
				if ((UsbAdapterSelectedIndex > -1) && (UsbAdapterSelectedIndex < UsbAdapters.Count)) usbAdapterSelected = UsbAdapters[UsbAdapterSelectedIndex];
			} catch {}
			UsbAdapterSelected = usbAdapterSelected;
		}
		
		/// <summary>selects the adapter with the given serial number, returns false if it is not in the list</summary>
		public bool UsbAdapterSelect(string Sernum){
			// The list entry's Sernum is passed through D2XX_ExtractSernum before comparison,
			// while the argument is compared as given; the first match wins.
			int idx = UsbAdapters.FindIndex(x => AlsaRel.Wrp.D2XX_ExtractSernum(x.Sernum) == Sernum);
			bool found = (idx >= 0);
			if (found) UsbAdapterSelectedIndex = idx;
			return found;
		}
		
		/// <summary>Statemachin add on from OpenDevice, CloseDevice, and ViewModel - It is sufficient to enable or disable the connected USB device if communication is required. The flag only represents the Sender state. It must not be evaluated within the viewmodel. It must also be possible to block following commands in other states (e.g. command counter csvt). If a EEPROM write command is nevertheless due, the command is executed as the state returns to the start of the program.</summary>
		public bool SensClosed {
			get { return (bool) GetValue(SensClosedProperty); }
			set { SetValue(SensClosedProperty, value); }
		}
		public static readonly DependencyProperty SensClosedProperty = DependencyProperty.Register(
			"SensClosed", typeof(bool), typeof(ViewModel), new UIPropertyMetadata(false, (se, ea) => {
				bool newSensClose = (bool) ea.NewValue;
				SensorThreadSave sens = (App.Current as App).Sens;
				ViewModel vm = se as ViewModel;
				// Checked before any open or close, so with UseComPort set the value is already
				// stored when the exception is thrown.
				if (vm.PersPars.UseComPort) throw new InvalidOperationException("Not allowed with ComPorts!");
				
				if (newSensClose){
					sens.Close();
					// Auto-restore is turned off before display is set false, so the
					// ShouldDispContent callback does not start the timer and readings stay hidden
					// while closed.
					vm.ShouldDispContentAutoRestore = false;                 // no automatic restoration on enable from SensClosed==false
					vm.ShouldDispContent = false;
				}else{
					// With no adapter selected nothing is opened; the flag still becomes false and
					// auto-restore is re-enabled.
					if (vm.UsbAdapterSelected != null) sens.Open(0, vm.UsbAdapterSelected.Sernum);
					vm.ShouldDispContentAutoRestore = true;                 // enable automatic restoration on enable from SensClosed==false
				}
			})
		);
		#endregion
		
		#region AdapterKind
		public static readonly DependencyProperty AdapterKindProperty = DependencyProperty.Register(
			"AdapterKind", typeof(SensorThreadSave.AdapterKindT), typeof(ViewModel),
			new PropertyMetadata(SensorThreadSave.AdapterKindT.Normal, (se, ea) => {
				(se as ViewModel).UpdateFirmwareAllowed = ((SensorThreadSave.AdapterKindT) ea.NewValue == SensorThreadSave.AdapterKindT.Normal)? true: false;
				(se as ViewModel).UsbAdaptersRefresh();
			})
		);

		public SensorThreadSave.AdapterKindT AdapterKind{
			get { return (SensorThreadSave.AdapterKindT) GetValue(AdapterKindProperty); }
			set { SetValue(AdapterKindProperty, value); }
		}
		#endregion
		
		#region UpdateFirmwareAllowed
		public static readonly DependencyProperty UpdateFirmwareAllowedProperty = DependencyProperty.Register(
			"UpdateFirmwareAllowed", typeof(bool), typeof(ViewModel),
			new PropertyMetadata(true, (se, ea) => {
				ViewModel vm = (se as ViewModel);
				if (vm.UpdateFirmwareAllowedChanged != null) vm.UpdateFirmwareAllowedChanged(vm, System.EventArgs.Empty);
			})
		);

		public bool UpdateFirmwareAllowed{
			get { return (bool) GetValue(UpdateFirmwareAllowedProperty); }
			set { SetValue(UpdateFirmwareAllowedProperty, value); }
		}
		
		public event EventHandler UpdateFirmwareAllowedChanged;
		#endregion
		
		#region UsbAdaptersRefresh
		private bool UsbAdapterSelectedUpdateInhibit = false;
		public void UsbAdaptersRefresh(){
			try {
				// The inhibit flag keeps the UsbAdapters and UsbAdapterSelectedIndex callbacks
				// from reselecting until the finally block makes one final update.
				UsbAdapterSelectedUpdateInhibit = true;
				string oldSelectedSerNum = String.Empty;
				// The old index is captured before UsbAdapters is replaced, because it refers to
				// the old list order.
				int oldUsbAdapterSelectedIndex = UsbAdapterSelectedIndex;
				
				int newSelIdxStat = -1;

				var AdapterList = SensorThreadSave.GetUsbAdapters(AdapterKind);      //Adapter nicht sperren (noch Bootloader im Spiel)
				
				//if sensor is opended, assure that at least the relevant Adapter is in the list.
				var openedAdapter = (App.Current as App).Sens.OpenedUsbItem();
				//Adapter where the sensor is open or can be opened
				if ((openedAdapter != null) && (AdapterList.Find(x => x.Sernum == openedAdapter.Sernum) == null)) AdapterList.Insert(0, openedAdapter);
				// Sorting by serial number gives a stable order across refreshes; the selection is
				// matched again by serial number, not by index.
				AdapterList = AdapterList.OrderBy(adapt => adapt.Sernum).ToList();
				
				if ((UsbAdapterSelectedIndex > -1) && (UsbAdapters.Count > 0)) oldSelectedSerNum = UsbAdapters[oldUsbAdapterSelectedIndex].Sernum;
				UsbAdapters = AdapterList;
				
				// If the old adapter is gone the index becomes -1, and the final
				// UsbAdapterSelectedUpdate then deselects it and closes the sensor.
				if (String.IsNullOrEmpty(oldSelectedSerNum)==false) newSelIdxStat = AdapterList.FindIndex(x => oldSelectedSerNum == x.Sernum);
				UsbAdapterSelectedIndex = newSelIdxStat;
			} finally {
				UsbAdapterSelectedUpdateInhibit = false;
				// Runs in finally so the selection is brought in line with the new list even if
				// enumeration throws.
				UsbAdapterSelectedUpdate();
			}
		}
		#endregion
		
		#region MeasVals & Co.
		private DispatcherTimer timerSyncMeasUpdate;
		/// <summary>background worker to avoid GUI hangs in synchron mode</summary>
		private BackgroundWorker bwCatchMeasValues;
		
		/// <summary>is set false if Sensor isn't accessable. e.g. by SensStatus.Status.SensStatus.Status==InterfaceState.Closed</summary>
		[System.Xml.Serialization.XmlIgnore]
		public bool IsSensorReady {
			get { return (bool) GetValue(IsSensorReadyProperty); }
			private set { SetValue(IsSensorReadyPropertyKey, value); }	// READONLY: use key event only
		}
		
		public static readonly DependencyPropertyKey IsSensorReadyPropertyKey = DependencyProperty.RegisterReadOnly(
			"IsSensorReady", typeof(bool), typeof(ViewModel), 
			new UIPropertyMetadata(false, (se, ea) => {
				if ((se as ViewModel).IsSensorReadyPropertyChanged != null) (se as ViewModel).IsSensorReadyPropertyChanged(se, ea);
			})
		);
		
		public static readonly DependencyProperty IsSensorReadyProperty = IsSensorReadyPropertyKey.DependencyProperty;
		
		public event DependencyPropertyChangedEventHandler IsSensorReadyPropertyChanged;	//Event Handler for MeasVals Handling and GUI adjustment
		#endregion
		
		#region ViewTempCal
		private static readonly DependencyPropertyKey ViewTempCalPropertyKey = DependencyProperty.RegisterReadOnly(
			"ViewTempCal", typeof(bool), typeof(ViewModel), new UIPropertyMetadata(false)
		);
		public static readonly DependencyProperty ViewTempCalProperty = ViewTempCalPropertyKey.DependencyProperty;
		/// <summary>is true if the actual View is *TempCal*, see IsTempCalView(ActualView view). READONLY</summary>
		public bool ViewTempCal {
			get { return (bool) GetValue(ViewTempCalProperty); }
			private set { SetValue(ViewTempCalPropertyKey, value); }		// READONLY: use key property
		}
		
		/// <summary>Gives Back, if Val_S* (Dummy) Values are in use. I.e. measured Values from Limit to Limit</summary>
		public bool IsValSensDetected() {
			bool ret = false;
			if ((SensStatus != null) && (SensStatus.MValFull != null) && (SensStatus.MValFull.StatFlags.BA_DummyVals == true)) ret = true;
			return ret;
		}
		
		/// <summary>Gives Back, if ActualView view is a TemperatureCalibration</summary>
		public static bool IsTempCalView(ActualView view) {
			bool ret = false;
			if ((view == ActualView.TempCalibrationDispVals) || (view == ActualView.TempCalibrationClrVals) || (view == ActualView.TempCalibrationCalibrate)) ret = true;
			return ret;
		}
		#endregion
		
		#region ViewHumCal
		public static readonly DependencyPropertyKey ViewHumCalPropertyKey = DependencyProperty.RegisterReadOnly(
			"ViewHumCal", typeof(bool), typeof(ViewModel), new UIPropertyMetadata(false)
		);
		public static readonly DependencyProperty ViewHumCalProperty = ViewHumCalPropertyKey.DependencyProperty;
		/// <summary>is true if the actual View is *HumCal*, see ViewModel.IsHumCalView(ActualView view). READONLY</summary>
		public bool ViewHumCal {
			get { return (bool) GetValue(ViewHumCalProperty); }
			private set { SetValue(ViewHumCalPropertyKey, value); }		// READONLY: use key property
		}

		/// <summary>Gives Back, if ActualView view is a HumidityCalibration</summary>
		public static bool IsHumCalView(ActualView view) {
			bool ret = false;
			if ((view == ActualView.HumCalibrationDispVals) || (view == ActualView.HumCalibrationClrVals) || (view == ActualView.HumCalibrationCalibrate)) ret = true;
			return ret;
		}

		private static void _ViewPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e){
			(d as ViewModel).OnViewPropertyChanged(d, new EventArgs());
			(d as ViewModel).ViewTempCal = ViewModel.IsTempCalView((ActualView) e.NewValue);
			(d as ViewModel).ViewHumCal  = ViewModel.IsHumCalView ((ActualView) e.NewValue);
		}

		/// <summary>Event Handler for View changes</summary>
		public event EventHandler ViewPropertyChanged;
		
		/// <summary>Virtual Event Handler for View changes</summary>
		public virtual void OnViewPropertyChanged(object sender, System.EventArgs ea){
			if (ViewPropertyChanged != null) ViewPropertyChanged(this, System.EventArgs.Empty);
		}
		#endregion
		
		#region OnPropertyChanged
		public event DependencyPropertyChangedEventHandler DepPropertyChanged;			//Event Handler for Dependency Property Changed
		/// <summary>Overwrite OnPropertyChanged to call OnSensStatusPropertyChanged every time when SensStatus is changed</summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			// Recomputed on every dependency property change, including its own, so NeedDispMvals
			// follows SensStatus without a dedicated callback.
			NeedDispMvals = ShouldDispMVals();
			if (DepPropertyChanged != null) DepPropertyChanged(this, e);
			base.OnPropertyChanged(e);								//Handle DependencyProperty Changed Event
		}
		#endregion
		
		#region SensorReinit
		/// <summary>is raised if the sensor was disconnected and it could be reinitialized. Sensor is ready to use in this case</summary>
		public event EventHandler<EventArgs> SensorReinit;
		#endregion

		private void InitMeasUpdate(){
			timerSyncMeasUpdate = new DispatcherTimer();
			// Polls every MWSampleInt ms; a tick is skipped while the previous read is still running.
			timerSyncMeasUpdate.Interval = new TimeSpan(0, 0, 0, 0, Const.MWSampleInt);
			timerSyncMeasUpdate.Tick += (se, ea) => {UpdateMeasVals();};
			
			bwCatchMeasValues = new BackgroundWorker();
			bwCatchMeasValues.DoWork += (d, ea) => {
				bool sensStatusReinitialized;
				SensStatus sensStatus;
				(App.Current as App).Sens.GetSensorStatusHandled(out sensStatus, false, out sensStatusReinitialized);
				List<object> ret = new List<object>();
				ret.Add(sensStatus);
				ret.Add(sensStatusReinitialized);
				ea.Result = ret;
			};
			bwCatchMeasValues.RunWorkerCompleted += (se, ea) => {
				// Index 0 is the status and index 1 the reinit flag, in the order DoWork adds
				// them.
				SensStatus = (SensStatus) ((List<object>) ea.Result)[0];
				if ((bool) ((List<object>) ea.Result)[1]) {
					if (SensorReinit != null) SensorReinit(this, new EventArgs());
					// After a successful reinit the display is restored at once instead of waiting
					// for the restore timer.
					ShouldDispContent = true;
				}
			};
			timerSyncMeasUpdate.Start();
		}

		/// <summary>initialize ViewModel</summary>
		public ViewModel() {
			timerShouldDispContent = new DispatcherTimer();             // Handle ShouldDispContentAutoRestore functionality
			// 3000 ms is how long display of new readings stays suppressed after ShouldDispContent
			// is set false with auto-restore on.
			timerShouldDispContent.Interval = new TimeSpan(0, 0, 0, 0, 3000);
			timerShouldDispContent.Tick += (se, ea) => {
				timerShouldDispContent.Stop();
				ShouldDispContent = true;
			};
			
			// Must precede OnViewPropertyChanged and the SensorReinit handler, which use Commands.
			Commands = new Commands(this);              //Commands müssen vor dem ersten OnViwProp.. initialisiert sein
			
			if (WPF_Helper.WpfHelper.IsInDesignTime() == false) {
				InitMeasUpdate();
			}
			
			OnViewPropertyChanged(this, new System.EventArgs());
			
			UserName = UserNameGetDefault();
			
			SensorReinit += (se, ea) => {
				WpfHelper.CommandExecute(Commands.ChangeView, ActualView.MeasVals);
			};
			
			#region Special Requirements USB Adapter Select
			if (WPF_Helper.WpfHelper.IsInDesignTime() == false) {
				(App.Current as App).WaitCursor.WaitCursorChanged += (se1, ea1) => {
					if (ea1.WaitCursorActive) {
						// Setting UsbAdapterSelectDisable overwrites StdUsbAdapterSelectDisable in
						// its callback; restoring the saved value keeps the user's state so it can
						// be put back when the wait cursor ends.
						bool save = StdUsbAdapterSelectDisable;
						UsbAdapterSelectDisable = true;
						StdUsbAdapterSelectDisable = save;
					} else {
						UsbAdapterSelectDisable = StdUsbAdapterSelectDisable;
					}
				};
			}
			#endregion
		}
		
		/// <summary>Measurement Values - Contains the Abs and Mass Values of the Sensor in use</summary>
		public void UpdateMeasVals() {
			// Skipping while busy keeps only one sensor read in flight; slow reads lower the
			// effective update rate below 10 per second.
			if(bwCatchMeasValues.IsBusy == false){   			// BackgroundWorker bereits beschäftigt, z.B. Firmaware Update oder langsamer Sensorzyklus
				bwCatchMeasValues.RunWorkerAsync();
			}
		}

		#region ViewModel helper
		/// <summary>Set false if MValFull doesn't contain usable values</summary>
		[System.Xml.Serialization.XmlIgnore]
		public bool NeedDispMvals {
			get { return (bool) GetValue(NeedDispMvalsProperty); }
			private set { SetValue(NeedDispMvalsPropertyKey, value); }     // READONLY: use keyproperty set
		}
		public static readonly DependencyPropertyKey NeedDispMvalsPropertyKey = DependencyProperty.RegisterReadOnly(
			"NeedDispMvals", typeof(bool), typeof(ViewModel),
			new UIPropertyMetadata(false)
		);
		public static readonly DependencyProperty NeedDispMvalsProperty = NeedDispMvalsPropertyKey.DependencyProperty;
		
		/// <summary>Returns whether the Area with Sens Values should be displayed</summary>
		public bool ShouldDispMVals() {
			bool ret =true;
			try {
				if (SensStatus == null) ret = false;
				else if (SensStatus.MValFull == null) ret = false;
				// Not an else branch: with SensStatus null this throws and the catch returns
				// false, which gives the same result.
				if (SensStatus.MValFullErr != null) ret = false;
			} catch { ret = false; }
			return ret;
		}
		
		#region HumControlsEnabled
		public static readonly DependencyPropertyKey HumControlsEnabledPropertyKey = DependencyProperty.RegisterReadOnly(
			"HumControlsEnabled", typeof(bool), typeof(ViewModel),
			new UIPropertyMetadata(true)
		);
		public static readonly DependencyProperty HumControlsEnabledProperty = HumControlsEnabledPropertyKey.DependencyProperty;
		/// <summary>Indicates if Humdity Controls are enabled</summary>
		[System.Xml.Serialization.XmlIgnore]
		public bool HumControlsEnabled {
			get { return (bool) GetValue(HumControlsEnabledProperty); }
			private set { SetValue(HumControlsEnabledPropertyKey, value); }		// READONLY: use key property
		}
		#endregion
		
		#region UserName
		public static readonly DependencyProperty UserNameProperty = DependencyProperty.Register(
			"UserName", 
			typeof(string), 
			typeof(ViewModel),
			new UIPropertyMetadata(null)
		);
		/// <summary>user name, used in SoftCalReport</summary>
		[System.Xml.Serialization.XmlIgnore]
		public string UserName{
			get { return (string) GetValue(UserNameProperty); }
			set { SetValue(UserNameProperty, value); }
		}
		private string UserNameGetDefault(){
			if (WpfHelper.IsInDesignTime() == true) return "";
			// Cuts the name to 12 characters, using the TbShortened resource as marker.
			return Conv.StringCut(Environment.UserName, 12, WpfHelper.FindTextRes("TbShortened"));
		}
		#endregion

		#region HandleErrorSens
		/// <summary>show popup window with status and errornumber, if Error!</summary>
		public bool HandleErrorSens(ErrorSens error) {
			bool ret = error.IsOk;
			if (ret == false) {
				WpfHelper.CommandExecute(Commands.ChangeView, ActualView.MeasVals);
				PopupWindow pw = new PopupWindow(App.GetCurrent().MainWindow);
				ErrorObj errorDialogue = new ErrorObj(WpfHelper.FindTextRes("TbError"), error);
				pw.ShowSensError(errorDialogue);
			}
			return ret;
		}
		#endregion

		/// <summary>Retrieves the device kind</summary>
		public DeviceKindPrecise GetDeviceKindPrecise() {
			DeviceKindPrecise ret = DeviceKindPrecise.Unknown;
			try {
				// Unknown unless the sensor is ready with both measurement values and sensor infos
				// present.
				if ((IsSensorReady == true) && (SensStatus != null) && (SensStatus.MValFull != null) && (SensStatus.SensInfos != null)) {
					if (SensStatus.SensInfos.SensorKind == iSensProfile.SensorKind.T_Nxx) ret = DeviceKindPrecise.TemperatureSens;
					// Not chained to the temperature check, but the kinds exclude each other, so
					// at most one assignment applies.
					if (SensStatus.SensInfos.IsHumiditySens) ret = DeviceKindPrecise.HumiditySens;
					// Dummy values mark a known kind as Simulator; an unknown kind stays Unknown.
					if ((ret != DeviceKindPrecise.Unknown) && (SensStatus.MValFull.StatFlags.BA_DummyVals == true)) ret = DeviceKindPrecise.Simulator;
				}
			} catch {
				ret = DeviceKindPrecise.Unknown;
			}
			return ret;
		}
		#endregion
	}
}
