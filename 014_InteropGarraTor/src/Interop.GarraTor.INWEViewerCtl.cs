/*
 * Declares a managed view of a native COM automation object so .NET code can call it through a
 * runtime-callable wrapper, while all state lives on the native side. The interop marshaler
 * converts each call's arguments: strings become BSTRs, object parameters become VARIANTs and bool
 * becomes VARIANT_BOOL. Results come back through return values and out or ref parameters.
 * Early-bound calls reach the native object by vtable slot, in declaration order. Late-bound calls
 * go through IDispatch by DispId, so neither the member order nor the DispId values can change
 * without breaking callers. No member uses PreserveSig, so a failing HRESULT from the native side
 * is thrown as an exception instead of being returned.
 */
namespace Interop.GarraTor
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// ComImport means there is no managed implementation. Casting a COM object to this interface
    /// makes the runtime call QueryInterface with the Guid below, and the cast throws
    /// InvalidCastException if the object does not support it. There is no InterfaceType attribute,
    /// so the interface is treated as dual, which matches the FDual type-library flag. Methods
    /// carry MethodImpl(InternalCall), so calls go through the COM wrapper rather than through any
    /// managed body.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [Guid("5526AD2D-05E8-4C08-80F1-63A469A41569")]
    public interface INWEViewerCtl
    {
        
        // Methods:
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void HighlightItem(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object nObjectID);
        
        /// <summary>
        /// Takes no arguments and returns nothing, so a call's only visible outcome is either
        /// returning normally or throwing when the native method reports a failing HRESULT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        void FocusOnModel();
        
        /// <summary>
        /// The view argument is an unsigned byte (0 to 255) passed unchanged. Any range check on
        /// the value is made natively, not here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        void SetCameraView(
                        [In()]
                        byte view);
        
        /// <summary>
        /// Each read/write property takes two vtable slots, get then set, in the position where it
        /// is declared. Both accessors share one DispId as a property get/put pair. This one is a
        /// uint, so values up to 4294967295 fit without the unchecked casts that int color
        /// parameters further down require.
        /// </summary>
        [DispId(9)] uint BackgroundColor { get; set; }
        /// <summary>
        /// Declared as a byte, not a bool, so callers pass a numeric value from 0 to 255 and the
        /// marshaler sends it unchanged.
        /// </summary>
        [DispId(10)] byte IsOrthoPorjection { get; set; }
        [DispId(11)] byte DrawLand { get; set; }
        [DispId(12)] uint LandColor { get; set; }
        /// <summary>
        /// A plain double with no managed range check. Out-of-range values such as -1 or 2 reach
        /// the native setter as given.
        /// </summary>
        [DispId(13)] double LandOpacity { get; set; }
        /// <summary>
        /// This property and the two below are doubles passed unchanged through their get/put
        /// slots. Any constraint on them is applied only by the native object.
        /// </summary>
        [DispId(14)] double CamRotationScaler { get; set; }
        [DispId(15)] double CamMoveScaler { get; set; }
        [DispId(16)] double FocusZoomOutFactor { get; set; }
        
        /// <summary>
        /// Takes no arguments, so whatever it operates on is already held inside the native object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(18)]
        void Update3DMesh();
        
        /// <summary>
        /// The only argument-free initializer in the interface. The readiness checks further down,
        /// WaitFor3DInitialization and Is3dInitialized, also take no arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(19)]
        void Init3D();
        
        /// <summary>
        /// The object parameter is sent as a VARIANT. A managed int[] becomes a SAFEARRAY of VT_I4
        /// inside it, and null becomes VT_EMPTY. The compiler accepts any value, so which VARIANT
        /// types work is decided only by the native method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(20)]
        void HighlightItems(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrObjectsID);
        
        /// <summary>
        /// Argument-free like FocusOnModel; everything it acts on is held by the native object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(21)]
        void FocusOnSelected();
        
        /// <summary>
        /// Byte-typed like IsOrthoPorjection, so any value from 0 to 255 passes the managed side.
        /// </summary>
        [DispId(22)] byte CameraMode { get; set; }
        
        /// <summary>
        /// Two ints go in and two ints come back through out parameters, so the caller needn't
        /// initialize them. If the call throws, the out variables are not definitely assigned and
        /// the compiler won't let them be read on that path.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(23)]
        void GetObjectFromPoint(
                        [In()]
                        int nX, 
                        [In()]
                        int nY, 
                        out int nObjectID, 
                        out int nEntityID);
        
        /// <summary>
        /// Get-only, so it has one vtable slot and assigning it does not compile. It is a uint, so
        /// converting it to int for collection sizes overflows above 2147483647 unless checked.
        /// </summary>
        [DispId(24)] uint WorldEntitiesCount { get; }
        
        /// <summary>
        /// Argument-free; whatever it clears is held by the native object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(25)]
        void ClearAll();
        
        /// <summary>
        /// Bool properties are marshaled as VARIANT_BOOL. On the way back any nonzero native value
        /// reads as true.
        /// </summary>
        [DispId(26)] bool ShowCompass { get; set; }
        /// <summary>
        /// Read/write bool, marshaled as VARIANT_BOOL like the property above.
        /// </summary>
        [DispId(27)] bool RenderingPause { get; set; }
        /// <summary>
        /// C# interfaces cannot declare parameterized properties, so this indexed property is
        /// written as its two accessor methods. SpecialName marks them as accessors, and both share
        /// DispId 28. The getter is declared before the setter so the vtable order stays get then
        /// put. Callers invoke them as methods, for example get_CameraKey(d).
        /// </summary>
        [DispId(28), SpecialName] uint get_CameraKey(byte nDirection);
        /// <summary>
        /// The new value pVal comes last, after the index nDirection, as in a COM put accessor. A
        /// call looks like set_CameraKey(d, v).
        /// </summary>
        [DispId(28), SpecialName] void set_CameraKey(byte nDirection, uint pVal);
        
        /// <summary>
        /// Argument-free; the native object holds whatever it closes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(30)]
        void ConnectionClose();
        
        /// <summary>
        /// Get-only string returned as a BSTR. The marshaler copies it into a managed string and
        /// frees the BSTR, and a null BSTR arrives as null.
        /// </summary>
        [DispId(31)] string ConnectionString { get; }
        
        /// <summary>
        /// Takes a single VARIANT, like HighlightItems. An array argument is copied into a
        /// SAFEARRAY for the duration of the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(32)]
        void SetShowFilter(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrObjectIDs);
        
        /// <summary>
        /// Another read/write bool passed as VARIANT_BOOL through its get/put slots.
        /// </summary>
        [DispId(33)] bool RenderMaterials { get; set; }
        
        /// <summary>
        /// The four strings are each copied into a temporary BSTR that the marshaler frees after
        /// the call, and a null string is sent as a null BSTR. The two trailing ints are passed by
        /// value. A failure on the native side surfaces as an exception, not as a return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(34)]
        void ConnectToDatabase(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strServer, 
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strDatabase, 
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strDbUser, 
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strDbPassword, 
                        [In()]
                        int nUserID, 
                        [In()]
                        int nSessionID);
        
        /// <summary>
        /// Get-only bool. Its value comes entirely from the native object and can change between
        /// reads.
        /// </summary>
        [DispId(35)] bool IsConnected { get; }
        
        /// <summary>
        /// The single string argument is sent as a BSTR; null becomes a null BSTR rather than an
        /// empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(36)]
        void Load3D(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strFilter);
        
        /// <summary>
        /// Signed int property, so negative values pass the managed side unchecked.
        /// </summary>
        [DispId(37)] int DetalisationLevel { get; set; }
        
        /// <summary>
        /// The returned VARIANT is converted to a managed object. A SAFEARRAY becomes a managed
        /// array, a scalar becomes its boxed type and VT_EMPTY becomes null, so callers should test
        /// the runtime type before casting.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(38)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetCameraPosition();
        
        /// <summary>
        /// Returns a VARIANT like GetCameraPosition, with the same conversion rules, so the result
        /// can be null or an array depending on what the native side fills in.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(39)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetLastObjectList();
        
        /// <summary>
        /// Takes nothing and returns nothing. Any result it produces has to be read through another
        /// member.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(40)]
        void StartFrameSelection();
        
        /// <summary>
        /// This property and the ones below are plain doubles and bools behind get/put slots. Any
        /// ordering between paired values, such as the two cube sizes, is left to the native
        /// object.
        /// </summary>
        [DispId(41)] double LandLevel { get; set; }
        [DispId(42)] double LowDetailCubeSize { get; set; }
        [DispId(43)] double HighDetailCubeSize { get; set; }
        /// <summary>
        /// This bool and the three below are independent VARIANT_BOOL properties; nothing on the
        /// managed side ties them together.
        /// </summary>
        [DispId(44)] bool LoadAllHighDetail { get; set; }
        [DispId(45)] bool LoadAllLowDetail { get; set; }
        [DispId(46)] bool UseHighDetailMesh { get; set; }
        [DispId(47)] bool UseLowDetailMesh { get; set; }
        [DispId(48)] bool DrawCubesContours { get; set; }
        
        /// <summary>
        /// None of these parameters has [In], but by-value parameters are in-only by default, so
        /// nothing is copied back. The color is a signed int here, unlike the uint colors
        /// elsewhere.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(49)]
        void SetPersonStatus(
                        bool isActive, 
                        int color, 
                        [MarshalAs(UnmanagedType.BStr)]
                        string displayName);
        
        /// <summary>
        /// Passes one int by value; the native object decides what an unknown id does.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(50)]
        void SelectPerson(
                        int PersonID);
        
        /// <summary>
        /// Argument-free; it acts on whatever state the native object holds at the time of the
        /// call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(51)]
        void FocusOnPerson();
        
        /// <summary>
        /// The ids go as a VARIANT and the alpha as a double. The two flags are sent as
        /// VARIANT_BOOL, so each accepts only true or false.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(52)]
        void SetObjectsCorrection(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrObjectsIDs, 
                        [In()]
                        double fAlpha, 
                        [In()]
                        bool bApplyToRender, 
                        [In()]
                        bool bAddToCorrectionList);
        
        /// <summary>
        /// Has the same shape as SetObjectsCorrection with an extra uint color ahead of the alpha.
        /// A color with the top bit set, such as 0xFF000000, fits without a cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(53)]
        void SetObjectsCorrectionColor(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrObjectsIDs, 
                        [In()]
                        uint newColor, 
                        [In()]
                        double fNewAlpha, 
                        [In()]
                        bool bApplyToRender, 
                        [In()]
                        bool bAddToCorrectionList);
        
        /// <summary>
        /// Argument-free and returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(54)]
        void ClearObjectsCorrection();
        
        /// <summary>
        /// A single VARIANT argument; passing null sends VT_EMPTY.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(55)]
        void HideObjects(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrObjectsIDs);
        
        /// <summary>
        /// The file name is sent as a BSTR. Whether the path is relative to anything is decided
        /// natively.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(56)]
        void LoadMeshFromFile(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strFileName);
        
        /// <summary>
        /// Read/write VARIANT_BOOL property; the next one has the same shape.
        /// </summary>
        [DispId(57)] bool EnableCollisionCheck { get; set; }
        [DispId(58)] bool EnableGravity { get; set; }
        
        /// <summary>
        /// Returns a bool converted from VARIANT_BOOL. A native failure HRESULT still throws, so
        /// false and an exception are two separate outcomes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(59)]
        bool PrepareDB();
        
        /// <summary>
        /// One bool goes in and seven doubles come back through out parameters. A call therefore
        /// needs seven receiving variables, for example out var dist followed by six coordinates.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(60)]
        void GetMinDistanceSelected(
                        [In()]
                        bool bDrawDist, 
                        out double fMinDist, 
                        out double fPt1X, 
                        out double fPt1Y, 
                        out double fPt1Z, 
                        out double fPt2X, 
                        out double fPt2Y, 
                        out double fPt2Z);
        
        /// <summary>
        /// Takes seven separate VARIANTs. Nothing on the managed side checks that the arrays have
        /// matching lengths, so a mismatch is seen only by the native method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(61)]
        void ReloadManagedMash(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrObjectsID, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrPtXmin, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrPtXmax, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrPtYmin, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrPtYmax, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrPtZmin, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrPtZmax);
        
        /// <summary>
        /// Both arguments are VARIANTs. A managed byte[] for the second becomes a SAFEARRAY of
        /// VT_UI1, and the marshaler copies the bytes in for the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(62)]
        void ReceiveManagedShape(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object nShapeID, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrBinary);
        
        /// <summary>
        /// Takes the same nUserID and nSessionID pair as ConnectToDatabase, with a single string in
        /// place of the four connection strings.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(63)]
        void ConnectToManagedSource(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strDatabaseName, 
                        [In()]
                        int nUserID, 
                        [In()]
                        int nSessionID);
        
        /// <summary>
        /// Six doubles form two corner points, and the method does not check that each min is below
        /// its max. The final string has no [In] attribute, but as a by-value BSTR it is still
        /// in-only.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(64)]
        void ReceiveMeshFromFile(
                        [In()]
                        int idShape, 
                        [In()]
                        int idObject, 
                        [In()]
                        double ptMinX, 
                        [In()]
                        double ptMinY, 
                        [In()]
                        double ptMinZ, 
                        [In()]
                        double ptMaxX, 
                        [In()]
                        double ptMaxY, 
                        [In()]
                        double ptMaxZ, 
                        [MarshalAs(UnmanagedType.BStr)]
                        string strCacheFileName);
        
        /// <summary>
        /// Read/write VARIANT_BOOL property.
        /// </summary>
        [DispId(65)] bool DrawIsolines { get; set; }
        
        /// <summary>
        /// The third connect method with the trailing nUserID and nSessionID ints; here the first
        /// argument is one BSTR string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(66)]
        void ConnectToSOAPsource(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strConnection, 
                        [In()]
                        int nUserID, 
                        [In()]
                        int nSessionID);
        
        /// <summary>
        /// Read/write string property. The setter sends a BSTR and the getter returns a managed
        /// copy of the native BSTR.
        /// </summary>
        [DispId(67)] string ComponentDir { get; set; }
        /// <summary>
        /// A float, not a double, so a double value needs an explicit cast or an f suffix, for
        /// example 12.5f.
        /// </summary>
        [DispId(68)] float HumanNameTextVisibleDistance { get; set; }
        
        /// <summary>
        /// Argument-free and returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(69)]
        void AskSomething();
        
        /// <summary>
        /// A bool, a BSTR message and a bool, all by value; BeginAskPoints below has the identical
        /// signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(70)]
        void BeginAskObjects(
                        bool bOkButton, 
                        [MarshalAs(UnmanagedType.BStr)]
                        string strMessage, 
                        bool bAutoClose);
        
        /// <summary>
        /// Same parameter list as BeginAskObjects, so the two can be swapped at a call site without
        /// any compile error.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(71)]
        void BeginAskPoints(
                        bool bOkButton, 
                        [MarshalAs(UnmanagedType.BStr)]
                        string strMessage, 
                        bool bAutoClose);
        
        /// <summary>
        /// Two VARIANT_BOOL flags and a BSTR. The string has no [In] attribute but is still
        /// marshaled in-only.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(72)]
        void SetInputDialogMode(
                        [In()]
                        bool bClose, 
                        [In()]
                        bool bCloseWithOk, 
                        [MarshalAs(UnmanagedType.BStr)]
                        string strMessage);
        
        /// <summary>
        /// The file name is sent as a BSTR. Any failure to write the file surfaces as an exception
        /// from the failing HRESULT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(73)]
        void TakeScreenshot(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strFilaeName);
        
        /// <summary>
        /// Argument-free and returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(74)]
        void Redraw3D();
        
        /// <summary>
        /// Returns nothing, so the only outcome visible here is returning or throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(75)]
        void WaitFor3DInitialization();
        
        /// <summary>
        /// Returns a VARIANT_BOOL converted to bool, with no arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(76)]
        bool Is3dInitialized();
        
        /// <summary>
        /// A BSTR font name, an int size and two VARIANT_BOOL style flags. No range check on the
        /// size is made on the managed side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(77)]
        void SetFont(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strFontName, 
                        [In()]
                        int nFontSize, 
                        [In()]
                        bool bBold, 
                        [In()]
                        bool bItalic);
        
        /// <summary>
        /// Takes two VARIANTs. The marshaler puts no restriction on their shape, so their layout is
        /// decided natively, as with the VARIANT returned by GetCameraPosition.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(78)]
        void SetCameraPosition(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object ptCameraPos, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object ptLookAt);
        
        /// <summary>
        /// Takes the entity id as a plain int, the same type as the nEntityID values that the Apply
        /// methods pass by ref.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(79)]
        void RemoveEntity(
                        [In()]
                        int EntId);
        
        /// <summary>
        /// nEntityID is [In, Out] by ref, so the caller's value is sent in and the native result
        /// replaces it afterwards. C# requires it to be assigned first, for example int id = 0;
        /// then ref id. argbColor is a signed int, so a color such as 0xFF000000 must be written
        /// unchecked((int)0xFF000000), which is -16777216.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(80)]
        void ApplyCylinder(
                        [In()]
                        double fRadius, 
                        [In()]
                        double fHeight, 
                        [In()]
                        double fStartX, 
                        [In()]
                        double fStartY, 
                        [In()]
                        double fStartZ, 
                        [In()]
                        double fDirX, 
                        [In()]
                        double fDirY, 
                        [In()]
                        double fDirZ, 
                        [In()]
                        int argbColor, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// Follows the same pattern as ApplyCylinder: a radius, three centre coordinates, an int
        /// color and the by-ref entity id.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(81)]
        void ApplySphere(
                        [In()]
                        double fRadius, 
                        [In()]
                        double fX, 
                        [In()]
                        double fY, 
                        [In()]
                        double fZ, 
                        [In()]
                        int argbColor, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// Two endpoints given as six doubles, then the int color and the by-ref id. No check is
        /// made for coincident endpoints on the managed side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(82)]
        void ApplyLineSegment(
                        [In()]
                        double fX1, 
                        [In()]
                        double fY1, 
                        [In()]
                        double fZ1, 
                        [In()]
                        double fX2, 
                        [In()]
                        double fY2, 
                        [In()]
                        double fZ2, 
                        [In()]
                        int argbColor, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// An origin and two vectors, U and V, each given as three doubles. Nothing here checks
        /// that the vectors are non-zero or independent.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(83)]
        void ApplyRectangle(
                        [In()]
                        double ptOriginX, 
                        [In()]
                        double ptOriginY, 
                        [In()]
                        double ptOriginZ, 
                        [In()]
                        double vtUx, 
                        [In()]
                        double vtUy, 
                        [In()]
                        double vtUz, 
                        [In()]
                        double vtVx, 
                        [In()]
                        double vtVy, 
                        [In()]
                        double vtVz, 
                        [In()]
                        int argbColor, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// Unlike the other Apply methods, it takes no color: the text and origin come first, then
        /// a bool and the by-ref id.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(84)]
        void ApplyText(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strText, 
                        [In()]
                        double ptOriginX, 
                        [In()]
                        double ptOriginY, 
                        [In()]
                        double ptOriginZ, 
                        [In()]
                        bool bCloseButton, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// Has sixteen positional parameters, including three triples that are easy to swap. Named
        /// arguments at the call site guard against silent mix-ups, since every value is a double.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(85)]
        void ApplyCone(
                        [In()]
                        double fRadius1, 
                        [In()]
                        double fRadius2, 
                        [In()]
                        double fHeight, 
                        [In()]
                        double ptOriginX, 
                        [In()]
                        double ptOriginY, 
                        [In()]
                        double ptOriginZ, 
                        [In()]
                        double vtDirectionX, 
                        [In()]
                        double vtDirectionY, 
                        [In()]
                        double vtDirectionZ, 
                        [In()]
                        double vtOrientationX, 
                        [In()]
                        double vtOrientationY, 
                        [In()]
                        double vtOrientationZ, 
                        [In()]
                        double fOffsetX, 
                        [In()]
                        double fOffsetY, 
                        [In()]
                        int argbColor, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// Has two radii, an origin and a normal vector, then the color and the id. The normal is
        /// not normalized on the managed side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(86)]
        void ApplyTorus(
                        [In()]
                        double fRadiusInner, 
                        [In()]
                        double fRadiusOuter, 
                        [In()]
                        double ptOriginX, 
                        [In()]
                        double ptOriginY, 
                        [In()]
                        double ptOriginZ, 
                        [In()]
                        double vtNormalX, 
                        [In()]
                        double vtNormalY, 
                        [In()]
                        double vtNormalZ, 
                        [In()]
                        int argbColor, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// Adds an angle and an orientation vector to the ApplyTorus parameters. The unit of fAngle
        /// is not fixed by the signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(87)]
        void ApplyTorusArc(
                        [In()]
                        double fRadiusInner, 
                        [In()]
                        double fRadiusOuter, 
                        [In()]
                        double fAngle, 
                        [In()]
                        double ptOriginX, 
                        [In()]
                        double ptOriginY, 
                        [In()]
                        double ptOriginZ, 
                        [In()]
                        double vtNormalX, 
                        [In()]
                        double vtNormalY, 
                        [In()]
                        double vtNormalZ, 
                        [In()]
                        double vtOrientationX, 
                        [In()]
                        double vtOrientationY, 
                        [In()]
                        double vtOrientationZ, 
                        [In()]
                        int argbColor, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// Has the same geometry parameters as ApplyCylinder, but the int before the by-ref id is
        /// listenEvents instead of a color.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(88)]
        void ApplyDimensionalCylinder(
                        [In()]
                        double fRadius, 
                        [In()]
                        double fHeight, 
                        [In()]
                        double fStartX, 
                        [In()]
                        double fStartY, 
                        [In()]
                        double fStartZ, 
                        [In()]
                        double fDirX, 
                        [In()]
                        double fDirY, 
                        [In()]
                        double fDirZ, 
                        [In()]
                        int listenEvents, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// The dimensional counterpart of ApplySphere, with listenEvents in place of the color.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(89)]
        void ApplyDimensionalSphere(
                        [In()]
                        double fRadius, 
                        [In()]
                        double fOriginX, 
                        [In()]
                        double fOriginY, 
                        [In()]
                        double fOriginZ, 
                        [In()]
                        int listenEvents, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// The text string sits between the coordinates and listenEvents, unlike ApplyText, where
        /// the string comes first.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(90)]
        void ApplyTextComment(
                        [In()]
                        double fOriginX, 
                        [In()]
                        double fOriginY, 
                        [In()]
                        double fOriginZ, 
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strText, 
                        [In()]
                        int listenEvents, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// Two points as six doubles, then listenEvents and the by-ref id; the same layout as
        /// ApplyLineSegment apart from the int's role.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(91)]
        void Apply2PointsDimension(
                        [In()]
                        double pt1x, 
                        [In()]
                        double pt1y, 
                        [In()]
                        double pt1z, 
                        [In()]
                        double pt2x, 
                        [In()]
                        double pt2y, 
                        [In()]
                        double pt2z, 
                        [In()]
                        int listenEvents, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// Two BSTR strings, a file and a language id, both in-only.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(92)]
        void LoadLocalization(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strLocalizationFile, 
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strLanguageId);
        
        /// <summary>
        /// The last parameter is a double, not a bool, so callers pass a numeric value. The color
        /// is a signed int with the same unchecked-cast rule as the Apply methods.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(93)]
        void SetEntityColor(
                        [In()]
                        int nEntID, 
                        [In()]
                        int argbColor, 
                        [In()]
                        double fAlwaysOnTop);
        
        /// <summary>
        /// Takes an entity id and a sub-id, then a distance, two signed int colors and a
        /// VARIANT_BOOL visibility flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(94)]
        void ApplyTextSettings(
                        [In()]
                        int nEntID, 
                        [In()]
                        int nEntSubId, 
                        [In()]
                        double fDistance, 
                        [In()]
                        int argbTextColor, 
                        [In()]
                        int argbFrameColor, 
                        [In()]
                        bool bVisible);
        
        /// <summary>
        /// The ids go as a VARIANT and the flag as a VARIANT_BOOL, which lets one method both set
        /// and clear.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(95)]
        void SetSelectedEntities(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object entIds, 
                        [In()]
                        bool bValue);
        
        /// <summary>
        /// Takes the entity id as a VARIANT, unlike RemoveEntity, which takes a plain int. A boxed
        /// int, or an array, is accepted at compile time.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(96)]
        void FocusOnEntity(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object EntId);
        
        /// <summary>
        /// A single VARIANT of points; its expected layout is decided only by the native method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(97)]
        void FocusOnPoints(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrPoints);
        
        /// <summary>
        /// The two out objects are converted from VARIANTs after the call returns. SAFEARRAYs
        /// arrive as managed arrays and VT_EMPTY as null, so each result should be type-checked
        /// before use.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(98)]
        void TransformSelectedShapes(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object matrix, 
                        [In()]
                        bool bReturnNewSizes, 
                        [MarshalAs(UnmanagedType.Struct)]
                        out object arrResShapesIDs, 
                        [MarshalAs(UnmanagedType.Struct)]
                        out object arrResNewExtents);
        
        /// <summary>
        /// Three id VARIANTs go in and one extents VARIANT comes out. Nothing on the managed side
        /// checks that the old and new id arrays match in length.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(99)]
        void TransformCopySelectedShapes(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object matrix, 
                        [In()]
                        bool bReturnNewSizes, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrShapesIDsOld, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrShapesIDsNew, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrObjectsIDsNew, 
                        [MarshalAs(UnmanagedType.Struct)]
                        out object arrResNewExtents);
        
        /// <summary>
        /// Has a base point and a text point as six doubles, then the text, listenEvents and the
        /// by-ref id.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(100)]
        void ApplyTagComment(
                        [In()]
                        double ptBaseX, 
                        [In()]
                        double ptBaseY, 
                        [In()]
                        double ptBaseZ, 
                        [In()]
                        double ptTextX, 
                        [In()]
                        double ptTextY, 
                        [In()]
                        double ptTextZ, 
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strText, 
                        [In()]
                        int listenEvents, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// Has seventeen positional parameters: three points, a normal vector, a radius, a bool, a
        /// string, listenEvents and the id. Named arguments help keep the many doubles in order.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(101)]
        void ApplyAngleDimension(
                        [In()]
                        double ptCenterX, 
                        [In()]
                        double ptCenterY, 
                        [In()]
                        double ptCenterZ, 
                        [In()]
                        double pt1x, 
                        [In()]
                        double pt1y, 
                        [In()]
                        double pt1z, 
                        [In()]
                        double pt2x, 
                        [In()]
                        double pt2y, 
                        [In()]
                        double pt2z, 
                        [In()]
                        double vtNormalX, 
                        [In()]
                        double vtNormalY, 
                        [In()]
                        double vtNormalZ, 
                        [In()]
                        double fRadius, 
                        [In()]
                        bool bBiggerAngle, 
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strText, 
                        [In()]
                        int listenEvents, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// Takes an id VARIANT and a matrices VARIANT, and returns new extents through an out
        /// VARIANT converted like the outputs of TransformSelectedShapes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(102)]
        void TransformSelectedShapesSeparately(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrShapesIDs, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrMatrices, 
                        [MarshalAs(UnmanagedType.Struct)]
                        out object arrResNewExtents);
        
        /// <summary>
        /// A VARIANT_BOOL switch and a double distance, both passed by value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(103)]
        void SetAvatarView(
                        [In()]
                        bool bEnabled, 
                        [In()]
                        double fViewDistanse);
        
        /// <summary>
        /// Signed int property; negative values are not rejected on the managed side.
        /// </summary>
        [DispId(104)] int LoggingLevel { get; set; }
        
        /// <summary>
        /// All three arguments are in-only VARIANTs and nothing comes back. Any result of the
        /// calculation has to be read through another member.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(105)]
        void StartCalcMinDistance(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrSet1, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrSet2, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrMinDistSqr);
        
        /// <summary>
        /// Read/write VARIANT_BOOL property.
        /// </summary>
        [DispId(106)] bool DrawExtents { get; set; }
        
        /// <summary>
        /// The ids go as a VARIANT, followed by three VARIANT_BOOL flags around a uint color, which
        /// takes values up to 4294967295 without a cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(107)]
        void AddSpecialSelectedShapes(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrObjectsIDs, 
                        [In()]
                        bool bChangeColor, 
                        [In()]
                        uint nColor, 
                        [In()]
                        bool bWireFrame, 
                        [In()]
                        bool bIntersect);
        
        /// <summary>
        /// The uint color sits between two VARIANT_BOOL flags, the same pairing used in
        /// AddSpecialSelectedShapes.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(108)]
        void SetWorldUnselectedDecoration(
                        [In()]
                        bool bColor, 
                        [In()]
                        uint nColor, 
                        [In()]
                        bool bWireFrame);
        
        /// <summary>
        /// Three VARIANTs for ids and mesh data, then a base point as three doubles. A byte[] mesh
        /// would be marshaled as a SAFEARRAY of VT_UI1.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(109)]
        void BeginAskShapeInsertation(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object nObjectID, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object nShapeID, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object pPackedMesh, 
                        [In()]
                        double ptBaseX, 
                        [In()]
                        double ptBaseY, 
                        [In()]
                        double ptBaseZ);
        
        /// <summary>
        /// All four arguments are VARIANTs, including the transform, so its layout is decided only
        /// by the native method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(110)]
        void AddStaticWorldObject(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object nObjectID, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object nShapeID, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object pPackedMesh, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object mtTransform);
        
        /// <summary>
        /// Argument-free and returns nothing; it either returns or throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(111)]
        void WaitForEngine();
        
        /// <summary>
        /// Has two points, an int type, a string, listenEvents and the by-ref id. Like the other
        /// Apply methods, the id must be assigned before the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(112)]
        void ApplyCameraEnt(
                        [In()]
                        double ptOriginX, 
                        [In()]
                        double ptOriginY, 
                        [In()]
                        double ptOriginZ, 
                        [In()]
                        double ptDestX, 
                        [In()]
                        double ptDestY, 
                        [In()]
                        double ptDestZ, 
                        [In()]
                        int nType, 
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strText, 
                        [In()]
                        int listenEvents, 
                        [In()]
                        [Out()]
                        ref int nEntityID);
        
        /// <summary>
        /// Returns a C# long, a 64-bit signed integer, whatever the process bitness. Converting it
        /// to a pointer-sized value in a 32-bit process would truncate it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(113)]
        long GetEngineInstance();
        
        /// <summary>
        /// Signed int property passed unchanged through its get/put slots.
        /// </summary>
        [DispId(114)] int CursorOverride { get; set; }
        
        /// <summary>
        /// Two BSTR strings and an int. The unit of nTimeOut is not fixed by the signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(115)]
        void TakeReportScreenshot(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strFileName, 
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strModelFilter, 
                        [In()]
                        int nTimeOut);
        
        /// <summary>
        /// A single in-only BSTR argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(116)]
        void SetCode(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string code);
        
        /// <summary>
        /// Returns a VARIANT_BOOL converted to bool. A failing HRESULT still throws, so false is a
        /// separate outcome from an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(117)]
        bool StartVideoRecord(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strDestFileName, 
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strCodecOptions, 
                        [In()]
                        int nFps);
        
        /// <summary>
        /// Returns a plain int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(118)]
        int StopVideoRecord();
        
        /// <summary>
        /// Both values come back through out parameters. The BSTR is copied into a managed string
        /// and freed by the marshaler, and a null BSTR arrives as null.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(119)]
        void GetVideoRecordState(
                        out int pRecTime, 
                        [MarshalAs(UnmanagedType.BStr)]
                        out string pstrError);
        
        /// <summary>
        /// pstrCodecOptions is [In, Out]: the caller's string is sent as a BSTR and then replaced
        /// by whatever BSTR the native side returns. pParentWindow is a long, so an IntPtr handle
        /// has to be passed as handle.ToInt64().
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(120)]
        void ShowVideoCodecOptions(
                        [In(), Out()]
                        [MarshalAs(UnmanagedType.BStr)]
                        ref string pstrCodecOptions, 
                        [MarshalAs(UnmanagedType.BStr)]
                        out string pstrFileExtention, 
                        [In()]
                        long pParentWindow);
        
        /// <summary>
        /// Read/write VARIANT_BOOL property; the next one has the same shape.
        /// </summary>
        [DispId(121)] bool Mode2D { get; set; }
        [DispId(122)] bool ShowLineWeight { get; set; }
        
        /// <summary>
        /// Takes an int id and a BSTR name and returns a BSTR converted to a managed string, which
        /// can be null if the native side returns a null BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(123)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetParamValueFromObjectId(
                        [In()]
                        int idObject, 
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string paramName);
        
        /// <summary>
        /// The reverse pairing of GetParamValueFromObjectId: two strings go in and an int comes
        /// back.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(124)]
        int GetObjectIdFromParamValue(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string paramName, 
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string paramValue);
        
        /// <summary>
        /// A single VARIANT of ids. The next two methods take the same argument shape.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(125)]
        void SetVisibleLandSurfaces(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrLandsIds);
        
        /// <summary>
        /// Has the same single-VARIANT signature as SetVisibleLandSurfaces.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(126)]
        void SetSelectedLandSurfaces(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrLandsIds);
        
        /// <summary>
        /// Has the same single-VARIANT signature as the two methods above.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(127)]
        void FocusOnLandSurfaces(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrLandsIds);
        
        /// <summary>
        /// Two BSTR strings, a name and a filter, followed by a VARIANT_BOOL flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(128)]
        void SetAdditionalObjectsFilter(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string filterName, 
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string filter, 
                        [In()]
                        bool bForbidClipping);
        
        /// <summary>
        /// Takes no inputs and returns two out VARIANTs, converted like other VARIANT results.
        /// Check each for null or an array before indexing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(129)]
        void GetAdditionalObjectsFiltersInfo(
                        [MarshalAs(UnmanagedType.Struct)]
                        out object arrResStrings, 
                        [MarshalAs(UnmanagedType.Struct)]
                        out object arrResStatuses);
        
        /// <summary>
        /// Has nineteen positional parameters: two flags, a centre, two axis vectors, six extents,
        /// an int mode and a string. The six extent doubles are easy to transpose, so named
        /// arguments help.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(130)]
        void SetClipBox(
                        [In()]
                        bool bEnabled, 
                        [In()]
                        bool bShowButton, 
                        [In()]
                        double ptCenterX, 
                        [In()]
                        double ptCenterY, 
                        [In()]
                        double ptCenterZ, 
                        [In()]
                        double vtXX, 
                        [In()]
                        double vtXY, 
                        [In()]
                        double vtXZ, 
                        [In()]
                        double vtYX, 
                        [In()]
                        double vtYY, 
                        [In()]
                        double vtYZ, 
                        [In()]
                        double minusX, 
                        [In()]
                        double plusX, 
                        [In()]
                        double minusY, 
                        [In()]
                        double plusY, 
                        [In()]
                        double minusZ, 
                        [In()]
                        double plusZ, 
                        [In()]
                        int nClipMode, 
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strText);
        
        /// <summary>
        /// Read/write VARIANT_BOOL property.
        /// </summary>
        [DispId(131)] bool ViewerDefaultMenu { get; set; }
        
        /// <summary>
        /// Takes the same three in-only VARIANTs as StartCalcMinDistance plus an int typeFlag, and
        /// like it returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(132)]
        void StartCalcMinDistancePlane(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrSet1, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrSet2, 
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrMinDistSqr, 
                        [In()]
                        int typeFlag);
        
        /// <summary>
        /// Read/write VARIANT_BOOL property.
        /// </summary>
        [DispId(133)] bool bViewFPS { get; set; }
        
        /// <summary>
        /// Reports its result through an out int rather than a return value. After a thrown
        /// exception, res cannot be read.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(134)]
        void Load3DXPG(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string strFilter, 
                        [In()]
                        int obj_cat_id, 
                        [In()]
                        double fX, 
                        [In()]
                        double fY, 
                        [In()]
                        double fZ, 
                        out int res);
        
        /// <summary>
        /// Takes a VARIANT and a point as three doubles, and returns a VARIANT through an out
        /// parameter that may arrive as null or an array.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(135)]
        void HeightPoint(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrSet, 
                        [In()]
                        double point_x, 
                        [In()]
                        double point_y, 
                        [In()]
                        double point_z, 
                        [MarshalAs(UnmanagedType.Struct)]
                        out object arrOut);
        
        /// <summary>
        /// Its only parameter is an out VARIANT, so the call takes no inputs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(136)]
        void TestPointHeight(
                        [MarshalAs(UnmanagedType.Struct)]
                        out object arrOut);
        
        /// <summary>
        /// Argument-free and returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(137)]
        void ClearTmpXpgMesh();
        
        /// <summary>
        /// An int id, three doubles and a scale go in, and an int result code comes back through
        /// out.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(138)]
        void XPGMeshSetParam(
                        [In()]
                        int obj_id, 
                        [In()]
                        double fX, 
                        [In()]
                        double fY, 
                        [In()]
                        double fZ, 
                        [In()]
                        double scale, 
                        out int res_code);
        
        /// <summary>
        /// A BSTR path and an int category go in, and an int result comes back through out, as in
        /// Load3DXPG.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(139)]
        void LoadXPGXMesh(
                        [In()]
                        [MarshalAs(UnmanagedType.BStr)]
                        string sPath, 
                        [In()]
                        int nCat_id, 
                        out int res);
        
        /// <summary>
        /// This property and the thirteen below it are independent read/write VARIANT_BOOL
        /// properties with consecutive DispIds from 140 to 153. Each one occupies its own get/put
        /// pair of vtable slots in this order.
        /// </summary>
        [DispId(140)] bool bPartName { get; set; }
        [DispId(141)] bool bPartTag { get; set; }
        [DispId(142)] bool bPartManufacturer { get; set; }
        [DispId(143)] bool bPartMaterial { get; set; }
        [DispId(144)] bool bExplNuber { get; set; }
        [DispId(145)] bool bBom_Number { get; set; }
        [DispId(146)] bool bSite_Building_Number { get; set; }
        [DispId(147)] bool bSite_Building { get; set; }
        [DispId(148)] bool bProject_Cheking_Date { get; set; }
        [DispId(149)] bool bProject_Cheking_Filename { get; set; }
        [DispId(150)] bool bProject_Cheking_Name { get; set; }
        [DispId(151)] bool bToolEnableFullString { get; set; }
        [DispId(152)] bool bToolObjName { get; set; }
        [DispId(153)] bool bToolEnable { get; set; }
        /// <summary>
        /// A double property passed unchanged through its get/put slots.
        /// </summary>
        [DispId(154)] double VisualizationFactor { get; set; }
        /// <summary>
        /// Read/write VARIANT_BOOL property.
        /// </summary>
        [DispId(155)] bool GenerateCurves { get; set; }
        
        /// <summary>
        /// Takes a byte style (0 to 255), passed unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(156)]
        void SetVisualStyle(
                        [In()]
                        byte style);
        
        /// <summary>
        /// Argument-free and returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(157)]
        void RestoreHiddenShapes();
        
        /// <summary>
        /// Another byte argument. It is separate from the byte-typed IsOrthoPorjection property,
        /// and the managed side does not tie the two together.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(158)]
        void SetProjectionType(
                        [In()]
                        byte style);
        
        /// <summary>
        /// Signed int property with no managed range check.
        /// </summary>
        [DispId(159)] int LightLevel { get; set; }
        
        /// <summary>
        /// Takes a byte mode (0 to 255), passed unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(160)]
        void SetClipSpaceMode(
                        [In()]
                        byte mode);
        
        /// <summary>
        /// A single VARIANT of points; a managed double[] would be marshaled as a SAFEARRAY of
        /// VT_R8.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(161)]
        void ClipSpaceOnExtents(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrPoints);
        
        /// <summary>
        /// A single in-only VARIANT argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(162)]
        void SetShowRawPublications(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object publuications);
        
        /// <summary>
        /// A single in-only VARIANT of options.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(163)]
        void SetRawPublicationOptions(
                        [In()]
                        [MarshalAs(UnmanagedType.Struct)]
                        object arrOptions);
        
        /// <summary>
        /// A double property passed unchanged through its get/put slots.
        /// </summary>
        [DispId(164)] double SubstitutionMaxSize { get; set; }
    }
}
