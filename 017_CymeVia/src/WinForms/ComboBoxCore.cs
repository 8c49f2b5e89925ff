/*
 * Shared logic for combo-box controls of type TComboBox: its Configurator stores callbacks and
 * Visible wrappers, its event methods pass user edits to those callbacks, and its updaters push
 * the item list and text back into the control. Each list entry is an Item that pairs an object
 * with its display text, watched by an ItemGuard that swaps in a fresh Item at the same position
 * when the text is rebuilt. The list is refreshed only while the drop-down is open or the control
 * is in DropDownList style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Dependency;
using DependencyCollections;
using FLib;
using NExtensions;

namespace CymeVia.WinForms
{
    class ComboBoxCore<TComboBox> where TComboBox : IComboBox
    {
        #region External data

        private TComboBox Control;
        Func<object, string> mGetObjectText;

        Action<string> mSetText;
        Action<object> mSetCurrent;
        Action mOnDropDown;

        Visible mText;
        Visible mItems;
        Visible mError;

        /// <summary>
        /// True between OnDropDown (when events are enabled) and OnDropDownClosed; updateItems
        /// reads it.
        /// </summary>
        Independent<bool> mDropDown = false.ToIndependent();

        class Configurator : CommonConfigurator<TComboBox>
        {
            internal ComboBoxCore<TComboBox> Owner;

            public override void Error(Func<opt<Str>> getError)
            {
                Owner.mError = new Visible(() => AppControl.updateError(Owner.Control as Control, getError));
            }

            public override void text(Func<string> getText)
            {
                Owner.mText = new Visible(() => Owner.updateText(getText), "ComboBoxCore.mText");
            }

            public override void List(Func<IEnumerable<object>> getList)
            {
                Owner.mItems = new Visible(() => Owner.updateItems(getList));
            }

            public override void text(Func<object, string> getText)
            {
                Owner.mGetObjectText = getText;
            }

            public override void set_text(Action<string> setText)
            {
                Owner.mSetText = setText;
            }

            public override void Locate(Action<object> setCurrent)
            {
                Owner.mSetCurrent = setCurrent;
            }

            public override void action(Action action)
            {
                Owner.mOnDropDown = action;
            }
        }

        public ControlConfigurator GetConfigurator()
        {
            // The same Configurator fills this core and is also bound to the control itself.
            return new Configurator { Control = Control, Owner = this };
        }
        #endregion
        #region Events

        public void OnTextChanged(string newText)
        {
            if (mSetText != null)
                mSetText(newText);
        }

        /// <summary>
        /// The text goes out first, then the selected Item's object, or null when nothing is
        /// selected.
        /// </summary>
        public void OnSelectedIndexChanged(string text)
        {
            if (mSetText != null)
                mSetText(text);

            if (mSetCurrent != null)
                if (Control.SelectedItem != null)
                    mSetCurrent(((Item)Control.SelectedItem).Object);
                else
                    mSetCurrent(null);
        }

        /// <summary>
        /// The flag is set only when events are enabled, but the drop-down action runs in both
        /// cases.
        /// </summary>
        public void OnDropDown(bool eventsEnabled)
        {
            if (eventsEnabled)
                mDropDown.Value = true;

            if (mOnDropDown != null)
                mOnDropDown();
        }

        public void OnDropDownClosed()
        {
            mDropDown.Value = false;
        }

        #endregion
        #region Ctor

        public ComboBoxCore(TComboBox control)
        {
            Control = control;
            // Default item text: null shows as an empty string, anything else uses ToString.
            mGetObjectText = item => item == null ? string.Empty : item.ToString();
        }

        #endregion

        #region Differential updaters

        private void updateItem(int itemPos, Item item)
        {
            Control.Update(() => Control.Items[itemPos] = item);
        }

        private void updateItems(Func<IEnumerable<object>> getItems)
        {
            // The flag is read before the visibility check, not inside it.
            bool d = mDropDown;
            if (Control.Visible)
                if (d || Control.DropDownStyle == ComboBoxStyle.DropDownList)
                    Control.Update(() =>
                        DependentList.StableUpdate<object, object, object>(
                                0,
                                srcCollection: getItems(),
                                srcKeySelector: Func.Identity,
                                dstCollection: Control.Items.Cast<Item>(),
                                dstKeySelector: item => ((Item)item).Object,
                                insertItem: obj =>
                                    {
                                        // Each new Item gets a guard right away; Item.Dispose and
                                        // deleteItems both go through Guard.
                                        var result = new Item(this, obj, mGetObjectText(obj));
                                        result.Guard = new ItemGuard(result);
                                        return result;
                                    },
                                getItem: pos => Control.Items[pos],
                                insert: (pos, item) => Control.Items.Insert(pos, item),
                                deleteItems: items => items.Cast<Item>().Iter(item => { Control.Items.Remove(item); item.Guard.Dispose(); }),
                                updateItem: null)
                    );
        }

        /// <summary>
        /// Items are refreshed first so the selection checks below see the current list. An empty
        /// text in DropDownList style clears the selection, an index past the item count is reset
        /// to -1, and otherwise Text is written only when it differs.
        /// </summary>
        private void updateText(Func<string> getText)
        {
            if (Control.Visible)
                Control.Update(() =>
                    {
                        mItems.OnGet();
                        var text = getText();
                        if (Control.DropDownStyle == ComboBoxStyle.DropDownList && string.IsNullOrEmpty(text))
                            Control.SelectedIndex = -1;
                        else if (Control.SelectedIndex >= Control.Items.Count)
                            Control.SelectedIndex = -1;
                        else if (Control.Text != text)
                            Control.Text = text;
                    });
        }

        #endregion

        #region Inner classes

        class Item : IDisposable
        {
            internal readonly ComboBoxCore<TComboBox> Owner;
            internal readonly object Object;
            readonly string mObjectText;
            internal ItemGuard Guard;

            internal Item(ComboBoxCore<TComboBox> owner, object obj, string strObjectText)
            {
                Owner = owner;
                Object = obj;
                mObjectText = strObjectText;
            }

            /// <summary>
            /// The cached text from when the Item was built is what the combo box shows.
            /// </summary>
            public override string ToString()
            {
                return mObjectText;
            }

            void IDisposable.Dispose()
            {
                Guard.Dispose();
            }
        }

        class ItemGuard : IDisposable
        {
            private Item mItem;
            private Visible mVItem;

            internal ItemGuard(Item item)
            {
                mItem = item;
                // getPos() is evaluated before mItem is replaced, so the old Item's index is used
                // to place the new one, which keeps this guard.
                mVItem = new Visible(() => mItem.Owner.updateItem(getPos(), mItem = new Item(mItem.Owner, mItem.Object, mItem.Owner.mGetObjectText(mItem.Object)) { Guard = this }));
            }

            public void Dispose()
            {
                mVItem.Dispose();
            }

            int getPos()
            {
                // Item does not override Equals, so IndexOf finds the exact Item instance.
                return mItem.Owner.Control.Items.IndexOf(mItem);
            }
        }

        #endregion
    }
}
