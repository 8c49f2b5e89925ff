/*
 * Typed wrappers over a LINQ to XML tree shaped as an exchange root holding repeated tables groups
 * and one dataUnits section. Each tables group holds table definitions, which are built from
 * columns, references, exclusion params, post-import queries and upgrade ranges. Wrappers for
 * elements that carry attributes pair the element with a nested attributes helper, whose string
 * properties read and write XML attributes directly on that element, so any edit lands in the tree
 * at once. For most classes, the constructor that takes an existing element calls Initialize,
 * which binds the helper and child wrappers to that element. The parameterless and parent-only
 * constructors skip Initialize and leave those members null.
 */
using System;
using System.Xml.Linq;
using FLib;
using XmlWrapGen;

namespace SyleVik.XmlWrappers
{
    /// <summary>
    /// Wraps the root exchange element: a version attribute, any number of tables children exposed
    /// through tables, and one dataUnits child obtained through XWElement.wrap. Like the other
    /// wrappers in this file, it derives from XWElement with itself as the type argument.
    /// </summary>
    public class X_exchange : XWElement<X_exchange>
    {
        /// <summary>
        /// Attribute accessor for the exchange element. It keeps its own copy of the element
        /// reference, assigned in Initialize, so it does not follow a later change to the wrapper's
        /// xelem unless Initialize runs again.
        /// </summary>
        public class attributes
        {
            /// <summary>
            /// Must be non-null before any property below is read or written, because each accessor
            /// calls a method on it. Initialize assigns it even when the wrapper has no element,
            /// and any access then throws a NullReferenceException.
            /// </summary>
            public XElement xelem;

            public string version
            {
                get
                {
                    // Attribute lookup is by local name with no namespace, so a version attribute
                    // in a namespace is not found and reads as missing.
                    var attr = xelem.Attribute("version");
                    // A missing attribute maps to string.Empty rather than null. For example,
                    // <exchange> and <exchange version=""> both read as "", so this getter cannot
                    // tell absent from empty. All the getters in this file use the same rule.
                    return attr == null ? string.Empty : attr.Value;
                }
                set
                {
                    // SetAttributeValue adds the attribute if it is absent, overwrites it if
                    // present, and removes it when value is null. Assigning string.Empty instead
                    // leaves version="" on the element. All setters here behave this way.
                    xelem.SetAttributeValue("version", value);
                }
            }
        }

        /// <summary>
        /// Wraps one tables element, a group of table definitions labelled by its group attribute.
        /// The root may hold several of these, reached as a collection through X_exchange.tables.
        /// </summary>
        public class X_tables : XWElement<X_tables>
        {
            /// <summary>
            /// Holds only the group attribute, with the same rule that an absent attribute reads as
            /// empty text.
            /// </summary>
            public class attributes
            {
                public XElement xelem;

                public string group
                {
                    get
                    {
                        var attr = xelem.Attribute("group");
                        return attr == null ? string.Empty : attr.Value;
                    }
                    set
                    {
                        xelem.SetAttributeValue("group", value);
                    }
                }
            }

            /// <summary>
            /// Null after the parameterless or parent-only constructors, and also when Initialize
            /// ran while xelem was null, so check it before use.
            /// </summary>
            private XWMultiElement<X_table> _table;
            /// <summary>
            /// Created only by Initialize, so it stays null after the parameterless or parent-only
            /// constructors.
            /// </summary>
            private attributes _attributes;

            /// <summary>
            /// Returns the collection that Initialize built with this tables element as xparent and
            /// "table" as child_name.
            /// </summary>
            public XWMultiElement<X_table> table { get { return _table; } }

            /// <summary>
            /// Returns the helper created by Initialize, which gives access to group. It is null if
            /// Initialize has not run.
            /// </summary>
            public attributes _ { get { return _attributes; } }

            /// <summary>
            /// In LINQ to XML, XElement.Value joins the text of all descendant text nodes. For a
            /// tables element, this returns the combined text of the nested tables, not the group
            /// attribute. Both elem and its xelem must be non-null.
            /// </summary>
            public static implicit operator string(X_tables elem)
            {
                return elem.xelem.Value;
            }

            /// <summary>
            /// Sets only the element name; xelem, parent, table and _ all remain null.
            /// </summary>
            public X_tables()
            {
                element_name = "tables";
            }

            /// <summary>
            /// Records the container the element is meant to live under. It creates no XElement and
            /// does not call Initialize, so table and _ stay null.
            /// </summary>
            public X_tables(XContainer parent)
            {
                this.parent = parent;
                element_name = "tables";
            }

            /// <summary>
            /// Wraps an existing element, which must be non-null because its Document is read when
            /// parent is null. For an element not attached to an XDocument, Document is null, so
            /// parent ends up null as well. Initialize runs last, after xelem is set, so the helper
            /// and the collection bind to this element.
            /// </summary>
            public X_tables(XElement xelem, XContainer parent)
            {
                this.xelem = xelem;
                this.parent = parent ?? xelem.Document;
                element_name = "tables";
                Initialize();
            }

            /// <summary>
            /// Rebuilds the attribute helper and the table collection from the current xelem. With
            /// a null xelem, the helper is still created but holds null, while the collection is
            /// set to null. Calling this again after xelem changes rebinds both.
            /// </summary>
            public override void Initialize()
            {
                _attributes = new attributes { xelem = xelem };
                _table = xelem == null ? null : new XWMultiElement<X_table> { xparent = xelem, child_name = "table" };
            }

            /// <summary>
            /// Wraps one table definition: many attributes, plus repeated column, referenced and
            /// upgradeData children and single exclude_value, postImport and upgradeWorkingData
            /// children. A separate, smaller X_table is nested under X_dataUnits.X_unit; the two
            /// types differ only by their enclosing class.
            /// </summary>
            public class X_table : XWElement<X_table>
            {
                /// <summary>
                /// Exposes the table element's attributes as raw strings with no conversion. A
                /// disabled attribute written as "1" reads back as "1" and never as a bool, and a
                /// version value is not compared or parsed.
                /// </summary>
                public class attributes
                {
                    public XElement xelem;

                    /// <summary>
                    /// Each property name here is independent of the string literal it passes to
                    /// Attribute and SetAttributeValue. Renaming a property leaves the XML
                    /// attribute name unchanged, and editing one literal without the other makes
                    /// the getter and setter address different attributes.
                    /// </summary>
                    public string name
                    {
                        get
                        {
                            var attr = xelem.Attribute("name");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("name", value);
                        }
                    }

                    public string version
                    {
                        get
                        {
                            var attr = xelem.Attribute("version");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("version", value);
                        }
                    }

                    public string caption
                    {
                        get
                        {
                            var attr = xelem.Attribute("caption");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("caption", value);
                        }
                    }

                    /// <summary>
                    /// The @ prefix lets the C# keyword protected serve as the property name, while
                    /// the XML attribute is plain "protected".
                    /// </summary>
                    public string @protected
                    {
                        get
                        {
                            var attr = xelem.Attribute("protected");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("protected", value);
                        }
                    }

                    /// <summary>
                    /// Returned as one string with no splitting, so any list format inside it is
                    /// left to the caller to interpret.
                    /// </summary>
                    public string previousNames
                    {
                        get
                        {
                            var attr = xelem.Attribute("previousNames");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("previousNames", value);
                        }
                    }

                    /// <summary>
                    /// Stored and returned as text like the rest; nothing here checks the value
                    /// against a set of allowed values.
                    /// </summary>
                    public string extended
                    {
                        get
                        {
                            var attr = xelem.Attribute("extended");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("extended", value);
                        }
                    }

                    public string id
                    {
                        get
                        {
                            var attr = xelem.Attribute("id");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("id", value);
                        }
                    }

                    /// <summary>
                    /// Text only; setting it changes the attribute and does not act on the table
                    /// definition in any other way.
                    /// </summary>
                    public string replace
                    {
                        get
                        {
                            var attr = xelem.Attribute("replace");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("replace", value);
                        }
                    }

                    public string logging
                    {
                        get
                        {
                            var attr = xelem.Attribute("logging");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("logging", value);
                        }
                    }

                    /// <summary>
                    /// Distinct from paramValues below; each accessor touches only its own
                    /// attribute.
                    /// </summary>
                    public string paramsData
                    {
                        get
                        {
                            var attr = xelem.Attribute("paramsData");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("paramsData", value);
                        }
                    }

                    public string recourse
                    {
                        get
                        {
                            var attr = xelem.Attribute("recourse");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("recourse", value);
                        }
                    }

                    public string uniqueReferences
                    {
                        get
                        {
                            var attr = xelem.Attribute("uniqueReferences");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("uniqueReferences", value);
                        }
                    }

                    /// <summary>
                    /// Like disabled and logging, this value is not converted to bool, so "true",
                    /// "True" and "1" stay distinct strings.
                    /// </summary>
                    public string temporary
                    {
                        get
                        {
                            var attr = xelem.Attribute("temporary");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("temporary", value);
                        }
                    }

                    public string disabled
                    {
                        get
                        {
                            var attr = xelem.Attribute("disabled");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("disabled", value);
                        }
                    }

                    /// <summary>
                    /// The underscore spelling matches the XML attribute name exactly, unlike the
                    /// camel-cased names around it.
                    /// </summary>
                    public string storage_name
                    {
                        get
                        {
                            var attr = xelem.Attribute("storage_name");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("storage_name", value);
                        }
                    }

                    public string vertical
                    {
                        get
                        {
                            var attr = xelem.Attribute("vertical");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("vertical", value);
                        }
                    }

                    /// <summary>
                    /// This attribute is separate from the upgradeData child collection on X_table.
                    /// Writing it does not add or remove any upgradeData element.
                    /// </summary>
                    public string upgradeData
                    {
                        get
                        {
                            var attr = xelem.Attribute("upgradeData");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("upgradeData", value);
                        }
                    }

                    public string paramValues
                    {
                        get
                        {
                            var attr = xelem.Attribute("paramValues");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("paramValues", value);
                        }
                    }

                    /// <summary>
                    /// idTypeExclude and idTypeInclude are independent strings. Nothing here checks
                    /// that they agree or that only one of them is set.
                    /// </summary>
                    public string idTypeExclude
                    {
                        get
                        {
                            var attr = xelem.Attribute("idTypeExclude");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("idTypeExclude", value);
                        }
                    }

                    public string idTypeInclude
                    {
                        get
                        {
                            var attr = xelem.Attribute("idTypeInclude");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("idTypeInclude", value);
                        }
                    }
                }

                /// <summary>
                /// Wraps one column element of a table definition. It has attributes only and no
                /// child wrappers, so its Initialize builds just the helper.
                /// </summary>
                public class X_column : XWElement<X_column>
                {
                    /// <summary>
                    /// Column attribute accessor. Like the table helper, it returns raw text:
                    /// maxLength="50" reads as the string "50", and the caller must parse it.
                    /// </summary>
                    public class attributes
                    {
                        public XElement xelem;

                        public string name
                        {
                            get
                            {
                                var attr = xelem.Attribute("name");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("name", value);
                            }
                        }

                        /// <summary>
                        /// Returns text such as "true" or "", not a bool, so the caller decides how
                        /// an absent value is treated.
                        /// </summary>
                        public string primary
                        {
                            get
                            {
                                var attr = xelem.Attribute("primary");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("primary", value);
                            }
                        }

                        /// <summary>
                        /// The column type is kept as the literal attribute text; it is not mapped
                        /// to any .NET type here.
                        /// </summary>
                        public string type
                        {
                            get
                            {
                                var attr = xelem.Attribute("type");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("type", value);
                            }
                        }

                        /// <summary>
                        /// Read separately from parentIdentity further down; setting one leaves the
                        /// other as it was.
                        /// </summary>
                        public string identity
                        {
                            get
                            {
                                var attr = xelem.Attribute("identity");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("identity", value);
                            }
                        }

                        public string maxLength
                        {
                            get
                            {
                                var attr = xelem.Attribute("maxLength");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("maxLength", value);
                            }
                        }

                        public string version
                        {
                            get
                            {
                                var attr = xelem.Attribute("version");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("version", value);
                            }
                        }

                        public string previousNames
                        {
                            get
                            {
                                var attr = xelem.Attribute("previousNames");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("previousNames", value);
                            }
                        }

                        /// <summary>
                        /// An absent attribute reads as "", the same as an explicitly empty one, so
                        /// this getter cannot tell nullable="" from no attribute.
                        /// </summary>
                        public string nullable
                        {
                            get
                            {
                                var attr = xelem.Attribute("nullable");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("nullable", value);
                            }
                        }

                        public string idParamDef
                        {
                            get
                            {
                                var attr = xelem.Attribute("idParamDef");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("idParamDef", value);
                            }
                        }

                        /// <summary>
                        /// references and references_column are separate attributes; writing one
                        /// does not touch the other.
                        /// </summary>
                        public string references
                        {
                            get
                            {
                                var attr = xelem.Attribute("references");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("references", value);
                            }
                        }

                        /// <summary>
                        /// Verbatim identifier for the keyword default, mapped to the XML attribute
                        /// "default". Its value is returned as text, whatever it is meant to hold.
                        /// </summary>
                        public string @default
                        {
                            get
                            {
                                var attr = xelem.Attribute("default");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("default", value);
                            }
                        }

                        public string caseSensitive
                        {
                            get
                            {
                                var attr = xelem.Attribute("caseSensitive");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("caseSensitive", value);
                            }
                        }

                        public string fromFile
                        {
                            get
                            {
                                var attr = xelem.Attribute("fromFile");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("fromFile", value);
                            }
                        }

                        public string specialImport
                        {
                            get
                            {
                                var attr = xelem.Attribute("specialImport");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("specialImport", value);
                            }
                        }

                        public string disabled
                        {
                            get
                            {
                                var attr = xelem.Attribute("disabled");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("disabled", value);
                            }
                        }

                        public string paramsData
                        {
                            get
                            {
                                var attr = xelem.Attribute("paramsData");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("paramsData", value);
                            }
                        }

                        /// <summary>
                        /// Reads the column's "parent" XML attribute. It is unrelated to the
                        /// wrapper's parent container, which belongs to X_column itself and not to
                        /// this helper.
                        /// </summary>
                        public string parent
                        {
                            get
                            {
                                var attr = xelem.Attribute("parent");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("parent", value);
                            }
                        }

                        public string references_column
                        {
                            get
                            {
                                var attr = xelem.Attribute("references_column");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("references_column", value);
                            }
                        }

                        public string parentIdentity
                        {
                            get
                            {
                                var attr = xelem.Attribute("parentIdentity");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("parentIdentity", value);
                            }
                        }

                        /// <summary>
                        /// Verbatim identifier for the keyword static, mapped to the XML attribute
                        /// "static".
                        /// </summary>
                        public string @static
                        {
                            get
                            {
                                var attr = xelem.Attribute("static");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("static", value);
                            }
                        }

                        public string convertible
                        {
                            get
                            {
                                var attr = xelem.Attribute("convertible");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("convertible", value);
                            }
                        }

                        /// <summary>
                        /// Text only; no trimming or other processing of column data happens in
                        /// this accessor.
                        /// </summary>
                        public string trimEndNull
                        {
                            get
                            {
                                var attr = xelem.Attribute("trimEndNull");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("trimEndNull", value);
                            }
                        }
                    }

                    /// <summary>
                    /// Created by Initialize and null until then.
                    /// </summary>
                    private attributes _attributes;

                    /// <summary>
                    /// Returns the column's attribute helper, or null if Initialize has not run.
                    /// </summary>
                    public attributes _ { get { return _attributes; } }

                    /// <summary>
                    /// Returns the column's text content. XElement.Value gives "" for an element
                    /// with no text, so &lt;column name="a"/&gt; converts to string.Empty.
                    /// </summary>
                    public static implicit operator string(X_column elem)
                    {
                        return elem.xelem.Value;
                    }

                    public X_column()
                    {
                        element_name = "column";
                    }

                    /// <summary>
                    /// Leaves xelem and the helper null, because Initialize is not called.
                    /// </summary>
                    public X_column(XContainer parent)
                    {
                        this.parent = parent;
                        element_name = "column";
                    }

                    /// <summary>
                    /// Same binding order as the other wrappers: set xelem, resolve parent from the
                    /// document when it is null, then call Initialize.
                    /// </summary>
                    public X_column(XElement xelem, XContainer parent)
                    {
                        this.xelem = xelem;
                        this.parent = parent ?? xelem.Document;
                        element_name = "column";
                        Initialize();
                    }

                    /// <summary>
                    /// Only the helper depends on the element, because a column declares no child
                    /// wrappers.
                    /// </summary>
                    public override void Initialize()
                    {
                        _attributes = new attributes { xelem = xelem };
                    }
                }

                /// <summary>
                /// Wraps a referenced child of a table, which carries a single table attribute. A
                /// table definition may have several of these, held in X_table.referenced.
                /// </summary>
                public class X_referenced : XWElement<X_referenced>
                {
                    public class attributes
                    {
                        public XElement xelem;

                        public string table
                        {
                            get
                            {
                                // The table name comes back as raw text; it is not resolved to any
                                // X_table wrapper here.
                                var attr = xelem.Attribute("table");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("table", value);
                            }
                        }
                    }

                    private attributes _attributes;

                    public attributes _ { get { return _attributes; } }

                    public static implicit operator string(X_referenced elem)
                    {
                        return elem.xelem.Value;
                    }

                    public X_referenced()
                    {
                        element_name = "referenced";
                    }

                    public X_referenced(XContainer parent)
                    {
                        this.parent = parent;
                        element_name = "referenced";
                    }

                    public X_referenced(XElement xelem, XContainer parent)
                    {
                        this.xelem = xelem;
                        this.parent = parent ?? xelem.Document;
                        element_name = "referenced";
                        Initialize();
                    }

                    public override void Initialize()
                    {
                        _attributes = new attributes { xelem = xelem };
                    }
                }

                /// <summary>
                /// Single optional child of a table. Its content is a list of param elements
                /// without attributes, so the param collection is its only member.
                /// </summary>
                public class X_exclude_value : XWElement<X_exclude_value>
                {
                    /// <summary>
                    /// Leaf element whose content is its text. It has no attributes or children, so
                    /// it declares no Initialize, and its element-wrapping constructor calls none.
                    /// </summary>
                    public class X_param : XWElement<X_param>
                    {
                        /// <summary>
                        /// For &lt;param&gt;abc&lt;/param&gt; this yields "abc", and for
                        /// &lt;param/&gt; it yields string.Empty.
                        /// </summary>
                        public static implicit operator string(X_param elem)
                        {
                            return elem.xelem.Value;
                        }

                        public X_param()
                        {
                            element_name = "param";
                        }

                        public X_param(XContainer parent)
                        {
                            this.parent = parent;
                            element_name = "param";
                        }

                        /// <summary>
                        /// Unlike most wrappers here, this constructor does not call Initialize,
                        /// since there is nothing to bind beyond xelem and parent.
                        /// </summary>
                        public X_param(XElement xelem, XContainer parent)
                        {
                            this.xelem = xelem;
                            this.parent = parent ?? xelem.Document;
                            element_name = "param";
                        }
                    }

                    /// <summary>
                    /// Null until Initialize runs with a non-null xelem.
                    /// </summary>
                    private XWMultiElement<X_param> _param;
                    public XWMultiElement<X_param> param { get { return _param; } }

                    public static implicit operator string(X_exclude_value elem)
                    {
                        return elem.xelem.Value;
                    }

                    public X_exclude_value()
                    {
                        element_name = "exclude_value";
                    }

                    public X_exclude_value(XContainer parent)
                    {
                        this.parent = parent;
                        element_name = "exclude_value";
                    }

                    public X_exclude_value(XElement xelem, XContainer parent)
                    {
                        this.xelem = xelem;
                        this.parent = parent ?? xelem.Document;
                        element_name = "exclude_value";
                        Initialize();
                    }

                    public override void Initialize()
                    {
                        // There is no attribute helper, because exclude_value declares no
                        // attributes; only the param collection is rebuilt from xelem.
                        _param = xelem == null ? null : new XWMultiElement<X_param> { xparent = xelem, child_name = "param" };
                    }
                }

                /// <summary>
                /// Single optional child of a table, holding a verticalModel attribute and any
                /// number of query children.
                /// </summary>
                public class X_postImport : XWElement<X_postImport>
                {
                    public class attributes
                    {
                        public XElement xelem;

                        public string verticalModel
                        {
                            get
                            {
                                var attr = xelem.Attribute("verticalModel");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("verticalModel", value);
                            }
                        }
                    }

                    /// <summary>
                    /// One query inside postImport. Its body text comes through the string
                    /// conversion, and its disabled attribute through the helper.
                    /// </summary>
                    public class X_query : XWElement<X_query>
                    {
                        public class attributes
                        {
                            public XElement xelem;

                            public string disabled
                            {
                                get
                                {
                                    var attr = xelem.Attribute("disabled");
                                    return attr == null ? string.Empty : attr.Value;
                                }
                                set
                                {
                                    xelem.SetAttributeValue("disabled", value);
                                }
                            }
                        }

                        private attributes _attributes;

                        public attributes _ { get { return _attributes; } }

                        /// <summary>
                        /// Returns the query's text content as stored, with no trimming, so
                        /// surrounding whitespace in the XML comes back as well.
                        /// </summary>
                        public static implicit operator string(X_query elem)
                        {
                            return elem.xelem.Value;
                        }

                        public X_query()
                        {
                            element_name = "query";
                        }

                        public X_query(XContainer parent)
                        {
                            this.parent = parent;
                            element_name = "query";
                        }

                        public X_query(XElement xelem, XContainer parent)
                        {
                            this.xelem = xelem;
                            this.parent = parent ?? xelem.Document;
                            element_name = "query";
                            Initialize();
                        }

                        public override void Initialize()
                        {
                            _attributes = new attributes { xelem = xelem };
                        }
                    }

                    /// <summary>
                    /// Built by Initialize with this postImport element as xparent and "query" as
                    /// child_name, or null when there is no element.
                    /// </summary>
                    private XWMultiElement<X_query> _query;
                    private attributes _attributes;

                    public XWMultiElement<X_query> query { get { return _query; } }

                    public attributes _ { get { return _attributes; } }

                    public static implicit operator string(X_postImport elem)
                    {
                        return elem.xelem.Value;
                    }

                    public X_postImport()
                    {
                        element_name = "postImport";
                    }

                    public X_postImport(XContainer parent)
                    {
                        this.parent = parent;
                        element_name = "postImport";
                    }

                    public X_postImport(XElement xelem, XContainer parent)
                    {
                        this.xelem = xelem;
                        this.parent = parent ?? xelem.Document;
                        element_name = "postImport";
                        Initialize();
                    }

                    /// <summary>
                    /// Binds the verticalModel helper and the query collection to the current
                    /// element. The helper is created even for a null xelem, while the collection
                    /// is not.
                    /// </summary>
                    public override void Initialize()
                    {
                        _attributes = new attributes { xelem = xelem };
                        _query = xelem == null ? null : new XWMultiElement<X_query> { xparent = xelem, child_name = "query" };
                    }
                }

                /// <summary>
                /// Single optional text-only child of a table. Like X_param, it has no attributes
                /// or children and no Initialize override.
                /// </summary>
                public class X_upgradeWorkingData : XWElement<X_upgradeWorkingData>
                {
                    public static implicit operator string(X_upgradeWorkingData elem)
                    {
                        return elem.xelem.Value;
                    }

                    public X_upgradeWorkingData()
                    {
                        element_name = "upgradeWorkingData";
                    }

                    public X_upgradeWorkingData(XContainer parent)
                    {
                        this.parent = parent;
                        element_name = "upgradeWorkingData";
                    }

                    /// <summary>
                    /// Wraps an existing element without calling Initialize, since there is nothing
                    /// to bind.
                    /// </summary>
                    public X_upgradeWorkingData(XElement xelem, XContainer parent)
                    {
                        this.xelem = xelem;
                        this.parent = parent ?? xelem.Document;
                        element_name = "upgradeWorkingData";
                    }
                }

                /// <summary>
                /// Repeated child of a table, bounded by minVersion and maxVersion attributes, with
                /// its content reached through the string conversion.
                /// </summary>
                public class X_upgradeData : XWElement<X_upgradeData>
                {
                    public class attributes
                    {
                        public XElement xelem;

                        public string minVersion
                        {
                            get
                            {
                                // Both bounds come back as text, so minVersion="3" reads as "3".
                                // No numeric comparison between the bounds happens here, and an
                                // absent bound reads as string.Empty.
                                var attr = xelem.Attribute("minVersion");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("minVersion", value);
                            }
                        }

                        public string maxVersion
                        {
                            get
                            {
                                var attr = xelem.Attribute("maxVersion");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("maxVersion", value);
                            }
                        }
                    }

                    private attributes _attributes;

                    public attributes _ { get { return _attributes; } }

                    public static implicit operator string(X_upgradeData elem)
                    {
                        return elem.xelem.Value;
                    }

                    public X_upgradeData()
                    {
                        element_name = "upgradeData";
                    }

                    public X_upgradeData(XContainer parent)
                    {
                        this.parent = parent;
                        element_name = "upgradeData";
                    }

                    public X_upgradeData(XElement xelem, XContainer parent)
                    {
                        this.xelem = xelem;
                        this.parent = parent ?? xelem.Document;
                        element_name = "upgradeData";
                        Initialize();
                    }

                    public override void Initialize()
                    {
                        // Only the helper is bound, because upgradeData declares no child
                        // wrappers.
                        _attributes = new attributes { xelem = xelem };
                    }
                }

                /// <summary>
                /// Children that may repeat are held as XWMultiElement collections.
                /// </summary>
                private XWMultiElement<X_column> _column;
                private XWMultiElement<X_referenced> _referenced;
                /// <summary>
                /// Children held as one wrapper each are built by XWElement.wrap from this element
                /// and a child name.
                /// </summary>
                private X_exclude_value _exclude_value;
                private X_postImport _postImport;
                private X_upgradeWorkingData _upgradeWorkingData;
                private XWMultiElement<X_upgradeData> _upgradeData;
                private attributes _attributes;

                public XWMultiElement<X_column> column { get { return _column; } }

                public XWMultiElement<X_referenced> referenced { get { return _referenced; } }

                public X_exclude_value exclude_value { get { return _exclude_value; } }

                public X_postImport postImport { get { return _postImport; } }

                public X_upgradeWorkingData upgradeWorkingData { get { return _upgradeWorkingData; } }

                public XWMultiElement<X_upgradeData> upgradeData { get { return _upgradeData; } }

                public attributes _ { get { return _attributes; } }

                public static implicit operator string(X_table elem)
                {
                    return elem.xelem.Value;
                }

                public X_table()
                {
                    element_name = "table";
                }

                public X_table(XContainer parent)
                {
                    this.parent = parent;
                    element_name = "table";
                }

                public X_table(XElement xelem, XContainer parent)
                {
                    this.xelem = xelem;
                    this.parent = parent ?? xelem.Document;
                    element_name = "table";
                    Initialize();
                }

                /// <summary>
                /// Binds the helper and all six child members to the current element. The
                /// collections become null when xelem is null. The three single children are passed
                /// to XWElement.wrap with xelem even when it is null. No assignment reads another,
                /// so their order does not matter.
                /// </summary>
                public override void Initialize()
                {
                    _attributes = new attributes { xelem = xelem };
                    _column = xelem == null ? null : new XWMultiElement<X_column> { xparent = xelem, child_name = "column" };
                    _referenced = xelem == null ? null : new XWMultiElement<X_referenced> { xparent = xelem, child_name = "referenced" };
                    // Unlike the collection lines above, there is no null check on xelem before
                    // this call; wrap receives xelem as it is.
                    _exclude_value = XWElement.wrap<X_exclude_value>(xelem, "exclude_value");
                    _postImport = XWElement.wrap<X_postImport>(xelem, "postImport");
                    _upgradeWorkingData = XWElement.wrap<X_upgradeWorkingData>(xelem, "upgradeWorkingData");
                    _upgradeData = xelem == null ? null : new XWMultiElement<X_upgradeData> { xparent = xelem, child_name = "upgradeData" };
                }
            }
        }

        /// <summary>
        /// Wraps the single dataUnits section of the root, which has no attributes of its own, just
        /// repeated unit children.
        /// </summary>
        public class X_dataUnits : XWElement<X_dataUnits>
        {
            /// <summary>
            /// One unit with name, caption, autoExchange and checkData attributes, and a list of
            /// table children that each carry only a name.
            /// </summary>
            public class X_unit : XWElement<X_unit>
            {
                public class attributes
                {
                    public XElement xelem;

                    public string name
                    {
                        get
                        {
                            var attr = xelem.Attribute("name");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("name", value);
                        }
                    }

                    public string caption
                    {
                        get
                        {
                            var attr = xelem.Attribute("caption");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("caption", value);
                        }
                    }

                    public string autoExchange
                    {
                        get
                        {
                            // Text only; a value such as "false" is not converted and is returned
                            // exactly as written.
                            var attr = xelem.Attribute("autoExchange");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("autoExchange", value);
                        }
                    }

                    public string checkData
                    {
                        get
                        {
                            var attr = xelem.Attribute("checkData");
                            return attr == null ? string.Empty : attr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("checkData", value);
                        }
                    }
                }

                /// <summary>
                /// Lists a table by name inside a unit. It is a separate type from X_tables.X_table
                /// and has no columns or other children.
                /// </summary>
                public class X_table : XWElement<X_table>
                {
                    public class attributes
                    {
                        public XElement xelem;

                        public string name
                        {
                            get
                            {
                                // The name is not looked up against the table definitions under
                                // tables, so a name with no matching definition still reads
                                // normally.
                                var attr = xelem.Attribute("name");
                                return attr == null ? string.Empty : attr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("name", value);
                            }
                        }
                    }

                    private attributes _attributes;

                    public attributes _ { get { return _attributes; } }

                    /// <summary>
                    /// Returns the text content of this table reference, which is "" when the
                    /// element holds only its name attribute.
                    /// </summary>
                    public static implicit operator string(X_table elem)
                    {
                        return elem.xelem.Value;
                    }

                    public X_table()
                    {
                        element_name = "table";
                    }

                    public X_table(XContainer parent)
                    {
                        this.parent = parent;
                        element_name = "table";
                    }

                    public X_table(XElement xelem, XContainer parent)
                    {
                        this.xelem = xelem;
                        this.parent = parent ?? xelem.Document;
                        element_name = "table";
                        Initialize();
                    }

                    public override void Initialize()
                    {
                        _attributes = new attributes { xelem = xelem };
                    }
                }

                private XWMultiElement<X_table> _table;
                private attributes _attributes;

                public XWMultiElement<X_table> table { get { return _table; } }

                public attributes _ { get { return _attributes; } }

                public static implicit operator string(X_unit elem)
                {
                    return elem.xelem.Value;
                }

                public X_unit()
                {
                    element_name = "unit";
                }

                public X_unit(XContainer parent)
                {
                    this.parent = parent;
                    element_name = "unit";
                }

                public X_unit(XElement xelem, XContainer parent)
                {
                    this.xelem = xelem;
                    this.parent = parent ?? xelem.Document;
                    element_name = "unit";
                    Initialize();
                }

                /// <summary>
                /// Binds the unit helper and its table collection. The collection becomes null when
                /// xelem is null, while the helper is still created.
                /// </summary>
                public override void Initialize()
                {
                    _attributes = new attributes { xelem = xelem };
                    _table = xelem == null ? null : new XWMultiElement<X_table> { xparent = xelem, child_name = "table" };
                }
            }

            /// <summary>
            /// Null after the parameterless or parent-only constructors, and when Initialize ran
            /// without an element.
            /// </summary>
            private XWMultiElement<X_unit> _unit;

            public XWMultiElement<X_unit> unit { get { return _unit; } }

            public static implicit operator string(X_dataUnits elem)
            {
                return elem.xelem.Value;
            }

            public X_dataUnits()
            {
                element_name = "dataUnits";
            }

            public X_dataUnits(XContainer parent)
            {
                this.parent = parent;
                element_name = "dataUnits";
            }

            public X_dataUnits(XElement xelem, XContainer parent)
            {
                this.xelem = xelem;
                this.parent = parent ?? xelem.Document;
                element_name = "dataUnits";
                Initialize();
            }

            /// <summary>
            /// Only the unit collection depends on the element, because dataUnits has no attributes
            /// helper.
            /// </summary>
            public override void Initialize()
            {
                _unit = xelem == null ? null : new XWMultiElement<X_unit> { xparent = xelem, child_name = "unit" };
            }
        }

        /// <summary>
        /// Root-level members, bound together in Initialize.
        /// </summary>
        private XWMultiElement<X_tables> _tables;
        private X_dataUnits _dataUnits;
        private attributes _attributes;

        public XWMultiElement<X_tables> tables { get { return _tables; } }

        public X_dataUnits dataUnits { get { return _dataUnits; } }

        public attributes _ { get { return _attributes; } }

        /// <summary>
        /// Wraps an existing root element. Passing null as parent makes the constructor fall back
        /// to xRoot.Document, so a root taken from a loaded XDocument gets that document as its
        /// parent. xRoot must not be null.
        /// </summary>
        public static X_exchange Create(XElement xRoot)
        {
            return new X_exchange(xRoot, null);
        }

        /// <summary>
        /// Uses the parent-only constructor: it records xDoc as parent but creates no element and
        /// does not call Initialize. On the returned wrapper, tables, dataUnits and _ are null
        /// until an element is assigned and Initialize runs.
        /// </summary>
        public static X_exchange CreateNew(XDocument xDoc)
        {
            return new X_exchange(xDoc);
        }

        /// <summary>
        /// Joins the text of the whole exchange tree, including that of all nested tables and
        /// units, because XElement.Value covers all descendants.
        /// </summary>
        public static implicit operator string(X_exchange elem)
        {
            return elem.xelem.Value;
        }

        public X_exchange()
        {
            element_name = "exchange";
        }

        /// <summary>
        /// Records the container but leaves xelem null and skips Initialize.
        /// </summary>
        public X_exchange(XContainer parent)
        {
            this.parent = parent;
            element_name = "exchange";
        }

        /// <summary>
        /// Reached from Create. Binding follows the same order as the nested wrappers: xelem first,
        /// then parent, then Initialize.
        /// </summary>
        public X_exchange(XElement xelem, XContainer parent)
        {
            this.xelem = xelem;
            this.parent = parent ?? xelem.Document;
            element_name = "exchange";
            Initialize();
        }

        /// <summary>
        /// Binds the version helper, the tables collection and the dataUnits wrapper to the current
        /// xelem. Run it again if xelem is replaced, so that all three follow the new element.
        /// </summary>
        public override void Initialize()
        { 
            _attributes = new attributes { xelem = xelem };
            _tables = xelem == null ? null : new XWMultiElement<X_tables> { xparent = xelem, child_name = "tables" };
            // dataUnits is read as a single child through XWElement.wrap, while tables is a
            // collection, so a second dataUnits element is not reached through this wrapper.
            _dataUnits = XWElement.wrap<X_dataUnits>(xelem, "dataUnits");
        }
    }
}
