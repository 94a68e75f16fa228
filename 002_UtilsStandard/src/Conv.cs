using System;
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

		public static string IntToHexString(int value, int digits, string prefix)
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
