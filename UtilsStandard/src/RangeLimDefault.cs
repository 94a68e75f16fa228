/*
 * Adds a read-only default value to the clamped range; the default is not checked against the
 * limits.
 */
using System;

namespace UtilsStandard
{
	public class RangeLimDefault<T> : RangeLim<T>
		where T : IComparable
	{
		public RangeLimDefault(T defaultVal, 
							   T maxVal, T minVal)
			: base(maxVal, minVal)
		{
			this.DefaultVal = defaultVal;
		}

		public T DefaultVal
		{
			get;
            private set;
		}
	}
}
