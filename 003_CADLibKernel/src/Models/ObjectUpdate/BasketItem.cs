namespace CADLibKernel.Models.ObjectUpdate
{
	// An object of a catalog chosen for download.
	public class BasketItem
	{
		public LibObject Object;
	}
}
