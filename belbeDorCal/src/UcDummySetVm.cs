/*
 * Holds a dummy device configuration: a kind, a temperature and a humidity. It shows the
 * temperature in a unit the user can choose. Conf keeps the temperature in the base unit, and
 * TemperatureInUnitTemperature is that value converted to UnitTemperature. Writing the display
 * value converts it to base and stores it in Conf. Any Temperature change on Conf then converts
 * back into the display value. WPF runs a property-changed callback only when the value really
 * differs, so this round trip stops once the conversion gives back the same number.
 */
using nSensProfile.DataTypes.NovaxTypes;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using WPF_Helper;
using static nSensProfile.DataTypes.NovaxTypes.TDummyKind;
using static UtilsStandard.Units;

namespace belbeDorCal
{
	public class UcDummySetVm : DependencyObject
	{
		public static readonly DependencyProperty UnitTemperatureProperty = DependencyProperty.Register(
			nameof(UnitTemperature), typeof(UtilsStandard.MUnits), typeof(UcDummySetVm),
			new UIPropertyMetadata(UtilsStandard.MUnits.C, (dp, ea) => ((UcDummySetVm)dp).SetTemperatureInUnitTemperature()));
		public UtilsStandard.MUnits UnitTemperature
		{
			get { return (UtilsStandard.MUnits)GetValue(UnitTemperatureProperty); }
			set { SetValue(UnitTemperatureProperty, value); }
		}
		public static readonly DependencyProperty TemperatureInUnitTemperatureProperty = DependencyProperty.Register(
			nameof(TemperatureInUnitTemperature), typeof(double), typeof(UcDummySetVm), new UIPropertyMetadata(0.0,
			 (dp, ea) => ((UcDummySetVm)dp).Conf.Temperature = Conversion.ValueToBase(((UcDummySetVm)dp).UnitTemperature, (double)ea.NewValue)
			));
		public double TemperatureInUnitTemperature
		{
			get { return (double)GetValue(TemperatureInUnitTemperatureProperty); }
			set { SetValue(TemperatureInUnitTemperatureProperty, value); }
		}
		public static readonly DependencyProperty ConfProperty = DependencyProperty.Register(nameof(Conf), 
			typeof(UcDummySetConf), typeof(UcDummySetVm), new UIPropertyMetadata(null, (dp, ea)=> ((UcDummySetVm)dp).OnConfChanged((UcDummySetConf)ea.OldValue)));
		public UcDummySetConf Conf
		{
			get { return (UcDummySetConf)GetValue(ConfProperty); }
			set { SetValue(ConfProperty, value); }
		}
		/// <summary>
		/// Needs a non-null Conf. The constructor sets Conf before anything calls this.
		/// </summary>
		private void SetTemperatureInUnitTemperature() => TemperatureInUnitTemperature = Conversion.BaseToValue(UnitTemperature, Conf.Temperature);
		/// <summary>
		/// A temperature set on Conf itself (not through TemperatureInUnitTemperature) is shown too.
		/// </summary>
		private void OnConfChanged(UcDummySetConf oldConf)
		{
			// Unhooking the old Conf stops it from pushing temperatures into this view model. Conf
			// must not be set to null, because the next line dereferences it.
			if (oldConf != null) oldConf.PropertyChanged -= ConfPropertyChanged;
			Conf.PropertyChanged += ConfPropertyChanged;
			SetTemperatureInUnitTemperature();
		}
		private void ConfPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs ea)
		{
			if (ea.PropertyName == nameof(UcDummySetConf.Temperature)) SetTemperatureInUnitTemperature();
		}
		public UcDummySetVm()
		{
			// Going through the Conf setter runs OnConfChanged with a null old value, which
			// subscribes and fills the display value.
			Conf = new UcDummySetConf();
		}
	}

	public class UcDummySetConf : INotifyPropertyChangedEx, System.ICloneable
	{
		private T_DummyKind _DummyKind;
		public T_DummyKind DummyKind
		{
			get { return _DummyKind; }
			// IsHumidityDevice is computed from DummyKind, so it gets its own notification here.
			set { _DummyKind = value; Changed(); Changed(nameof(IsHumidityDevice)); }
		}
		public bool IsHumidityDevice
		{
			get { return IsHumDummyKind(DummyKind); }
		}
		private double _Temperature;
		public double Temperature
		{
			get { return _Temperature; }
			set { _Temperature = value; Changed(); }
		}
		private double _Humidity;
		public double Humidity
		{
			get { return _Humidity; }
			set { _Humidity = value; Changed(); }
		}
		/// <summary>
		/// Copies the three values into a new object. Handlers subscribed to this instance are not
		/// carried over.
		/// </summary>
		public object Clone()
		{
			return new UcDummySetConf{ DummyKind=this.DummyKind, Humidity= this.Humidity, Temperature= this.Temperature };
		}
	}
} 
