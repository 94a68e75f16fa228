using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using AlsaRel;
using nLnSCh;
using nLnSChNS;
using nSensProfile;
using nSensProfile.DataTypes.NovaxTypes;
using UtilsStandard;

namespace CalSolution2
{
    /// <summary>
    /// The reference of a calibration point: what is calibrated (humidity, temperature) and to
    /// which values. A salt reference takes its humidity from the sensor's salt table.
    /// </summary>
    public class TRefInput : INotifyPropertyChangedBase
    {
        bool _CalHum = true;
        bool _CalTemp;
        TRefKind _RefKind;
        double _RefHum = 50;
        double _RefTemp = iSensProfile.SaltNomTemp;

        public bool CalHum
        {
            get { return _CalHum; }
            set { _CalHum = value; Changed(nameof(CalHum)); }
        }

        public bool CalTemp
        {
            get { return _CalTemp; }
            set { _CalTemp = value; Changed(nameof(CalTemp)); }
        }

        public TRefKind RefKind
        {
            get { return _RefKind; }
            set { _RefKind = value; Changed(nameof(RefKind)); }
        }

        /// <summary>Reference humidity in %rF (user reference).</summary>
        public double RefHum
        {
            get { return _RefHum; }
            set { _RefHum = value; Changed(nameof(RefHum)); }
        }

        /// <summary>Reference temperature in °C.</summary>
        public double RefTemp
        {
            get { return _RefTemp; }
            set { _RefTemp = value; Changed(nameof(RefTemp)); }
        }

        /// <summary>Taken from the calibration settings when the point is taken.</summary>
        public bool UseMoveAverage { get; set; } = true;

        /// <summary>The sensor's reference entry of the salt; null for the user reference.</summary>
        [XmlIgnore]
        public iSensProfile.RefIndexes? SaltRefIndex =>
            RefKind == TRefKind.UserReference ? null : (iSensProfile.RefIndexes)Enum.Parse(typeof(iSensProfile.RefIndexes), "Salt" + RefKind.ToString().Substring(3));

        /// <summary>
        /// The as-found value of the point: the moving average or the actual value of the channel.
        /// </summary>
        public double? GetMeasuredVal(TLogPoint logPoint, TChannelKind kind)
        {
            TStatVals vals = logPoint?.MeasVals?[(int)kind];
            if (vals == null)
                return null;
            return UseMoveAverage ? vals.MovAver : vals.ActVal;
        }
    }

    /// <summary>
    /// Result of the calibration of one measurand of one point.
    /// </summary>
    public class TCalResult
    {
        public enum TStatus
        {
            /// <summary>Not transferred yet.</summary>
            Information,
            Success,
            /// <summary>Stored, but the value as left is outside the tolerance.</summary>
            NotSuccessful,
            /// <summary>The sensor refused the calibration.</summary>
            CalError,
            /// <summary>The sensor did not answer.</summary>
            ComError
        }

        public TStatus Status { get; set; }

        /// <summary>The value read back after the calibration.</summary>
        public double? AsLeft { get; set; }

        public string Message { get; set; }

        public bool IsOk => Status == TStatus.Success;
    }

    public class TCalibrationPoint : INotifyPropertyChangedBase
    {
        TRefInput _RefInput;
        TCalResult _CalResultHum = new TCalResult();
        TCalResult _CalResultTemp = new TCalResult();

        public TRefInput RefInput
        {
            get { return _RefInput; }
            set { _RefInput = value; Changed(nameof(RefInput)); }
        }

        /// <summary>The sensor's values when the point was taken.</summary>
        public TLogPoint LogPoint { get; set; }

        public TCalResult CalResultHum
        {
            get { return _CalResultHum; }
            set { _CalResultHum = value; Changed(nameof(CalResultHum)); }
        }

        public TCalResult CalResultTemp
        {
            get { return _CalResultTemp; }
            set { _CalResultTemp = value; Changed(nameof(CalResultTemp)); }
        }

        /// <summary>The salt's humidity at the point's temperature, as the sensor gave it.</summary>
        public double? UsedHumReference { get; set; }

        public double? GetUsedHumReferenceValue()
        {
            if (RefInput?.CalHum != true)
                return null;
            return RefInput.RefKind == TRefKind.UserReference ? RefInput.RefHum : UsedHumReference;
        }
    }

    /// <summary>
    /// The calibration points of one sensor and their transfer to it.
    /// </summary>
    public class TCalDataSens : INotifyPropertyChangedBase
    {
        bool _CertGenerate = true;

        public TCalDataSens()
        {
        }

        public TCalDataSens(TSensChannel sensChannel)
        {
            SensChannel = sensChannel;
            SensInfo = sensChannel.SensInfo;
        }

        [XmlIgnore]
        public TSensChannel SensChannel { get; set; }

        public TSensInfo SensInfo { get; set; }

        public ObservableCollection<TCalibrationPoint> CalibrationPoints { get; set; } = new ObservableCollection<TCalibrationPoint>();

        public bool CertGenerate
        {
            get { return _CertGenerate; }
            set { _CertGenerate = value; Changed(nameof(CertGenerate)); }
        }

        [XmlIgnore]
        public bool IsCalibrationOk => CalibrationPoints.All(p => (!p.RefInput.CalHum || p.CalResultHum.IsOk) && (!p.RefInput.CalTemp || p.CalResultTemp.IsOk));

        /// <summary>
        /// Writes every point to the sensor (on the channel's handle thread) and sets its results.
        /// </summary>
        public void Calibrate()
        {
            foreach (TCalibrationPoint point in CalibrationPoints)
            {
                if (point.RefInput.CalHum)
                    point.CalResultHum = CalibratePoint(point, false);
                if (point.RefInput.CalTemp)
                    point.CalResultTemp = CalibratePoint(point, true);
            }
        }

        /// <summary>
        /// Pre-calibration and store of one measurand (as belbeDorCal does it), then the value as
        /// left is read back; it is ok within the sensor's reference distance warn level.
        /// </summary>
        TCalResult CalibratePoint(TCalibrationPoint point, bool tempCal)
        {
            var result = new TCalResult { Status = TCalResult.TStatus.CalError, Message = TextResources.TbCalSensNotFound };
            SensChannel?.InvokeHandleThread(sensor =>
            {
                if (!(sensor?.Profile is iSensProfile prof))
                    return;
                double soll = tempCal ? point.RefInput.RefTemp : point.RefInput.RefHum;
                var refEntry = new RefEntryIndex { Value = RefEntryIndex.SpezRefEntryIndex.ManCal };
                ErrorsNovax err = new ErrorsNovax();
                if (!tempCal && point.RefInput.SaltRefIndex is iSensProfile.RefIndexes salt)
                {
                    refEntry.Value = (RefEntryIndex.SpezRefEntryIndex)salt;
                    double temp = point.RefInput.GetMeasuredVal(point.LogPoint, TChannelKind.Cal_Temp) ?? iSensProfile.SaltNomTemp;
                    err = prof.GetCalRefCompHum((int)salt, temp, out tCalRefData refData);
                    if (err.IsOk)
                        point.UsedHumReference = soll = refData.RefHum;
                }
                var preCalPar = new PreCalPar { URefDistWarnLevel = tempCal ? iSensProfile.DefURefDistWarnLevelTemp : iSensProfile.DefURefDistWarnLevelHum };
                preCalPar.DatTim.FromDateTime(DateTime.Now);
                if (err.IsOk)
                    err = prof.DoPreCal(tempCal, preCalPar, out PreCalInfo preCalInfo);
                if (err.IsOk)
                    err = prof.DoStoreCal(tempCal, new CalPar { calPointEntryIndex = 0xFF, RefEntryIndex = refEntry, Calsoll = soll }, out StoreCalInfo sci);
                MvalFull vals = null;
                if (err.IsOk)
                    err = prof.GetSensMeasValsFull(out vals);
                if (err.IsTimeout)
                    result = new TCalResult { Status = TCalResult.TStatus.ComError, Message = err.ToString() };
                else if (!err.IsOk)
                    result = new TCalResult { Status = TCalResult.TStatus.CalError, Message = err.ToString() };
                else
                {
                    double asLeft = tempCal ? vals.CalibratedValues.Temperature : vals.CalibratedValues.Hum;
                    bool ok = Math.Abs(asLeft - soll) <= preCalPar.URefDistWarnLevel;
                    result = new TCalResult { AsLeft = asLeft, Status = ok ? TCalResult.TStatus.Success : TCalResult.TStatus.NotSuccessful };
                }
            });
            return result;
        }
    }

    /// <summary>
    /// The calibration points of all sensors; kept as XML in a temporary file.
    /// </summary>
    public class TCalDataSensors : INotifyPropertyChangedBase
    {
        bool _CalDataTransferred;

        public TCalDataSensors()
        {
        }

        /// <summary>One sensor for each channel whose sensor is online.</summary>
        public TCalDataSensors(IEnumerable<TSensChannel> channels)
        {
            foreach (TSensChannel channel in channels.Where(c => c.SensorIsOnline))
                CalDataSensors.Add(new TCalDataSens(channel));
        }

        [XmlElement("Sensor")]
        public ObservableCollection<TCalDataSens> CalDataSensors { get; set; } = new ObservableCollection<TCalDataSens>();

        /// <summary>The points have been written to the sensors.</summary>
        public bool CalDataTransferred
        {
            get { return _CalDataTransferred; }
            set { _CalDataTransferred = value; Changed(nameof(CalDataTransferred)); }
        }

        /// <summary>
        /// A point with this reference for every sensor, with the sensor's values as given.
        /// </summary>
        public void AddCalPoint(TRefInput refInput, Func<TSensChannel, TLogPoint> logPointOf)
        {
            foreach (TCalDataSens sens in CalDataSensors)
                sens.CalibrationPoints.Add(new TCalibrationPoint { RefInput = CloneManager.CopyObject(refInput), LogPoint = logPointOf(sens.SensChannel) });
        }

        public void DeleteCalPoint(TCalibrationPoint point)
        {
            if (!CalDataSensors.Any(s => s.CalibrationPoints.Remove(point)))
                throw new ArgumentException(TextResources.ErrCalPointNotFound, nameof(point));
        }

        public void Calibrate()
        {
            foreach (TCalDataSens sens in CalDataSensors)
                sens.Calibrate();
            CalDataTransferred = true;
        }

        /// <summary>
        /// Links the stored sensors to the channels with the same serial number; the others are
        /// dropped. Gives the number of sensors kept.
        /// </summary>
        public int AttachChannels(IEnumerable<TSensChannel> channels)
        {
            foreach (TCalDataSens sens in CalDataSensors.ToArray())
            {
                sens.SensChannel = channels.FirstOrDefault(c => c.SensInfo != null && c.SensInfo.SerialNumber == sens.SensInfo?.SerialNumber);
                if (sens.SensChannel == null)
                    CalDataSensors.Remove(sens);
            }
            return CalDataSensors.Count;
        }

        public void Store(string path)
        {
            DataStorageSimple.StoreObjToXML(path, this);
        }

        /// <summary>The stored points; null when there is no such file or it holds no points.</summary>
        public static TCalDataSensors Load(string path)
        {
            try
            {
                var data = (TCalDataSensors)DataStorageSimple.ReadObjFromXML(path, typeof(TCalDataSensors));
                return data.CalDataSensors.Any(s => s.CalibrationPoints.Count > 0) ? data : null;
            }
            catch
            {
                return null;
            }
        }
    }
}
