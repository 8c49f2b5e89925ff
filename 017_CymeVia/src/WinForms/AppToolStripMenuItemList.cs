/*
 * Acts as a placeholder menu item that expands a model list into generated AppToolStripMenuItem
 * siblings placed directly after it in the parent's Items. The placeholder itself starts disabled
 * and has no param. Configurator.List sets up two dependencies: one rebuilds the generated items
 * through DependentList.StableUpdate, and one shows the placeholder only while the list has
 * entries. Generated items carry a MenuItemInfoHolder tag naming this list as owner, which is how
 * later updates find them among other siblings.
 */
using DependencyCollections;
using NExtensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace CymeVia.WinForms
{
    public class AppToolStripMenuItemList: ToolStripMenuItem , IControl
    {
        Configurator conf;

        private String mModelingName;

        Dependency.Visible itemList;
        Dependency.Visible hidden;

        private IContainer components;

        private ControlStateTracker tracker = new ControlStateTracker();
        private readonly Dependency.Independent mVisible = new Dependency.Independent();

        public AppToolStripMenuItemList(): base()
        {
            InitializeComponent();
            Enabled = false;

            conf = new Configurator() { Control = this };
        }


        public String ModelingName
        {
            get { return mModelingName; }
            set { mModelingName = value; }
        }

        // IControl

        ControlConfigurator IControl.GetConfigurator()
        {
            return conf;
        }

        #region must implement
        String IControl.Name { get { return ModelingName.Or(Name); } }
        String IControl.PrimaryText { get { return Text; } set { this.Text = value; } }
        /// <summary>
        /// The list has no param of its own, and setting one throws NotSupportedException.
        /// </summary>
        Object IControl.ControlModelingParam { get { return null; } set { throw new NotSupportedException(); } }
        Boolean IControl.Enabled { get { return this.Enabled; } set { tracker.update(() => { Enabled = value; }); } }
        Boolean IControl.Hidden { get { return !Visible; } set { tracker.update(() => { Visible = !value; }); } }
        Boolean IControl.GetVisible() { mVisible.OnGet(); return Visible; }
        #endregion

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (tracker.events_enabled)
            {
                mVisible.OnSet();
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            tracker.configure_control(this, Parent);
        }

        private class Configurator : ControlConfigurator
        {
            internal AppToolStripMenuItemList Control;
            public override void List(Func<IEnumerable<object>> getList)
            {
                Control.itemList = new Dependency.Visible(() => Control.updateItemList(getList), "AppToolStripMenuItemList.itemListUpdater");
                // Visibility counts every entry in the list, while updateItemList keeps only
                // MenuItemInfo entries. A list holding only entries of other types still shows the
                // placeholder but generates no items.
                Control.hidden = new Dependency.Visible(() => Control.Visible = getList().Any());
            }
        }

        private void updateItemList(Func<IEnumerable<object>> getList)
        {
            // The desired keys are each MenuItemInfo's Param. The existing items are the
            // AppToolStripMenuItems tagged with this list as owner, keyed by their stored Param.
            // The position callbacks add one to the position they receive, so with the placeholder
            // at index 4, position 4 reads and inserts at index 5.
            DependentList.StableUpdate(
                            Parent.Items.IndexOf(this),
                            (from it in getList().OfType<MenuItemInfo>() select it.Param),
                            obj => obj,
                            (from item in Parent.Items.OfType<AppToolStripMenuItem>() where (item.Tag as MenuItemInfoHolder)?.Owner == this select item),
                            item => ((MenuItemInfoHolder)item.Tag).Param,
                            createMenuItemForObject,
                            pos => Parent.Items[pos + 1],
                            (pos, item) => Parent.Items.Insert(pos + 1, item),
                            items => items.Iter(item => removeMenuItem((AppToolStripMenuItem)item)));
        }

        private AppToolStripMenuItem createMenuItemForObject(Object obj)
        {
            // ModelingName takes the list's Name, not its ModelingName. The object becomes both
            // the item's param and the holder's Param, which serves as its key.
            return new AppToolStripMenuItem()
            {
                ModelingName = this.Name,
                mParam = obj,
                Tag = new MenuItemInfoHolder() { Param = obj, Owner = this }
            };
        }

        private class MenuItemInfoHolder
        {
            internal Object Param;
            internal AppToolStripMenuItemList Owner;
        }

        private void removeMenuItem(AppToolStripMenuItem item)
        {
            Parent.Items.Remove(item);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
