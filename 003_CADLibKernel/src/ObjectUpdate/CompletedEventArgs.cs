/*
 * Completion arguments and handler delegates for asynchronous operations, one pair per operation
 * in the event-based async pattern. Each args class passes its results array, error, cancellation
 * flag and user state to the generic base, which exposes the first element of the array as a typed
 * Result. Reading Result first rethrows the stored error or reports cancellation through
 * AsyncCompletedEventArgs, so a handler should check Error and Cancelled before reading it. The
 * constructors are internal, so only code in this assembly builds these arguments.
 */
using System;
using System.ComponentModel;
using ModelStudio.Graphics3D;

namespace CADLibKernel.ObjectUpdate
{
	public class CompletedEventArgs<T> : AsyncCompletedEventArgs
	{
		/// <summary>
		/// Raw results as received; only index 0 is ever read, so any further elements are kept but
		/// not exposed.
		/// </summary>
		private readonly object[] results;
		/// <summary>
		/// Error, cancellation flag and state go to AsyncCompletedEventArgs unchanged; results is
		/// stored as given, and a null array is accepted here but makes Result throw later.
		/// </summary>
		internal CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
		/// <summary>
		/// RaiseExceptionIfNecessary throws a TargetInvocationException wrapping Error when one is
		/// stored, else an InvalidOperationException when Cancelled is set; otherwise results[0] is
		/// cast to T, so an empty array throws IndexOutOfRangeException, a value of the wrong type
		/// throws InvalidCastException, and a null element throws NullReferenceException when T is
		/// a value type such as bool, long, double or int.
		/// </summary>
		public T Result { get { RaiseExceptionIfNecessary(); return (T)results[0]; } }
	}

	/// <summary>
	/// Result is typed as object, so a handler must cast it itself to whatever the hierarchy data
	/// arrives as.
	/// </summary>
	public delegate void LoadChildIdsHierarchyCompletedEventHandler(object sender, LoadChildIdsHierarchyCompletedEventArgs e);
	public class LoadChildIdsHierarchyCompletedEventArgs : CompletedEventArgs<object> { internal LoadChildIdsHierarchyCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	/// <summary>
	/// Completes with an array of strings; a null array element makes Result null rather than
	/// throwing, since string[] is a reference type.
	/// </summary>
	public delegate void LoadRecursiveChildGuidsCompletedEventHandler(object sender, LoadRecursiveChildGuidsCompletedEventArgs e);
	public class LoadRecursiveChildGuidsCompletedEventArgs : CompletedEventArgs<string[]> { internal LoadRecursiveChildGuidsCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	/// <summary>
	/// Completes with a long id, so a missing or null result throws on reading Result instead of
	/// yielding zero.
	/// </summary>
	public delegate void GetObjectIdInHierarchyCompletedEventHandler(object sender, GetObjectIdInHierarchyCompletedEventArgs e);
	public class GetObjectIdInHierarchyCompletedEventArgs : CompletedEventArgs<long> { internal GetObjectIdInHierarchyCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	/// <summary>
	/// Completes with a bool flag; as with every value-type result, a null first element throws on
	/// reading Result.
	/// </summary>
	public delegate void UploadObjectFileCompletedEventHandler(object sender, UploadObjectFileCompletedEventArgs e);
	public class UploadObjectFileCompletedEventArgs : CompletedEventArgs<bool> { internal UploadObjectFileCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	/// <summary>
	/// No typed args class: the operation returns nothing, so the handler gets only Error,
	/// Cancelled and UserState from plain AsyncCompletedEventArgs.
	/// </summary>
	public delegate void UpdateDbTableFromKeyValueMapJSONCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
	/// <summary>
	/// Completes with a bool.
	/// </summary>
	public delegate void GetModelHasLowDetailMeshCompletedEventHandler(object sender, GetModelHasLowDetailMeshCompletedEventArgs e);
	public class GetModelHasLowDetailMeshCompletedEventArgs : CompletedEventArgs<bool> { internal GetModelHasLowDetailMeshCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	/// <summary>
	/// Completes with a double.
	/// </summary>
	public delegate void GetModelExtentsCompletedEventHandler(object sender, GetModelExtentsCompletedEventArgs e);
	public class GetModelExtentsCompletedEventArgs : CompletedEventArgs<double> { internal GetModelExtentsCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	/// <summary>
	/// Completes with an int.
	/// </summary>
	public delegate void Count3DShapesSizeCompletedEventHandler(object sender, Count3DShapesSizeCompletedEventArgs e);
	public class Count3DShapesSizeCompletedEventArgs : CompletedEventArgs<int> { internal Count3DShapesSizeCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	/// <summary>
	/// The two operations here complete with arrays of ShapeInfoEx and MeshInfoEx respectively.
	/// </summary>
	public delegate void SelectShapesExCompletedEventHandler(object sender, SelectShapesExCompletedEventArgs e);
	public class SelectShapesExCompletedEventArgs : CompletedEventArgs<ShapeInfoEx[]> { internal SelectShapesExCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	public delegate void SelectMeshesExCompletedEventHandler(object sender, SelectMeshesExCompletedEventArgs e);
	public class SelectMeshesExCompletedEventArgs : CompletedEventArgs<MeshInfoEx[]> { internal SelectMeshesExCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	/// <summary>
	/// The seven operations from here down all complete with CSShapeInfo arrays; each element
	/// carries graphics, object and mesh ids, a position with three axes, extents and optional
	/// colours, and GetCoordSystem builds its placement matrix from them.
	/// </summary>
	public delegate void GetObject3DShapesInfoCompletedEventHandler(object sender, GetObject3DShapesInfoCompletedEventArgs e);
	public class GetObject3DShapesInfoCompletedEventArgs : CompletedEventArgs<CSShapeInfo[]> { internal GetObject3DShapesInfoCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	public delegate void GetSingleObject3DShapesInfoCompletedEventHandler(object sender, GetSingleObject3DShapesInfoCompletedEventArgs e);
	public class GetSingleObject3DShapesInfoCompletedEventArgs : CompletedEventArgs<CSShapeInfo[]> { internal GetSingleObject3DShapesInfoCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	public delegate void GetGraphicsByIdsCompletedEventHandler(object sender, GetGraphicsByIdsCompletedEventArgs e);
	public class GetGraphicsByIdsCompletedEventArgs : CompletedEventArgs<CSShapeInfo[]> { internal GetGraphicsByIdsCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	public delegate void GetObject3DShapesInfoByIdsCompletedEventHandler(object sender, GetObject3DShapesInfoByIdsCompletedEventArgs e);
	public class GetObject3DShapesInfoByIdsCompletedEventArgs : CompletedEventArgs<CSShapeInfo[]> { internal GetObject3DShapesInfoByIdsCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	public delegate void GetGraphicsByObjectsIdsCompletedEventHandler(object sender, GetGraphicsByObjectsIdsCompletedEventArgs e);
	public class GetGraphicsByObjectsIdsCompletedEventArgs : CompletedEventArgs<CSShapeInfo[]> { internal GetGraphicsByObjectsIdsCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	public delegate void GetObject3DShapesInfoByParentIdCompletedEventHandler(object sender, GetObject3DShapesInfoByParentIdCompletedEventArgs e);
	public class GetObject3DShapesInfoByParentIdCompletedEventArgs : CompletedEventArgs<CSShapeInfo[]> { internal GetObject3DShapesInfoByParentIdCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	public delegate void GetObject3DShapesInfoByPageCompletedEventHandler(object sender, GetObject3DShapesInfoByPageCompletedEventArgs e);
	public class GetObject3DShapesInfoByPageCompletedEventArgs : CompletedEventArgs<CSShapeInfo[]> { internal GetObject3DShapesInfoByPageCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }

	/// <summary>
	/// The six operations from here down all complete with string arrays, read through Result like
	/// any reference-type result.
	/// </summary>
	public delegate void QueryObjectsCompletedEventHandler(object sender, QueryObjectsCompletedEventArgs e);
	public class QueryObjectsCompletedEventArgs : CompletedEventArgs<string[]> { internal QueryObjectsCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	public delegate void FindObjectsCompletedEventHandler(object sender, FindObjectsCompletedEventArgs e);
	public class FindObjectsCompletedEventArgs : CompletedEventArgs<string[]> { internal FindObjectsCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	public delegate void GetFoldersCompletedEventHandler(object sender, GetFoldersCompletedEventArgs e);
	public class GetFoldersCompletedEventArgs : CompletedEventArgs<string[]> { internal GetFoldersCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	public delegate void GetObjectsCompletedEventHandler(object sender, GetObjectsCompletedEventArgs e);
	public class GetObjectsCompletedEventArgs : CompletedEventArgs<string[]> { internal GetObjectsCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	public delegate void GetFileFoldersCompletedEventHandler(object sender, GetFileFoldersCompletedEventArgs e);
	public class GetFileFoldersCompletedEventArgs : CompletedEventArgs<string[]> { internal GetFileFoldersCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	public delegate void GetFolderFilesCompletedEventHandler(object sender, GetFolderFilesCompletedEventArgs e);
	public class GetFolderFilesCompletedEventArgs : CompletedEventArgs<string[]> { internal GetFolderFilesCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	/// <summary>
	/// Completes with one ObjectData: its uid, data bytes and attached DataFile array.
	/// </summary>
	public delegate void GetObject2CompletedEventHandler(object sender, GetObject2CompletedEventArgs e);
	public class GetObject2CompletedEventArgs : CompletedEventArgs<ObjectData> { internal GetObject2CompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	/// <summary>
	/// Completes with a DataFile array, each entry holding a name, category, UID and content bytes.
	/// </summary>
	public delegate void GetFileData2CompletedEventHandler(object sender, GetFileData2CompletedEventArgs e);
	public class GetFileData2CompletedEventArgs : CompletedEventArgs<DataFile[]> { internal GetFileData2CompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	/// <summary>
	/// Completes with a LibOperationResult, whose result field reports success, failure, missing
	/// data or an existing object.
	/// </summary>
	public delegate void UploadObjectExCompletedEventHandler(object sender, UploadObjectExCompletedEventArgs e);
	public class UploadObjectExCompletedEventArgs : CompletedEventArgs<LibOperationResult> { internal UploadObjectExCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	/// <summary>
	/// Completes with a bool.
	/// </summary>
	public delegate void UploadParamDefsCompletedEventHandler(object sender, UploadParamDefsCompletedEventArgs e);
	public class UploadParamDefsCompletedEventArgs : CompletedEventArgs<bool> { internal UploadParamDefsCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	/// <summary>
	/// The three upload operations from here down all complete with a LibOperationResult.
	/// </summary>
	public delegate void UploadIconsCompletedEventHandler(object sender, UploadIconsCompletedEventArgs e);
	public class UploadIconsCompletedEventArgs : CompletedEventArgs<LibOperationResult> { internal UploadIconsCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	public delegate void UploadFileCategoriesCompletedEventHandler(object sender, UploadFileCategoriesCompletedEventArgs e);
	public class UploadFileCategoriesCompletedEventArgs : CompletedEventArgs<LibOperationResult> { internal UploadFileCategoriesCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
	public delegate void UploadObjectCategoriesCompletedEventHandler(object sender, UploadObjectCategoriesCompletedEventArgs e);
	public class UploadObjectCategoriesCompletedEventArgs : CompletedEventArgs<LibOperationResult> { internal UploadObjectCategoriesCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
}
