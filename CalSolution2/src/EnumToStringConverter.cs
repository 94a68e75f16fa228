using System;
using System.Globalization;
using System.Windows.Data;

namespace CalSolution2
{
    /// <summary>
    /// An enum member as its caption (EnumToString); other values as their text.
    /// </summary>
    [ValueConversion(typeof(Enum), typeof(string))]
    public class EnumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum enu ? EnumToString.Convert(enu) : value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
