using System.Collections.Generic;
using ComandLineParser;
using Xunit;

namespace Tests.Lib
{
    public class CmdLineParserTests
    {
        /// <summary>
        /// Converts the first sub-parameter as an int, logs it, and passes the conversion error on.
        /// The "BusAddr$x" case shows that the handler does not run when conversion fails.
        /// </summary>
        static CmdLineParser.Cmd IntCmd(string name, List<string> log) =>
            new CmdLineParser.Cmd(name, sp =>
            {
                CmdLineParser.Error err = sp[0].ToTarget(out object o);
                log.Add(name + "=" + o);
                return err;
            }, new ICmdLineParserSpezTypes[] { new CmdLineIntType() });

        [Fact]
        public void Parse_RunsCommandsWithConvertedSubParameters()
        {
            var log = new List<string>();
            var p = new CmdLineParser();
            p.Cmds.Add(new CmdLineParser.Cmd("DisUsbSelect", sp => { log.Add("DisUsbSelect"); return new CmdLineParser.Error(); }, null));
            p.Cmds.Add(new CmdLineParser.Cmd("USB", sp =>
            {
                sp[0].ToTarget(out object o);
                sp[1].ToTarget(out object on);
                log.Add("USB=" + o + "," + on);
                return new CmdLineParser.Error();
            }, new ICmdLineParserSpezTypes[] { new CmdLineStringType(), new CmdLineOnOffType() }));
            p.Cmds.Add(IntCmd("BusAddr", log));

            // Sub-parameters follow the command, separated by '$', and "on" converts to True.
            // Commands run in argument order, and 0 means none failed.
            int res = p.Parse(new[] { "DisUsbSelect", "USB$NONBCNV@1234$on", "BusAddr$125" });

            Assert.Equal(0, res);
            Assert.Equal(new[] { "DisUsbSelect", "USB=NONBCNV@1234,True", "BusAddr=125" }, log);
        }

        [Fact]
        public void Parse_ErrorStopsUnlessHandlerIgnoresIt()
        {
            var log = new List<string>();
            var errors = new List<string>();
            var p = new CmdLineParser();
            p.Cmds.Add(IntCmd("BusAddr", log));
            p.Cmds.Add(new CmdLineParser.Cmd("Fail", sp => new CmdLineParser.Error(CmdLineParser.Error.CommonErrors.UsbAdapterNotAvailable), null));
            string[] args = { "Unknown", "BusAddr", "BusAddr$x", "Fail", "BusAddr$7" };
            bool ignore = false;
            p.ErrorEvent += (s, e) => { errors.Add(e.CmdPos + ":" + e.CmdWithSubPars + ":" + e.Error); e.IgnoreError = ignore; };

            // Without IgnoreError, the first error stops parsing, its code is returned and nothing
            // runs. With IgnoreError, every error is reported with its position, parsing
            // continues, and the result is 0, even after a handler's own error.
            Assert.Equal((int)CmdLineParser.Error.CommonErrors.UnknownCommand, p.Parse(args));
            Assert.Equal(new[] { "0:Unknown:UnknownCommand" }, errors);
            Assert.Empty(log);

            errors.Clear();
            ignore = true;
            Assert.Equal(0, p.Parse(args));
            Assert.Equal(new[] { "0:Unknown:UnknownCommand", "1:BusAddr:WrongSubParameterCount", "2:BusAddr$x:ParamError", "3:Fail:UsbAdapterNotAvailable" }, errors);
            Assert.Equal(new[] { "BusAddr=7" }, log);
        }
    }
}
