using System;

namespace UtilsStandard
{
	public static class Ranges
	{
		/// <summary>
		/// val begrenzt auf min..max.
		/// </summary>
		public static T Limit<T>(T val, T min, T max)
			where T : IComparable
		{
			if (val.CompareTo(min) < 0)
				return min;
			if (val.CompareTo(max) > 0)
				return max;
			return val;
		}
	}
}
