/*
 * Binds each known UI control to the delegates and data that __topLevel__ exposes for it.
 * ConfigureControl asks the control for its configurator, picks a case by the control's lowercased
 * name, and registers that entry's getters, handlers and list sources on the configurator. Each
 * delegate comes from the __ui__ member whose suffix is the same name as the case label. The
 * result is false only when a control has a configurator but its name has no case.
 */
using CoSql.Runtime;

using CymeVia;

namespace CADLibWorkMgmt {
    public class ConfigureControlHolder {
        /// <summary>
        /// Holds every delegate source used below; assigned once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly CADLibWorks __topLevel__;

        public ConfigureControlHolder(CADLibWorks __topLevel__) {
            this.__topLevel__ = __topLevel__;
        }

        public bool ConfigureControl(IControl ctl) {
            var cc = ctl.GetConfigurator();

            // A control without a configurator has nothing to bind and counts as handled, so it
            // yields true even when its name matches no case.
            if (cc == null) {
                return true;
            }

            // Lowercasing makes the match case-insensitive, so a control named
            // WorkMgmtAddAttribute reaches the workmgmtaddattribute case.
            switch (ctl.Name.ToLower()) {
                case @"workmgmtcustomattributedatatype": {

                        cc.enabled(__topLevel__.__ui__workmgmtcustomattributedatatype.enabled.invoke);
                        cc.text(__topLevel__.__ui__workmgmtcustomattributedatatype.text.invoke);
                        cc.item_text(__topLevel__.__ui__workmgmtcustomattributedatatype.item_text.invoke);
                        cc.locate(__topLevel__.__ui__workmgmtcustomattributedatatype.locate.invoke);

                        // The list is wrapped in a lambda, so the configurator reads the current
                        // list on each call rather than one captured at binding time.
                        cc.list(() => __topLevel__.__ui__workmgmtcustomattributedatatype.list);

                        // The first argument is an empty handler; the columns come from the same
                        // list and are also read lazily.
                        cc.columns(dti => {}, () => __topLevel__.__ui__workmgmtcustomattributedatatype.list.columns);

                        // Casting row and column to this list's row and column types means a row
                        // or column of any other type throws InvalidCastException here.
                        cc.value((row, column) => ((TableColumn<CADLibWorks.ui.SCHEMA__workmgmtcustomattributedatatype.ROW__list>)column).GetValue((CADLibWorks.ui.SCHEMA__workmgmtcustomattributedatatype.ROW__list)row));

                        break;
                    }
                case @"workmgmtaddattribute": {

                        cc.enabled(__topLevel__.__ui__workmgmtaddattribute.enabled.invoke);
                        cc.action(__topLevel__.__ui__workmgmtaddattribute.action.invoke);

                        break;
                    }
                case @"workmgmtcustomattribute": {

                        cc.text(__topLevel__.__ui__workmgmtcustomattribute.text.invoke);

                        break;
                    }
                case @"workmgmtcustomattributecaption": {

                        cc.text(__topLevel__.__ui__workmgmtcustomattributecaption.text.invoke);
                        // set_text registers the write-back handler, separate from the getter
                        // registered by the call above, so the caption and system name can be
                        // edited.
                        cc.set_text(__topLevel__.__ui__workmgmtcustomattributecaption.set_text.invoke);

                        break;
                    }
                case @"workmgmtcustomattributesysname": {

                        cc.text(__topLevel__.__ui__workmgmtcustomattributesysname.text.invoke);
                        cc.set_text(__topLevel__.__ui__workmgmtcustomattributesysname.set_text.invoke);

                        break;
                    }
                case @"workmgmtcustomattributeaccept": {

                        cc.enabled(__topLevel__.__ui__workmgmtcustomattributeaccept.enabled.invoke);
                        cc.text(__topLevel__.__ui__workmgmtcustomattributeaccept.text.invoke);

                        break;
                    }
                case @"workmgmteditcolumn": {

                        cc.enabled(__topLevel__.__ui__workmgmteditcolumn.enabled.invoke);
                        cc.action(__topLevel__.__ui__workmgmteditcolumn.action.invoke);

                        break;
                    }
                // The menu entry only gets an enabled state, while the separate
                // workmgmtdeletecolumn control below only gets the action.
                case @"workmgmtdeletecolumnmenu": {

                        cc.enabled(__topLevel__.__ui__workmgmtdeletecolumnmenu.enabled.invoke);

                        break;
                    }
                case @"workmgmtdeletecolumn": {

                        cc.action(__topLevel__.__ui__workmgmtdeletecolumn.action.invoke);

                        break;
                    }
                case @"workmgmtmovecolumnleft": {

                        cc.enabled(__topLevel__.__ui__workmgmtmovecolumnleft.enabled.invoke);
                        cc.action(__topLevel__.__ui__workmgmtmovecolumnleft.action.invoke);

                        break;
                    }
                case @"workmgmtmovecolumnright": {

                        cc.enabled(__topLevel__.__ui__workmgmtmovecolumnright.enabled.invoke);
                        cc.action(__topLevel__.__ui__workmgmtmovecolumnright.action.invoke);

                        break;
                    }
                // An unknown name returns false and leaves the configurator untouched.
                default:
                    return false;
            }

            return true;
        }
    }
}
