using System;
using System.Collections.Generic;
using System.Linq;

using FTD2XX = FTD2XX_NET.FTDI;
using FtStat = FTD2XX_NET.FTDI.FT_STATUS;
using System.IO;

namespace FTDI_Com_NS
{

    /// <summary>
    /// Wrapper to access the FTDI D2XX library.
    /// </summary>
    public class FTDI_Com
    {
        internal FTD2XX ftInstance;

        /// <summary>
        /// Initializes a new instance of the FtCom class.
        /// Create a new instance of the FTD2XX library.
        /// </summary>
        public FTDI_Com()
        {
            //  Create DLL instance
            // ------------------------
            ftInstance = new FTD2XX();
            // The stream is created before any device is open, so its default timeouts are in
            // place for D2XX_Open to apply.
            _BaseStream = new BaseStreamT(this);
        }
        /// <summary>
        /// Uses a driver instance supplied by the caller, for example one shared with other code.
        /// </summary>
        public FTDI_Com(FTD2XX ftInstance)
        {
            this.ftInstance = ftInstance;
            _BaseStream = new BaseStreamT(this);
        }

        /// <summary>
        /// Gets the number of connected USB devices recognized by the the FTDI D2XX library.
        /// This is a lower level function with no prior conversion to Ft type.
        /// </summary>
        /// <returns>The number of devices connected.</returns>
        public int GetD2XXDLLDeviceCount()
        {
            uint devCount = 0;
            // A failed count is reported as zero devices, so callers cannot tell "none connected"
            // from "driver error".
            FtStat fts = ftInstance.GetNumberOfDevices(ref devCount);
            if (fts != FtStat.FT_OK)
                devCount = 0;
            return (int)devCount;
        }

        //----------------------------------------------------------------------------
        //                          D2XX FUNCTIONS FOR ENUMERATION
        //----------------------------------------------------------------------------
        // Once a handle has been obtained and the routines below are called, they won't execute unless the
        // handle is invalid with bad parameters.

        //  Wrapper of D2XX.GetDeviceList to encapsulates the usage of its detailed records.
        /// <summary>
        /// Gets a list of the connected FTDI physical objects as FT_DEVICE_INFO_NODE.
        /// This low level function filters out devices of unknown type and devices already open.
        /// </summary>
        /// <param name="devices">Array of connected FTDI physical objects as FT_DEVICE_INFO_NODE.</param>
        /// <returns>The error or operation status.</returns>

        public ErrorsFtCom GetDeviceList(out FTD2XX.FT_DEVICE_INFO_NODE[] devices)
        {
            ErrorsFtCom ftOperation = new ErrorsFtCom();
            int devCount = GetD2XXDLLDeviceCount();
            // Starts as an empty array so callers never get null, even on zero devices or an
            // exception.
            devices = new FTD2XX.FT_DEVICE_INFO_NODE[0];
            if (devCount > 0)
            {
                // The driver fills an array sized by the earlier count; a device plugged in
                // between the two calls can make the sizes differ.
                FTD2XX.FT_DEVICE_INFO_NODE[] _devices = new FTD2XX.FT_DEVICE_INFO_NODE[devCount];
                try
                {
                    //  Populate our device list
                    // --------------------------
                    if (ftOperation.IsOk)
                        ftOperation = new ErrorsFtCom(ftInstance.GetDeviceList(_devices));
                    if (ftOperation.IsOk)
                    {
                        // Drops unknown device types and entries whose flag bit 0 is set; the
                        // summary above describes those as devices already open.
                        devices = _devices.Where(n => (n.Type != FTD2XX.FT_DEVICE.FT_DEVICE_UNKNOWN) && ((n.Flags & 1) == 0)).ToArray();
                    }
                    else
                        devices = new FTD2XX.FT_DEVICE_INFO_NODE[0];
                }
                catch (FTD2XX.FT_EXCEPTION)
                {
                    // Driver exceptions become Err_Internal, and devices keeps the empty array set
                    // earlier.
                    ftOperation = new ErrorsFtCom(ErrorsFtCom.Errors.Err_Internal);
                }
            }
            return ftOperation;
        }

        /// <summary>
        /// Character that constitute the separation between the usb location and the serial number used by D2XX.
        /// </summary>
        public const char D2XX_SernumSeparator = '@';

        /// <summary>
        /// Extracts the serial number from a concatenated usb location and serial number string.
        /// </summary>
        /// <param name="sernum">Serial number to test.</param>
        /// <returns>Input serial number without the location part.</returns>
        public static string D2XX_ExtractSernum(string sernum)
        {
            // With no separator IndexOf gives -1, so the whole string is returned; "12@AB" gives
            // "AB". Throws on a null input.
            return sernum.Substring(sernum.IndexOf(D2XX_SernumSeparator) + 1);
        }

        /// <summary>
        /// Open FTDI device given its serial number.
        /// </summary>
        /// <param name="item">Selected device.</param>
        /// <returns></returns>
        public ErrorsFtCom D2XX_Open(UsbItem item)
        {
            // Timeouts are pushed after opening because the stream properties may have been set
            // while no device was open.
            ErrorsFtCom ftOperation = new ErrorsFtCom(ftInstance.OpenBySerialNumber(item.Sernum));
            if (ftOperation.IsOk)
                ftOperation = new ErrorsFtCom(ftInstance.SetTimeouts((uint)BaseStream.ReadTimeout, (uint)BaseStream.WriteTimeout));
            return ftOperation;
        }

        /// <summary>
        /// Close the FTDI device connection.
        /// </summary>
        /// <returns></returns>
        public ErrorsFtCom D2XX_Close()
        {
            return new ErrorsFtCom(ftInstance.Close());
        }
        /// <summary>
        /// Format of the data.
        /// </summary>
        public enum DataBits
        {
            FT_BITS_8 = 8,
            FT_BITS_7 = 7
        }
        /// <summary>
        /// Number of stop bits.
        /// </summary>
        public enum StopBits
        {
            FT_STOP_BITS_1 = 0,
            FT_STOP_BITS_2 = 2
        }
        /// <summary>
        /// Parity for both transmission and reception.
        /// </summary>
        public enum Parity
        {
            FT_PARITY_NONE = 0,
            FT_PARITY_ODD = 1,
            FT_PARITY_EVEN = 2,
            FT_PARITY_MARK = 3,
            FT_PARITY_SPACE = 4
        }

        /// <summary>
        /// Setup communication parameters.
        /// </summary>
        /// <param name="Baudrate">Baudrate.</param>
        /// <param name="DataBits">Bits per trasmitted byte.</param>
        /// <param name="StopBits">Number of stop bits.</param>
        /// <param name="Parity">Parity to use.</param>
        /// <returns></returns>

        public ErrorsFtCom D2XX_SetComParams(int Baudrate, DataBits DataBits, StopBits StopBits, Parity Parity)
        {
            // Data format is set only if the baud rate succeeded; the first failure is the one
            // returned.
            ErrorsFtCom ftOperation = new ErrorsFtCom(ftInstance.SetBaudRate((uint)Baudrate));
            if (ftOperation.IsOk)
                ftOperation = new ErrorsFtCom(ftInstance.SetDataCharacteristics((byte)DataBits, (byte)StopBits, (byte)Parity));
            return ftOperation;
        }


        /// <summary>
        /// Usb device visible item for the user interface of an FTDI driver connector.
        /// </summary>
        [Serializable]
        public class UsbItem
        {
            /// <summary>
            /// Character that constitute the separation between the usb location and the serial number used by D2XX.
            /// </summary>
            public const char D2XX_SernumSeparator = '@';

            /// <summary>
            /// Extracts the serial number from a concatenated usb location and serial number string.
            /// </summary>
            /// <param name="sernum">Serial number to test.</param>
            /// <returns>Input serial number without the location part.</returns>

            public static String D2XX_ExtractSernum(String sernum)
            {
                // Same logic as the outer FTDI_Com.D2XX_ExtractSernum; keep the two in step.
                return sernum.Substring(sernum.IndexOf(D2XX_SernumSeparator) + 1);
            }

            public UInt32? ftHandle;
            /// <summary>
            /// User tag/identifier.
            /// </summary>
            public Object Tag { get; set; }
            /// <summary>
            /// Description.
            /// </summary>
            public string Description { get; set; }
            /// <summary>
            /// Serial number.
            /// </summary>
            public string Sernum { get; set; }
            /// <summary>
            /// Device path of an adapter on the WinUSB driver; null for D2XX adapters.
            /// </summary>
            public string WinUsbDevicePath { get; set; }


            /// <summary>
            /// Formatting prefix for the string shown to the user in the selection dialog.
            /// </summary>
            public string ToStringPrefix { get; set; } = string.Empty;

            public override string ToString()
            {
                try
                {
                    // A null Sernum throws inside the extraction, and the catch falls back to the
                    // type name.
                    return ToStringPrefix + D2XX_ExtractSernum(Sernum);
                }
                catch
                {
                    return base.ToString();
                }
            }
        }

        private BaseStreamT _BaseStream;
        /// <summary>
        /// Gets the underlying Stream for use with FtCom.
        /// </summary>
        public Stream BaseStream { get { return _BaseStream; } }

        /// <summary>
        /// Wrapper of the FTDI device connection to allow streaming without respect of message boundaries.
        /// </summary>
        public class BaseStreamT : Stream
        {
            /// <summary>
            /// Def_ReadTimeout default reading timeout.
            /// </summary>
            public const int Def_ReadTimeout = 1000;
            /// <summary>
            /// Def_WriteTimeout default writing timeout.
            /// </summary>
            public const int Def_WriteTimeout = 1000;
            private int _ReadTimeout;
            private int _WriteTimeout;
            private FTDI_Com creator;

            /// <summary>
            /// Indicates whether timeout properties are usable for Stream.
            /// </summary>
            public override bool CanTimeout
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Gets/sets reading timeout.
            /// </summary>
            public override int ReadTimeout
            {
                get
                {
                    return _ReadTimeout;
                }
                set
                {
                    // A negative value casts to a large unsigned number, and zero is raised to 1
                    // ms, so a zero timeout never reaches the driver while the property still
                    // stores the value given.
                    uint val = (uint)value;
                    if (val < 1)
                        val = 1;
                    // The driver sets both timeouts in one call, so the current write timeout is
                    // sent along with the new read timeout.
                    ErrorsFtCom ftOperation = new ErrorsFtCom(creator.ftInstance.SetTimeouts(val, (uint)WriteTimeout));
                    if (ftOperation.IsOk)
                        _ReadTimeout = value;
                    else
                        throw new IOException("Error :" + ftOperation.ToString());
                }
            }

            ///<summary>
            /// Gets/sets timeout writing operations.
            /// </summary>
            public override int WriteTimeout
            {
                get
                {
                    return _WriteTimeout;
                }
                set
                {
                    uint val = (uint)value;
                    if (val < 1)
                        val = 1;
                    // Sends the stored read timeout together with the new write timeout, since the
                    // driver takes both at once.
                    ErrorsFtCom ftOperation = new ErrorsFtCom(creator.ftInstance.SetTimeouts((uint)ReadTimeout, val));
                    if (ftOperation.IsOk)
                        _WriteTimeout = value;
                    else
                        throw new IOException("Error :" + ftOperation.ToString());
                }
            }

            /// <summary>
            /// Tells if Stream supports reading.
            /// </summary>
            public override bool CanRead
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Tells if Stream supports seeking.
            /// </summary>
            public override bool CanSeek
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Tells if Stream supports writing.
            /// </summary>
            public override bool CanWrite
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Clears all buffers of the stream and causes any buffered data to be written.
            /// </summary>
            public override void Flush()
            {
            }

            /// <summary>
            /// Closes the current stream and releases the device connection associated with the current stream.
            /// </summary>
            public override void Close()
            {
                // Closes the device shared with FTDI_Com, so D2XX_Close afterwards acts on an
                // already closed handle.
                creator.ftInstance.Close();
                base.Close();
            }

            /// <summary>
            /// Gets against the length of the data available on the stream.
            /// </summary>
            public override long Length
            {
                get
                {
                    throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Current stream position.
            /// </summary>
            public override long Position
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Reads bytes from the instrument and copies them in buffer.
            /// </summary>
            /// <param name="buffer">Reference to an array of bytes where the read values are stored. Should be of the same size of count.</param>
            /// <param name="offset">Offset in bytes within the buffer where write operations are executed.</param>
            /// <param name="count">Number of bytes to be read.</param>
            /// <returns>Quantity of bytes effectively read.</returns>

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Reads into a temporary buffer first because the driver call takes no offset.
                byte[] _buffer = new byte[count];
                uint bytesRead = 0;
                ErrorsFtCom ftOperation = new ErrorsFtCom(creator.ftInstance.Read(_buffer, (uint)count, ref bytesRead));
                if (!ftOperation.IsOk)
                {
                    throw new IOException(ftOperation.ToString());
                }
                // A zero-byte read with count > 0 means the driver timeout expired, so it is
                // reported as TimeoutException instead of end of stream.
                if ((count > 0) && (bytesRead == 0))
                    throw new TimeoutException();
                // Copies all count bytes, so buffer must hold offset + count bytes even when fewer
                // were read.
                Array.Copy(_buffer, 0, buffer, offset, count);
                return (int)bytesRead;
            }

            /// <summary>
            /// Sets the current position (base of reference) of the current stream.
            /// </summary>
            /// <param name="offset">Position of - read/write - on bytes.</param>
            /// <param name="origin">Reference to obtain new position.</param>
            /// <returns>New position within the current stream.</returns>
            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Sets the length of the current stream.
            /// </summary>
            /// <param name="value">Desired lenght of the current stream in bytes.</param>
            public override void SetLength(long value)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Writes data to a device.
            /// </summary>
            /// <param name="buffer">Serie of bytes to send to the instrument.</param>
            /// <param name="offset">Point of the buffer from which data is taken.</param>
            /// <param name="count">Length of data to be written.</param>
            public override void Write(byte[] buffer, int offset, int count)
            {
                uint bytesWritten = 0;
                // Copies the slice at offset into a fresh array because the driver call writes
                // from index 0.
                byte[] _buffer = new byte[count];
                Array.Copy(buffer, offset, _buffer, 0, count);
                ErrorsFtCom ftOperation = new ErrorsFtCom(creator.ftInstance.Write(_buffer, count, ref bytesWritten));
                if (!ftOperation.IsOk)
                {
                    throw new IOException(ftOperation.ToString());
                }
                // The driver reports success when its write timeout expires after part of the data.
                if (bytesWritten < count)
                {
                    throw new IOException("Write timeout: " + bytesWritten + " of " + count + " bytes written.");
                }
            }

            public BaseStreamT(FTDI_Com creator)
            {
                this.creator = creator;
                // Sets the fields directly because the property setters would call the driver
                // before any device is open.
                _ReadTimeout = Def_ReadTimeout;
                _WriteTimeout = Def_WriteTimeout;
            }
        }

        /// <summary>
        /// Gets the list of available item.
        /// </summary>
        /// <returns>Available items.</returns>
        public List<UsbItem> D2XX_GetItemsList()
        {
            FTD2XX.FT_DEVICE_INFO_NODE[] devices;
            var ufl = new List<UsbItem>();
            // On a listing error the method returns an empty list, the same as when no adapters
            // are connected.
            if (GetDeviceList(out devices).IsOk)
            {
                foreach (var dev in devices)
                {
                    ufl.Add( new UsbItem
                            {
                                Sernum = dev.SerialNumber,
                                Description = dev.Description
                            });
                }
            }
            return ufl;
        }
    }
}
