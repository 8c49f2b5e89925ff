/*
 * Declares managed wrappers for the COM classes of a property-editor component, so .NET code can
 * create them and call their members. Each class is ComImport with a fixed CLSID, so new creates
 * the COM object through that CLSID (a COMException if it isn't registered), and every extern
 * member is forwarded by DispId, with strings sent as BSTRs and object arguments as VARIANTs. The
 * collection classes expose hidden enumerators that let foreach walk the COM lists. PEParamType
 * supplies the codes that CreateParameter and AddParameter take, and the calculator and editor
 * classes relay COM connection-point events to .NET delegates.
 */
#pragma warning disable 1591

namespace Interop.MilaZo
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections;
    using stdole;
    
    
    /// <summary>
    /// Integer codes for parameter kinds. The ParamType arguments below carry ComAliasName to this
    /// enum and reach the server as these plain integers, so renumbering or inserting members would
    /// change what the server receives. parCustom is 0, which is also the value of an uninitialized
    /// field of this type.
    /// </summary>
    public enum PEParamType
    {
        /// <summary>
        ///parCustom -> 0
        ///</summary>
        parCustom = 0,
        /// <summary>
        ///parString -> 1
        ///</summary>
        parString = 1,
        /// <summary>
        ///parInt -> 2
        ///</summary>
        parInt = 2,
        /// <summary>
        ///parDouble -> 3
        ///</summary>
        parDouble = 3,
        /// <summary>
        ///parMemo -> 4
        ///</summary>
        parMemo = 4,
        /// <summary>
        ///parListOpen -> 5
        ///</summary>
        parListOpen = 5,
        /// <summary>
        ///parListClosed -> 6
        ///</summary>
        parListClosed = 6,
        /// <summary>
        ///parAcColor -> 7
        ///</summary>
        parAcColor = 7,
        /// <summary>
        ///parAcLineWeight -> 8
        ///</summary>
        parAcLineWeight = 8,
        /// <summary>
        ///parAcLineType -> 9
        ///</summary>
        parAcLineType = 9,
        /// <summary>
        ///parAcLayerColor -> 10
        ///</summary>
        parAcLayerColor = 10,
        /// <summary>
        ///parAcLayerLineWeight -> 11
        ///</summary>
        parAcLayerLineWeight = 11,
        /// <summary>
        ///parAcLayerLineType -> 12
        ///</summary>
        parAcLayerLineType = 12,
        /// <summary>
        ///parAcTextStyle -> 13
        ///</summary>
        parAcTextStyle = 13,
        /// <summary>
        ///parCustomString -> 14
        ///</summary>
        parCustomString = 14,
        /// <summary>
        ///parCustomDouble -> 15
        ///</summary>
        parCustomDouble = 15,
        /// <summary>
        ///parCalculated -> 16
        ///</summary>
        parCalculated = 16,
        /// <summary>
        ///parHyperlink -> 17
        ///</summary>
        parHyperlink = 17,
        /// <summary>
        ///parListInt -> 18
        ///</summary>
        parListInt = 18,
        /// <summary>
        ///parListDbl -> 19
        ///</summary>
        parListDbl = 19,
        /// <summary>
        ///parListStr -> 20
        ///</summary>
        parListStr = 20,
        /// <summary>
        ///parDynList -> 21
        ///</summary>
        parDynList = 21,
        /// <summary>
        ///parMasterDetailInt -> 22
        ///</summary>
        parMasterDetailInt = 22,
        /// <summary>
        ///parMasterDetailDbl -> 23
        ///</summary>
        parMasterDetailDbl = 23,
        /// <summary>
        ///parMasterDetailStr -> 24
        ///</summary>
        parMasterDetailStr = 24,
    }
    
    /// <summary>
    ///PEVariantsListClass for Interop.MilaZo.PEVariantsList
    ///</summary>
    [TypeLibType((System.Int16)(2))]
    [Guid("2A0FEF25-600C-4FBC-8804-9622B9E7F70D")]
    [ClassInterface((System.Int16)(0))]
    [ComImport()]
    public class PEVariantsListClass : PEVariantsList, IPEVariantsList
    {
        /// <summary>
        /// Hidden member (TypeLibFunc 64 is FHidden) at DISPID_NEWENUM (-4). The custom marshaler
        /// wraps the server's IEnumVARIANT in an IEnumerator, which is what lets foreach run over a
        /// PEVariantsListClass. Each item arrives as the object unwrapped from its VARIANT, so
        /// callers cast it.
        /// </summary>
        [TypeLibFunc((System.Int16)(64))]
        [DispId((System.Int32)(-4))]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cust"+
            "omMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public extern virtual System.Collections.IEnumerator GetEnumerator();
        
        /// <summary>
        ///Add method for Interop.MilaZo.PEVariantsList
        ///</summary>
        [DispId(2)]
        public extern virtual void Add([In()] [MarshalAs(UnmanagedType.BStr)] string Item);
        
        /// <summary>
        ///Remove method for Interop.MilaZo.PEVariantsList
        ///</summary>
        [DispId(3)]
        public extern virtual void Remove([In()] [MarshalAs(UnmanagedType.Struct)] object Index);
        
        /// <summary>
        ///Clear method for Interop.MilaZo.PEVariantsList
        ///</summary>
        [DispId(4)]
        public extern virtual void Clear();
        
        /// <summary>
        ///AddWithComment method for Interop.MilaZo.PEVariantsList
        ///</summary>
        [DispId(5)]
        public extern virtual void AddWithComment([In()] [MarshalAs(UnmanagedType.BStr)] string bsVal, [In()] [MarshalAs(UnmanagedType.BStr)] string bsComment);
        
        /// <summary>
        ///GetComment method for Interop.MilaZo.PEVariantsList
        ///</summary>
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string GetComment([In()] [MarshalAs(UnmanagedType.Struct)] object idx);
    }
    
    /// <summary>
    ///PEParametersClass for Interop.MilaZo.PEParameters
    ///</summary>
    [TypeLibType((System.Int16)(2))]
    [Guid("C3B00A47-D849-4BCF-9E37-5DE0FA1B1156")]
    [ClassInterface((System.Int16)(0))]
    [ComImport()]
    public class PEParametersClass : PEParameters, IPEParameters
    {
        /// <summary>
        /// Same enumerator pattern as the variants list. Remove, Has and Set take their index or
        /// key as a VARIANT, so any value the server accepts can be passed. The optional trailing
        /// arguments of Add and Set may be left out, and a missing VARIANT is then sent in their
        /// place.
        /// </summary>
        [TypeLibFunc((System.Int16)(64))]
        [DispId((System.Int32)(-4))]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cust"+
            "omMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public extern virtual System.Collections.IEnumerator GetEnumerator();
        
        /// <summary>
        ///Add method for Interop.MilaZo.PEParameters
        ///</summary>
        [DispId(2)]
        public extern virtual void Add([In()] [MarshalAs(UnmanagedType.Interface)] PEParameter Item, [Optional()] [In()] [MarshalAs(UnmanagedType.Struct)] object AutoOrder);
        
        /// <summary>
        ///Remove method for Interop.MilaZo.PEParameters
        ///</summary>
        [DispId(3)]
        public extern virtual void Remove([In()] [MarshalAs(UnmanagedType.Struct)] object Index);
        
        /// <summary>
        ///Clear method for Interop.MilaZo.PEParameters
        ///</summary>
        [DispId(4)]
        public extern virtual void Clear();
        
        /// <summary>
        ///ClearValues method for Interop.MilaZo.PEParameters
        ///</summary>
        [DispId(5)]
        public extern virtual void ClearValues();
        
        /// <summary>
        ///Has method for Interop.MilaZo.PEParameters
        ///</summary>
        [DispId(7)]
        public extern virtual bool Has([In()] [MarshalAs(UnmanagedType.Struct)] object idx);
        
        /// <summary>
        ///Set method for Interop.MilaZo.PEParameters
        ///</summary>
        [DispId(8)]
        public extern virtual void Set([MarshalAs(UnmanagedType.Struct)] object Param, [MarshalAs(UnmanagedType.Struct)] object ParamValue, [Optional()] [In()] [MarshalAs(UnmanagedType.Struct)] object Comment);
    }
    
    /// <summary>
    ///PEParamValuesClass for Interop.MilaZo.PEParamValues
    ///</summary>
    [TypeLibType((System.Int16)(2))]
    [Guid("C301373E-25A5-48FD-9D5F-B03A1445B68F")]
    [ClassInterface((System.Int16)(0))]
    [ComImport()]
    public class PEParamValuesClass : PEParamValues, IPEParamValues
    {
        
        /// <summary>
        /// The only member this class redeclares. Enumeration works as in the other collections,
        /// through the custom marshaler bound to DispId -4, and is hidden from type-library
        /// browsers.
        /// </summary>
        [TypeLibFunc((System.Int16)(64))]
        [DispId((System.Int32)(-4))]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cust"+
            "omMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public extern virtual System.Collections.IEnumerator GetEnumerator();
    }
    
    /// <summary>
    ///PECategoriesClass for Interop.MilaZo.PECategories
    ///</summary>
    [TypeLibType((System.Int16)(2))]
    [Guid("0F9D4737-FA79-499F-B66B-C4C9E86EC89E")]
    [ClassInterface((System.Int16)(0))]
    [ComImport()]
    public class PECategoriesClass : PECategories, IPECategories
    {
        /// <summary>
        /// Enumerator as in the other collections. Add takes four optional VARIANTs after the name,
        /// and any that are left out reach the server as missing. GetParamOrder and
        /// GetCategoryOrder take and return plain ints, so unlike Remove no VARIANT conversion
        /// happens there.
        /// </summary>
        [TypeLibFunc((System.Int16)(64))]
        [DispId((System.Int32)(-4))]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cust"+
            "omMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public extern virtual System.Collections.IEnumerator GetEnumerator();
        
        /// <summary>
        ///Add method for Interop.MilaZo.PECategories
        ///</summary>
        [DispId(2)]
        public extern virtual void Add([In()] [MarshalAs(UnmanagedType.BStr)] string Item, [In()] [Optional()] [MarshalAs(UnmanagedType.Struct)] object vParamCatOrder, [In()] [Optional()] [MarshalAs(UnmanagedType.Struct)] object vCatDefOrder, [In()] [Optional()] [MarshalAs(UnmanagedType.Struct)] object vReadonly, [In()] [Optional()] [MarshalAs(UnmanagedType.Struct)] object vHidden);
        
        /// <summary>
        ///Remove method for Interop.MilaZo.PECategories
        ///</summary>
        [DispId(3)]
        public extern virtual void Remove([In()] [MarshalAs(UnmanagedType.Struct)] object Index);
        
        /// <summary>
        ///GetParamOrder method for Interop.MilaZo.PECategories
        ///</summary>
        [DispId(4)]
        public extern virtual int GetParamOrder([In()] int idx);
        
        /// <summary>
        ///GetCategoryOrder method for Interop.MilaZo.PECategories
        ///</summary>
        [DispId(5)]
        public extern virtual int GetCategoryOrder([In()] int nIdx);
        
        /// <summary>
        ///Clear method for Interop.MilaZo.PECategories
        ///</summary>
        [DispId(6)]
        public extern virtual void Clear();
    }
    
    /// <summary>
    ///PEStringListClass for Interop.MilaZo.PEStringList
    ///</summary>
    [TypeLibType((System.Int16)(2))]
    [Guid("D13B9726-2704-442A-B5B1-480B70AD23C3")]
    [ClassInterface((System.Int16)(0))]
    [ComImport()]
    public class PEStringListClass : PEStringList, IPEStringList
    {
        /// <summary>
        /// Enumerator as in the other collections. Add takes a BSTR and Remove takes a VARIANT
        /// index, like the variants list but without its comment members.
        /// </summary>
        [TypeLibFunc((System.Int16)(64))]
        [DispId((System.Int32)(-4))]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cust"+
            "omMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public extern virtual System.Collections.IEnumerator GetEnumerator();
        
        /// <summary>
        ///Add method for Interop.MilaZo.PEStringList
        ///</summary>
        [DispId(2)]
        public extern virtual void Add([In()] [MarshalAs(UnmanagedType.BStr)] string Item);
        
        /// <summary>
        ///Remove method for Interop.MilaZo.PEStringList
        ///</summary>
        [DispId(3)]
        public extern virtual void Remove([In()] [MarshalAs(UnmanagedType.Struct)] object Index);
        
        /// <summary>
        ///Clear method for Interop.MilaZo.PEStringList
        ///</summary>
        [DispId(4)]
        public extern virtual void Clear();
    }
    
    /// <summary>
    ///PEHierarchicalListContextClass for Interop.MilaZo.PEHierarchicalListContext
    ///</summary>
    [TypeLibType((System.Int16)(2))]
    [Guid("8EEA772A-34FC-4A29-9BFC-B5DBA87D740B")]
    [ClassInterface((System.Int16)(0))]
    [ComImport()]
    public class PEHierarchicalListContextClass : PEHierarchicalListContext, IPEHierarchicalListContext
    {
        /// <summary>
        /// The XML text is marshaled as a BSTR, and a null string reaches the server as a null
        /// BSTR.
        /// </summary>
        [DispId(6)]
        public extern virtual void SetSourceElement([In()] [MarshalAs(UnmanagedType.BStr)] string xml);
        
        /// <summary>
        /// Same signature as PropertyEditorClass.CreateParameter. Name, Caption and Value go as
        /// BSTRs, ParamType goes as its PEParamType code, and the three trailing VARIANTs are
        /// optional. The result is a runtime-callable wrapper around the server's interface
        /// pointer.
        /// </summary>
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public extern virtual PEParameter CreateParameter([In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.BStr)] string Caption, [In()] [MarshalAs(UnmanagedType.BStr)] string Value, [In()] [ComAliasName("Interop.MilaZo.PEParamType")] PEParamType ParamType, [In()] [Optional()] [MarshalAs(UnmanagedType.Struct)] object DefaultCategory, [In()] [Optional()] [MarshalAs(UnmanagedType.Struct)] object DefCatParamOrder, [In()] [Optional()] [MarshalAs(UnmanagedType.Struct)] object DefCatOrder);
        
        /// <summary>
        /// Item is marshaled as an interface pointer, so passing the result of CreateParameter
        /// hands the server back one of its own objects.
        /// </summary>
        [DispId(8)]
        public extern virtual void AddExternalParamDef([In()] [MarshalAs(UnmanagedType.Interface)] PEParameter Item);
    }
    
    /// <summary>
    ///PEObjectCsvClass for Interop.MilaZo.PEObjectCsv
    ///</summary>
    [TypeLibType((System.Int16)(2))]
    [Guid("763A6984-6F52-4A10-A46C-E3538C968117")]
    [ClassInterface((System.Int16)(0))]
    [ComImport()]
    public class PEObjectCsvClass : PEObjectCsv, IPEObjectCsv
    {
        /// <summary>
        /// SpecialName marks this as the accessor of an indexed property rather than an ordinary
        /// method. The index goes in as a VARIANT and the value comes back as a BSTR converted to
        /// string.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string get_ParamValue([MarshalAs(UnmanagedType.Struct)] object Index);
    }
    
    /// <summary>
    ///PEMeasurementClass for Interop.MilaZo.PEMeasurement
    ///</summary>
    [TypeLibType((System.Int16)(2))]
    [Guid("464E3EB4-6154-4AE9-A503-FB7701DFF42E")]
    [ClassInterface((System.Int16)(0))]
    [ComImport()]
    public class PEMeasurementClass : PEMeasurement, IPEMeasurement
    {
        /// <summary>
        /// All seven arguments are required and positional. Coefficient is a double, and every
        /// other argument, including the two function texts, is a BSTR.
        /// </summary>
        [DispId(1)]
        public extern virtual void AddMeasureUnit([In()] [MarshalAs(UnmanagedType.BStr)] string SysName, [In()] [MarshalAs(UnmanagedType.BStr)] string LongName, [In()] [MarshalAs(UnmanagedType.BStr)] string ShortName, [In()] double Coefficient, [In()] [MarshalAs(UnmanagedType.BStr)] string Comment, [In()] [MarshalAs(UnmanagedType.BStr)] string ToBaseFunction, [In()] [MarshalAs(UnmanagedType.BStr)] string FromBaseFunction);
    }
    
    /// <summary>
    ///PECalculatorClass for Interop.MilaZo.PECalculator
    ///</summary>
    [TypeLibType((System.Int16)(2))]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("3D41BFA2-06B5-478D-825C-4902CA39412C")]
    [ComSourceInterfaces("Interop.MilaZo._IPECalculatorEvents\0\0")]
    [ComImport()]
    public class PECalculatorClass : PECalculator, IPECalculator, _IPECalculatorEvents_Event
    {
        /// <summary>
        /// The result comes back as a VARIANT converted to object, so callers must check or cast
        /// its runtime type.
        /// </summary>
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public extern virtual object Count();
        
        /// <summary>
        /// Takes and returns nothing. A failure HRESULT from the server surfaces in .NET as an
        /// exception.
        /// </summary>
        [DispId(3)]
        public extern virtual void CheckFunction();
        
        /// <summary>
        /// Returned as a VARIANT, so the result arrives as whatever managed type the runtime maps
        /// that variant to, such as an array for a SAFEARRAY.
        /// </summary>
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public extern virtual object GetParamsList();
        
        /// <summary>
        /// arrParamsValues is packed into one VARIANT, and a managed array is sent inside it as a
        /// SAFEARRAY. The result is again an object to be cast.
        /// </summary>
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public extern virtual object CountWithParams([In()] [MarshalAs(UnmanagedType.Struct)] object arrParamsValues);

        /// <summary>
        /// Subscribing with += connects a sink to the _IPECalculatorEvents connection point named
        /// in ComSourceInterfaces, where the trailing \0\0 ends the name list. Unsubscribing with
        /// -= disconnects that sink.
        /// </summary>
        public virtual extern event _IPECalculatorEvents_OnParametersNeededEventHandler OnParametersNeeded;
    }
    
    /// <summary>
    ///PropertyEditorClass for Interop.MilaZo.PropertyEditor
    ///</summary>
    [TypeLibType((System.Int16)(34))]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("AD8B4F89-0314-4C3A-853E-E49B739F1027")]
    [ComSourceInterfaces("Interop.MilaZo._IPropertyEditorEvents\0\0")]
    [ComImport()]
    public class PropertyEditorClass : PropertyEditor, IPropertyEditor, _IPropertyEditorEvents_Event
    {
        /// <summary>
        /// The negative DispIds in this group are the standard ActiveX stock-property ids, from
        /// -510 for fill color to -524 for Valid, so containers that know those ids can reach them
        /// without the type library. TypeLibType 34 on this class adds FControl to FCanCreate.
        /// </summary>
        [DispId(-510)] public extern virtual uint FillColor { get; set; }
        [DispId(-511)] public extern virtual int FillStyle { get; set; }

        /// <summary>
        /// Shares DispId -512 with the Font property below. tlbimp names the by-value property put
        /// let_Font, while Font's setter is the by-reference put; COM tells the two apart by invoke
        /// kind, not by id. TypeLibFunc 12 combines FBindable and FRequestEdit.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        [DispId(-512)]
        [TypeLibFunc((System.Int16)(12))]
        public extern virtual void let_Font([In()] [MarshalAs(UnmanagedType.Interface)] [ComAliasName("stdole.IFontDisp")] stdole.IFontDisp ppFont);

        [DispId(-512)] public extern virtual stdole.IFontDisp Font { get; set; }
        [DispId(-513)] public extern virtual uint ForeColor { get; set; }
        [DispId(-514)] public extern virtual bool Enabled { get; set; }
        /// <summary>
        /// Window handle read through stock DispId -515. There is no setter.
        /// </summary>
        [DispId(-515)] public extern virtual long HWND { get; }
        [DispId(-516)] public extern virtual bool TabStop { get; set; }
        [DispId(-520)] public extern virtual short Appearance { get; set; }
        [DispId(-524)] public extern virtual bool Valid { get; set; }
        /// <summary>
        /// DispIds from 1 upward are the control's own members, unlike the stock ones above.
        /// </summary>
        [DispId(1)] public extern virtual EPropViewType ViewType { get; set; }
        /// <summary>
        /// Get-only. It returns the collection wrapper, whose Add, Remove and Set change the
        /// parameter set.
        /// </summary>
        [DispId(2)] public extern virtual PEParameters Parameters { get; }
        
        /// <summary>
        /// Value goes as a BSTR here, while AddParameter takes it as a VARIANT. The three trailing
        /// optional VARIANTs may be left out.
        /// </summary>
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public extern virtual PEParameter CreateParameter([In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.BStr)] string Caption, [In()] [MarshalAs(UnmanagedType.BStr)] string Value, [In()] [ComAliasName("Interop.MilaZo.PEParamType")] PEParamType ParamType, [In()] [Optional()] [MarshalAs(UnmanagedType.Struct)] object DefaultCategory, [In()] [Optional()] [MarshalAs(UnmanagedType.Struct)] object DefCatParamOrder, [In()] [Optional()] [MarshalAs(UnmanagedType.Struct)] object DefCatOrder);
        
        /// <summary>
        /// Has both accessors, so the selection can be read or assigned from .NET as an interface
        /// wrapper.
        /// </summary>
        [DispId(4)] public extern virtual PEParameter SelectedParameter { get; set; }
        [DispId(5)] public extern virtual bool ShowCaptions { get; set; }

        /// <summary>
        /// Formula and result both travel as BSTRs. The result is a string whatever it represents,
        /// so callers convert it themselves.
        /// </summary>
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string Calculate([In()] [MarshalAs(UnmanagedType.BStr)] string Formula);
        
        /// <summary>
        /// A .NET bool in a COM interface method is marshaled by default as a VARIANT_BOOL.
        /// </summary>
        [DispId(7)]
        public extern virtual void ExpandCategories([In()] bool bExpand);
        
        /// <summary>
        /// MoveSelUpper and the three calls after it, DispIds 8 to 11, take no arguments and return
        /// nothing. A failure therefore shows only as an exception.
        /// </summary>
        [DispId(8)]
        public extern virtual void MoveSelUpper();
        
        [DispId(9)]
        public extern virtual void MoveSelLower();
        
        [DispId(10)]
        public extern virtual void MoveSelTop();
        
        [DispId(11)]
        public extern virtual void MoveSelBottom();
        
        /// <summary>
        /// ArrayOfString is a single VARIANT, and a managed string array is sent inside it as a
        /// SAFEARRAY of BSTRs.
        /// </summary>
        [DispId(12)]
        public extern virtual void SetCategoriesOrder([In()] [MarshalAs(UnmanagedType.Struct)] object ArrayOfString);

        /// <summary>
        /// Read-only, unlike ReadOnly below, which has both accessors.
        /// </summary>
        [DispId(13)] public extern virtual string CurrentCategory { get; }
        [DispId(14)] public extern virtual bool ReadOnly { get; set; }
        
        /// <summary>
        /// Eight required arguments in fixed order. Value, Categories and Variants are VARIANTs and
        /// can carry any type the server accepts, ReadOnly is a bool, and ParamType is the
        /// PEParamType code.
        /// </summary>
        [DispId(15)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public extern virtual PEParameter AddParameter([In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.BStr)] string Caption, [In()] [MarshalAs(UnmanagedType.Struct)] object Value, [In()] [MarshalAs(UnmanagedType.BStr)] string Comment, [In()] [ComAliasName("Interop.MilaZo.PEParamType")] PEParamType ParamType, [In()] bool ReadOnly, [In()] [MarshalAs(UnmanagedType.Struct)] object Categories, [In()] [MarshalAs(UnmanagedType.Struct)] object Variants);
        
        /// <summary>
        /// Returns a PEMeasurement wrapper, on which AddMeasureUnit can then register units.
        /// </summary>
        [DispId(16)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public extern virtual PEMeasurement AddMeasurement([In()] [MarshalAs(UnmanagedType.BStr)] string SysName, [In()] [MarshalAs(UnmanagedType.BStr)] string Caption);

        /// <summary>
        /// Event members for _IPropertyEditorEvents. As on the calculator, += and -= connect and
        /// disconnect a sink on the connection point named in ComSourceInterfaces. Each delegate
        /// type fixes the handler signature.
        /// </summary>
        public virtual extern event _IPropertyEditorEvents_OnParamModifiedEventHandler OnParamModified;
        public virtual extern event _IPropertyEditorEvents_OnSpecialEditEventHandler OnSpecialEdit;
        public virtual extern event _IPropertyEditorEvents_OnParameterSelchangedEventHandler OnParameterSelchanged;
        public virtual extern event _IPropertyEditorEvents_OnParameterIconClickEventHandler OnParameterIconClick;
        public virtual extern event _IPropertyEditorEvents_OnHyperlinkOpenEventHandler OnHyperlinkOpen;
        public virtual extern event _IPropertyEditorEvents_OnHyperlinkEditEventHandler OnHyperlinkEdit;
        public virtual extern event _IPropertyEditorEvents_OnGetParamVariantsEventHandler OnGetParamVariants;
        public virtual extern event _IPropertyEditorEvents_OnGetParamDetailsEventHandler OnGetParamDetails;
        /// <summary>
        /// Has the same name as the calculator's event but uses its own delegate type,
        /// _IPropertyEditorEvents_OnParametersNeededEventHandler.
        /// </summary>
        public virtual extern event _IPropertyEditorEvents_OnParametersNeededEventHandler OnParametersNeeded;
        public virtual extern event _IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler OnHierarchicalListDataCollect;
    }
}
#pragma warning restore 1591
