/*
 * One-way WPF converter that turns an ActualView value into one of two view objects held in its
 * properties, so a single bound area can switch between a main view and a calibration view.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace belbeDorCal
{
    [ValueConversion(typeof(ActualView), typeof(Object))]
    public class ViewToObjectConverter : IValueConverter
    {
        public Object MainView { get; set; }

        public Object CalibrationView { get; set; }

        /// <summary>
        /// Example: MeasVals returns MainView, and any of the six humidity or temperature
        /// calibration states returns CalibrationView.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Values that are not an ActualView, and enum members no case lists, are returned
            // unchanged.
            Object retVal = value;
            if (value is ActualView view)
            {
                switch (view)
                {
                    case ActualView.MeasVals:
                        retVal = MainView;
                        break;
                    case ActualView.HumCalibrationDispVals:
                    case ActualView.HumCalibrationCalibrate:
                    case ActualView.HumCalibrationClrVals:
                    case ActualView.TempCalibrationDispVals:
                    case ActualView.TempCalibrationCalibrate:
                    case ActualView.TempCalibrationClrVals:
                        retVal = CalibrationView;
                        break;
                }
            }
            return retVal;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Converting back is not supported, so only one-way bindings can use this converter.
            throw new NotSupportedException();
        }
    }
}
