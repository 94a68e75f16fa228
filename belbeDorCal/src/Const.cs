/*
 * Holds fixed, application-wide settings: device identifier, capability minimums, serial port
 * defaults, sampling and precision values, a calibration temperature window, display colours with
 * matching brushes, and the device kinds accepted as supported.
 */
using nSensProfile;
using System;
using System.Windows;
using System.Windows.Media;

namespace belbeDorCal
{
    public static class Const
    {
        public const string DeviceId = "P-ISENS";

        public const int CAP_DeviceMin = 1;
        public const int CAP_Master = 1;
        public const long PreCalObsoleteTime = 90000L;

        public static readonly System.Uri URI_Dravivik = new Uri("http://www.vendor.example");
        /// <summary>
        /// Read once, at static initialisation, from the running assembly's title attribute.
        /// </summary>
        public static readonly string InstrumentName = new UtilsStandard.AssemblyInformation().AssemblyTitle;
        public const int COM_Baudrate = 38400;
        public const int COM_Port = 1;
        public const int MWSampleInt = 100;
        public const int NkTemp = 2;
        public const int NkHum = 2;
        /// <summary>
        /// Together with SalCalRecTempMin this bounds a window from 15.0 up to 30.0.
        /// </summary>
        public const double SalCalRecTempMax = 30.0;
        public const double SalCalRecTempMin = 15.0;
        /// <summary>
        /// Alpha 255 makes the colour fully opaque.
        /// </summary>
        public static readonly Color ColorCalPointAllowed = Color.FromArgb(255, 246, 116, 41);
        public static readonly Color ColorCalPointRecommended = Color.FromArgb(255, 63, 63, 255);
        /// <summary>
        /// The brush is built once from the colour above, and every user shares that one instance.
        /// </summary>
        public static readonly SolidColorBrush ColorCalPointRecommendedBrush = new SolidColorBrush(ColorCalPointRecommended);
        /// <summary>
        /// FromRgb sets alpha to 255, so the colour is fully opaque.
        /// </summary>
        public static readonly Color ColorErrorText = Color.FromRgb(255, 0, 0);
        public static readonly SolidColorBrush ColorErrorTextBrush = new SolidColorBrush(ColorErrorText);
        public const string WEB_Dravivik = "www.vendor.example";
        public static readonly DeviceKindPrecise[] UpSupportedDevices = new DeviceKindPrecise[] { DeviceKindPrecise.nSens_HT_Exx, DeviceKindPrecise.nSens_HT_Cxx, DeviceKindPrecise.nSens_T_Nxx, DeviceKindPrecise.nSens_VAL_xxxHT };
    }
}
