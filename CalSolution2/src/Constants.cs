/*
 * Holds the shared display settings and the WPF value converters used in data binding. Constants
 * supplies colours, a highlight brush and decimal places per channel and statistic, which the
 * converters and other code read. EnumToString maps channel kinds and the user reference kind to
 * resource captions. The remaining classes are one-way IValueConverter implementations. Each turns
 * a model value (statistics, job names, seconds, reference input, calibration result, password
 * status, channel or sensor kind) into a caption, icon, brush or Visibility. Missing or
 * non-matching input falls back to a neutral result, and all but IntSecToStringCnv throw on
 * ConvertBack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalSolution2.Properties;
using UtilsStandard;


namespace CalSolution2
{
    /// <summary>
    /// Static shared values, all set up when the class is first used; a failing initializer, such
    /// as a missing dictionary key below, surfaces as a TypeInitializationException on that first
    /// access.
    /// </summary>
    public static class Constants
    {
        #region constants
        private static dynamic dummy;
        public const int OfficeMinSupportedVersion = 12;
        public const string Author = "Jane Doe";
        public const string WEB_DravivikDefault = @"www.vendor.example";
        public const string WEB_NetOfficeDefault = "www.netoffice.io";

        public static void Create()
        {
            dummy = new Object();
        }

        /// <summary>
        /// One brush instance is shared by every binding that highlights a value;
        /// TStatValCvToBackgroundConverter returns it for the statistic that matches.
        /// </summary>
        public static readonly System.Windows.Media.Brush MarkedValue = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.YellowGreen);

        /// <summary>
        /// Read once through UtilsStandard.AssemblyInformation when the class initialises, not on
        /// each access.
        /// </summary>
        public static readonly string InstrumentName = new UtilsStandard.AssemblyInformation().AssemblyTitle;

        /// <summary>
        /// Colour per statistic kind. Static initializers run in textual order, so this dictionary
        /// must stay above the StatValVg fields that index into it; placed below them it would
        /// still be null when they read it.
        /// </summary>
        public static Dictionary<TStatValCv, System.Windows.Media.Color> StaticValVgColors = new Dictionary<TStatValCv, System.Windows.Media.Color>()
        {
            { TStatValCv.Act, System.Windows.Media.Colors.Black },
            { TStatValCv.Min, System.Windows.Media.Colors.Blue },
            { TStatValCv.Max, System.Windows.Media.Colors.Red },
            { TStatValCv.Aver, System.Windows.Media.Colors.Green },
            { TStatValCv.StdDev, System.Windows.Media.Colors.Brown },
        };
        /// <summary>
        /// Color is a struct, so each of these fields copies its colour at class initialisation;
        /// later changes to the public dictionary do not reach them.
        /// </summary>
        public static readonly System.Windows.Media.Color StatValVgAct = StaticValVgColors[TStatValCv.Act];
        public static readonly System.Windows.Media.Color StatValVgMin = StaticValVgColors[TStatValCv.Min];
        public static readonly System.Windows.Media.Color StatValVgMax = StaticValVgColors[TStatValCv.Max];
        public static readonly System.Windows.Media.Color StatValVgAver = StaticValVgColors[TStatValCv.Aver];
        public static readonly System.Windows.Media.Color StatValVgStdDev = StaticValVgColors[TStatValCv.StdDev];

        /// <summary>
        /// Decimal places per channel and statistic: the four humidity and temperature channels use
        /// 2 for Act, Min and Max and 3 for Aver and StdDev, while Dxx uses 1 and 2, so averages
        /// and deviations always get one more digit than single readings.
        /// </summary>
        public static Dictionary<TChannelKind, Dictionary<TStatValCv, int>> DecPlaces = new Dictionary<TChannelKind, Dictionary<TStatValCv, int>>()
        {
            {
                TChannelKind.Cal_Hum, new Dictionary<TStatValCv,int>()
                {
                    {TStatValCv.Act, 2},
                    {TStatValCv.Min, 2},
                    {TStatValCv.Max, 2},
                    {TStatValCv.Aver, 3},
                    {TStatValCv.StdDev, 3},
                }
            },
            {
                TChannelKind.Cal_Temp, new Dictionary<TStatValCv,int>()
                {
                    {TStatValCv.Act, 2},
                    {TStatValCv.Min, 2},
                    {TStatValCv.Max, 2},
                    {TStatValCv.Aver, 3},
                    {TStatValCv.StdDev, 3},
                }
            },
            {
                TChannelKind.UnCal_Hum, new Dictionary<TStatValCv,int>()
                {
                    {TStatValCv.Act, 2},
                    {TStatValCv.Min, 2},
                    {TStatValCv.Max, 2},
                    {TStatValCv.Aver, 3},
                    {TStatValCv.StdDev, 3},
                }
            },
            {
                TChannelKind.UnCal_Temp, new Dictionary<TStatValCv,int>()
                {
                    {TStatValCv.Act, 2},
                    {TStatValCv.Min, 2},
                    {TStatValCv.Max, 2},
                    {TStatValCv.Aver, 3},
                    {TStatValCv.StdDev, 3},
                }
            },
            {
                TChannelKind.Dxx, new Dictionary<TStatValCv,int>()
                {
                    {TStatValCv.Act, 1},
                    {TStatValCv.Min, 1},
                    {TStatValCv.Max, 1},
                    {TStatValCv.Aver, 2},
                    {TStatValCv.StdDev, 2},
                }
            },
        };
        /// <summary>
        /// Indexes both dictionary levels directly, so a channel or statistic missing from
        /// DecPlaces throws KeyNotFoundException instead of falling back to a default; for example
        /// (Cal_Temp, Aver) gives 3.
        /// </summary>
        public static int DecPlacesGet(TChannelKind channel, TStatValCv statValsCv) { return DecPlaces[channel][statValsCv]; }

        public static readonly Uri URI_DravivikDefault = new Uri("http://www.vendor.example");
        public static readonly Uri URI_NetOfficeDefault = new Uri("https://netoffice.io/");

        /// <summary>
        /// Two lists of USB converter description strings; the restricted list holds only the
        /// second entry of the full list.
        /// </summary>
        public static readonly String[] USB_DescriptionsAll = { "USB-NBUS Converter", "USB-NBUS Converter 2", };
        public static readonly String[] USB_DescriptionsRestricted = { "USB-NBUS Converter 2" };

        #endregion constants
    }

    /// <summary>
    /// Maps channel kinds and the user reference kind to captions from TextResources.
    /// </summary>
    public static class EnumToString
    {
        /// <summary>
        /// Filled by Convert on its first call and reused afterwards, so later calls see the
        /// captions read at that first call.
        /// </summary>
        static private Dictionary<Enum, string> actDict;
        /// <summary>
        /// Builds a fresh dictionary on each call; keys of different enum types can share it
        /// because boxed enums compare equal only when both type and value match.
        /// </summary>
        static public Dictionary<Enum, string> GetDict()
        {
            return new Dictionary<Enum, string>()
            {
                {TChannelKind.Cal_Hum, TextResources.CaptHCal },
                {TChannelKind.Cal_Temp, TextResources.CaptTCal },
                {TChannelKind.UnCal_Hum, TextResources.CaptHUnCal },
                {TChannelKind.UnCal_Temp, TextResources.CaptTUnCal },
                {TChannelKind.Dxx, TextResources.CaptDxx },
                {TRefKind.UserReference, TextResources.TbUserRef },
            };
        }
        /// <summary>
        /// Builds the cache if it is still empty, then passes the lookup to
        /// UtilsStandard.Conv.EnumToString.
        /// </summary>
        static public string Convert(Enum enu)
        {
            if (actDict == null)
                actDict = GetDict();
            return UtilsStandard.Conv.EnumToString(actDict, enu);
        }
    }


    /// <summary>
    /// Shows or hides an element from the Visible flag of a TStatVals, mapping the flag through the
    /// base class's GetVisibility.
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(TStatVals), typeof(System.Windows.Visibility))]
    public class TStatValsToVisibilityConverter : WPF_Helper.XToVisibilityConverter, System.Windows.Data.IValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or any value that is not a TStatVals is treated as not visible.
            if ((value as TStatVals) is TStatVals svl)
                return GetVisibility(svl.Visible);
            return GetVisibility(false);
        }
        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }



    /// <summary>
    /// Turns the set of running job method names into one caption. Comparing against nameof keeps
    /// the match tied to the TVmMain and TVmCal member names, so renaming a method updates this too.
    /// </summary>
    public class JobNameConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Caption used when the value is not a string array or contains none of the known job
            // names.
            object ret = TextResources.TbJobUnknown;
            if ((value as string[]) is string[] jobArray)
            {
                // The checks run in this order and the first match wins, so when several jobs run
                // at once the caption belongs to the earliest listed one; an array holding both
                // LogDataStore and CertGenerate shows BtnSaveLogData.
                if (Array.Exists(jobArray, x => x == nameof(TVmMain.LogDataShowInExcelReadUiAsync)))
                    ret = TextResources.BtnShowInExcel;
                else if (Array.Exists(jobArray, x => x == nameof(TVmMain.LogDataStore)))
                    ret = TextResources.BtnSaveLogData;
                else if (Array.Exists(jobArray, x => x == nameof(TVmMain.SensChannelsRefreshAndOpenAsync)))
                    ret = TextResources.MiRefreshAdapters.StringRemoveMenuCtrl();
                else if (Array.Exists(jobArray, x => x == nameof(TVmMain.ShowLogDataInExcel)))
                    ret = TextResources.BtnOpenRecInExcel;
                else if (Array.Exists(jobArray, x => x == nameof(TVmCal.CalibrateAllSensorsUiAsync)))
                    ret = TextResources.BtnCalSensors;
                else if (Array.Exists(jobArray, x => x == nameof(TVmCal.CertGenerate)))
                    ret = TextResources.TbCalCertGenJob;
            }
            return ret;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [System.Windows.Data.ValueConversion(typeof(int), typeof(string))]
    public class IntSecToStringCnv : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Number of decimals in the minutes text; it can be set per converter instance where the
        /// converter is declared.
        /// </summary>
        public int DecPlaces { get; set; } = 1;
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Turns seconds into minutes: 90 with DecPlaces 1 gives the text for 1.5. The value
            // must be a boxed int, or the cast throws.
            return UtilsStandard.Conv.DoubleToString((int)value / 60.0, DecPlaces);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Parses minutes and returns whole seconds, so "2.5" gives 150; double.Parse here
                // uses the current thread culture, not the culture argument passed in.
                return (int)UtilsStandard.Conv.DoubleToUInt32(double.Parse((string)value) * 60.0);
            }
            catch
            {
                // Any parse or conversion failure returns UnsetValue, which WPF treats as no value
                // and so leaves the bound source unchanged.
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }
    }


    [System.Windows.Data.ValueConversion(typeof(TRefInput), typeof(string))]
    public class TRefInputToRefValConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConverterParameter must be a boxed TRefInputCnvTargetKind; the unboxing cast throws
            // for null or any other type.
            var kind = (TRefInputCnvTargetKind)parameter;
            // A value that is not a TRefInput is passed through unchanged.
            object ret = value;
            if (value is TRefInput ri)
            {
                switch (kind)
                {
                    case TRefInputCnvTargetKind.RefHum:
                        // Humidity shows only when humidity calibration is on: a user reference
                        // shows its value with the Cal_Hum Act decimal places (2), any other
                        // reference kind shows that kind's caption through EnumToStringConverter.
                        if (ri.CalHum)
                        {
                            if (ri.RefKind == TRefKind.UserReference)
                                ret = ri.RefHum.DoubleToString(Constants.DecPlacesGet(TChannelKind.Cal_Hum, TStatValCv.Act));
                            else
                                ret = new EnumToStringConverter().Convert(ri.RefKind, targetType, null, culture);
                        }
                        else
                            ret = string.Empty;
                        break;
                    // Temperature has no reference-kind branch: with temperature calibration on,
                    // the stored reference temperature is shown with 2 decimals; otherwise the
                    // text is empty.
                    case TRefInputCnvTargetKind.RefTemp:
                        if (ri.CalTemp)
                        {
                            ret = ri.RefTemp.DoubleToString(Constants.DecPlacesGet(TChannelKind.Cal_Temp, TStatValCv.Act));
                        }
                        else
                            ret = string.Empty;
                        break;
                }
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    #region Converter
    /// <summary>
    /// Picks an application-level icon resource from the status of a calibration result.
    /// </summary>
    public class TCalResultToIcoConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Stays null when the value is not a TCalResult, so no icon is shown.
            object ret = null;
            if (value is TCalResult icoCode)
            {
                string ico;
                // Information and Success have their own icons; every other status falls into the
                // error icon.
                switch (icoCode.Status)
                {
                    case TCalResult.TStatus.Information:
                        ico = "IcoInfo"; break;
                    case TCalResult.TStatus.Success:
                        ico = "IcoOK"; break;
                    default:
                        ico = "IcoError"; break;
                }
                if (!string.IsNullOrEmpty(ico))
                    ret = System.Windows.Application.Current.Resources[ico];
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Highlights the element whose statistic kind equals the one given as ConverterParameter.
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(TStatValCv), typeof(System.Windows.Media.Brush))]
    public class TStatValCvToBackgroundConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var val = value as TStatValCv?;
            // The parameter must be a boxed TStatValCv; a plain string parameter gives null here,
            // and nothing is highlighted.
            var match = parameter as TStatValCv?;
            // A new fully transparent brush per call is the result when nothing matches.
            object ret = new System.Windows.Media.SolidColorBrush() { Opacity = 0 };
            if (val.HasValue && match.HasValue)
            {
                if (val == match)
                    ret = Constants.MarkedValue;
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Chooses the statistic to mark: Aver when the moving average is in use, Act otherwise, and
    /// null for a value that is not a bool.
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(bool), typeof(TStatValCv?))]
    public class UseMoveAverageToTStatValCvConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TStatValCv? ret = null;
            if((value as bool?) is bool useMaver)
            {
                if (useMaver == true)
                    ret = TStatValCv.Aver;
                else
                    ret = TStatValCv.Act;
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }



    [System.Windows.Data.ValueConversion(typeof(nSensProfile.iSensProfile.TPswStat), typeof(System.Windows.Visibility))]
    public class TPswStatToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Collapsed by default, so the element also takes no layout space for null,
            // non-TPswStat or unprotected states; only the two protected states make it Visible.
            System.Windows.Visibility ret = System.Windows.Visibility.Collapsed;
            if((value as nSensProfile.iSensProfile.TPswStat?) is nSensProfile.iSensProfile.TPswStat pswStat)
            {
                if (pswStat == nSensProfile.iSensProfile.TPswStat.ProtectedWrong || pswStat == nSensProfile.iSensProfile.TPswStat.ProtectedOk)
                    ret = System.Windows.Visibility.Visible;
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [System.Windows.Data.ValueConversion(typeof(nSensProfile.iSensProfile.TPswStat?), typeof(object))]
    public class TPswStatToIconCnv : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string ret;
            // Null, non-TPswStat values and any unprotected state all get the disabled icon.
            if((value as nSensProfile.iSensProfile.TPswStat?) is nSensProfile.iSensProfile.TPswStat stat)
            {
                switch (stat)
                {
                    case nSensProfile.iSensProfile.TPswStat.ProtectedWrong:
                        ret = "IcoPwdProtected";
                        break;
                    case nSensProfile.iSensProfile.TPswStat.ProtectedOk:
                        ret = "IcoPwdProtectedOk";
                        break;
                    default:
                        ret = "IcoPwdProtectedDis";
                        break;
                }
            }
            else
                ret = "IcoPwdProtectedDis";
            // FindResource throws when the key cannot be found, so all three icon keys must be
            // reachable from the application's resources.
            return System.Windows.Application.Current.FindResource(ret);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [System.Windows.Data.ValueConversion(typeof(TChannelKind), typeof(string))]
    public class TChannelKindToToolTipConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object ret;
            // Each listed channel kind has its own tooltip text; an enum value not listed shows
            // its ToString text, and a value that is not a TChannelKind gives an empty string.
            if ((value as TChannelKind?) is TChannelKind kind)
            {
                switch (kind)
                {
                    case TChannelKind.Cal_Hum:
                        ret = TextResources.TtCalHum; break;
                    case TChannelKind.Cal_Temp:
                        ret = TextResources.TtCalTemp; break;
                    case TChannelKind.UnCal_Hum:
                        ret = TextResources.TtUnCalHum; break;
                    case TChannelKind.UnCal_Temp:
                        ret = TextResources.TtUnCalTemp; break;
                    case TChannelKind.Dxx:
                        ret = TextResources.TtDxx; break;
                    default:
                        ret = kind.ToString();
                        break;
                }
            }
            else
                ret = string.Empty;
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    [System.Windows.Data.ValueConversion(typeof(nSensProfile.iSensProfile.SensorKind), typeof(System.Windows.Visibility))]
    public class SensorKindToVisibilityConverter : WPF_Helper.XToVisibilityConverter, System.Windows.Data.IValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a SensorKind returns Visible directly, without going through
            // GetVisibility.
            var ret = System.Windows.Visibility.Visible;
            if (value as nSensProfile.iSensProfile.SensorKind? is nSensProfile.iSensProfile.SensorKind kind)
            {
                // Because the result is compared with true, only a true answer from IsTempOnly
                // hides the element; any other answer leaves it shown.
                return GetVisibility(!(nSensProfile.iSensProfile.IsTempOnly(kind) == true));
            }
            return ret;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    #endregion Converter
}
