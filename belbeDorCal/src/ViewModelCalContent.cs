using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using nSensProfile;
using nSensProfile.DataTypes.NovaxTypes;
using UtilsStandard;
using WPF_Helper;

namespace belbeDorCal
{
	/// <summary>
	/// State of the calibration view: the sensor's calibration point entries of the shown kind
	/// (humidity or temperature), the selected entry, a humidity reference entry, and the pre-cal,
	/// calibrate and clear commands.
	/// </summary>
	public class ViewModelCalContent : INotifyPropertyChangedEx
	{
		ObservableCollection<CalPointEntry> _CalPointEntries = new ObservableCollection<CalPointEntry>();
		CalPointEntry _SelectedEntry;
		CalPointEntry _RefEntry;
		iSensProfile.RefIndexes? _RefIndex;
		double? _SollVal;
		bool _ClearAll;
		DateTime? preCalTime;

		public ViewModelCalContent()
		{
			PreCal = new RelayCommand(p => CalibrateUi((ToCalibrate)p, true), p => p is ToCalibrate t && CanCalibrate(t));
			Calibrate = new RelayCommand(p => CalibrateUi((ToCalibrate)p, false), p => p is ToCalibrate t && CanCalibrate(t) && preCalTime.HasValue
				&& (DateTime.Now - preCalTime.Value).TotalMilliseconds < Const.PreCalObsoleteTime);
			ClearCal = new RelayCommand(p => ClearUi(), p => ClearAll ? CalPointEntries.Count > 0 : SelectedEntry?.CalPointEntryIndex != null);
			if (WpfHelper.IsInDesignTime())
				return;
			Vm.ViewPropertyChanged += (se, ea) => Refresh();
		}

		static ViewModel Vm => App.GetCurrent().VmMain;
		static SensorThreadSave Sens => App.GetCurrent().Sens;

		public RelayCommand PreCal { get; }
		public RelayCommand Calibrate { get; }
		public RelayCommand ClearCal { get; }

		public bool TempCal => ViewModel.IsTempCalView(Vm.View);
		public bool IsCalibrateView => Vm.View == ActualView.HumCalibrationCalibrate || Vm.View == ActualView.TempCalibrationCalibrate;
		public bool IsClearView => Vm.View == ActualView.HumCalibrationClrVals || Vm.View == ActualView.TempCalibrationClrVals;
		public bool IsHumCalibrateView => IsCalibrateView && !TempCal;
		public Array RefIndexes => Enum.GetValues(typeof(iSensProfile.RefIndexes));

		public ObservableCollection<CalPointEntry> CalPointEntries
		{
			get { return _CalPointEntries; }
			private set { _CalPointEntries = value; Changed(); }
		}

		/// <summary>The list's selection; choosing an entry there drops a chosen reference.</summary>
		public CalPointEntry SelectedEntry
		{
			get { return _SelectedEntry; }
			set
			{
				_SelectedEntry = value;
				Changed();
				if (value != null && _RefIndex != null)
					RefIndex = null;
				Changed(nameof(CalEntry));
				RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// A humidity reference (salt); choosing one takes its entry as read from the sensor, apart
		/// from the list's selection, which is cleared.
		/// </summary>
		public iSensProfile.RefIndexes? RefIndex
		{
			get { return _RefIndex; }
			set
			{
				_RefIndex = value;
				Changed();
				_RefEntry = value != null && Vm.HandleErrorSens(Sens.ReadRefEntryAsCalPointEntry((int)value, out CalPointEntry refEntry)) ? refEntry : null;
				if (_RefEntry != null)
					SelectedEntry = null;
				Changed(nameof(CalEntry));
				RaiseCanExecuteChanged();
			}
		}

		/// <summary>The entry that is shown and calibrated: the chosen reference's, else the selected one.</summary>
		public CalPointEntry CalEntry => _RefEntry ?? SelectedEntry;

		/// <summary>
		/// Set value of the point to calibrate, in %rF or the chosen temperature unit; empty: the
		/// selected entry's own set value.
		/// </summary>
		public double? SollVal
		{
			get { return _SollVal; }
			set { _SollVal = value; Changed(); RaiseCanExecuteChanged(); }
		}

		public bool ClearAll
		{
			get { return _ClearAll; }
			set { _ClearAll = value; Changed(); RaiseCanExecuteChanged(); }
		}

		/// <summary>Set by the view's password box.</summary>
		public string Password { get; set; } = string.Empty;

		/// <summary>
		/// The caption of a point: its reference value, or the user reference for the Uref point.
		/// </summary>
		public static string GetCalPointCaption(CalPointEntry calPointEntry)
		{
			MUnits unit = App.GetCurrent()?.VmMain.PersPars.UnitTemperature ?? MUnits.C;
			return (string)new CalPointConverter().Convert(new object[] { calPointEntry, unit }, typeof(string), null, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Reads the entries of the shown kind again; outside the calibration views the list is empty.
		/// </summary>
		public void Refresh()
		{
			preCalTime = null;
			_RefIndex = null;
			_RefEntry = null;
			var entries = new ObservableCollection<CalPointEntry>();
			if (ViewModel.IsTempCalView(Vm.View) || ViewModel.IsHumCalView(Vm.View))
				Vm.HandleErrorSens(Sens.ReadCalPointEntries(TempCal, out entries));
			CalPointEntries = entries;
			SelectedEntry = entries.FirstOrDefault();
			Changed(nameof(TempCal));
			Changed(nameof(IsCalibrateView));
			Changed(nameof(IsClearView));
			Changed(nameof(IsHumCalibrateView));
			Changed(nameof(RefIndex));
		}

		bool CanCalibrate(ToCalibrate toCalibrate)
		{
			return toCalibrate == ToCalibrate.NewUrefPoint ? SollVal.HasValue : CalEntry?.CalPointEntryInf_ != null;
		}

		void RaiseCanExecuteChanged()
		{
			PreCal?.RaiseCanExecuteChanged();
			Calibrate?.RaiseCanExecuteChanged();
			ClearCal?.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Pre-cal (DoPreCal) or store (DoStoreCal) of the selected point or of a new user reference point.
		/// </summary>
		void CalibrateUi(ToCalibrate toCalibrate, bool preCal)
		{
			var par = new CalibrateCommandParameter { Password = Password, TempCal = TempCal, ToCalibrate = toCalibrate, SollVal = SollVal };
			double soll = par.SollVal.HasValue
				? Units.Conversion.ValueToBase(par.TempCal ? Vm.PersPars.UnitTemperature : MUnits.Percent, par.SollVal.Value)
				: CalEntry.CalPointEntryInf_.Calsoll;
			ErrorSens err = Unlock(par.Password);
			if (err.IsOk && preCal)
			{
				err = Sens.DoPreCal(par.TempCal, soll, out _);
				preCalTime = err.IsOk ? DateTime.Now : null;
			}
			else if (err.IsOk)
			{
				var calPar = new CalPar { Calsoll = soll, calPointEntryIndex = 0xFF, RefEntryIndex = new RefEntryIndex { Value = RefEntryIndex.SpezRefEntryIndex.ManCal } };
				if (par.ToCalibrate == ToCalibrate.SelectedCalPoint)
				{
					calPar.calPointEntryIndex = (byte)(CalEntry.CalPointEntryIndex ?? 0xFF);
					calPar.RefEntryIndex = CalEntry.ActualRefEntryIndex ?? calPar.RefEntryIndex;
				}
				err = Sens.DoStoreCal(par.TempCal, calPar, out _);
				preCalTime = null;
			}
			RaiseCanExecuteChanged();
			if (Vm.HandleErrorSens(err) && !preCal)
				Refresh();
		}

		/// <summary>
		/// Clears the selected calibration point, or all points of the shown kind.
		/// </summary>
		void ClearUi()
		{
			var par = new ClearCalCommandParameter { Password = Password, ClearAll = ClearAll, TempCal = TempCal };
			ErrorSens err = Unlock(par.Password);
			foreach (CalPointEntry entry in par.ClearAll ? CalPointEntries.ToArray() : new[] { SelectedEntry })
			{
				if (!err.IsOk)
					break;
				err = Sens.DoClrCal(par.TempCal, new CalPar { calPointEntryIndex = (byte)entry.CalPointEntryIndex, RefEntryIndex = entry.ActualRefEntryIndex });
			}
			if (Vm.HandleErrorSens(err))
				Refresh();
		}

		/// <summary>
		/// A protected sensor takes write requests after its password has been given, which the
		/// profile does as a change from the password to itself (as iSensProfile.CheckPsw does).
		/// </summary>
		static ErrorSens Unlock(string password)
		{
			ErrorSens err = Sens.IsPasswordSet(out bool pswIsSet);
			if (err.IsOk && pswIsSet)
				err = Sens.DoChangePsw(new tPswChng { OldPsw = password, NewPsw = password });
			return err;
		}
	}
}
