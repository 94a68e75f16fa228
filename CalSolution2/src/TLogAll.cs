/*
 * Defines the XML-serialisable shape of a recorded log. TLogAllSensors holds the start time, the
 * filter time and one TDataLogSens per sensor. Each TDataLogSens holds an observable list of
 * TLogPoint entries. A TLogPoint stores a timestamp and one TStatVals per channel kind, indexed by
 * the kind's integer value. TDataLogSens raises change notifications so bound views update when
 * its sensor info, adapter or point list is replaced.
 */
using System;
using UtilsStandard;

namespace CalSolution2
{
    public class TLogPoint
    {
        public TLogPoint()
        {
            // One slot per channel kind, indexed by the kind's integer value, which requires
            // TChannelKind values to run from 0 without gaps.
            MeasVals = new TStatVals[Enum.GetValues(typeof(TChannelKind)).Length];
            Timestamp = DateTime.Now;
        }
        public TLogPoint(TStatVals[] statVals, DateTime timestamp) : this()
        {
            Timestamp = timestamp;
            // statVals needs an entry for each channel index; only references are copied, so the
            // point shares its TStatVals objects with the caller's array.
            foreach (TChannelKind chKind in Enum.GetValues(typeof(TChannelKind)))
                MeasVals[(int)chKind] = statVals[(int)chKind];
            // The observation time of the whole point is taken from the first channel slot.
            Obstime = MeasVals[0].ObsTime;
        }
        [System.Xml.Serialization.XmlAttribute]
        public DateTime Timestamp { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public int Obstime { get; set; }
        public TStatVals[] MeasVals { get; set; }
    }

    [Serializable]
    public class TDataLogSens : UtilsStandard.INotifyPropertyChangedBase, System.ComponentModel.INotifyPropertyChanged
    {
        public TDataLogSens(nLnSChNS.TSensInfo SensInfo, string Adapter)
        {
            LogPoints = new WPF_Helper.ObservableCollectionEx<TLogPoint>();
            this.SensInfo = SensInfo;
            this.Adapter = Adapter;
        }
        /// <summary>
        /// Parameterless constructor so XmlSerializer can create instances; it still creates an
        /// empty point list.
        /// </summary>
        public TDataLogSens():this(null, null) { }

        [System.Xml.Serialization.XmlIgnore]
        public bool LogStop { get; set; } = false;
        private nLnSChNS.TSensInfo _SensInfo;
        public nLnSChNS.TSensInfo SensInfo
        {
            get { return _SensInfo; }
            set
            {
                _SensInfo = value;
                Changed(nameof(SensInfo));
            }
        }
        private string _Adapter;
        [System.Xml.Serialization.XmlAttribute]
        public string Adapter
        {
            get { return _Adapter; }
            set
            {
                _Adapter = value;
                Changed(nameof(Adapter));
            }
        }
        private WPF_Helper.ObservableCollectionEx<TLogPoint> _LogPoints;
        public WPF_Helper.ObservableCollectionEx<TLogPoint> LogPoints
        {
            get { return _LogPoints; }
            set
            {
                _LogPoints = value;
                Changed(nameof(LogPoints));
            }
        }
    }

    public class TLogAllSensors
    {
        [System.Xml.Serialization.XmlElement(ElementName = "StartTimeTimeStamp")]
        public DateTime StartTimeTimeStamp { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "FilterTime")]
        public int FilterTime { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "Sensor")]
        public System.Collections.ObjectModel.ObservableCollection<TDataLogSens> DataLogSens { get; set; }
        public TLogAllSensors()
        {
            DataLogSens = new System.Collections.ObjectModel.ObservableCollection<TDataLogSens>();
            // Set to the construction time; deserialisation overwrites it with the stored element.
            StartTimeTimeStamp = DateTime.Now;
        }
        public TLogAllSensors(Int32 FilterTime) : this()
        {
            this.FilterTime = FilterTime;
        }
    }
}
