/*
 * Fact naming a removed period, its owner and the collection it was in.
 */
namespace CADLibWorkMgmt.Facts
{
	public class PeriodDeleted
	{
		public IWorkItem Owner;
		public IPeriodsCollection Periods;
		public Period Period;
	}
}
