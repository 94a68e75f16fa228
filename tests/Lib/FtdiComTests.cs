using System;
using System.IO;
using System.Linq;
using FTD2XX_NET;
using FTDI_Com_NS;
using Xunit;

namespace Tests.Lib
{
    public class FtdiComTests : SimSetup
    {
        /// <summary>
        /// Adds to the static SimAdapter.Registered list, which is why tests run one after another.
        /// The device function maps the bytes written to the answer.
        /// </summary>
        static SimAdapter Register(string sernum, Func<byte[], byte[]> device = null, FTDI.FT_DEVICE type = FTDI.FT_DEVICE.FT_DEVICE_232R, uint flags = 0)
        {
            var a = new SimAdapter { SerialNumber = sernum, Description = "nSens USB", Type = type, Flags = flags, Device = device };
            SimAdapter.Registered.Add(a);
            return a;
        }

        [Fact]
        public void List_LeavesOutUnknownAndOpenAdapters()
        {
            // An unknown device type is left out of the listing. So is an adapter with flag bit 0
            // set, which marks it as opened. Once another instance opens an adapter, it disappears
            // from listings and a second open fails.
            Register("NONBCNV@1");
            Register("NONBCNV@2", type: FTDI.FT_DEVICE.FT_DEVICE_UNKNOWN);
            Register("NONBCNV@3", flags: 1);
            var list = new FTDI_Com().D2XX_GetItemsList();
            Assert.Equal(new[] { "NONBCNV@1" }, list.Select(n => n.Sernum));
            Assert.Equal("nSens USB", list[0].Description);
            Assert.Equal("1", list[0].ToString());

            var other = new FTDI_Com();
            Assert.True(other.D2XX_Open(list[0]).IsOk);
            Assert.Empty(new FTDI_Com().D2XX_GetItemsList());
            Assert.False(new FTDI_Com().D2XX_Open(list[0]).IsOk);
        }

        [Fact]
        public void OpenBySerial_WritesAndReadsThroughBaseStream()
        {
            // The device answers with the written bytes reversed. Writing from offset 1 sends 1,
            // 2, 3, so 3, 2, 1 is read.
            SimAdapter a = Register("NONBCNV@42", written => written.Reverse().ToArray());
            var fd = new FTDI_Com();
            Assert.False(fd.D2XX_Open(new FTDI_Com.UsbItem { Sernum = "NONBCNV@43" }).IsOk);
            ErrorsFtCom.CheckOk(fd.D2XX_Open(new FTDI_Com.UsbItem { Sernum = "NONBCNV@42" }));
            ErrorsFtCom.CheckOk(fd.D2XX_SetComParams(38400, FTDI_Com.DataBits.FT_BITS_8, FTDI_Com.StopBits.FT_STOP_BITS_2, FTDI_Com.Parity.FT_PARITY_NONE));
            Assert.Equal(38400u, a.BaudRate);
            // Data bits, stop bits and parity appear in that order.
            Assert.Equal(new byte[] { 8, 2, 0 }, a.DataCharacteristics);

            fd.BaseStream.Write(new byte[] { 0, 1, 2, 3 }, 1, 3);
            byte[] buf = new byte[3];
            Assert.Equal(3, fd.BaseStream.Read(buf, 0, 3));
            Assert.Equal(new byte[] { 3, 2, 1 }, buf);

            Assert.True(fd.D2XX_Close().IsOk);
            // Close clears the open flag.
            Assert.Equal(0u, a.Flags & 1);
        }

        [Fact]
        public void ReadWithoutAnswer_AndStalledWrite_Throw()
        {
            Register("NONBCNV@5", written => null);
            var fd = new FTDI_Com();
            fd.BaseStream.ReadTimeout = 50;
            ErrorsFtCom.CheckOk(fd.D2XX_Open(new FTDI_Com.UsbItem { Sernum = "NONBCNV@5" }));
            fd.BaseStream.Write(new byte[] { 1 }, 0, 1);
            // An answer of null leaves nothing to read, so Read times out after 50 ms.
            Assert.Throws<TimeoutException>(() => fd.BaseStream.Read(new byte[1], 0, 1));
            SimAdapter.Registered[0].Stalled = true;
            Assert.Throws<IOException>(() => fd.BaseStream.Write(new byte[] { 1, 2 }, 0, 2));
            // The adapter is still held open, so the open fails, and CheckOk throws IOException
            // for the failed result.
            Assert.Throws<IOException>(() => ErrorsFtCom.CheckOk(new FTDI_Com().D2XX_Open(new FTDI_Com.UsbItem { Sernum = "NONBCNV@5" })));
        }
    }
}
