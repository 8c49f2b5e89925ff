/*
 * Receives each callback of the _INWEViewerCtlEvents interface and forwards it to the
 * AxTORTALORViewerCtl instance it was built with. Each method packs its arguments into an event
 * object, or a new EventArgs when there are none, and passes it with the parent as sender to the
 * matching Raise method. For callbacks with out parameters, it then copies fields from that same
 * object back into those parameters. Handlers therefore answer the caller by writing to the event
 * object before the Raise call returns. The parent reference, set in the constructor, is the only
 * state.
 */
namespace AxInterop.GarraTor
{
    /// <summary>
    /// Helper class that wires-up composite control event sources to their targets    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxTORTALORViewerCtlEventMulticaster : global::Interop.GarraTor._INWEViewerCtlEvents
    {
        /// <summary>
        /// Every callback dereferences this field, so constructing the multicaster with a null
        /// parent makes every callback throw a NullReferenceException.
        /// </summary>
        private AxTORTALORViewerCtl parent;

        public AxTORTALORViewerCtlEventMulticaster(AxTORTALORViewerCtl parent)
        {
            this.parent = parent;
        }

        virtual public void OnObjectPicked(object nObjectID)
        {
            global::AxInterop.GarraTor._INWEViewerCtlEvents_OnObjectPickedEvent onObjectPickedEvent= new 
            global::AxInterop.GarraTor._INWEViewerCtlEvents_OnObjectPickedEvent(nObjectID); 
            // The parent, not this multicaster, is passed as sender, so handlers see the control
            // itself as the source of the event.
            this.parent.RaiseOnOnObjectPicked(parent, onObjectPickedEvent);
        }

        virtual public void OnChangeStatus(object status)
        {
            global::AxInterop.GarraTor._INWEViewerCtlEvents_OnChangeStatusEvent onChangeStatusEvent= new 
            global::AxInterop.GarraTor._INWEViewerCtlEvents_OnChangeStatusEvent(status); 
            this.parent.RaiseOnOnChangeStatus(parent, onChangeStatusEvent);
        }

        virtual public void OnContextMenuUp()
        {
            global::System.EventArgs onContextMenuUpEvent= new System.EventArgs();
            // Callbacks without arguments still get an EventArgs object, so every Raise method
            // receives a sender and an event object.
            this.parent.RaiseOnOnContextMenuUp(parent, onContextMenuUpEvent);
        }

        virtual public void OnContextMenuDown()
        {
            global::System.EventArgs onContextMenuDownEvent= new System.EventArgs();
            this.parent.RaiseOnOnContextMenuDown(parent, onContextMenuDownEvent);
        }

        virtual public void OnManagedShapeRequest(object nShapeID)
        {
            global::AxInterop.GarraTor._INWEViewerCtlEvents_OnManagedShapeRequestEvent onManagedShapeRequestEvent= new 
            global::AxInterop.GarraTor._INWEViewerCtlEvents_OnManagedShapeRequestEvent(nShapeID); 
            this.parent.RaiseOnOnManagedShapeRequest(parent, onManagedShapeRequestEvent);
        }

        virtual public void DownloadShapes(int nUser, int nSession, string pszFilter, int nDetalizationLevel, double valMinX, double valMinY, double valMinZ, double valMaxX, double valMaxY, double valMaxZ)
        {
            global::AxInterop.GarraTor._INWEViewerCtlEvents_DownloadShapesEvent downloadShapesEvent= new 
            global::AxInterop.GarraTor._INWEViewerCtlEvents_DownloadShapesEvent(nUser, nSession, pszFilter, nDetalizationLevel, valMinX, valMinY, valMinZ, valMaxX, valMaxY, valMaxZ); 
            // DownloadShapes has no out parameters, so nothing a handler stores on the event
            // object is passed back to the caller.
            this.parent.RaiseOnDownloadShapes(parent, downloadShapesEvent);
        }

        virtual public void CountShapesSize(int nUser, int nSession, string pszFilter, int nDetalizationLevel, double valMinX, double valMinY, double valMinZ, double valMaxX, double valMaxY, double valMaxZ, out int nShapes, out int nShapesSize)
        {
            global::AxInterop.GarraTor._INWEViewerCtlEvents_CountShapesSizeEvent countShapesSizeEvent= new 
            global::AxInterop.GarraTor._INWEViewerCtlEvents_CountShapesSizeEvent(nUser, nSession, pszFilter, nDetalizationLevel, valMinX, valMinY, valMinZ, valMaxX, valMaxY, valMaxZ); 
            // The out values are read only after the Raise call returns, so a handler must set
            // nShapes and nShapesSize before it returns.
            this.parent.RaiseOnCountShapesSize(parent, countShapesSizeEvent);
            nShapes = countShapesSizeEvent.nShapes;
            nShapesSize = countShapesSizeEvent.nShapesSize;
        }

        virtual public void GetModelHasLowDetailMesh(out bool bResult)
        {
            global::AxInterop.GarraTor._INWEViewerCtlEvents_GetModelHasLowDetailMeshEvent getModelHasLowDetailMeshEvent= new 
            global::AxInterop.GarraTor._INWEViewerCtlEvents_GetModelHasLowDetailMeshEvent(); 
            this.parent.RaiseOnGetModelHasLowDetailMesh(parent, getModelHasLowDetailMeshEvent);
            // The result is read back from the same event object that was handed to the handlers.
            bResult = getModelHasLowDetailMeshEvent.bResult;
        }

        virtual public void GetModelExtents(string pszFilter, out double valMinX, out double valMinY, out double valMinZ, out double valMaxX, out double valMaxY, out double valMaxZ)
        {
            global::AxInterop.GarraTor._INWEViewerCtlEvents_GetModelExtentsEvent getModelExtentsEvent= new 
            global::AxInterop.GarraTor._INWEViewerCtlEvents_GetModelExtentsEvent(pszFilter); 
            // The filter goes in through the constructor and six coordinates come back out.
            // Handlers fill the minimum and maximum X, Y and Z fields, which are then copied into
            // the out parameters in that order.
            this.parent.RaiseOnGetModelExtents(parent, getModelExtentsEvent);
            valMinX = getModelExtentsEvent.valMinX;
            valMinY = getModelExtentsEvent.valMinY;
            valMinZ = getModelExtentsEvent.valMinZ;
            valMaxX = getModelExtentsEvent.valMaxX;
            valMaxY = getModelExtentsEvent.valMaxY;
            valMaxZ = getModelExtentsEvent.valMaxZ;
        }

        virtual public void OnPointPicked(double valX, double valY, double valZ)
        {
            global::AxInterop.GarraTor._INWEViewerCtlEvents_OnPointPickedEvent onPointPickedEvent= new 
            global::AxInterop.GarraTor._INWEViewerCtlEvents_OnPointPickedEvent(valX, valY, valZ); 
            this.parent.RaiseOnOnPointPicked(parent, onPointPickedEvent);
        }

        /// <summary>
        /// The result array, the move vector and the percentage go to handlers unchanged. The only
        /// value returned to the caller is bAborted.
        /// </summary>
        virtual public void OnMinDistanceCalculated(object arrResult, object varWorldMoveVector, int nPercent, out bool bAborted)
        {
            global::AxInterop.GarraTor._INWEViewerCtlEvents_OnMinDistanceCalculatedEvent onMinDistanceCalculatedEvent= new 
            global::AxInterop.GarraTor._INWEViewerCtlEvents_OnMinDistanceCalculatedEvent(arrResult, varWorldMoveVector, nPercent); 
            this.parent.RaiseOnOnMinDistanceCalculated(parent, onMinDistanceCalculatedEvent);
            // Whatever bAborted value the event object holds after the handlers run is what the
            // caller receives.
            bAborted = onMinDistanceCalculatedEvent.bAborted;
        }

        virtual public void OnControlCreated(out bool bInit3D)
        {
            global::AxInterop.GarraTor._INWEViewerCtlEvents_OnControlCreatedEvent onControlCreatedEvent= new 
            global::AxInterop.GarraTor._INWEViewerCtlEvents_OnControlCreatedEvent(); 
            this.parent.RaiseOnOnControlCreated(parent, onControlCreatedEvent);
            // bInit3D is passed back to the caller in the same way, from the event object after
            // the Raise call.
            bInit3D = onControlCreatedEvent.bInit3D;
        }

        virtual public void OnHelperViewTypeMenu(object nProjType)
        {
            global::AxInterop.GarraTor._INWEViewerCtlEvents_OnHelperViewTypeMenuEvent onHelperViewTypeMenuEvent= new 
            global::AxInterop.GarraTor._INWEViewerCtlEvents_OnHelperViewTypeMenuEvent(nProjType); 
            this.parent.RaiseOnOnHelperViewTypeMenu(parent, onHelperViewTypeMenuEvent);
        }

        virtual public void OnHelperVisualStyleMenu()
        {
            // Like the other argument-free callbacks, this one allocates a new EventArgs on each
            // call.
            global::System.EventArgs onHelperVisualStyleMenuEvent= new System.EventArgs();
            this.parent.RaiseOnOnHelperVisualStyleMenu(parent, onHelperVisualStyleMenuEvent);
        }
    }
}
