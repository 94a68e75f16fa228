using System;
using System.Diagnostics;

namespace UtilsStandard
{
	/// <summary>
	/// Managed form of the Windows CE coredll functions that the timers use.
	/// </summary>
	public static class CoreDll
	{
		public static bool QueryPerformanceFrequency(out long frequency)
		{
			frequency = Stopwatch.Frequency;
			return true;
		}

		public static bool QueryPerformanceCounter(out long count)
		{
			count = Stopwatch.GetTimestamp();
			return true;
		}

		public static class SystemTimeSetter
		{
			public class TimeAdjustedEventArgs : EventArgs
			{
				public TimeAdjustedEventArgs(TimeSpan difference)
				{
					Difference = difference;
				}

				public TimeSpan Difference { get; private set; }
			}

			/// <summary>
			/// Raised when the system clock has been adjusted by Difference.
			/// </summary>
			public static event EventHandler<TimeAdjustedEventArgs> TimeAdjusted;
		}
	}
}
