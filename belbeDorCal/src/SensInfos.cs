/*
 * Serializable holders for what is read from a connected sensor: its kind, capability levels,
 * name, serial number and firmware text, plus a nested part with factory calibration, its date and
 * a visum. Setters are internal, so the values are filled by reading code in this assembly and
 * only read elsewhere.
 */
using nSensProfile;
using AlsaRel;
using nSensSeriesProgrUI;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using WPF_Helper;
using nSensProfile.DataTypes.NovaxTypes;
using UtilsStandard;
using System.Windows;

namespace belbeDorCal
{
    /// <summary>
    /// SensorInfo damit wir ein Objekt haben das wir überwachen können, dabei ist es nicht wichtig welcher Typ es ist
    /// </summary>
    [Serializable]
    public class T_nSensHT
    {
        public T_Calstruct FactCal { get; internal set; }
        /// <summary>
        /// True only when a calibration structure exists and reports at least one calibrated entry.
        /// </summary>
        public bool IsFactCalAvailable { get { return FactCal != null && FactCal.CalibratedCalPointEntries > 0; } }
        public DateTime? LastFactCal { get; internal set; }
        public String Visum { get; internal set; }
    }

    [Serializable]
    public class SensInfos
    {
        public iSensProfile.SensorKind SensorKind { get; internal set; }
        /// <summary>
        /// Computed on each read from SensorKind, by membership in the profile's set of humidity
        /// sensor kinds.
        /// </summary>
        public bool IsHumiditySens { get { return iSensProfile.HumSensors.Contains(this.SensorKind); } }
        public int Cap_Device { get; internal set; }
        public int Cap_Req { get; internal set; }
        public String DeviceName { get; internal set; }
        public String SerialNumber { get; internal set; }
        public String Firmware { get; internal set; }

        /// <summary>
        /// Stays null when reading the additional calibration data failed.
        /// </summary>
        public T_nSensHT nSensHT { get; internal set; }
    }
}
