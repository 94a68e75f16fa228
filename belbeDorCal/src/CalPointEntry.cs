/*
 * Holds the state of one calibration point for WPF data binding and formats it as a label.
 * CalPointEntry carries the device point info, its index, an optional simulated reference index, a
 * pre-calibration state and a temperature flag. Each setter stores its value and then calls
 * Changed with the property name, so bound controls refresh. CalPointConverter reads the entry and
 * a temperature unit and builds the display text. Its result depends on TempCal and on which
 * reference index the device point holds.
 */
using nSensProfile.DataTypes.NovaxTypes;
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using UtilsStandard;

namespace belbeDorCal
{
    public enum PreCalState     {   none,
                                    inRange,
                                    recommended
                                };

    public enum ToCalibrate     {   SelectedCalPoint,
                                    NewUrefPoint
                                };

    public class CalPointEntry          : WPF_Helper.INotifyPropertyChangedEx
    {
        private CalPointEntryInf _CalPointEntryInf_;
        private int? _CalPointEntryIndex;
        private RefEntryIndex _SimulatedRefEntryIndex;
        private PreCalState _PreCalState;
        private bool _TempCal;

        public CalPointEntryInf CalPointEntryInf_
        {
            get { return _CalPointEntryInf_; }
            set
            {
                _CalPointEntryInf_ = value;
                Changed("CalPointEntryInf_");
            }
        }

        public int? CalPointEntryIndex
        {
            get { return _CalPointEntryIndex; }
            set
            {
                _CalPointEntryIndex = value;
                Changed("CalPointEntryIndex");
            }
        }

        public RefEntryIndex SimulatedRefEntryIndex
        {
            get { return _SimulatedRefEntryIndex; }
            set
            {
                _SimulatedRefEntryIndex = value;
                Changed("SimulatedRefEntryIndex");
            }
        }

        public bool IsSaltCal
        {
            // Null when neither a simulated nor a device reference index is assigned, so
            // ActualRefEntryIndex.Value would throw here; indices below MaxHumRefEntriesCnt count as
            // salt points unless this is a temperature calibration.
            get { return (int)ActualRefEntryIndex.Value < nSensProfile.iSensProfile.MaxHumRefEntriesCnt && !TempCal; }
        }

        public RefEntryIndex ActualRefEntryIndex    // Wenn Sim-Cal dann diese RefIndex sonst GerätePunktRefIndex
        {
            get
            {
                // Checked first, so an assigned simulated index wins even when the device point
                // also carries a reference index.
                if (SimulatedRefEntryIndex.IsAssigned()) return SimulatedRefEntryIndex;
                if (CalPointEntryInf_.IsAssigned()) return CalPointEntryInf_.RefEntryIndex;
                return null;
            }
        }

        public PreCalState PreCalState
        {
            get { return _PreCalState; }
            set 
            { 
                _PreCalState = value;
                Changed("PreCalState");
            }
        }

        /// <summary>
        /// Picks the branch in two places: IsSaltCal treats the point as non-salt when this is set,
        /// and CalPointConverter formats Ref25Val in the bound unit instead of percent.
        /// </summary>
        public bool TempCal
        {
            get { return _TempCal; }
            set
            {
                _TempCal = value;
                Changed("TempCal");
            }
        }
    }

    public class CalPointConverter          : IMultiValueConverter
    {
        /// <summary>
        /// values[0] must be a CalPointEntry with CalPointEntryInf_ set, and values[1] must be an
        /// MUnits. A bad cast, a missing entry info, a missing index value or a failing resource
        /// lookup lands in the catch, so the binding gets null and shows no text.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                CalPointEntry cpe = (CalPointEntry)values[0];
                MUnits tUnit = (MUnits)values[1];
                // A new converter is made on each call and set to add the unit and show one
                // decimal place.
                WPF_Helper.BaseUnitToStringConverter ConvRefVal = new WPF_Helper.BaseUnitToStringConverter();
                ConvRefVal.AddUnitToOutputString = true;
                ConvRefVal.NachkommaStellen = 1;

                // Only temperature points follow the chosen unit; all other reference values are
                // humidity values in percent.
                string RefVal = (string)ConvRefVal.Convert(new object[] { cpe.CalPointEntryInf_.Ref25Val, (cpe.TempCal ? tUnit : MUnits.Percent) },
                                                          typeof(string), null, CultureInfo.CurrentCulture);

                // The ManCal reference index marks the Uref point and picks its own text resource.
                return string.Format(cpe.CalPointEntryInf_.RefEntryIndex.Value == RefEntryIndex.SpezRefEntryIndex.ManCal ? 
                                     WPF_Helper.WpfHelper.FindTextRes("TcCpURef") : 
                                     WPF_Helper.WpfHelper.FindTextRes("TbCpPoint"), RefVal);

            }
            catch { return null; }
        }

        /// <summary>
        /// The binding is one-way only; writing back through this converter throws
        /// NotSupportedException.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
