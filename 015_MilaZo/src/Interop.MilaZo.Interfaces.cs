/*
 * Declares managed views of COM interfaces that an external component implements, so .NET code can
 * reach a calculator, parameter and category collections, a string list, a property-editor control
 * and a utility object through runtime-callable wrappers. Each interface pairs a fixed Guid with
 * DispIds. Strings cross as BSTR and loosely typed arguments as VARIANT, which arrive in .NET as
 * object. Collection interfaces expose the COM enumerator under DispId -4 and convert it so
 * foreach works. Changing a Guid, a DispId, the member order or a marshaling attribute changes
 * which COM member is reached, so edits must follow the component's type library.
 */
namespace Interop.MilaZo
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComImport marks the interface as defined outside .NET, the Guid is the interface id used
    /// when querying the COM object, and the TypeLibType value carries its type-library flags;
    /// every interface below repeats this pattern.
    /// </summary>
    [ComImport()]
    [GuidAttribute("49DE6EC8-EE80-4023-9214-6C38B249B9AC")]
    [TypeLibTypeAttribute(((short)(4288)))]
    public interface IPECalculator
    {
        
        /// <summary>
        /// Results come back as VARIANT, so callers receive an object and must check or cast its
        /// runtime type themselves.
        /// </summary>
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Count();

        [DispId(3)]
        void CheckFunction();
        
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetParamsList();

        /// <summary>
        /// The argument travels as a VARIANT, so a managed array passed here is marshaled into a
        /// SAFEARRAY inside it.
        /// </summary>
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object CountWithParams([In, MarshalAs(UnmanagedType.Struct)]  object arrParamsValues);
    }
    
    [ComImport()]
    [GuidAttribute("2A2BC56A-980F-487A-89B9-928F35EB2AD6")]
    [TypeLibTypeAttribute(((short)(4288)))]
    public interface IPECategories : System.Collections.IEnumerable
    {
        
        /// <summary>
        /// DispId -4 is the standard new-enumeration member. The custom marshaler wraps the
        /// returned IEnumVARIANT as an IEnumerator, and new hides the inherited IEnumerable method
        /// so foreach binds to this one.
        /// </summary>
        [DispId(-4)]
        [TypeLibFuncAttribute(((short)(64)))]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neut" +
            "ral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();

        /// <summary>
        /// Only Item is required. Callers may omit the four Optional VARIANT parameters, and the
        /// component then receives a missing-argument value for each.
        /// </summary>
        [DispId(2)]
        void Add(
            [In, MarshalAs(UnmanagedType.BStr)]  string Item, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object vParamCatOrder, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object vCatDefOrder, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object vReadonly, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object vHidden);
        
        /// <summary>
        /// Index is passed as a VARIANT, so any value type can be sent and its meaning rests with
        /// the component.
        /// </summary>
        [DispId(3)]
        void Remove([In, MarshalAs(UnmanagedType.Struct)]  object Index);
        
        /// <summary>
        /// The int maps directly to a 32-bit COM long, so it needs no marshaling attribute.
        /// </summary>
        [DispId(4)]
        int GetParamOrder([In]  int idx);

        [DispId(5)]
        int GetCategoryOrder([In]  int nIdx);

        [DispId(6)]
        void Clear();
    }

    [ComImport()]
    [GuidAttribute("FAD3324F-C800-4C02-AEE5-D1D83A424B58")]
    [TypeLibTypeAttribute(((short)(4288)))]
    public interface IPEHierarchicalListContext
    {
        /// <summary>
        /// The XML is passed through as a BSTR string with no parsing on the managed side.
        /// </summary>
        [DispId(6)]
        void SetSourceElement([In, MarshalAs(UnmanagedType.BStr)]  string xml);
        
        /// <summary>
        /// Takes the same arguments as IPropertyEditor.CreateParameter, with the last three
        /// optional. The result is a COM interface pointer wrapped as PEParameter.
        /// </summary>
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        PEParameter CreateParameter(
            [In, MarshalAs(UnmanagedType.BStr)]  string Name, 
            [In, MarshalAs(UnmanagedType.BStr)]  string Caption, 
            [In, MarshalAs(UnmanagedType.BStr)]  string Value, 
            [In, ComAliasName("Interop.MilaZo.PEParamType")]  MilaZo.PEParamType ParamType, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object DefaultCategory, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object DefCatParamOrder, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object DefCatOrder);

        /// <summary>
        /// Takes the item as an interface pointer, so a PEParameter obtained from CreateParameter
        /// can be handed straight back here.
        /// </summary>
        [DispId(8)]
        void AddExternalParamDef([In, MarshalAs(UnmanagedType.Interface)]  PEParameter Item);
    }
    
    [ComImport()]
    [GuidAttribute("815D1AA3-F794-4D35-AB67-3741CF3B6154")]
    [TypeLibTypeAttribute(((short)(4288)))]
    public interface IPEObjectCsv
    {
        /// <summary>
        /// A COM property that takes an argument appears as a SpecialName get_ method, because C#
        /// cannot declare indexed properties, so callers invoke get_ParamValue(index) directly.
        /// </summary>
        [DispId(3)]
        [SpecialName()]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_ParamValue([MarshalAs(UnmanagedType.Struct)]  object Index);
    }

    [ComImport()]
    [GuidAttribute("3CA514F0-67EF-4AC1-93FF-71A77FDDD512")]
    [TypeLibTypeAttribute(((short)(4288)))]
    public interface IPEParamValues : System.Collections.IEnumerable
    {
        [DispId(-4)]
        [TypeLibFuncAttribute(((short)(64)))]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neut" +
            "ral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
    
    [ComImport()]
    [GuidAttribute("880056B5-4417-49BB-8038-88ADDAF6F6F8")]
    [TypeLibTypeAttribute(((short)(4288)))]
    public interface IPEParameters : System.Collections.IEnumerable
    {
        [DispId(-4)]
        [TypeLibFuncAttribute(((short)(64)))]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neut" +
            "ral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();

        /// <summary>
        /// AutoOrder is optional and may be left out when adding an item.
        /// </summary>
        [DispId(2)]
        void Add([In, MarshalAs(UnmanagedType.Interface)]  PEParameter Item, [In, Optional, MarshalAs(UnmanagedType.Struct)]  object AutoOrder);
        
        [DispId(3)]
        void Remove([In, MarshalAs(UnmanagedType.Struct)]  object Index);
        
        [DispId(4)]
        void Clear();
        
        [DispId(5)]
        void ClearValues();
        
        /// <summary>
        /// The bool return uses the default COM marshaling for bool, a VARIANT_BOOL.
        /// </summary>
        [DispId(7)]
        bool Has([In, MarshalAs(UnmanagedType.Struct)]  object idx);
        
        /// <summary>
        /// Param and ParamValue carry no In attribute and use the default direction for by-value
        /// arguments. Comment alone may be omitted.
        /// </summary>
        [DispId(8)]
        void Set([MarshalAs(UnmanagedType.Struct)]  object Param, [MarshalAs(UnmanagedType.Struct)]  object ParamValue, [In, Optional, MarshalAs(UnmanagedType.Struct)]  object Comment);
    }
    
    [ComImport()]
    [GuidAttribute("544DE31C-0166-4D3B-9975-0A719AD372C2")]
    [TypeLibTypeAttribute(((short)(4288)))]
    public interface IPEStringList : System.Collections.IEnumerable
    {
        [DispId(-4)]
        [TypeLibFuncAttribute(((short)(64)))]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neut" +
            "ral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();

        [DispId(2)]
        void Add([In, MarshalAs(UnmanagedType.BStr)]  string Item);

        [DispId(3)]
        void Remove([In, MarshalAs(UnmanagedType.Struct)]  object Index);

        [DispId(4)]
        void Clear();
    }
    
    [ComImport()]
    [GuidAttribute("536AF3FD-FA4B-4120-8C93-588DD548BBBC")]
    [TypeLibTypeAttribute(((short)(4288)))]
    public interface IPropertyEditor
    {
        /// <summary>
        /// The negative DispIds from -510 to -524 are the standard OLE stock property ids. A host
        /// container can therefore read fill, font, colors, enabled state, window handle and
        /// appearance without knowing this interface.
        /// </summary>
        [DispId(-510)] uint FillColor { get; set; }
        [DispId(-511)] int FillStyle { get; set; }

        /// <summary>
        /// Shares DispId -512 with Font. This let_ form is the by-value property put, while the
        /// Font setter assigns the reference, so both reach the same COM property.
        /// </summary>
        [DispId(-512)]
        [TypeLibFuncAttribute(((short)(12)))]
        [SpecialName()]
        void let_Font([In, MarshalAs(UnmanagedType.Interface)]  [ComAliasName("stdole.IFontDisp")]  stdole.IFontDisp ppFont);

        [DispId(-512)] stdole.IFontDisp Font { get; set; }
        [DispId(-513)] uint ForeColor { get; set; }
        [DispId(-514)] bool Enabled { get; set; }
        /// <summary>
        /// HWND is read-only and declared as a 64-bit long.
        /// </summary>
        [DispId(-515)] long HWND { get; }
        [DispId(-516)] bool TabStop { get; set; }
        [DispId(-520)] short Appearance { get; set; }
        [DispId(-524)] bool Valid { get; set; }
        [DispId(1)] EPropViewType ViewType { get; set; }
        /// <summary>
        /// Parameters has only a getter, so callers change the collection through its own Add,
        /// Remove and Clear rather than replacing it.
        /// </summary>
        [DispId(2)] PEParameters Parameters { get; }
        
        /// <summary>
        /// The last three VARIANT arguments are optional and may be left out.
        /// </summary>
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        PEParameter CreateParameter(
            [In, MarshalAs(UnmanagedType.BStr)]  string Name, 
            [In, MarshalAs(UnmanagedType.BStr)]  string Caption, 
            [In, MarshalAs(UnmanagedType.BStr)]  string Value, 
            [In, ComAliasName("Interop.MilaZo.PEParamType")]  MilaZo.PEParamType ParamType, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object DefaultCategory, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object DefCatParamOrder, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object DefCatOrder);

        [DispId(4)] PEParameter SelectedParameter { get; set; }
        [DispId(5)] bool ShowCaptions { get; set; }

        /// <summary>
        /// Formula and result are both BSTR strings, and all evaluation happens inside the
        /// component.
        /// </summary>
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Calculate([In, MarshalAs(UnmanagedType.BStr)]  string Formula);

        [DispId(7)]
        void ExpandCategories([In]  bool bExpand);
        
        [DispId(8)]
        void MoveSelUpper();
        
        [DispId(9)]
        void MoveSelLower();

        [DispId(10)]
        void MoveSelTop();

        [DispId(11)]
        void MoveSelBottom();

        /// <summary>
        /// The argument travels as a VARIANT, so a managed string[] is marshaled as a SAFEARRAY of
        /// strings.
        /// </summary>
        [DispId(12)]
        void SetCategoriesOrder([In, MarshalAs(UnmanagedType.Struct)]  object ArrayOfString);

        [DispId(13)] string CurrentCategory { get; }
        [DispId(14)] bool ReadOnly { get; set; }
        
        /// <summary>
        /// Unlike CreateParameter, every argument here is required. Value, Categories and Variants
        /// travel as VARIANTs, while ReadOnly is a plain bool.
        /// </summary>
        [DispId(15)]
        [return: MarshalAs(UnmanagedType.Interface)]
        PEParameter AddParameter([In, MarshalAs(UnmanagedType.BStr)]  string Name, [In, MarshalAs(UnmanagedType.BStr)]  string Caption, [In, MarshalAs(UnmanagedType.Struct)]  object Value, [In, MarshalAs(UnmanagedType.BStr)]  string Comment, [In, ComAliasName("Interop.MilaZo.PEParamType")]  MilaZo.PEParamType ParamType, [In]  bool ReadOnly, [In, MarshalAs(UnmanagedType.Struct)]  object Categories, [In, MarshalAs(UnmanagedType.Struct)]  object Variants);
                
        /// <summary>
        /// Both names are BSTR strings, and the new item comes back wrapped as PEMeasurement.
        /// </summary>
        [DispId(16)]
        [return: MarshalAs(UnmanagedType.Interface)]
        PEMeasurement AddMeasurement([In, MarshalAs(UnmanagedType.BStr)]  string SysName, [In, MarshalAs(UnmanagedType.BStr)]  string Caption);
    }
    
    [ComImport()]
    [GuidAttribute("A6A227F1-AAD0-4C25-9E13-F141A55EBC10")]
    [TypeLibTypeAttribute(((short)(4288)))]
    public interface ISCXUtils
    {
        /// <summary>
        /// OLE_HANDLE values are declared as 32-bit ints, so tree and item handles must be passed
        /// as int. yOrig lacks the In attribute but is still passed by value.
        /// </summary>
        [DispId(1)]
        [return: ComAliasName("stdole.OLE_HANDLE")]
        int CreateTreeDragCursor(
            [In, ComAliasName("stdole.OLE_HANDLE")]  int hTree, 
            [In, ComAliasName("stdole.OLE_HANDLE")]  int hItem, 
            [In]  int xOrig, 
            int yOrig);

        /// <summary>
        /// Func is In and Out, so the component can write a new string back into the caller's
        /// variable. The bool result is returned alongside that string.
        /// </summary>
        [DispId(2)]
        bool ShowFunctionDlg(
            [In, Out, MarshalAs(UnmanagedType.BStr)]  ref string Func, 
            [In]  int idUser, 
            [In, ComAliasName("stdole.OLE_HANDLE")]  int hParent, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object ParamSource, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object Options);
        
        /// <summary>
        /// HWND and FileName are required, and the four trailing VARIANTs may be omitted.
        /// </summary>
        [DispId(3)]
        void Execute(
            [In, ComAliasName("stdole.OLE_HANDLE")]  int HWND, 
            [In, MarshalAs(UnmanagedType.BStr)]  string FileName, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object Operation, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object Parameters, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object Dir, 
            [In, Optional, MarshalAs(UnmanagedType.Struct)]  object ShowMode);

        /// <summary>
        /// The result comes back as an interface pointer wrapped as PEHierarchicalListContext.
        /// </summary>
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        PEHierarchicalListContext GetHierarchicalListContext();

        /// <summary>
        /// Both VARIANT arguments lack the Optional attribute, so callers must supply them. The
        /// result is wrapped as PEObjectHierarchyCsv.
        /// </summary>
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        PEObjectHierarchyCsv ShowImportFromCsvDlg(
            [In, ComAliasName("stdole.OLE_HANDLE")]  int hParent, 
            [In, MarshalAs(UnmanagedType.Struct)]  object arrayDbObjectCategories, 
            [In, MarshalAs(UnmanagedType.Struct)]  object connectionParams);
    }
}
