/*
 * Exposes the events of two COM connection-point sources as ordinary .NET events. Each provider
 * wraps an object cast to IConnectionPointContainer. On the first handler added, it looks up one
 * connection point by a fixed interface id and keeps it alongside a list of sink helpers. Every
 * add creates its own helper, advises it, and stores the cookie and handler in it. Every remove
 * unadvises the first helper holding an equal handler for that event; if that helper was the last
 * one, it releases the connection point and drops the list, so a later add does a fresh lookup.
 * Dispose unadvises the remaining helpers and releases the connection point the same way, under
 * the same lock(this) as the accessors.
 */
namespace Interop.MilaZo {
    
    
    internal sealed partial class _IPropertyEditorEvents_EventProvider : _IPropertyEditorEvents_Event, System.IDisposable {
        
        /// <summary>
        /// Source object passed to the constructor and held for the provider's lifetime. Only Init
        /// reads it, to look the connection point up again after each teardown.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// One sink helper per successful add, shared by all ten events of this provider. It is
        /// null before the first add and again after the last remove or Dispose, which is why
        /// remove tests it for null.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Null means not connected. Add treats null as the cue to call Init; remove and Dispose
        /// set it back to null after releasing it.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Looks up the connection point for the event interface named by the fixed id below and
        /// starts an empty helper list. It is reached only from an add accessor, with the lock held
        /// and m_ConnectionPoint null. Through the ComTypes signature, a failing
        /// FindConnectionPoint surfaces as an exception, so neither field is assigned and the
        /// calling add fails before any Advise.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pICP = null;
            // Id of the outgoing interface requested from the container; the resulting connection
            // point calls advised sinks through that interface.
            System.Guid tmp = new System.Guid(0xb4188fb2, (ushort)(0x8954), (ushort)(0x4576), ((byte)(174)), ((byte)(159)), ((byte)(145)), ((byte)(2)), ((byte)(107)), ((byte)(104)), ((byte)(60)), ((byte)(195)));
            m_ConnectionPointContainer.FindConnectionPoint(ref tmp, out pICP);
            m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(pICP));
            // A fresh list is created even on reconnect; the old one was already set to null when
            // the previous connection point was released.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// Each handler added here gets its own COM connection rather than sharing one sink. Adding
        /// the same delegate twice therefore creates two helpers with two cookies, each advised
        /// separately.
        /// </summary>
        public event _IPropertyEditorEvents_OnParamModifiedEventHandler OnParamModified { add {
            // The lock keeps the null test, Init, Advise and list append together, so two
            // concurrent first adds cannot both run Init.
            lock (this) {
                if ((m_ConnectionPoint == null)) {
                    // Lazy connection: the first add, or the first add after the last remove or
                    // Dispose, performs the lookup.
                    Init();
                }
                _IPropertyEditorEvents_SinkHelper aEventSinkHelper = new _IPropertyEditorEvents_SinkHelper();
                int cookie = 0;
                // Advise runs before the helper is stored, so if it throws, the list is left
                // unchanged and nothing needs undoing.
                m_ConnectionPoint.Advise(aEventSinkHelper, out cookie);
                // The cookie is the only handle Unadvise accepts, so it is kept on the helper for
                // the matching remove or for Dispose.
                aEventSinkHelper.m_dwCookie = cookie;
                aEventSinkHelper.m_OnParamModifiedDelegate = value;
                m_aEventSinkHelpers.Add(aEventSinkHelper);
            }
        }
        
        // Matches only on this event's delegate field; helpers created for other events leave this
        // field unset and are skipped. If nothing matches, or the list is null because no handler
        // is connected, remove does nothing.
        remove {
            lock (this) {
                if ((m_aEventSinkHelpers != null)) {
                    // cnt is the count before any removal. The loop never reads past a removal
                    // because it breaks right after RemoveAt.
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt)) {
                        for (; (index < cnt); index = (index + 1)) {
                            _IPropertyEditorEvents_SinkHelper aEventSinkHelper = ((_IPropertyEditorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            // Equality is delegate equality, so a new delegate for the same target
                            // and method matches a helper added earlier.
                            if (((aEventSinkHelper.m_OnParamModifiedDelegate != null) 
                                        && aEventSinkHelper.m_OnParamModifiedDelegate.Equals(value))) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                                // Because cnt was read before RemoveAt, cnt <= 1 means the removed
                                // helper was the last one. Example: with handlers A and B added,
                                // removing A sees cnt 2 and keeps the connection; removing B then
                                // sees cnt 1 and releases it.
                                if ((cnt <= 1)) {
                                    // Drops the runtime wrapper's reference to the connection
                                    // point. Nulling both fields afterwards lets the next add run
                                    // Init again.
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                // Only the first matching helper is removed, so a delegate added
                                // twice must be removed twice.
                                break;
                            }
                        }
                    }
                }
            }
        } }
        
        /// <summary>
        /// Same add sequence as OnParamModified. The handler goes into the helper's
        /// m_OnSpecialEditDelegate field, which is the field the matching remove compares against.
        /// </summary>
        public event _IPropertyEditorEvents_OnSpecialEditEventHandler OnSpecialEdit { add {
            lock (this) {
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                _IPropertyEditorEvents_SinkHelper aEventSinkHelper = new _IPropertyEditorEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(aEventSinkHelper, out cookie);
                aEventSinkHelper.m_dwCookie = cookie;
                aEventSinkHelper.m_OnSpecialEditDelegate = value;
                m_aEventSinkHelpers.Add(aEventSinkHelper);
            }
        }
        
        // Mirrors the OnParamModified remove, but compares m_OnSpecialEditDelegate.
        remove {
            lock (this) {
                if ((m_aEventSinkHelpers != null)) {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt)) {
                        for (; (index < cnt); index = (index + 1)) {
                            _IPropertyEditorEvents_SinkHelper aEventSinkHelper = ((_IPropertyEditorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if (((aEventSinkHelper.m_OnSpecialEditDelegate != null) 
                                        && aEventSinkHelper.m_OnSpecialEditDelegate.Equals(value))) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                                if ((cnt <= 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        } }
        
        /// <summary>
        /// Uses the shared list and connection point, so a handler here keeps the connection alive
        /// for the other events as well.
        /// </summary>
        public event _IPropertyEditorEvents_OnParameterSelchangedEventHandler OnParameterSelchanged { add {
            lock (this) {
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                _IPropertyEditorEvents_SinkHelper aEventSinkHelper = new _IPropertyEditorEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(aEventSinkHelper, out cookie);
                aEventSinkHelper.m_dwCookie = cookie;
                aEventSinkHelper.m_OnParameterSelchangedDelegate = value;
                m_aEventSinkHelpers.Add(aEventSinkHelper);
            }
        }
        
        // Releases the connection point only when the list held this single helper, whichever
        // event the other helpers belong to.
        remove {
            lock (this) {
                if ((m_aEventSinkHelpers != null)) {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt)) {
                        for (; (index < cnt); index = (index + 1)) {
                            _IPropertyEditorEvents_SinkHelper aEventSinkHelper = ((_IPropertyEditorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if (((aEventSinkHelper.m_OnParameterSelchangedDelegate != null) 
                                        && aEventSinkHelper.m_OnParameterSelchangedDelegate.Equals(value))) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                                if ((cnt <= 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        } }
        
        /// <summary>
        /// Advised like the other events; the helper field m_OnParameterIconClickDelegate is the
        /// one set here.
        /// </summary>
        public event _IPropertyEditorEvents_OnParameterIconClickEventHandler OnParameterIconClick { add {
            lock (this) {
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                _IPropertyEditorEvents_SinkHelper aEventSinkHelper = new _IPropertyEditorEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(aEventSinkHelper, out cookie);
                aEventSinkHelper.m_dwCookie = cookie;
                aEventSinkHelper.m_OnParameterIconClickDelegate = value;
                m_aEventSinkHelpers.Add(aEventSinkHelper);
            }
        }
        
        // A remove with a delegate never added to this event leaves every helper and the
        // connection untouched.
        remove {
            lock (this) {
                if ((m_aEventSinkHelpers != null)) {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt)) {
                        for (; (index < cnt); index = (index + 1)) {
                            _IPropertyEditorEvents_SinkHelper aEventSinkHelper = ((_IPropertyEditorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if (((aEventSinkHelper.m_OnParameterIconClickDelegate != null) 
                                        && aEventSinkHelper.m_OnParameterIconClickDelegate.Equals(value))) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                                if ((cnt <= 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        } }
        
        /// <summary>
        /// Creates a separate advised helper for each OnHyperlinkOpen handler.
        /// </summary>
        public event _IPropertyEditorEvents_OnHyperlinkOpenEventHandler OnHyperlinkOpen { add {
            lock (this) {
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                _IPropertyEditorEvents_SinkHelper aEventSinkHelper = new _IPropertyEditorEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(aEventSinkHelper, out cookie);
                aEventSinkHelper.m_dwCookie = cookie;
                aEventSinkHelper.m_OnHyperlinkOpenDelegate = value;
                m_aEventSinkHelpers.Add(aEventSinkHelper);
            }
        }
        
        // Compares m_OnHyperlinkOpenDelegate and unadvises the first matching helper's cookie.
        remove {
            lock (this) {
                if ((m_aEventSinkHelpers != null)) {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt)) {
                        for (; (index < cnt); index = (index + 1)) {
                            _IPropertyEditorEvents_SinkHelper aEventSinkHelper = ((_IPropertyEditorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if (((aEventSinkHelper.m_OnHyperlinkOpenDelegate != null) 
                                        && aEventSinkHelper.m_OnHyperlinkOpenDelegate.Equals(value))) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                                if ((cnt <= 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        } }
        
        /// <summary>
        /// Same lazy Init and per-handler Advise as the other events, storing into
        /// m_OnHyperlinkEditDelegate.
        /// </summary>
        public event _IPropertyEditorEvents_OnHyperlinkEditEventHandler OnHyperlinkEdit { add {
            lock (this) {
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                _IPropertyEditorEvents_SinkHelper aEventSinkHelper = new _IPropertyEditorEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(aEventSinkHelper, out cookie);
                aEventSinkHelper.m_dwCookie = cookie;
                aEventSinkHelper.m_OnHyperlinkEditDelegate = value;
                m_aEventSinkHelpers.Add(aEventSinkHelper);
            }
        }
        
        // Counterpart of the OnHyperlinkEdit add; the teardown test counts helpers of all events,
        // not just this one.
        remove {
            lock (this) {
                if ((m_aEventSinkHelpers != null)) {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt)) {
                        for (; (index < cnt); index = (index + 1)) {
                            _IPropertyEditorEvents_SinkHelper aEventSinkHelper = ((_IPropertyEditorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if (((aEventSinkHelper.m_OnHyperlinkEditDelegate != null) 
                                        && aEventSinkHelper.m_OnHyperlinkEditDelegate.Equals(value))) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                                if ((cnt <= 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        } }
        
        /// <summary>
        /// Stores the handler in m_OnGetParamVariantsDelegate after Advise has returned the cookie.
        /// </summary>
        public event _IPropertyEditorEvents_OnGetParamVariantsEventHandler OnGetParamVariants { add {
            lock (this) {
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                _IPropertyEditorEvents_SinkHelper aEventSinkHelper = new _IPropertyEditorEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(aEventSinkHelper, out cookie);
                aEventSinkHelper.m_dwCookie = cookie;
                aEventSinkHelper.m_OnGetParamVariantsDelegate = value;
                m_aEventSinkHelpers.Add(aEventSinkHelper);
            }
        }
        
        // Removes at most one helper per call, matched on m_OnGetParamVariantsDelegate.
        remove {
            lock (this) {
                if ((m_aEventSinkHelpers != null)) {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt)) {
                        for (; (index < cnt); index = (index + 1)) {
                            _IPropertyEditorEvents_SinkHelper aEventSinkHelper = ((_IPropertyEditorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if (((aEventSinkHelper.m_OnGetParamVariantsDelegate != null) 
                                        && aEventSinkHelper.m_OnGetParamVariantsDelegate.Equals(value))) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                                if ((cnt <= 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        } }
        
        /// <summary>
        /// Each OnGetParamDetails handler is advised on the same shared connection point.
        /// </summary>
        public event _IPropertyEditorEvents_OnGetParamDetailsEventHandler OnGetParamDetails { add {
            lock (this) {
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                _IPropertyEditorEvents_SinkHelper aEventSinkHelper = new _IPropertyEditorEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(aEventSinkHelper, out cookie);
                aEventSinkHelper.m_dwCookie = cookie;
                aEventSinkHelper.m_OnGetParamDetailsDelegate = value;
                m_aEventSinkHelpers.Add(aEventSinkHelper);
            }
        }
        
        // The connection point is released here only when the removed helper was the last of all
        // events.
        remove {
            lock (this) {
                if ((m_aEventSinkHelpers != null)) {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt)) {
                        for (; (index < cnt); index = (index + 1)) {
                            _IPropertyEditorEvents_SinkHelper aEventSinkHelper = ((_IPropertyEditorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if (((aEventSinkHelper.m_OnGetParamDetailsDelegate != null) 
                                        && aEventSinkHelper.m_OnGetParamDetailsDelegate.Equals(value))) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                                if ((cnt <= 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        } }
        
        /// <summary>
        /// The property-editor provider's OnParametersNeeded; the calculator provider below has its
        /// own event of the same name on a separate connection point.
        /// </summary>
        public event _IPropertyEditorEvents_OnParametersNeededEventHandler OnParametersNeeded { add {
            lock (this) {
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                _IPropertyEditorEvents_SinkHelper aEventSinkHelper = new _IPropertyEditorEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(aEventSinkHelper, out cookie);
                aEventSinkHelper.m_dwCookie = cookie;
                aEventSinkHelper.m_OnParametersNeededDelegate = value;
                m_aEventSinkHelpers.Add(aEventSinkHelper);
            }
        }
        
        // Matches on m_OnParametersNeededDelegate of the property-editor sink helpers only.
        remove {
            lock (this) {
                if ((m_aEventSinkHelpers != null)) {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt)) {
                        for (; (index < cnt); index = (index + 1)) {
                            _IPropertyEditorEvents_SinkHelper aEventSinkHelper = ((_IPropertyEditorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if (((aEventSinkHelper.m_OnParametersNeededDelegate != null) 
                                        && aEventSinkHelper.m_OnParametersNeededDelegate.Equals(value))) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                                if ((cnt <= 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        } }
        
        /// <summary>
        /// Last event of this provider; it follows the same lazy-connect, advise-then-record order.
        /// </summary>
        public event _IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler OnHierarchicalListDataCollect { add {
            lock (this) {
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                _IPropertyEditorEvents_SinkHelper aEventSinkHelper = new _IPropertyEditorEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(aEventSinkHelper, out cookie);
                aEventSinkHelper.m_dwCookie = cookie;
                aEventSinkHelper.m_OnHierarchicalListDataCollectDelegate = value;
                m_aEventSinkHelpers.Add(aEventSinkHelper);
            }
        }
        
        // Same removal and last-helper teardown as the other nine events, matched on
        // m_OnHierarchicalListDataCollectDelegate.
        remove {
            lock (this) {
                if ((m_aEventSinkHelpers != null)) {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt)) {
                        for (; (index < cnt); index = (index + 1)) {
                            _IPropertyEditorEvents_SinkHelper aEventSinkHelper = ((_IPropertyEditorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if (((aEventSinkHelper.m_OnHierarchicalListDataCollectDelegate != null) 
                                        && aEventSinkHelper.m_OnHierarchicalListDataCollectDelegate.Equals(value))) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                                if ((cnt <= 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        } }
        
        /// <summary>
        /// Only casts and stores the source; no connection is made until a handler is added.
        /// Casting a COM object to this interface queries for it and throws InvalidCastException if
        /// the object does not support it.
        /// </summary>
        public _IPropertyEditorEvents_EventProvider(object obj) {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(obj));
        }
        
        /// <summary>
        /// This unadvises every sink still registered and releases the connection point.
        /// </summary>
        public void Dispose() {
            // Takes the same lock as the accessors, so a concurrent add or remove cannot change
            // the list during the unadvise loop.
            lock (this) {
                // When nothing is connected, including on a second Dispose, there is nothing to
                // unadvise or release.
                if ((m_ConnectionPoint != null)) {
                    // Each remaining cookie is unadvised before the connection point itself is
                    // released.
                    foreach (_IPropertyEditorEvents_SinkHelper aEventSinkHelper in m_aEventSinkHelpers) m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    // After this, an add still works: it calls Init and reconnects through the
                    // stored container.
                    m_aEventSinkHelpers = null;
                }
            }
            // Runs outside the lock and only tells the runtime not to run a finalizer for this
            // object.
            System.GC.SuppressFinalize(this);
        }
    }
    
    internal sealed partial class _IPECalculatorEvents_EventProvider : _IPECalculatorEvents_Event, System.IDisposable {
        
        /// <summary>
        /// Same role as in the property-editor provider: kept so Init can look the connection point
        /// up again.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// Calculator sink helpers, one per add of OnParametersNeeded; null while no handler is
        /// connected.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Null until the first add, and again after the last remove or Dispose.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Same lazy lookup as the property-editor Init, but with a different event interface id,
        /// so its connection point is separate.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pICP = null;
            // Id of the calculator's outgoing event interface passed to FindConnectionPoint.
            System.Guid tmp = new System.Guid(0x468ceb40, (ushort)(0xb774), (ushort)(0x4808), ((byte)(189)), ((byte)(87)), ((byte)(209)), ((byte)(111)), ((byte)(234)), ((byte)(100)), ((byte)(188)), ((byte)(33)));
            m_ConnectionPointContainer.FindConnectionPoint(ref tmp, out pICP);
            m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(pICP));
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// The only event of this provider, so every helper in its list was created by this
        /// accessor.
        /// </summary>
        public event _IPECalculatorEvents_OnParametersNeededEventHandler OnParametersNeeded { add {
            lock (this) {
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                // Each handler gets its own helper and its own cookie, just as in the
                // property-editor provider.
                _IPECalculatorEvents_SinkHelper aEventSinkHelper = new _IPECalculatorEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(aEventSinkHelper, out cookie);
                aEventSinkHelper.m_dwCookie = cookie;
                aEventSinkHelper.m_OnParametersNeededDelegate = value;
                m_aEventSinkHelpers.Add(aEventSinkHelper);
            }
        }
        
        // If the delegate matches no helper, or no handler is connected, nothing changes.
        remove {
            lock (this) {
                if ((m_aEventSinkHelpers != null)) {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt)) {
                        for (; (index < cnt); index = (index + 1)) {
                            _IPECalculatorEvents_SinkHelper aEventSinkHelper = ((_IPECalculatorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if (((aEventSinkHelper.m_OnParametersNeededDelegate != null) 
                                        && aEventSinkHelper.m_OnParametersNeededDelegate.Equals(value))) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                                // cnt is the count before RemoveAt. Example: with one handler
                                // added, cnt is 1, so removing it releases the connection point; a
                                // later add reconnects through Init.
                                if ((cnt <= 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                // Stops after the first match, so duplicate additions need
                                // matching duplicate removals.
                                break;
                            }
                        }
                    }
                }
            }
        } }
        
        /// <summary>
        /// Stores the cast source only; the calculator's connection point is looked up lazily on
        /// the first add.
        /// </summary>
        public _IPECalculatorEvents_EventProvider(object obj) {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(obj));
        }
        
        /// <summary>
        /// This unadvises every sink still registered and releases the connection point.
        /// </summary>
        public void Dispose() {
            // The same lock as the accessors keeps the list stable while its cookies are
            // unadvised.
            lock (this) {
                if ((m_ConnectionPoint != null)) {
                    // Unadvises every cookie still in the list before the connection point is
                    // released.
                    foreach (_IPECalculatorEvents_SinkHelper aEventSinkHelper in m_aEventSinkHelpers) m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    // Leaves the provider in its initial state apart from the held container, so a
                    // later add would reconnect.
                    m_aEventSinkHelpers = null;
                }
            }
            // Called even when nothing was connected.
            System.GC.SuppressFinalize(this);
        }
    }
}
