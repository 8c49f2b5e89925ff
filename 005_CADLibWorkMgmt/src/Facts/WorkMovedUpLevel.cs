/*
 * Fact for a work moved up a level, together with the items moved under it.
 */
using System.Collections.ObjectModel;

namespace CADLibWorkMgmt.Facts
{
    public class WorkMovedUpLevel
    {
        public ItemMoved<Work> MovedWork;
        public ReadOnlyCollection<ItemMoved<IWorkItem>> ItemsMovedToMovedWork;
    }
}
