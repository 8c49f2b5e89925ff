/*
 * Lets a view model configure UI controls by naming methods after them. TryConfigureControl finds
 * an instance method whose name matches the control's Name, records the control in currentControl,
 * invokes the method, and clears the field afterwards. Inside that method, the uppercase helpers
 * such as TEXT, LIST and VALUE reach the control's configurator through conf. Most helpers cast
 * typed delegates to object-based ones and wrap them so exceptions go to Main.RaiseException
 * instead of escaping. The std* methods call several helpers in sequence to set up common control
 * kinds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DependencyCollections;
using FLib;
using NExtensions;

namespace CymeVia
{
    public class ViewModel
    {
        /// <summary>
        /// Valid only while TryConfigureControl is invoking a configuring method. Outside that
        /// window currentControl is null, so every helper that reads conf must be called from
        /// inside such a method.
        /// </summary>
        protected ControlConfigurator conf
        {
            get
            {
                return currentControl.GetConfigurator();
            }
        }

        public ViewModel() { }


        public virtual void Initialize() { }

        /// <summary>
        /// Parameter-type signatures for the reflection lookup in GetConfiguringMethod: one string
        /// parameter, one object parameter, or none.
        /// </summary>
        static Type[] sObjectParamArg = new Type[] { typeof(object) };
        static Type[] sStringParamArg = new Type[] { typeof(string) };
        static Type[] sNoParamArg = new Type[0];

        /// <summary>
        /// One-element argument buffer shared by all instances and overwritten before each
        /// parametric invocation.
        /// </summary>
        static object[] sParamVal = new object[1];
        readonly object[] NoParams = new object[0];

        private IControl currentControl;
        /// <summary>
        /// A control counts as parametric when its ControlModelingParam is non-null and its
        /// ToString is not empty or whitespace. For example, a parameter whose text is "" makes the
        /// lookup search for a parameterless method instead.
        /// </summary>
        internal static bool IsParametricElement(IControl c) { return c.ControlModelingParam != null && !String.IsNullOrWhiteSpace(c.ControlModelingParam.ToString()); }

        /// <summary>
        /// Upper-cases every character and puts an underscore before each uppercase letter except
        /// the first. "okAction" becomes "OK_ACTION", and "ABc" becomes "A_B_C" because each
        /// capital gets its own separator.
        /// </summary>
        internal static Str MakeDirectiveName(string confMethodName)
        {
            StringBuilder sbName = new StringBuilder();
            for (int i = 0; i < confMethodName.Length; i++)
            {
                if (char.IsUpper(confMethodName[i]) && i > 0)
                    sbName.Append('_');
                sbName.Append(char.ToUpper(confMethodName[i]));
            }
            return sbName.ToString();
        }

        /// <summary>
        /// Looks up public or non-public instance methods named exactly as the control. For a
        /// parametric control it prefers a string parameter and falls back to an object parameter.
        /// Otherwise only a parameterless overload matches. Returns null when nothing fits.
        /// </summary>
        internal static MethodInfo GetConfiguringMethod(Type vmType, IControl ctl)
        {
            MethodInfo method = null;
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            if (IsParametricElement(ctl))
                method = vmType.GetMethod(ctl.Name, flags, null, sStringParamArg, null) ??
                         vmType.GetMethod(ctl.Name, flags, null, sObjectParamArg, null);
            else
                method = vmType.GetMethod(ctl.Name, flags, null, sNoParamArg, null);
            return method;
        }

        /// <summary>
        /// Returns false without touching state when no method is found. On success it returns true
        /// after the method has run, and the finally block clears currentControl even if the method
        /// throws. MethodInfo.Invoke delivers such exceptions wrapped in TargetInvocationException.
        /// </summary>
        internal bool TryConfigureControl(IControl c, MethodInfo method = null)
        {
            if (method == null)
                method = GetConfiguringMethod(this.GetType(), c);

            if (method != null)
            { 
                // Must be set before the invoke, because the helpers called by the configuring
                // method read it through conf.
                currentControl = c;
                try
                {
                    if (IsParametricElement(c))
                    {
                        // The parameter is passed as-is, whether the method found takes a string
                        // or an object.
                        sParamVal[0] = c.ControlModelingParam;
                        method.Invoke(this, sParamVal);
                    }
                    else
                    {
                        method.Invoke(this, NoParams);
                    }

                    return true;
                }
                finally
                {
                    currentControl = null;
                }
            }
            else
                return false;
        }

        public virtual void OnAccept()
        {
        }


        #region Define Configuration
        #region Define Configuration Lamdba Wrapping for Exception Handling

        /// <summary>
        /// Every wrap overload catches any exception, reports it through Main.RaiseException, and
        /// lets the caller carry on. Func versions then return default, so a failing
        /// Func&lt;bool&gt; yields false and a Func&lt;string&gt; yields null.
        /// </summary>
        private Action wrap(Action action)
        {
            return () => { try { action(); } catch (Exception ex) { Main.RaiseException(ex); } };
        }

        /// <summary>
        /// Keeps the typed parameter. The wrap&lt;T&gt;(Action&lt;T&gt;) overload below instead
        /// produces an Action&lt;object&gt; and casts inside the try.
        /// </summary>
        private Action<T> wrap2<T>(Action<T> action)
        {
            return (arg) => { try { action(arg); } catch (Exception ex) { Main.RaiseException(ex); } };
        }

        private Action<object> wrap<T>(Action<T> action)
        {
            // A bad cast from object to T is also caught here, because the cast runs inside the
            // try.
            return t => { try { action((T)t); } catch (Exception ex) { Main.RaiseException(ex); } };
        }

        private Action<object, object> wrap<T, U>(Action<T, U> action)
        {
            return (t, u) => { try { action((T)t, (U)u); } catch (Exception ex) { Main.RaiseException(ex); } };
        }

        private Func<T> wrap<T>(Func<T> f)
        {
            return () => { try { return f(); } catch (Exception e) { Main.RaiseException(e); return default(T); } };
        }

        private Func<T, U> wrap<T, U>(Func<T, U> f)
        {
            return t => { try { return f(t); } catch (Exception e) { Main.RaiseException(e); return default(U); } };
        }

        private Func<T, U, V> wrap<T, U, V>(Func<T, U, V> f)
        {
            return (t, u) => { try { return f(t, u); } catch (Exception e) { Main.RaiseException(e); return default(V); } };
        } 
        #endregion

        protected void	 ACTION(Action action) { conf.action(wrap(action)); }

        /// <summary>
        /// When the callback returns true, the active form, if any, is marked as dialog OK before
        /// true is passed on. If the callback throws, the wrapper returns false, so the form stays
        /// open.
        /// </summary>
        protected void   OK_ACTION(Func<bool> action) { conf.OkAction(wrap(() => { if (action()) { FormManager.GetActiveForm()?.SetDialogOk(); return true; } return false; })); }

        /// <summary>
        /// wrap&lt;T,U&gt; yields an Action&lt;object,object&gt; and casts row and column back to
        /// the caller's types.
        /// </summary>
        protected void   ACTION<TRow, TColumn>(Action<TRow, TColumn> action) { conf.action(wrap((TRow row, TColumn column) => action(row, column))); }

        /// <summary>
        /// Cast is deferred, so the sequence is only enumerated by the configurator, after the
        /// wrapped call has returned. Exceptions raised during that enumeration are outside the
        /// wrap's try.
        /// </summary>
        protected void   COLUMNS<T>(Func<IEnumerable<T>> getColumns) { conf.Columns(wrap(() => getColumns().OrEmpty().Cast<object>())); }

        /// <summary>
        /// The first delegate receives design-time items, kept typed through wrap2. The second
        /// supplies the runtime columns.
        /// </summary>
        protected void   COLUMNS<T>(Action<DesignTimeItem> addColumn, Func<IEnumerable<T>> getColumns) { conf.Columns(wrap2((DesignTimeItem column) => addColumn(column)), wrap(() => getColumns().OrEmpty().Cast<object>())); }

        protected void   DATATYPE<T>(Func<T, Type> getType) { conf.DataType(wrap((object obj) => getType((T)obj))); }

        protected void   DATATYPE<TRow, TColumn>(Func<TRow, TColumn, optref<Type>> getType) { conf.DataType(wrap((object row, object col) => getType((TRow)row, (TColumn)col))); }

        protected void   CELL_CONTROL<TRow, TColumn>(Func<TRow, TColumn, optref<object>> getControl){ conf.CellControl(wrap((object row, object col) => getControl((TRow)row, (TColumn)col))); }
            
        protected void   DROPDOWN_CONTROL<TRow, TColumn>(Func<TRow, TColumn, optref<object>> getControl) { conf.DropDownControl(wrap((object row, object col) => getControl((TRow)row, (TColumn)col))); }

        protected void   ENABLED(Func<bool> getEnabled) { conf.Enabled(wrap(getEnabled)); }

        /// <summary>
        /// Passes an integer key straight through, with no delegate to wrap.
        /// </summary>
        protected void   ENABLED(int key) { conf.Enabled(key); }

        protected void   ERROR(Func<opt<Str>> getError) { conf.Error(wrap(getError)); }

        protected void   GROUP<G, T>(Func<G, IEnumerable<T>> getGroup) { conf.Group(wrap((object group) => getGroup((G)group).OrEmpty().Cast<object>())); }

        protected void   GROUPS<T>(Func<IEnumerable<T>> getGroups) { conf.Groups(wrap(() => getGroups().OrEmpty().Cast<object>())); }

        /// <summary>
        /// Unlike the other GROUPS overload, this delegate is not wrapped, so its exceptions reach
        /// whoever calls the configurator.
        /// </summary>
        protected void   GROUPS<TItem, TGroup>(Func<TItem, IEnumerable<TGroup>> getGroups) { conf.Groups(item => getGroups((TItem)item).OrEmpty().Cast<object>()); }

        protected void   GROUP_TEXT<T>(Func<T, string> getGroupText) { conf.GroupText(wrap((object group) => getGroupText((T)group))); }

        protected void   HIDDEN(Func<bool> getHidden) { conf.Hidden(wrap(getHidden)); }

        protected void   HIDDEN<T>(Func<T, bool> getHidden) { conf.Hidden(wrap((object item) => getHidden((T)item))); }

        /// <summary>
        /// Registers a hidden callback that returns true on every call.
        /// </summary>
        protected void   DEBUG_ONLY() { HIDDEN(() => true); }

        protected void   IMAGE(Func<Image> getImage) { conf.Image(wrap(getImage)); }

        protected void   IMAGE_KEY<T>(Func<T, Either<string, int>> getImageKey) { conf.ImageKey(wrap((object obj) => getImageKey((T)obj))); }

        protected void   IMAGE_LIST(Func<object> getImageList) { conf.ImageList(wrap(getImageList)); }

        protected void   INDETERMINATE(Func<bool> getIndeterminate) { conf.Indeterminate(wrap(getIndeterminate)); }

        protected void   LIST<T>(Func<IEnumerable<T>> getList) { conf.List(wrap(() => getList().OrEmpty().Cast<object>())); }

        protected void   LIST<G, T>(Func<G, IEnumerable<T>> getList) { conf.List(wrap((object group) => getList((G)group).OrEmpty().Cast<object>())); }

        protected void   LIST<T>(Action<DesignTimeItem> addItem, Func<IEnumerable<T>> getList) { conf.List(wrap2((DesignTimeItem item) => addItem(item)), wrap(() => getList().OrEmpty().Cast<object>())); }

        /// <summary>
        /// Converts a typed ReferenceInfo&lt;T&gt; into the untyped ReferenceInfo. A null result
        /// stays null, a null List stays null, and DisplayProperty and ValueProperty are copied
        /// unchanged.
        /// </summary>
        protected void   LIST<TColumn, T>(Func<TColumn, ReferenceInfo<T>> getList) { conf.List(wrap((object c) => { var ri = getList((TColumn)c); return ri != null ? new ReferenceInfo { List = ri.List != null ? ((IEnumerable)ri.List).Cast<object>() : null, DisplayProperty = ri.DisplayProperty, ValueProperty = ri.ValueProperty } : null; })); }

        /// <summary>
        /// A present optref value is converted the same way as in the overload above. An absent one
        /// becomes optref&lt;ReferenceInfo&gt;.none.
        /// </summary>
        protected void   LIST<TRow, TColumn, T>(Func<TRow, TColumn, optref<ReferenceInfo<T>>> getList) { conf.List(wrap((object r, object c) => getList((TRow)r, (TColumn)c).FromValue(ri => optref.to_optref(new ReferenceInfo { List = ri.List != null ? ((IEnumerable)ri.List).Cast<object>() : null, DisplayProperty = ri.DisplayProperty, ValueProperty = ri.ValueProperty }), optref<ReferenceInfo>.none))); }

        /// <summary>
        /// A null position becomes default(T), so for a value type such as int the callback
        /// receives 0 rather than failing to unbox.
        /// </summary>
        protected void   LOCATE<T>(Action<T> locate) { conf.Locate(wrap((object pos) => locate(pos == null ? default(T) : (T)pos))); }
        /// <summary>
        /// Has no null guard. A null position with a value-type T throws while unboxing, and the
        /// wrapper reports that through Main.RaiseException.
        /// </summary>
        protected void   LOCATE_CONTEXT<T>(Action<T> locate) { conf.LocateContext(wrap((object pos) => locate((T)pos))); }

        protected void   LOCATE<T1, T2>(Action<T1, T2> locate) { conf.Locate(wrap((object pos1, object pos2) => locate((T1)pos1, (T2)pos2))); }
        protected void   LOCATE_CONTEXT<T1, T2>(Action<T1, T2> locate) { conf.LocateContext(wrap((object pos1, object pos2) => locate((T1)pos1, (T2)pos2))); }

        protected void   MIN(Func<object> getMin) { conf.Min(wrap(getMin)); }

        protected void   MAX(Func<object> getMax) { conf.Max(wrap(getMax)); }

        /// <summary>
        /// Not wrapped, so exceptions from getGroup propagate to the configurator's caller. The
        /// same holds for the other helpers here that pass a bare lambda or delegate.
        /// </summary>
        protected void   OBJECT_GROUP<T, G>(Func<T, G> getGroup) { conf.Group(obj => (object)getGroup((T)obj)); }

        protected void   TEXT<T>(Func<T, string> getText) { conf.text(wrap((object obj) => getText((T)obj))); }

        protected void   TEXT<T, U>(Func<T, U, string> getText) { conf.text((object t, object u) => getText((T)t, (U)u)); }

        protected void   PASSWORD_CHAR(Func<char> getPasswordChar) { conf.PasswordChar(wrap(getPasswordChar)); }

        protected void   SET_TEXT(Action<string> setText) { conf.set_text(wrap(setText)); }

        protected void   SET_VALUE<T>(Action<T> setValue) { conf.set_value(wrap((object val) => setValue((T)val))); }

        /// <summary>
        /// Receives two untyped arguments and casts them before calling setValue. No exception
        /// wrapping is applied.
        /// </summary>
        protected void   REQUEST_SET_VALUE<T, U>(Action<T, U> setValue) { conf.RequestSetValue((t, u) => setValue((T)t, (U)u)); }

        protected void   SET_VALUE<T, U, V>(Action<T, U, V> setValue) { conf.set_value((t, u, v) => setValue((T)t, (U)u, (V)v)); }

        protected void   TEXT(Func<string> getText) { conf.text(wrap(getText)); }

        protected void ALTERNATE_TEXT(Func<string> getText) { conf.AlternateText(wrap(getText)); }

        /// <summary>
        /// Boxes the typed result so the configurator sees an object; a value-type result arrives
        /// boxed.
        /// </summary>
        protected void   VALUE<T>(Func<T> getValue) { conf.value(wrap(() => (object)getValue())); }

        protected void   VALUE<T, U>(Func<T, U> getValue) { conf.value((object t) => (object)getValue((T)t)); }

        protected void   VALUE<T, U, V>(Func<T, U, V> getValue) { conf.value((object t, object u) => (object)getValue((T)t, (U)u)); }

        protected void   WIDTH<T>(Func<T, int> getWidth) { conf.Width(wrap((object obj) => getWidth((T)obj))); }

        protected void   SELECTED_OBJECTS<T>(Func<IEnumerable<T>> getSelectedObjects) { conf.SelectedObjects(wrap(() => getSelectedObjects().OrEmpty().Cast<object>())); }

        protected void   REQUEST_SELECT_OBJECT<T>(Action<T, bool> requestSelectObject) { conf.SelectObject((obj, select) => requestSelectObject((T)obj, select)); }

        protected void   CHECKED<T>(Func<T, bool> isChecked) { conf.IsChecked(obj => isChecked((T)obj)); }

        protected void   CHECKED_OBJECTS<T>(Func<IEnumerable<T>> getCheckedObjects) { conf.CheckedObjects(wrap(() => getCheckedObjects().OrEmpty().Cast<object>())); }

        protected void   REQUEST_CHECK_OBJECT<T>(Action<T, bool> requestCheckObject) { conf.RequestCheckObject((obj, check) => requestCheckObject((T)obj, check)); }

        protected void   CURRENT_OBJECT<T>(Func<T> getCurrentObject) { conf.current_object(wrap(() => (object)getCurrentObject())); }

        protected void   REQUEST_SET_CURRENT_OBJECT<T>(Action<T> requestSetCurrentObject) { conf.request_set_current_object(wrap((object obj) => requestSetCurrentObject((T)obj))); }

        /// <summary>
        /// The incoming objects are cast lazily to T while the callback enumerates them.
        /// </summary>
        protected void   REQUEST_REMOVE_OBJECTS<T>(Action<IEnumerable<T>> requestRemoveObjects) { conf.RequestRemoveObjects((IEnumerable<object> objects) => requestRemoveObjects(objects.OrEmpty().Cast<T>())); }

        protected void   PATH<T>(Func<IEnumerable<T>> getPath) { conf.Path(wrap(() => getPath().OrEmpty().Cast<object>())); }

        protected void   REQUEST_SET_PATH<T>(Action<IEnumerable<T>> requestSetPath) { conf.SetPath((IEnumerable<object> path) => requestSetPath(path.OrEmpty().Cast<T>())); }

        /// <summary>
        /// Rebuilds the draw parameters with Object cast to T and the other fields copied one by
        /// one, so any added field must be copied here as well.
        /// </summary>
        protected void   DRAW_OBJECT<T>(Action<DrawObjectParams<T>> drawObject) { conf.DrawObject(dop => drawObject(new DrawObjectParams<T>{ Object = (T)dop.Object, Graphics = dop.Graphics, State = dop.State, Bounds = dop.Bounds, Font = dop.Font, ForeColor = dop.ForeColor })); }

        protected void   ACTIVATE_CURRENT_OBJECT(Action activateCurrentObject) { conf.activate_current_object(wrap(() => activateCurrentObject())); }

        /// <summary>
        /// Converts the typed sort order to SortOrder&lt;object&gt;. A null order stays null.
        /// </summary>
        protected void GET_SORT_ORDER<TColumn>(Func<SortOrder<TColumn>> getSortOrder) { conf.SortOrder(wrap(() => { var sort = getSortOrder(); return sort != null ? new SortOrder<object>(sort.Column, sort.Order) : null; })); }

        protected void REQUEST_TOGGLE_SORT_ORDER<TColumn>(Action<TColumn> requestToggleSortOrder) { conf.ToggleSortOrder(wrap((object c) => requestToggleSortOrder((TColumn)c))); }

        protected void VIEW_MODE(Func<eViewMode> getViewMode) { conf.ViewMode(wrap(getViewMode)); }

        protected void ALTERNATE_VIEW(Func<bool> isAlternateViewSet) { conf.AlternateView(wrap(isAlternateViewSet)); }

        protected void EXPANDED(Func<bool> isExpanded) { conf.Expanded(wrap(isExpanded)); }

        protected void GROUPED(Func<bool> isGrouped) { conf.Grouped(wrap(isGrouped)); }

        protected void RESET_DIALOG(Action reset) { conf.ResetDialog(wrap(reset)); }

        protected void FORM_CLOSED(Action onClosed) { conf.FormClosed(wrap(onClosed)); }

        protected void PAN(Func<Point> getPan) { conf.Pan(getPan); }

        protected void ZOOM(Func<float> getZoomFactor) { conf.Zoom(getZoomFactor); }

        protected void SYNC_ON(object syncObject) { conf.SyncOn(syncObject); }

        protected void BOUNDS(Func<Size, Rectangle> getBounds) { conf.Bounds(wrap(getBounds)); }

        protected void INNER_LOCATION(Func<Point> getInnerLocation) { conf.inner_location(wrap(getInnerLocation)); }

        protected void REQUEST_SET_INNER_LOCATION(Action<Point> requestSetInnerLocation) { conf.request_set_inner_location(requestSetInnerLocation); }

        protected void INNER_SIZE(Func<Size> getInnerSize) { conf.inner_size(wrap(getInnerSize)); }

        protected void REQUEST_SET_INNER_SIZE(Action<Size> requestSetInnerSize) { conf.request_set_inner_size(requestSetInnerSize); }

        protected void FONT(Func<Font> getFont) { conf.Font(getFont); }
        protected void FONT(Func<object, Font, Font> getFont) { conf.Font(getFont); }

        protected void DROPDOWN_VISIBLE(Func<bool> getDropDownVisible) { conf.DropDownVisible(getDropDownVisible); }

        protected void DROPDOWN_EDITABLE(Func<object, object, bool> getDropDownEditable) { conf.DropDownEditable(getDropDownEditable); }

        protected void READONLY(Func<bool> isReadonly) { conf.Readonly(wrap(isReadonly)); }

        protected void COLUMN_READONLY<TColumn>(Func<TColumn, bool> getColumnReadOnly) { conf.ColumnReadOnly(wrap((object col) => getColumnReadOnly((TColumn)col))); }

        protected void CELL_READONLY(Func<object, object, bool> getCellReadOnly) { conf.CellReadOnly(getCellReadOnly); }

        protected void CREATE_NEW_OBJECT<TColumn, TObject>(Func<TColumn, TObject> createNewObject) { conf.CreateNewObject(wrap((object col) => (object)createNewObject((TColumn)col))); }

        protected void FORE_COLOR(Func<Color, Color> getForeColor) { conf.ForeColor(wrap((Color defaultColor) => getForeColor(defaultColor))); }

        protected void FORE_COLOR<TObject>(Func<TObject, Color, Color> getForeColor) { conf.ForeColor(wrap((object obj, Color defaultColor) => getForeColor((TObject)obj, defaultColor))); }

        protected void PAINT(Action<object, PaintInfo> paint) { conf.paint(paint); }

        protected void   AUTO_SIZE_COLUMNS(Func<bool> get) { conf.auto_size_columns(get); }

        protected void   PINNED(Func<bool?> get) { conf.pinned(get); }

        protected void   PIN(Action set) { conf.pin(set); }

        protected void SHORTCUT_KEYS(Func<int> getKeys) { conf.shortcut_keys(getKeys); }
        #endregion


        #region Standard Configurations
        /// <summary>
        /// A password character is registered only when a getter is supplied. Otherwise the control
        /// keeps plain text.
        /// </summary>
        protected void stdTextBox(Func<string> getText, Action<string> setText, Func<char> getPasswordChar = null)
        {
            TEXT(getText);
            SET_TEXT(setText);
            if (getPasswordChar != null)
                PASSWORD_CHAR(getPasswordChar);
        }

        /// <summary>
        /// Backs the text box with a new string dependency that starts empty. The caller keeps the
        /// returned object to read or change the text.
        /// </summary>
        protected Dependency.I<string> stdTextBox(Func<char> getPasswordChar = null)
        {
            var value = new Dependency.I<string>(string.Empty);
            this.stdTextBox(
                () => value.Value,
                text => value.Value = text,
                getPasswordChar
            );
            return value;
        }

        protected void stdCheckBox(Func<bool?> getValue, Action action)
        {
            VALUE<bool?>(getValue);
            ACTION(action);
        }

        protected void stdCheckBox(Dependency.Independent<bool> value)
        {
            VALUE<bool>(() => value.Value);
            // Each action flips the stored flag, reading the old value through its conversion to
            // bool.
            ACTION(() => value.Value = !value);
        }

        /// <summary>
        /// Registers two TEXT callbacks that resolve to different overloads. One takes an item and
        /// labels each list entry; the other takes nothing and gives the control's own text.
        /// </summary>
        protected void stdDropDownList<TItem>(Func<IEnumerable<TItem>> getItems, Func<TItem, string> getItemText, Func<string> getText, Action<TItem> setCurrent)
        {
            LIST(getItems);
            TEXT(getItemText);
            LOCATE(setCurrent);
            TEXT(getText);
        }

        protected void stdDropDown<TItem>(Func<IEnumerable<TItem>> getItems, Func<TItem, string> getItemText, Func<string> getText, Action<TItem> setCurrent, Action<string> setText)
        {
            LIST(getItems);
            TEXT(getItemText);
            LOCATE(setCurrent);
            TEXT(getText);
            SET_TEXT(setText);
        }

        /// <summary>
        /// Keeps a recent-entries list in a closure. The returned action must be called, for
        /// example on accept, to record the last typed text.
        /// </summary>
        protected Action stdMemoizingDropDown<TItem>(Func<TItem, string> getItemText, Func<string> getText, Action<TItem> setCurrent, Action<string> setText)
        {
            var items = new IndependentList<string>();
            // Captured by the SET_TEXT callback below and read by the returned action, so it
            // always holds the most recent text set through the control.
            var lastText = string.Empty;
            LIST(() => items);
            TEXT(getItemText);
            LOCATE(setCurrent);
            TEXT(getText);
            SET_TEXT(text => { lastText = text; setText(text); });
            return () =>
            {
                // Blank or whitespace text is never recorded. Otherwise any earlier copy is
                // removed and the text is placed first, so items ["b","a"] with last text "a"
                // become ["a","b"] with no duplicate.
                if (!string.IsNullOrWhiteSpace(lastText))
                {
                    var idx = items.IndexOf(lastText);
                    if (idx >= 0)
                        items.RemoveAt(idx);
                    items.Insert(0, lastText);
                }
            };
        }

        /// <summary>
        /// The list supplies rows and COLUMNS supplies columns. TEXT labels each column header, and
        /// VALUE resolves each cell from its row and column.
        /// </summary>
        protected void stdGrid<TRow, TColumn>(Func<IEnumerable<TRow>> getRows, Func<IEnumerable<TColumn>> getColumns, Func<TColumn, string> getColumnText, Func<TRow, TColumn, object> getCellValue)
        {
            LIST(getRows);
            COLUMNS(getColumns);
            TEXT(getColumnText);
            VALUE(getCellValue);
        }

        /// <summary>
        /// Adds, per column, an optional drop-down source and a data type on top of the basic grid
        /// setup.
        /// </summary>
        protected void stdGrid<TRow, TColumn, TDropDownItem>(Func<IEnumerable<TRow>> getRows, Func<IEnumerable<TColumn>> getColumns, Func<TColumn, string> getColumnText, Func<TRow, TColumn, object> getCellValue, Func<TColumn, ReferenceInfo<TDropDownItem>> getDropDownItems, Func<TColumn, Type> getColumnType)
        {
            stdGrid(getRows, getColumns, getColumnText, getCellValue);
            LIST(getDropDownItems);
            DATATYPE(getColumnType);
        }

        protected void stdListView<TRow, TColumn>(Func<IEnumerable<TRow>> getRows, Func<IEnumerable<TColumn>> getColumns, Func<TColumn, string> getColumnText, Func<TRow, TColumn, string> getCellValue)
        {
            LIST(getRows);
            COLUMNS(getColumns);
            TEXT(getColumnText);
            // The (row, column) overload of TEXT supplies cell strings. Unlike the single-argument
            // TEXT above it, it is not wrapped.
            TEXT(getCellValue);
        }

        protected void stdSingleSelect<T>(Dependency.Independent<T> selected)
        {
            CURRENT_OBJECT(() => selected.Value);
            // Selection requests from the control are written straight into the dependency, which
            // CURRENT_OBJECT then reads back.
            REQUEST_SET_CURRENT_OBJECT((T obj) => selected.Value = obj);
        }

        protected void strNumericUpDown(Dependency.I<int> value)
        {
            // The control works in decimal, so the int value is widened on read.
            VALUE(() => (decimal)value);
            // The decimal-to-int cast truncates toward zero, so 2.7 stores 2. Out-of-range values
            // throw OverflowException, which the wrapper reports.
            SET_VALUE((decimal val) => value.Value = (int)val);
        }
        #endregion
    }
}
