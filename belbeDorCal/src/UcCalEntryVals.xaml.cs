/*
 * A user control that shows one calibration point entry, with a caption and the units of its
 * measured and correction values. When CalPointEntry or TemperatureUnit changes, SetMeasValUnitCb
 * picks both units and SetCaption rebuilds the caption text. The control makes itself its own
 * DataContext, so its XAML bindings read these properties directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using nSensSeriesProgrUI;

namespace belbeDorCal
{
	/// <summary>
	/// Interaction logic for UcCalEntryVals.xaml
	/// </summary>
	public partial class UcCalEntryVals : UserControl
	{
		public static readonly DependencyPropertyKey CaptionPropertyKey
		= DependencyProperty.RegisterReadOnly(
			   nameof(Caption), typeof(string), typeof(UcCalEntryVals),
			   new UIPropertyMetadata("Caption"));
		public static readonly DependencyProperty CaptionProperty = CaptionPropertyKey.DependencyProperty;
		public string Caption
		{
			get { return (string)GetValue(CaptionProperty); }
			private set { SetValue(CaptionPropertyKey, value); }
		}
		public static readonly DependencyProperty CalPointEntryProperty
		   = DependencyProperty.Register(
				 nameof(CalPointEntry), typeof(CalPointEntry), typeof(UcCalEntryVals),
				 new UIPropertyMetadata(null, CbCalPointEntrySet));
		public CalPointEntry CalPointEntry
		{
			get { return (CalPointEntry)GetValue(CalPointEntryProperty); }
			set { SetValue(CalPointEntryProperty, value); }
		}
		static void CbCalPointEntrySet(object sender, DependencyPropertyChangedEventArgs e)
		=> ((UcCalEntryVals)sender).OnCalPointEntryChanged();
		/// <summary>
		/// The format string comes from the "LblCalPointCapt" resource, and FindResource throws if
		/// that key cannot be found. With no entry, the caption is the empty string.
		/// </summary>
		void SetCaption() { Caption = (CalPointEntry != null) ? string.Format((string)FindResource("LblCalPointCapt"), ViewModelCalContent.GetCalPointCaption(CalPointEntry)) : ""; }
		public virtual void OnCalPointEntryChanged()
		{
			// The event args are only a placeholder, because SetMeasValUnitCb never reads them.
			SetMeasValUnitCb(this, default);
			SetCaption();
		}
		public static readonly DependencyProperty TemperatureUnitProperty = DependencyProperty.Register(
			nameof(TemperatureUnit), typeof(UtilsStandard.MUnits), typeof(UcCalEntryVals),
			new UIPropertyMetadata(UtilsStandard.MUnits.C, (se, ea) => { SetMeasValUnitCb(se, ea); ((UcCalEntryVals)se).SetCaption(); }));
		public UtilsStandard.MUnits TemperatureUnit
		{
			get { return (UtilsStandard.MUnits)GetValue(TemperatureUnitProperty); }
			set { SetValue(TemperatureUnitProperty, value); }
		}
		/// <summary>
		/// Any exception ends in the catch, which clears both units to null. One example is a null
		/// CalPointEntry, as in the default state before an entry is bound.
		/// </summary>
		private static void SetMeasValUnitCb(DependencyObject sender, DependencyPropertyChangedEventArgs ea)
		{
			try
			{
				// For a temperature calibration, the measured unit follows TemperatureUnit and the
				// correction unit is K only for F. Tracing it: F gives F and K, C gives C and C,
				// and any other unit such as K gives K and C. Otherwise both units are mV.
				if (((UcCalEntryVals)sender).CalPointEntry.TempCal)
				{
					((UcCalEntryVals)sender).MeasValUnit = ((UcCalEntryVals)sender).TemperatureUnit;
					((UcCalEntryVals)sender).CorrValUnit = ((UcCalEntryVals)sender).TemperatureUnit == UtilsStandard.MUnits.F ? UtilsStandard.MUnits.K : UtilsStandard.MUnits.C;
				}
				else
				{
					((UcCalEntryVals)sender).MeasValUnit = UtilsStandard.MUnits.mV;
					((UcCalEntryVals)sender).CorrValUnit = UtilsStandard.MUnits.mV;
				}
			}
			catch
			{
				((UcCalEntryVals)sender).MeasValUnit = null;
				((UcCalEntryVals)sender).CorrValUnit = null;
			}
		}
		public static readonly DependencyPropertyKey MeasValUnitPropertyKey
		   = DependencyProperty.RegisterReadOnly(
				 nameof(MeasValUnit), typeof(UtilsStandard.MUnits?), typeof(UcCalEntryVals),
				 new UIPropertyMetadata(null));
		public static readonly DependencyProperty MeasValUnitProperty = MeasValUnitPropertyKey.DependencyProperty;

		public UtilsStandard.MUnits? MeasValUnit
		{
			get { return (UtilsStandard.MUnits?)GetValue(MeasValUnitProperty); }
			private set { SetValue(MeasValUnitPropertyKey, value); }
		}
		/// <summary>
		/// The default converter is a single instance held in the metadata, so every control that
		/// keeps the default shares it.
		/// </summary>
		public static readonly DependencyProperty MeasValUnitConverterProperty = DependencyProperty.Register(nameof(MeasValUnitConverter), 
			typeof(IMultiValueConverter), typeof(UcCalEntryVals), new PropertyMetadata(new WPF_Helper.BaseUnitToStringConverter()));
		public IMultiValueConverter MeasValUnitConverter
		{
			get { return (IMultiValueConverter)GetValue(MeasValUnitConverterProperty); }
			set { SetValue(MeasValUnitConverterProperty, value); }
		}
		public static readonly DependencyPropertyKey CorrValUnitPropertyKey
		   = DependencyProperty.RegisterReadOnly(
				 nameof(CorrValUnit), typeof(UtilsStandard.MUnits?), typeof(UcCalEntryVals),
				 new UIPropertyMetadata(null));
		public static readonly DependencyProperty CorrValUnitProperty = CorrValUnitPropertyKey.DependencyProperty;
		public UtilsStandard.MUnits? CorrValUnit
		{
			get { return (UtilsStandard.MUnits?)GetValue(CorrValUnitProperty); }
			private set { SetValue(CorrValUnitPropertyKey, value); }
		}
		public UcCalEntryVals()
		{
			InitializeComponent();
			// Bindings in this control's XAML resolve against the control itself, not against an
			// inherited DataContext.
			DataContext = this;
		}
	}
}
