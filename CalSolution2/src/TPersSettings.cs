using System;
using System.IO;
using UtilsStandard;

namespace CalSolution2
{
    /// <summary>
    /// Settings of the recording, kept in the persistent parameters (XML).
    /// </summary>
    public class TPersLogSettings : INotifyPropertyChangedBase
    {
        string _LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CalSolution2");
        int _LogInterval = 10;
        bool _AutoSaveEnabled = true;
        int _AutoSaveInterval = 600;
        int _LogThreadSemaphoreTimeOut = System.Threading.Timeout.Infinite;

        public string LogFolder
        {
            get { return _LogFolder; }
            set { _LogFolder = value; Changed(nameof(LogFolder)); }
        }

        /// <summary>Seconds between two log points.</summary>
        public int LogInterval
        {
            get { return _LogInterval; }
            set { _LogInterval = value; Changed(nameof(LogInterval)); }
        }

        public bool AutoSaveEnabled
        {
            get { return _AutoSaveEnabled; }
            set { _AutoSaveEnabled = value; Changed(nameof(AutoSaveEnabled)); }
        }

        /// <summary>Seconds between two automatic stores while recording.</summary>
        public int AutoSaveInterval
        {
            get { return _AutoSaveInterval; }
            set { _AutoSaveInterval = value; Changed(nameof(AutoSaveInterval)); }
        }

        /// <summary>
        /// Milliseconds the log thread waits for the next interval before it logs anyway; infinite:
        /// points come only with the interval.
        /// </summary>
        public int LogThreadSemaphoreTimeOut
        {
            get { return _LogThreadSemaphoreTimeOut; }
            set { _LogThreadSemaphoreTimeOut = value; Changed(nameof(LogThreadSemaphoreTimeOut)); }
        }
    }

    /// <summary>
    /// Settings of the calibration and of the certificates, kept in the persistent parameters (XML).
    /// </summary>
    public class TPersCalSettings : INotifyPropertyChangedBase
    {
        bool _UseMoveAverage = true;
        int _MovingTime = 60;
        bool _UseDxx;
        string _CertTemplate = string.Empty;
        bool _SkipCertErrors;

        /// <summary>The as-found value of a point is the moving average, else the actual value.</summary>
        public bool UseMoveAverage
        {
            get { return _UseMoveAverage; }
            set { _UseMoveAverage = value; Changed(nameof(UseMoveAverage)); }
        }

        /// <summary>Seconds the moving average must have observed before a point is taken.</summary>
        public int MovingTime
        {
            get { return _MovingTime; }
            set { _MovingTime = value; Changed(nameof(MovingTime)); }
        }

        /// <summary>The calibration table shows the Dxx value of each point.</summary>
        public bool UseDxx
        {
            get { return _UseDxx; }
            set { _UseDxx = value; Changed(nameof(UseDxx)); }
        }

        /// <summary>Word template of the calibration certificate.</summary>
        public string CertTemplate
        {
            get { return _CertTemplate; }
            set { _CertTemplate = value; Changed(nameof(CertTemplate)); }
        }

        /// <summary>A sensor whose certificate fails is skipped without a message.</summary>
        public bool SkipCertErrors
        {
            get { return _SkipCertErrors; }
            set { _SkipCertErrors = value; Changed(nameof(SkipCertErrors)); }
        }
    }
}
