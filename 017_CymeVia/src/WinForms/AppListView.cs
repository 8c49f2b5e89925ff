using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DependencyCollections;
using FLib;
using NAlgorithms;
using NExtensions;

namespace CymeVia.WinForms
{
	public class AppListView : AppControl, IControl
	{
		/// <summary>
		/// InitializeComponent creates Core, so it has to run before the following lines touch
		/// Core. The object-to-item index is only set up here; makeObjectToItemIndex builds its
		/// contents.
		/// </summary>
		public AppListView()
		{
			InitializeComponent();
			Core.Host = this;
			Core.HideSelection = false;
			Core.UseCompatibleStateImageBehavior = false;
			this.mObjectToItemIndex = new Dependency.Dependent<Dictionary<object, ListViewItem>>(makeObjectToItemIndex, null);
		}

		/// <summary>
		/// Forwards the menu to the inner ListView, so it opens over the list rather than over the
		/// wrapper's margins.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override ContextMenuStrip ContextMenuStrip
		{
			get { return Core.ContextMenuStrip; }
			set { Core.ContextMenuStrip = value; }
		}

		#region ColumnCollectionEditor

		/// <summary>
		/// Lets the designer edit the inner ListView's columns with the stock ListView column
		/// editor. It fetches the non-public instance field named "Core" by reflection and lends
		/// Core the wrapper's Site for the length of the edit, so the stock editor can reach
		/// designer services. It then clears the Site again.
		/// </summary>
		public class ColumnCollectionEditor : UITypeEditor
		{
			public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
			{
				return UITypeEditorEditStyle.Modal;
			}

			public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
			{
				// The lookup goes by field name, so renaming the Core field makes GetField return
				// null and this line throw.
				var core = (ListView)context.Instance.GetType().GetField("Core",
					BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context.Instance);
				core.Site = ((Control)context.Instance).Site;
				PropertyDescriptor propertyDescriptor = TypeDescriptor.GetProperties(core)["Columns"];
				var propertyContext = new TypeDescriptionContext(core, propertyDescriptor);
				object result = ((UITypeEditor)propertyDescriptor.GetEditor(typeof(UITypeEditor))).EditValue(propertyContext, provider, value);
				core.Site = null;
				return result;
			}
		}

		/// <summary>
		/// Minimal editing context aimed at Core and its Columns property. The change notifications
		/// do nothing, and OnComponentChanging always approves the change.
		/// </summary>
		public class TypeDescriptionContext : ITypeDescriptorContext
		{
			private Control editingObject;
			private PropertyDescriptor editingProperty;

			public TypeDescriptionContext(Control obj, PropertyDescriptor property)
			{
				this.editingObject = obj;
				this.editingProperty = property;
			}
			#region ITypeDescriptorContext Members

			public IContainer Container
			{
				get { return editingObject.Container; }
			}

			public object Instance
			{
				get { return editingObject; }
			}

			public void OnComponentChanged()
			{
			}

			public bool OnComponentChanging()
			{
				return true;
			}

			public PropertyDescriptor PropertyDescriptor
			{
				get { return editingProperty; }
			}

			#endregion

			#region IServiceProvider Members

			public object GetService(Type serviceType)
			{
				// Depends on the Site being set, which EditValue does before creating this
				// context.
				return editingObject.Site.GetService(serviceType);
			}

			#endregion
		}

		#endregion

		/// <summary>
		/// Content serialization makes the designer write out the header collection itself, not a
		/// reference to it.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Editor(typeof(ColumnCollectionEditor), typeof(UITypeEditor))]
		public ListView.ColumnHeaderCollection Columns
		{
			get { return Core.Columns; }
		}

		/// <summary>
		/// Maps the base class's paint suspension onto ListView.BeginUpdate; resumePaint below ends
		/// it with EndUpdate.
		/// </summary>
		protected internal override void suspendPaint()
		{
			Core.BeginUpdate();
		}

		protected internal override void resumePaint()
		{
			Core.EndUpdate();
		}

		public override ControlConfigurator GetConfigurator()
		{
			return new Configurator {Control = this};
		}

		/// <summary>
		/// The DefaultValue here matches the View.Details that InitializeComponent assigns, so the
		/// designer does not serialize it when unchanged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(View.Details)]
		public View View
		{
			get { return Core.View; }
			set { Core.View = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(typeof(Color), "Window")]
		public new Color BackColor
		{
			get { return Core.BackColor; }
			set { Core.BackColor = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(typeof(Color), "WindowText")]
		public new Color ForeColor
		{
			get { return Core.ForeColor; }
			set { Core.ForeColor = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(true)]
		public bool MultiSelect
		{
			get { return Core.MultiSelect; }
			set { Core.MultiSelect = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(BorderStyle.Fixed3D)]
		public BorderStyle BorderStyle
		{
			get { return Core.BorderStyle; }
			set { Core.BorderStyle = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(ColumnHeaderStyle.Clickable)]
		public ColumnHeaderStyle HeaderStyle
		{
			get { return Core.HeaderStyle; }
			set { Core.HeaderStyle = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(false)]
		public bool FullRowSelect
		{
			get { return Core.FullRowSelect; }
			set { Core.FullRowSelect = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public ImageList SmallImageList
		{
			get { return Core.SmallImageList; }
			set { Core.SmallImageList = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public ImageList LargeImageList
		{
			get { return Core.LargeImageList; }
			set { Core.LargeImageList = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(false)]
		public bool OwnerDraw
		{
			get { return Core.OwnerDraw; }
			set { Core.OwnerDraw = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Always), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(false)]
		public Size TileSize
		{
			get { return Core.TileSize; }
			set { Core.TileSize = value; }
		}

		#region Configurator

		/// <summary>
		/// Binds model callbacks to the control. Plain accessors are stored in fields that Item,
		/// ColumnHolder and GroupHolder read. List-level sources are wrapped in Dependency.Visible
		/// objects that reconcile Core.
		/// </summary>
		private class Configurator : CommonConfigurator<AppListView>
		{
			public override void List(Func<IEnumerable<object>> getList)
			{
				// Reconciles the whole item list, with no group filter, against the objects
				// getList returns.
				Control.mItems = new Dependency.Visible(() => Control.updateItems(getList), null);
			}

			public override void text(Func<object, string> getText)
			{
				Control.mGetColumnText = getText;
			}

			public override void value(Func<object, object, object> getText)
			{
				// Converts any cell value to text, turning null into an empty string. This
				// overload and text(Func<object, object, string>) write the same field, so the one
				// called last wins.
				Control.mGetObjectText = (r, c) => (getText(r, c) ?? string.Empty).ToString();
			}

			public override void text(Func<object, object, string> getText)
			{
				Control.mGetObjectText = getText;
			}

			public override void ImageKey(Func<object, Either<string, int>> getImageKey)
			{
				Control.mGetObjectImageKey = getImageKey;
			}

			public override void Columns(Func<IEnumerable<object>> getColumns)
			{
				Control.mColumns = new Dependency.Visible(() => Control.updateColumns(getColumns), null);
			}

			#region Columns(Action<DesignTimeItem> addColumn, Func<IEnumerable<object>> getColumns)

			/// <summary>
			/// First reports every design-time header to addColumn, taking its Name from the
			/// header's Tag. The (string) cast needs Tag to still hold the designer string, so this
			/// report must come before the rebinding below. It then pairs headers with column
			/// objects by position. With 3 headers and 2 columns, the first two headers are renamed
			/// to the column's string form and tagged with a ColumnHolder, and the third is left
			/// alone. updateColumns matches headers by Name, so renamed designer headers are reused
			/// rather than duplicated.
			/// </summary>
			public override void Columns(Action<DesignTimeItem> addColumn, Func<IEnumerable<object>> getColumns)
			{
				Control.mColumns = new Dependency.Visible(() => Control.updateColumns(getColumns), null);
				IEnumerable<ColumnHeader> iterator1 = Control.Core.Columns.Cast<ColumnHeader>();
				iterator1.Select(column => new DesignTimeItem {Name = (string)column.Tag, Text = column.Text}).Iter(addColumn);
				IEnumerable<object> iterator2 = getColumns();
				int iterationsCount = Math.Min(iterator1.Count(), iterator2.Count());
				iterator1.Take(iterationsCount).Zip(iterator2.Take(iterationsCount), (col1, col2) => NExtensions.TupleExtensions.Tuple(col1, col2)).Iter(col =>
					{
						col.Item1.Name = col.Item2.ToString();
						col.Item1.Tag = new ColumnHolder(Control, col.Item2, col.Item1);
					}
				);
			}

			#endregion

			public override void Width(Func<object, int> getWidth)
			{
				Control.mGetColumnWidth = getWidth;
			}

			public override void Group(Func<object, object> getGroup)
			{
				Control.mGetObjectGroup = getGroup;
			}

			public override void Group(Func<object, IEnumerable<object>> getGroupMembers)
			{
				Control.mGetGroupMembers = getGroupMembers;
			}

			public override void Groups(Func<IEnumerable<object>> getGroups)
			{
				Control.mGroups = new Dependency.Visible(() => Control.updateGroups(getGroups), null);
			}

			public override void GroupText(Func<object, string> getText)
			{
				Control.mGetGroupText = getText;
			}

			public override void SelectedObjects(Func<IEnumerable<object>> selectedObjects)
			{
				Control.mGetSelectedObjects = selectedObjects;
				// The getter is kept twice: as a field for the Delete key handler, and inside a
				// dependency that reconciles Core's selection.
				Control.mSelectedItems = new Dependency.Visible(() => Control.updateSelectedItems(selectedObjects()), null);
			}

			public override void SelectObject(Action<object, bool> requestSelectObject)
			{
				Control.mRequestSelectObject = requestSelectObject;
			}

			public override void CheckedObjects(Func<IEnumerable<object>> checkedObjects)
			{
				// Turns on check boxes as soon as check state is bound. IsChecked below does the
				// same.
				Control.Core.CheckBoxes = true;
				Control.mCheckedItems = new Dependency.Visible(() => Control.updateCheckedObjects(checkedObjects()), null);
			}

			public override void IsSelected(Func<object, bool> isSelected)
			{
				Control.mIsSelected = isSelected;
			}

			public override void IsChecked(Func<object, bool> isChecked)
			{
				Control.Core.CheckBoxes = true;
				Control.mIsChecked = isChecked;
			}

			public override void RequestCheckObject(Action<object, bool> requestCheckObject)
			{
				Control.mRequestCheckObject = requestCheckObject;
			}

			public override void current_object(Func<object> currentObject)
			{
				Control.mCurrentItem = new Dependency.Visible(() => Control.updateCurrentItem(currentObject()), null);
			}

			public override void request_set_current_object(Action<object> requestSetCurrentObject)
			{
				Control.mRequestSetCurrentObject = requestSetCurrentObject;
			}

			public override void RequestRemoveObjects(Action<IEnumerable<object>> requestRemoveObjects)
			{
				Control.mRequestRemoveObjects = requestRemoveObjects;
			}

			/// <summary>
			/// Switches Core to owner drawing and routes every DrawItem event through
			/// drawItemHandler to the supplied callback.
			/// </summary>
			public override void DrawObject(Action<DrawObjectParams> drawItem)
			{
				Control.Core.OwnerDraw = true;
				Control.Core.DrawItem += drawItemHandler;
				Control.mDrawItem = drawItem;
			}

			private void drawItemHandler(object sender, DrawListViewItemEventArgs e)
			{
				var item = new DrawObjectParams();
				// The Tag is an Item for every item created by updateItems.
				var i = (Item)e.Item.Tag;
				item.Object = i.Object;
				item.Graphics = e.Graphics;
				// The item state flags are cast by number into ObjectDrawingState. The Selected
				// bit is then overwritten from the item's actual Selected property.
				item.State = (ObjectDrawingState)e.State;
				item.Bounds = e.Bounds;
				item.Font = Control.Core.Font;
				item.ForeColor = Control.Core.ForeColor;
				if (e.Item.Selected)
					item.State |= ObjectDrawingState.Selected;
				else
					item.State &= ~ObjectDrawingState.Selected;
				Control.mDrawItem(item);
			}

			public override void activate_current_object(Action activateObject)
			{
				Control.mActivateObject = activateObject;
			}

			public override void ViewMode(Func<eViewMode> getViewMode)
			{
				Control.mViewMode = new Dependency.Visible(() => Control.updateViewMode(getViewMode()), null);
			}

			public override void ImageList(Func<object> getImageList)
			{
				// The result is cast to ImageList, so a callback returning any other type throws
				// InvalidCastException.
				Control.mSmallImageList = new Dependency.Visible(() => Control.SmallImageList = (ImageList)getImageList(), null);
			}

			public override void ToggleSortOrder(Action<object> toggleSortOrder)
			{
				// Invoked by columnClick with the clicked header's column object.
				Control.toggleSortOrder = toggleSortOrder;
			}

			public override void ForeColor(Func<object, Color, Color> getForeColor)
			{
				Control.mGetForeColor = getForeColor;
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region private

		/// <summary>
		/// Designer-style setup. It creates Core, wires its ColumnClick, ItemActivate, ItemCheck,
		/// ItemSelectionChanged and KeyUp events to the private handlers, and hooks Load.
		/// </summary>
		private void InitializeComponent()
		{
			this.Core = new ListViewDoubleBuffered();
			this.SuspendLayout();
			// 
			// Core
			// 
			this.Core.HideSelection = false;
			this.Core.Location = new System.Drawing.Point(19, 25);
			this.Core.Name = "Core";
			this.Core.Size = new System.Drawing.Size(458, 231);
			this.Core.TabIndex = 0;
			this.Core.UseCompatibleStateImageBehavior = false;
			this.Core.View = System.Windows.Forms.View.Details;
			this.Core.ColumnClick += this.columnClick;
			this.Core.ItemActivate += this.itemActivate;
			this.Core.ItemCheck += this.itemCheck;
			this.Core.ItemSelectionChanged += this.itemSelectionChanged;
			this.Core.KeyUp += this.keyUp;
			// 
			// AppListView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.Core);
			this.Name = "AppListView";
			this.Size = new System.Drawing.Size(517, 288);
			this.Load += this.load;
			this.ResumeLayout(false);
		}

		private void load(object sender, EventArgs e)
		{
			// The designer placed Core at a fixed location and size; docking it on Load makes it
			// fill the wrapper.
			Core.Dock = DockStyle.Fill;
			configureColumns();
		}

		private void configureColumns()
		{
			foreach (ColumnHeader c in Core.Columns)
				configureColumn(c);
		}

		private void configureColumn(ColumnHeader c)
		{
		}

		private void itemActivate(object sender, EventArgs e)
		{
			// Activation is reported only when a handler is configured and events_enabled is set.
			if (mActivateObject != null && events_enabled)
			{
				mActivateObject();
			}
		}

		/// <summary>
		/// A null group means positions refer to the whole item list.
		/// </summary>
		private void updateItems(Func<IEnumerable<object>> getItems)
		{
			updateItems(getItems, null);
		}

		/// <summary>
		/// Reconciles either all items or only the items of one group against getItems. While
		/// hidden it does nothing. mGroups is read through OnGet before the items, so any
		/// ListViewGroup objects that grouped items refer to are handled first.
		/// </summary>
		private void updateItems(Func<IEnumerable<object>> getItems, ListViewGroup group)
		{
			if (Visible)
			{
				if (mGroups != null) ((Dependency.Internal.Dependent)mGroups).OnGet();
				IEnumerable<object> its = getItems();
				// Matches source objects against the objects held in existing items' Item tags.
				// Matched items are kept, new objects get a fresh ListViewItem tagged with an
				// Item, and items no longer listed are disposed and removed. Moved items are
				// re-inserted. Every position StableUpdate passes counts within the group, so each
				// is translated with itemIndexInGroup.
				update(() => DependentList.StableUpdate(0, its, Func.Identity,
								 group != null
									 ? Core.Items.Cast<ListViewItem>().Where(i => i.Group == group)
									 : Core.Items.Cast<ListViewItem>(),
								 item => ((Item)item.Tag).Object,
								 obj =>
								 {
									 // A new item starts unselected and already in its group, so
									 // itemIndexInGroup counts it for this group.
									 var item = new ListViewItem { Selected = false, Group = group };
									 item.Tag = new Item(this, item, obj);
									 return item;
								 },
								 pos => Core.Items[itemIndexInGroup(group, pos)],
								 (pos, item) => Core.Items.Insert(itemIndexInGroup(group, pos), item),
								 items => items.Cast<ListViewItem>().Iter(it =>
																		  {
																			  ((Item)it.Tag).Dispose();
																			  Core.Items.Remove(it);
																		  }),
								 (item, pos) =>
								 {
									 // Removing before computing the target index means the index
									 // is figured without the moved item in the list.
									 Core.Items.Remove(item);
									 Core.Items.Insert(itemIndexInGroup(group, pos), item);
								 }));
			}
		}

		/// <summary>
		/// Example with items [A(g1), B(g2), C(g1)]: group g1 at pos 1 has members [A, C] and gives
		/// C.Index = 2. Pos 2 is past the members and gives 2 + 1 = 3, just after the last member.
		/// An empty group gives Items.Count, which appends. A null group returns pos unchanged.
		/// </summary>
		private int itemIndexInGroup(ListViewGroup group, int pos)
		{
			// Turns a position counted within the group into an index into the whole list.
			if (group == null)
				return pos;
			List<ListViewItem> members = Core.Items.Cast<ListViewItem>().Where(i => i.Group == group).ToList();
			if (pos < members.Count)
				return members[pos].Index;
			return members.Count > 0 ? members[members.Count - 1].Index + 1 : Core.Items.Count;
		}

		/// <summary>
		/// Columns are identified by their string form on both sides: column.ToString() for source
		/// objects and header.Name for headers. A new header starts with empty text and width 120,
		/// which its ColumnHolder overwrites if text or width callbacks are configured.
		/// </summary>
		private void updateColumns(Func<IEnumerable<object>> getColumns)
		{
			if (Visible)
				update(() =>
				{
					DependentList.StableUpdate(0, getColumns(),
											  column => column.ToString(), Core.Columns.OfType<ColumnHeader>(),
											  header => header.Name,
											  column =>
											  {
												  var h = new ColumnHeader {Name = column.ToString(), Text = string.Empty, Width = 120};
												  h.Tag = new ColumnHolder(this, column, h);
												  return h;
											  },
											  pos => Core.Columns[pos], Core.Columns.Insert,
											  headers =>
											  {
												  headers.Iter(h =>
												   {
													   ((ColumnHolder)h.Tag).Dispose();
													   Core.Columns.Remove(h);
												   });
											  });
				});
		}

		private void updateGroups(Func<IEnumerable<object>> getGroups)
		{
			if (Visible)
			{
				IEnumerable<object> gs = getGroups();
				// Groups are matched by the source object stored in each ListViewGroup's
				// GroupHolder. A removed group is disposed before it is taken out, and
				// GroupHolder.Dispose also removes that group's items.
				update(() => DependentList.StableUpdate(0, gs,
											 Func.Identity,
											 Core.Groups.OfType<ListViewGroup>(),
											 group => ((GroupHolder)group.Tag).Group,
											 obj =>
											 {
												 var listViewGroup = new ListViewGroup();
												 listViewGroup.Tag = new GroupHolder(this, obj, listViewGroup);
												 return listViewGroup;
											 },
											 pos => Core.Groups[pos],
											 (pos, item) => Core.Groups.Insert(pos, item),
											 items => items.Iter(g => { ((GroupHolder)g.Tag).Dispose(); Core.Groups.Remove(g); })));
			}
		}

		/// <summary>
		/// Selection is a set, so this uses the StableUpdate overload without positions. Objects to
		/// add are looked up in the object-to-item index, and objects without a shown item map to
		/// null, which the add step skips. Selected items whose objects are no longer listed are
		/// deselected. mItems is read first so the lookup sees the current items.
		/// </summary>
		private void updateSelectedItems(IEnumerable<object> selectedObjects)
		{
			if (Visible)
				update(() =>
				{
					mItems.OnGet();
					DependentList.StableUpdate(selectedObjects,
												 Func.Identity, Core.SelectedItems.OfType<ListViewItem>(), item => ((Item)item.Tag).Object,
												 obj =>
												 {
													 if (!mObjectToItemIndex.Value.ContainsKey(obj))
														 return null;
													 return mObjectToItemIndex.Value[obj];
												 },
												 item =>
												 {
													 if (item != null)
														 item.Selected = true;
												 },
												 items => items.Iter(item => item.Selected = false));
				});
		}

		private void updateCheckedObjects(IEnumerable<object> checkedObjects)
		{
			if (Visible)
				update(() =>
				{
					mItems.OnGet();
					// Same pattern as selection, but with the positional overload. The insert step
					// ignores the position and only sets Checked.
					DependentList.StableUpdate(0, checkedObjects,
												Func.Identity, Core.CheckedItems.OfType<ListViewItem>(), item => ((Item)item.Tag).Object,
												obj =>
												{
													if (!mObjectToItemIndex.Value.ContainsKey(obj))
														return null;
													return mObjectToItemIndex.Value[obj];
												},
												pos => Core.CheckedItems[pos],
												(pos, item) =>
												{
													if (item != null)
														item.Checked = true;
												},
												items => items.Iter(item => item.Checked = false));
				});
		}

		/// <summary>
		/// A null object clears the focus. An object with no shown item leaves the focus where it
		/// was.
		/// </summary>
		private void updateCurrentItem(object currentObject)
		{
			if (currentObject == null)
			{
				Core.FocusedItem = null;
				return;
			}
			ListViewItem listViewItem;
			if (mObjectToItemIndex.Value.TryGetValue(currentObject, out listViewItem)) listViewItem.Focused = true;
		}

		/// <summary>
		/// Undefined and any unlisted value leave Core.View unchanged. Table maps to the Details
		/// view.
		/// </summary>
		private void updateViewMode(eViewMode viewMode)
		{
			switch (viewMode)
			{
				case eViewMode.Undefined:
					break;
				case eViewMode.LargeIcons:
					Core.View = View.LargeIcon;
					break;
				case eViewMode.SmallIcons:
					Core.View = View.SmallIcon;
					break;
				case eViewMode.List:
					Core.View = View.List;
					break;
				case eViewMode.Table:
					Core.View = View.Details;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Turns a native selection change into requests instead of changing the model. It reports
		/// the object's new selected state, then reports the focused item's object as current, or
		/// null when nothing is focused.
		/// </summary>
		internal void itemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			if (events_enabled)
			{
				if (mRequestSelectObject != null)
					mRequestSelectObject(((Item)e.Item.Tag).Object, e.IsSelected);
				if (mRequestSetCurrentObject != null)
				{
					ListViewItem item = Core.FocusedItem;
					if (item != null)
						mRequestSetCurrentObject(((Item)item.Tag).Object);
					else
						mRequestSetCurrentObject(null);
				}
			}
		}

		/// <summary>
		/// Sits in the Tag of each managed column header and links it to its column object. The
		/// text and width dependencies exist only if the matching callbacks were configured before
		/// this holder was built.
		/// </summary>
		class ColumnHolder : IDisposable, IControl
		{
			private readonly AppListView mOwner;
			public readonly object Column;
			public readonly ColumnHeader Header;
			private readonly Dependency.Visible mText;
			private readonly Dependency.Visible mWidth;

			public ColumnHolder(AppListView owner, object column, ColumnHeader header)
			{
				mOwner = owner;
				Column = column;
				Header = header;
				if (mOwner.mGetColumnText != null)
					mText = new Dependency.Visible(() => mOwner.update(() => Header.Text = mOwner.mGetColumnText(Column)), null);
				if (mOwner.mGetColumnWidth != null)
					mWidth = new Dependency.Visible(() => mOwner.update(() => Header.Width = mOwner.mGetColumnWidth(Column)), null);
			}

			public void Dispose()
			{
				if (mWidth != null) mWidth.Dispose();
				if (mText != null) mText.Dispose();
			}

			#region IControl

			/// <summary>
			/// Reads the header Name, which is the column's string form.
			/// </summary>
			string IControl.Name
			{
				get { return Header.Name; }
			}

			string IControl.PrimaryText
			{
				get { return Header.Text; }
				set { Header.Text = value; }
			}

			/// <summary>
			/// A column exposes no modeling parameter, always reports enabled and not hidden, and
			/// throws NotSupportedException on any attempt to set these. Its visibility follows the
			/// owning control.
			/// </summary>
			object IControl.ControlModelingParam
			{
				get { return null; }
				set { throw new NotSupportedException(); }
			}

			ControlConfigurator IControl.GetConfigurator()
			{
				return new Configurator { ColumnHolder = this };
			}

			bool IControl.Enabled
			{
				get { return true; }
				set { throw new NotSupportedException(); }
			}

			bool IControl.Hidden
			{
				get { return false; }
				set { throw new NotSupportedException(); }
			}

			bool IControl.GetVisible()
			{
				return ((IControl)mOwner).GetVisible();
			}

			internal class Configurator : ControlConfigurator
			{
				internal ColumnHolder ColumnHolder;

				public override void text(Func<string> getText)
				{
				}

				public override void value(Func<object> getValue)
				{
				}
			}

			#endregion
		}

		/// <summary>
		/// Sits in the Tag of each managed ListViewGroup. The header dependency calls mGetGroupText
		/// without a null check, so GroupText has to be configured whenever Groups is.
		/// </summary>
		class GroupHolder : IDisposable
		{
			private readonly AppListView mOwner;
			public readonly object Group;
			public readonly ListViewGroup ListViewGroup;
			private readonly Dependency.Visible mText;
			private readonly Dependency.Visible mItems;

			public GroupHolder(AppListView owner, object group, ListViewGroup listViewGroup)
			{
				mOwner = owner;
				this.Group = group;
				ListViewGroup = listViewGroup;
				this.mText = new Dependency.Visible(() => mOwner.update(() => ListViewGroup.Header = mOwner.mGetGroupText(this.Group)), null);
				if (mOwner.mGetGroupMembers != null)
					this.mItems = new Dependency.Visible(() => mOwner.updateItems(() => mOwner.mGetGroupMembers(this.Group), ListViewGroup), null);
			}

			public void Dispose()
			{
				// The index advances only when nothing was removed, because RemoveAt shifts later
				// items down. For [A(g), B(g), C], A is removed at 0 and then B at 0; C at 0 is
				// not in g, so i becomes 1 and the loop ends.
				for (int i = 0; i < mOwner.Core.Items.Count; )
				{
					if (mOwner.Core.Items[i].Group == ListViewGroup)
					{
						((Item)mOwner.Core.Items[i].Tag).Dispose();
						mOwner.Core.Items[i].Group = null;
						mOwner.Core.Items.RemoveAt(i);
					}
					else
						i++;
				}
				if (mItems != null) mItems.Dispose();
				mText.Dispose();
			}
		}

		/// <summary>
		/// Sits in the Tag of each managed ListViewItem and owns that item's dependencies. The
		/// image dependency always exists and checks its callback itself. The others exist only if
		/// their callback was configured before the item was created.
		/// </summary>
		class Item : IDisposable
		{
			private readonly AppListView mOwner;
			public readonly object Object;
			private readonly ListViewItem mItem;
			private readonly Dependency.Visible mText;
			private readonly Dependency.Visible mImage;
			private readonly Dependency.Visible mGroup;
			private readonly Dependency.Visible mChecked;
			private readonly Dependency.Visible mSelected;
			private Dependency.Visible mForeColor;

			public Item(AppListView owner, ListViewItem item, object obj)
			{
				mOwner = owner;
				mItem = item;
				Object = obj;
				if (mOwner.mGetObjectText != null)
					mText = new Dependency.Visible(updateText, "AppListView.Item");
				mImage = new Dependency.Visible(updateImage, null);
				if (mOwner.mGetObjectGroup != null)
					mGroup = new Dependency.Visible(updateGroup, null);
				if (mOwner.mIsSelected != null)
					mSelected = new Dependency.Visible(updateSelected, null);
				if (mOwner.mIsChecked != null)
					mChecked = new Dependency.Visible(updateChecked, null);
				if (mOwner.mGetForeColor != null)
					mForeColor = new Dependency.Visible(updateForeColor, null);
			}

			private void updateForeColor()
			{
				// The control's current ForeColor is passed as the default, which the callback may
				// keep or replace.
				mItem.ForeColor = mOwner.mGetForeColor(Object, mOwner.ForeColor);
			}

			public void Dispose()
			{
				if (mGroup != null) mGroup.Dispose();
				mImage.Dispose();
				if (mText != null) mText.Dispose();
				if (mSelected != null) mSelected.Dispose();
				if (mChecked != null) mChecked.Dispose();
				if (mForeColor != null) mForeColor.Dispose();
			}

			/// <summary>
			/// Skipped while hidden. Without bound columns, the item gets one text with a null
			/// column. Otherwise mColumns is read first so the headers are current, and each
			/// header's text goes to the item for index 0 or to the subitem at its index. SubItems
			/// already holds the item itself at 0, so for header index 3 with Count 1, empty
			/// subitems 1 to 3 are added before [3] is set.
			/// </summary>
			private void updateText()
			{
				if (!mOwner.Visible)
					return;
				mOwner.update(() =>
				{
					if (mOwner.mColumns == null)
					{
						mItem.Text = mOwner.mGetObjectText(Object, null);
					}
					else
					{
						mOwner.mColumns.OnGet();
						mOwner.Core.Columns.OfType<ColumnHeader>().Iter(h =>
																		{
																			// Every header must carry a ColumnHolder here, as
																			// updateColumns and the two-argument Columns
																			// configuration set up.
																			string s = mOwner.mGetObjectText(Object, ((ColumnHolder)h.Tag).Column);
																			if (h.Index == 0)
																				mItem.Text = s;
																			else
																			{
																				for (int i = mItem.SubItems.Count; i <= h.Index; i++)
																				{
																					mItem.SubItems.Add(new ListViewItem.ListViewSubItem(mItem, ""));
																				}
																				mItem.SubItems[h.Index].Text = s;
																			}
																		});
					}

				});
			}

			private void updateImage()
			{
				if (mOwner.mGetObjectImageKey != null)
				{
					// The first lambda receives the string case and sets ImageKey. The second
					// receives the int case and sets ImageIndex.
					mOwner.mGetObjectImageKey(Object).Do(img => { mItem.ImageKey = img; }, img => { mItem.ImageIndex = img; });
				}
			}

			private void updateGroup()
			{
				object group = mOwner.mGetObjectGroup(Object);
				// Compares with Equals against each group's source object. A null or unmatched
				// group leaves the item with no group.
				mItem.Group = mOwner.Core.Groups.OfType<ListViewGroup>().FirstOrDefault(g => ((GroupHolder)g.Tag).Group.Equals(group));
			}

			private void updateSelected()
			{
				mOwner.update(() => mItem.Selected = mOwner.mIsSelected(Object));
			}

			private void updateChecked()
			{
				mOwner.update(() => mItem.Checked = mOwner.mIsChecked(Object));
			}
		}

		#endregion

		#region Private Declarations

		/// <summary>
		/// Callbacks set by Configurator. A null field means that feature is not bound.
		/// </summary>
		private Func<object, object, string> mGetObjectText;
		private Func<object, Either<string, int>> mGetObjectImageKey;
		private Func<object, object> mGetObjectGroup;
		private Func<object, bool> mIsSelected;
		private Func<object, bool> mIsChecked;
		private Func<object, string> mGetColumnText;
		private Func<object, int> mGetColumnWidth;
		private Func<object, string> mGetGroupText;
		private Func<object, IEnumerable<object>> mGetGroupMembers;
		private Func<object, Color, Color> mGetForeColor;
		private Func<IEnumerable<object>> mGetSelectedObjects;
		private Action<object, bool> mRequestSelectObject;
		private Action<object, bool> mRequestCheckObject;
		private Action<object> mRequestSetCurrentObject;
		private Action<IEnumerable<object>> mRequestRemoveObjects;
		private Action<DrawObjectParams> mDrawItem;
		private Action mActivateObject;
		private Action<object> toggleSortOrder;
		/// <summary>
		/// One dependency for each list-level binding. Each stays null until its Configurator
		/// method runs.
		/// </summary>
		private Dependency.Visible mItems, mColumns, mGroups, mSelectedItems, mCheckedItems, mCurrentItem, mViewMode, mSmallImageList;
		private readonly Dependency.Dependent<Dictionary<object, ListViewItem>> mObjectToItemIndex;

		/// <summary>
		/// Reads mItems first so the items are current, then maps each item's source object to the
		/// item. ToDictionary throws ArgumentException if two items hold equal objects.
		/// </summary>
		private Dictionary<object, ListViewItem> makeObjectToItemIndex()
		{
			mItems.OnGet();
			return Core.Items.Cast<ListViewItem>().ToDictionary(item => ((Item)item.Tag).Object);
		}

		private void columnClick(object sender, ColumnClickEventArgs e)
		{
			if (toggleSortOrder != null)
				toggleSortOrder(((ColumnHolder)Core.Columns[e.Column].Tag).Column);
		}

		private void keyUp(object sender, KeyEventArgs e)
		{
			// Delete removes what the model reports as selected through mGetSelectedObjects, not
			// Core's own selection, and only when that set is non-empty.
			if (events_enabled && e.KeyCode == Keys.Delete && mRequestRemoveObjects != null && mGetSelectedObjects().Any())
				mRequestRemoveObjects(mGetSelectedObjects());
		}

		private void itemCheck(object sender, ItemCheckEventArgs e)
		{
			if (mRequestCheckObject != null && events_enabled)
			{
				// The requested state is saved and the change is then cancelled by restoring the
				// current value. The box changes only when the model reports back through
				// updateChecked or updateCheckedObjects.
				CheckState check = e.NewValue;
				e.NewValue = e.CurrentValue;
				mRequestCheckObject(((Item)Core.Items[e.Index].Tag).Object, check == CheckState.Checked);
			}
		}

		/// <summary>
		/// This overload always reports the item at itemIndex as unchecked.
		/// </summary>
		internal void itemCheck(object sender, int itemIndex)
		{
			if (mRequestCheckObject != null && events_enabled)
			{
				mRequestCheckObject(((Item)Core.Items[itemIndex].Tag).Object, false);
			}
		}

		#endregion

		private IContainer components;
		/// <summary>
		/// ColumnCollectionEditor finds this field by reflection using the name "Core", so the
		/// field's name has to stay as it is.
		/// </summary>
		private ListViewDoubleBuffered Core;
	}
}
