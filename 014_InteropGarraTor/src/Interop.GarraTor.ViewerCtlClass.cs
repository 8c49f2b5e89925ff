/*
 * Declares the managed wrapper class for a creatable COM control, so .NET code can construct it
 * with new and call into it through its interfaces. No member has a managed body: every one is
 * extern, so the runtime forwards each call, property access and event subscription to the COM
 * object behind the wrapper. DispId values tie each member to the dispatch identifier the control
 * publishes. MarshalAs attributes fix the types used across the boundary: BSTR for strings and
 * VARIANT for object arguments. Notifications come from the source interface named in
 * ComSourceInterfaces and appear as the extern events at the end of the class.
 */
namespace Interop.GarraTor {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// With ComImport, the Guid below serves as the class identifier, so new
    /// TORTALORViewerCtlClass() asks COM to create that class and wraps the resulting object.
    /// FCanCreate and FControl only describe the coclass in type library metadata.
    /// ClassInterfaceType.None means no extra class interface is generated, so members are reached
    /// through the three implemented interfaces. The ComSourceInterfaces string names the event
    /// interface by its full name, and the trailing double null ends the list.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
    [Guid("23559FD2-5EFF-4903-A60E-B3B66DEEF7BB")]
    [ComImport()]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("Interop.GarraTor._INWEViewerCtlEvents\0\0")]
    public class TORTALORViewerCtlClass : INWEViewerCtl, TORTALORViewerCtl, _INWEViewerCtlEvents_Event {

        /// <summary>
        /// extern with MethodImpl InternalCall leaves the body to the runtime's COM interop layer,
        /// which calls the wrapped object. A failing HRESULT is not returned; it is raised as a
        /// COMException or a mapped exception. MarshalAs Struct turns the object argument into a
        /// VARIANT: a boxed int becomes VT_I4 and a string becomes VT_BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern void HighlightItem([MarshalAs(UnmanagedType.Struct), In()] object nObjectID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern void FocusOnModel();

        /// <summary>
        /// The view is a single unsigned byte, so only 0 to 255 can be passed; an int variable
        /// needs an explicit cast. Which values the control accepts is not defined here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern void SetCameraView([In()] byte view);

        /// <summary>
        /// Colours on these properties are uint, so a value such as 0xFFFFFFFF fits without a cast.
        /// The Apply* methods below take int argbColor instead, where the same bits need
        /// unchecked((int)0xFFFFFFFF), which is -1.
        /// </summary>
        [DispId(9)] public virtual extern uint BackgroundColor { get; set; }
        /// <summary>
        /// Typed as byte rather than bool, so this crosses the boundary as an 8-bit number rather
        /// than a VARIANT_BOOL. Callers pass numeric values.
        /// </summary>
        [DispId(10)] public virtual extern byte IsOrthoPorjection { get; set; }
        [DispId(11)] public virtual extern byte DrawLand { get; set; }
        [DispId(12)] public virtual extern uint LandColor { get; set; }
        /// <summary>
        /// The double properties carry 8-byte IEEE values unchanged. With no managed body, nothing
        /// on this side checks a range, so any limits are enforced, if at all, by the control.
        /// </summary>
        [DispId(13)] public virtual extern double LandOpacity { get; set; }
        [DispId(14)] public virtual extern double CamRotationScaler { get; set; }
        [DispId(15)] public virtual extern double CamMoveScaler { get; set; }
        [DispId(16)] public virtual extern double FocusZoomOutFactor { get; set; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(18)]
        public virtual extern void Update3DMesh();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(19)]
        public virtual extern void Init3D();

        /// <summary>
        /// An array passed as the VARIANT argument becomes a SAFEARRAY. For example, new int[] { 5,
        /// 7 } arrives as VT_ARRAY|VT_I4 with two elements, while a single boxed int arrives as a
        /// plain VT_I4.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(20)]
        public virtual extern void HighlightItems([MarshalAs(UnmanagedType.Struct), In()] object arrObjectsID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(21)]
        public virtual extern void FocusOnSelected();

        [DispId(22)] public virtual extern byte CameraMode { get; set; }

        /// <summary>
        /// The two out ints need no initialisation by the caller. They hold whatever the control
        /// writes before the call returns, and an exception from a failing HRESULT leaves them
        /// unusable.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(23)]
        public virtual extern void GetObjectFromPoint([In()] int nX, [In()] int nY, out int nObjectID, out int nEntityID);

        /// <summary>
        /// Getter only, so the wrapper exposes no way to assign this count.
        /// </summary>
        [DispId(24)] public virtual extern uint WorldEntitiesCount { get; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(25)]
        public virtual extern void ClearAll();

        /// <summary>
        /// bool properties and parameters in COM interop marshal as VARIANT_BOOL by default, a
        /// 16-bit value where true is -1 and false is 0. The marshaller converts both directions,
        /// so callers see ordinary bools.
        /// </summary>
        [DispId(26)] public virtual extern bool ShowCompass { get; set; }
        [DispId(27)] public virtual extern bool RenderingPause { get; set; }
        /// <summary>
        /// CameraKey is a property indexed by a byte, which C# cannot declare under that name on
        /// this wrapper. It is exposed as a SpecialName accessor pair sharing DispId 28, and COM
        /// tells get from set by the invocation kind rather than by the id.
        /// </summary>
        [DispId(28), SpecialName] public virtual extern uint get_CameraKey(byte nDirection);
        /// <summary>
        /// Following the COM property-put convention, the index comes first and the value pVal
        /// last. For example, set_CameraKey(2, 0x41) assigns 0x41 under index 2.
        /// </summary>
        [DispId(28), SpecialName] public virtual extern void set_CameraKey(byte nDirection, uint pVal);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(30)]
        public virtual extern void ConnectionClose();

        /// <summary>
        /// The control returns a BSTR, which the marshaller copies into a managed string and then
        /// frees, so the caller owns no native memory.
        /// </summary>
        [DispId(31)] public virtual extern string ConnectionString { get; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(32)]
        public virtual extern void SetShowFilter([MarshalAs(UnmanagedType.Struct), In()] object arrObjectIDs);

        [DispId(33)] public virtual extern bool RenderMaterials { get; set; }

        /// <summary>
        /// Each of the four strings is copied into a fresh BSTR for the duration of the call and
        /// released afterwards. A null string goes across as a null BSTR. The two ints follow the
        /// strings in fixed positional order.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(34)]
        public virtual extern void ConnectToDatabase([MarshalAs(UnmanagedType.BStr), In()] string strServer, [MarshalAs(UnmanagedType.BStr), In()] string strDatabase, [MarshalAs(UnmanagedType.BStr), In()] string strDbUser, [MarshalAs(UnmanagedType.BStr), In()] string strDbPassword, [In()] int nUserID, [In()] int nSessionID);

        [DispId(35)] public virtual extern bool IsConnected { get; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(36)]
        public virtual extern void Load3D([MarshalAs(UnmanagedType.BStr), In()] string strFilter);

        [DispId(37)] public virtual extern int DetalisationLevel { get; set; }

        /// <summary>
        /// The returned VARIANT is converted to whatever managed type it holds, so the static type
        /// is only object and the caller must test or cast it. A VARIANT holding a SAFEARRAY of
        /// doubles arrives as double[].
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(38)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetCameraPosition();

        /// <summary>
        /// Same return marshalling as GetCameraPosition: the runtime type of the result depends on
        /// the VARIANT the control fills in.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(39)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetLastObjectList();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(40)]
        public virtual extern void StartFrameSelection();

        /// <summary>
        /// Like the other double properties, these pass through unchecked on the managed side.
        /// </summary>
        [DispId(41)] public virtual extern double LandLevel { get; set; }
        [DispId(42)] public virtual extern double LowDetailCubeSize { get; set; }
        [DispId(43)] public virtual extern double HighDetailCubeSize { get; set; }
        [DispId(44)] public virtual extern bool LoadAllHighDetail { get; set; }
        [DispId(45)] public virtual extern bool LoadAllLowDetail { get; set; }
        [DispId(46)] public virtual extern bool UseHighDetailMesh { get; set; }
        [DispId(47)] public virtual extern bool UseLowDetailMesh { get; set; }
        [DispId(48)] public virtual extern bool DrawCubesContours { get; set; }

        /// <summary>
        /// Parameters without [In] that are passed by value are still in-only. color is a signed
        /// int, unlike the uint colours used elsewhere, so high-bit values need an unchecked cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(49)]
        public virtual extern void SetPersonStatus(bool isActive, int color, [MarshalAs(UnmanagedType.BStr)] string displayName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(50)]
        public virtual extern void SelectPerson(int PersonID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(51)]
        public virtual extern void FocusOnPerson();

        /// <summary>
        /// Mixes a VARIANT array with a double and two bools. Each bool crosses as a separate
        /// VARIANT_BOOL, so the two flags are independent inputs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(52)]
        public virtual extern void SetObjectsCorrection([MarshalAs(UnmanagedType.Struct), In()] object arrObjectsIDs, [In()] double fAlpha, [In()] bool bApplyToRender, [In()] bool bAddToCorrectionList);

        /// <summary>
        /// The colour is a uint and the alpha a separate double. Both arrive exactly as passed,
        /// with no combining or clamping on this side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(53)]
        public virtual extern void SetObjectsCorrectionColor([MarshalAs(UnmanagedType.Struct), In()] object arrObjectsIDs, [In()] uint newColor, [In()] double fNewAlpha, [In()] bool bApplyToRender, [In()] bool bAddToCorrectionList);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(54)]
        public virtual extern void ClearObjectsCorrection();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(55)]
        public virtual extern void HideObjects([MarshalAs(UnmanagedType.Struct), In()] object arrObjectsIDs);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(56)]
        public virtual extern void LoadMeshFromFile([MarshalAs(UnmanagedType.BStr), In()] string strFileName);

        [DispId(57)] public virtual extern bool EnableCollisionCheck { get; set; }
        [DispId(58)] public virtual extern bool EnableGravity { get; set; }

        /// <summary>
        /// Two distinct outcomes are possible: a false return is a normal result, while a failing
        /// HRESULT raises an exception and produces no bool at all.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(59)]
        public virtual extern bool PrepareDB();

        /// <summary>
        /// Results come back only through the seven out doubles, one scalar followed by two x, y, z
        /// triples, all written by the control. bDrawDist is the only input.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(60)]
        public virtual extern void GetMinDistanceSelected([In()] bool bDrawDist, out double fMinDist, out double fPt1X, out double fPt1Y, out double fPt1Z, out double fPt2X, out double fPt2Y, out double fPt2Z);

        /// <summary>
        /// The seven VARIANT arguments are converted independently. Nothing in this declaration
        /// ties their lengths together, so keeping parallel arrays aligned is up to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(61)]
        public virtual extern void ReloadManagedMash([MarshalAs(UnmanagedType.Struct), In()] object arrObjectsID, [MarshalAs(UnmanagedType.Struct), In()] object arrPtXmin, [MarshalAs(UnmanagedType.Struct), In()] object arrPtXmax, [MarshalAs(UnmanagedType.Struct), In()] object arrPtYmin, [MarshalAs(UnmanagedType.Struct), In()] object arrPtYmax, [MarshalAs(UnmanagedType.Struct), In()] object arrPtZmin, [MarshalAs(UnmanagedType.Struct), In()] object arrPtZmax);

        /// <summary>
        /// A byte[] passed as arrBinary becomes a SAFEARRAY of VT_UI1. For example, new byte[4]
        /// arrives as four unsigned bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(62)]
        public virtual extern void ReceiveManagedShape([MarshalAs(UnmanagedType.Struct), In()] object nShapeID, [MarshalAs(UnmanagedType.Struct), In()] object arrBinary);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(63)]
        public virtual extern void ConnectToManagedSource([MarshalAs(UnmanagedType.BStr), In()] string strDatabaseName, [In()] int nUserID, [In()] int nSessionID);

        /// <summary>
        /// strCacheFileName has no [In], but a by-value string is marshalled in one direction only,
        /// just like the strings marked [In].
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(64)]
        public virtual extern void ReceiveMeshFromFile([In()] int idShape, [In()] int idObject, [In()] double ptMinX, [In()] double ptMinY, [In()] double ptMinZ, [In()] double ptMaxX, [In()] double ptMaxY, [In()] double ptMaxZ, [MarshalAs(UnmanagedType.BStr)] string strCacheFileName);

        [DispId(65)] public virtual extern bool DrawIsolines { get; set; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(66)]
        public virtual extern void ConnectToSOAPsource([MarshalAs(UnmanagedType.BStr), In()] string strConnection, [In()] int nUserID, [In()] int nSessionID);

        /// <summary>
        /// A string property with both accessors: the getter receives a BSTR that the marshaller
        /// frees, and the setter sends a temporary BSTR copy.
        /// </summary>
        [DispId(67)] public virtual extern string ComponentDir { get; set; }
        /// <summary>
        /// float here, not double, so values cross as 4-byte singles and lose precision beyond
        /// about seven significant digits.
        /// </summary>
        [DispId(68)] public virtual extern float HumanNameTextVisibleDistance { get; set; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(69)]
        public virtual extern void AskSomething();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(70)]
        public virtual extern void BeginAskObjects(bool bOkButton, [MarshalAs(UnmanagedType.BStr)] string strMessage, bool bAutoClose);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(71)]
        public virtual extern void BeginAskPoints(bool bOkButton, [MarshalAs(UnmanagedType.BStr)] string strMessage, bool bAutoClose);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(72)]
        public virtual extern void SetInputDialogMode([In()] bool bClose, [In()] bool bCloseWithOk, [MarshalAs(UnmanagedType.BStr)] string strMessage);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(73)]
        public virtual extern void TakeScreenshot([MarshalAs(UnmanagedType.BStr), In()] string strFilaeName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(74)]
        public virtual extern void Redraw3D();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(75)]
        public virtual extern void WaitFor3DInitialization();

        /// <summary>
        /// Returns a bool through the hidden return slot. As with other methods, a failing HRESULT
        /// throws rather than returning false.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(76)]
        public virtual extern bool Is3dInitialized();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(77)]
        public virtual extern void SetFont([MarshalAs(UnmanagedType.BStr), In()] string strFontName, [In()] int nFontSize, [In()] bool bBold, [In()] bool bItalic);

        /// <summary>
        /// Both points are VARIANTs, so any managed value converts. For example, new double[] { 1,
        /// 2, 3 } becomes a three-element SAFEARRAY of VT_R8; which shapes the control accepts is
        /// up to the control.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(78)]
        public virtual extern void SetCameraPosition([MarshalAs(UnmanagedType.Struct), In()] object ptCameraPos, [MarshalAs(UnmanagedType.Struct), In()] object ptLookAt);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(79)]
        public virtual extern void RemoveEntity([In()] int EntId);

        /// <summary>
        /// nEntityID is [In][Out] by ref, so the caller must initialise it. Its value is sent in,
        /// and whatever the control leaves there is copied back after the call. argbColor is a
        /// signed int, so unchecked((int)0xFF0000FF) gives -16776961.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(80)]
        public virtual extern void ApplyCylinder([In()] double fRadius, [In()] double fHeight, [In()] double fStartX, [In()] double fStartY, [In()] double fStartZ, [In()] double fDirX, [In()] double fDirY, [In()] double fDirZ, [In()] int argbColor, [In()] [Out] ref int nEntityID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(81)]
        public virtual extern void ApplySphere([In()] double fRadius, [In()] double fX, [In()] double fY, [In()] double fZ, [In()] int argbColor, [In()] [Out] ref int nEntityID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(82)]
        public virtual extern void ApplyLineSegment([In()] double fX1, [In()] double fY1, [In()] double fZ1, [In()] double fX2, [In()] double fY2, [In()] double fZ2, [In()] int argbColor, [In()] [Out] ref int nEntityID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(83)]
        public virtual extern void ApplyRectangle([In()] double ptOriginX, [In()] double ptOriginY, [In()] double ptOriginZ, [In()] double vtUx, [In()] double vtUy, [In()] double vtUz, [In()] double vtVx, [In()] double vtVy, [In()] double vtVz, [In()] int argbColor, [In()] [Out] ref int nEntityID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(84)]
        public virtual extern void ApplyText([MarshalAs(UnmanagedType.BStr), In()] string strText, [In()] double ptOriginX, [In()] double ptOriginY, [In()] double ptOriginZ, [In()] bool bCloseButton, [In()] [Out] ref int nEntityID);

        /// <summary>
        /// Sixteen positional inputs precede the ref id, so two swapped doubles still compile.
        /// Named arguments at call sites keep the order visible.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(85)]
        public virtual extern void ApplyCone([In()] double fRadius1, [In()] double fRadius2, [In()] double fHeight, [In()] double ptOriginX, [In()] double ptOriginY, [In()] double ptOriginZ, [In()] double vtDirectionX, [In()] double vtDirectionY, [In()] double vtDirectionZ, [In()] double vtOrientationX, [In()] double vtOrientationY, [In()] double vtOrientationZ, [In()] double fOffsetX, [In()] double fOffsetY, [In()] int argbColor, [In()] [Out] ref int nEntityID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(86)]
        public virtual extern void ApplyTorus([In()] double fRadiusInner, [In()] double fRadiusOuter, [In()] double ptOriginX, [In()] double ptOriginY, [In()] double ptOriginZ, [In()] double vtNormalX, [In()] double vtNormalY, [In()] double vtNormalZ, [In()] int argbColor, [In()] [Out] ref int nEntityID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(87)]
        public virtual extern void ApplyTorusArc([In()] double fRadiusInner, [In()] double fRadiusOuter, [In()] double fAngle, [In()] double ptOriginX, [In()] double ptOriginY, [In()] double ptOriginZ, [In()] double vtNormalX, [In()] double vtNormalY, [In()] double vtNormalZ, [In()] double vtOrientationX, [In()] double vtOrientationY, [In()] double vtOrientationZ, [In()] int argbColor, [In()] [Out] ref int nEntityID);

        /// <summary>
        /// listenEvents takes the int slot that holds argbColor in the plain Apply* methods.
        /// nEntityID is still passed in and copied back.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(88)]
        public virtual extern void ApplyDimensionalCylinder([In()] double fRadius, [In()] double fHeight, [In()] double fStartX, [In()] double fStartY, [In()] double fStartZ, [In()] double fDirX, [In()] double fDirY, [In()] double fDirZ, [In()] int listenEvents, [In()] [Out] ref int nEntityID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(89)]
        public virtual extern void ApplyDimensionalSphere([In()] double fRadius, [In()] double fOriginX, [In()] double fOriginY, [In()] double fOriginZ, [In()] int listenEvents, [In()] [Out] ref int nEntityID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(90)]
        public virtual extern void ApplyTextComment([In()] double fOriginX, [In()] double fOriginY, [In()] double fOriginZ, [MarshalAs(UnmanagedType.BStr), In()] string strText, [In()] int listenEvents, [In()] [Out] ref int nEntityID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(91)]
        public virtual extern void Apply2PointsDimension([In()] double pt1x, [In()] double pt1y, [In()] double pt1z, [In()] double pt2x, [In()] double pt2y, [In()] double pt2z, [In()] int listenEvents, [In()] [Out] ref int nEntityID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(92)]
        public virtual extern void LoadLocalization([MarshalAs(UnmanagedType.BStr), In()] string strLocalizationFile, [MarshalAs(UnmanagedType.BStr), In()] string strLanguageId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(93)]
        public virtual extern void SetEntityColor([In()] int nEntID, [In()] int argbColor, [In()] double fAlwaysOnTop);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(94)]
        public virtual extern void ApplyTextSettings([In()] int nEntID, [In()] int nEntSubId, [In()] double fDistance, [In()] int argbTextColor, [In()] int argbFrameColor, [In()] bool bVisible);

        /// <summary>
        /// entIds is a single VARIANT, so either one boxed id or an array of ids converts. bValue
        /// crosses as one VARIANT_BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(95)]
        public virtual extern void SetSelectedEntities([MarshalAs(UnmanagedType.Struct), In()] object entIds, [In()] bool bValue);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(96)]
        public virtual extern void FocusOnEntity([MarshalAs(UnmanagedType.Struct), In()] object EntId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(97)]
        public virtual extern void FocusOnPoints([MarshalAs(UnmanagedType.Struct), In()] object arrPoints);

        /// <summary>
        /// The two out VARIANTs are produced by the control and converted to managed objects,
        /// typically arrays when they hold SAFEARRAYs. Their runtime types must be checked before
        /// casting.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(98)]
        public virtual extern void TransformSelectedShapes([MarshalAs(UnmanagedType.Struct), In()] object matrix, [In()] bool bReturnNewSizes, [MarshalAs(UnmanagedType.Struct)] out object arrResShapesIDs, [MarshalAs(UnmanagedType.Struct)] out object arrResNewExtents);

        /// <summary>
        /// The three shape and object arrays go in as separate VARIANTs; only the extents come back
        /// out. Nothing here checks that the input arrays line up.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(99)]
        public virtual extern void TransformCopySelectedShapes([MarshalAs(UnmanagedType.Struct), In()] object matrix, [In()] bool bReturnNewSizes, [MarshalAs(UnmanagedType.Struct), In()] object arrShapesIDsOld, [MarshalAs(UnmanagedType.Struct), In()] object arrShapesIDsNew, [MarshalAs(UnmanagedType.Struct), In()] object arrObjectsIDsNew, [MarshalAs(UnmanagedType.Struct)] out object arrResNewExtents);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(100)]
        public virtual extern void ApplyTagComment([In()] double ptBaseX, [In()] double ptBaseY, [In()] double ptBaseZ, [In()] double ptTextX, [In()] double ptTextY, [In()] double ptTextZ, [MarshalAs(UnmanagedType.BStr), In()] string strText, [In()] int listenEvents, [In()] [Out] ref int nEntityID);

        /// <summary>
        /// Seventeen inputs precede the ref id. The bool and the string sit between the doubles and
        /// listenEvents, so positional order matters.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(101)]
        public virtual extern void ApplyAngleDimension([In()] double ptCenterX, [In()] double ptCenterY, [In()] double ptCenterZ, [In()] double pt1x, [In()] double pt1y, [In()] double pt1z, [In()] double pt2x, [In()] double pt2y, [In()] double pt2z, [In()] double vtNormalX, [In()] double vtNormalY, [In()] double vtNormalZ, [In()] double fRadius, [In()] bool bBiggerAngle, [MarshalAs(UnmanagedType.BStr), In()] string strText, [In()] int listenEvents, [In()] [Out] ref int nEntityID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(102)]
        public virtual extern void TransformSelectedShapesSeparately([MarshalAs(UnmanagedType.Struct), In()] object arrShapesIDs, [MarshalAs(UnmanagedType.Struct), In()] object arrMatrices, [MarshalAs(UnmanagedType.Struct)] out object arrResNewExtents);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(103)]
        public virtual extern void SetAvatarView([In()] bool bEnabled, [In()] double fViewDistanse);

        /// <summary>
        /// A plain int property whose accepted values are not constrained on the managed side.
        /// </summary>
        [DispId(104)] public virtual extern int LoggingLevel { get; set; }

        /// <summary>
        /// Nothing is returned or written back here: no out parameter or return value carries a
        /// result from this call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(105)]
        public virtual extern void StartCalcMinDistance([MarshalAs(UnmanagedType.Struct), In()] object arrSet1, [MarshalAs(UnmanagedType.Struct), In()] object arrSet2, [MarshalAs(UnmanagedType.Struct), In()] object arrMinDistSqr);

        [DispId(106)] public virtual extern bool DrawExtents { get; set; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(107)]
        public virtual extern void AddSpecialSelectedShapes([MarshalAs(UnmanagedType.Struct), In()] object arrObjectsIDs, [In()] bool bChangeColor, [In()] uint nColor, [In()] bool bWireFrame, [In()] bool bIntersect);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(108)]
        public virtual extern void SetWorldUnselectedDecoration([In()] bool bColor, [In()] uint nColor, [In()] bool bWireFrame);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(109)]
        public virtual extern void BeginAskShapeInsertation([MarshalAs(UnmanagedType.Struct), In()] object nObjectID, [MarshalAs(UnmanagedType.Struct), In()] object nShapeID, [MarshalAs(UnmanagedType.Struct), In()] object pPackedMesh, [In()] double ptBaseX, [In()] double ptBaseY, [In()] double ptBaseZ);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(110)]
        public virtual extern void AddStaticWorldObject([MarshalAs(UnmanagedType.Struct), In()] object nObjectID, [MarshalAs(UnmanagedType.Struct), In()] object nShapeID, [MarshalAs(UnmanagedType.Struct), In()] object pPackedMesh, [MarshalAs(UnmanagedType.Struct), In()] object mtTransform);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(111)]
        public virtual extern void WaitForEngine();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(112)]
        public virtual extern void ApplyCameraEnt([In()] double ptOriginX, [In()] double ptOriginY, [In()] double ptOriginZ, [In()] double ptDestX, [In()] double ptDestY, [In()] double ptDestZ, [In()] int nType, [MarshalAs(UnmanagedType.BStr), In()] string strText, [In()] int listenEvents, [In()] [Out] ref int nEntityID);

        /// <summary>
        /// long is 64 bits in both 32-bit and 64-bit processes, so the return value is never
        /// truncated on the managed side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(113)]
        public virtual extern long GetEngineInstance();

        [DispId(114)] public virtual extern int CursorOverride { get; set; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(115)]
        public virtual extern void TakeReportScreenshot([MarshalAs(UnmanagedType.BStr), In()] string strFileName, [MarshalAs(UnmanagedType.BStr), In()] string strModelFilter, [In()] int nTimeOut);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(116)]
        public virtual extern void SetCode([MarshalAs(UnmanagedType.BStr), In()] string code);

        /// <summary>
        /// bool result for starting; StopVideoRecord below returns an int instead, so the two
        /// report outcomes in different ways.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(117)]
        public virtual extern bool StartVideoRecord([MarshalAs(UnmanagedType.BStr), In()] string strDestFileName, [MarshalAs(UnmanagedType.BStr), In()] string strCodecOptions, [In()] int nFps);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(118)]
        public virtual extern int StopVideoRecord();

        /// <summary>
        /// pRecTime is an out int, and pstrError is an out BSTR that the marshaller converts and
        /// frees, leaving a managed string or null.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(119)]
        public virtual extern void GetVideoRecordState(out int pRecTime, [MarshalAs(UnmanagedType.BStr)] out string pstrError);

        /// <summary>
        /// pstrCodecOptions is sent in as a BSTR, and if the control replaces it, the new BSTR is
        /// copied back into the caller's variable. pstrFileExtention is output only. pParentWindow
        /// is a 64-bit value passed by value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(120)]
        public virtual extern void ShowVideoCodecOptions([MarshalAs(UnmanagedType.BStr), In(), Out()] ref string pstrCodecOptions, [MarshalAs(UnmanagedType.BStr)] out string pstrFileExtention, [In()] long pParentWindow);

        [DispId(121)] public virtual extern bool Mode2D { get; set; }
        [DispId(122)] public virtual extern bool ShowLineWeight { get; set; }

        /// <summary>
        /// The BSTR return is converted to a managed string and freed by the marshaller. Both
        /// inputs go in as temporary BSTR copies.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(123)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetParamValueFromObjectId([In()] int idObject, [MarshalAs(UnmanagedType.BStr), In()] string paramName);

        /// <summary>
        /// Takes name and value strings and returns a plain int, with no out parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(124)]
        public virtual extern int GetObjectIdFromParamValue([MarshalAs(UnmanagedType.BStr), In()] string paramName, [MarshalAs(UnmanagedType.BStr), In()] string paramValue);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(125)]
        public virtual extern void SetVisibleLandSurfaces([MarshalAs(UnmanagedType.Struct), In()] object arrLandsIds);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(126)]
        public virtual extern void SetSelectedLandSurfaces([MarshalAs(UnmanagedType.Struct), In()] object arrLandsIds);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(127)]
        public virtual extern void FocusOnLandSurfaces([MarshalAs(UnmanagedType.Struct), In()] object arrLandsIds);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(128)]
        public virtual extern void SetAdditionalObjectsFilter([MarshalAs(UnmanagedType.BStr), In()] string filterName, [MarshalAs(UnmanagedType.BStr), In()] string filter, [In()] bool bForbidClipping);

        /// <summary>
        /// Two out VARIANTs arrive separately. Nothing in this declaration makes their lengths
        /// match, so a caller pairing them should compare their sizes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(129)]
        public virtual extern void GetAdditionalObjectsFiltersInfo([MarshalAs(UnmanagedType.Struct)] out object arrResStrings, [MarshalAs(UnmanagedType.Struct)] out object arrResStatuses);

        /// <summary>
        /// Nineteen positional inputs in a fixed order. The order of In and MarshalAs inside the
        /// last attribute list has no effect, so strText is marshalled as a BSTR like the other
        /// strings.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(130)]
        public virtual extern void SetClipBox([In()] bool bEnabled, [In()] bool bShowButton, [In()] double ptCenterX, [In()] double ptCenterY, [In()] double ptCenterZ, [In()] double vtXX, [In()] double vtXY, [In()] double vtXZ, [In()] double vtYX, [In()] double vtYY, [In()] double vtYZ, [In()] double minusX, [In()] double plusX, [In()] double minusY, [In()] double plusY, [In()] double minusZ, [In()] double plusZ, [In()] int nClipMode, [In(), MarshalAs(UnmanagedType.BStr)] string strText);

        [DispId(131)] public virtual extern bool ViewerDefaultMenu { get; set; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(132)]
        public virtual extern void StartCalcMinDistancePlane([MarshalAs(UnmanagedType.Struct), In()] object arrSet1, [MarshalAs(UnmanagedType.Struct), In()] object arrSet2, [MarshalAs(UnmanagedType.Struct), In()] object arrMinDistSqr, [In()] int typeFlag);

        [DispId(133)] public virtual extern bool bViewFPS { get; set; }

        /// <summary>
        /// res is an out int written by the control. The strFilter string and the doubles are
        /// inputs only.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(134)]
        public virtual extern void Load3DXPG([MarshalAs(UnmanagedType.BStr), In()] string strFilter, [In()] int obj_cat_id, [In()] double fX, [In()] double fY, [In()] double fZ, out int res);

        /// <summary>
        /// arrOut is an out VARIANT whose managed type depends on what the control stores, so it
        /// needs a runtime check before use.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(135)]
        public virtual extern void HeightPoint([MarshalAs(UnmanagedType.Struct), In()] object arrSet, [In()] double point_x, [In()] double point_y, [In()] double point_z, [MarshalAs(UnmanagedType.Struct)] out object arrOut);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(136)]
        public virtual extern void TestPointHeight([MarshalAs(UnmanagedType.Struct)] out object arrOut);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(137)]
        public virtual extern void ClearTmpXpgMesh();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(138)]
        public virtual extern void XPGMeshSetParam([In()] int obj_id, [In()] double fX, [In()] double fY, [In()] double fZ, [In()] double scale, out int res_code);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(139)]
        public virtual extern void LoadXPGXMesh([MarshalAs(UnmanagedType.BStr), In()] string sPath, [In()] int nCat_id, out int res);

        /// <summary>
        /// Each of these bool properties has its own DispId, from 140 through 153, so every flag is
        /// read and written independently as a VARIANT_BOOL.
        /// </summary>
        [DispId(140)] public virtual extern bool bPartName { get; set; }
        [DispId(141)] public virtual extern bool bPartTag { get; set; }
        [DispId(142)] public virtual extern bool bPartManufacturer { get; set; }
        [DispId(143)] public virtual extern bool bPartMaterial { get; set; }
        [DispId(144)] public virtual extern bool bExplNuber { get; set; }
        [DispId(145)] public virtual extern bool bBom_Number { get; set; }
        [DispId(146)] public virtual extern bool bSite_Building_Number { get; set; }
        [DispId(147)] public virtual extern bool bSite_Building { get; set; }
        [DispId(148)] public virtual extern bool bProject_Cheking_Date { get; set; }
        [DispId(149)] public virtual extern bool bProject_Cheking_Filename { get; set; }
        [DispId(150)] public virtual extern bool bProject_Cheking_Name { get; set; }
        [DispId(151)] public virtual extern bool bToolEnableFullString { get; set; }
        [DispId(152)] public virtual extern bool bToolObjName { get; set; }
        [DispId(153)] public virtual extern bool bToolEnable { get; set; }
        [DispId(154)] public virtual extern double VisualizationFactor { get; set; }
        [DispId(155)] public virtual extern bool GenerateCurves { get; set; }

        /// <summary>
        /// Like the other byte parameters, style accepts only 0 to 255, and other integer types
        /// need an explicit cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(156)]
        public virtual extern void SetVisualStyle([In()] byte style);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(157)]
        public virtual extern void RestoreHiddenShapes();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(158)]
        public virtual extern void SetProjectionType([In()] byte style);

        [DispId(159)] public virtual extern int LightLevel { get; set; }

        /// <summary>
        /// mode is an unsigned byte; which values are meaningful is not defined in this
        /// declaration.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(160)]
        public virtual extern void SetClipSpaceMode([In()] byte mode);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(161)]
        public virtual extern void ClipSpaceOnExtents([MarshalAs(UnmanagedType.Struct), In()] object arrPoints);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(162)]
        public virtual extern void SetShowRawPublications([MarshalAs(UnmanagedType.Struct), In()] object publuications);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(163)]
        public virtual extern void SetRawPublicationOptions([MarshalAs(UnmanagedType.Struct), In()] object arrOptions);

        [DispId(164)] public virtual extern double SubstitutionMaxSize { get; set; }

        /// <summary>
        /// These extern events come from the _INWEViewerCtlEvents_Event interface. Adding a handler
        /// connects to the control's source interface named in ComSourceInterfaces, and handlers
        /// run when the control raises the matching notification.
        /// </summary>
        public virtual extern event _INWEViewerCtlEvents_OnObjectPickedEventHandler OnObjectPicked;
        public virtual extern event _INWEViewerCtlEvents_OnChangeStatusEventHandler OnChangeStatus;
        public virtual extern event _INWEViewerCtlEvents_OnContextMenuUpEventHandler OnContextMenuUp;
        public virtual extern event _INWEViewerCtlEvents_OnContextMenuDownEventHandler OnContextMenuDown;
        public virtual extern event _INWEViewerCtlEvents_OnManagedShapeRequestEventHandler OnManagedShapeRequest;
        public virtual extern event _INWEViewerCtlEvents_DownloadShapesEventHandler DownloadShapes;
        public virtual extern event _INWEViewerCtlEvents_CountShapesSizeEventHandler CountShapesSize;
        public virtual extern event _INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler GetModelHasLowDetailMesh;
        public virtual extern event _INWEViewerCtlEvents_GetModelExtentsEventHandler GetModelExtents;
        public virtual extern event _INWEViewerCtlEvents_OnPointPickedEventHandler OnPointPicked;
        public virtual extern event _INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler OnMinDistanceCalculated;
        public virtual extern event _INWEViewerCtlEvents_OnControlCreatedEventHandler OnControlCreated;
        public virtual extern event _INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler OnHelperViewTypeMenu;
        public virtual extern event _INWEViewerCtlEvents_OnHelperVisualStyleMenuEventHandler OnHelperVisualStyleMenu;
    }
}
