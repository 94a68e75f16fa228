/*
 * Talks to the device through one request and answer frame per call. SendReqCmd builds the frame,
 * writes it to Iostream and reads back one answer under an answer timeout and a per-character
 * timeout. It then maps transport problems, the device's status byte and length mismatches to an
 * ErrorsNovax. The stream is either opened here from a D2XX adapter or a COM port, in which case
 * CloseCom owns and closes it, or handed in through the constructor and left to the caller. A lock
 * spans the whole write-and-read cycle, so concurrent callers are serialized. The typed Get/Set
 * and device-info methods all sit on SendReqCmd.
 */
namespace AlsaRel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using _005545.XX_MetaBlDll;
    using FTDI_Com_NS;

    /// <summary>
    /// Anfrage an das Gerät: Gruppe, Index und optionale Nutzdaten.
    /// </summary>
    public class NovaxCommand
    {
        public NovaxCommand(int group, int index) : this(group, index, null) { }
        public NovaxCommand(int group, int index, byte[] data)
        {
            Group = group;
            Index = index;
            // A missing payload becomes an empty array, so the frame then carries length 0.
            Data = data ?? new byte[0];
        }
        public int Group { get; private set; }
        public int Index { get; private set; }
        public byte[] Data { get; private set; }
    }

    /// <summary>
    /// Antwort des Geräts; dd hält die Nutzdaten.
    /// </summary>
    public class FromSlave
    {
        /// <summary>
        /// Raw status byte of the answer: 0 means success, and any other value is a device error
        /// code.
        /// </summary>
        public byte Status;
        /// <summary>
        /// A read-only view of the payload only, without the closing '&gt;'.
        /// </summary>
        public MemoryStream dd;
    }

    /// <summary>
    /// Verbindung zum Gerät und Protokoll. Öffnet einen FTDI-Adapter (D2XX) oder einen COM-Port, oder arbeitet auf
    /// einem übergebenen Stream. Rahmen der Anfrage: '&lt;' kind [Adresse] group(2) index len(2) Daten '&gt;',
    /// kind Bit 0 = set, Bit 7 = Busadresse folgt; Antwort: '&lt;' status len(2) Daten '&gt;' (little endian).
    /// </summary>
    public class Wrp : FTDI_Com, IDisposable
    {
        public const byte FrameStart = (byte)'<', FrameEnd = (byte)'>';
        /// <summary>
        /// KindSet marks a write request. KindBusAddress tells the device that one address byte
        /// follows the kind byte.
        /// </summary>
        const byte KindSet = 0x01, KindBusAddress = 0x80;

        public enum TNovaxMode
        {
            Master,
            Slave
        }

        public enum DeviceAddress : byte
        {
            Broadcast = 0,
            Default = 0x7D
        }

        /// <summary>
        /// The answer timeout only applies until the first byte arrives. After that, each further
        /// byte must come within InterCharTimeout.
        /// </summary>
        public class TTimeout
        {
            /// <summary>
            /// Zeit bis zum ersten Zeichen der Antwort in ms.
            /// </summary>
            public int ToAnswerTimeout { get; set; } = 2000;
            public int InterCharTimeout { get; set; } = 200;
        }

        /// <summary>
        /// Gruppe der Geräteinformationen, die jedes Gerät des Protokolls hat.
        /// </summary>
        public const int GroupDevInfo = 0x01;
        public const int IdxGuid = 0, IdxProfileCap = 1, IdxReqMCap = 2, IdxSwVers = 3, IdxDeviceName = 4;

        /// <summary>
        /// This is the same driver object passed to the base class, kept here for direct calls such
        /// as SetBitMode.
        /// </summary>
        readonly FTD2XX_NET.FTDI ft;
        /// <summary>
        /// Serializes SendReqCmd so that frames from different threads cannot interleave on the
        /// stream.
        /// </summary>
        readonly object sync = new object();
        /// <summary>
        /// Used by one request only, and then cleared.
        /// </summary>
        int? answerTimeoutOverride;
        /// <summary>
        /// Non-null only while a port opened by OpenComEx is open, which tells CloseCom which kind
        /// of handle to close.
        /// </summary>
        SerialPort serialPort;
        /// <summary>
        /// True only after OpenComD2XX or OpenComEx succeeded. A stream given to the constructor is
        /// never closed by this class.
        /// </summary>
        bool ownsStream;

        /// <summary>
        /// There is no stream, so Opened is false and every request returns ComNotOpen until a
        /// connection is opened.
        /// </summary>
        public Wrp() : this(null, 1024, STRf.Cp1252, false, TNovaxMode.Slave) { }

        public Wrp(Stream ioStream, int bufSize, Encoding encoding, bool novaxB, TNovaxMode mode)
            : this(new FTD2XX_NET.FTDI(), ioStream, bufSize, encoding, novaxB, mode) { }

        /// <summary>
        /// One driver object is created per instance and shared with the base class.
        /// </summary>
        Wrp(FTD2XX_NET.FTDI ft, Stream ioStream, int bufSize, Encoding encoding, bool novaxB, TNovaxMode mode) : base(ft)
        {
            this.ft = ft;
            Iostream = ioStream;
            BufSize = bufSize;
            Encoding = encoding;
            NovaxB = novaxB;
            Mode = mode;
        }

        public Stream Iostream { get; private set; }
        public int BufSize { get; private set; }
        public Encoding Encoding { get; private set; }
        public TNovaxMode Mode { get; private set; }
        public TTimeout Timeout { get; } = new TTimeout();
        public int InterCharTimeout { get => Timeout.InterCharTimeout; set => Timeout.InterCharTimeout = value; }
        /// <summary>
        /// Enum, in dessen Nummerierung das Gerät seine Fehler meldet.
        /// </summary>
        public Type ErrorProfileEnumType { get; set; }

        /// <summary>
        /// BaudRate, TwoStopBit and ComPort are only read while opening, so changing them has no
        /// effect until the connection is opened again.
        /// </summary>
        public int BaudRate { get; set; } = 38400;
        public bool TwoStopBit { get; set; }
        public int ComPort { get; set; }
        /// <summary>
        /// Busbetrieb: jede Anfrage trägt NovaxBAddress.
        /// </summary>
        public bool NovaxB { get; set; }
        /// <summary>
        /// Sent as one byte in every request while NovaxB is true.
        /// </summary>
        public int NovaxBAddress { get; set; } = (int)DeviceAddress.Default;

        public bool Opened => Iostream != null;
        public UsbItem OpenedUsbItem { get; private set; }
        public string WinUsbPar => OpenedUsbItem?.WinUsbDevicePath;

        public static FileVersionInfo SelreroDllVersionInfo => FileVersionInfo.GetVersionInfo(typeof(Wrp).Assembly.Location);

        #region Schnittstelle

        /// <summary>
        /// Closes any connection this object owns first. numOfComs becomes 1 only on success and is
        /// left unchanged on failure.
        /// </summary>
        public ErrorsNovax OpenComD2XX(ref int numOfComs, string sernum)
        {
            CloseCom();
            // If the serial number is not in the current list, a bare item with just the serial
            // number is tried.
            UsbItem item = D2XX_GetItemsList().FirstOrDefault(n => n.Sernum == sernum) ?? new UsbItem { Sernum = sernum };
            ErrorsFtCom err = D2XX_Open(item);
            if (err.IsOk)
                err = D2XX_SetComParams(BaudRate, DataBits.FT_BITS_8, TwoStopBit ? StopBits.FT_STOP_BITS_2 : StopBits.FT_STOP_BITS_1, Parity.FT_PARITY_NONE);
            if (!err.IsOk)
            {
                // A half-opened adapter is closed again, so no handle stays open after a failed
                // open.
                D2XX_Close();
                return new ErrorsNovax(ErrorsNovax.ErrProt.ComNotOpen, new ErrorsNovax.NovaxObjectInfo(nameof(OpenComD2XX), 0, 0));
            }
            // Short driver reads: the protocol times the answer itself.
            BaseStream.ReadTimeout = 10;
            OpenedUsbItem = item;
            // From here on, requests use the base class's stream.
            Iostream = BaseStream;
            ownsStream = true;
            numOfComs = 1;
            return new ErrorsNovax();
        }

        /// <summary>
        /// Öffnet den Adapter eines WinUSB-Geräts; hier über D2XX mit seiner Seriennummer.
        /// </summary>
        public ErrorsNovax OpenComUsb(ref int numOfComs, UsbItem item)
        {
            return OpenComD2XX(ref numOfComs, item.Sernum);
        }

        /// <summary>
        /// Öffnet den COM-Port ComPort.
        /// </summary>
        public ErrorsNovax OpenComEx()
        {
            CloseCom();
            try
            {
                // ComPort 3 gives "COM3", with 8 data bits, no parity and one or two stop bits.
                serialPort = new SerialPort("COM" + ComPort, BaudRate, System.IO.Ports.Parity.None, 8, TwoStopBit ? System.IO.Ports.StopBits.Two : System.IO.Ports.StopBits.One);
                // A read with no data throws TimeoutException after 50 ms. Read treats that as
                // zero bytes.
                serialPort.ReadTimeout = 50;
                serialPort.Open();
                Iostream = serialPort.BaseStream;
                ownsStream = true;
                return new ErrorsNovax();
            }
            catch (Exception)
            {
                serialPort = null;
                return new ErrorsNovax(ErrorsNovax.ErrProt.ComNotOpen, new ErrorsNovax.NovaxObjectInfo(nameof(OpenComEx), ComPort, 0));
            }
        }

        /// <summary>
        /// Does nothing for a stream passed to the constructor, which stays set. Always returns OK.
        /// </summary>
        public ErrorsNovax CloseCom()
        {
            if (ownsStream)
            {
                if (serialPort != null)
                    serialPort.Close();
                else
                    D2XX_Close();
                serialPort = null;
                Iostream = null;
                OpenedUsbItem = null;
                ownsStream = false;
            }
            return new ErrorsNovax();
        }

        /// <summary>
        /// Schaltet die Versorgung des Sensors am Adapter (CBUS-Bitbang, Bit 0).
        /// </summary>
        public ErrorsNovax D2XX_SetPower(bool on)
        {
            // This goes directly to the driver, not through Iostream. Any status other than FT_OK
            // is reported as ComNotOpen.
            return ft.SetBitMode((byte)(on ? 0x11 : 0x10), 0x20) == FTD2XX_NET.FTDI.FT_STATUS.FT_OK
                ? new ErrorsNovax() : new ErrorsNovax(ErrorsNovax.ErrProt.ComNotOpen, new ErrorsNovax.NovaxObjectInfo(nameof(D2XX_SetPower), 0, 0));
        }

        /// <summary>
        /// Unlike TimeoutSetAnswertimeoutOverride, this value applies to all later requests.
        /// </summary>
        public ErrorsNovax SetTimeouts(int answerTimeout)
        {
            Timeout.ToAnswerTimeout = answerTimeout;
            return new ErrorsNovax();
        }

        /// <summary>
        /// Antwortzeit nur für die nächste Anfrage.
        /// </summary>
        public void TimeoutSetAnswertimeoutOverride(int ms)
        {
            // The next SendReqCmd consumes this value even if it then fails early, for example
            // because no stream is open.
            answerTimeoutOverride = ms;
        }

        public void Dispose()
        {
            CloseCom();
        }

        #endregion

        #region Adapterlisten

        /// <summary>
        /// Hides the base method so it can be called statically; it reads the list through a
        /// temporary FTDI_Com.
        /// </summary>
        public static new List<UsbItem> D2XX_GetItemsList()
        {
            return new FTDI_Com().D2XX_GetItemsList();
        }

        /// <summary>
        /// Adapter mit einer der Beschreibungen, deren Seriennummer snrPrefix enthält, aus source oder neu gelesen;
        /// duplicates: die, deren Seriennummer (ohne Ort) mehrfach vorkommt.
        /// </summary>
        public static List<UsbItem> D2XX_GetItemsList(string[] descriptions, string snrPrefix, out List<UsbItem> duplicates, List<UsbItem> source = null)
        {
            // Descriptions must match exactly. The prefix only has to appear anywhere in the
            // serial number. Items with no serial number are dropped.
            List<UsbItem> items = (source ?? D2XX_GetItemsList()).Where(n => descriptions.Contains(n.Description) && n.Sernum != null && n.Sernum.Contains(snrPrefix)).ToList();
            // Every member of a group with more than one item is listed, not just the extra
            // copies. These items stay in the returned list as well.
            duplicates = items.GroupBy(n => D2XX_ExtractSernum(n.Sernum)).Where(g => g.Count() > 1).SelectMany(g => g).ToList();
            return items;
        }

        public static List<UsbItem> D2XX_GetItemsList(string description, string snrPrefix, out List<UsbItem> duplicates, List<UsbItem> source = null)
        {
            return D2XX_GetItemsList(new[] { description }, snrPrefix, out duplicates, source);
        }

        #endregion

        #region Anfragen

        /// <summary>
        /// Sendet c und liest die Antwort. expectedLen &gt; 0: genau so viele Bytes, &lt; 0: höchstens -expectedLen,
        /// 0 oder Int32.MinValue: beliebig viele.
        /// </summary>
        public ErrorsNovax SendReqCmd(NovaxCommand c, bool isSet, out FromSlave fsl, int expectedLen)
        {
            var info = new ErrorsNovax.NovaxObjectInfo(isSet ? "Set" : "Get", c.Group, c.Index);
            lock (sync)
            {
                // The override is read and cleared inside the lock, so it belongs to exactly this
                // request.
                int answerTimeout = answerTimeoutOverride ?? Timeout.ToAnswerTimeout;
                answerTimeoutOverride = null;
                fsl = null;
                if (Iostream == null)
                    return new ErrorsNovax(ErrorsNovax.ErrProt.ComNotOpen, info);

                // Example: a read of group 1, index 3 without payload and without bus mode is 3C
                // 00 01 00 03 00 00 3E. In bus mode with address 0x7D it is 3C 80 7D 01 00 03 00
                // 00 3E, and a write sets bit 0 of the kind byte.
                var frame = new List<byte> { FrameStart, (byte)((isSet ? KindSet : 0) | (NovaxB ? KindBusAddress : 0)) };
                if (NovaxB)
                    frame.Add((byte)NovaxBAddress);
                // Group and payload length each take two bytes, low byte first. The index takes
                // one byte.
                frame.AddRange(new[] { (byte)c.Group, (byte)(c.Group >> 8), (byte)c.Index, (byte)c.Data.Length, (byte)(c.Data.Length >> 8) });
                frame.AddRange(c.Data);
                frame.Add(FrameEnd);
                try
                {
                    // Only an IOException is mapped to a result here; any other exception from
                    // Write reaches the caller.
                    Iostream.Write(frame.ToArray(), 0, frame.Count);
                }
                catch (IOException)
                {
                    return new ErrorsNovax(ErrorsNovax.ErrProt.CommunicationError_No_Hardware_Connection_with_Sensor, info);
                }

                // Read restarts this watch on every received byte, so it measures the time since
                // the last byte, not since the request.
                var deadline = Stopwatch.StartNew();
                int wait = answerTimeout;
                byte[] head = new byte[1];
                // Bytes before '<' are discarded. Each discarded byte still counts as received, so
                // the wait then switches to the per-character timeout.
                do
                {
                    if (!Read(head, 1, deadline, ref wait))
                        return new ErrorsNovax(ErrorsNovax.ErrProt.Timeout, info);
                } while (head[0] != FrameStart);
                // The three bytes are: status, length low byte, length high byte.
                head = new byte[3];
                if (!Read(head, 3, deadline, ref wait))
                    return new ErrorsNovax(ErrorsNovax.ErrProt.Timeout, info);
                // Example: the answer 3C 00 02 00 AA BB 3E gives status 0 and len 2. rest is then
                // AA BB 3E, and its last byte must be '>'.
                int len = head[1] | (head[2] << 8);
                // A length above BufSize is rejected before any buffer is allocated.
                if (len > BufSize)
                    return new ErrorsNovax(ErrorsNovax.ErrProt.ErrProtHeader, info);
                // The extra byte holds the closing '>'.
                byte[] rest = new byte[len + 1];
                if (!Read(rest, rest.Length, deadline, ref wait))
                    return new ErrorsNovax(ErrorsNovax.ErrProt.Timeout, info);
                if (rest[len] != FrameEnd)
                    return new ErrorsNovax(ErrorsNovax.ErrProt.ErrProtHeader, info);

                // The answer is stored before the status is checked, so callers such as
                // SendCommand still get the payload that came with a device error.
                fsl = new FromSlave { Status = head[0], dd = new MemoryStream(rest, 0, len, false, true) };
                // The status is interpreted in ErrorProfileEnumType, or in ErrProt if none is set.
                // The length check below is skipped.
                if (head[0] != 0)
                    return new ErrorsNovax((Enum)Enum.ToObject(ErrorProfileEnumType ?? typeof(ErrorsNovax.ErrProt), head[0]), info);
                // Example: expectedLen 4 accepts only 4 bytes. -20 accepts 0 to 20 bytes. 0 and
                // Int32.MinValue accept any length.
                if ((expectedLen > 0 && len != expectedLen) || (expectedLen < 0 && expectedLen != Int32.MinValue && len > -expectedLen))
                    return new ErrorsNovax(ErrorsNovax.ErrProt.DataLength, info);
                return new ErrorsNovax();
            }
        }

        /// <summary>
        /// Liest count Bytes; nach dem ersten Zeichen gilt die Zeichen-Timeoutzeit.
        /// </summary>
        bool Read(byte[] buf, int count, Stopwatch sinceLast, ref int wait)
        {
            int got = 0;
            while (got < count)
            {
                int n;
                try
                {
                    // With no data, the stream may return 0 or throw TimeoutException, depending
                    // on its type. Both count as no data.
                    n = Iostream.Read(buf, got, count - got);
                }
                catch (TimeoutException)
                {
                    n = 0;
                }
                if (n > 0)
                {
                    got += n;
                    // After the first byte, the shorter per-character timeout applies for the rest
                    // of this request.
                    sinceLast.Restart();
                    wait = Timeout.InterCharTimeout;
                }
                else if (sinceLast.ElapsedMilliseconds > wait)
                    return false;
                else
                    Thread.Sleep(1);
            }
            return true;
        }

        public ErrorsNovax SendReqCmd(NovaxCommand c, bool isSet)
        {
            // No length check is done and the answer is discarded. Only the status is returned.
            return SendReqCmd(c, isSet, out _, Int32.MinValue);
        }

        public ErrorsNovax SendRequest(int group, int index, byte[] data, out byte[] answer, int expectedLen)
        {
            var err = SendReqCmd(new NovaxCommand(group, index, data), false, out FromSlave fsl, expectedLen);
            // answer is null after any error, including a device status error.
            answer = err.IsOk ? fsl.dd.ToArray() : null;
            return err;
        }

        public ErrorsNovax SendCommand(int group, int index, byte[] data, out byte[] answer, int expectedLen = 0)
        {
            var err = SendReqCmd(new NovaxCommand(group, index, data), true, out FromSlave fsl, expectedLen);
            // Unlike SendRequest, this returns the payload even with a device error status. answer
            // is null only when no answer frame was read.
            answer = fsl?.dd.ToArray();
            return err;
        }

        public ErrorsNovax GetBinStruct(NovaxCommand c, ISelreroConverter target)
        {
            // The answer must have exactly the converter's size, so a 20-byte STRf needs exactly
            // 20 bytes.
            var err = SendReqCmd(c, false, out FromSlave fsl, target.ByteBuffSize);
            return err.IsOk ? Parse(fsl, target) : err;
        }

        public ErrorsNovax GetBinStruct<T>(NovaxCommand c, out T value) where T : ISelreroConverter, new()
        {
            value = new T();
            return GetBinStruct(c, value);
        }

        public ErrorsNovax SetBinStruct<T>(NovaxCommand c, out T answer) where T : ISelreroConverter, new()
        {
            answer = new T();
            // As with GetBinStruct, the new answer object must receive exactly its own size.
            var err = SendReqCmd(c, true, out FromSlave fsl, answer.ByteBuffSize);
            return err.IsOk ? Parse(fsl, answer) : err;
        }

        public ErrorsNovax SetBinStruct(NovaxCommand c)
        {
            // The payload of the answer is dropped. Any length is accepted.
            return SendReqCmd(c, true);
        }

        /// <summary>
        /// Both a null result and any exception from the converter, such as reading past a short
        /// buffer, become DataLength without object info.
        /// </summary>
        static ErrorsNovax Parse(FromSlave fsl, ISelreroConverter target)
        {
            try
            {
                return ErrorsNovax.ConvResultToErrorsNovax(target.FromByteBuff(fsl.dd.ToArray(), 0));
            }
            catch (Exception)
            {
                return new ErrorsNovax(ErrorsNovax.ErrProt.DataLength);
            }
        }

        public ErrorsNovax GetNumeric<T>(int group, int index, out T value) where T : struct, IConvertible
        {
            var err = GetBinStruct(new NovaxCommand(group, index), out Numeric<T> num);
            // num is always created, so after an error value is default(T), that is 0.
            value = num.Value;
            return err;
        }

        /// <summary>
        /// Liest TWire und gibt es als TOut (Zahl oder Enum) zurück.
        /// </summary>
        public ErrorsNovax GetNumeric<TWire, TOut>(int group, int index, out TOut value) where TWire : struct, IConvertible
        {
            var err = GetNumeric(group, index, out TWire raw);
            // An enum target is built from the raw number. Any other target goes through
            // ChangeType, so a UInt16 of 3 becomes the int 3.
            value = typeof(TOut).IsEnum ? (TOut)Enum.ToObject(typeof(TOut), raw) : (TOut)Convert.ChangeType(raw, typeof(TOut));
            return err;
        }

        /// <summary>
        /// Liest TWire und teilt durch scale.
        /// </summary>
        public ErrorsNovax GetNumeric<TWire>(int group, int index, out double value, double scale) where TWire : struct, IConvertible
        {
            var err = GetNumeric(group, index, out TWire raw);
            // Example: raw 2150 with scale 100 gives 21.5.
            value = Convert.ToDouble(raw) / scale;
            return err;
        }

        public ErrorsNovax SetNumeric<TWire, TIn>(int group, int index, TIn value) where TWire : struct, IConvertible
        {
            // The value passes through Int64 first. A value that does not fit TWire makes
            // ChangeType throw an OverflowException instead of returning an error.
            var num = new Numeric<TWire> { Value = (TWire)Convert.ChangeType(Convert.ToInt64(value), typeof(TWire)) };
            return SetBinStruct(new NovaxCommand(group, index, num.ToByteBuff()));
        }

        /// <summary>
        /// Sendet value * scale als TWire; das Gerät antwortet mit dem gespeicherten Wert (fsl).
        /// </summary>
        public ErrorsNovax SetNumeric<TWire>(int group, int index, double value, double scale, out FromSlave fsl, int expectedLen) where TWire : struct, IConvertible
        {
            // Example: 21.5 with scale 100 is sent as 2150. Math.Round uses its default rounding
            // to even.
            var num = new Numeric<TWire> { Value = (TWire)Convert.ChangeType(Math.Round(value * scale), typeof(TWire)) };
            return SendReqCmd(new NovaxCommand(group, index, num.ToByteBuff()), true, out fsl, expectedLen);
        }

        public ErrorsNovax GetStrF(int group, int index, out string value, int fixedLen)
        {
            // The converter uses the connection's Encoding, not STRf's own default.
            var str = new STRf(fixedLen) { Encoding = Encoding };
            var err = GetBinStruct(new NovaxCommand(group, index), str);
            value = err.IsOk ? str.Value : null;
            return err;
        }

        public ErrorsNovax SetStrF(int group, int index, string value, int fixedLen)
        {
            // The text is cut or zero-padded to fixedLen bytes.
            return SetBinStruct(new NovaxCommand(group, index, new STRf(fixedLen) { Encoding = Encoding, Value = value }.ToByteBuff()));
        }

        #endregion

        #region Geräteinformation

        public ErrorsNovax GetDevGuid(out T_GUID guid)
        {
            guid = new T_GUID();
            // The answer must have exactly T_GUID's size. On error, guid stays a new, unread
            // instance.
            var err = SendRequest(GroupDevInfo, IdxGuid, null, out byte[] data, T_GUID.byteBuffSize);
            if (err.IsOk)
                guid.FromByteBuff(data, 0);
            return err;
        }

        public ErrorsNovax GetProfileCap(out int cap)
        {
            // The device sends two unsigned bytes, returned as int.
            return GetNumeric<UInt16, int>(GroupDevInfo, IdxProfileCap, out cap);
        }

        /// <summary>
        /// Capability, die das Gerät vom Master verlangt.
        /// </summary>
        public ErrorsNovax GetReqMCap(out int cap)
        {
            return GetNumeric<UInt16, int>(GroupDevInfo, IdxReqMCap, out cap);
        }

        /// <summary>
        /// Firmwareversion, z.B. "V2.10".
        /// </summary>
        public ErrorsNovax GetDevSWVers(out string version)
        {
            version = null;
            // version stays null unless the answer has exactly TVersion's size.
            var err = SendRequest(GroupDevInfo, IdxSwVers, null, out byte[] data, TVersion.byteBuffSize);
            if (err.IsOk)
            {
                var v = new TVersion();
                v.FromByteBuff(data, 0);
                version = v.ToString();
            }
            return err;
        }

        public ErrorsNovax GetDeviceName(out string name)
        {
            // The name field is 20 bytes; the text ends at its first zero byte.
            return GetStrF(GroupDevInfo, IdxDeviceName, out name, 20);
        }

        /// <summary>
        /// Schreibt das NoInit-Flag des Geräts (0x04/0).
        /// </summary>
        public ErrorsNovax SetFlagNoInit(bool noInit)
        {
            // One byte, 1 for true and 0 for false. The length of the answer is not checked.
            return SetBinStruct(new NovaxCommand(0x04, 0, new BOOLEAN { Value = noInit }.ToByteBuff()));
        }

        #endregion
    }

    /// <summary>
    /// Der Name, unter dem die Profile (nSensProfile) die Verbindung Wrp erben.
    /// </summary>
    public class NovaxCom : Wrp
    {
        /// <summary>
        /// The parameterless form has no stream until an Open method is called.
        /// </summary>
        public NovaxCom() { }
        public NovaxCom(Stream ioStream, int bufSize, Encoding encoding, bool novaxB, TNovaxMode mode) : base(ioStream, bufSize, encoding, novaxB, mode) { }
    }
}
