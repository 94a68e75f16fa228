/*
 * Drives iSensPrg programming and reading runs against the device with serial NONBCNV@123; each
 * test sets its bootloader id or page contents. Every run is started through Run, which waits for
 * PrgFinished and returns its arguments. Results are checked in the device's pages and log, in err
 * codes and in progress. A temporary file per test instance holds the image, with or without a
 * MetaStream header.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using _005545.XX_MetaBlDll;
using FTD2XX_NET;
using FTDI_Com_NS;
using iSensPrg_;
using Xunit;

namespace Tests.Prg
{
    public class ProgrammerTests : SimSetup, IDisposable
    {
        readonly SimDevice bl;
        readonly string file = Path.GetTempFileName();
        /// <summary>
        /// 600 bytes of i × 7 truncated to a byte; this is more than two 256-byte pages, so the
        /// image spans three.
        /// </summary>
        readonly byte[] image = Enumerable.Range(0, 600).Select(i => (byte)(i * 7)).ToArray();

        public ProgrammerTests()
        {
            bl = Add("NONBCNV@123");
            bl.BootloaderId = "P-iSens-Bl";
        }

        /// <summary>
        /// Listing IDisposable on this class maps the interface to this hiding method, so disposal
        /// deletes the temp file and then runs the base cleanup.
        /// </summary>
        public new void Dispose()
        {
            File.Delete(file);
            base.Dispose();
        }

        static iSensPrg Programmer() => new iSensPrg(new FTDI_Com.UsbItem { Sernum = "NONBCNV@123" }) { Target = T_Target.P_iSens };

        /// <summary>
        /// The handler is attached before start so that a fast finish is not missed. The wait is
        /// capped at 30 s, and whileRunning runs on the test thread during the run, as the cancel
        /// test uses it.
        /// </summary>
        static iSensPrg.PrgCompletedEventArgs Run(iSensPrg prg, Action start, Action whileRunning = null)
        {
            iSensPrg.PrgCompletedEventArgs done = null;
            var ev = new ManualResetEvent(false);
            prg.PrgFinished += (s, e) => { done = e; ev.Set(); };
            start();
            whileRunning?.Invoke();
            Assert.True(ev.WaitOne(30000));
            Assert.False(prg.IsBusy);
            return done;
        }

        void WriteFile(bool withHeader)
        {
            using (var fs = new FileStream(file, FileMode.Create))
            {
                // With a header, the 43-byte MetaStream header comes before the image bytes.
                if (withHeader)
                    new MetaStream { Header = new TMeta(Guid.NewGuid(), TMeta.TFileKind.FwEncrypted) { Version = new TVersion(2, 10) } }.InsertHeader(fs);
                fs.Write(image, 0, image.Length);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ProgramFile_WritesImagePageByPage(bool withHeader)
        {
            WriteFile(withHeader);
            iSensPrg prg = Programmer();
            TMeta meta = null;
            // BevoreProgram hands over the parsed header; meta stays null for a file without one.
            prg.BevoreProgram += (s, e) => meta = e.MetaData;
            var done = Run(prg, () => Assert.True(prg.ProgramAsync(file, 4, 63)));

            Assert.True(done.err.IsOk, done.err.ToString());
            Assert.Equal(100, prg.ProgressInPerCent);
            Assert.Equal(withHeader ? "V2.10" : null, meta?.Version.ToString());
            // With a header, only the image after it is expected on the device; without one the
            // whole file is expected, which here is the same 600 bytes.
            byte[] expected = withHeader ? image : File.ReadAllBytes(file);
            // The page count rounds up: (600 + 255) / 256 = 3, so pages 4 to 6 are used, and 768 −
            // 600 = 168 trailing bytes must read 0xFF.
            int pages = (expected.Length + 255) / 256;
            byte[] written = Enumerable.Range(4, pages).SelectMany(p => bl.Pages[p]).ToArray();
            Assert.Equal(expected, written.Take(expected.Length));
            Assert.All(written.Skip(expected.Length), b => Assert.Equal(0xFF, b));
            // Page 7, just past the image, still starts with 0xFF, and the bootloader must be left
            // after a successful run.
            Assert.Equal(0xFF, bl.Pages[4 + pages][0]);
            Assert.False(bl.BootloaderActive);
        }

        [Fact]
        public void ProgramStream_TakesTheRestFromItsPosition()
        {
            iSensPrg prg = Programmer();
            // Starting at position 10 skips the first 10 bytes, so only the 600 bytes that follow
            // are programmed.
            var ms = new MemoryStream(new byte[10].Concat(image).ToArray()) { Position = 10 };
            var done = Run(prg, () => prg.ProgramAsync(ms, 4, 63, null));

            Assert.True(done.err.IsOk, done.err.ToString());
            byte[] written = Enumerable.Range(4, 3).SelectMany(p => bl.Pages[p]).ToArray();
            Assert.Equal(image, written.Take(image.Length));
            Assert.All(written.Skip(image.Length), b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void ReadAsync_ReturnsPages()
        {
            // Two full pages with different fill values let the test check the order of the
            // concatenated result.
            bl.Pages[10] = Enumerable.Repeat((byte)1, 256).ToArray();
            bl.Pages[11] = Enumerable.Repeat((byte)2, 256).ToArray();
            iSensPrg prg = Programmer();
            // The last argument comes back unchanged as completedArg.
            var done = Run(prg, () => prg.ReadAsync(10, 11, "arg"));
            Assert.True(done.err.IsOk, done.err.ToString());
            Assert.Equal(bl.Pages[10].Concat(bl.Pages[11]), done.ReadDataBuff);
            Assert.Equal("arg", done.completedArg);
        }

        [Fact]
        public void OtherBootloader_EndsWithWrongDeviceCode()
        {
            WriteFile(false);
            // A different bootloader id ends the run with code 224 before any page is written.
            bl.BootloaderId = "P-awiSens-Bl";
            iSensPrg prg = Programmer();
            var done = Run(prg, () => prg.ProgramAsync(file, 4, 63));
            Assert.Equal(224, done.err.ErrorCodeAsInt);
            Assert.Empty(bl.Pages);
        }

        [Fact]
        public void ImagePastEndPage_EndsWithLastPageViolationAndNothingWritten()
        {
            WriteFile(false);
            iSensPrg prg = Programmer();
            // The 600 bytes need 3 pages but only pages 4 and 5 are allowed, so the run fails and
            // every page the device holds stays 0xFF.
            var done = Run(prg, () => prg.ProgramAsync(file, 4, 5));
            Assert.Equal((int)ErrorsPrg.ErrPrg.IntErr_LastPageViolation, done.err.ErrorCodeAsInt);
            Assert.All(bl.Pages.Values, p => Assert.All(p, b => Assert.Equal(0xFF, b)));
        }

        [Fact]
        public void Cancel_EndsWithAbort()
        {
            WriteFile(false);
            bl.BootloaderId = "P-Other-Bl";
            iSensPrg prg = Programmer();
            // Cancel is called from the test thread 300 ms after start, and the run must end with
            // an abort error.
            var done = Run(prg, () => prg.ProgramAsync(file, 4, 63), () => { Thread.Sleep(300); prg.Cancel(); });
            Assert.True(done.err.IsAbort);
        }

        [Fact]
        public void BevoreProgram_CanRefuseTheFile()
        {
            WriteFile(true);
            iSensPrg prg = Programmer();
            // The handler cancels for versions below 3.0; the file's 2.10 qualifies, so
            // ProgramAsync returns false at once and the empty device log shows that nothing was
            // sent.
            prg.BevoreProgram += (s, e) => e.Cancel = e.MetaData.Version.CompareTo(new TVersion(3, 0)) < 0;
            Assert.False(prg.ProgramAsync(file, 4, 63));
            Assert.False(prg.IsBusy);
            Assert.Empty(bl.Log);
        }

        [Fact]
        public void WorkerException_EndsRunWithError()
        {
            WriteFile(false);
            iSensPrg prg = Programmer();
            // An exception thrown in a handler during the run is reported through PrgFinished as
            // IntErr_Exception.
            prg.BootloaderConnectedAsync += (s, e) => throw new InvalidOperationException();
            var done = Run(prg, () => prg.ProgramAsync(file, 4, 63));
            Assert.Equal((int)ErrorsPrg.ErrPrg.IntErr_Exception, done.err.ErrorCodeAsInt);
        }
    }
}
