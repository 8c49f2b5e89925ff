/*
 * Turns a COM connection point into fourteen .NET events. The provider keeps a weak reference to a
 * connection-point container. On the first handler added, Init fetches one connection point and an
 * empty helper list. Each add creates a sink helper, registers it with Advise, stores the cookie
 * and handler on it, and appends it to the shared list. Each remove drops the first helper whose
 * field for that event equals the handler and calls Unadvise with its cookie; when the last listed
 * helper goes, the connection point is released and both fields are nulled, so a later add starts
 * over through Init. The file also declares four enums of fixed integer values.
 */
namespace Interop.GarraTor
{
    using System.Runtime.InteropServices;
    
    internal sealed partial class _INWEViewerCtlEvents_EventProvider : _INWEViewerCtlEvents_Event, System.IDisposable
    {
        
        /// <summary>
        /// Set only by the constructor. Being weak, it does not keep the container alive by itself.
        /// Init reads its Target each time it runs, so Init needs the container to still be
        /// reachable at that moment.
        /// </summary>
        private System.WeakReference m_wkConnectionPointContainer;
        
        /// <summary>
        /// Holds one entry per successful add across all fourteen events, in add order. It is null
        /// before the first add and after the last helper has been removed, and Init creates it
        /// again empty. Remove only ever searches this list, so a handler that was never added here
        /// is ignored.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Null until the first add and null again after the last helper is removed. Add uses a
        /// null value as the signal to run Init; remove calls Unadvise through it and releases it
        /// when the list would become empty.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Runs only from an add accessor, with the lock held and the connection point null. So
        /// replacing the list with a new empty one never discards a helper that is still advised.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pLocalConnectionPoint;
            pLocalConnectionPoint = null;
            // FindConnectionPoint takes the interface ID by ref, so it lives in a local; its value
            // is used exactly as written.
            System.Guid m_ctlID = new System.Guid(0xdadb9e1d, 0xe0d7, 0x4edb, 0xa5, 0x59, 0xe5, 0x20, 0x32, 0xaa, 0xcb, 0x67);
            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(this.m_wkConnectionPointContainer.Target)).FindConnectionPoint(ref m_ctlID, out pLocalConnectionPoint);
            // The field is set only after the lookup returns. If the lookup throws, the field
            // stays null, the exception leaves through the caller's finally block, and the next
            // add tries Init again.
            this.m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(pLocalConnectionPoint));
            // Created after the connection point is stored, so a failed lookup leaves the previous
            // list, which is then null, untouched.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// Each add opens its own connection, even for a handler already added: a new sink helper,
        /// a new Advise and a new cookie. Adding the same handler twice registers it twice and
        /// takes two removes to undo.
        /// </summary>
        public event _INWEViewerCtlEvents_OnObjectPickedEventHandler OnObjectPicked { add
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint;
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmpdwCookie;
            // One monitor on the provider guards every add and remove of all fourteen events,
            // because they share the helper list and the connection point. The lock is taken
            // before the try, so the finally block exits only a lock that was actually entered.
            System.Threading.Monitor.Enter(this);
            try
            {
                // Connects on the very first add, and again on the first add after the last remove
                // cleared the connection point.
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                tmp_ConnectionPoint = this.m_ConnectionPoint;
                tmp_EventSinkHelper = new _INWEViewerCtlEvents_SinkHelper();
                tmpdwCookie = 0;
                // Advise registers the helper as the sink and returns the cookie that Unadvise
                // later needs. If Advise throws, the lines below never run: the helper is neither
                // stored nor listed, and the lock is still released.
                tmp_ConnectionPoint.Advise(tmp_EventSinkHelper, out tmpdwCookie);
                // The cookie is the only link remove has back to this COM connection, so it must
                // be saved before the helper is listed.
                tmp_EventSinkHelper.m_dwCookie = tmpdwCookie;
                // Only this event's delegate field is set on the helper. The remove accessors of
                // the other events check their own field, find it null here and skip this helper.
                tmp_EventSinkHelper.m_OnObjectPickedDelegate = value;
                // Listed only after a successful Advise, so every entry in the list has a live
                // cookie.
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                // Runs on success or failure, so a throwing Init or Advise never leaves the
                // provider locked.
                System.Threading.Monitor.Exit(this);
            }
        }
        
        // Removes at most one helper: the first, in add order, whose OnObjectPicked field equals
        // the handler. A handler that was never added, a null handler, or a call while the list is
        // null changes nothing.
        remove
        {
            _INWEViewerCtlEvents_SinkHelper tmp_EventSinkHelper;
            int tmp_Count;
            int tmp_Index;
            System.Threading.Monitor.Enter(this);
            try
            {
                // The list is null after the last helper was removed and before the next add;
                // remove then has nothing to do.
                if ((m_aEventSinkHelpers != null))
                {
                    // Read once before the loop. It is the size before removal, which the test
                    // below uses to tell whether this was the only entry. The loop leaves by break
                    // right after the single removal, so the stale count is never used as an
                    // index.
                    tmp_Count = m_aEventSinkHelpers.Count;
                    tmp_Index = 0;
                    if ((0 < tmp_Count))
                    {
                        for (
                        ; (tmp_Index < tmp_Count); 
                        tmp_Index = (tmp_Index + 1))
                        {
                            tmp_EventSinkHelper = ((_INWEViewerCtlEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
                            // The null check skips helpers added for other events. Delegate.Equals
                            // compares target and method, so a new delegate built from the same
                            // instance and method still matches.
                            if (((tmp_EventSinkHelper.m_OnObjectPickedDelegate != null) 
                                        && tmp_EventSinkHelper.m_OnObjectPickedDelegate.Equals(value)))
                            {
                                // The helper leaves the list before Unadvise runs. If Unadvise
                                // throws, the helper stays out of the list and the finally block
                                // still releases the lock.
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                // Example: three helpers with a match at index 1 gives tmp_Count
                                // 3, so the loop breaks with two helpers left and the connection
                                // kept. One helper that matches gives tmp_Count 1, so execution
                                // falls through to tear the connection down.
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                // Reached only when the matched helper was the sole entry, so no
                                // sink is advised any more. The COM reference is released and both
                                // fields are nulled, which makes the next add run Init again.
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
        } }
        
        /// <summary>
        /// Same connect-on-demand add as OnObjectPicked, but the handler goes into the helper's
        /// OnChangeStatus field. Helpers of every event share one list and one connection point,
        /// yet each holds its own Advise cookie.
        /// </summary>
        public event _INWEViewerCtlEvents_OnChangeStatusEventHandler OnChangeStatus { add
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
                tmp_EventSinkHelper.m_OnChangeStatusDelegate = value;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        // Matches only helpers whose OnChangeStatus field equals the handler. A helper added
        // through OnObjectPicked, even with an equal delegate, has this field null and is skipped.
        remove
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
                                        && tmp_EventSinkHelper.m_OnChangeStatusDelegate.Equals(value)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                // tmp_Count counts helpers of every event, not just this one.
                                // Example: with one OnObjectPicked helper and one OnChangeStatus
                                // helper, removing the latter sees tmp_Count 2, breaks, and keeps
                                // the connection point for the other.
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
        } }
        
        /// <summary>
        /// If every helper was removed earlier, the null connection point sends this add through
        /// Init first. It gets a fresh connection point and a fresh empty list before the helper is
        /// advised.
        /// </summary>
        public event _INWEViewerCtlEvents_OnContextMenuUpEventHandler OnContextMenuUp { add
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
                tmp_EventSinkHelper.m_OnContextMenuUpDelegate = value;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        // With the same handler added twice, the first remove drops the earlier helper and
        // unadvises its cookie. The later helper stays listed and advised until a second remove.
        remove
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
                                        && tmp_EventSinkHelper.m_OnContextMenuUpDelegate.Equals(value)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                // Unadvise takes the cookie that Advise returned for this exact
                                // helper. Other helpers on the same connection point keep their
                                // own cookies and are unaffected.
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
        } }
        
        /// <summary>
        /// As in every add accessor, the helper is advised before its cookie and OnContextMenuDown
        /// handler are stored and before it is listed. A throwing Advise therefore records nothing.
        /// </summary>
        public event _INWEViewerCtlEvents_OnContextMenuDownEventHandler OnContextMenuDown { add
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
                tmp_EventSinkHelper.m_OnContextMenuDownDelegate = value;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        // The loop stops at the first match. Later helpers holding an equal OnContextMenuDown
        // handler stay connected, one per earlier add.
        remove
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
                                        && tmp_EventSinkHelper.m_OnContextMenuDownDelegate.Equals(value)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                // Tearing down the connection here also affects any future add of
                                // any event, since each of them now finds the connection point
                                // null and calls Init.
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
        } }
        
        /// <summary>
        /// The handler is stored in the helper's OnManagedShapeRequest field only. The helper's
        /// other delegate fields stay at their defaults, so no other event's remove will match it.
        /// </summary>
        public event _INWEViewerCtlEvents_OnManagedShapeRequestEventHandler OnManagedShapeRequest { add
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
                tmp_EventSinkHelper.m_OnManagedShapeRequestDelegate = value;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        // Example: with one OnManagedShapeRequest helper listed, removing its handler gives
        // tmp_Count 1 and no break. The connection point is released and the list becomes null, so
        // the next add of any event reconnects.
        remove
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
                                        && tmp_EventSinkHelper.m_OnManagedShapeRequestDelegate.Equals(value)))
                            {
                                // Removing by index keeps the list order of the remaining helpers,
                                // so later first-match searches still follow add order.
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
        } }
        
        /// <summary>
        /// Same add pattern; the handler goes into the helper's DownloadShapes field. The Advise
        /// cookie from this call identifies only this helper's connection.
        /// </summary>
        public event _INWEViewerCtlEvents_DownloadShapesEventHandler DownloadShapes { add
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
                tmp_EventSinkHelper.m_DownloadShapesDelegate = value;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        // Only helpers whose DownloadShapes field equals the handler are candidates. If the list
        // is empty but not null, tmp_Count is 0 and the loop is skipped.
        remove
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
                                        && tmp_EventSinkHelper.m_DownloadShapesDelegate.Equals(value)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                // This runs before the count test, so the matched helper is always
                                // unadvised, whether or not the connection point is released after
                                // it.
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
        } }
        
        /// <summary>
        /// Same add pattern; the handler goes into the helper's CountShapesSize field. The lock
        /// held across Init and Advise keeps a concurrent remove from clearing the list between
        /// them.
        /// </summary>
        public event _INWEViewerCtlEvents_CountShapesSizeEventHandler CountShapesSize { add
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
                tmp_EventSinkHelper.m_CountShapesSizeDelegate = value;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        // Only helpers whose CountShapesSize field equals the handler are candidates. A handler
        // equal to one added for another event is not found here.
        remove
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
                                        && tmp_EventSinkHelper.m_CountShapesSizeDelegate.Equals(value)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                // The count is taken before RemoveAt, so 1 < tmp_Count means other
                                // helpers remain after this removal and the connection must stay
                                // open for them.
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
        } }
        
        /// <summary>
        /// Same add pattern; the handler goes into the helper's GetModelHasLowDetailMesh field, and
        /// the helper joins the shared list behind all earlier adds.
        /// </summary>
        public event _INWEViewerCtlEvents_GetModelHasLowDetailMeshEventHandler GetModelHasLowDetailMesh { add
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
                tmp_EventSinkHelper.m_GetModelHasLowDetailMeshDelegate = value;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        // Only helpers whose GetModelHasLowDetailMesh field equals the handler are candidates. The
        // first such helper in add order is the one removed.
        remove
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
                                        && tmp_EventSinkHelper.m_GetModelHasLowDetailMeshDelegate.Equals(value)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                // Reached only with no other helper listed, so releasing the
                                // connection point cannot cut off a handler of another event.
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
        } }
        
        /// <summary>
        /// Same add pattern; the handler goes into the helper's GetModelExtents field. If Init
        /// throws here, the connection point stays null and the next add retries.
        /// </summary>
        public event _INWEViewerCtlEvents_GetModelExtentsEventHandler GetModelExtents { add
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
                tmp_EventSinkHelper.m_GetModelExtentsDelegate = value;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        // Only helpers whose GetModelExtents field equals the handler are candidates. Calling this
        // after the last helper was removed finds a null list and returns.
        remove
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
                                        && tmp_EventSinkHelper.m_GetModelExtentsDelegate.Equals(value)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                // Uses the helper's saved cookie. The list entry is already gone,
                                // so this helper is no longer found by any later remove.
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
        } }
        
        /// <summary>
        /// Same add pattern; the handler goes into the helper's OnPointPicked field, and this add
        /// gets a cookie distinct from every other listed helper.
        /// </summary>
        public event _INWEViewerCtlEvents_OnPointPickedEventHandler OnPointPicked { add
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
                tmp_EventSinkHelper.m_OnPointPickedDelegate = value;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        // Only helpers whose OnPointPicked field equals the handler are candidates. A different
        // delegate to another method on the same object does not match.
        remove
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
                                        && tmp_EventSinkHelper.m_OnPointPickedDelegate.Equals(value)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    // Example: two OnPointPicked helpers with equal handlers give
                                    // tmp_Count 2. The first is removed and the loop breaks,
                                    // leaving one advised helper and the connection open.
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
        } }
        
        /// <summary>
        /// Same add pattern; the handler goes into the helper's OnMinDistanceCalculated field. A
        /// null handler is still advised and listed, but no remove can match it afterwards.
        /// </summary>
        public event _INWEViewerCtlEvents_OnMinDistanceCalculatedEventHandler OnMinDistanceCalculated { add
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
                tmp_EventSinkHelper.m_OnMinDistanceCalculatedDelegate = value;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        // Only helpers whose OnMinDistanceCalculated field equals the handler are candidates; the
        // null check excludes helpers that carry another event's handler.
        remove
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
                                        && tmp_EventSinkHelper.m_OnMinDistanceCalculatedDelegate.Equals(value)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                // Nulling the field after ReleaseComObject keeps later code from
                                // calling Unadvise or Advise on the released reference.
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
        } }
        
        /// <summary>
        /// Same add pattern; the handler goes into the helper's OnControlCreated field. The same
        /// monitor serializes it with adds and removes of all the other events.
        /// </summary>
        public event _INWEViewerCtlEvents_OnControlCreatedEventHandler OnControlCreated { add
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
                tmp_EventSinkHelper.m_OnControlCreatedDelegate = value;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        // Only helpers whose OnControlCreated field equals the handler are candidates. With
        // several equal handlers, one remove undoes exactly one add.
        remove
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
                                        && tmp_EventSinkHelper.m_OnControlCreatedDelegate.Equals(value)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                // The list is nulled along with the connection point, so a
                                // following remove of any event returns at the null check instead
                                // of scanning.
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
        } }
        
        /// <summary>
        /// Same add pattern; the handler goes into the helper's OnHelperViewTypeMenu field and the
        /// helper is listed only after its Advise succeeds.
        /// </summary>
        public event _INWEViewerCtlEvents_OnHelperViewTypeMenuEventHandler OnHelperViewTypeMenu { add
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
                tmp_EventSinkHelper.m_OnHelperViewTypeMenuDelegate = value;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        // Only helpers whose OnHelperViewTypeMenu field equals the handler are candidates. The
        // scan follows add order across helpers of every event.
        remove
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
                                        && tmp_EventSinkHelper.m_OnHelperViewTypeMenuDelegate.Equals(value)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    // More than one helper existed before this removal, so the
                                    // connection point and list stay in place for those still
                                    // listed.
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
        } }
        
        /// <summary>
        /// Same add pattern; the handler goes into the helper's OnHelperVisualStyleMenu field, the
        /// last of the fourteen events that share this connection point.
        /// </summary>
        public event _INWEViewerCtlEvents_OnHelperVisualStyleMenuEventHandler OnHelperVisualStyleMenu { add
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
                tmp_EventSinkHelper.m_OnHelperVisualStyleMenuDelegate = value;
                m_aEventSinkHelpers.Add(tmp_EventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        // Only helpers whose OnHelperVisualStyleMenu field equals the handler are candidates. A
        // miss leaves the list, the connection point and every cookie unchanged.
        remove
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
                                        && tmp_EventSinkHelper.m_OnHelperVisualStyleMenuDelegate.Equals(value)))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp_Index);
                                this.m_ConnectionPoint.Unadvise(tmp_EventSinkHelper.m_dwCookie);
                                if ((1 < tmp_Count))
                                {
                                    break;
                                }
                                // Only the last listed helper reaches this release, as in every
                                // other remove accessor.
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
        } }
        
        /// <summary>
        /// Only records the container; no connection is made until the first add. The cast makes
        /// construction throw InvalidCastException for an object that does not implement
        /// IConnectionPointContainer. Passing false creates a short weak reference, which is
        /// cleared before finalization.
        /// </summary>
        public _INWEViewerCtlEvents_EventProvider(object container)
        {
            this.m_wkConnectionPointContainer = new System.WeakReference(((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container)), false);
        }
        
        public void Dispose()
        {
            // Looks up a non-public instance method named Finalize on the runtime type and invokes
            // it directly. SuppressFinalize then stops the runtime from finalizing this object
            // again later.
            this.GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
    
    /// <summary>
    /// eCursorNoOverride is the only negative member; the rest run 0 to 11 without gaps. Note that
    /// default(Cursor3DOverride) is 0, which is eCursorNormal, not eCursorNoOverride.
    /// </summary>
    public enum Cursor3DOverride
    {
        
        /// <summary>
        /// The single value below zero, set apart from the zero-based run of the other members.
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
        
        eCursorWait = 11,
    }
    
    /// <summary>
    /// Five contiguous values from 0 to 4. default(ECamMode) is cmEye because it is the zero
    /// member.
    /// </summary>
    public enum ECamMode
    {
        
        cmEye = 0,
        
        cmHand = 1,
        
        cmOrbit = 2,
        
        cmSpin = 3,
        
        cmMouseFly = 4,
    }
    
    /// <summary>
    /// Values 0 to 3. eObjNone is 0, so an unset or default EGraphicsObjectType reads as eObjNone.
    /// </summary>
    public enum EGraphicsObjectType
    {
        
        eObjNone = 0,
        
        eObjModel = 1,
        
        eObjDynamic = 2,
        
        eObjLand = 3,
    }
    
    /// <summary>
    /// Thirteen contiguous values from 0 to 12. stLoaded is 0, so default(EStatus) equals stLoaded,
    /// and a value outside 0 to 12 has no named member.
    /// </summary>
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
