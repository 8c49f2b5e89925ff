/*
 * Client-side SOAP proxy over an XML web service that works with object hierarchies, object files,
 * table updates, model extents and 3D shape and mesh data. Each remote operation has a blocking
 * method that calls Invoke with the operation name and an argument array, then casts the returned
 * array by position. Its two async overloads lazily create one SendOrPostCallback per operation
 * and call InvokeAsync. When the call finishes, a private handler wraps the
 * InvokeCompletedEventArgs in a typed event-args object and raises that operation's Completed
 * event. Every blocking method is marked with the "AuthenticationValue" SOAP header, so that
 * member should be set before any call is made.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using CADLibKernel;
using ModelStudio.Graphics3D;

namespace CADLibKernel.ObjectUpdate
{
	public partial class ObjectUpdateService : System.Web.Services.Protocols.SoapHttpClientProtocol
	{
		/// <summary>
		/// Completion handler for the LoadChildIdsHierarchy operation. The framework passes it an
		/// InvokeCompletedEventArgs as a plain object, so it is cast here. If no handler is
		/// subscribed to the event, the result, any error and the cancel flag are all dropped
		/// without notice.
		/// </summary>
		private void OnLoadChildIdsHierarchyOperationCompleted(object arg)
		{
			if (LoadChildIdsHierarchyCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				// Results, Error, Cancelled and UserState are passed through unchanged. The typed
				// args object is what unpacks Results for subscribers.
				LoadChildIdsHierarchyCompleted(this, new LoadChildIdsHierarchyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// The operation name given to Invoke must match this method's name, because the protocol
		/// reads this method's SoapDocumentMethod attribute to build the wrapped, literal request.
		/// Renaming the method without also renaming the string breaks the call.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/LoadRecursiveChildGuids", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string[] LoadRecursiveChildGuids(long idDbObject)
		{
			// Blocks until the response arrives. A SOAP fault or transport failure surfaces here
			// as an exception rather than as a return value.
			var results = Invoke("LoadRecursiveChildGuids", new object[] { idDbObject });
			// Element 0 of the result array holds the wrapped response's single return value. A
			// missing element casts to a null array.
			return (string[])results[0];
		}

		/// <summary>
		/// Passes a null user state, so the Completed event's UserState cannot tell apart several
		/// calls of this operation that are in flight together.
		/// </summary>
		public void LoadRecursiveChildGuidsAsync(long idDbObject)
		{
			LoadRecursiveChildGuidsAsync(idDbObject, null);
		}

		public void LoadRecursiveChildGuidsAsync(long idDbObject, object userState)
		{
			// The callback delegate is created on first use and then kept in the field, so every
			// later async call of this operation reuses the same delegate.
			if (LoadRecursiveChildGuidsOperationCompleted == null)
			{
				LoadRecursiveChildGuidsOperationCompleted = new System.Threading.SendOrPostCallback(OnLoadRecursiveChildGuidsOperationCompleted);
			}
			// Returns right away. The outcome arrives only through
			// OnLoadRecursiveChildGuidsOperationCompleted and the LoadRecursiveChildGuidsCompleted
			// event, never as a return value.
			InvokeAsync("LoadRecursiveChildGuids", new object[] { idDbObject }, LoadRecursiveChildGuidsOperationCompleted, userState);
		}

		/// <summary>
		/// Converts the framework's untyped completion argument into
		/// LoadRecursiveChildGuidsCompletedEventArgs. Nothing is raised when the event has no
		/// subscribers.
		/// </summary>
		private void OnLoadRecursiveChildGuidsOperationCompleted(object arg)
		{
			if (LoadRecursiveChildGuidsCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				LoadRecursiveChildGuidsCompleted(this, new LoadRecursiveChildGuidsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// Takes a root id and a local element id and returns a single long from the service.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetObjectIdInHierarchy", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public long GetObjectIdInHierarchy(long lIdRoot, long lIdElementLocal)
		{
			// The argument order in the array must match the parameter order declared on this
			// method, because the two are matched by position.
			var results = Invoke("GetObjectIdInHierarchy", new object[] { lIdRoot, lIdElementLocal });
			// Unboxing to long throws if element 0 is null, so a missing value fails here instead
			// of reading as zero.
			return (long)results[0];
		}

		/// <summary>
		/// Convenience overload that forwards with a null user state.
		/// </summary>
		public void GetObjectIdInHierarchyAsync(long lIdRoot, long lIdElementLocal)
		{
			GetObjectIdInHierarchyAsync(lIdRoot, lIdElementLocal, null);
		}

		public void GetObjectIdInHierarchyAsync(long lIdRoot, long lIdElementLocal, object userState)
		{
			// Assigned only while the field is null, so it happens once per proxy instance.
			if (GetObjectIdInHierarchyOperationCompleted == null)
			{
				GetObjectIdInHierarchyOperationCompleted = new System.Threading.SendOrPostCallback(OnGetObjectIdInHierarchyOperationCompleted);
			}
			InvokeAsync("GetObjectIdInHierarchy", new object[] { lIdRoot, lIdElementLocal }, GetObjectIdInHierarchyOperationCompleted, userState);
		}

		/// <summary>
		/// Raises GetObjectIdInHierarchyCompleted only when it has subscribers. The typed args
		/// carry the raw Results array, from which the long is read.
		/// </summary>
		private void OnGetObjectIdInHierarchyOperationCompleted(object arg)
		{
			if (GetObjectIdInHierarchyCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				GetObjectIdInHierarchyCompleted(this, new GetObjectIdInHierarchyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// Uploads a byte array as a named, categorised file for the given object id and returns
		/// the service's bool reply.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/UploadObjectFile", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public bool UploadObjectFile(long idDbObject, string strFileName, string strFileCategory, [XmlElement(DataType="base64Binary")] byte[] arrData)
		{
			// The whole byte array is serialized into the request in memory. The data is not
			// streamed, so request size grows with the file.
			var results = Invoke("UploadObjectFile", new object[] { idDbObject, strFileName, strFileCategory, arrData });
			// Unboxing throws if the reply holds no value for element 0.
			return (bool)results[0];
		}

		public void UploadObjectFileAsync(long idDbObject, string strFileName, string strFileCategory, byte[] arrData)
		{
			UploadObjectFileAsync(idDbObject, strFileName, strFileCategory, arrData, null);
		}

		/// <summary>
		/// Same callback-caching pattern as the other operations. arrData is captured in the
		/// argument array, so later changes to the caller's array before serialization could affect
		/// what is sent.
		/// </summary>
		public void UploadObjectFileAsync(long idDbObject, string strFileName, string strFileCategory, byte[] arrData, object userState)
		{
			if (UploadObjectFileOperationCompleted == null)
			{
				UploadObjectFileOperationCompleted = new System.Threading.SendOrPostCallback(OnUploadObjectFileOperationCompleted);
			}
			InvokeAsync("UploadObjectFile", new object[] { idDbObject, strFileName, strFileCategory, arrData }, UploadObjectFileOperationCompleted, userState);
		}

		/// <summary>
		/// Wraps the completion in UploadObjectFileCompletedEventArgs so subscribers can read the
		/// bool result or the error.
		/// </summary>
		private void OnUploadObjectFileOperationCompleted(object arg)
		{
			if (UploadObjectFileCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				UploadObjectFileCompleted(this, new UploadObjectFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// Sends one JSON string and returns nothing.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/UpdateDbTableFromKeyValueMapJSON", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void UpdateDbTableFromKeyValueMapJSON(string json_keyValueMap)
		{
			// The result array is ignored because this operation has no return value. Failures
			// still surface as exceptions.
			Invoke("UpdateDbTableFromKeyValueMapJSON", new object[] { json_keyValueMap });
		}

		public void UpdateDbTableFromKeyValueMapJSONAsync(string json_keyValueMap)
		{
			UpdateDbTableFromKeyValueMapJSONAsync(json_keyValueMap, null);
		}

		public void UpdateDbTableFromKeyValueMapJSONAsync(string json_keyValueMap, object userState)
		{
			// Creates the cached callback on first use, just as the operations that return values
			// do.
			if (UpdateDbTableFromKeyValueMapJSONOperationCompleted == null)
			{
				UpdateDbTableFromKeyValueMapJSONOperationCompleted = new System.Threading.SendOrPostCallback(OnUpdateDbTableFromKeyValueMapJSONOperationCompleted);
			}
			InvokeAsync("UpdateDbTableFromKeyValueMapJSON", new object[] { json_keyValueMap }, UpdateDbTableFromKeyValueMapJSONOperationCompleted, userState);
		}

		/// <summary>
		/// The completion handler has no Results to expose.
		/// </summary>
		private void OnUpdateDbTableFromKeyValueMapJSONOperationCompleted(object arg)
		{
			if (UpdateDbTableFromKeyValueMapJSONCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				// Uses plain AsyncCompletedEventArgs, so subscribers see only Error, Cancelled and
				// UserState.
				UpdateDbTableFromKeyValueMapJSONCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// Sends one detail-level int and returns a bool.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetModelHasLowDetailMesh", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public bool GetModelHasLowDetailMesh(int nDetailLevel)
		{
			var results = Invoke("GetModelHasLowDetailMesh", new object[] { nDetailLevel });
			// Element 0 holds the bool. A null there makes the unboxing throw.
			return (bool)results[0];
		}

		public void GetModelHasLowDetailMeshAsync(int nDetailLevel)
		{
			GetModelHasLowDetailMeshAsync(nDetailLevel, null);
		}

		public void GetModelHasLowDetailMeshAsync(int nDetailLevel, object userState)
		{
			if (GetModelHasLowDetailMeshOperationCompleted == null)
			{
				GetModelHasLowDetailMeshOperationCompleted = new System.Threading.SendOrPostCallback(OnGetModelHasLowDetailMeshOperationCompleted);
			}
			// Dispatches the call. The bool is later exposed through
			// GetModelHasLowDetailMeshCompletedEventArgs.
			InvokeAsync("GetModelHasLowDetailMesh", new object[] { nDetailLevel }, GetModelHasLowDetailMeshOperationCompleted, userState);
		}

		private void OnGetModelHasLowDetailMeshOperationCompleted(object arg)
		{
			if (GetModelHasLowDetailMeshCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				GetModelHasLowDetailMeshCompleted(this, new GetModelHasLowDetailMeshCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// The return attribute names the return element "ptMinX", so the wrapped response carries
		/// six values: the return value first, then the out parameters in declaration order.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetModelExtents", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement("ptMinX")]
		public double GetModelExtents(string strPath, out double ptMinY, out double ptMinZ, out double ptMaxX, out double ptMaxY, out double ptMaxZ)
		{
			// Only strPath is sent. The out parameters are not part of the request.
			var results = Invoke("GetModelExtents", new object[] { strPath });

			// Result positions follow the out-parameter order. For a returned bounding box from
			// (0,1,2) to (10,11,12), element 0 is 0 (the return value), elements 1–2 are 1 and 2,
			// and elements 3–5 are 10, 11 and 12.
			ptMinY = (double)results[1];
			ptMinZ = (double)results[2];

			// The maximum corner occupies elements 3 to 5.
			ptMaxX = (double)results[3];
			ptMaxY = (double)results[4];
			ptMaxZ = (double)results[5];

			// The minimum X coordinate is the method's return value and not an out parameter, so
			// callers must pick it up from the return.
			return (double)results[0];
		}

		public void GetModelExtentsAsync(string strPath)
		{
			GetModelExtentsAsync(strPath, null);
		}

		/// <summary>
		/// The async form has no out parameters. All six values reach subscribers only through
		/// GetModelExtentsCompletedEventArgs.
		/// </summary>
		public void GetModelExtentsAsync(string strPath, object userState)
		{
			if (GetModelExtentsOperationCompleted == null)
			{
				GetModelExtentsOperationCompleted = new System.Threading.SendOrPostCallback(OnGetModelExtentsOperationCompleted);
			}
			InvokeAsync("GetModelExtents", new object[] { strPath }, GetModelExtentsOperationCompleted, userState);
		}

		/// <summary>
		/// Raises GetModelExtentsCompleted with the full Results array, which keeps the same
		/// six-element order as the blocking call.
		/// </summary>
		private void OnGetModelExtentsOperationCompleted(object arg)
		{
			if (GetModelExtentsCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				GetModelExtentsCompleted(this, new GetModelExtentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// The return element is named "nShapes". The only out value, nDataSize, follows it in the
		/// response.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/Count3DShapesSize", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement("nShapes")]
		public int Count3DShapesSize(string strPath, int nDetailLevel, double ptMinX, double ptMinY, double ptMinZ, double ptMaxX, double ptMaxY, double ptMaxZ, out int nDataSize)
		{
			// Sends the path, the detail level and both box corners in the order min X, Y, Z and
			// then max X, Y, Z.
			var results = Invoke("Count3DShapesSize", new object[] { strPath, nDetailLevel, ptMinX, ptMinY, ptMinZ, ptMaxX, ptMaxY, ptMaxZ });
			// Element 1 fills nDataSize before element 0 is returned. The cast order has no effect
			// on the result.
			nDataSize = (int)results[1];
			return (int)results[0];
		}

		/// <summary>
		/// Forwards the same eight arguments with a null user state.
		/// </summary>
		public void Count3DShapesSizeAsync(string strPath, int nDetailLevel, double ptMinX, double ptMinY, double ptMinZ, double ptMaxX, double ptMaxY, double ptMaxZ)
		{
			Count3DShapesSizeAsync(strPath, nDetailLevel, ptMinX, ptMinY, ptMinZ, ptMaxX, ptMaxY, ptMaxZ, null);
		}

		public void Count3DShapesSizeAsync(string strPath, int nDetailLevel, double ptMinX, double ptMinY, double ptMinZ, double ptMaxX, double ptMaxY, double ptMaxZ, object userState)
		{
			if (Count3DShapesSizeOperationCompleted == null)
			{
				Count3DShapesSizeOperationCompleted = new System.Threading.SendOrPostCallback(OnCount3DShapesSizeOperationCompleted);
			}
			// The argument array must keep the same order as the blocking call, because the
			// service reads the values by position.
			InvokeAsync("Count3DShapesSize", new object[] { strPath, nDetailLevel, ptMinX, ptMinY, ptMinZ, ptMaxX, ptMaxY, ptMaxZ }, Count3DShapesSizeOperationCompleted, userState);
		}

		/// <summary>
		/// Both numbers reach subscribers only through Count3DShapesSizeCompletedEventArgs.
		/// </summary>
		private void OnCount3DShapesSizeOperationCompleted(object arg)
		{
			if (Count3DShapesSizeCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				Count3DShapesSizeCompleted(this, new Count3DShapesSizeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// Takes the same path, detail level and box as Count3DShapesSize, plus three paging ints
		/// that are passed through untouched, and returns ShapeInfoEx records.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/SelectShapesEx", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public ShapeInfoEx[] SelectShapesEx(string strPath, int nDetailLevel, double ptMinX, double ptMinY, double ptMinZ, double ptMaxX, double ptMaxY, double ptMaxZ, int nPageSize, int nPageGraphics, int nPagePosId)
		{
			// Eleven arguments are sent in declaration order. Swapping the paging ints would
			// silently send the wrong values to the service.
			var results = Invoke("SelectShapesEx", new object[] { strPath, nDetailLevel, ptMinX, ptMinY, ptMinZ, ptMaxX, ptMaxY, ptMaxZ, nPageSize, nPageGraphics, nPagePosId });
			// A missing element gives a null array rather than an empty one, so callers should
			// check for null.
			return (ShapeInfoEx[])results[0];
		}

		public void SelectShapesExAsync(string strPath, int nDetailLevel, double ptMinX, double ptMinY, double ptMinZ, double ptMaxX, double ptMaxY, double ptMaxZ, int nPageSize, int nPageGraphics, int nPagePosId)
		{
			SelectShapesExAsync(strPath, nDetailLevel, ptMinX, ptMinY, ptMinZ, ptMaxX, ptMaxY, ptMaxZ, nPageSize, nPageGraphics, nPagePosId, null);
		}

		public void SelectShapesExAsync(string strPath, int nDetailLevel, double ptMinX, double ptMinY, double ptMinZ, double ptMaxX, double ptMaxY, double ptMaxZ, int nPageSize, int nPageGraphics, int nPagePosId, object userState)
		{
			if (SelectShapesExOperationCompleted == null)
			{
				SelectShapesExOperationCompleted = new System.Threading.SendOrPostCallback(OnSelectShapesExOperationCompleted);
			}
			// Dispatches with the cached callback. The paging ints are fixed when the call starts.
			InvokeAsync("SelectShapesEx", new object[] { strPath, nDetailLevel, ptMinX, ptMinY, ptMinZ, ptMaxX, ptMaxY, ptMaxZ, nPageSize, nPageGraphics, nPagePosId }, SelectShapesExOperationCompleted, userState);
		}

		private void OnSelectShapesExOperationCompleted(object arg)
		{
			if (SelectShapesExCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				SelectShapesExCompleted(this, new SelectShapesExCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// Fetches MeshInfoEx records for a list of mesh ids at one detail level.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/SelectMeshesEx", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public MeshInfoEx[] SelectMeshesEx(int DetailLevel, int[] MeshIds)
		{
			// The id array is serialized as one parameter. A null array is passed through as it
			// is.
			var results = Invoke("SelectMeshesEx", new object[] { DetailLevel, MeshIds });
			return (MeshInfoEx[])results[0];
		}

		public void SelectMeshesExAsync(int DetailLevel, int[] MeshIds)
		{
			SelectMeshesExAsync(DetailLevel, MeshIds, null);
		}

		public void SelectMeshesExAsync(int DetailLevel, int[] MeshIds, object userState)
		{
			if (SelectMeshesExOperationCompleted == null)
			{
				SelectMeshesExOperationCompleted = new System.Threading.SendOrPostCallback(OnSelectMeshesExOperationCompleted);
			}
			// Starts the async mesh request. Results arrive through SelectMeshesExCompleted.
			InvokeAsync("SelectMeshesEx", new object[] { DetailLevel, MeshIds }, SelectMeshesExOperationCompleted, userState);
		}

		private void OnSelectMeshesExOperationCompleted(object arg)
		{
			if (SelectMeshesExCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				SelectMeshesExCompleted(this, new SelectMeshesExCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// Returns CSShapeInfo records for a path and bounding box at a detail level. Unlike
		/// Count3DShapesSize and SelectShapesEx, there is no paging or size output here.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetObject3DShapesInfo", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public CSShapeInfo[] GetObject3DShapesInfo(string strPath, int nDetailLevel, double ptMinX, double ptMinY, double ptMinZ, double ptMaxX, double ptMaxY, double ptMaxZ)
		{
			// Argument order matches the other box queries: path, detail level, then min X, Y, Z
			// and max X, Y, Z.
			var results = Invoke("GetObject3DShapesInfo", new object[] { strPath, nDetailLevel, ptMinX, ptMinY, ptMinZ, ptMaxX, ptMaxY, ptMaxZ });
			return (CSShapeInfo[])results[0];
		}

		public void GetObject3DShapesInfoAsync(string strPath, int nDetailLevel, double ptMinX, double ptMinY, double ptMinZ, double ptMaxX, double ptMaxY, double ptMaxZ)
		{
			GetObject3DShapesInfoAsync(strPath, nDetailLevel, ptMinX, ptMinY, ptMinZ, ptMaxX, ptMaxY, ptMaxZ, null);
		}

		public void GetObject3DShapesInfoAsync(string strPath, int nDetailLevel, double ptMinX, double ptMinY, double ptMinZ, double ptMaxX, double ptMaxY, double ptMaxZ, object userState)
		{
			if (GetObject3DShapesInfoOperationCompleted == null)
			{
				GetObject3DShapesInfoOperationCompleted = new System.Threading.SendOrPostCallback(OnGetObject3DShapesInfoOperationCompleted);
			}
			// Starts the async call with the same eight arguments and the cached callback.
			InvokeAsync("GetObject3DShapesInfo", new object[] { strPath, nDetailLevel, ptMinX, ptMinY, ptMinZ, ptMaxX, ptMaxY, ptMaxZ }, GetObject3DShapesInfoOperationCompleted, userState);
		}

		private void OnGetObject3DShapesInfoOperationCompleted(object arg)
		{
			if (GetObject3DShapesInfoCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				GetObject3DShapesInfoCompleted(this, new GetObject3DShapesInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// Looks up shape info for one object by an int id, while the hierarchy operations use long
		/// ids.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetSingleObject3DShapesInfo", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public CSShapeInfo[] GetSingleObject3DShapesInfo(int nObjectId)
		{
			// A single int is sent, and element 0 is cast to a CSShapeInfo array.
			var results = Invoke("GetSingleObject3DShapesInfo", new object[] { nObjectId });
			return (CSShapeInfo[])results[0];
		}

		public void GetSingleObject3DShapesInfoAsync(int nObjectId)
		{
			GetSingleObject3DShapesInfoAsync(nObjectId, null);
		}

		public void GetSingleObject3DShapesInfoAsync(int nObjectId, object userState)
		{
			if (GetSingleObject3DShapesInfoOperationCompleted == null)
			{
				GetSingleObject3DShapesInfoOperationCompleted = new System.Threading.SendOrPostCallback(OnGetSingleObject3DShapesInfoOperationCompleted);
			}
			// Starts the async lookup. The result is exposed through
			// GetSingleObject3DShapesInfoCompletedEventArgs.
			InvokeAsync("GetSingleObject3DShapesInfo", new object[] { nObjectId }, GetSingleObject3DShapesInfoOperationCompleted, userState);
		}

		private void OnGetSingleObject3DShapesInfoOperationCompleted(object arg)
		{
			if (GetSingleObject3DShapesInfoCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				GetSingleObject3DShapesInfoCompleted(this, new GetSingleObject3DShapesInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// Fetches CSShapeInfo records for a batch of graphics ids in one round trip.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetGraphicsByIds", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public CSShapeInfo[] GetGraphicsByIds(int[] graphicsToRetrieve)
		{
			// The whole id array goes in one request, so the request size grows with the number of
			// ids.
			var results = Invoke("GetGraphicsByIds", new object[] { graphicsToRetrieve });
			return (CSShapeInfo[])results[0];
		}

		public void GetGraphicsByIdsAsync(int[] graphicsToRetrieve)
		{
			GetGraphicsByIdsAsync(graphicsToRetrieve, null);
		}

		public void GetGraphicsByIdsAsync(int[] graphicsToRetrieve, object userState)
		{
			if (GetGraphicsByIdsOperationCompleted == null)
			{
				GetGraphicsByIdsOperationCompleted = new System.Threading.SendOrPostCallback(OnGetGraphicsByIdsOperationCompleted);
			}
			// Starts the async batch fetch. Subscribers get the array from
			// GetGraphicsByIdsCompletedEventArgs.
			InvokeAsync("GetGraphicsByIds", new object[] { graphicsToRetrieve }, GetGraphicsByIdsOperationCompleted, userState);
		}

		private void OnGetGraphicsByIdsOperationCompleted(object arg)
		{
			if (GetGraphicsByIdsCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				GetGraphicsByIdsCompleted(this, new GetGraphicsByIdsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// Same shape as GetGraphicsByIds, but this operation takes object ids.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetObject3DShapesInfoByIds", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public CSShapeInfo[] GetObject3DShapesInfoByIds(int[] objectsToRetrieve)
		{
			// Sends the object id array as one parameter.
			var results = Invoke("GetObject3DShapesInfoByIds", new object[] { objectsToRetrieve });
			return (CSShapeInfo[])results[0];
		}

		public void GetObject3DShapesInfoByIdsAsync(int[] objectsToRetrieve)
		{
			GetObject3DShapesInfoByIdsAsync(objectsToRetrieve, null);
		}

		public void GetObject3DShapesInfoByIdsAsync(int[] objectsToRetrieve, object userState)
		{
			if (GetObject3DShapesInfoByIdsOperationCompleted == null)
			{
				GetObject3DShapesInfoByIdsOperationCompleted = new System.Threading.SendOrPostCallback(OnGetObject3DShapesInfoByIdsOperationCompleted);
			}
			// Starts the async fetch by object ids with the cached callback.
			InvokeAsync("GetObject3DShapesInfoByIds", new object[] { objectsToRetrieve }, GetObject3DShapesInfoByIdsOperationCompleted, userState);
		}

		private void OnGetObject3DShapesInfoByIdsOperationCompleted(object arg)
		{
			if (GetObject3DShapesInfoByIdsCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				GetObject3DShapesInfoByIdsCompleted(this, new GetObject3DShapesInfoByIdsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// A third batch lookup that returns CSShapeInfo records for an array of object ids.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetGraphicsByObjectsIds", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public CSShapeInfo[] GetGraphicsByObjectsIds(int[] objectsIds)
		{
			// Sends the ids as one parameter and casts element 0 of the reply.
			var results = Invoke("GetGraphicsByObjectsIds", new object[] { objectsIds });
			return (CSShapeInfo[])results[0];
		}

		public void GetGraphicsByObjectsIdsAsync(int[] objectsIds)
		{
			GetGraphicsByObjectsIdsAsync(objectsIds, null);
		}

		public void GetGraphicsByObjectsIdsAsync(int[] objectsIds, object userState)
		{
			if (GetGraphicsByObjectsIdsOperationCompleted == null)
			{
				GetGraphicsByObjectsIdsOperationCompleted = new System.Threading.SendOrPostCallback(OnGetGraphicsByObjectsIdsOperationCompleted);
			}
			// Starts the async call. The completion handler reports through
			// GetGraphicsByObjectsIdsCompleted.
			InvokeAsync("GetGraphicsByObjectsIds", new object[] { objectsIds }, GetGraphicsByObjectsIdsOperationCompleted, userState);
		}

		private void OnGetGraphicsByObjectsIdsOperationCompleted(object arg)
		{
			if (GetGraphicsByObjectsIdsCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				GetGraphicsByObjectsIdsCompleted(this, new GetGraphicsByObjectsIdsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// Takes an object id and a structure-type int, both passed through as given.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetObject3DShapesInfoByParentId", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public CSShapeInfo[] GetObject3DShapesInfoByParentId(int idObject, int structType)
		{
			// Two ints are sent in declaration order, and the reply's element 0 is cast to
			// CSShapeInfo[].
			var results = Invoke("GetObject3DShapesInfoByParentId", new object[] { idObject, structType });
			return (CSShapeInfo[])results[0];
		}

		public void GetObject3DShapesInfoByParentIdAsync(int idObject, int structType)
		{
			GetObject3DShapesInfoByParentIdAsync(idObject, structType, null);
		}

		public void GetObject3DShapesInfoByParentIdAsync(int idObject, int structType, object userState)
		{
			if (GetObject3DShapesInfoByParentIdOperationCompleted == null)
			{
				GetObject3DShapesInfoByParentIdOperationCompleted = new System.Threading.SendOrPostCallback(OnGetObject3DShapesInfoByParentIdOperationCompleted);
			}
			// Starts the async call. Results come through
			// GetObject3DShapesInfoByParentIdCompletedEventArgs.
			InvokeAsync("GetObject3DShapesInfoByParentId", new object[] { idObject, structType }, GetObject3DShapesInfoByParentIdOperationCompleted, userState);
		}

		private void OnGetObject3DShapesInfoByParentIdOperationCompleted(object arg)
		{
			if (GetObject3DShapesInfoByParentIdCompleted != null)
			{
				var invokeArgs = (InvokeCompletedEventArgs)arg;
				GetObject3DShapesInfoByParentIdCompleted(this, new GetObject3DShapesInfoByParentIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// nLastGraphicsSize is a ref parameter, so its current value is sent and the service's new
		/// value is written back. Callers paging through results can feed it into the next call.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetObject3DShapesInfoByPage", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public CSShapeInfo[] GetObject3DShapesInfoByPage(string strPath, int nPageSize, int nGraphicsSize, int nPgIdGraphics, ref int nLastGraphicsSize)
		{
			// The ref value is sent as the fifth argument, just like the by-value ints before it.
			var results = Invoke("GetObject3DShapesInfoByPage", new object[] { strPath, nPageSize, nGraphicsSize, nPgIdGraphics, nLastGraphicsSize });
			// Element 1 overwrites the caller's variable before the array is returned. If unboxing
			// throws here, the variable keeps its old value.
			nLastGraphicsSize = (int)results[1];
			return (CSShapeInfo[])results[0];
		}

		/// <summary>
		/// The async forms take nLastGraphicsSize by value, so the updated value is never written
		/// back. It is available only in the Results of the completion args.
		/// </summary>
		public void GetObject3DShapesInfoByPageAsync(string strPath, int nPageSize, int nGraphicsSize, int nPgIdGraphics, int nLastGraphicsSize)
		{
			GetObject3DShapesInfoByPageAsync(strPath, nPageSize, nGraphicsSize, nPgIdGraphics, nLastGraphicsSize, null);
		}

		/// <summary>
		/// The ??= operator creates and caches the completion lambda on the first call, as the
		/// if-null blocks do for the other operations. The ?.Invoke call skips raising the event
		/// when there are no subscribers, which matches the explicit null checks used elsewhere.
		/// </summary>
		public void GetObject3DShapesInfoByPageAsync(string strPath, int nPageSize, int nGraphicsSize, int nPgIdGraphics, int nLastGraphicsSize, object userState) => InvokeAsync("GetObject3DShapesInfoByPage", new object[] { strPath, nPageSize, nGraphicsSize, nPgIdGraphics, nLastGraphicsSize },
			GetObject3DShapesInfoByPageOperationCompleted ??= arg => { var a = (InvokeCompletedEventArgs)arg; GetObject3DShapesInfoByPageCompleted?.Invoke(this, new GetObject3DShapesInfoByPageCompletedEventArgs(a.Results, a.Error, a.Cancelled, a.UserState)); }, userState);
	}
}
