/*
 * Measures elapsed time in several ways. ObservingStopWatch runs a Stopwatch beside a 10 ms
 * thread-pool timer. If the stopwatch reading outruns the timer's count by more than 30 ms between
 * ticks, it latches breakDetected and from then on reports the tick-counted time. RtcTimer
 * measures UTC wall-clock time from a start instant and can be held at zero by a one-shot timer;
 * RtcTimerTss also moves that start when CoreDll signals a system time adjustment. WaitMin uses
 * TimerHighRes, a performance-counter stopwatch in milliseconds, to pad work to a minimum
 * duration.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace UtilsStandard
{
	public static class Timers
	{
		/// <summary>
		/// Observer tick period in ms; a jump of more than three periods (30 ms) between ticks
		/// counts as a break.
		/// </summary>
		private const int CheckInterval = 10;

		public class ObservingStopWatch
		{
			private readonly object syncObj = new object();

			private volatile bool breakDetected = false;

			private Stopwatch sw;
			private System.Threading.Timer breakObserver;

			/// <summary>
			/// Expected elapsed ms. Each normal tick sets it to the stopwatch reading; after a
			/// break it only grows by 10 per tick.
			/// </summary>
			private long checkVal;

			public ObservingStopWatch()
			{
				sw = new Stopwatch();

				breakObserver = new System.Threading.Timer((p) =>
				{
					lock (syncObj)
					{
						checkVal += CheckInterval;

						var now = sw.ElapsedMilliseconds;

						// Example: checkVal was 100 and this tick raises it to 110, while the
						// stopwatch reads 145. Since 145 − 110 = 35 > 30, the flag latches and
						// checkVal is no longer resynced.
						if (breakDetected == false && (now - checkVal) > CheckInterval * 3)
						{ // Es wurde ein Break erkanngt!

							breakDetected = true;
						}
						else if (breakDetected == false)
						{
							checkVal = now;
						}

					}
				}, null, 0, CheckInterval);

				Restart();
			}

			public long ElapsedMilliseconds
			{
				get
				{
					lock (syncObj)
					{
						if (breakDetected == false)
						{
							return sw.ElapsedMilliseconds;
						}
						else
						{
							return checkVal;
						}
					}
				}
			}

			public bool ElapsedMillisecondsGet(out long ellapsedMs)
			{
				lock (syncObj)
				{
					ellapsedMs = ElapsedMilliseconds;
					return !breakDetected;
				}
			}

			public void Restart()
			{
				// Once breakDetected is set it stays set; Restart does not clear it.
				lock (syncObj)
				{
					sw.Restart();
					checkVal = 0;
				}
			}

			public void SimulateBreakDetected()
			{
				breakDetected = true;
			}

		}

		public class RtcTimerTss : RtcTimer, IDisposable
		{
			private bool disposed = false;

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			protected virtual void Dispose(bool disposing)
			{
				if (!this.disposed)
				{
					if (disposing)
					{
						// The event is unsubscribed only on an explicit Dispose; the finalizer
						// path leaves it alone.
						CoreDll.SystemTimeSetter.TimeAdjusted -= SystemTimeSetter_TimeAdjusted;
					}
					this.disposed = true;
				}
			}
			~RtcTimerTss()
			{
				Dispose(false);
			}
			public RtcTimerTss():
				base()
			{
				CoreDll.SystemTimeSetter.TimeAdjusted += SystemTimeSetter_TimeAdjusted;
			}

			private void SystemTimeSetter_TimeAdjusted(object sender, CoreDll.SystemTimeSetter.TimeAdjustedEventArgs e)
			{
				lock (syncObj)
				{
					this.startTime += e.Difference;
				}
			}
		}

		/// <summary>
		/// Real-Time-Clock-Timer.
		/// Misst mit UTC-Zeit.
		/// </summary>
		public class RtcTimer
		{
			protected DateTime startTime;

			/// <summary>
			/// Non-null while the zero phase runs, and Split returns zero for as long as it is set.
			/// </summary>
			private volatile System.Threading.Timer resetUntilStartTimer;

			private void _StopResetTimer()
			{
				if (resetUntilStartTimer != null)
				{
					lock (syncObj)
					{
						// Checked again inside the lock: another caller may have stopped it meanwhile.
						resetUntilStartTimer?.Change(Timeout.Infinite, Timeout.Infinite);
						try
						{
							resetUntilStartTimer?.Dispose();
						}
						finally
						{
							resetUntilStartTimer = null;
						}
					}
				}
			}
			/// <summary>
			/// Holds Split at zero for timeout ms. If resetAtTimeout is true, expiry calls Start
			/// and counting begins then. If it is false, expiry only ends the zero phase. Example:
			/// started at t=0, ZeroUntilStart(5000, false) at t=1 s gives 0 until t=6 s, then 6 s.
			/// </summary>
			public void ZeroUntilStart(int timeout, bool resetAtTimeout)
			{
				if (resetUntilStartTimer != null)
				{
					// Read once more: the running timeout may have cleared the field meanwhile.
					resetUntilStartTimer?.Dispose();
				}

				resetUntilStartTimer = new System.Threading.Timer((state) =>
				{
					bool bEndResetTimer = (bool)state;
					if (!bEndResetTimer)
					{
						_StopResetTimer();
					}
					else
					{
						Start();
					}
				}, resetAtTimeout, timeout, Timeout.Infinite);
			}

			public void ZeroUntilStartCancel()
			{
				_StopResetTimer();
			}

			public void Start(DateTime actualUtcTime)
			{
				// Starting ends any zero phase first, so Split counts from this start at once.
				_StopResetTimer();

				lock (syncObj)
				{
					startTime = actualUtcTime;
				}
			}

			public void Start()
			{
				// DateTime.UtcNow bremst etwas aber ist sicher.
				Start(DateTime.UtcNow);
			}

			public TimeSpan Split(DateTime actualUtcTime)
			{
				TimeSpan ts;

				if (resetUntilStartTimer != null)
				{
					lock (syncObj)
					{
						ts = new TimeSpan(0);
					}
				}
				else
				{
					ts = actualUtcTime - startTime;
				}

				return ts;
			}
			public TimeSpan Split()
			{
				// DateTime.UtcNow bremst etwas aber ist sicher.
				return Split(DateTime.UtcNow);
			}

			protected readonly object syncObj = new object();

			public RtcTimer()
			{
				Start();
			}
		}
		public class WaitMin
		{
			private TimerHighRes ht;

			public WaitMin()
			{
				ht = new TimerHighRes();
				Start();
			}

			public void Start()
			{
				ht.StpWatchStart();
			}



			/// <summary>
			/// Sleeps for whatever remains of minWaitTime since the last Start and returns true if
			/// it slept. Example: with 50 ms required and 20 ms elapsed, it sleeps 30 ms; with 60
			/// ms elapsed it returns false at once.
			/// </summary>
			public bool Wait(int minWaitTime)
			{
				int diff = minWaitTime - (int)ht.StpWatchSplit();

				bool running = (diff > 0);

				if (diff > 0)
				{
					Thread.Sleep(diff);
				}

				return running;
			}

			public bool IsWaitRequired(int minWaitTime)
			{
				return (minWaitTime - (int)ht.StpWatchSplit()) > 0;
			}

			public long StpWatchSplit()
			{
				return ht.StpWatchSplit();
			}
		}

		public class TimerHighRes
		{
			public const long GUARANTEED_TIMEDIFF = 60L * 60 * 24 * 365;        // 1 year

			public readonly long Frequency;

			public readonly long FrequencyInMs;

			private long fStartTick;

			public TimerHighRes()
			{
				if (!CoreDll.QueryPerformanceFrequency(out Frequency))
				{
					throw new Exception("The high resolution timer is not available on this device.");
				}

				// Whole ticks per ms with the fraction dropped: 3,579,545 Hz gives 3579.
				FrequencyInMs = Frequency / 1000;

				fStartTick = GetPerformanceCount();

				if (GetMaxTimeDiff() < GUARANTEED_TIMEDIFF)
				{
					throw new Exception("Max Time StpWatchSplit() < GUARANTEED_TIMEDIFF!");
				}
			}

			public long GetTimestampMs()
			{
				long tick;
				CoreDll.QueryPerformanceCounter(out tick);

				return (long)Math.Round((double)tick / FrequencyInMs);
			}

			public long GetPerformanceCount()
			{
				long tick;
				CoreDll.QueryPerformanceCounter(out tick);

				return tick;
			}

			/// <summary>
			/// Zahl bis zu der verlässlich der neue Tick-Wert von dem alten subtrahiert werden kann.
			/// </summary>
			public long GetMaxTimeDiff()
			{
				// Example: at 10,000,000 Hz, long.MaxValue / Frequency is 922,337,203,685, which
				// gives 1,844,674,407,369.
				return (long.MaxValue / Frequency) * 2 - 1;
			}

			public void StpWatchStart()
			{
				fStartTick = GetPerformanceCount();
			}

			public long StpWatchSplit()
			{
				// Ticks since StpWatchStart are divided by whole ticks per ms and rounded; 7158
				// ticks at 3579 per ms gives 2 ms.
				return (long)Math.Round((double)(GetPerformanceCount() - fStartTick) / FrequencyInMs);
			}
		}
	}
}
