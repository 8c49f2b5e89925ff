/*
 * Fact carrying a work and its new completion percentage.
 */
using System;

namespace CADLibWorkMgmt.Facts
{
	public class PercentCompleteChanged
	{
		public Work Work;
		public Double NewValue;
	}
}
