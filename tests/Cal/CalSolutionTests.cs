using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CalSolution2;
using FTD2XX_NET;
using FTDI_Com_NS;
using nLnSCh;
using nLnSChNS;
using nSensProfile;
using nSensProfile.DataTypes.NovaxTypes;
using Xunit;
using static Tests.Sens.SensorSim;

namespace Tests.Cal
{
    /// <summary>
    /// CalSolution2's statistics, log files, Excel rows and calibration, without its views.
    /// </summary>
    public class CalSolutionTests : SimSetup
    {
        [Fact]
        public void Statistic_OverTheLastSamples_TooFewReported()
        {
            // Only the last 4 samples are kept. On an empty statistic LatestVal throws, and the
            // queries return false. After 9, 1, 2, 3, 7 it holds 1, 2, 3, 7. Over the last 3 (2,
            // 3, 7): min 2, max 7, mean 4, and the deviation is sqrt((4 + 1 + 9) / (3 - 1)) =
            // sqrt(7).
            var st = new TStatistic(4);
            Assert.Throws<TooFewSamplesException>(() => st.LatestVal());
            Assert.False(st.Min(3, out double v));
            foreach (double x in new[] { 9.0, 1.0, 2.0, 3.0, 7.0 })
                st.PushSample(x);
            Assert.Equal(7.0, st.LatestVal());
            Assert.True(st.Min(3, out v));
            Assert.Equal(2.0, v);
            Assert.True(st.Max(3, out v));
            Assert.Equal(7.0, v);
            Assert.True(st.Average(3, out v));
            Assert.Equal(4.0, v, 9);
            Assert.True(st.StandardDeviation(3, out v));
            Assert.Equal(Math.Sqrt(7.0), v, 9);
            // Only 4 samples are kept: the 9 is gone, and more than 4 are too few.
            Assert.False(st.Max(5, out v));
            // Even when refused, Max writes the maximum of the kept samples, 7, over the earlier
            // sqrt(7).
            Assert.Equal(7.0, v);
            // A request for 10 samples is cut to the 4 kept, and obsTime reports that count too.
            Assert.Equal(4, st.GetSampleCountForCalc(10, 0, out int obsTime));
            Assert.Equal(4, obsTime);
            st.Clr();
            Assert.False(st.StandardDeviation(1, out v));
        }

        /// <summary>
        /// Builds one TStatVals per TChannelKind in enum order, and the tests index MeasVals by
        /// (int)TChannelKind. Cal_Temp gets temp and every other channel gets hum. MovAver is hum +
        /// 0.5, so a result taken from the moving average would differ from ActVal.
        /// </summary>
        static TLogPoint Point(double hum, double temp, DateTime t)
        {
            var vals = Enum.GetValues(typeof(TChannelKind)).Cast<TChannelKind>()
                .Select(k => new TStatVals { ChannelKind = k, ActVal = k == TChannelKind.Cal_Temp ? temp : hum, MovAver = hum + 0.5, ObsTime = 60 }).ToArray();
            return new TLogPoint(vals, t);
        }

        static TLogAllSensors Log(params TLogPoint[] points)
        {
            // FilterTime 60 must survive the write and read below.
            var log = new TLogAllSensors(60);
            var sens = new TDataLogSens(new TSensInfo("nSens-HT", "SN1", "V2.10", iSensProfile.SensorKind.HT_Exx), "Kanal 1");
            foreach (TLogPoint p in points)
                sens.LogPoints.Add(p);
            log.DataLogSens.Add(sens);
            return log;
        }

        [Fact]
        public void LogFile_StoredAsCs2AndReadBack_OtherFileRefused()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cs2test" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var t0 = new DateTime(2026, 12, 13, 10, 0, 0);
                // The empty point in the middle is kept, so three points are read back.
                TLogAllSensors log = Log(Point(45.5, 23.25, t0), new TLogPoint(), Point(46.0, 23.5, t0.AddSeconds(10)));
                // The name depends on what already exists in the folder. Once the file is written,
                // the same call gives another path.
                string file = LogDataStorage.GetLogFilePath(folder, log, true);
                Assert.EndsWith("A).cs2", file);
                using (var fs = new FileStream(file, FileMode.Create))
                using (var zip = new ZipArchive(fs, ZipArchiveMode.Create))
                    LogDataStorage.Write(zip.CreateEntry(LogDataStorage.FiLogData).Open(), log);
                // Only a zip holding the log entry is valid. Other content and a missing file are
                // both refused.
                Assert.True(LogDataStorage.CheckIsFileValid(file));
                Assert.NotEqual(file, LogDataStorage.GetLogFilePath(folder, log, true));

                TLogAllSensors back;
                using (var zip = ZipFile.OpenRead(file))
                    LogDataStorage.Read(zip.GetEntry(LogDataStorage.FiLogData).Open(), out back);
                Assert.Equal(60, back.FilterTime);
                Assert.Equal("SN1", back.DataLogSens.Single().SensInfo.SerialNumber);
                Assert.Equal("Kanal 1", back.DataLogSens[0].Adapter);
                var pts = back.DataLogSens[0].LogPoints;
                Assert.Equal(3, pts.Count);
                Assert.Equal(45.5, pts[0].MeasVals[(int)TChannelKind.Cal_Hum].ActVal);
                Assert.Equal(23.5, pts[2].MeasVals[(int)TChannelKind.Cal_Temp].ActVal);
                Assert.Equal(t0.AddSeconds(10), pts[2].Timestamp);

                string other = Path.Combine(folder, "log.txt");
                File.WriteAllText(other, "x");
                Assert.False(LogDataStorage.CheckIsFileValid(other));
                Assert.False(LogDataStorage.CheckIsFileValid(Path.Combine(folder, "missing.cs2")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ExcelRows_GapBecomesOneNoDataRow_ChannelWithoutValuesKeepsItsColumns()
        {
            var t0 = new DateTime(2026, 12, 13, 10, 0, 0);
            // Six header rows come before the data. The two empty rounds give a single TbNoData
            // row, so there are three data rows.
            TLogAllSensors log = Log(Point(45.5, 23.25, t0), new TLogPoint(), new TLogPoint(), Point(46.0, 23.5, t0.AddSeconds(30)));
            // The second channel has no values in the last round, the third has.
            foreach (double hum in new[] { 49.7, 51.5 })
            {
                var sens = new TDataLogSens(new TSensInfo("nSens-HT", "SN" + hum, "V2.10", iSensProfile.SensorKind.HT_Exx), "Kanal");
                foreach (TLogPoint p in new[] { Point(hum, 24.1, t0), new TLogPoint(), new TLogPoint(), hum < 50 ? new TLogPoint() : Point(hum, 24.5, t0.AddSeconds(30)) })
                    sens.LogPoints.Add(p);
                log.DataLogSens.Add(sens);
            }
            TTransferData data = new TExcelTableGenerator(false).Generate(log);
            Assert.Equal(6 + 3, data.Rows.Count);
            // The serial number carries a leading apostrophe, which Excel takes as text.
            Assert.Equal("'SN1", data[1, 1]);
            Assert.Equal(TextResources.CaptHCalSh, data[4, 1]);
            Assert.Equal(t0.ToString(), data[6, 0]);
            // Column 0 holds the timestamp. Each channel then takes four columns, of which hum and
            // temp are filled. A channel without values in a round leaves its four columns null.
            Assert.Equal(new object[] { 45.5, 23.25, null, null, 49.7, 24.1, null, null, 51.5, 24.1 }, data.Rows[6].Skip(1).Take(10));
            Assert.Equal(new object[] { TextResources.TbNoData }, data.Rows[7]);
            Assert.Equal(new object[] { 46.0, 23.5, null, null, null, null, null, null, 51.5, 24.5 }, data.Rows[8].Skip(1).Take(10));
        }

        [Fact]
        public void ExcelRows_ChannelsOfUnequalLength_MissingPointsLeftEmpty()
        {
            var t0 = new DateTime(2026, 12, 13, 10, 0, 0);
            TLogAllSensors log = Log(Point(45.5, 23.25, t0), Point(46.0, 23.5, t0.AddSeconds(10)));
            foreach (int count in new[] { 1, 3 })
            {
                var sens = new TDataLogSens(new TSensInfo("nSens-HT", "SN" + count, "V2.10", iSensProfile.SensorKind.HT_Exx), "Kanal");
                for (int i = 0; i < count; i++)
                    sens.LogPoints.Add(Point(50 + i, 24, t0.AddSeconds(10 * i)));
                log.DataLogSens.Add(sens);
            }
            TTransferData data = new TExcelTableGenerator(false).Generate(log);
            Assert.Equal(6 + 3, data.Rows.Count);
            // The row count follows the longest channel, here three points. Rows past a channel's
            // end are null in its columns.
            Assert.Equal(new object[] { 46.0, 23.5, null, null, null, null, null, null, 51.0, 24.0 }, data.Rows[7].Skip(1).Take(10));
            Assert.Equal(new object[] { null, null, null, null, null, null, null, null, 52.0, 24.0 }, data.Rows[8].Skip(1).Take(10));

            // An offset at or past the width is taken modulo the width.
            var rowGen = new TabulatedRowGenerator(4, 6);
            rowGen.AddCellWithTab("x");
            Assert.Equal(new object[] { "x", null }, rowGen.Return());
        }

        static TSensChannel OpenChannel(string sernum)
        {
            // Picks the adapter by serial number and waits until the sensor is online. A sensor
            // that never comes online fails here.
            var ch = new TSensChannel(new FTDI_Com().D2XX_GetItemsList().Single(n => n.Sernum == sernum)) { IsOpen = true };
            ch.Run = true;
            Assert.True(WaitFor(() => ch.SensorIsOnline));
            return ch;
        }

        static SimDevice CalProbe(SimSetup sim, string sernum)
        {
            // Group 0x201 is protected, and SetAnswers supplies the answers to the pre-cal and
            // store requests. The measured humidity of 75.0 is what AsLeft must show.
            SimDevice dev = Probe(sim, sernum);
            dev.SetAnswers[(0x201, 0)] = new PreCalInfo().ToByteBuff();
            dev.SetAnswers[(0x201, 1)] = new StoreCalInfo().ToByteBuff();
            dev.ProtectedGroups.Add(0x201);
            SetMeas(dev, 75.0, 23.25, 0);
            return dev;
        }

        static TCalDataSensors OnePoint(params TSensChannel[] channels)
        {
            var data = new TCalDataSensors(channels);
            // Uses a user reference of 75.3 for humidity only. The callback's point gives 75.0,
            // not the moving average of 75.5, because UseMoveAverage is false.
            data.AddCalPoint(new TRefInput { CalHum = true, RefKind = TRefKind.UserReference, RefHum = 75.3, UseMoveAverage = false },
                ch => Point(75.0, 23.25, DateTime.Now));
            return data;
        }

        [Fact]
        public void Calibration_TwoSensorsTakeTheReference()
        {
            SimDevice[] devs = { CalProbe(this, "NONBCNV@1"), CalProbe(this, "NONBCNV@2") };
            // Only the second device has a password. Its channel must reach ProtectedOk before
            // calibrating, or its store would be refused.
            devs[1].Password = "AB12";
            using (TSensChannel ch1 = OpenChannel("NONBCNV@1"))
            using (TSensChannel ch2 = OpenChannel("NONBCNV@2"))
            {
                ch2.Password = "AB12";
                Assert.True(WaitFor(() => ch2.PswStat == iSensProfile.TPswStat.ProtectedOk));
                TCalDataSensors data = OnePoint(ch1, ch2);
                // Both probes report the same serial number, which the restore below relies on.
                Assert.Equal(new[] { "SN123456", "SN123456" }, data.CalDataSensors.Select(s => s.SensInfo.SerialNumber));
                data.Calibrate();
                Assert.True(data.CalDataTransferred);
                foreach (SimDevice dev in devs)
                {
                    // The stored value is the reference 75.3, not the measured 75.0, with the
                    // ManCal entry index.
                    var stored = (CalPar)new CalPar().FromByteBuff(dev.Registers[(0x201, 1)], 0);
                    Assert.Equal(75.3, stored.Calsoll);
                    Assert.Equal(RefEntryIndex.SpezRefEntryIndex.ManCal, stored.RefEntryIndex.Value);
                }
                foreach (TCalDataSens sens in data.CalDataSensors)
                {
                    TCalResult result = sens.CalibrationPoints.Single().CalResultHum;
                    Assert.Equal(TCalResult.TStatus.Success, result.Status);
                    Assert.Equal(75.0, result.AsLeft);
                    Assert.True(sens.IsCalibrationOk);
                }

                // Kept in the temporary file and restored onto the sensors with that serial number.
                string path = Path.GetTempFileName();
                try
                {
                    data.Store(path);
                    TCalDataSensors restored = TCalDataSensors.Load(path);
                    // The single channel matches both stored sensors by their shared serial
                    // number, so 2 are attached and entry 1 gets ch1.
                    Assert.Equal(2, restored.AttachChannels(new[] { ch1 }));
                    TCalibrationPoint point = restored.CalDataSensors[1].CalibrationPoints.Single();
                    Assert.Same(ch1, restored.CalDataSensors[1].SensChannel);
                    Assert.Equal(75.3, point.RefInput.RefHum);
                    Assert.Equal(TCalResult.TStatus.Success, point.CalResultHum.Status);
                    Assert.Equal(75.0, point.LogPoint.MeasVals[(int)TChannelKind.Cal_Hum].ActVal);
                    // A file without calibration data makes Load return null instead of throwing.
                    File.WriteAllText(path, "<none/>");
                    Assert.Null(TCalDataSensors.Load(path));
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        [Theory]
        [InlineData(false, TCalResult.TStatus.CalError)]
        [InlineData(true, TCalResult.TStatus.ComError)]
        public void Calibration_RefusingSensorFails(bool silent, TCalResult.TStatus expected)
        {
            SimDevice dev = CalProbe(this, "NONBCNV@1");
            dev.Password = "AB12";
            using (TSensChannel ch = OpenChannel("NONBCNV@1"))
            {
                TCalDataSensors data = OnePoint(ch);
                // Silence is set only after the point was taken. A silent device gives ComError.
                // An answering one refuses the protected store with CalError, since the channel
                // has no password. Either way nothing is stored.
                dev.Answering = !silent;
                data.Calibrate();
                TCalResult result = data.CalDataSensors[0].CalibrationPoints[0].CalResultHum;
                Assert.Equal(expected, result.Status);
                Assert.False(result.IsOk);
                Assert.False(dev.Registers.ContainsKey((0x201, 1)));
            }
        }
    }
}
