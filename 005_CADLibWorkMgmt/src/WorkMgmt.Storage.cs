/*
 * Keeps custom attribute definitions for each project in the WrkCustomAttribute table, and one
 * value per work and attribute in WrkCustomValue. Every method runs SQL on the command from
 * getConn() and passes positional "?" parameters as name/value pairs, so the order of the pairs
 * must match the order of the placeholders. ColumnOrder sets the column sequence:
 * loadCustomAttributes sorts by it, AddCustomAttribute appends after the current maximum, and
 * MoveCustomAttribute swaps it with a neighbour.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using CADLibControls;
using CADLibKernel;
using FLib;
using LightweightDataAccess;
using NData;
using NExtensions;
using Dependency;

namespace CADLibWorkMgmt {
    public partial class WorkMgmtStorage : IStorage, IDisposable {
        /// <summary>
        /// Pairs one stored value with its attribute id, its data type and the column position of
        /// that attribute.
        /// </summary>
        class CustomValue {
            public idCustomAttribute        idCustomAttribute;
            public eCustomAttributeDataType DataType;
            public int                      ColumnOrder;
            public object                   Value;
        }
        
        /// <summary>
        /// Converts the stored DataType integer back to the enum for each row and collects the rows
        /// into an array, sorted by ColumnOrder.
        /// </summary>
        IList<CustomAttribute> loadCustomAttributes(idProject idProject) {
            return getConn().QuerySet(
                db => db.WrkCustomAttribute.Where(idProject: idProject.Value).OrderBy(ColumnOrder: true),
                row => new CustomAttribute{
                    idAttr        = new idCustomAttribute(row.idAttr),
                    SysName       = row.SysName       ,
                    UID           = row.UID           ,
                    DataType      = (eCustomAttributeDataType)(Int32)row.DataType    ,
                    Caption       = row.Caption       ,
                    ColumnOrder   = row.ColumnOrder   ,
                },
                rows => rows.ToArray()
            );
        }

        public CustomAttribute AddCustomAttribute(idProject idProject, string sysName, eCustomAttributeDataType dataType, string caption) {
            long id = 0;
            var uid = Guid.NewGuid();
            // Reserves one new object id from spGetNextObjectsId and copies the output parameter
            // into id before the insert uses it.
            getConn().SPOut(true, 10 * 3600).spGetNextObjectsId(nCount: 1).id.Out(ref id);
                
            @"
            insert into WrkCustomAttribute (idAttr, idProject, SysName, UID, DataType, Caption, ColumnOrder) values (?, ?, ?, ?, ?, ?, coalesce((select max(ColumnOrder) + 1 from WrkCustomAttribute), 1));
            
            ".NonQuery(getConn().Command, -1, new object[]{
                "@idAttr",    id,
                "@idProject", idProject.Value,
                "@sysName",    sysName,
                "@UID",       uid,
                "@DataType",  (int)dataType,
                "@caption",    caption});
            // SQL sets ColumnOrder to max(ColumnOrder)+1 over the whole table, not just this
            // project, or to 1 when the table is empty. The returned object therefore keeps
            // ColumnOrder at its default, and the long id is narrowed to int.
            return new CustomAttribute{
                idAttr   = new idCustomAttribute((int)id),
                SysName  = sysName,
                UID      = uid,
                DataType = dataType,
                Caption  = caption,
            };
        }
        public void UpdateCustomAttribute(idCustomAttribute idAttr, string sysName, string caption) =>
            @"
            update WrkCustomAttribute set SysName = ?, Caption = ? where idAttr = ?;
            ".NonQuery(getConn().Command, -1, new object[]{
            "@sysName",   sysName,
            "@caption",   caption,
            "@idAttr",    idAttr.Value});

        public void DeleteCustomAttribute(idCustomAttribute idAttr) => 
            @"
            delete from WrkCustomAttribute where idAttr = ?;
            ".NonQuery(getConn().Command, -1, new object[]{
            "@idAttr",    idAttr.Value});

        /// <summary>
        /// Only the column that matches dataType gets the value, e.g. Integer writes Value_INT and
        /// nulls the other three; any other dataType stores a row with all four columns null. The
        /// delete followed by the insert replaces any earlier value for the pair, and work and
        /// idAttr are passed twice because each placeholder takes its own argument.
        /// </summary>
        public bool UpdateCustomValue(int work, int idAttr, eCustomAttributeDataType dataType, object value) {
            object vStr = dataType == eCustomAttributeDataType.Text     ? value : null;
            object vInt = dataType == eCustomAttributeDataType.Integer  ? value : null;
            object vDbl = dataType == eCustomAttributeDataType.Real     ? value : null;
            object vDT  = dataType == eCustomAttributeDataType.DateTime ? value : null;

            @"
            delete from WrkCustomValue where idWork = ? AND idAttr = ?;
            insert into WrkCustomValue (idWork, idAttr, Value_STR, Value_INT, Value_DBL, Value_DT) values (?, ?, ?, ?, ?, ?);
            ".NonQuery(getConn().Command, -1, new object[]{
                "@idWork",    work,
                "@idAttr",    idAttr,
                "@idWork2",   work,
                "@idAttr2",   idAttr,
                "@Value_STR", vStr,
                "@Value_INT", vInt,
                "@Value_DBL", vDbl,
                "@Value_DT",  vDT});
            // Always returns true; a failure can only come from the query call itself.
            return true;
        }
        /// <summary>
        /// Turns the work item into its storage id, then delegates to the overload above.
        /// </summary>
        public bool UpdateCustomValue(IWorkItem work, idCustomAttribute idAttr, eCustomAttributeDataType dataType, object value) =>
            UpdateCustomValue(storageId(work), idAttr.Value, dataType, value);
        
        /// <summary>
        /// Only the sign of move matters, so each call moves the attribute one step. For A(1),
        /// B(2), C(3), moving B by -1 sets B to 1 and A to 2. A move of 0 leaves update null and
        /// runs nothing. With no neighbour in that direction, the exists check means no row
        /// changes.
        /// </summary>
        public void MoveCustomAttribute(idCustomAttribute idAttr, int move) {
            // As written, "top 1" is live after a line comment and "limit 1" sits inside a block
            // comment. The same text therefore holds both the SQL Server and the PostgreSQL form
            // of the neighbour lookup.
            string update =
                move < 0 ? @"

with swap as (
    select *
    from WrkCustomAttribute 
    where idAttr = ?
),
pred as (

    select 
    --/*ms
    top 1 --*/
    * 
    from WrkCustomAttribute 
    where idProject = (select idProject from swap)  AND  ColumnOrder < (select ColumnOrder from swap)
    order by ColumnOrder desc
    /*pg
    limit 1 --*/


) update WrkCustomAttribute 
    set ColumnOrder = case idAttr when (select idAttr from swap) then (select ColumnOrder from pred) else (select ColumnOrder from swap) end
    where idAttr in (select idAttr from swap union all select idAttr from pred) AND exists (select idAttr from pred)
" : 
move > 0 ? @"
with swap as (
    select *
    from WrkCustomAttribute 
    where idAttr = ?
),
next as (

    select 
    --/*ms
    top 1 --*/
    * 
    from WrkCustomAttribute 
    where idProject = (select idProject from swap)  AND  ColumnOrder > (select ColumnOrder from swap)
    order by ColumnOrder asc
    /*pg
    limit 1 --*/

) update WrkCustomAttribute 
    set ColumnOrder = case idAttr when (select idAttr from swap) then (select ColumnOrder from next) else (select ColumnOrder from swap) end
    where idAttr in (select idAttr from swap union all select idAttr from next) AND exists (select idAttr from next)
" : null;
            if(update != null) 
                update.NonQuery(getConn().Command, -1, new object[]{"@idAttr",    idAttr.Value});
        }

        /// <summary>
        /// Maps a deletion fact to the storage id of the deleted work.
        /// </summary>
        int deletedWorkStorageId(CADLibWorkMgmt.Facts.ItemDeleted<Work> workDeletion) => storageId(workDeletion.Item);
    }
}
