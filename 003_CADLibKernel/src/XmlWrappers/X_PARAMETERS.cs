/*
 * Gives typed read and write access to a PARAMETERS XML tree built with System.Xml.Linq. The tree
 * holds a list of PARAMETER entries, each with NAME, COMMENT, DEFAULT, CATEGORIES and VALUES
 * children, and a MEASUREMENTS list whose MEASUREMENT entries hold MEASURE_UNIT entries. Each
 * wrapper keeps the XElement it stands for in xelem, along with a parent container and its
 * element_name. When built around an existing element, a wrapper that has children calls
 * Initialize, which binds its child wrappers and repeated-child collections to that element.
 * Attribute accessors go to the live element on every get and set, while child wrapper fields keep
 * what Initialize found until it runs again.
 */
using System;
using System.Xml.Linq;
using XmlWrapGen;

namespace CADLibKernel.XmlWrappers
{
    /// <summary>
    /// Root wrapper. Create gives one bound to an existing element with its children wired up,
    /// while CreateNew gives one with no element bound and every child field left null.
    /// </summary>
    public class X_PARAMETERS : XWElement<X_PARAMETERS>
    {
        /// <summary>
        /// Bound to the PARAMETER children of xelem by Initialize. It stays null while the wrapper
        /// has no element, so check it before use.
        /// </summary>
        private XWMultiElement<X_PARAMETERS.X_PARAMETER> _PARAMETER;
        public XWMultiElement<X_PARAMETERS.X_PARAMETER> PARAMETER { get { return _PARAMETER; } }

        /// <summary>
        /// Set by Initialize through XWElement.wrap with the child name MEASUREMENTS. Unlike
        /// _PARAMETER, it is requested even when xelem is null, so its value in that case depends
        /// on what wrap returns.
        /// </summary>
        private X_PARAMETERS.X_MEASUREMENTS _MEASUREMENTS;
        public X_PARAMETERS.X_MEASUREMENTS MEASUREMENTS { get { return _MEASUREMENTS; } }

        /// <summary>
        /// Passes null as parent, so the constructor falls back to xRoot.Document, which is also
        /// null for an element not attached to an XDocument. A null xRoot throws
        /// NullReferenceException on that fallback before Initialize runs.
        /// </summary>
        public static X_PARAMETERS Create(XElement xRoot)
        {
            return new X_PARAMETERS(xRoot, null);
        }

        /// <summary>
        /// Uses the parent-only constructor, which accepts the XDocument as its XContainer. xelem
        /// stays unset and Initialize is not called, so PARAMETER and MEASUREMENTS are null on the
        /// returned object.
        /// </summary>
        public static X_PARAMETERS CreateNew(XDocument xDoc )
        {
            return new X_PARAMETERS(xDoc);
        }

        /// <summary>
        /// Returns null for a null wrapper or one with no element, and otherwise XElement.Value,
        /// which joins the text of all descendants. For PARAMETERS that is the text of every
        /// parameter and measurement run together with no separators, not a single field.
        /// </summary>
        public static implicit operator String(X_PARAMETERS elem)
        {
            if (elem == null || elem.xelem == null) return null;
            return ((XElement)elem.xelem).Value;
        }

        /// <summary>
        /// Only element_name is fixed here. xelem, parent and all child fields stay unset, and
        /// Initialize is not called.
        /// </summary>
        public X_PARAMETERS()
        {
            this.element_name = "PARAMETERS";
        }

        /// <summary>
        /// Records the container the element belongs under, without creating, finding or binding
        /// any element.
        /// </summary>
        public X_PARAMETERS(XContainer parent)
        {
            this.parent = parent;
            this.element_name = "PARAMETERS";
        }

        /// <summary>
        /// Order matters: xelem and parent are assigned before Initialize, because Initialize reads
        /// xelem to build the child wrappers. The ?? fallback dereferences xelem, so xelem must not
        /// be null when parent is null.
        /// </summary>
        public X_PARAMETERS(XElement xelem, XContainer parent)
        {
            this.xelem = xelem;
            this.parent = parent ?? xelem.Document;
            this.element_name = "PARAMETERS";
            this.Initialize();
        }

        /// <summary>
        /// Assigns every child field from the current xelem. Calling it again after the XML has
        /// changed rebuilds the wrappers against the new content. Otherwise the fields keep what
        /// was found at construction.
        /// </summary>
        public override void Initialize()
        {
            // Only xparent and child_name are set on the collection, so it is created even when
            // the element has no PARAMETER child yet.
            this._PARAMETER = this.xelem == null ? null : new XWMultiElement<X_PARAMETERS.X_PARAMETER>() { xparent = this.xelem, child_name = "PARAMETER" };
            this._MEASUREMENTS = XWElement.wrap<X_PARAMETERS.X_MEASUREMENTS>(this.xelem, "MEASUREMENTS");
        }

        /// <summary>
        /// Wraps one PARAMETER element. Its five child wrappers come from Initialize, and its XML
        /// attributes are read and written through the property named _.
        /// </summary>
        public class X_PARAMETER : XWElement<X_PARAMETERS.X_PARAMETER>
        {
            private X_PARAMETERS.X_PARAMETER.X_NAME _NAME;
            public X_PARAMETERS.X_PARAMETER.X_NAME NAME { get { return _NAME; } }

            private X_PARAMETERS.X_PARAMETER.X_COMMENT _COMMENT;
            public X_PARAMETERS.X_PARAMETER.X_COMMENT COMMENT { get { return _COMMENT; } }

            private X_PARAMETERS.X_PARAMETER.X_DEFAULT _DEFAULT;
            public X_PARAMETERS.X_PARAMETER.X_DEFAULT DEFAULT { get { return _DEFAULT; } }

            private X_PARAMETERS.X_PARAMETER.X_CATEGORIES _CATEGORIES;
            public X_PARAMETERS.X_PARAMETER.X_CATEGORIES CATEGORIES { get { return _CATEGORIES; } }

            private X_PARAMETERS.X_PARAMETER.X_VALUES _VALUES;
            public X_PARAMETERS.X_PARAMETER.X_VALUES VALUES { get { return _VALUES; } }

            /// <summary>
            /// Holds the same element as this wrapper, so attribute edits made through _ land
            /// directly on the PARAMETER element.
            /// </summary>
            private X_PARAMETERS.X_PARAMETER.attributes _attributes;
            public X_PARAMETERS.X_PARAMETER.attributes _ { get { return _attributes; } }

            /// <summary>
            /// For a PARAMETER, this returns the text of NAME, COMMENT, DEFAULT, every CATEGORY and
            /// every VALUE joined with no separators. Read NAME or DEFAULT instead to get a single
            /// field.
            /// </summary>
            public static implicit operator String(X_PARAMETERS.X_PARAMETER elem)
            {
                if (elem == null || elem.xelem == null) return null;
                return ((XElement)elem.xelem).Value;
            }

            public X_PARAMETER()
            {
                this.element_name = "PARAMETER";
            }

            /// <summary>
            /// Leaves xelem unset and skips Initialize, so NAME, COMMENT, DEFAULT, CATEGORIES,
            /// VALUES and _ all stay null.
            /// </summary>
            public X_PARAMETER(XContainer parent)
            {
                this.parent = parent;
                this.element_name = "PARAMETER";
            }

            /// <summary>
            /// The element and parent must be set before Initialize, which reads xelem for every
            /// child lookup and for the attributes object.
            /// </summary>
            public X_PARAMETER(XElement xelem, XContainer parent)
            {
                this.xelem = xelem;
                this.parent = parent ?? xelem.Document;
                this.element_name = "PARAMETER";
                this.Initialize();
            }

            /// <summary>
            /// The attributes object is created even when xelem is null. Its getters and setters
            /// then throw NullReferenceException on first use, so bind an element before touching
            /// _.
            /// </summary>
            public override void Initialize()
            {
                _attributes = new attributes() { xelem = this.xelem };
                // Each lookup passes the element name literally as written here, so a document
                // that spells a child differently leaves that field holding whatever wrap gives
                // for an absent child.
                this._NAME = XWElement.wrap<X_PARAMETERS.X_PARAMETER.X_NAME>(this.xelem, "NAME");
                this._COMMENT = XWElement.wrap<X_PARAMETERS.X_PARAMETER.X_COMMENT>(this.xelem, "COMMENT");
                this._DEFAULT = XWElement.wrap<X_PARAMETERS.X_PARAMETER.X_DEFAULT>(this.xelem, "DEFAULT");
                this._CATEGORIES = XWElement.wrap<X_PARAMETERS.X_PARAMETER.X_CATEGORIES>(this.xelem, "CATEGORIES");
                this._VALUES = XWElement.wrap<X_PARAMETERS.X_PARAMETER.X_VALUES>(this.xelem, "VALUES");
            }

            /// <summary>
            /// A plain accessor over xelem with no caching: each get reads the attribute afresh and
            /// each set writes at once. Getters return string.Empty when the attribute is absent,
            /// so an absent attribute and an empty one read the same. Values are raw strings with
            /// no parsing or checking.
            /// </summary>
            public class attributes
            {
                /// <summary>
                /// Must be assigned before any property is used, because every accessor
                /// dereferences it.
                /// </summary>
                public XElement xelem;

                public string type
                {
                    get
                    {
                        // XElement.Attribute returns null when no attribute has this name, and
                        // that case is mapped to string.Empty on the next line.
                        var xattr = xelem.Attribute("type");
                        if (xattr == null) return string.Empty;
                        return xattr.Value;
                    }
                    set
                    {
                        // XElement.SetAttributeValue removes the attribute when given null and
                        // otherwise adds or replaces it. Assigning null and then reading therefore
                        // gives string.Empty rather than null.
                        xelem.SetAttributeValue("type", value);
                    }
                }


                /// <summary>
                /// The XML attribute is found by the literal string inside this accessor, not by
                /// the property name. Renaming the property keeps existing files readable, but
                /// editing the string does not.
                /// </summary>
                public string prescision
                {
                    get
                    {
                        var xattr = xelem.Attribute("prescision");
                        if (xattr == null) return string.Empty;
                        return xattr.Value;
                    }
                    set
                    {
                        xelem.SetAttributeValue("prescision", value);
                    }
                }


                /// <summary>
                /// The @ lets the C# keyword readonly serve as a property name, while the XML
                /// attribute it maps to is plain readonly. The value is not turned into a bool
                /// here, so callers get the raw text.
                /// </summary>
                public string @readonly
                {
                    get
                    {
                        var xattr = xelem.Attribute("readonly");
                        if (xattr == null) return string.Empty;
                        return xattr.Value;
                    }
                    set
                    {
                        xelem.SetAttributeValue("readonly", value);
                    }
                }


                /// <summary>
                /// Read and written as text, so any numeric meaning is left to the caller to parse.
                /// </summary>
                public string accuracy
                {
                    get
                    {
                        var xattr = xelem.Attribute("accuracy");
                        if (xattr == null) return string.Empty;
                        return xattr.Value;
                    }
                    set
                    {
                        xelem.SetAttributeValue("accuracy", value);
                    }
                }


                /// <summary>
                /// Stored as text like the other attributes. Nothing here checks it against type or
                /// against the DEFAULT and VALUES content.
                /// </summary>
                public string valueType
                {
                    get
                    {
                        var xattr = xelem.Attribute("valueType");
                        if (xattr == null) return string.Empty;
                        return xattr.Value;
                    }
                    set
                    {
                        xelem.SetAttributeValue("valueType", value);
                    }
                }


                /// <summary>
                /// Read independently of sysNameMeasureUnit. Nothing in this file ties either value
                /// to any MEASUREMENT or MEASURE_UNIT SysName.
                /// </summary>
                public string sysNameMeasureUnitBase
                {
                    get
                    {
                        var xattr = xelem.Attribute("sysNameMeasureUnitBase");
                        if (xattr == null) return string.Empty;
                        return xattr.Value;
                    }
                    set
                    {
                        xelem.SetAttributeValue("sysNameMeasureUnitBase", value);
                    }
                }


                /// <summary>
                /// Absent and empty read the same here, so a caller cannot tell an unset unit from
                /// one set to an empty string.
                /// </summary>
                public string sysNameMeasureUnit
                {
                    get
                    {
                        var xattr = xelem.Attribute("sysNameMeasureUnit");
                        if (xattr == null) return string.Empty;
                        return xattr.Value;
                    }
                    set
                    {
                        xelem.SetAttributeValue("sysNameMeasureUnit", value);
                    }
                }
            }

            /// <summary>
            /// Leaf wrapper for NAME with no child fields and no attributes. Its element-bound
            /// constructor does not call Initialize, and its text is read through the implicit
            /// string conversion.
            /// </summary>
            public class X_NAME : XWElement<X_PARAMETERS.X_PARAMETER.X_NAME>
            {
                /// <summary>
                /// Returns null only for a null or unbound wrapper. A bound but empty NAME element
                /// gives string.Empty, because XElement.Value of an element with no text is empty.
                /// </summary>
                public static implicit operator String(X_PARAMETERS.X_PARAMETER.X_NAME elem)
                {
                    if (elem == null || elem.xelem == null) return null;
                    return ((XElement)elem.xelem).Value;
                }

                public X_NAME()
                {
                    this.element_name = "NAME";
                }

                public X_NAME(XContainer parent)
                {
                    this.parent = parent;
                    this.element_name = "NAME";
                }

                /// <summary>
                /// parent falls back to the element's document, which is null for a detached
                /// element. A null xelem with a null parent throws here.
                /// </summary>
                public X_NAME(XElement xelem, XContainer parent)
                {
                    this.xelem = xelem;
                    this.parent = parent ?? xelem.Document;
                    this.element_name = "NAME";
                }
            }

            /// <summary>
            /// Same leaf shape as X_NAME. It is a separate type from the COMMENT wrapper nested in
            /// X_VALUE, even though both wrap elements named COMMENT.
            /// </summary>
            public class X_COMMENT : XWElement<X_PARAMETERS.X_PARAMETER.X_COMMENT>
            {
                public static implicit operator String(X_PARAMETERS.X_PARAMETER.X_COMMENT elem)
                {
                    if (elem == null || elem.xelem == null) return null;
                    return ((XElement)elem.xelem).Value;
                }

                public X_COMMENT()
                {
                    this.element_name = "COMMENT";
                }

                public X_COMMENT(XContainer parent)
                {
                    this.parent = parent;
                    this.element_name = "COMMENT";
                }

                public X_COMMENT(XElement xelem, XContainer parent)
                {
                    this.xelem = xelem;
                    this.parent = parent ?? xelem.Document;
                    this.element_name = "COMMENT";
                }
            }

            /// <summary>
            /// Holds the DEFAULT element's text as a string. Nothing here compares it with the
            /// VALUES entries or with the valueType attribute.
            /// </summary>
            public class X_DEFAULT : XWElement<X_PARAMETERS.X_PARAMETER.X_DEFAULT>
            {
                public static implicit operator String(X_PARAMETERS.X_PARAMETER.X_DEFAULT elem)
                {
                    if (elem == null || elem.xelem == null) return null;
                    return ((XElement)elem.xelem).Value;
                }

                public X_DEFAULT()
                {
                    this.element_name = "DEFAULT";
                }

                public X_DEFAULT(XContainer parent)
                {
                    this.parent = parent;
                    this.element_name = "DEFAULT";
                }

                /// <summary>
                /// Like the other leaf classes, this does not call Initialize, since X_DEFAULT has
                /// no children to bind.
                /// </summary>
                public X_DEFAULT(XElement xelem, XContainer parent)
                {
                    this.xelem = xelem;
                    this.parent = parent ?? xelem.Document;
                    this.element_name = "DEFAULT";
                }
            }

            /// <summary>
            /// Container for CATEGORY children. Like the root, it builds its collection only when
            /// bound to an element.
            /// </summary>
            public class X_CATEGORIES : XWElement<X_PARAMETERS.X_PARAMETER.X_CATEGORIES>
            {
                private XWMultiElement<X_PARAMETERS.X_PARAMETER.X_CATEGORIES.X_CATEGORY> _CATEGORY;
                public XWMultiElement<X_PARAMETERS.X_PARAMETER.X_CATEGORIES.X_CATEGORY> CATEGORY { get { return _CATEGORY; } }

                /// <summary>
                /// Joins the text of all CATEGORY children. For example, CATEGORIES holding
                /// CATEGORY A and CATEGORY B converts to AB.
                /// </summary>
                public static implicit operator String(X_PARAMETERS.X_PARAMETER.X_CATEGORIES elem)
                {
                    if (elem == null || elem.xelem == null) return null;
                    return ((XElement)elem.xelem).Value;
                }

                public X_CATEGORIES()
                {
                    this.element_name = "CATEGORIES";
                }

                public X_CATEGORIES(XContainer parent)
                {
                    this.parent = parent;
                    this.element_name = "CATEGORIES";
                }

                public X_CATEGORIES(XElement xelem, XContainer parent)
                {
                    this.xelem = xelem;
                    this.parent = parent ?? xelem.Document;
                    this.element_name = "CATEGORIES";
                    // Runs after xelem is set. The other two constructors skip it and leave
                    // CATEGORY null.
                    this.Initialize();
                }

                public override void Initialize()
                {
                    // When xelem is null, CATEGORY stays null instead of becoming an empty
                    // collection, so callers must check for null first.
                    this._CATEGORY = this.xelem == null ? null : new XWMultiElement<X_PARAMETERS.X_PARAMETER.X_CATEGORIES.X_CATEGORY>() { xparent = this.xelem, child_name = "CATEGORY" };
                }

                /// <summary>
                /// One CATEGORY entry: its text is read through the implicit conversion, and its
                /// order and categoryOrder attributes through _.
                /// </summary>
                public class X_CATEGORY : XWElement<X_PARAMETERS.X_PARAMETER.X_CATEGORIES.X_CATEGORY>
                {
                    private X_PARAMETERS.X_PARAMETER.X_CATEGORIES.X_CATEGORY.attributes _attributes;
                    public X_PARAMETERS.X_PARAMETER.X_CATEGORIES.X_CATEGORY.attributes _ { get { return _attributes; } }

                    public static implicit operator String(X_PARAMETERS.X_PARAMETER.X_CATEGORIES.X_CATEGORY elem)
                    {
                        if (elem == null || elem.xelem == null) return null;
                        return ((XElement)elem.xelem).Value;
                    }

                    public X_CATEGORY()
                    {
                        this.element_name = "CATEGORY";
                    }

                    public X_CATEGORY(XContainer parent)
                    {
                        this.parent = parent;
                        this.element_name = "CATEGORY";
                    }

                    public X_CATEGORY(XElement xelem, XContainer parent)
                    {
                        this.xelem = xelem;
                        this.parent = parent ?? xelem.Document;
                        this.element_name = "CATEGORY";
                        // Without this call _ would stay null for a bound CATEGORY, because only
                        // Initialize creates the attributes object.
                        this.Initialize();
                    }

                    public override void Initialize()
                    {
                        // A fresh attributes object is made on each call and bound to the current
                        // xelem, even when xelem is null.
                        _attributes = new attributes() { xelem = this.xelem };
                    }

                    /// <summary>
                    /// order and categoryOrder come back as strings. Sorting on them directly gives
                    /// text order, for example 10 before 9, unless the caller parses them first.
                    /// </summary>
                    public class attributes
                    {
                        public XElement xelem;

                        public string order
                        {
                            get
                            {
                                var xattr = xelem.Attribute("order");
                                if (xattr == null) return string.Empty;
                                return xattr.Value;
                            }
                            set
                            {
                                // A null value removes the order attribute, after which the getter
                                // returns string.Empty.
                                xelem.SetAttributeValue("order", value);
                            }
                        }


                        public string categoryOrder
                        {
                            get
                            {
                                var xattr = xelem.Attribute("categoryOrder");
                                if (xattr == null) return string.Empty;
                                return xattr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("categoryOrder", value);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Container for VALUE children, each of which has its own DATA and COMMENT wrappers.
            /// </summary>
            public class X_VALUES : XWElement<X_PARAMETERS.X_PARAMETER.X_VALUES>
            {
                private XWMultiElement<X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE> _VALUE;
                public XWMultiElement<X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE> VALUE { get { return _VALUE; } }

                public static implicit operator String(X_PARAMETERS.X_PARAMETER.X_VALUES elem)
                {
                    if (elem == null || elem.xelem == null) return null;
                    return ((XElement)elem.xelem).Value;
                }

                public X_VALUES()
                {
                    this.element_name = "VALUES";
                }

                public X_VALUES(XContainer parent)
                {
                    this.parent = parent;
                    this.element_name = "VALUES";
                }

                public X_VALUES(XElement xelem, XContainer parent)
                {
                    this.xelem = xelem;
                    this.parent = parent ?? xelem.Document;
                    this.element_name = "VALUES";
                    // The collection exists only after this call, so VALUE is null when the
                    // wrapper was built without an element.
                    this.Initialize();
                }

                public override void Initialize()
                {
                    // Only VALUE children directly under this VALUES element belong to this
                    // collection's parent, so a parameter's values never mix with another
                    // parameter's.
                    this._VALUE = this.xelem == null ? null : new XWMultiElement<X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE>() { xparent = this.xelem, child_name = "VALUE" };
                }

                /// <summary>
                /// One VALUE entry. Its DATA and COMMENT children are bound once by Initialize.
                /// </summary>
                public class X_VALUE : XWElement<X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE>
                {
                    private X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE.X_DATA _DATA;
                    public X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE.X_DATA DATA { get { return _DATA; } }

                    private X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE.X_COMMENT _COMMENT;
                    public X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE.X_COMMENT COMMENT { get { return _COMMENT; } }

                    /// <summary>
                    /// A VALUE with DATA 5 and COMMENT x converts to 5x, so read DATA to get the
                    /// value alone.
                    /// </summary>
                    public static implicit operator String(X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE elem)
                    {
                        if (elem == null || elem.xelem == null) return null;
                        return ((XElement)elem.xelem).Value;
                    }

                    public X_VALUE()
                    {
                        this.element_name = "VALUE";
                    }

                    public X_VALUE(XContainer parent)
                    {
                        this.parent = parent;
                        this.element_name = "VALUE";
                    }

                    public X_VALUE(XElement xelem, XContainer parent)
                    {
                        this.xelem = xelem;
                        this.parent = parent ?? xelem.Document;
                        this.element_name = "VALUE";
                        this.Initialize();
                    }

                    /// <summary>
                    /// DATA and COMMENT are looked up under this VALUE element only, so this
                    /// COMMENT never picks up the parameter-level COMMENT.
                    /// </summary>
                    public override void Initialize()
                    {
                        this._DATA = XWElement.wrap<X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE.X_DATA>(this.xelem, "DATA");
                        this._COMMENT = XWElement.wrap<X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE.X_COMMENT>(this.xelem, "COMMENT");
                    }

                    /// <summary>
                    /// Leaf wrapper for a value's DATA text. There is no typed conversion, so the
                    /// text is returned as stored.
                    /// </summary>
                    public class X_DATA : XWElement<X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE.X_DATA>
                    {
                        public static implicit operator String(X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE.X_DATA elem)
                        {
                            if (elem == null || elem.xelem == null) return null;
                            return ((XElement)elem.xelem).Value;
                        }

                        public X_DATA()
                        {
                            this.element_name = "DATA";
                        }

                        public X_DATA(XContainer parent)
                        {
                            this.parent = parent;
                            this.element_name = "DATA";
                        }

                        /// <summary>
                        /// No Initialize call, since DATA has no children or attributes to bind.
                        /// </summary>
                        public X_DATA(XElement xelem, XContainer parent)
                        {
                            this.xelem = xelem;
                            this.parent = parent ?? xelem.Document;
                            this.element_name = "DATA";
                        }
                    }

                    /// <summary>
                    /// The per-value COMMENT wrapper, a distinct nested type from
                    /// X_PARAMETER.X_COMMENT.
                    /// </summary>
                    public class X_COMMENT : XWElement<X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE.X_COMMENT>
                    {
                        public static implicit operator String(X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE.X_COMMENT elem)
                        {
                            if (elem == null || elem.xelem == null) return null;
                            return ((XElement)elem.xelem).Value;
                        }

                        public X_COMMENT()
                        {
                            this.element_name = "COMMENT";
                        }

                        public X_COMMENT(XContainer parent)
                        {
                            this.parent = parent;
                            this.element_name = "COMMENT";
                        }

                        public X_COMMENT(XElement xelem, XContainer parent)
                        {
                            this.xelem = xelem;
                            this.parent = parent ?? xelem.Document;
                            this.element_name = "COMMENT";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Container for the MEASUREMENT list, reached from the root through the MEASUREMENTS
        /// property.
        /// </summary>
        public class X_MEASUREMENTS : XWElement<X_PARAMETERS.X_MEASUREMENTS>
        {
            private XWMultiElement<X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT> _MEASUREMENT;
            public XWMultiElement<X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT> MEASUREMENT { get { return _MEASUREMENT; } }

            public static implicit operator String(X_PARAMETERS.X_MEASUREMENTS elem)
            {
                if (elem == null || elem.xelem == null) return null;
                return ((XElement)elem.xelem).Value;
            }

            public X_MEASUREMENTS()
            {
                this.element_name = "MEASUREMENTS";
            }

            public X_MEASUREMENTS(XContainer parent)
            {
                this.parent = parent;
                this.element_name = "MEASUREMENTS";
            }

            public X_MEASUREMENTS(XElement xelem, XContainer parent)
            {
                this.xelem = xelem;
                this.parent = parent ?? xelem.Document;
                this.element_name = "MEASUREMENTS";
                // Initialize needs xelem already set in order to build the MEASUREMENT collection.
                this.Initialize();
            }

            public override void Initialize()
            {
                // Left null when xelem is null, the same rule as the PARAMETER and CATEGORY
                // collections.
                this._MEASUREMENT = this.xelem == null ? null : new XWMultiElement<X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT>() { xparent = this.xelem, child_name = "MEASUREMENT" };
            }

            /// <summary>
            /// One measurement group: the SysName and Caption attributes are reached through _, and
            /// any number of MEASURE_UNIT children through MEASURE_UNIT.
            /// </summary>
            public class X_MEASUREMENT : XWElement<X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT>
            {
                private XWMultiElement<X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT.X_MEASURE_UNIT> _MEASURE_UNIT;
                public XWMultiElement<X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT.X_MEASURE_UNIT> MEASURE_UNIT { get { return _MEASURE_UNIT; } }

                private X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT.attributes _attributes;
                public X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT.attributes _ { get { return _attributes; } }

                public static implicit operator String(X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT elem)
                {
                    if (elem == null || elem.xelem == null) return null;
                    return ((XElement)elem.xelem).Value;
                }

                public X_MEASUREMENT()
                {
                    this.element_name = "MEASUREMENT";
                }

                public X_MEASUREMENT(XContainer parent)
                {
                    this.parent = parent;
                    this.element_name = "MEASUREMENT";
                }

                public X_MEASUREMENT(XElement xelem, XContainer parent)
                {
                    this.xelem = xelem;
                    this.parent = parent ?? xelem.Document;
                    this.element_name = "MEASUREMENT";
                    this.Initialize();
                }

                /// <summary>
                /// _attributes is created even without an element, so _ is non-null after
                /// Initialize, but its accessors still need xelem set. _MEASURE_UNIT stays null in
                /// that case.
                /// </summary>
                public override void Initialize()
                {
                    _attributes = new attributes() { xelem = this.xelem };
                    this._MEASURE_UNIT = this.xelem == null ? null : new XWMultiElement<X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT.X_MEASURE_UNIT>() { xparent = this.xelem, child_name = "MEASURE_UNIT" };
                }

                /// <summary>
                /// Reads and writes SysName and Caption on the MEASUREMENT element itself,
                /// returning string.Empty for an absent attribute.
                /// </summary>
                public class attributes
                {
                    public XElement xelem;

                    /// <summary>
                    /// Nothing here enforces uniqueness, so two MEASUREMENT entries may carry the
                    /// same SysName.
                    /// </summary>
                    public string SysName
                    {
                        get
                        {
                            var xattr = xelem.Attribute("SysName");
                            if (xattr == null) return string.Empty;
                            return xattr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("SysName", value);
                        }
                    }


                    public string Caption
                    {
                        get
                        {
                            var xattr = xelem.Attribute("Caption");
                            if (xattr == null) return string.Empty;
                            return xattr.Value;
                        }
                        set
                        {
                            xelem.SetAttributeValue("Caption", value);
                        }
                    }
                }

                /// <summary>
                /// One unit entry whose data is held in attributes reached through _. Any element
                /// text comes through the implicit conversion.
                /// </summary>
                public class X_MEASURE_UNIT : XWElement<X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT.X_MEASURE_UNIT>
                {
                    private X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT.X_MEASURE_UNIT.attributes _attributes;
                    public X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT.X_MEASURE_UNIT.attributes _ { get { return _attributes; } }

                    public static implicit operator String(X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT.X_MEASURE_UNIT elem)
                    {
                        if (elem == null || elem.xelem == null) return null;
                        return ((XElement)elem.xelem).Value;
                    }

                    public X_MEASURE_UNIT()
                    {
                        this.element_name = "MEASURE_UNIT";
                    }

                    public X_MEASURE_UNIT(XContainer parent)
                    {
                        this.parent = parent;
                        this.element_name = "MEASURE_UNIT";
                    }

                    public X_MEASURE_UNIT(XElement xelem, XContainer parent)
                    {
                        this.xelem = xelem;
                        this.parent = parent ?? xelem.Document;
                        this.element_name = "MEASURE_UNIT";
                        // Builds _ for this MEASURE_UNIT. Without it, _ would be null on a bound
                        // unit.
                        this.Initialize();
                    }

                    public override void Initialize()
                    {
                        _attributes = new attributes() { xelem = this.xelem };
                    }

                    /// <summary>
                    /// Coefficient, ToBaseFunction and FromBaseFunction come back as stored text.
                    /// This class does no number parsing and no evaluation of them.
                    /// </summary>
                    public class attributes
                    {
                        public XElement xelem;

                        /// <summary>
                        /// Same attribute name as MEASUREMENT's SysName, but it is read from the
                        /// MEASURE_UNIT element, so the two values are independent.
                        /// </summary>
                        public string SysName
                        {
                            get
                            {
                                var xattr = xelem.Attribute("SysName");
                                if (xattr == null) return string.Empty;
                                return xattr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("SysName", value);
                            }
                        }


                        public string LongName
                        {
                            get
                            {
                                var xattr = xelem.Attribute("LongName");
                                if (xattr == null) return string.Empty;
                                return xattr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("LongName", value);
                            }
                        }


                        public string ShortName
                        {
                            get
                            {
                                var xattr = xelem.Attribute("ShortName");
                                if (xattr == null) return string.Empty;
                                return xattr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("ShortName", value);
                            }
                        }


                        /// <summary>
                        /// Returned as a string. Callers that need a number must parse it
                        /// themselves, and an absent attribute gives string.Empty, which is not a
                        /// number.
                        /// </summary>
                        public string Coefficient
                        {
                            get
                            {
                                var xattr = xelem.Attribute("Coefficient");
                                if (xattr == null) return string.Empty;
                                return xattr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("Coefficient", value);
                            }
                        }


                        public string Comment
                        {
                            get
                            {
                                var xattr = xelem.Attribute("Comment");
                                if (xattr == null) return string.Empty;
                                return xattr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("Comment", value);
                            }
                        }


                        /// <summary>
                        /// Kept as raw text. The conversion between units is not performed anywhere
                        /// in this file.
                        /// </summary>
                        public string ToBaseFunction
                        {
                            get
                            {
                                var xattr = xelem.Attribute("ToBaseFunction");
                                if (xattr == null) return string.Empty;
                                return xattr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("ToBaseFunction", value);
                            }
                        }


                        public string FromBaseFunction
                        {
                            get
                            {
                                var xattr = xelem.Attribute("FromBaseFunction");
                                if (xattr == null) return string.Empty;
                                return xattr.Value;
                            }
                            set
                            {
                                xelem.SetAttributeValue("FromBaseFunction", value);
                            }
                        }
                    }
                }
            }
        }
    }
}
