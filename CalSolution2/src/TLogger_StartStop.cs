/*
 * Starts and stops a recording session and collects one round of data per tick. Under SyncObj,
 * Start makes sure the log folder exists, snapshots the running channels and a copy of the
 * settings, and sets the timer period. It then raises recording and creates LogData with one
 * TDataLogSens per channel. In each round LogAddLogData queues exactly one TLogPoint per channel
 * to the UI thread, so the point lists of all channels stay aligned by round. Stop only ends the
 * timer signals and clears the flag, and LogData stays for export.
 */
namespace CalSolution2
{
    using System;
    using System.IO;
    using UtilsStandard;
    using System.Windows;
    using UserControlsLib;

    /// <summary>
    /// Time base data logger
    /// Handles only one active session - restart in case of changed settings
    /// </summary>
    public partial class TLogger : INotifyPropertyChangedBase
    {
        #region Beep-Err
        public class StartErrEventArgs : EventArgs
        {
            public StartErrEventArgs(InvalidLogFolderException reason)
            {
                this.Reason = reason;
            }

            public InvalidLogFolderException Reason { get; private set; }
        }

        /// <summary>
        /// Carries the folder that could not be checked or created, with the underlying error as
        /// the inner exception.
        /// </summary>
        public class InvalidLogFolderException : Exception
        {
            public InvalidLogFolderException(string InvalidPath, Exception InnerException)
                : base("Invalid Directory", InnerException)
            {
                this.InvalidPath = InvalidPath;
            }

            public string InvalidPath { get; private set; }
        }

        #endregion
        #region event

        public event EventHandler<StartErrEventArgs> StartErr;

        #endregion

        #region void Start()

        private void Start()
        {
            lock (this.SyncObj)
            {
                this.LogData = null;

                // check and create directory
                var baseDir = this.vmLog.LogSettings.LogFolder;
                try
                {
                    if (!Directory.Exists(baseDir))
                    {
                        Directory.CreateDirectory(baseDir);
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a null or malformed path, becomes
                    // InvalidLogFolderException, which VmMainProptertyChanged turns into StartErr.
                    throw new InvalidLogFolderException(baseDir, e);
                }

                this.ChannelsToLogSet();
                // Because the session works on a copy, edits to the settings during recording take
                // effect only at the next Start.
                this.actSettings = CloneManager.CopyObject(this.vmLog.LogSettings);

                // Set the time interval
                var interval_s = this.actSettings.LogInterval;
                // With a LogInterval of 5, the timer releases the semaphore at once and then every
                // 5000 ms.
                this.semSignalTimer.Change(0, interval_s * 1000);

                this.recording = true;

                // This is still inside the lock and uses a synchronous Invoke, so LogAddLogData,
                // which takes the same lock, cannot run before the entries exist.
                this.LogCreateLogData();
            }
        }

        #region LogCreateLogData

        /// <summary>
        /// create logData and create DataLogSens for every sensor
        /// </summary>
        private void LogCreateLogData()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.LogData = new TLogAllSensors(this.vmLog.IVmMain.PersPars.FilterTime);

                lock (this.SyncObj)
                {
                    foreach (var sc in this.SensChannelsToLog)
                    {
                        var tag = sc.Tag as TSensChannelTag;
                        // Entries are added in SensChannelsToLog order, which is what makes index
                        // i valid in both. The name is null when the tag is not a TSensChannelTag.
                        this.LogData.DataLogSens.Add(new TDataLogSens(sc.SensInfo, tag?.DutChannelView.ActualDutChannelName));
                    }
                }
            }));
        }

        #endregion

        #region LogAddLogData

        private class TAddLpPar
        {
            public TAddLpPar(TLogPoint logPoint, int sensChannelIndex)
            {
                this.LogPoint = logPoint;
                this.SensChannelIndex = sensChannelIndex;
            }

            public TLogPoint LogPoint { get; private set; }

            public int SensChannelIndex { get; private set; }

        }

        private void AddLp(TAddLpPar par)
        {
            // Points are added on the UI thread because LogPoints is likely bound to the UI. They
            // arrive in the order they were queued, in the session that was recording when they
            // were queued.
            var logData = this.LogData;
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                logData.DataLogSens[par.SensChannelIndex]?.LogPoints?.Add(par.LogPoint);
            }));
        }

        private void LogAddLogData()
        {
            var dt = DateTime.Now;

            {
                lock (this.SyncObj)
                {
                    if (this.SensChannelsToLog is object)
                    {
                        int count = this.SensChannelsToLog.Length;
                        for (int i = 0; i < count; i++)
                        {
                            var tag = this.SensChannelsToLog[i].Tag as TSensChannelTag;

                            if (tag is object
                                && tag.Statistic?.CalculatedStatVals is object
                                && this.SensChannelsToLog[i].SensInfo is object
                                && !this.LogData.DataLogSens[i].LogStop)
                            {
                                // log only statistics further by prediction
                                var meas_vals = tag.Statistic.CalculatedStatValsCopy;

                                // due to Clone-Stuff, even when the Channel is not actual, it is not null.
                                bool transmission_ok = meas_vals[0].IsActual;

                                // A channel whose first value is not current gets an empty
                                // TLogPoint, as does every channel that fails the checks above.
                                // This keeps the round's index the same across all channels.
                                this.AddLp(new TAddLpPar((transmission_ok) ? new TLogPoint(meas_vals, dt) : new TLogPoint(), i));
                            }
                            else
                            {
                                this.AddLp(new TAddLpPar(new TLogPoint(), i));
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Stop

        /// <summary>
        /// Period -1 stops the periodic releases, though the due time of 0 gives one more immediate
        /// release. LogData is kept for export.
        /// </summary>
        private void Stop()
        {
            lock (this.SyncObj)
            {
                // Turn off the time interval
                semSignalTimer.Change(0, -1);

                recording = false;
            }
        }

        #endregion

        #endregion
    }
}
