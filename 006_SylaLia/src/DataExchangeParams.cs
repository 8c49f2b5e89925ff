using FLib;
using LightweightDataAccess;
using NExtensions;

namespace SylaLia
{
	/// <summary> A callback to compare a row of data to pass to decide if it meets specified conditions. </summary>
	/// <param name="crd"> The data row. </param>
	/// <returns> A Data_row_action enum. </returns>
	public delegate ConflictResolutionAction DCanPassRow(ConflictResolutionData crd);
}
