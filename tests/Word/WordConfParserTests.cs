/*
 * Drives a real Word instance through NetOffice. Each test writes a .docx with Docx into one temp
 * file and opens a new document based on it. The tests then check how WordConfParser reads and
 * removes the block after "@Configuration@", and how the TWordCertConnection steps fill a
 * certificate. Dispose quits Word without saving and deletes the file, and xUnit calls it after
 * each test because each test gets a new class instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalSolution2;
using ComandLineParser;
using nLnSChNS;
using NetOffice.WordApi;
using nSensProfile;
using WordConfParserNs;
using Xunit;

namespace Tests.Word
{
    public class WordConfParserTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, which Docx.Write deletes and rewrites for every
        /// document.
        /// </summary>
        readonly string template = Path.GetTempFileName();
        readonly Application word = new Application();

        public void Dispose()
        {
            word.Quit(NetOffice.WordApi.Enums.WdSaveOptions.wdDoNotSaveChanges);
            File.Delete(template);
        }

        /// <summary>
        /// Documents.Add uses the file as a template, so edits to the returned document leave the
        /// file unchanged.
        /// </summary>
        Document Doc(string text)
        {
            Docx.Write(template, text);
            return word.Documents.Add(template);
        }

        const string Body = "Certificate\rCustomer: ACME\r\f";
        /// <summary>
        /// Holds the marker line, a '#' comment line and two name$value commands, the second with a
        /// trailing '#' comment; the blank line closes the text.
        /// </summary>
        const string Conf = "@Configuration@\r# Settings of the certificate\rCustomer$ACME\rDecimals$2#two places\r\r";

        [Fact]
        public void Parse_RunsTheCommandsAfterTheMarker()
        {
            var parser = new WordConfParser();
            var seen = new List<string>();
            foreach (string name in new[] { "Customer", "Decimals" })
                parser.Cmds.Add(new CmdLineParser.Cmd(name, sp => { sp[0].ToTarget(out object o); seen.Add(name + "=" + o); return new CmdLineParser.Error(); },
                    new ICmdLineParserSpezTypes[] { name == "Decimals" ? (ICmdLineParserSpezTypes)new CmdLineIntType() : new CmdLineStringType() }));
            Document doc = Doc(Body + Conf);

            // The comment line and the text after '#' are absent from the argument list.
            Assert.Equal(new[] { "Customer$ACME", "Decimals$2" }, parser.ConvertDocToArgList(doc));
            Assert.Equal(0, parser.Parse(doc));
            Assert.Equal(new[] { "Customer=ACME", "Decimals=2" }, seen);
        }

        [Fact]
        public void DocumentWithoutMarker_IsRefused()
        {
            var e = Assert.Throws<ArgumentException>(() => new WordConfParser().ConvertDocToArgList(Doc(Body + "\r")));
            Assert.Contains("@Configuration@", e.Message);
        }

        /// <summary>
        /// Word's Content.Text ends each paragraph with '\r'; with false, the page-break paragraph
        /// "\f\r" stays, and with true it is gone.
        /// </summary>
        [Theory]
        [InlineData(false, Body + "\r")]
        [InlineData(true, "Certificate\rCustomer: ACME\r\r")]
        public void RemoveConfiguration_DeletesBlockAndPageBreakWhenAsked(bool removePageBreak, string expected)
        {
            Document doc = Doc(Body + Conf);
            new WordConfParser().RemoveConfiguration(doc, removePageBreak);
            Assert.Equal(expected, doc.Content.Text);
        }

        [Fact]
        public void Certificate_ConfigurationRemovedAndSensorAtItsBookmarks()
        {
            // The bookmarks hold placeholder text ("type", "0000") that must be replaced, and
            // "{uH}" in the configuration line must expand to the humidity unit.
            Document doc = Doc("Certificate\rSensor: [xSensType=type]\rSerial number: [xSerNum=0000]\r\f@Configuration@\rCtHumAtName$Humidity {uH}\r\r");
            var sens = new TCalDataSens { SensInfo = new TSensInfo("nSens-HT", "SN1", "V2.10", iSensProfile.SensorKind.HT_Exx) };

            // As Transfer runs them.
            TWordCertConnection.TConfFromTemplate conf = TWordCertConnection.GetConf(doc);
            TWordCertConnection.DeleteAllTBookmarksText(doc);
            TWordCertConnection.TransferBookmarks(doc, sens);

            Assert.Equal("Humidity " + TextResources.UnitHumPercent, conf.CtHumAtName);
            // After the three calls, the configuration block and its page break are gone, and the
            // bookmarks carry the sensor's name and serial number.
            Assert.Equal("Certificate\rSensor: nSens-HT\rSerial number: SN1\r\r", doc.Content.Text);
        }
    }
}
