/*
 * Delegates and argument classes carry the property editor's COM notifications into .NET events.
 * AxPropertyEditorEventMulticaster implements the COM sink interface _IPropertyEditorEvents. It
 * turns each callback into an argument object and hands it to the matching RaiseOnOn... method of
 * its parent AxPropertyEditor, with the parent as sender. Callbacks with an int result pass back
 * whatever the raise method returns. For the two callbacks with out parameters, the handler fills
 * fields on the argument object, and the multicaster copies them into the out parameters once the
 * raise returns.
 */
namespace AxInterop.MilaZo
{
    /// <summary>
    /// Delegates declared with an int result let the handler's value travel back through the
    /// multicaster to the COM caller; the void ones give nothing back.
    /// </summary>
    public delegate void _IPropertyEditorEvents_OnParamModifiedEventHandler(object sender, _IPropertyEditorEvents_OnParamModifiedEvent e);
    public delegate int _IPropertyEditorEvents_OnSpecialEditEventHandler(object sender, _IPropertyEditorEvents_OnSpecialEditEvent e);
    public delegate void _IPropertyEditorEvents_OnParameterSelchangedEventHandler(object sender, _IPropertyEditorEvents_OnParameterSelchangedEvent e);
    public delegate void _IPropertyEditorEvents_OnParameterIconClickEventHandler(object sender, _IPropertyEditorEvents_OnParameterIconClickEvent e);
    public delegate int _IPropertyEditorEvents_OnHyperlinkOpenEventHandler(object sender, _IPropertyEditorEvents_OnHyperlinkOpenEvent e);
    public delegate int _IPropertyEditorEvents_OnHyperlinkEditEventHandler(object sender, _IPropertyEditorEvents_OnHyperlinkEditEvent e);
    public delegate int _IPropertyEditorEvents_OnGetParamVariantsEventHandler(object sender, _IPropertyEditorEvents_OnGetParamVariantsEvent e);
    public delegate int _IPropertyEditorEvents_OnGetParamDetailsEventHandler(object sender, _IPropertyEditorEvents_OnGetParamDetailsEvent e);
    public delegate void _IPropertyEditorEvents_OnParametersNeededEventHandler(object sender, _IPropertyEditorEvents_OnParametersNeededEvent e);
    public delegate int _IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler(object sender, _IPropertyEditorEvents_OnHierarchicalListDataCollectEvent e);

    /// <summary>
    /// Arguments of OnParamModified: the changed parameter and the flags exactly as the COM caller
    /// passed them.
    /// </summary>
    public class _IPropertyEditorEvents_OnParamModifiedEvent
    {
        public Interop.MilaZo.PEParameter parameter;
        public int flags;

        public _IPropertyEditorEvents_OnParamModifiedEvent(Interop.MilaZo.PEParameter parameter, int flags)
        {
            this.parameter = parameter;
            this.flags = flags;
        }
    }

    public class _IPropertyEditorEvents_OnSpecialEditEvent
    {
        public Interop.MilaZo.PEParameter parameter;

        public _IPropertyEditorEvents_OnSpecialEditEvent(Interop.MilaZo.PEParameter parameter)
        {
            this.parameter = parameter;
        }
    }

    public class _IPropertyEditorEvents_OnParameterSelchangedEvent
    {
        public Interop.MilaZo.PEParameter parameterSelected;

        public _IPropertyEditorEvents_OnParameterSelchangedEvent(Interop.MilaZo.PEParameter parameterSelected)
        {
            this.parameterSelected = parameterSelected;
        }
    }

    public class _IPropertyEditorEvents_OnParameterIconClickEvent
    {
        public Interop.MilaZo.PEParameter parameterSelected;

        public _IPropertyEditorEvents_OnParameterIconClickEvent(Interop.MilaZo.PEParameter parameterSelected)
        {
            this.parameterSelected = parameterSelected;
        }
    }

    public class _IPropertyEditorEvents_OnHyperlinkOpenEvent
    {
        public Interop.MilaZo.PEParameter parameterSelected;

        public _IPropertyEditorEvents_OnHyperlinkOpenEvent(Interop.MilaZo.PEParameter parameterSelected)
        {
            this.parameterSelected = parameterSelected;
        }
    }

    public class _IPropertyEditorEvents_OnHyperlinkEditEvent
    {
        public Interop.MilaZo.PEParameter parameterSelected;

        public _IPropertyEditorEvents_OnHyperlinkEditEvent(Interop.MilaZo.PEParameter parameterSelected)
        {
            this.parameterSelected = parameterSelected;
        }
    }

    /// <summary>
    /// The constructor sets only parameterSelected, so pKeys, pValues and pComments start as null.
    /// They stay null, and reach the COM caller as null, unless a handler assigns them.
    /// </summary>
    public class _IPropertyEditorEvents_OnGetParamVariantsEvent
    {
        public Interop.MilaZo.PEParameter parameterSelected;
        /// <summary>
        /// Typed as object because they pass straight to COM out parameters, where the handler
        /// decides what each holds.
        /// </summary>
        public object pKeys;
        public object pValues;
        public object pComments;

        public _IPropertyEditorEvents_OnGetParamVariantsEvent(Interop.MilaZo.PEParameter parameterSelected)
        {
            this.parameterSelected = parameterSelected;
        }
    }

    public class _IPropertyEditorEvents_OnGetParamDetailsEvent
    {
        public Interop.MilaZo.PEParameter parameterSelected;
        /// <summary>
        /// Starts as null and is returned to the COM caller as this handler left it.
        /// </summary>
        public object pDetails;

        public _IPropertyEditorEvents_OnGetParamDetailsEvent(Interop.MilaZo.PEParameter parameterSelected)
        {
            this.parameterSelected = parameterSelected;
        }
    }

    public class _IPropertyEditorEvents_OnParametersNeededEvent
    {
        public Interop.MilaZo.PEParamValues pValues;

        public _IPropertyEditorEvents_OnParametersNeededEvent(Interop.MilaZo.PEParamValues pValues)
        {
            this.pValues = pValues;
        }
    }

    public class _IPropertyEditorEvents_OnHierarchicalListDataCollectEvent
    {
        public Interop.MilaZo.PEHierarchicalListContext pContext;

        public _IPropertyEditorEvents_OnHierarchicalListDataCollectEvent(Interop.MilaZo.PEHierarchicalListContext pContext)
        {
            this.pContext = pContext;
        }
    }

    /// <summary>
    /// ClassInterfaceType.None generates no class interface, so COM reaches this object only
    /// through _IPropertyEditorEvents.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxPropertyEditorEventMulticaster : Interop.MilaZo._IPropertyEditorEvents
    {
        /// <summary>
        /// The control that receives every callback. Event handlers see it as sender, never the
        /// multicaster itself.
        /// </summary>
        private AxPropertyEditor parent;

        public AxPropertyEditorEventMulticaster(AxPropertyEditor parent)
        {
            this.parent = parent;
        }

        public virtual void OnParamModified(Interop.MilaZo.PEParameter parameter, int flags)
        {
            this.parent.RaiseOnOnParamModified(this.parent, new _IPropertyEditorEvents_OnParamModifiedEvent(parameter, flags));
        }

        public virtual int OnSpecialEdit(Interop.MilaZo.PEParameter parameter)
        {
            return this.parent.RaiseOnOnSpecialEdit(this.parent, new _IPropertyEditorEvents_OnSpecialEditEvent(parameter));
        }

        public virtual void OnParameterSelchanged(Interop.MilaZo.PEParameter parameterSelected)
        {
            this.parent.RaiseOnOnParameterSelchanged(this.parent, new _IPropertyEditorEvents_OnParameterSelchangedEvent(parameterSelected));
        }

        public virtual void OnParameterIconClick(Interop.MilaZo.PEParameter parameterSelected)
        {
            this.parent.RaiseOnOnParameterIconClick(this.parent, new _IPropertyEditorEvents_OnParameterIconClickEvent(parameterSelected));
        }

        public virtual int OnHyperlinkOpen(Interop.MilaZo.PEParameter parameterSelected)
        {
            return this.parent.RaiseOnOnHyperlinkOpen(this.parent, new _IPropertyEditorEvents_OnHyperlinkOpenEvent(parameterSelected));
        }

        public virtual int OnHyperlinkEdit(Interop.MilaZo.PEParameter parameterSelected)
        {
            return this.parent.RaiseOnOnHyperlinkEdit(this.parent, new _IPropertyEditorEvents_OnHyperlinkEditEvent(parameterSelected));
        }

        /// <summary>
        /// The order matters: the event is raised first, and then the argument fields are read.
        /// This way, values set by the handler reach pKeys, pValues and pComments. C# also requires
        /// all three out parameters to be assigned before returning, which happens here even when
        /// they remain null.
        /// </summary>
        public virtual int OnGetParamVariants(Interop.MilaZo.PEParameter parameterSelected, out object pKeys, out object pValues, out object pComments)
        {
            _IPropertyEditorEvents_OnGetParamVariantsEvent e = new _IPropertyEditorEvents_OnGetParamVariantsEvent(parameterSelected);
            int result = this.parent.RaiseOnOnGetParamVariants(this.parent, e);
            pKeys = e.pKeys;
            pValues = e.pValues;
            pComments = e.pComments;
            return result;
        }

        /// <summary>
        /// Same pattern as OnGetParamVariants: raise, copy pDetails from the argument object, then
        /// return the handler's result.
        /// </summary>
        public virtual int OnGetParamDetails(Interop.MilaZo.PEParameter parameterSelected, out object pDetails)
        {
            _IPropertyEditorEvents_OnGetParamDetailsEvent e = new _IPropertyEditorEvents_OnGetParamDetailsEvent(parameterSelected);
            int result = this.parent.RaiseOnOnGetParamDetails(this.parent, e);
            pDetails = e.pDetails;
            return result;
        }

        public virtual void OnParametersNeeded(Interop.MilaZo.PEParamValues pValues)
        {
            this.parent.RaiseOnOnParametersNeeded(this.parent, new _IPropertyEditorEvents_OnParametersNeededEvent(pValues));
        }

        public virtual int OnHierarchicalListDataCollect(Interop.MilaZo.PEHierarchicalListContext pContext)
        {
            return this.parent.RaiseOnOnHierarchicalListDataCollect(this.parent, new _IPropertyEditorEvents_OnHierarchicalListDataCollectEvent(pContext));
        }
    }
}
