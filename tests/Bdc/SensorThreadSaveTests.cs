using System;
using System.Collections.ObjectModel;
using System.Linq;
using AlsaRel;
using belbeDorCal;
using FTD2XX_NET;
using nSensProfile;
using nSensProfile.DataTypes.NovaxTypes;
using Xunit;
using static Tests.Sens.SensorSim;

namespace Tests.Bdc
{
    /// <summary>
    /// belbeDorCal's sensor access as the program creates it, against a simulated probe.
    /// </summary>
    public class SensorThreadSaveTests : SimSetup
    {
        /// <summary>
        /// Builds on Probe with the registers the status and calibration tests read. The status
        /// test requires LastFactCal to equal the date written below.
        /// </summary>
        SimDevice FullProbe(Guid? guid = null, int profileCap = 0x0E)
        {
            SimDevice dev = Probe(this, guid: guid, profileCap: profileCap);
            dev.Registers[(0xF2, 0)] = new byte[] { 0x7D };
            dev.Registers[(0x301, 14)] = new T_Calstruct { CalibratedCalPointEntries = 3 }.ToByteBuff();
            var datim = new T_DATIM();
            datim.FromDateTime(new DateTime(2025, 3, 4, 5, 6, 7));
            dev.Registers[(0x301, 5)] = datim.ToByteBuff();
            dev.SetString(0x301, 3, "MK", 20);
            return dev;
        }

        /// <summary>
        /// Open must succeed, so a probe answering under this serial number has to be registered
        /// first. Asserting here makes a failed open show up at the open, not at a later call.
        /// </summary>
        static SensorThreadSave OpenSens()
        {
            var sens = new SensorThreadSave();
            Assert.True(sens.Open(0, "NONBCNV@7").IsOk);
            return sens;
        }

        [Fact]
        public void OpenBySerial_FullStatusRead()
        {
            FullProbe();
            SensorThreadSave sens = OpenSens();
            Assert.Equal("NONBCNV@7", sens.OpenedUsbItem().Sernum);
            ErrorSens err = sens.GetSensorStatusHandled(out SensStatus status, false, out bool reinit);
            Assert.True(err.IsOk, err.ToString());
            // Only the first status read after opening reports reinit. A repeated read does not,
            // and after Close the read fails and leaves MValFull null.
            Assert.True(reinit);
            Assert.Equal("SN123456", status.SensInfos.SerialNumber);
            Assert.Equal("V2.10 C014", status.SensInfos.Firmware);
            Assert.True(status.SensInfos.IsHumiditySens);
            Assert.True(status.SensInfos.nSensHT.IsFactCalAvailable);
            Assert.Equal(new DateTime(2025, 3, 4, 5, 6, 7), status.SensInfos.nSensHT.LastFactCal);
            Assert.Equal(45.5, status.MValFull.CalibratedValues.Hum);
            Assert.Equal(23.25, status.MValFull.CalibratedValues.Temperature);

            Assert.True(sens.GetSensorStatusHandled(out status, false, out reinit).IsOk);
            Assert.False(reinit);
            Assert.True(sens.Close().IsOk);
            Assert.False(sens.GetSensorStatusHandled(out status, false, out reinit).IsOk);
            Assert.Null(status.MValFull);
        }

        [Fact]
        public void UsbAdapters_ListedByAdapterKind()
        {
            Add("NONBCNV@2");
            Add("NONBCNB@1", "USB-NBUS Bus Cnv");
            Add("NORSCNV@3", "USB-RS485 Converter");
            // All is the union of the other two kinds. The RS485 converter appears in none of
            // them.
            Assert.Equal(new[] { "NONBCNV@2" }, SensorThreadSave.GetUsbAdapters(SensorThreadSave.AdapterKindT.Normal).Select(a => a.Sernum));
            Assert.Equal(new[] { "NONBCNB@1" }, SensorThreadSave.GetUsbAdapters(SensorThreadSave.AdapterKindT.Test52).Select(a => a.Sernum));
            Assert.Equal(new[] { "NONBCNV@2", "NONBCNB@1" }, SensorThreadSave.GetUsbAdapters(SensorThreadSave.AdapterKindT.All).Select(a => a.Sernum));
        }

        [Theory]
        [InlineData("unknown", 0x0E, 1, 0, ErrorSens.ErrSens.DeviceUnknown)]
        [InlineData("ht", 0, 1, 0, ErrorSens.ErrSens.CapDeviceToLow)]
        [InlineData("ht", 0x0E, 2, 0, ErrorSens.ErrSens.CapMasterToLow)]
        [InlineData("ht", 0x0E, 1, 0x100, ErrorSens.ErrSens.NoInit)]
        public void SensorRefused_GivesItsErrorCode(string kind, int profileCap, int reqMasterCap, int flags, ErrorSens.ErrSens expected)
        {
            // A fresh Guid matches no known device. The other rows use the HT guid. The error is
            // expected both as the return value and in status.ErrorCode, and a refused sensor
            // never reports reinit.
            SimDevice dev = FullProbe(kind == "unknown" ? Guid.NewGuid() : iSensProfile.DEVICEGUID_HT_Exx, profileCap);
            dev.ReqMasterCap = reqMasterCap;
            SetMeas(dev, 45.5, 23.25, flags);
            ErrorSens err = OpenSens().GetSensorStatusHandled(out SensStatus status, false, out bool reinit);
            Assert.Equal(expected, err.ErrorCode);
            Assert.Equal(expected, status.ErrorCode.ErrorCode);
            Assert.False(reinit);

            // The error shown with the values follows the error code.
            var changed = new System.Collections.Generic.List<string>();
            status.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            status.ErrorCode = new ErrorSens();
            Assert.Contains(nameof(SensStatus.MValFullErr), changed);
        }

        [Fact]
        public void CalPointEntries_SortedBySetValue()
        {
            SimDevice dev = FullProbe();
            // Entries come back ordered by Calsoll, not by index: 11.3 at index 3, then 33.1 at 5,
            // then 75.3 at 0.
            dev.Registers[(0x202, 2)] = new byte[] { 0, 3, 5 };
            dev.Registers[(0x200, 0)] = new CalPointEntryInf(75.3).ToByteBuff();
            dev.Registers[(0x200, 3)] = new CalPointEntryInf(11.3).ToByteBuff();
            dev.Registers[(0x200, 5)] = new CalPointEntryInf(33.1).ToByteBuff();
            Assert.True(OpenSens().ReadCalPointEntries(false, out ObservableCollection<CalPointEntry> entries).IsOk);
            Assert.Equal(new[] { 11.3, 33.1, 75.3 }, entries.Select(e => e.CalPointEntryInf_.Calsoll));
            Assert.Equal(new int?[] { 3, 5, 0 }, entries.Select(e => e.CalPointEntryIndex));
        }

        [Fact]
        public void StoreCal_WrongPasswordRefused()
        {
            SimDevice dev = FullProbe();
            // Group 0x201 is protected. With a wrong password both calls give ErrProfile.Psw and
            // nothing is written. A change from the right password to itself is accepted and lets
            // the store through, which then writes calPar's bytes unchanged.
            dev.Password = "AB12";
            dev.ProtectedGroups.Add(0x201);
            dev.SetAnswers[(0x201, 1)] = new StoreCalInfo().ToByteBuff();
            SensorThreadSave sens = OpenSens();
            var calPar = new CalPar { calPointEntryIndex = 3, Calsoll = 75.3 };

            Assert.Equal((int)ErrorsProf.ErrProfile.Psw, sens.DoChangePsw(new tPswChng { OldPsw = "XX", NewPsw = "XX" }).ErrorCodeAsInt);
            Assert.Equal((int)ErrorsProf.ErrProfile.Psw, sens.DoStoreCal(false, calPar, out StoreCalInfo sci).ErrorCodeAsInt);
            Assert.False(dev.Registers.ContainsKey((0x201, 1)));

            Assert.True(sens.DoChangePsw(new tPswChng { OldPsw = "AB12", NewPsw = "AB12" }).IsOk);
            Assert.True(sens.DoStoreCal(false, calPar, out sci).IsOk);
            Assert.Equal(calPar.ToByteBuff(), dev.Registers[(0x201, 1)]);
        }

        [Fact]
        public void DummySettings_WrittenAndReadBack()
        {
            SimDevice dev = FullProbe();
            // Limits are in raw units. A temperature of 130 is clamped to 12500 and reads back as
            // 125, and the write reports WRN_ranCorr instead of failing.
            dev.Limits[(0x101, 1)] = (-4000, 12500);
            dev.Limits[(0x101, 2)] = (0, 10000);
            SensorThreadSave sens = OpenSens();
            var conf = new UcDummySetConf { Temperature = 130, Humidity = 55.5, DummyKind = TDummyKind.T_DummyKind.DummyTempHum };
            Assert.True(sens.ReadWriteDummySettings(true, ref conf, "AB12").IsWRN_ranCorr);
            Assert.Equal(125, conf.Temperature);
            Assert.Equal("", ((STRf)new STRf(20).FromByteBuff(dev.Registers[(0x101, 3)], 0)).Value);

            var read = new UcDummySetConf();
            // Reading is done with an empty password, and the dummy kind read back marks a
            // humidity device.
            Assert.True(sens.ReadWriteDummySettings(false, ref read, string.Empty).IsOk);
            Assert.Equal(125, read.Temperature);
            Assert.Equal(55.5, read.Humidity);
            Assert.Equal(TDummyKind.T_DummyKind.DummyTempHum, read.DummyKind);
            Assert.True(read.IsHumidityDevice);
        }

        [Fact]
        public void ChangePassword_NewAcceptedOldRefused_StatusFollows()
        {
            SimDevice dev = FullProbe();
            SensorThreadSave sens = OpenSens();
            Assert.True(sens.GetSensorStatusHandled(out SensStatus status, false, out bool reinit).IsOk);
            Assert.False(status.PasswordProtected);
            // Once a password is set, the status reports protection without a reinit, and an empty
            // old password no longer allows a change.
            Assert.True(sens.DoChangePsw(new tPswChng { OldPsw = "", NewPsw = "AB12" }).IsOk);
            Assert.True(sens.IsPasswordSet(out bool set).IsOk && set);
            Assert.True(sens.GetSensorStatusHandled(out status, false, out reinit).IsOk);
            Assert.False(reinit);
            Assert.True(status.PasswordProtected);
            Assert.False(sens.DoChangePsw(new tPswChng { OldPsw = "", NewPsw = "CD34" }).IsOk);
            Assert.True(sens.DoChangePsw(new tPswChng { OldPsw = "AB12", NewPsw = "CD34" }).IsOk);
            Assert.Equal("CD34", dev.Password);
        }
    }
}
