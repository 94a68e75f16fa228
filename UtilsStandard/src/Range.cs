/*
 * Holds a plain pair of minimum and maximum values; nothing checks their order.
 */
using System;

namespace UtilsStandard
{
	public class Range<T>
	{
		public Range(T MinVal, T MaxVal)
			:this()
		{
			this.MinVal = MinVal;
			this.MaxVal = MaxVal;
		}

		public Range()
		{
		}

		public T MaxVal 
		{get;set;}

		public T MinVal
		{get;set;}
	}
}
