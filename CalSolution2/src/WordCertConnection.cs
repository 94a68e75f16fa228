/*
 * Fills a Word certificate template with a sensor's calibration data through NetOffice automation.
 * Transfer creates a hidden document from the template and runs GetConf on it. GetConf has
 * WordConfParser parse the document into a TConfFromTemplate through reflection-built commands,
 * then removes that configuration from the document. Transfer then clears the known bookmarks and
 * writes humidity and/or temperature tables. The rows of each table are chosen and ordered by the
 * configured captions and Vpos values. Errors are wrapped in TWordCertConnectionException, which
 * TransferErrGenerator turns into message text, and TransferAsync runs Transfer on a pool thread,
 * returning any exception instead of throwing it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

using NetOffice.WordApi;
using NetOffice.WordApi.Enums;

using UtilsStandard;

using WordConfParserNs;

using ComandLineParser;

namespace CalSolution2
{
	/// <summary>
	/// Carries an error kind so callers can pick a message without inspecting the inner exception.
	/// </summary>
	public class TWordCertConnectionException : Exception
	{
		public TWordCertConnectionException(TErrorKind errorKind, Exception innerException)
			: base(errorKind.ToString(), innerException)
		{
			this.ErrorKind = errorKind;
		}

		/// <summary>
		/// This constructor records ConfigCommandError as ErrorKind whatever kind is passed; the
		/// passed kind only feeds the message text.
		/// </summary>
		public TWordCertConnectionException(TErrorKind errorKind, CmdLineParser.ErrorEventArgs CmdErr): base(errorKind.ToString())
		{
			this.CmdErr = CmdErr;
			this.ErrorKind = TErrorKind.ConfigCommandError;
		}

		/// <summary>
		/// ErrorKind is not assigned here, so it keeps the enum's default, the first member
		/// BookmarkNotFound, which is also the only kind passed to this constructor in this file.
		/// </summary>
		public TWordCertConnectionException(TErrorKind errorKind) : base(errorKind.ToString())
		{ }

		public CmdLineParser.ErrorEventArgs CmdErr { get; private set; }

		public TErrorKind ErrorKind { get; private set; }

		public enum TErrorKind
		{
			BookmarkNotFound,
			ConfigCommandError,
			Exception,
		}
	}

	public class TWordCertConnection
	{
		/// <summary>
		/// Starts a separate Word instance only to read its version and quits it without saving;
		/// any exception, including one from starting Word, yields null instead of propagating.
		/// </summary>
		public static TExcelConnection.TOfficeVersion GetVersion()
		{
			TExcelConnection.TOfficeVersion retval = null;
			try
			{		


				using (var word = new NetOffice.WordApi.Application())
				{
					try
					{ retval = new TExcelConnection.TOfficeVersion(word.Version); }
					finally
					{ word.Quit(NetOffice.WordApi.Enums.WdSaveOptions.wdDoNotSaveChanges); }
				}
			}
			catch
			{ retval = null; }
			return retval;
		}

		public TWordCertConnection(string templateFile)
		{
			TemplateFile = templateFile;
		}

		public string TemplateFile { get; set; }

		/// <summary>
		/// Builds one parser command per public instance property of T, named exactly like the
		/// property and taking one argument. Parsing a document therefore writes matching values
		/// straight into target via reflection. Only string and int properties are supported, so
		/// adding a property of any other type to TConfFromTemplate makes every GetConf call throw
		/// "Unknown Type".
		/// </summary>
		protected static WordConfParser GetConfiguredParser<T>(T target)
		{
			WordConfParser confParser = new WordConfParser();
			PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

			foreach (PropertyInfo pi in props)
			{
				ICmdLineParserSpezTypes cmdLineParSpezType;

				if (pi.PropertyType == typeof(string))
				{ cmdLineParSpezType = new CmdLineStringType(); }
				else if (pi.PropertyType == typeof(int))
				{ cmdLineParSpezType = new CmdLineIntType(); }
				else
				{ throw new Exception("Unknown Type"); }

				confParser.Cmds.Add(
					new CmdLineParser.Cmd(pi.Name, 
						new CmdLineParser.CommandDelegate(
							delegate(ICmdLineParserSpezTypes[] sps)
							{
								Object tObj; 
								CmdLineParser.Error err = sps[0].ToTarget(out tObj);
								// The converted value is written before the conversion error is
								// returned, regardless of what err reports.
								pi.SetValue(target , tObj); 
								return err; 
							}
						),
						new ICmdLineParserSpezTypes[] { cmdLineParSpezType } 
						) 
					);
			}

			return confParser;
		}

		/// <summary>
		/// Member names are looked up literally as bookmark names in the template via Enum.GetName,
		/// so renaming a member breaks the match with existing templates.
		/// </summary>
		public enum TBookmarks
		{
			xSensType, xSerNum, 
			xCtHum, xCtTemp, 
			xCtHumAt, xCtTempAt, 
			Test,
		}

		/// <summary>
		/// Always throws: this file's own exceptions pass through unchanged, anything else is
		/// wrapped with kind Exception so TransferErrGenerator can report its innermost cause.
		/// </summary>
		private static void CheckException(Exception exception)
		{
			if (exception is TWordCertConnectionException)
			{ throw exception; }
			else
			{ throw new TWordCertConnectionException(TWordCertConnectionException.TErrorKind.Exception, exception); }
		}

		/// <summary>
		/// Linear search by exact name; returns null for a missing bookmark unless the caller asked
		/// for an exception.
		/// </summary>
		private static Bookmark GetBookmark(Document doc, TBookmarks bookmark, bool exceptionIfBookmarkNotFound)
		{
			string bmString = Enum.GetName(typeof(TBookmarks), bookmark);
			Bookmark retval = doc.Bookmarks.FirstOrDefault(x => x.Name == bmString);

			if ((retval == null) && exceptionIfBookmarkNotFound)
			{ throw new TWordCertConnectionException(TWordCertConnectionException.TErrorKind.BookmarkNotFound); }

			return retval;
		}

		/// <summary>
		/// Empties every bookmark that exists and silently skips the missing ones. Assigning
		/// Range.Text removes a Word bookmark, so each one is re-added over the emptied range to
		/// keep it available for the later inserts.
		/// </summary>
		public static void DeleteAllTBookmarksText(Document doc)
		{
			foreach (TBookmarks bookmark in Enum.GetValues(typeof(TBookmarks)))
			{
				Bookmark bm = GetBookmark(doc, bookmark, false);
				if (bm != null)
				{
					Range r = bm.Range;
					r.Text = string.Empty;
					doc.Bookmarks.Add(bookmark.ToString(), r);
				}
			}
		}

		/// <summary>
		/// A null text leaves the bookmark untouched. With autoText set, Word then tries to replace
		/// the inserted text with a matching AutoText entry; Transfer uses this for the xCtHumAt
		/// and xCtTempAt names. The bookmark is re-added around the final range.
		/// </summary>
		public static void InsertText(Document doc, TBookmarks bookmark, string text, bool exceptionIfBookmarkNotFound, bool autoText)
		{
			try
			{
				if (text != null)
				{
					var bm = GetBookmark(doc, bookmark, exceptionIfBookmarkNotFound);
					if (bm != null)
					{
						Range r = bm.Range;
						r.Text = text;
						if (autoText)
						{ r.InsertAutoText(); }

						doc.Bookmarks.Add(bookmark.ToString(), r);
					}
				}
			}
			catch (Exception exception)
			{ CheckException(exception); }
		}

		/// <summary>
		/// Creates a table of Rows.Count by ColCount cells at the bookmark and re-binds the
		/// bookmark to the table. It fills the table in the Rows enumeration order, which FromConf
		/// sorts by VPos. Word cell indices are 1-based. A row with fewer texts than ColCount
		/// leaves its trailing cells empty. The Count &gt; 0 guard matters because ColCount uses
		/// Max, which throws on an empty dictionary.
		/// </summary>
		public static void InsertTable(Document doc, TBookmarks bookmark, TCalTabRows calRows, bool exceptionIfBookmarkNotFound, string tabStyle)
		{
			try
			{
				if (calRows != null && calRows.Rows.Count > 0)
				{
					var bm = GetBookmark(doc, bookmark, exceptionIfBookmarkNotFound);
					if (bm != null)
					{
						Range r = bm.Range;
						Table t = doc.Tables.Add(r, calRows.Rows.Count, calRows.ColCount);
						if (!string.IsNullOrEmpty(tabStyle))
						{ t.Style = tabStyle; }

						doc.Bookmarks.Add(bookmark.ToString(), t);

						for (int iRow = 1; iRow <= calRows.Rows.Count; iRow++)
						{
							int iCol = 1;
							foreach (string s in calRows.Rows.ElementAt(iRow - 1).Value.TextCols)
							{
								t.Cell(iRow, iCol).Range.Text = s;
								iCol++;
							}
						}

						t.AutoFitBehavior(WdAutoFitBehavior.wdAutoFitContent);
					}
				}
			}
			catch (Exception exception)
			{ CheckException(exception); }
		}

		/// <summary>
		/// The order matters. Parsing fills tConf, macros are expanded in the filled values, and
		/// only then is the configuration removed from the document, so it does not appear in the
		/// certificate. A parser error raises an exception inside Parse, which aborts it and
		/// reaches CheckException.
		/// </summary>
		public static TConfFromTemplate GetConf(Document doc)
		{
			TConfFromTemplate tConf = new TConfFromTemplate();

			try
			{
				WordConfParser wordConfParser = GetConfiguredParser(tConf);

				wordConfParser.ErrorEvent += delegate (object sender, CmdLineParser.ErrorEventArgs args)
				{ throw new TWordCertConnectionException(TWordCertConnectionException.TErrorKind.ConfigCommandError, args); };

				wordConfParser.Parse(doc);
				tConf.ReplaceMacrosAllProperties();
				wordConfParser.RemoveConfiguration(doc, true);

				return tConf;
			}
			catch (Exception exception)
			{ CheckException(exception); }
			// Not reached, since CheckException always throws; it keeps every path returning a
			// value.
			return tConf;
		}

		/// <summary>
		/// Property names double as command names in the template. A non-empty ...Capt enables a
		/// table row, and the matching ...Vpos (0 when not configured) sets its position.
		/// </summary>
		public class TConfFromTemplate
		{
			public string CtHumAtName { get; set; }

			public string CtHumStyle { get; set; }

			public string CtHumSalCapt { get; set; }
			public int CtHumSalVpos { get; set; }

			public string CtHumRefValCapt { get; set; }
			public int CtHumRefValVpos { get; set; }

			public string CtHumAsFoundCapt { get; set; }
			public int CtHumAsFoundVpos { get; set; }

			public string CtHumAsLeftCapt { get; set; }
			public int CtHumAsLeftVpos { get; set; }

			public string CtHumErrorBfCapt { get; set; }
			public int CtHumErrorBfVpos { get; set; }

			public string CtHumResultCapt { get; set; }
			public int CtHumResultVpos { get; set; }
			/// <summary>
			/// Defaults from the resources apply unless the template sets its own OK/NG texts.
			/// </summary>
			public string CtHumResultOkText { get; set; } = TextResources.TbOk;
			public string CtHumResultNgText { get; set; } = TextResources.TbNg;

			public string CtHumTimeStampCapt { get; set; }
			public int CtHumTimeStampVpos { get; set; }

			public string CtTempAtName { get; set; }

			public string CtTempStyle { get; set; }

			public string CtTempRefValCapt { get; set; }
			public int CtTempRefValVpos { get; set; }

			public string CtTempAsFoundCapt { get; set; }
			public int CtTempAsFoundVpos { get; set; }

			public string CtTempAsLeftCapt { get; set; }
			public int CtTempAsLeftVpos { get; set; }

			public string CtTempErrorBfCapt { get; set; }
			public int CtTempErrorBfVpos { get; set; }

			public string CtTempResultCapt { get; set; }
			public int CtTempResultVpos { get; set; }
			public string CtTempResultOkText { get; set; } = TextResources.TbOk;
			public string CtTempResultNgText { get; set; } = TextResources.TbNg;

			public string CtTempTimeStampCapt { get; set; }
			public int CtTempTimeStampVpos { get; set; }

			/// <summary>
			/// Null stays null; for example "Error {uH}" becomes "Error " followed by
			/// TextResources.UnitHumPercent.
			/// </summary>
			private static string ReplaceMacros(string inVal)
			{
				string retval = null;

				if (inVal != null)
				{
					retval = inVal.Replace("{uH}", TextResources.UnitHumPercent);
					retval = retval.Replace("{uT}", TextResources.UnitCels);
				}

				return retval;
			}

			/// <summary>
			/// Expands macros in every public string property, including styles, names and OK/NG
			/// texts, not only captions.
			/// </summary>
			public void ReplaceMacrosAllProperties()
			{
				var properties = typeof(TConfFromTemplate).GetProperties(BindingFlags.Instance | BindingFlags.Public);

				foreach (var pi in properties)
				{
					if (pi.PropertyType == typeof(string))
					{ pi.SetValue(this, ReplaceMacros((string) pi.GetValue(this))); }
				}
			}
		}

		/// <summary>
		/// Missing bookmarks are tolerated here, and a null SensInfo yields null text, which leaves
		/// the bookmark as cleared by DeleteAllTBookmarksText.
		/// </summary>
		public static void TransferBookmarks(Document doc, TCalDataSens calData)
		{
			bool capt = false;
			
			InsertText(doc, TBookmarks.xSensType, calData.SensInfo?.SensorName, capt, false);
			InsertText(doc, TBookmarks.xSerNum, calData.SensInfo?.SerialNumber, capt, false);
		}

		/// <summary>
		/// Keys of TCalTabRows.Rows; each configured kind becomes one table row.
		/// </summary>
		public enum TRowKind
		{
			CtHumSal, CtHumRefVal, CtHumAsFound, CtHumAsLeft, CtHumErrorBf, CtHumResult, CtHumTimeStamp,
			CtTempRefVal, CtTempAsFound, CtTempAsLeft, CtTempErrorBf, CtTempResult, CtTempTimeStamp,
		}

		/// <summary>
		/// VPos is only a sort key. TextCols holds the caption first, then one entry per
		/// calibration point that GenerateCalRows includes.
		/// </summary>
		public class TCalTabRow
		{
			public TCalTabRow(int VPos)
			{
				this.VPos = VPos;
				TextCols = new List<String>();
			}

			public int VPos { get; set; }
			public List<String> TextCols { get; private set; }
		}

		public class TCalTabRows
		{
			public TCalTabRows()
			{
				Rows = new Dictionary<TRowKind, TCalTabRow>();
			}

			/// <summary>
			/// The widest row decides the column count; it throws on an empty Rows dictionary.
			/// </summary>
			public int ColCount
			{
				get { return Rows.Max(x => x.Value.TextCols.Count); }
			}

			public Dictionary<TRowKind, TCalTabRow> Rows { get; private set; }

			/// <summary>
			/// Only kinds with a non-empty caption get a row, and only the humidity or the
			/// temperature set is used depending on tempCal. Rows are then ordered by VPos. For
			/// example, RefValVpos 1 and AsFoundVpos 2 put the reference row above the as-found
			/// row. The order of rows with equal VPos is not defined, because List.Sort is not
			/// stable.
			/// </summary>
			public static TCalTabRows FromConf(TConfFromTemplate conf, bool tempCal)
			{
				TCalTabRows vPosList = new TCalTabRows();

				if (tempCal)
				{
					if (!string.IsNullOrEmpty(conf.CtTempRefValCapt))
					{ vPosList.Rows.Add(TRowKind.CtTempRefVal, new TCalTabRow(conf.CtTempRefValVpos)); }
					if (!string.IsNullOrEmpty(conf.CtTempAsFoundCapt))
					{ vPosList.Rows.Add(TRowKind.CtTempAsFound, new TCalTabRow(conf.CtTempAsFoundVpos)); }
					if (!string.IsNullOrEmpty(conf.CtTempAsLeftCapt))
					{ vPosList.Rows.Add(TRowKind.CtTempAsLeft, new TCalTabRow(conf.CtTempAsLeftVpos)); }
					if (!string.IsNullOrEmpty(conf.CtTempErrorBfCapt))
					{ vPosList.Rows.Add(TRowKind.CtTempErrorBf, new TCalTabRow(conf.CtTempErrorBfVpos)); }
					if (!string.IsNullOrEmpty(conf.CtTempResultCapt))
					{ vPosList.Rows.Add(TRowKind.CtTempResult, new TCalTabRow(conf.CtTempResultVpos)); }
					if (!string.IsNullOrEmpty(conf.CtTempTimeStampCapt))
					{ vPosList.Rows.Add(TRowKind.CtTempTimeStamp, new TCalTabRow(conf.CtTempTimeStampVpos)); }
				}
				else
				{
					if (!string.IsNullOrEmpty(conf.CtHumSalCapt))
					{ vPosList.Rows.Add(TRowKind.CtHumSal, new TCalTabRow(conf.CtHumSalVpos)); }
					if (!string.IsNullOrEmpty(conf.CtHumRefValCapt))
					{ vPosList.Rows.Add(TRowKind.CtHumRefVal, new TCalTabRow(conf.CtHumRefValVpos)); }
					if (!string.IsNullOrEmpty(conf.CtHumAsFoundCapt))
					{ vPosList.Rows.Add(TRowKind.CtHumAsFound, new TCalTabRow(conf.CtHumAsFoundVpos)); }
					if (!string.IsNullOrEmpty(conf.CtHumAsLeftCapt))
					{ vPosList.Rows.Add(TRowKind.CtHumAsLeft, new TCalTabRow(conf.CtHumAsLeftVpos)); }
					if (!string.IsNullOrEmpty(conf.CtHumErrorBfCapt))
					{ vPosList.Rows.Add(TRowKind.CtHumErrorBf, new TCalTabRow(conf.CtHumErrorBfVpos)); }
					if (!string.IsNullOrEmpty(conf.CtHumResultCapt))
					{ vPosList.Rows.Add(TRowKind.CtHumResult, new TCalTabRow(conf.CtHumResultVpos)); }
					if (!string.IsNullOrEmpty(conf.CtHumTimeStampCapt))
					{ vPosList.Rows.Add(TRowKind.CtHumTimeStamp, new TCalTabRow(conf.CtHumTimeStampVpos)); }
				}

				// The dictionary is cleared and refilled in sorted order, because InsertTable
				// reads rows by their enumeration position.
				List<KeyValuePair<TRowKind, TCalTabRow>> helpList = vPosList.Rows.ToList();
				helpList.Sort(delegate (KeyValuePair<TRowKind, TCalTabRow> x, KeyValuePair<TRowKind, TCalTabRow> y) { return x.Value.VPos.CompareTo(y.Value.VPos); });
				vPosList.Rows.Clear();
				foreach (var help in helpList)
				{ vPosList.Rows.Add(help.Key, help.Value); }

				return vPosList;
			}
		}

		/// <summary>
		/// Rows not enabled by the configuration are ignored. The caption is added once, as the
		/// first column, when the row is still empty, and every call then appends one data column.
		/// </summary>
		private static void _AddCaptAndData(TCalTabRows rows, TRowKind rowKind, string capt, string data)
		{
			TCalTabRow row;
			if (rows.Rows.TryGetValue(rowKind, out row))
			{
				if (row.TextCols.Count == 0)
				{ row.TextCols.Add(capt); }
				row.TextCols.Add(data);
			}
		}

		/// <summary>
		/// Adds one column per calibration point flagged for the chosen channel (CalTemp or
		/// CalHum); other points add nothing. The as-found value is the logged measurement for that
		/// channel. The error is as-found minus as-left, computed only when both exist: 23.4 − 23.1
		/// gives 0.3, formatted with the channel's decimal places. Missing values become empty
		/// cells, so all rows keep the same column count.
		/// </summary>
		public static TCalTabRows GenerateCalRows(TCalDataSens calData, TConfFromTemplate conf, bool tempCal)
		{
			TCalTabRows calRows = TCalTabRows.FromConf(conf, tempCal);
			double? calError;

			foreach (TCalibrationPoint calPoint in calData.CalibrationPoints)
			{
				calError = null;
				var refInput = calPoint.RefInput;
				double? as_found = refInput.GetMeasuredVal(calPoint.LogPoint,  tempCal ? TChannelKind.Cal_Temp : TChannelKind.Cal_Hum);

				if (tempCal)
				{
					if (refInput.CalTemp)
					{
						if (as_found.HasValue)
						{
							if (calPoint.CalResultTemp.AsLeft.HasValue)
							{ calError = as_found.Value - calPoint.CalResultTemp.AsLeft.Value; }
						}
						_AddCaptAndData(calRows, TRowKind.CtTempRefVal, conf.CtTempRefValCapt, Conv.DoubleToString(refInput.RefTemp, Constants.DecPlacesGet(TChannelKind.Cal_Temp, TStatValCv.Act)));
						// Stays empty when no measured value was logged for this log point.
						_AddCaptAndData(calRows, TRowKind.CtTempAsFound, conf.CtTempAsFoundCapt, as_found.HasValue ? Conv.DoubleToString(as_found.Value, Constants.DecPlacesGet(TChannelKind.Cal_Temp, TStatValCv.Act)) : string.Empty);
						_AddCaptAndData(calRows, TRowKind.CtTempAsLeft, conf.CtTempAsLeftCapt, ! calPoint.CalResultTemp.AsLeft.HasValue ? string.Empty : Conv.DoubleToString(calPoint.CalResultTemp.AsLeft.Value, Constants.DecPlacesGet(TChannelKind.Cal_Temp, TStatValCv.Act)));
						_AddCaptAndData(calRows, TRowKind.CtTempErrorBf, conf.CtTempErrorBfCapt, calError == null ? string.Empty : Conv.DoubleToString(calError.Value, Constants.DecPlacesGet(TChannelKind.Cal_Temp, TStatValCv.Act)));
						_AddCaptAndData(calRows, TRowKind.CtTempResult, conf.CtTempResultCapt, calPoint.CalResultTemp.IsOk ? conf.CtTempResultOkText : conf.CtTempResultNgText);
						// The "\r" separator puts the date and the time on separate lines within
						// the cell.
						_AddCaptAndData(calRows, TRowKind.CtTempTimeStamp, conf.CtTempTimeStampCapt, calPoint.LogPoint.Timestamp.ToShortDateString() + "\r" + calPoint.LogPoint.Timestamp.ToLongTimeString());
					}
				}
				else
				{
					if (refInput.CalHum)
					{
						if (as_found.HasValue)
						{
							if (calPoint.CalResultHum.AsLeft.HasValue)
							{ calError = as_found.Value - calPoint.CalResultHum.AsLeft.Value; }
						}
						// Stays empty for the user reference; any other kind is shown through the
						// enum-to-string converter.
						_AddCaptAndData(calRows, TRowKind.CtHumSal, conf.CtHumSalCapt, refInput.CalHum && refInput.RefKind != TRefKind.UserReference ? (string) new EnumToStringConverter().Convert(refInput.RefKind, typeof(string), null, CultureInfo.CurrentCulture) : string.Empty);
						// Reference value chosen by the calibration point itself; null gives an
						// empty cell.
						double? usedVal = calPoint.GetUsedHumReferenceValue();
						_AddCaptAndData(calRows, TRowKind.CtHumRefVal, conf.CtHumRefValCapt, usedVal == null ? "" : Conv.DoubleToString(usedVal.Value, Constants.DecPlacesGet(TChannelKind.Cal_Hum, TStatValCv.Act)));
						_AddCaptAndData(calRows, TRowKind.CtHumAsFound, conf.CtHumAsFoundCapt, as_found.HasValue ? Conv.DoubleToString(as_found.Value, Constants.DecPlacesGet(TChannelKind.Cal_Hum, TStatValCv.Act)) : string.Empty);
						_AddCaptAndData(calRows, TRowKind.CtHumAsLeft, conf.CtHumAsLeftCapt, ! calPoint.CalResultHum.AsLeft.HasValue ? string.Empty : Conv.DoubleToString(calPoint.CalResultHum.AsLeft.Value, Constants.DecPlacesGet(TChannelKind.Cal_Hum, TStatValCv.Act)));
						_AddCaptAndData(calRows, TRowKind.CtHumErrorBf, conf.CtHumErrorBfCapt, calError == null ? string.Empty : Conv.DoubleToString(calError.Value, Constants.DecPlacesGet(TChannelKind.Cal_Hum, TStatValCv.Act)));
						_AddCaptAndData(calRows, TRowKind.CtHumResult, conf.CtHumResultCapt, calPoint.CalResultHum.IsOk ? conf.CtHumResultOkText : conf.CtHumResultNgText);
						_AddCaptAndData(calRows, TRowKind.CtHumTimeStamp, conf.CtHumTimeStampCapt, calPoint.LogPoint.Timestamp.ToShortDateString() + "\r" + calPoint.LogPoint.Timestamp.ToLongTimeString());
					}
				}
			}
			return calRows;
		}

		/// <summary>
		/// Follows the InnerException chain to its innermost exception, returning e itself when it
		/// has none.
		/// </summary>
		public static Exception GetCoreException(Exception e)
		{
			Exception coreException = e;
			for (; coreException.InnerException != null; coreException = coreException.InnerException) ;

			return coreException;
		}

		/// <summary>
		/// Word runs without alerts and hidden while the document is filled. On success it is made
		/// visible and left running with the unsaved document for the user. On any failure Word is
		/// quit without saving, errors from Quit are swallowed, and the original exception still
		/// propagates to the caller.
		/// </summary>
		public static void Transfer(TCalDataSens calData, string templateFile)
		{
            bool retvalOk = false;
			using (var word = new NetOffice.WordApi.Application())
			{ 
				try
				{

                    word.DisplayAlerts = NetOffice.WordApi.Enums.WdAlertLevel.wdAlertsNone;
                    word.Visible = false;

                    using (Document doc = word.Documents.Add(templateFile))
					{
						if (calData.SensInfo != null)
						{ word.Caption = String.Format(TextResources.TbTfWordCaption, calData.SensInfo.SensorName , calData.SensInfo.SerialNumber ); }

						TConfFromTemplate conf = GetConf(doc);
						DeleteAllTBookmarksText(doc);

						// A table is written only if at least one calibration point is flagged for
						// that channel; otherwise the bookmark stays empty.
						if (calData.CalibrationPoints.Count(x => x.RefInput.CalHum) > 0)
						{
							if (!string.IsNullOrEmpty(conf.CtHumAtName))
							{ InsertText(doc, TBookmarks.xCtHumAt, conf.CtHumAtName, false, true); }

							TCalTabRows calRows = GenerateCalRows(calData, conf, false);
							InsertTable(doc, TBookmarks.xCtHum, calRows, false, conf.CtHumStyle);
						}

						if (calData.CalibrationPoints.Count(x => x.RefInput.CalTemp) > 0)
						{
							if (!string.IsNullOrEmpty(conf.CtTempAtName))
							{ InsertText(doc, TBookmarks.xCtTempAt, conf.CtTempAtName, false, true); }

							TCalTabRows calRows = GenerateCalRows(calData, conf, true); ;
							InsertTable(doc, TBookmarks.xCtTemp, calRows, false, conf.CtTempStyle);
						}

						TransferBookmarks(doc, calData);

                        word.Visible = true;
                        retvalOk = true;
                    }

                }
                finally
				{ 
                    try
                    {
                        if (!retvalOk)
                        { word.Quit(WdSaveOptions.wdDoNotSaveChanges); }
                    }
                    catch { }
                }
			}
		}

		/// <summary>
		/// TemplateFile is read before the task starts, so changing the property later does not
		/// affect a running transfer. The task yields null on success or the thrown exception.
		/// </summary>
		public Task<Exception> TransferAsync(TCalDataSens calData)
		{
			var templateFile = TemplateFile;
			return Task.Run(
				delegate()
				{ 
					Exception ret = null;
					try
					{ Transfer(calData, templateFile); }
					catch (Exception e)
					{
						ret = e;
					}
					return ret;
				}
			);
		}

		private static string _GetCoreExceptionString(Exception e)
		{
			Exception rawException = GetCoreException(e);
			return string.Format(TextResources.TbFsComException, rawException.Source, rawException.Message);
		}

		/// <summary>
		/// Maps an error object to display text; anything that is neither this file's exception nor
		/// a COMException returns prop unchanged. For a configuration error, the offending command
		/// text is cut to 30 characters with "..." appended.
		/// </summary>
		public static string TransferErrGenerator(TVmMain.ErrKind kind, Object err, string prop, ref bool suppressPop)
		{
			string retVal = prop;
			var wordCertException = err as TWordCertConnectionException;
			var comException = err as COMException;

			if (wordCertException != null)
			{
				switch (wordCertException.ErrorKind)
				{
					case TWordCertConnectionException.TErrorKind.Exception:
						retVal = _GetCoreExceptionString(wordCertException);
						break;
					case TWordCertConnectionException.TErrorKind.BookmarkNotFound:
						retVal = TextResources.TbBookmarkNotFound;
						break;
					case TWordCertConnectionException.TErrorKind.ConfigCommandError:
						StringBuilder sbConfigCommandError = new StringBuilder();
						sbConfigCommandError.AppendLine(TextResources.TbCommandWrong);
						if (wordCertException.CmdErr != null)
						{
							sbConfigCommandError.AppendLine(string.Format(TextResources.TbFsCmdErr, wordCertException.CmdErr.Error.ToString()));
							sbConfigCommandError.AppendLine(string.Format(TextResources.TbFsCmd, Conv.StringCut(wordCertException.CmdErr.CmdWithSubPars, 30, "...")));
						}
						retVal = sbConfigCommandError.ToString();
						break;
					default:
						break;
				}
			}
			else if (comException != null)
			{ retVal = _GetCoreExceptionString(comException); }
			return retVal;
		}
	}
}
