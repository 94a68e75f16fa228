using System;
using System.Windows;
using nSensProfile;
using nSensProfile.DataTypes.NovaxTypes;
using nSensSeriesProgrUI;
using UserControlsLib;
using UtilsStandard;
using WPF_Helper;

namespace belbeDorCal
{
	/// <summary>
	/// The commands of the main window's menu: views, password, simulator values, temperature unit
	/// and about.
	/// </summary>
	public class Commands
	{
		readonly ViewModel vm;

		/// <summary>Parameter: the ActualView to show. The calibration views need a ready sensor.</summary>
		public RelayCommand ChangeView { get; }
		public RelayCommand ChangePassword { get; }
		public RelayCommand DummySettings { get; }
		/// <summary>Parameter: the MUnits for temperatures.</summary>
		public RelayCommand SetTemperatureUnit { get; }
		public RelayCommand ShowAbout { get; }
		public RelayCommand UpdateFirmware { get; }

		public Commands(ViewModel vm)
		{
			this.vm = vm;
			ChangeView = new RelayCommand(p => vm.View = (ActualView)p, p => p is ActualView view &&
				(view == ActualView.MeasVals || (vm.IsSensorReady && (ViewModel.IsTempCalView(view) || vm.HumControlsEnabled))));
			ChangePassword = new RelayCommand(p => ChangePasswordUi(), p => vm.IsSensorReady);
			DummySettings = new RelayCommand(p => DummySettingsUi(), p => vm.IsSensorReady);
			SetTemperatureUnit = new RelayCommand(p => vm.PersPars.UnitTemperature = (MUnits)p);
			ShowAbout = new RelayCommand(p => new PopupWindow(Application.Current.MainWindow).ShowMessageDialog(InfoKind.Info,
				null, null, WpfHelper.FindTextRes("MiAbout").StringRemoveMenuCtrl(), (string)null, new UcAboutContent()));
			UpdateFirmware = new RelayCommand(p => UpdateFirmwareUi(), p => vm.UpdateFirmwareAllowed && !vm.PersPars.UseComPort);
			vm.UpdateFirmwareAllowedChanged += (se, ea) => UpdateFirmware.RaiseCanExecuteChanged();
			vm.DepPropertyChanged += (se, ea) =>
			{
				if (ea.Property == ViewModel.IsSensorReadyProperty || ea.Property == ViewModel.HumControlsEnabledProperty)
				{
					ChangeView.RaiseCanExecuteChanged();
					ChangePassword.RaiseCanExecuteChanged();
					DummySettings.RaiseCanExecuteChanged();
				}
			};
		}

		static SensorThreadSave Sens => App.GetCurrent().Sens;

		/// <summary>
		/// The firmware update wizard for the supported devices, on the selected adapter (none: the
		/// wizard asks for one). The sensor is closed meanwhile so that the adapter is free, and
		/// afterwards open or closed as before.
		/// </summary>
		void UpdateFirmwareUi()
		{
			bool wasClosed = vm.SensClosed;
			vm.SensClosed = true;
			try
			{
				var wizard = new NSensSeriesProgrUI(Application.Current.MainWindow);
				wizard.TargetDevicesAllSetEnabledFlag(false);
				foreach (DeviceKindPrecise kind in Const.UpSupportedDevices)
					wizard.GetTargetSettings(kind).Enabled = true;
				wizard.FixedAdapter = vm.UsbAdapterSelected;
				wizard.StartPrgWizard();
			}
			finally
			{
				vm.SensClosed = wasClosed;
			}
		}

		/// <summary>
		/// Asks for the old password (when one is set) and the new one; a wrong old password asks again.
		/// </summary>
		void ChangePasswordUi()
		{
			if (!vm.HandleErrorSens(Sens.IsPasswordSet(out bool pswIsSet)))
				return;
			bool oldWrong = false;
			while (true)
			{
				var uc = new UcPasswordChange { MaxLength = tPswChng.PswLen, OldPasswordVisible = pswIsSet, OldPasswordWrong = oldWrong };
				if (new PopupWindow(Application.Current.MainWindow).ShowMessageDialog(InfoKind.Question, MessageBoxButton.OKCancel, Buttons.OK,
					WpfHelper.FindTextRes("MiChangePsw").StringRemoveMenuCtrl(), (string)null, uc) != Buttons.OK)
					return;
				ErrorSens err = Sens.DoChangePsw(new tPswChng { OldPsw = uc.OldPassword, NewPsw = uc.NewPassword });
				oldWrong = err.ErrorCodeAsInt == (int)ErrorsProf.ErrProfile.Psw;
				if (!oldWrong)
				{
					vm.HandleErrorSens(err);
					return;
				}
			}
		}

		/// <summary>
		/// Shows the sensor's simulator values and writes them back on OK; a protected sensor asks for
		/// its password first.
		/// </summary>
		void DummySettingsUi()
		{
			var conf = new UcDummySetConf();
			if (!vm.HandleErrorSens(Sens.ReadWriteDummySettings(false, ref conf, string.Empty)))
				return;
			var uc = new UcDummySet();
			uc.LocalViewModel.UnitTemperature = vm.PersPars.UnitTemperature;
			uc.LocalViewModel.Conf = conf;
			if (new PopupWindow(Application.Current.MainWindow).ShowMessageDialog(InfoKind.Question, MessageBoxButton.OKCancel, Buttons.OK,
				WpfHelper.FindTextRes("MiDummySet").StringRemoveMenuCtrl(), (string)null, uc) != Buttons.OK)
				return;
			string psw = string.Empty;
			if (vm.SensStatus?.PasswordProtected == true)
				psw = new PopupWindow(Application.Current.MainWindow).ShowPasswordDialog(string.Empty, WpfHelper.FindTextRes("TbPsw"), tPswChng.PswLen);
			if (psw == null)
				return;
			conf = uc.LocalViewModel.Conf;
			ErrorSens ret = Sens.ReadWriteDummySettings(true, ref conf, psw);
			if (!ret.IsWRN_ranCorr)
				vm.HandleErrorSens(ret);
		}
	}
}
