using System;
using System.Collections.Generic;

namespace CADLibKernel
{
	/// <summary>Column Folders.ResultSetType: root objects only, roots with their subobjects, or all objects.</summary>
	public enum EResultSetType { rsMain, rsMainWithSubs, rsAll }

	/// <summary>Column Folders.FolderFlags.</summary>
	[Flags]
	public enum eFolderFlags { None = 0 }

	public enum FolderType { ftFolder, ftDirectory, ftFileFolder, ftFileDirectory, ftClassifier, ftFileClassifier, ftHierListClassifier, ftSearchFolder, ftUsers, ftUser, ftMRU, ftFavorites }

	/// <summary>Start asks for the first page, which has no boundary, the same as Unset.</summary>
	public enum EPageDir { Unset, Start = Unset, Next, Prev }

	public enum EGetObjectsQueryOrder { True, False, Manual }

	public enum EObjectsQuerySort { Allow, Disallow }

	public enum EFileReplaceAction { Replace, ReplaceAll, Leave, LeaveAll, Cancel }

	public enum EFileReplaceContext { UniqueName, UniqueCategory }

	public enum EObjectOperationResult { opSuccess = 0, opFail, opNeedsData, opExists }

	/// <summary>Order of the elements CLibUpgradeInfoFile reads.</summary>
	public enum EUpgradeInfo { Version, Revision, SessionAPIRevision, MinimumVersion, MinimumRevision }

	public enum EConnectionType { native }

	public enum eAddFileMode { Embedded }

	/// <summary>Index into CADLibraryBase.UserPermissions: right 1 is index 0.</summary>
	public enum FPermissionCodes { Administrate }

	public static class CLIB_FILTER_SYSTYPES
	{
		public const int SYSTP_OBJ_HIERLIST = 0;
	}

	public enum HierarchyLevelType { UnknownLevel }

	/// <summary>Parameter data types (ParamTypes.idType).</summary>
	public enum CLTypeConstants { String = 1, Integer = 2, Real = 3 }

	/// <summary>Whether a parameter belongs to an object linked to the main one.</summary>
	public struct IsLinkedObjectParam
	{
		public enum eValue { True, False, Auto }
		readonly bool value;
		public IsLinkedObjectParam(bool value) { this.value = value; }
		public static readonly IsLinkedObjectParam True = new IsLinkedObjectParam(true), False = new IsLinkedObjectParam(false);
		public static implicit operator bool(IsLinkedObjectParam p) => p.value;
		public static explicit operator eValue(IsLinkedObjectParam p) => p.value ? eValue.True : eValue.False;
	}

	public struct IncludeSubobjects
	{
		public readonly bool Value;
		public IncludeSubobjects(bool value) { Value = value; }
		public static readonly IncludeSubobjects True = new IncludeSubobjects(true), False = new IncludeSubobjects(false);
	}

	public delegate EFileReplaceAction GetFileReplaceAction(CLibObjectInfo obj, string strExistingName, string strFileTitle, string strFileCategory, EFileReplaceContext context);

	public delegate void ProgressAction(CLibObjectInfo obj, int nPercent, object data);

	/// <summary>Marks a source objects are downloaded from.</summary>
	public interface ICadDataSource { }

	public interface ICADLibItem
	{
		string Name { get; }
		string SystemName { get; }
		string QName { get; }
		int DbId { get; }
		IEnumerable<ICADLibItem> Subitems { get; }
		IEnumerable<ICADLibItem> Objects { get; }
	}

	[Serializable]
	public class ObjectDragInfo
	{
		public IEnumerable<CLibObjectInfo> Objects;
	}
}
