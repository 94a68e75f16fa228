/*
 * Records sensor values at a fixed interval on a background thread. A timer releases a semaphore
 * at the log interval, and LogThread wakes on each release, or on the settings' timeout, and logs
 * one round while recording. Recording follows the Recording property of vmLog: a change to true
 * starts a session, and a change to false stops it. SensChannelsToLog is a snapshot of the logged
 * channels, and index i in it matches DataLogSens[i] in LogData. Code that changes either of them
 * takes SyncObj.
 */
namespace CalSolution2
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows;
    using UserControlsLib;
    using UtilsStandard;

    /// <summary>
    /// Time base data logger
    /// </summary>
    public partial class TLogger : INotifyPropertyChangedBase
    {
        #region fields

        /// <summary>
        /// A copy of the settings taken at Start. While it is null, before the first session,
        /// LogThread waits without a timeout.
        /// </summary>
        private TPersLogSettings actSettings;

        private volatile bool recording;

        private Thread logThread;

        private ITVmLog vmLog;

        private Semaphore logThreadSemaphore;

        private Timer semSignalTimer;

        #endregion

        #region ctor

        public TLogger(ITVmLog vmLog)
        {
            this.vmLog = vmLog;
            // Initial count 0 and maximum 10: at most ten unconsumed releases pile up, and the
            // timer callback swallows the SemaphoreFullException of any further one.
            this.logThreadSemaphore = new Semaphore(0, 10);
            // Due time 0 and period -1 give one immediate release and then no more until Start
            // sets a period with Change.
            this.semSignalTimer = new Timer(
                x =>
                {
                    try
                    {
                        this.logThreadSemaphore.Release();
                    }
                    catch (SemaphoreFullException)
                    {
                    }
                },
                null,
                0,
                -1);

            this.logThread = new Thread(this.LogThread);
            this.logThread.IsBackground = true;
            this.logThread.Name = "LogThread";
            this.logThread.Start();

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.vmLog.PropertyChanged += this.VmMainProptertyChanged;
            }));
        }

        private void VmMainProptertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (INotifyPropertyChangedBase.HasChanged(e, "Recording"))
            {
                lock (this.SyncObj)
                {
                    // Comparing the requested state with the actual flag keeps repeated
                    // notifications from restarting a running session or stopping a stopped one.
                    if (this.vmLog.Recording && !this.recording)
                    {
                        try
                        {
                            this.Start();
                        }
                        catch (InvalidLogFolderException x)
                        {
                            this.StartErr?.Invoke(this, new StartErrEventArgs(x));
                            // If the notification raised by this reset arrives here, both flags
                            // are false and neither branch runs.
                            this.vmLog.Recording = false;
                        }
                    }
                    else if (!this.vmLog.Recording && this.recording)
                    {
                        this.Stop();
                    }
                }
            }
        }

        #endregion

        #region handle nLnSCh.TSensChannel.List

        /// <summary>
        /// For logging in UI used SensChannelsToLog 
        /// SensChannelsToLog contains only sensors, which must be logged
        /// Circumvents the problem of unmatching thread synce-things
        /// </summary>
        private volatile nLnSCh.TSensChannel[] _SensChannelsToLog;

        /// <summary>
        /// logger accesses only SensChannelsToLog, for concurrent manipulation
        /// </summary>
        public nLnSCh.TSensChannel[] SensChannelsToLog
        {
            get { return _SensChannelsToLog; }
            set
            {
                // Each change assigns a whole new array or null, so a reader that copied the
                // reference keeps a consistent list.
                _SensChannelsToLog = value;
                this.Changed(nameof(SensChannelsToLog));
            }
        }

        /// <summary>
        /// get the corresponding logdata to sensChannel
        /// </summary>
        /// <param name="sensChannel"></param>
        /// <returns></returns>
        public TDataLogSens GetLogDataFromSensChannel(nLnSCh.TSensChannel sensChannel)
        {
            TDataLogSens ret = null;
            if (sensChannel is object && this.SensChannelsToLog is object)
            {
                // The position in the snapshot is the index into DataLogSens. A channel that is
                // not being logged gives -1, and the method returns null.
                int i = Array.IndexOf(this.SensChannelsToLog, sensChannel);
                if (i >= 0)
                {
                    ret = LogData?.DataLogSens[i];
                }
            }

            return ret;
        }

        /// <summary>
        /// takes all running sensor channels for logging
        /// </summary>
        private void ChannelsToLogSet()
        {
            lock (this.SyncObj)
            {
                // Clearing first removes the previous session's SensInfoUpdated handlers, so a
                // restart does not subscribe a channel twice.
                this.SensChannelsToLogClr();
                var channels = new List<nLnSCh.TSensChannel>();
                foreach (nLnSCh.TSensChannel sc in this.vmLog.IVmMain.SensChannels)
                {
                    // Only channels with Run set are logged. Their order here fixes the
                    // DataLogSens order built in LogCreateLogData.
                    if (sc.Run)
                    {
                        sc.SensInfoUpdated += this.NewSensorDetected;
                        channels.Add(sc);
                    }
                }

                this.SensChannelsToLog = channels.ToArray();
            }
        }

        public void SensChannelsToLogClr()
        {
            lock (this.SyncObj)
            {
                if (this.SensChannelsToLog is object)
                {
                    foreach (var sc in this.SensChannelsToLog)
                    {
                        sc.SensInfoUpdated -= this.NewSensorDetected;
                    }
                }

                this.SensChannelsToLog = null;
            }
        }

        /// <summary>
        /// stops logging of a channel, when another sensor is detected on it
        /// </summary>
        private void NewSensorDetected(object sender, nLnSCh.TSensChannel.SensInfoUpdatedEventArgs e)
        {
            lock (this.SyncObj)
            {
                if (this.SensChannelsToLog is object)
                {
                    int i = Array.FindIndex(this.SensChannelsToLog, x => ReferenceEquals(x, sender));

                    // The first report fills in the sensor. A later report with another serial
                    // number sets LogStop, after which LogAddLogData records only empty points for
                    // this channel.
                    if (this.LogData.DataLogSens[i].SensInfo is null)
                    {
                        this.LogData.DataLogSens[i].SensInfo = e.SensInfo;
                    }
                    else if (this.LogData.DataLogSens[i].SensInfo.SerialNumber != e.SensInfo.SerialNumber)
                    {
                        this.LogData.DataLogSens[i].LogStop = true;
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            new PopupWindow(Application.Current.MainWindow)
                                .ShowMessageDialog(InfoKind.WarningMessage, string.Format(TextResources.TbRecording, e.SensInfo.SerialNumber));
                        }));
                    }
                }
            }
        }

        #endregion

        #region LogData

        private volatile TLogAllSensors _LogData;

        public TLogAllSensors LogData
        {
            get { return _LogData; }
            set
            {
                _LogData = value;
                this.Changed(nameof(LogData));
            }
        }

        #endregion

        #region Thread

        public void LogThread()
        {
            while (true)
            {
                if (this.recording)
                {
                    this.LogAddLogData();
                }

                // After a 10 ms pause the thread waits for the next release or for
                // LogThreadSemaphoreTimeOut. A timeout with no release therefore also logs a round
                // while recording.
                Thread.Sleep(10);
                this.logThreadSemaphore.WaitOne(this.actSettings is object ? this.actSettings.LogThreadSemaphoreTimeOut : -1);
            }
        }

        #endregion

        #region sync

        /// <summary>
        /// Shared lock for the channel snapshot, LogData, and starting and stopping. It is public,
        /// so other code can take the same lock.
        /// </summary>
        public object SyncObj { get; private set; } = new object();

        #endregion
    }
}
