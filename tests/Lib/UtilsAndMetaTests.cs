/*
 * Checks date and time parsing in Units.Time, and the parsing, bounds and ordering of TVersion.
 * The MetaStream tests check that a header written by InsertHeader is read back with the stream
 * left just past it. They also check that a stream without the marker is refused.
 */
using System;
using System.IO;
using _005545.XX_MetaBlDll;
using UtilsStandard;
using Xunit;

namespace Tests.Lib
{
    public class UtilsAndMetaTests
    {
        [Fact]
        public void UnitsTime_ParsesAndFormatsDatesAndTimes()
        {
            Assert.True(Units.Time.DateFromString("24.12.2025", Units.Time.dateFormat.DDMMYYYY, out DateTime d));
            Assert.Equal(new DateTime(2025, 12, 24), d);
            // The two-digit year 25 is read as 2025.
            Assert.True(Units.Time.DateFromString("12/24/25", Units.Time.dateFormat.MMDDYYYY, out d));
            Assert.Equal(new DateTime(2025, 12, 24), d);
            // Month 13 and a missing year are both refused rather than adjusted.
            Assert.False(Units.Time.DateFromString("2025-13-01", Units.Time.dateFormat.YYYYMMDD, out d));
            Assert.False(Units.Time.DateFromString("24.12", Units.Time.dateFormat.DDMMYYYY, out d));

            Assert.True(Units.Time.TimeFromString("7:05", out DateTime t));
            Assert.Equal(new DateTime(1, 1, 1, 7, 5, 0), t);
            // Both the colon form and the h/m/s form parse to a time on 1 January of year 1; 24:00
            // is out of range.
            Assert.True(Units.Time.TimeFromString("23h59m58s", out t));
            Assert.Equal(new DateTime(1, 1, 1, 23, 59, 58), t);
            Assert.False(Units.Time.TimeFromString("24:00", out t));

            // YYYYMMDD output puts dots in the date and pads each time part to two digits, so
            // 7:05:09 becomes 07:05:09.
            Assert.Equal("2025.12.24 07:05:09", Units.Time.DateTimeToDateTimeString(new DateTime(2025, 12, 24, 7, 5, 9), Units.Time.dateFormat.YYYYMMDD));
        }

        [Fact]
        public void TVersion_FromStringAndOrdering()
        {
            TVersion v = TVersion.FromString("V2.10");
            Assert.Equal("V2.10", v.ToString());
            // A version needs both parts, and 65536 is beyond the allowed range for the first
            // part.
            Assert.Throws<ArgumentException>(() => TVersion.FromString("V2"));
            Assert.Throws<ArgumentException>(() => new TVersion(65536, 0));
            // Ordering compares the first part before the second: 1.255 is below 2.0 even though
            // 255 > 0.
            Assert.True(new TVersion(1, 255).CompareTo(new TVersion(2, 0)) < 0);
            Assert.True(v.CompareTo(new TVersion(2, 9)) > 0);
            // "2-10" equals "V2.10", so the V prefix is optional and '-' is accepted as the
            // separator.
            Assert.Equal(0, v.CompareTo(TVersion.FromString("2-10")));
        }

        [Fact]
        public void MetaStream_HeaderWrittenIsReadBack()
        {
            Guid guid = Guid.NewGuid();
            var ms = new MemoryStream();
            new MetaStream { Header = new TMeta(guid, TMeta.TFileKind.FwEncrypted) { Version = new TVersion(2, 10) } }.InsertHeader(ms);
            // For this content the inserted header is 43 bytes long.
            Assert.Equal(43, ms.Length);

            ms.Position = 0;
            var read = new MetaStream();
            read.ReadHeader(ms);
            Assert.Equal(guid, read.Header.GUID);
            Assert.Equal(TMeta.TFileKind.FwEncrypted, read.Header.FileKind);
            Assert.Equal("V2.10", read.Header.Version.ToString());
            // ReadHeader leaves the stream just past the header.
            Assert.Equal(43, ms.Position);
        }

        [Fact]
        public void MetaStream_StreamWithoutMarkerIsRefused()
        {
            var read = new MetaStream();
            byte[] image = new byte[100];
            // Only the length field of a default TMeta is written into the zeros; without the
            // marker, ReadHeader throws and Header stays null.
            new TMeta().CapLengthHeader.ToByteBuff(image, 0);
            Assert.Throws<TMeta.NoMetaException>(() => read.ReadHeader(new MemoryStream(image)));
            Assert.Null(read.Header);
        }
    }
}
