using System.Collections.Generic;
using FLib;

namespace CADLibKernel.Models.ObjectUpdate
{
  /// <summary>
  /// Представляет коллекцию файлов в каталоге
  /// </summary>
  public class FilesCollection : ICADLibItem
  {
    /// <summary>
    /// Библиотека и каталог, к которому подключен рутовый каталог
    /// </summary>
    private readonly Catalog mCatalog;
    /// <summary>
    /// Рутовый каталог
    /// </summary>
    private readonly Folder mRootFolder;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="catalog"></param>
    public FilesCollection(Catalog catalog)
    {
      // The catalog is kept so that its file tree lives and dies together with this item.
      mCatalog = catalog;

      // An empty name makes the root of the file tree equal to the root of the catalog.
      mRootFolder = new FileFolder(catalog.ToFirst<Catalog, Folder>(), "");
    }

    #region ICADLibItem Members

    public string SystemName { get { return Name; } }
    /// <summary>
    /// The name is looked up again in the current language each time it is read.
    /// </summary>
    public string Name { get { return Common.Lang.Get("FAILY", "Файлы"); } }
    public int DbId { get { return 0; } }
    public string QName { get { return Name; } }
    public IEnumerable<ICADLibItem> Subitems { get { return mRootFolder.Subitems; } }
    public IEnumerable<ICADLibItem> Objects { get { return FLib.Empty<ICADLibItem>.Seq; } }
    #endregion
  }
}
