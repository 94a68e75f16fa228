/*
 * Holds the application's persisted preferences as a bindable object: setters raise change
 * notifications, either directly or through SetProperty. The log settings object's own change
 * events are re-raised on this object. FilterTime is clamped to its allowed range when read.
 * Per-channel settings live in an array looked up by key and extended on demand.
 */
using nLnSChNS;
using System;
using System.Linq;
using System.Xml.Serialization;
using UtilsStandard;
using WPF_Helper;

namespace CalSolution2
{
	public class TPersistentParameters : UtilsStandard.INotifyPropertyChangedBase
    {
        /// <summary>
        /// Only FilterTime's getter applies this range; the stored field may hold any value.
        /// </summary>
        public static readonly UtilsStandard.RangeLimDefault<int> FilterTimeConst = new UtilsStandard.RangeLimDefault<int>(60, 1800, 5);
        public const double SplitterPosDefault = 332;
        private double _SplitterPosMaximized = SplitterPosDefault;
        bool _DravivikMode;
		bool _DravivikModeVisibleInPrefs;
		TUcDutChannelSettings[] _UcDutChannelSettings;
        private double _SplitterPosNormal = SplitterPosDefault;
        WPF_Helper.TWindowPrefs _WindowPrefs;
        int _FilterTime = FilterTimeConst.DefaultVal;
		bool _ShowStatistics = true;
		TPersCalSettings _CalSettings;
		TPersLogSettings _LogSettings;

		/// <summary>
		/// Returns the entry with the given key, skipping null slots. When none exists, a new entry
		/// is appended by copying into a longer array. The result is assigned back through the
		/// property so listeners are notified. The returned object is the stored one, so callers
		/// edit it in place.
		/// </summary>
		public TUcDutChannelSettings UcDutChannelSettingsGetSettingRef(string key)
		{
			TUcDutChannelSettings statistics = UcDutChannelSettings.FirstOrDefault(x => x?.Key == key);
			if (statistics == null)
			{
				statistics = new TUcDutChannelSettings() { Key = key };
				var tStats = UcDutChannelSettings;
				Array.Resize(ref tStats, tStats.Length + 1);
				tStats[tStats.Length - 1] = statistics;
				UcDutChannelSettings = tStats;
			}
			return statistics;
		}

		/// <summary>
		/// LogSettings goes through its property so the change forwarding is attached from the
		/// start; CalSettings is set on the field, raising no event.
		/// </summary>
		public TPersistentParameters()
		{
			LogSettings = new TPersLogSettings();
			_CalSettings = new TPersCalSettings();
			UcDutChannelSettings = new TUcDutChannelSettings[0];
			OptionCodes = new TOptionCodes[1];
		}


		public bool DravivikMode
		{
			get { return _DravivikMode; }
			set { _DravivikMode = value; Changed(nameof(DravivikMode)); }
		}
		public bool DravivikModeVisibleInPrefs
		{
			get { return _DravivikModeVisibleInPrefs; }
			set { SetProperty(ref _DravivikModeVisibleInPrefs, value, () => Changed(nameof(DravivikModeVisibleInPrefs))); }
		}
		public TUcDutChannelSettings[] UcDutChannelSettings
		{
			get { return _UcDutChannelSettings; }
			set { _UcDutChannelSettings = value; Changed(nameof(UcDutChannelSettings)); }
		}
		public double SplitterPosMaximized
		{
			get { return _SplitterPosMaximized; }
			set { _SplitterPosMaximized = value; Changed(nameof(SplitterPosMaximized)); }
		}
		public WPF_Helper.TWindowPrefs WindowPrefs
		{
			get { return _WindowPrefs; }
			// Unlike the other setters, this one raises no change notification.
			set { _WindowPrefs = value; }
		}
		public double SplitterPosNormal
		{
			get { return _SplitterPosNormal; }
			set { _SplitterPosNormal = value; Changed(nameof(SplitterPosNormal)); }
		}
		public int FilterTime
		{
			// Reads return the value limited by FilterTimeConst, while the setter stores whatever
			// it is given.
			get { return FilterTimeConst.LimitedVal(_FilterTime); }
            set { _FilterTime = value; Changed(nameof(FilterTime)); }
		}
		public bool ShowStatistics
		{
			get { return _ShowStatistics; }
			set { _ShowStatistics = value; Changed(nameof(ShowStatistics)); }
		}
		/// <summary>
		/// Its changes (AutoSaveEnabled, AutoSaveInterval, ...) are passed on under their own names.
		/// </summary>
		public TPersLogSettings LogSettings
		{
			get { return _LogSettings; }
			set
			{
				// The handler is detached from the replaced object so its later changes are no
				// longer forwarded.
				if (_LogSettings != null) _LogSettings.PropertyChanged -= LogSettings_PropertyChanged;
				_LogSettings = value;
				if (_LogSettings != null) _LogSettings.PropertyChanged += LogSettings_PropertyChanged;
				Changed(nameof(LogSettings));
			}
		}
		private void LogSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			Changed(e.PropertyName);
		}
		public TPersCalSettings CalSettings
		{
			get { return _CalSettings; }
			set { SetProperty(ref _CalSettings, value, () => Changed(nameof(CalSettings))); }
		}

        TOptionCodes[] _TOptionCodes;
        public TOptionCodes[] OptionCodes
		{
			get { return _TOptionCodes; }
			set {
                SetProperty(ref _TOptionCodes, value, () => Changed(nameof(OptionCodes)));
            }
		}
        public bool OptionCodesIsSet(TOptionCodes optionCode)
        {
            // True when at least one element equals the given code.
            return OptionCodes.Count(x => x == optionCode) > 0;
        }

    }
}
