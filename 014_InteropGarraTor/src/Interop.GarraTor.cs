namespace Interop.GarraTor
{
    using System.Runtime.InteropServices;
    
    internal sealed partial class _INWEViewerCtlEvents_EventProvider : _INWEViewerCtlEvents_Event, System.IDisposable
    {
        
        private System.WeakReference m_wkConnectionPointContainer;
        
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pLocalConnectionPoint;
            pLocalConnectionPoint = null;
            System.Guid m_ctlID = new System.Guid(0xdadb9e1d, 0xe0d7, 0x4edb, 0xa5, 0x59, 0xe5, 0x20, 0x32, 0xaa, 0xcb, 0x67);
            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(this.m_wkConnectionPointContainer.Target)).FindConnectionPoint(ref m_ctlID, out pLocalConnectionPoint);
            this.m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(pLocalConnectionPoint));
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        public void add_OnObjectPicked(_INWEViewerCtlEvents_OnObjectPickedEventHandler handler)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                tmp_EventSinkHelper.m_OnObjectPickedDelegate = handler;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_OnObjectPicked(_INWEViewerCtlEvents_OnObjectPickedEventHandler handler)
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            if (((tmp_EventSinkHelper.m_OnObjectPickedDelegate != null) 
                                        && tmp_EventSinkHelper.m_OnObjectPickedDelegate.Equals(handler)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void add_OnChangeStatus(_INWEViewerCtlEvents_OnChangeStatusEventHandler handler)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                tmp_EventSinkHelper.m_OnChangeStatusDelegate = handler;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_OnChangeStatus(_INWEViewerCtlEvents_OnChangeStatusEventHandler handler)
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            if (((tmp_EventSinkHelper.m_OnChangeStatusDelegate != null) 
                                        && tmp_EventSinkHelper.m_OnChangeStatusDelegate.Equals(handler)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void add_OnContextMenuUp(_INWEViewerCtlEvents_OnContextMenuUpEventHandler handler)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                tmp_EventSinkHelper.m_OnContextMenuUpDelegate = handler;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_OnContextMenuUp(_INWEViewerCtlEvents_OnContextMenuUpEventHandler handler)
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            if (((tmp_EventSinkHelper.m_OnContextMenuUpDelegate != null) 
                                        && tmp_EventSinkHelper.m_OnContextMenuUpDelegate.Equals(handler)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void add_OnContextMenuDown(_INWEViewerCtlEvents_OnContextMenuDownEventHandler handler)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                tmp_EventSinkHelper.m_OnContextMenuDownDelegate = handler;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_OnContextMenuDown(_INWEViewerCtlEvents_OnContextMenuDownEventHandler handler)
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            if (((tmp_EventSinkHelper.m_OnContextMenuDownDelegate != null) 
                                        && tmp_EventSinkHelper.m_OnContextMenuDownDelegate.Equals(handler)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void add_OnManagedShapeRequest(_INWEViewerCtlEvents_OnManagedShapeRequestEventHandler handler)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                tmp_EventSinkHelper.m_OnManagedShapeRequestDelegate = handler;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_OnManagedShapeRequest(_INWEViewerCtlEvents_OnManagedShapeRequestEventHandler handler)
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            if (((tmp_EventSinkHelper.m_OnManagedShapeRequestDelegate != null) 
                                        && tmp_EventSinkHelper.m_OnManagedShapeRequestDelegate.Equals(handler)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void add_DownloadShapes(_INWEViewerCtlEvents_DownloadShapesEventHandler handler)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                tmp_EventSinkHelper.m_DownloadShapesDelegate = handler;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_DownloadShapes(_INWEViewerCtlEvents_DownloadShapesEventHandler handler)
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            if (((tmp_EventSinkHelper.m_DownloadShapesDelegate != null) 
                                        && tmp_EventSinkHelper.m_DownloadShapesDelegate.Equals(handler)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void add_CountShapesSize(_INWEViewerCtlEvents_CountShapesSizeEventHandler handler)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                tmp_EventSinkHelper.m_CountShapesSizeDelegate = handler;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_CountShapesSize(_INWEViewerCtlEvents_CountShapesSizeEventHandler handler)
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            if (((tmp_EventSinkHelper.m_CountShapesSizeDelegate != null) 
                                        && tmp_EventSinkHelper.m_CountShapesSizeDelegate.Equals(handler)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void add_GetModelHasLowDetailMesh(_INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler handler)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                tmp_EventSinkHelper.m_GetModelHasLowDetailMeshDelegate = handler;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_GetModelHasLowDetailMesh(_INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler handler)
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            if (((tmp_EventSinkHelper.m_GetModelHasLowDetailMeshDelegate != null) 
                                        && tmp_EventSinkHelper.m_GetModelHasLowDetailMeshDelegate.Equals(handler)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void add_GetModelExtents(_INWEViewerCtlEvents_GetModelExtentsEventHandler handler)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                tmp_EventSinkHelper.m_GetModelExtentsDelegate = handler;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_GetModelExtents(_INWEViewerCtlEvents_GetModelExtentsEventHandler handler)
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            if (((tmp_EventSinkHelper.m_GetModelExtentsDelegate != null) 
                                        && tmp_EventSinkHelper.m_GetModelExtentsDelegate.Equals(handler)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void add_OnPointPicked(_INWEViewerCtlEvents_OnPointPickedEventHandler handler)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                tmp_EventSinkHelper.m_OnPointPickedDelegate = handler;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_OnPointPicked(_INWEViewerCtlEvents_OnPointPickedEventHandler handler)
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            if (((tmp_EventSinkHelper.m_OnPointPickedDelegate != null) 
                                        && tmp_EventSinkHelper.m_OnPointPickedDelegate.Equals(handler)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void add_OnMinDistanceCalculated(_INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler handler)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                tmp_EventSinkHelper.m_OnMinDistanceCalculatedDelegate = handler;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_OnMinDistanceCalculated(_INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler handler)
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            if (((tmp_EventSinkHelper.m_OnMinDistanceCalculatedDelegate != null) 
                                        && tmp_EventSinkHelper.m_OnMinDistanceCalculatedDelegate.Equals(handler)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void add_OnControlCreated(_INWEViewerCtlEvents_OnControlCreatedEventHandler handler)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                tmp_EventSinkHelper.m_OnControlCreatedDelegate = handler;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_OnControlCreated(_INWEViewerCtlEvents_OnControlCreatedEventHandler handler)
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            if (((tmp_EventSinkHelper.m_OnControlCreatedDelegate != null) 
                                        && tmp_EventSinkHelper.m_OnControlCreatedDelegate.Equals(handler)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void add_OnHelperViewTypeMenu(_INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler handler)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                tmp_EventSinkHelper.m_OnHelperViewTypeMenuDelegate = handler;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_OnHelperViewTypeMenu(_INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler handler)
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            if (((tmp_EventSinkHelper.m_OnHelperViewTypeMenuDelegate != null) 
                                        && tmp_EventSinkHelper.m_OnHelperViewTypeMenuDelegate.Equals(handler)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void add_OnHelperVisualStyleMenu(_INWEViewerCtlEvents_OnHelperVisualStyleMenuEventHandler handler)
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                tmp_EventSinkHelper.m_OnHelperVisualStyleMenuDelegate = handler;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_OnHelperVisualStyleMenu(_INWEViewerCtlEvents_OnHelperVisualStyleMenuEventHandler handler)
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            if (((tmp_EventSinkHelper.m_OnHelperVisualStyleMenuDelegate != null) 
                                        && tmp_EventSinkHelper.m_OnHelperVisualStyleMenuDelegate.Equals(handler)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public _INWEViewerCtlEvents_EventProvider(object container)
        {
            this.m_wkConnectionPointContainer = new System.WeakReference(((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container)), false);
        }
        
        public void Dispose()
        {
            this.GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
    
    public enum Cursor3DOverride
    {
        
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
        
        eCursorWait = 11,
    }
    
    public enum ECamMode
    {
        
        cmEye = 0,
        
        cmHand = 1,
        
        cmOrbit = 2,
        
        cmSpin = 3,
        
        cmMouseFly = 4,
    }
    
    public enum EGraphicsObjectType
    {
        
        eObjNone = 0,
        
        eObjModel = 1,
        
        eObjDynamic = 2,
        
        eObjLand = 3,
    }
    
    public enum EStatus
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
}
