namespace AxInterop.GarraTor
{
    /// <summary>
    /// nObjectID is typed object rather than a numeric type, so a handler must check or convert the
    /// runtime type before using it as an ID.
    /// </summary>
    public class _INWEViewerCtlEvents_OnObjectPickedEvent
    {
        public object nObjectID;

        public _INWEViewerCtlEvents_OnObjectPickedEvent(object nObjectID)
        {
            this.nObjectID = nObjectID;
        }
    }

    /// <summary>
    /// status is passed through as object with no type check, so handlers must convert it
    /// themselves.
    /// </summary>
    public class _INWEViewerCtlEvents_OnChangeStatusEvent
    {
        public object status;

        public _INWEViewerCtlEvents_OnChangeStatusEvent(object status)
        {
            this.status = status;
        }
    }

    public class _INWEViewerCtlEvents_OnManagedShapeRequestEvent
    {
        public object nShapeID;

        public _INWEViewerCtlEvents_OnManagedShapeRequestEvent(object nShapeID)
        {
            this.nShapeID = nShapeID;
        }
    }

    /// <summary>
    /// Carries the user, session, filter, detail level and bounding box of a shape download
    /// request; every field is public and mutable, so a handler can read or overwrite any of them.
    /// </summary>
    public class _INWEViewerCtlEvents_DownloadShapesEvent
    {
        public int nUser;
        public int nSession;
        public string pszFilter;
        public int nDetalizationLevel;
        /// <summary>
        /// valMin* and valMax* are the corners of an axis-aligned box, but nothing here checks that
        /// each min is at most its max.
        /// </summary>
        public double valMinX;
        public double valMinY;
        public double valMinZ;
        public double valMaxX;
        public double valMaxY;
        public double valMaxZ;

        public _INWEViewerCtlEvents_DownloadShapesEvent(int nUser, int nSession, string pszFilter, int nDetalizationLevel, double valMinX, double valMinY, double valMinZ, double valMaxX, double valMaxY, double valMaxZ)
        {
            this.nUser = nUser;
            this.nSession = nSession;
            this.pszFilter = pszFilter;
            this.nDetalizationLevel = nDetalizationLevel;
            this.valMinX = valMinX;
            this.valMinY = valMinY;
            this.valMinZ = valMinZ;
            this.valMaxX = valMaxX;
            this.valMaxY = valMaxY;
            this.valMaxZ = valMaxZ;
        }
    }

    /// <summary>
    /// Same inputs as DownloadShapesEvent, plus two fields the constructor leaves out, so a handler
    /// can report a count and a size back through this object.
    /// </summary>
    public class _INWEViewerCtlEvents_CountShapesSizeEvent
    {
        public int nUser;
        public int nSession;
        public string pszFilter;
        public int nDetalizationLevel;
        public double valMinX;
        public double valMinY;
        public double valMinZ;
        public double valMaxX;
        public double valMaxY;
        public double valMaxZ;
        /// <summary>
        /// nShapes and nShapesSize are not set by the constructor and start at 0; if a handler
        /// never assigns them, 0 is what the caller reads back.
        /// </summary>
        public int nShapes;
        public int nShapesSize;

        public _INWEViewerCtlEvents_CountShapesSizeEvent(int nUser, int nSession, string pszFilter, int nDetalizationLevel, double valMinX, double valMinY, double valMinZ, double valMaxX, double valMaxY, double valMaxZ)
        {
            this.nUser = nUser;
            this.nSession = nSession;
            this.pszFilter = pszFilter;
            this.nDetalizationLevel = nDetalizationLevel;
            this.valMinX = valMinX;
            this.valMinY = valMinY;
            this.valMinZ = valMinZ;
            this.valMaxX = valMaxX;
            this.valMaxY = valMaxY;
            this.valMaxZ = valMaxZ;
        }
    }

    /// <summary>
    /// Has no constructor arguments; bResult starts false, so false is what the caller sees unless
    /// a handler sets it to true.
    /// </summary>
    public class _INWEViewerCtlEvents_GetModelHasLowDetailMeshEvent
    {
        public bool bResult;
    }

    /// <summary>
    /// Only the filter comes in; the six extent fields are left for a handler to fill, and all of
    /// them stay 0.0 if none does.
    /// </summary>
    public class _INWEViewerCtlEvents_GetModelExtentsEvent
    {
        public string pszFilter;
        public double valMinX;
        public double valMinY;
        public double valMinZ;
        public double valMaxX;
        public double valMaxY;
        public double valMaxZ;

        /// <summary>
        /// With no handler assigning extents, the result is the degenerate box from (0,0,0) to
        /// (0,0,0).
        /// </summary>
        public _INWEViewerCtlEvents_GetModelExtentsEvent(string pszFilter)
        {
            this.pszFilter = pszFilter;
        }
    }

    public class _INWEViewerCtlEvents_OnPointPickedEvent
    {
        public double valX;
        public double valY;
        public double valZ;

        public _INWEViewerCtlEvents_OnPointPickedEvent(double valX, double valY, double valZ)
        {
            this.valX = valX;
            this.valY = valY;
            this.valZ = valZ;
        }
    }

    /// <summary>
    /// The constructor sets arrResult, varWorldMoveVector and nPercent; bAborted is not a
    /// constructor argument and starts false.
    /// </summary>
    public class _INWEViewerCtlEvents_OnMinDistanceCalculatedEvent
    {
        /// <summary>
        /// arrResult and varWorldMoveVector are typed object, so a handler has to cast them to
        /// whatever shape the sender actually passed.
        /// </summary>
        public object arrResult;
        public object varWorldMoveVector;
        public int nPercent;
        /// <summary>
        /// Because bAborted is public and not set by the constructor, a handler can set it and the
        /// sender can read it after the call.
        /// </summary>
        public bool bAborted;

        public _INWEViewerCtlEvents_OnMinDistanceCalculatedEvent(object arrResult, object varWorldMoveVector, int nPercent)
        {
            this.arrResult = arrResult;
            this.varWorldMoveVector = varWorldMoveVector;
            this.nPercent = nPercent;
        }
    }

    /// <summary>
    /// bInit3D starts false and is set only by whoever raises or handles the event.
    /// </summary>
    public class _INWEViewerCtlEvents_OnControlCreatedEvent
    {
        public bool bInit3D;
    }

    /// <summary>
    /// nProjType is an object that the constructor stores unchanged, so its runtime type is
    /// whatever the sender supplied.
    /// </summary>
    public class _INWEViewerCtlEvents_OnHelperViewTypeMenuEvent
    {
        public object nProjType;

        public _INWEViewerCtlEvents_OnHelperViewTypeMenuEvent(object nProjType)
        {
            this.nProjType = nProjType;
        }
    }

    /// <summary>
    /// Represents the method that will handle the OnObjectPicked event of the viewer control.
    /// </summary>
    public delegate void _INWEViewerCtlEvents_OnObjectPickedEventHandler(object sender, _INWEViewerCtlEvents_OnObjectPickedEvent e);

    /// <summary>
    /// Represents the method that will handle the OnChangeStatus event of the viewer control.
    /// </summary>
    public delegate void _INWEViewerCtlEvents_OnChangeStatusEventHandler(object sender, _INWEViewerCtlEvents_OnChangeStatusEvent e);

    /// <summary>
    /// Represents the method that will handle the OnManagedShapeRequest event of the viewer control.
    /// </summary>
    public delegate void _INWEViewerCtlEvents_OnManagedShapeRequestEventHandler(object sender, _INWEViewerCtlEvents_OnManagedShapeRequestEvent e);

    /// <summary>
    /// Represents the method that will handle the DownloadShapes event of the viewer control.
    /// </summary>
    public delegate void _INWEViewerCtlEvents_DownloadShapesEventHandler(object sender, _INWEViewerCtlEvents_DownloadShapesEvent e);

    /// <summary>
    /// Represents the method that will handle the CountShapesSize event of the viewer control.
    /// </summary>
    public delegate void _INWEViewerCtlEvents_CountShapesSizeEventHandler(object sender, _INWEViewerCtlEvents_CountShapesSizeEvent e);

    /// <summary>
    /// Represents the method that will handle the GetModelHasLowDetailMesh event of the viewer control.
    /// </summary>
    public delegate void _INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler(object sender, _INWEViewerCtlEvents_GetModelHasLowDetailMeshEvent e);

    /// <summary>
    /// Represents the method that will handle the GetModelExtents event of the viewer control.
    /// </summary>
    public delegate void _INWEViewerCtlEvents_GetModelExtentsEventHandler(object sender, _INWEViewerCtlEvents_GetModelExtentsEvent e);

    /// <summary>
    /// Represents the method that will handle the OnPointPicked event of the viewer control.
    /// </summary>
    public delegate void _INWEViewerCtlEvents_OnPointPickedEventHandler(object sender, _INWEViewerCtlEvents_OnPointPickedEvent e);

    /// <summary>
    /// Represents the method that will handle the OnMinDistanceCalculated event of the viewer control.
    /// </summary>
    public delegate void _INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler(object sender, _INWEViewerCtlEvents_OnMinDistanceCalculatedEvent e);

    /// <summary>
    /// Represents the method that will handle the OnControlCreated event of the viewer control.
    /// </summary>
    public delegate void _INWEViewerCtlEvents_OnControlCreatedEventHandler(object sender, _INWEViewerCtlEvents_OnControlCreatedEvent e);

    /// <summary>
    /// Represents the method that will handle the OnHelperViewTypeMenu event of the viewer control.
    /// </summary>
    public delegate void _INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler(object sender, _INWEViewerCtlEvents_OnHelperViewTypeMenuEvent e);
}
