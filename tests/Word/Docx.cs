/*
 * Writes a minimal .docx package that holds only word/document.xml. The text is split into
 * paragraphs, and each paragraph into text runs, page breaks and bookmarks. The resulting
 * WordprocessingML body is zipped at the given path, replacing any file already there.
 */
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Tests.Word
{
    /// <summary>
    /// Writes a Word file of a document text: a paragraph up to each '\r' (the text ends with one),
    /// '\f' a page break, "[name=text]" a bookmark over the text.
    /// </summary>
    static class Docx
    {
        static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        public static void Write(string path, string text)
        {
            // Bookmark ids count up across the whole document, starting at 1, so each start/end
            // pair gets a distinct id.
            int id = 0;
            var body = new XElement(W + "body");
            // Dropping the final character keeps the closing '\r' from making an extra empty
            // paragraph, so "a\r\r" yields the paragraphs "a" and "". The text must therefore hold
            // at least that closing character.
            foreach (string para in text.Remove(text.Length - 1).Split('\r'))
            {
                var p = new XElement(W + "p");
                // The capturing group makes Regex.Split keep each bookmark and '\f' token as its
                // own part; for example, "Sensor: [xSensType=type]" splits into "Sensor: ",
                // "[xSensType=type]" and "", and the empty part is skipped below.
                foreach (string part in Regex.Split(para, @"(\[\w+=[^\]]*\]|\f)"))
                {
                    Match m = Regex.Match(part, @"^\[(\w+)=(.*)\]$");
                    if (part == "\f")
                        p.Add(new XElement(W + "r", new XElement(W + "br", new XAttribute(W + "type", "page"))));
                    else if (m.Success)
                        p.Add(new XElement(W + "bookmarkStart", new XAttribute(W + "id", ++id), new XAttribute(W + "name", m.Groups[1].Value)),
                            Run(m.Groups[2].Value), new XElement(W + "bookmarkEnd", new XAttribute(W + "id", id)));
                    else if (part.Length > 0)
                        p.Add(Run(part));
                }
                // A paragraph with no parts is still added as an empty w:p, which Word shows as a
                // blank line.
                body.Add(p);
            }
            // ZipArchiveMode.Create fails on an existing file, and the temp template already
            // exists, so it is removed first.
            File.Delete(path);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (Stream s = zip.CreateEntry("word/document.xml").Open())
                new XDocument(new XElement(W + "document", new XAttribute(XNamespace.Xmlns + "w", W), body)).Save(s);
        }

        /// <summary>
        /// xml:space="preserve" keeps leading and trailing spaces of the run, such as the one in
        /// "Sensor: ".
        /// </summary>
        static XElement Run(string text) => new XElement(W + "r", new XElement(W + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), text));
    }
}
