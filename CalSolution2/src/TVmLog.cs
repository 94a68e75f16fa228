using UtilsStandard;

namespace CalSolution2
{
    /// <summary>
    /// View model of the recording: on/off, the log settings of the persistent parameters, and
    /// the logger, whose LogData changes are passed on.
    /// </summary>
    public class TVmLog : INotifyPropertyChangedBase, ITVmLog
    {
        bool _Recording;
        ITVmMain _IVmMain;

        /// <summary>
        /// The default of UcDataLog.VmLog until the window binds the main view model's.
        /// </summary>
        public TVmLog() : this(null)
        {
        }

        public TVmLog(ITVmMain vm)
        {
            _IVmMain = vm;
            Logger = new TLogger(this);
            Logger.PropertyChanged += (se, ea) =>
            {
                if (HasChanged(ea, nameof(TLogger.LogData)))
                    Changed(nameof(TLogger.LogData));
            };
        }

        public ITVmMain IVmMain
        {
            get { return _IVmMain; }
            set { _IVmMain = value; Changed(nameof(IVmMain)); }
        }

        public bool Recording
        {
            get { return _Recording; }
            set { _Recording = value; Changed(nameof(Recording)); }
        }

        /// <summary>The very object of the persistent parameters.</summary>
        public TPersLogSettings LogSettings => IVmMain?.PersPars.LogSettings;

        public TLogger Logger { get; private set; }
    }
}
