/*
 * Shows a caller-supplied set of property objects in a WinForms PropertyGrid, grouped under
 * caller-supplied categories. The Configurator stores getter and request callbacks on the control
 * and wraps the category, property, expansion, grouping and selection refreshes in Visible
 * objects. updateCategories rebuilds categoryList. updateProperties then asks for each category's
 * properties, merges them into one PropertyHolder per property object, and refills the PropertyBag
 * that the grid shows as its selected object. The bag turns each holder into one
 * CustomPropertyDescriptor per category, and their reads and writes go back through getValue and
 * requestSetValue. Selection flows out through requestSetCurrentObject and comes in through the
 * current_object binding.
 */
using Dependency;
using FLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CymeVia.WinForms
{
    public class AppPropertyGrid : AppControl
    {
        /// <summary>
        /// Pairs a caller's category object with the CategoryAttribute the grid groups by; the
        /// attribute's name carries a tab prefix, while ToString gives the category's own text.
        /// </summary>
        internal class CategoryHolder
        {
            public object Category;
            public CategoryAttribute CategoryAttribute;
            public override string ToString()
            {
                return Category.ToString();
            }
        }

        private class Configurator : CommonConfigurator<AppPropertyGrid>
        {
            public override void List(Func<IEnumerable<object>> getCategories)
            {
                // updateProperties reads categoryList right after calling OnGet on this binding,
                // so the categories binding must be configured before the properties binding is
                // evaluated.
                Control.categories = new Visible(() => Control.updateCategories(getCategories), null);
            }

            public override void List(Func<object, IEnumerable<object>> getProperties)
            {
                Control.properties = new Visible(() => Control.updateProperties(getProperties), null);
            }

            /// <summary>
            /// Either callback may stay unset: a null getValue makes every value read as null and
            /// every value type as object, and a null requestSetValue makes edits in the grid do
            /// nothing.
            /// </summary>
            public override void value(Func<object, object> getValue)
            {
                Control.getValue = getValue;
            }

            public override void RequestSetValue(Action<object, object> requestSetValue)
            {
                Control.requestSetValue = requestSetValue;
            }

            public override void Expanded(Func<bool> isExpanded)
            {
                // Expands or collapses all grid items at once, category rows included, according
                // to isExpanded each time the binding is evaluated.
                Control.expanded = new Visible(() => Control.update(() =>
                {
                    if (isExpanded())
                        Control.Core.ExpandAllGridItems();
                    else
                        Control.Core.CollapseAllGridItems();
                }), null);
            }

            public override void Grouped(Func<bool> isGrouped)
            {
                Control.grouped = new Visible(() => Control.update(() =>
                {
                    // Categorized shows the tab-prefixed category groups, while Alphabetical lists
                    // the descriptors without groups; Refresh then makes the grid re-read the bag.
                    Control.Core.PropertySort = isGrouped() ? PropertySort.Categorized : PropertySort.Alphabetical;
                    Control.Core.Refresh();
                }), null);
            }

            public override void current_object(Func<object> currentObject)
            {
                Control.selectedProperty = new Visible(() =>
                {
                    // A null current object leaves the grid's selection as it is.
                    var c = currentObject();
                    if (c != null)
                    {
                        // Reads every grid row through the non-public gridView field and its
                        // GetAllGridEntries method via reflection, so this depends on those
                        // internal member names of PropertyGrid.
                        var gs = Control.Core.GetType().GetField("gridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Control.Core);
                        var items = (GridItemCollection)gs.GetType().InvokeMember("GetAllGridEntries", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, gs, null);
                        if (items != null)
                            foreach (GridItem item in items)
                                if (item.PropertyDescriptor != null && ((CustomPropertyDescriptor)item.PropertyDescriptor).PropertyHolder.Property == c)
                                {
                                    Control.Core.SelectedGridItem = item;
                                    break;
                                }
                    }
                }, null);
            }

            public override void request_set_current_object(Action<object> requestSetCurrentObject)
            {
                Control.requestSetCurrentObject = requestSetCurrentObject;
            }
        }

        /// <summary>
        /// The single bag the grid shows for the control's lifetime; updates clear and refill it,
        /// then call Refresh so the grid reads it again.
        /// </summary>
        readonly PropertyBag propertyBag;
        Func<object, object> getValue;
        Action<object, object> requestSetValue;
        Action<object> requestSetCurrentObject;
        Visible categories;
        Visible properties;
        Visible expanded;
        Visible grouped;
        Visible selectedProperty;
        /// <summary>
        /// Categories in the order getCategories returned them; updateProperties walks this list to
        /// ask for each category's properties.
        /// </summary>
        readonly List<CategoryHolder> categoryList = new List<CategoryHolder>();

        private IContainer components;
        private PropertyGrid Core;

        public AppPropertyGrid()
        {
            InitializeComponent();
            // Name is already AppPropertyGrid here because InitializeComponent sets it, so the bag
            // reports that as its component name.
            propertyBag = new PropertyBag(this.Name);
            Core.SelectedObject = propertyBag;
            Core.Refresh();
        }

        public override ControlConfigurator GetConfigurator()
        {
            return new Configurator() { Control = this };
        }

        void Core_SelectedGridItemChanged(object sender, SelectedGridItemChangedEventArgs e)
        {
            // Reports the newly selected property object, or null when a category row or nothing
            // is selected.
            if (requestSetCurrentObject != null)
            {
                if (e.NewSelection != null && e.NewSelection.PropertyDescriptor != null)
                    requestSetCurrentObject(((CustomPropertyDescriptor)e.NewSelection.PropertyDescriptor).PropertyHolder.Property);
                else
                    requestSetCurrentObject(null);
            }
        }

        void updateCategories(Func<IEnumerable<object>> getCategories)
        {
            // Clearing the bag first drops holders that still point at the old CategoryHolder
            // objects; the grid stays empty until updateProperties fills the bag again.
            propertyBag.Clear();
            var cats = getCategories().ToArray();
            categoryList.Clear();
            // Prefixes each name with a count of tabs that falls from cats.Length to 1: for three
            // categories A, B and C the names get three, two and one tabs. In ordinal order a tab
            // sorts below printable characters, so when category names are sorted the earlier
            // categories come first.
            categoryList.AddRange(cats.Select((cat, n) => new CategoryHolder
            {
                Category = cat,
                CategoryAttribute = new CategoryAttribute(new string('\t', cats.Length - n) + cat.ToString())
            }));
            Core.Refresh();
        }

        void updateProperties(Func<object, IEnumerable<object>> getProperties)
        {
            // categoryList is read straight after this call, so the categories binding is
            // evaluated first.
            categories.OnGet();
            // Groups by property object. A property returned under two categories gets one holder
            // whose list holds both CategoryHolders, and the bag later makes one descriptor for
            // each, so it shows once per category. The dictionary uses the objects' own equality,
            // and a property returned twice under one category adds that category twice.
            var holders = new Dictionary<object, List<CategoryHolder>>();
            foreach (var category in categoryList)
            {
                foreach (var property in getProperties(category.Category))
                {
                    List<CategoryHolder> list;
                    if (!holders.TryGetValue(property, out list))
                        holders.Add(property, list = new List<CategoryHolder>());
                    list.Add(category);
                }
            }
            propertyBag.Clear();
            foreach (var pair in holders)
                propertyBag.Add(new PropertyHolder(this, pair.Key, false, true, pair.Value));
            Core.Refresh();
            // After the rebuild the grid may have a different selected row or none, so the current
            // selection is reported back even when the user did nothing.
            if (requestSetCurrentObject != null)
            {
                var current = Core.SelectedGridItem != null && Core.SelectedGridItem.PropertyDescriptor != null
                    ? ((CustomPropertyDescriptor)Core.SelectedGridItem.PropertyDescriptor).PropertyHolder.Property
                    : null;
                requestSetCurrentObject(current);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Core = new PropertyGrid();
            this.SuspendLayout();
            // 
            // Core
            // 
            this.Core.Dock = DockStyle.Fill;
            this.Core.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.Core.HelpVisible = false;
            this.Core.Location = new Point(0, 0);
            this.Core.Name = "Core";
            this.Core.PropertySort = PropertySort.Categorized;
            this.Core.Size = new Size(408, 451);
            this.Core.TabIndex = 0;
            this.Core.ToolbarVisible = false;
            this.Core.SelectedGridItemChanged += new SelectedGridItemChangedEventHandler(this.Core_SelectedGridItemChanged);
            // 
            // AppPropertyGrid
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.Core);
            this.Name = "AppPropertyGrid";
            this.Size = new Size(408, 451);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// One property object as the grid shows it, together with the control it reads and writes
        /// through and the categories it appears under.
        /// </summary>
        public class PropertyHolder
        {
            public readonly AppPropertyGrid Control;
            public readonly object Property;
            public readonly bool ReadOnly;
            public readonly bool Visible;

            internal readonly IList<CategoryHolder> Categories;
            internal PropertyHolder(AppPropertyGrid control, object property, bool readOnly, bool visible, IList<CategoryHolder> categories)
            {
                Control = control;
                Property = property;
                ReadOnly = readOnly;
                Visible = visible;
                Categories = categories;
            }

            public override string ToString()
            {
                return Property.ToString();
            }

            /// <summary>
            /// The grid's editor follows the runtime type of the current value. For a value of 3
            /// this returns Int32; with no getter or a null value it returns object. getValue is
            /// called each time the descriptor's PropertyType is read.
            /// </summary>
            public virtual Type GetValueType()
            {
                if (Control.getValue == null)
                    return typeof(object);
                else
                {
                    var value = Control.getValue(Property);
                    if (value == null)
                        return typeof(object);
                    return value.GetType();
                }
            }
        }

        /// <summary>
        /// Returns its own type as the value type, so the grid finds the StringListConverter
        /// attribute on this class and offers that converter's list.
        /// </summary>
        [TypeConverter(typeof(StringListConverter))]
        public class StringListPropertyHolder : PropertyHolder
        {
            internal StringListPropertyHolder(AppPropertyGrid control, object property, bool readOnly, bool visible, IList<CategoryHolder> categories) : base(control, property, readOnly, visible, categories) { }

            public override Type GetValueType()
            {
                return GetType();
            }
        }

        /// <summary>
        /// Supplies a fixed drop-down list; because the values are not exclusive, the user can also
        /// type text that is not in the list.
        /// </summary>
        public class StringListConverter : StringConverter
        {
            private string[] list = new[] { "one", "two", "three", "four" };

            public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return new TypeConverter.StandardValuesCollection(list);
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return false;
            }
        }

        /// <summary>
        /// Adapts one PropertyHolder to the grid under one category; the bag creates one of these
        /// per holder and category, named by the property's ToString.
        /// </summary>
        public class CustomPropertyDescriptor : PropertyDescriptor
        {
            public readonly PropertyHolder PropertyHolder;
            readonly CategoryAttribute category;

            public CustomPropertyDescriptor(ref PropertyHolder propertyHolder, Attribute[] attrs, CategoryAttribute category) : base(propertyHolder.ToString(), attrs)
            {
                this.PropertyHolder = propertyHolder;
                this.category = category;
            }

            /// <summary>
            /// Adding the category attribute is what places this descriptor in its group.
            /// </summary>
            protected override void FillAttributes(System.Collections.IList attributeList)
            {
                attributeList.Add(category);
            }

            public override Type ComponentType
            {
                get { return typeof(AppPropertyGrid); }
            }

            public override bool IsReadOnly
            {
                get { return PropertyHolder.ReadOnly; }
            }

            public override Type PropertyType
            {
                get { return PropertyHolder.GetValueType(); }
            }

            public override bool CanResetValue(object component)
            {
                return true;
            }

            /// <summary>
            /// The component argument is ignored: every read goes to the control's getValue with
            /// the property object, so the grid shows whatever the caller reports at that moment.
            /// </summary>
            public override object GetValue(object component)
            {
                if (PropertyHolder.Control.getValue != null)
                    return PropertyHolder.Control.getValue(PropertyHolder.Property);
                else
                    return null;
            }

            /// <summary>
            /// Only forwards the edit as a request; the displayed value changes once getValue
            /// returns the new value.
            /// </summary>
            public override void SetValue(object component, object value)
            {
                if (PropertyHolder.Control.requestSetValue != null)
                    PropertyHolder.Control.requestSetValue(PropertyHolder.Property, value);
            }

            /// <summary>
            /// CanResetValue accepts a reset, but this method changes nothing.
            /// </summary>
            public override void ResetValue(object component) { }

            /// <summary>
            /// Returning false means the grid never shows the value in bold as changed from a
            /// default.
            /// </summary>
            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }

        /// <summary>
        /// Serves as the grid's selected object: through ICustomTypeDescriptor it presents its
        /// holders as properties in place of any members of its own.
        /// </summary>
        public class PropertyBag : System.Collections.CollectionBase, ICustomTypeDescriptor
        {
            readonly string componentName;

            public PropertyBag(string componentName)
            {
                this.componentName = componentName;
            }

            public void Add(PropertyHolder Value)
            {
                this.List.Add(Value);
            }

            /// <summary>
            /// Removes only the first holder whose property text equals Name, and leaves the bag
            /// unchanged when none does.
            /// </summary>
            public void Remove(String Name)
            {
                foreach (PropertyHolder prop in this.List)
                {
                    if (prop.ToString() == Name)
                    {
                        this.List.Remove(prop);
                        return;
                    }
                }
            }

            public PropertyHolder this[int index]
            {
                get { return (PropertyHolder)this.List[index]; }
                set { this.List[index] = value; }
            }

            /// <summary>
            /// Yields one descriptor per holder and category, in bag order; a holder with an empty
            /// Categories list produces none and is not shown.
            /// </summary>
            public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                var propdescList = new List<PropertyDescriptor>(this.Count);
                for (int i = 0; i < this.Count; i++)
                {
                    var prop = this[i];
                    foreach (var category in prop.Categories)
                        propdescList.Add(new CustomPropertyDescriptor(ref prop, attributes, category.CategoryAttribute));
                }
                return new PropertyDescriptorCollection(propdescList.ToArray());
            }

            PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
            {
                return GetProperties(Empty<Attribute>.Array);
            }

            AttributeCollection ICustomTypeDescriptor.GetAttributes()
            {
                return new AttributeCollection(new Attribute[] { });
            }

            String ICustomTypeDescriptor.GetClassName()
            {
                return GetType().FullName;
            }

            String ICustomTypeDescriptor.GetComponentName()
            {
                return componentName;
            }

            TypeConverter ICustomTypeDescriptor.GetConverter()
            {
                return null;
            }

            EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
            {
                return null;
            }

            PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
            {
                return null;
            }

            object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
            {
                return null;
            }

            EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
            {
                return null;
            }

            EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
            {
                return null;
            }

            /// <summary>
            /// Returning the bag makes it the component passed to the descriptors' GetValue and
            /// SetValue, which ignore it.
            /// </summary>
            object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
            {
                return this;
            }
        }
    }
}
