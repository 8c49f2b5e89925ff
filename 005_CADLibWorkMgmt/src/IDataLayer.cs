/*
 * Declares the contracts for a work item's period lists, for rest-day rules and for the storage
 * behind a project. IPeriodsCollection and IRestday take a WorkMgmtModel in their changing
 * methods, so callers edit them with the model in hand. IStorage first lists projects and loads
 * one project's data. It then records each kind of edit as a fact object from the Facts namespace:
 * works, periods, attached objects, task links, moves, weekends and holidays, resources and custom
 * attributes. Most writes return a bool.
 */
using FLib;
using Gantt;
using LightweightDataAccess;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Windows.Forms;
using static CADLibWorkMgmt.EWorkItemOperations;
using CADLibWorkMgmt.Facts;

namespace CADLibWorkMgmt
{
    public interface IPeriodsCollection : IEnumerable<Period>
    {
        void Add(Period period);
        void Remove(Period period);
        /// <summary>
        /// Unlike Add and Remove, SetDates also takes the model, along with the period's new start
        /// and end.
        /// </summary>
        void SetDates(WorkMgmtModel model, Period period, DateTime start, DateTime end);
    }

    /// <summary>
    /// Match tests one date against the rule. Set and Cancel apply or withdraw the rule over a date
    /// range whose start or end may each be absent.
    /// </summary>
    public interface IRestday
    {
        bool Match(DateTime date);
        void Set(WorkMgmtModel model, Option<DateTime> start, Option<DateTime> end);
        void Cancel(WorkMgmtModel model, Option<DateTime> start, Option<DateTime> end);
    }

    public interface IStorage
    {
        bool IsOpen { get; }

        /// <summary>
        /// The caller gets connection details only inside the action it passes in.
        /// </summary>
        void WithConnection(Action<DbConnectionInfo> action);

        /// <summary>
        /// LoadProjectList gives the choice of projects, and Load reads the data of one of them;
        /// both take the model.
        /// </summary>
        IList<Project> LoadProjectList(WorkMgmtModel model);
        LoadedData Load(WorkMgmtModel model, Project project);

        /// <summary>
        /// create project
        /// </summary>
        /// <param name="caption">the new project's name</param>
        /// <param name="idProject">the newly created project identifier (only valid if operation was successful)</param>
        /// <returns></returns>
        bool CreateProject(Str caption, ref idProject idProject);

        /// <summary>
        /// rename project
        /// </summary>
        /// <param name="idProject">project identifier</param>
        /// <param name="newCaption">the project's new name</param>
        /// <returns></returns>
        bool RenameProject(idProject idProject, Str newCaption);

        /// <summary>
        /// delete the specified project
        /// </summary>
        /// <param name="idProject">project identifier</param>
        /// <returns></returns>
        bool DeleteProject(idProject idProject);

        /// <summary>
        /// insertBefore may be absent, and planned and actual give one date for each of the two
        /// period kinds.
        /// </summary>
        bool CreateWork(Facts.ItemCreated<Work> workCreated, Option<IWorkItem> insertBefore, DateTime planned, DateTime actual);
        /// <summary>
        /// add a single item
        /// </summary>
        /// <param name="prj">current project</param>
        /// <param name="sWorkName">item caption</param>
        /// <param name="seqId">sequential identifier</param>
        bool CreateWorkBD(Project prj, out int workId, int workPrntId, string sWorkName, int seqId, DateTime start, DateTime finish, string code = "Code");
        /// <summary>
        /// Unlike most writes here it returns nothing, so the caller has no outcome to check.
        /// </summary>
        void DbCreateWrkDeapend(int idPredecessor, int predDate, int idSuccessor, int succDate);
        /// <summary>
        /// The three UpdateWork overloads differ only in fact type: code, name or percent complete.
        /// </summary>
        bool UpdateWork(Facts.ItemCode workCode);
        bool UpdateWork(Facts.ItemName workName);
        bool UpdateWork(Facts.PercentCompleteChanged percentComplete);
        /// <summary>
        /// Takes a list, so several deletions go through in one call.
        /// </summary>
        bool DeleteWorks(IList<Facts.ItemDeleted<Work>> workDeletions);

        bool CreatePeriod(Facts.PeriodCreated periodCreated);
        bool UpdatePeriod(Facts.PeriodChanged periodChanged);
        bool DeletePeriod(Facts.PeriodDeleted periodDeleted);

        /// <summary>
        /// Attaching takes one fact for a group of objects, while detaching takes one object per
        /// call.
        /// </summary>
        bool AttachObjects(Facts.ObjectsAttached objectsAttached);
        bool DetachObject(Facts.ObjectDetached objectDetached);

        /// <summary>
        /// Links and unlinks arrive together, so both sets of changes go through in one call.
        /// </summary>
        bool LinkUnlinkTasks(IEnumerable<TaskLink> taskLinks, IEnumerable<TaskUnlink> taskUnlinks);

        /// <summary>
        /// The generic move accepts any IWorkItem type, while moving a work up a level has its own
        /// fact.
        /// </summary>
        bool MoveItem<T>(ItemMoved<T> itemMoved) where T : IWorkItem;
        bool MoveWorkUpLevel(WorkMovedUpLevel workMovedUpLevel);

        /// <summary>
        /// Both replacements act on a whole project rather than on single items.
        /// </summary>
        bool ReplaceActualWithPlanned(Project prj);
        bool ReplacePlannedWithActual(Project prj);

        bool SetWeekend(Facts.Weekend weekend);
        bool CancelWeekend(Facts.CanceledWeekend weekend);
        bool SetHoliday(Facts.Holiday holiday);
        bool CancelHoliday(Facts.CanceledHoliday holiday);
        /// <summary>
        /// One-time holidays are cancelled through a general CanceledRestday fact instead of
        /// CanceledHoliday.
        /// </summary>
        bool CancelOneTimeHoliday(Facts.CanceledRestday restday);

        /// <summary>
        /// Added and removed resources are passed together in one call.
        /// </summary>
        bool UpdateResources(IEnumerable<Facts.ResourceAdded> added, IEnumerable<Facts.ResourceRemoved> removed);

        /// <summary>
        /// Returns the new CustomAttribute rather than a bool, while the update, delete and move
        /// calls below return nothing.
        /// </summary>
        CustomAttribute AddCustomAttribute(idProject idProject, string sysName, eCustomAttributeDataType dataType, string caption);
        void UpdateCustomAttribute(idCustomAttribute idAttr, string sysName, string caption);
        void DeleteCustomAttribute(idCustomAttribute idAttr);
        /// <summary>
        /// The overloads name the item and the attribute either by their typed objects or by plain
        /// ints, and dataType states the kind of the boxed value.
        /// </summary>
        bool UpdateCustomValue(IWorkItem work, idCustomAttribute idAttr, eCustomAttributeDataType dataType, object value);
        bool UpdateCustomValue(int work, int idAttr, eCustomAttributeDataType dataType, object value);
        void MoveCustomAttribute(idCustomAttribute idAttr, int move);
    }
}
