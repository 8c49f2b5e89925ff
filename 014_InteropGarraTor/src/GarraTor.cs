/*
 * Declares the managed side of a COM event contract: a dispatch-only source interface whose
 * methods a viewer control calls on its sink, delegate types that copy some of those method
 * signatures, and integer enums whose values mirror the COM type library. Nothing here holds state
 * or runs logic. The runtime routes each call through IDispatch by DispId, so DispIds, parameter
 * order and marshaling kinds must stay exactly as the COM side defines them. Handlers hand data
 * back to the control through out parameters, which is how queries such as shape counts and model
 * extents get their answers.
 */
namespace Interop.GarraTor
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// ComImport with this Guid tells the runtime that the interface is defined in COM rather than
    /// here. InterfaceIsIDispatch means calls arrive through IDispatch::Invoke, so member names can
    /// change freely but each DispId is the binding key and must not be renumbered.
    /// </summary>
    [Guid("DADB9E1D-E0D7-4EDB-A559-E52032AACB67")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport()]
    public interface _INWEViewerCtlEvents
    {
        
        /// <summary>
        /// A parameter marshaled as UnmanagedType.Struct arrives as a VARIANT boxed into object, so
        /// the handler must test or convert its runtime type itself.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnObjectPicked([In(), MarshalAs(UnmanagedType.Struct)] object nObjectID);
        
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnChangeStatus([In(), MarshalAs(UnmanagedType.Struct)] object status);
        
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnContextMenuUp();
        
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnContextMenuDown();
        
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnManagedShapeRequest([In(), MarshalAs(UnmanagedType.Struct)] object nShapeID);
        
        /// <summary>
        /// Takes the same ten inputs as CountShapesSize but has no out parameters, so nothing flows
        /// back to the control from this call; the filter string is marshaled as a BSTR.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void DownloadShapes([In()] int nUser, [In()] int nSession, [In(), MarshalAs(UnmanagedType.BStr)] string pszFilter, [In()] int nDetalizationLevel, [In()] double valMinX, [In()] double valMinY, [In()] double valMinZ, [In()] double valMaxX, 
                            [In()] double valMaxY, [In()] double valMaxZ);
        
        /// <summary>
        /// C# requires a handler to assign both nShapes and nShapesSize before returning, and the
        /// caller receives whatever values it writes.
        /// </summary>
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void CountShapesSize([In()] int nUser, [In()] int nSession, [In(), MarshalAs(UnmanagedType.BStr)] string pszFilter, [In()] int nDetalizationLevel, [In()] double valMinX, [In()] double valMinY, [In()] double valMinZ, [In()] double valMaxX, 
                             [In()] double valMaxY, [In()] double valMaxZ, out int nShapes, out int nShapesSize);
        
        /// <summary>
        /// The handler's answer travels back only through bResult, since the method returns void.
        /// </summary>
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void GetModelHasLowDetailMesh(out bool bResult);
        
        /// <summary>
        /// All six extents are out parameters, so the handler fills every one and the caller reads
        /// them after the call.
        /// </summary>
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void GetModelExtents([In(), MarshalAs(UnmanagedType.BStr)] string pszFilter, out double valMinX, out double valMinY, out double valMinZ, out double valMaxX, out double valMaxY, 
                             out double valMaxZ);
        
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnPointPicked([In()] double valX, [In()] double valY, [In()] double valZ);
        
        /// <summary>
        /// The first two arguments arrive as VARIANTs, while bAborted is written by the handler and
        /// read by the control.
        /// </summary>
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnMinDistanceCalculated([In(), MarshalAs(UnmanagedType.Struct)] object arrResult, [In(), MarshalAs(UnmanagedType.Struct)] object varWorldMoveVector, [In()] int nPercent, out bool bAborted);
        
        /// <summary>
        /// Here too, the result goes back to the caller only through the out flag.
        /// </summary>
        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnControlCreated(out bool bInit3D);
        
        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnHelperViewTypeMenu([In(), MarshalAs(UnmanagedType.Struct)] object nProjType);
        
        [DispId(15)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnHelperVisualStyleMenu();
    }

    /// <summary>
    /// For a handler of this type to bind to CountShapesSize, the parameter list must match that
    /// method exactly, out parameters included. ComVisible(false) keeps the delegate from being
    /// exposed to COM.
    /// </summary>
    [ComVisible(false)]
    public delegate void _INWEViewerCtlEvents_CountShapesSizeEventHandler([In()] int nUser, [In()] int nSession, [In(), MarshalAs(UnmanagedType.BStr)] string pszFilter, [In()] int nDetalizationLevel, [In()] double valMinX, [In()] double valMinY, [In()] double valMinZ, [In()] double valMaxX, 
                                                                          [In()] double valMaxY, [In()] double valMaxZ, out int nShapes, out int nShapesSize);

    /// <summary>
    /// Mirrors DownloadShapes argument for argument, with the same BSTR marshaling on the filter.
    /// </summary>
    [ComVisible(false)]
    public delegate void _INWEViewerCtlEvents_DownloadShapesEventHandler([In()] int nUser, [In()] int nSession, [In(), MarshalAs(UnmanagedType.BStr)] string pszFilter, [In()] int nDetalizationLevel, [In()] double valMinX, [In()] double valMinY, [In()] double valMinZ, [In()] double valMaxX, 
                                                                         [In()] double valMaxY, [In()] double valMaxZ);

    /// <summary>
    /// Keeps the out bool of GetModelHasLowDetailMesh, so a handler can return its answer.
    /// </summary>
    [ComVisible(false)]
    public delegate void _INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler(out bool bResult);

    [ComVisible(false)]
    public delegate void _INWEViewerCtlEvents_OnContextMenuDownEventHandler();

    [ComVisible(false)]
    public delegate void _INWEViewerCtlEvents_OnContextMenuUpEventHandler();

    /// <summary>
    /// Mirrors OnControlCreated, including its out flag.
    /// </summary>
    [ComVisible(false)]
    public delegate void _INWEViewerCtlEvents_OnControlCreatedEventHandler(out bool bInit3D);

    [ComVisible(false)]
    public delegate void _INWEViewerCtlEvents_OnHelperVisualStyleMenuEventHandler();

    /// <summary>
    /// Mirrors OnPointPicked, with three doubles passed by value.
    /// </summary>
    [ComVisible(false)]
    public delegate void _INWEViewerCtlEvents_OnPointPickedEventHandler([In()] double valX, [In()] double valY, [In()] double valZ);
    
    /// <summary>
    /// Explicit values pin each member to the integer the type library assigns. Casting an incoming
    /// number yields the matching member, so renumbering or reordering here would silently change
    /// its meaning.
    /// </summary>
    public enum __MIDL___MIDL_itf_TORTALORViewerComponent_0000_0001_0001
    {
        
        stLoaded = 0,
        
        stMeshUpdating = 1,
        
        stMeshUpdated = 2,
        
        stFatalError = 3,
        
        stInitialized3D = 4,
        
        stOnSelectedWithFrame = 5,
        
        stStartTransferPersonInfo = 6,
        
        stStopTransferPersonInfo = 7,
        
        stPersonListUpdated = 8,
        
        stLicError = 9,
        
        stOkClickUI = 10,
        
        stCancelClickUI = 11,
        
        stClipModeClickUI = 12,
    }
    
    /// <summary>
    /// The values run contiguously from 0 to 21, and an integer outside that range still casts to
    /// this type without error, so callers must check it themselves.
    /// </summary>
    public enum __MIDL___MIDL_itf_TORTALORViewerComponent_0000_0001_0002
    {
        
        pjViewTop = 0,
        
        pjViewFront = 1,
        
        pjViewLeft = 2,
        
        pjViewRight = 3,
        
        pjViewBack = 4,
        
        pjViewBottom = 5,
        
        pjViewSWTop = 6,
        
        pjViewSETop = 7,
        
        pjViewNWTop = 8,
        
        pjViewNETop = 9,
        
        pjViewSWBottom = 10,
        
        pjViewSEBottom = 11,
        
        pjViewNWBottom = 12,
        
        pjViewNEBottom = 13,
        
        pjViewSW = 14,
        
        pjViewSE = 15,
        
        pjViewNW = 16,
        
        pjViewNE = 17,
        
        pjViewFrontTop = 18,
        
        pjViewLeftTop = 19,
        
        pjViewRightTop = 20,
        
        pjViewBackTop = 21,
    }
    
    /// <summary>
    /// Five members numbered 0 to 4; these values must match the COM definitions as they stand.
    /// </summary>
    public enum __MIDL___MIDL_itf_TORTALORViewerComponent_0000_0001_0003
    {
        
        cmEye = 0,
        
        cmHand = 1,
        
        cmOrbit = 2,
        
        cmSpin = 3,
        
        cmMouseFly = 4,
    }
    
    /// <summary>
    /// Zero is eObjNone, which is also what a default-initialized field of this type holds.
    /// </summary>
    public enum __MIDL___MIDL_itf_TORTALORViewerComponent_0000_0001_0004
    {
        
        eObjNone = 0,
        
        eObjModel = 1,
        
        eObjDynamic = 2,
        
        eObjLand = 3,
    }

    /// <summary>
    /// Zero is eNoEvents, so a default value of this enum means no event.
    /// </summary>
    public enum __MIDL___MIDL_itf_TORTALORViewerComponent_0000_0001_0005
    {
        
        eNoEvents = 0,
        
        eOnPick = 1,
        
        eOnChildClosedClick = 2,
        
        eOnChildInfoClick = 3,
        
        eOnLandPick = 4,
    }

    public enum __MIDL___MIDL_itf_TORTALORViewerComponent_0000_0001_0006
    {
        
        /// <summary>
        /// -1 lies outside the 0 to 11 range used by the actual cursor members, so it can mark "no
        /// override" without colliding with any of them.
        /// </summary>
        eCursorNoOverride = -1,
        
        eCursorNormal = 0,
        
        eCursorCross = 1,
        
        eCursorHand = 2,
        
        eCursorHand2 = 3,
        
        eCursorNo = 4,
        
        eCursorSizeAll = 5,
        
        eCursorSizeNESW = 6,
        
        eCursorSizeNS = 7,
        
        eCursorSizeNWSE = 8,
        
        eCursorSizeWE = 9,
        
        eCursorUpArrow = 10,
        
        /// <summary>
        /// eCursorWait is the highest value; a new member must take a number the COM side also
        /// defines.
        /// </summary>
        eCursorWait = 11,
    }
}
