/*
 * Fact pairing a work item with its new code text.
 */
namespace CADLibWorkMgmt.Facts
{
    public class ItemCode 
    {
        public IWorkItem Item;
        public string Code;
    }
}
