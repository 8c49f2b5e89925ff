/*
 * A plain folder that sends both subfolder and object requests straight to the catalog's own
 * listing methods.
 */
using DependencyCollections;
using FLib;

namespace CADLibKernel.Models.ObjectUpdate
{
    public class ObjectFolder : Folder
    {
        public ObjectFolder(Either<Catalog,Folder> parent, string strQName) : base( parent, strQName, (c, p, f) => c.StartGetSubfolders(p, f), (c, p, f) => c.StartGetFolderObjects(p, f) )
        {
        }
    }
}
