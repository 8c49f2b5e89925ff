/*
 * Takes delegates that bind a control's enabled state, text, values, lists, selection, layout,
 * drawing and actions to view-model code, with one method per binding. Most methods are virtual
 * with empty bodies, so a derived configurator acts only on the bindings it overrides and the rest
 * are ignored. The lowercase and snake_case entry points change the delegate's shape and forward
 * to a PascalCase method. Some cast CoSql.Runtime.IntBool to bool or back, and others only pick
 * the matching overload. Callers pass delegates rather than values, so the current state is read
 * each time a delegate is called.
 */
namespace CymeVia {
using System;
using System.Collections.Generic;

public abstract class ControlConfigurator {
	protected ControlConfigurator() {
	}

	/// <summary>
	/// The cast to bool happens inside the wrapper on every call, not once here, so a condition
	/// that changes later is still seen.
	/// </summary>
	public void enabled(Func<CoSql.Runtime.IntBool> en) {
		Enabled(() => (bool)en());
	}

	/// <summary>
	/// The base body is empty: a configurator that doesn't override this drops the condition,
	/// including one that came in through enabled above.
	/// </summary>
	public virtual void Enabled(Func<bool> enabled) {
	}

	public virtual void Enabled(int key) {
	}

	public virtual void Hidden(Func<bool> hidden) {
	}

	public virtual void Hidden(Func<object, bool> hidden) {
	}

	public virtual void Error(Func<FLib.opt<FLib.Str>> getError) {
	}

	/// <summary>
	/// The text overloads differ only in delegate arity (none, one or two parameters), so the
	/// lambda's parameter count decides which one is called.
	/// </summary>
	public virtual void text(Func<string> getText) {
	}

	public virtual void AlternateText(Func<string> getText) {
	}

	public virtual void set_text(Action<string> setText) {
	}

	public virtual void text(Func<object, string> getText) {
	}

	/// <summary>
	/// Forwards to the one-parameter text overload, so overriding that overload also covers
	/// item_text unless item_text is overridden itself.
	/// </summary>
	public virtual void item_text(Func<object, string> getText) {
		text(getText);
	}

	/// <summary>
	/// As with text, the value and set_value overloads are chosen by delegate arity: getters with
	/// zero to two parameters, setters with one to three.
	/// </summary>
	public virtual void value(Func<object> getValue) {
	}

	public virtual void PasswordChar(Func<char> getPasswordChar) {
	}

	public virtual void value(Func<object, object> getValue) {
	}

	public virtual void value(Func<object, object, object> getValue) {
	}

	public virtual void Image(Func<System.Drawing.Image> getImage) {
	}

	public virtual void ImageKey(Func<object, FLib.Either<string, int>> getImage) {
	}

	public virtual void ImageList(Func<object> getImageList) {
	}

	public virtual void set_value(Action<object> requestSetValue) {
	}

	public virtual void set_value(Action<object, object> requestSetValue) {
	}

	public virtual void datetime_value(Func<DateTime> getValue) {
	}

	public virtual void set_datetime_value(Action<DateTime> requestSetValue) {
	}

	/// <summary>
	/// Same delegate shape as the two-parameter set_value, but a separate method. The base doesn't
	/// link them, so an override of one never sees calls made to the other.
	/// </summary>
	public virtual void RequestSetValue(Action<object, object> requestSetValue) {
	}

	public virtual void set_value(Action<object, object, object> requestSetValue) {
	}

	/// <summary>
	/// Goes to the parameterless List overload. An override of any other List overload is not
	/// reached through list.
	/// </summary>
	public virtual void list(Func<IEnumerable<object>> getList) {
		List(getList);
	}

	public virtual void List(Func<IEnumerable<object>> getList) {
	}

	/// <summary>
	/// The two one-parameter List overloads are told apart by the lambda's return type: a sequence
	/// of group members or a ReferenceInfo.
	/// </summary>
	public virtual void List(Func<object, IEnumerable<object>> getGroupMembers) {
	}

	public virtual void List(Action<DesignTimeItem> addItem, Func<IEnumerable<object>> getList) {
	}

	public virtual void List(Func<object, ReferenceInfo> getList) {
	}

	public virtual void List(Func<object, object, FLib.optref<ReferenceInfo>> getList) {
	}

	/// <summary>
	/// Forwards only to the one-argument Locate; the two-argument form and LocateContext are never
	/// reached from here.
	/// </summary>
	public virtual void locate(Action<object> locate1) {
		Locate(locate1);
	}

	public virtual void Locate(Action<object> locate) {
	}

	public virtual void Locate(Action<object, object> locate) {
	}

	public virtual void LocateContext(Action<object> locate) {
	}

	public virtual void LocateContext(Action<object, object> locate) {
	}

	public virtual void text(Func<object, object, string> getText) {
	}

	/// <summary>
	/// Wraps the typed getter in the untyped two-argument overload. The casts run on every call, so
	/// a row or column of another type throws InvalidCastException then, not at registration.
	/// </summary>
	public virtual void text<TRow, TColumn>(Func<TRow, TColumn, string> getText) {
		text((object r, object c) => getText((TRow)r, (TColumn)c));
	}

	/// <summary>
	/// Not virtual: the columns wrappers always forward, so derived classes must override Columns
	/// to receive the delegates.
	/// </summary>
	public void columns(Func<IEnumerable<object>> getColumns) {
		Columns(getColumns);
	}

	public void columns(Action<DesignTimeItem> addColumn, Func<IEnumerable<object>> getColumns) {
		Columns(addColumn, getColumns);
	}

	public virtual void Columns(Func<IEnumerable<object>> getColumns) {
	}

	public virtual void Columns(Action<DesignTimeItem> addColumn, Func<IEnumerable<object>> getColumns) {
	}

	public virtual void Width(Func<object, int> getWidth) {
	}

	public virtual void Groups(Func<IEnumerable<object>> getGroups) {
	}

	public virtual void Groups(Func<object, IEnumerable<object>> getGroups) {
	}

	public virtual void Group(Func<object, IEnumerable<object>> getGroupMembers) {
	}

	public virtual void Group(Func<object, object> getGroup) {
	}

	public virtual void GroupText(Func<object, string> getText) {
	}

	public virtual void action(Action action) {
	}

	public virtual void OkAction(Func<bool> action) {
	}

	/// <summary>
	/// The IntBool result is converted to bool on each call of the wrapper, as in enabled.
	/// </summary>
	public virtual void ok_action(Func<CoSql.Runtime.IntBool> action) {
		OkAction(() => (bool)action());
	}

	public virtual void action(Action<object> action) {
	}

	public virtual void action(Action<object, object> action) {
	}

	public virtual void Min(Func<object> value) {
	}

	public virtual void Max(Func<object> value) {
	}

	public virtual void Indeterminate(Func<bool> value) {
	}

	public virtual void DataType(Func<object, Type> value) {
	}

	public virtual void DataType(Func<object, object, FLib.optref<Type>> value) {
	}

	public virtual void CellControl(Func<object, object, FLib.optref<object>> value) {
	}

	public virtual void DropDownControl(Func<object, object, FLib.optref<object>> value) {
	}

	public virtual void SelectedObjects(Func<IEnumerable<object>> selectedObjects) {
	}

	public virtual void SelectObject(Action<object, bool> selectObject) {
	}

	/// <summary>
	/// The conversion runs the other way: the wrapper receives a bool and casts it to IntBool
	/// before calling the view-model's action.
	/// </summary>
	public virtual void request_select_object(Action<object, CoSql.Runtime.IntBool> selectObject) {
		SelectObject((object obj, bool check) => selectObject(obj, (CoSql.Runtime.IntBool)check));
	}

	public virtual void IsSelected(Func<object, bool> isSelected) {
	}

	/// <summary>
	/// Each wrapper calls isSelected again and casts its IntBool result to bool.
	/// </summary>
	public virtual void is_selected(Func<object, CoSql.Runtime.IntBool> isSelected) {
		IsSelected((object obj) => (bool)isSelected(obj));
	}

	public virtual void IsChecked(Func<object, bool> isChecked) {
	}

	public virtual void is_checked(Func<object, CoSql.Runtime.IntBool> isChecked) {
		IsChecked((object obj) => (bool)isChecked(obj));
	}

	public virtual void CheckedObjects(Func<IEnumerable<object>> checkedObjects) {
	}

	public virtual void RequestCheckObject(Action<object, bool> checkObject) {
	}

	/// <summary>
	/// Like request_select_object, the bool flag is turned into IntBool before checkObject runs.
	/// </summary>
	public virtual void request_check_object(Action<object, CoSql.Runtime.IntBool> checkObject) {
		RequestCheckObject((object obj, bool check) => checkObject(obj, (CoSql.Runtime.IntBool)check));
	}

	public virtual void current_object(Func<object> currentObject) {
	}

	public virtual void request_set_current_object(Action<object> requestSetCurrentObject) {
	}

	public virtual void RequestRemoveObjects(Action<IEnumerable<object>> requestRemoveObjects) {
	}

	public virtual void Path(Func<IEnumerable<object>> getPath) {
	}

	public virtual void SetPath(Action<IEnumerable<object>> setPath) {
	}

	public virtual void DrawObject(Action<DrawObjectParams> drawObject) {
	}

	public virtual void activate_current_object(Action activateObject) {
	}

	public virtual void SortOrder(Func<SortOrder<object>> getSortOrder) {
	}

	public virtual void ToggleSortOrder(Action<object> toggleSortOrder) {
	}

	public virtual void ViewMode(Func<eViewMode> getViewMode) {
	}

	public virtual void AlternateView(Func<bool> isAlternateViewSet) {
	}

	public virtual void Expanded(Func<bool> isExpanded) {
	}

	public virtual void Grouped(Func<bool> isGrouped) {
	}

	public virtual void ResetDialog(Action reset) {
	}

	/// <summary>
	/// Because this is virtual, an override of reset_dialog that doesn't call the base never
	/// reaches ResetDialog.
	/// </summary>
	public virtual void reset_dialog(Action reset) {
		ResetDialog(reset);
	}

	public virtual void FormClosed(Action onClosed) {
	}

	public virtual void Pan(Func<System.Drawing.Point> getPan) {
	}

	public virtual void Zoom(Func<float> getZoomFactor) {
	}

	public virtual void SyncOn(object syncObject) {
	}

	/// <summary>
	/// The getter is given a Size and returns a Rectangle, so bounds are worked out from a size
	/// supplied at call time.
	/// </summary>
	public virtual void Bounds(Func<System.Drawing.Size, System.Drawing.Rectangle> getBounds) {
	}

	public virtual void inner_location(Func<System.Drawing.Point> getInnerLocation) {
	}

	public virtual void inner_location(Func<object, object> getInnerLocation) {
	}

	public virtual void request_set_inner_location(Action<System.Drawing.Point> setInnerLocation) {
	}

	public virtual void request_set_inner_location(Action<object, int, int> setInnerLocation) {
	}

	public virtual void inner_size(Func<System.Drawing.Size> getInnerSize) {
	}

	public virtual void inner_size(Func<object, object> getInnerSize) {
	}

	public virtual void request_set_inner_size(Action<System.Drawing.Size> setInnerSize) {
	}

	public virtual void request_set_inner_size(Action<object, int, int> setInnerSize) {
	}

	public virtual void Font(Func<System.Drawing.Font> getFont) {
	}

	public virtual void Font(Func<object, System.Drawing.Font, System.Drawing.Font> getFont) {
	}

	public virtual void DropDownVisible(Func<bool> getDropDownVisible) {
	}

	public virtual void DropDownEditable(Func<object, object, bool> getDropDownEditable) {
	}

	public virtual void DropDownModalForm(Func<object, object, bool> getDropDownModalForm) {
	}

	public virtual void Readonly(Func<bool> isReadonly) {
	}

	public virtual void ColumnReadOnly(Func<object, bool> getColumnReadOnly) {
	}

	public virtual void CellReadOnly(Func<object, object, bool> getCellReadOnly) {
	}

	public virtual void CreateNewObject(Func<object, object> createNewObject) {
	}

	/// <summary>
	/// Both ForeColor getters take a color and return one, so they map an incoming color. The
	/// two-argument form also receives an object.
	/// </summary>
	public virtual void ForeColor(Func<System.Drawing.Color, System.Drawing.Color> getForeColor) {
	}

	public virtual void ForeColor(Func<object, System.Drawing.Color, System.Drawing.Color> getForeColor) {
	}

	public virtual void paint(Action<object, PaintInfo> paint) {
	}

	public virtual void invalidate(Func<object, object> getInvalidateRect) {
	}

	public virtual void auto_size_columns(Func<bool> @get) {
	}

	/// <summary>
	/// The getter returns bool?, so besides true and false it can report null. The base gives null
	/// no meaning.
	/// </summary>
	public virtual void pinned(Func<bool?> getValue) {
	}

	public virtual void pin(Action setValue) {
	}

	public virtual void shortcut_keys(Func<int> getKeys) {
	}
}
}
