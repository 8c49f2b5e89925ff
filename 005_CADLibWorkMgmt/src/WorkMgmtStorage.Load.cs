/*
 * Reads work-management data for this storage class: the project list, sorted by caption, and a
 * guarded load of one project that reports failures to a listener when one is set. It also picks a
 * custom attribute's value out of a row that keeps one column per data type.
 */
namespace CADLibWorkMgmt
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using FLib;

    using LightweightDataAccess;

    public partial class WorkMgmtStorage : IStorage, IDisposable
    {
        public IList<Project> LoadProjectList(WorkMgmtModel model)
        {
            // Without a connection the caller gets a shared empty list rather than null.
            if (mConn().HasValue)
            {
                // Each row becomes a Project with its id and caption.
                return getConn().QuerySet<Project, Project[]>(
                    db => db.WrkProject.OrderBy(Caption: true),
                    row => new Project(new idProject(row.idProject), row.Caption),
                    rows => rows.ToArray());
            }
            return Empty<Project>.IList;
        }

        public LoadedData Load(WorkMgmtModel model, Project project)
        {
            try
            {
                return load(model, project);
            }
            catch (Exception ex)
            {
                // With a listener set, the error goes to it and callers receive null; without one,
                // the exception is rethrown with its stack intact.
                if (mListener != null)
                {
                    mListener.OnError(ex);
                    return null;
                }
                else
                    throw;
            }
        }

        private dynamic getCustomValue(dynamic row, eCustomAttributeDataType dt)
        {
            // All four columns are read before the switch, so the row must expose every one of
            // them, whatever the type.
            dynamic o1 = row.Value_STR;
            dynamic o2 = row.Value_INT;
            dynamic o3 = row.Value_DBL;
            dynamic o4 = row.Value_DT;

            dynamic val;

            switch (dt)
            {
                case eCustomAttributeDataType.Text:
                    val = o1;
                    break;
                case eCustomAttributeDataType.Integer:
                    val = o2;
                    break;
                case eCustomAttributeDataType.Real:
                    val = o3;
                    break;
                case eCustomAttributeDataType.DateTime:
                    val = o4;
                    break;
                // A data type outside the four handled ones raises ArgumentException.
                default:
                    throw new ArgumentException();
            }
            return val;
        }
    }
}
