namespace Interop.MilaZo
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>EPropViewType</summary>
    public enum EPropViewType
    {
        /// <remarks>
        /// vtByCategory->0
        /// </remarks>
        vtByCategory,
        
        /// <remarks>
        /// vtByName->0x1
        /// </remarks>
        vtByName,
    }

    /// <summary>
    /// Helper class that handles all events defined 
    /// in the _IPropertyEditorEvents interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), 
    TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IPropertyEditorEvents_SinkHelper : MilaZo._IPropertyEditorEvents
    {
        /// <summary>
        /// Delegate for OnParamModified events.
        /// </summary>
        public MilaZo._IPropertyEditorEvents_OnParamModifiedEventHandler 
            m_OnParamModifiedDelegate;

        /// <summary>
        /// Delegate for OnSpecialEdit events.
        /// </summary>
        public MilaZo._IPropertyEditorEvents_OnSpecialEditEventHandler 
            m_OnSpecialEditDelegate;

        /// <summary>
        /// Delegate for OnParameterSelchanged events.
        /// </summary>
        public MilaZo._IPropertyEditorEvents_OnParameterSelchangedEventHandler 
            m_OnParameterSelchangedDelegate;

        /// <summary>
        /// Delegate for OnParameterIconClick events.
        /// </summary>
        public MilaZo._IPropertyEditorEvents_OnParameterIconClickEventHandler 
            m_OnParameterIconClickDelegate;

        /// <summary>
        /// Delegate for OnHyperlinkOpen events.
        /// </summary>
        public MilaZo._IPropertyEditorEvents_OnHyperlinkOpenEventHandler 
            m_OnHyperlinkOpenDelegate;

        /// <summary>
        /// Delegate for OnHyperlinkEdit events.
        /// </summary>
        public MilaZo._IPropertyEditorEvents_OnHyperlinkEditEventHandler 
            m_OnHyperlinkEditDelegate;

        /// <summary>
        /// Delegate for OnGetParamVariants events.
        /// </summary>
        public MilaZo._IPropertyEditorEvents_OnGetParamVariantsEventHandler 
            m_OnGetParamVariantsDelegate;

        /// <summary>
        /// Delegate for OnGetParamDetails events.
        /// </summary>
        public MilaZo._IPropertyEditorEvents_OnGetParamDetailsEventHandler 
            m_OnGetParamDetailsDelegate;

        /// <summary>
        /// Delegate for OnParametersNeeded events.
        /// </summary>
        public MilaZo._IPropertyEditorEvents_OnParametersNeededEventHandler 
            m_OnParametersNeededDelegate;
        
        /// <summary>
        /// Delegate for OnHierarchicalListDataCollect events.
        /// </summary>
        public MilaZo._IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler 
            m_OnHierarchicalListDataCollectDelegate;

        
        /// <summary>
        /// Storage for the connection point cookie value.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// Creates a new instance of the _IPropertyEditorEvents_SinkHelper class.
        /// </summary>
        internal _IPropertyEditorEvents_SinkHelper()
        {
            // Every handler starts as null, so each event does nothing (void events) or returns 0
            // (int events) until the host assigns a delegate. The cookie stays 0 until the code
            // that connects this sink stores one.
            this.m_dwCookie = 0;
            this.m_OnParamModifiedDelegate = null;
            this.m_OnSpecialEditDelegate = null;
            this.m_OnParameterSelchangedDelegate = null;
            this.m_OnParameterIconClickDelegate = null;
            this.m_OnHyperlinkOpenDelegate = null;
            this.m_OnHyperlinkEditDelegate = null;
            this.m_OnGetParamVariantsDelegate = null;
            this.m_OnGetParamDetailsDelegate = null;
            this.m_OnParametersNeededDelegate = null;
            this.m_OnHierarchicalListDataCollectDelegate = null;
        }

        /// <summary>
        /// Void event: nothing goes back to the editor, so a missing handler just drops the
        /// notification.
        /// </summary>
        public void OnParamModified(MilaZo.PEParameter a, 
                    int b)
        {
            if ((this.m_OnParamModifiedDelegate != null))
            {
                this.m_OnParamModifiedDelegate(a, 
                        b);
            }
        }
        
        /// <summary>
        /// The int the handler returns goes back to the editor unchanged.
        /// </summary>
        public int OnSpecialEdit(MilaZo.PEParameter a)
        {
            if ((this.m_OnSpecialEditDelegate != null))
            {
                return this.m_OnSpecialEditDelegate(a);
            }
            else
            {
                // 0 is the fixed result the editor receives whenever no OnSpecialEdit handler is
                // attached.
                return 0;
            }
        }
        
        public void OnParameterSelchanged(MilaZo.PEParameter a)
        {
            if ((this.m_OnParameterSelchangedDelegate != null))
            {
                this.m_OnParameterSelchangedDelegate(a);
            }
        }
        
        public void OnParameterIconClick(MilaZo.PEParameter a)
        {
            if ((this.m_OnParameterIconClickDelegate != null))
            {
                this.m_OnParameterIconClickDelegate(a);
            }
        }
        
        /// <summary>
        /// The handler's int result goes back to the editor; with no handler the editor receives 0.
        /// </summary>
        public int OnHyperlinkOpen(MilaZo.PEParameter a)
        {
            if ((this.m_OnHyperlinkOpenDelegate != null))
            {
                return this.m_OnHyperlinkOpenDelegate(a);
            }
            else
            {
                // Default result when no OnHyperlinkOpen handler is attached.
                return 0;
            }
        }
        
        /// <summary>
        /// The handler's int result goes back to the editor; with no handler the editor receives 0.
        /// </summary>
        public int OnHyperlinkEdit(MilaZo.PEParameter a)
        {
            if ((this.m_OnHyperlinkEditDelegate != null))
            {
                return this.m_OnHyperlinkEditDelegate(a);
            }
            else
            {
                // Default result when no OnHyperlinkEdit handler is attached.
                return 0;
            }
        }
        
        /// <summary>
        /// When no handler is attached, b, c and d go back to the editor as null and the result
        /// is 0.
        /// </summary>
        public int OnGetParamVariants(MilaZo.PEParameter a,
                    out object b,
                    out object c,
                    out object d)
        {
            b = c = d = null;
            if ((this.m_OnGetParamVariantsDelegate != null))
            {
                // Any handler must assign all three.
                return this.m_OnGetParamVariantsDelegate(a,
                        out b,
                        out c,
                        out d);
            }
            else
            {
                // Returning false
                return 0;
            }
        }
        
        /// <summary>
        /// Without a handler, b is returned as null and the result is 0.
        /// </summary>
        public int OnGetParamDetails(MilaZo.PEParameter a,
                    out object b)
        {
            b = null;
            if ((this.m_OnGetParamDetailsDelegate != null))
            {
                // A handler must assign b.
                return this.m_OnGetParamDetailsDelegate(a,out b);
            }
            else
            {
                // Returning false
                return 0;
            }
        }
        
        /// <summary>
        /// The editor's own OnParametersNeeded event; it is separate from the calculator's event of
        /// the same name, which has its own sink and delegate.
        /// </summary>
        public void OnParametersNeeded(MilaZo.PEParamValues a)
        {
            if ((this.m_OnParametersNeededDelegate != null))
            {
                this.m_OnParametersNeededDelegate(a);
            }
        }
        
        /// <summary>
        /// The handler's int result goes back to the editor; with no handler the editor receives 0.
        /// </summary>
        public int OnHierarchicalListDataCollect(MilaZo.PEHierarchicalListContext a)
        {
            if ((this.m_OnHierarchicalListDataCollectDelegate != null))
            {
                return this.m_OnHierarchicalListDataCollectDelegate(a);
            }
            else
            {
                // Default result when no OnHierarchicalListDataCollect handler is attached.
                return 0;
            }
        }
    }
    
    /// <summary>
    /// Helper class that handles all events defined 
    /// in the _IPECalculatorEvents interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), 
    TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IPECalculatorEvents_SinkHelper : MilaZo._IPECalculatorEvents
    {
        /// <summary>
        /// Delegate for OnParametersNeeded events.
        /// </summary>
        public MilaZo._IPECalculatorEvents_OnParametersNeededEventHandler 
            m_OnParametersNeededDelegate;

        
        /// <summary>
        /// Storage for the connection point cookie value.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// Creates a new instance of the _IPECalculatorEvents_SinkHelper class.
        /// </summary>
        internal _IPECalculatorEvents_SinkHelper()
        {
            // The calculator sink follows the same rule: the cookie is 0 and there is no handler
            // until the host sets them.
            this.m_dwCookie = 0;
            this.m_OnParametersNeededDelegate = null;
        }

        /// <summary>
        /// Void event, so with no handler the calculator gets no response.
        /// </summary>
        public void OnParametersNeeded(MilaZo.PEParamValues a)
        {
            if ((this.m_OnParametersNeededDelegate != null))
            {
                this.m_OnParametersNeededDelegate(a);
            }
        }
    }
}
