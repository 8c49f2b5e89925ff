/*
 * Declares managed views of COM types so .NET code can create a utility object, call its dialogs
 * and helpers, and receive events from calculator and property-editor sources. The utility class
 * has no managed bodies: the runtime binds each extern method to the matching member of the COM
 * object created when the class is instantiated. The two event interfaces are dispatch-only, so
 * the COM side calls handlers by dispatch id, and each event method has a delegate with the same
 * parameters for routing that call to managed code. The two enums fix the integers exchanged with
 * the COM side.
 */
namespace Interop.MilaZo {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// The managed C# class for the COM TORRENEXUtils class.
    /// </summary>
    [Guid("5CEA5278-32C9-48C2-9E7F-D00FF1E4DB6B")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class TORRENEXUtilsClass : ISCXUtils, TORRENEXUtils {
        
        /// <summary>
        /// The class is a ComImport type with a fixed GUID and no class interface, so creating it
        /// with new creates the COM object by that id, and its members are reached through the two
        /// interfaces it lists. InternalCall leaves each body to the runtime, which forwards the
        /// call to the COM object. The two object arguments are marshaled as VARIANTs, and the
        /// result comes back as an interface reference.
        /// </summary>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(5)]
        public virtual extern PEObjectHierarchyCsv ShowImportFromCsvDlg([In, ComAliasName("stdole.OLE_HANDLE")] int hParent, [In, MarshalAs(UnmanagedType.Struct)] object arrayDbObjectCategories, [In, MarshalAs(UnmanagedType.Struct)] object connectionParams);

        /// <summary>
        /// Takes no arguments and returns an interface reference of the same context type that the
        /// property editor's OnHierarchicalListDataCollect event hands to its handlers.
        /// </summary>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(4)]
        public virtual extern PEHierarchicalListContext GetHierarchicalListContext();

        /// <summary>
        /// Func is marshaled as a BSTR in both directions, so the dialog can replace the caller's
        /// string. The two trailing VARIANT arguments are marked optional, so callers may leave
        /// them out.
        /// </summary>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern bool ShowFunctionDlg(
                        [In, Out, MarshalAs(UnmanagedType.BStr)] ref string Func, 
                        [In] int idUser, 
                        [In, ComAliasName("stdole.OLE_HANDLE")] int hParent, 
                        [In, Optional, MarshalAs(UnmanagedType.Struct)] object ParamSource, 
                        [In, Optional, MarshalAs(UnmanagedType.Struct)] object Options);

        /// <summary>
        /// All arguments are in-only: FileName travels as a BSTR and the four trailing VARIANTs are
        /// optional. None of this class's methods is PreserveSig, so a failing HRESULT from the COM
        /// side is raised here as an exception rather than returned.
        /// </summary>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void Execute(
                        [In, ComAliasName("stdole.OLE_HANDLE")] int HWND, 
                        [In, MarshalAs(UnmanagedType.BStr)] string FileName, 
                        [In, Optional, MarshalAs(UnmanagedType.Struct)] object Operation, 
                        [In, Optional, MarshalAs(UnmanagedType.Struct)] object Parameters, 
                        [In, Optional, MarshalAs(UnmanagedType.Struct)] object Dir, 
                        [In, Optional, MarshalAs(UnmanagedType.Struct)] object ShowMode);

        /// <summary>
        /// The tree and item handles and the returned handle all travel as 32-bit ints tagged
        /// OLE_HANDLE. yOrig has no In attribute, but as a by-value int it is passed in the same
        /// way as xOrig.
        /// </summary>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: ComAliasName("stdole.OLE_HANDLE")]
        public virtual extern int CreateTreeDragCursor([In, ComAliasName("stdole.OLE_HANDLE")] int hTree, [In, ComAliasName("stdole.OLE_HANDLE")] int hItem, [In] int xOrig, int yOrig);
    }

    /// <summary>
    /// Dispatch-only event interface with a single event, which a managed sink implementing it
    /// receives under dispatch id 1.
    /// </summary>
    [Guid("468CEB40-B774-4808-BD57-D16FEA64BC21")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface _IPECalculatorEvents {

        /// <summary>
        /// The handler receives the parameter-values object as an interface reference and returns
        /// nothing, so any response has to go through that object.
        /// </summary>
        [DispId(1)]
        [PreserveSig()]
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void OnParametersNeeded([In, MarshalAs(UnmanagedType.Interface)] PEParamValues pValues);
    }

    /// <summary>
    /// Has the same parameter list as OnParametersNeeded above. ComVisible(false) keeps it out of
    /// what COM sees.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IPECalculatorEvents_OnParametersNeededEventHandler([In, MarshalAs(UnmanagedType.Interface)] PEParamValues pValues);

    /// <summary>
    /// Dispatch ids run from 1 to 11 with 4 unused. Calls arrive by id, so each handler must keep
    /// its id; its position in the list does not matter.
    /// </summary>
    [Guid("B4188FB2-8954-4576-AE9F-91026B683CC3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface _IPropertyEditorEvents {

        /// <summary>
        /// flags is marshaled as a 4-byte integer and handed to the handler unchanged.
        /// </summary>
        [DispId(1)]
        [PreserveSig()]
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void OnParamModified([In, MarshalAs(UnmanagedType.Interface)] PEParameter Parameter, [In, MarshalAs(UnmanagedType.I4)] int flags);

        /// <summary>
        /// Events that return int hand that value back to the object that raised them; PreserveSig
        /// keeps the declared return as the result instead of treating it as an HRESULT.
        /// </summary>
        [DispId(2)]
        [PreserveSig()]
        [return: MarshalAs(UnmanagedType.I4)]
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        int OnSpecialEdit([MarshalAs(UnmanagedType.Interface)] PEParameter Parameter);

        [DispId(3)]
        [PreserveSig()]
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void OnParameterSelchanged([MarshalAs(UnmanagedType.Interface)] PEParameter ParameterSelected);

        [DispId(5)]
        [PreserveSig()]
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void OnParameterIconClick([MarshalAs(UnmanagedType.Interface)] PEParameter ParameterSelected);

        [DispId(6)]
        [PreserveSig()]
        [return: MarshalAs(UnmanagedType.I4)]
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        int OnHyperlinkOpen([MarshalAs(UnmanagedType.Interface)] PEParameter ParameterSelected);

        [DispId(7)]
        [PreserveSig()]
        [return: MarshalAs(UnmanagedType.I4)]
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        int OnHyperlinkEdit([MarshalAs(UnmanagedType.Interface)] PEParameter ParameterSelected);

        /// <summary>
        /// A handler must assign all three out VARIANTs before returning, as C# requires for out
        /// parameters; they are then marshaled back to the raising object.
        /// </summary>
        [DispId(8)]
        [PreserveSig()]
        [return: MarshalAs(UnmanagedType.I4)]
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        int OnGetParamVariants([MarshalAs(UnmanagedType.Interface)] PEParameter ParameterSelected, [MarshalAs(UnmanagedType.Struct)] out object pKeys, [MarshalAs(UnmanagedType.Struct)] out object pValues, [MarshalAs(UnmanagedType.Struct)] out object pComments);

        /// <summary>
        /// Follows the same pattern with a single out VARIANT, which the handler must assign before
        /// returning.
        /// </summary>
        [DispId(9)]
        [PreserveSig()]
        [return: MarshalAs(UnmanagedType.I4)]
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        int OnGetParamDetails([MarshalAs(UnmanagedType.Interface)] PEParameter ParameterSelected, [MarshalAs(UnmanagedType.Struct)] out object pDetails);

        /// <summary>
        /// Has the same signature as the calculator event's OnParametersNeeded but uses dispatch id
        /// 10, because dispatch ids are numbered separately for each interface.
        /// </summary>
        [DispId(10)]
        [PreserveSig()]
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void OnParametersNeeded([In, MarshalAs(UnmanagedType.Interface)] PEParamValues pValues);

        /// <summary>
        /// Receives the same context type that TORRENEXUtilsClass.GetHierarchicalListContext
        /// returns.
        /// </summary>
        [DispId(11)]
        [PreserveSig()]
        [return: MarshalAs(UnmanagedType.I4)]
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        int OnHierarchicalListDataCollect([In, MarshalAs(UnmanagedType.Interface)] PEHierarchicalListContext pContext);
    }

    /// <summary>
    /// Each delegate from here on matches one event method of _IPropertyEditorEvents parameter for
    /// parameter, including out parameters and int or void returns, so a sink can forward a
    /// dispatch call to a subscribed handler; none of them is visible to COM.
    /// </summary>
    [ComVisible(false)]
    public delegate int _IPropertyEditorEvents_OnGetParamDetailsEventHandler([MarshalAs(UnmanagedType.Interface)] PEParameter ParameterSelected, [MarshalAs(UnmanagedType.Struct)] out object pDetails);

    [ComVisible(false)]
    public delegate int _IPropertyEditorEvents_OnGetParamVariantsEventHandler([MarshalAs(UnmanagedType.Interface)] PEParameter ParameterSelected, [MarshalAs(UnmanagedType.Struct)] out object pKeys, [MarshalAs(UnmanagedType.Struct)] out object pValues, [MarshalAs(UnmanagedType.Struct)] out object pComments);

    [ComVisible(false)]
    public delegate int _IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler([In, MarshalAs(UnmanagedType.Interface)] PEHierarchicalListContext pContext);

    [ComVisible(false)]
    public delegate int _IPropertyEditorEvents_OnHyperlinkEditEventHandler([MarshalAs(UnmanagedType.Interface)] PEParameter ParameterSelected);

    [ComVisible(false)]
    public delegate int _IPropertyEditorEvents_OnHyperlinkOpenEventHandler([MarshalAs(UnmanagedType.Interface)] PEParameter ParameterSelected);

    [ComVisible(false)]
    public delegate void _IPropertyEditorEvents_OnParamModifiedEventHandler([In, MarshalAs(UnmanagedType.Interface)] PEParameter Parameter, [In, MarshalAs(UnmanagedType.I4)] int flags);
        
    [ComVisible(false)]
    public delegate void _IPropertyEditorEvents_OnParameterIconClickEventHandler([MarshalAs(UnmanagedType.Interface)] PEParameter ParameterSelected);
        
    [ComVisible(false)]
    public delegate void _IPropertyEditorEvents_OnParameterSelchangedEventHandler([MarshalAs(UnmanagedType.Interface)] PEParameter ParameterSelected);
    
    /// <summary>
    /// Shares its signature with _IPECalculatorEvents_OnParametersNeededEventHandler but is a
    /// separate type, so one method fits either delegate, yet an instance of one cannot be assigned
    /// to the other.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IPropertyEditorEvents_OnParametersNeededEventHandler([In, MarshalAs(UnmanagedType.Interface)] PEParamValues pValues);

    [ComVisible(false)]
    public delegate int _IPropertyEditorEvents_OnSpecialEditEventHandler([MarshalAs(UnmanagedType.Interface)] PEParameter Parameter);

    /// <summary>
    /// The two members are passed to COM as their integers 0 and 1, so renumbering them would
    /// change what the COM side receives.
    /// </summary>
    public enum __MIDL___MIDL_itf_TORRENEXComponentsLib_0000_0000_0001 {
        
        vtByCategory = 0,
        
        vtByName = 1,
    }

    /// <summary>
    /// Parameter kinds are numbered consecutively from 0 to 24. The COM side sees only these
    /// integers, so inserting or reordering a member would shift the meaning of every later value.
    /// </summary>
    public enum __MIDL___MIDL_itf_TORRENEXComponentsLib_0000_0000_0002 {
        
        parCustom = 0,
        
        parString = 1,
        
        parInt = 2,
        
        parDouble = 3,
        
        parMemo = 4,
        
        parListOpen = 5,
        
        parListClosed = 6,
        
        parAcColor = 7,
        
        parAcLineWeight = 8,
        
        parAcLineType = 9,
        
        parAcLayerColor = 10,
        
        parAcLayerLineWeight = 11,
        
        parAcLayerLineType = 12,
        
        parAcTextStyle = 13,
        
        parCustomString = 14,
        
        parCustomDouble = 15,
        
        parCalculated = 16,
        
        parHyperlink = 17,
        
        parListInt = 18,
        
        parListDbl = 19,
        
        parListStr = 20,
        
        parDynList = 21,
        
        parMasterDetailInt = 22,
        
        parMasterDetailDbl = 23,
        
        parMasterDetailStr = 24,
    }
}
