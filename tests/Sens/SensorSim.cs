/*
 * Builds a simulated probe by adding a device to a SimSetup and filling in its identity fields,
 * one string entry and raw register bytes. Measurement bytes come from serializing an MvalFull, so
 * they follow the profile's own layout. WaitFor polls a condition every 20 ms until it holds or
 * the time runs out.
 */
using System;
using System.Threading;
using FTD2XX_NET;
using nSensProfile;
using nSensProfile.DataTypes.NovaxTypes;

namespace Tests.Sens
{
    /// <summary>
    /// A simulated nSens probe behind a simulated adapter, its values written with the profile's own types.
    /// </summary>
    public static class SensorSim
    {
        public static SimDevice Probe(SimSetup sim, string sernum = "NONBCNV@7", Guid? guid = null, int profileCap = 0x0E)
        {
            SimDevice dev = sim.Add(sernum);
            // Without a guid argument, the device reports the profile's HT_Exx device GUID.
            dev.Guid = guid ?? iSensProfile.DEVICEGUID_HT_Exx;
            dev.ProfileCap = profileCap;
            dev.ReqMasterCap = 1;
            dev.FirmwareMajor = 2;
            dev.FirmwareMinor = 10;
            dev.Name = "nSens-HT";
            dev.SetString(0x301, 1, "SN123456", 20);
            dev.Registers[(0x04, 0)] = new byte[] { 1 };
            // The starting reading is 45.5 humidity and 23.25 temperature with no status flags.
            SetMeas(dev, 45.5, 23.25, 0);
            return dev;
        }

        public static void SetMeas(SimDevice dev, double hum, double temp, int flags)
        {
            var m = new MvalFull { DxxVal = 1.5 };
            m.StatFlags.Value = flags;
            m.CalibratedValues.Hum = hum;
            m.CalibratedValues.Temperature = temp;
            // The uncalibrated values are offset by +1 and -1, so a test can tell which set was
            // read; for example, hum 45.5 gives 46.5 and temp 23.25 gives 22.25.
            m.UnCalibratedValues.Hum = hum + 1;
            m.UnCalibratedValues.Temperature = temp - 1;
            // The serialized record replaces the bytes at key (0x100, 2), so each call overwrites
            // the previous measurement.
            dev.Registers[(0x100, 2)] = m.ToByteBuff();
        }

        public static bool WaitFor(Func<bool> condition, int ms = 15000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (!condition())
            {
                // The deadline is checked only after the condition fails, so a condition that is
                // already true returns true even with ms 0, and a timeout can overrun by one 20 ms
                // sleep plus one evaluation.
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
