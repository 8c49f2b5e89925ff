/*
 * Loads whole object trees (every root reached from an input set of object ids, with all
 * descendants), their parameter definitions, parameter values and object categories from the
 * database into memory. Callers then read and edit parameter values through qualified names such
 * as @P(0)Length, which move through the tree before looking up a parameter. They can also
 * recalculate formula parameters in dependency order. FromObjectTreeQuery fixes the call order:
 * construct, run preload, fill the temp tables with DataLoadQuery, then call LoadObjectData, then
 * the caller's function, and finally drop the temp tables. Edits are tracked in added, updated and
 * deleted key sets, which WriteObjectParameters sends to a stored procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using LightweightDataAccess;
using FLib;
using NAlgorithms;
using NExtensions;
using NLog;
using RoundhouseSchema = CADLibKernel;

using Str=FLib.Str;

namespace CADLibKernel
{
    /// <summary>
    /// Holds the in-memory tree (objectsById), the parameter definitions by name (paramDefs), the
    /// values by object and definition (paramValues) and the categories. All four are filled by
    /// LoadObjectData, which must run before any parameter method is used.
    /// </summary>
    public class ObjectTreeQuery {
        private static readonly Logger LOG=LogManager.GetCurrentClassLogger();

        /// <summary> A parameter type, as for idParamType. </summary>
        public static readonly idParamType TYPE_STRING=new idParamType(1);
        /// <summary> A parameter type, as for idParamType. </summary>
        public static readonly idParamType TYPE_INT=new idParamType(2);
        /// <summary> A parameter type, as for idParamType. </summary>
        public static readonly idParamType TYPE_REAL=new idParamType(3);
        /// <summary>
        /// Slots of ParamValue.Value; each equals the matching TYPE_ constant's value minus one.
        /// </summary>
        const int INDEX_STRING=0;
        const int INDEX_INT=1;
        const int INDEX_REAL=2;
        public const char PCODE='@';
        public const char PCODE_CURRENT='C';
        public const char PCODE_PARENT='P';
        /// <summary>
        /// Fixed culture for parsing real values, so a dot is always the decimal separator whatever
        /// the current culture is.
        /// </summary>
        public static readonly System.Globalization.CultureInfo enUS=CultureInfo.CreateSpecificCulture("en-US");
        /// <summary>Current system object, used in paramter-names parsing as @C</summary>
        public readonly String PCURRENT=PCODE+PCODE_CURRENT.ToString();

        /// <summary>
        /// Definition of a parameter: its id and its declared value type. Entries loaded from
        /// ftSysParamDef get TYPE_STRING as their type.
        /// </summary>
        public struct ParamDef {
            public RoundhouseSchema.idParamDef idParamDef;
            public RoundhouseSchema.idParamType idType;
        }

        /// <summary>
        /// Category row held in memory. Its name formula is applied to an object's SYS_OBJECT_NAME
        /// when the category calculates names.
        /// </summary>
        public class ObjectCategory
        {
            public RoundhouseSchema.idObjectCategory idObjectCategory;
            public bool IsObjectNameCalculated;
            public Str ObjectNameFormula;
            public Str Name;
            public Str Caption;
            public ObjectCategory(dynamic row, bool calcNameOnDemand)
            {
                idObjectCategory = new RoundhouseSchema.idObjectCategory(row.idObjectCategory);
                // IsNameCalculated 1 always calculates the name. Value 2 calculates it only when
                // the query was opened with calcNameOnDemand. Any other value means the name is
                // not calculated.
                IsObjectNameCalculated = row.IsNameCalculated==1 || (calcNameOnDemand && row.IsNameCalculated==2);
                ObjectNameFormula = row.NameFormula;
                Name = row.Name;
                Caption = row.Caption;
            }
        }

        private class ObjectTree
        {
            public readonly idObject idObject;
            public string name;
            public nElementOrder nElementOrder;
            /// <summary>
            /// Null for a root. Nodes made by AddNewObject or by the sibling lookups on roots also
            /// have no parent.
            /// </summary>
            public readonly ObjectTree Parent;
            public readonly SortedList<nElementOrder, ObjectTree> 
                Subobjects=new SortedList<nElementOrder,ObjectTree>();
            private readonly ObjectTreeQuery owner;
            public ObjectTree(
                idObject idObject, string name, nElementOrder nElementOrder,
                ObjectTree parent,
                ObjectTreeQuery owner)
            {
                this.idObject=idObject;
                this.name=name;
                this.nElementOrder=nElementOrder;
                this.Parent=parent;
                this.owner=owner;
            }
            /// <summary>
            /// Makes a detached node with no name or parent, using the id's value as its element
            /// order; the root-sibling lookups use it to wrap ids returned by the library.
            /// </summary>
            public ObjectTree(idObject idObject, ObjectTreeQuery owner)
                   : this(idObject, null, new nElementOrder(idObject.Value), null, owner)
            { }
            /// <summary>
            /// Prefers the string value of parameter definition -1 for this object, if one is
            /// loaded or set, over the name read from the tree table. Renaming through parameters
            /// is therefore seen at once by name-based navigation.
            /// </summary>
            public string Name { get {
                ParamValue val;
                if (owner.paramValues.TryGetValue(new ParamKey(idObject, new idParamDef(-1)), out val))
                    return (string)val.GetValue(TYPE_STRING, false);
                return name;
            } }
            override public string ToString() { return String.Format(
                "{0} #{1} ({2} subobject(s))",
                Name, idObject, Subobjects.Count); }
        }
        /// <summary>
        /// Dictionary and set key for one parameter of one object. Equality requires both ids to
        /// match; the hash XORs the two hashes.
        /// </summary>
        public class ParamKey
        {
            public readonly idObject idObject;
            public readonly idParamDef idParamDef;
            public ParamKey(idObject idObject, idParamDef idParamDef)
            {
                this.idObject=idObject;
                this.idParamDef=idParamDef;
            }

            public override int GetHashCode()
            {
                return idObject.GetHashCode()^idParamDef.GetHashCode();
            }
            public override bool Equals(object obj)
            {
                ParamKey pk=obj as ParamKey;
                return pk!=null && pk.idObject==idObject && pk.idParamDef==idParamDef;
            }
            public override string ToString()
            {
                return String.Format("(idObject={0}, idParamDef={1})", idObject, idParamDef);
            }
        }
        /// <summary>
        /// One parameter's value and comment. The value is stored in one of three typed slots,
        /// chosen by idType. ValueChanged and CommentChanged record edits and are written out by
        /// WriteObjectParameters.
        /// </summary>
        public class ParamValue {
            public RoundhouseSchema.idParamType idType;
            /// <summary>
            /// Slot index is idType.Value-1, so only types 1 to 3 (string, int, real) can be read
            /// or written here.
            /// </summary>
            readonly object[] Value=new object[3];
            public bool ValueChanged;
            public readonly string OriginalComment;
            public string Comment;
            public bool CommentChanged;
            public ParamValue(idParamType idType) { this.idType=idType;  }
            /// <summary>
            /// Fills all three slots from a tt_Param row. OriginalComment keeps the loaded comment
            /// while Comment may later be changed.
            /// </summary>
            public ParamValue(dynamic row)
            {
                idType=new idParamType(row.idType);
                Value[INDEX_STRING]=row.Value_STR;
                Value[INDEX_INT]=row.Value_INT;
                Value[INDEX_REAL]=row.Value_DBL;
                OriginalComment=Comment=row.Comment;
            }
            /// <summary>
            /// Reads the slot of the value's own type; for example idType 3 reads Value[2], the
            /// real slot.
            /// </summary>
            public object GetValue() { return Value[idType.Value-1]; }
            /// <summary>
            /// With bComment set, the comment is returned and the type argument is ignored;
            /// otherwise the slot of the given type is read, which may differ from the value's own
            /// type.
            /// </summary>
            public object GetValue(idParamType idType, bool bComment) {
                if(!bComment)
                    return Value[idType.Value-1];
                return Comment;
            }
            /// <summary>
            /// Returns a value only when the requested type equals the value's own type, so each
            /// output row has at most one of its three typed columns filled. Otherwise it returns
            /// null.
            /// </summary>
            public object GetValueOfTypeOrNull(idParamType idType) {
                if(idType==this.idType) {
                    if(idType==TYPE_STRING) {
                        object val=GetValue();
                        // Strings are cut to 448 characters to fit the Value_STR column, which is
                        // declared as 448 characters wide.
                        return val==null? null: (val.ToString().Length>448? val.ToString().Substring(0, 448): val.ToString());
                    } else if(idType==TYPE_INT) {
                        // Any conversion failure gives null. Convert.ToInt32 maps a null value to
                        // 0 rather than failing.
                        return ConvertOrNull(Convert.ToInt32, GetValue());
                    } else if(idType==TYPE_REAL) {
                        object val=GetValue();
                        if(val==null)
                            return null;
                        if(val is string) {
                            // Turns a comma into a dot before parsing with the en-US culture, so
                            // "3,5" parses as 3.5. A string such as "1,234.5" becomes "1.234.5",
                            // fails to parse and gives null.
                            val=val.ToString().Replace(',', '.');
                            if(string.IsNullOrWhiteSpace(val.ToString()))
                                return null;
                            double d;
                            return double.TryParse((string)val, NumberStyles.Float, enUS, out d)?  (object)d: null;
                        }
                        return ConvertOrNull(Convert.ToDouble, val);
                    }
                }
                return null;
            }
            /// <summary>
            /// Writes the slot for the given type and marks the value as changed; the value's own
            /// idType is not changed here.
            /// </summary>
            public void SetValue(RoundhouseSchema.idParamType idType, object value) {
                Value[idType.Value-1]=value;
                ValueChanged=true;
            }

            public void SetComment(string comment) {
                Comment=comment;
                CommentChanged=true;
            }
            private static char[] formulaPrefix=new char[] { '=', ' ', '\t', '\r', '\n' };
            /// <summary>
            /// A comment whose first non-blank character is '=' marks the value as a formula.
            /// </summary>
            public bool IsFormula { get { return Comment!=null && Comment.TrimStart().StartsWith("="); } }
            /// <summary>
            /// Strips leading '=' signs and whitespace in any order, so " = a+b" becomes "a+b". It
            /// throws when Comment is null, so callers check IsFormula first.
            /// </summary>
            public Str Formula { get { return (Str)Comment.TrimStart(formulaPrefix); } }
            /// <summary>
            /// Catches every exception, not only FormatException, and returns null in its place.
            /// </summary>
            private static Nullable<T> ConvertOrNull<T> (Func<object, T> convert, object value) where T:struct {
                try {
                    return convert(value);
                }catch(FormatException) {
                    return default(Nullable<T>);
                }catch(Exception) {
                    return default(Nullable<T>);
                }
            }
        }
        /// <summary>
        /// Pending change sets for write-back. A key stays in added while it has no database row
        /// yet, in deleted when it must be removed, and in updated when its row must be written.
        /// </summary>
        private readonly HashSet<ParamKey>
            addedParamValues=new HashSet<ParamKey>(),
            updatedParamValues=new HashSet<ParamKey>(),
            deletedParamValues=new HashSet<ParamKey>();
        public IEnumerable<KeyValuePair<ParamKey,ParamValue>> ParamValues {get { return paramValues; }}
        public bool HasValue(ParamKey pk) { return paramValues.ContainsKey(pk); }
        public ParamValue GetValue(ParamKey pk) { return paramValues[pk]; }
        public IEnumerable<KeyValuePair<ParamKey,ParamValue>> AddedParamValues { get {
            // Looks each key up in paramValues at enumeration time; the same holds for
            // UpdatedParamValues.
            return addedParamValues.Select(pk=>new KeyValuePair<ParamKey,ParamValue>(pk, paramValues[pk]));
        } }
        public IEnumerable<KeyValuePair<ParamKey,ParamValue>> UpdatedParamValues { get {
            return updatedParamValues.Select(pk=>new KeyValuePair<ParamKey, ParamValue>(pk, paramValues[pk]));
        } }
        public IEnumerable<ParamKey> DeletedParamValues {get { return deletedParamValues; }}
        /// <summary>
        /// Resolves the name through paramDefs, which compares names ignoring case, and throws if
        /// the name is unknown.
        /// </summary>
        public void DeleteObjectParameter(idObject idObject, string paramName)
        {
            ParamKey pk=new ParamKey(idObject, paramDefs[paramName].idParamDef);
            DeleteObjectParameter(idObject, pk);
        }
        /// <summary>
        /// Returns true when the key is recorded for deletion in the database. A key that was only
        /// added in this session is simply discarded, so it returns false and nothing is sent. In
        /// every case the key leaves the updated set and the in-memory values.
        /// </summary>
        public bool DeleteObjectParameter(idObject idObject, ParamKey pk)
        {
            bool ret=false;
            if(!addedParamValues.Remove(pk)) {
                deletedParamValues.Add(pk);
                ret=true;
            }
            updatedParamValues.Remove(pk);
            paramValues.Remove(pk);
            return ret;
        }

        public IList<ParamKey> DeleteObjectParameters(idObject idObject)
        {
            // The first ToArray takes a snapshot before DeleteObjectParameter removes entries from
            // paramValues, which would otherwise change the dictionary during enumeration. System
            // parameters are skipped, and only keys recorded as database deletions are returned.
            return paramValues.Where(p=>p.Key.idObject==idObject && !SystemParameters.IsSystemParameter((int)p.Key.idParamDef)).
                       ToArray().Select(p
                    => DeleteObjectParameter(idObject, p.Key) ? p.Key : (ParamKey)null).Where(k => k!=null).ToArray();
        }

        /// <summary>
        /// Unlike DeleteObjectParameters, keeps each non-system parameter and sets both its value
        /// and its comment to null. Every visited key is already in paramValues, so each call
        /// changes only the stored ParamValue, not the dictionary being enumerated.
        /// </summary>
        public IList<ParamKey> ClearObjectParameters(idObject idObject)
        {
            var res=new List<ParamKey>();
            foreach(var p in paramValues.Where(p => p.Key.idObject==idObject && !SystemParameters.IsSystemParameter((int)p.Key.idParamDef))) {
                res.Add(p.Key);
                var paramDef=paramDefs[GetParamDefName(p.Key.idParamDef)];
                setObjectParameterValue(idObject, paramDef, p.Key, null, false);
                setObjectParameterValue(idObject, paramDef, p.Key, null, true);
            }
            return res;
        }
        public void SetObjectParameterValue(idObject idObject, Either<Str, idParamDef> paramName, object value, bool isComment)
        {
            // Dispatches to the by-name or by-id overload depending on which side of the Either is
            // filled.
            if(paramName.IsFirst)
                SetObjectParameterValue(idObject, (string)paramName.FirstOrError, value, isComment);
            else
                SetObjectParameterValue(idObject, paramName.SecondOrError, value, isComment);
        }
        public void SetObjectParameterValue(idObject idObject, string paramName, object value, bool isComment)
        {
            var paramDef=paramDefs[paramName];
            SetObjectParameterValue(idObject, paramDef.idParamDef, value, isComment);
        }
        /// <summary>
        /// Looks the name up again from the id so the full ParamDef, including its declared type,
        /// can be passed on; an unknown id makes GetParamDefName throw.
        /// </summary>
        public void SetObjectParameterValue(idObject idObject, idParamDef idParamDef, object value, bool isComment)
        {
            var paramName=GetParamDefName(idParamDef);
            var paramDef = paramDefs[paramName];
            setObjectParameterValue(idObject, paramDef, new ParamKey(idObject, idParamDef), value, isComment);
        }
        /// <summary> Returns the value type a parameter type is stored as:
        /// TYPE_INT, TYPE_REAL or TYPE_STRING. </summary>
        private idParamType normalizeParamType(idParamType t) {
            // Types 2 and 18 are stored as int, 3 and 19 as double; every other type as string.
            if((int)t==2 || (int)t==18 || (int)t==3 || (int)t==19)
                return (int)t==18? TYPE_INT: (int)t==19? TYPE_REAL: t;
            return TYPE_STRING;
        }
        /// <summary>
        /// Creates the value on first use, then applies the edit. Three system parameters get
        /// special handling: the object name, the category (given as a caption) and the element
        /// order. Any other system parameter edit only creates the key. Ordinary parameters store
        /// the value in their existing type slot or set the comment.
        /// </summary>
        private void setObjectParameterValue(idObject idObject, ParamDef paramDef, ParamKey pk, object value, bool isComment)
        {
            ParamValue paramValue;
            if(!paramValues.TryGetValue(pk, out paramValue)) {
                // New values get the declared type normalized to 1, 2 or 3 and are marked changed.
                // A key that was deleted earlier leaves the deleted set, so the pair acts as an
                // update.
                paramValues.Add(pk, paramValue=new ParamValue(normalizeParamType(paramDef.idType)));
                paramValue.ValueChanged=true;
                addedParamValues.Add(pk);
                deletedParamValues.Remove(pk);
            }
            if(SystemParameters.IsSystemParameter(pk.idParamDef.Value)) {
                if(pk.idParamDef==paramDefs["SYS_OBJECT_NAME"].idParamDef) {
                    if(isComment)
                        paramValue.SetComment((string)value);
                    else
                        paramValue.SetValue(TYPE_STRING, (string)value);
                    updatedParamValues.Add(pk);
                    return;
                } else if(pk.idParamDef==paramDefs["SYS_OBJECT_CATEGORY"].idParamDef) {
                    if(!isComment) {
                        // Finds the category by caption using EqualsCCIC, and throws if none
                        // matches. For example, setting "Pump" picks the category whose caption is
                        // "Pump".
                        ObjectCategory newOc=objectCategoriesById.Values.First(c => c.Caption.ToString().EqualsCCIC((string)value));
                        if(newOc.IsObjectNameCalculated)
                            SetObjectParameterValue(idObject, "SYS_OBJECT_NAME", "="+(string)newOc.ObjectNameFormula, true);
                        // The category is stored as its integer id, whatever type the value had
                        // before.
                        paramValue.idType=TYPE_INT;
                        paramValue.SetValue(TYPE_INT, (int)newOc.idObjectCategory);
                        updatedParamValues.Add(pk);
                        return;
                    }
                } else if(pk.idParamDef==paramDefs["SYS_ELEMENT_ORDER"].idParamDef && !isComment) {
                    // Also moves the node's own nElementOrder. The parent's SortedList is not
                    // re-keyed here.
                    objectsById[idObject].nElementOrder=(nElementOrder)value;
                    paramValue.idType=TYPE_INT;
                    paramValue.SetValue(TYPE_INT, ((nElementOrder)value).Value);
                    updatedParamValues.Add(pk);
                    return;
                }
            } else {
                // Ordinary parameters keep their current type; the value is written into that
                // type's slot without conversion.
                if(isComment)
                    paramValue.SetComment((string)value);
                else
                    paramValue.SetValue(paramValue.idType, value);
                updatedParamValues.Add(pk);
            }
        }
        /// <summary>
        /// Changes only a value that already exists; it never creates a key, and it leaves the
        /// comment, and so any formula, in place. UpdateCalculatedParameterValues uses it to store
        /// results.
        /// </summary>
        public bool UpdateObjectParameterValueIfExists(ParamKey pk, object value)
        {
            ParamValue paramValue;
            if(paramValues.TryGetValue(pk, out paramValue)) {
                paramValue.SetValue(paramValue.idType, value);
                updatedParamValues.Add(pk);
                return true;
            }

            return false;
        }
        public string GetParamDefName(idParamDef idParamDef)
        {
            // Linear search over all definitions; throws InvalidOperationException when no
            // definition has the id.
            return paramDefs.First(d => d.Value.idParamDef==idParamDef).Key;
        }
        public idParamDef GetParamDefId(string paramName)
        {
            return paramDefs[paramName].idParamDef;
        }
        public bool ExistsParamDef(string paramName)
        {
            return paramDefs.ContainsKey(paramName);
        }
        public object GetObjectParameterValue(ParamKey pk)
        {
            ParamValue paramValue;
            // Exact lookup by key with no inheritance or navigation; returns null when the key is
            // absent.
            return paramValues.TryGetValue(pk, out paramValue)? paramValue.GetValue(paramValue.idType, false): null;
        }
        public idParamType GetParamValueType(ParamKey pk)
        {
            return paramValues[pk].idType;
        }
        /// <summary>
        /// Resolves a possibly qualified name with inheritance from ancestors. Returns the value,
        /// or the comment when the name contains @?, and null when nothing is found.
        /// </summary>
        public object GetObjectParameterValue(idObject idObject, string strParamName)
        {
            return ResolveParam(idObject, strParamName, eParamData.Value, eMissingParamValueTranslation.Null,
                                  (objPath, paramName, pk, val, comment) => new[] { val!=null? val.GetValue(val.idType, comment): null }).
                           FirstOrDefault();
        }
        private enum eParamData {Name, Value}
        private enum eMissingParamValueTranslation {Null, QualifiedParamName}
        /// <summary>
        /// Navigates to the target object when the name starts with '@', then looks for the bare
        /// parameter there and, while inheritance is on, in each ancestor in turn. translate
        /// receives the path walked so far (starting object first), the bare name, the key, the
        /// value (null for a deleted key) and the comment flag. A live value ends the walk. Deleted
        /// keys add results but the walk goes on upward.
        /// </summary>
        private IList<object> ResolveParam(
            idObject idObject, string qualifiedParamName, eParamData returnData,
            eMissingParamValueTranslation mpvt,
            Func<IList<ObjectTree>, string, ParamKey, ParamValue, bool, IList<object>> translate)
        {
            ObjectTree currentObj=objectsById[idObject];

            bool bInherit=true, bComment=false, bIsName=false;
            string strParamName=qualifiedParamName;
            // Navigation failing on a missing object, for example @P(5) above the root, makes the
            // whole reference yield no results.
            if(strParamName[0]==PCODE) {
                currentObj=ChangeObjectContext(objectsById[idObject], ref strParamName, out bInherit, out bComment, out bIsName);
                if(currentObj==null)
                    return FLib.Empty<object>.IList;
            }

            if(bIsName) {
                switch(returnData) {
                // The prefix plus the remaining name rebuilds the original qualified name, for
                // example "@P@NAME".
                case eParamData.Name: return new[] { qualifiedParamName.Substring(0, qualifiedParamName.Length-strParamName.Length)+strParamName };
                case eParamData.Value: return new[] { currentObj.Name };
                default: throw new ArgumentException("result");
                }
            }

            var result=new List<object>();
            var obj=currentObj;
            var objPath=new List<ObjectTree>();
            objPath.Add(obj);

            // Runs once when @C turned inheritance off, otherwise until the walk passes the root.
            // In that case a null is appended to objPath as its last element.
            do {
                if(ExistsParamDef(strParamName)) {
                    var key=new ParamKey(obj.idObject, paramDefs[strParamName].idParamDef);
                    ParamValue val;
                    if(paramValues.TryGetValue(key, out val)) {
                        result.AddRange(translate(objPath, strParamName, key, val, bComment));
                        return result;
                    } else if(deletedParamValues.Contains(key)) {
                        result.AddRange(translate(objPath, strParamName, key, val, bComment));
                    }
                } else {
                    // An unknown parameter name under @C ends at once, with null or the original
                    // qualified name depending on mpvt.
                    if(!bInherit) {
                        return new[] {mpvt==eMissingParamValueTranslation.Null ? null: (object)qualifiedParamName};
                    }
                }

                obj=obj.Parent;
                objPath.Add(obj);
            } while(bInherit && obj!=null);

            // Nothing found at any level gives a single entry of null or the original qualified
            // name, never an empty list.
            return result.Any()? result: new[] { mpvt==eMissingParamValueTranslation.Null ? null: (object)qualifiedParamName };
        }
        // helpers
        private bool isParamNameQualified(string name) { return name.StartsWith(PCODE.ToString()); }
        private string qualifyParamName(string name) { return isParamNameQualified(name)? name: PCODE.ToString()+PCODE_CURRENT+name; }

        /// <summary>
        /// Treats the name parameter (-1) as a formula only when the object's category calculates
        /// names. The category is read first as an integer id, then as a category name. A name
        /// formula on an object with no category value is not treated as a formula.
        /// </summary>
        public bool IsFormula(ParamKey pk)
        {
            if(paramValues[pk].IsFormula) {
                if(pk.idParamDef==new idParamDef(-1)) { // SYS_OBJECT_NAME
                    var ocKey=new ParamKey(pk.idObject, new idParamDef(-2)); // SYS_OBJECT_CATEGORY
                    ParamValue oc;
                    if(paramValues.TryGetValue(ocKey, out oc)) {
                        int? ocInt=(int?)oc.GetValue(TYPE_INT, false);
                        if(ocInt!=null)
                            return objectCategoriesById[new idObjectCategory(ocInt.Value)].IsObjectNameCalculated;

                        var ocStr=(string)oc.GetValue(TYPE_STRING, false);
                        // Looks the string up in the name index and takes the first category of
                        // that name; several categories may share a name.
                        return objectCategoriesByName[ocStr].First().IsObjectNameCalculated;
                    }
                    return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds the dependency graph of all formula parameters and removes cycles. It then
        /// recomputes every formula reached from changedParams through their dependents.
        /// getFormulaElements splits a formula into parameter references. evaluateFormula gets the
        /// formula text, the object id and the current value. Returns the keys whose values were
        /// rewritten.
        /// </summary>
        public HashSet<ParamKey> UpdateCalculatedParameterValues(IEnumerable<ParamKey> changedParams, Func<string, IEnumerable<string>> getFormulaElements,
                                                                              Func<string, idObject, object, object> evaluateFormula)
        {
            var updatedParams=new HashSet<ParamKey>();
            // Maps each object and parameter to the set of qualified references its formula uses.
            // A parameter without a formula gets an empty set, so it still becomes a node in the
            // graph.
            var paramDependenciesByObject=new Dictionary<idObject, Dictionary<idParamDef, HashSet<string>>>();
            Dictionary<ParamKey, IList<ParamKey>> paramDependencyGraph;
            Dictionary<ParamKey, IList<ParamKey>> reverseParamDependencyGraph;
            IList<ParamKey> eliminatedParams;

            // для каждой формулы строим множество всех участвующих в ней параметров (возможно из других системных объектов)
            foreach(var updPar in paramValues) {
                Dictionary<idParamDef, HashSet<string>> d;
                if(!paramDependenciesByObject.TryGetValue(updPar.Key.idObject, out d))
                    paramDependenciesByObject.Add(updPar.Key.idObject, d=new Dictionary<idParamDef, HashSet<string>>());

                var dependentParameters=new HashSet<string>();

                if(updPar.Value.IsFormula && IsFormula(updPar.Key)) {
                    var fElements=getFormulaElements((string)updPar.Value.Formula).ToArray();
                    var allElements=new List<string>();
                    foreach(var felem in fElements)
                        ResolveParam(updPar.Key.idObject, felem, eParamData.Name, eMissingParamValueTranslation.QualifiedParamName,
                                          (objPath, bareParamName, pk, val, isComment) => {
                                              var paths=new List<string>();
                                              var bareIdParamDef=paramDefs[bareParamName].idParamDef;
                                              var prefix=felem.Substring(0, felem.Length-bareParamName.Length);
                                              // A bare or @C reference to the formula's own
                                              // parameter adds no dependency at all, which keeps a
                                              // parameter from depending on itself.
                                              if(!(prefix.Length==0 || prefix.Equals(PCURRENT, StringComparison.CurrentCultureIgnoreCase)) ||
                                                     !(updPar.Key.idParamDef==GetParamDefId(bareParamName)))
                                                  for(int i=0; i<objPath.Count; i++) {
                                                      var o=objPath[i];
                                                      if(i==objPath.Count-1 || deletedParamValues.Contains(new ParamKey(o.idObject, bareIdParamDef))) {
                                                          // The first path element is the starting object: a
                                                          // reference found there is made explicit with @C so
                                                          // it does not inherit later, and a hop to another
                                                          // object keeps the original element. An inherited hit
                                                          // i levels up is reached from there by @P(i-1).
                                                          if(i>0)
                                                              paths.Add(prefix+PCODE+"P("+(i-1)+")"+bareParamName);
                                                          else if(o.idObject==updPar.Key.idObject)
                                                              paths.Add(qualifyParamName(bareParamName));
                                                          else
                                                              paths.Add(felem);
                                                      }
                                                  }
                                              return paths.ToArray();
                                          }).
                                Cast<string>().Distinct().ToArray().Iter(allElements.Add);
                    allElements.IterF(dependentParameters.Add);
                }
                // References are kept ignoring case, so "@P(0)Length" and "@p(0)length" count
                // once. Add throws if one object repeats a definition id, which the ParamKey
                // dictionary rules out.
                d.Add(updPar.Key.idParamDef, new HashSet<string>(dependentParameters, StringComparer.CurrentCultureIgnoreCase));
            }

            // Only references that start with '@' become edges. Bare missing names returned by
            // ResolveParam are dropped there.
            paramDependencyGraph=makeParamDependencyGraph(paramDependenciesByObject);
            // DirectedGraph.RemoveCycles returns the keys it cut from cycles. They are logged, a
            // warning with the count and one debug line per key, and evaluation goes on.
            eliminatedParams=DirectedGraph.RemoveCycles(paramDependencyGraph);
            if(eliminatedParams.Count!=0) { // eliminated contradictory cycles, if any
                LOG.Warn("Обнаружено циклических формул: "+eliminatedParams.Count);
                foreach(var pk in eliminatedParams)
                    LOG.Debug("    цикл формулы прерван устранением параметра: "+pk);
            }

            // Adds an edge from an object's name to its category for categories with calculated
            // names, so a category change recomputes the name. These edges are added after cycle
            // removal.
            foreach(var updPar in paramValues) {
                if(updPar.Key.idParamDef==new idParamDef(-1)) {
                    // Reads the category slot as an integer; the indexer needs a category value
                    // for every object whose name parameter is loaded.
                    int? ocInt=(int?)paramValues[new ParamKey(updPar.Key.idObject, new idParamDef(-2))].GetValue(TYPE_INT, false);
                    if(ocInt!=null && objectCategoriesById[new idObjectCategory(ocInt.Value)].IsObjectNameCalculated) {
                        IList<ParamKey> d;
                        if(!paramDependencyGraph.TryGetValue(updPar.Key, out d))
                            paramDependencyGraph.Add(updPar.Key, d=new List<ParamKey>());
                        d.Add(new ParamKey(updPar.Key.idObject, new idParamDef(-2)));
                    }
                }
            }
            // The reversed graph is walked from each changed key to the parameters that depend on
            // it.
            reverseParamDependencyGraph=DirectedGraph.Reverse(paramDependencyGraph);

            var dependantParams=new List<IList<ParamKey>>();
            // Each depended list-param = one of the currently changed ones + all that depend on it.
            // The changed ones themself are also in list.
            foreach(var param in changedParams)
                try {
                    // ToArray forces the whole path enumeration inside the try. An
                    // OutOfMemoryException is rethrown as InvalidOperationException whose message
                    // names the changed parameter.
                    foreach(var r in DirectedGraph.Paths(param, pk => reverseParamDependencyGraph.ContainsKey(pk)? reverseParamDependencyGraph[pk]: FLib.Empty<ParamKey>.IList).ToArray())
                        dependantParams.Add(r);
                } catch(OutOfMemoryException e) { throw new InvalidOperationException(e.Message+"("+param+")", e); }

            // Lists are ordered by ascending length before evaluation.
            dependantParams.Sort((p, q)=>p.Count-q.Count);

            // the recalculated are re-evaluated using a formula evaluator
            foreach(var r in dependantParams) {
                // Only the first key of each list is recomputed, and only if it still exists and
                // is a formula by both the comment test and IsFormula.
                var parKey=r[0];
                if(HasValue(parKey)) {
                    var par=GetValue(parKey);
                    if(par.IsFormula && IsFormula(parKey)) {
                        // The stored formula text has its leading '=' removed; the current value
                        // is passed along with the object id.
                        var v=evaluateFormula((string)par.Formula, parKey.idObject, par.GetValue());
                        if(UpdateObjectParameterValueIfExists(parKey, v))
                            updatedParams.Add(parKey);
                    }
                }
            }
            return updatedParams;
        }

        /// <summary>Helper structure for navigating by business object links. </summary>
        private struct ObjectIndex
        {
            /// <summary>
            /// The default value, from the parameterless constructor, is FirstOrLast, meaning no
            /// explicit index was given.
            /// </summary>
            public readonly eObjectIndexBy IndexBy;
            public readonly Str Name;
            public readonly int OffsetZeroBased;

            public ObjectIndex(Str name)
                : this()
            {
                IndexBy=eObjectIndexBy.Name;
                Name=name;
            }
            /// <summary>
            /// Name is set to Str.Empty so an offset index never carries a null name.
            /// </summary>
            public ObjectIndex(int offsetZeroBased)
                : this()
            {
                IndexBy=eObjectIndexBy.OffsetZeroBased;
                Name=Str.Empty;
                OffsetZeroBased=offsetZeroBased;
            }

            override public string ToString()
            {
                switch(IndexBy) {
                case eObjectIndexBy.FirstOrLast: return "FirstOrLast";
                case eObjectIndexBy.Name: return "Name="+Name;
                case eObjectIndexBy.OffsetZeroBased: return "Offset="+OffsetZeroBased;
                default: return IndexBy.ToString();
                }
            }
        }

        /// <summary>Helper enum for parsing function argument. </summary>
        private enum eObjectIndexBy
        {
            /// <summary>
            /// Value 0, so a default ObjectIndex means no index, and each navigation method treats
            /// it as its nearest target.
            /// </summary>
            FirstOrLast=0,
            Name=1,
            OffsetZeroBased=2
        }

        /// <summary> Parses current parameter name (into current system object C), calculating 
        /// effective object and trimming context parsed.
        /// </summary>
        /// <param name="idObject"> Starting object for parsing context for </param>
        /// <param name="strParamName"> Parameter name to be parsed for context spec</param>
        /// <param name="bInherit">bInherit – enables or disables bInherit mode</param>
        /// <param name="bComment"> bComment to comment or attribute mode</param>
        /// <param name="bIsName">bIsName to parameter name or variable bName</param>
        private ObjectTree ChangeObjectContext(ObjectTree idObject, ref string strParamName,
                                                          out bool bInherit, out bool bComment, out bool bIsName)
        {
            // Applies @ constructions from left to right until a character is not one of them or
            // an object becomes null. For example "@R@F(1)Mass" goes to the root, then to its
            // second child, and leaves "Mass". bInherit and bComment start as true and false and
            // are only changed by @C and @?.
            var knownObject=idObject;
            bInherit=true;
            bComment=false;

            int pos=0;
            while(pos<strParamName.Length)
                if(!ChangeContext(strParamName, ref pos, ref knownObject, ref bInherit, ref bComment) || knownObject==null)
                    break;
            // pos is left at the first character ChangeContext did not use, so everything from
            // there on is the bare parameter name.
            strParamName=strParamName.Substring(pos);
            // Compared in upper case, so "@name" and "@NAME" both ask for the object's name
            // instead of a parameter.
            bIsName=strParamName.ToUpper()=="@NAME";
            return knownObject;
        }

        /// <summary> Parses prefix @-construction in the parameter name parameter for this particular object. </summary>
        /// <param name="strParam">Parameter context context of which is parsed</param>
        /// <param name="nPos"> Position of the construction in the parameter caller </param>
        /// <param name="idObject">Data of the object to work with the context for.</param>
        /// <param name="bInherit">bInherit – bInherit parameters for this context?</param>
        /// <param name="bComment">bComment  when working with comment or value?</param>
        private bool ChangeContext(string strParam, ref int nPos, ref ObjectTree idObject, ref bool bInherit, ref bool bComment)
        {
            // Reads one construction at nPos and advances past it. It returns false and leaves
            // nPos on the '@' for an unknown letter, so "@NAME" survives as the bare name. It also
            // returns false on a malformed index.
            if(strParam[nPos]!='@')
                return false;

            nPos++;
            ObjectIndex idx;
            switch(strParam[nPos]) {
            case 'R':
                idObject=GetRootObject(idObject);
                nPos++;
                return true;
            case 'C':
                // @C keeps the current object but limits lookup to it, with no inheritance from
                // ancestors.
                bInherit=false;
                nPos++;
                return true;
            case '?':
                bComment=true;
                nPos++;
                return true;
            case 'P':
                nPos++;
                if(!GetContextIndex(strParam, ref nPos, out idx))
                    return false;
                // Only @P guards against a null object; the other moves run only while the object
                // is not null, because ChangeObjectContext stops once it becomes null.
                if(idObject!=null)
                    idObject=GetParentObject(idObject, idx);
                return true;
            case 'F':
                nPos++;
                if(!GetContextIndex(strParam, ref nPos, out idx))
                    return false;
                idObject=GetFirstChild(idObject, idx);
                return true;
            case 'L':
                nPos++;
                if(!GetContextIndex(strParam, ref nPos, out idx))
                    return false;
                idObject=GetLastChild(idObject, idx);
                return true;
            case 'B':
                nPos++;
                if(!GetContextIndex(strParam, ref nPos, out idx))
                    return false;
                idObject=GetPrevSibling(idObject, idx);
                return true;
            case 'A':
                nPos++;
                if(!GetContextIndex(strParam, ref nPos, out idx))
                    return false;
                idObject=GetNextSibling(idObject, idx);
                return true;
            default:
                // Steps back onto the '@' so the caller's Substring keeps the unknown construction
                // as part of the name.
                nPos--;
                return false;
            }
        }

        /// <summary> Gets an object index. </summary>
        /// <param name="strParam">Parameter name to parse object structure indexing from </param>
        private bool GetContextIndex(string strParam, ref int nPos, out ObjectIndex idx)
        {
            // Reads an optional index after a navigation letter: "(n)" gives an offset, "\"text\""
            // gives a name, and anything else consumes nothing and leaves the FirstOrLast default.
            // Returns false on a missing closing mark or a non-integer offset.
            idx=new ObjectIndex();
            if(strParam[nPos]=='(') { // (-ind-)
                ++nPos;
                var nEndPos=nPos;
                // nPos is moved to the closing ')' and then past it, so parsing resumes right
                // after the index. For "(2)Mass" it resumes at 'M' with offset 2.
                nPos=strParam.IndexOf(')', nEndPos);
                if(nPos<0)
                    return false;
                var strInd=strParam.Substring(nEndPos, nPos-nEndPos);
                nPos++;
                try {
                    idx=new ObjectIndex(System.Convert.ToInt32(strInd));
                } catch(System.Exception)
                { return false; }
                return true;
            } else if(strParam[nPos]=='"') { // "name"
                ++nPos;
                var nEndPos=nPos;
                nPos=strParam.IndexOf('"', nEndPos);
                if(nPos<0)
                    return false;
                idx=new ObjectIndex((Str)strParam.Substring(nEndPos, nPos-nEndPos));
                nPos++;
                return true;
            }
            return true;
        }

        /// <summary> Gets the root object for this particluar object </summary>
        /// <param name="obj">The object to work the root for</param>
        /// <returns>Root for this object</returns>
        private ObjectTree GetRootObject(ObjectTree obj)
        {
            // Follows Parent links to the top of the loaded tree; a detached node is its own root.
            while(obj.Parent!=null)
                obj=obj.Parent;
            return obj;
        }
        /// <summary> Gets the parent object for particular object </summary>
        /// <param name="obj">Object to determine the parent object for </param>
        /// <returns>The parent object or null</returns>
        private ObjectTree GetParentObject(ObjectTree obj)
        {
            return obj.Parent;
        }
        /// <summary> Gets the parent object for this object </summary>
        /// <param name="obj">Object to determine the parent object for </param>
        /// <param name="index">Index structure</param>
        /// <returns>The parent object or null</returns>
        private ObjectTree GetParentObject(ObjectTree obj, ObjectIndex index)
        {
            // No index means the direct parent. Offset n climbs n+1 levels, so @P(0) is the parent
            // and @P(1) the grandparent. A name picks the nearest ancestor with that name,
            // ignoring case. Climbing past the root gives null.
            switch(index.IndexBy) {
            case eObjectIndexBy.FirstOrLast:
                return GetParentObject(obj);
            case eObjectIndexBy.OffsetZeroBased:
                var parObj=obj.Parent;
                for(int i=0;; ++i) {
                    if(i==index.OffsetZeroBased || parObj==null)
                        return parObj;
                    parObj=parObj.Parent;
                }
            // ReSharper disable once RedundantCaseLabel
            case eObjectIndexBy.Name:
                ObjectTree res=null;
                parObj=obj.Parent;
                while(parObj!=null) {
                    if(parObj.Name.Equals((string)index.Name, StringComparison.CurrentCultureIgnoreCase)) {
                        res=parObj;
                        break;
                    }
                    parObj=parObj.Parent;
                }
                return res!=null? res: null;
            }

            throw new ArgumentException("GetParentObject(ObjectIndex)");
        }
        /// <summary> Gets the first child of this object </summary>
        /// <param name="obj">Object to determine the first child of</param>
        /// <param name="index">index structure</param>
        /// <returns>The first child or null</returns>
        private ObjectTree GetFirstChild(ObjectTree obj, ObjectIndex index)
        {
            // Children in element-order sequence. No index gives the first child; offset n gives
            // the (n+1)-th. A name gives the first matching child, ignoring case. Out-of-range
            // positions give null.
            var objs=(IList<ObjectTree>)obj.Subobjects.Values;

            switch(index.IndexBy) {
            case eObjectIndexBy.FirstOrLast:
                return getByIndexOrNull(objs, 0);
            case eObjectIndexBy.OffsetZeroBased:
                return getByIndexOrNull(objs, index.OffsetZeroBased);
            // ReSharper disable once RedundantCaseLabel
            case eObjectIndexBy.Name:
                for(int i=0; i!=objs.Count; i++)
                    if(objs[i].Name.Equals((string)index.Name, StringComparison.CurrentCultureIgnoreCase))
                        return objs[i];
                return null;
            }

            throw new ArgumentException("GetFirstChild(ObjectIndex)");
        }
        /// <summary> Determines the last subobject for the given object. </summary>
        /// <param name="obj">Object to determine the last subobject for</param>
        /// <param name="index">Index structure</param>
        /// <returns>The last subobject of the object </returns>
        private ObjectTree GetLastChild(ObjectTree obj, ObjectIndex index)
        {
            // Same as GetFirstChild but counted from the end: @L(0) is the last child and @L(1)
            // the one before it. A name search scans backwards.
            var objs=(IList<ObjectTree>)obj.Subobjects.Values;

            switch(index.IndexBy) {
            case eObjectIndexBy.FirstOrLast:
                return getByIndexOrNull(objs, objs.Count-1);
            case eObjectIndexBy.OffsetZeroBased:
                return getByIndexOrNull(objs, objs.Count-index.OffsetZeroBased-1);
            // ReSharper disable once RedundantCaseLabel
            case eObjectIndexBy.Name:
                for(int i=objs.Count-1; i>=0; i--)
                    if(objs[i].Name.Equals((string)index.Name, StringComparison.CurrentCultureIgnoreCase))
                         return objs[i];
                return null;
            }
            throw new ArgumentException("GetLastChild(ObjectIndex)");
        }

        /// <summary> Determines the next sibling for the current object </summary>
        /// <param name="obj">For detemining the next sibling od </param>
        /// <param name="index">Index structure</param>
        /// <returns>Next sibling or null</returns>
        private ObjectTree GetNextSibling(ObjectTree obj, ObjectIndex index)
        {
            // Position is found by the node's element-order key in its parent. With orders [10,
            // 20, 30] and the node at 20, @A gives 30 and @A(1) runs past the end to null. A name
            // searches the later siblings.
            if(obj.Parent!=null) {
                var objs=(IList<ObjectTree>)obj.Parent.Subobjects.Values;
                var i=obj.Parent.Subobjects.IndexOfKey(obj.nElementOrder);
                switch(index.IndexBy) {
                case eObjectIndexBy.FirstOrLast:
                    return getByIndexOrNull(objs, i+1);
                case eObjectIndexBy.OffsetZeroBased:
                    return getByIndexOrNull(objs, i+index.OffsetZeroBased+1);
                // ReSharper disable once RedundantCaseLabel
                case eObjectIndexBy.Name:
                    for(int j=i+1; j<objs.Count; j++)
                        if(objs[j].Name.Equals((string)index.Name, StringComparison.CurrentCultureIgnoreCase))
                            return objs[j];
                    return null;
                }
            } else
                switch(index.IndexBy) {
                case eObjectIndexBy.FirstOrLast:
                    // A root has no loaded siblings, so the library queries the database for the
                    // sibling's id. The result is wrapped in a new detached node that is not added
                    // to objectsById.
                    return new ObjectTree(new idObject(library.GetNextSibling(new DMakeDbParamCommandInfo(_dbContext.Command), obj.idObject.Value, null)), this);
                case eObjectIndexBy.Name:
                    return new ObjectTree(new idObject(library.GetNextSibling(new DMakeDbParamCommandInfo(_dbContext.Command), obj.idObject.Value, index.Name)), this);
                case eObjectIndexBy.OffsetZeroBased:
                    return new ObjectTree(new idObject(library.GetNextSibling(new DMakeDbParamCommandInfo(_dbContext.Command), obj.idObject.Value, index.OffsetZeroBased)), this);
                }

            throw new ArgumentException("GetNextSibling(ObjectIndex)");
        }

        /// <summary> Determines the previous sibling of the current object </summary>
        /// <param name="obj">Object to determine the previous sibling of</param>
        /// <param name="index">Index structure</param>
        /// <returns>Previous sibling of the object or null</returns>
        private ObjectTree GetPrevSibling(ObjectTree obj, ObjectIndex index)
        {
            // Mirror of GetNextSibling: with orders [10, 20, 30] and the node at 20, @B or @B(0)
            // gives 10. A name search scans the earlier siblings from nearest to farthest.
            if(obj.Parent!=null) {
                var objs=(IList<ObjectTree>)obj.Parent.Subobjects.Values;
                var i=obj.Parent.Subobjects.IndexOfKey(obj.nElementOrder);

                switch(index.IndexBy) {
                case eObjectIndexBy.FirstOrLast:
                    return getByIndexOrNull(objs, i-1);
                case eObjectIndexBy.OffsetZeroBased:
                    return getByIndexOrNull(objs, i-index.OffsetZeroBased-1);
                // ReSharper disable once RedundantCaseLabel
                case eObjectIndexBy.Name:
                    for(int j=i-1; j>=0; j--)
                        if(objs[j].Name.Equals((string)index.Name, StringComparison.CurrentCultureIgnoreCase))
                            return objs[j];
                    return null;
                }
            } else
                switch(index.IndexBy) {
                case eObjectIndexBy.FirstOrLast:
                    return new ObjectTree(new idObject(library.GetPrevSibling(new DMakeDbParamCommandInfo(_dbContext.Command), obj.idObject.Value, null)), this);
                case eObjectIndexBy.Name:
                    return new ObjectTree(new idObject(library.GetPrevSibling(new DMakeDbParamCommandInfo(_dbContext.Command), obj.idObject.Value, index.Name)), this);
                case eObjectIndexBy.OffsetZeroBased:
                    return new ObjectTree(new idObject(library.GetPrevSibling(new DMakeDbParamCommandInfo(_dbContext.Command), obj.idObject.Value, index.OffsetZeroBased)), this);
                }

            throw new ArgumentException("GetPrevSibling(ObjectIndex)");
        }

        /// <summary>
        /// Maps any position before the start or past the end to null, so navigation never throws
        /// on range.
        /// </summary>
        private static ObjectTree getByIndexOrNull(IList<ObjectTree> objs, int index)
        {
            return index<0 || index>=objs.Count? null: objs[index];
        }

        /// <summary>
        /// Collects loaded roots other than baseObj. A null name matches every root; otherwise
        /// names are compared ignoring case.
        /// </summary>
        private List<ObjectTree> findRootObjectsByName(ObjectTree baseObj, string name)
        {
            var result=new List<ObjectTree>();
            foreach(var o in objectsById.Values.Where(o => o.Parent==null && !ReferenceEquals(o, baseObj)))
                if(name==null || o.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    result.Add(o);
            return result;
        }
        /// <summary>
        /// Column layout of the tt_ParamOutput table; its order must match the nine slots filled in
        /// WriteObjectParameters.
        /// </summary>
        public static string[] paramInfoColumns(DbContext dbContext) {
            return new[] { "idObject int not null", "idParamDef int not null", "idType int not null",
                           dbContext.DeclVarchar("Value_STR", 448, true), "Value_INT int null", "Value_DBL float null",
                           dbContext.DeclBool("SetValue", false), dbContext.DeclVarcharMax("Comment", true), dbContext.DeclBool("SetComment", false) };
        }
        public void WriteObjectParameters(Dictionary<int, int> idObjectMap=null) { WriteObjectParameters(_dbContext, idObjectMap); }
        /// <summary>
        /// Sends every updated value as a row of tt_ParamOutput and every deleted key as a row of
        /// tt_ParamDelete. It then calls spSetObjectParameterMOMP with the table names for the
        /// server type. idObjectMap, when given, replaces object ids that appear in it; other ids
        /// are sent unchanged.
        /// </summary>
        public void WriteObjectParameters(DbContext dbContext, Dictionary<int, int> idObjectMap=null)
        {
            // One buffer array per table is overwritten for each row, so each row has to be
            // consumed before the next one is produced.
            var tt_ParamOutput_row = new object[9];
            var tt_ParamDelete_row = new object[2];
            Func<TableParam> tableParam_tt_ParamOutput=() => new TableParam(
                                "tt_ParamOutput", paramInfoColumns(dbContext),
                                new TupleSeqDataReader(tt_ParamOutput_row.Length, UpdatedParamValues.Select(updPar => {
                                    tt_ParamOutput_row[0]=(idObjectMap==null || !idObjectMap.ContainsKey(updPar.Key.idObject.Value)) ? updPar.Key.idObject.Value : idObjectMap[updPar.Key.idObject.Value];
                                    tt_ParamOutput_row[1]=updPar.Key.idParamDef.Value;
                                    tt_ParamOutput_row[2]=updPar.Value.idType.Value;
                                    // Only the slot matching the value's type is filled, so each
                                    // row has at most one non-null typed column.
                                    tt_ParamOutput_row[3]=updPar.Value.GetValueOfTypeOrNull(TYPE_STRING);
                                    tt_ParamOutput_row[4]=updPar.Value.GetValueOfTypeOrNull(TYPE_INT);
                                    tt_ParamOutput_row[5]=updPar.Value.GetValueOfTypeOrNull(TYPE_REAL);
                                    tt_ParamOutput_row[6]=updPar.Value.ValueChanged;
                                    tt_ParamOutput_row[7]=updPar.Value.Comment;
                                    tt_ParamOutput_row[8]=updPar.Value.CommentChanged;
                                    return tt_ParamOutput_row;
                                })), true);
            Func<TableParam> tableParam_tt_ParamDelete=() => new TableParam(
                                "tt_ParamDelete", new[] { "idObject int not null", "idParamDef int not null" },
                                new TupleSeqDataReader(2, DeletedParamValues.Select(p => { 
                                    tt_ParamDelete_row[0]=(idObjectMap==null || !idObjectMap.ContainsKey(p.idObject.Value)) ? p.idObject.Value : idObjectMap[p.idObject.Value];
                                    tt_ParamDelete_row[1]=p.idParamDef.Value;
                                    return tt_ParamDelete_row;
                                })), true);
            dbContext.WithTableParams(() =>{
                // On SQL Server the table parameters are passed with '#' temp names, while
                // PostgreSQL uses the plain names.
                switch(_dbContext.ServerType) {
                case EServerType.MSSQL:
                    dbContext.SP(DataExtensions.DefaultTimeout).spSetObjectParameterMOMP(input_table_name: "#tt_ParamOutput", input_delete_name: "#tt_ParamDelete");
                    break;
                case EServerType.PGSQL:
                    dbContext.SP(DataExtensions.DefaultTimeout).spSetObjectParameterMOMP(input_table_name: "tt_ParamOutput", input_delete_name: "tt_ParamDelete");
                    break;
                }
            }, tableParam_tt_ParamOutput(), tableParam_tt_ParamDelete()
                );
        }

        public static string DataLoadQuery(string tempPrefix)
        {
            return string.Format(@"

create 

/*pg
temp
--*/

table 

--/*ms
#tt_ObjectTree 
--*/

/*pg
tt_ObjectTree 
--*/
(
    idObject int not null primary key,
    idParentObject int null,

    Name 
        --/*ms
        nvarchar --*/
        /*pg
        varchar --*/
        (255), 

    nElementOrder int not null,
    level int not null
);


create 

/*pg
temp
--*/

table 

--/*ms
#tt_Param
--*/

/*pg
tt_Param
--*/
(
    idObject int not null,
    idParamDef int not null,
    idType int not null,

    Value_STR 
    --/*ms
        nvarchar(448) --*/
    /*pg
        varchar(448) --*/
        null,

    Value_INT int null,
    Value_DBL float null,

    Comment 
    --/*ms
        nvarchar(max) --*/
    /*pg
        varchar --*/
        null,
    
    idParamTable int not null,

    
    ParamName 
    --/*ms    
        nvarchar(255) --*/
    /*pg
        varchar(255) --*/
        not null,

    primary key (idObject, idParamDef)
);



with 

/*pg
recursive --*/

PathToRootObject(idObject, idParentObject) as (
    select O1.idObject,O1.idParentObject 
        from 
        --/*ms
        dbo --*/
        /*pg
        public --*/
        .Objects O1 
        where idObject in (select idObject from 
            {0}Object
        )
    union all 
    select O2.idObject,O2.idParentObject 
        from 
        --/*ms
        dbo --*/
        /*pg
        public --*/
        .Objects O2 
        inner join PathToRootObject on PathToRootObject.idParentObject = O2.idObject
),
ObjectTree(idObject, idParentObject, Name, nElementOrder, level) as (
    select O.idObject, O.idParentObject, Name, nElementOrder, 0
        from 
        --/*ms
        dbo --*/
        /*pg
        public --*/
        .Objects O 
        inner join PathToRootObject on O.idObject = PathToRootObject.idObject 
        where PathToRootObject.idParentObject is null
        
    union all
        
    select O.idObject, O.idParentObject, O.Name, O.nElementOrder, ObjectTree.level + 1
        from 
        --/*ms
        dbo --*/
        /*pg
        public --*/
        .Objects O 
        inner join ObjectTree on O.idParentObject = ObjectTree.idObject

) INSERT INTO 
        --/*ms
        #tt_ObjectTree --*/
        /*pg
        tt_ObjectTree --*/

        (idObject, idParentObject, Name, nElementOrder, level) 
            SELECT distinct idObject, idParentObject, Name, nElementOrder, level from ObjectTree;

        --/*ms
        exec dbo.spCollectParameters '#tt_ObjectTree', '#tt_Param', 0; --*/
        /*pg
        select public.spCollectParameters ('tt_ObjectTree', 'tt_Param', false); --*/

", tempPrefix);
        }

        /// <summary>
        /// Runs action against a loaded query with calcNameOnDemand off and no preload step.
        /// </summary>
        public static void WithObjectTreeQuery(IObjectTreeQuery library, DbContext dbContext, TableParam objectSet, Action<ObjectTreeQuery> action)
        {
            WithObjectTreeQuery(library, dbContext, objectSet, false, () => { }, action);
        }
        public static void WithObjectTreeQuery(IObjectTreeQuery library, DbContext dbContext, TableParam objectSet, Action preload, Action<ObjectTreeQuery> action)
        {
            WithObjectTreeQuery(library, dbContext, objectSet, false, preload, action);
        }
        public static void WithObjectTreeQuery(IObjectTreeQuery library, DbContext dbContext, bool permanentObjectSet, Action preload, Action<ObjectTreeQuery> action)
        {
            // The action is wrapped to return 0 so the generic FromObjectTreeQuery can be reused.
            FromObjectTreeQuery(library, dbContext, permanentObjectSet, false, preload, otq => { action(otq); return 0; });
        }
        public static void WithObjectTreeQuery(IObjectTreeQuery library, DbContext dbContext, TableParam objectSet, bool calcNameOnDemand, Action preload, Action<ObjectTreeQuery> action)
        {
            FromObjectTreeQuery(library, dbContext, objectSet, calcNameOnDemand, preload, otq => { action(otq); return 0; });
        }


        public static TResult FromObjectTreeQuery<TResult>(IObjectTreeQuery library, DbContext dbContext, TableParam objectSet, Func<ObjectTreeQuery, TResult> func)
        {
            return FromObjectTreeQuery(library, dbContext, objectSet, false, () => { }, func);
        }
        public static TResult FromObjectTreeQuery<TResult>(IObjectTreeQuery library, DbContext dbContext, TableParam objectSet, Action preload, Func<ObjectTreeQuery, TResult> func)
        {
            return FromObjectTreeQuery(library, dbContext, objectSet, false, preload, func);
        }
        public static TResult FromObjectTreeQuery<TResult>(IObjectTreeQuery library, DbContext dbContext, TableParam objectSet, bool calcNameOnDemand, Action preload, Func<ObjectTreeQuery, TResult> func)
        {
            // FromTableParams creates the object-set table from objectSet and runs the load
            // against it, using objectSet.PermanentTable to choose the table name.
            return dbContext.FromTableParams(
                                     () => FromObjectTreeQuery(library, dbContext, objectSet.PermanentTable, calcNameOnDemand, preload, func), objectSet);
        }

        public static TResult FromObjectTreeQuery<TResult>(IObjectTreeQuery library, DbContext dbContext, bool permanentObjectSet, bool calcNameOnDemand, Action preload, Func<ObjectTreeQuery, TResult> func)
        {
            // A permanent object set is always named tt_Object. A temporary one is #tt_Object on
            // SQL Server and tt_Object on PostgreSQL, and the prefix is substituted into
            // DataLoadQuery.
            var tempPrefix=permanentObjectSet ? "tt_" : (dbContext.ServerType == EServerType.MSSQL ? "#tt_" : "tt_");
            try {
                var otq=new ObjectTreeQuery(library, dbContext);

                // preload runs after construction but before the temp tables are filled.
                preload();
                DataLoadQuery(tempPrefix).AdaptSyntax(dbContext.ServerType).NonQuery(new DMakeDbCommandInfo(dbContext.Command));
                switch(dbContext.ServerType) {
                case EServerType.MSSQL:
                    otq.LoadObjectData(dbContext, permanentObjectSet? "tt_Object": "#tt_Object", "idObject", calcNameOnDemand);
                    break;
                case EServerType.PGSQL:
                    otq.LoadObjectData(dbContext,                               "tt_Object", "idObject", calcNameOnDemand);
                    break;
                }

                // func runs while the temp tables still exist. The finally block drops tt_Param
                // and tt_ObjectTree even when loading or func throws.
                return func(otq);
            } finally {
                "tt_Param".DropTempTableIfExists(true, new DMakeDbCommandInfo(dbContext.Command));
                "tt_ObjectTree".DropTempTableIfExists(true, new DMakeDbCommandInfo(dbContext.Command));
            }
        }


        /// <summary>
        /// Every loaded node by id, filled by buildObjectHierarchy and AddNewObject; detached
        /// sibling nodes are not stored here.
        /// </summary>
        readonly Dictionary<idObject, ObjectTree> objectsById=new Dictionary<idObject, ObjectTree>();

        public ObjectTreeQuery(IObjectTreeQuery library,DbContext dbContext)
        {
            this.library=library;
            _dbContext = dbContext;
        }

        /// <summary>
        /// Returns a factory for the tt_Object input table, two int columns, built from the given
        /// rows each time it is called.
        /// </summary>
        public static Func<TableParam> MakeInputObjects(IEnumerable<object[]> objects)
        {
            return () =>
            {
                return
                    new TableParam("tt_Object", new[] { "idObject int not null", "idParentObject int null" }, new TupleSeqDataReader(2, objects), true);
            };
        }
        readonly IObjectTreeQuery library;
        readonly DbContext _dbContext;
        /// <summary>
        /// Registers a node with a placeholder name, no parent and its id as element order.
        /// Dictionary.Add throws if the id is already loaded.
        /// </summary>
        public void AddNewObject(idObject idObject) {
            objectsById.Add(idObject, new ObjectTree(idObject, "***New object***", new nElementOrder(idObject.Value), null, this));
        }
        /// <summary>
        /// Order matters. The hierarchy build can set an element-order parameter, which needs
        /// paramDefs and paramValues. Names and formulas need categories and values.
        /// </summary>
        public void LoadObjectData(DbContext dbContext, string inputTableName, string inputColumnName, bool calcNameOnDemand) {
            loadParamDefs(dbContext);
            loadParamValues(dbContext);
            loadObjectCategories(dbContext, calcNameOnDemand);
            buildObjectHierarchy(dbContext);
        }

        /// <summary>
        /// Keyed by parameter name, ignoring case.
        /// </summary>
        Dictionary<string, ParamDef> paramDefs;

        private void loadParamDefs(DbContext dbContext)
        {
            // System parameter definitions from ftSysParamDef come first, all typed as strings.
            paramDefs=
            "select idParameter, paramName from ftSysParamDef()".ToEnumerable(new DMakeDbCommandInfo(dbContext.Command),
            row =>
             new KeyValuePair<string, ParamDef>(row.GetString(1), new ParamDef {
                idParamDef=new idParamDef(row.GetInt32(0)), idType=TYPE_STRING})).
               ToDictionary(
                   row => row.Key, row => row.Value, StringComparer.CurrentCultureIgnoreCase);
            // The ParamDefs table is merged in, case-insensitively, with each definition's
            // declared type.
            paramDefs=paramDefs.
               Merge(dbContext.QuerySet(db => db.ParamDefs, row => new KeyValuePair<string, ParamDef>(row.Name, new ParamDef {
                   idParamDef=new idParamDef(row.idParamDef), idType=new idParamType(row.idType)}),
                   rows =>
                   rows.ToDictionary(row => row.Key, row => row.Value, StringComparer.CurrentCultureIgnoreCase))
               , StringComparer.CurrentCultureIgnoreCase);
        }

        private void loadParamValues(DbContext dbContext)
        {
            // One entry per tt_Param row, keyed by object and definition; the table's primary key
            // keeps ToDictionary from meeting a duplicate key.
            paramValues=
            @"SELECT idObject, idParamDef, idType, Value_STR, Value_INT, Value_DBL, Comment
                FROM 
                --/*ms
                #tt_Param
                --*/

                /*pg
                tt_Param
                --*/

            ".ToDynamicEnumerable(new DMakeDbParamCommandInfo(dbContext.Command),
            row =>
                new KeyValuePair<ParamKey,ParamValue>(new ParamKey(new idObject(row.idObject), new idParamDef(row.idParamDef)), new ParamValue(row)),

            FLib.Empty<object>.Seq
            ).ToDictionary(row => row.Key, row => row.Value);
        }
        Dictionary<ParamKey,ParamValue> paramValues;
        Dictionary<string, IList<ObjectCategory>> objectCategoriesByName;
        Dictionary<idObjectCategory, ObjectCategory> objectCategoriesById;

        private void loadObjectCategories(DbContext dbContext, bool calcNameOnDemand)
        {
            // Categories by id, each built with the calcNameOnDemand rule for IsNameCalculated.
            objectCategoriesById=dbContext.QuerySet(db => db.ObjectCategories, row => new KeyValuePair<idObjectCategory, ObjectCategory>(new idObjectCategory(row.idObjectCategory), new ObjectCategory(row, calcNameOnDemand)), rows => rows.ToDictionary(row => row.Key, row => row.Value));
            // Groups categories by Name, since several may share one; IsFormula takes the first of
            // a group.
            objectCategoriesByName=objectCategoriesById.Values.GroupBy(c => c.Name).Select(cs => new KeyValuePair<string, IList<ObjectCategory>>((string)cs.Key, cs.ToArray())).ToDictionary(c => c.Key, c => c.Value);
        }

        private void buildObjectHierarchy(DbContext dbContext)
        {
            // Ordering by level returns every parent before its children, so the objectsById
            // lookups of parents below always succeed.
            foreach(var row in @"
select idObject, idParentObject, Name, nElementOrder from 
    --/*ms
    #tt_ObjectTree --*/
    /*pg
    tt_ObjectTree --*/

    order by level, idObject, nElementOrder;".ToEnumerable(new DMakeDbCommandInfo(dbContext.Command),
                   row =>
                        new Tuple<idObject, idObject?, string, int>(new idObject(row.GetInt32(0)), row.IsDBNull(1) ? (idObject?)null : new idObject(row.GetInt32(1)), row.IsDBNull(2) ? null : row.GetString(2), row.GetInt32(3))
            )) {
                var idObject=row.Item1;
                var idParentObject=row.Item2;
                ObjectTree o;
                // Ids already present, such as those added by AddNewObject, are kept as they are.
                if(!objectsById.TryGetValue(idObject, out o)) {
                    objectsById.Add(idObject, o=new ObjectTree(idObject, row.Item3, new nElementOrder(row.Item4), idParentObject.HasValue? objectsById[idParentObject.Value] : null, this));
                    if(idParentObject.HasValue) {
                        var parentObject=objectsById[idParentObject.Value];
                        // Finds the first free order key among the parent's children. If 5 and 6
                        // are taken, an order of 5 becomes 7.
                        var eo=o.nElementOrder;
                        while(parentObject.Subobjects.ContainsKey(eo))
                            eo=new nElementOrder(eo.Value+1);
                        if(eo!=o.nElementOrder)
                            SetObjectParameterValue(o.idObject, new idParamDef(-7), eo, false);
                        parentObject.Subobjects.Add(o.nElementOrder, o);
                    }
                }
            }
        }

        private Dictionary<ParamKey, IList<ParamKey>> makeParamDependencyGraph(Dictionary<idObject, Dictionary<idParamDef, HashSet<string>>> paramDependenciesByObject)
        {
            // обрабатываем зависимости по ссылочным параметрам
            var paramDependencyGraph=new Dictionary<ParamKey, IList<ParamKey>>();
            foreach(var dpBo in paramDependenciesByObject) {
                foreach(var r in dpBo.Value) {
                    var fParam=new ParamKey(dpBo.Key, r.Key);
                    IList<ParamKey> refIndDepParams;
                    if(!paramDependencyGraph.TryGetValue(fParam, out refIndDepParams))
                        paramDependencyGraph.Add(fParam, refIndDepParams=new List<ParamKey>());
                    foreach(var felem in r.Value) {
                        if(felem[0]==PCODE) {
                            var paramName=felem;
                            bool mockBInherit, mockBComment, bIsName;
                            // Only the target object and @NAME matter here; the inherit and
                            // comment flags are ignored.
                            var refIndObject=ChangeObjectContext(objectsById[dpBo.Key], ref paramName, out mockBInherit, out mockBComment, out bIsName);
                            if(refIndObject!=null) {
                                if(bIsName) {
                                    // An @NAME reference depends on the target object's name
                                    // parameter, definition -1.
                                    var depParam=new ParamKey(refIndObject.idObject, new idParamDef(-1));
                                    if(!depParam.Equals(fParam))
                                        refIndDepParams.Add(depParam);
                                } else if(ExistsParamDef(paramName)) {
                                    var depParam=new ParamKey(refIndObject.idObject, paramDefs[paramName].idParamDef);
                                    if(!depParam.Equals(fParam))
                                        refIndDepParams.Add(depParam);
                                }
                            }
                        }
                    }
                }
            }
            return paramDependencyGraph;
        }
    }
}
