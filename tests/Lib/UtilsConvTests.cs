/*
 * Checks UtilsStandard helpers: an XML storage round trip and unit conversion to and from base
 * units. It also covers string and number formatting in Conv, AsyncHelper's locked read, an
 * unbounded Fifo, and binary copying of an object that has listeners. Conv_FormatsAndCutsStrings
 * is the one test that changes thread state, setting the current culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using UtilsStandard;
using Xunit;

namespace Tests.Lib
{
    public class UtilsConvTests
    {
        /// <summary>
        /// Public, with settable properties, so that the XML serializer can write it and read it
        /// back.
        /// </summary>
        public class Stored
        {
            public string Name { get; set; }
            public MUnits Unit { get; set; }
        }

        [Fact]
        public void DataStorageSimple_ObjectIsReadBack_OtherFileRefused()
        {
            string path = Path.GetTempFileName();
            try
            {
                DataStorageSimple.StoreObjToXML(path, new Stored { Name = "Kanal 1", Unit = MUnits.F });
                var back = (Stored)DataStorageSimple.ReadObjFromXML(path, typeof(Stored));
                Assert.Equal("Kanal 1", back.Name);
                Assert.Equal(MUnits.F, back.Unit);

                // Text that is not XML makes the read throw InvalidOperationException, as
                // XmlSerializer does for bad input.
                File.WriteAllText(path, "no xml at all");
                Assert.Throws<InvalidOperationException>(() => DataStorageSimple.ReadObjFromXML(path, typeof(Stored)));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UnitsConversion_FahrenheitAndKelvinToBaseAndBack()
        {
            // These numbers make Celsius the base temperature unit: (212 − 32) × 5/9 = 100, and 25
            // + 273.15 = 298.15. The last argument compares to 9 decimals, and -40 is where both
            // scales meet.
            Assert.Equal(100.0, Units.Conversion.ValueToBase(MUnits.F, 212.0), 9);
            Assert.Equal(-40.0, Units.Conversion.BaseToValue(MUnits.F, -40.0), 9);
            Assert.Equal(0.0, Units.Conversion.ValueToBase(MUnits.K, 273.15), 9);
            Assert.Equal(298.15, Units.Conversion.BaseToValue(MUnits.K, 25.0), 9);
            // Percent is already the humidity base unit and passes through unchanged.
            Assert.Equal(55.5, Units.Conversion.ValueToBase(MUnits.Percent, 55.5));
            Assert.Equal(MUnitGroups.Temperature, Units.Conversion.GetUnitGroup(MUnits.K));
            Assert.Equal(MUnitGroups.Humidity, Units.Conversion.GetUnitGroup(MUnits.Percent));
        }

        [Fact]
        public void Conv_FormatsAndCutsStrings()
        {
            // Pinned to the invariant culture because the formatting and parsing below depend on
            // it; the setting stays on this thread afterwards.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("short", Conv.StringCut("short", 12, "..."));
            // 15 characters exceed the limit of 12, so the first 12 are kept and the suffix is
            // appended; shorter strings come back unchanged.
            Assert.Equal("abcdefghijkl...", Conv.StringCut("abcdefghijklmno", 12, "..."));
            // The width counts digits only, so -5 with width 4 gives "-0005".
            Assert.Equal("-0005", Conv.IntToString(-5, 4));
            Assert.Equal("0012", Conv.IntToString(12, 4));
            // Values are rounded, not cut: -1.499 to 2 places is -1.50, and 2.6 to 0 places is 3.
            Assert.Equal("-1.50", (-1.499).DoubleToString(2));
            Assert.Equal("3", Conv.DoubleToString(2.6, 0));
            // Negative input gives 0, and 149.6 rounds up to 150.
            Assert.Equal(0u, Conv.DoubleToUInt32(-3.0));
            Assert.Equal(150u, Conv.DoubleToUInt32(149.6));
            // The listed '.' survives, so "V1.4 beta" becomes "1.4"; with true the minus sign is
            // kept, and "T -12 C" becomes "-12".
            Assert.Equal(1.4, Conv.StringToDouble(Conv.StringRemoveNotNumeric("V1.4 beta", false, new[] { '.' })));
            Assert.Equal("-12", Conv.StringRemoveNotNumeric("T -12 C", true, null));
            // A comma is read as the decimal separator even under the invariant culture.
            Assert.Equal(2.5, Conv.StringToDouble("2,5"));
            // Single underscores are dropped and doubled ones become one.
            Assert.Equal("Refresh_adapters", "_Refresh__adapters".StringRemoveMenuCtrl());
            Assert.Equal("0x7E", Conv.IntToHexString(0x7E, 2));
            Assert.Equal("2025-12-24 07:05:09", Units.Time.DateTimeToDateTimeString(new DateTime(2025, 12, 24, 7, 5, 9), Units.Time.dateFormat.FileName));

            // Prefix is applied when a line is added, so changing it affects only later lines;
            // lines are joined with CR LF and have no trailing break.
            var lines = new Conv.StringListCrLf { Prefix = "-" };
            lines.Add("a");
            lines.Prefix = "";
            lines.Add("b");
            Assert.Equal("-a\r\nb", lines.ToString());
        }

        [Fact]
        public void AsyncHelper_ReadsTheVariableInsideTheLock()
        {
            object sync = new object();
            int shared = 1;
            System.Threading.Tasks.Task<int> read;
            // The test holds the lock while the task starts, waits 100 ms and then changes shared.
            // A result of 2 shows that GetVariable waited for the lock before reading through the
            // ref.
            lock (sync)
            {
                read = System.Threading.Tasks.Task.Run(() => AsyncHelper.GetVariable(ref shared, sync));
                Thread.Sleep(100);
                shared = 2;
            }
            Assert.Equal(2, read.Result);
        }

        [Fact]
        public void Fifo_NegativeMaximumHasNoLimit()
        {
            // -1 means no limit, so all five writes are accepted.
            var fifo = new Fifo<int>(-1);
            for (int i = 0; i < 5; i++)
                Assert.True(fifo.Write(i));
            Assert.Equal(5, fifo.GetCount());
        }

        [Serializable]
        public class Notifying : INotifyPropertyChangedBase
        {
            public int Value;
        }

        [Fact]
        public void NotifyingObject_CopiedWithoutItsListeners()
        {
            var o = new Notifying { Value = 3 };
            // The handler captures this test instance, which is not marked serializable; the copy
            // must still succeed and keep Value, so listeners do not travel with it.
            o.PropertyChanged += (s, e) => Assert.NotNull(this);
            Assert.Equal(3, o.CopyObjectBinary().Value);
        }
    }
}
