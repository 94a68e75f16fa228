/*
 * Stores a read-only maximum and minimum, passed in that order, and clamps values between them
 * through Ranges.Limit.
 */
using System;

namespace UtilsStandard
{
	public class RangeLim<T> 
		where T: IComparable
	{
		public RangeLim(T maxVal, T minVal)
		{
			this.MaxVal = maxVal;
			this.MinVal = minVal;
		}

		public T MaxVal
		{
			get;
			private set;
		}

		public T MinVal
		{
            get;
            private set;
		}

		public T LimitedVal(T val)
		{
			return Ranges.Limit(val, MinVal, MaxVal);
		}
	}
}
