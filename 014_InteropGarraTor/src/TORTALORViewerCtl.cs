/*
 * Declares the managed side of a COM viewer control's events: delegate types for several of them,
 * an event interface tied by ComEventInterface to the source interface and its provider class, and
 * a coclass interface joining the control's main interface with those events, so the control can
 * be created with new and its events handled with +=.
 */
namespace Interop.GarraTor
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComVisible(false) keeps these managed-only delegates out of what COM sees.
    /// </summary>
    [ComVisible(false)]
    public delegate void _INWEViewerCtlEvents_OnObjectPickedEventHandler([In(), MarshalAs(UnmanagedType.Struct)] object nObjectID);

    [ComVisible(false)]
    public delegate void _INWEViewerCtlEvents_OnChangeStatusEventHandler([In(), MarshalAs(UnmanagedType.Struct)] object status);

    [ComVisible(false)]
    public delegate void _INWEViewerCtlEvents_OnManagedShapeRequestEventHandler([In(), MarshalAs(UnmanagedType.Struct)] object nShapeID);

    /// <summary>
    /// The handler returns the minimum and maximum X, Y and Z through six out parameters; C#
    /// requires it to assign all six.
    /// </summary>
    [ComVisible(false)]
    public delegate void _INWEViewerCtlEvents_GetModelExtentsEventHandler([In(), MarshalAs(UnmanagedType.BStr)] string pszFilter, out double valMinX, out double valMinY, out double valMinZ, out double valMaxX, out double valMaxY, out double valMaxZ);

    /// <summary>
    /// The result and the move vector arrive as VARIANTs; bAborted is out, so every handler must
    /// set it before returning.
    /// </summary>
    [ComVisible(false)]
    public delegate void _INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler([In(), MarshalAs(UnmanagedType.Struct)] object arrResult, [In(), MarshalAs(UnmanagedType.Struct)] object varWorldMoveVector, [In()] int nPercent, out bool bAborted);

    [ComVisible(false)]
    public delegate void _INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler([In(), MarshalAs(UnmanagedType.Struct)] object nProjType);

    /// <summary>
    /// Adding a handler to any of these events goes through the provider class named here, which
    /// connects to the control's source interface.
    /// </summary>
    [ComEventInterface(typeof(_INWEViewerCtlEvents), typeof(_INWEViewerCtlEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _INWEViewerCtlEvents_Event
    {
        event _INWEViewerCtlEvents_OnObjectPickedEventHandler OnObjectPicked;
        event _INWEViewerCtlEvents_OnChangeStatusEventHandler OnChangeStatus;
        event _INWEViewerCtlEvents_OnContextMenuUpEventHandler OnContextMenuUp;
        event _INWEViewerCtlEvents_OnContextMenuDownEventHandler OnContextMenuDown;
        event _INWEViewerCtlEvents_OnManagedShapeRequestEventHandler OnManagedShapeRequest;
        event _INWEViewerCtlEvents_DownloadShapesEventHandler DownloadShapes;
        event _INWEViewerCtlEvents_CountShapesSizeEventHandler CountShapesSize;
        event _INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler GetModelHasLowDetailMesh;
        event _INWEViewerCtlEvents_GetModelExtentsEventHandler GetModelExtents;
        event _INWEViewerCtlEvents_OnPointPickedEventHandler OnPointPicked;
        event _INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler OnMinDistanceCalculated;
        event _INWEViewerCtlEvents_OnControlCreatedEventHandler OnControlCreated;
        event _INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler OnHelperViewTypeMenu;
        event _INWEViewerCtlEvents_OnHelperVisualStyleMenuEventHandler OnHelperVisualStyleMenu;
    }

    /// <summary>
    /// With ComImport and CoClass, new TORTALORViewerCtl() creates a TORTALORViewerCtlClass and
    /// returns it through this interface.
    /// </summary>
    [ComImport()]
    [Guid("5526AD2D-05E8-4C08-80F1-63A469A41569")]
    [CoClass(typeof(TORTALORViewerCtlClass))]
    public interface TORTALORViewerCtl : INWEViewerCtl, _INWEViewerCtlEvents_Event
    {
    }
}
