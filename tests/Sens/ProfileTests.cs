/*
 * Calls the calibration, dummy-value and password functions of iSensProfile on a device from
 * Probe. Each test checks both the returned results and what the device received. Open sets baud
 * rate, framing and bus address before opening the adapter by serial; the using block disposes the
 * profile.
 */
using System;
using System.Linq;
using FTD2XX_NET;
using nSensProfile;
using nSensProfile.DataTypes.NovaxTypes;
using Xunit;
using static Tests.Sens.SensorSim;

namespace Tests.Sens
{
    /// <summary>
    /// The profile calls that belbeDorCal makes, on a profile that opens its own adapter.
    /// </summary>
    public class ProfileTests : SimSetup
    {
        iSensProfile Open(SimDevice dev)
        {
            var prof = new iSensProfile { BaudRate = 38400, TwoStopBit = true, NovaxB = true, NovaxBAddress = 125 };
            int n = 0;
            Assert.True(prof.OpenComD2XX(ref n, "NONBCNV@7").IsOk);
            return prof;
        }

        [Fact]
        public void Calibration_PreCalStoreClearAndEntries()
        {
            SimDevice dev = Probe(this);
            // SetAnswers holds the reply to a write at (group, index), while the written data
            // itself lands in Registers, as the checks on (0x201, 0) and (0x201, 2) show.
            dev.SetAnswers[(0x201, 0)] = new PreCalInfo { Info = 1 }.ToByteBuff();
            dev.SetAnswers[(0x251, 1)] = new StoreCalInfo { StoreInfo = nsCalStoreInfo.sStoreOverridden }.ToByteBuff();
            dev.Registers[(0x202, 2)] = new byte[] { 0, 3 };
            dev.Registers[(0x200, 3)] = new CalPointEntryInf(75.3) { RefEntryIndex = new RefEntryIndex { Value = RefEntryIndex.SpezRefEntryIndex.ManCal } }.ToByteBuff();
            // Two tCalRefData records stored back to back; GetCalRefCompHumAll is expected to
            // return them in this order.
            dev.Registers[(0x501, 0xFF)] = new tCalRefData { RefHum = 11.3 }.ToByteBuff().Concat(new tCalRefData { RefHum = 75.29 }.ToByteBuff()).ToArray();
            using (iSensProfile prof = Open(dev))
            {
                var pre = new PreCalPar();
                pre.DatTim.FromDateTime(new DateTime(2026, 12, 13, 10, 20, 30));
                Assert.True(prof.DoPreCal(false, pre, out PreCalInfo preInfo).IsOk);
                Assert.Equal(1, preInfo.Info);
                // The PreCalPar the device received is decoded again. The test never set
                // URefDistWarnLevel, so 4.8 comes from PreCalPar or DoPreCal, and the date set
                // above must survive the encoding.
                var sent = (PreCalPar)new PreCalPar().FromByteBuff(dev.Registers[(0x201, 0)], 0);
                Assert.Equal(4.8, sent.URefDistWarnLevel);
                Assert.Equal(new DateTime(2026, 12, 13, 10, 20, 30), sent.DatTim.GetDateTime());

                var calPar = new CalPar { calPointEntryIndex = 1, Calsoll = 23.5 };
                Assert.True(prof.DoStoreCal(true, calPar, out StoreCalInfo sci).IsOk);
                Assert.Equal(nsCalStoreInfo.sStoreOverridden, sci.StoreInfo);
                Assert.False(prof.DoStoreCal(false, calPar, out sci).IsOk);
                Assert.True(prof.DoClrCal(false, calPar).IsOk);
                // DoClrCal sends calPar unchanged: its bytes are exactly what lands in (0x201, 2).
                Assert.Equal(calPar.ToByteBuff(), dev.Registers[(0x201, 2)]);

                Assert.True(prof.GetUsedCalPointEntries(false, out byte[] used).IsOk);
                Assert.Equal(new byte[] { 0, 3 }, used);
                Assert.True(prof.GetCalPointEntryInf(false, 3, out CalPointEntryInf inf).IsOk);
                Assert.Equal(75.3, inf.Calsoll);
                Assert.Equal(RefEntryIndex.SpezRefEntryIndex.ManCal, inf.RefEntryIndex.Value);
                Assert.True(prof.GetCalPointEntryInf(true, 0, out inf).IsObjectNotAvailable);

                Assert.True(prof.GetCalRefCompHumAll(25, out tCalRefDataArray all).IsOk);
                Assert.Equal(new[] { 11.3, 75.29 }, all.Items.Select(n => n.RefHum));
            }
        }

        [Fact]
        public void DummyValues_RangeCorrectedAndKindKept()
        {
            SimDevice dev = Probe(this);
            // Limits are raw values scaled by 100, so they span -40.00 to 125.00.
            dev.Limits[(0x101, 1)] = (-4000, 12500);
            using (iSensProfile prof = Open(dev))
            {
                Assert.True(prof.SetDumValTempPsw("AB12").IsOk);
                double t = 150;
                // 150 × 100 = 15000 exceeds 12500, so the call reports WRN_ranCorr and writes the
                // kept value, 125, back into t.
                var err = prof.GetSetDummyVal(true, false, ref t);
                Assert.True(err.IsWRN_ranCorr);
                Assert.Equal(125, t);
                t = -12.5;
                // -12.5 gives -1250, which lies within the limits; it is stored as is, and a read
                // with false returns it.
                Assert.True(prof.GetSetDummyVal(true, false, ref t).IsOk);
                Assert.True(prof.GetSetDummyVal(false, false, ref t).IsOk);
                Assert.Equal(-12.5, t);

                var kind = TDummyKind.T_DummyKind.DummyTempHum;
                Assert.True(prof.GetSetDummyKind(true, ref kind).IsOk);
                // kind is overwritten with NoDummy so that the read with false must bring back the
                // stored DummyTempHum.
                kind = TDummyKind.T_DummyKind.NoDummy;
                Assert.True(prof.GetSetDummyKind(false, ref kind).IsOk);
                Assert.Equal(TDummyKind.T_DummyKind.DummyTempHum, kind);
            }
        }

        [Fact]
        public void Password_WrongRefusedAndChanged()
        {
            SimDevice dev = Probe(this);
            using (iSensProfile prof = Open(dev))
            {
                // CheckPsw reports success even for a wrong password; the outcome is given only in
                // stat.
                Assert.True(prof.CheckPsw("", out iSensProfile.TPswStat stat).IsOk);
                Assert.Equal(iSensProfile.TPswStat.NotProtected, stat);
                Assert.True(prof.DoChangePsw(new tPswChng { OldPsw = "", NewPsw = "AB12" }).IsOk);
                Assert.True(prof.IsPasswordSet(out bool set).IsOk && set);

                // A change with the wrong old password fails with ErrProfile.Psw and leaves the
                // device password at AB12.
                var err = prof.DoChangePsw(new tPswChng { OldPsw = "XX", NewPsw = "CD34" });
                Assert.Equal((int)ErrorsProf.ErrProfile.Psw, err.ErrorCodeAsInt);
                Assert.Equal("AB12", dev.Password);
                Assert.True(prof.CheckPsw("XX", out stat).IsOk);
                Assert.Equal(iSensProfile.TPswStat.ProtectedWrong, stat);
                Assert.True(prof.CheckPsw("AB12", out stat).IsOk);
                Assert.Equal(iSensProfile.TPswStat.ProtectedOk, stat);
            }
        }
    }
}
