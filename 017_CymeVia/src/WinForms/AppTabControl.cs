/*
 * Binds a WinForms TabControl to a model. The Configurator receives callbacks for the page list,
 * page text, hidden flag, current index and selection requests, and stores them on the control.
 * Each page created in the designer is paired with one list item and tagged with a TabPageHolder,
 * which keeps that page's text and hidden state current. updateTabs then matches pages to items by
 * identity, inserting and removing pages as needed, and selection flows both ways through
 * selectedTab and requestSelectTab. The text and Hidden callbacks must be configured before List
 * runs, because each holder reads them only in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using Dependency;
using FLib;
using System.Drawing;
using NExtensions;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using DependencyCollections;

namespace CymeVia.WinForms
{
    [Designer(typeof(AppTabControl.AppTabControlDesigner))]
    public class AppTabControl : AppControl, IControl
    {
        #region class TabPageHolder

        /// <summary>
        /// Ties one TabPage to its model item. The page's Tag points back to this holder, so
        /// updateTabs can recover the item from a page.
        /// </summary>
        class TabPageHolder : IDisposable
        {
            public readonly AppTabControl TabControl;

            public readonly object Item;

            public readonly TabPage TabPage;

            Visible text;

            Visible hidden;

            bool isHidden;

            public bool IsHidden { get { return isHidden; } }

            public TabPageHolder(AppTabControl tabControl, object item, TabPage tabPage)
            {
                TabControl = tabControl;

                Item = item;

                TabPage = tabPage;

                // The text updater is created only through getPageText.Do, using the function set
                // at construction time; a later call to the Configurator's text does not reach
                // existing holders.
                tabControl.getPageText.Do(gpt =>
                {
                    text = new Visible(updateText);
                });

                isHidden = false;

                tabControl.getHidden.Do(gh =>
                {    
                    hidden = new Visible(updateHidden);
                });
            }

            void updateText()
            {
                TabControl.update(() => TabControl.getPageText.Do(gpt => TabPage.Text = gpt(Item)));
            }

            /// <summary>
            /// Hidden pages are detached from Core.TabPages rather than made invisible. A page
            /// shown again is appended at the end of the collection, and isHidden changes only when
            /// the collection actually changes.
            /// </summary>
            void updateHidden()
            {
                TabControl.update(() => 
                    TabControl.getHidden.Do(gh => 
                        {
                            if (gh(Item))
                                { if (TabControl.Core.TabPages.Contains(TabPage)) { TabControl.Core.TabPages.Remove(TabPage); isHidden = true; } }
                            else
                                { if (!TabControl.Core.TabPages.Contains(TabPage)) { TabControl.Core.TabPages.Add(TabPage); isHidden = false; } }
                        }));
            }

            /// <summary>
            /// Either updater may be null, because each one is created only when its function was
            /// configured before the holder was built.
            /// </summary>
            public void Dispose()
            {
                if (text != null) text.Dispose();
                if (hidden != null) hidden.Dispose();
            }
        }


        #endregion

        #region class Configurator

        class Configurator : CommonConfigurator<AppTabControl>
        {
            /// <summary>
            /// Pairs the designer's pages with getList() by position, so the list must be in page
            /// order; Zip stops at the shorter sequence. Each holder is then keyed by its item, and
            /// Dictionary.Add throws if two pages carry the same item.
            /// </summary>
            public override void List(Action<DesignTimeItem> addItem, Func<IEnumerable<object>> getList)
            {
                Control.tabs = new Visible(() => Control.updateTabs(getList));

                Control.Core.TabPages.Cast<TabPage>().Select(tab => new DesignTimeItem { Name = tab.Name, Text = tab.Text }).Iter(addItem);

                Control.Core.TabPages.Cast<TabPage>().Zip(getList(), (col1, col2) => col1.Tuple(col2)).Iter(col =>
                {
                    col.Item1.Tag = new TabPageHolder(Control, col.Item2, col.Item1);
                });

                Control.Core.TabPages.Cast<TabPage>().Iter(tab => 
                    Control.tabPageHolders.Add(((TabPageHolder)tab.Tag).Item, (TabPageHolder)tab.Tag));
            }

            public override void text(Func<object, string> getText)
            {
                Control.getPageText = (optref<Func<object, string>>)getText;
            }

            public override void Hidden(Func<object, bool> hidden)
            {
                Control.getHidden = (optref<Func<object, bool>>)hidden;
            }

            public override void current_object(Func<object> currentObject)
            {
                // The current object must be a boxed int, because it is cast to int and used
                // directly as SelectedIndex.
                Control.selectedTab = new Visible(() => Control.updateSelectedIndex(() => (int)currentObject()));
            }

            public override void request_set_current_object(Action<object> requestSetCurrentObject)
            {
                // The selected index is passed back boxed as the object to select, matching the
                // int that current_object expects.
                Control.requestSelectTab = index => requestSetCurrentObject(index);
            }
        }
        #endregion

        /// <summary>
        /// Maps each model item to its holder and is filled only by Configurator.List. Every item
        /// returned by the tab list must be present here, or the lookups in updateTabs throw
        /// KeyNotFoundException.
        /// </summary>
        readonly Dictionary<object, TabPageHolder> tabPageHolders = new Dictionary<object, TabPageHolder>();

        optref<Func<object, string>> getPageText;

        optref<Func<object, bool>> getHidden;

        Action<int> requestSelectTab;

        Visible selectedTab;

        Visible tabs;

        bool showTabs = true;
        Size saveTabSize;
        TabSizeMode saveSizeMode;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl Core;

        public AppTabControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Content serialization lets the designer write out the inner TabControl's pages as part
        /// of this control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TabControl TabControl { get { return Core; } set { Core = value; } }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(TabAlignment.Top)]
        public TabAlignment Alignment { get { return Core.Alignment; } set { Core.Alignment = value; } }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(true)]
        public bool ShowTabs { get { return showTabs; } set {
            // Hiding the tabs shrinks their headers to a fixed 0x1 size. The previous size mode
            // and item size are saved first and restored when the tabs are shown again. Because
            // the default is true and the setter acts only on a change, every restore follows a
            // save.
            if (showTabs != value)
            {
                if (value)
                {
                    Core.SizeMode = saveSizeMode;
                    Core.ItemSize = saveTabSize;
                }
                else
                {
                    saveSizeMode = Core.SizeMode;
                    saveTabSize = Core.ItemSize;

                    Core.SizeMode = TabSizeMode.Fixed;
                    Core.ItemSize = new Size(0, 1);
                }
                showTabs = value;
            }
            }
        }

        /// <summary>
        /// User tab switches are reported only while events are enabled and a selection callback
        /// exists; requestSelectTab stays null until request_set_current_object runs.
        /// </summary>
        void selectedIndexChanged(object sender, EventArgs e)
        {
            if (events_enabled)
            {
                if (requestSelectTab != null) 
                    requestSelectTab(Core.SelectedIndex); 
            }
        }

        void updateSelectedIndex(Func<int> getSelectedIndex)
        {
            if (Visible)
            {
                update(() => Core.SelectedIndex = getSelectedIndex());
            }
        }

        /// <summary>
        /// Hidden items are filtered out before matching, so their pages, which the holder has
        /// already removed, are not put back. Both sides are keyed by ToString(): an item's id is
        /// its own string, and a page's id is the string of the item in its holder. Two items whose
        /// strings are equal fail the uniqueness assertion.
        /// </summary>
        void updateTabs(Func<IEnumerable<object>> getTabs)
        {
            if (Visible)
            {
                update(() =>
                {
                    int offset = 0;

                    var items = assertSubcontrolsUnique(
                        getTabs().Where(tab => !tabPageHolders[tab].IsHidden),
                        "Tab pages should have unique identities. Identity of a page is defined by its ToString() value."); 

                    Func<object, string> getItemId = tabPage => tabPage.ToString();
                    var tabs = Core.TabPages.OfType<TabPage>();
                    Func<TabPage, string> getTabId = tabPage => ((TabPageHolder)tabPage.Tag).Item.ToString();

                    DependentList.StableUpdate(offset, items,

                        getItemId, tabs, getTabId,

                        item => tabPageHolders[item].TabPage,
                        
                        pos => Core.TabPages[pos],

                        Core.TabPages.Insert,

                        delTabs => delTabs.Iter(tab =>
                        {
                            // The holder of a removed page is disposed before the page leaves the
                            // collection, which disposes its text and hidden updaters.
                            if ((TabPageHolder)tab.Tag != null) ((TabPageHolder)tab.Tag).Dispose();
                            Core.TabPages.Remove(tab); 
                        }),

                        null);
                });
            }
        }

        public override ControlConfigurator GetConfigurator()
        {
            return new Configurator { Control = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Core = new System.Windows.Forms.TabControl();
            this.SuspendLayout();
            // 
            // Core
            // 
            this.Core.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Core.Location = new System.Drawing.Point(0, 0);
            this.Core.Name = "Core";
            this.Core.SelectedIndex = 0;
            this.Core.Size = new System.Drawing.Size(528, 369);
            this.Core.TabIndex = 0;
            this.Core.SelectedIndexChanged += new System.EventHandler(this.selectedIndexChanged);
            // 
            // AppTabControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.Core);
            this.Name = "AppTabControl";
            this.Size = new System.Drawing.Size(528, 369);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Enables design mode on the inner TabControl under the name "TabControl", so its pages
        /// can be selected and edited on the design surface.
        /// </summary>
        class AppTabControlDesigner : ParentControlDesigner
        {
            public override void Initialize(System.ComponentModel.IComponent comp)
            {
                base.Initialize(comp);
                var ctl = (comp as AppTabControl);
                if (ctl != null) EnableDesignMode(ctl.Core, "TabControl");
            }
        }
    }
}
