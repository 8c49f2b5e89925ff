/*
 * Wraps LINQ to XML elements in typed objects. The static wrap helper finds the first child of a
 * given name under a container, stores it with the name and container in a new wrapper, then calls
 * Initialize. The generic subclass adds null-guarded access and creation of a missing single
 * element. XWMultiElement exposes all same-named children of one parent as wrappers and adds new
 * ones. A null xelem means the element is absent, so Initialize overrides and callers must handle
 * that state.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Linq;

namespace XmlWrapGen
{
    // the Based Class generated for elements
    public abstract class XWElement
    {
        /// <summary>
        /// Container that wrap searched and that Create appends to; null only when wrap received a
        /// null parent.
        /// </summary>
        protected internal XContainer parent;
        protected internal XElement xelem;
        /// <summary>
        /// Tag name kept so Create can build the element later if it was absent.
        /// </summary>
        protected internal String element_name;

        public override string ToString()
        {
            if (xelem == null)
                return null;

            return xelem.ToString();
        }

        public String Value
        {
            get
            {
                if (xelem == null)
                    return null;

                return xelem.Value;
            }
        }

        public bool Exists { get { return xelem != null; } }


        public virtual void Initialize()
        {
        }

        protected internal static T wrap<T>(XContainer parent, string elem) where T : XWElement, new()
        {
            // Element returns the first matching child or null, so a missing element still yields
            // a wrapper, with Exists false.
            XElement xe = parent != null ? parent.Element(elem) : null;

            var r = new T();
            r.xelem = xe;
            r.element_name = elem;
            r.parent = parent;

            ((XWElement)r).Initialize();
            return r;
        }

    }


    public abstract class XWElement<T> : XWElement where T : XWElement<T>, new()
    {
        public void With(Action<T> action)
        {
            if (xelem != null)
            {
                action(((T)this));
            }
        }

        public U From<U>(Func<T, U> eval)
        {
            if (xelem != null)
            {
                return eval(((T)this));
            }
            // For a missing element this gives null for reference types and 0 for int.
            return default(U);
        }

        public T Create(String value = null)
        {
            if (xelem != null)
                throw new InvalidOperationException("Singular element already exists");

            xelem = new XElement(element_name, value);
            parent.Add(xelem);
            // Initialize runs again now that the element exists, so overrides can rebuild state
            // that was created while xelem was null.
            Initialize();

            return ((T)this);
        }
    }



    public class XWMultiElement<TElement> : IEnumerable<TElement> where TElement : XWElement, new()
    {
        public XElement xparent;
        public String child_name;

        /// <summary>
        /// The new element is not attached to xparent; pass the wrapper to Add(TElement) to insert
        /// it.
        /// </summary>
        public TElement Create(String value = null)
        {
            var xe_new = new XElement(child_name, value);
            var elem_new = new TElement();
            elem_new.xelem = xe_new;
            elem_new.parent = xparent;
            elem_new.Initialize();
            return elem_new;
        }

        public TElement Add(String value = null)
        {
            var xe_new = new XElement(child_name, value);
            xparent.Add(xe_new);
            var elem_new = new TElement();
            elem_new.xelem = xe_new;
            elem_new.parent = xparent;
            elem_new.Initialize();
            return elem_new;
        }

        public TElement Add(TElement elem)
        {
            // If elem.xelem already has a parent, LINQ to XML inserts a copy, and the returned
            // wrapper still refers to the original.
            xparent.Add(elem.xelem);
            return elem;
        }

        public IEnumerator<TElement> GetEnumerator()
        {
            // Lazy: each enumeration builds fresh wrappers and calls Initialize on each, so it
            // sees the children xparent has at that time.
            return xparent.Elements(child_name).Select(xe =>
            {
                var e = new TElement();
                e.xelem = xe;
                e.parent = xparent;
                e.Initialize();
                return e;
            }).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

}
