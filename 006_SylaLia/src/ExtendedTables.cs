/*
 * Plain data holders for table import: an imported table with its staging name, the mapping of one
 * parameter from source to destination, conflict-resolution choices, and parameter table
 * descriptions.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using NExtensions;


namespace SylaLia
{
public class ImportedTableInfo
{
    /* table element,
     * staging table name - "" if not staged
     */
    public XElement      XTable;
    public string        StagingTableName;
};

public class ParameterMappingInfo
{
    public string ParamName;
    public string DestHT;
    public string DestVT;
    public string SrcHT;
    public string SrcVT;
    public string TypeConversion;
    public string StringTruncation;
    
    /// <summary>
    /// Uses the first destination/source pair that has both values set, checking DestHT/SrcHT, then
    /// DestHT/SrcVT, then DestVT/SrcHT, and otherwise DestVT/SrcVT; for example, ParamName Width
    /// with DestHT T1 and SrcVT V2 gives Width (T1 &lt;- V2).
    /// </summary>
    public override string ToString()
    {
        string strQM = "{0} ({1} <- {2})";
        if (DestHT != null && SrcHT != null)
            return strQM.With(ParamName, DestHT, SrcHT);
        else if (DestHT != null && SrcVT != null)
            return strQM.With(ParamName, DestHT, SrcVT);
        else if (DestVT != null && SrcHT != null)
            return strQM.With(ParamName, DestVT, SrcHT);
        else
            return strQM.With(ParamName, DestVT, SrcVT);
    }            
}

public class ImportedObjectConflictResolution
{
    public EObjectConflictResolution ObjectConflictResolution;
    public EParameterConflictResolution ParameterConflictResolution;
}

public class ImportConflictResolution
{
    public bool Cancel;
    public ImportedObjectConflictResolution DefaultObjectConflictResolution;
    public ImportedObjectConflictResolution DefaultFileConflictResolution;
    /// <summary>
    /// Per-item choices keyed by integer id, with one map for objects and one for files, each next
    /// to its matching default.
    /// </summary>
    public Dictionary<int, ImportedObjectConflictResolution> Objects;
    public Dictionary<int, ImportedObjectConflictResolution> Files;
    public string[] NewUsers;
    public System.Guid? ProjectOptionsUID;
};

public class ParamTableColumn
{
    public string        Name;
    public int           idType;
}

public class ParamTableInfo
{
    public int Id;
    public string Name;
    public List<ParamTableColumn> Columns;          // First column is idObject
}
}
