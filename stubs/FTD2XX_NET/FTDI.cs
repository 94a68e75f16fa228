// Stand-in for FTDI's D2XX managed wrapper (FTD2XX_NET.dll) and the USB adapters it drives.
// No driver or hardware exists here: a caller registers simulated adapters in SimAdapter.Registered,
// each with the device behind it. A write hands the bytes to that device; what it answers is read back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED
        }

        public enum FT_DEVICE
        {
            FT_DEVICE_BM,
            FT_DEVICE_AM,
            FT_DEVICE_100AX,
            FT_DEVICE_UNKNOWN,
            FT_DEVICE_2232,
            FT_DEVICE_232R
        }

        public class FT_DEVICE_INFO_NODE
        {
            /// <summary>Bit 0: the device is open.</summary>
            public uint Flags;
            public FT_DEVICE Type;
            public string SerialNumber;
            public string Description;
        }

        public class FT_EXCEPTION : Exception
        {
            public FT_EXCEPTION(string message) : base(message) { }
        }

        SimAdapter opened;
        uint readTimeout = 1000;

        public FT_STATUS GetNumberOfDevices(ref uint devCount)
        {
            lock (SimAdapter.Registered)
                devCount = (uint)SimAdapter.Registered.Count;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            lock (SimAdapter.Registered)
            {
                if (devicelist.Length < SimAdapter.Registered.Count)
                    throw new FT_EXCEPTION("The supplied array is not large enough to contain the device info list.");
                for (int i = 0; i < SimAdapter.Registered.Count; i++)
                {
                    SimAdapter a = SimAdapter.Registered[i];
                    devicelist[i] = new FT_DEVICE_INFO_NODE { Flags = a.Flags, Type = a.Type, SerialNumber = a.SerialNumber, Description = a.Description };
                }
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            lock (SimAdapter.Registered)
            {
                SimAdapter a = SimAdapter.Registered.FirstOrDefault(n => n.SerialNumber == serialnumber);
                if (a == null)
                    return FT_STATUS.FT_DEVICE_NOT_FOUND;
                if ((a.Flags & 1) != 0)
                    return FT_STATUS.FT_DEVICE_NOT_OPENED;
                a.Flags |= 1;
                a.ClearRx();
                opened = a;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            lock (SimAdapter.Registered)
            {
                if (opened == null)
                    return FT_STATUS.FT_INVALID_HANDLE;
                opened.Flags &= ~1u;
                opened = null;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            this.readTimeout = readTimeout;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetBaudRate(uint baudRate)
        {
            if (opened == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            opened.BaudRate = baudRate;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetDataCharacteristics(byte dataBits, byte stopBits, byte parity)
        {
            if (opened == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            opened.DataCharacteristics = new byte[] { dataBits, stopBits, parity };
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Mode 0x20 (CBUS bit bang): bit 0 of mask switches the supply of the device behind the adapter.
        /// </summary>
        public FT_STATUS SetBitMode(byte mask, byte bitMode)
        {
            if (opened == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            if (bitMode == 0x20)
                opened.Powered = (mask & 1) != 0;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Waits until numBytesToRead bytes have come or the read timeout has passed, and returns what came.
        /// </summary>
        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            SimAdapter a = opened;
            if (a == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            numBytesRead = (uint)a.Take(dataBuffer, (int)numBytesToRead, (int)readTimeout);
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            SimAdapter a = opened;
            if (a == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            // A stalled adapter takes nothing until the write timeout, and the driver still reports OK.
            numBytesWritten = 0;
            if (a.Stalled)
                return FT_STATUS.FT_OK;
            a.Put(dataBuffer.Take(numBytesToWrite).ToArray());
            numBytesWritten = (uint)numBytesToWrite;
            return FT_STATUS.FT_OK;
        }
    }

    /// <summary>
    /// A simulated adapter: what the driver lists, and the device behind it.
    /// </summary>
    public class SimAdapter
    {
        public static List<SimAdapter> Registered { get; } = new List<SimAdapter>();

        public string SerialNumber { get; set; }
        public string Description { get; set; }
        public FTDI.FT_DEVICE Type { get; set; } = FTDI.FT_DEVICE.FT_DEVICE_232R;
        /// <summary>Bit 0: open.</summary>
        public uint Flags { get; set; }
        public uint BaudRate { get; set; }
        public byte[] DataCharacteristics { get; set; }
        /// <summary>Supply of the device; without it the device does not answer.</summary>
        public bool Powered { get; set; } = true;
        /// <summary>Flow control holds the adapter: writes send nothing.</summary>
        public bool Stalled { get; set; }
        /// <summary>
        /// The device: takes the bytes written to the adapter and gives the bytes it sends back (or null).
        /// </summary>
        public Func<byte[], byte[]> Device { get; set; }

        readonly Queue<byte> rx = new Queue<byte>();

        internal void ClearRx()
        {
            lock (rx)
                rx.Clear();
        }

        internal void Put(byte[] written)
        {
            byte[] answer = Powered ? Device?.Invoke(written) : null;
            if (answer == null)
                return;
            lock (rx)
            {
                foreach (byte b in answer)
                    rx.Enqueue(b);
                Monitor.PulseAll(rx);
            }
        }

        internal int Take(byte[] buffer, int count, int timeoutMs)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (rx)
            {
                while (rx.Count < count)
                {
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0)
                        break;
                    Monitor.Wait(rx, left);
                }
                int n = Math.Min(count, rx.Count);
                for (int i = 0; i < n; i++)
                    buffer[i] = rx.Dequeue();
                return n;
            }
        }
    }
}
