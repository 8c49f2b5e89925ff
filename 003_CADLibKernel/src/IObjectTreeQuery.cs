/*
 * Finds the id of the next or previous sibling of a tree object.
 */
using LightweightDataAccess;

namespace CADLibKernel
{
	public interface IObjectTreeQuery
	{
		int GetNextSibling(DMakeDbParamCommandInfo makeCommand, int nIdObject, object index);
		int GetPrevSibling(DMakeDbParamCommandInfo makeCommand, int nIdObject, object index);
	}
}
