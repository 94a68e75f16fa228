/*
 * Drives Excel through NetOffice for two jobs: reading the installed Excel version and writing a
 * TTransferData table into a new worksheet. GetVersion starts an Excel instance only to read its
 * Version string, then quits it and wraps the string in TOfficeVersion; a failure at any step
 * yields null. CheckOfficeVersion turns that result into yes or no by comparing the major number
 * with Constants.OfficeMinSupportedVersion, and shows an error dialog when the check fails.
 * Transfer writes the table in pages, hands the application and sheet to a callback for
 * formatting, and then makes Excel visible instead of closing it.
 */
namespace CalSolution2
{
    using NetOffice.ExcelApi;
    using System;
    using System.Windows;
    using System.Windows.Input;
    using UserControlsLib;
    using Application = NetOffice.ExcelApi.Application;

    /// <summary>
    /// https://netoffice.codeplex.com/
    /// </summary>
    public class TExcelConnection
    {
        #region class TOfficeVersion

        public class TOfficeVersion
        {
            public TOfficeVersion(string versionNr)
            {
                this.VerString = versionNr;
            }

            public string VerString { get; private set; }

            public int VerFirstNr
            {
                get
                {
                    int ret = 0;
                    try
                    {
                        // Splits on dot, comma and the current culture's decimal separator and
                        // parses the first part, so "16.0" gives 16. A null string or a
                        // non-numeric first part ends in the empty catch and gives 0.
                        var vn = this.VerString.Split(new char[] { '.', ',', System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0], });
                        if (vn.Length > 0)
                        {
                            ret = int.Parse(vn[0]);
                        }
                    }
                    catch
                    {
                    }

                    return ret;
                }
            }

            /// <summary>
            /// Maps the major number to a readable name. A major number without a case, such as 13,
            /// returns the input unchanged, and a null or non-numeric input returns null.
            /// CheckOfficeVersion also passes a bare integer string such as "12", which splits into
            /// a single part.
            /// </summary>
            public static string GetOfficeFromVerString(string verString)
            {
                string ret = null;
                try
                {
                    var vn = verString.Split(new char[] { '.', ',', System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0], });
                    if (vn.Length > 0)
                    {
                        switch (int.Parse(vn[0]))
                        {
                            case 9: ret = "Office 2000"; break;
                            case 10: ret = "Office 2002"; break;
                            case 11: ret = "Office 2003"; break;
                            case 12: ret = "Office 2007"; break;
                            case 14: ret = "Office 2010"; break;
                            case 15: ret = "Office 2013"; break;
                            case 16: ret = "Office 2016, 365 or later"; break;
                            case 17: ret = "Office 2019, 365 or later"; break;
                            default: ret = verString; break;
                        }
                    }
                }
                catch
                {
                }

                return ret;
            }

            public string OfficeString => GetOfficeFromVerString(this.VerString);
        }

        #endregion

        /// <summary>
        /// Called by Transfer after the pages are written, with the live application and the sheet
        /// that received the data.
        /// </summary>
        public delegate void AfterTransferDelegate(Application excelApplication, Worksheet workSheet);

        /// <summary>
        /// https://www.tutorialspoint.com/csharp/csharp_exception_handling.htm
        /// </summary>
        /// <returns></returns>
        public static TOfficeVersion GetVersion()
        {
            TOfficeVersion ret = null;
            try
            {
                using (Application xl = new Application())
                {
                    try
                    {
                        ret = new TOfficeVersion(xl.Version);
                    }
                    finally
                    {
                        // Quit in finally closes the Excel process that was started only for this
                        // query, even when reading Version throws. Any exception, including a
                        // failure to start Excel at all, makes the method return null.
                        xl.Quit();
                    }
                }
            }
            catch
            {
                ret = null;
            }

            return ret;
        }

        public void Transfer(TTransferData data, AfterTransferDelegate afterTransfer)       // https://docs.microsoft.com/de-de/office/client-developer/excel/excel-object-model-in-excel
        {
            using (Application xl = new NetOffice.ExcelApi.Application())
            {
                xl.DisplayAlerts = false;
                var workBook = xl.Workbooks.Add();      // do not know, why, but wbk = xl.Workbooks.Add() without deliverung the worksheet throws an exception
                Worksheet workSheet = (Worksheet)workBook.Worksheets[1];

                int start = 0;
                var doAnotherLoop = true;
                try
                {
                    do
                    {
                        Range range = workSheet.Cells[start + 1, 1];
                        // GenerateTableArray advances start by the page size. With 25000 rows the
                        // pages fill sheet rows 1–10000, 10001–20000 and 20001–25000, and the
                        // fourth call returns zero rows, which ends the loop.
                        var xlVals = data.GenerateTableArray(ref start, 10000);

                        if (xlVals.GetLength(0) > 0)
                        {
                            // Resizing the one-cell anchor to the array's shape lets a single
                            // assignment write the whole page instead of one call per cell.
                            range = range.Resize(xlVals.GetLength(0), xlVals.GetLength(1));
                            range.Value = xlVals;
                        }
                        else
                        {
                            doAnotherLoop = false;
                        }
                    } while (doAnotherLoop);
                }
                finally
                {
                    // This runs in finally, so the callback and the visible window also follow a
                    // failed write and leave the partial data on screen. A null callback is
                    // skipped.
                    afterTransfer?.Invoke(xl, workSheet);
                    xl.Visible = true;    // do not wait for excel to close.
                }
            }
        }

        public static bool CheckOfficeVersion(TExcelConnection.TOfficeVersion version)
        {
            var supported = true;

            // Invoke is synchronous, so supported is settled before the return. Without a WPF
            // Application the lambda never runs and the method returns true. The cursor is forced
            // to an arrow for the dialog and restored in finally.
            System.Windows.Application.Current?.Dispatcher.Invoke(new Action(()
                => {
                    var oldCursor = Mouse.OverrideCursor;
                    Mouse.OverrideCursor = Cursors.Arrow;

                    try
                    {
                        if (version == null)
                        {
                            new PopupWindow(System.Windows.Application.Current?.MainWindow)
                                .ShowMessageDialog(InfoKind.ErrorMessage, string.Format(TextResources.TbTfNoExcel, TOfficeVersion.GetOfficeFromVerString(Constants.OfficeMinSupportedVersion.ToString())));

                            supported = false;
                        }
                        else if (version.VerFirstNr < Constants.OfficeMinSupportedVersion)
                        {
                            new PopupWindow(System.Windows.Application.Current?.MainWindow)
                                .ShowMessageDialog(InfoKind.ErrorMessage, string.Format(TextResources.TbTfExcelNotSupported, TOfficeVersion.GetOfficeFromVerString(Constants.OfficeMinSupportedVersion.ToString())));

                            supported = false;
                        }
                    }
                    finally
                    {
                        Mouse.OverrideCursor = oldCursor;
                    }
                }));

            return supported;
        }

        public static bool CheckOfficeVersion()
        {
            return CheckOfficeVersion(TVmMain.VersionExcel);
        }
    }
}
