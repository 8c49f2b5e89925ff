/*
 * Fact pairing a work with an access subject removed from it.
 */
using CADLib.AccessControl;

namespace CADLibWorkMgmt.Facts
{
    public class ResourceRemoved  
    {
        public Work Work;
        public IAccessSubject Resource;
    }
}
