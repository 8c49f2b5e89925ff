/*
 * Defines the pieces of a database import. Importer runs an ImportBuild for a set of locators and
 * reports how it ended. Subclasses supply TableContainer and TableReader objects that expose
 * source tables, their versions and column mappings, described by ColumnMappingInfo.
 * ImportParametersBuild fills one horizontal ("extended") destination parameter table. Its Build
 * dependency steps generate SQL from templates into the Query array, and InsertIntoHorizontalTable
 * then runs those statements in a fixed order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using SyleVik;
using FLib;
using LightweightDataAccess;
using NAlgorithms;
using NBuild;
using NData;
using NExtensions;

namespace SylaLia
{
  /// <summary>
  /// Decision for one conflicting object: whether to import it and how its parameters merge. True
  /// and False are shared preset instances with public mutable fields, so changing a field on one
  /// changes it for every user.
  /// </summary>
  public class ConflictResolutionAction
  {
    public static readonly ConflictResolutionAction True =
      new ConflictResolutionAction () { ImportObject = true };
    public static readonly ConflictResolutionAction False =
      new ConflictResolutionAction () { ImportObject = false };


    public bool ImportObject;
    public EMergeAction ParameterMergeAction;
    public bool IsDefault;

    public ConflictResolutionAction ()
    {
    }
  }

  /// <summary>
  /// Describes one column copied from source to target, built from its XML element. ToString treats
  /// a negative index as unset and falls back to the name on that side.
  /// </summary>
  public class ColumnMappingInfo
  {
    public readonly XElement XColumn;

    public int SourceIndex;
    public string SourceName;

    public int TargetIndex;
    public string TargetName;
    public int? TargetColumnLength;
    public string[] SqlType;

    public SqlDbType SqlDbType;
    public Option <ForeignKeyInfo> ForeignKey = None <ForeignKeyInfo>.Value;

    public readonly bool TrimEndNull;


    public ColumnMappingInfo (XElement xColumn)
    {
      XColumn      = xColumn;
      // TrimEndNull is true only when the trimEndNull attribute equals 1; a missing attribute
      // defaults to 0 and so gives false.
      TrimEndNull  = xColumn.Int ("trimEndNull", defaultValue:0) == 1;
    }

    /// <summary>
    /// PostgreSQL is the only server type that gets the quoted name; every other server gets
    /// SourceName unchanged.
    /// </summary>
    public string AdaptedSourceName (EServerType ServerType)
    {
      return ServerType.EqualsAny (EServerType.PGSQL) ? SourceName.Quote () : SourceName;
    }

    public string AdaptedTargetName (EServerType ServerType)
    {
      return ServerType.EqualsAny (EServerType.PGSQL) ? TargetName.Quote () : TargetName;
    }

    /// <summary>
    /// Only these four variable-length and long text types count; fixed-length Char and NChar give
    /// false.
    /// </summary>
    public bool IsStringType
    {
      get
      {
        switch (SqlDbType)
        {
          case SqlDbType.NText:
          case SqlDbType.NVarChar:
          case SqlDbType.Text:
          case SqlDbType.VarChar:
            return true;
          default:
            return false;
        }
      }
    }


    /// <summary>
    /// Prefers an index over a name on each side. For example, SourceIndex 2, TargetIndex 5 and
    /// TargetName "Code" give "2 -&gt; 5 (Code)", while SourceIndex -1 and TargetIndex 5 give
    /// "SourceName -&gt; 5".
    /// </summary>
    public override string ToString ()
    {
      if (SourceIndex >= 0 && TargetIndex >= 0)
        return "{0} -> {1} ({2})".With (SourceIndex, TargetIndex, TargetName);
      else if (SourceIndex >= 0)
        return "{0} -> {1}".With (SourceIndex, TargetName);
      else if (TargetIndex >= 0)
        return "{0} -> {1}".With (SourceName, TargetIndex);
      else
        return "{0} -> {1}".With (SourceName, TargetName);
    }
  }

  public class ForeignKeyInfo
  {
    public XElement XForeignTable, XColumn;
    public string ForeignTableAlias;
  }

  /// <summary>
  /// Derives from OperationCanceledException, so ImportDatabaseFromLocation catches it and returns
  /// false.
  /// </summary>
  public class ImportCanceledException : OperationCanceledException
  {
  }

  /// <summary>
  /// Base for source-specific importers. The delegates and destination connection given to the
  /// constructor are kept for the build, which receives this importer as its Parent.
  /// </summary>
  public abstract class Importer
  {
    internal readonly DbConnectionInfo  mConnDestination;
            public readonly bool        InitializeDestination;
    private readonly DResolveConflicts  mResolveConflicts;
            public readonly DReportExchangeProgress ReportProgress;
    internal readonly DPostImportAction mPostImportAction;

    public DbConnectionInfo connDestination
    {
      get {return mConnDestination;}
    }

    public Importer (DbConnectionInfo connDestination, bool bInitializeDestination, DResolveConflicts resolveConflicts,
      DReportExchangeProgress reportProgress, DPostImportAction postImportAction)
    {
      mConnDestination    = connDestination;
      InitializeDestination = bInitializeDestination;
      mResolveConflicts   = resolveConflicts;
      ReportProgress      = reportProgress;
      mPostImportAction   = postImportAction;
    }

    /// <summary>
    /// Runs the whole import as an ImportBuild starting at its Main step. Returns true after
    /// reporting completion, and false when the build is canceled or aborted. Any other exception
    /// reaches the caller, and no completion is reported.
    /// </summary>
    public bool ImportDatabaseFromLocation (object [] locators, string publicLocator, XElement xExchange,
                                            int idUser, DMakeParameterStorageBuild makeParameterStorageBuild,
                                            ImportParameters iparams)
    {
      try
      {
        var build = new ImportBuild (
          mResolveConflicts, makeParameterStorageBuild, xExchange, iparams)
        { Parent = this, Locators = locators, PublicLocator = publicLocator, idUser = idUser };
        build.Execute (build.Main);

        // Completion is reported only after Execute returns without throwing. The public locator
        // passes through NormalizeFormatString before it is inserted into the message.
        ReportProgress (EDataExchangeProgress.Title, "Импорт завершён");
        ReportProgress (EDataExchangeProgress.Text,
          "Завершён импорт из источника: \"{0}\"."
          .With (LoggingBuild.NormalizeFormatString (publicLocator)));
        ReportProgress (EDataExchangeProgress.SecondaryText, "");
        return true;
      }
      catch (OperationCanceledException)
      {
        return false;
      }
      catch (OperationAbortedException)
      {
        return false;
      }
    }

    /// <summary>
    /// Implemented per source kind to give the container for a single locator.
    /// </summary>
    public abstract Importer.TableContainer OpenContainer (object locator, XElement xExchange);

    /// <summary>
    /// A source of tables. Open reports success as a bool, ScanTables yields one reader per table,
    /// and DbVersion is an Option, so it may carry no value.
    /// </summary>
    public abstract class TableContainer : IDisposable
    {
      public abstract bool       Open       (object locator, XElement xExchange);
      public abstract void       Dispose    ();
      public abstract Option <int> DbVersion  {get;}
      public abstract IEnumerable <Importer.TableReader> ScanTables ();
    }

    /// <summary>
    /// One source table: its name, version, column names and extended flag. Subclasses supply the
    /// row count, the column mapping for a destination table element and a reader over the rows.
    /// </summary>
    public abstract class TableReader
    {
      public string       TableName;
      public int          Version;
      public string       VersionString;
      public bool         IsExtended;
      public List<string> Columns;

      /// <summary>
      /// Parameter tables are exactly the extended ones, so the two flags never differ.
      /// </summary>
      public bool IsParamTable
      {
        get
        {
          return IsExtended;
        }
      }

      public abstract Option <int>              CountRows       ();
      public abstract void                      SkipTable       ();
      public abstract IEnumerable <ColumnMappingInfo> GetColumnMapping (XElement xTable);
      public abstract IDataReader               GetDataReader   ();
    }
  }

  /// <summary>
  /// Fills one extended destination table from parameter mappings held by the parent ImportBuild.
  /// Generator steps store SQL in Query, and InsertIntoHorizontalTable executes it.
  /// </summary>
  internal class ImportParametersBuild : Build
  {
    /// <summary>
    /// Query is indexed as [operation, destination orientation, source orientation]. The first
    /// constants pick the operation, with LAST as the array size, and V and H pick vertical or
    /// horizontal.
    /// </summary>
    const int INSERT = 0, UPDATE = 1, DELETE = 2, FIND = 3, ADD = 4, LAST = 5;
    const int V = 0, H = 1;
    private readonly ImportBuild Parent;
    private readonly XElement xDestinationTable;

    private Dictionary <string, List <ParameterMappingInfo>> HSourceTables;
    private List <ParameterMappingInfo> VSourceParameters;
    /// <summary>
    /// Each cell holds an array of SQL statements, or null if nothing was generated. For example,
    /// Query[UPDATE, H, V] holds one statement per vertical source parameter.
    /// </summary>
    private readonly string [,,] [] Query  = new string [LAST, 2, 2] [];


    public ImportParametersBuild (ImportBuild parent, XElement xDestTable)
    {
      Parent = parent;
      xDestinationTable = xDestTable;
    }

    public void Main ()
    {
      DEPENDS (InsertIntoHorizontalTable);
    }

    /// <summary>
    /// Does nothing unless the destination is marked extended. Its dependencies build the
    /// statements first and, when conflict resolution is set, delete existing parameters before any
    /// statement here runs.
    /// </summary>
    void InsertIntoHorizontalTable ()
    {
      if (CONDITION (IsHorizontalParametersTable))
      {
        DEPENDS (MakeUpdateHorizontalFromHorizontalParametersQuery,
                 MakeUpdateHorizontalFromVerticalParametersQuery,
                 DeleteExistingParameters);

        Parent.Parent.ReportProgress (EDataExchangeProgress.Text, "{0}"
          .With (xDestinationTable.Str ("caption")));
        Parent.Parent.ReportProgress (EDataExchangeProgress.Subprogress, 0);
        Parent.Parent.ReportProgress (EDataExchangeProgress.SubprogressMax, 0);
        Parent.Parent.ReportProgress (EDataExchangeProgress.SecondaryText, "копирование в рабочую таблицу...");

        // Fixed order: INSERT from vertical then horizontal sources, FIND for horizontal then
        // vertical, UPDATE and ADD from vertical, and UPDATE from horizontal last. A slot left
        // null is skipped by run.
        run (Query [INSERT, H, V]);
        run (Query [INSERT, H, H]);
        run (Query [FIND,   H, H]);
        run (Query [FIND,   H, V]);
        run (Query [UPDATE, H, V]);
        run (Query [ADD,    H, V]);
        run (Query [UPDATE, H, H]);
      }
    }

    /// <summary>
    /// Runs each statement on Parent.ParamCommand with 3600 as the timeout argument. A null array
    /// is skipped and an empty one runs nothing.
    /// </summary>
    void run (string [] qs)
    {
      if (qs != null)
        foreach (string q in qs)
          q.NonQuery (Parent.ParamCommand, 3600);
    }

    /// <summary>
    /// Maps each horizontal source table name to its parameters mapped to this destination and
    /// leaves out names in Parent.ExcludedParams. A source table whose parameters are all excluded
    /// still gets a key with an empty list.
    /// </summary>
    void GetHSourceTables ()
    {
      HSourceTables =
        (from pm in Parent.ParameterMapping where pm.DestHT != null && pm.DestHT == xDestinationTable.name()
         where pm.SrcHT != null
         group pm by pm.SrcHT into ps
         select new
         {
           SrcHT  = ps.Key,
           Params = (from p in ps
                     where !Parent.ExcludedParams.Contains (p.ParamName)
                     select p).ToList (),
         }).
        ToDictionary (ps => ps.SrcHT, ps => ps.Params);
    }

    /// <summary>
    /// Keeps the mappings for this destination that read from a vertical source table. Of those,
    /// only the ones whose table passes Parent.SourceTableExists go into VSourceParameters.
    /// </summary>
    void GetVSourceParameters ()
    {
      List <ParameterMappingInfo>
      allowedVSourceParameters =
        (from pm in Parent.ParameterMapping where pm.DestHT != null && pm.DestHT == xDestinationTable.name()
         where pm.SrcVT != null
         select pm).ToList ();

      VSourceParameters =
        (from pm in allowedVSourceParameters
         where          Parent.SourceTableExists (pm.SrcVT)
         select pm).ToList ();
    }

    /// <summary>
    /// Builds a single statement that inserts idObject rows into the destination. The template text
    /// is first formatted with the stage value for the destination server type. For destination T
    /// it reads "INSERT INTO T (idObject)" followed by the formatted template.
    /// </summary>
    void MakeInsertEmptyHorizontalParametersQuery ()
    {
      DEPENDS (GetHSourceTables);
      var t = new SqlTemplates.InsertHorizontalFromHorizontalParametersTemplate
      {
        DestinationTable = xDestinationTable.name(),
        SourceTables     = HSourceTables,
      };

      Query [INSERT, H, H] = new [] {
        "\r\nINSERT INTO {0} (idObject)\r\n{1}".With (xDestinationTable.name(), t.TransformText().With (
          Parent.iparams.Stage (Parent.Parent.connDestination.ServerType)))};
    }

    /// <summary>
    /// Builds the horizontal-source statements: UPDATE holds the update and set templates in that
    /// order, and FIND holds the find template. Without conflict resolution, each template defaults
    /// to ImportizeParameters.
    /// </summary>
    void MakeUpdateHorizontalFromHorizontalParametersQuery ()
    {
      if (CONDITION (IsHorizontalParametersTable))
      {
        DEPENDS (MakeInsertEmptyHorizontalParametersQuery, GetHSourceTables);
        var t = new SqlTemplates.UpdateHorizontalFromHorizontalParametersTemplate
        {
          DestinationTable = xDestinationTable.name(),
          SourceTables     = HSourceTables,
          DefaultParameterResolution = hasConflictResolution()
            ? parameterConflictResolution
            : EParameterConflictResolution.ImportizeParameters,
        };

        var t2 = new SqlTemplates.FindAddedHFromHParameters
        {
          DestinationTable = xDestinationTable.name(),
          SourceTables     = HSourceTables,
          DefaultParameterResolution = hasConflictResolution()
            ? parameterConflictResolution
            : EParameterConflictResolution.ImportizeParameters,
        };

        var t3 = new SqlTemplates.SetHorizontalFromHorizontalParametersTemplate
        {
          DestinationTable = xDestinationTable.name(),
          SourceTables     = HSourceTables,
          DefaultParameterResolution = hasConflictResolution()
            ? parameterConflictResolution
            : EParameterConflictResolution.ImportizeParameters,
        };

        Query [UPDATE, H, H] = new [] {t.TransformText ().With (Parent.iparams.Stage (Parent.Parent.connDestination.ServerType)),
          t3.TransformText ().With (Parent.iparams.Stage (Parent.Parent.connDestination.ServerType))};

        Query [FIND, H, H] = new [] {
          t2.TransformText ().With (Parent.iparams.Stage (Parent.Parent.connDestination.ServerType))};
      }
    }

    /// <summary>
    /// Builds one insert per vertical source parameter, taking DestHT and SrcVT from the mapping
    /// itself. With no vertical parameters the slot becomes an empty array rather than null.
    /// </summary>
    void MakeInsertHorizontalFromVerticalParametersQuery ()
    {
      if (CONDITION (IsHorizontalParametersTable))
      {
        DEPENDS (GetVSourceParameters);

        Query [INSERT, H, V] = (from t in VSourceParameters
          select new SqlTemplates.InsertHorizontalFromVerticalParametersTemplate
          {
            DestinationTable = t.DestHT,
            SourceTable      = t.SrcVT,
            ParamName        = t.ParamName,
          }.TransformText().With (
            Parent.iparams.Stage (Parent.Parent.connDestination.ServerType))).ToArray ();
      }
    }

    /// <summary>
    /// Builds an update, a find and an add statement for each vertical source parameter, all in
    /// VSourceParameters order. All three carry the mapping's type conversion, and update and add
    /// also carry string truncation.
    /// </summary>
    void MakeUpdateHorizontalFromVerticalParametersQuery ()
    {
      if (CONDITION (IsHorizontalParametersTable))
      {
        DEPENDS (MakeInsertHorizontalFromVerticalParametersQuery, GetVSourceParameters);

        Query [UPDATE, H, V] = (from t in VSourceParameters
          select new SqlTemplates.UpdateHorizontalFromVerticalParametersTemplate
          {
            DestinationTable = t.DestHT,
            SourceTable      = t.SrcVT,
            ParamName        = t.ParamName,
            TypeConversion   = t.TypeConversion,
            StringTruncation = t.StringTruncation,
            DefaultParameterResolution = hasConflictResolution()
              ? parameterConflictResolution
              : EParameterConflictResolution.ImportizeParameters,
          }.TransformText().With (
            Parent.iparams.Stage (Parent.Parent.connDestination.ServerType))).ToArray ();

        Query [FIND, H, V] = (from t in VSourceParameters
          select new SqlTemplates.FindAddedHFromVParameters
          {
            DestinationTable = t.DestHT,
            SourceTable      = t.SrcVT,
            ParamName        = t.ParamName,
            TypeConversion   = t.TypeConversion,
            DefaultParameterResolution = hasConflictResolution()
              ? parameterConflictResolution
              : EParameterConflictResolution.ImportizeParameters,
          }.TransformText().With (
            Parent.iparams.Stage (Parent.Parent.connDestination.ServerType))).ToArray ();

        Query [ADD, H, V] = (from t in VSourceParameters
          select new SqlTemplates.AddHFromVParameters
          {
            DestinationTable = t.DestHT,
            SourceTable      = t.SrcVT,
            ParamName        = t.ParamName,
            TypeConversion   = t.TypeConversion,
            StringTruncation = t.StringTruncation,
            DefaultParameterResolution = hasConflictResolution()
              ? parameterConflictResolution
              : EParameterConflictResolution.ImportizeParameters,
          }.TransformText().With (
            Parent.iparams.Stage (Parent.Parent.connDestination.ServerType))).ToArray ();
      }
    }

    /// <summary>
    /// Runs at once instead of through Query, on Parent.Command with no explicit timeout, and only
    /// when conflict resolution is configured. Its parameter list is every parameter mapped to this
    /// destination, including excluded ones and ones whose source table is absent.
    /// </summary>
    void DeleteExistingParameters ()
    {
      if (hasConflictResolution())
      {
        string query = new SqlTemplates.DeleteExistingHorizontalParameters
        {
          DestinationTableName = xDestinationTable.name(),
          Parameters           = (from pm in Parent.ParameterMapping
                                  where pm.DestHT != null
                                  where pm.DestHT == xDestinationTable.name()
                                  select pm.ParamName).ToArray (),
          DefaultParameterResolution = parameterConflictResolution,
        }.TransformText().With (
          Parent.iparams.Stage (Parent.Parent.connDestination.ServerType));

        query.NonQuery (Parent.Command);
      }
    }

    bool isVerticalParametersTable ()
    {
      return xDestinationTable.Int ("vertical") != 0;
    }

    /// <summary>
    /// Reads the extended attribute; any nonzero value marks the table as horizontal.
    /// </summary>
    public bool IsHorizontalParametersTable ()
    {
      return xDestinationTable.Int ("extended") != 0;
    }

    /// <summary>
    /// Dereferences the default object resolution without null checks. Every read of it in this
    /// class is guarded by hasConflictResolution.
    /// </summary>
    EParameterConflictResolution parameterConflictResolution
    {
      get
      {
        return Parent.ImportConflictResolution.DefaultObjectConflictResolution.ParameterConflictResolution;
      }
    }

    /// <summary>
    /// True only when both ImportConflictResolution and its DefaultObjectConflictResolution are
    /// set.
    /// </summary>
    bool hasConflictResolution ()
    {
      return
        Parent.ImportConflictResolution != null &&
        Parent.ImportConflictResolution.DefaultObjectConflictResolution != null;
    }
  }
}
