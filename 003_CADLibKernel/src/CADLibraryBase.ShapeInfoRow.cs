using System;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using Microsoft.CSharp.RuntimeBinder;
using ModelStudio.Graphics3D;
using NData;
using NLog;
namespace CADLibKernel
{
	public partial class CADLibraryBase : IObjectTreeQuery
	{
		/// <summary>
		/// Maps one database row to a shape description. Row columns are read dynamically, so a
		/// missing column or a type mismatch fails only at run time. idGraphics has no null check
		/// and must be present; null idMesh or idObject becomes 0, and a null ModifiedDate becomes
		/// DateTime.MinValue.
		/// </summary>
		private CSShapeInfo shapeInfoFromDbRow(dynamic row)
		{
			// CachedFileId is derived from idGraphics with 0 as the second argument, not from
			// idMesh. The cast binds that call when compiled: bound at run time it would load
			// every member of the class, and Mono lacks the AccountManagement types of some.
			return new CSShapeInfo
			{
				nGraphicsId = (int)row.idGraphics,
				nMeshId = ((row.idMesh == null) ? 0 : ((int)row.idMesh)),
				nObjectId = ((row.idObject == null) ? 0 : ((int)row.idObject)),
				extents = new CSExtents(new CSVectorD3(row.ExtMin_X, row.ExtMin_Y, row.ExtMin_Z), new CSVectorD3(row.ExtMax_X, row.ExtMax_Y, row.ExtMax_Z)),
				xAxis = new CSVectorD3(row.XAxis_X, row.XAxis_Y, row.XAxis_Z),
				yAxis = new CSVectorD3(row.YAxis_X, row.YAxis_Y, row.YAxis_Z),
				zAxis = new CSVectorD3(row.ZAxis_X, row.ZAxis_Y, row.ZAxis_Z),
				ptPosition = new CSVectorD3(row.Position_X, row.Position_Y, row.Position_Z),
				Color = ((row.Color != null) ? row.Color : null),
				ColorBlock = ((row.ColorBlock != null) ? row.ColorBlock : null),
				ColorLayer = ((row.ColorLayer != null) ? row.ColorLayer : null),
				modifiedDate = ((row.ModifiedDate != null) ? row.ModifiedDate : DateTime.MinValue),
				CachedFileId = makeMeshFileId((int)row.idGraphics, 0)
			};
		}
	}
}
