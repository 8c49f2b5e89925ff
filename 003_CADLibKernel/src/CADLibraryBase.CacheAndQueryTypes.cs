/*
 * Provides the query and cache types used by CADLibraryBase, and two helpers that build SQL.
 * makeParametersView merges the three typed parameter tables, and any extra selects, into one
 * vParameters view. getTopLevelShapes loads graphics for parentless objects. ObjectQueryCache
 * keeps relation ids, parameter values and comments per object id, with an expiry clock that
 * starts on first use. PageData builds keyset-paging WHERE and ORDER BY fragments from a
 * PageBoundary. FilterInfo, ObjectRelationType, ObjectToObjectLink and LinkedObjectConditions
 * carry filter and relation data between the query methods.
 */
#region
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Resources;
using System.Text;
using CoSql;
using ModelStudio.Graphics3D;
using NBuild;
using NExtensions;
using LightweightDataAccess;

using SyleVik;

using NAlgorithms;

using Path = System.IO.Path;
using static LightweightDataAccess.DataExtensions;


using FIELD_ID = System.Int32;

using ID = System.Int32;

using SortedSet = System.Collections.Generic.SortedSet<int>;

using Str = FLib.Str;

#endregion
#pragma warning disable 219

#pragma warning disable 162

#pragma warning disable 108

#pragma warning disable 169

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        #region Fields/Properties

        /// <summary>
        /// Builds the DDL text for the vParameters view. The fixed selects over Parameters_STR,
        /// Parameters_INT and Parameters_DBL come first, then every string in rows. All of them are
        /// joined by UNION on separate lines, so any identical rows collapse. Each extra row must
        /// produce six columns in the same order: idObject, idParamDef, text value, Value_INT,
        /// Value_DBL, Comment.
        /// </summary>
        string makeParametersView(IEnumerable<string> rows)
        {
            // The string table supplies typed nulls for the numeric columns. The numeric tables
            // cast their value into a string column MAX_STR_PARAM_LENGTH long and keep the raw
            // number in their own typed column, so the text column is filled for every parameter
            // type.
            return "create view vParameters as\r\n" + new[]
            {
                "select idObject, idParamDef, Value as Value, cast(null as int) as Value_INT, cast(null as float) as Value_DBL, Comment from Parameters_STR",
                string.Format("select idObject, idParamDef, cast(Value as {0}({1})), Value, null, Comment from Parameters_INT", CurrentDbContext.ChooseSqlSyntax("nvarchar", "varchar"), MAX_STR_PARAM_LENGTH),
                string.Format("select idObject, idParamDef, cast(Value as {0}({1})), null, Value, Comment from Parameters_DBL", CurrentDbContext.ChooseSqlSyntax("nvarchar", "varchar"), MAX_STR_PARAM_LENGTH),
            }.Concat(rows).JoinWith(System.Environment.NewLine + "UNION" + System.Environment.NewLine);
        }
        
        /// <summary>
        /// Selects graphics rows whose object has no parent and whose category is not
        /// StructureDataCategoryId, using the command of the given connection. Each row is mapped
        /// with shapeInfoFromDbRow. ToList forces the query to run here rather than when the result
        /// is first enumerated.
        /// </summary>
        List<CSShapeInfo> getTopLevelShapes(DbConnectionInfo conn)
        {
            var result = string.Format(@"SELECT G.idGraphics,G.idMesh,G.idObject,G.ExtMin_X,G.ExtMin_Y,G.ExtMin_Z,G.ExtMax_X,  G.ExtMax_Y,  G.ExtMax_Z,G.XAxis_X, G.XAxis_Y, G.XAxis_Z, G.YAxis_X,   G.YAxis_Y,   G.YAxis_Z,G.ZAxis_X, G.ZAxis_Y, G.ZAxis_Z, G.Position_X,G.Position_Y,G.Position_Z,G.Color, G.ColorBlock, G.ColorLayer, G.ModifiedDate FROM            Graphics AS G INNER JOIN Objects AS O ON G.idObject = O.idObject WHERE        (O.idParentObject IS NULL) AND (O.idObjectCategory <> {0})", StructureDataCategoryId)
                .ToDynamicEnumerable(new DMakeDbParamCommandInfo(conn.Command), shapeInfoFromDbRow)
                .ToList();

            return result;
        }
        #endregion

        #region Cache

        /// <summary>
        /// Pairs a name with an index that starts at 0; nIdx is public and is set by callers.
        /// </summary>
        protected class ImageInfo
        {
            #region Constructors

            public ImageInfo(string strName)
            {
                mName = strName;
                nIdx = 0;
            }
            #endregion

            public int nIdx;
            public string mName;
        };
        
        /// <summary>
        /// Holds one ObjectCache per object id, ordered by id. The expiry clock starts on the first
        /// getter call or SetCachedRelation after construction or ResetAll. ResetIfExpired compares
        /// elapsed ticks against a limit and drops everything once it is exceeded.
        /// </summary>
        public class ObjectQueryCache
        {
            #region Fields/Properties

            /// <summary>
            /// Environment.TickCount taken when the clock started; null means the clock is not
            /// running, and then ResetIfExpired never clears anything.
            /// </summary>
            private int? m_nFirstSetTime;
            private SortedDictionary<int, ObjectCache> m_cache = new SortedDictionary<int, ObjectCache>();
            #endregion

            #region Public methods

            /// <summary>
            /// Returns 0 both for an unknown object and for an unknown relation code, so a cached
            /// id of 0 cannot be told apart from a miss.
            /// </summary>
            public int GetCachedRelation(int nBaseObjectId, char chRelation)
            {
                if (m_nFirstSetTime == null)
                    m_nFirstSetTime = System.Environment.TickCount;

                ObjectCache oCache;
                if (!m_cache.TryGetValue(nBaseObjectId, out oCache))
                    return 0;

                return oCache.GetCachedRelation(chRelation);
            }

            /// <summary>
            /// Creates the per-object entry on first use; a later call with the same relation code
            /// overwrites the stored id.
            /// </summary>
            public void SetCachedRelation(int nBaseObjectId, char chRelation, int nRelationObjectId)
            {
                if (m_nFirstSetTime == null)
                    m_nFirstSetTime = System.Environment.TickCount;

                ObjectCache oCache;
                if (!m_cache.TryGetValue(nBaseObjectId, out oCache))
                {
                    oCache = new ObjectCache(nBaseObjectId);
                    m_cache.Add(nBaseObjectId, oCache);
                }

                oCache.SetCachedRelation(chRelation, nRelationObjectId);
            }

            /// <summary>
            /// Returns null for an unknown object or name. bComment chooses between the comment map
            /// and the value map, which are kept apart, so one name can have both.
            /// </summary>
            public object GetCachedParameterValue(int nObjectId, string strParamName, bool bComment)
            {
                if (m_nFirstSetTime == null)
                    m_nFirstSetTime = System.Environment.TickCount;

                ObjectCache oCache;
                if (!m_cache.TryGetValue(nObjectId, out oCache))
                    return null;

                if (bComment)
                    return oCache.GetCachedParameterComment(strParamName);

                return oCache.GetCachedParameterValue(strParamName);
            }

            /// <summary>
            /// Unlike the other accessors, this does not start the expiry clock. A cache filled
            /// only through this method is not expired by ResetIfExpired until a getter or
            /// SetCachedRelation runs. When bComment is true, value is stored through ToString, so
            /// it must not be null.
            /// </summary>
            public void SetCachedParameterValue(int nObjectId, string strParamName, object value, bool bComment)
            {
                ObjectCache oCache;
                if (!m_cache.TryGetValue(nObjectId, out oCache))
                {
                    oCache = new ObjectCache(nObjectId);
                    m_cache.Add(nObjectId, oCache);
                }
                if (bComment)
                    oCache.SetCachedParameterComment(strParamName, value.ToString());
                else
                    oCache.SetCachedParameterValue(strParamName, value);
            }

            /// <summary>
            /// Clears only values and comments. Object entries, their relations and the expiry
            /// clock stay, so relation lookups keep hitting after this call.
            /// </summary>
            public void ResetParameters()
            {
                foreach (var oPair in m_cache)
                {
                    ObjectCache oCache = oPair.Value;
                    oCache.ResetParameters();
                }

            }

            /// <summary>
            /// Drops every object entry and stops the clock; the next getter or relation write
            /// starts a new expiry period.
            /// </summary>
            public void ResetAll()
            {
                m_nFirstSetTime = null;
                m_cache.Clear();
            }

            /// <summary>
            /// Example: clock started at tick 1000 with nTimeToExpire 5000. At tick 6000 the
            /// difference is 5000, which is not greater, so nothing happens. At 6001 the cache is
            /// cleared and true is returned.
            /// </summary>
            public bool ResetIfExpired(int nTimeToExpire)
            {
                if (m_nFirstSetTime != null && System.Environment.TickCount - m_nFirstSetTime.Value > nTimeToExpire)
                {
                    ResetAll();
                    return true;
                }

                return false;
            }

            #endregion

            #region Nested classes

            /// <summary>
            /// Per-object store behind ObjectQueryCache; relations are keyed by a single char code,
            /// parameters and comments by name.
            /// </summary>
            private class ObjectCache
            {
                #region Constructors

                public ObjectCache(int nObjectId)
                {
                    m_nObjectId = nObjectId;
                }

                #endregion

                #region Public methods

                public int GetCachedRelation(char chRelation)
                {
                    int nRelationObjectId;
                    if (m_relations.TryGetValue(chRelation, out nRelationObjectId))
                        return nRelationObjectId;
                    return 0;
                }

                public void SetCachedRelation(char chRelation, int nRelationObjectId)
                {
                    m_relations[chRelation] = nRelationObjectId;
                }

                public object GetCachedParameterValue(string strParamName)
                {
                    object cachedValue;
                    if (m_parameters.TryGetValue(strParamName, out cachedValue))
                        return cachedValue;
                    return null;
                }

                public object GetCachedParameterComment(string strParamName)
                {
                    string comment;
                    if (m_comments.TryGetValue(strParamName, out comment))
                        return comment;
                    return null;
                }

                public void SetCachedParameterValue(string strParamName, object value)
                {
                    m_parameters[strParamName] = value;
                }

                public void SetCachedParameterComment(string strParamName, string value)
                {
                    m_comments[strParamName] = value;
                }

                public void ResetParameters()
                {
                    m_parameters.Clear();
                    m_comments.Clear();
                }

                #endregion

                #region Fields/Properties

                /// <summary>
                /// Set by the constructor and not read by the members below.
                /// </summary>
                private int m_nObjectId;
                private Dictionary<char, int> m_relations = new Dictionary<char, int>();
                private Dictionary<string, object> m_parameters = new Dictionary<string, object>();
                private Dictionary<string, string> m_comments = new Dictionary<string, string>();

                #endregion
            }

            #endregion

        };

        #endregion

        public class FilterInfo
        {
            /// <summary>
            /// One slot per E value below Auto: index 0 NoParam, 1 NamedParam, 2 PosParam.
            /// </summary>
            private string[] mFilterString = new string[3];

            public readonly IsLinkedObjectParam IsLinkedObjectParam;

            public Dictionary<string, string> ParamTableAliases = FLib.Empty<string, string>.Dict;

            /// <summary>
            /// Uses an empty alias map and IsLinkedObjectParam.False.
            /// </summary>
            public FilterInfo(string strNamedParam, string strPosParam, string strNoParam)
                : this(strNamedParam, strPosParam, strNoParam, FLib.Empty<string, string>.Dict, IsLinkedObjectParam.False)
            {
                //empty
            }

            public FilterInfo(string strNamedParam, string strPosParam, string strNoParam, Dictionary<string, string> paramTableAliases, IsLinkedObjectParam isLinkedObjectParam)
            {
                mFilterString[(int)E.NamedParam] = strNamedParam;
                mFilterString[(int)E.PosParam] = strPosParam;
                mFilterString[(int)E.NoParam] = strNoParam;
                ParamTableAliases = paramTableAliases;
                IsLinkedObjectParam = isLinkedObjectParam;
            }

            public string this[E filter]
            {
                get
                {
                    // Auto returns the first non-empty slot in index order NoParam, NamedParam,
                    // PosParam. For example, if only the positional string is set, that string is
                    // returned. If all three are null or empty, First throws
                    // InvalidOperationException.
                    if (filter == E.Auto)
                    {
                        // 'Auto' function decrees, parameters filter is used, if  set, other filters is not used
                        var first = mFilterString.Select((Str, Pos) => new { Str, Pos }).Where(s => !string.IsNullOrEmpty(s.Str)).First();
                        return mFilterString[first.Pos];
                    }
                    else
                        return mFilterString[(int)filter];
                }
            }

            /// <summary>
            /// Auto has no slot of its own; indexing the array with it directly would be out of
            /// range, so the getter handles it separately.
            /// </summary>
            public enum E { NoParam, NamedParam, PosParam, Auto }; // whether strings below uses Named or Positional parameter
        };

        //Описание конкретной страницы. Когда нажимают кнопку "Предыдущая страница", это совсем
        //не значит, что для отображения надо взять NNN предыдущих записей от последней, т.к. в списке может быть
        //удалена запись, и тогда на этой странице будет меньше, чем NNN, рядов. Так нельзя.
        //Также нельза пользоваться OFFSET, т.к. её реализация в постгрессе и в МС СКЛ имеет принципиальные отличия.
        public class PageBoundary
        {
            /// <summary>
            /// Empty name and id 0; shared by PageData.Default.
            /// </summary>
            public static PageBoundary Default = new PageBoundary((Str)String.Empty, 0);

            public readonly FLib.Str Name;
            public readonly int Id;

            public PageBoundary(FLib.Str name, int id) { this.Name = name; Id = id; }
            public PageBoundary Clone() { return new PageBoundary(this.Name, this.Id); }

            public override string ToString()
            {
                return "{0} (ID: {1})".With(Name, Id);
            }
        };

        //граница страницы, описание самой страницы и принцип выделения страницы
        //В MS SQL и PosgreSQL разные варианты нужно смотреть ниже: WhereClause()
        //В MS SQL - запрос TOP возвращает количество записей с НАЧАЛА допустимого запроса, что нас в трех из четырёх случаев не подходит - нам нужен или самый последний блок, или предшествующий блок
        //В PostgreSQL - запрос Limit отрезает количество записей с НАЧАЛА допустимого запроса, что нас в трех из четырёх случаев не подходит - нам нужен или самый последний блок, или предшествующий блок
        public class PageData
        {

            /// <summary>
            /// Page size 0 with the default boundary, in the Start direction.
            /// </summary>
            public static readonly PageData Default = new PageData(0, PageBoundary.Default, EPageDir.Start);

            /// <summary>
            /// Not readonly, unlike the other members, so callers can move the boundary between
            /// page requests.
            /// </summary>
            public PageBoundary Boundary;
            public readonly EPageDir PageDir;
            public readonly int PageSize;
            public string searchText="";

            public PageData(int pageSize, PageBoundary boundary, EPageDir pageDir)
            {
                Boundary = boundary;
                PageDir = pageDir;
                PageSize = pageSize;
            }

            /// <summary>
            /// Builds a keyset condition on the (name, id) pair, with single quotes in the name
            /// doubled. Example: boundary ("Pump", 42) with Next gives name &gt; 'Pump' OR (name =
            /// 'Pump' AND id &gt; 42). Every direction other than Next, including Start, gets the
            /// "&lt;" form. The result has no outer parentheses, so a caller combining it with AND
            /// must wrap it.
            /// </summary>
            public Str MakeWhereClause(Str nameField, Str idField)
            {
                Str thisName = (Str)Boundary.Name.ToString().Replace("'", "''");
                if (PageDir == EPageDir.Next)
                {
                    return (Str)" {0} > '{1}' OR ({0} = '{1}' AND {2} > {3})".With(nameField, thisName, idField, Boundary.Id);
                }
                else
                {
                    return (Str)" {0} < '{1}' OR ({0} = '{1}' AND {2} < {3})".With(nameField, thisName, idField, Boundary.Id);
                }
            }

            /// <summary>
            /// Produces a case-insensitive prefix match on nameField. Example: "o'ring" becomes
            /// UPPER(name) LIKE 'O''RING%'. The page boundary plays no part in the returned text.
            /// </summary>
            public Str AddSearchQuery(Str nameField, Str searchString)
            {
                Str thisName = (Str)Boundary.Name.ToString().Replace("'", "''");
                Str strSearchQuery = (Str)searchString.ToString().Replace("'", "''").ToUpper();
                return (Str)"UPPER({0}) LIKE '{1}%'".With(nameField, strSearchQuery);
            }

            /// <summary>
            /// Only Prev sorts descending, so the rows nearest the boundary come first in either
            /// direction. The id is the tiebreaker, matching the second half of MakeWhereClause.
            /// </summary>
            public Str MakeOrderByClause(Str nameField, Str idField)
            {
                return (Str)" ORDER BY {0} {2}, {1} {2}".With(nameField, idField, PageDir == EPageDir.Prev ? "DESC" : "ASC");
            }
            /// <summary>
            /// Same as MakeOrderByClause, with the digits expression sorted between the name and
            /// the id in the same direction.
            /// </summary>
            public Str MakeOrderByClauseWithDigits(Str nameField, Str digits, Str idField)
            {
                return (Str)" ORDER BY {0} {3}, {1} {3}, {2} {3}".With(nameField, digits, idField, PageDir == EPageDir.Prev ? "DESC" : "ASC");
            }
        } // class PageData

        /// <summary>
        /// Accumulates a FROM fragment and a list of WHERE fragments, with flags for which of
        /// category, type, status and user conditions have already been added.
        /// </summary>
        protected class ConditionInfo
        {
            #region Fields/Properties

            public string strFrom = "";
            public List<string> strWhere = new List<string>();
            public int nTableID;
            public bool bCategoryIncluded;
            public bool bTypeIncluded;
            public bool bStatusIncluded;
            public bool bUserIncluded;
            #endregion

            #region Constructors

            public ConditionInfo()
            {
            }
            #endregion
        };

        public class ClsParam<T>
        {
            public int Ordinal;
            public T UserParam;
        }

        /// <summary>
        /// Names a parameter definition, with an optional relation type id beside it.
        /// </summary>
        public class ClassifierParamInfo
        {
            public int idParamDef;
            public FLib.opt<int> idObjectRelationType;
        };

        /// <summary>
        /// Relation type record, filled from a positional reader, a dynamic row, another instance
        /// or just an id. Ordering and comparison use Id only.
        /// </summary>
        public class ObjectRelationType : IComparable<ObjectRelationType>, IComparable
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Caption { get; set; }

            public bool IsHardLink1 { get; set; }
            public bool IsHardLink2 { get; set; }
            public int IconId { get; set; }

            /// <summary>
            /// Expects columns in this order: 0 id, 1 name, 2 caption, 3 and 4 link-type bytes, 5
            /// nullable icon id. A link byte above 0 counts as a hard link, and a null icon becomes
            /// 0.
            /// </summary>
            protected void Read(DbDataReader reader)
            {
                Id = reader.GetInt32(0);
                Name = reader.GetString(1);
                Caption = reader.GetString(2);
                IsHardLink1 = reader.GetByte(3) > 0;
                IsHardLink2 = reader.GetByte(4) > 0;
                if (reader.IsDBNull(5)) { IconId = 0; return; }
                IconId = reader.GetInt32(5);
            }

            /// <summary>
            /// Reads the same data by column name instead of position; a null idIcon becomes 0.
            /// </summary>
            protected void Read(dynamic row)
            {
                Id = row.idRelationType;
                Name = row.Name;
                Caption = row.Caption;
                IsHardLink1 = (byte)row.LinkType1 > 0;
                IsHardLink2 = (byte)row.LinkType2 > 0;
                IconId = (int)(row.idIcon ?? 0);
            }

            public ObjectRelationType(int nIdRelType = 0)
            {
                Id = nIdRelType;
            }

            /// <summary>
            /// Copies every property, so the copy compares equal to its source.
            /// </summary>
            public ObjectRelationType(ObjectRelationType source)
            {
                Id = source.Id;
                Name = source.Name;
                Caption = source.Caption;
                IconId = source.IconId;
                IsHardLink1 = source.IsHardLink1;
                IsHardLink2 = source.IsHardLink2;
            }
            public ObjectRelationType(DbDataReader reader)
            {
                Read(reader);
            }
            public ObjectRelationType(dynamic row)
            {
                Read(row);
            }
            public int CompareTo(ObjectRelationType other) => Id.CompareTo(other.Id);

            /// <summary>
            /// A null or non-ObjectRelationType argument returns 1, so this instance sorts after
            /// it.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj == null) return 1;
                ObjectRelationType other = obj as ObjectRelationType;
                if (other == null) return 1;
                return CompareTo(other);
            }

            /// <summary>
            /// Shows the caption, which is null when the instance was built from an id alone.
            /// </summary>
            public override string ToString()
            {
                return Caption;
            }
        };

        public class ObjectToObjectLink : IComparable<ObjectToObjectLink>
        {
            public int ObjectId1 { get; set; }
            public int ObjectId2 { get; set; }
            public int RelationTypeId { get; set; }

            /// <summary>
            /// Compares other against this, so the order is descending: first by RelationTypeId,
            /// then ObjectId1, then ObjectId2. Example: this has type 1 and other has type 2,
            /// giving 2.CompareTo(1) = 1, so this sorts after other. A null other returns 1.
            /// </summary>
            public int CompareTo(ObjectToObjectLink other)
            {
                if (other == null) return 1;
                if (other.RelationTypeId != RelationTypeId)
                    return other.RelationTypeId.CompareTo(RelationTypeId);

                if (other.ObjectId1 != ObjectId1)
                    return other.ObjectId1.CompareTo(ObjectId1);

                if (other.ObjectId2 != ObjectId2)
                    return other.ObjectId2.CompareTo(ObjectId2);

                return 0;
            }
        };

        public partial class LinkedObjectConditions
        {
            public bool LinkedObjectAtRight { get; set; }

            public string RelationTypeName { get; set; }

            /// <summary>
            /// Both constructors set the linked object to the right and include linked children;
            /// the parameterless one leaves RelationTypeName null.
            /// </summary>
            public LinkedObjectConditions()
            {
                LinkedObjectAtRight = true;
                Conditions = new List<CLibFilterItem>();
                IncludeLinkedChildren = true;
            }

            public LinkedObjectConditions(string relationTypeName, bool linkedObjectAtRight)
            {
                LinkedObjectAtRight = linkedObjectAtRight;
                RelationTypeName = relationTypeName;
                Conditions = new List<CLibFilterItem>();
                IncludeLinkedChildren = true;
            }

            /// <summary>
            /// Recreates the list if Conditions is null, then appends one filter item built from
            /// the parameter definition id, predicate and value.
            /// </summary>
            public void AddCondition(int nParamDefId, string strPredicate, string strValue)
            {
                if (Conditions == null)
                    Conditions = new List<CLibFilterItem>();

                Conditions.Add(new CLibFilterItem(nParamDefId, strPredicate, strValue));
            }
        }
    }
}
