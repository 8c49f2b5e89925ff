/*
 * A catalog folder whose subfolders and items load through the catalog's file-folder and
 * folder-file requests.
 */
namespace CADLibKernel.Models.ObjectUpdate
{
  /// <summary>
  /// Папка файлов
  /// </summary>
  public class FileFolder:Folder
  {
    public FileFolder(FLib.Either<Catalog, Folder> parent, string strQName)
      : base(parent, strQName, (c, p, f) => c.StartGetFileFolders(p, f), (c, p, f) => c.StartGetFolderFiles(p, f))
    {
    }
  }
}
