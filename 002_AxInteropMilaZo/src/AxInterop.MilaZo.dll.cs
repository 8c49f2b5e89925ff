/*
 * Hosts a COM ActiveX property-editor control in Windows Forms by deriving from AxHost and
 * forwarding calls to the control's IPropertyEditor interface. AxHost creates the COM object from
 * the class id given to the base constructor. AttachInterfaces then casts that object into the ocx
 * field, and CreateSink subscribes an AxPropertyEditorEventMulticaster to the control's
 * _IPropertyEditorEvents connection point. All public properties and methods go through ocx. Until
 * the cast has succeeded, most of them throw InvalidActiveXStateException, while Font, ForeColor
 * and Enabled fall back to the base control's values. Each event keeps its handlers in a private
 * delegate field, updated lock-free by its accessors and invoked by an internal RaiseOn method.
 */
namespace AxInterop.MilaZo
{
    using System;
    using System.Runtime.InteropServices;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Drawing;
    
    
    /// <summary>
    /// DefaultEvent makes OnParamModified the event a designer wires up by default. ClsidAttribute
    /// carries the same class id string that the constructor passes to AxHost.
    /// </summary>
    [System.ComponentModel.DefaultEvent("OnParamModified")]
    [System.ComponentModel.DesignTimeVisible(true)]
    [System.Windows.Forms.AxHost.ClsidAttribute("{ad8b4f89-0314-4c3a-853e-e49b739f1027}")]
    public class AxPropertyEditor : System.Windows.Forms.AxHost
    {
        
        /// <summary>
        /// COM interface of the hosted control, assigned only in AttachInterfaces. It is null
        /// before that runs or if the cast there fails, and every public member checks it before
        /// use.
        /// </summary>
        private Interop.MilaZo.IPropertyEditor ocx;
        
        /// <summary>
        /// Sink object that CreateSink hands to the connection point; it is created with a
        /// reference to this control.
        /// </summary>
        private AxPropertyEditorEventMulticaster eventMulticaster;
        
        /// <summary>
        /// Connection to the control's event interface, made in CreateSink and ended in DetachSink.
        /// It is not assigned if the cookie constructor throws.
        /// </summary>
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;
        
        /// <summary>
        /// Handler list behind OnParamModified. The event's add and remove accessors replace it
        /// atomically, and RaiseOnOnParamModified invokes it without a return value. A null field
        /// means no subscribers.
        /// </summary>
        private _IPropertyEditorEvents_OnParamModifiedEventHandler _IPropertyEditorEvents_OnParamModifiedEvent_OnParamModified;
        
        /// <summary>
        /// Handler list behind OnSpecialEdit. Its delegate type returns an int, which
        /// RaiseOnOnSpecialEdit passes back, or 0 when the field is null.
        /// </summary>
        private _IPropertyEditorEvents_OnSpecialEditEventHandler _IPropertyEditorEvents_OnSpecialEditEvent_OnSpecialEdit;
        
        /// <summary>
        /// Handler list behind OnParameterSelchanged, invoked by RaiseOnOnParameterSelchanged;
        /// these handlers return nothing.
        /// </summary>
        private _IPropertyEditorEvents_OnParameterSelchangedEventHandler _IPropertyEditorEvents_OnParameterSelchangedEvent_OnParameterSelchanged;
        
        /// <summary>
        /// Handler list behind OnParameterIconClick, invoked by RaiseOnOnParameterIconClick with no
        /// return value.
        /// </summary>
        private _IPropertyEditorEvents_OnParameterIconClickEventHandler _IPropertyEditorEvents_OnParameterIconClickEvent_OnParameterIconClick;
        
        /// <summary>
        /// Handler list behind OnHyperlinkOpen. RaiseOnOnHyperlinkOpen returns the int its
        /// invocation yields, or 0 with no subscribers.
        /// </summary>
        private _IPropertyEditorEvents_OnHyperlinkOpenEventHandler _IPropertyEditorEvents_OnHyperlinkOpenEvent_OnHyperlinkOpen;
        
        /// <summary>
        /// Handler list behind OnHyperlinkEdit, with the same int-or-0 result through
        /// RaiseOnOnHyperlinkEdit.
        /// </summary>
        private _IPropertyEditorEvents_OnHyperlinkEditEventHandler _IPropertyEditorEvents_OnHyperlinkEditEvent_OnHyperlinkEdit;
        
        /// <summary>
        /// Handler list behind OnGetParamVariants, whose int result comes back through
        /// RaiseOnOnGetParamVariants.
        /// </summary>
        private _IPropertyEditorEvents_OnGetParamVariantsEventHandler _IPropertyEditorEvents_OnGetParamVariantsEvent_OnGetParamVariants;
        
        /// <summary>
        /// Handler list behind OnGetParamDetails, whose int result comes back through
        /// RaiseOnOnGetParamDetails.
        /// </summary>
        private _IPropertyEditorEvents_OnGetParamDetailsEventHandler _IPropertyEditorEvents_OnGetParamDetailsEvent_OnGetParamDetails;
        
        /// <summary>
        /// Handler list behind OnParametersNeeded, invoked by RaiseOnOnParametersNeeded with no
        /// return value.
        /// </summary>
        private _IPropertyEditorEvents_OnParametersNeededEventHandler _IPropertyEditorEvents_OnParametersNeededEvent_OnParametersNeeded;
        
        /// <summary>
        /// Handler list behind OnHierarchicalListDataCollect, whose int result comes back through
        /// RaiseOnOnHierarchicalListDataCollect.
        /// </summary>
        private _IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler _IPropertyEditorEvents_OnHierarchicalListDataCollectEvent_OnHierarchicalListDataCollect;
        
        /// <summary>
        /// AxHost uses this class id string to create the ActiveX object. Nothing here touches ocx,
        /// so it is still null right after construction.
        /// </summary>
        public AxPropertyEditor() : 
                base("ad8b4f89-0314-4c3a-853e-e49b739f1027")
        {
        }
        
        /// <summary>
        /// Hidden serialization keeps the designer from writing this value into form code. The
        /// UInt32 alias reflects that the control stores the color as an unsigned OLE color, and
        /// negative DispIds such as -510 are OLE stock property ids.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.ComAliasNameAttribute("System.UInt32")]
        [System.ComponentModel.Bindable(System.ComponentModel.BindableSupport.Yes)]
        [System.Runtime.InteropServices.DispIdAttribute(-510)]
        public virtual System.Drawing.Color FillColor
        {
            get
            {
                // Unlike Font, ForeColor and Enabled, this property has no base fallback, so
                // reading it before ocx is set throws instead of returning a default.
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("FillColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // GetColorFromOleColor turns the control's unsigned OLE color into a
                // System.Drawing.Color, so callers never see the raw value.
                return System.Windows.Forms.AxHost.GetColorFromOleColor(this.ocx.FillColor);
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("FillColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                // The reverse conversion: the Color becomes an OLE color before it is handed to
                // the control.
                this.ocx.FillColor = System.Windows.Forms.AxHost.GetOleColorFromColor(value);
            }
        }
        
        /// <summary>
        /// Straight pass-through of the control's fill style as an int; no range check is made on
        /// this side.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Bindable(System.ComponentModel.BindableSupport.Yes)]
        [System.Runtime.InteropServices.DispIdAttribute(-511)]
        public virtual int FillStyle
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("FillStyle", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.FillStyle;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("FillStyle", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.FillStyle = value;
            }
        }
        
        /// <summary>
        /// Overrides Control.Font so that reads and writes move between the Windows Forms font and
        /// the control's IFontDisp font object.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.ComAliasNameAttribute("stdole.IFontDisp")]
        [System.ComponentModel.Bindable(System.ComponentModel.BindableSupport.Yes)]
        [System.Runtime.InteropServices.DispIdAttribute(-512)]
        public override System.Drawing.Font Font
        {
            get
            {
                // When the control does not exist yet, or AxHost's PropsValid reports its
                // properties as not valid, the getter returns the font kept by the base control
                // instead of throwing.
                if (((this.ocx == null) 
                            || (this.PropsValid() == false)))
                {
                    return base.Font;
                }
                // GetFontFromIFont builds a System.Drawing.Font from the COM font on every read.
                return System.Windows.Forms.AxHost.GetFontFromIFont(this.ocx.Font);
            }
            set
            {
                // Storing the value in the base first means the getter's fallback branch returns
                // the new font even while ocx is null. For the same reason, this setter never
                // throws for a missing control.
                base.Font = value;
                if ((this.ocx != null))
                {
                    // GetIFontFromFont yields an object that is cast to IFontDisp, the type the
                    // control's Font property is declared with.
                    this.ocx.Font = ((stdole.IFontDisp)(System.Windows.Forms.AxHost.GetIFontFromFont(value)));
                }
            }
        }
        
        /// <summary>
        /// Follows the Font pattern: the getter falls back to the base, the setter writes the base
        /// first, and both directions use OLE color conversion.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.ComAliasNameAttribute("System.UInt32")]
        [System.ComponentModel.Bindable(System.ComponentModel.BindableSupport.Yes)]
        [System.Runtime.InteropServices.DispIdAttribute(-513)]
        public override System.Drawing.Color ForeColor
        {
            get
            {
                if (((this.ocx == null) 
                            || (this.PropsValid() == false)))
                {
                    return base.ForeColor;
                }
                return System.Windows.Forms.AxHost.GetColorFromOleColor(this.ocx.ForeColor);
            }
            set
            {
                // Written to the base before the control, so a later read without ocx, or with
                // invalid props, still sees this color.
                base.ForeColor = value;
                if ((this.ocx != null))
                {
                    this.ocx.ForeColor = System.Windows.Forms.AxHost.GetOleColorFromColor(value);
                }
            }
        }
        
        /// <summary>
        /// Overrides Control.Enabled. Reads come from the control once it exists and its properties
        /// are valid. Writes always update the base and reach the control only when ocx is set.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Bindable(System.ComponentModel.BindableSupport.Yes)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(-514)]
        public override bool Enabled
        {
            get
            {
                if (((this.ocx == null) 
                            || (this.PropsValid() == false)))
                {
                    return base.Enabled;
                }
                return this.ocx.Enabled;
            }
            set
            {
                base.Enabled = value;
                if ((this.ocx != null))
                {
                    this.ocx.Enabled = value;
                }
            }
        }
        
        /// <summary>
        /// Read-only window handle reported by the control, exposed as a 64-bit long. There is no
        /// setter, so managed code cannot assign it.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Bindable(System.ComponentModel.BindableSupport.Yes)]
        [System.Runtime.InteropServices.DispIdAttribute(-515)]
        public virtual long HWND
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("HWND", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // The value is returned as the control reports it; no conversion to IntPtr is done
                // here.
                return this.ocx.HWND;
            }
        }
        
        /// <summary>
        /// Unlike Enabled, this property keeps no base copy, so both get and set throw before ocx
        /// is set.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Bindable(System.ComponentModel.BindableSupport.Yes)]
        [System.Runtime.InteropServices.DispIdAttribute(-516)]
        public virtual bool TabStop
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("TabStop", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.TabStop;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("TabStop", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.TabStop = value;
            }
        }
        
        /// <summary>
        /// Appearance is passed as a 16-bit short, matching the control's declaration, with no
        /// translation.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Bindable(System.ComponentModel.BindableSupport.Yes)]
        [System.Runtime.InteropServices.DispIdAttribute(-520)]
        public virtual short Appearance
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Appearance", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Appearance;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Appearance", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.Appearance = value;
            }
        }
        
        /// <summary>
        /// Reads and writes the control's own Valid flag. This is distinct from AxHost's PropsValid
        /// check, which Font, ForeColor and Enabled use.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Bindable(System.ComponentModel.BindableSupport.Yes)]
        [System.Runtime.InteropServices.DispIdAttribute(-524)]
        public virtual bool Valid
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Valid", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Valid;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Valid", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.Valid = value;
            }
        }
        
        /// <summary>
        /// Uses the control's EPropViewType enum unchanged. Positive DispIds from here on belong to
        /// the control's own members rather than to stock properties.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        public virtual Interop.MilaZo.EPropViewType ViewType
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ViewType", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ViewType;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ViewType", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ViewType = value;
            }
        }
        
        /// <summary>
        /// Browsable(false) keeps this collection out of the property grid. With no setter, callers
        /// can only read the control's parameter collection, not replace it.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        public virtual Interop.MilaZo.PEParameters Parameters
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Parameters", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Parameters;
            }
        }
        
        /// <summary>
        /// The selected parameter, readable and assignable as a PEParameter object and hidden from
        /// the property grid like Parameters.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        public virtual Interop.MilaZo.PEParameter SelectedParameter
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SelectedParameter", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.SelectedParameter;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SelectedParameter", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.SelectedParameter = value;
            }
        }
        
        /// <summary>
        /// Flag forwarded directly to the control in both directions, with the usual ocx check.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        public virtual bool ShowCaptions
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ShowCaptions", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ShowCaptions;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ShowCaptions", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ShowCaptions = value;
            }
        }
        
        /// <summary>
        /// Read-only string supplied by the control; no setter exists in this wrapper.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        public virtual string CurrentCategory
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CurrentCategory", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.CurrentCategory;
            }
        }
        
        /// <summary>
        /// Forwarded to the control in both directions. It is marked bindable like the stock
        /// properties, so it can take part in data binding.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Bindable(System.ComponentModel.BindableSupport.Yes)]
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        public virtual bool ReadOnly
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ReadOnly", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ReadOnly;
            }
            set
            {
                if ((this.ocx == null))
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ReadOnly", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ReadOnly = value;
            }
        }
        
        /// <summary>
        /// Exposes the control's OnParamModified notification. Custom accessors keep the handler
        /// list in a private field that RaiseOnOnParamModified reads directly.
        /// </summary>
        public event _IPropertyEditorEvents_OnParamModifiedEventHandler OnParamModified
        {
            add
            {
                // Start from the current list. The loop below retries until no other thread has
                // replaced the list between the read and the write.
                _IPropertyEditorEvents_OnParamModifiedEventHandler handler = this._IPropertyEditorEvents_OnParamModifiedEvent_OnParamModified;
                _IPropertyEditorEvents_OnParamModifiedEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    // Delegate.Combine builds a new list with value appended and leaves the old
                    // one untouched, because delegates are immutable. Combining with a null list
                    // simply yields value.
                    _IPropertyEditorEvents_OnParamModifiedEventHandler newHandler = ((_IPropertyEditorEvents_OnParamModifiedEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    // CompareExchange stores newHandler only if the field still holds prevHandler,
                    // and it returns what it found. For example, if the field held A when read but
                    // another thread stored A+B first, the call returns A+B. That differs from
                    // prevHandler A, so the loop reruns and appends to A+B instead of losing B.
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnParamModifiedEvent_OnParamModified, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            // Removal uses the same retry loop, so a concurrent add or remove is not overwritten.
            remove
            {
                _IPropertyEditorEvents_OnParamModifiedEventHandler handler = this._IPropertyEditorEvents_OnParamModifiedEvent_OnParamModified;
                _IPropertyEditorEvents_OnParamModifiedEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    // Delegate.Remove drops the last occurrence of value. If value is not in the
                    // list, the list comes back unchanged. Removing the only handler yields null,
                    // which the Raise method treats as no subscribers.
                    _IPropertyEditorEvents_OnParamModifiedEventHandler newHandler = ((_IPropertyEditorEvents_OnParamModifiedEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnParamModifiedEvent_OnParamModified, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }
        
        /// <summary>
        /// Same lock-free add and remove as OnParamModified, for OnSpecialEdit, whose handlers
        /// return an int.
        /// </summary>
        public event _IPropertyEditorEvents_OnSpecialEditEventHandler OnSpecialEdit
        {
            add
            {
                _IPropertyEditorEvents_OnSpecialEditEventHandler handler = this._IPropertyEditorEvents_OnSpecialEditEvent_OnSpecialEdit;
                _IPropertyEditorEvents_OnSpecialEditEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnSpecialEditEventHandler newHandler = ((_IPropertyEditorEvents_OnSpecialEditEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnSpecialEditEvent_OnSpecialEdit, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            remove
            {
                _IPropertyEditorEvents_OnSpecialEditEventHandler handler = this._IPropertyEditorEvents_OnSpecialEditEvent_OnSpecialEdit;
                _IPropertyEditorEvents_OnSpecialEditEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnSpecialEditEventHandler newHandler = ((_IPropertyEditorEvents_OnSpecialEditEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnSpecialEditEvent_OnSpecialEdit, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }
        
        /// <summary>
        /// Same accessor pattern for OnParameterSelchanged; its handlers return nothing.
        /// </summary>
        public event _IPropertyEditorEvents_OnParameterSelchangedEventHandler OnParameterSelchanged
        {
            add
            {
                _IPropertyEditorEvents_OnParameterSelchangedEventHandler handler = this._IPropertyEditorEvents_OnParameterSelchangedEvent_OnParameterSelchanged;
                _IPropertyEditorEvents_OnParameterSelchangedEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnParameterSelchangedEventHandler newHandler = ((_IPropertyEditorEvents_OnParameterSelchangedEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnParameterSelchangedEvent_OnParameterSelchanged, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            remove
            {
                _IPropertyEditorEvents_OnParameterSelchangedEventHandler handler = this._IPropertyEditorEvents_OnParameterSelchangedEvent_OnParameterSelchanged;
                _IPropertyEditorEvents_OnParameterSelchangedEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnParameterSelchangedEventHandler newHandler = ((_IPropertyEditorEvents_OnParameterSelchangedEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnParameterSelchangedEvent_OnParameterSelchanged, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }
        
        /// <summary>
        /// Same accessor pattern for OnParameterIconClick, whose handlers return nothing.
        /// </summary>
        public event _IPropertyEditorEvents_OnParameterIconClickEventHandler OnParameterIconClick
        {
            add
            {
                _IPropertyEditorEvents_OnParameterIconClickEventHandler handler = this._IPropertyEditorEvents_OnParameterIconClickEvent_OnParameterIconClick;
                _IPropertyEditorEvents_OnParameterIconClickEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnParameterIconClickEventHandler newHandler = ((_IPropertyEditorEvents_OnParameterIconClickEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnParameterIconClickEvent_OnParameterIconClick, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            remove
            {
                _IPropertyEditorEvents_OnParameterIconClickEventHandler handler = this._IPropertyEditorEvents_OnParameterIconClickEvent_OnParameterIconClick;
                _IPropertyEditorEvents_OnParameterIconClickEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnParameterIconClickEventHandler newHandler = ((_IPropertyEditorEvents_OnParameterIconClickEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnParameterIconClickEvent_OnParameterIconClick, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }
        
        /// <summary>
        /// Same accessor pattern for OnHyperlinkOpen. The handlers' int result flows back through
        /// RaiseOnOnHyperlinkOpen.
        /// </summary>
        public event _IPropertyEditorEvents_OnHyperlinkOpenEventHandler OnHyperlinkOpen
        {
            add
            {
                _IPropertyEditorEvents_OnHyperlinkOpenEventHandler handler = this._IPropertyEditorEvents_OnHyperlinkOpenEvent_OnHyperlinkOpen;
                _IPropertyEditorEvents_OnHyperlinkOpenEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnHyperlinkOpenEventHandler newHandler = ((_IPropertyEditorEvents_OnHyperlinkOpenEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnHyperlinkOpenEvent_OnHyperlinkOpen, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            remove
            {
                _IPropertyEditorEvents_OnHyperlinkOpenEventHandler handler = this._IPropertyEditorEvents_OnHyperlinkOpenEvent_OnHyperlinkOpen;
                _IPropertyEditorEvents_OnHyperlinkOpenEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnHyperlinkOpenEventHandler newHandler = ((_IPropertyEditorEvents_OnHyperlinkOpenEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnHyperlinkOpenEvent_OnHyperlinkOpen, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }
        
        /// <summary>
        /// Same accessor pattern for OnHyperlinkEdit, also with an int result.
        /// </summary>
        public event _IPropertyEditorEvents_OnHyperlinkEditEventHandler OnHyperlinkEdit
        {
            add
            {
                _IPropertyEditorEvents_OnHyperlinkEditEventHandler handler = this._IPropertyEditorEvents_OnHyperlinkEditEvent_OnHyperlinkEdit;
                _IPropertyEditorEvents_OnHyperlinkEditEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnHyperlinkEditEventHandler newHandler = ((_IPropertyEditorEvents_OnHyperlinkEditEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnHyperlinkEditEvent_OnHyperlinkEdit, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            remove
            {
                _IPropertyEditorEvents_OnHyperlinkEditEventHandler handler = this._IPropertyEditorEvents_OnHyperlinkEditEvent_OnHyperlinkEdit;
                _IPropertyEditorEvents_OnHyperlinkEditEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnHyperlinkEditEventHandler newHandler = ((_IPropertyEditorEvents_OnHyperlinkEditEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnHyperlinkEditEvent_OnHyperlinkEdit, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }
        
        /// <summary>
        /// Same accessor pattern for OnGetParamVariants, whose int result is returned by
        /// RaiseOnOnGetParamVariants.
        /// </summary>
        public event _IPropertyEditorEvents_OnGetParamVariantsEventHandler OnGetParamVariants
        {
            add
            {
                _IPropertyEditorEvents_OnGetParamVariantsEventHandler handler = this._IPropertyEditorEvents_OnGetParamVariantsEvent_OnGetParamVariants;
                _IPropertyEditorEvents_OnGetParamVariantsEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnGetParamVariantsEventHandler newHandler = ((_IPropertyEditorEvents_OnGetParamVariantsEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnGetParamVariantsEvent_OnGetParamVariants, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            remove
            {
                _IPropertyEditorEvents_OnGetParamVariantsEventHandler handler = this._IPropertyEditorEvents_OnGetParamVariantsEvent_OnGetParamVariants;
                _IPropertyEditorEvents_OnGetParamVariantsEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnGetParamVariantsEventHandler newHandler = ((_IPropertyEditorEvents_OnGetParamVariantsEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnGetParamVariantsEvent_OnGetParamVariants, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }
        
        /// <summary>
        /// Same accessor pattern for OnGetParamDetails, whose int result is returned by
        /// RaiseOnOnGetParamDetails.
        /// </summary>
        public event _IPropertyEditorEvents_OnGetParamDetailsEventHandler OnGetParamDetails
        {
            add
            {
                _IPropertyEditorEvents_OnGetParamDetailsEventHandler handler = this._IPropertyEditorEvents_OnGetParamDetailsEvent_OnGetParamDetails;
                _IPropertyEditorEvents_OnGetParamDetailsEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnGetParamDetailsEventHandler newHandler = ((_IPropertyEditorEvents_OnGetParamDetailsEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnGetParamDetailsEvent_OnGetParamDetails, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            remove
            {
                _IPropertyEditorEvents_OnGetParamDetailsEventHandler handler = this._IPropertyEditorEvents_OnGetParamDetailsEvent_OnGetParamDetails;
                _IPropertyEditorEvents_OnGetParamDetailsEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnGetParamDetailsEventHandler newHandler = ((_IPropertyEditorEvents_OnGetParamDetailsEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnGetParamDetailsEvent_OnGetParamDetails, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }
        
        /// <summary>
        /// Same accessor pattern for OnParametersNeeded, whose handlers return nothing.
        /// </summary>
        public event _IPropertyEditorEvents_OnParametersNeededEventHandler OnParametersNeeded
        {
            add
            {
                _IPropertyEditorEvents_OnParametersNeededEventHandler handler = this._IPropertyEditorEvents_OnParametersNeededEvent_OnParametersNeeded;
                _IPropertyEditorEvents_OnParametersNeededEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnParametersNeededEventHandler newHandler = ((_IPropertyEditorEvents_OnParametersNeededEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnParametersNeededEvent_OnParametersNeeded, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            remove
            {
                _IPropertyEditorEvents_OnParametersNeededEventHandler handler = this._IPropertyEditorEvents_OnParametersNeededEvent_OnParametersNeeded;
                _IPropertyEditorEvents_OnParametersNeededEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnParametersNeededEventHandler newHandler = ((_IPropertyEditorEvents_OnParametersNeededEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnParametersNeededEvent_OnParametersNeeded, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }
        
        /// <summary>
        /// Same accessor pattern for OnHierarchicalListDataCollect, the last of the ten events,
        /// with an int result.
        /// </summary>
        public event _IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler OnHierarchicalListDataCollect
        {
            add
            {
                _IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler handler = this._IPropertyEditorEvents_OnHierarchicalListDataCollectEvent_OnHierarchicalListDataCollect;
                _IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler newHandler = ((_IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnHierarchicalListDataCollectEvent_OnHierarchicalListDataCollect, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            remove
            {
                _IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler handler = this._IPropertyEditorEvents_OnHierarchicalListDataCollectEvent_OnHierarchicalListDataCollect;
                _IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    _IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler newHandler = ((_IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this._IPropertyEditorEvents_OnHierarchicalListDataCollectEvent_OnHierarchicalListDataCollect, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }

        /// <summary>
        /// Short overload of CreateParameter that leaves the last three COM arguments unspecified
        /// instead of making the caller pass them.
        /// </summary>
        public virtual Interop.MilaZo.PEParameter CreateParameter(string name, string caption, string value, Interop.MilaZo.PEParamType paramType)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CreateParameter", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // System.Reflection.Missing.Value in the last three slots tells COM interop to treat
            // those optional arguments as not supplied. A direct typed call through the interface
            // cannot express that. The element order must match the interface method's parameter
            // order.
            object[] paramsArray = new object[] {
                    name,
                    caption,
                    value,
                    paramType,
                    System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value};
            System.Type tempType = typeof(Interop.MilaZo.IPropertyEditor);
            // GetMethod finds CreateParameter on the interface type by name. This relies on the
            // interface declaring exactly one method with that name; otherwise the lookup would be
            // ambiguous.
            System.Reflection.MethodInfo tempMethodInfo = tempType.GetMethod("CreateParameter");
            // Invoke calls the method late-bound on ocx. An exception thrown by the control
            // arrives wrapped in a TargetInvocationException, and a null result casts to a null
            // PEParameter.
            Interop.MilaZo.PEParameter returnItem = ((Interop.MilaZo.PEParameter)(tempMethodInfo.Invoke(this.ocx, paramsArray)));
            return returnItem;
        }

        /// <summary>
        /// Full overload. The three object arguments go straight to the control, so callers may
        /// supply their own values, or Missing.Value themselves.
        /// </summary>
        public virtual Interop.MilaZo.PEParameter CreateParameter(string name, string caption, string value, Interop.MilaZo.PEParamType paramType, object defaultCategory, object defCatParamOrder, object defCatOrder)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CreateParameter", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            Interop.MilaZo.PEParameter returnItem = this.ocx.CreateParameter(name, caption, value, paramType, defaultCategory, defCatParamOrder, defCatOrder);
            return returnItem;
        }
        
        /// <summary>
        /// Sends the formula string to the control and returns its string result unchanged; the
        /// wrapper does no evaluation of its own.
        /// </summary>
        public virtual string Calculate(string formula)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Calculate", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            string returnItem = this.ocx.Calculate(formula);
            return returnItem;
        }
        
        /// <summary>
        /// Forwards bExpand to the control. Like the other methods, it throws
        /// InvalidActiveXStateException of kind MethodInvoke when ocx is null.
        /// </summary>
        public virtual void ExpandCategories(bool bExpand)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ExpandCategories", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ExpandCategories(bExpand);
        }
        
        /// <summary>
        /// First of four selection-moving calls. Each is a no-argument forward to the control
        /// behind the same ocx check.
        /// </summary>
        public virtual void MoveSelUpper()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("MoveSelUpper", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.MoveSelUpper();
        }
        
        /// <summary>
        /// Same no-argument forward as MoveSelUpper, calling the control's MoveSelLower.
        /// </summary>
        public virtual void MoveSelLower()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("MoveSelLower", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.MoveSelLower();
        }
        
        /// <summary>
        /// Same no-argument forward, calling the control's MoveSelTop.
        /// </summary>
        public virtual void MoveSelTop()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("MoveSelTop", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.MoveSelTop();
        }
        
        /// <summary>
        /// Same no-argument forward, calling the control's MoveSelBottom.
        /// </summary>
        public virtual void MoveSelBottom()
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("MoveSelBottom", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.MoveSelBottom();
        }
        
        /// <summary>
        /// arrayOfString is typed object, so it is marshaled as a VARIANT. This wrapper checks
        /// neither its type nor its contents before forwarding.
        /// </summary>
        public virtual void SetCategoriesOrder(object arrayOfString)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetCategoriesOrder", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetCategoriesOrder(arrayOfString);
        }
        
        /// <summary>
        /// Forwards all eight arguments in order. categories, variants and value are untyped
        /// objects marshaled as VARIANTs, and the returned PEParameter comes straight from the
        /// control.
        /// </summary>
        public virtual Interop.MilaZo.PEParameter AddParameter(string name, string caption, object value, string comment, Interop.MilaZo.PEParamType paramType, bool readOnly, object categories, object variants)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("AddParameter", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            Interop.MilaZo.PEParameter returnItem = this.ocx.AddParameter(name, caption, value, comment, paramType, readOnly, categories, variants);
            return returnItem;
        }
        
        /// <summary>
        /// Forwards sysName and caption and returns the control's PEMeasurement object as is.
        /// </summary>
        public virtual Interop.MilaZo.PEMeasurement AddMeasurement(string sysName, string caption)
        {
            if ((this.ocx == null))
            {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("AddMeasurement", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            Interop.MilaZo.PEMeasurement returnItem = this.ocx.AddMeasurement(sysName, caption);
            return returnItem;
        }
        
        /// <summary>
        /// AxHost calls this to hook up control events. It reads ocx, so it depends on
        /// AttachInterfaces having stored the interface first.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                this.eventMulticaster = new AxPropertyEditorEventMulticaster(this);
                // The cookie connects the multicaster as the sink for the _IPropertyEditorEvents
                // connection point of ocx. If any step throws, the exception is swallowed and no
                // events arrive from the control, but the host keeps running.
                this.cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(Interop.MilaZo._IPropertyEditorEvents));
            }
            catch (System.Exception )
            {
            }
        }
        
        /// <summary>
        /// Called by AxHost to undo CreateSink. Any exception raised while disconnecting is
        /// swallowed, so this method never throws.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                this.cookie.Disconnect();
            }
            catch (System.Exception )
            {
            }
        }
        
        /// <summary>
        /// AxHost calls this once the COM object exists. The result of GetOcx is cast to
        /// IPropertyEditor and kept in ocx for every later call.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                // If the object does not implement IPropertyEditor, the cast throws and the catch
                // discards the exception. ocx then stays null, so later property and method calls
                // throw InvalidActiveXStateException.
                this.ocx = ((Interop.MilaZo.IPropertyEditor)(this.GetOcx()));
            }
            catch (System.Exception )
            {
            }
        }
        
        /// <summary>
        /// Invokes the OnParamModified handlers with the given sender and event object; with no
        /// subscribers it does nothing.
        /// </summary>
        internal void RaiseOnOnParamModified(object sender, _IPropertyEditorEvents_OnParamModifiedEvent e)
        {
            if ((this._IPropertyEditorEvents_OnParamModifiedEvent_OnParamModified != null))
            {
                this._IPropertyEditorEvents_OnParamModifiedEvent_OnParamModified(sender, e);
            }
        }
        
        /// <summary>
        /// Returns the OnSpecialEdit handlers' result. With several handlers, a multicast call
        /// returns only the last one's value: for example, handlers returning 1 and then 5 yield 5.
        /// </summary>
        internal int RaiseOnOnSpecialEdit(object sender, _IPropertyEditorEvents_OnSpecialEditEvent e)
        {
            if ((this._IPropertyEditorEvents_OnSpecialEditEvent_OnSpecialEdit != null))
            {
                return this._IPropertyEditorEvents_OnSpecialEditEvent_OnSpecialEdit(sender, e);
            }
            else
            {
                // 0 is what the caller receives when no handler is attached.
                return 0;
            }
        }
        
        /// <summary>
        /// Invokes the OnParameterSelchanged handlers; nothing happens when the list is null.
        /// </summary>
        internal void RaiseOnOnParameterSelchanged(object sender, _IPropertyEditorEvents_OnParameterSelchangedEvent e)
        {
            if ((this._IPropertyEditorEvents_OnParameterSelchangedEvent_OnParameterSelchanged != null))
            {
                this._IPropertyEditorEvents_OnParameterSelchangedEvent_OnParameterSelchanged(sender, e);
            }
        }
        
        /// <summary>
        /// Invokes the OnParameterIconClick handlers; nothing happens when the list is null.
        /// </summary>
        internal void RaiseOnOnParameterIconClick(object sender, _IPropertyEditorEvents_OnParameterIconClickEvent e)
        {
            if ((this._IPropertyEditorEvents_OnParameterIconClickEvent_OnParameterIconClick != null))
            {
                this._IPropertyEditorEvents_OnParameterIconClickEvent_OnParameterIconClick(sender, e);
            }
        }
        
        /// <summary>
        /// Follows the RaiseOnOnSpecialEdit convention: the last handler's int, or 0 without
        /// handlers.
        /// </summary>
        internal int RaiseOnOnHyperlinkOpen(object sender, _IPropertyEditorEvents_OnHyperlinkOpenEvent e)
        {
            if ((this._IPropertyEditorEvents_OnHyperlinkOpenEvent_OnHyperlinkOpen != null))
            {
                return this._IPropertyEditorEvents_OnHyperlinkOpenEvent_OnHyperlinkOpen(sender, e);
            }
            else
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Follows the same convention for OnHyperlinkEdit: the last handler's int, or 0 when no
        /// handler is attached.
        /// </summary>
        internal int RaiseOnOnHyperlinkEdit(object sender, _IPropertyEditorEvents_OnHyperlinkEditEvent e)
        {
            if ((this._IPropertyEditorEvents_OnHyperlinkEditEvent_OnHyperlinkEdit != null))
            {
                return this._IPropertyEditorEvents_OnHyperlinkEditEvent_OnHyperlinkEdit(sender, e);
            }
            else
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Follows the same convention for OnGetParamVariants: the last handler's int, or 0 when no
        /// handler is attached.
        /// </summary>
        internal int RaiseOnOnGetParamVariants(object sender, _IPropertyEditorEvents_OnGetParamVariantsEvent e)
        {
            if ((this._IPropertyEditorEvents_OnGetParamVariantsEvent_OnGetParamVariants != null))
            {
                return this._IPropertyEditorEvents_OnGetParamVariantsEvent_OnGetParamVariants(sender, e);
            }
            else
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Follows the same convention for OnGetParamDetails: the last handler's int, or 0 when no
        /// handler is attached.
        /// </summary>
        internal int RaiseOnOnGetParamDetails(object sender, _IPropertyEditorEvents_OnGetParamDetailsEvent e)
        {
            if ((this._IPropertyEditorEvents_OnGetParamDetailsEvent_OnGetParamDetails != null))
            {
                return this._IPropertyEditorEvents_OnGetParamDetailsEvent_OnGetParamDetails(sender, e);
            }
            else
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Invokes the OnParametersNeeded handlers with no result; nothing happens when the list is
        /// null.
        /// </summary>
        internal void RaiseOnOnParametersNeeded(object sender, _IPropertyEditorEvents_OnParametersNeededEvent e)
        {
            if ((this._IPropertyEditorEvents_OnParametersNeededEvent_OnParametersNeeded != null))
            {
                this._IPropertyEditorEvents_OnParametersNeededEvent_OnParametersNeeded(sender, e);
            }
        }
        
        /// <summary>
        /// Follows the same convention for OnHierarchicalListDataCollect: the last handler's int,
        /// or 0 when no handler is attached.
        /// </summary>
        internal int RaiseOnOnHierarchicalListDataCollect(object sender, _IPropertyEditorEvents_OnHierarchicalListDataCollectEvent e)
        {
            if ((this._IPropertyEditorEvents_OnHierarchicalListDataCollectEvent_OnHierarchicalListDataCollect != null))
            {
                return this._IPropertyEditorEvents_OnHierarchicalListDataCollectEvent_OnHierarchicalListDataCollect(sender, e);
            }
            else
            {
                return 0;
            }
        }
    }
}
