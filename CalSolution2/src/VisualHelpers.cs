/*
 * WPF binding converters that turn channel data into display values: one statistic of a log point
 * as formatted text, an observation time as a statistic's tooltip, a pixel width as a grid column
 * width, and a channel's statistic values as a log point stamped with the current time. Only the
 * width converter converts back; the others throw NotSupportedException, so their bindings must be
 * one-way.
 */
using System;
using System.Windows.Data;

namespace CalSolution2
{
    /// <summary>
    /// Expects values[0] to be a TLogPoint and values[1] a TChannelKind. The result is null if
    /// there are fewer than two values, either one has the wrong type, or the channel has no
    /// measurement or no value for CvKind.
    /// </summary>
    public class LogPointToStringCnv : IMultiValueConverter
    {
        /// <summary>
        /// Selects which statistic is read and which decimal-place count from Constants.DecPlaces
        /// is used. It is set per converter instance, typically in XAML.
        /// </summary>
        public TStatValCv CvKind { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object ret = null;
            if (values.Length >= 2)
            {
                TLogPoint logPoint = values[0] as TLogPoint;
                TChannelKind? kind = values[1] as TChannelKind?;
                if (logPoint != null && kind.HasValue)
                {
                    // MeasVals is indexed by the channel kind's integer value. The ?. gives null
                    // when that channel has no measurement entry.
                    double? val = logPoint.MeasVals[(int)kind.Value]?.GetVal(CvKind);
                    if (val != null)
                        ret = UtilsStandard.Conv.DoubleToString((double)val, Constants.DecPlaces[kind.Value][CvKind]);
                }
            }
            return ret;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(int), typeof(string))]
    public class ObsTimeToToolTipConverter : IValueConverter
    {
        /// <summary>
        /// Created once and shared by every instance of this converter, so its settings apply to
        /// all tooltips.
        /// </summary>
        private static WPF_Helper.IntTimeSpanToStringConverter tCnv = new WPF_Helper.IntTimeSpanToStringConverter() { ValueInSec = true, noneMs = true };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object ret = value;
            // Without a TStatValCv parameter, or with a kind the switch does not list, the value
            // is returned unchanged.
            if (parameter is TStatValCv)
            {
                TStatValCv kind = (TStatValCv)parameter;
                object val = tCnv.Convert(value, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
                switch (kind)
                {
                    // The Act tooltip is fixed text. The other kinds insert the formatted time
                    // into their resource format string.
                    case TStatValCv.Act: ret = TextResources.TbTtAct; break;
                    case TStatValCv.Min: ret = string.Format(TextResources.TbTtMin, val); break;
                    case TStatValCv.Max: ret = string.Format(TextResources.TbTtMax, val); break;
                    case TStatValCv.Aver: ret = string.Format(TextResources.TbTtAver, val); break;
                    case TStatValCv.StdDev: ret = string.Format(TextResources.TbTtStdDev, val); break;
                }
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A width in pixels (the main window's splitter position) as a grid column width, and back.
    /// </summary>
    [ValueConversion(typeof(double), typeof(System.Windows.GridLength))]
    public class PixelsToGridLengthCnv : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast requires a boxed double; any other type throws InvalidCastException.
            return new System.Windows.GridLength((double)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the number is returned, and the GridLength's unit type is ignored.
            return ((System.Windows.GridLength)value).Value;
        }
    }

    /// <summary>
    /// A channel's statistic values (TChannelStatistic.CalculatedStatVals) as a log point of now,
    /// for the views that show log points.
    /// </summary>
    [ValueConversion(typeof(TStatVals[]), typeof(TLogPoint))]
    public class StatValsToLogPointCnv : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // DateTime.Now is read on every conversion, so the log point carries the time of the
            // binding update. Any other input gives null.
            return value is TStatVals[] vals ? new TLogPoint(vals, DateTime.Now) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
