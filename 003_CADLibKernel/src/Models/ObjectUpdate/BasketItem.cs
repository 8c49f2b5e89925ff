namespace CADLibKernel.Models.ObjectUpdate
{
	/// <summary>An object of a catalog chosen for download.</summary>
	public class BasketItem
	{
		public LibObject Object;
	}
}
