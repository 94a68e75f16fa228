using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UtilsStandard
{
	/// <summary>
	/// Conversions between numbers, strings and byte arrays.
	/// </summary>
	public static class Conv
	{
		/// <summary>
		/// Splits at every non-digit character; empty parts are left out ("12:05" gives "12", "05").
		/// </summary>
		public static string[] StringSplitNotNumeric(string val)
		{
			return new string(val.Select(ch => IsNumeric(ch) ? ch : ' ').ToArray())
				.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public static bool IsNumeric(char ch)
		{
			return ch >= '0' && ch <= '9';
		}

		/// <summary>
		/// Begrenzt value auf min..max; true, wenn begrenzt werden musste.
		/// </summary>
		public static bool Begrenzen(ref int value, int max, int min)
		{
			int lim = Ranges.Limit(value, min, max);
			bool limited = lim != value;
			value = lim;
			return limited;
		}

		/// <summary>
		/// Gerundet und auf Int16.MinValue..Int16.MaxValue begrenzt.
		/// </summary>
		public static short DoubleToInt16(double value)
		{
			return (short)Ranges.Limit(Math.Round(value), Int16.MinValue, Int16.MaxValue);
		}

		public static UInt16 IntToUint16(int value)
		{
			return Convert.ToUInt16(value);
		}

		public static byte IntToByte(int value)
		{
			return Convert.ToByte(value);
		}

		public static string IntToHexString(int value, int digits, string prefix = "0x")
		{
			return prefix + value.ToString("X" + digits);
		}

		/// <summary>
		/// ASCII text of at most maxLen bytes, ending at the first 0 byte.
		/// </summary>
		public static string StringASCIIFromByteArr(byte[] b, int maxLen)
		{
			int len = Math.Min(maxLen, b.Length);
			int end = Array.IndexOf(b, (byte)0, 0, len);
			return Encoding.ASCII.GetString(b, 0, end < 0 ? len : end);
		}

		/// <summary>
		/// Text of at most maxLen bytes in the given encoding, ending at the first 0 byte.
		/// </summary>
		public static string StringFromByteArr(byte[] b, int maxLen, Encoding encoding)
		{
			int len = Math.Min(maxLen, b.Length);
			int end = Array.IndexOf(b, (byte)0, 0, len);
			return encoding.GetString(b, 0, end < 0 ? len : end);
		}

		/// <summary>
		/// Fest decPlaces Nachkommastellen, in der aktuellen Kultur.
		/// </summary>
		public static string DoubleToString(this double value, int decPlaces)
		{
			return value.ToString("F" + Math.Max(0, decPlaces), CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Gerundet und auf 0..UInt32.MaxValue begrenzt.
		/// </summary>
		public static UInt32 DoubleToUInt32(double value)
		{
			return (UInt32)Ranges.Limit(Math.Round(value), UInt32.MinValue, UInt32.MaxValue);
		}

		/// <summary>
		/// Accepts '.' or ',' as the decimal separator.
		/// </summary>
		public static double StringToDouble(string s)
		{
			return double.Parse(s.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Keeps the digits, the characters in keep and, with keepSign, '+' and '-'.
		/// </summary>
		public static string StringRemoveNotNumeric(string s, bool keepSign, char[] keep)
		{
			return new string((s ?? "").Where(ch => IsNumeric(ch) || (keepSign && (ch == '-' || ch == '+'))
				|| (keep != null && keep.Contains(ch))).ToArray());
		}

		/// <summary>
		/// Longer than maxLen: the first maxLen characters followed by marker.
		/// </summary>
		public static string StringCut(string s, int maxLen, string marker)
		{
			return s == null || s.Length <= maxLen ? s : s.Substring(0, maxLen) + marker;
		}

		/// <summary>
		/// At least digits digits, with leading zeros; the sign comes first ("-0005").
		/// </summary>
		public static string IntToString(int value, int digits)
		{
			return value.ToString("D" + digits, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The dictionary's text for enu, else its name.
		/// </summary>
		public static string EnumToString(Dictionary<Enum, string> dict, Enum enu)
		{
			return enu != null && dict.TryGetValue(enu, out string txt) ? txt : enu?.ToString();
		}

		/// <summary>
		/// Removes the access key marks of a menu text ("_Datei" gives "Datei", "__" gives "_").
		/// </summary>
		public static string StringRemoveMenuCtrl(this string s)
		{
			return s?.Replace("__", "\0").Replace("_", "").Replace("\0", "_");
		}

		/// <summary>
		/// Lines joined by CR LF; each line starts with the Prefix set when it was added.
		/// </summary>
		public class StringListCrLf
		{
			private readonly List<string> lines = new List<string>();

			public string Prefix { get; set; } = "";

			public void Add(string line)
			{
				lines.Add(Prefix + line);
			}

			public override string ToString()
			{
				return string.Join("\r\n", lines);
			}
		}

		/// <summary>
		/// ASCII bytes of s in an array of len bytes, cut or padded with 0.
		/// </summary>
		public static byte[] StringASCIIToByteArr(string s, int len)
		{
			byte[] b = new byte[len];
			byte[] txt = Encoding.ASCII.GetBytes(s ?? "");
			Array.Copy(txt, b, Math.Min(len, txt.Length));
			return b;
		}
	}
}
