/*
 * Drives a device bootloader over a serial port or USB adapter to write an image into a range of
 * flash pages or to read pages back, running each job on a BackgroundWorker. A public ProgramAsync
 * or ReadAsync call sets the mode, marks ErrStat busy and hands the worker a cloned parameter set.
 * The worker then opens the connection, activates the bootloader (retrying and asking the UI for a
 * hardware reset), erases the range when writing, transfers the pages, resets the device and
 * reports through the finished events. Target, UsbAdapter, ComPort and ErrStat share one lock, and
 * their setters refuse changes while ErrStat is busy. Each step runs only while the previous
 * result is ok, and a cancel request turns the current result into ABORT at fixed checkpoints.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using _005545.XX_MetaBlDll;
using iSensPrg_;
using AlsaRel;
using UtilsStandard;
using Utils = UtilsStandard;

namespace iSensPrg_
{
    /// <summary>
    /// Picks the activation id, the page size, whether ResetIvCmdAsync runs, whether the master
    /// capability check runs and which sensor kind a LabMasterAwNeo connection is given.
    /// </summary>
    public enum T_Target
    {
        P_iSens,
        P_UmbAdapter,
        P_HygroDat200,
        P_ModbusAdapter,
        P_awiSens,
        P_IRSens,
        P_LabMaster_II_Kammer,
        P_nLinkAnalog,
        P_nSens_PT,
        P_Cylatec_VI
    }

    /// <summary>
    /// Set by ProgramAsync or ReadAsync before a run; the worker reads it to decide whether to
    /// erase and whether pages are sent or fetched.
    /// </summary>
    public enum T_Mode
    {
        WriteToDevice,
        ReadFromDevice
    }

    public class iSensPrg : IDisposable
    {
        /// <summary>
        /// Highest master capability this programmer accepts. ActivateSequenceAsync fails a run
        /// whose device reports a higher required capability, so with 0 any positive requirement
        /// fails.
        /// </summary>
        public const int Capability = 0;
        private const string ErrStNotChangeableDp = "Not changeable until programming is completed!";
        public const int BaudRateDef = 38400;
        public const int ComPortDef = 1;

        /// <summary>
        /// Holds the settings that both the calling thread and the worker touch, so one lock on
        /// this instance guards them together with the error status; ComPort starts at 1.
        /// </summary>
        private class LockedParams
        {
            public Wrp.UsbItem UsbAdapter;
            public T_Target Target;
            public ErrorsPrg _ErrStat = new ErrorsPrg();
            public int ComPort = ComPortDef;
        }

        /// <summary>
        /// Snapshot handed to the worker; being Serializable lets Clone deep-copy it with
        /// CopyObjectBinary, so a later change to the caller's array cannot reach a running job.
        /// </summary>
        [Serializable]
        public class DoProgramAsyncParameters : ICloneable
        {
            public byte[] dataBuff;
            public int startPage;
            public int endPage;
            /// <summary>
            /// Left out of the binary copy, so Clone puts the same reference back by hand.
            /// </summary>
            [NonSerialized] public Object completedArg;

            public Object Clone()
            {
                var ret = CloneManager.CopyObjectBinary(this);
                ret.completedArg = completedArg;
                return ret;
            }
        }

        /// <summary>
        /// Id string that ActivateCmdAsync sends to the bootloader; a Target without a case throws
        /// ArgumentException during activation.
        /// </summary>
        private string DeviceId
        {
            get
            {
                switch (this.Target)
                {
                    case T_Target.P_iSens:
                        return "P-iSens-Bl";
                    case T_Target.P_awiSens:
                        return "P-awiSens-Bl";
                    case T_Target.P_UmbAdapter:
                        return "P-UmbAdapt-Bl";
                    case T_Target.P_HygroDat200:
                        return "P-Hyg200-Bl";
                    case T_Target.P_ModbusAdapter:
                        return "P-ModbusAdapt-Bl";
                    case T_Target.P_IRSens:
                        return "P-IRSens-Bl";
                    case T_Target.P_LabMaster_II_Kammer:
                        return "P-LM-II-KP-Bl";
                    case T_Target.P_nSens_PT:
                        return "P-nSens-PTBl";
                    case T_Target.P_nLinkAnalog:
                        return "P-nLinkAnlg-Bl";
                    case T_Target.P_Cylatec_VI:
                        return "P-Cylatec-VI-BL";
                    default:
                        throw new ArgumentException("Unknown!", "Target");
                }
            }
        }

        /// <summary>
        /// Only P_nSens_PT asks the device for its required master capability after activation.
        /// </summary>
        private Boolean CapabilityCheckRequired()
        {
            Boolean required = false;
            switch (this.Target)
            {
                case T_Target.P_nSens_PT:
                    required = true;
                    break;
            }

            return required;
        }

        /// <summary>
        /// Bytes per flash page. It sets the chunk size when writing, the expected length when
        /// reading and the limit that ProgramPageCmdAsync enforces.
        /// </summary>
        private int PageSize
        {
            get
            {
                switch (Target)
                {
                    case T_Target.P_HygroDat200:
                        return 512;
                    case T_Target.P_LabMaster_II_Kammer:
                        return 512;
                    default:
                        return 256;
                }
            }
        }

        private LockedParams lParams;
        /// <summary>
        /// Captured from the constructing thread; ActivateSequenceAsync raises the hardware reset
        /// events through it, so build the object on the UI thread.
        /// </summary>
        private System.Windows.Threading.Dispatcher MainDispatcher;
        /// <summary>
        /// Replaced with a fresh worker for every run; the one made here only gives Cancel and
        /// CheckCancPending something to query before the first run.
        /// </summary>
        private BackgroundWorker bgPrg;

        /// <summary>
        /// Defaults are a 2000 reset delay, target P_iSens, mode WriteToDevice and progress 0; the
        /// progress call runs before any handler can subscribe, so it only sets the field.
        /// </summary>
        public iSensPrg()
        {
            RequestHwResetDelayedTime = 2000;
            lParams = new LockedParams();
            Target = T_Target.P_iSens;
            MainDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            bgPrg = new BackgroundWorker();
            OnProgressInPerCentChanged(0);
        }

        public iSensPrg(int ComPort)
            : this()
        {
            this.ComPort = ComPort;
        }

        /// <summary>
        /// The UsbAdapter setter stores a binary copy of the adapter.
        /// </summary>
        public iSensPrg(Wrp.UsbItem UsbAdapter)
            : this()
        {
            this.UsbAdapter = UsbAdapter;
        }

        #region IDisposable Members

        /// <summary>
        /// Visited by Dispose()
        /// </summary>
        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing only requests cancellation of a running job and does not wait for the worker;
        /// the finalizer path skips even that.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.Cancel();
                }

                this.disposed = true;
            }
        }

        ~iSensPrg()
        {
            Dispose(false);
        }

        #endregion IDisposable Members

        /// <summary>
        /// When cancellation is pending, it replaces whatever status the caller holds, including an
        /// earlier error, with ABORT, so the run ends reporting an abort.
        /// </summary>
        private void CheckCancPending(ref ErrorsPrg ErrorsPrg)
        {
            if (bgPrg.CancellationPending)
            {
                ErrorsPrg = new ErrorsPrg(ErrorsPrg.ErrPrg.ABORT)
                ;
            }
        }

        /// <summary>
        /// True from the moment ReadWriteAsync stores BUSY until the worker stores its final
        /// status.
        /// </summary>
        public Boolean IsBusy
        {
            get { return this.ErrStat.IsBusy; }
        }

        /// <summary>
        /// Raised on whichever thread changes ErrStat; at the end of a run this is the worker
        /// thread.
        /// </summary>
        public event EventHandler<IsBusyChangedEventArgs> IsBusyChangedAsync;

        public class IsBusyChangedEventArgs : EventArgs
        {
            public bool Busy { get; private set; }

            public IsBusyChangedEventArgs(bool Busy)
            {
                this.Busy = Busy;
            }
        }

        /// <summary>
        /// Shared start for both modes, with Mode already set. It builds a fresh worker, copies the
        /// input into a byte array, marks ErrStat busy and starts the worker on a clone of the
        /// parameters.
        /// </summary>
        private void ReadWriteAsync(Stream inputStream, int startPage, int endPage, object completedArg)
        {
            if (IsBusy)
                throw new Exception("Programmming is always running!");

            // Resetting to 0 raises the progress event if the previous run left another value.
            ProgressInPerCent = 0;

            bgPrg = new BackgroundWorker();
            bgPrg.DoWork += new DoWorkEventHandler(DoProgramAsyncEventHandler);
            bgPrg.WorkerReportsProgress = true;
            bgPrg.WorkerSupportsCancellation = true;
            // Runs after the worker has returned, so PrgFinishedAsync has already been raised and
            // PrgFinished always comes second.
            bgPrg.RunWorkerCompleted += (se, ea) =>
                {
                    // An exception in the worker ends the run with IntErr_Exception instead of leaving it busy.
                    var result = ea.Error == null ? (DoProgramAsyncEventHandlerResult)ea.Result : new DoProgramAsyncEventHandlerResult(new ErrorsPrg(ErrorsPrg.ErrPrg.IntErr_Exception), null);
                    if (ea.Error != null)
                        ErrStat = result.err;
                    // In read mode result.buff is the worker's buffer even on failure, then empty
                    // or null; in write mode it is null.
                    if (PrgFinished != null)
                    {
                        PrgFinished(this, new PrgCompletedEventArgs(Mode,
                            result.err, result.buff, completedArg));
                    }
                };

            var buffer = new DoProgramAsyncParameters();
            buffer.completedArg = completedArg;
            if (Mode == T_Mode.WriteToDevice)
            {
                // The image is the rest of the stream from its position, however many reads it takes.
                var dataBuff = new MemoryStream();
                inputStream.CopyTo(dataBuff);
                buffer.dataBuff = dataBuff.ToArray();
            }
            else
            {
                // Reading needs no input; the worker allocates the read buffer itself.
                buffer.dataBuff = new byte[0];
            }
            buffer.startPage = startPage;
            buffer.endPage = endPage;
            // Busy is set only after the input has been copied, so a stream that throws leaves the
            // object idle.
            ErrStat = new ErrorsPrg(ErrorsPrg.ErrPrg.BUSY)
            ;
            // The worker gets its own copy of the data; completedArg keeps its reference.
            bgPrg.RunWorkerAsync(buffer.Clone());
        }

        /// <summary>
        /// The stream is read from its current position to its end before this returns, so the
        /// caller may dispose it right afterwards.
        /// </summary>
        public void ProgramAsync(Stream inputStream, int startPage, int endPage, object completedArg)
        {
            Mode = T_Mode.WriteToDevice;
            ReadWriteAsync(inputStream, startPage, endPage, completedArg);
        }

        /// <summary>
        /// A successful read delivers its pages in ReadDataBuff of both finished events.
        /// </summary>
        public void ReadAsync(int startPage, int endPage, object completedArg)
        {
            Mode = T_Mode.ReadFromDevice;
            ReadWriteAsync(null, startPage, endPage, completedArg);
        }

        /// <summary>
        /// Raised synchronously by the file overload of ProgramAsync with the file's header, or
        /// null for a file without one; setting Cancel stops the run before anything is sent.
        /// </summary>
        public event EventHandler<BevoreProgramEventArgs> BevoreProgram;

        public class BevoreProgramEventArgs : EventArgs
        {
            public BevoreProgramEventArgs(TMeta MetaData, bool Cancel)
            {
                this.MetaData = MetaData;
                this.Cancel = Cancel;
            }

            public TMeta MetaData { get; private set; }

            public bool Cancel { get; set; }
        }

        /// <summary>
        /// Returns false when a BevoreProgram handler cancelled and true when the job was started.
        /// </summary>
        public bool ProgramAsync(string file, int startPage, int endPage, object completedArg = null)
        {
            var cancel = false;
            TMeta MetaData = null;

            using (var MemoryStream = new MemoryStream())
            {
                var ms = new MetaStream();

                using (var FileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    // Copying starts wherever ReadHeader left the stream; when it throws, the file
                    // is rewound and copied whole with MetaData null.
                    try { ms.ReadHeader(FileStream); MetaData = ms.Header; }
                    catch { FileStream.Seek(0, SeekOrigin.Begin); MetaData = null; }

                    FileStream.CopyTo(MemoryStream);
                    MemoryStream.Seek(0, SeekOrigin.Begin);
                }

                if (BevoreProgram != null)
                {
                    var bpea = new BevoreProgramEventArgs(MetaData, cancel);
                    BevoreProgram(this, bpea);
                    cancel = bpea.Cancel;
                }

                if (!cancel)
                {
                    // The MemoryStream may be disposed when the using block ends because
                    // ReadWriteAsync has already copied it into an array.
                    this.ProgramAsync(MemoryStream, startPage, endPage, completedArg);
                }
            }
            return !cancel;
        }

        /// <summary>
        /// Erases the whole range in one command, with a timeout growing by 10 per page: pages 0 to
        /// 15 give 160.
        /// </summary>
        private ErrorsPrg EraseFlashCmdAsync(int startPage, int endPage, Wrp ndllAsync)
        {
            ErrorsPrg err;
            err = new ErrorsPrg(ndllAsync.SetTimeouts((endPage - startPage + 1) * 10));
            if (err.IsOk)
            {
                // The payload is four bytes: start page, then end page, each in the UInt16 byte
                // form Numeric produces, at offsets 0 and 2.
                var buff = new Numeric<UInt16>();
                var tBuff = new Byte[2 * buff.ByteBuffSize];
                buff.Value = (UInt16)startPage;
                buff.ToByteBuff().CopyTo(tBuff, 0);
                buff.Value = (UInt16)endPage;
                buff.ToByteBuff().CopyTo(tBuff, 2);

                // Command word 0xe000 with sub code 0x03; the same word carries activation with 0
                // and reset with 0x01.
                err = new ErrorsPrg(
                    ndllAsync.SendCommand(0xe000, 0x03, tBuff, out _, 0));
            }

            return err;
        }

        /// <summary>
        /// Writes one page. Data shorter than PageSize is padded with 0xff up to a full page;
        /// longer data is rejected with IntErr_WRONG_PARAMETER before anything is sent.
        /// </summary>
        private ErrorsPrg ProgramPageCmdAsync(int page, Byte[] data, Wrp ndllAsync)
        {
            var err = new ErrorsPrg();

            if (data.Length > PageSize)
            {
                err = new ErrorsPrg(ErrorsPrg.ErrPrg.IntErr_WRONG_PARAMETER);
            }

            if (err.IsOk)
            {
                Byte[] dBuff = new Byte[PageSize];
                for (int i = 0; i < dBuff.Length; i++)
                {
                    dBuff[i] = 0xff;
                }
                data.CopyTo(dBuff, 0);

                // The command word carries the high part of the page number and the sub code its
                // low byte: page 0x2C sends 0xe001 with 0x2C, page 300 (0x12C) sends 0xe002 with
                // 0x2C.
                err = new ErrorsPrg(
                    ndllAsync.SendCommand((UInt16)(page > 0xff ? 0xe002 : 0xe001), (byte)(page & 0xff),
                        dBuff, out _, 0));
            }

            return err;
        }

        /// <summary>
        /// Requests PageSize bytes using the same page addressing as ProgramPageCmdAsync; on error
        /// data becomes an empty array rather than null.
        /// </summary>
        private ErrorsPrg ReadPageCmdAsync(int page, out Byte[] data, Wrp ndllAsync)
        {
            byte[] dBuff;
            var err = new ErrorsPrg(
                ndllAsync.SendRequest((UInt16)(page > 0xff ? 0xe002 : 0xe001), (byte)(page & 0xff),
                    null, out dBuff, PageSize));
            if (!err.IsOk)
                dBuff = new byte[0];
            data = dBuff;
            return err;
        }

        /// <summary>
        /// Sent once before the first page, only for targets for which Encrypted returns true.
        /// </summary>
        private ErrorsPrg ResetIvCmdAsync(Wrp ndllAsync)
        {
            var err = new ErrorsPrg();

            lock (ndllAsync)
            {
                err = new ErrorsPrg(
                    ndllAsync.SendCommand(0xe003, 0x00, null, out _, 0));
            }

            return err;
        }

        /// <summary>
        /// Sent at the end of every run without a LabMasterAwNeo connection, whether the run
        /// succeeded or not.
        /// </summary>
        private ErrorsPrg SendResetCmdAsync(Wrp ndllAsync)
        {
            return new ErrorsPrg(
                ndllAsync.SendCommand(0xe000, 0x01, null, out _, 0));
        }

        /// <summary>
        /// Decides whether ReadWritePagesAsync sends ResetIvCmdAsync before the pages.
        /// </summary>
        public static Boolean Encrypted(T_Target target)
        {
            // Every target counts as encrypted except nSens_PT and Cylatec_VI.
            Boolean encrypted = true;

            switch (target)
            {
                case (T_Target.P_nSens_PT):
                    encrypted = false;
                    break;
                case (T_Target.P_Cylatec_VI):
                    encrypted = false;
                    break;
            }

            return encrypted;
        }

        /// <summary>
        /// In write mode the page count follows from the data length; in read mode it follows from
        /// endPage, and data is replaced by a new buffer of cntPage times PageSize bytes.
        /// </summary>
        private ErrorsPrg ReadWritePagesAsync(int startPage, int endPage, ref byte[] data, T_Mode mode, Wrp ndllAsync)
        {
            var err = new ErrorsPrg();
            var raBuff = 0;
            // Example: 600 bytes from startPage 4 with 256-byte pages give 599 / 256 = 2, so
            // lastPage is 6 and cntPage 3. An empty array gives -1 / 256 = 0, so one page of only
            // 0xff is written.
            var lastPage = mode == T_Mode.WriteToDevice ?
                (data.Length - 1) / PageSize + startPage : endPage;
            var cntPage = lastPage - startPage + 1;

            if (mode == T_Mode.ReadFromDevice)
            {
                data = new byte[cntPage * PageSize];
            }
            // An image that would spill past endPage fails before any page is written; in read
            // mode lastPage equals endPage, so this cannot trip.
            if (lastPage > endPage)
            {
                err = new ErrorsPrg(ErrorsPrg.ErrPrg.IntErr_LastPageViolation)
                ;
            }

            CheckCancPending(ref err);
            if (err.IsOk && Encrypted(Target))
            {
                err = ResetIvCmdAsync(ndllAsync);
            }

            // Once err is not ok, write mode leaves the loop at once, while read mode keeps
            // looping but skips every request.
            for (var page = startPage; page <= lastPage; page++)
            {
                CheckCancPending(ref err);
                if (mode == T_Mode.WriteToDevice)
                {
                    if (!err.IsOk)
                    {
                        break;
                    }
                    else
                    {
                        // Chunks follow raBuff, which advances by PageSize per page; in the
                        // 600-byte example they are 256, 256 and 88 bytes.
                        int dataLen = data.Length - raBuff;

                        Byte[] dBuff = new Byte[dataLen > PageSize ? PageSize : dataLen];
                        System.Array.Copy(data, raBuff, dBuff, 0, dBuff.Length);
                        err = ProgramPageCmdAsync(page, dBuff, ndllAsync);
                        // Progress is reported before a page counts as done: 0, 33, 66 for three
                        // pages; the worker sets 100 after success.
                        ProgressInPerCent = (page - startPage) * 100 / cntPage;
                        raBuff += PageSize;
                    }
                }
                else
                {
                    if (err.IsOk)
                    {
                        byte[] dBuff;
                        err = ReadPageCmdAsync(page, out dBuff, ndllAsync);
                        ProgressInPerCent = (page - startPage) * 100 / cntPage;
                        if (err.IsOk)
                        {
                            // Each page lands at raBuff, so the buffer must hold cntPage full
                            // pages.
                            dBuff.CopyTo(data, raBuff);
                            raBuff += PageSize;
                        }
                        else
                        {
                            // A failed read discards everything read so far, so callers get an
                            // empty array instead of a partial image.
                            data = new byte[0];
                        }
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Sends the target's DeviceId as a fixed-length string one byte longer than the id, after
        /// setting the timeout to 10.
        /// </summary>
        private ErrorsPrg ActivateCmdAsync(Wrp ndllAsync)
        {
            var err = new ErrorsPrg();
            if (err.IsOk)
            {
                var buff = new STRf(DeviceId.Length + 1);
                buff.Value = DeviceId;
                ndllAsync.SetTimeouts(10);

                err = new ErrorsPrg(
                    ndllAsync.SendCommand(0xe000, 0, buff.ToByteBuff(), out _, 0));
            }

            return err;
        }

        /// <summary>
        /// Raised synchronously on the worker once per run, with the open connection, before the
        /// first activation attempt; not raised for a LabMasterAwNeo.
        /// </summary>
        public event EventHandler<RequestHwResetEventAsyncEventArgs> RequestHwResetEventAsync;
        /// <summary>
        /// Raised on the worker just before a LabMasterAwNeo connection is switched to the sensor
        /// with ConnectDevice.
        /// </summary>
        public event EventHandler BevoreSwitchToSensor;

        public class RequestHwResetEventAsyncEventArgs : EventArgs
        {
            public Wrp NdllAsync { get; private set; }

            public RequestHwResetEventAsyncEventArgs(Wrp NdllAsync)
            {
                this.NdllAsync = NdllAsync;
            }
        }

        /// <summary>
        /// Brings the device into its bootloader, either by repeated activation commands on a
        /// direct connection or by one ConnectDevice call on a LabMasterAwNeo, then optionally
        /// checks capability and announces the connection.
        /// </summary>
        private ErrorsPrg ActivateSequenceAsync(Wrp ndllAsync)
        {
            bool IsLabMasterAwNeo = KomProf.TLabMasterAwNeo.IsLabMasterAwNeo(ndllAsync.WinUsbPar);
            var ActDelayedTimer = new Utils.Timers.TimerHighRes();

            var err = new ErrorsPrg();
            if (!IsLabMasterAwNeo)
            {
                if (RequestHwResetEventAsync != null)
                {
                    RequestHwResetEventAsync(this, new RequestHwResetEventAsyncEventArgs(ndllAsync));
                }

                int aCount = 0;
                do
                {
                    err = ActivateCmdAsync(ndllAsync);
                    CheckCancPending(ref err);

                    // Only after the first failed attempt is RequestHwResetEvent posted to the UI
                    // thread with BeginInvoke, so the worker keeps retrying without waiting for
                    // the handler.
                    if (!err.IsAbort && aCount == 0 && !err.IsOk && RequestHwResetEvent != null)
                    {
                        MainDispatcher.BeginInvoke(new Action(() =>
                        {
                            if (RequestHwResetEvent != null)
                            {
                                RequestHwResetEvent(this, EventArgs.Empty);
                            }
                        }), null);
                    }

                    // Once the timer started on entry passes RequestHwResetDelayedTime,
                    // RequestHwResetDelayed is raised through a blocking Invoke; nulling the timer
                    // keeps it from firing again.
                    if (ActDelayedTimer != null && ActDelayedTimer.StpWatchSplit() > RequestHwResetDelayedTime)
                    {
                        ActDelayedTimer = null;
                        if (!err.IsAbort && RequestHwResetDelayed != null)
                        {
                            MainDispatcher.Invoke(new Action(() =>
                            {
                                if (RequestHwResetDelayed != null)
                                {
                                    RequestHwResetDelayed(this, EventArgs.Empty);
                                }
                            }), null);
                        }
                    }

                    // && binds tighter than ||. With a RequestHwResetEvent handler the loop
                    // retries until success or cancel; without one it stops after 31 attempts with
                    // 30 sleeps of 100 ms.
                    if (err.IsOk || err.IsAbort || RequestHwResetEvent == null && aCount >= 30)
                        break;

                    Thread.Sleep(100);
                    // The cap keeps the counter from overflowing during an endless retry.
                    if (aCount < Int32.MaxValue) aCount++;
                }
                while (true);
            }
            else
            {
                BevoreSwitchToSensor?.Invoke(this, EventArgs.Empty);
                err = new ErrorsPrg(((KomProf)ndllAsync).LabMasterAwNeo.ConnectDevice(KomProf.TLabMasterAwNeo.TConDevice.BlHumSens));
            }

            // A required master capability above this programmer's Capability ends the run with
            // IntErr_MasterCapability.
            if (err.IsOk && CapabilityCheckRequired())
            {
                int Cap;
                err = new ErrorsPrg(ndllAsync.GetReqMCap(out Cap));
                if (err.IsOk && Cap > Capability)
                {
                    err = new ErrorsPrg(ErrorsPrg.ErrPrg.IntErr_MasterCapability)
                    ;
                }
            }

            // Raised on the worker only after activation and the capability check have succeeded.
            if (err.IsOk && BootloaderConnectedAsync != null)
            {
                BootloaderConnectedAsync(this, EventArgs.Empty);
            }

            return err;
        }

        /// <summary>
        /// Delay after which the worker raises RequestHwResetDelayed once, compared against the
        /// timer's StpWatchSplit value; 2000 by default.
        /// </summary>
        public int RequestHwResetDelayedTime { get; set; }
        public event EventHandler RequestHwResetEvent;
        public event EventHandler RequestHwResetDelayed;

        /// <summary>
        /// Reopens the connection from scratch at 38400 baud without two stop bits. A
        /// LabMasterAwNeo adapter opens through OpenComUsb, another USB adapter through OpenComD2XX
        /// by serial number, and with no adapter OpenComEx uses ComPort.
        /// </summary>
        public ErrorsPrg OpenNdllAsync(Wrp ndllAsync)
        {
            lock (ndllAsync)
            {
                ndllAsync.CloseCom();
                var Err = new ErrorsPrg();

                // Min. notwendige Konfiguration
                // ===================================
                ndllAsync.BaudRate = iSensPrg.BaudRateDef;
                ndllAsync.TwoStopBit = false;
                ndllAsync.ComPort = ComPort;
                ndllAsync.NovaxB = false;

                if (Err.IsOk)
                {
                    // Each read of UsbAdapter returns a fresh copy, so every access here copies it
                    // again.
                    if (UsbAdapter != null)
                    {
                        int numOfcoms = 0;
                        if (KomProf.TLabMasterAwNeo.IsLabMasterAwNeo(UsbAdapter.WinUsbDevicePath))
                        {
                            Err = new ErrorsPrg(ndllAsync.OpenComUsb(ref numOfcoms, UsbAdapter));
                        }
                        else
                        {
                            Err = new ErrorsPrg(ndllAsync.OpenComD2XX(ref numOfcoms, UsbAdapter.Sernum));
                        }
                    }
                    else
                    {
                        Err = new ErrorsPrg(ndllAsync.OpenComEx());
                    }
                }
                return Err;
            }
        }

        /// <summary>
        /// Passed to KomProf as a delegate; only P_awiSens maps to its own kind, and every other
        /// target reports P_iSens.
        /// </summary>
        private KomProf.TSensorKind GetSelectedSensorKindDelegate()
        {
            switch (Target)
            {
                case T_Target.P_awiSens:
                    return KomProf.TSensorKind.P_awiSens;
            }

            return KomProf.TSensorKind.P_iSens;
        }

        /// <summary>
        /// Carries the worker's status and, in read mode, its buffer to RunWorkerCompleted through
        /// e.Result.
        /// </summary>
        private class DoProgramAsyncEventHandlerResult
        {
            public ErrorsPrg err { get; private set; }
            public byte[] buff { get; private set; }

            public DoProgramAsyncEventHandlerResult(ErrorsPrg err, byte[] buff)
            {
                this.err = err;
                this.buff = buff;
            }
        }

        /// <summary>
        /// Worker body: open, activate, erase when writing, transfer pages, reset, run the
        /// finishing hooks and store the final status. Each step runs only while err is ok, and the
        /// using block disposes the connection however the run ends.
        /// </summary>
        private void DoProgramAsyncEventHandler(Object sender, DoWorkEventArgs e)
        {
            var IsLabMasterAwNeo = KomProf.TLabMasterAwNeo.IsLabMasterAwNeo(UsbAdapter?.WinUsbDevicePath);
            // A LabMasterAwNeo gets a KomProf so that its ConnectDevice switching is available;
            // anything else gets a plain Wrp. With no adapter, null is passed to the check.
            var ndllAsync = !IsLabMasterAwNeo ? new Wrp() : new KomProf(GetSelectedSensorKindDelegate) { NovaxBAddress = (int)Wrp.DeviceAddress.Default };
            ErrorsPrg err = new ErrorsPrg();
            using (ndllAsync)
            {
                // Wird übergeben
                Byte[] dataBuff = null;
                var buffer = ((DoProgramAsyncParameters)e.Argument);

                if (err.IsOk)
                {
                    err = OpenNdllAsync(ndllAsync);
                }

                if (err.IsOk)
                {
                    err = ActivateSequenceAsync(ndllAsync);
                }

                if (Mode == T_Mode.WriteToDevice)
                {
                    // Erase covers the whole requested range, not just the pages the image needs.
                    CheckCancPending(ref err);
                    if (err.IsOk)
                    {
                        err = EraseFlashCmdAsync(buffer.startPage, buffer.endPage, ndllAsync);
                    }
                }

                CheckCancPending(ref err);
                if (err.IsOk)
                {
                    if (Mode == T_Mode.WriteToDevice)
                    {
                        dataBuff = buffer.dataBuff;
                    }
                    err = ReadWritePagesAsync(buffer.startPage, buffer.endPage, ref dataBuff, Mode, ndllAsync);
                    if (Mode == T_Mode.ReadFromDevice)
                    {
                        buffer.dataBuff = dataBuff;
                    }
                }

                // Without a LabMasterAwNeo the device is reset even after an error, and that
                // reset's result is dropped so the first error stays. With one, the connection is
                // switched back to Master and that result is ignored.
                if (!IsLabMasterAwNeo)
                {
                    CheckCancPending(ref err);
                    if (err.IsOk)
                    {
                        err = SendResetCmdAsync(ndllAsync);
                    }
                    else
                    {
                        SendResetCmdAsync(ndllAsync);
                    }
                }
                else
                {
                    ((KomProf)ndllAsync).LabMasterAwNeo.ConnectDevice(KomProf.TLabMasterAwNeo.TConDevice.Master);
                }

                var bfArgs = new BevoreFinishedEventArgs();
                bfArgs.ErrPrg = err;
                bfArgs.NdllAsync = ndllAsync;

                // BevoreFinishedAsync runs only after success, while BevoreFinishedAsyncEx always
                // runs. Both run on the worker with the open connection and may replace the
                // status, and Ex sees whatever the first one left.
                if (err.IsOk && BevoreFinishedAsync != null)
                {
                    BevoreFinishedAsync(this, bfArgs);
                    err = bfArgs.ErrPrg;
                }

                if (BevoreFinishedAsyncEx != null)
                {
                    BevoreFinishedAsyncEx(this, bfArgs);
                    err = bfArgs.ErrPrg;
                }

                if (err.IsOk)
                {
                    ProgressInPerCent = 100;
                }
                var bpahea = new DoProgramAsyncEventHandlerResult(err, Mode == T_Mode.ReadFromDevice ? dataBuff : null);
                e.Result = bpahea;
                // Storing the status clears busy and raises IsBusyChangedAsync on the worker,
                // before PrgFinishedAsync, so handlers can already start a new run.
                ErrStat = err;
                if (PrgFinishedAsync != null)
                {
                    // ReadDataBuff is filled here only for a successful read; otherwise it stays
                    // null.
                    PrgFinishedAsync(this, (Mode == T_Mode.ReadFromDevice && err.IsOk) ? 
                        new PrgCompletedEventArgs(Mode, err, dataBuff, buffer.completedArg) : new PrgCompletedEventArgs(Mode, err, buffer.completedArg));
                }
            }
        }

        /// <summary>
        /// PrgFinishedAsync is raised on the worker; PrgFinished follows later from
        /// RunWorkerCompleted.
        /// </summary>
        public event EventHandler<PrgCompletedEventArgs> PrgFinishedAsync;
        public event EventHandler<PrgCompletedEventArgs> PrgFinished;

        public class PrgCompletedEventArgs : EventArgs
        {
            public ErrorsPrg err { get; private set; }
            public byte[] ReadDataBuff { get; private set; }

            public Object completedArg { get; private set; }
            public T_Mode Mode { get; private set; }

            public PrgCompletedEventArgs(T_Mode Mode, ErrorsPrg err, Object completedArg)
            {
                this.Mode = Mode;
                this.err = err;
                this.completedArg = completedArg;
            }

            public PrgCompletedEventArgs(T_Mode Mode, ErrorsPrg err, byte[] ReadDataBuff, Object completedArg)
                : this(Mode, err, completedArg)
            {
                this.ReadDataBuff = ReadDataBuff;
            }
        }

        public event EventHandler<BevoreFinishedEventArgs> BevoreFinishedAsyncEx;
        public event EventHandler<BevoreFinishedEventArgs> BevoreFinishedAsync;

        public class BevoreFinishedEventArgs : EventArgs
        {
            public BevoreFinishedEventArgs()
            {
                this.ErrPrg = new ErrorsPrg();
            }

            public ErrorsPrg ErrPrg { get; set; }
            /// <summary>
            /// Lets a hook send more commands over the still open connection before it is disposed.
            /// </summary>
            public Wrp NdllAsync { get; internal set; }
        }

        /// <summary>
        /// The worker reads this during a run for the id, the page size and the checks, so the
        /// setter refuses changes while busy.
        /// </summary>
        public T_Target Target
        {
            get
            {
                lock (lParams)
                {
                    return lParams.Target;
                }
            }

            set
            {
                lock (lParams)
                {
                    if (IsBusy)
                        throw new ArgumentException(ErrStNotChangeableDp);
                    lParams.Target = value;
                }
            }
        }

        public Wrp.UsbItem UsbAdapter
        {
            get
            {
                lock (lParams)
                {
                    // Passes through CloneManager.CopyObjectBinary on both get and set, not the stored
                    // reference.
                    return CloneManager.CopyObjectBinary(lParams.UsbAdapter);
                }
            }

            set
            {
                lock (lParams)
                {
                    if (IsBusy)
                        throw new ArgumentException(ErrStNotChangeableDp);
                    lParams.UsbAdapter = CloneManager.CopyObjectBinary(value);
                }
            }
        }

        public int ComPort
        {
            get
            {
                lock (lParams)
                {
                    return lParams.ComPort;
                }
            }

            set
            {
                lock (lParams)
                {
                    if (IsBusy)
                        throw new ArgumentException(ErrStNotChangeableDp);
                    lParams.ComPort = value;
                }
            }
        }

        private T_Mode _Mode;

        /// <summary>
        /// Not guarded by lParams: it is set only before a run starts and only read by the worker.
        /// </summary>
        private T_Mode Mode
        {
            get
            {
                return _Mode;
            }

            set
            {
                if (IsBusy)
                    throw new ArgumentException(ErrStNotChangeableDp);
                _Mode = value;
            }
        }

        /// <summary>
        /// Public backing field; writing it directly skips the change event.
        /// </summary>
        public int _ProgressInPerCent;

        /// <summary>
        /// The setter raises ProgressInPerCentChangedAsync only when the value changes, on the
        /// setting thread, which during page transfer is the worker.
        /// </summary>
        public int ProgressInPerCent
        {
            get
            {
                return _ProgressInPerCent;
            }

            set
            {
                if (value != _ProgressInPerCent)
                {
                    OnProgressInPerCentChanged(value);
                }
            }
        }

        private void OnProgressInPerCentChanged(int value)
        {
            _ProgressInPerCent = value;

            if (ProgressInPerCentChangedAsync != null)
            {
                ProgressInPerCentChangedAsync(this, new ProgressInPerCentChangedEventArgs(value));
            }
        }

        public event EventHandler<ProgressInPerCentChangedEventArgs> ProgressInPerCentChangedAsync;
        public class ProgressInPerCentChangedEventArgs : EventArgs
        {
            public int PercentProgress { get; private set; }

            public ProgressInPerCentChangedEventArgs(int percentProgress)
            {
                PercentProgress = percentProgress;
            }
        }

        /// <summary>
        /// Get and set both clone, so callers never hold the stored instance. The busy comparison
        /// runs outside the lock, and IsBusyChangedAsync is raised only when busy actually flips.
        /// </summary>
        public ErrorsPrg ErrStat
        {
            get
            {
                lock (lParams)
                {
                    return (ErrorsPrg)lParams._ErrStat.Clone();
                }
            }

            set
            {
                Boolean lastBusy;
                lock (lParams)
                {
                    lastBusy = lParams._ErrStat.IsBusy;
                    lParams._ErrStat = (ErrorsPrg)value.Clone();
                }
                if (lastBusy != this.IsBusy && IsBusyChangedAsync != null)
                {
                    IsBusyChangedAsync(this, new IsBusyChangedEventArgs(this.IsBusy));
                }
            }
        }


        /// <summary>
        /// Only requests cancellation, which the worker turns into ABORT at its next
        /// CheckCancPending. CancelAsync throws InvalidOperationException on a worker without
        /// cancellation support, and that exception is swallowed.
        /// </summary>
        public void Cancel()
        {
            if (this.bgPrg.IsBusy)
            {
                try
                {
                    this.bgPrg.CancelAsync();
                }
                catch (InvalidOperationException) { }
            }
        }

        /// <summary>
        /// Raised on the worker once the bootloader is activated and the capability check has
        /// passed.
        /// </summary>
        public event EventHandler BootloaderConnectedAsync;
    }
}
