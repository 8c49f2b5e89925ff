/*
 * Untyped item list with the names of the properties to display and to use as the value.
 */
namespace CymeVia {
public class ReferenceInfo{
public ReferenceInfo(){}
public System.Collections.Generic.IEnumerable<object> List;
public string DisplayProperty;
public string ValueProperty;
};
}
