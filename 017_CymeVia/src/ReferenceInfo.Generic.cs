/*
 * Typed counterpart of ReferenceInfo: a list of T plus the names of its display and value
 * properties.
 */
namespace CymeVia {
public class ReferenceInfo<T>{
public ReferenceInfo(){}
public System.Collections.Generic.IEnumerable<T> List;
public string DisplayProperty;
public string ValueProperty;
};
}
