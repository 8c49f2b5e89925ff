/*
 * Receives the viewer control's events through its implementation of _INWEViewerCtlEvents and
 * passes each one to a matching public delegate field. Code in the same assembly creates the sink
 * through its internal constructor and stores handlers in those fields. It also keeps an int in
 * m_dwCookie alongside them. When an event arrives, its method checks the field for null and, if a
 * handler is set, calls it with the arguments unchanged. Events that return data through out
 * parameters first write zero or false, so the caller still gets a defined value when no handler
 * is attached.
 */
namespace Interop.GarraTor
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// FHidden hides the type in type library listings. ClassInterfaceType.None means COM gets no
    /// generated class interface, so it sees only the event interface this class implements.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden), System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.None)]
    public sealed class _INWEViewerCtlEvents_SinkHelper : _INWEViewerCtlEvents
    {
        /// <summary>
        /// There is one field per event, and null means no handler. If a combined multicast
        /// delegate is stored, each of its handlers runs in order for a single event.
        /// </summary>
        public _INWEViewerCtlEvents_OnObjectPickedEventHandler m_OnObjectPickedDelegate;
        public _INWEViewerCtlEvents_OnChangeStatusEventHandler m_OnChangeStatusDelegate;
        public _INWEViewerCtlEvents_OnContextMenuUpEventHandler m_OnContextMenuUpDelegate;
        public _INWEViewerCtlEvents_OnContextMenuDownEventHandler m_OnContextMenuDownDelegate;
        public _INWEViewerCtlEvents_OnManagedShapeRequestEventHandler m_OnManagedShapeRequestDelegate;
        public _INWEViewerCtlEvents_DownloadShapesEventHandler m_DownloadShapesDelegate;
        public _INWEViewerCtlEvents_CountShapesSizeEventHandler m_CountShapesSizeDelegate;
        public _INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler m_GetModelHasLowDetailMeshDelegate;
        public _INWEViewerCtlEvents_GetModelExtentsEventHandler m_GetModelExtentsDelegate;
        public _INWEViewerCtlEvents_OnPointPickedEventHandler m_OnPointPickedDelegate;
        public _INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler m_OnMinDistanceCalculatedDelegate;
        public _INWEViewerCtlEvents_OnControlCreatedEventHandler m_OnControlCreatedDelegate;
        public _INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler m_OnHelperViewTypeMenuDelegate;
        public _INWEViewerCtlEvents_OnHelperVisualStyleMenuEventHandler m_OnHelperVisualStyleMenuDelegate;
        /// <summary>
        /// The constructor sets this public int to 0, and no event method here depends on it.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// The object argument goes to the handler exactly as received, with no cast or check. With
        /// no handler, the event is simply dropped.
        /// </summary>
        public void OnObjectPicked(object a)
        {
            if (this.m_OnObjectPickedDelegate != null)
            {
                this.m_OnObjectPickedDelegate(a);
            }
        }

        public void OnChangeStatus(object a)
        {
            if (this.m_OnChangeStatusDelegate != null)
            {
                this.m_OnChangeStatusDelegate(a);
            }
        }

        public void OnContextMenuUp()
        {
            if (this.m_OnContextMenuUpDelegate != null)
            {
                this.m_OnContextMenuUpDelegate();
            }
        }

        public void OnContextMenuDown()
        {
            if (this.m_OnContextMenuDownDelegate != null)
            {
                this.m_OnContextMenuDownDelegate();
            }
        }

        public void OnManagedShapeRequest(object a)
        {
            if (this.m_OnManagedShapeRequestDelegate != null)
            {
                this.m_OnManagedShapeRequestDelegate(a);
            }
        }

        /// <summary>
        /// All ten arguments, including the six doubles, are forwarded in the same order. Nothing
        /// flows back to the caller.
        /// </summary>
        public void DownloadShapes(int a, int b, string c, int d, double e, double f, double g, double h, double i, double j)
        {
            if (this.m_DownloadShapesDelegate != null)
            {
                this.m_DownloadShapesDelegate(a, b, c, d, e, f, g, h, i, j);
            }
        }

        /// <summary>
        /// k and l are out, so the handler must assign them. With no handler both come back as 0.
        /// If several handlers are combined, the last one's values win.
        /// </summary>
        public void CountShapesSize(int a, int b, string c, int d, double e, double f, double g, double h, double i, double j, out int k, out int l)
        {
            // C# requires each out parameter to be assigned on every path, so this default covers
            // the case where the delegate is null.
            k = l = 0;
            if (this.m_CountShapesSizeDelegate != null)
            {
                this.m_CountShapesSizeDelegate(a, b, c, d, e, f, g, h, i, j, out k, out l);
            }
        }

        /// <summary>
        /// With no handler, a comes back false. Otherwise the handler's assignment replaces it.
        /// </summary>
        public void GetModelHasLowDetailMesh(out bool a)
        {
            a = false;
            if (this.m_GetModelHasLowDetailMeshDelegate != null)
            {
                this.m_GetModelHasLowDetailMeshDelegate(out a);
            }
        }

        /// <summary>
        /// Only a is input. The six doubles are written by the handler through out, or come back as
        /// 0 when no handler is set.
        /// </summary>
        public void GetModelExtents(string a, out double b, out double c, out double d, out double e, out double f, out double g)
        {
            b = c = d = e = f = g = 0;
            if (this.m_GetModelExtentsDelegate != null)
            {
                this.m_GetModelExtentsDelegate(a, out b, out c, out d, out e, out f, out g);
            }
        }

        /// <summary>
        /// The three doubles reach the handler in the order they were received, and nothing is
        /// returned.
        /// </summary>
        public void OnPointPicked(double a, double b, double c)
        {
            if (this.m_OnPointPickedDelegate != null)
            {
                this.m_OnPointPickedDelegate(a, b, c);
            }
        }

        /// <summary>
        /// d is the only value returned: false without a handler, otherwise whatever the handler
        /// assigns. a, b and c are forwarded unchanged.
        /// </summary>
        public void OnMinDistanceCalculated(object a, object b, int c, out bool d)
        {
            d = false;
            if (this.m_OnMinDistanceCalculatedDelegate != null)
            {
                this.m_OnMinDistanceCalculatedDelegate(a, b, c, out d);
            }
        }

        /// <summary>
        /// a is returned to the viewer and comes from the handler's out assignment. With no
        /// handler, false goes back.
        /// </summary>
        public void OnControlCreated(out bool a)
        {
            a = false;
            if (this.m_OnControlCreatedDelegate != null)
            {
                this.m_OnControlCreatedDelegate(out a);
            }
        }

        /// <summary>
        /// This follows the same null-check-and-forward pattern as OnObjectPicked, so a missing
        /// handler makes the call a no-op.
        /// </summary>
        public void OnHelperViewTypeMenu(object a)
        {
            if (this.m_OnHelperViewTypeMenuDelegate != null)
            {
                this.m_OnHelperViewTypeMenuDelegate(a);
            }
        }

        /// <summary>
        /// The event takes no arguments and returns nothing, so an unset field leaves nothing for
        /// the caller to observe.
        /// </summary>
        public void OnHelperVisualStyleMenu()
        {
            if (this.m_OnHelperVisualStyleMenuDelegate != null)
            {
                this.m_OnHelperVisualStyleMenuDelegate();
            }
        }

        /// <summary>
        /// Because the constructor is internal, only code in this assembly can build a sink. The
        /// assignments repeat the defaults fields already get, so every event stays unhandled and
        /// the cookie stays 0 until they are set.
        /// </summary>
        internal _INWEViewerCtlEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnObjectPickedDelegate = null;
            this.m_OnChangeStatusDelegate = null;
            this.m_OnContextMenuUpDelegate = null;
            this.m_OnContextMenuDownDelegate = null;
            this.m_OnManagedShapeRequestDelegate = null;
            this.m_DownloadShapesDelegate = null;
            this.m_CountShapesSizeDelegate = null;
            this.m_GetModelHasLowDetailMeshDelegate = null;
            this.m_GetModelExtentsDelegate = null;
            this.m_OnPointPickedDelegate = null;
            this.m_OnMinDistanceCalculatedDelegate = null;
            this.m_OnControlCreatedDelegate = null;
            this.m_OnHelperViewTypeMenuDelegate = null;
            this.m_OnHelperVisualStyleMenuDelegate = null;
        }
    }
}
