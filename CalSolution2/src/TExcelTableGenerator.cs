/*
 * Turns a logging session into a table and sends it to Excel through TExcelConnection. Each logged
 * channel gets a block of columns, TabulatorWidth wide, starting after column A. The rows are
 * three header lines, an empty line, measurand and unit captions, and then one row per log round,
 * labelled with its timestamp. The output mask picks which of the five measured values appear: the
 * first two normally, all five in dravivikMode. FormatAfterTransfer then sizes column A, sets two
 * decimals and freezes the six header rows.
 */
namespace CalSolution2
{
    using NetOffice.ExcelApi;
    using System;
    using System.Linq;
    using UtilsStandard;
    using Application = NetOffice.ExcelApi.Application;

    public class TExcelTableGenerator
    {
        public const int TabulatorOffset = 1;           // Excel column: B

        /// <summary>
        /// Unit captions, matched by index to the measurand captions and filtered by the same
        /// output mask.
        /// </summary>
        private readonly string[] ColCaptUnit = new string[] { TextResources.UnitHumPercent, TextResources.UnitCels, TextResources.UnitHumPercent, TextResources.UnitCels };
        
        private static readonly string[] ColCaptMeasurand = new string[] { TextResources.CaptHCalSh, TextResources.CaptTCalSh, TextResources.CaptHUnCalSh, TextResources.CaptTUnCalSh, TextResources.CaptDxx};
        /// <summary>
        /// The masks are indexed like MeasVals, and each true entry gives a column for that value
        /// in every channel block.
        /// </summary>
        private static readonly bool[] MaskOutPutNoNovamode  = new bool[] {true,  true,  false, false, false };
        private static readonly bool[] MaskOutPutNovamode    = new bool[] {true,  true,  true,  true,  true };

        private bool dravivikMode;
        public int TabulatorWidth = 7;

        public static void SendToExcel(TLogAllSensors logAllSensors, bool dravivikMode)
        {
            var xlCon = new TExcelConnection();
            xlCon.Transfer(
                new TExcelTableGenerator(dravivikMode).Generate(logAllSensors),
                FormatAfterTransfer);
        }

        private static void FormatAfterTransfer(Application excelApplication, Worksheet workSheet)
        {
            // auto fit columns
            workSheet.Range("A:A").EntireColumn.AutoFit();

            // Format all values with two decimals
            workSheet.UsedRange.NumberFormat = "0.00";

            // freeze panes for header
            workSheet.Range("7:7").Select();
            // Freezing with row 7 selected keeps rows 1 to 6 in view while scrolling: the three
            // header rows, the empty row and the two caption rows.
            excelApplication.ActiveWindow.FreezePanes = true;
            workSheet.Range("A7").Select();        // do not leave the mouse in freeze panes area
        }

        public TExcelTableGenerator(bool dravivikMode)
        {
            this.dravivikMode = dravivikMode;

            var count = this.GetOutPutMask().Count(x => x);
            // Two visible values give a width of 2 + 1 + 1 = 4, so each channel block is two value
            // columns followed by two empty ones. dravivikMode gives 5 + 2 = 7.
            this.TabulatorWidth = count + TExcelTableGenerator.TabulatorOffset + 1;
        }

        public TTransferData Generate(TLogAllSensors logData)
        {
            bool rowMissing = false;
            bool lastRowMissing = false;
            var ret = new TTransferData();
            var emptyRowGen = new TabulatedRowGenerator(this.TabulatorWidth, TExcelTableGenerator.TabulatorOffset);

            // header
            ret.AddRow(this._GenHeaderInfo(TextResources.LblAdapter, x => "'" + x.Adapter, logData));
            // The leading apostrophe in these header values makes Excel keep them as text, so
            // serial numbers and firmware strings are not turned into numbers. A missing SensInfo
            // leaves only the apostrophe.
            ret.AddRow(this._GenHeaderInfo(TextResources.LblSerialNumber, x => "'" + x.SensInfo?.SerialNumber, logData));
            ret.AddRow(this._GenHeaderInfo(TextResources.LblFirmware, x => "'" + x.SensInfo?.FirmwareVersion, logData));
            ret.AddRow(emptyRowGen.Return());

            // captions
            ret.AddRow(this._GenRowCapt(TExcelTableGenerator.ColCaptMeasurand, logData));
            ret.AddRow(this._GenRowCapt(this.ColCaptUnit, logData));

            // measured values; a channel with fewer points than the longest gives empty cells
            var lpCount = GetLogPointcount(logData).Max();
            var outPutMask = this.GetOutPutMask();
            for (int i = 0; i < lpCount; i++)
            {
                var row = this._GenMeasValsRow(i, logData, outPutMask);
                // A round in which no channel has data gives no row.
                rowMissing = row == null;

                // Only the first of several consecutive empty rounds writes the TbNoData marker in
                // column A. For example, if rounds 3 to 5 hold no data, one marker row follows
                // round 2.
                if (rowMissing)
                {
                    if (!lastRowMissing)
                    {
                        ret.AddRow(new object[] { TextResources.TbNoData });
                    }
                }
                else
                {
                    ret.AddRow(row);
                }

                lastRowMissing = rowMissing;
            }

            return ret;
        }

        /// <summary>
        /// Puts the label in column A and each channel's value in the first column of that
        /// channel's block, because AddCellWithTab pads to the next block after every value.
        /// </summary>
        private object[] _GenHeaderInfo(string label, Func<TDataLogSens, string> getData, TLogAllSensors logData)
        {
            var rowGen = new TabulatedRowGenerator(this.TabulatorWidth, TExcelTableGenerator.TabulatorOffset);

            rowGen.AddCell(label);
            for (int i = 0; i < logData.DataLogSens.Count; i++)
            {
                rowGen.AddCellWithTab(getData(logData.DataLogSens[i]));
            }

            return rowGen.Return();
        }

        private object[] _GenRowCapt(string[] captions, TLogAllSensors logData)
        {
            var outPutMask = this.GetOutPutMask();

            var rowGen = new TabulatedRowGenerator(this.TabulatorWidth, TExcelTableGenerator.TabulatorOffset);
            // This null fills column A, so the captions line up with the value columns of the
            // measurement rows.
            rowGen.AddCell(null);

            for (int i = 0; i < logData.DataLogSens.Count; i++)
            {
                for (int j = 0; j < captions.Length; j++)
                {
                    if (outPutMask[j])
                    {
                        rowGen.AddCell(captions[j]);
                    }
                }

                rowGen.Tab();
            }

            return rowGen.Return();
        }

        private object[] _GenMeasValsRow(int lpIndex, TLogAllSensors logData, bool[] outPutMask)
        {
            DateTime? dt = null;
            var rowGen = new TabulatedRowGenerator(this.TabulatorWidth, TExcelTableGenerator.TabulatorOffset);

            rowGen.AddCell(null);
            for (int i = 0; i < logData.DataLogSens.Count; i++)
            {
                // ElementAtOrDefault gives null for a channel with fewer points than lpIndex
                // needs, and that channel then takes the empty-cell branch.
                var lp = logData.DataLogSens[i].LogPoints.ElementAtOrDefault(lpIndex);

                // A point logged without data (see TLogger) holds no values.
                if (lp?.MeasVals?.Any(x => x != null) == true)
                {
                    // Each channel with data overwrites this, so the row label is the timestamp of
                    // the last such channel in this round.
                    dt = lp.Timestamp;

                    // plot only "real" data. Example: At every channel using the belbeDor-Cal ranging algorithm, different sensors might be detected, depending on the ioincal triggering.
                    if (outPutMask[0]) rowGen.AddCell(lp.MeasVals[0]?.ActVal);
                    if (outPutMask[1]) rowGen.AddCell(lp.MeasVals[1]?.ActVal);
                    if (outPutMask[2]) rowGen.AddCell(lp.MeasVals[2]?.ActVal);
                    if (outPutMask[3]) rowGen.AddCell(lp.MeasVals[3]?.ActVal);
                    if (outPutMask[4]) rowGen.AddCell(lp.MeasVals[4]?.ActVal);
                }
                else
                {
                    // One empty cell, so that Tab() skips the channel's columns.
                    rowGen.AddCell(null);
                }

                rowGen.Tab();
            }
            var ret = rowGen.Return();

            // add row label
            if (dt is object)
            {
                // The label is formatted with the current culture. When no channel holds data, the
                // whole row is dropped and Generate handles the null.
                ret[0] = dt.ToString();
            }
            else
            {
                ret = null;
            }

            return ret;
        }

        private static int[] GetLogPointcount(TLogAllSensors logData)        // can be different, from  channel to channel
        {
            var ret = new int[logData.DataLogSens.Count];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = logData.DataLogSens[i].LogPoints.Count;
            }
            return ret;
        }

        private bool[] GetOutPutMask()
        {
            if (this.dravivikMode)
            {
                return TExcelTableGenerator.MaskOutPutNovamode;
            }
            else
            {
                return TExcelTableGenerator.MaskOutPutNoNovamode;
            }
        }
    }
}
