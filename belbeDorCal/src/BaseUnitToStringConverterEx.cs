/*
 * Formats a value and its unit through the base unit-to-string converter, first forcing two
 * decimal places when the unit belongs to the humidity or temperature group.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using UtilsStandard;
using static UtilsStandard.Units;
using WPF_Helper;

namespace belbeDorCal
{
    /// <summary>
    /// Because the class lists IMultiValueConverter again itself, multi-bindings that call through
    /// the interface reach the hiding Convert below and not the base one.
    /// </summary>
    public class BaseUnitToStringConverterEx : BaseUnitToStringConverter, IMultiValueConverter
    {
        public new Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            // 0: Value
            // 1: ActualUnit
            MUnits? actUnit = null;
            if (values != null && values.Length <= 2)
            {
                // The unit comes from the second bound value; anything that isn't an MUnits leaves
                // it null and skips the precision change.
                actUnit = values[1] as MUnits?;
            }
            if (actUnit != null)
            {
                switch (Conversion.GetUnitGroup((MUnits)actUnit))
                {
                    case MUnitGroups.Humidity:
                    case MUnitGroups.Temperature:
                        // The setting is never reset here, so later conversions by the same
                        // instance keep two decimals.
                        NachkommaStellen = 2;
                        break;
                }
            }
            return base.Convert(values, targetType, parameter, culture);
        }
    }
}
