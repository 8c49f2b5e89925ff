/*
 * Pairs one progress item with its value, whose type depends on Key.
 */
namespace SyleVik
{
	public struct ProgressInfo
	{
		public SylaLia.EDataExchangeProgress Key;
		public object Value;
	}
}
