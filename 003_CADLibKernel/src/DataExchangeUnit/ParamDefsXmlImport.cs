/*
 * Moves parameter definitions between the library database and an X_PARAMETERS XML wrapper in both
 * directions. Import turns the XML parameters into five row readers and passes them to
 * library.UpdateParamDefs in a single call. Export runs three queries in order (definitions, then
 * category links, then list values) and joins their rows through a dictionary keyed by idParamDef.
 * It then loads measurements with their units, writes unit system names into each parameter and
 * adds a MEASUREMENTS section. Measure units are carried by system name, not by database id, on
 * both sides.
 */
#region Using

using LightweightDataAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using NData;
using CADLibKernel.XmlWrappers;
using NExtensions;
using System.IO;
using System.Windows.Forms;
using SyleVik;
using NBuild;
using NLog;

#endregion

namespace CADLibKernel.DataExchangeUnit
{
    public class ParamDefsXmlImport
    {
        /// <summary>
        /// bCheckExist is passed on negated as the first flag of UpdateParamDefs; commonCat is used
        /// only for parameters that list no category.
        /// </summary>
        public static void ImportParameters( CADLibraryBase library, string commonCat, 
            XmlWrappers.X_PARAMETERS xParamDefs, bool bCheckExist )
        {
            // Parameters with a blank name are dropped before any reader is built, so none of the
            // four row sets holds a row for them.
            var xParams = xParamDefs.PARAMETER.Where( ( xParam ) => !xParam.NAME.Value.IsNullOrWhiteSpace() ).ToArray();

            // Measure units are written by their system names, as export writes them; unknown or empty names give null.
            var units = library.CurrentDbContext.QuerySet( ( db ) => db.MeasureUnits, ( row ) => new KeyValuePair<string, int>( row.SysName ?? "", row.idMeasureUnit ),
                ( rows ) => rows.GroupBy( ( u ) => u.Key.ToUpper() ).ToDictionary( ( g ) => g.Key, ( g ) => (object)g.First().Value ) );
            Func<string, object> unitId = ( sysName ) => units.ContainsKey( ( sysName ?? "" ).ToUpper() ) && sysName != "" ? units[sysName.ToUpper()] : null;

            // Arguments in order: an empty id reader, 11-column definition rows, 4-column
            // category-link rows, 4-column value rows and 2-column category rows. Missing
            // attributes take fixed defaults: type "5", precision -1, readonly 0, accuracy -1 and
            // valueType 1. A missing COMMENT falls back to NAME, and the seventh column is always
            // String.Empty. Value rows are numbered from 1 across all parameters in document
            // order, so with two values on the first parameter and one on the second the ids are
            // 1, 2 and 3.
            library.UpdateParamDefs
            (
                new IntSeqDataReader( FLib.Empty<int>.Seq ),
                new TupleSeqDataReader( 11, xParams.Select( ( xParam ) => new object[]
                {
                    int.Parse( xParam._.type.Or( "5" ) ),
                    xParam.NAME.Value,
                    xParam.COMMENT.Value.Or( xParam.NAME.Value ),
                    int.Parse( xParam._.prescision.Or("-1") ),
                    int.Parse( xParam._.@readonly.Or( "0" ) ),
                    xParam.DEFAULT.Value,
                    String.Empty,
                    unitId( xParam._.sysNameMeasureUnitBase ),
                    unitId( xParam._.sysNameMeasureUnit ),
                    int.Parse( xParam._.accuracy.Or("-1") ),
                    int.Parse( xParam._.valueType.Or( "1" ) ),
                }  ) ),
                new TupleSeqDataReader( 4, xParams.SelectMany( ( xParam ) => 
                {
                    // OrEmpty lets a parameter with no CATEGORY elements reach the fallback
                    // branch.
                    if ( !xParam.CATEGORIES.CATEGORY.OrEmpty().Any() )
                    {
                        // int.MaxValue for both parameter order and category order puts the
                        // fallback link after any explicitly ordered one.
                        return new[] { new object[]{ xParam.NAME.Value, commonCat, int.MaxValue, int.MaxValue } };
                    }
                    else
                    {
                        // One link row is made for each CATEGORY element, and a missing order
                        // attribute parses to int.MaxValue. Any non-numeric attribute makes
                        // int.Parse throw, which ends the whole import.
                        return xParam.CATEGORIES.CATEGORY.OrEmpty().Select( ( xCaty ) => new object[]
                        {
                            xParam.NAME.Value,
                            xCaty.Value,
                            int.Parse( xCaty._.order.Or( "{0}".Formatted( int.MaxValue ) ) ),
                            int.Parse( xCaty._.categoryOrder.Or( "{0}".Formatted( int.MaxValue ) ) ),
                        } );
                    }
                } ) ),
                new TupleSeqDataReader( 4, xParams.SelectMany( ( xParam ) =>
                    xParam.VALUES.VALUE.OrEmpty().Select( ( xValue ) => new object[]
                {
                    null,
                    xParam.NAME.Value,
                    xValue.DATA.Value ?? String.Empty,
                    xValue.COMMENT.Value ?? String.Empty,
                }   ) ).Select( ( val, ord ) => new object[]
                {
                    ord + 1,
                    val[1],
                    val[2],
                    val[3],
                }  ) ), 
                new TupleSeqDataReader( 2, xParams.SelectMany( ( xParam ) => xParam.CATEGORIES.CATEGORY.OrEmpty().Select( ( xCaty ) => new object[]
                {
                    xCaty.Value,
                    int.Parse( xCaty._.categoryOrder.Or( "{0}".Formatted( int.MaxValue ) ) ),
                }   ) ) ), 
                !bCheckExist, true, false
            );
        }

        /// <summary>
        /// Keeps the XML element created for one definition together with its unit ids until the
        /// units can be resolved to system names.
        /// </summary>
        private class CExportParamContext
        {
            public X_PARAMETERS.X_PARAMETER m_param;
            /// <summary>
            /// Zero means the row had no base unit; the resolving loop skips values that are not
            /// positive.
            /// </summary>
            public int m_nIdMeasureUnitBase;
            public int m_nIdMeasureUnit;
        }

        /// <summary>
        /// Call order matters: the category and value passes look up context by idParamDef, so they
        /// need the definition pass to have filled it first.
        /// </summary>
        public static void ExportParameters( CADLibraryBase library, XmlWrappers.X_PARAMETERS xParamDefs )
        {
            // Keyed by idParamDef. Every later pass writes into the XML elements it holds.
            Dictionary<int, CExportParamContext> context = new Dictionary<int, CExportParamContext>();

            #region Parameters
            // xParamDefs.Create runs before any PARAMETER is added.
            xParamDefs.Create( );
            library.CurrentDbContext.QuerySet
            (
                ( db ) => db.ParamDefs.OrderBy( Name: true ),
                ( row ) =>
                {
                    // An eight-item Tuple keeps its eighth item in Rest, so value type and both
                    // unit ids are read as Rest.Item1 to Rest.Item3. A null Size becomes -1, and
                    // null unit ids become 0.
                    return new KeyValuePair<int, Tuple<int, int, short, string, string, string, int, Tuple<int, int, int>>>( row.idParamDef, new Tuple<int, int, short, string, string, string, int, Tuple<int, int, int>>
                    (
                        row.idType,
                        row.Size ?? -1,
                        row.Readonly,
                        row.Name,
                        row.Caption,
                        row.DefaultValue,
                        row.Accuracy,
                        new Tuple<int, int, int>( row.ValueType, row.idMeasureUnitBase ?? 0, row.idMeasureUnit ?? 0 )
                    ) );
                },
                ( rows ) =>
                {
                    rows.Iter( ( row ) =>
                    {
                        X_PARAMETERS.X_PARAMETER xParam = xParamDefs.PARAMETER.Add( );

                        xParam._.type = row.Value.Item1.ToString( );
                        xParam._.prescision = row.Value.Item2.ToString( );
                        xParam._.@readonly = row.Value.Item3.ToString( );
                        xParam._.accuracy = row.Value.Item7.ToString( );
                        xParam._.valueType = row.Value.Rest.Item1.ToString( );
                        // Unit names start empty and are replaced only after the measurement pass
                        // finds a matching unit.
                        xParam._.sysNameMeasureUnitBase = "";
                        xParam._.sysNameMeasureUnit = "";

                        xParam.NAME.Create( row.Value.Item4 );
                        xParam.COMMENT.Create( row.Value.Item5 );
                        xParam.DEFAULT.Create( row.Value.Item6 );

                        // Dictionary.Add throws on a repeated idParamDef.
                        context.Add( row.Key, new CExportParamContext 
                            { 
                                m_param = xParam, 
                                m_nIdMeasureUnitBase = row.Value.Rest.Item2,
                                m_nIdMeasureUnit = row.Value.Rest.Item3
                            } );
                    } );
                } 
            );

            // Joins categories with their parameter links. Each row carries idParamDef, category
            // name, parameter order and category order.
            library.CurrentDbContext.QuerySet
            (
                ( db ) => db.ParamCategory().OrderBy( Name: true ).idParamCategory.idParamCategory.ParamCategories(),
                ( pc, pcs ) => new Tuple<int, string, int, int>( pcs.idParamDef, pc.Name, pcs.ParamOrder, pc.CategoryOrder ),
                ( rows ) =>
                {
                    // Links whose category name is blank are skipped. A link to an idParamDef that
                    // the first pass did not see makes the indexer throw KeyNotFoundException.
                    rows.Where( ( row ) => !row.Item2.IsNullOrWhiteSpace( ) ).Iter( ( row ) =>
                    {
                        // CATEGORIES is created lazily, so parameters without categories get no
                        // CATEGORIES element.
                        if ( !context[row.Item1].m_param.CATEGORIES.Exists )
                        {
                            context[row.Item1].m_param.CATEGORIES.Create();
                        }

                        X_PARAMETERS.X_PARAMETER.X_CATEGORIES.X_CATEGORY xCaty = context[row.Item1].m_param.CATEGORIES.CATEGORY.Add( row.Item2 );

                        xCaty._.order = row.Item3.ToString( );
                        xCaty._.categoryOrder = row.Item4.ToString( );
                    } );
                }
            );

            // Values are read in idParamValue order, so each parameter's VALUE elements keep their
            // database order.
            library.CurrentDbContext.QuerySet
            (
                ( db ) => db.ParamValues.OrderBy( idParamValue: true ),
                ( row ) => new Tuple<int, string, string>( row.idParamDef, row.Value, row.Comment ),
                ( rows ) =>
                {
                    rows.Iter( ( row ) =>
                    {
                        // VALUES is created as soon as a parameter has any value row, even when
                        // every row turns out blank and no VALUE is added.
                        if ( !context[row.Item1].m_param.VALUES.Exists )
                        {
                            context[row.Item1].m_param.VALUES.Create( );
                        }

                        // Despite their names, both flags are true when the text is not blank.
                        bool bValueEmpty = !row.Item2.IsNullOrWhiteSpace();
                        bool bCommentEmpty = !row.Item3.IsNullOrWhiteSpace();

                        // A row with blank value and blank comment adds nothing. A row with only
                        // one of them gets only the matching child element.
                        if ( bValueEmpty || bCommentEmpty )
                        {
                            X_PARAMETERS.X_PARAMETER.X_VALUES.X_VALUE xValue = context[row.Item1].m_param.VALUES.VALUE.Add( );

                            if ( bValueEmpty )
                            {
                                xValue.DATA.Create( row.Item2 );
                            }

                            if ( bCommentEmpty )
                            {
                                xValue.COMMENT.Create( row.Item3 );
                            }
                        }
                    } );
                }
            );
            #endregion

            #region Measurements
            // Maps idMeasureUnit to its unit across all measurements, so the parameter loop can
            // find a unit by id.
            SortedList<int, CMeasureUnit> muMap = new SortedList<int, CMeasureUnit>();

            Func<dynamic, CMeasurement> castRow = ( row ) => new CMeasurement( row );

            var measurements = library.CurrentDbContext.QuerySet
            (
                ( dbCtx ) => dbCtx.Measurements,
                castRow,
                ( rows ) =>
                {
                    return rows.ToList( );
                }
            );

            // Runs one MeasureUnits query per measurement, filtered by idMeasurement.
            foreach ( CMeasurement measurement in measurements )
            {
                measurement.m_measureUnits = library.CurrentDbContext.QuerySet
                (
                    ( dbCtx ) => dbCtx.MeasureUnits.Where( idMeasurement: measurement.m_nId ),
                    ( row ) => new CMeasureUnit( row ),
                    ( rows ) =>
                    {
                        return rows.ToList( );
                    }
                );

                foreach ( CMeasureUnit muM in measurement.m_measureUnits )
                {
                    // SortedList.Add throws ArgumentException if two measurements return the same
                    // unit id.
                    muMap.Add( muM.m_nIdMeasureUnit, muM );
                }
            }

            // Replaces the empty unit names set in the first pass for every parameter whose unit
            // id is positive.
            foreach ( KeyValuePair<int, CExportParamContext> p in context )
            {
                if ( p.Value.m_nIdMeasureUnitBase > 0 )
                {
                    CMeasureUnit mu = null;

                    // The indexer throws KeyNotFoundException for an id that is not in muMap. The
                    // catch leaves mu null, so that name stays an empty string.
                    try
                    {
                        mu = muMap[p.Value.m_nIdMeasureUnitBase];
                    }
                    catch
                    {
                    }

                    if ( mu != null )
                    {
                        p.Value.m_param._.sysNameMeasureUnitBase = mu.m_strSysName;
                    }
                }

                if ( p.Value.m_nIdMeasureUnit > 0 )
                {
                    CMeasureUnit mu = null;

                    try
                    {
                        mu = muMap[p.Value.m_nIdMeasureUnit];
                    }
                    catch
                    {
                    }

                    if ( mu != null )
                    {
                        p.Value.m_param._.sysNameMeasureUnit = mu.m_strSysName;
                    }
                }
            }

            // Measurements are written in the order the first Measurements query returned them,
            // each with the units it loaded in the loop above.
            xParamDefs.MEASUREMENTS.Create();

            foreach ( CMeasurement measurement in measurements )
            {
                X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT xMeasurement = xParamDefs.MEASUREMENTS.MEASUREMENT.Add();

                if ( xMeasurement != null )
                {
                    xMeasurement._.SysName = measurement.m_strSysName;
                    xMeasurement._.Caption = measurement.m_strCaption;

                    foreach ( CMeasureUnit mu in measurement.m_measureUnits )
                    {
                        X_PARAMETERS.X_MEASUREMENTS.X_MEASUREMENT.X_MEASURE_UNIT xMeasureUnit = xMeasurement.MEASURE_UNIT.Add();

                        if ( xMeasureUnit != null )
                        {
                            xMeasureUnit._.SysName = mu.m_strSysName;
                            xMeasureUnit._.LongName = mu.m_nLongName;
                            xMeasureUnit._.ShortName = mu.m_nShortName;
                            // The coefficient is written with ToString and no explicit format or
                            // culture.
                            xMeasureUnit._.Coefficient = mu.m_fCoefficient.ToString();
                            xMeasureUnit._.Comment = mu.m_strComment;
                            xMeasureUnit._.ToBaseFunction = mu.m_strToBaseFunction;
                            xMeasureUnit._.FromBaseFunction = mu.m_strFromBaseFunction;
                        }
                    }
                }
            }
            #endregion
        }
    }
}
