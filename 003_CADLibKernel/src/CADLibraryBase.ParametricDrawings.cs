/*
 * Builds a CSV export of a library object's parameters and reads the object's parametric XML
 * drawing from the database. ExportCSV seeds a list with the active object and passes it to
 * ExpandObjectHierarchy. When asked, it also walks each Parametric/Graphics/Nodes/Node element and
 * adds one export object per nested Element. The list is then written as four rows: paths,
 * parameter names, captions and values, in list order. Smaller helpers read an object's name and
 * delete its files by category.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.IO;
using LightweightDataAccess;
using NExtensions;
using System.Text;

namespace CADLibKernel
{
  public partial class CADLibraryBase
  {

    #region Parametric Drawings

    /// <summary>
    /// Appends rows to res rather than replacing its contents; null parameter values become empty
    /// strings.
    /// </summary>
    private void GetObjectExtParameters(int nIdObject, Func<dynamic, dynamic> getExtParamTable, List<CLibObjectParamValue> res)
    {
      CurrentDbContext.QuerySet<CLibObjectParamValue>(
        db => getExtParamTable(db)
                .Where(idObject: nIdObject)
                .idParamDef
                .idParamDef
                .ParamDefs(),
        (p, pd) => new CLibObjectParamValue(
          pd.Name,
          pd.Caption,
          p.Value != null ? p.Value.ToString() : string.Empty,
          p.Comment),
          rows => res.AddRange(rows)
        );
    }

    /// <summary>
    /// Overwrites the file and writes it in code page 1251. Any exception is reported and false is
    /// returned, so a partly written file may remain.
    /// </summary>
    public bool ExportCSV(CLibObjectInfo mActiveObject, string path, bool bExportNodes)
    {
      try
      {
        List<CLibCSVExportObject> objects = new List<CLibCSVExportObject>();
        // The active object is the root of the list, with id "1".
        objects.Add(new CLibCSVExportObject("1", mActiveObject));

        ExpandObjectHierarchy(objects);

        if (bExportNodes) //Need export Nodes ?
          ExpandObjectNodes(mActiveObject, objects);

        using (StreamWriter w = new StreamWriter(path, false, Encoding.GetEncoding(1251)))
        {
          // bFirst is true only for the first object in each row and is reset before each of the
          // four passes.
          Boolean bFirst = true;
          foreach (var obj in objects) //Export object path 
          {
            obj.WritePath(w, bFirst);
            bFirst = false;
          }
          // Each pass ends its row here; the values row gets no trailing line break.
          w.WriteLine();

          bFirst = true;
          foreach (var obj in objects) //Export object param names
          {
            obj.WriteParamNames(w, bFirst);
            bFirst = false;
          }
          w.WriteLine();

          bFirst = true;
          foreach (var obj in objects) //Export object param captions
          {
            obj.WriteParamCaptions(w, bFirst);
            bFirst = false;
          }
          w.WriteLine();

          bFirst = true;
          foreach (var obj in objects) //Export object param values
          {
            obj.WriteParamValues(w, bFirst);
            bFirst = false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        ReportError(ex);
        return false;
      }
    }

    /// <summary>
    /// Node export is best effort. A null document returns silently, and exceptions are reported
    /// but not rethrown, so ExportCSV still writes whatever was added before a failure.
    /// </summary>
    private void ExpandObjectNodes(CLibObjectInfo activeObject, List<CLibCSVExportObject> objects)
    {
      try
      {
        XmlDocument xmlDoc = this.DownloadXmlParametric(activeObject.idObject);
        if (xmlDoc == null)
          return;

        XmlNodeList xmlNodes = xmlDoc.SelectNodes("Parametric/Graphics/Nodes/Node");
        foreach (XmlNode n in xmlNodes)
        {
          // A node without an id attribute throws and stops the remaining nodes.
          Int32 nNodeId = Convert.ToInt32(n.Attributes["id"].Value);
          XmlNode nodeElement = n.SelectSingleNode("Element");
          ExpandNodeElement(nodeElement, nNodeId, objects);
        }


      }
      catch (Exception ex)
      {
        ReportError(ex);
      }
    }

    /// <summary>
    /// Yields null when the query, the download or the parsing fails, because the generic overload
    /// catches, reports and returns null.
    /// </summary>
    public XmlDocument DownloadXmlParametric(Int32 nIdObject)
    {
      return DownloadXmlParametric(nIdObject, (stream) =>
      {
        var xDoc = new XmlDocument();
        xDoc.Load(stream);
        return xDoc;
      }
      );
    }

    public T DownloadXmlParametric<T>(Int32 nIdObject, Func<MemoryStream, T> createFromStream)
      where T : class
    {
      try
      {
        return DownloadXmlParametric(CurrentDbContext, nIdObject, createFromStream );
      }
      catch (Exception ex)
      {
        ReportError(ex);
        return null;
      }
    }


    /// <summary>
    /// Throws from First when the object has no XML file in the Parametric category. ToArray runs
    /// createFromStream for every matching row before the first result is taken.
    /// </summary>
    public static T DownloadXmlParametric<T>(DbContext dbContext, Int32 nIdObject, Func<MemoryStream, T> createFromStream)
      where T : class
    {
      return
          DataExtensions.ToEnumerable<T>(@"
select Data 
    from Files F
    inner join ObjectFiles O on F.idFile=O.idFile 
    inner join FileCategories FC on FC.idFileCategory=F.idFileCategory 
    inner join FileTypes FT on FT.idFileType=F.idFileType 
    where FT.Extension='XML' AND FC.SysName='Parametric' AND O.idObject=" + nIdObject.ToString(),
          new DMakeDbCommandInfo(dbContext.Command),
          row =>
          {
            // The stream is disposed when the lambda returns, so createFromStream must finish
            // reading it before returning.
            using (var mStream = new MemoryStream())
            {
              var bw = new BinaryWriter(mStream);
              DownloadFile((IDataReader)row, 0, bw);

              // Rewinds the stream because writing leaves the position at the end, where a loader
              // would find no data.
              mStream.Seek(0, System.IO.SeekOrigin.Begin);
              return createFromStream(mStream);
            }
          })
       .ToArray().First();

    }



    /// <summary>
    /// Recurses depth first, so a parent element precedes its sub-elements in objects. All of them
    /// share the same nNodeId.
    /// </summary>
    private void ExpandNodeElement(XmlNode nodeElement, Int32 nNodeId, List<CLibCSVExportObject> objects)
    {
      String strName = nodeElement.Attributes["name"].Value;
      Int32 nElemId = Convert.ToInt32(nodeElement.Attributes["id"].Value);

      CLibCSVExportObject obj = new CLibCSVExportObject(nNodeId, strName, nElemId);
      objects.Add(obj);

      XmlNodeList paramNodes = nodeElement.SelectNodes("Parameters/Parameter");
      if (paramNodes != null && paramNodes.Count > 0)
      {
        foreach (XmlNode p in paramNodes)
        {
          String strParamName = p.Attributes["name"].Value;
          String strParamValue = p.Attributes["value"].Value;
          String strParamCaption = p.Attributes["caption"].Value;
          // An empty caption in the XML falls back to the caption from the parameter definition
          // with that name.
          if (strParamCaption == "")
            strParamCaption = GetParamDefCaption(strParamName);
          obj.mParameters.Add(new CLibObjectParamValue(strParamName, strParamCaption, strParamValue, ""));
        }
      }

      XmlNodeList subElemNodes = nodeElement.SelectNodes("Elements/Element");
      if (subElemNodes != null)
      {
        foreach (XmlNode n in subElemNodes)
        {
          ExpandNodeElement(n, nNodeId, objects);
        }
      }
    }




    #endregion

    #region Miscellaneous

    /// <summary>
    /// Reports any exception and returns an empty string.
    /// </summary>
    public string GetObjectName(Int32 nObjectId)
    {
      try
      {
        return CurrentDbContext.QuerySingleOrDefault<dynamic>(
          db => db.Objects.Where(idObject: nObjectId),
          row => row.Name
          );
      }
      catch (Exception ex)
      {
        ReportError(ex);
        return "";
      }

    }

    private void RemoveFilesByCategory(Int32 nObjectId, String strCatId)
    {
      SP(0).spFilesDeleteByCategory(idObject: nObjectId, category: strCatId);
    }

    /// <summary>
    /// bCleanAfter is passed to the procedure as its cleanup argument.
    /// </summary>
    private void RemoveFilesByCategoryId(Int32 nObjectId, Int32 nCatId, Boolean bCleanAfter)
    {
      SP(0).spFilesDeleteByCategoryId(idObject: nObjectId, idCategory: nCatId, cleanup: bCleanAfter);
    }
    #endregion
  }
}
