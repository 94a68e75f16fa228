/*
 * Manages one USB-serial sensor link. Opening an FTDI device builds a stream and a Sensor on it,
 * and a background thread advances the sensor's state and publishes measured values while Run is
 * set. A timer wakes that thread through a semaphore every SampleIntervall milliseconds.
 * InvokeHandleThread queues one caller action at a time for the same thread, so it runs between
 * polling steps. Sensor state changes refresh or clear SensInfo, the password status and MeasVals,
 * and most state is guarded by SyncObj and reported through PropertyChanged.
 */
using System;
using System.Threading.Tasks;
using nLnSChNS;
using FTDI_Com_NS;
using System.IO;
using SelreroDevice = AlsaRel.NovaxDevice;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.ComponentModel;
using UtilsStandard;
using nSensProfile;
using nSensProfile.DataTypes.NovaxTypes;

namespace nLnSCh
{
    public class TSensChannel : IDisposableBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared lock for the channel's state. HandleThread holds it during each polling step, so
        /// setters that take it wait until that step ends.
        /// </summary>
        public object SyncObj { get; private set; } = new object();

        public override string ToString()
        {
            lock (SyncObj)
                return UsbItemLast?.Sernum.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Timer period in milliseconds, so the handle thread is woken about once per second unless
        /// a queued action wakes it earlier.
        /// </summary>
        public const int SampleIntervall = 1000;

        private volatile bool _SensorIsOnline;
        public bool SensorIsOnline
        {
            get
            {
                return _SensorIsOnline;
            }
            private set
            {
                lock (SyncObj)
                    if (_SensorIsOnline != value)
                    {
                        _SensorIsOnline = value;
                        Changed(nameof(SensorIsOnline));
                    }
            }
        }
        private volatile MvalFull mvalFull;
        public MvalFull MeasVals
        {
            get
            {
                return mvalFull;
            }
            // Setting null here also drives SensorIsOnline to false, so the online flag always
            // follows whether measured values are present.
            private set
            {
                lock (SyncObj)
                {
                    SensorIsOnline = value != null;
                    mvalFull = value;
                    Changed(nameof(MeasVals));
                }
            }
        }
        private Sensor _Sensor;
        public Sensor Sensor
        {
            get
            {
                lock (SyncObj)
                    return _Sensor;
            }
            // Hooks the new sensor's state changes into SensorStateChanged. Changed is raised
            // after the lock is released.
            private set
            {
                lock (SyncObj)
                {
                    _Sensor = value;
                    if (value != null)
                        value.StateChanged += SensorStateChanged;
                }
                Changed(nameof(Sensor));
            }
        }

        /// <summary>
        /// Runs CheckPsw on the handle thread and blocks a pool thread until it is done. With no
        /// sensor, or a profile that is not an iSensProfile, res keeps NotProtected. An exception
        /// from the check is rethrown into the returned task.
        /// </summary>
        public Task<iSensProfile.TPswStat> PswStatGetAsync()
        {
            iSensProfile.TPswStat res = iSensProfile.TPswStat.NotProtected;
            return Task.Run(() => {
                InvokeHandleThread(sensor => (sensor?.Profile as iSensProfile)?.CheckPsw(Password, out res));
                return res;
            });
        }
        /// <summary>
        /// Invokes the callback once with the new and previous status, then clears it, so a
        /// callback set by a caller fires for the next completed update only.
        /// </summary>
        async void PswStatUpdate()
        {
            iSensProfile.TPswStat oldStat = PswStat;
            PswStat = await PswStatGetAsync();
            if (PswStatUpdateCallback != null)
            {
                PswStatUpdateCallback(PswStat, oldStat);
                PswStatUpdateCallback = null;
            }
        }
        public delegate void PswStatUpdateCallbackDelegate(iSensProfile.TPswStat newStat, iSensProfile.TPswStat oldStat);
        private PswStatUpdateCallbackDelegate _PswStatUpdateCallback;
        public PswStatUpdateCallbackDelegate PswStatUpdateCallback { get => _PswStatUpdateCallback; set => INotifyPropertyChangedBase.SetProperty(ref _PswStatUpdateCallback, value, ()=>Changed(nameof(PswStatUpdateCallback))); }
        private iSensProfile.TPswStat _PswStat;
        public iSensProfile.TPswStat PswStat { get => _PswStat; private set => INotifyPropertyChangedBase.SetProperty(ref _PswStat, value, () => Changed(nameof(PswStat))); }
        private volatile string _Password = string.Empty;
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                // The callback starts an asynchronous re-check, so PswStat may change after this
                // setter has returned.
                INotifyPropertyChangedBase.SetProperty((n, o) => _Password = n, value, _Password, () => { PswStatUpdate(); Changed(nameof(Password)); });
            }
        }
        private volatile TSensInfo sensInfo;
        public TSensInfo SensInfo
        {
            get
            {
                return sensInfo;
            }
            set
            {
                lock (SyncObj)
                {
                    var oldSensInfo = sensInfo;
                    sensInfo = value;
                    Changed(nameof(SensInfo));
                    // SensInfoUpdated fires only for a non-null value that differs from the
                    // previous one. Clearing to null raises PropertyChanged only.
                    if (value != null && value != oldSensInfo)
                        SensInfoUpdated?.Invoke(this, new SensInfoUpdatedEventArgs(value));
                }
            }
        }
        /// <summary>
        /// Name and software version come from the Sensor, the serial number from the profile, and
        /// the kind from DevGuid. A failed serial read or a profile that is not an iSensProfile
        /// leaves SensInfo null.
        /// </summary>
        private void UpdateSensInfo()
        {
            if (Sensor.Profile is iSensProfile sensProf)
            {
                string swVers = Sensor?.SwVers;
                string name = Sensor?.UserFriendlyName;
                if (sensProf.GetSensSnr(out string snr).IsOk)
                    SensInfo = new TSensInfo(name, snr, swVers, iSensProfile.SensorKindFromGuid(Sensor.DevGuid));
                else
                    SensInfo = null;
            }
            else
                SensInfo = null;
        }
        public event EventHandler<SensInfoUpdatedEventArgs> SensInfoUpdated;
        public class SensInfoUpdatedEventArgs : EventArgs
        {
            public SensInfoUpdatedEventArgs(TSensInfo sensInfo)
            {
                SensInfo = sensInfo;
            }
            public TSensInfo SensInfo { get; private set; }
        }

        private void SensorStateChanged(object sender, SelreroDevice.DeviceStateChangedEventArgs e)
        {
            if (e.OldState != e.NewState)
            {
                // Only the exact type DsOnline counts as online. Any other new state clears
                // SensInfo and MeasVals, and through MeasVals also SensorIsOnline.
                if (e.NewState.GetType() == typeof(DsOnline))
                {
                    UpdateSensInfo();
                    PswStatUpdate();
                }
                else
                {
                    SensInfo = null;
                    MeasVals = null;
                }
            }
        }
        public void Open(FTDI_Com.UsbItem usbItem)
        {
            lock (SyncObj)
            {
                // Stops polling and closes a device still open before the stream is replaced, so
                // the handle thread never uses a half-built link and no old handle stays open.
                Run = false;
                Close();
                // Both fields are written directly rather than through the UsbItem setter, which
                // would call Open again.
                _UsbItem = usbItem;
                _UsbItemLast = usbItem;
                try
                {
                    fd = new FTDI_Com();
                    ErrorsFtCom.CheckOk(fd.D2XX_Open(usbItem));
                    // Default profile baud rate, 8 data bits, 2 stop bits, no parity.
                    ErrorsFtCom.CheckOk(fd.D2XX_SetComParams(iSensProfile.BaudrateDef, FTDI_Com.DataBits.FT_BITS_8, FTDI_Com.StopBits.FT_STOP_BITS_2, FTDI_Com.Parity.FT_PARITY_NONE));
                    str = new TNoTimeoutReadStream(fd.BaseStream);
                    Sensor = new Sensor(str);
                }
                catch (Exception ex)
                {
                    // Listeners learn the reason before the partly opened handles are closed. The
                    // exception is still rethrown.
                    OpenError?.Invoke(this, new OpenErrorEventArgs(ex));
                    Close();
                    throw;
                }
            }
            // Raised outside the lock, after the new link is in place or the exception has left.
            Changed(nameof(UsbItem));
        }
        public event EventHandler<OpenErrorEventArgs> OpenError;
        public class OpenErrorEventArgs : EventArgs
        {
            public OpenErrorEventArgs(Exception reason)
            {
                Reason = reason;
            }
            public Exception Reason { get; private set; }
        }
        private Stream str;
        private bool _Run;
        public bool Run
        {
            get
            {
                lock (SyncObj)
                    return _Run;
            }
            set
            {
                lock (SyncObj)
                {
                    // False is always accepted and clears MeasVals. True is accepted only while
                    // open, so Run = true with UsbItem null throws IOException.
                    if (IsOpen || !value)
                    {
                        _Run = value;
                        if (!value && MeasVals != null)
                            MeasVals = null;
                        Changed(nameof(Run));
                    }
                    else
                        throw new IOException("TSensChannel was not opened!");
                }
            }
        }
        private volatile object _Tag;
        public object Tag { get { return _Tag; } set { _Tag = value; Changed(nameof(Tag)); } }

        /// <summary>
        /// Open means UsbItem is non-null. Setting true reopens UsbItemLast, and setting false
        /// closes.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                lock (SyncObj)
                    return UsbItem != null;
            }
            set
            {
                lock (SyncObj)
                    if (value)
                    {
                        UsbItem = UsbItemLast;
                    }
                    else
                        UsbItem = null;
            }
        }
        private FTDI_Com.UsbItem _UsbItem;
        public FTDI_Com.UsbItem UsbItem
        {
            get
            {
                lock (SyncObj)
                    return _UsbItem;
            }
            set
            {
                lock (SyncObj)
                {
                    // An open failure is swallowed here because Open has already raised OpenError,
                    // and the channel is left closed. IsOpen change is raised even when the value
                    // was unchanged.
                    if (value != _UsbItem)
                    {
                        if (value != null)
                            try
                            {
                                UsbItemLast = value;
                                Open(value);
                            }
                            catch
                            {
                                Close();
                            }
                        else
                            Close();
                    }
                }
                Changed(nameof(IsOpen));
            }
        }
        private FTDI_Com.UsbItem _UsbItemLast;
        public FTDI_Com.UsbItem UsbItemLast
        {
            get
            {
                lock (SyncObj)
                    return _UsbItemLast;
            }
            private set
            {
                lock (SyncObj)
                {
                    _UsbItemLast = value;
                    Changed(nameof(UsbItemLast));
                }
            }
        }
        /// <summary>
        /// Run is cleared first so the handle thread skips polling. The nested finally blocks still
        /// close the FTDI handle and clear the fields if disposing the stream throws, and any
        /// exception propagates after that cleanup.
        /// </summary>
        public void Close()
        {
            lock (SyncObj)
            {
                Run = false;
                try
                {
                    str?.Dispose();
                }
                finally
                {
                    str = null;
                    try
                    {
                        fd?.D2XX_Close();
                    }
                    finally
                    {
                        fd = null;
                        _UsbItem = null;
                        Changed(nameof(UsbItem));
                    }
                }
            }
        }
        public TSensChannel()
        {
            htHandle = new Thread(HandleThread);
            // Starts at 0 with a maximum of 10, so at most 10 wakeups can be pending. Extra timer
            // ticks hit SemaphoreFullException, which is ignored. The due time of 0 fires the
            // first tick at once.
            htSemaphore = new Semaphore(0, 10);
            semSignalTimer = new Timer(x => { lock (htSemaphoreLock) try { htSemaphore?.Release(); } catch (SemaphoreFullException) { } }, null, 0, SampleIntervall);
            htHandle.IsBackground = true;
            htHandle.Name = "HandleThread";
            htHandle.Start();
        }
        /// <summary>
        /// Only remembers the item. Setting IsOpen to true later opens it.
        /// </summary>
        public TSensChannel(FTDI_Com.UsbItem usbItem)
            :this()
        {
            _UsbItemLast = usbItem;
        }
        private FTDI_Com fd;
        private Thread htHandle;
        private Semaphore htSemaphore;
        private readonly object htSemaphoreLock = new object();
        private Timer semSignalTimer;

        /// <summary>
        /// Each pass advances the sensor state once while open and running, publishes values when
        /// online, runs any queued action, then sleeps 10 ms and waits for the next semaphore
        /// release.
        /// </summary>
        private void HandleThread()
        {
            while (true)
            {
                lock (SyncObj)
                    if (str != null && Run)
                    {
                        Sensor?.State?.Run();
                        if (Sensor?.State?.GetType() == typeof(DsOnline))
                        {
                            MvalFull mvals = ((DsOnline)Sensor.State).MeasVals;
                            // Values flagged B8_noInit are published as null, so the channel reads
                            // as offline until the sensor has initialised.
                            if (mvals != null && mvals.StatFlags.B8_noInit)
                                MeasVals = null;
                            else
                                MeasVals = ((DsOnline)Sensor.State).MeasVals;
                            // Raised on the handle thread while SyncObj is held, on every online
                            // poll, including when the values are null.
                            MeasValsUpdated?.Invoke(this, new MeasValsUpdatedEventArgs(DateTime.Now, MeasVals));
                        }
                    }
                // Runs even while the channel is closed or stopped, so queued actions always
                // finish. The action gets a null Sensor if none was created. What it throws is
                // handed to the waiting caller.
                if (invokeHandleThreadAction != null)
                {
                    try
                    {
                        invokeHandleThreadAction(Sensor);
                    }
                    catch (Exception ex)
                    {
                        invokeHandleThreadException = ex;
                    }
                    // The slot is cleared before the waiting caller is released, so the next
                    // caller finds it empty.
                    invokeHandleThreadAction = null;
                    invokeHandleThreadAr.Set();
                }

                Thread.Sleep(10);
                htSemaphore.WaitOne();
            }
        }

        public delegate void InvokeHandleThreadDelegate(Sensor sensor);
        private AutoResetEvent invokeHandleThreadAr = new AutoResetEvent(false);
        /// <summary>
        /// Starts signalled and acts as a one-slot gate. Only one caller at a time may place an
        /// action, and invokeHandleThreadAr reports its completion.
        /// </summary>
        private AutoResetEvent invokeHandleThreadActionFree = new AutoResetEvent(true);
        private volatile InvokeHandleThreadDelegate invokeHandleThreadAction;
        private volatile Exception invokeHandleThreadException;
        public void InvokeHandleThread(InvokeHandleThreadDelegate toDo)
        {
            invokeHandleThreadActionFree.WaitOne();
            invokeHandleThreadAction = toDo;
            // Wakes the thread now instead of at the next tick. If the semaphore is full, a wakeup
            // is already pending.
            try { htSemaphore.Release(); } catch (SemaphoreFullException) { }
            invokeHandleThreadAr.WaitOne();
            Exception ex = invokeHandleThreadException;
            invokeHandleThreadException = null;
            invokeHandleThreadActionFree.Set();
            // Rethrows the handle thread's exception on the caller with its original stack trace.
            if (ex != null)
                ExceptionDispatchInfo.Capture(ex).Throw();
        }

        public event EventHandler<MeasValsUpdatedEventArgs> MeasValsUpdated;

        public class MeasValsUpdatedEventArgs : EventArgs
        {
            public MeasValsUpdatedEventArgs(DateTime timeStamp, MvalFull measVals)
            {
                TimeStamp = timeStamp;
                MeasVals = measVals;
            }
            public DateTime TimeStamp { get; private set; }
            public MvalFull MeasVals { get; private set; }
        }
        /// <summary>
        /// Raises PropertyChanged synchronously on the calling thread, often while SyncObj is held.
        /// </summary>
        public void Changed(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public override void DisposeManaged()
        {
            // The timer goes first because its callback releases htSemaphore. A tick already
            // running finishes under htSemaphoreLock, and a later one finds no semaphore.
            semSignalTimer?.Dispose();
            semSignalTimer = null;
            // The thread is stopped before the semaphore it waits on is disposed.
            htHandle?.Abort();
            htHandle = null;
            lock (htSemaphoreLock)
            {
                htSemaphore.Dispose();
                htSemaphore = null;
            }
            // Closes the device after the thread and timer are gone, then disposes Tag if it is
            // IDisposable, so the channel owns its Tag.
            Close();
            (Tag as IDisposable)?.Dispose();
            Tag = null;
        }
        public override void DisposeUnManaged()
        {
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
