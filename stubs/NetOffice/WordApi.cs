// Stand-in for Word automation (NetOffice.WordApi). Word is a host program that does not run here:
// this is a plain in-memory document (text, bookmarks over it, tables of cell texts) with the members
// that the project's code calls. Positions are 0-based character offsets into the document text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi.Enums
{
    public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1 }
    public enum WdAlertLevel { wdAlertsNone = 0, wdAlertsAll = -1 }
    public enum WdAutoFitBehavior { wdAutoFitFixed = 0, wdAutoFitContent = 1, wdAutoFitWindow = 2 }
    public enum WdUnits { wdCharacter = 1 }
}

namespace NetOffice.WordApi
{
    public class Application : IDisposable
    {
        /// <summary>Version of the installed Word; null: not installed, the constructor fails.</summary>
        public static string InstalledVersion { get; set; } = "16.0";

        public Application()
        {
            if (InstalledVersion == null)
                throw new System.Runtime.InteropServices.COMException("Word is not installed");
        }

        public string Version => InstalledVersion;
        public WdAlertLevel DisplayAlerts { get; set; }
        public bool Visible { get; set; }
        public string Caption { get; set; }
        public Documents Documents { get; } = new Documents();
        public void Quit(object saveChanges) { Documents.Clear(); }
        public void Dispose() { }
    }

    public class Documents : List<Document>
    {
        /// <summary>New document with the template's text (read as text from the file).</summary>
        public Document Add(object template)
        {
            var doc = new Document(File.ReadAllText((string)template, Encoding.UTF8));
            base.Add(doc);
            return doc;
        }
    }

    public class Document : IDisposable
    {
        internal readonly StringBuilder text;

        /// <summary>The text always ends with the final paragraph mark '\r'.</summary>
        public Document(string text)
        {
            this.text = new StringBuilder(text.EndsWith("\r") ? text : text + "\r");
        }

        public Bookmarks Bookmarks { get; } = new Bookmarks();
        public Tables Tables { get; } = new Tables();
        public Range Content => new Range(text, 0, text.Length, 1);
        public Range Range(object start = null, object end = null) => new Range(text, start == null ? 0 : (int)start, end == null ? text.Length : (int)end, 1);
        public void Dispose() { }
    }

    public class Range
    {
        internal readonly StringBuilder text;
        /// <summary>1 for a document's range: its final paragraph mark is never deleted.</summary>
        readonly int reserved;

        internal Range(StringBuilder text, int start, int end, int reserved = 0)
        {
            this.text = text;
            this.reserved = reserved;
            Start = start;
            End = end;
            Find = new Find(this);
        }

        public int Start { get; internal set; }
        public int End { get; internal set; }
        public Find Find { get; private set; }

        public string Text
        {
            get => text.ToString(Start, End - Start);
            set
            {
                text.Remove(Start, End - Start).Insert(Start, value);
                End = Start + value.Length;
            }
        }

        /// <summary>Deletes count units (characters) from the start of the range.</summary>
        public int Delete(object unit, object count)
        {
            int n = Math.Max(0, Math.Min((int)count, text.Length - reserved - Start));
            text.Remove(Start, n);
            End = Start;
            return n;
        }

        public int Delete()
        {
            int n = Math.Max(0, Math.Min(End, text.Length - reserved) - Start);
            text.Remove(Start, n);
            End = Start;
            return n;
        }

        public void InsertAutoText() { }
    }

    public class Find
    {
        readonly Range range;
        internal Find(Range range) { this.range = range; }

        public bool MatchWholeWord { get; set; }
        public bool Forward { get; set; } = true;
        /// <summary>"^m" stands for a manual page break.</summary>
        public string Text { get; set; }

        /// <summary>Finds the text in the range; on success the range becomes the match.</summary>
        public bool Execute(object findText = null)
        {
            string what = ((string)findText ?? Text).Replace("^m", "\f");
            string inRange = range.Text;
            int idx = Forward ? inRange.IndexOf(what, StringComparison.Ordinal) : inRange.LastIndexOf(what, StringComparison.Ordinal);
            if (what.Length == 0 || idx < 0)
                return false;
            range.Start += idx;
            range.End = range.Start + what.Length;
            return true;
        }
    }

    public class Bookmark
    {
        public string Name { get; internal set; }
        public Range Range { get; internal set; }
    }

    public class Bookmarks : IEnumerable<Bookmark>
    {
        readonly List<Bookmark> items = new List<Bookmark>();

        /// <summary>Marks a range, or the first cell of a table.</summary>
        public Bookmark Add(string name, object range)
        {
            items.RemoveAll(b => b.Name == name);
            var bm = new Bookmark { Name = name, Range = range as Range ?? ((Table)range).Cell(1, 1).Range };
            items.Add(bm);
            return bm;
        }

        public IEnumerator<Bookmark> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class Tables : List<Table>
    {
        public Table Add(Range range, int numRows, int numColumns)
        {
            var t = new Table(numRows, numColumns);
            base.Add(t);
            return t;
        }
    }

    public class Table
    {
        readonly Cell[,] cells;

        internal Table(int rows, int columns)
        {
            cells = new Cell[rows, columns];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    cells[r, c] = new Cell();
        }

        public object Style { get; set; }
        public WdAutoFitBehavior AutoFit { get; private set; }
        public Cell Cell(int row, int column) => cells[row - 1, column - 1];
        public void AutoFitBehavior(WdAutoFitBehavior behavior) { AutoFit = behavior; }
    }

    public class Cell
    {
        public Range Range { get; } = new Range(new StringBuilder(), 0, 0);
    }
}
