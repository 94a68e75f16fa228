/*
 * Turns the text of a Word document into command-line style arguments for the inherited parser.
 * Text up to and including the first configuration marker is dropped. Text from '#' to the next
 * carriage return is stripped. The rest is split into lines. RemoveConfiguration instead edits the
 * document itself at the last marker found.
 */
using System;
using System.Text;
using ComandLineParser;

namespace WordConfParserNs
{
	public class WordConfParser : CmdLineParser
	{

		public const char ChrComment = '#';
		public const char ChrWordNewLine = (char)13; //carriage return in word
		public const string StartOfConfigurationDef= "@Configuration@";
		public string StartOfConfiguration { get; set; } = StartOfConfigurationDef;



		void _Filt_RemoveNotConfig(StringBuilder sb)
		{
			// Throws ArgumentException if the marker is absent; for "intro@Configuration@\r-x" the
			// buffer becomes "\r-x".
			int idx = sb.ToString().IndexOf(StartOfConfiguration);
			if (idx < 0)
			{
				throw new ArgumentException($"\"{StartOfConfiguration}\" not found!", nameof(sb));
			}

			//Remove all before configuration
			sb.Remove(0, idx + StartOfConfiguration.Length);
		}

		void _Filt_Comments(StringBuilder sb)
		{
			bool newLine = true;

			string str = sb.ToString();
			sb.Clear();

			foreach (char ch in str)
			{
				//before comment testen!!
				if (ch == ChrWordNewLine)
				{
					newLine = true;
				}
				if (ch == ChrComment)
				{
					newLine = false;
				}

				// Carriage returns are kept so the later split still sees lines; "a#b\rc" becomes
				// "a\rc".
				if (newLine)
				{
					sb.Append(ch);
				}
			}
		}
		/// <param name="doc">word document</param>
		/// <returns>argument list from ms word document</returns>
		public string[] ConvertDocToArgList(NetOffice.WordApi.Document doc)
		{
			var sb = new StringBuilder(doc.Range().Text);

			_Filt_RemoveNotConfig(sb);

			_Filt_Comments(sb);

			// RemoveEmptyEntries drops blank lines and lines that held only a comment.
			return sb.ToString().Split(new char[] { ChrWordNewLine }, StringSplitOptions.RemoveEmptyEntries);

		}

		public int Parse(NetOffice.WordApi.Document doc)
		{
			string[] comandLineArgs = ConvertDocToArgList(doc);
			return base.Parse(comandLineArgs);
		}


		/// <summary>
		/// Remove Configuration from ms word document
		/// </summary>
		public void RemoveConfiguration(NetOffice.WordApi.Document doc, bool removePageBreak)
		{
			NetOffice.WordApi.Range findRange = doc.Content;
			findRange.Find.MatchWholeWord = true;
			findRange.Find.Forward = false;
			if (findRange.Find.Execute(StartOfConfiguration))
			{
				findRange.Delete(NetOffice.WordApi.Enums.WdUnits.wdCharacter, int.MaxValue);

				if (removePageBreak)
				{
					//Remove page break at end:
					findRange = doc.Content;
					findRange.Find.Forward = false;
					findRange.Find.Text = "^m";
					// The page break is deleted only when it sits just before the document's final
					// character.
					if (findRange.Find.Execute()
						&& findRange.End == doc.Content.End - 1)
					{
						findRange.Delete();
					}
				}
			}
		}

	}
}
