/*
 * Writes parameter values of library objects and files, either by parameter id through stored
 * procedures or by parameter name. Names beginning with SYS_OBJECT_ or SYS_FILE_ are routed to
 * dedicated system-property updaters. Other names go to name-based overloads, and on success the
 * cached object's modified date is set to the current UTC time. File name, type and category
 * updates write the Files table first and then copy the same values onto the CLibFileInfo so the
 * cached object matches the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Common;
using LightweightDataAccess;
using System.Linq;
using FLib;
using NLog;
using NData;
using NExtensions;
using System.Windows.Forms;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// Returns true whatever the procedure does, so the result never reports a failed write.
        /// </summary>
        protected bool DoSetParameter(int nObj, int nParamId, object value)
        {
            SP(0).spSetObjectParameterValueById(idObject: nObj, idParamDef: nParamId, value: value);
            return true;
        }

        protected bool DoSetParameter(List<CLibObjectInfo> sel, int nIdParameter, bool bUpdateValue,
        object value, bool bUpdateComment, string comment)
        {
            // The ids of the selection are streamed into table parameter tt_OBJECT_MODIFY_DATA,
            // where idObject is the primary key, so ids must be distinct. One procedure call then
            // updates all of them, passing null for the value or comment whose update flag is
            // false.
            WithTableParams(
                () => SP(0).spSetMultiObjectParameterValueById(idParamDef: nIdParameter, value: bUpdateValue ? value : null, comment: bUpdateComment ? comment : null),
                new TableParam("tt_OBJECT_MODIFY_DATA", new[]
                    {
                        "idObject int not null primary key"
                    }, new IntSeqDataReader(sel.Select(obj => obj.idObject)), true)
                    );
            return true;
        }


        protected bool DoSetFileParameter(CLibFileInfo Obj, string strParamName, object value)
        {
            // value.ToString() is called on the system path, so a null value throws here instead
            // of reaching the database.
            if (strParamName.StartsWith("SYS_FILE_"))
                return UpdateFileSysParameter(Obj, strParamName, value.ToString());
            if (DoSetFileParameter(Obj.midFile, strParamName, value))
            {
                Obj.mModifiedDate = DateTime.UtcNow;
                return true;
            }
            return false;
        }

        protected bool DoSetParameter(CLibObjectInfo Obj, string strParamName, object value)
        {
            if (strParamName.StartsWith("SYS_OBJECT_"))
                return UpdateSysParameter(Obj, strParamName, value.ToString());
            if (DoSetParameter(Obj.idObject, strParamName, value))
            {
                Obj.modifiedDate = DateTime.UtcNow;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only file name, type and category are handled; any other name returns false without a
        /// database write.
        /// </summary>
        protected bool UpdateFileSysParameter(CLibFileInfo Obj, string param, string value)
        {
            // Milliseconds are dropped so the stored date and the cached mModifiedDate hold the
            // same whole-second value.
            var mDate = DateTime.UtcNow.DropMilliseconds();
            if (param == SYS_FILE_NAME)
            {
                CurrentDbContext.Table(DataExtensions.DefaultTimeout).Files
                    .Update(FileName: value, ModifiedDate: mDate.DropMilliseconds())
                    .Where(idFile: Obj.midFile);
                Obj.mFileName = value;
                Obj.mModifiedDate = mDate;
            }
            else if (param == SYS_FILE_TYPE)
            {
                // The type is found by a case-insensitive match on extension; an unknown extension
                // returns false with nothing changed.
                var type = CurrentDbContext.QueryFirstOrDefault<int?>(
                    db => db.FileTypes.Where(Extension: Case.Insensitive(value)),
                    row => (int?)row.idFileType);
                if (type == null)
                    return false;
                CurrentDbContext.Table(DataExtensions.DefaultTimeout).Files
                    .Update(idFileType: type.Value, ModifiedDate: mDate)
                    .Where(idFile: Obj.midFile);
                Obj.midFileType = type.Value;
                Obj.mModifiedDate = mDate;
            }
            else if (param == SYS_FILE_CATEGORY)
            {
                var type = CurrentDbContext.QueryFirstOrDefault<int?>(
                    db => db.FileCategories.Where(Caption: Case.Insensitive(value)),
                    row => (int?)row.idFileCategory);
                if (type == null)
                    return false;
                else if (!FileCheckCatConstrain(Obj.midFile, type.Value))
                {
                    // Reached when FileCheckCatConstrain rejects the category. The error names the
                    // category, and the file keeps its old category.
                    ReportUserError(
                        Lang.Get("SUSCHESTVUYUT", "Существуют объекты с файлами из категории '{0}'.\n" +
                            "Данная категория позволяет хранить только один файл на объект.").With(value));
                    return false;
                }
                CurrentDbContext.Table(DataExtensions.DefaultTimeout).Files
                    .Update(idFileCategory: type.Value, ModifiedDate: mDate)
                    .Where(idFile: Obj.midFile);
                Obj.midFileCategory = type.Value;
                Obj.mModifiedDate = mDate;
            }
            else return false;
            // Reached only after one of the three branches has written both the row and the cached
            // object.
            return true;
        }
    }
}
