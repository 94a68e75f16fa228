// Stand-in for Word automation (NetOffice.WordApi). Word is a host program that does not run here:
// this is a plain in-memory document (text, bookmarks over it, tables of cell texts) with the members
// that the project's code calls. Positions are 0-based character offsets into the document text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi.Enums
{
    public enum WdSaveOptions { wdDoNotSaveChanges = 0 }
    public enum WdAlertLevel { wdAlertsNone = 0 }
    public enum WdAutoFitBehavior { wdAutoFitContent = 1 }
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
        /// <summary>New document from a Word template (.dotx/.docx): its text and bookmarks.</summary>
        public Document Add(object template)
        {
            var doc = new Document();
            using (ZipArchive zip = ZipFile.OpenRead((string)template))
            using (Stream xml = zip.GetEntry("word/document.xml").Open())
                doc.Read(XDocument.Load(xml).Root, new Dictionary<string, (string, int)>());
            base.Add(doc);
            return doc;
        }
    }

    public class Document : IDisposable
    {
        static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        internal readonly StringBuilder text = new StringBuilder();

        internal Document()
        {
        }

        /// <summary>
        /// Appends the text of the element: a '\r' after each paragraph, '\t' for a tab, '\f' for a
        /// page break and '\v' for another break; a bookmark spans its start to its end.
        /// </summary>
        internal void Read(XElement e, Dictionary<string, (string name, int start)> open)
        {
            if (e.Name == W + "t")
                text.Append(e.Value);
            else if (e.Name == W + "tab")
                text.Append('\t');
            else if (e.Name == W + "br")
                text.Append((string)e.Attribute(W + "type") == "page" ? '\f' : '\v');
            else if (e.Name == W + "bookmarkStart")
                open[(string)e.Attribute(W + "id")] = ((string)e.Attribute(W + "name"), text.Length);
            else if (e.Name == W + "bookmarkEnd")
            {
                if (open.TryGetValue((string)e.Attribute(W + "id"), out var bm))
                    Bookmarks.Add(bm.name, new Range(text, bm.start, text.Length, 0, Bookmarks));
            }
            else if (e.Name != W + "pPr")
            {
                foreach (XElement child in e.Elements())
                    Read(child, open);
                if (e.Name == W + "p")
                    text.Append('\r');
            }
        }

        public Bookmarks Bookmarks { get; } = new Bookmarks();
        public Tables Tables { get; } = new Tables();
        public Range Content => new Range(text, 0, text.Length, 1, Bookmarks);
        public Range Range() => Content;
        public void Dispose() { }
    }

    public class Range
    {
        internal readonly StringBuilder text;
        /// <summary>1 for a document's range: its final paragraph mark is never deleted.</summary>
        readonly int reserved;
        /// <summary>The document's bookmarks, which move with a change of the text; null in a table cell.</summary>
        readonly Bookmarks marks;

        internal Range(StringBuilder text, int start, int end, int reserved = 0, Bookmarks marks = null)
        {
            this.text = text;
            this.reserved = reserved;
            this.marks = marks;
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
            set => Replace(End - Start, value);
        }

        /// <summary>Replaces count characters from the start of the range; the range becomes the new text.</summary>
        void Replace(int count, string value)
        {
            text.Remove(Start, count).Insert(Start, value);
            marks?.Move(this, Start, count, value.Length);
            End = Start + value.Length;
        }

        /// <summary>Deletes count units (characters) from the start of the range.</summary>
        public int Delete(object unit, object count)
        {
            int n = Math.Max(0, Math.Min((int)count, text.Length - reserved - Start));
            Replace(n, string.Empty);
            return n;
        }

        public int Delete()
        {
            int n = Math.Max(0, Math.Min(End, text.Length - reserved) - Start);
            Replace(n, string.Empty);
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

        /// <summary>
        /// After count characters at start were replaced by inserted ones through the range changed:
        /// the other bookmarks of that text behind the change move with it, one around it grows or
        /// shrinks, and an end inside the removed text comes to its start.
        /// </summary>
        internal void Move(Range changed, int start, int count, int inserted)
        {
            int Moved(int p) => p <= start ? p : p >= start + count ? p + inserted - count : start;
            foreach (Bookmark bm in items)
            {
                if (bm.Range != changed && bm.Range.text == changed.text)
                {
                    bm.Range.Start = Moved(bm.Range.Start);
                    bm.Range.End = Moved(bm.Range.End);
                }
            }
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
        public Cell Cell(int row, int column) => cells[row - 1, column - 1];
        public void AutoFitBehavior(WdAutoFitBehavior behavior) { }
    }

    public class Cell
    {
        public Range Range { get; } = new Range(new StringBuilder(), 0, 0);
    }
}
