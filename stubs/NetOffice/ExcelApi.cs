// Stand-in for Excel automation (NetOffice.ExcelApi). Excel is a host program that does not run here:
// this is a plain in-memory workbook whose sheets hold cell values (1-based rows and columns) and the
// few view flags that the project's code sets.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NetOffice.ExcelApi
{
    /// <summary>
    /// Keeps an in-memory workbook: Application holds Workbooks, each new workbook starts with one
    /// Worksheet, and Range objects are windows of 1-based rows and columns that write values and
    /// number formats into that worksheet's dictionaries.
    /// </summary>
    public class Application : IDisposable
    {
        /// <summary>Version of the installed Excel; null: not installed, the constructor fails.</summary>
        public static string InstalledVersion { get; set; } = "16.0";

        public Application()
        {
            if (InstalledVersion == null)
                throw new System.Runtime.InteropServices.COMException("Excel is not installed");
        }

        public string Version => InstalledVersion;
        public bool DisplayAlerts { get; set; }
        public bool Visible { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
        public Window ActiveWindow { get; } = new Window();
        public void Quit() { Workbooks.Clear(); }
        public void Dispose() { }
    }

    public class Window
    {
        public bool FreezePanes { get; set; }
    }

    public class Workbooks : List<Workbook>
    {
        public Workbook Add()
        {
            var wb = new Workbook();
            base.Add(wb);
            return wb;
        }
    }

    public class Workbook
    {
        public Sheets Worksheets { get; } = new Sheets();
    }

    public class Sheets
    {
        readonly List<Worksheet> sheets = new List<Worksheet> { new Worksheet() };
        public object this[object index] => sheets[Convert.ToInt32(index) - 1];
    }

    public class Worksheet
    {
        /// <summary>Cell values by (row, column).</summary>
        internal Dictionary<(int row, int col), object> Values { get; } = new Dictionary<(int, int), object>();
        internal Dictionary<(int row, int col), object> NumberFormats { get; } = new Dictionary<(int, int), object>();

        public Range Cells => new Range(this, 1, 1, int.MaxValue, int.MaxValue);

        /// <summary>"A7", a column "A:A" or a row "7:7".</summary>
        public Range Range(object cell1)
        {
            string s = (string)cell1;
            Match m;
            if ((m = Regex.Match(s, "^([A-Z]+):([A-Z]+)$")).Success)
                return new Range(this, 1, Column(m.Groups[1].Value), int.MaxValue, Column(m.Groups[2].Value) - Column(m.Groups[1].Value) + 1);
            if ((m = Regex.Match(s, "^([0-9]+):([0-9]+)$")).Success)
                return new Range(this, int.Parse(m.Groups[1].Value), 1, int.Parse(m.Groups[2].Value) - int.Parse(m.Groups[1].Value) + 1, int.MaxValue);
            m = Regex.Match(s, "^([A-Z]+)([0-9]+)$");
            return new Range(this, int.Parse(m.Groups[2].Value), Column(m.Groups[1].Value), 1, 1);
        }

        public Range UsedRange
        {
            get
            {
                int rows = 0, cols = 0;
                foreach (var k in Values.Keys) { rows = Math.Max(rows, k.row); cols = Math.Max(cols, k.col); }
                return new Range(this, 1, 1, rows, cols);
            }
        }

        static int Column(string letters)
        {
            int c = 0;
            foreach (char ch in letters) c = c * 26 + ch - 'A' + 1;
            return c;
        }
    }

    public class Range
    {
        readonly Worksheet sheet;
        readonly int row, col, rows, cols;

        internal Range(Worksheet sheet, int row, int col, int rows, int cols)
        {
            this.sheet = sheet;
            this.row = row;
            this.col = col;
            this.rows = rows;
            this.cols = cols;
        }

        public Range this[object row, object column] => new Range(sheet, Convert.ToInt32(row), Convert.ToInt32(column), 1, 1);
        public Range Resize(object rowSize, object columnSize) => new Range(sheet, row, col, Convert.ToInt32(rowSize), Convert.ToInt32(columnSize));
        public Range EntireColumn => new Range(sheet, 1, col, int.MaxValue, cols);

        /// <summary>A single value, or an object[rows, cols] written from the range's top left cell.</summary>
        public object Value
        {
            set
            {
                if (value is object[,] a)
                {
                    for (int r = 0; r < a.GetLength(0) && r < rows; r++)
                        for (int c = 0; c < a.GetLength(1) && c < cols; c++)
                            sheet.Values[(row + r, col + c)] = a[r, c];
                }
                else
                    sheet.Values[(row, col)] = value;
            }
        }

        public object NumberFormat
        {
            set
            {
                // Unlike Excel, which formats every cell of the range, this stub sets a format
                // only on cells that already hold a value, so a format set before the values are
                // written is lost.
                foreach (var k in new List<(int row, int col)>(sheet.Values.Keys))
                    if (k.row >= row && k.row - row < rows && k.col >= col && k.col - col < cols)
                        sheet.NumberFormats[k] = value;
            }
        }

        /// <summary>
        /// Both do nothing here, while Excel resizes the columns or rows and moves the selection.
        /// </summary>
        public object AutoFit() => true;
        public object Select() => true;
    }
}
