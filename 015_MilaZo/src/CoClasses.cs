/*
 * Declares the interop types of a COM component: empty marker interfaces, two interfaces whose
 * methods carry dispatch ids and marshal strings as BSTR and index values as VARIANT, coclass
 * interfaces that pair an interface GUID with a creatable class, and two event interfaces bound to
 * their event providers.
 */
namespace Interop.MilaZo
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// These two declare no members, so they serve only as types.
    /// </summary>
    public interface PEParameter
    {
    }

    public interface PEObjectHierarchyCsv
    {
    }

    /// <summary>
    /// Inheriting IEnumerable lets foreach walk the list; each method carries the dispatch id given
    /// in its DispId attribute.
    /// </summary>
    public interface IPEVariantsList : System.Collections.IEnumerable
    {
        [DispId(2)] void Add([In, MarshalAs(UnmanagedType.BStr)] string Item);
        /// <summary>
        /// UnmanagedType.Struct on an object parameter marshals it as a VARIANT, so Remove and
        /// GetComment take their index as a VARIANT rather than a fixed type.
        /// </summary>
        [DispId(3)] void Remove([In, MarshalAs(UnmanagedType.Struct)] object Index);
        [DispId(4)] void Clear();
        [DispId(5)] void AddWithComment([In, MarshalAs(UnmanagedType.BStr)] string bsVal, [In, MarshalAs(UnmanagedType.BStr)] string bsComment);
        [DispId(6)] [return: MarshalAs(UnmanagedType.BStr)] string GetComment([In, MarshalAs(UnmanagedType.Struct)] object idx);
    }

    public interface IPEMeasurement
    {
        /// <summary>
        /// The seven arguments pass in order: three names, a double coefficient and three more
        /// strings, every string as a BSTR.
        /// </summary>
        [DispId(1)] void AddMeasureUnit([In, MarshalAs(UnmanagedType.BStr)] string SysName, [In, MarshalAs(UnmanagedType.BStr)] string LongName, [In, MarshalAs(UnmanagedType.BStr)] string ShortName, [In] double Coefficient, [In, MarshalAs(UnmanagedType.BStr)] string Comment, [In, MarshalAs(UnmanagedType.BStr)] string ToBaseFunction, [In, MarshalAs(UnmanagedType.BStr)] string FromBaseFunction);
    }

    /// <summary>
    /// PEVariantsList and PEMeasurement add nothing to their base interfaces and only give them
    /// these names.
    /// </summary>
    public interface PEVariantsList : IPEVariantsList
    {
    }

    public interface PEMeasurement : IPEMeasurement
    {
    }

    /// <summary>
    /// ComImport, Guid and CoClass let code write new PEParameters() to create PEParametersClass
    /// and use it through this interface; the same pattern holds for each coclass interface below.
    /// </summary>
    [ComImport, Guid("880056B5-4417-49BB-8038-88ADDAF6F6F8"), CoClass(typeof(PEParametersClass))]
    public interface PEParameters : IPEParameters
    {
    }

    [ComImport, Guid("3CA514F0-67EF-4AC1-93FF-71A77FDDD512"), CoClass(typeof(PEParamValuesClass))]
    public interface PEParamValues : IPEParamValues
    {
    }

    [ComImport, Guid("2A2BC56A-980F-487A-89B9-928F35EB2AD6"), CoClass(typeof(PECategoriesClass))]
    public interface PECategories : IPECategories
    {
    }

    [ComImport, Guid("544DE31C-0166-4D3B-9975-0A719AD372C2"), CoClass(typeof(PEStringListClass))]
    public interface PEStringList : IPEStringList
    {
    }

    [ComImport, Guid("FAD3324F-C800-4C02-AEE5-D1D83A424B58"), CoClass(typeof(PEHierarchicalListContextClass))]
    public interface PEHierarchicalListContext : IPEHierarchicalListContext
    {
    }

    [ComImport, Guid("815D1AA3-F794-4D35-AB67-3741CF3B6154"), CoClass(typeof(PEObjectCsvClass))]
    public interface PEObjectCsv : IPEObjectCsv
    {
    }

    /// <summary>
    /// PECalculator and PropertyEditor also inherit an event interface, so handlers attach to the
    /// object itself with +=.
    /// </summary>
    [ComImport, Guid("49DE6EC8-EE80-4023-9214-6C38B249B9AC"), CoClass(typeof(PECalculatorClass))]
    public interface PECalculator : IPECalculator, _IPECalculatorEvents_Event
    {
    }

    [ComImport, Guid("536AF3FD-FA4B-4120-8C93-588DD548BBBC"), CoClass(typeof(PropertyEditorClass))]
    public interface PropertyEditor : IPropertyEditor, _IPropertyEditorEvents_Event
    {
    }

    [ComImport, Guid("A6A227F1-AAD0-4C25-9E13-F141A55EBC10"), CoClass(typeof(TORRENEXUtilsClass))]
    public interface TORRENEXUtils : ISCXUtils
    {
    }

    /// <summary>
    /// FHidden marks the type hidden in type libraries and ComVisible(false) keeps it out of what
    /// COM sees; handlers are added through the provider class named in the attribute.
    /// </summary>
    [ComEventInterface(typeof(_IPECalculatorEvents), typeof(_IPECalculatorEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden), ComVisible(false)]
    public interface _IPECalculatorEvents_Event
    {
        /// <summary>
        /// PropertyEditor's events below include one of the same name with its own handler type.
        /// </summary>
        event _IPECalculatorEvents_OnParametersNeededEventHandler OnParametersNeeded;
    }

    [ComEventInterface(typeof(_IPropertyEditorEvents), typeof(_IPropertyEditorEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden), ComVisible(false)]
    public interface _IPropertyEditorEvents_Event
    {
        event _IPropertyEditorEvents_OnParamModifiedEventHandler OnParamModified;
        event _IPropertyEditorEvents_OnSpecialEditEventHandler OnSpecialEdit;
        event _IPropertyEditorEvents_OnParameterSelchangedEventHandler OnParameterSelchanged;
        event _IPropertyEditorEvents_OnParameterIconClickEventHandler OnParameterIconClick;
        event _IPropertyEditorEvents_OnHyperlinkOpenEventHandler OnHyperlinkOpen;
        event _IPropertyEditorEvents_OnHyperlinkEditEventHandler OnHyperlinkEdit;
        event _IPropertyEditorEvents_OnGetParamVariantsEventHandler OnGetParamVariants;
        event _IPropertyEditorEvents_OnGetParamDetailsEventHandler OnGetParamDetails;
        event _IPropertyEditorEvents_OnParametersNeededEventHandler OnParametersNeeded;
        event _IPropertyEditorEvents_OnHierarchicalListDataCollectEventHandler OnHierarchicalListDataCollect;
    }
}
