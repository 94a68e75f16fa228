/*
 * Runs TSensChannel against devices set up by Probe. A channel is opened on an adapter picked by
 * serial number and started. The tests then wait until it reports online state, measured values,
 * sensor info or password status. Further cases cover incompatible sensors, a channel without a
 * device, switching adapters and a device that stops answering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlsaRel;
using FTD2XX_NET;
using FTDI_Com_NS;
using nLnSCh;
using nLnSChNS;
using nSensProfile;
using Xunit;
using static Tests.Sens.SensorSim;

namespace Tests.Sens
{
    public class ChannelTests : SimSetup
    {
        /// <summary>
        /// Single throws unless exactly one listed adapter has this serial; IsOpen is set before
        /// Run.
        /// </summary>
        static TSensChannel OpenChannel(string sernum = "NONBCNV@7")
        {
            var item = new FTDI_Com().D2XX_GetItemsList().Single(n => n.Sernum == sernum);
            var ch = new TSensChannel(item);
            ch.IsOpen = true;
            ch.Run = true;
            return ch;
        }

        [Fact]
        public void Channel_GoesOnlineAndDeliversValuesAndInfo()
        {
            SimDevice dev = Probe(this);
            var updates = new List<TSensChannel.MeasValsUpdatedEventArgs>();
            using (TSensChannel ch = OpenChannel())
            {
                Assert.Equal("NONBCNV@7", ch.ToString());
                // Updates arrive on another thread, so the list is locked both when adding and
                // when reading.
                ch.MeasValsUpdated += (s, e) => { lock (updates) updates.Add(e); };
                Assert.True(WaitFor(() => ch.SensorIsOnline));
                // Only updates that carry MeasVals count, since others may come first.
                Assert.True(WaitFor(() => { lock (updates) return updates.Any(u => u.MeasVals != null); }));
                var m = updates.First(u => u.MeasVals != null).MeasVals;
                Assert.Equal(45.5, m.CalibratedValues.Hum);
                Assert.Equal(23.25, m.CalibratedValues.Temperature);
                Assert.Equal(1.5, m.DxxVal);
                Assert.Equal("SN123456", ch.SensInfo.SerialNumber);
                Assert.Equal("V2.10", ch.SensInfo.FirmwareVersion);
                Assert.Equal(iSensProfile.SensorKind.HT_Exx, ch.SensInfo.SensorKind);
                Assert.True(ch.Sensor.IsCompatible);
                // The channel is expected to run the adapter at 38400 baud.
                Assert.Equal(38400u, SimAdapter.Registered[0].BaudRate);

                // After Close, MeasVals is cleared and bit 0 of the adapter's Flags is clear,
                // while ToString still gives the serial number.
                ch.Close();
                Assert.False(ch.IsOpen);
                Assert.Null(ch.MeasVals);
                Assert.Equal("NONBCNV@7", ch.ToString());
                Assert.Equal(0u, SimAdapter.Registered[0].Flags & 1);
            }
        }

        [Theory]
        [InlineData(false, 0x0E, Compatibility.SensorAndProductNotCompatible)]
        [InlineData(true, 0x0D, Compatibility.ProductNotCompatible)]
        public void Channel_IncompatibleSensorStaysOffline(bool knownGuid, int profileCap, Compatibility expected)
        {
            // Each case breaks compatibility in one way: an unknown GUID, or profile capability
            // 0x0D instead of 0x0E.
            Probe(this, guid: knownGuid ? iSensProfile.DEVICEGUID_T_Nxx : Guid.NewGuid(), profileCap: profileCap);
            using (TSensChannel ch = OpenChannel())
            {
                // Compatibility is read once it has a value; the channel must then stay offline
                // with no SensInfo.
                Assert.True(WaitFor(() => ch.Sensor?.Compatibility != null));
                Assert.Equal(expected, ch.Sensor.Compatibility);
                Assert.False(ch.SensorIsOnline);
                Assert.Null(ch.SensInfo);
            }
        }

        [Fact]
        public void Channel_PasswordStatusFollowsDevice()
        {
            SimDevice dev = Probe(this);
            using (TSensChannel ch = OpenChannel())
            {
                Assert.True(WaitFor(() => ch.SensorIsOnline));
                Assert.Equal(iSensProfile.TPswStat.NotProtected, ch.PswStatGetAsync().Result);

                // Only the device password is changed here; the channel rates its own password
                // against it, and doing so leaves the device password as it is.
                dev.Password = "AB12";
                ch.Password = "XX";
                Assert.True(WaitFor(() => ch.PswStat == iSensProfile.TPswStat.ProtectedWrong));
                ch.Password = "AB12";
                Assert.True(WaitFor(() => ch.PswStat == iSensProfile.TPswStat.ProtectedOk));
                Assert.Equal("AB12", dev.Password);
            }
        }

        [Fact]
        public void Channel_WithoutDevice_AnswersAndKeepsItsThread()
        {
            // Without a USB item the channel still answers: ToString is empty and the password
            // status is NotProtected.
            using (var ch = new TSensChannel())
            {
                Assert.Equal("", ch.ToString());
                Assert.Equal(iSensProfile.TPswStat.NotProtected, ch.PswStatGetAsync().Result);
                // An exception in the invoked delegate is rethrown to the caller, and the next
                // call still runs, with a null sensor.
                Assert.Throws<InvalidOperationException>(() => ch.InvokeHandleThread(sensor => throw new InvalidOperationException()));
                ch.InvokeHandleThread(sensor => Assert.Null(sensor));
            }
        }

        [Fact]
        public void Channel_SwitchedToAnotherAdapter_ClosesTheFirst()
        {
            Probe(this);
            Probe(this, "NONBCNV@8");
            using (TSensChannel ch = OpenChannel())
            {
                // Assigning a new UsbItem clears bit 0 on the first adapter and sets it on the
                // second.
                ch.UsbItem = new FTDI_Com().D2XX_GetItemsList().Single(n => n.Sernum == "NONBCNV@8");
                Assert.Equal(0u, SimAdapter.Registered[0].Flags & 1);
                Assert.Equal(1u, SimAdapter.Registered[1].Flags & 1);
                Assert.Equal("NONBCNV@8", ch.ToString());
            }
        }

        [Fact]
        public void Channel_DeviceThatStopsAnsweringGoesOffline()
        {
            SimDevice dev = Probe(this);
            using (TSensChannel ch = OpenChannel())
            {
                Assert.True(WaitFor(() => ch.MeasVals != null));
                // The timeouts are shortened through InvokeHandleThread so that missed answers
                // turn into timeouts quickly; the wait then allows 20 s for the channel to notice.
                ch.InvokeHandleThread(sensor => sensor.Profile.SetTimeouts(50));
                dev.Answering = false;
                Assert.True(WaitFor(() => !ch.SensorIsOnline, 20000));
                // Once offline, the sensor is back in its scan state and SensInfo is cleared.
                Assert.IsType<NovaxDevice.DSScan>(ch.Sensor.State);
                Assert.Null(ch.SensInfo);
            }
        }
    }
}
