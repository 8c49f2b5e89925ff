/*
 * Hosts an ActiveX 3D viewer as a Windows Forms control by deriving from AxHost. The base
 * constructor gets the COM class id, and AttachInterfaces later stores the object's INWEViewerCtl
 * interface in ocx. Every property and method tests ocx, throws InvalidActiveXStateException while
 * it is null, and otherwise forwards its arguments and return value without conversion. For
 * events, CreateSink registers a multicaster sink with the object's connection point. The fourteen
 * internal RaiseOn methods invoke delegate fields that lock-free add and remove accessors
 * maintain, and DetachSink disconnects the sink again.
 */
namespace AxInterop.GarraTor
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// DefaultEvent makes the forms designer create an OnObjectPicked handler when the control is
    /// double-clicked, and DesignTimeVisible lets the control appear on design surfaces.
    /// ClsidAttribute names the hosted COM class with the same id string that the constructor
    /// passes to AxHost, so the two must be changed together.
    /// </summary>
    [DefaultEvent("OnObjectPicked"), System.Windows.Forms.AxHost.ClsidAttribute("{23559fd2-5eff-4903-a60e-b3b66deef7bb}"), DesignTimeVisible(true)]
    public class AxTORTALORViewerCtl : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// Typed interface to the hosted ActiveX object, null until AttachInterfaces stores it.
        /// Every property and method below checks this field first. If the cast in AttachInterfaces
        /// fails, the field stays null, and each member keeps throwing InvalidActiveXStateException
        /// for the life of the control.
        /// </summary>
        private Interop.GarraTor.INWEViewerCtl ocx;

        /// <summary>
        /// Sink object created in CreateSink with a reference to this control and handed to the
        /// connection point. Keeping it in a field holds it reachable from this control for as long
        /// as the COM object may call into it.
        /// </summary>
        private AxTORTALORViewerCtlEventMulticaster eventMulticaster;

        /// <summary>
        /// Subscription handle returned by the connection point in CreateSink and released by
        /// Disconnect in DetachSink. It stays null if CreateSink never ran or its construction
        /// threw; in that case DetachSink's call fails and its catch block discards the error.
        /// </summary>
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;

        /// <summary>
        /// Invocation list for OnObjectPicked, null when there are no subscribers. Only the
        /// compare-and-exchange loops in the event accessors replace it, and RaiseOnOnObjectPicked
        /// invokes whatever list it holds at the moment of the call.
        /// </summary>
        private _INWEViewerCtlEvents_OnObjectPickedEventHandler onObjectPickedEvent;

        /// <summary>
        /// Invocation list for OnChangeStatus, replaced atomically by its accessors and invoked by
        /// RaiseOnOnChangeStatus in the same way as onObjectPickedEvent.
        /// </summary>
        private _INWEViewerCtlEvents_OnChangeStatusEventHandler onChangeStatusEvent;

        /// <summary>
        /// Invocation list for OnContextMenuUp. It is a plain System.EventHandler, so handlers
        /// receive a System.EventArgs with no event-specific data.
        /// </summary>
        private System.EventHandler onContextMenuUpEvent;

        /// <summary>
        /// Invocation list for OnContextMenuDown, also a plain EventHandler; it stays null until a
        /// first handler is added.
        /// </summary>
        private System.EventHandler onContextMenuDownEvent;

        /// <summary>
        /// Invocation list for OnManagedShapeRequest, whose handlers take a typed
        /// _INWEViewerCtlEvents_OnManagedShapeRequestEvent argument.
        /// </summary>
        private _INWEViewerCtlEvents_OnManagedShapeRequestEventHandler onManagedShapeRequestEvent;

        /// <summary>
        /// Invocation list for DownloadShapes. The field name has no "on" prefix because it follows
        /// the event name, which has none either.
        /// </summary>
        private _INWEViewerCtlEvents_DownloadShapesEventHandler downloadShapesEvent;

        /// <summary>
        /// Invocation list for CountShapesSize. It returns to null when its last handler is
        /// removed, because Delegate.Remove yields null for an emptied list.
        /// </summary>
        private _INWEViewerCtlEvents_CountShapesSizeEventHandler countShapesSizeEvent;

        /// <summary>
        /// Invocation list for GetModelHasLowDetailMesh. All subscribers share this one list and
        /// are called in the order they were added.
        /// </summary>
        private _INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler getModelHasLowDetailMeshEvent;

        /// <summary>
        /// Invocation list for GetModelExtents, written only through the compare-and-exchange loops
        /// in that event's accessors.
        /// </summary>
        private _INWEViewerCtlEvents_GetModelExtentsEventHandler getModelExtentsEvent;

        /// <summary>
        /// Invocation list for OnPointPicked. A handler that throws stops the handlers after it
        /// from running, because the raise method invokes the list directly without a try block.
        /// </summary>
        private _INWEViewerCtlEvents_OnPointPickedEventHandler onPointPickedEvent;

        /// <summary>
        /// Invocation list for OnMinDistanceCalculated. Adding the same handler twice puts it in
        /// the list twice, so it runs twice per notification until it is removed twice.
        /// </summary>
        private _INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler onMinDistanceCalculatedEvent;

        /// <summary>
        /// Invocation list for OnControlCreated. Removing a handler that was never added leaves the
        /// list as it was.
        /// </summary>
        private _INWEViewerCtlEvents_OnControlCreatedEventHandler onControlCreatedEvent;

        /// <summary>
        /// Invocation list for OnHelperViewTypeMenu, whose handlers take a typed
        /// _INWEViewerCtlEvents_OnHelperViewTypeMenuEvent argument.
        /// </summary>
        private _INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler onHelperViewTypeMenuEvent;

        /// <summary>
        /// Invocation list for OnHelperVisualStyleMenu, another plain EventHandler whose handlers
        /// get no event-specific data.
        /// </summary>
        private System.EventHandler onHelperVisualStyleMenuEvent;

        /// <summary>
        /// Hands the class id to AxHost and does nothing else. ocx is assigned only later, in
        /// AttachInterfaces, so any property or method used right after construction throws
        /// InvalidActiveXStateException.
        /// </summary>
        public AxTORTALORViewerCtl() : 
                base("23559fd2-5eff-4903-a60e-b3b66deef7bb")
        {
        }

        /// <summary>
        /// Raw uint color value, not a System.Drawing.Color; the wrapper neither converts nor
        /// range-checks it. Hidden serialization keeps the forms designer from writing it into the
        /// form's initialization code, so set it in code after the control exists. DispId(9) must
        /// equal the id of the matching dispatch member.
        /// </summary>
        [DispId(9), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual uint BackgroundColor
        {
            // Getter pattern shared by every property in this class: guard on ocx, then one call
            // through the COM interface.
            get
            {
                // ocx is null before AttachInterfaces has run, or for good if the interface cast
                // there failed.
                if ((this.ocx == null))
                {
                    // The exception names the property and marks the access as PropertyGet, so a
                    // failure report shows exactly which read happened too early.
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BackgroundColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // Reads the value from the control on every access. Nothing is cached here, and an
                // error returned by the control surfaces as an exception from the interop call.
                return this.ocx.BackgroundColor;
            }
            set
            {
                // The setter has the same guard; when it fails, the new value is discarded and
                // nothing reaches the control.
                if ((this.ocx == null))
                {
                    // Tagged PropertySet, so the exception shows a write rather than a read was
                    // attempted.
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BackgroundColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                // Writes straight through without keeping a copy, so a later get asks the control
                // again instead of echoing this value.
                this.ocx.BackgroundColor = value;
            }
        }

        /// <summary>
        /// Typed as a byte, not a bool, so any value from 0 to 255 can be written. Which values
        /// mean something is up to the control, and the wrapper maps nothing. It forwards to the
        /// interface member of the same name.
        /// </summary>
        [DispId(10), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual byte IsOrthoPorjection
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("IsOrthoPorjection", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.IsOrthoPorjection;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("IsOrthoPorjection", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.IsOrthoPorjection = value;
            }
        }

        /// <summary>
        /// Another byte-typed property. The getter returns exactly the byte the control reports,
        /// with no mapping to bool.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(11)]
        public virtual byte DrawLand
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DrawLand", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.DrawLand;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DrawLand", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.DrawLand = value;
            }
        }

        /// <summary>
        /// Raw uint color handled like BackgroundColor, with no conversion in either direction.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(12)]
        public virtual uint LandColor
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LandColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.LandColor;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LandColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.LandColor = value;
            }
        }

        /// <summary>
        /// Double passed through without clamping. The wrapper applies no opacity range, so
        /// out-of-range values go to the control unchanged.
        /// </summary>
        [DispId(13), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual double LandOpacity
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LandOpacity", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.LandOpacity;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LandOpacity", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.LandOpacity = value;
            }
        }

        /// <summary>
        /// Double forwarded both ways. Because no copy is kept here, the getter reports whatever
        /// value the control currently holds.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(14)]
        public virtual double CamRotationScaler
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CamRotationScaler", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.CamRotationScaler;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CamRotationScaler", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.CamRotationScaler = value;
            }
        }

        /// <summary>
        /// Shares the get/set forwarding pattern of CamRotationScaler; DispId 15 links it to its
        /// dispatch member.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(15)]
        public virtual double CamMoveScaler
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CamMoveScaler", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.CamMoveScaler;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CamMoveScaler", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.CamMoveScaler = value;
            }
        }

        /// <summary>
        /// Double forwarded with no validation; its DispId (16) must keep matching the interface
        /// member.
        /// </summary>
        [DispId(16), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual double FocusZoomOutFactor
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("FocusZoomOutFactor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.FocusZoomOutFactor;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("FocusZoomOutFactor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.FocusZoomOutFactor = value;
            }
        }

        /// <summary>
        /// Byte-typed mode, so the type allows 256 values rather than two. The DispIds in this
        /// class are not contiguous (16, then 22); each must equal its own interface member's id,
        /// so do not renumber them.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(22)]
        public virtual byte CameraMode
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CameraMode", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.CameraMode;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CameraMode", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.CameraMode = value;
            }
        }

        /// <summary>
        /// This is a read-only property which is no explicit setter
        /// </summary>
        [DispId(24), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual uint WorldEntitiesCount
        {
            // There is no setter, so assigning this property does not compile. Each read queries
            // the control, so two reads can return different counts if the control's contents
            // change in between.
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("WorldEntitiesCount", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.WorldEntitiesCount;
            }
        }

        /// <summary>
        /// Plain bool. The interop layer converts between .NET bool and the COM-side boolean, so
        /// callers deal only in true and false.
        /// </summary>
        [DispId(26), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool ShowCompass
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ShowCompass", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ShowCompass;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ShowCompass", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ShowCompass = value;
            }
        }

        /// <summary>
        /// Bool forwarded to the control. The wrapper does not track the pause state itself, so
        /// each read asks the control.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(27)]
        public virtual bool RenderingPause
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("RenderingPause", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.RenderingPause;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("RenderingPause", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.RenderingPause = value;
            }
        }

        /// <summary>
        /// This is a read-only property which is no explicit setter
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(31)]
        public virtual string ConnectionString
        {
            // Getter only. The string comes from the control on each read, and a null COM string
            // arrives as a null .NET string, so check for null before using it.
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ConnectionString", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ConnectionString;
            }
        }

        /// <summary>
        /// Bool forwarded both ways without caching.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(33)]
        public virtual bool RenderMaterials
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("RenderMaterials", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.RenderMaterials;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("RenderMaterials", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.RenderMaterials = value;
            }
        }

        /// <summary>
        /// This is a read-only property which is no explicit setter
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(35)]
        public virtual bool IsConnected
        {
            // Getter only. The wrapper keeps no connection flag of its own, so the answer always
            // comes from the control at the time of the read.
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("IsConnected", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.IsConnected;
            }
        }

        /// <summary>
        /// Signed int forwarded as is, so negative values reach the control unchanged; the wrapper
        /// enforces no range.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(37)]
        public virtual int DetalisationLevel
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DetalisationLevel", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.DetalisationLevel;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DetalisationLevel", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.DetalisationLevel = value;
            }
        }

        /// <summary>
        /// Double forwarded both ways. The interface member is also double, so no precision is lost
        /// in transit.
        /// </summary>
        [DispId(41), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual double LandLevel
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LandLevel", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.LandLevel;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LandLevel", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.LandLevel = value;
            }
        }

        /// <summary>
        /// Double forwarded without validation. The wrapper never compares it with
        /// HighDetailCubeSize; any ordering rule between the two is left to the control.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(42)]
        public virtual double LowDetailCubeSize
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LowDetailCubeSize", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.LowDetailCubeSize;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LowDetailCubeSize", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.LowDetailCubeSize = value;
            }
        }

        /// <summary>
        /// Set independently of LowDetailCubeSize. Changing both takes two separate COM calls, so
        /// the control briefly sees one new and one old value.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(43)]
        public virtual double HighDetailCubeSize
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("HighDetailCubeSize", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.HighDetailCubeSize;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("HighDetailCubeSize", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.HighDetailCubeSize = value;
            }
        }

        /// <summary>
        /// Bool forwarded to the control. It and LoadAllLowDetail are independent calls that this
        /// class does not coordinate.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(44)]
        public virtual bool LoadAllHighDetail
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LoadAllHighDetail", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.LoadAllHighDetail;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LoadAllHighDetail", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.LoadAllHighDetail = value;
            }
        }

        /// <summary>
        /// Counterpart of LoadAllHighDetail, with its own DispId (45) and the same pass-through
        /// accessors.
        /// </summary>
        [DispId(45), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool LoadAllLowDetail
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LoadAllLowDetail", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.LoadAllLowDetail;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LoadAllLowDetail", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.LoadAllLowDetail = value;
            }
        }

        /// <summary>
        /// Bool forwarded with the same ocx guard as every other member.
        /// </summary>
        [DispId(46), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool UseHighDetailMesh
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("UseHighDetailMesh", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.UseHighDetailMesh;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("UseHighDetailMesh", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.UseHighDetailMesh = value;
            }
        }

        /// <summary>
        /// Bool forwarded to the control. This class does not relate it to UseHighDetailMesh, so
        /// both can be set to any combination.
        /// </summary>
        [DispId(47), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool UseLowDetailMesh
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("UseLowDetailMesh", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.UseLowDetailMesh;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("UseLowDetailMesh", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.UseLowDetailMesh = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 48.
        /// </summary>
        [DispId(48), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool DrawCubesContours
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DrawCubesContours", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.DrawCubesContours;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DrawCubesContours", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.DrawCubesContours = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways with no local state.
        /// </summary>
        [DispId(57), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool EnableCollisionCheck
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("EnableCollisionCheck", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.EnableCollisionCheck;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("EnableCollisionCheck", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.EnableCollisionCheck = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways. This class does not tie it to EnableCollisionCheck; each is
        /// sent on its own.
        /// </summary>
        [DispId(58), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool EnableGravity
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("EnableGravity", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.EnableGravity;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("EnableGravity", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.EnableGravity = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 65.
        /// </summary>
        [DispId(65), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool DrawIsolines
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DrawIsolines", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.DrawIsolines;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DrawIsolines", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.DrawIsolines = value;
            }
        }

        /// <summary>
        /// String forwarded unchanged. A null value is passed to the control as a null COM string,
        /// and no path normalization or existence check happens here.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(67)]
        public virtual string ComponentDir
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ComponentDir", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ComponentDir;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ComponentDir", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ComponentDir = value;
            }
        }

        /// <summary>
        /// The only float-typed property in the class. A double must be cast to float, which keeps
        /// about seven significant digits.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(68)]
        public virtual float HumanNameTextVisibleDistance
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("HumanNameTextVisibleDistance", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.HumanNameTextVisibleDistance;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("HumanNameTextVisibleDistance", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.HumanNameTextVisibleDistance = value;
            }
        }

        /// <summary>
        /// Signed int forwarded as is; any meaning of particular levels lives in the control.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(104)]
        public virtual int LoggingLevel
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LoggingLevel", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.LoggingLevel;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LoggingLevel", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.LoggingLevel = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 106.
        /// </summary>
        [DispId(106), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool DrawExtents
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DrawExtents", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.DrawExtents;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DrawExtents", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.DrawExtents = value;
            }
        }

        /// <summary>
        /// Plain int, not a Cursor object. It is independent of the Cursor property that AxHost
        /// inherits from Control; this wrapper links the two in no way.
        /// </summary>
        [DispId(114), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual int CursorOverride
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CursorOverride", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.CursorOverride;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CursorOverride", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.CursorOverride = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways with no local caching.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(121)]
        public virtual bool Mode2D
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Mode2D", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Mode2D;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Mode2D", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.Mode2D = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 122.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(122)]
        public virtual bool ShowLineWeight
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ShowLineWeight", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ShowLineWeight;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ShowLineWeight", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ShowLineWeight = value;
            }
        }

        /// <summary>
        /// Bool forwarded to the control. Nothing in this class changes how the OnContextMenuUp and
        /// OnContextMenuDown events are raised based on it.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(131)]
        public virtual bool ViewerDefaultMenu
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ViewerDefaultMenu", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ViewerDefaultMenu;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ViewerDefaultMenu", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ViewerDefaultMenu = value;
            }
        }

        /// <summary>
        /// Plain bool forwarded to the interface member of the same name.
        /// </summary>
        [DispId(133), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool bViewFPS
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bViewFPS", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bViewFPS;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bViewFPS", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bViewFPS = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 140, the first of a run of consecutive ids up to 153.
        /// </summary>
        [DispId(140), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool bPartName
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bPartName", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bPartName;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bPartName", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bPartName = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 141.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(141)]
        public virtual bool bPartTag
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bPartTag", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bPartTag;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bPartTag", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bPartTag = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 142.
        /// </summary>
        [DispId(142), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool bPartManufacturer
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bPartManufacturer", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bPartManufacturer;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bPartManufacturer", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bPartManufacturer = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 143.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(143)]
        public virtual bool bPartMaterial
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bPartMaterial", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bPartMaterial;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bPartMaterial", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bPartMaterial = value;
            }
        }

        /// <summary>
        /// Bool forwarded to the interface member of the same name; DispId 144.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(144)]
        public virtual bool bExplNuber
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bExplNuber", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bExplNuber;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bExplNuber", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bExplNuber = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 145.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(145)]
        public virtual bool bBom_Number
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bBom_Number", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bBom_Number;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bBom_Number", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bBom_Number = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 146.
        /// </summary>
        [DispId(146), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool bSite_Building_Number
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bSite_Building_Number", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bSite_Building_Number;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bSite_Building_Number", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bSite_Building_Number = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 147.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(147)]
        public virtual bool bSite_Building
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bSite_Building", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bSite_Building;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bSite_Building", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bSite_Building = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 148.
        /// </summary>
        [DispId(148), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool bProject_Cheking_Date
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bProject_Cheking_Date", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bProject_Cheking_Date;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bProject_Cheking_Date", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bProject_Cheking_Date = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 149.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(149)]
        public virtual bool bProject_Cheking_Filename
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bProject_Cheking_Filename", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bProject_Cheking_Filename;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bProject_Cheking_Filename", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bProject_Cheking_Filename = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 150.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(150)]
        public virtual bool bProject_Cheking_Name
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bProject_Cheking_Name", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bProject_Cheking_Name;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bProject_Cheking_Name", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bProject_Cheking_Name = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 151.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(151)]
        public virtual bool bToolEnableFullString
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bToolEnableFullString", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bToolEnableFullString;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bToolEnableFullString", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bToolEnableFullString = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 152.
        /// </summary>
        [DispId(152), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool bToolObjName
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bToolObjName", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bToolObjName;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bToolObjName", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bToolObjName = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 153 ends the consecutive run.
        /// </summary>
        [DispId(153), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool bToolEnable
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bToolEnable", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.bToolEnable;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("bToolEnable", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.bToolEnable = value;
            }
        }

        /// <summary>
        /// Double forwarded without validation; DispId 154.
        /// </summary>
        [DispId(154), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual double VisualizationFactor
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VisualizationFactor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.VisualizationFactor;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("VisualizationFactor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.VisualizationFactor = value;
            }
        }

        /// <summary>
        /// Bool forwarded both ways; DispId 155.
        /// </summary>
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), DispId(155)]
        public virtual bool GenerateCurves
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GenerateCurves", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.GenerateCurves;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GenerateCurves", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.GenerateCurves = value;
            }
        }

        /// <summary>
        /// Signed int forwarded as is, with no range check in this wrapper.
        /// </summary>
        [DispId(159), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual int LightLevel
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LightLevel", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.LightLevel;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LightLevel", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.LightLevel = value;
            }
        }

        /// <summary>
        /// Double forwarded both ways; DispId 164. It is the last of the pass-through properties.
        /// </summary>
        [DispId(164), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual double SubstitutionMaxSize
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SubstitutionMaxSize", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.SubstitutionMaxSize;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SubstitutionMaxSize", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.SubstitutionMaxSize = value;
            }
        }

        /// <summary>
        /// Custom accessors keep onObjectPickedEvent consistent when handlers are added or removed
        /// from several threads at once, without a lock. Because the class's DefaultEvent names it,
        /// the designer wires this event when the control is double-clicked.
        /// </summary>
        public event _INWEViewerCtlEvents_OnObjectPickedEventHandler OnObjectPicked
        {
            // Lock-free add: read the field, build a new list, and install it only if no other
            // thread replaced the field in the meantime.
            add
            {
                // Snapshot of the current list. Delegates are immutable, so Combine below builds a
                // new list and never modifies this one.
                _INWEViewerCtlEvents_OnObjectPickedEventHandler eventHandler = this.onObjectPickedEvent;
                _INWEViewerCtlEvents_OnObjectPickedEventHandler eventHandler2;
                do
                {
                    // Remembers which list the new one is built from. CompareExchange stores
                    // value2 only if the field still holds this same instance.
                    eventHandler2 = eventHandler;
                    // If either argument is null, Delegate.Combine returns the other. Adding to an
                    // empty event therefore yields the handler itself, and adding null leaves the
                    // list as it was.
                    _INWEViewerCtlEvents_OnObjectPickedEventHandler value2 = ((_INWEViewerCtlEvents_OnObjectPickedEventHandler)(System.Delegate.Combine(eventHandler2, value)));
                    // Atomically stores value2 if the field still equals the snapshot, and returns
                    // whatever it found. Example: threads A and B both read list L; A installs L+a
                    // first, so B's exchange finds L+a instead of L, stores nothing, and B retries
                    // by combining onto L+a.
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onObjectPickedEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
            // Same retry loop built on Delegate.Remove, which drops the last occurrence of the
            // handler. Removing a handler that is not subscribed returns the list unchanged, and
            // removing the only handler leaves null.
            remove
            {
                _INWEViewerCtlEvents_OnObjectPickedEventHandler eventHandler = this.onObjectPickedEvent;
                _INWEViewerCtlEvents_OnObjectPickedEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    // Builds the shortened list from the snapshot only. If another thread changed
                    // the field first, the exchange below fails and this step is repeated on the
                    // newer list.
                    _INWEViewerCtlEvents_OnObjectPickedEventHandler value2 = ((_INWEViewerCtlEvents_OnObjectPickedEventHandler)(System.Delegate.Remove(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onObjectPickedEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
        }

        /// <summary>
        /// Thread-safe add and remove over onChangeStatusEvent, using the same compare-and-exchange
        /// retry as OnObjectPicked.
        /// </summary>
        public event _INWEViewerCtlEvents_OnChangeStatusEventHandler OnChangeStatus
        {
            add
            {
                _INWEViewerCtlEvents_OnChangeStatusEventHandler eventHandler = this.onChangeStatusEvent;
                _INWEViewerCtlEvents_OnChangeStatusEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_OnChangeStatusEventHandler value2 = ((_INWEViewerCtlEvents_OnChangeStatusEventHandler)(System.Delegate.Combine(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onChangeStatusEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
            remove
            {
                _INWEViewerCtlEvents_OnChangeStatusEventHandler eventHandler = this.onChangeStatusEvent;
                _INWEViewerCtlEvents_OnChangeStatusEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_OnChangeStatusEventHandler value2 = ((_INWEViewerCtlEvents_OnChangeStatusEventHandler)(System.Delegate.Remove(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onChangeStatusEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
        }

        /// <summary>
        /// EventHandler-typed event, so subscribers receive System.EventArgs. Its accessors use the
        /// same lock-free retry over onContextMenuUpEvent.
        /// </summary>
        public event System.EventHandler OnContextMenuUp
        {
            add
            {
                System.EventHandler eventHandler = this.onContextMenuUpEvent;
                System.EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = ((System.EventHandler)(System.Delegate.Combine(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onContextMenuUpEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
            remove
            {
                System.EventHandler eventHandler = this.onContextMenuUpEvent;
                System.EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = ((System.EventHandler)(System.Delegate.Remove(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onContextMenuUpEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
        }

        /// <summary>
        /// EventHandler-typed companion of OnContextMenuUp, with its own field and the same atomic
        /// add/remove loops.
        /// </summary>
        public event System.EventHandler OnContextMenuDown
        {
            add
            {
                System.EventHandler eventHandler = this.onContextMenuDownEvent;
                System.EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = ((System.EventHandler)(System.Delegate.Combine(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onContextMenuDownEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
            remove
            {
                System.EventHandler eventHandler = this.onContextMenuDownEvent;
                System.EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = ((System.EventHandler)(System.Delegate.Remove(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onContextMenuDownEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
        }

        /// <summary>
        /// Typed event whose accessors maintain onManagedShapeRequestEvent with
        /// compare-and-exchange retries.
        /// </summary>
        public event _INWEViewerCtlEvents_OnManagedShapeRequestEventHandler OnManagedShapeRequest
        {
            add
            {
                _INWEViewerCtlEvents_OnManagedShapeRequestEventHandler eventHandler = this.onManagedShapeRequestEvent;
                _INWEViewerCtlEvents_OnManagedShapeRequestEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_OnManagedShapeRequestEventHandler value2 = ((_INWEViewerCtlEvents_OnManagedShapeRequestEventHandler)(System.Delegate.Combine(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onManagedShapeRequestEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
            remove
            {
                _INWEViewerCtlEvents_OnManagedShapeRequestEventHandler eventHandler = this.onManagedShapeRequestEvent;
                _INWEViewerCtlEvents_OnManagedShapeRequestEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_OnManagedShapeRequestEventHandler value2 = ((_INWEViewerCtlEvents_OnManagedShapeRequestEventHandler)(System.Delegate.Remove(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onManagedShapeRequestEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
        }

        /// <summary>
        /// Typed event over downloadShapesEvent. Adding and removing follow the same lock-free
        /// pattern as every other event here.
        /// </summary>
        public event _INWEViewerCtlEvents_DownloadShapesEventHandler DownloadShapes
        {
            add
            {
                _INWEViewerCtlEvents_DownloadShapesEventHandler eventHandler = this.downloadShapesEvent;
                _INWEViewerCtlEvents_DownloadShapesEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_DownloadShapesEventHandler value2 = ((_INWEViewerCtlEvents_DownloadShapesEventHandler)(System.Delegate.Combine(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.downloadShapesEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
            remove
            {
                _INWEViewerCtlEvents_DownloadShapesEventHandler eventHandler = this.downloadShapesEvent;
                _INWEViewerCtlEvents_DownloadShapesEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_DownloadShapesEventHandler value2 = ((_INWEViewerCtlEvents_DownloadShapesEventHandler)(System.Delegate.Remove(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.downloadShapesEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
        }

        /// <summary>
        /// Typed event over countShapesSizeEvent, kept consistent across threads by the retry
        /// loops.
        /// </summary>
        public event _INWEViewerCtlEvents_CountShapesSizeEventHandler CountShapesSize
        {
            add
            {
                _INWEViewerCtlEvents_CountShapesSizeEventHandler eventHandler = this.countShapesSizeEvent;
                _INWEViewerCtlEvents_CountShapesSizeEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_CountShapesSizeEventHandler value2 = ((_INWEViewerCtlEvents_CountShapesSizeEventHandler)(System.Delegate.Combine(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.countShapesSizeEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
            remove
            {
                _INWEViewerCtlEvents_CountShapesSizeEventHandler eventHandler = this.countShapesSizeEvent;
                _INWEViewerCtlEvents_CountShapesSizeEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_CountShapesSizeEventHandler value2 = ((_INWEViewerCtlEvents_CountShapesSizeEventHandler)(System.Delegate.Remove(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.countShapesSizeEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
        }

        /// <summary>
        /// Typed event over getModelHasLowDetailMeshEvent, using the shared compare-and-exchange
        /// add/remove pattern.
        /// </summary>
        public event _INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler GetModelHasLowDetailMesh
        {
            add
            {
                _INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler eventHandler = this.getModelHasLowDetailMeshEvent;
                _INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler value2 = ((_INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler)(System.Delegate.Combine(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.getModelHasLowDetailMeshEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
            remove
            {
                _INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler eventHandler = this.getModelHasLowDetailMeshEvent;
                _INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler value2 = ((_INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler)(System.Delegate.Remove(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.getModelHasLowDetailMeshEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
        }

        /// <summary>
        /// Typed event over getModelExtentsEvent. A handler added twice has to be removed twice.
        /// </summary>
        public event _INWEViewerCtlEvents_GetModelExtentsEventHandler GetModelExtents
        {
            add
            {
                _INWEViewerCtlEvents_GetModelExtentsEventHandler eventHandler = this.getModelExtentsEvent;
                _INWEViewerCtlEvents_GetModelExtentsEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_GetModelExtentsEventHandler value2 = ((_INWEViewerCtlEvents_GetModelExtentsEventHandler)(System.Delegate.Combine(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.getModelExtentsEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
            remove
            {
                _INWEViewerCtlEvents_GetModelExtentsEventHandler eventHandler = this.getModelExtentsEvent;
                _INWEViewerCtlEvents_GetModelExtentsEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_GetModelExtentsEventHandler value2 = ((_INWEViewerCtlEvents_GetModelExtentsEventHandler)(System.Delegate.Remove(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.getModelExtentsEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
        }

        /// <summary>
        /// Typed event over onPointPickedEvent, using the same atomic accessors.
        /// </summary>
        public event _INWEViewerCtlEvents_OnPointPickedEventHandler OnPointPicked
        {
            add
            {
                _INWEViewerCtlEvents_OnPointPickedEventHandler eventHandler = this.onPointPickedEvent;
                _INWEViewerCtlEvents_OnPointPickedEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_OnPointPickedEventHandler value2 = ((_INWEViewerCtlEvents_OnPointPickedEventHandler)(System.Delegate.Combine(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onPointPickedEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
            remove
            {
                _INWEViewerCtlEvents_OnPointPickedEventHandler eventHandler = this.onPointPickedEvent;
                _INWEViewerCtlEvents_OnPointPickedEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_OnPointPickedEventHandler value2 = ((_INWEViewerCtlEvents_OnPointPickedEventHandler)(System.Delegate.Remove(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onPointPickedEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
        }

        /// <summary>
        /// Typed event over onMinDistanceCalculatedEvent. Subscriptions made from any thread are
        /// merged safely by the retry loops.
        /// </summary>
        public event _INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler OnMinDistanceCalculated
        {
            add
            {
                _INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler eventHandler = this.onMinDistanceCalculatedEvent;
                _INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler value2 = ((_INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler)(System.Delegate.Combine(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onMinDistanceCalculatedEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
            remove
            {
                _INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler eventHandler = this.onMinDistanceCalculatedEvent;
                _INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler value2 = ((_INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler)(System.Delegate.Remove(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onMinDistanceCalculatedEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
        }

        /// <summary>
        /// Typed event over onControlCreatedEvent, managed with the same lock-free add and remove.
        /// </summary>
        public event _INWEViewerCtlEvents_OnControlCreatedEventHandler OnControlCreated
        {
            add
            {
                _INWEViewerCtlEvents_OnControlCreatedEventHandler eventHandler = this.onControlCreatedEvent;
                _INWEViewerCtlEvents_OnControlCreatedEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_OnControlCreatedEventHandler value2 = ((_INWEViewerCtlEvents_OnControlCreatedEventHandler)(System.Delegate.Combine(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onControlCreatedEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
            remove
            {
                _INWEViewerCtlEvents_OnControlCreatedEventHandler eventHandler = this.onControlCreatedEvent;
                _INWEViewerCtlEvents_OnControlCreatedEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_OnControlCreatedEventHandler value2 = ((_INWEViewerCtlEvents_OnControlCreatedEventHandler)(System.Delegate.Remove(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onControlCreatedEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
        }

        /// <summary>
        /// Typed event over onHelperViewTypeMenuEvent, using the shared accessor pattern.
        /// </summary>
        public event _INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler OnHelperViewTypeMenu
        {
            add
            {
                _INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler eventHandler = this.onHelperViewTypeMenuEvent;
                _INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler value2 = ((_INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler)(System.Delegate.Combine(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onHelperViewTypeMenuEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
            remove
            {
                _INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler eventHandler = this.onHelperViewTypeMenuEvent;
                _INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    _INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler value2 = ((_INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler)(System.Delegate.Remove(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onHelperViewTypeMenuEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
        }

        /// <summary>
        /// The last of the fourteen events: plain EventHandler-based, over
        /// onHelperVisualStyleMenuEvent, with the same atomic accessors.
        /// </summary>
        public event System.EventHandler OnHelperVisualStyleMenu
        {
            add
            {
                System.EventHandler eventHandler = this.onHelperVisualStyleMenuEvent;
                System.EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = ((System.EventHandler)(System.Delegate.Combine(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onHelperVisualStyleMenuEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
            remove
            {
                System.EventHandler eventHandler = this.onHelperVisualStyleMenuEvent;
                System.EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = ((System.EventHandler)(System.Delegate.Remove(eventHandler2, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.onHelperVisualStyleMenuEvent, value2, eventHandler2);
                }
                while ((eventHandler != eventHandler2));
            }
        }

        /// <summary>
        /// arrObjectsIDs is typed object and marshaled as a COM VARIANT, so an array passed here
        /// reaches the control as a SAFEARRAY. The wrapper checks neither element types nor
        /// emptiness. nColor is a raw uint like the color properties, and the three flags pass
        /// through in order.
        /// </summary>
        public virtual void AddSpecialSelectedShapes(object arrObjectsIDs, bool bChangeColor, uint nColor, bool bWireFrame, bool bIntersect)
        {
            // Methods use the same null guard as properties but report
            // ActiveXInvokeKind.MethodInvoke, so the message shows a method call rather than a
            // property access.
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("AddSpecialSelectedShapes", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.AddSpecialSelectedShapes(arrObjectsIDs, bChangeColor, nColor, bWireFrame, bIntersect);
        }

        /// <summary>
        /// Forwards three arguments in order. nColor uses the same raw uint representation as
        /// BackgroundColor and is not converted.
        /// </summary>
        public virtual void SetWorldUnselectedDecoration(bool bColor, uint nColor, bool bWireFrame)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetWorldUnselectedDecoration", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetWorldUnselectedDecoration(bColor, nColor, bWireFrame);
        }

        /// <summary>
        /// The three ids and pPackedMesh are object-typed and go to the control as VARIANTs, so the
        /// caller chooses their concrete types. The base point travels as three separate doubles,
        /// not as one structure.
        /// </summary>
        public virtual void BeginAskShapeInsertation(object nObjectID, object nShapeID, object pPackedMesh, double ptBaseX, double ptBaseY, double ptBaseZ)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BeginAskShapeInsertation", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.BeginAskShapeInsertation(nObjectID, nShapeID, pPackedMesh, ptBaseX, ptBaseY, ptBaseZ);
        }

        /// <summary>
        /// All four arguments, including the transform, are object-typed VARIANTs, so the .NET side
        /// checks neither the shape nor the size of mtTransform.
        /// </summary>
        public virtual void AddStaticWorldObject(object nObjectID, object nShapeID, object pPackedMesh, object mtTransform)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("AddStaticWorldObject", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.AddStaticWorldObject(nObjectID, nShapeID, pPackedMesh, mtTransform);
        }

        /// <summary>
        /// A synchronous call: the caller does not continue until the control's method returns,
        /// however long that takes.
        /// </summary>
        public virtual void WaitForEngine()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("WaitForEngine", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.WaitForEngine();
        }

        /// <summary>
        /// nEntityID is passed by ref. Its current value goes in, and whatever the control writes
        /// replaces the caller's variable; that is how an entity id comes back from this call.
        /// listenEvents and nType are ints passed through untouched.
        /// </summary>
        public virtual void ApplyCameraEnt(double ptOriginX, double ptOriginY, double ptOriginZ, double ptDestX, double ptDestY, double ptDestZ, int nType, string strText, int listenEvents, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyCameraEnt", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplyCameraEnt(ptOriginX, ptOriginY, ptOriginZ, ptDestX, ptDestY, ptDestZ, nType, strText, listenEvents, ref nEntityID);
        }

        /// <summary>
        /// Returns the control's 64-bit value as is. The wrapper neither interprets nor manages
        /// anything the value may refer to.
        /// </summary>
        public virtual long GetEngineInstance()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetEngineInstance", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            long returnValue = this.ocx.GetEngineInstance();
            return returnValue;
        }

        /// <summary>
        /// Two strings and a timeout forwarded in order. Any handling of nTimeOut, including zero
        /// or negative values, happens in the control.
        /// </summary>
        public virtual void TakeReportScreenshot(string strFileName, string strModelFilter, int nTimeOut)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("TakeReportScreenshot", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.TakeReportScreenshot(strFileName, strModelFilter, nTimeOut);
        }

        /// <summary>
        /// Forwards a single string unchanged, with no local copy and no validation.
        /// </summary>
        public virtual void SetCode(string code)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetCode", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetCode(code);
        }

        /// <summary>
        /// Returns the control's bool result directly. A false result is not turned into an
        /// exception, so callers must check it.
        /// </summary>
        public virtual bool StartVideoRecord(string strDestFileName, string strCodecOptions, int nFps)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StartVideoRecord", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            bool returnValue = this.ocx.StartVideoRecord(strDestFileName, strCodecOptions, nFps);
            return returnValue;
        }

        /// <summary>
        /// Returns the control's int unchanged; this wrapper assigns no meaning to particular
        /// values.
        /// </summary>
        public virtual int StopVideoRecord()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StopVideoRecord", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.StopVideoRecord();
            return returnValue;
        }

        /// <summary>
        /// Both out values are filled by the control. If the guard throws first, the caller's
        /// variables are not assigned by this call.
        /// </summary>
        public virtual void GetVideoRecordState(out int pRecTime, out string pstrError)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetVideoRecordState", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetVideoRecordState(out pRecTime, out pstrError);
        }

        /// <summary>
        /// pstrCodecOptions is ref, so the caller's string goes in and may come back changed.
        /// pstrFileExtention is out only, and pParentWindow is a long passed through as is.
        /// </summary>
        public virtual void ShowVideoCodecOptions(ref string pstrCodecOptions, out string pstrFileExtention, long pParentWindow)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ShowVideoCodecOptions", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ShowVideoCodecOptions(ref pstrCodecOptions, out pstrFileExtention, pParentWindow);
        }

        /// <summary>
        /// Returns the control's string for the given id and name. A null COM string comes back as
        /// null, so check before dereferencing.
        /// </summary>
        public virtual string GetParamValueFromObjectId(int idObject, string paramName)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetParamValueFromObjectId", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            string returnValue = this.ocx.GetParamValueFromObjectId(idObject, paramName);
            return returnValue;
        }

        /// <summary>
        /// Returns the control's int unchanged. No return value is treated as "not found" here; any
        /// such convention belongs to the control.
        /// </summary>
        public virtual int GetObjectIdFromParamValue(string paramName, string paramValue)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetObjectIdFromParamValue", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int returnValue = this.ocx.GetObjectIdFromParamValue(paramName, paramValue);
            return returnValue;
        }

        /// <summary>
        /// arrLandsIds is object-typed and sent as a VARIANT; an array arrives at the control as a
        /// SAFEARRAY without element checks.
        /// </summary>
        public virtual void SetVisibleLandSurfaces(object arrLandsIds)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetVisibleLandSurfaces", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetVisibleLandSurfaces(arrLandsIds);
        }

        /// <summary>
        /// Same VARIANT forwarding as SetVisibleLandSurfaces. The wrapper keeps no record of which
        /// surfaces were passed to either method.
        /// </summary>
        public virtual void SetSelectedLandSurfaces(object arrLandsIds)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetSelectedLandSurfaces", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetSelectedLandSurfaces(arrLandsIds);
        }

        /// <summary>
        /// Third method taking an object-typed arrLandsIds, forwarded unchanged.
        /// </summary>
        public virtual void FocusOnLandSurfaces(object arrLandsIds)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("FocusOnLandSurfaces", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.FocusOnLandSurfaces(arrLandsIds);
        }

        /// <summary>
        /// Two strings and a bool forwarded in order. No filter list is kept on the .NET side.
        /// </summary>
        public virtual void SetAdditionalObjectsFilter(string filterName, string filter, bool bForbidClipping)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetAdditionalObjectsFilter", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetAdditionalObjectsFilter(filterName, filter, bForbidClipping);
        }

        /// <summary>
        /// Both results come back as object-typed VARIANTs, so callers must cast them to the
        /// concrete type the control returns, typically an array when it returns a SAFEARRAY.
        /// </summary>
        public virtual void GetAdditionalObjectsFiltersInfo(out object arrResStrings, out object arrResStatuses)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetAdditionalObjectsFiltersInfo", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetAdditionalObjectsFiltersInfo(out arrResStrings, out arrResStatuses);
        }

        /// <summary>
        /// Nineteen positional arguments go to the control in exactly this order. Swapping two
        /// doubles compiles without complaint, so match names carefully when calling. No geometry
        /// is validated here.
        /// </summary>
        public virtual void SetClipBox(bool bEnabled, bool bShowButton, double ptCenterX, double ptCenterY, double ptCenterZ, double vtXX, double vtXY, double vtXZ, double vtYX, double vtYY, double vtYZ, double minusX, double plusX, double minusY, double plusY, double minusZ, double plusZ, int nClipMode, string strText)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetClipBox", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetClipBox(bEnabled, bShowButton, ptCenterX, ptCenterY, ptCenterZ, vtXX, vtXY, vtXZ, vtYX, vtYY, vtYZ, minusX, plusX, minusY, plusY, minusZ, plusZ, nClipMode, strText);
        }

        /// <summary>
        /// Three object-typed sets and an int flag forwarded unchanged. The method returns nothing,
        /// so any result has to come from the control by other means.
        /// </summary>
        public virtual void StartCalcMinDistancePlane(object arrSet1, object arrSet2, object arrMinDistSqr, int typeFlag)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StartCalcMinDistancePlane", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.StartCalcMinDistancePlane(arrSet1, arrSet2, arrMinDistSqr, typeFlag);
        }

        /// <summary>
        /// res is out only: the control sets it, and the caller's earlier value is ignored. The
        /// coordinates and category id pass through unchanged.
        /// </summary>
        public virtual void Load3DXPG(string strFilter, int obj_cat_id, double fX, double fY, double fZ, out int res)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Load3DXPG", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Load3DXPG(strFilter, obj_cat_id, fX, fY, fZ, out res);
        }

        /// <summary>
        /// arrSet goes out as a VARIANT, and arrOut comes back as an object the caller must cast.
        /// </summary>
        public virtual void HeightPoint(object arrSet, double point_x, double point_y, double point_z, out object arrOut)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("HeightPoint", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.HeightPoint(arrSet, point_x, point_y, point_z, out arrOut);
        }

        /// <summary>
        /// A single out object filled by the control, with nothing sent in.
        /// </summary>
        public virtual void TestPointHeight(out object arrOut)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("TestPointHeight", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.TestPointHeight(out arrOut);
        }

        /// <summary>
        /// No arguments and no result; it simply forwards the call.
        /// </summary>
        public virtual void ClearTmpXpgMesh()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ClearTmpXpgMesh", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ClearTmpXpgMesh();
        }

        /// <summary>
        /// Five inputs forwarded in order; res_code is out only and set by the control.
        /// </summary>
        public virtual void XPGMeshSetParam(int obj_id, double fX, double fY, double fZ, double scale, out int res_code)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("XPGMeshSetParam", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.XPGMeshSetParam(obj_id, fX, fY, fZ, scale, out res_code);
        }

        /// <summary>
        /// Path and category id forwarded unchanged; res is set by the control. The path is not
        /// checked for existence here.
        /// </summary>
        public virtual void LoadXPGXMesh(string sPath, int nCat_id, out int res)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LoadXPGXMesh", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.LoadXPGXMesh(sPath, nCat_id, out res);
        }

        /// <summary>
        /// A byte value is sent as is; the wrapper defines no enumeration of allowed styles.
        /// </summary>
        public virtual void SetVisualStyle(byte style)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetVisualStyle", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetVisualStyle(style);
        }

        /// <summary>
        /// Forwards a parameterless call; the wrapper keeps no list of hidden shapes.
        /// </summary>
        public virtual void RestoreHiddenShapes()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("RestoreHiddenShapes", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.RestoreHiddenShapes();
        }

        /// <summary>
        /// A byte is sent unchanged. This method and the IsOrthoPorjection property both reach the
        /// control, but this class keeps no link between them.
        /// </summary>
        public virtual void SetProjectionType(byte style)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetProjectionType", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetProjectionType(style);
        }

        /// <summary>
        /// A byte mode is sent unchanged, with no validation of the value.
        /// </summary>
        public virtual void SetClipSpaceMode(byte mode)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetClipSpaceMode", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetClipSpaceMode(mode);
        }

        /// <summary>
        /// arrPoints is object-typed and marshaled as a VARIANT; no point count or layout is
        /// checked here.
        /// </summary>
        public virtual void ClipSpaceOnExtents(object arrPoints)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ClipSpaceOnExtents", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ClipSpaceOnExtents(arrPoints);
        }

        /// <summary>
        /// A single object-typed VARIANT is forwarded under the parameter name shown.
        /// </summary>
        public virtual void SetShowRawPublications(object publuications)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetShowRawPublications", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetShowRawPublications(publuications);
        }

        /// <summary>
        /// Object-typed options are forwarded as a VARIANT without inspection.
        /// </summary>
        public virtual void SetRawPublicationOptions(object arrOptions)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetRawPublicationOptions", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetRawPublicationOptions(arrOptions);
        }

        /// <summary>
        /// A single id sent as an object-typed VARIANT, as opposed to the array form taken by
        /// HighlightItems.
        /// </summary>
        public virtual void HighlightItem(object nObjectID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("HighlightItem", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.HighlightItem(nObjectID);
        }

        /// <summary>
        /// Parameterless call forwarded to the control.
        /// </summary>
        public virtual void FocusOnModel()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("FocusOnModel", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.FocusOnModel();
        }

        /// <summary>
        /// A byte view code is sent unchanged; no mapping to named views exists in this class.
        /// </summary>
        public virtual void SetCameraView(byte view)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetCameraView", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetCameraView(view);
        }

        /// <summary>
        /// Parameterless call forwarded to the control.
        /// </summary>
        public virtual void Update3DMesh()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Update3DMesh", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Update3DMesh();
        }

        /// <summary>
        /// Parameterless call forwarded to the control. It does not set ocx; that happens only in
        /// AttachInterfaces, so Init3D itself needs ocx already present.
        /// </summary>
        public virtual void Init3D()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Init3D", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Init3D();
        }

        /// <summary>
        /// Array form of HighlightItem: arrObjectsID is object-typed and marshaled as a VARIANT.
        /// </summary>
        public virtual void HighlightItems(object arrObjectsID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("HighlightItems", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.HighlightItems(arrObjectsID);
        }

        /// <summary>
        /// Parameterless call forwarded to the control.
        /// </summary>
        public virtual void FocusOnSelected()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("FocusOnSelected", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.FocusOnSelected();
        }

        /// <summary>
        /// Two int inputs, two out results filled by the control. No coordinate conversion between
        /// form and control space happens in this wrapper.
        /// </summary>
        public virtual void GetObjectFromPoint(int nX, int nY, out int nObjectID, out int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetObjectFromPoint", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetObjectFromPoint(nX, nY, out nObjectID, out nEntityID);
        }

        /// <summary>
        /// Parameterless call forwarded. It clears nothing on the .NET side; event subscriptions
        /// and the sink stay in place.
        /// </summary>
        public virtual void ClearAll()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ClearAll", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ClearAll();
        }

        /// <summary>
        /// A parameterized property of the COM interface, exposed here as a get_ method that takes
        /// a byte index. Because it is a method, the guard reports MethodInvoke rather than
        /// PropertyGet.
        /// </summary>
        public virtual uint get_CameraKey(byte nDirection)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("get_CameraKey", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            uint returnValue = this.ocx.get_CameraKey(nDirection);
            return returnValue;
        }

        /// <summary>
        /// Setter half of the indexed CameraKey pair: the byte index selects the slot and pVal is
        /// sent unchanged.
        /// </summary>
        public virtual void set_CameraKey(byte nDirection, uint pVal)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("set_CameraKey", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.set_CameraKey(nDirection, pVal);
        }

        /// <summary>
        /// Parameterless call forwarded to the control. The event connection made in CreateSink is
        /// separate and stays in place.
        /// </summary>
        public virtual void ConnectionClose()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ConnectionClose", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ConnectionClose();
        }

        /// <summary>
        /// arrObjectIDs is object-typed and sent as a VARIANT without checks.
        /// </summary>
        public virtual void SetShowFilter(object arrObjectIDs)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetShowFilter", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetShowFilter(arrObjectIDs);
        }

        /// <summary>
        /// All six arguments go to the control in one call, and the wrapper stores none of them.
        /// The method is void, so success has to be learned from the control afterwards or from an
        /// exception thrown by the interop call.
        /// </summary>
        public virtual void ConnectToDatabase(string strServer, string strDatabase, string strDbUser, string strDbPassword, int nUserID, int nSessionID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ConnectToDatabase", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ConnectToDatabase(strServer, strDatabase, strDbUser, strDbPassword, nUserID, nSessionID);
        }

        /// <summary>
        /// A single filter string forwarded unchanged.
        /// </summary>
        public virtual void Load3D(string strFilter)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Load3D", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Load3D(strFilter);
        }

        /// <summary>
        /// Returns the control's VARIANT as object. Callers must cast it, and its layout is defined
        /// by the control rather than by this class.
        /// </summary>
        public virtual object GetCameraPosition()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetCameraPosition", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            object returnValue = this.ocx.GetCameraPosition();
            return returnValue;
        }

        /// <summary>
        /// Returns the control's VARIANT as object, uncached, so each call asks the control again.
        /// </summary>
        public virtual object GetLastObjectList()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetLastObjectList", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            object returnValue = this.ocx.GetLastObjectList();
            return returnValue;
        }

        /// <summary>
        /// Parameterless call forwarded to the control.
        /// </summary>
        public virtual void StartFrameSelection()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StartFrameSelection", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.StartFrameSelection();
        }

        /// <summary>
        /// color is a signed int here, unlike the uint colors used elsewhere, so the two are not
        /// interchangeable without a cast.
        /// </summary>
        public virtual void SetPersonStatus(bool isActive, int color, string displayName)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetPersonStatus", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetPersonStatus(isActive, color, displayName);
        }

        /// <summary>
        /// An int id forwarded unchanged.
        /// </summary>
        public virtual void SelectPerson(int personID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SelectPerson", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SelectPerson(personID);
        }

        /// <summary>
        /// Parameterless call forwarded to the control.
        /// </summary>
        public virtual void FocusOnPerson()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("FocusOnPerson", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.FocusOnPerson();
        }

        /// <summary>
        /// The ids go as a VARIANT, alpha as a double, and two bool flags follow in order; nothing
        /// is recorded locally.
        /// </summary>
        public virtual void SetObjectsCorrection(object arrObjectsIDs, double fAlpha, bool bApplyToRender, bool bAddToCorrectionList)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetObjectsCorrection", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetObjectsCorrection(arrObjectsIDs, fAlpha, bApplyToRender, bAddToCorrectionList);
        }

        /// <summary>
        /// newColor is a raw uint and fNewAlpha a separate double, so the alpha is not packed into
        /// the color argument by this wrapper.
        /// </summary>
        public virtual void SetObjectsCorrectionColor(object arrObjectsIDs, uint newColor, double fNewAlpha, bool bApplyToRender, bool bAddToCorrectionList)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetObjectsCorrectionColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetObjectsCorrectionColor(arrObjectsIDs, newColor, fNewAlpha, bApplyToRender, bAddToCorrectionList);
        }

        /// <summary>
        /// Parameterless call forwarded to the control.
        /// </summary>
        public virtual void ClearObjectsCorrection()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ClearObjectsCorrection", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ClearObjectsCorrection();
        }

        /// <summary>
        /// arrObjectsIDs is object-typed and sent as a VARIANT. This class keeps no record that
        /// RestoreHiddenShapes could use.
        /// </summary>
        public virtual void HideObjects(object arrObjectsIDs)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("HideObjects", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.HideObjects(arrObjectsIDs);
        }

        /// <summary>
        /// The file name is forwarded unchanged; no path check is made here.
        /// </summary>
        public virtual void LoadMeshFromFile(string strFileName)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LoadMeshFromFile", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.LoadMeshFromFile(strFileName);
        }

        /// <summary>
        /// Returns the control's bool unchanged; a false result raises nothing on the .NET side.
        /// </summary>
        public virtual bool PrepareDB()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("PrepareDB", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            bool returnValue = this.ocx.PrepareDB();
            return returnValue;
        }

        /// <summary>
        /// One bool in and seven out doubles filled by the control. If the guard throws, none of
        /// the caller's variables are assigned by this call.
        /// </summary>
        public virtual void GetMinDistanceSelected(bool bDrawDist, out double fMinDist, out double fPt1X, out double fPt1Y, out double fPt1Z, out double fPt2X, out double fPt2Y, out double fPt2Z)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetMinDistanceSelected", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetMinDistanceSelected(bDrawDist, out fMinDist, out fPt1X, out fPt1Y, out fPt1Z, out fPt2X, out fPt2Y, out fPt2Z);
        }

        /// <summary>
        /// Seven object-typed VARIANTs forwarded in order. This class does not check that any
        /// arrays among them have matching lengths.
        /// </summary>
        public virtual void ReloadManagedMash(object arrObjectsID, object arrPtXmin, object arrPtXmax, object arrPtYmin, object arrPtYmax, object arrPtZmin, object arrPtZmax)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ReloadManagedMash", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ReloadManagedMash(arrObjectsID, arrPtXmin, arrPtXmax, arrPtYmin, arrPtYmax, arrPtZmin, arrPtZmax);
        }

        /// <summary>
        /// Shape id and binary payload both travel as object-typed VARIANTs, so the caller picks
        /// the concrete types, for example a byte array.
        /// </summary>
        public virtual void ReceiveManagedShape(object nShapeID, object arrBinary)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ReceiveManagedShape", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ReceiveManagedShape(nShapeID, arrBinary);
        }

        /// <summary>
        /// Database name and two int ids forwarded in one call; nothing is stored in the wrapper.
        /// </summary>
        public virtual void ConnectToManagedSource(string strDatabaseName, int nUserID, int nSessionID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ConnectToManagedSource", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ConnectToManagedSource(strDatabaseName, nUserID, nSessionID);
        }

        /// <summary>
        /// Two ids, a box given as six doubles, and a file name, forwarded in order with no
        /// validation.
        /// </summary>
        public virtual void ReceiveMeshFromFile(int idShape, int idObject, double ptMinX, double ptMinY, double ptMinZ, double ptMaxX, double ptMaxY, double ptMaxZ, string strCacheFileName)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ReceiveMeshFromFile", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ReceiveMeshFromFile(idShape, idObject, ptMinX, ptMinY, ptMinZ, ptMaxX, ptMaxY, ptMaxZ, strCacheFileName);
        }

        /// <summary>
        /// A connection string and two int ids forwarded unchanged; the method returns nothing.
        /// </summary>
        public virtual void ConnectToSOAPsource(string strConnection, int nUserID, int nSessionID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ConnectToSOAPsource", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ConnectToSOAPsource(strConnection, nUserID, nSessionID);
        }

        /// <summary>
        /// Parameterless call forwarded to the control.
        /// </summary>
        public virtual void AskSomething()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("AskSomething", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.AskSomething();
        }

        /// <summary>
        /// Two flags and a message forwarded in order. The method returns immediately with the
        /// control's return; results do not come back through this call.
        /// </summary>
        public virtual void BeginAskObjects(bool bOkButton, string strMessage, bool bAutoClose)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BeginAskObjects", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.BeginAskObjects(bOkButton, strMessage, bAutoClose);
        }

        /// <summary>
        /// Same argument shape as BeginAskObjects and forwarded the same way, with no local state.
        /// </summary>
        public virtual void BeginAskPoints(bool bOkButton, string strMessage, bool bAutoClose)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("BeginAskPoints", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.BeginAskPoints(bOkButton, strMessage, bAutoClose);
        }

        /// <summary>
        /// Two flags and a message forwarded in order.
        /// </summary>
        public virtual void SetInputDialogMode(bool bClose, bool bCloseWithOk, string strMessage)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetInputDialogMode", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputDialogMode(bClose, bCloseWithOk, strMessage);
        }

        /// <summary>
        /// The file name is forwarded unchanged; the wrapper does not create directories or check
        /// the path.
        /// </summary>
        public virtual void TakeScreenshot(string strFilaeName)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("TakeScreenshot", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.TakeScreenshot(strFilaeName);
        }

        /// <summary>
        /// Parameterless call forwarded to the control.
        /// </summary>
        public virtual void Redraw3D()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Redraw3D", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Redraw3D();
        }

        /// <summary>
        /// Synchronous call that returns only when the control's method returns.
        /// </summary>
        public virtual void WaitFor3DInitialization()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("WaitFor3DInitialization", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.WaitFor3DInitialization();
        }

        /// <summary>
        /// Returns the control's bool unchanged, queried fresh on each call.
        /// </summary>
        public virtual bool Is3dInitialized()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Is3dInitialized", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            bool returnValue = this.ocx.Is3dInitialized();
            return returnValue;
        }

        /// <summary>
        /// Font name, size and style flags go to the control. This is separate from the Font
        /// property inherited from Control, which this method does not touch.
        /// </summary>
        public virtual void SetFont(string strFontName, int nFontSize, bool bBold, bool bItalic)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetFont", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetFont(strFontName, nFontSize, bBold, bItalic);
        }

        /// <summary>
        /// Both points are object-typed VARIANTs. Their layout should match what the control
        /// expects, for example the value it returns from GetCameraPosition.
        /// </summary>
        public virtual void SetCameraPosition(object ptCameraPos, object ptLookAt)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetCameraPosition", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetCameraPosition(ptCameraPos, ptLookAt);
        }

        /// <summary>
        /// An int id forwarded unchanged; nothing local is removed.
        /// </summary>
        public virtual void RemoveEntity(int entId)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("RemoveEntity", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.RemoveEntity(entId);
        }

        /// <summary>
        /// argbColor is a signed int, so unlike the uint colors a value such as Color.ToArgb() fits
        /// without a cast. nEntityID is ref: the control's written value replaces the caller's
        /// variable.
        /// </summary>
        public virtual void ApplyCylinder(double fRadius, double fHeight, double fStartX, double fStartY, double fStartZ, double fDirX, double fDirY, double fDirZ, int argbColor, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyCylinder", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplyCylinder(fRadius, fHeight, fStartX, fStartY, fStartZ, fDirX, fDirY, fDirZ, argbColor, ref nEntityID);
        }

        /// <summary>
        /// Radius, centre and color forwarded in order; nEntityID is ref and updated from the
        /// control.
        /// </summary>
        public virtual void ApplySphere(double fRadius, double fX, double fY, double fZ, int argbColor, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplySphere", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplySphere(fRadius, fX, fY, fZ, argbColor, ref nEntityID);
        }

        /// <summary>
        /// Two endpoints as six doubles plus an int color; the ref nEntityID receives the control's
        /// value.
        /// </summary>
        public virtual void ApplyLineSegment(double fX1, double fY1, double fZ1, double fX2, double fY2, double fZ2, int argbColor, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyLineSegment", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplyLineSegment(fX1, fY1, fZ1, fX2, fY2, fZ2, argbColor, ref nEntityID);
        }

        /// <summary>
        /// An origin and two vectors as nine doubles, then color and ref id. No check is made here
        /// on the vectors.
        /// </summary>
        public virtual void ApplyRectangle(double ptOriginX, double ptOriginY, double ptOriginZ, double vtUx, double vtUy, double vtUz, double vtVx, double vtVy, double vtVz, int argbColor, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyRectangle", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplyRectangle(ptOriginX, ptOriginY, ptOriginZ, vtUx, vtUy, vtUz, vtVx, vtVy, vtVz, argbColor, ref nEntityID);
        }

        /// <summary>
        /// Text, position and a bool forwarded in order; nEntityID is ref.
        /// </summary>
        public virtual void ApplyText(string strText, double ptOriginX, double ptOriginY, double ptOriginZ, bool bCloseButton, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyText", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplyText(strText, ptOriginX, ptOriginY, ptOriginZ, bCloseButton, ref nEntityID);
        }

        /// <summary>
        /// Sixteen positional arguments: two radii, height, origin, direction and orientation
        /// vectors, two offsets, color and ref id. The order must be kept exactly.
        /// </summary>
        public virtual void ApplyCone(double fRadius1, double fRadius2, double fHeight, double ptOriginX, double ptOriginY, double ptOriginZ, double vtDirectionX, double vtDirectionY, double vtDirectionZ, double vtOrientationX, double vtOrientationY, double vtOrientationZ, double fOffsetX, double fOffsetY, int argbColor, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyCone", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplyCone(fRadius1, fRadius2, fHeight, ptOriginX, ptOriginY, ptOriginZ, vtDirectionX, vtDirectionY, vtDirectionZ, vtOrientationX, vtOrientationY, vtOrientationZ, fOffsetX, fOffsetY, argbColor, ref nEntityID);
        }

        /// <summary>
        /// Two radii, an origin and a normal as doubles, then color and ref id, forwarded
        /// unchanged.
        /// </summary>
        public virtual void ApplyTorus(double fRadiusInner, double fRadiusOuter, double ptOriginX, double ptOriginY, double ptOriginZ, double vtNormalX, double vtNormalY, double vtNormalZ, int argbColor, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyTorus", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplyTorus(fRadiusInner, fRadiusOuter, ptOriginX, ptOriginY, ptOriginZ, vtNormalX, vtNormalY, vtNormalZ, argbColor, ref nEntityID);
        }

        /// <summary>
        /// Adds an angle and an orientation vector to ApplyTorus's parameters. All are forwarded in
        /// order, with nEntityID by ref.
        /// </summary>
        public virtual void ApplyTorusArc(double fRadiusInner, double fRadiusOuter, double fAngle, double ptOriginX, double ptOriginY, double ptOriginZ, double vtNormalX, double vtNormalY, double vtNormalZ, double vtOrientationX, double vtOrientationY, double vtOrientationZ, int argbColor, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyTorusArc", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplyTorusArc(fRadiusInner, fRadiusOuter, fAngle, ptOriginX, ptOriginY, ptOriginZ, vtNormalX, vtNormalY, vtNormalZ, vtOrientationX, vtOrientationY, vtOrientationZ, argbColor, ref nEntityID);
        }

        /// <summary>
        /// Same geometry parameters as ApplyCylinder, but takes listenEvents instead of a color;
        /// nEntityID is ref.
        /// </summary>
        public virtual void ApplyDimensionalCylinder(double fRadius, double fHeight, double fStartX, double fStartY, double fStartZ, double fDirX, double fDirY, double fDirZ, int listenEvents, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyDimensionalCylinder", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplyDimensionalCylinder(fRadius, fHeight, fStartX, fStartY, fStartZ, fDirX, fDirY, fDirZ, listenEvents, ref nEntityID);
        }

        /// <summary>
        /// Radius and centre plus listenEvents, forwarded unchanged; nEntityID is ref.
        /// </summary>
        public virtual void ApplyDimensionalSphere(double fRadius, double fOriginX, double fOriginY, double fOriginZ, int listenEvents, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyDimensionalSphere", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplyDimensionalSphere(fRadius, fOriginX, fOriginY, fOriginZ, listenEvents, ref nEntityID);
        }

        /// <summary>
        /// Origin first, then text, unlike ApplyText where the text comes first; check the order
        /// when calling. nEntityID is ref.
        /// </summary>
        public virtual void ApplyTextComment(double fOriginX, double fOriginY, double fOriginZ, string strText, int listenEvents, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyTextComment", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplyTextComment(fOriginX, fOriginY, fOriginZ, strText, listenEvents, ref nEntityID);
        }

        /// <summary>
        /// Two points as six doubles and listenEvents forwarded; the ref nEntityID is updated by
        /// the control.
        /// </summary>
        public virtual void Apply2PointsDimension(double pt1x, double pt1y, double pt1z, double pt2x, double pt2y, double pt2z, int listenEvents, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Apply2PointsDimension", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Apply2PointsDimension(pt1x, pt1y, pt1z, pt2x, pt2y, pt2z, listenEvents, ref nEntityID);
        }

        /// <summary>
        /// Two strings forwarded unchanged; nothing is loaded or parsed on the .NET side.
        /// </summary>
        public virtual void LoadLocalization(string strLocalizationFile, string strLanguageId)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LoadLocalization", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.LoadLocalization(strLocalizationFile, strLanguageId);
        }

        /// <summary>
        /// Entity id, signed-int color and a double third argument forwarded in order.
        /// </summary>
        public virtual void SetEntityColor(int nEntID, int argbColor, double fAlwaysOnTop)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetEntityColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetEntityColor(nEntID, argbColor, fAlwaysOnTop);
        }

        /// <summary>
        /// Entity and sub-id, a distance, two signed-int colors and a visibility flag forwarded in
        /// order.
        /// </summary>
        public virtual void ApplyTextSettings(int nEntID, int nEntSubId, double fDistance, int argbTextColor, int argbFrameColor, bool bVisible)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyTextSettings", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplyTextSettings(nEntID, nEntSubId, fDistance, argbTextColor, argbFrameColor, bVisible);
        }

        /// <summary>
        /// entIds is an object-typed VARIANT and bValue applies to all of them in one call.
        /// </summary>
        public virtual void SetSelectedEntities(object entIds, bool bValue)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetSelectedEntities", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetSelectedEntities(entIds, bValue);
        }

        /// <summary>
        /// A single id, but typed object and sent as a VARIANT rather than as an int.
        /// </summary>
        public virtual void FocusOnEntity(object entId)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("FocusOnEntity", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.FocusOnEntity(entId);
        }

        /// <summary>
        /// arrPoints is object-typed and forwarded as a VARIANT without checks on its layout.
        /// </summary>
        public virtual void FocusOnPoints(object arrPoints)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("FocusOnPoints", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.FocusOnPoints(arrPoints);
        }

        /// <summary>
        /// The matrix goes in as an object-typed VARIANT; both results come back as objects the
        /// caller must cast.
        /// </summary>
        public virtual void TransformSelectedShapes(object matrix, bool bReturnNewSizes, out object arrResShapesIDs, out object arrResNewExtents)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("TransformSelectedShapes", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.TransformSelectedShapes(matrix, bReturnNewSizes, out arrResShapesIDs, out arrResNewExtents);
        }

        /// <summary>
        /// Three id arrays and a matrix go in as VARIANTs; only the new extents come back, through
        /// the out object.
        /// </summary>
        public virtual void TransformCopySelectedShapes(object matrix, bool bReturnNewSizes, object arrShapesIDsOld, object arrShapesIDsNew, object arrObjectsIDsNew, out object arrResNewExtents)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("TransformCopySelectedShapes", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.TransformCopySelectedShapes(matrix, bReturnNewSizes, arrShapesIDsOld, arrShapesIDsNew, arrObjectsIDsNew, out arrResNewExtents);
        }

        /// <summary>
        /// A base point and a text point as six doubles, then text and listenEvents; nEntityID is
        /// ref.
        /// </summary>
        public virtual void ApplyTagComment(double ptBaseX, double ptBaseY, double ptBaseZ, double ptTextX, double ptTextY, double ptTextZ, string strText, int listenEvents, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyTagComment", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplyTagComment(ptBaseX, ptBaseY, ptBaseZ, ptTextX, ptTextY, ptTextZ, strText, listenEvents, ref nEntityID);
        }

        /// <summary>
        /// Seventeen positional arguments ending with the ref nEntityID. The bool bBiggerAngle and
        /// the text sit between the radius and listenEvents, so keep the order exact.
        /// </summary>
        public virtual void ApplyAngleDimension(double ptCenterX, double ptCenterY, double ptCenterZ, double pt1x, double pt1y, double pt1z, double pt2x, double pt2y, double pt2z, double vtNormalX, double vtNormalY, double vtNormalZ, double fRadius, bool bBiggerAngle, string strText, int listenEvents, ref int nEntityID)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ApplyAngleDimension", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ApplyAngleDimension(ptCenterX, ptCenterY, ptCenterZ, pt1x, pt1y, pt1z, pt2x, pt2y, pt2z, vtNormalX, vtNormalY, vtNormalZ, fRadius, bBiggerAngle, strText, listenEvents, ref nEntityID);
        }

        /// <summary>
        /// Shape ids and matrices are separate object-typed VARIANTs; the wrapper does not check
        /// that they pair up.
        /// </summary>
        public virtual void TransformSelectedShapesSeparately(object arrShapesIDs, object arrMatrices, out object arrResNewExtents)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("TransformSelectedShapesSeparately", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.TransformSelectedShapesSeparately(arrShapesIDs, arrMatrices, out arrResNewExtents);
        }

        /// <summary>
        /// A flag and a double distance forwarded in order.
        /// </summary>
        public virtual void SetAvatarView(bool bEnabled, double fViewDistanse)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetAvatarView", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetAvatarView(bEnabled, fViewDistanse);
        }

        /// <summary>
        /// Three object-typed sets forwarded; nothing is returned by this call.
        /// </summary>
        public virtual void StartCalcMinDistance(object arrSet1, object arrSet2, object arrMinDistSqr)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StartCalcMinDistance", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.StartCalcMinDistance(arrSet1, arrSet2, arrMinDistSqr);
        }

        /// <summary>
        /// Builds the multicaster around this control and registers it with the COM object's
        /// connection point for _INWEViewerCtlEvents. Any exception is swallowed, so the control
        /// keeps working but no events reach subscribers. It uses ocx, so the connection cannot be
        /// made if that is still null.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                // The sink must exist before the cookie, because the cookie constructor registers
                // this instance.
                this.eventMulticaster = new AxTORTALORViewerCtlEventMulticaster(this);
                // Connects the sink to the connection point identified by the event interface
                // type; the returned cookie is kept so DetachSink can undo it.
                this.cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(Interop.GarraTor._INWEViewerCtlEvents));
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Disconnects the sink so the COM object stops calling into it. Errors, including a cookie
        /// that was never created, are caught and ignored.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                // Uses the cookie saved by CreateSink; after this, RaiseOn methods are only
                // reached if something calls them directly.
                this.cookie.Disconnect();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Fetches the ActiveX object from AxHost and casts it to the viewer interface. If the cast
        /// throws, the exception is ignored and ocx stays null, so every wrapper member keeps
        /// throwing InvalidActiveXStateException.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                // GetOcx returns the hosted object. The explicit cast requires it to support
                // INWEViewerCtl; otherwise it throws and the catch below leaves ocx unset.
                this.ocx = ((Interop.GarraTor.INWEViewerCtl)(this.GetOcx()));
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Invokes the OnObjectPicked subscribers in the order they were added, on the calling
        /// thread, with the given sender and argument. With no subscribers it does nothing. Being
        /// internal, it can be called by types in this assembly, such as the multicaster class that
        /// CreateSink instantiates.
        /// </summary>
        internal void RaiseOnOnObjectPicked(object sender, _INWEViewerCtlEvents_OnObjectPickedEvent e)
        {
            if ((this.onObjectPickedEvent != null))
            {
                this.onObjectPickedEvent(sender, e);
            }
        }

        /// <summary>
        /// Invokes OnChangeStatus subscribers in order; with none subscribed, it returns without
        /// doing anything.
        /// </summary>
        internal void RaiseOnOnChangeStatus(object sender, _INWEViewerCtlEvents_OnChangeStatusEvent e)
        {
            if ((this.onChangeStatusEvent != null))
            {
                this.onChangeStatusEvent(sender, e);
            }
        }

        /// <summary>
        /// Passes the sender and EventArgs through unchanged to the OnContextMenuUp subscribers.
        /// </summary>
        internal void RaiseOnOnContextMenuUp(object sender, System.EventArgs e)
        {
            if ((this.onContextMenuUpEvent != null))
            {
                this.onContextMenuUpEvent(sender, e);
            }
        }

        /// <summary>
        /// Passes the sender and EventArgs through unchanged to the OnContextMenuDown subscribers.
        /// </summary>
        internal void RaiseOnOnContextMenuDown(object sender, System.EventArgs e)
        {
            if ((this.onContextMenuDownEvent != null))
            {
                this.onContextMenuDownEvent(sender, e);
            }
        }

        /// <summary>
        /// Delivers the typed argument to every OnManagedShapeRequest subscriber. A handler that
        /// throws stops the ones after it.
        /// </summary>
        internal void RaiseOnOnManagedShapeRequest(object sender, _INWEViewerCtlEvents_OnManagedShapeRequestEvent e)
        {
            if ((this.onManagedShapeRequestEvent != null))
            {
                this.onManagedShapeRequestEvent(sender, e);
            }
        }

        /// <summary>
        /// Delivers the typed argument to DownloadShapes subscribers in subscription order.
        /// </summary>
        internal void RaiseOnDownloadShapes(object sender, _INWEViewerCtlEvents_DownloadShapesEvent e)
        {
            if ((this.downloadShapesEvent != null))
            {
                this.downloadShapesEvent(sender, e);
            }
        }

        /// <summary>
        /// Delivers the typed argument to CountShapesSize subscribers; nothing happens when the
        /// list is null.
        /// </summary>
        internal void RaiseOnCountShapesSize(object sender, _INWEViewerCtlEvents_CountShapesSizeEvent e)
        {
            if ((this.countShapesSizeEvent != null))
            {
                this.countShapesSizeEvent(sender, e);
            }
        }

        /// <summary>
        /// Delivers the typed argument to GetModelHasLowDetailMesh subscribers in order.
        /// </summary>
        internal void RaiseOnGetModelHasLowDetailMesh(object sender, _INWEViewerCtlEvents_GetModelHasLowDetailMeshEvent e)
        {
            if ((this.getModelHasLowDetailMeshEvent != null))
            {
                this.getModelHasLowDetailMeshEvent(sender, e);
            }
        }

        /// <summary>
        /// Delivers the typed argument to GetModelExtents subscribers in order.
        /// </summary>
        internal void RaiseOnGetModelExtents(object sender, _INWEViewerCtlEvents_GetModelExtentsEvent e)
        {
            if ((this.getModelExtentsEvent != null))
            {
                this.getModelExtentsEvent(sender, e);
            }
        }

        /// <summary>
        /// Delivers the typed argument to OnPointPicked subscribers; an exception from one handler
        /// propagates to the caller.
        /// </summary>
        internal void RaiseOnOnPointPicked(object sender, _INWEViewerCtlEvents_OnPointPickedEvent e)
        {
            if ((this.onPointPickedEvent != null))
            {
                this.onPointPickedEvent(sender, e);
            }
        }

        /// <summary>
        /// Delivers the typed argument to OnMinDistanceCalculated subscribers in order.
        /// </summary>
        internal void RaiseOnOnMinDistanceCalculated(object sender, _INWEViewerCtlEvents_OnMinDistanceCalculatedEvent e)
        {
            if ((this.onMinDistanceCalculatedEvent != null))
            {
                this.onMinDistanceCalculatedEvent(sender, e);
            }
        }

        /// <summary>
        /// Delivers the typed argument to OnControlCreated subscribers in order.
        /// </summary>
        internal void RaiseOnOnControlCreated(object sender, _INWEViewerCtlEvents_OnControlCreatedEvent e)
        {
            if ((this.onControlCreatedEvent != null))
            {
                this.onControlCreatedEvent(sender, e);
            }
        }

        /// <summary>
        /// Delivers the typed argument to OnHelperViewTypeMenu subscribers in order.
        /// </summary>
        internal void RaiseOnOnHelperViewTypeMenu(object sender, _INWEViewerCtlEvents_OnHelperViewTypeMenuEvent e)
        {
            if ((this.onHelperViewTypeMenuEvent != null))
            {
                this.onHelperViewTypeMenuEvent(sender, e);
            }
        }

        /// <summary>
        /// Passes the sender and EventArgs unchanged to OnHelperVisualStyleMenu subscribers, the
        /// last of the fourteen raise methods.
        /// </summary>
        internal void RaiseOnOnHelperVisualStyleMenu(object sender, System.EventArgs e)
        {
            if ((this.onHelperVisualStyleMenuEvent != null))
            {
                this.onHelperVisualStyleMenuEvent(sender, e);
            }
        }
    }
}
