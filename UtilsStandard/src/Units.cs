/*
 * Converts between units, and between dates and text. Time parses numeric date and time fields in
 * a chosen order and formats DateTime values, using dash placeholders for null. Temperature
 * converts Fahrenheit and Celsius values and differences. Conversion maps MUnits to unit groups
 * and to and from each group's base value.
 */
using System;

namespace UtilsStandard
{
	public static class Units
    {
		public static class Time
		{
			public enum dateFormat
			{
				DDMMYYYY,
				MMDDYYYY,
				YYYYMMDD,
				/// <summary>yyyy-MM-dd, sortable and usable in file names</summary>
				FileName,
			}

			/// <summary>
			/// Accepts two or three numeric fields as hour, minute and optional second on the date
			/// 0001-01-01. Fields 14 and 30 give 14:30:00. An hour of 25, or a field too large for
			/// int, throws inside the try, so the result is false.
			/// </summary>
			public static bool TimeFromString(string val, out DateTime datim)
			{
				string[] tk;
				bool bRes = false;
				datim = new DateTime();

				tk = Conv.StringSplitNotNumeric(val);

				int l = tk.Length;
				if ((l == 2) || (l == 3))
				{
					bRes = true;

					try
					{
						datim = new DateTime(1, 1, 1,
							Convert.ToInt32(tk[0]),
							Convert.ToInt32(tk[1]),
							l == 3? Convert.ToInt32(tk[2]) : 0);
					}
					catch
					{
						bRes = false;
					}
				}

				return bRes;
			}

			public static  bool DateFromString(string val, dateFormat format, out DateTime datim)
			{
				string[] tk;
				bool bRes = false;
				datim = new DateTime();

				tk = Conv.StringSplitNotNumeric(val);
				if (tk.Length == 3)
				{
					try
					{
						bRes = true;
						// DateTime has no year 0, so a two-digit year 00 is made 2000 here.
						int yearIdx = format == dateFormat.YYYYMMDD ? 0 : 2;
						if (Convert.ToInt32(tk[yearIdx]) == 0) tk[yearIdx] = "2000";
						switch (format)
						{
						case dateFormat.DDMMYYYY: 
							datim = new DateTime(Convert.ToInt32(tk[2]), Convert.ToInt32(tk[1]), Convert.ToInt32(tk[0]));
							break;
						case dateFormat.MMDDYYYY:
							datim = new DateTime(Convert.ToInt32(tk[2]), Convert.ToInt32(tk[0]), Convert.ToInt32(tk[1]));
							break;
						case dateFormat.YYYYMMDD:
							datim = new DateTime(Convert.ToInt32(tk[0]), Convert.ToInt32(tk[1]), Convert.ToInt32(tk[2]));
							break;
						// FileName is not a parse format: it reaches this default and returns
						// false.
						default: bRes = false; break;
						}

						// Two-digit years map into 2000–2099: 31.12.99 as DDMMYYYY builds
						// DateTime(99,12,31), which then becomes 2099-12-31.
						if (datim.Year < 100)
						{
							datim = new DateTime(datim.Year + 2000, datim.Month, datim.Day);
						}
					}
					catch
					{
						bRes = false;
					}
				}

				return bRes;
			}

			public static string DateTimeToDateString(DateTime? datim, dateFormat format)
			{
                string tk;

				if (datim != null)
				{
					// dd, MM and yyyy are zero-padded, so each result is ten characters long, the
					// same length as the null placeholders below.
					switch (format)
					{
					case dateFormat.DDMMYYYY: tk = String.Format("{0:dd}.{0:MM}.{0:yyyy}", datim); break;
					case dateFormat.MMDDYYYY: tk = String.Format("{0:MM}.{0:dd}.{0:yyyy}", datim); break;
					case dateFormat.YYYYMMDD: tk = String.Format("{0:yyyy}.{0:MM}.{0:dd}", datim); break;
					case dateFormat.FileName: tk = String.Format("{0:yyyy}-{0:MM}-{0:dd}", datim); break;
							default: throw new ArgumentException("Fromat unknown", "format");
					}
				}
				else
				{
					switch (format)
					{
					case dateFormat.DDMMYYYY: tk = "--.--.----"; break;
					case dateFormat.MMDDYYYY: tk = "--.--.----"; break;
					case dateFormat.YYYYMMDD: tk = "----.--.--"; break;
					case dateFormat.FileName: tk = "----------"; break;
					default: throw new ArgumentException("Fromat unknown", "format");
					}
				}

				return tk;
			}

			public static string DateTimeToDateTimeString(DateTime? datim, dateFormat format)
			{
				return DateTimeToDateTimeString(datim, format, " ");
			}

			public static string DateTimeToDateTimeString(DateTime? datim, dateFormat format, string sep)
			{
                string tk;

				// The date text is built even when sep is empty, but it is then dropped and only
				// the time is returned.
				string s = DateTimeToDateString(datim, format);
				if (datim != null)
				{
					// Example: with DDMMYYYY, sep " " gives "31.12.2024 23:05:00" and sep "" gives
					// "23:05:00".
					tk = String.Format("{0}{2}{1:HH}:{1:mm}:{1:ss}",
						sep == ""? "" : s, datim, sep);
				}
				else
				{
					tk = String.Format("{0}{1}--:--:--",
						sep == ""? "" : s, sep);
				}

				return tk;
			}



			public static double MinToSec(double min)
			{
				return min * 60;
			}

			public static double SecToMin(double sec)
			{
				return sec / 60;
			}

			public static DateTime NowUnspec()
			{
				return GetAsUnspec(DateTime.Now);
			}

			public static DateTime GetAsUnspec(DateTime dateTime)
			{
				// The tick count is kept, so the clock reading is unchanged; only the Kind becomes
				// Unspecified.
				return new DateTime(dateTime.Ticks, DateTimeKind.Unspecified);
			}
		}
		
		public static class Temperature
        {
            public const double Faktor = 1.8;
			public const double Offset = 32.0;

			/// <summary>
			/// Example: 212 °F gives (212 − 32) / 1.8 = 100 °C.
			/// </summary>
			public static double FahrToCels(double fahr)
			{
				return (fahr - Offset) / Faktor;
			}

			public static double CelsToFahr(double cels)
			{
				return cels * Faktor + Offset;
			}

			/// <summary>
			/// Differences scale by 1.8 only, with no 32 offset: a 10 °C step is an 18 °F step.
			/// </summary>
			public static double CelsDiffToFahrDiff(double celsDiff)
			{
				return celsDiff * Faktor;
			}

			public static double FahrDiffToCelsDiff(double fahrDiff)
			{
				return fahrDiff / Faktor;
			}
        }

		/// <summary>
		/// Values are kept in the base unit of their group (°C, %rF, mV) and shown in the chosen unit.
		/// </summary>
		public static class Conversion
		{
			public const double KelvinOffset = 273.15;

			public static MUnitGroups GetUnitGroup(MUnits unit)
			{
				switch (unit)
				{
				case MUnits.C:
				case MUnits.F:
				case MUnits.K: return MUnitGroups.Temperature;
				case MUnits.Percent: return MUnitGroups.Humidity;
				// Every unit other than C, F, K and Percent is treated as a voltage.
				default: return MUnitGroups.Voltage;
				}
			}

			public static double ValueToBase(MUnits unit, double value)
			{
				switch (unit)
				{
				case MUnits.F: return Temperature.FahrToCels(value);
				// Kelvin to Celsius: 300 K gives 26.85 °C.
				case MUnits.K: return value - KelvinOffset;
				// All other units pass through unchanged, as if already in their base unit.
				default: return value;
				}
			}

			public static double BaseToValue(MUnits unit, double value)
			{
				switch (unit)
				{
				case MUnits.F: return Temperature.CelsToFahr(value);
				case MUnits.K: return value + KelvinOffset;
				default: return value;
				}
			}
		}
    }
}
