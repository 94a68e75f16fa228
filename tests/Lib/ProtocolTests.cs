/*
 * Exercises Wrp requests against a device registered through Add. Each test seeds the device's
 * registers, limits, password or answering flag, then opens a Wrp on the device's USB serial
 * number. It then checks the decoded values and ErrorsNovax results that come back. The listing
 * test covers D2XX_GetItemsList filtering without opening anything. The state-machine theory
 * drives NovaxDevice's scan over a raw FTDI_Com stream to check how the supported-device list
 * decides compatibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlsaRel;
using FTD2XX_NET;
using FTDI_Com_NS;
using Xunit;

namespace Tests.Lib
{
    public class ProtocolTests : SimSetup
    {
        /// <summary>
        /// Set as ErrorProfileEnumType so that ErrorCode returns device errors as these members;
        /// the tests compare them both as enum values and as ints.
        /// </summary>
        enum DevErr { OK, transmissionError, opcodeInvalid, indexInvalid, Psw = 0x16, WRN_ranCorr = 0x80 }

        /// <summary>
        /// Opens the adapter with this serial number and a 300 ms timeout, and fails the test at
        /// once if OpenComD2XX does not report success.
        /// </summary>
        Wrp Open(SimDevice dev, string sernum = "NONBCNV@1")
        {
            var wrp = new Wrp { TwoStopBit = true, NovaxB = true };
            wrp.SetTimeouts(300);
            int n = 0;
            Assert.True(wrp.OpenComD2XX(ref n, sernum).IsOk);
            return wrp;
        }

        [Fact]
        public void Request_AnsweredAndDecoded()
        {
            SimDevice dev = Add("NONBCNV@1");
            dev.Registers[(0x301, 11)] = BitConverter.GetBytes((ushort)2500);
            // The string field is 20 bytes long; the failing request at the end of the test relies
            // on that length.
            dev.SetString(0x301, 1, "SN-0815", 20);
            dev.Registers[(0x04, 0)] = new byte[] { 1 };
            using (Wrp wrp = Open(dev))
            {
                Assert.True(wrp.Opened);
                Assert.Equal("NONBCNV@1", wrp.OpenedUsbItem.Sernum);
                // GetNumeric divides the raw value by the last argument: 2500 / 10000 gives the
                // 0.25 checked below.
                Assert.True(wrp.GetNumeric<UInt16>(0x301, 11, out double gain, 10000).IsOk);
                Assert.Equal(0.25, gain);
                Assert.True(wrp.GetStrF(0x301, 1, out string snr, 20).IsOk);
                Assert.Equal("SN-0815", snr);
                Assert.True(wrp.GetBinStruct(new NovaxCommand(0x04, 0), out BOOLEAN flag).IsOk);
                Assert.True(flag.Value);

                // SetNumeric scales by 100 before sending: -12.34 × 100 = -1234, stored as the two
                // bytes BitConverter gives for that short.
                Assert.True(wrp.SetNumeric<short>(0x101, 1, -12.34, 100, out FromSlave fsl, Int32.MinValue).IsOk);
                Assert.Equal(BitConverter.GetBytes((short)-1234), dev.Registers[(0x101, 1)]);
                // This overload returns the raw register content as int without scaling, so -1234
                // comes back unchanged.
                Assert.True(wrp.GetNumeric<short, int>(0x101, 1, out int raw).IsOk);
                Assert.Equal(-1234, raw);
                Assert.True(wrp.SetStrF(0x101, 3, "ABC", 20).IsOk);
                // "ABC" is written as a fixed 20-byte field, not as 3 bytes.
                Assert.Equal(20, dev.Registers[(0x101, 3)].Length);
                // Asking for a 19-byte answer from the 20-byte string register is expected to
                // fail, so a wrong answer length is reported as an error.
                Assert.False(wrp.SendRequest(0x301, 1, null, out byte[] answer, 19).IsOk);
            }
            // Leaving the using block must clear bit 0 of Flags on every registered adapter; the
            // channel tests read that bit as the adapter's open state.
            Assert.DoesNotContain(SimAdapter.Registered, a => (a.Flags & 1) != 0);
        }

        [Fact]
        public void DeviceErrorCodes_SurfaceInErrorsNovax()
        {
            SimDevice dev = Add("NONBCNV@1");
            dev.Password = "SECRET";
            dev.Registers[(0x301, 1)] = new byte[20];
            dev.Limits[(0x101, 2)] = (0, 10000);
            using (Wrp wrp = Open(dev))
            {
                // Must be set before the calls below so that their error codes are read as DevErr.
                wrp.ErrorProfileEnumType = typeof(DevErr);
                // Group 0x999 was never seeded, so the device answers with an invalid opcode,
                // which also counts as object-not-available and keeps the requested group in
                // LastObjectInfo.
                ErrorsNovax err = wrp.GetNumeric<byte>(0x999, 0, out byte b);
                Assert.Equal(DevErr.opcodeInvalid, err.ErrorCode);
                Assert.True(err.IsObjectNotAvailable);
                Assert.Equal(0x999, err.LastObjectInfo.Group);
                // Only index 1 of group 0x301 was seeded, so index 7 yields indexInvalid.
                err = wrp.GetNumeric<byte>(0x301, 7, out b);
                Assert.Equal((int)DevErr.indexInvalid, err.ErrorCodeAsInt);

                // A zero-filled 40-byte password change does not match the device password set
                // above, so the write ends with the Psw code.
                byte[] pswChng = new byte[40];
                err = wrp.SetBinStruct(new NovaxCommand(0x202, 4, pswChng));
                Assert.Equal((int)DevErr.Psw, err.ErrorCodeAsInt);

                // 123.45 × 100 = 12345 exceeds the upper limit of 10000 set for (0x101, 2). The
                // call flags WRN_ranCorr, and the value the device kept comes back in fsl and
                // decodes to 10000.
                err = wrp.SetNumeric<short>(0x101, 2, 123.45, 100, out FromSlave fsl, 2);
                Assert.True(err.IsWRN_ranCorr);
                Assert.Equal(10000, Numeric<short>.FromByteBuffS(fsl.dd.ToArray(), 0).Value);
            }
        }

        [Fact]
        public void NoAnswer_IsTimeout_AndClosedComIsRefused()
        {
            SimDevice dev = Add("NONBCNV@1");
            dev.Answering = false;
            Wrp wrp = Open(dev);
            // With answering off, every request must end in a timeout; 50 ms keeps the wait short.
            wrp.SetTimeouts(50);
            Assert.True(wrp.GetNumeric<byte>(0xF2, 0, out byte addr).IsTimeout);
            dev.Answering = true;
            // A device set to address 3 is expected to stay silent as well, so this request also
            // times out.
            dev.Address = 3;
            Assert.True(wrp.GetNumeric<byte>(0xF2, 0, out addr).IsTimeout);
            // Closing twice is accepted, and both calls report success.
            Assert.True(wrp.CloseCom().IsOk);
            Assert.True(wrp.CloseCom().IsOk);
            // After closing, requests fail with ComNotOpen instead of timing out, and opening with
            // a serial that no adapter has also reports ComNotOpen.
            Assert.Equal((int)ErrorsNovax.ErrProt.ComNotOpen, wrp.GetNumeric<byte>(0xF2, 0, out addr).ErrorCodeAsInt);
            int n = 0;
            Assert.Equal((int)ErrorsNovax.ErrProt.ComNotOpen, wrp.OpenComD2XX(ref n, "NONBCNV@9").ErrorCodeAsInt);
        }

        [Fact]
        public void Listing_FiltersDescriptionAndPrefix_AndReportsDuplicates()
        {
            Add("A@NONBCNV@1");
            Add("B@NONBCNV@1", "USB-NBUS Converter 2");
            Add("NONBCNV@2", "USB-NBUS Converter 2");
            Add("NORSCNV@3", "USB-RS485 Converter");
            Add("NONBCNV@4", "Other");
            // An entry is listed only if its description is one of the given ones and its serial
            // carries the prefix. NORSCNV@3 and NONBCNV@4 fail one of these tests and drop out,
            // while A@NONBCNV@1, added with no description, still passes.
            List<FTDI_Com.UsbItem> items = Wrp.D2XX_GetItemsList(new[] { "USB-NBUS Converter", "USB-NBUS Converter 2" }, "NONBCNV@", out List<FTDI_Com.UsbItem> dups);
            Assert.Equal(new[] { "A@NONBCNV@1", "B@NONBCNV@1", "NONBCNV@2" }, items.Select(n => n.Sernum));
            // Both serials end in NONBCNV@1; they are reported as duplicates and also stay in the
            // main list.
            Assert.Equal(new[] { "A@NONBCNV@1", "B@NONBCNV@1" }, dups.Select(n => n.Sernum));

            // The single-description overload is given an already fetched full list as input, and
            // it finds no duplicates among the RS485 entries.
            items = Wrp.D2XX_GetItemsList("USB-RS485 Converter", "NORSCNV@", out dups, Wrp.D2XX_GetItemsList());
            Assert.Equal("NORSCNV@3", items.Single().Sernum);
            Assert.Empty(dups);
        }

        /// <summary>
        /// A minimal NovaxDevice whose Online state has an empty Run, so a finished scan simply
        /// stops in Online.
        /// </summary>
        class TestDevice : NovaxDevice
        {
            public class Online : DeviceState
            {
                public Online(NovaxDevice d) { target = d; }
                public override void Run() { }
            }
            public TestDevice(System.IO.Stream s, List<SupportedDevice> supported) : base("", s, supported, SCANTYPE_DEVICE)
            {
                // Puts the device into its scan state at construction; the theory then runs that
                // state once.
                SetScanForDevice();
            }
            public override void SetInitialize()
            {
                // Online is the state reached when initialization is requested; the compatible
                // case expects exactly one change, DSScan>Online.
                State = new Online(this);
                base.SetInitialize();
            }
            public override void DisposeManaged() { }
            public override void DisposeUnManaged() { }
        }

        /// <summary>
        /// One random GUID per test run, shared by all theory cases; only devices given this GUID
        /// match the supported entry.
        /// </summary>
        static readonly Guid Known = Guid.NewGuid();

        /// <summary>
        /// The supported entry built below accepts GUID Known, profile capability 0x0E and master
        /// capability 1; each failing case breaks exactly one of these.
        /// </summary>
        [Theory]
        [InlineData(true, 0x0E, 1, Compatibility.Compatible)]
        [InlineData(false, 0x0E, 1, Compatibility.SensorAndProductNotCompatible)]
        [InlineData(true, 0x0D, 1, Compatibility.ProductNotCompatible)]
        [InlineData(true, 0x0E, 2, Compatibility.MasterNotCompatible)]
        public void StateMachine_ScanDecidesCompatibility(bool knownGuid, int profileCap, int reqMCap, Compatibility expected)
        {
            SimDevice dev = Add("NONBCNV@1");
            dev.Guid = knownGuid ? Known : Guid.NewGuid();
            dev.ProfileCap = profileCap;
            dev.ReqMasterCap = reqMCap;
            // Firmware 2 and 10 is expected back as SwVers "V2.10".
            dev.FirmwareMajor = 2;
            dev.FirmwareMinor = 10;
            dev.Name = "nSens-HT";
            // Opened directly so that its BaseStream can feed TestDevice; it is closed at the end
            // of the test.
            var fd = new FTDI_Com();
            ErrorsFtCom.CheckOk(fd.D2XX_Open(new FTDI_Com.UsbItem { Sernum = "NONBCNV@1" }));
            var supported = new List<SupportedDevice> { new SupportedDevice(Known, "", 0x0E, 1, s => new NovaxCom(s, 1024, STRf.Cp1252, false, Wrp.TNovaxMode.Slave)) };
            var device = new TestDevice(fd.BaseStream, supported);
            var changes = new List<string>();
            // Records each state change as OldType>NewType for the check below.
            device.StateChanged += (s, e) => changes.Add(e.OldState.GetType().Name + ">" + e.NewState.GetType().Name);

            // A single Run of the scan state identifies the device and decides compatibility;
            // without compatibility the device stays in DSScan.
            device.State.Run();

            Assert.Equal(expected, device.Compatibility);
            Assert.Equal(expected == Compatibility.Compatible, device.IsCompatible);
            Assert.Equal("V2.10", device.SwVers);
            Assert.Equal("nSens-HT", device.UserFriendlyName);
            Assert.Equal(dev.Guid, device.DevGuid);
            if (device.IsCompatible)
                Assert.Equal(new[] { "DSScan>Online" }, changes);
            else
                Assert.IsType<NovaxDevice.DSScan>(device.State);
            fd.D2XX_Close();
        }
    }
}
