// Stand-in for the converters of the maker's WPF helper library (assembly WpfHelper): small working
// replacements with only the members that this suite calls.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using UtilsStandard;

namespace WPF_Helper
{
	/// <summary>
	/// Base of converters to Visibility: true gives Visible, false Collapsed.
	/// </summary>
	public abstract class XToVisibilityConverter : IValueConverter
	{
		public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

		public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);

		protected object GetVisibility(bool visible)
		{
			return visible ? Visibility.Visible : Visibility.Collapsed;
		}
	}

	/// <summary>
	/// A time span given as int (milliseconds, or seconds with ValueInSec) as "h:mm:ss.fff";
	/// noneMs leaves the milliseconds out.
	/// </summary>
	public class IntTimeSpanToStringConverter : IValueConverter
	{
		public bool ValueInSec { get; set; }
		public bool noneMs { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is int val))
				return value;
			var ts = ValueInSec ? TimeSpan.FromSeconds(val) : TimeSpan.FromMilliseconds(val);
			return ts.ToString(noneMs ? @"h\:mm\:ss" : @"h\:mm\:ss\.fff", culture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public class InverseBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}
	}

	/// <summary>
	/// true for a null or empty string; Invert turns it round.
	/// </summary>
	public class StringNullOrEmptyToBoolConverter : IValueConverter
	{
		public bool Invert { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return string.IsNullOrEmpty(value as string) != Invert;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// ObjectVal1 when the value equals Object0, else ObjectVal0.
	/// </summary>
	public class ObjectToObjectConverter : IValueConverter
	{
		public object Object0 { get; set; }
		public object ObjectVal0 { get; set; }
		public object ObjectVal1 { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Equals(value, Object0) ? ObjectVal1 : ObjectVal0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// ObjectVal0 for null, else ObjectVal1.
	/// </summary>
	public class NullObjectToObjectConverter : IValueConverter
	{
		public object ObjectVal0 { get; set; }
		public object ObjectVal1 { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value == null ? ObjectVal0 : ObjectVal1;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// values[0] is a value in the base unit, values[1] the MUnits to show it in.
	/// </summary>
	public class BaseUnitToStringConverter : IMultiValueConverter
	{
		public bool AddUnitToOutputString { get; set; }
		public int NachkommaStellen { get; set; } = 1;

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values == null || values.Length < 2 || !(values[0] is double val) || !(values[1] is MUnits unit))
				return string.Empty;
			string txt = Units.Conversion.BaseToValue(unit, val).ToString("F" + NachkommaStellen, culture);
			return AddUnitToOutputString ? txt + " " + UnitText(unit) : txt;
		}

		static string UnitText(MUnits unit)
		{
			switch (unit)
			{
			case MUnits.C: return "°C";
			case MUnits.F: return "°F";
			case MUnits.Percent: return "%rF";
			default: return unit.ToString();
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
