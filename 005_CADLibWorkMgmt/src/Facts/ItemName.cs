/*
 * Fact pairing a work item with its new name text.
 */
namespace CADLibWorkMgmt.Facts
{
    public class ItemName 
    {
        public IWorkItem Item;
        public string Name;
    }
}
