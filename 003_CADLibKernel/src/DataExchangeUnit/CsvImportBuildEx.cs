/*
 * Imports rows of a CSV file into the object library in one of two modes. In DimType mode, each
 * data row becomes a new copy of a template object tree: the objects, subobjects, file links and
 * parameters are cloned in the database, and the CSV cells go into temp table tt_CsvParam, keyed
 * by tree path. In Parameters mode, the cells go into tt_CsvParam by row and column, after
 * optional formula evaluation. Start hands LoadObjects and LoadObjectParameters to the Build
 * base's DEPENDS. LoadHeader reads the header rows into paramHeader, which the later steps share
 * along with ParamDefs, the reserved id range and the temp tables. Main runs inside the temp-table
 * scope opened by LoadObjects, and goes no further than LoadHeader when format errors were
 * recorded.
 */
using FLib;
using LightweightDataAccess;
using NAlgorithms;
using NBuild;
using NData;
using NExtensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace CADLibKernel.DataExchangeUnit
{
    internal partial class CsvImportBuild : Build
    {
        /// <summary>
        /// Selects both the header layout chosen in the constructor and which steps do work; most
        /// steps check it inside CONDITION.
        /// </summary>
        private eCsvImportMode mode;
        /// <summary>
        /// Maps parameter names, ignoring case, to their ids, plus the pseudo entry
        /// SYS_OBJECT_NAME; it is filled by LoadParamDefs and stays null until then.
        /// </summary>
        private Dictionary<string, idParamDef> ParamDefs;

        private readonly idObject templateObject;
        private readonly CsvImport.Options options;
        private readonly CADLibraryBase library;
        private readonly DbContext dbContext;
        private readonly Action<string> overall;
        private readonly Action<int, int> partial;
        private readonly Func<CsvEnumerable> makeCsvEnum;
        /// <summary>
        /// Number of data rows after the header rows, computed by LoadHeader; in DimType mode each
        /// data row becomes one new root object.
        /// </summary>
        private int newRootCount;
        private const char PATH_SEP = '_';
        private const int TEMPLATE_OBJECT_LEVEL = 1;
        private const int NODE_PATH_LENGTH = 2;
        private const string PART_TYPE_NAME = "PART_TYPE";
        private const bool PermanentBufferTables = false;
        private readonly string timestamp = (string)System.DateTime.Now.FormatSeparatorless();

        /// <summary>
        /// Meaning of each leading CSV line in order; its length is how many lines are skipped
        /// before data rows.
        /// </summary>
        private eHeaderLine[] HeaderLines = Empty<eHeaderLine>.Array;
        /// <summary>
        /// Included columns keyed by zero-based CSV column index; it stays empty when the header is
        /// malformed, so later column filters drop every cell.
        /// </summary>
        private Dictionary<int, ParamHeader> paramHeader = Empty<int, ParamHeader>.Dict;

        /// <summary>
        /// Maps (node id, element id) to parameter name and then to the XAttribute in xmlTemplate
        /// that receives the CSV value; the inner dictionaries ignore case.
        /// </summary>
        private readonly Dictionary<Tuple<int, int>, Dictionary<string, XAttribute>> xmlTemplateParams = new Dictionary<Tuple<int, int>, Dictionary<string, XAttribute>>();
        /// <summary>
        /// Starts true and is only ever lowered, by LoadHeader (a column was excluded) or by
        /// VerifyObjectStructure (a path has no matching template object).
        /// </summary>
        public bool StructureMatch = true;
        /// <summary>
        /// Collected header-format messages; if any are present, Main and LoadObjects skip all
        /// database work.
        /// </summary>
        public readonly List<string> InputFormatErrors = new List<string>();
        private idParamDef? idPartType;
        private bool isPartTypeVertical;
        private string partTypeTableName;

        private XDocument xmlTemplate;

        /// <summary>
        /// First id of the block reserved by spGetNextObjectsId; new roots take the first
        /// newRootCount ids and subobjects take the rest.
        /// </summary>
        private long idNewObjFirst;

        /// <summary>
        /// Only DimType and Parameters set HeaderLines; any other mode leaves it empty, so every
        /// CSV line counts as data and no columns are included.
        /// </summary>
        public CsvImportBuild(eCsvImportMode mode, idObject templateObject, CsvImport.Options options, CADLibraryBase library, DbContext dbContext, Action<string> overall, Action<int, int> partial, Func<CsvEnumerable> makeCsvEnum)
        {
            switch (mode)
            {
                case eCsvImportMode.DimType:
                    // DimType expects three header rows: tree path, parameter name, then caption.
                    HeaderLines = new[] { eHeaderLine.Path, eHeaderLine.ParamName, eHeaderLine.ParamCaption };
                    break;

                case eCsvImportMode.Parameters:
                    // Parameters expects two header rows: parameter name, then formula.
                    HeaderLines = new[] { eHeaderLine.ParamName, eHeaderLine.Formula };
                    break;
            }
            this.mode = mode;
            this.templateObject = templateObject;
            this.options = options;
            this.library = library;
            this.dbContext = dbContext;
            this.overall = overall;
            this.partial = partial;
            this.makeCsvEnum = makeCsvEnum;
        }

        /// <summary>
        /// Substituted into the MS SQL branch of query text to reach a local temp table.
        /// </summary>
        private string tempTablePrefix
        {
            get
            {
                return "#";
            }
        }

        /// <summary>
        /// Posts the first status text through overall, then requests both loaders; each one checks
        /// the mode itself, so only the matching one does work.
        /// </summary>
        public void Start()
        {
            overall("Подготовка...");
            DEPENDS(LoadObjects, LoadObjectParameters);
        }

        /// <summary>
        /// Runs inside the temp-table scope of LoadObjects, so the copy, graphics and update steps
        /// can read tt_RootObject, tt_Subobject and tt_CsvParam.
        /// </summary>
        private void Main()
        {
            DEPENDS(LoadHeader);
            if (!InputFormatErrors.Any())
                DEPENDS(CopyFileRefs, CreateParametricGraphics, UpdateParamValues, UpdateCalculatedParameters);
        }

        /// <summary>
        /// Enumerates the whole CSV once. Header rows fill the arrays, and every line, header
        /// included, is counted so the data-row count is known before any ids are reserved.
        /// </summary>
        private void LoadHeader()
        {
            IList<string> paths = null;
            IList<string> paramDefNames = null;
            IList<string> paramDefCaptions = null;
            IList<string> formulae = null;
            var csv = makeCsvEnum();
            {
                var iLine = 1;
                foreach (var line in csv)
                {
                    if (iLine <= this.HeaderLines.Length)
                    {
                        switch (this.HeaderLines[iLine - 1])
                        {
                            case eHeaderLine.Path:
                                // Paths and names are upper-cased so that later lookups and
                                // node-path parsing do not depend on case; captions and formulae
                                // keep their text.
                                paths = line.Select(s => s.ToUpper()).ToArray();
                                break;

                            case eHeaderLine.ParamName:
                                paramDefNames = line.Select(s => s.ToUpper()).ToArray();
                                break;

                            case eHeaderLine.ParamCaption:
                                paramDefCaptions = line;
                                break;

                            case eHeaderLine.Formula:
                                formulae = line;
                                break;
                        }
                    }

                    iLine++;
                }

                // iLine ends one past the last line. Example: 3 header lines and 10 data lines
                // leave iLine at 14, so newRootCount = 14 - 1 - 3 = 10. A file shorter than the
                // header gives a negative count, which the missing-row check below reports.
                newRootCount = iLine - 1 - HeaderLines.Length;
            }

            var isMissingRow = false;
            var isUnequalColumns = false;
            switch (mode)
            {
                case eCsvImportMode.DimType:
                    // A header row that never arrived leaves its array null, meaning the file had
                    // too few lines.
                    isMissingRow = paths == null || paramDefNames == null || paramDefCaptions == null;
                    if (!isMissingRow)
                        isUnequalColumns = paths.Count != paramDefNames.Count || paths.Count != paramDefCaptions.Count;
                    break;

                case eCsvImportMode.Parameters:
                    isMissingRow = paramDefNames == null || formulae == null;
                    if (!isMissingRow)
                        isUnequalColumns = paramDefNames.Count != formulae.Count;
                    break;
            }

            // Both errors can be recorded for the same file; each is added through the localised
            // text lookup.
            if (isMissingRow)
            {
                InputFormatErrors.Add(Common.Lang.Get("NEPRAVILNYI", "Неправильный формат файла: файл должен содержать не менее {0} строк".With(HeaderLines.Length)));
            }

            if (isUnequalColumns)
            {
                InputFormatErrors.Add(Common.Lang.Get("NEPRAVILNYI_FORMAT", "Неправильный формат файла: различное число столбцов в заголовке"));
            }

            if (!isMissingRow && !isUnequalColumns)
            {
                // One ParamHeader per column, counted from the name row, then filtered by Include.
                // The dictionary keeps the original column index, so excluded columns leave gaps
                // in the keys.
                paramHeader = Enumerable.Range(0, paramDefNames.Count)
                  .Select(i => new ParamHeader(i, paths, paramDefNames, paramDefCaptions, formulae))
                  .Where(p => p.Include(mode))
                  .ToDictionary(ph => ph.ColumnIndex, ph => ph);

                switch (mode)
                {
                    case eCsvImportMode.DimType:
                        // In DimType mode, any column dropped by Include (bad path, blank name,
                        // wrong node-path length) marks the structure as not matching.
                        StructureMatch = StructureMatch && (paramHeader.Count == paramDefNames.Count);
                        break;

                    case eCsvImportMode.Parameters:
                        break;
                }
            }
        }

        /// <summary>
        /// Applies only to DimType imports with at least one node-path column. It downloads the
        /// template object's parametric XML and binds each node-path column to the attribute it
        /// will overwrite: for SYS_OBJECT_NAME the element's name attribute, otherwise the value
        /// attribute of the element's Parameter with that name, compared ignoring case. Columns
        /// whose element or attribute is missing get no binding, and their values are later
        /// ignored.
        /// </summary>
        private void LoadXmlTemplate()
        {
            if (CONDITION(() => mode == eCsvImportMode.DimType && paramHeader.Any(ph => ph.Value.IsNodePath)))
            {
                xmlTemplate = CADLibraryBase.DownloadXmlParametric(dbContext, templateObject.Value, stream => XDocument.Load(stream));
                foreach (var ph in paramHeader.Values)
                {
                    if (ph.IsNodePath)
                    {
                        var paramName = ph.Name.ToString().ToUpper();
                        // After Include, a node path holds exactly two numbers: the node id and
                        // the element id used in the XPath.
                        var pathIds = ph.SplitNumPath;
                        var tupObjEl = Tuple.Create(pathIds[0], pathIds[1]);
                        if (paramName == "SYS_OBJECT_NAME")
                        {
                            var xeObjEl = xmlTemplate.XPathSelectElement(string.Format("Parametric/Graphics/Nodes/Node[@id={0}]//Element[@id={1}]", pathIds[0], pathIds[1]));
                            if (xeObjEl != null)
                            {
                                var xaName = xeObjEl.Attribute("name");
                                if (xaName != null)
                                {
                                    Dictionary<string, XAttribute> d;
                                    if (!xmlTemplateParams.TryGetValue(tupObjEl, out d))
                                        xmlTemplateParams.Add(tupObjEl, d = new Dictionary<string, XAttribute>(StringComparer.CurrentCultureIgnoreCase));
                                    // Dictionary.Add throws if two columns bind the same name on
                                    // the same node and element.
                                    d.Add(paramName, xaName);
                                }
                            }
                        }
                        else
                        {
                            var xeParam = xmlTemplate.XPathSelectElements(string.Format("Parametric/Graphics/Nodes/Node[@id={0}]//Element[@id={1}]/Parameters/Parameter", pathIds[0], pathIds[1]))
                              .ToArray()
                              .FirstOrDefault(xe => xe.Attribute("name") != null && xe.Attribute("name").Value.Equals(paramName, StringComparison.CurrentCultureIgnoreCase));
                            if (xeParam != null)
                            {
                                var xaValue = xeParam.Attribute("value");
                                if (xaValue != null)
                                {
                                    Dictionary<string, XAttribute> d;
                                    if (!xmlTemplateParams.TryGetValue(tupObjEl, out d))
                                        xmlTemplateParams.Add(tupObjEl, d = new Dictionary<string, XAttribute>(StringComparer.CurrentCultureIgnoreCase));
                                    d.Add(paramName, xaValue);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes a name usable as a file name: a double quote becomes an apostrophe, and each of :
        /// &lt; &gt; | \ / ? * becomes an underscore. Example: A/B:C"D becomes A_B_C'D.
        /// </summary>
        private static string normFileName(string fileName)
        {
            var bld = new System.Text.StringBuilder();
            foreach (char c in fileName)
                switch (c)
                {
                    case '"':
                        bld.Append('\'');
                        break;

                    case ':':
                    case '<':
                    case '>':
                    case '|':
                    case '\\':
                    case '/':
                    case '?':
                    case '*':
                        bld.Append('_');
                        break;

                    default:
                        bld.Append(c);
                        break;
                }
            return bld.ToString();
        }

        /// <summary>
        /// One CSV value for one object, as used to build a parametric graphics file; rows with the
        /// same idObjectRoot belong to one file.
        /// </summary>
        private class CsvParamRow
        {
            public int idObjectRoot;
            public int Level;
            public int ElemOrd;
            public int idParamDef;
            public string ParamValue;

            public string ParamName;
            public string PartType;
            public string ObjectName;

            /// <summary>
            /// The file name prefers PartType, then ObjectName, and falls back to the file id as
            /// eight hex digits. Example: with both blank and idFile 255, the name is
            /// F000000FF.xml.
            /// </summary>
            public string MakeParametricFileName(int idFile)
            {
                if (!string.IsNullOrWhiteSpace(PartType))
                    return normFileName(PartType) + ".xml";
                if (!string.IsNullOrWhiteSpace(ObjectName))
                    return normFileName(ObjectName) + ".xml";
                return string.Format("F{0:X8}", idFile) + ".xml";
            }
        }

        /// <summary>
        /// Writes each value into the xmlTemplate attribute bound to its (Level, ElemOrd) and
        /// parameter name, then serialises the whole document. The template is shared and changed
        /// in place, so a value set for an earlier group stays until a later group overwrites it.
        /// </summary>
        private byte[] makeParametricGraphics(IEnumerable<CsvParamRow> parms)
        {
            foreach (var parm in parms)
            {
                Dictionary<string, XAttribute> d;
                XAttribute xe;
                if (xmlTemplateParams.TryGetValue(Tuple.Create(parm.Level, parm.ElemOrd), out d))
                    if (d.TryGetValue(parm.ParamName, out xe))
                        xe.Value = parm.ParamValue;
            }
            using (var ms = new System.IO.MemoryStream())
            {
                xmlTemplate.Save(ms);
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Splits parms into runs of consecutive rows with the same idObjectRoot and yields one
        /// file row per run: root id, file id (counting up from idNewFileFirst), file name and XML
        /// bytes. Example: roots 5, 5, 7 yield (5, first) and then (7, first + 1). Input must be
        /// ordered by root, or a root will get several files. The same fileRow array is yielded
        /// each time, so each row must be consumed before the next is requested.
        /// </summary>
        private IEnumerable<object[]> makeFileRows(

          object[] fileRow, int idNewFileFirst,
          IEnumerable<CsvParamRow> parms)
        {
            int? idObjGroup = null;
            var idFileCur = idNewFileFirst;

            string fileName = null;
            var curObjParams = new List<CsvParamRow>();
            using (var en = parms.GetEnumerator())
                while (true)
                {
                    bool hasNext = en.MoveNext();
                    CsvParamRow param = null;
                    if (hasNext)
                    {
                        param = en.Current;
                        if (idObjGroup == null)
                        {
                            idObjGroup = param.idObjectRoot;
                            // The file name comes from the first row of each group, using the id
                            // that group will receive.
                            fileName = param.MakeParametricFileName(idFileCur);
                        }
                    }
                    // A group is finished when the input ends or the root id changes; the current
                    // row then starts the next group after the finished one is emitted.
                    if (!hasNext || idObjGroup != param.idObjectRoot)
                    {
                        if (idObjGroup != null)
                        {
                            fileRow[0] = idObjGroup.Value;
                            fileRow[1] = idFileCur++;
                            fileRow[2] = fileName;
                            fileRow[3] = makeParametricGraphics(curObjParams);
                            yield return fileRow;
                            if (hasNext)
                            {
                                idObjGroup = param.idObjectRoot;
                                fileName = param.MakeParametricFileName(idFileCur);
                                curObjParams.Clear();
                            }
                        }
                    }
                    // Empty input leaves idObjGroup null, so nothing is yielded.
                    if (!hasNext)
                        yield break;
                    curObjParams.Add(param);
                    param = null;
                }
        }

        /// <summary>
        /// In DimType mode, looks up the PART_TYPE parameter definition (name compared ignoring
        /// case) together with its table and takes the first match. When the table name is null,
        /// the source table comes from the parameter type and the parameter is treated as vertical.
        /// </summary>
        private void GetPartTypeParameter()
        {
            if (CONDITION(() => mode == eCsvImportMode.DimType))
            {
                var e = dbContext.QuerySet<Tuple<idParamDef, idParamType, string>, Tuple<idParamDef, idParamType, string>[]>(
                  db => db.ParamDefs().Where(Name: Case.Insensitive(PART_TYPE_NAME)).idParamTable.idParamTable.ParamTables(eJoin.Inner),
                  (pd, pt) => new Tuple<idParamDef, idParamType, string>(new idParamDef(pd.idParamDef), new idParamType(pd.idType), pt.TableName),
                  rows => rows.ToArray());
                if (e.Any())
                {
                    var pd = e[0];
                    this.idPartType = pd.Item1;
                    this.partTypeTableName = pd.Item3 ?? CADLibraryBase.GetParamSrcTable(pd.Item2.Value);
                    isPartTypeVertical = pd.Item3 == null;
                }
            }
        }

        /// <summary>
        /// Loads every parameter definition into ParamDefs after missing ones are created. Add
        /// throws if two database names are equal ignoring case, or if one equals SYS_OBJECT_NAME.
        /// </summary>
        private void LoadParamDefs()
        {
            DEPENDS(CreateMissingParamDefs);
            ParamDefs = new Dictionary<string, idParamDef>(StringComparer.CurrentCultureIgnoreCase);
            dbContext.QuerySet<KeyValuePair<string, idParamDef>>(
              db => db.ParamDefs, pd => new KeyValuePair<string, idParamDef>(pd.Name, new idParamDef(pd.idParamDef)),
              rows => rows.Iter(row => ParamDefs.Add(row.Key, row.Value)));
            // SYS_OBJECT_NAME gets the pseudo id -1 so that object-name columns pass the ParamDefs
            // filters like real parameters.
            ParamDefs.Add("SYS_OBJECT_NAME", new idParamDef(-1));
        }

        /// <summary>
        /// In DimType mode with no format errors, clones the template tree once per data row. It
        /// reserves the ids, opens temp tables filled from the CSV, inserts root and subobject rows
        /// into Objects, copies template parameters to the copies, and then runs Main while the
        /// temp tables still exist.
        /// </summary>
        private void LoadObjects()
        {
            DEPENDS(LoadHeader);
            if (CONDITION(() => mode == eCsvImportMode.DimType && !InputFormatErrors.Any()))
            {
                DEPENDS(LoadHeader, LoadXmlTemplate,
                  CreateMissingParamDefs, LoadParamDefs);

                // Reused for every root row: column 0 is the template id and column 1 the new id.
                var tt_Object_row = new object[] { templateObject.Value, null };

                // The recursive query counts the template root plus all its descendants, which is
                // the number of objects in one copy of the tree.
                var levelTopTemplateObject = Convert.ToInt32(DataExtensions.Scalar2(
@"
with
/*pg
recursive
--*/
Tree(idObject, idParentObject) as 
(
    select idObject, idParentObject 
        from Objects 
        where idObject = 
            --/*ms
            @id_template_root --*/
            /*pg
            :id_template_root --*/

    union all
    select O.idObject, O.idParentObject
        from Objects O 
        inner join Tree on O.idParentObject = Tree.idObject

) select count(*) from Tree;

", new DMakeDbParamCommandInfo(dbContext.Command), new object[] { "@id_template_root", templateObject.Value }));
                // Ids needed for all copies. Example: 10 data rows and a 4-object template need 40
                // ids.
                var memFileInit = newRootCount * levelTopTemplateObject;

                dbContext.SPOut(true, DataExtensions.DefaultTimeout).spGetNextObjectsId(nCount: memFileInit).id.Out(ref idNewObjFirst);

                // The output id is treated as the last id of the block; subtracting memFileInit -
                // 1 gives the first. Example: 1040 with 40 ids gives 1001, so roots are 1001..1010
                // and subobjects are 1011..1040, the ranges enforced by the check constraints
                // below.
                idNewObjFirst -= memFileInit - 1;
                var idObjCur = (int)idNewObjFirst;

                var csv = makeCsvEnum();

                // Reused row buffer for tt_CsvParam; index 2 (id_obj_copy) is never set here, so
                // it stays null.
                var tt_CsvParam_row = new object[8];

                dbContext.WithTableParams(
                      () =>
                      {
                          // Each new root copies category, local element and tag from the template
                          // root; the Name it gets is a placeholder.
                          overall("Создание корневых объектов");

                          DataExtensions.NonQuery(
@"
insert into Objects(idObject, Name, idObjectCategory, idElementLocal, Tag, idSysUser)
    select id_copy, 'яяя', T.idObjectCategory, T.idElementLocal, T.Tag, 
        --/*ms
        @idUser --*/
        /*pg
        :idUser --*/

        from 
--/*ms
/*#*/#tt_RootObject --*/
/*pg
tt_RootObject --*/

        cross join (select idObjectCategory, idElementLocal, Tag from Objects where idObject = 
                        --/*ms
                        @id_template_root --*/
                        /*pg
                        :id_template_root --*/
                    ) T
", new DMakeDbParamCommandInfo(dbContext.Command), DataExtensions.DefaultTimeout,
                              new object[] { "@idUser", library.CurrentUser, "@id_template_root", templateObject.Value });

                          // Tree builds a path such as 1_2_1: the root is 1, and each child
                          // appends PATH_SEP and its 1-based position among siblings by
                          // nElementOrder. The same position is stored as elem_ord, with level
                          // counting from 1 at the root. Each tree row is crossed with every new
                          // root, and ids are numbered from idnewfirst + newrootcount.
                          overall("Создание субобъектов");

                          DataExtensions.NonQuery(
@"
;WITH 
/*pg
recursive
--*/
Tree(path, idObject, idParentObject, level, nElementOrder) as 
(
select cast('1' as varchar(100)), idObject, idParentObject, 1 as level, cast(ROW_NUMBER()over(order by nElementOrder) as int) as nElementOrder /* всегда 1 */
from Objects 
where idObject = 
            --/*ms
            @id_template_root --*/
            /*pg
            :id_template_root --*/
union all
select 
    cast(Tree.path 

--/*ms
+ @path_sep + --*/
/*pg
|| :path_sep || --*/

        cast(ROW_NUMBER()over(partition by O.idParentObject order by O.nElementOrder) as varchar(10)) as varchar(100)), 

    O.idObject, 
    O.idParentObject, 
    Tree.level + 1, 
    cast(ROW_NUMBER()over(partition by O.idParentObject order by O.nElementOrder) as int) as nElementOrder
from Objects O 
inner join Tree on O.idParentObject = Tree.idObject

) insert into 
    --/*ms
    /*#*/#tt_Subobject --*/
    /*pg
    tt_Subobject --*/
    (path, id_template, id_template_parent, id_copy_root, id_copy, level, elem_ord)
select 
    Tree.path,
    Tree.idObject as id_template, 
    Tree.idParentObject as id_template_parent, 
    id_root, 

    --/*ms
        @idnewfirst + @newrootcount 
        --*/
    /*pg
        :idnewfirst + :newrootcount 
        --*/

        + ROW_NUMBER() over (order by T.id_root) - 1 id_copy, 

    Tree.level, 
    Tree.nElementOrder
    from Tree 
    cross join (select id_copy id_root from 
        --/*ms
        /*#*/#tt_RootObject --*/
        /*pg
        tt_RootObject --*/
        ) T
    where Tree.idParentObject is not null;
", new DMakeDbParamCommandInfo(dbContext.Command), DataExtensions.DefaultTimeout,
                              new object[] { "@id_template_root", templateObject.Value, "@idnewfirst", idNewObjFirst, "@newrootcount", newRootCount, "@path_sep", PATH_SEP });

                          // Must run after tt_Subobject is filled. The parent is the copy of the
                          // template parent under the same new root; when that parent is the
                          // template root, which has no tt_Subobject row, the left join gives null
                          // and the new root is used instead.
                          DataExtensions.NonQuery(
@"
insert into Objects(idObject, idParentObject, Name, idObjectCategory, idElementLocal, Tag, idSysUser)
select S.id_copy as id_copy, coalesce( P.id_copy, S.id_copy_root) as idParentObject, O.Name, O.idObjectCategory, O.idElementLocal, O.Tag, 
    --/*ms
    @idUser  --*/
    /*pg
    :idUser  --*/
   
    idSysUser

from 
    --/*ms
    /*#*/#tt_Subobject --*/
    /*pg
    tt_Subobject --*/
    S
inner join Objects O on O.idObject = S.id_template
left join 
    --/*ms
    /*#*/#tt_Subobject --*/
    /*pg
    tt_Subobject --*/
    P on S.id_template_parent = P.id_template and S.id_copy_root = P.id_copy_root
", new DMakeDbParamCommandInfo(dbContext.Command), DataExtensions.DefaultTimeout,
                              new object[] { "@idUser", library.CurrentUser });

                          overall("Копирование параметров корневых объектов");
                          // The map tables pair each template object with its copy, so parameters
                          // are copied from id_template to id_copy.
                          dbContext.SP(DataExtensions.DefaultTimeout).spCopyParametersMO2(objectMapTableName: dbContext.TempTableName("tt_RootObject", false), idObjectColumnNameSrc: "id_template", idObjectColumnNameDest: "id_copy");

                          overall("Копирование параметров субобъектов");
                          dbContext.SP(DataExtensions.DefaultTimeout).spCopyParametersMO2(objectMapTableName: dbContext.TempTableName("tt_Subobject", false), idObjectColumnNameSrc: "id_template", idObjectColumnNameDest: "id_copy");

                          // Main runs inside this callback because the temp tables exist only for
                          // the length of WithTableParams.
                          Execute(Main);
                      },
                new TableParam(
                "tt_RootObject",
                new[] { "id_template int not null", string.Format("id_copy int not null check ({0} <= id_copy and id_copy <= {1})", idNewObjFirst, idNewObjFirst + newRootCount - 1) },
                "primary key (id_copy)",
                new TupleSeqDataReader(tt_Object_row.Length,
                makeCsvEnum().Skip(HeaderLines.Length).Select(line =>
                {
                    tt_Object_row[1] = idObjCur++;
                    return tt_Object_row;
                })), true, true, false),

                new TableParam(
                "tt_Subobject",
                new[] { "path varchar(100) not null", "id_template int not null /*подъобъект-шаблон*/", "id_template_parent int not null /*родитель подъобъекта-шаблона*/", "id_copy_root int not null /*новый корневой объект*/", string.Format("id_copy int not null /*новый подъобъект*/ check ({0} <= id_copy and id_copy <= {1})", idNewObjFirst + newRootCount, idNewObjFirst + newRootCount + (memFileInit - newRootCount) - 1), "level int not null", "elem_ord int not null", },
                "primary key (id_copy)",
                TupleSeqDataReader.Empty(7), true, true, false),

                new TableParam(
                "tt_CsvParam",
                new[] { dbContext.DeclVarchar("path", 100, false), "id_obj_copy_root int not null", "id_obj_copy int null", "idParamDef int not null", dbContext.DeclVarchar("Value", 448, true), "level int not null", "elem_ord int not null", "is_node_param int not null" },
                "",
                new TupleSeqDataReader(tt_CsvParam_row.Length,
                csv.Skip(HeaderLines.Length).SelectMany((csvLine, rootObjIndex) =>
                    Enumerable.Range(0, csvLine.Count)
                      .Where(col => paramHeader.ContainsKey(col))
                      .Select(col => paramHeader[col])
                      .Where(col => ParamDefs.ContainsKey(col.Name))
                      .Select(ph =>
                      {
                          tt_CsvParam_row[0] = ph.Path.ToString();
                          tt_CsvParam_row[1] = (int)(idNewObjFirst + rootObjIndex);
                          tt_CsvParam_row[3] = ParamDefs[ph.Name].Value;
                          tt_CsvParam_row[4] = csvLine[ph.ColumnIndex];
                          // Node-path rows store node id and element id in level and elem_ord.
                          // Object-path rows store depth and last segment, so path 1_3_2 gives
                          // level 3 and elem_ord 2, matching Tree's level and nElementOrder.
                          if (ph.IsNodePath)
                          {
                              tt_CsvParam_row[5] = ph.SplitNumPath[0];
                              tt_CsvParam_row[6] = ph.SplitNumPath[1];
                          }
                          else
                          {
                              tt_CsvParam_row[5] = ph.SplitNumPath.Count;
                              tt_CsvParam_row[6] = ph.SplitNumPath[ph.SplitNumPath.Count - 1];
                          }
                          tt_CsvParam_row[7] = ph.IsNodePath ? 1 : 0;
                          return tt_CsvParam_row;
                      }))), true, true, false),
                new TableParam("tt_ParamUpdate2", ObjectTreeQuery.paramInfoColumns(dbContext), "", TupleSeqDataReader.Empty(9), true, true, false),
                new TableParam("tt_ParamDelete2", new[] { "idObject int not null", "idParamDef int not null" }, TupleSeqDataReader.Empty(2), true)
                );
            }
        }

        /// <summary>
        /// In Parameters mode, loads CSV cells into tt_CsvParam by 1-based row and column, together
        /// with the target parameter ids, and runs CalculateObjectParameters inside the temp-table
        /// scope. When formulas and a reference parser are given, each row's values are first
        /// computed in dependency order.
        /// </summary>
        private void LoadObjectParameters()
        {
            if (CONDITION(() => mode == eCsvImportMode.Parameters))
            {
                DEPENDS(LoadHeader, CreateMissingParamDefs, LoadParamDefs);

                var tt_CsvParam_row = new object[4];

                // Column 0 is left out of the formula check, and also out of the dependency loop
                // below, which starts at 1.
                var hasFormulae = paramHeader.Any(ph => ph.Value.ColumnIndex != 0 && !ph.Value.Formula.IsEmptyOrWhiteSpace);
                // ToDictionary throws if two included columns have the same name.
                var paramHeaderByName = paramHeader.ToDictionary(ph => ph.Value.Name, ph => ph.Value);
                var paramDeps = new Dictionary<string, IList<string>>();
                string[] sortedDeps = null;
                if (hasFormulae)
                {
                    if (options.GetParamRefs != null)
                    {
                        for (var i = 1; i <= paramHeader.Keys.Max(); i++)
                        {
                            ParamHeader ph;
                            if (paramHeader.TryGetValue(i, out ph) && !ph.Formula.IsEmptyOrWhiteSpace)
                            {
                                // Self-references are removed so that a formula naming its own
                                // column does not form a cycle.
                                paramDeps.Add(ph.Name, options.GetParamRefs(ph.Formula).Where(pr => !pr.Equals(ph.Name, StringComparison.CurrentCultureIgnoreCase)).ToArray());
                            }
                        }
                        // Sorting orders names so each comes after the names it references; names
                        // that are not CSV columns are then dropped. Without GetParamRefs,
                        // sortedDeps stays null and formulas are not evaluated.
                        sortedDeps = DirectedGraph.TopologicalSort(paramDeps.Keys, v => paramDeps.ContainsKey(v) ? paramDeps[v] : Empty<string>.Seq).Where(d => paramHeaderByName.ContainsKey(d)).ToArray();
                    }
                }

                dbContext.WithTableParams(
                      CalculateObjectParameters,
                      new TableParam(
                            "tt_Input",
                            ObjectTreeQuery.paramInfoColumns(dbContext),
                            string.Empty,
                            TupleSeqDataReader.Empty(9), true, true, false),
                      new TableParam("tt_Delete", new[] { "idObject int not null", "idParamDef int null" }, TupleSeqDataReader.Empty(2), true),
                      new TableParam("tt_Object", new[] { "idObject int not null", "idParentObject int null" }, TupleSeqDataReader.Empty(2), true),
                      new TableParam("tt_ParamDef", new[] { "idParamDef int not null" }, new IntSeqDataReader(paramHeader.Values.Select(ph => ParamDefs[ph.Name].Value)), true),
                      new TableParam(
                            "tt_Param2",
                            new[] {
                                      "idObject int not null",
                                      "idParamDef int not null",
                                      "idType int not null",
                                      dbContext.DeclVarchar("Value_STR", 448, true),
                                      "Value_INT int null",
                                      "Value_DBL float null",
                                      dbContext.DeclVarcharMax("Comment", true),
                                      "idParamTable int",
                                      dbContext.DeclVarchar("ParamName", 255, true)},
                            string.Empty,
                            TupleSeqDataReader.Empty(9), true, true, false),

                        new TableParam(
                            "tt_CsvParam", new[] { "row int not null check (row >= 1)", "col int not null check (col >= 1)", "idParamDef int not null", dbContext.DeclVarchar("Value", 448, false) },
                            "primary key (row, idParamDef)",
                            new TupleSeqDataReader(tt_CsvParam_row.Length,
                    makeCsvEnum().Skip(HeaderLines.Length).SelectMany((csvLine, row) =>
                    {
                        var csvLineComp = csvLine;
                        if (hasFormulae && sortedDeps != null)
                        {
                            csvLineComp = computeFormulae(csvLine, sortedDeps, paramHeaderByName);
                        }
                        return Enumerable.Range(0, csvLineComp.Count)
                          .Where(col => paramHeader.ContainsKey(col))
                          .Select(col => paramHeader[col])
                          .Where(col => ParamDefs.ContainsKey(col.Name))
                          .Select(ph =>
                          {
                              // Row and column numbers are stored 1-based, as the check
                              // constraints require.
                              tt_CsvParam_row[0] = row + 1;
                              tt_CsvParam_row[1] = ph.ColumnIndex + 1;
                              tt_CsvParam_row[2] = ParamDefs[ph.Name].Value;
                              tt_CsvParam_row[3] = csvLineComp[ph.ColumnIndex];
                              return tt_CsvParam_row;
                          });

                    })), true, true, false));
            }
        }

        /// <summary>
        /// Returns a copy of the line with formula columns replaced, leaving csvLine unchanged.
        /// Columns are evaluated in sorted order and references are read from result, so a formula
        /// sees values already computed. Example: with B = C + 1 and A = B * 2 sorted as B then A,
        /// A uses the computed B. The original cell text is passed as the third argument.
        /// </summary>
        private IList<string> computeFormulae(IList<string> csvLine, IEnumerable<string> sortedDeps, Dictionary<Str, ParamHeader> phByName)
        {
            var result = new string[csvLine.Count];
            for (var i = 0; i != csvLine.Count; i++)
                result[i] = csvLine[i];

            foreach (var d in sortedDeps)
            {
                ParamHeader ph = phByName[d];
                if (!ph.Formula.IsEmptyOrWhiteSpace)
                {
                    result[ph.ColumnIndex] = Convert.ToString(
                      options.EvaluateFormula(
                        ph.Formula,
                        paramName => result[phByName[paramName].ColumnIndex],
                        csvLine[ph.ColumnIndex]));
                }
            }

            return result;
        }

        /// <summary>
        /// Links each new root and subobject to the files of its template. For roots, files whose
        /// category SysName is parametric (compared ignoring case) are linked only when no XML
        /// template was loaded; subobjects get all their template's files.
        /// </summary>
        private void CopyFileRefs()
        {
            DEPENDS(LoadObjects);

            if (CONDITION(() => mode == eCsvImportMode.DimType))
                DataExtensions.NonQuery(
@" 
insert into ObjectFiles (idObject, idFile) 
    select t.id_copy, fo.idFile 
        from ObjectFiles fo 
        inner join Files f on f.idFile = fo.idFile
        inner join FileCategories fc on fc.idFileCategory = f.idFileCategory
        inner join
            (select q.id_template, q.id_copy, 1 as is_root from 
                --/*ms
                /*#*/#tt_RootObject --*/
                /*pg
                tt_RootObject --*/
                q
             union
             select s.id_template, s.id_copy, 0 as is_root from
                --/*ms
                /*#*/#tt_Subobject --*/
                /*pg
                tt_Subobject --*/
                s
            ) t on t.id_template = fo.idObject
        inner join Objects o on o.idObject = t.id_template
        where t.is_root = 0 or lower(fc.SysName) <> lower('parametric') or 
            --/*ms
            @include_parametric = 1 --*/
            /*pg
            :include_parametric = 1 --*/

", new DMakeDbParamCommandInfo(dbContext.Command), DataExtensions.DefaultTimeout,
                    new object[] { "@include_parametric", xmlTemplate != null ? 0 : 1 });
        }

        /// <summary>
        /// Checks that each object path in tt_CsvParam (level and elem_ord of rows with
        /// is_node_param = 0) exists in the template tree. Example: a column with path 1_4 (level
        /// 2, position 4) under a root with three children gives s = 1 and m = 0, so StructureMatch
        /// becomes false.
        /// </summary>
        private void VerifyObjectStructure()
        {
            if (CONDITION(() => mode == eCsvImportMode.DimType))
            {
                var q = string.Format(@"
WITH 
/*pg
recursive
--*/
existing_struct(idObject, idParentObject, level, nElementOrder) as 
(
    select idObject, idParentObject, 1 as level, cast(ROW_NUMBER()over(order by nElementOrder) as int) as nElementOrder /* всегда 1 */
        from Objects 
        where idObject = 

            --/*ms
            @id_template --*/
            /*pg
            :id_template --*/

    union all
    select O.idObject, O.idParentObject, existing_struct.level + 1, cast(ROW_NUMBER()over(order by O.nElementOrder) as int) as nElementOrder
        from Objects O 
        inner join existing_struct on O.idParentObject = existing_struct.idObject
),
incoming_struct(level, elem_ord) as (
    select distinct level, elem_ord from 
        --/*ms
        /*#*/{0}tt_CsvParam --*/
        /*pg
        tt_CsvParam --*/
    where is_node_param = 0
),
match (level, elem_ord) as (
    select distinct t.level, t.nElementOrder
        from existing_struct t
        inner join incoming_struct s on s.level = t.level and s.elem_ord = t.nElementOrder

) select 
    (select count(*) from incoming_struct) as s,
    (select count(*) from match) as m

", tempTablePrefix);
                var csMatch = DataExtensions.ToEnumerable(q, new DMakeDbParamCommandInfo(dbContext.Command),
                  row => Tuple.Create(row.GetInt32(0), row.GetInt32(1)),
                  new object[] { "@id_template", templateObject.Value })
                  .ToArray();

                // The query returns one row with the count of distinct incoming pairs and the
                // count of those matched; they are equal only when every pair was found.
                StructureMatch = StructureMatch && (csMatch[0].Item1 == csMatch[0].Item2);
            }
        }

        /// <summary>
        /// Recalculates computed parameters only when the option is on and the structure matched or
        /// differences are allowed; otherwise the status text is cleared.
        /// </summary>
        private void UpdateCalculatedParameters()
        {
            DEPENDS(UpdateParamValues, VerifyObjectStructure);
            if (CONDITION(() => options.UpdateCalculatedParameters && (StructureMatch || options.AllowStructuralDifference)))
            {
                overall("Обновление вычисляемых параметров");
                ObjectTreeQuery.WithObjectTreeQuery(library, dbContext,
                  new TableParam("tt_Object", new[] { "idObject int not null", "idParentObject int null" }),
                  PrepareObjectTree,
                  CalculateObjectTree);
            }
            else
                overall("");
        }

        private static void dump_table(DbContext dbContext, string tableName)
        {
            var csv_sb = new System.Text.StringBuilder();
            foreach (object[] row in DataExtensions.ToEnumerable("select * from " + tableName, new DMakeDbCommandInfo(dbContext.Command),
                r => Enumerable.Range(0, r.FieldCount).Select(c => r.GetValue(c)).ToArray()))
            {
                for (int j = 0; j < row.Length; j++)
                {
                    if (j > 0)
                        csv_sb.Append('\t');
                    csv_sb.Append(row[j]);
                }
                csv_sb.AppendLine();
            }
            System.IO.File.WriteAllText(@"D:\tmp\" + tableName + ".tsv", csv_sb.ToString(), System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Header data for one CSV column: its index and, for each header row that is present, the
        /// path, name, caption and formula.
        /// </summary>
        private class ParamHeader
        {
            public readonly int ColumnIndex;
            public readonly Str Path;
            public readonly string[] SplitPath;
            public bool IsNodePath;
            public Str Name;
            public Str Caption;
            public Str Formula;

            /// <summary>
            /// Path segments that parse as integers of at least TEMPLATE_OBJECT_LEVEL; Include
            /// compares its count with SplitPath to reject paths that have other segments.
            /// </summary>
            public readonly List<int> SplitNumPath = new List<int>();

            public ParamHeader(
              int columnIndex,
              IList<string> paths,
              IList<string> paramDefNames,
              IList<string> paramDefCaptions,
              IList<string> formulae)
            {
                ColumnIndex = columnIndex;

                if (paths != null)
                {
                    var path = paths[columnIndex];
                    IsNodePath = CsvImport.IsNodePath(path);
                    // For node paths, the leading marker character is dropped before trimming and
                    // splitting on PATH_SEP.
                    Path = (IsNodePath ? path.ToString().Substring(1) : path.ToString()).Trim();
                    SplitPath = Path.ToString().Split(PATH_SEP);
                    foreach (var i in SplitPath)
                    {
                        int j;
                        if (int.TryParse(i, out j) && j >= TEMPLATE_OBJECT_LEVEL)
                            SplitNumPath.Add(j);
                    }
                }

                if (paramDefNames != null)
                    Name = Caption = paramDefNames[columnIndex];
                if (paramDefCaptions != null)
                    Caption = paramDefCaptions[columnIndex];
                if (formulae != null)
                    Formula = formulae[columnIndex];
            }

            /// <summary>
            /// DimType needs a non-blank path and name with every segment a number of at least 1,
            /// and exactly two numbers for a node path. Example: 1_2_3 passes, while 1_a and 0_1
            /// fail. Parameters needs only a non-blank name, and any other mode includes nothing.
            /// </summary>
            public bool Include(eCsvImportMode mode)
            {
                switch (mode)
                {
                    case eCsvImportMode.DimType:
                        return
                          !string.IsNullOrWhiteSpace(Path)
                          && !string.IsNullOrWhiteSpace(Name)
                          && SplitNumPath.Count == SplitPath.Length
                          && (!IsNodePath || SplitNumPath.Count == NODE_PATH_LENGTH)
                          ;

                    case eCsvImportMode.Parameters:
                        return
                          !string.IsNullOrWhiteSpace(Name);

                    default:
                        return false;
                }
            }
        }
    }
}
