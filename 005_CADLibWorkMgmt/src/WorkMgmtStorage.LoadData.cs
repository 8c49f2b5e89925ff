/*
 * Builds a project's work tree from the database in a single load: custom attribute values are
 * grouped per work, works are created and hung under their parents, and then linked objects,
 * resource assignments, dependencies, weekends and holidays are attached. A dictionary from
 * database work id to Work lets each later pass find the works created earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FLib;
using CoSql;
using System.Data;
using DependencyCollections;
using Gantt;
using System.Windows.Forms;
using System.IO;
using CADLibKernel;
using CADLib.AccessControl;
using CADLibWorkMgmt.Facts;
using LightweightDataAccess;
using NExtensions;

namespace CADLibWorkMgmt
{
	public partial class WorkMgmtStorage : IStorage, IDisposable
	{
		/// <summary>
		/// Returns the root works, the project's custom attributes and the work calendar together
		/// in one LoadedData.
		/// </summary>
		private LoadedData load(WorkMgmtModel model, Project project)
		{
			// Emptied first so that no id mapping from an earlier load survives.
			mItemIds.Clear();
			var dict = new Dictionary<int, Work>();
			var customValues = new Dictionary<idWork, List<CustomValue>>();

			var result = new LoadedData();

			var t1 = DateTime.Now;

			result.CustomAttributes = loadCustomAttributes(project.idProject);

			getConn().QuerySet(
				db => db
					.WrkCustomValue().idAttr.idAttr
					.WrkCustomAttribute()
					.Where(idProject: project.idProject.Value),
				(v, a) => new KeyValuePair<Tuple<idWork, idCustomAttribute>, Tuple<eCustomAttributeDataType, object, int>>(
					Tuple.Create(
						new idWork(v.idWork),
						new idCustomAttribute(v.idAttr)
					),
					new Tuple<eCustomAttributeDataType, object, int>(
						(eCustomAttributeDataType)(int)a.DataType,
						getCustomValue(v, (eCustomAttributeDataType)(int)a.DataType),
						a.ColumnOrder
						)
					),
					vs =>
					{
						// Each value row goes into its work's list at the index its attribute has
						// in result.CustomAttributes, so list positions follow attribute order
						// rather than row order.
						vs.Iter(v =>
						{
							List<CustomValue> vals = null;
							if (!customValues.TryGetValue(v.Key.Item1, out vals))
							{
								customValues.Add(v.Key.Item1, vals = new List<CustomValue>());
							}
							// Single throws if the value's attribute id is missing from the loaded
							// attributes or appears more than once.
							var custom = result.CustomAttributes.Single(a => a.idAttr == v.Key.Item2);
							var ix = result.CustomAttributes.IndexOf(custom);
							// Pads with nulls so that index ix exists. For example, Count 1 and ix
							// 3 adds 3 nulls, giving Count 4. When Count is already greater than
							// ix, nothing is added.
							vals.AddRange(Enumerable.Repeat<CustomValue>(null, vals.Count <= ix ? ix - vals.Count + 1 : 0));
							vals[ix] = new CustomValue()
							{
								idCustomAttribute = v.Key.Item2,
								DataType = v.Value.Item1,
								Value = v.Value.Item2,
								ColumnOrder = v.Value.Item3
							};
						});
					}
				);

			// The parent lookup below only succeeds if each parent row comes before its children;
			// otherwise dict throws KeyNotFoundException.
			foreach (var r in EnumWorks(project, v => new
			{
				Id = v.idWork,
				Parent = FLib.Option.Create<int>(v.idParentWork, v.idParentWork != null),
				Code = v.ShortName,
				Name = v.Name,
				PercentComplete = v.PercentComplete,
				PlannedStart = (DateTime?)v.PlannedStart,
				PlannedEnd = (DateTime?)v.PlannedEnd,
				ActualStart = (DateTime?)v.ActualStart,
				ActualEnd = (DateTime?)v.ActualEnd
			}))
			{
				Work work = null;
				Work parent = null;
				// Defaults to the project as owner, so works with no parent become roots.
				var item = Either.ToFirst<Project, IWorkItem>(project);

				if (r.Parent.HasValue)
				{
					parent = dict[r.Parent.ValueOrError()];
					item = Either.ToSecond<Project, IWorkItem>(parent);
				}

				List<CustomValue> vals = null;
				customValues.TryGetValue(new idWork(r.Id), out vals);

				// Attribute slots without a value stay null, and a work with no values at all gets
				// a null list.
				work =
					new Work(model,
						item,
						r.Code,
						r.Name,
						r.PercentComplete != null ? r.PercentComplete : 0,
						r.PlannedStart,
						r.PlannedEnd,
						r.ActualStart,
						r.ActualEnd,
						vals != null ? vals.Select(v => v == null ? null : v.Value).ToList() : null
					);

				// Add throws on a duplicate work id.
				dict.Add(r.Id, work);
				mapToStorageId(work, r.Id);

				if (parent != null)
				{
					parent.AddItem(work);
				}
				else
				{
					result.Roots.Add(work);
				}
			}

			var sysCatyGroup = new Dictionary<int, string>();
			// Reads each object's SYS_CATEGORY_GROUP parameter through a stored procedure. The
			// requested parameter name is passed as a table parameter whose name depends on the
			// server type.
			getConn().WithTableParams(() =>
			{
				using (var rSys = getConn().SP(v => new Tuple<int, string>(
						v.idObject,
						v.Value_STR
					),
					DataExtensions.DefaultTimeout
				).spGetObjectsParameters(objectsTableName: "WrkObjectWork", idObjectColumnName: "idObject"))
				{
					// ToDictionary throws if one object returns two rows.
					sysCatyGroup = ((IEnumerable<Tuple<int, string>>)rSys).ToDictionary(
						row => row.Item1,
						row => row.Item2
					);
				}
			},
			new TableParam[]
			{
				new TableParam(
					$"{(getConn().ServerType == EServerType.MSSQL ? "ParamDefs" : "tt_ParamDefs")}",
					new List<string>(){
						getConn().DeclVarchar("ParamName", 255, false),
					},
					new StringSeqDataReader(new []{"SYS_CATEGORY_GROUP"}),
					true)
			}
			);



			foreach (var r in EnumObjects(project, row => row))
			{
				Work work = dict[r.idWork];
				string sysCategoryGroup;
				// Objects without that parameter get a null SysCategoryGroup.
				sysCatyGroup.TryGetValue(r.idObject, out sysCategoryGroup);
				work.mObjects.Add(r.idObject, new LinkedObjectInfo()
				{
					Id = r.idObject,
					Name = r.Name,
					SysCategoryGroup = sysCategoryGroup
				});
			}


			foreach (var res in EnumResourceAssignments(project, row => row))
			{
				Work work = dict[res.idWork];
				// First throws if the assigned user is not in the access control model's user
				// list.
				work.mItemResources.Add(res.idSysUser, CADLibControls.Global.AccessControlModel.Users.First(u => u.Id == res.idSysUser));
			}

			foreach (var r in EnumDependencies(project, row => row))
			{
				Work pred = dict[r.idPredecessor];
				Work succ = dict[r.idSuccessor];

				// Each dependency is recorded on both ends, as two separate TaskLink instances
				// with the same endpoints.
				pred.mSuccessors.Add(new TaskLink(
					pred,
					pointFromBoolean(getConn().DbBool(r.predDate)), succ, pointFromBoolean(getConn().DbBool(r.succDate)), 0));
				succ.mPredecessors.Add(new TaskLink(
					pred,
					pointFromBoolean(getConn().DbBool(r.predDate)), succ, pointFromBoolean(getConn().DbBool(r.succDate)), 0));
			}

			foreach (var row in enumWeekends(row => row))
			{
				// Null dates become None options rather than defaults.
				var startDate = (row.StartDate != null ? FLib.Option.Create<DateTime>(row.StartDate, true) : FLib.None<DateTime>.Value);
				var endDate = (row.EndDate != null ? FLib.Option.Create<DateTime>(row.EndDate, true) : FLib.None<DateTime>.Value);

				result.WorkCalendar.Weekends.Add(startDate, endDate, (DayOfWeek)row.Weekday);
			}

			foreach (var row in enumHolidays(row => row))
			{
				var startDate = (row.StartDate != null ? FLib.Option.Create<DateTime>(row.StartDate, true) : FLib.None<DateTime>.Value);
				var endDate = (row.EndDate != null ? FLib.Option.Create<DateTime>(row.EndDate, true) : FLib.None<DateTime>.Value);

				// Holidays are stored by month and day, with no year.
				result.WorkCalendar.Holidays.Add(startDate, endDate, new WorkCalendar.DayAndMonth(row.Month, row.Day));
			}


			return result;
		}
	}
}
