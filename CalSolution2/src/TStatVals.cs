/*
 * Computes and carries per-channel measurement statistics. TChannelStatistic feeds each accepted
 * measurement into one TStatistic calculator per channel, all under one shared lock. On request it
 * builds a TStatVals array holding the latest value, minimum, maximum, moving average, standard
 * deviation and observation time of every channel. The result is cached and marked stale by every
 * change notification, so Push and Cnt changes lead to a rebuild on the next read of
 * CalculatedStatVals. TStatVals is a serialisable record whose XML attributes keep the channel
 * kind and the five values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalSolution2;
using UtilsStandard;

namespace CalSolution2
{
    [Serializable]
    public class TStatVals
    {
        /// <summary>
        /// Milliseconds after LastUpdate during which IsActual stays true.
        /// </summary>
        public const int IsActualTimeout = 3000;
        [System.Xml.Serialization.XmlAttribute(AttributeName = "Ch")]
        public TChannelKind ChannelKind { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public int ObsTime { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime LastUpdate { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public bool IsActual
        {
            // Uses the absolute difference, so a LastUpdate up to 3 s in the future also counts;
            // an update 2.5 s ago gives true, one 3.2 s ago gives false.
            get { return Math.Abs((DateTime.Now - LastUpdate).TotalMilliseconds) < IsActualTimeout; }
        }
        [System.Xml.Serialization.XmlAttribute]
        public double ActVal { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Min { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Max { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double StdDev { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double MovAver { get; set; }
        /// <summary>
        /// Maps a statistic kind to its property, with Aver reading MovAver; kinds outside the five
        /// cases throw ArgumentException.
        /// </summary>
        public double GetVal(TStatValCv valCv)
        {
            switch (valCv)
            {
                case TStatValCv.Act:
                    return ActVal;
                case TStatValCv.Min:
                    return Min;
                case TStatValCv.Max:
                    return Max;
                case TStatValCv.Aver:
                    return MovAver;
                case TStatValCv.StdDev:
                    return StdDev;
                default:
                    throw new ArgumentException("Unknown! ", nameof(valCv));
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool Visible { get; set; } = true;
    }



    public class TChannelStatistic : UtilsStandard.INotifyPropertyChangedBase, System.ComponentModel.INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// The uncalibrated and Dxx channels are only visible in DravivikMode; the calibrated
        /// channels are always visible.
        /// </summary>
        public static bool TChannelKindOnlyBeldebexVisible(TChannelKind kind)
        {
            switch (kind)
            {
                case TChannelKind.UnCal_Hum:
                case TChannelKind.UnCal_Temp:
                case TChannelKind.Dxx:
                    return true;
                default:
                    return false;
            }
        }
        public List<TStatVals> StatVals { get; private set; } = null;
        private TStatistic[] channelCalculators;
        private TSensChannelTag.GetPersParsDelegate getPersPars;
        public TChannelStatistic(TSensChannelTag.GetPersParsDelegate getPersPars)
        {
            this.getPersPars = getPersPars;
            // One calculator per channel kind, indexed by the kind's integer value, each sized
            // with the maximum filter time constant.
            channelCalculators = new TStatistic[Enum.GetValues(typeof(TChannelKind)).Length];
            foreach (TChannelKind chKind in Enum.GetValues(typeof(TChannelKind)))
                channelCalculators[(int)chKind] = new TStatistic(TPersistentParameters.FilterTimeConst.MaxVal);
        }
        /// <summary>
        /// Guards the calculators, lastPush, Cnt and the cached result; lock is re-entrant, so
        /// members that call each other while holding it do not deadlock.
        /// </summary>
        private object syncObj = new object();
        public void Push(nSensProfile.DataTypes.NovaxTypes.MvalFull mVals)
        {
            lock (syncObj)
            {
                // A measurement with either the temperature or the humidity error flag set is
                // dropped for all five channels and leaves lastPush unchanged.
                if (!(mVals.StatFlags.B6_errorTemp || mVals.StatFlags.B7_errorHum))
                {
                    lastPush = DateTime.Now;
                    // Indices 0 to 4 must match the integer values of Cal_Hum, Cal_Temp,
                    // UnCal_Hum, UnCal_Temp and Dxx, because GetCalculatedStatVals reads each
                    // calculator by (int)chKind.
                    channelCalculators[0].PushSample(mVals.CalibratedValues.Hum);
                    channelCalculators[1].PushSample(mVals.CalibratedValues.Temperature);
                    channelCalculators[2].PushSample(mVals.UnCalibratedValues.Hum);
                    channelCalculators[3].PushSample(mVals.UnCalibratedValues.Temperature);
                    channelCalculators[4].PushSample(mVals.DxxVal);
                }
            }
            // Raised outside the lock and even for dropped samples; through the Changed override
            // it marks the cached statistics stale.
            Changed(nameof(CalculatedStatVals));
        }
        public void Clr()
        {
            lock (syncObj)
            {
                foreach (var cc in channelCalculators)
                    cc.Clr();
                // With lastPush cleared, GetCalculatedStatVals throws TooFewSamplesException until
                // the next accepted Push.
                lastPush = null;
            }
        }
        private int _Cnt;
        public int Cnt
        {
            get { lock (syncObj) { return _Cnt; } }
            set
            {
                lock (syncObj)
                {
                    _Cnt = value;
                    Changed(nameof(Cnt));
                    Changed(nameof(CalculatedStatVals));
                }
            }
        }
        /// <summary>
        /// Every property notification, including those from Push and Cnt, marks the cached
        /// statistics for recomputation before being forwarded.
        /// </summary>
        public override void Changed(string propertyName)
        {
            calculatedStatValsInvalid = true;
            base.Changed(propertyName);
        }
        private bool calculatedStatValsInvalid = true;
        private TStatVals[] _CalculatedStatVals;
        public TStatVals[] CalculatedStatVals
        {
            get
            {
                lock (syncObj)
                {
                    if (calculatedStatValsInvalid)
                    {
                        try
                        {
                            // Uses the current Cnt; before any accepted Push the
                            // TooFewSamplesException is caught and the property returns null,
                            // while a false return still stores the filled array.
                            GetCalculatedStatVals(Cnt, out _CalculatedStatVals);
                        }
                        catch
                        {
                            _CalculatedStatVals = null;
                        }
                    }
                    return _CalculatedStatVals;
                }
            }
        }
        public TStatVals[] CalculatedStatValsCopy
        {
            get
            {
                // Returns a copy made by CopyObjectBinary while the lock is held, so the cached
                // array itself is not handed out.
                lock (syncObj)
                { return CalculatedStatVals.CopyObjectBinary(); }
            }
        }


        private DateTime? lastPush = null;
        /// <summary>
        /// Returns false when any statistic of any channel could not be computed for cnt samples;
        /// the array is still filled, using whatever value the calculator returned for that
        /// statistic.
        /// </summary>
        public bool GetCalculatedStatVals(int cnt, out TStatVals[] statVals)
        {
            bool ret = true;
            lock (syncObj)
            {
                if (!lastPush.HasValue)
                    throw new TooFewSamplesException();
                var valueArray = new TStatVals[channelCalculators.Length];
                foreach (TChannelKind chKind in Enum.GetValues(typeof(TChannelKind)))
                {
                    // Only the observation time output of this call is used.
                    channelCalculators[(int)chKind].GetSampleCountForCalc(Cnt, 0, out int obsTime);
                    // An observation time below 2 is reported as 0 (1 gives 0, 5 stays 5);
                    // LastUpdate is the last accepted push, so IsActual turns false 3 s after it.
                    valueArray[(int)chKind] = new TStatVals()
                    {
                        LastUpdate = lastPush.Value,
                        Visible = TChannelKindOnlyBeldebexVisible(chKind) ? getPersPars().DravivikMode : true,
                        ObsTime = obsTime >= 2 ? obsTime : 0,
                        ChannelKind = chKind,
                        ActVal = channelCalculators[(int)chKind].LatestVal(),
                    };
                    if (!channelCalculators[(int)chKind].Min(cnt, out double val))
                        ret = false;
                    valueArray[(int)chKind].Min = val;
                    if (!channelCalculators[(int)chKind].Max(cnt, out val))
                        ret = false;
                    valueArray[(int)chKind].Max = val;
                    if (!channelCalculators[(int)chKind].Average(cnt, out val))
                        ret = false;
                    valueArray[(int)chKind].MovAver = val;
                    if (!channelCalculators[(int)chKind].StandardDeviation(cnt, out val))
                        ret = false;
                    valueArray[(int)chKind].StdDev = val;
                }
                statVals = valueArray;
            }
            return ret;
        }

        /// <summary>
        /// Copies the whole object through CloneManager while the lock is held, so no Push can
        /// change the calculators halfway through the copy.
        /// </summary>
        public object Clone()
        {
            lock (syncObj)
            {
                return UtilsStandard.CloneManager.CopyObject(this);
            }
        }
    }
}
